using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common.IO
{
    /// <summary>
    /// Represents the data model of a shapes document where a document is a collection of shapes.
    /// </summary>
    public sealed class ShapesDocument
    {
        #region Static methods

        /// <summary>
        /// Creates a new shapes document with the specified shapes collections.
        /// </summary>
        /// <param name="shapes">The shapes.</param>
        public static ShapesDocument Create(IEnumerable<IShape> shapes)
        {
            Contract.Requires<ArgumentNullException>(shapes != null, "Shapes cannot be null.");

            // Null entries are skipped, and the order of the input is kept.
            var document = new ShapesDocument();

            foreach (var shape in shapes)
            {
                if (shape != null)
                {
                    document.Shapes.Add(shape);                    
                }
            }

            return document;
        }

        #endregion

        #region Properties and fields

        /// <summary>
        /// Gets the actual collection of shapes.
        /// </summary>
        public ShapeCollection Shapes
        {
            get
            {
                return _shapes;
            }
        }
        /// <summary>
        /// The collection is created once and exposed read-only, so callers fill this instance
        /// rather than replacing it.
        /// </summary>
        private readonly ShapeCollection _shapes = new ShapeCollection();

        /// <summary>
        /// Gets additional properties.
        /// </summary>
        /// <value>The properties.</value>
        public Dictionary<String, String> Properties
        {
            get
            {
                return _properties;
            }
        }
        /// <summary>
        /// These are extra settings for the document, holding string keys and string values.
        /// </summary>
        private readonly Dictionary<String, String> _properties = new Dictionary<String, String>();

        /// <summary>
        /// Gets or sets the document's description.
        /// </summary>
        /// <value>The description.</value>
        public String Description { get; set; }

        #endregion
    }
}
