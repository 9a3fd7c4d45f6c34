using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

namespace BRINENOR.Paths
{
	/// <summary>
	/// A collection of graph edges.
	/// </summary>
	/// <seealso cref="GraphEdge"/>
	public class GraphEdgeCollection : ReadOnlyCollection<GraphEdge>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GraphEdgeCollection"/> class.
		/// </summary>
		/// <param name="list">The list to create the collection from.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="list" /> is <see langword="null" />.
		/// </exception>
		public GraphEdgeCollection(IList<GraphEdge> list)
			: base(list)
		{
			// The base constructor runs first, so a null list fails there before this check.
			Contract.Requires<ArgumentNullException>(list != null, "List cannot be null.");
		}
	}
}
