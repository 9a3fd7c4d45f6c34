using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Utils.Mathematics
{
    public static class MathExtensions
    {
        #region constants

        public static readonly Rect ZeroRect = new Rect(0, 0, 0, 0);

        public static readonly Point ZeroPoint = new Point(0, 0);

        #endregion

        #region curve control points

        /// <summary>
        /// Calculates the control points of a smooth Bezier curve passing through the given knots.
        /// </summary>
        /// <param name="knots">Points the curve passes through.</param>
        /// <param name="firstControlPoints">First control points of each segment.</param>
        /// <param name="secondControlPoints">Second control points of each segment.</param>
        public static void GetCurveControlPoints(Point[] knots, out Point[] firstControlPoints,
                                                 out Point[] secondControlPoints)
        {
            Contract.Requires<ArgumentNullException>(knots != null, "Knots cannot be null.");
            Contract.Requires<ArgumentException>(knots.Length >= 2, "Knots must contain two or more elements.");

            var segmentCount = knots.Length - 1;

            // Two knots give a single straight segment: the controls sit at one third and two
            // thirds of the way, e.g. knots 0 and 3 give 1 and 2.
            if (segmentCount == 1)
            {
                firstControlPoints = new Point[1];
                firstControlPoints[0].X = (2*knots[0].X + knots[1].X)/3;
                firstControlPoints[0].Y = (2*knots[0].Y + knots[1].Y)/3;

                secondControlPoints = new Point[1];
                // Reflects knot 0 through the first control point, which puts it at the two-thirds
                // mark.
                secondControlPoints[0].X = 2*firstControlPoints[0].X - knots[0].X;
                secondControlPoints[0].Y = 2*firstControlPoints[0].Y - knots[0].Y;
            }
            else
            {
                var rhsX = new double[segmentCount];
                var rhsY = new double[segmentCount];

                // Interior rows of the tridiagonal system; for segmentCount == 2 this loop runs
                // zero times and only the end rows below are filled.
                for (var i = 1; i < segmentCount - 1; i++)
                {
                    rhsX[i] = 4*knots[i].X + 2*knots[i + 1].X;
                    rhsY[i] = 4*knots[i].Y + 2*knots[i + 1].Y;
                }

                // The end rows are written after the loop because they use different coefficients
                // from the interior rows.
                rhsX[0] = knots[0].X + 2*knots[1].X;
                rhsY[0] = knots[0].Y + 2*knots[1].Y;
                // The last row uses the 3.5 diagonal that GetFirstControlPoints applies to its
                // final element.
                rhsX[segmentCount - 1] = (8*knots[segmentCount - 1].X + knots[segmentCount].X)/2;
                rhsY[segmentCount - 1] = (8*knots[segmentCount - 1].Y + knots[segmentCount].Y)/2;

                var firstX = GetFirstControlPoints(rhsX);
                var firstY = GetFirstControlPoints(rhsY);

                firstControlPoints = new Point[segmentCount];
                secondControlPoints = new Point[segmentCount];

                for (var i = 0; i < segmentCount; i++)
                {
                    firstControlPoints[i] = new Point(firstX[i], firstY[i]);

                    // Inside the curve, the second control point of segment i is knot i+1 mirrored
                    // through the next first control point, which keeps the tangent continuous
                    // across the joint.
                    if (i < segmentCount - 1)
                        secondControlPoints[i] = new Point(2*knots[i + 1].X - firstX[i + 1],
                                                           2*knots[i + 1].Y - firstY[i + 1]);
                    else
                        secondControlPoints[i] = new Point((knots[segmentCount].X + firstX[segmentCount - 1])/2,
                                                           (knots[segmentCount].Y + firstY[segmentCount - 1])/2);
                }
            }
        }

        /// <summary>
        /// Solves the tridiagonal system for one coordinate of the first control points.
        /// </summary>
        /// <param name="rhs">Right hand side vector.</param>
        /// <returns>Solution vector.</returns>
        private static double[] GetFirstControlPoints(double[] rhs)
        {
            // Solves a system with diagonal 2, 4, ..., 4, 3.5 and off-diagonals 1 by forward
            // elimination and back substitution; rhs must have at least one element.
            var count = rhs.Length;
            var solution = new double[count];
            var factors = new double[count];

            var divisor = 2.0;
            solution[0] = rhs[0]/divisor;

            for (var i = 1; i < count; i++)
            {
                factors[i] = 1/divisor;
                // 4.0 on interior rows and 3.5 on the last row, matching the rows built by
                // GetCurveControlPoints.
                divisor = (i < count - 1 ? 4.0 : 3.5) - factors[i];
                solution[i] = (rhs[i] - solution[i - 1])/divisor;
            }

            // Back substitution runs from the last element toward the first, so each step uses an
            // already final value.
            for (var i = 1; i < count; i++)
                solution[count - i - 1] -= factors[count - i]*solution[count - i];

            return solution;
        }

        #endregion

        #region rect union

        /// <summary>
        /// Bounding box of all rectangles, built from their extreme edges; returns Rect.Empty for
        /// an empty list.
        /// </summary>
        public static Rect UnionAllToSingle(this IList<Rect> rectangles)
        {
            Contract.Requires<ArgumentNullException>(rectangles != null, "Rects cannot be null.");

            var resultRect = Rect.Empty;

            // The seeds are infinities, so only the edges of non-empty rectangles move them.
            double leftmostPosition = double.PositiveInfinity;
            double rightmostPosition = double.NegativeInfinity;
            double topmostPosition = double.PositiveInfinity;
            double bottommostPosition = double.NegativeInfinity;

            foreach (var rectangle in rectangles)
            {
                leftmostPosition = Math.Min(leftmostPosition, rectangle.Left);
                rightmostPosition = Math.Max(rightmostPosition, rectangle.Right);
                topmostPosition = Math.Min(topmostPosition, rectangle.Top);
                bottommostPosition = Math.Max(bottommostPosition, rectangle.Bottom);
            }

            // An empty Rect has infinite edges, so the number check keeps such input from
            // producing a non-finite result.
            if (rectangles.Count > 0 && Extensions.IsNumber(leftmostPosition) && Extensions.IsNumber(topmostPosition))
            {
                var width = Math.Abs(rightmostPosition - leftmostPosition);
                var height = Math.Abs(bottommostPosition - topmostPosition);

                if (width >= 0 && height >= 0) resultRect = new Rect(leftmostPosition, topmostPosition, width, height);
            }

            return resultRect;
        }

        /// <summary>
        /// Unions rectangles together discarding rectangles that are completely embeded in another.
        /// </summary>
        /// <param name="rectangles">List of rectangles to union.</param>
        /// <returns>Unioned rectangles.</returns>
        public static IList<Rect> Union(this IList<Rect> rectangles)
        {
            Contract.Requires<ArgumentNullException>(rectangles != null, "Rectangles cannot be null.");

            // Works on a copy so the caller's list is never modified.
            var rects = new List<Rect>(rectangles);

            for (var i = 0; i < rects.Count; i++)
            {
                var rect1 = rects[i];
                var count = rects.Count;

                var j = i + 1;

                while (j < rects.Count)
                {
                    var rect2 = rects[j];

                    // Each absorbed rectangle is removed and rect1 grows, so j is not advanced;
                    // the same index then holds the next candidate.
                    if (CollisionHelper.IsIntersecting(rect1, rect2))
                    {
                        rects.RemoveAt(j);

                        rect1.Union(rect2);
                    }
                    else
                    {
                        j++;
                    }
                }

                // Rect is a struct, so the grown copy has to be written back to the list.
                rects[i] = rect1;

                // A grown rect1 may now meet rectangles it missed before, so the scan starts over.
                if (rects.Count < count) i = -1;
            }

            return rects;
        }

        /// <summary>
        /// Unions all rectangles in the list into a single rectangle.
        /// </summary>
        /// <param name="rectangles">A list containing rectangles to union.</param>
        /// <returns>A single rectangle that forms a bounding box of all the rectangles.</returns>
        public static Rect UnionAll(this IList<Rect> rectangles)
        {
            Contract.Requires<ArgumentNullException>(rectangles != null, "Rectangles cannot be null.");

            var union = new Rect();

            if (rectangles.Count > 0)
            {
                // Seeding with the first element keeps the default zero rectangle at the origin
                // from being included in the union.
                union = rectangles[0];

                foreach (var rectangle in rectangles) union.Union(rectangle);
            }

            return union;
        }

        #endregion

        #region conversion

        public static double ToRad(this double degree)
        {
            return degree*Math.PI/180;
        }

        public static double ToDegree(this double rad)
        {
            return rad*180/Math.PI;
        }

        public static double ToPositiveDegree(this double rad)
        {
            // Normalizes to [0, 360); e.g. -PI/2 gives 270.
            var degree = rad*180/Math.PI;

            while (degree < 0) degree += 360;
            while (degree >= 360) degree -= 360;

            return degree;
        }

        #endregion

        #region angle between

        /// <summary>
        /// Returns angle between two vectors.
        /// </summary>
        /// <param name="point1">First point.</param>
        /// <param name="point2">Second point.</param>
        /// <returns>Angle between point1 and point2 in degrees.</returns>
        public static double GetAngleBetween(this Vector2 point1, Vector2 point2)
        {
            // Signed angle from point1 to point2 through atan2 of the cross and dot products;
            // counter-clockwise in y-up terms, mapped to [0, 360).
            var cross = point1.X*point2.Y - point2.X*point1.Y;
            var dot = point1.X*point2.X + point1.Y*point2.Y;
            return Math.Atan2(cross, dot).ToPositiveDegree();
        }

        /// <summary>
        /// Returns angle between two vectors.
        /// </summary>
        /// <param name="point1">First point.</param>
        /// <param name="point2">Second point.</param>
        /// <returns>Angle between point1 and point2 in degrees.</returns>
        public static double GetAngleBetween(this Point point1, Point point2)
        {
            var cross = point1.X*point2.Y - point2.X*point1.Y;
            var dot = point1.X*point2.X + point1.Y*point2.Y;
            return Math.Atan2(cross, dot).ToPositiveDegree();
        }
        #endregion

        #region add, substract

        /// <summary>
        /// Returns subtracted point1 by point2.
        /// </summary>
        public static Point Subtract(this Point point1, Point point2)
        {
            return new Point(point1.X - point2.X, point1.Y - point2.Y);
        }

        /// <summary>
        /// Returns added point1 and point2.
        /// </summary>
        public static Point Add(this Point point1, Point point2)
        {
            return new Point(point1.X + point2.X, point1.Y + point2.Y);
        }

        #endregion

        #region roate

        /// <summary>
        /// Returns position rotated by radian about the given center.
        /// </summary>
        /// <param name="position">Position.</param>
        /// <param name="center">Center.</param>
        /// <param name="radian">Angle.</param>
        /// <returns>Position rotated by radian about center.</returns>
        public static Point Rotate(this Point position, Point center, double radian)
        {
            // Position is a copy, so shifting it to the rotation center does not affect the
            // caller.
            position.X -= center.X;
            position.Y -= center.Y;

            return new Point(
                                position.X*Math.Cos(radian) - position.Y*Math.Sin(radian)
                                + center.X,
                                position.X*Math.Sin(radian) + position.Y*Math.Cos(radian)
                                + center.Y);
        }

        #endregion

        #region rect inflate

        /// <summary>
        /// Inflates the rectangle equaliy in all directions.
        /// The inflated rectangle will always have the same center.
        /// </summary>
        /// <param name="rect">Refence to rectangle.</param>
        /// <param name="value">Amount to inflate by.</param>
        /// <returns>The rectangle for chaining.</returns>
        public static Rect Inflate(this Rect rect, double value)
        {
            return Inflate(rect, value, value);
        }

        /// <summary>
        /// Inflates the rectangle in the given directions.
        /// The inflated rectangle will always have the same center.
        /// </summary>
        /// <param name="rect">Refence to rectangle.</param>
        /// <param name="x">Amount to inflate horizontally.</param>
        /// <param name="y">Amount to inflate vertically.</param>
        /// <returns>The rectangle for chaining.</returns>
        public static Rect Inflate(this Rect rect, double x, double y)
        {
            // Empty rectangles are returned unchanged.
            if (!rect.IsEmpty)
            {
                // Position moves by the full amount even when the size change below is skipped, so
                // the center can shift for a large negative inflate.
                rect.X -= x;
                rect.Y -= y;

                var width = rect.Width + 2*x;
                // A size that would reach zero or below is not applied and the old value is kept.
                if (width > 0) rect.Width = width;

                var height = rect.Height + 2*y;
                if (height > 0) rect.Height = height;
            }

            return rect;
        }

        #endregion

        #region length

        /// <summary>
        /// Returns length between point1 and point2.
        /// </summary>
        public static double Length(Point point1, Point point2)
        {
            return Length(point1.Subtract(point2));
        }

        /// <summary>
        /// Returns length of point.
        /// </summary>
        /// <param name="point">Target point.</param>
        /// <returns>Length of point.</returns>
        public static double Length(this Point point)
        {
            return Math.Sqrt(point.LengthSquared());
        }

        #endregion

        #region squared length

        /// <summary>
        /// Returns squared length between point1 and point2.
        /// </summary>
        public static double LengthSquared(Point point1, Point point2)
        {
            return LengthSquared(Subtract(point1, point2));
        }

        /// <summary>
        /// Returns squared length of point.
        /// </summary>
        /// <param name="point">Target point.</param>
        /// <returns>Squared length of point.</returns>
        public static double LengthSquared(this Point point)
        {
            return point.X*point.X + point.Y*point.Y;
        }

        #endregion
    }
}
