namespace BRINENOR.Layout
{
	/// <summary>
	/// Interface for layout algorithms
	/// </summary>
	public interface ILayout
	{
		#region Public methods (1)

		/// <summary>
		/// Performs a layout operation on the given graph
		/// </summary>
		/// <param name="graph">
		/// The graph to alayout
		/// </param>
		/// <returns>
		/// A <see cref="LayoutResult"/> object.
		/// </returns>
		LayoutResult Arrange(Graph graph);

		#endregion Public methods
	}
}
