using System;
using System.Windows;

namespace BRINENOR.Utils.Mathematics
{
    /// <summary>
    /// Describes a two dimensional rectangle using double values in an area immaginary 3D euklidean space with depth of 0.
    /// </summary>
    public struct DoubleRectangle : IEquatable<DoubleRectangle>
    {
        #region Properties

        #region Top

        /// <summary>
        /// Gets the y-axis value of the top of the DoubleRectangle..
        /// </summary>
        public double Top
        {
            get
            {
                // Y grows downward: Top is Y and Bottom is Y + Height.
                return this.Y;
            }
        }
        #endregion

        #region Bottom

        /// <summary>
        /// Gets the y-axis value of the bottom of the DoubleRectangle..
        /// </summary>
        public double Bottom
        {
            get 
            {
                // Width and Height may be negative, in which case Bottom lies above Top. For
                // example, Y=10 and Height=-4 give Bottom 6.
                return this.Y + this.Height;
            }
        }
        #endregion

        #region Left

        /// <summary>
        /// Gets the x-axis value of the left side of the DoubleRectangle.
        /// </summary>
        public double Left
        {
            get 
            {
                return this.X;
            }
        }
        #endregion

        #region Right

        /// <summary>
        /// Gets the x-axis value of the right side of the DoubleRectangle.
        /// </summary>
        public double Right
        {
            get 
            {
                return this.X + this.Width;
            }
        }
        #endregion

        #region Width

        /// <summary>
        /// Gets or sets the width of the DoubleRectangle.
        /// </summary>
        public double Width 
        { 
            get; 
            set; 
        }
        #endregion

        #region Height

        /// <summary>
        /// Gets or sets the height of the DoubleRectangle.
        /// </summary>
        public double Height
        { 
            get; 
            set; 
        }
        #endregion

        #region X

        /// <summary>
        /// Gets or sets the x-coordinate of the upper-left corner of the DoubleRectangle.
        /// </summary>
        public double X 
        { 
            get; 
            set; 
        }
        #endregion

        #region Y

        /// <summary>
        /// Gets or sets the y-coordinate of the upper-left corner of the DoubleRectangle.
        /// </summary>
        public double Y
        { 
            get; 
            set; 
        }
        #endregion

        /// <summary>
        /// Gets a DoubleRectangle with all values set to 0.0
        /// </summary>
        public readonly static DoubleRectangle Zero = new DoubleRectangle(0.0, 0.0, 0.0, 0.0);
        #endregion

        #region Constructor

        #region DoubleRectangle(double x, double y, double width, double height)
        /// <summary>
        /// Initializes a new instance of the DoubleRectangle structure.
        /// </summary>
        /// <param name="x">The x-coordinate of the upper-left corner of the rectangular region.</param>
        /// <param name="y">The y-coordinate of the upper-left corner of the rectangular region.</param>
        /// <param name="width">The width of the rectangular region.</param>
        /// <param name="height">The height of the rectangular region.</param>
        public DoubleRectangle(double x, double y, double width, double height)
            : this()
        {
            // The ": this()" chain zeroes the auto-property backing fields. A struct constructor
            // must have all fields assigned before properties can be set through this.
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
        } 
        #endregion

        #region DoubleRectangle(DoubleRectangle other)

        /// <summary>
        /// Initializes a new instance of the DoubleRectangle structure.
        /// </summary>
        /// <param name="other">A DoubleRectangle.</param>
        public DoubleRectangle(DoubleRectangle other) 
            : this(other.X, other.Y, other.Width, other.Height)
        {
        }
        #endregion

        #region DoubleRectangle(Rect rect)

        /// <summary>
        /// Initializes a new instance of the DoubleRectangle structure.
        /// </summary>
        /// <param name="rect">A Rect.</param>
        public DoubleRectangle(Rect rect) 
            : this(rect.X, rect.Y, rect.Width, rect.Height)
        {
        }

        #endregion

        #endregion

        #region Methods

        #region ToPositiveRect
        /// <summary>
        /// Converts this double rect instance into a <see cref="Rect"/> instance
        /// and ensures that all values are positive.
        /// </summary>
        public Rect ToPositiveRect()
        {
            // Works on a copy, so this instance keeps its negative extents.
            DoubleRectangle other = new DoubleRectangle(this);

            if (other.Height < 0)
            {
                double positiveHeight = Math.Abs(other.Height);
                // A negative extent is flipped by moving the origin to the other edge. For
                // example, Y=10 and Height=-4 become Y=6 and Height=4.
                other.Y += other.Height;
                other.Height = positiveHeight;
            }

            if (other.Width < 0)
            {
                double positiveWidth = Math.Abs(other.Width);
                other.X += other.Width;
                other.Width = positiveWidth;
            }

            if (other.Width < 0)
            {
                other.Width = 0;
            }

            if (other.Height < 0)
            {
                other.Height = 0;
            }

            // Rect does not accept negative width or height, which is why the extents are flipped
            // first.
            return new Rect(other.X, other.Y, other.Width, other.Height);
        } 
        #endregion

        #region Equals

        #region Equals(object obj)

        /// <summary>
        /// Compares whether current instance is equal to specified object.
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        public override bool Equals(object obj)
        {
            bool result = false;
            // Null or any other type, including a boxed Rect, compares unequal.
            if (obj is DoubleRectangle)
            {
                result = Equals((DoubleRectangle)obj);
            }
            return result;
        }
        #endregion

        #region Equals(DoubleRectangle other)

        /// <summary>
        /// Compares whether current instance is equal to specified DoubleRectangle.
        /// </summary>
        /// <param name="other">The DoubleRectangle to compare.</param>
        public bool Equals(DoubleRectangle other)
        {
            // Exact double comparison with no tolerance. A rectangle with a NaN field is not equal
            // even to itself.
            return this.X == other.X && this.Y == other.Y && this.Width == other.Width && this.Height == other.Height;
        }
        #endregion 

        #endregion

        #region GetHashCode

        /// <summary>
        /// Gets the hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            // XOR means that swapping values between fields keeps the hash, for example (1, 2, w,
            // h) and (2, 1, w, h). Equal rectangles still always hash alike.
            return this.X.GetHashCode() ^ this.Y.GetHashCode() ^ this.Width.GetHashCode() ^ this.Height.GetHashCode();
        }
        #endregion

        #region Operators

        #region operator ==

        /// <summary>
        /// Compares two DoubleRectangle objects for equality.
        /// </summary>
        /// <param name="value1">The first DoubleRectangle to compare.</param>
        /// <param name="value2">The second DoubleRectangle to compare.</param>
        /// <returns>true if the instances are equal; false otherwise.</returns>
        public static bool operator ==(DoubleRectangle value1, DoubleRectangle value2)
        {
            return value1.Equals(value2);
        }
        #endregion

        #region operator !=

        /// <summary>
        /// Compares two DoubleRectangle objects for inequality.
        /// </summary>
        /// <param name="value1">The first DoubleRectangle to compare. </param>
        /// <param name="value2">The second DoubleRectangle to compare.</param>
        /// <returns>true if the instances are not equal; false if the instances are equal.</returns>
        public static bool operator !=(DoubleRectangle value1, DoubleRectangle value2)
        {
            return !value1.Equals(value2);
        }
        #endregion

        #endregion 

        #endregion
    }
}
