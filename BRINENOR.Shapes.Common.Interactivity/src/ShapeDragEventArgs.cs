using System;
using System.Diagnostics.Contracts;
using System.Windows;
using BRINENOR.Shapes.Common.Interactivity.Utils;

namespace BRINENOR.Shapes.Common.Interactivity
{
	/// <summary>
	/// Represents the arguments for the end of dragging a shape.
	/// </summary>
	public sealed class ShapeDragEventArgs : EventArgs
	{
		#region Fields

		/// <summary>
		/// Kept so that handlers can get the drop position relative to any element.
		/// </summary>
		private readonly MouseThumbEventArgs _mouseEventArgs;
		private readonly IShape _shape;

		#endregion
		#region Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeDragEventArgs"/> class.
		/// </summary>
		/// <param name="shape">The shape being dragged.</param>
		/// <param name="mouseEventArgs">The mouse event args.</param>
		/// <param name="mouseOffset">The mouse offset on the shape.</param>
		public ShapeDragEventArgs(IShape shape, MouseThumbEventArgs mouseEventArgs, Point mouseOffset)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");
			Contract.Requires<ArgumentNullException>(mouseEventArgs != null, "Mouse event args cannot be null.");

			this._shape = shape;
			this._mouseEventArgs = mouseEventArgs;
			this.MouseOffset = mouseOffset;
		}

		#endregion
		#region Properties

		/// <summary>
		/// Where the cursor was inside the decorator, used to place the dropped shape under the
		/// cursor.
		/// </summary>
		public Point MouseOffset { get; private set; }

		public IShape Shape
		{
			get { return this._shape; }
		}

		#endregion
		#region Methods

		public Point GetPosition(UIElement relativeTo)
		{
			return this._mouseEventArgs.GetPosition(relativeTo);
		}

		#endregion
	}
}
