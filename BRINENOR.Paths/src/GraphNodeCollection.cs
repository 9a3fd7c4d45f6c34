using System.Collections.ObjectModel;

namespace BRINENOR.Paths
{
	/// <summary>
	/// A collection of graph nodes.
	/// </summary>
	public class GraphNodeCollection : Collection<GraphNode>
	{
	}
}
