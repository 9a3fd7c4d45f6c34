#region Using directives


#endregion

namespace BRINENOR.Layout
{
	/// <summary>
	/// Represent an orientation.
	/// </summary>
	public enum GraphNodePortOrientation
	{
		/// <summary>
		/// Represent a non-defined orientation which allows the layouting algorithms to chosoe whatever they want.
		/// </summary>
		None,
		/// <summary>
		/// Left orientation
		/// </summary>
		Left,
		/// <summary>
		/// Right orientation
		/// </summary>
		Right,
		/// <summary>
		/// Top/Up orientation
		/// </summary>
		Top,
		/// <summary>
		/// Bottom/Down orientation
		/// </summary>
		Bottom,
		/// <summary>
		/// Center orientation
		/// </summary>
		Center
	}
}
