using System;

namespace BRINENOR.Shapes.Common.Interactivity {
	/// <summary>
	/// Provides event arguments for the <see cref="CreatingConnectedNodeEvent"/> event.
	/// </summary>
	public sealed class CreatingConnectedNodeEventArgs : EventArgs {
		/// <summary>
		/// Gets or sets the node to be added.
		/// </summary>
		public INode NewNode { get; set; }
	}
}
