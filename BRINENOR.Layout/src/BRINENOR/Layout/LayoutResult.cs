#region Using directives

using System;
using System.Collections.ObjectModel;
using System.Diagnostics.Contracts;

#endregion

namespace BRINENOR.Layout
{
	/// <summary>
	/// Contains information about the result of a layout operation
	/// </summary>
	public sealed class LayoutResult
	{
		#region Fields (2)

		/// <summary>
		/// Filled by the layout algorithm; this class never adds to it, and it starts empty.
		/// </summary>
		private readonly Collection<GraphNode> _handlesNodes;
		private Graph _graph;

		#endregion Fields

		#region Public properties (3)

		/// <summary>
		/// The nodes that have been layouted
		/// </summary>
		public Collection<GraphNode> HandlesNodes
		{
			get { return _handlesNodes; }
		}

		/// <summary>
		/// The altered graph
		/// </summary>
		public Graph Graph
		{
			get { return _graph; }
			// Private so the result stays bound to the graph passed to the constructor.
			private set { _graph = value; }
		}

		#endregion Public properties

		#region Constructor (1)

		/// <summary>
		/// Initializes a new instance of the <see cref="LayoutResult"/> class.
		/// </summary>
		/// <param name="graph">
		/// The graph to layout.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// Thrown if <paramref name="graph"/> is null.
		/// </exception>
		public LayoutResult(Graph graph)
		{
			// A null graph is rejected before anything is created, so Graph is never null
			// afterwards.
			Contract.Requires<ArgumentNullException>(graph != null, "Graph cannot be null.");
			_handlesNodes = new Collection<GraphNode>();
			Graph = graph;
		}

		#endregion Constructor
	}
}
