// Stands in for the Silverlight 5 runtime (System.Windows.Media): path geometry as data, and images.
using System.Collections.ObjectModel;
using System.IO;

namespace System.Windows.Media
{
    public abstract class Geometry : DependencyObject
    {
        /// <summary>The smallest rectangle that holds every point of the geometry.</summary>
        public abstract Rect Bounds { get; }
    }

    public sealed class PathGeometry : Geometry
    {
        private PathFigureCollection _figures = new PathFigureCollection();
        public PathFigureCollection Figures { get { return _figures; } set { _figures = value ?? new PathFigureCollection(); } }
        public override Rect Bounds
        {
            get
            {
                Rect bounds = Rect.Empty;
                foreach (var figure in _figures)
                {
                    bounds.Union(figure.StartPoint);
                    // A Bézier segment adds its two control points as well as its end point, so a
                    // curve's box can come out larger than the tight bounds Silverlight reports.
                    foreach (var segment in figure.Segments) foreach (var p in segment.Points) bounds.Union(p);
                }
                return bounds;
            }
        }
    }

    public sealed class PathFigure : DependencyObject
    {
        private PathSegmentCollection _segments = new PathSegmentCollection();
        public Point StartPoint { get; set; }
        public bool IsClosed { get; set; }
        public bool IsFilled { get; set; } = true;
        public PathSegmentCollection Segments { get { return _segments; } set { _segments = value ?? new PathSegmentCollection(); } }
    }

    public sealed class PathFigureCollection : Collection<PathFigure> { }

    public sealed class PathSegmentCollection : Collection<PathSegment> { }

    public abstract class PathSegment : DependencyObject
    {
        internal abstract Point[] Points { get; }
    }

    public sealed class LineSegment : PathSegment
    {
        public Point Point { get; set; }
        internal override Point[] Points { get { return new[] { Point }; } }
    }

    public sealed class BezierSegment : PathSegment
    {
        public Point Point1 { get; set; }
        public Point Point2 { get; set; }
        public Point Point3 { get; set; }
        internal override Point[] Points { get { return new[] { Point1, Point2, Point3 }; } }
    }

    public sealed class PolyLineSegment : PathSegment
    {
        private PointCollection _points = new PointCollection();
        /// <summary>
        /// Silverlight exposes this collection as the settable PolyLineSegment.Points. Here it is
        /// the read-only PointsCollection, because Points is taken by the internal array.
        /// </summary>
        public PointCollection PointsCollection { get { return _points; } }
        internal override Point[] Points { get { var a = new Point[_points.Count]; _points.CopyTo(a, 0); return a; } }
    }

    public abstract class ImageSource : DependencyObject { }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        /// <summary>Reads the picture's bytes; its size is taken from a PNG header where there is one.</summary>
        public void SetSource(Stream streamSource)
        {
            var memory = new MemoryStream();
            streamSource.CopyTo(memory);
            byte[] data = memory.ToArray();
            // Only a PNG header sets the size, from the big-endian width and height at bytes 16 to
            // 23. Any other picture, JPEG included, stays 0 by 0 here, where Silverlight decodes
            // both formats.
            if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                PixelWidth = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
                PixelHeight = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            }
        }

        public int PixelWidth { get; private set; }
        public int PixelHeight { get; private set; }
    }

    public sealed class BitmapImage : BitmapSource
    {
        public BitmapImage() { }
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}
