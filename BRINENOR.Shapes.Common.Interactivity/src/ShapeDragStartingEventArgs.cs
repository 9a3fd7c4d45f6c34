using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common.Interactivity
{
	/// <summary>
	/// Represents the arguments for the beginning of dragging a shape.
	/// </summary>
	public sealed class ShapeDragStartingEventArgs : EventArgs
	{
		#region Fields

		private readonly object _draggedItem;

		#endregion
		#region Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeDragStartingEventArgs"/> class.
		/// </summary>
		/// <param name="draggedItem">The dragged item.</param>
		public ShapeDragStartingEventArgs(object draggedItem)
		{
			// The dragged item is the source's Content, which RequestShape checks for null
			// beforehand.
			Contract.Requires<ArgumentNullException>(draggedItem != null, "Dragged item cannot be null.");

			this._draggedItem = draggedItem;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Gets or sets the shape.
		/// </summary>
		public IShape Shape { get; set; }

		public object DraggedItem
		{
			get { return this._draggedItem; }
		}

		#endregion
	}
}
