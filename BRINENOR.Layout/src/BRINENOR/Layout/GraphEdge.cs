#region Using directives

using System.Diagnostics.Contracts;

#endregion

namespace BRINENOR.Layout
{
	/// <summary>
	/// Represent a graph edge
	/// </summary>
	public class GraphEdge
	{
		// ------------------------------------------------------------
		#region Fields (3)
		// ------------------------------------------------------------

		private GraphNode _source;
		/// <summary>
		/// Source and sink are set only by the constructor and never change, so the node edge lists
		/// stay consistent.
		/// </summary>
		private GraphNode _sink;

		/// <summary>
		/// Any property that an edge may have
		/// </summary>
		public object Tag { get; set; }

		#endregion Fields

		// ------------------------------------------------------------
		#region Public properties (8)
		// ------------------------------------------------------------

		/// <summary>
		/// The source node
		/// </summary>
		public GraphNode Source
		{
			get { return _source; }
			private set { _source = value; }
		}

		/// <summary>
		/// The "orientation" of the connection to the source node.
		/// </summary>
		public GraphNodePortOrientation SourcePortOrientation { get; set; }

		/// <summary>
		/// The sink node
		/// </summary>
		public GraphNode Sink
		{
			get { return _sink; }
			private set { _sink = value; }
		}

		/// <summary>
		/// The "orientation" of the connection to the sink node.
		/// </summary>
		public GraphNodePortOrientation SinkPortOrientation { get; set; }

		#endregion Public properties

		// ------------------------------------------------------------
		#region Internal methods (1)
		// ------------------------------------------------------------

		internal GraphEdge(GraphNode node1, GraphNode node2)
		{
			// Source must be assigned before notifying, because the node compares edge.Source with
			// itself to file the edge as outgoing. At the first notify Sink is still null, so only
			// the outgoing list grows.
			Source = node1;
			Source.NotifyEdgeAssigned(this);
			// When source and sink are the same node, that node is notified twice. The edge then
			// appears twice in its Edges list and once in each of outgoing and incoming.
			Sink = node2;
			Sink.NotifyEdgeAssigned(this);
		}

		#endregion Internal methods
	}
}
