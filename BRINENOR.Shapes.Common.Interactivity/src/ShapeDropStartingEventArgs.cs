using System;
using System.Diagnostics.Contracts;

namespace BRINENOR.Shapes.Common.Interactivity
{
	/// <summary>
	/// Represents the arguments for the beginning of dropping a shape.
	/// </summary>
	public sealed class ShapeDropStartingEventArgs : EventArgs
	{
		#region Fields

		private readonly IShape _shape;

		#endregion
		#region Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeDropStartingEventArgs"/> class.
		/// </summary>
		/// <param name="shape">The shape.</param>
		public ShapeDropStartingEventArgs(IShape shape)
		{
			Contract.Requires<ArgumentNullException>(shape != null, "Shape cannot be null.");

			this._shape = shape;
		}

		#endregion
		#region Properties

		public IShape Shape
		{
			get { return this._shape; }
		}

		/// <summary>
		/// Set by a handler to mark that it has dealt with the drop itself.
		/// </summary>
		public bool IsHandled { get; set; }

		#endregion
	}
}
