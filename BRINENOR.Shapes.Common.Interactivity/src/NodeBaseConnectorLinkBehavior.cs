using System;
using System.Diagnostics.Contracts;
using System.Windows;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Utils.Mathematics;
using BRINENOR.Utils.Windows;
using System.Windows.Markup;

namespace BRINENOR.Shapes.Common.Interactivity {
	/// <summary>
	/// Provides a behavior for <see cref="NodeBase"/> shapes that allows for adding connection links between
	/// two <see cref="Connector"/> objects.
	/// </summary>
	public sealed class NodeBaseConnectorLinkBehavior<T> : ShapeBaseBehavior<NodeBase> where T : Connection, new() {


		#region Fields

		private const double CollisionSize = 8d;

		private readonly MouseThumbCollection _mouseThumbs = new MouseThumbCollection();
		private FrameworkElement _diagram;
		private T _connection;

		#endregion


		#region Initialization

		/// <summary>
		/// Called after the behavior is attached to an AssociatedObject.
		/// </summary>
		/// <remarks>
		/// Override this method to hook up behavior event handlers that operate on the object.
		/// </remarks>
		protected override void OnAttached() {
			// Connectors may load after attachment, so binding waits for ConnectorsLoaded when
			// they are not ready yet.
			if (this.AssociatedObject.IsConnectorsLoaded) {
				this.BindConnectors();
			}
			else {
				this.AssociatedObject.ConnectorsLoaded += this.AssociatedObject_ConnectorsLoaded;
			}
			base.OnAttached();
		}

		/// <summary>
		/// Called when the behavior is being detached from its AssociatedObject, but before it has actually occurred.
		/// </summary>
		protected override void OnDetaching() {
			this.AssociatedObject.ConnectorsLoaded -= this.AssociatedObject_ConnectorsLoaded;
			this._mouseThumbs.ClearAndUnbind();
			// Both calls are kept so the collection is emptied after unbinding.
			this._mouseThumbs.Clear();
			base.OnDetaching();
		}

		#endregion


		#region Mouse Thumb Bindings

		private void AssociatedObject_ConnectorsLoaded(object sender, EventArgs e) {
			// Make sure not to bind more than once
			this.AssociatedObject.ConnectorsLoaded -= this.AssociatedObject_ConnectorsLoaded;
			this.BindConnectors();
		}

		private void BindConnectors() {
			// For each connector do:
			foreach (IConnector connector in this.AssociatedObject.Connectors) {
				FrameworkElement connectorElement = connector as FrameworkElement;
				// Only connectors that are framework elements can be dragged; any others get no
				// thumb.
				if (connectorElement != null) {
					MouseThumb mouseThumb = new MouseThumb();
					mouseThumb.DragDelta += this.MouseThumb_DragDelta;
					mouseThumb.DragCompleted += this.MouseThumb_DragCompleted;
					mouseThumb.Bind(connectorElement, x => (FrameworkElement)this.Diagram);
					this._mouseThumbs.Add(mouseThumb);
				}
			}
		}

		#endregion


		#region Mouse Event Handling

		private void MouseThumb_DragDelta(object sender, MouseThumbEventArgs e) {
			if (this.AssociatedObject.IsEditable) {
				IConnector relatedConnector = sender as IConnector;
				if (relatedConnector != null) {
					// Check connection direction
					if (relatedConnector.Direction == ConnectorDirection.Output || relatedConnector.Direction == ConnectorDirection.Undirected) {
						// The first drag deltas only prepare the drag; once a connection exists,
						// later deltas move its sink end.
						if (this._connection != null && this._diagram != null) {
							// Try finding a sink element at current mouse location
							FrameworkElement root = VisualTree.GetRoot(this.AssociatedObject);
							// Hit testing uses an 8 by 8 box centered on the cursor in root
							// coordinates, so dropping near a connector still connects.
							Rect collisionRect = CalculateRectAtMousePosition(e.GetPosition(root));

							// Automatically add the sink to the new node
							this._connection.Sink.Position = e.GetPosition(this._diagram);
							bool foundNode = this._connection.Sink.ConnectByVisualIntersection(root, collisionRect);

							// Did we find a node at the current mouse position?
							// Are we just moving the node within itself?
							// If this is true, disconnect node
							if (this._connection.Sink.ConnectedNode == this.AssociatedObject && this._connection.Sink.ConnectorIndex == this.AssociatedObject.Connectors.IndexOf(relatedConnector) || !foundNode) {
								this._connection.Sink.ConnectedNode = null;
								this._connection.Sink.ConnectorIndex = -1;
							}
						}
						else {
							IDiagram diagram = null;
							// The closest enclosing IDiagram is preferred, so nested diagrams add
							// the connection to the outer host; otherwise the behavior's own
							// diagram is used.
							if (this.Diagram is UIElement) {
								diagram = ((UIElement)this.Diagram).FindParent<IDiagram>();
							}
							if (diagram == null) {
								diagram = this.Diagram;
							}
							this._diagram = (FrameworkElement)diagram;


							// A connection is created only after the cursor moves more than 10
							// units from the press point, so a simple click adds nothing.
							if (MathExtensions.Length(e.MousePosition, e.MouseStartPosition) > 10) {
								// This transaction stays open until DragCompleted commits it; a
								// drag that never creates a connection never opens one.
								this.StateTracker.StartTransaction("Connection created and linked.");

								// Collision avoidance is off while the sink follows the mouse and
								// is turned back on when the drag completes.
								this._connection = new T {
									IsAvoidingCollisions = false
								};


								// Threshold reached!
								// Create new connection
								this._connection.Source.ConnectedNode = this.AssociatedObject;
								this._connection.Source.ConnectorIndex = this.AssociatedObject.Connectors.IndexOf(relatedConnector);
								this._connection.Sink.Position = e.GetPosition(this._diagram);
								
								this._connection.Style = this.AssociatedObject.ConnectionStyle;

								if (diagram != null) {
									diagram.AddShape(this._connection);
								}
							}
						}
					}
				}
			}
		}

		private void MouseThumb_DragCompleted(object sender, MouseThumbEventArgs e) {
			if (this.AssociatedObject.IsEditable) {
				if (this._connection != null) {
					// Work is done - update connectors
					this._connection.IsAvoidingCollisions = true;
					this._connection.InvalidatePath();
					this._connection = null;

					// Commit changes
					this.StateTracker.CommitTransaction();
				}
			}
		}
		#endregion


		#region Utility

		/// <summary>
		/// Calculates a rectangle around the provided point.
		/// </summary>
		/// <param name="mousePosition"> The center of the resulting rectangle . </param>
		/// <returns> A rectangle around the provided point. </returns>
		[Pure]
		[ContractVerification(false)]
		private static Rect CalculateRectAtMousePosition(Point mousePosition) {
			Point origin = new Point(mousePosition.X - (CollisionSize / 2), mousePosition.Y - (CollisionSize / 2));
			return new Rect(origin, new Size(CollisionSize, CollisionSize));
		}

		#endregion


	}
}
