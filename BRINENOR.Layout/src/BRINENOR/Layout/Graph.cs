#region Using directives

using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;

#endregion

namespace BRINENOR.Layout
{
	/// <summary>
	/// A graph consists out of nodes and edges. A node generally is a some rectangular-shaped object in a visualization, while edges denote some 2D connection between nodes.
	/// </summary>
	public class Graph
	{
		// ------------------------------------------------------------
		#region Fields (2)
		// ------------------------------------------------------------

		private readonly List<GraphEdge> _edgesCollection = new List<GraphEdge>();
		/// <summary>
		/// Nodes can also enter this list through AddEdge, not only through AddNode.
		/// </summary>
		private readonly List<GraphNode> _nodesCollection = new List<GraphNode>();
		/// <summary>
		/// Lazily built read-only views over the lists above. They stay in sync because they wrap
		/// the lists rather than copy them.
		/// </summary>
		private GraphEdgeCollection _edges;
		private GraphNodeCollection _nodes;

		#endregion Fields

		// ------------------------------------------------------------
		#region Public properties (2)
		// ------------------------------------------------------------

		/// <summary>
		/// The edges of the graph.
		/// </summary>
		public GraphEdgeCollection Edges
		{
			get
			{
				if (_edges == null)
				{
					_edges = new GraphEdgeCollection(_edgesCollection);
				}
				return _edges;
			}
		}

		/// <summary>
		/// The nodes of the graph, that is, all vertices.
		/// </summary>
		public GraphNodeCollection Nodes
		{
			get
			{
				if (_nodes == null)
				{
					_nodes = new GraphNodeCollection(_nodesCollection);
				}
				return _nodes;
			}
		}

		#endregion Public properties

		// ------------------------------------------------------------
		#region Public methods (3)
		// ------------------------------------------------------------

		/// <summary>
		/// Adds a new node with the given bounds to the graph.
		/// </summary>
		/// <param name="bounds">
		/// The initial bounds of the node.
		/// </param>
		/// <param name="ignore">
		/// Whether the node is supposed to be ignored by layout operations or not.
		/// </param>
		/// <returns>
		/// The new node.
		/// </returns>
		public GraphNode AddNode(Rect bounds, bool ignore)
		{
			// The bounds are applied after the node is added, so the node is already in Nodes with
			// zero size and position until Resize runs.
			GraphNode node = AddNode();
			node.Resize(bounds);
			node.Ignore = ignore;
			return node;
		}


		/// <summary>
		/// Adds a new node to the graph
		/// </summary>
		/// <returns>
		/// The new node
		/// </returns>
		public GraphNode AddNode()
		{
			// The GraphNode constructor is internal, so nodes come only from here within this
			// model.
			GraphNode node = new GraphNode();
			_nodesCollection.Add(node);
			return node;
		}

		/// <summary>
		/// Adds a new edge between to nodes
		/// </summary>
		/// <param name="source">
		/// The source node
		/// </param>
		/// <param name="sink">
		/// The sink node
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// Thrown if either <paramref name="source"/> or <paramref name="sink"/> is null.
		/// </exception>
		/// <returns>
		/// The new edge
		/// </returns>
		public GraphEdge AddEdge(GraphNode source, GraphNode sink)
		{
			// Both checks run before any mutation, so a failed call leaves the graph unchanged.
			Contract.Requires<ArgumentNullException>(source != null, "Source cannot be null.");
			Contract.Requires<ArgumentNullException>(sink != null, "Sink cannot be null.");

			// Contains compares references and is linear, so adding an edge costs O(node count). A
			// node created by another Graph is adopted into this one, while that graph still lists
			// it.
			if (!_nodesCollection.Contains(source))
			{
				_nodesCollection.Add(source);
			}
			if (!_nodesCollection.Contains(sink))
			{
				_nodesCollection.Add(sink);
			}
			// The edge constructor registers itself with both nodes. Calling the same pair again
			// creates a second, parallel edge, because duplicates are not checked.
			GraphEdge edge = new GraphEdge(source, sink);
			_edgesCollection.Add(edge);
			return edge;
		}

		#endregion Public methods
	}
}
