/*
 * Immutable snapshot of a node's placement: position, rotation, both flip flags, and a width and
 * height supplied by the caller. The base constructor reads position, rotation and flips from the
 * node. The other constructors chain to it and then replace one part. Equality compares all six
 * values exactly, and hashing XORs all six into a seed of 456.
 */
using System;
using System.Diagnostics.Contracts;
using System.Windows;

namespace BRINENOR.Shapes.Common
{
    /// <summary>
    /// Readonly fields fix each value once constructed; default(Transformation) has zero position,
    /// size and rotation and no flips.
    /// </summary>
    public struct Transformation : IEquatable<Transformation>
    {
        #region Private fields

        private readonly Point _position;
        private readonly bool _isFlippedAtXAxis;
        private readonly bool _isFlippedAtYAxis;
        private readonly double _rotation;
        private readonly double _width;
        private readonly double _height;
        
        #endregion

        #region Public properties

        public Point Position
        {
            get { return _position; }
        }

        public bool IsFlippedAtXAxis
        {
            get { return _isFlippedAtXAxis; }
        }

        public bool IsFlippedAtYAxis
        {
            get { return _isFlippedAtYAxis; }
        }

        public double Rotation
        {
            get { return _rotation; }
        }

        public double Width
        {
            get { return _width; }
        }

        public double Height
        {
            get { return _height; }
        }
        
        #endregion

        #region Constructors

        /// <summary>
        /// Width and height come from the caller, not from the node, so the snapshot records
        /// whatever size is passed.
        /// </summary>
        public Transformation(INode node, double width, double height) : this()
        {
            Contract.Requires<ArgumentNullException>(node != null, "Shape cannot be null.");

            _width = width;
            _height = height;
            _position = node.Position;
            _rotation = node.Rotation;
            _isFlippedAtXAxis = node.IsFlippedAtXAxis;
            _isFlippedAtYAxis = node.IsFlippedAtYAxis;
        }

        /// <summary>
        /// A snapshot of the node with the given flips in place of its own.
        /// </summary>
        public Transformation(INode node, double width, double height, bool isFlippedAtXAxis, bool isFlippedAtYAxis) : this(node, width, height)
        {
            // Runs after the chained constructor has copied the node's flips, so these values
            // overwrite them.
            _isFlippedAtXAxis = isFlippedAtXAxis;
            _isFlippedAtYAxis = isFlippedAtYAxis;
        }

        /// <summary>
        /// A snapshot of the node with the given rotation in place of its own.
        /// </summary>
        public Transformation(INode node, double width, double height, double rotation) : this(node, width, height)
        {
            // For example, with a node at rotation 0, new Transformation(node, 50, 30, 90.0) keeps
            // the node's position and flips and records rotation 90.
            _rotation = rotation;
        }

        /// <summary>
        /// A snapshot of the node with the given position in place of its own.
        /// </summary>
        public Transformation(INode node, double width, double height, Point position) : this(node, width, height)
        {
            // Overwrites the position copied by the chained constructor; rotation and flips still
            // come from the node.
            _position = position;
        }

        #endregion

        #region Equality overrides

        public override bool Equals(object obj)
        {
            bool result = false;

            if (obj is Transformation)
            {
                result = Equals((Transformation)obj);
            }

            return result;
        }

        /// <summary>
        /// Checks rotation, position, both flips, width and height in that order with exact ==,
        /// stopping at the first mismatch; a width of 100 against 100.0000001 already makes them
        /// unequal.
        /// </summary>
        public bool Equals(Transformation other)
        {
            bool result = (Rotation == other.Rotation);

            if (result)
            {
                result = (Position == other.Position);
            }

            if (result)
            {
                result = (IsFlippedAtXAxis == other.IsFlippedAtXAxis);
            }

            if (result)
            {
                result = (IsFlippedAtYAxis == other.IsFlippedAtYAxis);
            }

            if (result)
            {
                result = (Width == other.Width);
            }

            if (result)
            {
                result = (Height == other.Height);
            }

            return result;
        }

        public override int GetHashCode()
        {
            var hashCode = 456;

            hashCode ^= IsFlippedAtXAxis.GetHashCode();
            hashCode ^= IsFlippedAtYAxis.GetHashCode();
            hashCode ^= Position.GetHashCode();
            hashCode ^= Rotation.GetHashCode();
            hashCode ^= Width.GetHashCode();
            hashCode ^= Height.GetHashCode();

            return hashCode;
        }

        /// <summary>
        /// Both operators delegate to Equals(Transformation), so comparison is by value.
        /// </summary>
        public static bool operator ==(Transformation value1, Transformation value2)
        {
            return value1.Equals(value2);
        }

        public static bool operator !=(Transformation value1, Transformation value2)
        {
            return !value1.Equals(value2);
        }
        
        #endregion
    }
}
