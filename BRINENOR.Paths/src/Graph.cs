namespace BRINENOR.Paths
{
	/// <summary>
	/// Represents an valued, directed graph.
	/// </summary>
	public class Graph
	{
		/// <summary>
		/// The nodes within the graph.
		/// </summary>
		private readonly GraphNodeCollection _nodes = new GraphNodeCollection();

		/// <summary>
		/// Gets the nodes of the graph.
		/// </summary>
		/// <value>The graph nodes.</value>
		public GraphNodeCollection Nodes
		{
			get { return _nodes; }
		}
	}
}
