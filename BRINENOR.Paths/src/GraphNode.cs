using System.Collections.Generic;

namespace BRINENOR.Paths
{
	/// <summary>
	/// Represents a node with a position on the screen, acts as a starting and end point for edges.
	/// </summary>
	/// <seealso cref="GraphEdge"/>
	public class GraphNode
	{
		/// <summary>
		/// The edges collection.
		/// </summary>
		private readonly List<GraphEdge> _edgesCollection = new List<GraphEdge>();

		private GraphEdgeCollection _edges;
		/// <summary>
		/// Gets a collection containing all connections to this node.
		/// </summary>
		/// <returns>The collection of connections.</returns>
		public GraphEdgeCollection Edges
		{
			get
			{
				// Wraps the live edge list, so later edge changes are seen through the same
				// read-only view.
				if (_edges == null) _edges = new GraphEdgeCollection(_edgesCollection);
				return _edges;
			}
		}
		/// <summary>
		/// Gets or sets the tag.
		/// You can use this property to assign data to the node.
		/// </summary>
		/// <value>The tag.</value>
		public object Tag { get; set; }

		/// <summary>
		/// Notifies the node that an edge has been assigned to it.
		/// </summary>
		/// <param name="edge">The edge.</param>
		internal void NotifyEdgeAssigned(GraphEdge edge)
		{
			_edgesCollection.Add(edge);
		}

		/// <summary>
		/// Notifies the node that an edge has been removed from it.
		/// </summary>
		/// <param name="edge">The edge.</param>
		internal void NotifyEdgeRemoved(GraphEdge edge)
		{
			_edgesCollection.Remove(edge);
		}

		/// <summary>
		/// Calculates the successor nodes to this node.
		/// </summary>
		/// <returns>A collection containing all successors to this node.</returns>
		public IList<GraphNode> CalculateSuccessors()
		{
			var links = new List<GraphNode>();

			foreach (var edge in Edges)
			{
				if (edge == null) continue;
				// For a self-loop both ends equal this node, and the node lists itself as a
				// successor.
				var nextNode = edge.Node1 != this ? edge.Node1 : edge.Node2;
				if (nextNode != null) links.Add(nextNode);
			}

			return links;
		}
	}
}
