/*
 * Holds an (X, Y) pair of doubles with arithmetic, length, unit-vector and Point conversion
 * helpers, and exact component equality. Each operator returns a new vector and leaves its
 * operands unchanged; only the X and Y setters change a value in place, on whichever copy they are
 * called.
 */
using System;
using System.Windows;

namespace BRINENOR.Utils.Mathematics
{
    /// <summary>
    /// A mutable two-dimensional vector of doubles, convertible from and to <see cref="Point"/>.
    /// </summary>
    public struct Vector2 : IEquatable<Vector2>
    {
        /// <summary>
        /// The vector (0, 0).
        /// </summary>
        public static readonly Vector2 Zero = new Vector2(0, 0);

        /// <summary>
        /// Chaining to this() zeroes the struct first, which the language requires before a struct
        /// constructor may call its auto-property setters.
        /// </summary>
        public Vector2(double x, double y)
            : this()
        {
            X = x;
            Y = y;
        }

        public Vector2(Point point)
            : this(point.X, point.Y)
        {
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Length()
        {
            return Math.Sqrt(LengthSquared());
        }

        /// <summary>
        /// Squares without a root: (3, 4) gives 25, and Length returns its root, 5.
        /// </summary>
        public double LengthSquared()
        {
            return X * X + Y * Y;
        }

        public Point ToPoint()
        {
            return new Point(X, Y);
        }

        /// <summary>
        /// Returns the vector scaled to length 1; a zero vector stays zero.
        /// </summary>
        public static Vector2 Normalize(Vector2 value)
        {
            // Only an exact zero length is special-cased; (3, 4) has length 5 and becomes (0.6,
            // 0.8).
            double length = value.Length();
            return length == 0 ? Zero : value / length;
        }

        public static Vector2 operator +(Vector2 lhs, Vector2 rhs)
        {
            return new Vector2(lhs.X + rhs.X, lhs.Y + rhs.Y);
        }

        public static Vector2 operator -(Vector2 lhs, Vector2 rhs)
        {
            return new Vector2(lhs.X - rhs.X, lhs.Y - rhs.Y);
        }

        public static Vector2 operator -(Vector2 value)
        {
            return new Vector2(-value.X, -value.Y);
        }

        public static Vector2 operator *(Vector2 value, double factor)
        {
            return new Vector2(value.X * factor, value.Y * factor);
        }

        /// <summary>
        /// A zero divisor gives infinite or NaN components under IEEE double arithmetic.
        /// </summary>
        public static Vector2 operator /(Vector2 value, double divisor)
        {
            return new Vector2(value.X / divisor, value.Y / divisor);
        }

        public static bool operator ==(Vector2 lhs, Vector2 rhs)
        {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(Vector2 lhs, Vector2 rhs)
        {
            return !lhs.Equals(rhs);
        }

        public bool Equals(Vector2 other)
        {
            // Compares with double ==, so a vector holding NaN never equals even itself.
            return X == other.X && Y == other.Y;
        }

        public override bool Equals(object obj)
        {
            return obj is Vector2 && Equals((Vector2)obj);
        }

        public override int GetHashCode()
        {
            // Scaling Y's hash before the XOR keeps (a, b) and (b, a) from always hashing alike.
            return X.GetHashCode() ^ (Y.GetHashCode() * 397);
        }
    }
}
