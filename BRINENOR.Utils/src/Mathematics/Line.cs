using System;
using System.Windows;

namespace BRINENOR.Utils.Mathematics
{
    /// <summary>
    /// Represents a line in 2d space.
    /// </summary>
    public struct Line : IEquatable<Line>
    {
        #region Public Properties

        /// <summary>
        /// Center point of the line.
        /// </summary>
        public Vector2 Center
        {
            // Midpoint of the two endpoints, e.g. (0,0) and (4,2) give (2,1).
            get { return (Point1 + Point2) * 0.5; }
        }

        /// <summary>
        /// Direction of the line is always a normalized vector.
        /// </summary>
        public Vector2 Direction
        {
            // If both points coincide the difference is a zero vector, so the result depends on
            // how Vector2.Normalize handles zero length.
            get { return Vector2.Normalize(Point2 - Point1); }
        }

        /// <summary>
        /// First point of the line.
        /// </summary>
        public Vector2 Point1 { get; set; }

        /// <summary>
        /// Second point of the line.
        /// </summary>
        public Vector2 Point2 { get; set; }
        #endregion

        #region Public Constructors
        /// <summary>
        /// Initializes a new instance of this structure.
        /// </summary>
        /// <param name="point1">First point of the line.</param>
        /// <param name="point2">Second point of the line.</param>
        public Line(Vector2 point1, Vector2 point2)
            : this()
        {
            Point1 = point1;
            Point2 = point2;
        }

        /// <summary>
        /// Initializes a new instance of this structure.
        /// </summary>
        /// <param name="point1">First point of the line.</param>
        /// <param name="point2">Second point of the line.</param>
        public Line(Point point1, Point point2)
            : this()
        {
            // Converts from Silverlight's Point so both constructors store the same Vector2 form.
            Point1 = new Vector2(point1.X, point1.Y);
            Point2 = new Vector2(point2.X, point2.Y);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Length (or magnitude) of the line.
        /// </summary>
        /// <returns>Length (or magnitude) of the line.</returns>
        public double Length()
        {
            // Distance between the endpoints; a degenerate line with equal points has length 0.
            return (Point2 - Point1).Length();
        }

        /// <summary>
        /// Squared length of the line.
        /// </summary>
        /// <returns>Squared length of the line.</returns>
        public double LengthSquared()
        {
            // Avoids the square root, so it is the cheaper choice when only comparing lengths.
            return (Point2 - Point1).LengthSquared();
        }

        /// <summary>
        /// Gets the spatial extents of the line.
        /// </summary>
        /// <returns>The spatial extents of the line.</returns>
        public double Extent()
        {
            // Half the length, i.e. the distance from Center to either endpoint; for a line of
            // length 10 the extent is 5.
            return Length()*0.5;
        }

        /// <summary>
        /// Expends the line to given length.
        /// The center will be the same after this operation.
        /// </summary>
        /// <param name="line">Line to expand.</param>
        /// <param name="length">Length of the new line.</param>
        /// <returns>Suplied line expanded to the given length.</returns>
        public static Line Expand(Line line, double length)
        {
            // Half the requested length along the unit direction, placed on each side of the
            // center, so the center stays fixed. E.g. center (0,0), direction (1,0), length 6
            // gives endpoints (-3,0) and (3,0).
            var newDirection = line.Direction*length*0.5;
            // Point order is kept: the new Point1 lies on the Point1 side, so Direction is
            // unchanged for a non-degenerate line.
            return new Line(line.Center - newDirection, line.Center + newDirection);
        }
        #endregion

        #region IEquatable
        /// <summary>
        /// Compares whether current instance is equal to specified <see cref="Object"/>.
        /// Two lines are equal when both their Point1s and their Point2s are equal.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare.</param>
        /// <returns><c>true</c> if the instances are equal; <c>false</c> otherwise.</returns>
        public override bool Equals(object obj)
        {
            var equals = false;
            if (obj is Line) equals = Equals((Line) obj);

            return equals;
        }

        /// <summary>
        /// Compares whether current instance is equal to specified <see cref="Line"/>.
        /// Two lines are equal when both their Point1s and their Point2s are equal.
        /// </summary>
        /// <param name="other">The <see cref="Line"/> to compare.</param>
        /// <returns><c>true</c> if the instances are equal; <c>false</c> otherwise.</returns>
        public bool Equals(Line other)
        {
            // Exact floating point comparison; a line with swapped endpoints is not equal to the
            // original.
            return Point1 == other.Point1 && Point2 == other.Point2;
        }

        /// <summary>
        /// Gets the hash code for this line.
        /// </summary>
        /// <returns>Hash code for this line.</returns>
        public override int GetHashCode()
        {
            // XOR is symmetric, so swapped endpoints share a hash code even though they compare
            // unequal; this is allowed, it only costs collisions.
            return Point1.GetHashCode() ^ Point2.GetHashCode();
        }

        /// <summary>
        /// Compares whether two <see cref="Line"/> instances are equal.
        /// Two lines are equal when both their Point1s and their Point2s are equal.
        /// </summary>
        /// <param name="value1"><see cref="Line"/> instance on the left of the equal sign.</param>
        /// <param name="value2"><see cref="Line"/> instance on the right of the equal sign.</param>
        /// <returns><c>true</c> if the instances are equal; <c>false</c> otherwise.</returns>
        public static bool operator ==(Line value1, Line value2)
        {
            return value1.Equals(value2);
        }

        /// <summary>
        /// Compares whether two <see cref="Line"/> instances are not equal.
        /// Two lines are equal when both their Point1s and their Point2s are equal.
        /// </summary>
        /// <param name="value1"><see cref="Line"/> instance on the left of the equal sign.</param>
        /// <param name="value2"><see cref="Line"/> instance on the right of the equal sign.</param>
        /// <returns><c>false</c> if the instances are equal; <c>true</c> otherwise.</returns>
        public static bool operator !=(Line value1, Line value2)
        {
            return !value1.Equals(value2);
        }
        #endregion
    }    

}
