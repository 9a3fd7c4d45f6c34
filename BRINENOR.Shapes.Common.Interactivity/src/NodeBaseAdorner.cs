using System.Windows;
using System.Windows.Controls;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Utils.Mathematics;
using BRINENOR.Shapes.Common;
namespace BRINENOR.Shapes.Common.Interactivity
{
	/// <summary>
	/// Adorner around a node shape.
	/// </summary>
	public class NodeBaseAdorner<T> : ShapeBaseAdorner<T> where T : NodeBase
	{
		#region Life cycle

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeBaseAdorner&lt;T&gt;"/> class.
		/// </summary>
		protected NodeBaseAdorner()
		{
		}

		/// <summary>
		/// Called when this behavior is attached to an AssociatedObject.
		/// </summary>
		protected override void OnAttached()
		{
			// Subscribed before base.OnAttached, so the handler is in place before the base class
			// may change visibility and trigger a layout pass.
			AssociatedObject.Transformed += AssociatedObject_Transformed;
			base.OnAttached();
		}

		/// <summary>
		/// Called when the behavior is getting detached from its AssociatedObject, but before it has actually occurred.
		/// </summary>
		protected override void OnDetaching()
		{
			AssociatedObject.Transformed -= AssociatedObject_Transformed;
			base.OnDetaching();
		}

		/// <summary>
		/// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Runs after the template exists, so the adorner is laid out against the freshly
			// created template parts.
			Invalidate();
		}

		private void AssociatedObject_Transformed(object sender, ValueChangedEventArgs<INode, Transformation> e)
		{ 
			// Any transform of the node, such as a move, resize or rotation, makes the adorner
			// recompute its layout.
			Invalidate();
		}

		#endregion
	}
}
