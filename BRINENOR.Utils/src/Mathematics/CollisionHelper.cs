using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using BRINENOR.Utils.Classes;
using System.Windows;
using System.Collections;

namespace BRINENOR.Utils.Mathematics
{
    /// <summary>
    /// Offers a lot of intersection algorithms.
    /// </summary>
    [ContractVerification(false)]
    public static class CollisionHelper
    {
        #region Methods

        #region Combine
        /// <summary>
        /// Combines a list of lines to a minimal list of lines.
        /// </summary>
        /// <param name="lines">The lines.</param>
        /// <param name="failure">The maximum failure value.</param>
        /// <returns>The list of lines.</returns>
        public static IList<Line> Combine(this IList<Line> lines, double failure)
        {
            Contract.Requires<ArgumentNullException>(lines != null, "Lines cannot be null.");

            // Works on a copy, so the caller's list is not modified.
            List<Line> newLines = new List<Line>(lines);

            for (int i = 0; i < newLines.Count; i++)
            {
                Line l1 = newLines[i];
                int count = newLines.Count;

                int j = i + 1;
                // j is not advanced after a merge. The grown l1 is then tested against the line
                // that moved into slot j, and later lines can still join it.
                while (j < newLines.Count)
                {
                    Line l2 = newLines[j];

                    Line? newLine = CollisionHelper.Combine(l1, l2, failure);
                    if (!newLine.HasValue)
                    {
                        j++;
                        continue;
                    }

                    l1 = newLine.Value;
                    newLines.RemoveAt(j);
                }


                // Each kept line absorbs every later line it can merge with. The result therefore
                // depends on the input order.
                newLines[i] = l1;

                // A grown l1 may now meet lines it missed before, so the scan starts over.
                if (newLines.Count < count) i = -1;
            }

            return newLines;
        }

        /// <summary>
        /// Combines two lines to a new single line if they have a similar direction.
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <param name="failure"></param>
        /// <returns></returns>
        public static Line? Combine(Line line1, Line line2, double failure)
        {
            // This is almost 2D only !!

            Vector2 direction = line1.Direction;
            // Both endpoints of line2 must lie along line1's direction as seen from line1's
            // center, in either sense, within the failure tolerance.
            Vector2 otherDirection = Vector2.Normalize(line2.Point1 - line1.Center);
            Vector2 endDirection = Vector2.Normalize(line2.Point2 - line1.Center);

            // An endpoint at line1's center has no direction and lies on line1.
            if (!(otherDirection == Vector2.Zero || DoubleUtil.AreClose(direction, otherDirection, failure) || DoubleUtil.AreClose(direction, -otherDirection, failure)))
                return null;

            if (!(endDirection == Vector2.Zero || DoubleUtil.AreClose(direction, endDirection, failure) || DoubleUtil.AreClose(direction, -endDirection, failure)))
                return null;

            double centerDistance = (line2.Center - line1.Center).Length();
            double half1 = 0.5 * line1.Length();
            double half2 = 0.5 * line2.Length();
            double totalLength = half1 + half2;

            // Overlap test on center distance. Lines of length 2 and 2 whose centers are 2 apart
            // only touch end to end and are not merged.
            if (centerDistance >= totalLength)
                return null;

            // Merge to new line.

            Vector2[] points = new Vector2[] { line1.Point1, line1.Point2, line2.Point1, line2.Point2 };

            Vector2 center = Vector2.Zero;
            for (int i = 0; i < points.Length; i++)
            {
                center += points[i];
            }
            // Average of the four endpoints.
            center /= points.Length;

            // Get farest points in both directions

            Vector2 newEnd1 = points.Where(x => x != center).OrderByDescending(x => (x - center).LengthSquared()).First();
            Vector2 newEnd2 = points.Where(x => x != newEnd1).OrderByDescending(x => (x - center).LengthSquared()).First();

            return new Line(newEnd1, newEnd2);
        } 
        #endregion

        #region IntersectsPolygon

        #region Contains

        /// <summary>
        /// Determines whether the polygon contains the specified point.
        /// </summary>
        /// <param name="polygon">The polygon.</param>
        /// <param name="point">The point.</param>
        /// <returns>A value indicating whether the given point is within the polygon.</returns>
        public static bool Contains(this Vector2[] polygon, Vector2 point)
        {
            return CollisionHelper.Contains(polygon, point, PointPolygonCheck.Default);
        }
        
