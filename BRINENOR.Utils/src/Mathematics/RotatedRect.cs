using System;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Utils.Mathematics
{
    /// <summary>
    /// Represents a rectangle that can be rotated along its center.
    /// </summary>
    [ContractVerification(false)]
    public sealed class RotatedRect : IEquatable<RotatedRect>
    {
        #region Public Properties

        private readonly double _rotation;
        /// <summary>
        /// The arrays are exposed by the properties below without copying, so callers can change
        /// them even though the fields are readonly.
        /// </summary>
        private readonly Vector2[] _axis = new Vector2[2];
        private readonly double[] _extent = new double[2];
        private readonly Vector2[] _corners = new Vector2[4];

        /// <summary>
        /// Axises of the rectangle.
        /// </summary>
        public Vector2[] Axis
        {
            get { return _axis; }
        }

        /// <summary>
        /// Extents of each axis.
        /// </summary>
        public double[] Extent
        {
            get { return _extent; }
        }

        /// <summary>
        /// Corners of the rectangle.
        /// </summary>
        public Vector2[] Corners
        {
            get { return _corners; }
        }

        /// <summary>
        /// Rotation of the rectangle.
        /// </summary>
        public double Rotation
        {
            get { return _rotation; }
        }

        /// <summary>
        /// Top left corner of the rectangle.
        /// </summary>
        public Vector2 TopLeft
        {
            get { return _corners[0]; }
        }

        /// <summary>
        /// Top right corner of the rectangle.
        /// </summary>
        public Vector2 TopRight
        {
            get { return _corners[1]; }
        }

        /// <summary>
        /// Bottom right corner of the rectangle.
        /// </summary>
        public Vector2 BottomRight
        {
            get { return _corners[2]; }
        }

        /// <summary>
        /// Bottom left corner of the rectangle.
        /// </summary>
        public Vector2 BottomLeft
        {
            get { return _corners[3]; }
        }

        /// <summary>
        /// Gets the center point of the rotated rectangle (i.e. the only fixed point).
        /// </summary>
        public Vector2 Center
        {
            // The midpoint of opposite corners is the center passed to the constructor.
            get { return (TopLeft + BottomRight)*0.5; }
        }
        #endregion

        #region Public Constructors

        /// <summary>
        /// Copy constructor; it copies the array contents so the new instance does not share arrays
        /// with the source.
        /// </summary>
        public RotatedRect(RotatedRect rotatedRect)
        {
            Contract.Requires<ArgumentNullException>(rotatedRect != null);

            _rotation = rotatedRect.Rotation;
            _extent[0] = rotatedRect.Extent[0];
            _extent[1] = rotatedRect.Extent[1];
            _corners[0] = rotatedRect.Corners[0];
            _corners[1] = rotatedRect.Corners[1];
            _corners[2] = rotatedRect.Corners[2];
            _corners[3] = rotatedRect.Corners[3];
            _axis[0] = rotatedRect.Axis[0];
            _axis[1] = rotatedRect.Axis[1];
        }

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        /// <param name="center">Center of the rectangle.</param>
        /// <param name="size">Size of the rectangle in x and y axis.</param>
        /// <param name="angle">Angle in radians.</param>
        public RotatedRect(Vector2 center, Size size, double angle)
        {
            // Unit axes rotated by angle; y is x turned by +90 degrees.
            var x = new Vector2(Math.Cos(angle), Math.Sin(angle));
            var y = new Vector2(-Math.Sin(angle), Math.Cos(angle));

            // Scaled to half sizes so the center plus or minus each vector reaches the edges.
            x *= 0.5*size.Width;
            y *= 0.5*size.Height;

            _rotation = angle;

            // Extent holds the full width and height here, unlike Line.Extent, which is half the
            // length.
            _extent[0] = size.Width;
            _extent[1] = size.Height;

            // Corners run TopLeft, TopRight, BottomRight, BottomLeft, the order the corner
            // properties and ToPolygon rely on.
            _corners[0] = center - x - y;
            _corners[1] = center + x - y;
            _corners[2] = center + x + y;
            _corners[3] = center - x + y;

            // For zero width or height these differences are zero vectors, so the axes depend on
            // how Normalize handles zero length.
            _axis[0] = Vector2.Normalize(_corners[1] - _corners[0]);
            _axis[1] = Vector2.Normalize(_corners[3] - _corners[0]);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Inflates the rectangle equaliy in all directions.
        /// The inflated rectangle will always have the same center.
        /// </summary>
        /// <param name="rect">Refence to rectangle.</param>
        /// <param name="value">Amount to inflate by.</param>
        /// <returns>Inflated rectangle.</returns>
        public static RotatedRect Inflate(RotatedRect rect, double value)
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
        /// <returns>Inflated rectangle.</returns>
        public static RotatedRect Inflate(RotatedRect rect, double x, double y)
        {
            // Rebuilt from center, extents and rotation; e.g. a 10x4 rectangle inflated by 1
            // becomes 12x6 with the same center.
            var center = (rect.TopLeft + rect.BottomRight)*0.5;
            return new RotatedRect(center,
                new Size(rect.Extent[0] + 2*x, rect.Extent[1] + 2*y),
                rect.Rotation);
        }

        /// <summary>
        /// Casts the rotated rectangle to a polygon.
        /// </summary>
        /// <returns>Polygon representation of the rotated rectangle.</returns>
        public Vector2[] ToPolygon()
        {
            return new[]
            {
                TopLeft, TopRight,
                BottomRight, BottomLeft
            };
        }
        #endregion

        #region IEquatable
        /// <summary>
        /// Compares whether current instance is equal to specified <see cref="Object"/>.
        /// Two <see cref="RotatedRect"/> objects are considered equal when rotations, Axises and Extents are equal.
        /// This method deos not compare actual positions.
        /// </summary>
        /// <param name="obj">The <see cref="Object"/> to compare.</param>
        /// <returns><c>true</c> if the instances are equal; <c>false</c> otherwise.</returns>
        public override bool Equals(object obj)
        {
            var equals = false;
            if (obj is RotatedRect) equals = Equals((RotatedRect) obj);

            return equals;
        }

        /// <summary>
        /// Compares whether current instance is equal to specified <see cref="RotatedRect"/>.
        /// Two <see cref="RotatedRect"/> objects are considered equal when rotations, Axises and Extents are equal.
        /// This method deos not compare actual positions.
        /// </summary>
        /// <param name="other">The <see cref="RotatedRect"/> to compare.</param>
        /// <returns><c>true</c> if the instances are equal; <c>false</c> otherwise.</returns>
        public bool Equals(RotatedRect other)
        {
            var equals = other != null;

            if (equals) equals = Rotation == other.Rotation;
            // The position of the center is not compared, so equal-sized rectangles at different
            // places are equal.
            if (equals) equals = Axis[0] == other.Axis[0] && Extent[0] == other.Extent[0]
                                 && Axis[1] == other.Axis[1] && Extent[1] == other.Extent[1];

            return equals;
        }

        /// <summary>
        /// Gets the hash code for this rectangle.
        /// </summary>
        /// <returns>Hash code for this rectangle.</returns>
        public override int GetHashCode()
        {
            var hash = Rotation.GetHashCode();

            hash ^= Axis[0].GetHashCode() ^ Extent[0].GetHashCode();
            hash ^= Axis[1].GetHashCode() ^ Extent[1].GetHashCode();

            return hash;
        }
        #endregion
    }
}
