using System.Diagnostics.Contracts;
using BRINENOR.Utils.Windows.Interactivity;

namespace BRINENOR.Shapes.Common.Interactivity {
	/// <summary>
	/// Provides a special <see cref="CompositeAdorner{T}"/> for <see cref="NodeBase"/> shapes.
	/// </summary>
	public class NodeBaseCompositeAdorner : CompositeAdorner<NodeBase> {


		#region Initialization

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeBaseCompositeAdorner"/> class.
		/// </summary>
		/// <param name="adorners"> The child adorners that defines this composite. </param>
		public NodeBaseCompositeAdorner(params Adorner<NodeBase>[] adorners)
			: base(adorners) {
			// PRECONDITIONS
			Contract.Requires(adorners != null);
		}

		/// <summary>
		/// Called after the adorner is attached to an AssociatedObject.
		/// </summary>
		protected override void OnAttached() {
			// After any move or resize of the node, the child adorners are invalidated so they
			// redraw around the new bounds.
			this.AssociatedObject.Transformed += this.AssociatedObject_Transformed;
			base.OnAttached();
		}

		/// <summary>
		/// Called when the adorner is being detached from its AssociatedObject.
		/// </summary>
		protected override void OnDetaching() {
			this.AssociatedObject.Transformed -= this.AssociatedObject_Transformed;
			base.OnDetaching();
		}
		#endregion


		#region Event Handling

		private void AssociatedObject_Transformed(object sender, ValueChangedEventArgs<INode, Transformation> e) {
			this.Invalidate();
		}
		#endregion


	}
}