        /// <summary>
        /// Determines whether the polygon contains the specified point.
        /// </summary>
        /// <param name="polygon">The polygon.</param>
        /// <param name="point">The point.</param>
        /// <param name="pointOperation">A value indicating whether the border should be included when checking the crossings.</param>
        /// <returns>A value indicating whether the given point is within the polygon.</returns>
        public static bool Contains(this Vector2[] polygon, Vector2 point, PointPolygonCheck pointOperation)
        {
            // j trails i by one vertex and starts at the last vertex, so the closing edge from
            // last to first is included.
            int j = polygon.Length - 1;
            bool oddNodes = false;

            switch (pointOperation)
            {
                case PointPolygonCheck.Default:
                    {
                        // Standard algorithm

                        int oddCount = 0;
                        for (int i = 0; i < polygon.Length; i++)
                        {
                            if (CheckLineCrossing(point.X, point.Y, polygon[i].X, polygon[i].Y, polygon[j].X, polygon[j].Y, PointPolygonCheck.Default))
                                oddCount++;

                            j = i;
                        }

                        // Ray casting: an odd number of edge crossings on one side of the point
                        // means it is inside.
                        oddNodes = oddCount % 2 != 0;
                    }
                    break;

                case PointPolygonCheck.IncludeBorder:
                case PointPolygonCheck.ExcludeBorder:
                    {
                        // Modified algorithm

                        int oddCountX = 0, oddCountY = 0;

                        for (int i = 0; i < polygon.Length; i++)
                        {
                            if (CheckLineCrossing(point.X, point.Y, polygon[i].X, polygon[i].Y, polygon[j].X, polygon[j].Y, pointOperation))
                                oddCountX++;

                            // The second call swaps the axes, counting crossings along the other
                            // axis.
                            if (CheckLineCrossing(point.Y, point.X, polygon[i].Y, polygon[i].X, polygon[j].Y, polygon[j].X, pointOperation))
                                oddCountY++;

                            j = i;
                        }

                        // IncludeBorder accepts a point when either axis count is odd.
                        // ExcludeBorder requires both to be odd.
                        oddNodes = (pointOperation == PointPolygonCheck.IncludeBorder && (oddCountX % 2 != 0 || oddCountY % 2 != 0))
                            || (pointOperation == PointPolygonCheck.ExcludeBorder && (oddCountX % 2 != 0 && oddCountY % 2 != 0));
                    }
                    break;

                default: throw new NotImplementedException();
            }


            return oddNodes;
        } 

        /// <summary>
        /// Checks the line crossing within the interval.
        /// </summary>
        /// <param name="pX">The x coordinate.</param>
        /// <param name="pY">The y coordinate.</param>
        /// <param name="aX">A x coordinate.</param>
        /// <param name="aY">A y coordinate.</param>
        /// <param name="bX">B x coordinate.</param>
        /// <param name="bY">B y coordinate.</param>
        /// <returns>A value indicating whether the k value of the line from a to b was in the interval.</returns>
        private static bool CheckLineCrossing(double pX, double pY, double aX, double aY, double bX, double bY, PointPolygonCheck pointOperation)
        {
            bool crossesLeftOfPoint = false;

            // Half-open test: one endpoint strictly below pY, the other at or above it. A vertex
            // shared by two edges is therefore counted for only one of them.
            bool crossed = aY < pY && bY >= pY || bY < pY && aY >= pY; // if yP crosses the line AY-BY	
            if (crossed == false && pointOperation != PointPolygonCheck.Default)
            {
                // In the border modes, an edge whose endpoint is at the point's height (within
                // tolerance) also counts.
                crossed = DoubleUtil.AreClose(pY, aY) || DoubleUtil.AreClose(pY, bY);
            }

            if (crossed)
            {
                // k is the x offset from A to where the edge meets height pY. For example,
                // A=(0,0), B=(4,2) and pY=1 give k=2, so the crossing is at x=2.
                double k = ((pY - aY) / (bY - aY) * (bX - aX));

                crossesLeftOfPoint = aX + k < pX;

                switch (pointOperation)
                {
                    case PointPolygonCheck.IncludeBorder:
                    case PointPolygonCheck.ExcludeBorder:
                        {
                            if (crossesLeftOfPoint == false)
                                crossesLeftOfPoint = DoubleUtil.AreClose(aX + k, pX);
                        }
                        break;
                }
            }

            return crossesLeftOfPoint;
        }

