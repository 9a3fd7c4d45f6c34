using System;
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Controls;

namespace BRINENOR.Shapes.Common.Interactivity {
	/// <summary>
	/// Provides an area where a <see cref="Diagram"/> can provide shapes for dragging.
	/// </summary>
	public class DiagramDropTarget : ContentControl {
		#region Events

		/// <summary>
		/// Occurs when a shape drop is starting.
		/// </summary>
		public event EventHandler<ShapeDropStartingEventArgs> ShapeDropStarting;

		/// <summary>
		/// Raises the <see cref="ShapeDropStarting"/> event.
		/// </summary>
		/// <param name="e"> Event argument data. </param>
		protected virtual void OnShapeDropStarting(ShapeDropStartingEventArgs e) {
			Contract.Requires<ArgumentNullException>(e != null, "Event args cannot be null.");

			// Get invocation list
			EventHandler<ShapeDropStartingEventArgs> handler = this.ShapeDropStarting;
			if (handler != null) {
				// Listeners are called one at a time so that the first one setting IsHandled stops
				// the rest from being called.
				foreach (EventHandler<ShapeDropStartingEventArgs> listener in handler.GetInvocationList()) {
					if (listener != null) {
						// Invoke listener
						listener(this, e);
						if (e.IsHandled) {
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Occurs when a shape is dropped.
		/// </summary>
		public event EventHandler<ShapeEventArgs> ShapeDropped;

		/// <summary>
		/// Raises the <see cref="ShapeDropped"/> event.
		/// </summary>
		/// <param name="e"> Event argument data. </param>
		protected virtual void OnShapeDropped(ShapeEventArgs e) {
			EventHandler<ShapeEventArgs> handler = this.ShapeDropped;
			if (handler != null) {
				handler(this, e);
			}
		}

		#endregion


		#region Dependency Properties

		/// <summary>
		/// Holds the IsAdjustingPosition dependency property.
		/// </summary>
		public static readonly DependencyProperty IsAdjustingPositionProperty = DependencyProperty.Register("IsAdjustingPosition", typeof(bool), typeof(DiagramDropTarget), new PropertyMetadata(true));

		/// <summary>
		/// Holds the IsDroppedShapeEnabled dependency property.
		/// </summary>
		public static readonly DependencyProperty IsDroppedShapeEnabledProperty = DependencyProperty.Register("IsDroppedShapeEnabled", typeof(bool), typeof(DiagramDropTarget), new PropertyMetadata(true));

		/// <summary>
		/// Holds the IsTransactional dependency property.
		/// </summary>
		public static readonly DependencyProperty IsTransactionalProperty = DependencyProperty.Register("IsTransactional", typeof(bool), typeof(DiagramDropTarget), new PropertyMetadata(true));

		/// <summary>
		/// Gets or sets whether a dropped shape will follow the mouse cursor.
		/// </summary>
		public bool IsAdjustingPosition {
			[ContractVerification(false)]
			get { return (bool)GetValue(IsAdjustingPositionProperty); }
			set { SetValue(IsAdjustingPositionProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether shapes dropped on the diagram are enabled.
		/// </summary>
		public bool IsDroppedShapeEnabled {
			[ContractVerification(false)]
			get { return (bool)GetValue(IsDroppedShapeEnabledProperty); }
			set { SetValue(IsDroppedShapeEnabledProperty, value); }
		}

		/// <summary>
		/// Gets or sets whether the drag drop will be handled transactionally.
		/// </summary>
		public bool IsTransactional {
			[ContractVerification(false)]
			get { return (bool)GetValue(IsTransactionalProperty); }
			set { SetValue(IsTransactionalProperty, value); }
		}

		#endregion


		#region Information

		/// <summary>
		/// Gets the diagram hosted as content.
		/// </summary>
		protected Diagram Diagram {
			get {
				return Content as Diagram;
			}
		}

		#endregion


		#region Initialization

		/// <summary>
		/// Initializes a new instance of the <see cref="DiagramDropTarget"/> class.
		/// </summary>
		public DiagramDropTarget() {
			this.DefaultStyleKey = typeof(DiagramDropTarget);
		}

		/// <summary>
		/// Called when the content changes; only a <see cref="Diagram"/> is accepted.
		/// </summary>
		/// <param name="oldContent"> The old content. </param>
		/// <param name="newContent"> The new content. </param>
		protected override void OnContentChanged(object oldContent, object newContent) {
			// Null content is allowed; any non-Diagram content throws, which the Diagram property
			// relies on.
			if (newContent != null) {
				if (!(newContent is Diagram)) {
					throw new ArgumentException("Content must be a Diagram.");
				}
			}

			base.OnContentChanged(oldContent, newContent);
		}
		#endregion


		#region Drag Drop

		internal void NotifyShapeDrop(ShapeDragEventArgs args) {
			this.OnDrop(args);
		}

		/// <summary>
		/// Called when a shape is dropped.
		/// </summary>
		[ContractVerification(false)]
		protected virtual void OnDrop(ShapeDragEventArgs args) {
			IShape shape = args.Shape;

			// Notify shape drop starting and determine if it is handled
			ShapeDropStartingEventArgs startingArgs = new ShapeDropStartingEventArgs(shape);
			// Position and flags below are applied even when a listener handled the drop; only
			// adding the shape to the diagram is skipped.
			this.OnShapeDropStarting(startingArgs);

			// If desired, update shape position to mouse pointer position
			if (this.IsAdjustingPosition) {
				// The mouse offset is the grab point inside the shape. For example, a drop at
				// (200, 150) grabbed at (20, 10) moves the shape to (180, 140), keeping it under
				// the cursor.
				Point mousePoint = args.GetPosition(this.Diagram);
				mousePoint.X -= args.MouseOffset.X;
				mousePoint.Y -= args.MouseOffset.Y;
				shape.Move(mousePoint);
			}

			// Set node-specific properties
			INode nodeShape = shape as INode;
			if (nodeShape != null) {
				nodeShape.IsConnectable = this.IsDroppedShapeEnabled;
			}

			// Set generic properties
			shape.IsEditable = this.IsDroppedShapeEnabled;
			shape.IsEnabled = true;

			// Add child to parent only if not handled!
			if (!startingArgs.IsHandled) {
				// The add and the drop notification are grouped into one transaction, so they are
				// recorded and undone as a single step.
				if (this.IsTransactional) {
					this.Diagram.StateTracker.StartTransaction("Drop Shape");
				}

				this.Diagram.AddShape(shape);
				shape.NotifyDropped();

				if (this.IsTransactional) {
					this.Diagram.StateTracker.CommitTransaction();
				}
			}

			// Raised whether or not the drop was handled, so listeners also see handled shapes.
			this.OnShapeDropped(new ShapeEventArgs(shape));
		}

		#endregion


	}
}
