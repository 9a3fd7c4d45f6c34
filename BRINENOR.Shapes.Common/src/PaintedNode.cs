/*
 * A node that draws an open polyline through its Points into the Path element that its template
 * supplies under the name PathPart. The geometry is rebuilt when Points is replaced and when the
 * template is applied. Before the template is applied, _path is null and rendering does nothing.
 * Clone gives the copy its own point collection.
 */
namespace BRINENOR.Shapes.Common
{
    using System.Linq;

    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Shapes;

    [TemplatePart(Name = PathPart, Type = typeof(Path))]
    public class PaintedNode : NodeBase
    {
        public const string PathPart = "Path";

        public static readonly DependencyProperty PointsProperty =
            DependencyProperty.Register("Points", typeof(PointCollection), typeof(PaintedNode),
                                        new PropertyMetadata(null, OnPointsChanged));

        /// <summary>
        /// Template path, null before OnApplyTemplate or when the template has no element named
        /// PathPart.
        /// </summary>
        private Path _path;

        public PointCollection Points
        {
            get
            {
                return (PointCollection)GetValue(PointsProperty);
            }

            set
            {
                SetValue(PointsProperty, value);
            }
        }

        /// <summary>
        /// Runs when the Points property is set to another value; adding to or changing the current
        /// collection does not trigger it.
        /// </summary>
        private static void OnPointsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            PaintedNode node = o as PaintedNode;
            if (node != null)
            {
                node.OnPointsChanged();
            }
        }

        private void OnPointsChanged()
        {
            RenderPath();
        }

        public PaintedNode()
        {
            DefaultStyleKey = typeof(PaintedNode);
        }

        public override void OnApplyTemplate()
        {
            // The template part must be bound before rendering, or RenderPath would find _path
            // null and skip drawing.
            BindXamlElements();
            RenderPath();
            base.OnApplyTemplate();
        }

        private void BindXamlElements()
        {
            _path = GetTemplateChild(PathPart) as Path;
        }

        private void RenderPath()
        {
            // A missing part or null or empty Points leaves the previous Data in place; a single
            // point yields a figure with no segments.
            if (_path != null && Points != null && Points.Count > 0)
            {
                PathSegmentCollection segments = new PathSegmentCollection();

                PathFigure figure = new PathFigure();
                figure.StartPoint = Points.First();
                figure.IsClosed = false;
                figure.IsFilled = false;
                figure.Segments = segments;

                for (int i = 1; i < Points.Count; i++)
                {
                    segments.Add(new LineSegment { Point = Points[i] });
                }

                PathGeometry pathGeometry = new PathGeometry();
                pathGeometry.Figures = new PathFigureCollection();
                pathGeometry.Figures.Add(figure);

                _path.Data = pathGeometry;
            }
        }

        public override IShape Clone()
        {
            IShape clone = base.Clone();

            PaintedNode node = clone as PaintedNode;
            if (node != null && Points != null)
            {
                // The clone gets its own collection, so editing one node's points does not change
                // the other's.
                PointCollection points = new PointCollection();
                foreach (Point point in Points)
                {
                    points.Add(point);
                }
                node.Points = points;
            }

            return clone;
        }
    }
}