        #endregion

        #endregion


        #region IsIntersecting

        /// <summary>
        /// Determines whether the rectangle intersects another rectangle.
        /// </summary>
        /// <param name="rect1">The first rectangle.</param>
        /// <param name="rect2">The second rectangle.</param>
        public static bool IsIntersecting(this Rect rect1, Rect rect2)
        {
            // Deactivated elements have a negative width

            if (rect1.Width < 0 || rect2.Width < 0)
                return false;

            // Comparisons are inclusive, so rectangles that only share an edge count as
            // intersecting.
            return (rect2.Left <= rect1.Right && rect2.Right >= rect1.Left
                && rect2.Top <= rect1.Bottom && rect2.Bottom >= rect1.Top);
        }

        /// <summary>
        /// Checks whether the rotated rectangle intersects the given line.
        /// </summary>
        /// <param name="rect">The rotated rect.</param>
        /// <param name="line">The line.</param>
        /// <returns>A value indicating whether there is an intersection.</returns>
        public static bool IsIntersecting(this RotatedRect rect, Line line)
        {
            // Corners go around the perimeter in order, so consecutive pairs form the four edges.
            Vector2[] polygon = new Vector2[]
            {
                rect.TopLeft,
                rect.TopRight,
                rect.BottomRight,
                rect.BottomLeft,
            };

            return polygon.IsIntersecting(line);
        }


        /// <summary>
        /// Checks whether the polygon intersects an arbitrary line.
        /// </summary>
        /// <param name="polygon">The polygon.</param>
        /// <param name="line">The line.</param>
        /// <returns>A value indicating whether there is an intersection.</returns>
        public static bool IsIntersecting(this Vector2[] polygon, Line line)
        {
            Contract.Requires<ArgumentNullException>(polygon != null, "Polygon cannot be null.");

            bool result = true;
            // An endpoint inside the polygon is enough, which covers a line lying wholly inside.
            // Only otherwise are the edges tested.
            if (!polygon.Contains(line.Point1) && !polygon.Contains(line.Point2))
            {

                // Intersect every polygon border with the line

                for (int i = 0; i < polygon.Length; i++)
                {
                    // The last edge wraps back to the first vertex.
                    int j = i + 1;
                    if (j >= polygon.Length)
                        j = 0;

                    Line l = new Line(polygon[i], polygon[j]);

                    Vector2? point = line.Intersects(l);

                    if (point.HasValue)
                        return true;
                }

                result = false;
            }


            return result;
        }


        /// <summary>
        /// Gets the intersection point from two intersected lines and actually returns null if
        /// they do not intersect.
        /// </summary>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        /// <returns></returns>
        public static Vector2? Intersects(this Line line1, Line line2)
        {
            // We have 2 infinite lines (v2 - v1) and (v4 - v3).
            // Test if intersection is within the clipping window.

            Vector2? result = null;

            Vector2 
                p1 = line1.Point1,
                p2 = line1.Point2,
                p3 = line2.Point1,
                p4 = line2.Point2;

            double 
                x1 = p1.X, y1 = p1.Y,
                x2 = p2.X, y2 = p2.Y,
                x3 = p3.X, y3 = p3.Y,
                x4 = p4.X, y4 = p4.Y;

            // r is the position along line1 and s the position along line2, where 0 and 1 are the
            // endpoints. For (0,0)-(2,2) against (0,2)-(2,0), r = s = 0.5. Parallel lines make the
            // denominator 0, which gives infinite or NaN values that fail the range test below, so
            // they return null.
            double
                r = ((x4 - x3) * (y1 - y3) - (y4 - y3) * (x1 - x3)) / ((y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1)),
                s = ((x2 - x1) * (y1 - y3) - (y2 - y1) * (x1 - x3)) / ((y4 - y3) * (x2 - x1) - (x4 - x3) * (y2 - y1));

            // Lines can be checked
            if ((r >= 0 && r <= 1) && (s >= 0 && s <= 1))
            {
                double 
                    ix = x1 + r * (x2 - x1),
                    iy = y1 + r * (y2 - y1);

                // Range tests are inclusive, so touching at an endpoint counts as an intersection.
                result = new Vector2(ix, iy);
            }

            return result;
        }
        #endregion

        #endregion
    }
}
