/*
 * A draggable handle for one connection point. It follows the point's rendered position through a
 * TranslateTransform and switches between the Normal and Connected visual states when the point is
 * relinked. Its MouseThumb raises TransformationStarting at drag start and TransformingCompleted
 * at the end. Each delta first tries to connect the point to whatever lies under the handle, then
 * tries to snap it onto a point of another connection near the mouse, and otherwise detaches it
 * and lets it follow the mouse. Unbind removes the handle's subscriptions on the point.
 */
using System;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BRINENOR.Shapes.Common.Interactivity.Utils;
using BRINENOR.Shapes.Common.Connections;

namespace BRINENOR.Shapes.Common.Interactivity {
    [TemplateVisualState(Name = NormalState, GroupName = CommonStates)]
    [TemplateVisualState(Name = ConnectedState, GroupName = CommonStates)]
    public sealed class ConnectionPointTransformer : Control {
        public ConnectionPointTransformer(ConnectionPoint connectionPoint) {
            Contract.Requires<ArgumentNullException>(connectionPoint != null, "Connection point cannot be null.");

            DefaultStyleKey = typeof(ConnectionPointTransformer);
            // The transform is assigned once here; UpdatePosition only changes its X and Y.
            RenderTransform = _transform;

            connectionPoint.RenderPositionChanged += this.connectionPoint_RenderPositionChanged;
            connectionPoint.Relinked += this.connectionPoint_Relinked;
            _connectionPoint = connectionPoint;

            var mouseThumb = new MouseThumb();
            mouseThumb.DragStarted += this.mouseThumb_DragStarted;
            mouseThumb.DragDelta += this.mouseThumb_DragDelta;
            mouseThumb.DragCompleted += this.mouseThumb_DragCompleted;
            // The lambda captures connectionPoint, so the connection's diagram is looked up each
            // time the thumb calls it, not just once here.
            mouseThumb.Bind(this, element => (FrameworkElement)connectionPoint.Connection.Diagram);

            UpdatePosition();
            UpdateState();
        }

        public override void OnApplyTemplate() {
            UpdateState();

            base.OnApplyTemplate();
        }

        private void mouseThumb_DragStarted(object sender, MouseThumbEventArgs e) {
            OnTransformationStarting(new ConnectionPointTransformationEventArgs(_connectionPoint));
        }

        private void mouseThumb_DragDelta(object sender, MouseThumbEventArgs e) {
            // The rect has the handle's size and is centred on the mouse in root coordinates.
            Rect rect = CalculateThumbRectAtMousePosition(e, this);

            // On a successful connect the code skips the snap and the detach, and only sets
            // Position to the mouse below.
            if (!_connectionPoint.ConnectByVisualIntersection(BRINENOR.Utils.Windows.VisualTree.GetRoot(this), rect)) {
                var elements = VisualTreeHelper.FindElementsInHostCoordinates(rect, BRINENOR.Utils.Windows.VisualTree.GetRoot(this));
                if (elements != null) {
                    var connections = elements.OfType<IConnection>();
                    foreach (IConnection connection in connections) {
                        if (connection != null) {
                            var points = connection.Points;
                            foreach (IConnectionPoint point in points) {
                                if (point != null && point != _connectionPoint) {
                                    // Example: with _epsilon 10, a point rendered at (200, 80)
                                    // gives the square from (195, 75) to (205, 85); a mouse at
                                    // (203, 84) is inside, so the dragged point takes exactly
                                    // (200, 80) and the method returns before the detach.
                                    var pointRect = new Rect(point.RenderPosition.X - _epsilon / 2d, point.RenderPosition.Y - _epsilon / 2d, _epsilon, _epsilon);
                                    if (pointRect.Contains(e.MousePosition)) {
                                        _connectionPoint.Position = point.RenderPosition;
                                        _connectionPoint.Invalidate(false);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached only when no node accepted the point and no nearby point was hit; the
                // point is detached and then follows the mouse.
                _connectionPoint.ConnectedNode = null;
                _connectionPoint.ConnectorIndex = -1;
            }

            _connectionPoint.Position = e.MousePosition;
        }

        private void mouseThumb_DragCompleted(object sender, MouseThumbEventArgs e) {
            OnTransformingCompleted(new ConnectionPointTransformationEventArgs(_connectionPoint));
        }

        [Pure]
        [ContractVerification(false)]
        private Rect CalculateThumbRectAtMousePosition(MouseThumbEventArgs e, FrameworkElement thumb) {
            Point point = e.GetPosition(BRINENOR.Utils.Windows.VisualTree.GetRoot(this));
            // Example: a 12 by 12 handle with the mouse at (50, 40) gives a rect cornered at (44,
            // 34).
            Point position = new Point(point.X - (thumb.ActualWidth / 2.0), point.Y - (thumb.ActualHeight / 2.0));
            Size size = new Size(thumb.ActualWidth, thumb.ActualHeight);

            return new Rect(position, size);
        }

        private void connectionPoint_Relinked(object sender, ValueChangedEventArgs<IConnectionPoint, ConnectionPointState> e) {
            UpdateState();
        }

        private void connectionPoint_RenderPositionChanged(object sender, EventArgs e) {
            UpdatePosition();
        }

        private void UpdatePosition() {
            if (_connectionPoint != null) {
                _transform.X = _connectionPoint.RenderPosition.X;
                _transform.Y = _connectionPoint.RenderPosition.Y;
            }
        }

        private void UpdateState() {
            // The Connected state depends only on Connector being non-null, not on ConnectedNode.
            if (_connectionPoint != null && _connectionPoint.Connector != null) {
                VisualStateManager.GoToState(this, ConnectedState, true);
            } else {
                VisualStateManager.GoToState(this, NormalState, true);
            }
        }

        /// <summary>
        /// Detaches the point's events so the point stops driving this handle's position and state.
        /// </summary>
        public void Unbind() {
            _connectionPoint.RenderPositionChanged -= this.connectionPoint_RenderPositionChanged;
            _connectionPoint.Relinked -= this.connectionPoint_Relinked;
        }

        public event EventHandler<ConnectionPointTransformationEventArgs> TransformationStarting;
        private void OnTransformationStarting(ConnectionPointTransformationEventArgs e) {
            // The delegate is copied to a local so that a handler removed between the null check
            // and the call cannot cause a null invocation.
            var handler = TransformationStarting;
            if (handler != null) {
                handler(this, e);
            }
        }

        public event EventHandler<ConnectionPointTransformationEventArgs> TransformingCompleted;
        private void OnTransformingCompleted(ConnectionPointTransformationEventArgs e) {
            var handler = TransformingCompleted;
            if (handler != null) {
                handler(this, e);
            }
        }

        public const string NormalState = "Normal";
        public const string ConnectedState = "Connected";
        private const string CommonStates = "CommonStates";

        /// <summary>
        /// Side of the snap square around other connections' points, in the same units as
        /// RenderPosition.
        /// </summary>
        private const double _epsilon = 10d;

        private readonly ConnectionPoint _connectionPoint;
        private readonly TranslateTransform _transform = new TranslateTransform();
    }
}
