#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

#endregion

namespace BRINENOR.Layout
{
    /// <summary>
    /// Represents a collection of graph edges
    /// </summary>
    public class GraphEdgeCollection : ReadOnlyCollection<GraphEdge>
    {
        #region Constructor (1)

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphEdgeCollection"/> class that is a read-only wrapper around the specified list.
        /// </summary>
        /// <param name="list">
        /// The list of edges to initialize this collection with.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="list"/> is null.
        /// </exception>
        public GraphEdgeCollection(IList<GraphEdge> list)
            : base(list)
        {
            // The base constructor runs first, so it sees a null list before this check does.
            Contract.Requires<ArgumentNullException>(list != null, "List cannot be null.");
        }

        #endregion Constructor
    }
}
