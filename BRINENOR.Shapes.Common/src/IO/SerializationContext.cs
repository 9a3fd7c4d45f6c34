/*
 * Bundles the shapes to serialize with a resources dictionary that starts empty for each context.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common.IO
{
    public sealed class SerializationContext
    {
        #region Private fields

        private readonly ResourcesDictionary _resources;
        private readonly IEnumerable<IShape> _shapes;

        #endregion

        #region Public properties

        public ResourcesDictionary Resources
        {
            get { return _resources; }
        }

        public IEnumerable<IShape> Shapes
        {
            get { return _shapes; }
        }

        #endregion

        #region Constructors

        public SerializationContext(IEnumerable<IShape> shapes)
        {
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

            _resources = new ResourcesDictionary();
            // The sequence is stored as given, not copied, so a lazy query is evaluated again by
            // every reader of Shapes.
            _shapes = shapes;
        }
        
        #endregion
    }
}
