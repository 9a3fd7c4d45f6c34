/*
 * Positions a templated content control along a connection by setting its RenderTransform to a
 * translation computed from the connection's path. UpdatePosition chooses the middle of the path,
 * the source end or the sink end according to Position. It also remembers the connection, so a
 * later size change recomputes the translation with the new ActualWidth and ActualHeight. The sign
 * of Index picks the side of the line the label sits on, and Offset shifts it further.
 */
namespace BRINENOR.Shapes.Common.Connections
{
    using System;
    using System.Diagnostics.Contracts;
    using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using BRINENOR.Utils.Mathematics;

    public class ConnectionLabel : ContentControl
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(ConnectionLabelPosition), typeof(ConnectionLabel),
                new PropertyMetadata(ConnectionLabelPosition.Center));

        public static readonly DependencyProperty OffsetProperty =
            DependencyProperty.Register("Offset", typeof(Point), typeof(ConnectionLabel),
                new PropertyMetadata(new Point(0, 0)));

        /// <summary>
        /// Only the sign is used: positive, negative or zero each select a different placement
        /// relative to the line.
        /// </summary>
        public static readonly DependencyProperty IndexProperty =
            DependencyProperty.Register("Index", typeof(int), typeof(ConnectionLabel),
                new PropertyMetadata(0));

        /// <summary>
        /// Connection last positioned against. It stays null until UpdatePosition runs with a ready
        /// connection, so size changes before then do nothing.
        /// </summary>
        private Connection _connection;

        public ConnectionLabelPosition Position
        {
            [ContractVerification(false)]
            get
            {
                return (ConnectionLabelPosition)GetValue(PositionProperty);
            }

            set
            {
                SetValue(PositionProperty, value);
            }
        }

        public Point Offset
        {
            [ContractVerification(false)]
            get
            {
                return (Point)GetValue(OffsetProperty);
            }

            set
            {
                SetValue(OffsetProperty, value);
            }
        }

        public int Index
        {
            [ContractVerification(false)]
            get
            {
                return (int)GetValue(IndexProperty);
            }

            set
            {
                SetValue(IndexProperty, value);
            }
        }
        
        public ConnectionLabel()
        {
            DefaultStyleKey = typeof(ConnectionLabel);
            SizeChanged += ConnectionLabel_SizeChanged;
        }

        private void ConnectionLabel_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_connection != null)
            {
                UpdatePosition(_connection);
            }
        }

        public void UpdatePosition(Connection connection)
        {
            Contract.Requires<ArgumentNullException>(connection != null, "Conenction cannot be null.");
            // A connection that is not ready leaves the transform unchanged and is not remembered.
            if (connection.IsReady)
            {
                PointCollection points = connection.Path.Points;

                switch (Position)
                {
                    case ConnectionLabelPosition.Center:
                        {
                            TransformToConnectionCenter(connection);
                            break;
                        }
                    case ConnectionLabelPosition.Source:
                        {
                            int indexFirst = 0;
                            int indexSecond = 1;
                            // Uses the first two path points, so the path needs at least two. The
                            // extra 2 leaves a small gap beyond the decorator.
                            TransformToConnectionPoint(points[indexFirst], points[indexSecond], connection.Source, connection.SourceDecoratorSize + 2);

                            break;
                        }
                    case ConnectionLabelPosition.Sink:
                        {
                            // Mirrors the source case: the direction runs from the next-to-last
                            // point toward the last one.
                            int indexFirst = points.Count - 1;
                            int indexSecond = points.Count - 2;
                            TransformToConnectionPoint(points[indexFirst], points[indexSecond], connection.Sink, connection.SinkDecoratorSize + 2);

                            break;
                        }
                }
                _connection = connection;
            }
        }

        private void TransformToConnectionPoint(Point first, Point second, IConnectionPoint connectionPoint, double decoratorSize)
        {
            // The direction points out of the path end, from the inner point toward the end point.
            // Its angle from (0,1), taken mod 360, selects one of the four cases in the overload
            // below.
            var direction = first.Subtract(second);
            double angle = new Point(0, 1).GetAngleBetween(direction) % 360;

            TransformToConnectionPoint(connectionPoint, angle, decoratorSize);
        }

        protected virtual void TransformToConnectionPoint(IConnectionPoint connectionPoint, double angle, double decoratorSize)
        {
            Contract.Requires<ArgumentNullException>(connectionPoint != null, "Connection point cannot be null.");

            // Index > 0 gives factors (0, 1), Index < 0 gives (-1, -1) and Index 0 gives (-0.5,
            // 0). In the right case with ActualHeight 20 and thickness 2, Y becomes pos.Y +
            // Offset.Y + 2 for a positive Index, pos.Y + Offset.Y - 22 for a negative one, and
            // pos.Y + Offset.Y - 10 (vertically centered) for zero.
            double translateFactorX = Index > 0? 0 : Index < 0? -1 : -0.5;
            double translateFactorY = Index > 0 ? 1 : Index < 0 ? -1 : 0;
            // Line thickness only pushes the label off the line when Index is nonzero and the
            // point belongs to a connection.
            double lineThickness = connectionPoint.Connection != null && Index != 0? connectionPoint.Connection.Thickness : 0;

            var translateTransform = new TranslateTransform();

            // The right range is open at 45 and 135; bottom and left include their first angle,
            // 135 and 225. Exactly 45 and 315 fall through to the top case.
            if (angle > 45 && angle < 135)
            {
                // right
                translateTransform.X = connectionPoint.RenderPosition.X + Offset.X + decoratorSize;
                // The label's left edge starts decoratorSize to the right of the point.
                translateTransform.Y = connectionPoint.RenderPosition.Y + Offset.Y + ActualHeight * translateFactorX + lineThickness * translateFactorY;
            }
            else if (angle >= 135 && angle < 225)
            {
                // bottom
                translateTransform.X = connectionPoint.RenderPosition.X + Offset.X + ActualWidth * translateFactorX + lineThickness * translateFactorY;
                // The label's top edge starts decoratorSize below the point.
                translateTransform.Y = connectionPoint.RenderPosition.Y + Offset.Y + decoratorSize;
            }
            else if (angle >= 225 && angle < 315)
            {
                // left
                translateTransform.X = connectionPoint.RenderPosition.X - Offset.X - ActualWidth - decoratorSize;
                // Subtracting ActualWidth puts the label's right edge decoratorSize left of the
                // point. Offset is subtracted here, so it is mirrored on this side.
                translateTransform.Y = connectionPoint.RenderPosition.Y - Offset.Y + ActualHeight * translateFactorX + lineThickness * translateFactorY;
            }
            else
            {
                // top
                translateTransform.X = connectionPoint.RenderPosition.X - Offset.X + ActualWidth * translateFactorX + lineThickness * translateFactorY;
                // The label's bottom edge ends decoratorSize above the point, and Offset is
                // mirrored as on the left.
                translateTransform.Y = connectionPoint.RenderPosition.Y - Offset.Y - ActualHeight - decoratorSize;
            }

            RenderTransform = translateTransform;
        }

        /// <summary>
        /// Horizontally the label is always centered on the path midpoint; Index only moves it
        /// vertically. With ActualHeight 20 and thickness 2, Y is midY + Offset.Y + 2 for a
        /// positive Index, midY + Offset.Y - 22 for a negative one, and midY + Offset.Y - 10 for
        /// zero.
        /// </summary>
        protected virtual void TransformToConnectionCenter(Connection connection)
        {
            Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");

            double translateFactorX = Index > 0 ? 0 : Index < 0 ? -1 : -0.5;
            double translateFactorY = Index > 0 ? 1 : Index < 0 ? -1 : 0;

            Point midpoint = connection.Path.GetCenter();

            var translateTransform = new TranslateTransform();
            translateTransform.Y = midpoint.Y + Offset.Y + ActualHeight * translateFactorX + connection.Thickness * translateFactorY;
            translateTransform.X = midpoint.X + Offset.X - ActualWidth * 0.5;

            RenderTransform = translateTransform;
        }
    }
}
