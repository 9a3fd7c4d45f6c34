/*
 * Turns a connection's path points into drawable geometry. The points are first copied into
 * mutable PathPoint entries. Each end that has a decorator is then pulled in or dropped to make
 * room, and the decorator's position and angle are recorded on the PathVisual. Finally
 * CreateVisualPaths builds an open, unfilled PathGeometry of straight segments, or Bezier hops for
 * points flagged IsArc, once for hit testing and once for drawing.
 */
namespace BRINENOR.Shapes.Common.Connections
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics.Contracts;
    using System.Windows;
    using System.Windows.Media;
    using BRINENOR.Utils.Mathematics;

    public class LinePathRenderer : IPathRenderer
    {
        /// <summary>
        /// Mutable wrapper so end trimming can move a point in place; IsArc makes the segment that
        /// ends at this point a Bezier hop instead of a line.
        /// </summary>
        private sealed class PathPoint
        {
            public Vector2 Vector { get; set; }

            public bool IsArc { get; set; }

            public PathPoint(Vector2 vector)
            {
                Vector = vector;
            }
        }

        public bool IsRenderingIntersectionArcs { get; set; }

        public LinePathRenderer()
        {
            IsRenderingIntersectionArcs = true;
        }

        public PathVisual RenderPath(IConnection connection, PathData path, double sourceDecoratorSize, double sinkDecoratorSize)
        {
            Contract.Requires<ArgumentNullException>(connection != null, "Connection cannot be null.");
            Contract.Requires<ArgumentNullException>(path != null, "Path cannot be null.");

            PathVisual pathVisual = new PathVisual();

            // An empty path yields a PathVisual with no geometry and no decorator values set.
            if (path.Points.Count > 0)
            {
                List<PathPoint> points = new List<PathPoint>();
                foreach (var point in path.Points)
                {
                    points.Add(new PathPoint(new Vector2(point)));
                }

                Vector2 horizontalDirection = new Vector2(1, 0);

                if (points.Count >= 2 && sourceDecoratorSize > 0)
                {
                    var pathPointFirst = points[0];
                    var pathPointSecond = points[1];

                    Vector2 connectionDirection = pathPointSecond.Vector - pathPointFirst.Vector;
                    double connectionLength = connectionDirection.Length();

                    pathVisual.SourceDecoratorPosition = pathPointFirst.Vector.ToPoint();
                    // Angle of the first segment measured from the horizontal;
                    // GetPathDecoratorPoint uses it to move the start along that segment.
                    pathVisual.SourceDecoratorAngle = MathExtensions.GetAngleBetween(horizontalDirection, connectionDirection) % 360;

                    if (connectionLength > sourceDecoratorSize)
                    {
                        // The start moves half the decorator size along the segment. With angle 0
                        // and size 10, (0,0) becomes (5,0).
                        pathPointFirst.Vector = GetPathDecoratorPoint(pathPointFirst.Vector, pathVisual.SourceDecoratorAngle, sourceDecoratorSize);
                    }
                    else
                    {
                        // A segment no longer than the decorator is dropped, so the path starts at
                        // the old second point.
                        points.RemoveAt(0);
                    }
                }

                // The count is checked again because trimming the source end may have left a
                // single point.
                if (points.Count >= 2 && sinkDecoratorSize > 0)
                {
                    var pathPointFirst = points[points.Count - 2];
                    var pathPointSecond = points[points.Count - 1];

                    // The direction runs from the last point back toward the one before, so the
                    // shift moves the end inward along the final segment.
                    Vector2 connectionDirection = pathPointFirst.Vector - pathPointSecond.Vector;
                    double connectionLength = connectionDirection.Length();

                    pathVisual.SinkDecoratorPosition = pathPointSecond.Vector.ToPoint();
                    pathVisual.SinkDecoratorAngle = MathExtensions.GetAngleBetween(horizontalDirection, connectionDirection) % 360;

                    if (connectionLength > sinkDecoratorSize)
                    {
                        pathPointSecond.Vector = GetPathDecoratorPoint(pathPointSecond.Vector, pathVisual.SinkDecoratorAngle, sinkDecoratorSize);
                    }
                    else
                    {
                        points.RemoveAt(points.Count - 1);
                    }
                }

                // At least two points are needed for one segment. Building twice gives the
                // collision and drawn geometries separate instances.
                if (points.Count > 1)
                {
                    pathVisual.CollisionGeometry = CreateVisualPaths(points);
                    if (points.Count > 1)
                    {
                        pathVisual.Geometry = CreateVisualPaths(points);
                    }
                }
            }

            return pathVisual;
        }

        [Pure]
        private static PathGeometry CreateVisualPaths(List<PathPoint> points)
        {
            PathSegmentCollection segments = new PathSegmentCollection();

            PathFigure figure = new PathFigure();
            figure.StartPoint = points[0].Vector.ToPoint();
            figure.IsClosed = false;
            figure.IsFilled = false;
            figure.Segments = segments;

            for (int i = 1; i < points.Count; i++)
            {
                PathPoint pathPointSource = points[i - 1];
                PathPoint pathPointSink = points[i];

                bool handled = false;

                if (pathPointSink.IsArc)
                {
                    Vector2 source = pathPointSource.Vector;
                    Vector2 sink = pathPointSink.Vector;

                    Vector2 direction = sink - source;
                    // The perpendicular is flipped so its Y is never positive. Direction (10,0)
                    // gives (0,-10) and direction (-10,0) gives (0,10), flipped to (0,-10), so a
                    // horizontal hop bulges toward smaller Y either way. Direction (0,10) gives
                    // (10,0), which is kept.
                    Vector2 vector = new Vector2(direction.Y, -direction.X);
                    if (vector.Y > 0)
                    {
                        vector *= -1;
                    }

                    // The two control points are source and sink, each shifted by the
                    // perpendicular, which bows the curve out by that amount.
                    Vector2 v1 = source + vector;
                    Vector2 v2 = source + vector + direction;
                    Vector2 v3 = sink;

                    segments.Add(new BezierSegment
                    {
                        Point1 = v1.ToPoint(),
                        Point2 = v2.ToPoint(),
                        Point3 = v3.ToPoint(),
                    });

                    handled = true;
                }

                if (!handled)
                {
                    segments.Add(new LineSegment { Point = pathPointSink.Vector.ToPoint() });
                }
            }

            PathGeometry pathGeometry = new PathGeometry();
            pathGeometry.Figures = new PathFigureCollection();
            pathGeometry.Figures.Add(figure);

            return pathGeometry;
        }

        /// <summary>
        /// Moves the point half of decoratorSize along the angle, which is converted from degrees
        /// to radians; with angle 90 and size 10, Y grows by 5.
        /// </summary>
        private static Vector2 GetPathDecoratorPoint(Vector2 vector, double angle, double decoratorSize)
        {
            double angleRad = MathExtensions.ToRad(angle);
            double decoratorSizeHalved = decoratorSize / 2;

            vector.X += decoratorSizeHalved * Math.Cos(angleRad);
            vector.Y += decoratorSizeHalved * Math.Sin(angleRad);

            return vector;
        }
    }
}
