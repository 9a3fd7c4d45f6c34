/*
 * Moves the diagram's selected shapes by mouse drag through MouseThumb or by arrow and WASD keys,
 * and wraps each movement in one state-tracker transaction. StartMovement opens the transaction
 * and snapshots every selected shape into a container, MoveShapes applies offsets with optional
 * grid snapping, and StopMovement restores collision avoidance, invalidates the connections that
 * nodes touched and commits. For keys, the first press starts the movement and a repeat timer,
 * each tick moves by a growing step, and a release arms a stop timer whose tick ends the movement.
 * Presses that follow each other within that delay therefore share one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Utils;
using BRINENOR.Utils.Mathematics;

namespace BRINENOR.Shapes.Common.Interactivity
{
	/// <summary>
	/// Provides shape movement functionality.
	/// </summary>
	public sealed class ShapeBaseMovementBehavior : ShapeBaseBehavior<ShapeBase>
	{
		#region Fields

		/// <summary>
		/// Delay after a key release or focus loss before a key movement is committed; a new key
		/// press inside it stops the timer and keeps the same transaction open.
		/// </summary>
		private static readonly TimeSpan IntervalMovementStop = TimeSpan.FromSeconds(1);
		/// <summary>
		/// Repeat rate while a key is held; each tick moves once and then raises the step by one.
		/// </summary>
		private static readonly TimeSpan IntervalMovement = TimeSpan.FromSeconds(0.4);

		/// <summary>
		/// Filled by StartMovement, read by MoveShapes and emptied by StopMovement, so it is empty
		/// whenever no movement is open.
		/// </summary>
		private readonly List<TargetShapeContainer> _containers = new List<TargetShapeContainer>();
		private readonly DispatcherTimer _movementTimer = new DispatcherTimer();
		private readonly DispatcherTimer _movementStopTimer = new DispatcherTimer();
		private bool _isLeftPressed;
		private bool _isRightPressed;
		private bool _isUpPressed;
		private bool _isDownPressed;
		/// <summary>
		/// Pixels per key move. Holding Right for three ticks moves by 1, then 2, then 3, which is
		/// 6 in total.
		/// </summary>
		private int _movementStep = 1;
		/// <summary>
		/// True from the key press that opens a transaction until the stop timer commits it.
		/// </summary>
		private bool _isMoving;
		/// <summary>
		/// Set by a tick so that the release adds no extra move. It is reset on every release.
		/// </summary>
		private bool _isMovedByTimer;

		#endregion
		#region Constructors and destructors

		/// <summary>
		/// Initializes a new instance of the <see cref="ShapeBaseMovementBehavior"/> class.
		/// </summary>
		public ShapeBaseMovementBehavior()
		{
			this.MouseThumb.DragStarted += this.MouseThumb_DragStarted;
			this.MouseThumb.DragDelta += this.MouseThumb_DragDelta;
			this.MouseThumb.DragCompleted += this.MouseThumb_DragCompleted;

			this._movementTimer.Interval = IntervalMovement;
			this._movementTimer.Tick += this.movementTimer_Tick;

			this._movementStopTimer.Interval = IntervalMovementStop;
			this._movementStopTimer.Tick += this.movementStopTimer_Tick;
		}

		#endregion
		#region Methods

		/// <inheritdoc />
		protected override void OnAttached()
		{
			this.MouseThumb.Bind(this.AssociatedObject);

			this.AssociatedObject.LostFocus += this.AssociatedObject_LostFocus;
			this.AssociatedObject.KeyDown += this.AssociatedObject_KeyDown;
			this.AssociatedObject.KeyUp += this.AssociatedObject_KeyUp;

			base.OnAttached();
		}

		/// <inheritdoc />
		protected override void OnDetaching()
		{
			this.MouseThumb.Unbind();

			this.AssociatedObject.LostFocus -= this.AssociatedObject_LostFocus;
			this.AssociatedObject.KeyDown -= this.AssociatedObject_KeyDown;
			this.AssociatedObject.KeyUp -= this.AssociatedObject_KeyUp;

			base.OnDetaching();
		}

		/// <summary>
		/// A movement still open when focus leaves is committed after the stop delay.
		/// </summary>
		private void AssociatedObject_LostFocus(object sender, RoutedEventArgs e)
		{
			this._movementStopTimer.Start();
		}

		private void AssociatedObject_KeyUp(object sender, KeyEventArgs e)
		{
			if (IsArrowKey(e))
			{
				e.Handled = true;
				// The next hold starts slow again.
				this._movementStep = 1;

				this._movementTimer.Stop();
				this._movementStopTimer.Start();

				// A tap released before the first tick still moves once by one step. MoveByKey
				// runs before the released key's flag is cleared, so that direction is still
				// included.
				if (!this._isMovedByTimer)
				{
					this.MoveByKey();
				}

				this._isMovedByTimer = false;

				switch (e.Key)
				{
					case Key.Left:
					case Key.A:
						this._isLeftPressed = false;
						break;

					case Key.Right:
					case Key.D:
						this._isRightPressed = false;
						break;

					case Key.Up:
					case Key.W:
						this._isUpPressed = false;
						break;

					case Key.Down:
					case Key.S:
						this._isDownPressed = false;
						break;
				}
			}
		}

		private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
		{
			// As with the mouse, only an editable shape is moved.
			if (this.AssociatedObject.IsEditable && IsArrowKey(e))
			{
				e.Handled = true;
				switch (e.Key)
				{
					case Key.Left:
					case Key.A:
						this._isLeftPressed = true;
						break;

					case Key.Right:
					case Key.D:
						this._isRightPressed = true;
						break;

					case Key.Up:
					case Key.W:
						this._isUpPressed = true;
						break;

					case Key.Down:
					case Key.S:
						this._isDownPressed = true;
						break;
				}

				// Repeated KeyDown events from a held key leave the running timer alone.
				if (!this._movementTimer.IsEnabled)
				{
					this._movementTimer.Start();
				}

				// Cancels a pending commit so this press continues the open transaction.
				this._movementStopTimer.Stop();

				// Only the first press after a commit opens a new transaction and snapshots the
				// selection.
				if (!this._isMoving)
				{
					this._isMoving = true;
					this._movementStep = 1;
					this.StartMovement();
					// Keeps key events arriving at this shape while it moves.
					this.AssociatedObject.Focus();
				}
			}
		}

		private static bool IsArrowKey(KeyEventArgs e)
		{
			return
				e.Key == Key.W ||
				e.Key == Key.Up ||
				e.Key == Key.Left ||
				e.Key == Key.A ||
				e.Key == Key.Right ||
				e.Key == Key.D ||
				e.Key == Key.Down ||
				e.Key == Key.S;
		}

		/// <summary>
		/// Also called directly at drag start. The _isMoving check makes it do nothing when no key
		/// movement is open.
		/// </summary>
		private void movementStopTimer_Tick(object sender, EventArgs e)
		{
			this._movementStopTimer.Stop();

			if (this._isMoving)
			{
				this._isMoving = false;
				this.StopMovement();
			}

		}

		private void movementTimer_Tick(object sender, EventArgs e)
		{
			this.MoveByKey();
			this._isMovedByTimer = true;
			this._movementStep++;
		}

		private void MoveByKey()
		{
			// Opposite keys cancel each other: with Left and Right held, X stays 0. With Left and
			// Up held at step 3, the offset is (-3, -3).
			var offset = new Point();

			if (this._isLeftPressed) 
			{
				offset.X -= this._movementStep;
			}

			if (this._isRightPressed)
			{
				offset.X += this._movementStep;
			}

			if (this._isUpPressed)
			{
				offset.Y -= this._movementStep;
			}

			if (this._isDownPressed)
			{
				offset.Y += this._movementStep;
			}

			this.MoveShapes(offset);
		}

		private void MouseThumb_DragStarted(object sender, MouseThumbEventArgs e)
		{
			if (this.AssociatedObject.IsEditable)
			{
				// A key movement still open is committed first, so the drag does not hold its
				// shapes twice inside the key movement's transaction.
				this.movementStopTimer_Tick(this, EventArgs.Empty);
				this.StartMovement();
			}
		}

		private void MouseThumb_DragDelta(object sender, MouseThumbEventArgs e)
		{
			if (this.AssociatedObject.IsEditable)
			{
				this.MoveShapes(e.MouseOffset);
			}
		}

		private void MouseThumb_DragCompleted(object sender, MouseThumbEventArgs e)
		{
			if (this.AssociatedObject.IsEditable)
			{
				this.StopMovement();
			}
		}

		private void StartMovement()
		{
			this.StateTracker.StartTransaction("Shapes moved.");
			var shapes = this.Diagram.SelectedShapes;
			shapes.SetAvoidCollisionsForAllRelatedConnections(false);

			foreach (var shape in shapes)
			{
				if (shape != null)
				{
					var container = new TargetShapeContainer(shape);

					var connection = shape as IConnection;
					if (connection != null)
					{
						var bounds = connection.Bounds;
						container.InitialX = bounds.X;
						container.InitialY = bounds.Y;

						// Keeps the connection's distance from the grid. With step 10 and X 23,
						// OffsetX is 3, so snapped positions stay at 23, 33 and so on.
						if (this.Diagram.TransformationStep > 0)
						{
							container.OffsetX = bounds.X % this.Diagram.TransformationStep;
							container.OffsetY = bounds.Y % this.Diagram.TransformationStep;
						}
					}

					var node = shape as INode;
					if (node != null)
					{
						// Read by StopMovement to invalidate connections at the node's old place.
						container.InitialBounds = node.Bounds;
						container.InitialX = node.Position.X;
						container.InitialY = node.Position.Y;

						// A single node keeps offsets of 0 and snaps onto the grid itself. In a
						// group, each node keeps its own remainder, so the layout of the group is
						// preserved.
						if (shapes.Count > 1 && this.Diagram.TransformationStep > 0)
						{
							container.OffsetX = node.Position.X % this.Diagram.TransformationStep;
							container.OffsetY = node.Position.Y % this.Diagram.TransformationStep;
						}
					}

					this._containers.Add(container);
				}
			}
		}

		/// <summary>
		/// The unsnapped position builds up in InitialX and InitialY, and the snapped value is
		/// computed from it each time. Mouse deltas smaller than the step therefore add up instead
		/// of being lost.
		/// </summary>
		private void MoveShapes(Point offset)
		{
			// This is a lazy query, so each Foreach below re-reads _containers.
			var connections = this._containers.Select(x => x.Shape).OfType<IConnection>();
			//Prevent possibly disruptive invalidations of connections.
			connections.Foreach(x => x.Lock());

			foreach (var container in this._containers)
			{
				if (container != null)
				{
					container.InitialX += offset.X;
					container.InitialY += offset.Y;

					double x = 0;
					double y = 0;

					// A step of 0 or less turns snapping off.
					if (this.Diagram.TransformationStep > 0)
					{
						x = DoubleUtil.RoundToMultipleOf(container.InitialX - container.OffsetX, this.Diagram.TransformationStep) + container.OffsetX;
						y = DoubleUtil.RoundToMultipleOf(container.InitialY - container.OffsetY, this.Diagram.TransformationStep) + container.OffsetY;
					}
					else
					{
						x = container.InitialX;
						y = container.InitialY;
					}

					container.Shape.Move(new Point(x, y));
				}
			}

			//Reactivate invalidation (path invalidation).
			connections.Foreach(x => x.InvalidatePath());
		}

		private void StopMovement()
		{
			var shapes = this._containers.Select(x => x.Shape);
			shapes.SetAvoidCollisionsForAllRelatedConnections(true);

			// Only nodes are handled here, because InitialBounds is set only for nodes.
			foreach (var container in this._containers.Where(x => x.Shape is INode))
			{
				if (container != null)
				{				
					//Invalidate connections at the initial position of the node.
					this.Diagram.InvalidateConnectionsThatCollideWith(container.InitialBounds);

					//Invalidate connections at the current position of the node (its new position after movement).
					this.Diagram.InvalidateConnectionsThatCollideWith(container.Shape.Bounds);
				}
			}

			// Cleared before the commit so the next StartMovement begins with no stale containers.
			this._containers.Clear();
			this.StateTracker.CommitTransaction();
		}

		#endregion

		#region Nested classes

		private sealed class TargetShapeContainer
		{
			#region Constructors and destructors

			/// <summary>
			/// Initializes a new instance of the <see cref="TargetShapeContainer"/> class.
			/// </summary>
			/// <param name="shape">The target shape.</param>
			public TargetShapeContainer(IShape shape)
			{
				this.Shape = shape;
			}

			#endregion
			#region Properties

			public IShape Shape { get; private set; }

			public double InitialX { get; set; }

			public double InitialY { get; set; }

			public Rect InitialBounds { get; set; }

			public double OffsetX { get; set; }

			public double OffsetY { get; set; }

			#endregion
		}

		#endregion
	}
}
