using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRINENOR.Shapes.Common.Interactivity.Utils;

namespace BRINENOR.Shapes.Common.Interactivity
{
	/// <summary>
	/// Represents a drag decorator control that appears when dragging shapes.
	/// </summary>
	[TemplateVisualState(Name = NoneState, GroupName = "EffectStates")]
	[TemplateVisualState(Name = CopyState, GroupName = "EffectStates")]
	public class ShapeDragDecorator : ContentControl
	{
		#region Constants

		public const string NoneState = "None";
		public const string CopyState = "Copy";

		#endregion
		#region Fields

		public static readonly DependencyProperty IconPositionProperty = DependencyProperty.Register("IconPosition", typeof(Point), typeof(ShapeDragDecorator), null);

		#endregion
		#region Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeDragDecorator"/> class.
		/// </summary>
		public ShapeDragDecorator()
		{
			this.DefaultStyleKey = typeof(ShapeDragDecorator);
		}

		#endregion
		#region Properties

		public Point IconPosition
		{
			// Contract verification is turned off for this getter.
			[ContractVerification(false)]
			get { return (Point)this.GetValue(IconPositionProperty); }
			set { this.SetValue(IconPositionProperty, value); }
		}

		#endregion
		#region Methods

		/// <summary>
		/// Updates the drag decorator state.
		/// </summary>
		/// <param name="isOnDropTarget">if set to <c>true</c> is on drop target.</param>
		public void UpdateState(bool isOnDropTarget)
		{
			if (isOnDropTarget)
			{
				// The Copy state marks a spot where a drop is possible.
				VisualStateManager.GoToState(this, CopyState, true);
			}
			else
			{
				VisualStateManager.GoToState(this, NoneState, true);
			}
		}

		/// <summary>
		/// Updates the position of the decorator.
		/// </summary>
		/// <param name="eventArgs">The event arguments.</param>
		public void UpdatePosition(MouseThumbEventArgs eventArgs)
		{
			Contract.Requires<ArgumentNullException>(eventArgs != null, "Event arguments cannot be null.");

			// The position is measured against the parent overlay, so the translation is the
			// cursor's movement since the drag began.
			var position = eventArgs.GetPosition((UIElement)VisualTreeHelper.GetParent(this));
			var transform = new TranslateTransform();
			transform.X = position.X - eventArgs.MouseStartPosition.X;
			transform.Y = position.Y - eventArgs.MouseStartPosition.Y;
			// Each call replaces the transform, so the decorator is not offset twice.
			this.RenderTransform = transform;
		}

		#endregion
	}
}
