/*
 * Immutable input for a path calculation: the source and sink ends plus the path that already
 * exists. All three are required, fixed at construction and exposed only through getters.
 */
using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common.Connections
{
    public sealed class PathCalculationJob
    {
        #region Private fields

        private readonly PathData _existingPath;
        private readonly PathEnd _source;
        private readonly PathEnd _sink;

        #endregion

        #region Public properties

        public PathData ExistingPath
        {
            get { return _existingPath; }
        }

        public PathEnd Source
        {
            get { return _source; }
        }

        public PathEnd Sink
        {
            get { return _sink; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Contracts reject a null in any argument; the objects are kept by reference, so the
        /// PathEnd and PathData instances can still be changed by other holders.
        /// </summary>
        public PathCalculationJob(PathEnd source, PathEnd sink, PathData existingPath)
        {
            Contract.Requires<ArgumentNullException>(source != null, "Source is null.");
            Contract.Requires<ArgumentNullException>(sink != null, "Sink is null.");
            Contract.Requires<ArgumentNullException>(existingPath != null, "Path is null.");

            _source = source;
            _sink = sink;
            _existingPath = existingPath;
        }

        #endregion
    }
}
