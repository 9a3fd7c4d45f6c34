using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Paths
{
	/// <summary>
	/// Represents an edge between two nodes with specified costs for the edge.
	/// </summary>
	public class GraphEdge
	{
		/// <summary>Gets the first node.</summary>
		/// <value>The first node.</value>
		public GraphNode Node1 { get; private set; }

		/// <summary>Gets the second node.</summary>
		/// <value>The second node.</value>
		public GraphNode Node2 { get; private set; }

		/// <summary>
		/// Gets or sets the costs for this edge.
		/// </summary>
		/// <value>The costs.</value>
		public double Costs { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphEdge"/> class.
		/// </summary>
		public GraphEdge()
		{
			// A new edge is unusable by the default cost rule until Costs is set.
			Costs = Double.PositiveInfinity;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GraphEdge"/> class.
		/// </summary>
		/// <param name="node1">The first node.</param>
		/// <param name="node2">The second node.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="node1" /> is <see langword="null" />.
		/// <para>
		/// -or-
		/// </para>
		/// <paramref name="node2" /> is <see langword="null" />.
		/// </exception>
		public GraphEdge(GraphNode node1, GraphNode node2)
			: this()
		{
			Contract.Requires<ArgumentNullException>(node1 != null, "First node cannot be null.");
			Contract.Requires<ArgumentNullException>(node2 != null, "Second node cannot be null.");

			Connect(node1, node2);
		}

		/// <summary>
		/// Connects the specified nodes.
		/// </summary>
		/// <param name="node1">The first node.</param>
		/// <param name="node2">The second node.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="node1" /> is <see langword="null" />.
		/// <para>
		/// -or-
		/// </para>
		/// <paramref name="node2" /> is <see langword="null" />.
		/// </exception>
		public static void ConnectNodes(GraphNode node1, GraphNode node2)
		{
			Contract.Requires<ArgumentNullException>(node1 != null, "First node cannot be null.");
			Contract.Requires<ArgumentNullException>(node2 != null, "Second node cannot be null.");

			// The edge is kept alive only through the two nodes' edge lists.
			var edge = new GraphEdge();
			edge.Connect(node1, node2);
		}

		/// <summary>
		/// Connects the specified nodes.
		/// </summary>
		/// <param name="node1">The first node.</param>
		/// <param name="node2">The second node.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="node1" /> is <see langword="null" />.
		/// <para>
		/// -or-
		/// </para>
		/// <paramref name="node2" /> is <see langword="null" />.
		/// </exception>
		public void Connect(GraphNode node1, GraphNode node2)
		{
			Contract.Requires<ArgumentNullException>(node1 != null, "First node cannot be null.");
			Contract.Requires<ArgumentNullException>(node2 != null, "Second node cannot be null.");

			// Connecting again first detaches the edge from its old ends.
			Reset();
			Node1 = node1;
			Node1.NotifyEdgeAssigned(this);

			Node2 = node2;
			Node2.NotifyEdgeAssigned(this);
		}

		/// <summary>
		/// Resets this edge.
		/// </summary>
		public void Reset()
		{
			// Safe to call repeatedly; ends already cleared are skipped.
			if (Node1 != null)
			{
				Node1.NotifyEdgeRemoved(this);
				Node1 = null;
			}

			if (Node2 != null)
			{
				Node2.NotifyEdgeRemoved(this);
				Node2 = null;
			}
		}
	}
}
