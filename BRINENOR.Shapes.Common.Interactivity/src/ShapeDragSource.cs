using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common.Interactivity
{
	/// <summary>
	/// Represents the source of a drag operation for a shape. Raised event during the dragging can be handled to change the dragged item.
	/// </summary>
	public class ShapeDragSource : ContentControl
	{
		#region Constants

		public static readonly DependencyProperty DecoratorStyleProperty = DependencyProperty.Register("DecoratorStyle", typeof(Style), typeof(ShapeDragSource), new PropertyMetadata(null));
		public static readonly DependencyProperty IsEnableMultipleDroppingProperty = DependencyProperty.Register("IsEnableMultipleDropping", typeof(bool), typeof(ShapeDragSource), new PropertyMetadata(true));
		public static readonly DependencyProperty MultipleDroppingKeyProperty = DependencyProperty.Register("MultipleDroppingKey", typeof(Key), typeof(ShapeDragSource), new PropertyMetadata(Key.Space));

		#endregion
		#region Fields

		private MouseThumbEventArgs _mouseEventArgs;
		private bool _isDragging;
		private bool _wasKeyPressed;
		private Point _mouseOffsetForDrop;
		private Canvas _overlay;
		private IShape _shape;
		private ShapeDragDecorator _dragDecorator;

		#endregion
		#region Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeDragSource"/> class.
		/// </summary>
		public ShapeDragSource()
		{
			this.DefaultStyleKey = typeof(ShapeDragSource);
			var mouseThumb = new MouseThumb();
			mouseThumb.DragStarted += this.thumb_DragStarted;
			mouseThumb.DragDelta += this.thumb_DragDelta;
			mouseThumb.DragCompleted += this.thumb_DragCompleted;
			// The thumb is bound to this control, so dragging starts from the palette item itself.
			mouseThumb.Bind(this, x => x);
		}

		#endregion
		#region Properties

		[ContractVerification(false)]
		protected Panel Overlay
		{
			get
			{
				if (this._overlay == null)
				{
					// The overlay is created lazily as a Canvas in the first Panel under the
					// visual root, so the decorator can draw above all content.
					Panel parent = VisualTree.GetRoot(this).GetChildObject<Panel>();
					try
					{
						this._overlay = new Canvas();
						parent.Children.Add(this._overlay);
					}
					catch
					{
						// Any failure, including a missing root panel, is reported as this
						// exception, and the next drag tries again.
						this._overlay = null;
						throw new InvalidOperationException("Could not create an overlay for the drag source.");
					}
				}

				return this._overlay;
			}
		}

		[ContractVerification(false)]
		protected ShapeDragDecorator Decorator
		{
			get
			{
				if (this._dragDecorator == null)
				{
					// The overlay is taken first, so a failure to create it leaves no unattached
					// decorator behind for the next drag.
					Panel overlay = this.Overlay;
					this._dragDecorator = this.CreateDragDecorator();
					this._dragDecorator.Style = this.DecoratorStyle;
					// A disabled decorator does not take input while it follows the cursor.
					this._dragDecorator.IsEnabled = false;
					overlay.Children.Add(this._dragDecorator);
				}

				return this._dragDecorator;
			}
		}

		/// <summary>
		/// Gets or sets the style applied to the drag decorator when the shape is dragged.
		/// </summary>
		public Style DecoratorStyle
		{
			get { return (Style)this.GetValue(DecoratorStyleProperty); }
			set { this.SetValue(DecoratorStyleProperty, value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether ability to drop multiple shapes is enabled, holding down the <see cref="MultipleDroppingKey"/> key.
		/// By default the ability is enabled.
		/// </summary>
		public bool IsEnableMultipleDropping
		{
			[ContractVerification(false)]
			get { return (bool)this.GetValue(IsEnableMultipleDroppingProperty); }
			set { this.SetValue(IsEnableMultipleDroppingProperty, value); }
		}

		/// <summary>
		/// Gets or sets the key which enables multiple dropping.
		/// By default is the <see cref="Key.Space"/> key.
		/// </summary>
		public Key MultipleDroppingKey
		{
			[ContractVerification(false)]
			get { return (Key)this.GetValue(MultipleDroppingKeyProperty); }
			set { this.SetValue(MultipleDroppingKeyProperty, value); }
		}

		#endregion
		#region Events

		/// <summary>
		/// Request shape to be dropped. Custom logic can be injected by handling the event, changing the requested shape.
		/// </summary>
		public event EventHandler<ShapeDragStartingEventArgs> ShapeDragStarting;

		protected virtual void OnShapeDragStarting(ShapeDragStartingEventArgs e)
		{
			if (this.ShapeDragStarting != null)
			{
				this.ShapeDragStarting(this, e);
			}
		}

		#endregion
		#region Methods

		protected virtual ShapeDragDecorator CreateDragDecorator()
		{
			return new ShapeDragDecorator();
		}

		protected override void OnKeyUp(KeyEventArgs e)
		{
			var mouseEventArgs = this._mouseEventArgs;
			// Each release of the key while dragging drops a copy at the cursor, and no drop
			// happens at the end of the drag.
			if (mouseEventArgs != null && this.IsEnableMultipleDropping && this.MultipleDroppingKey == e.Key)
			{
				if (this._isDragging)
				{
					this.TryDrop(mouseEventArgs, true);
					// Focus is taken back so later releases of the key still reach this control.
					this.Focus();
				}
				this._wasKeyPressed = true;
			}

			base.OnKeyUp(e);
		}

		private void thumb_DragStarted(object sender, MouseThumbEventArgs e)
		{
			this._wasKeyPressed = false;
			this.Focus();
			this.RequestShape();
			this.Decorator.Visibility = Visibility.Visible;
			this.Decorator.UpdateState(false);
			this.Decorator.UpdatePosition(e);
			this.Decorator.Content = this._shape;
			// The grab point inside the decorator is taken after UpdatePosition has placed it at
			// the cursor.
			this._mouseOffsetForDrop = e.GetPosition(this._dragDecorator);

			this.OnShapeDragStarted();
			this._isDragging = true;
		}

		private void RequestShape()
		{
			if (this.Content == null)
			{
				throw new InvalidOperationException("Content cannot be null.");
			}

			var args = new ShapeDragStartingEventArgs(this.Content);
			this.OnShapeDragStarting(args);

			var shapeFromEventArgs = args.Shape;
			// A shape set by a ShapeDragStarting handler wins over Content.
			var shape = shapeFromEventArgs != null ? shapeFromEventArgs : this.Content as IShape;

			if (shape == null)
			{
				throw new InvalidOperationException("Original shape could not be calculated.");
			}

			// A clone is dragged, so the palette item itself never goes into a diagram.
			this._shape = shape.Clone();
		}

		private void thumb_DragDelta(object sender, MouseThumbEventArgs e)
		{
			// The icon is placed 15 units below and right of the previous grab point.
			var iconPosition = new Point(this._mouseOffsetForDrop.X + 15, this._mouseOffsetForDrop.Y + 15);

			var dropTarget = this.GetDiagramDropTarget(e);

			this.Decorator.UpdateState(dropTarget != null);
			this.Decorator.UpdatePosition(e);
			this.Decorator.IconPosition = iconPosition;

			this._mouseEventArgs = e;
			this._mouseOffsetForDrop = e.GetPosition(this._dragDecorator);

			this.OnShapeDragging();
		}

		private void thumb_DragCompleted(object sender, MouseThumbEventArgs e)
		{
			//Clear decorator.
			this.Decorator.Content = null;
			this.Decorator.UpdatePosition(e);
			this.Decorator.Visibility = Visibility.Collapsed;

			// After a key drop, the final drop on mouse release is skipped to avoid one extra
			// shape.
			if (!this._wasKeyPressed)
			{
				this.TryDrop(e, false);
			}

			this.OnShapeDragCompleted();
			this._isDragging = false;
		}

		private void TryDrop(MouseThumbEventArgs mouseEventArgs, bool cloneShape)
		{
			var dropTarget = this.GetDiagramDropTarget(mouseEventArgs);

			if (dropTarget != null)
			{
				var shape = this._shape;
				// Key drops clone each time so that each dropped shape is its own instance.
				if (cloneShape && shape != null)
				{
					shape = shape.Clone();
				}

				if (shape != null)
				{
					var args = new ShapeDragEventArgs(shape, mouseEventArgs, this._mouseOffsetForDrop);
					dropTarget.NotifyShapeDrop(args);
				}
			}
		}

		[ContractVerification(false)]
		[Pure]
		private DiagramDropTarget GetDiagramDropTarget(MouseThumbEventArgs e)
		{
			Point mousePosition = e.GetPosition(VisualTree.GetRoot(this));

			var hitTestElements = VisualTreeHelper.FindElementsInHostCoordinates(mousePosition, VisualTree.GetRoot(this));

			var dropTargets = hitTestElements.OfType<DiagramDropTarget>();
			// When several drop targets are hit, the one that has no other hit target as a child
			// is chosen, which is the innermost.
			return dropTargets.FirstOrDefault(x => !dropTargets.Where(y => y != x).Any(y => x.IsChild(y)));
		}

		/// <summary>
		/// Raises when a drag operation has started.
		/// </summary>
		protected virtual void OnShapeDragStarted()
		{
		}

		/// <summary>
		/// Raises when the dragged shape is dragged.
		/// </summary>
		protected virtual void OnShapeDragging()
		{
		}

		/// <summary>
		/// Raises when a drag operation has completed.
		/// </summary>
		protected virtual void OnShapeDragCompleted()
		{
		}

		#endregion
	}
}
