/*
 * Moves the points of an orthogonal path so its ends reach new positions while every segment stays
 * horizontal or vertical. AdjustPath first checks the path. If source and sink keep their relative
 * placement, it shifts all points by one offset. Otherwise, for paths of at least four points, it
 * runs the source step and then the sink step on the same point list. Each step moves coordinates
 * only up to the nearest vertical or horizontal segment, so that segment stretches to absorb the
 * move.
 */
using System.Linq;
using System.Windows;
using BRINENOR.Utils.Mathematics;

namespace BRINENOR.Shapes.Common.Connections
{
    using System;
    using System.Diagnostics.Contracts;

    /// <summary>
    /// Provides functionallity to adjust orthogonal connection paths.
    /// </summary>
    public static class OrthogonalPathAdjustmentHelper
    {
        /// <summary>
        /// Shifts the leading points by the source's change in position. Y moves through the point
        /// that starts the first vertical segment, and X through the point that starts the first
        /// horizontal one, so the leading segments stay axis-aligned. Example:
        /// (0,0),(10,0),(10,20),(30,20) with the source moved to (2,5) gives counts 1 and 0,
        /// yielding (2,5),(10,5),(10,20),(30,20).
        /// </summary>
        private static void AdjustPathForMovedSource(PathData path, Point newSourcePosition)
        {
            var points = path.Points;
            var oldSourcePosition = points[0];
            var offset = newSourcePosition.Subtract(oldSourcePosition);
            if (newSourcePosition != points.First())
            {
                // This is the index of the first point whose next point shares its X. If no
                // segment is vertical, it reaches Count - 1 and every point gets the Y shift.
                var verticalNodeCount = 0;
                for (var i = 0; i < points.Count - 1; i++)
                {
                    var p = points[i];
                    if (p.X.Equals(points[i + 1].X))
                        break;
                    verticalNodeCount++;
                }
                var horizontalNodeCount = 0;
                for (var i = 0; i < points.Count - 1; i++)
                {
                    var p = points[i];
                    if (p.Y.Equals(points[i + 1].Y))
                        break;
                    horizontalNodeCount++;
                }
                for (var i = 0; i <= verticalNodeCount; i++)
                {
                    points[i] = points[i].Add(new Point(0, offset.Y));
                }
                for (var i = 0; i <= horizontalNodeCount; i++)
                {
                    points[i] = points[i].Add(new Point(offset.X, 0));
                }
            }
        }

        /// <summary>
        /// Mirrors the source step by walking from the end. Each count becomes the index of the
        /// point that ends the last vertical or horizontal segment, and every point from there to
        /// the end is shifted. Example: for a path ending (10,20),(30,20) with the sink moved by
        /// (0,5), the Y shift starts at index 2, giving (10,25),(30,25).
        /// </summary>
        private static void AdjustPathForMovedSink(PathData path, Point newSinkPosition)
        {
            var points = path.Points;
            var oldSinkPosition = points[points.Count - 1];
            var offset = newSinkPosition.Subtract(oldSinkPosition);
            if (newSinkPosition != points.Last())
            {
                var verticalNodeCount = points.Count - 1;
                for (var i = points.Count - 1; i > 0; i--)
                {
                    var p = points[i];
                    if (p.X.Equals(points[i - 1].X))
                        break;
                    verticalNodeCount--;
                }
                var horizontalNodeCount = points.Count - 1;
                for (var i = points.Count - 1; i > 0; i--)
                {
                    var p = points[i];
                    if (p.Y.Equals(points[i - 1].Y))
                        break;
                    horizontalNodeCount--;
                }
                for (var i = verticalNodeCount; i < points.Count; i++)
                {
                    points[i] = points[i].Add(new Point(0, offset.Y));
                }
                for (var i = horizontalNodeCount; i < points.Count; i++)
                {
                    points[i] = points[i].Add(new Point(offset.X, 0));
                }
            }
        }

        private static void AdjustPathForMovement(PathData path, Point offset)
        {
            for (var i = 0; i < path.Points.Count; i++)
            {
                path.Points[i] = path.Points[i].Add(offset);
            }
        }

        /// <summary>
        /// Adjust the path due to the movement of its end points.
        /// </summary>
        /// <param name="path">path to be adjust</param>
        /// <param name="newSourcePosition">new position of the source</param>
        /// <param name="newSinkPosition">new position of the sink</param>
        public static bool AdjustPath(this PathData path, Point newSourcePosition, Point newSinkPosition)
        {
            Contract.Requires<ArgumentNullException>(path != null, "Path cannot be null.");
            if (!path.IsValid)
            {
                throw new ArgumentException("Path is not valid.", "path");
            }
            if (path.PathType != PathDataType.Orthogonal)
            {
                throw new ArgumentException("Path is not orthogonal.", "path");
            }
            var success = false;
            var sourcePosition = path.Points.First();
            var sinkPosition = path.Points.Last();
            var oldPathOffset = sourcePosition.Subtract(sinkPosition);
            var newPathOffset = newSourcePosition.Subtract(newSinkPosition);
            // The ends kept their relative placement, so every point moves by the source's offset
            // and the shape is unchanged.
            if (oldPathOffset == newPathOffset)
            {
                // Only an movement is neccessary.
                var localOffset = newSourcePosition.Subtract(sourcePosition);
                AdjustPathForMovement(path, localOffset);
                success = true;
            }
            else if (path.Points.Count >= 4)
            {
                // The sink step runs after the source step on the same list and reads its old
                // position from the updated points. With fewer than four points nothing is changed
                // and false is returned.
                AdjustPathForMovedSource(path, newSourcePosition);
                AdjustPathForMovedSink(path, newSinkPosition);
                success = true;
            }
            return success;
        }
    }
}
