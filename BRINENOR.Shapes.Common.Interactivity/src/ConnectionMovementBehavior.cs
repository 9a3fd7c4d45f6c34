/*
 * Moves a whole connection when it is dragged with the mouse, and makes each drag one undoable
 * transaction. The constructor subscribes to a MouseThumb's drag events, OnAttached binds that
 * thumb to the connection and OnDetaching unbinds it. Drag start opens the transaction, turns off
 * collision avoidance and pins each point's Position to its rendered position. Each delta re-links
 * or detaches every point by what lies under it and then shifts the connection by the mouse
 * offset. Completion restores avoidance, rebuilds the path and commits, and all three handlers do
 * nothing unless the connection is editable.
 */
using System.Diagnostics.Contracts;
using System.Windows;
using System.Windows.Media;
using BRINENOR.Shapes.Common.Connections;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Utils.Windows;

namespace BRINENOR.Shapes.Common.Interactivity {
    public sealed class ConnectionMovementBehavior : ShapeBaseBehavior<Connection> {
        public ConnectionMovementBehavior() {
            MouseThumb.DragStarted += this.MouseThumb_DragStarted;
            MouseThumb.DragDelta += this.MouseThumb_DragDelta;
            MouseThumb.DragCompleted += this.MouseThumb_DragCompleted;
        }

        protected override void OnAttached() {
            MouseThumb.Bind(AssociatedObject);

            base.OnAttached();
        }

        protected override void OnDetaching() {
            MouseThumb.Unbind();

            base.OnDetaching();
        }

        private void MouseThumb_DragStarted(object sender, MouseThumbEventArgs e) {
            if (AssociatedObject.IsEditable) {
                StateTracker.StartTransaction("Connection moved.");

                // Avoidance stays off for the whole drag and is switched back on only in
                // DragCompleted, which then invalidates the path.
                AssociatedObject.IsAvoidingCollisions = false;

                foreach (IConnectionPoint point in AssociatedObject.Points) {
                    if (point != null) {
                        // Copying RenderPosition into Position makes the drag start from where
                        // each point is drawn, so later offsets apply to that spot.
                        point.Position = point.RenderPosition;
                    }
                }
            }
        }

        private void MouseThumb_DragDelta(object sender, MouseThumbEventArgs e) {
            if (AssociatedObject.IsEditable) {
                foreach (IConnectionPoint point in AssociatedObject.Points) {
                    if (point != null) {
                        // The probe rect is centred on the point's Position before this delta's
                        // MoveBy, so it tests where the point was after the previous step.
                        Rect rect = CalculateRectAtPoint(point.Position);
                        if (!point.ConnectByVisualIntersection(VisualTree.GetRoot(AssociatedObject), rect)) {
                            // If nothing under the point accepts it, the point is detached: no
                            // node and connector index -1.
                            point.ConnectedNode = null;
                            point.ConnectorIndex = -1;
                        }
                    }
                }

                AssociatedObject.MoveBy(e.MouseOffset);
            }
        }

        [ContractVerification(false)]
        private Rect CalculateRectAtPoint(Point position) {
            GeneralTransform transform = AssociatedObject.TransformToVisual(VisualTree.GetRoot(AssociatedObject));
            position = transform.Transform(position);

            // Example: with CollisionSize 8, a point at (100, 50) in root coordinates gives an 8
            // by 8 rect whose corner is (96, 46).
            Point point = new Point(position.X - (CollisionSize / 2d), position.Y - (CollisionSize / 2d));
            return new Rect(point, new Size(CollisionSize, CollisionSize));
        }

        private void MouseThumb_DragCompleted(object sender, MouseThumbEventArgs e) {
            if (AssociatedObject.IsEditable) {
                AssociatedObject.IsAvoidingCollisions = true;
                AssociatedObject.InvalidatePath();

                StateTracker.CommitTransaction();
            }
        }

        /// <summary>
        /// Side length of the square probe, in root visual coordinates.
        /// </summary>
        private const double CollisionSize = 8.0;
    }
}
