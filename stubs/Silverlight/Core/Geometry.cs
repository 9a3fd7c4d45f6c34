// Stands in for the Silverlight 5 runtime (System.Windows): the 2-D value types.
using System.Globalization;

namespace System.Windows
{
    public struct Point
    {
        public Point(double x, double y) : this() { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
        public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
        public static bool operator !=(Point a, Point b) { return !(a == b); }
        public override bool Equals(object o) { return o is Point && (Point)o == this; }
        public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", X, Y); }
    }

    public struct Size
    {
        private double _width, _height;
        public Size(double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            _width = width; _height = height;
        }
        public static Size Empty { get { return new Size { _width = double.NegativeInfinity, _height = double.NegativeInfinity }; } }
        public bool IsEmpty { get { return _width < 0; } }
        /// <summary>
        /// Unlike the Silverlight Size, whose Width and Height setters reject a negative value with
        /// an ArgumentException, these setters store any value unchecked. A negative width set here
        /// also makes IsEmpty true.
        /// </summary>
        public double Width { get { return _width; } set { _width = value; } }
        public double Height { get { return _height; } set { _height = value; } }
        public static bool operator ==(Size a, Size b) { return a.Width == b.Width && a.Height == b.Height; }
        public static bool operator !=(Size a, Size b) { return !(a == b); }
        public override bool Equals(object o) { return o is Size && (Size)o == this; }
        public override int GetHashCode() { return Width.GetHashCode() ^ Height.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1}", Width, Height); }
    }

    public struct Rect
    {
        private double _x, _y, _width, _height;
        public Rect(double x, double y, double width, double height)
        {
            if (width < 0 || height < 0) throw new ArgumentException("Width and Height cannot be negative.");
            _x = x; _y = y; _width = width; _height = height;
        }
        public Rect(Point point1, Point point2)
        {
            _x = Math.Min(point1.X, point2.X); _y = Math.Min(point1.Y, point2.Y);
            _width = Math.Abs(point2.X - point1.X); _height = Math.Abs(point2.Y - point1.Y);
        }
        public Rect(Point location, Size size) : this(location.X, location.Y, size.Width, size.Height) { }
        public static Rect Empty { get { return new Rect { _x = double.PositiveInfinity, _y = double.PositiveInfinity, _width = double.NegativeInfinity, _height = double.NegativeInfinity }; } }
        public bool IsEmpty { get { return _width < 0; } }
        public double X { get { return _x; } set { _x = value; } }
        public double Y { get { return _y; } set { _y = value; } }
        public double Width { get { return _width; } set { if (value < 0) throw new ArgumentException("Width cannot be negative."); _width = value; } }
        public double Height { get { return _height; } set { if (value < 0) throw new ArgumentException("Height cannot be negative."); _height = value; } }
        public double Left { get { return _x; } }
        public double Top { get { return _y; } }
        public double Right { get { return IsEmpty ? double.NegativeInfinity : _x + _width; } }
        public double Bottom { get { return IsEmpty ? double.NegativeInfinity : _y + _height; } }
        public bool Contains(Point point) { return !IsEmpty && point.X >= _x && point.X <= _x + _width && point.Y >= _y && point.Y <= _y + _height; }
        public void Intersect(Rect rect)
        {
            if (IsEmpty || rect.IsEmpty || rect.Left > Right || rect.Right < Left || rect.Top > Bottom || rect.Bottom < Top) { this = Empty; return; }
            double left = Math.Max(Left, rect.Left), top = Math.Max(Top, rect.Top);
            _width = Math.Min(Right, rect.Right) - left; _height = Math.Min(Bottom, rect.Bottom) - top; _x = left; _y = top;
        }
        public void Union(Rect rect)
        {
            if (IsEmpty) { this = rect; return; }
            if (rect.IsEmpty) return;
            double left = Math.Min(Left, rect.Left), top = Math.Min(Top, rect.Top);
            _width = Math.Max(Right, rect.Right) - left; _height = Math.Max(Bottom, rect.Bottom) - top; _x = left; _y = top;
        }
        public void Union(Point point) { Union(new Rect(point, point)); }
        public static bool operator ==(Rect a, Rect b) { return a._x == b._x && a._y == b._y && a._width == b._width && a._height == b._height; }
        public static bool operator !=(Rect a, Rect b) { return !(a == b); }
        public override bool Equals(object o) { return o is Rect && (Rect)o == this; }
        public override int GetHashCode() { return _x.GetHashCode() ^ _y.GetHashCode() ^ _width.GetHashCode() ^ _height.GetHashCode(); }
        public override string ToString() { return IsEmpty ? "Empty" : string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", _x, _y, _width, _height); }
    }

    public struct Thickness
    {
        public Thickness(double uniformLength) : this(uniformLength, uniformLength, uniformLength, uniformLength) { }
        public Thickness(double left, double top, double right, double bottom) : this() { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public static bool operator ==(Thickness a, Thickness b) { return a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom; }
        public static bool operator !=(Thickness a, Thickness b) { return !(a == b); }
        public override bool Equals(object o) { return o is Thickness && (Thickness)o == this; }
        public override int GetHashCode() { return Left.GetHashCode() ^ Top.GetHashCode() ^ Right.GetHashCode() ^ Bottom.GetHashCode(); }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom); }
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniformRadius) : this() { TopLeft = TopRight = BottomRight = BottomLeft = uniformRadius; }
        public double TopLeft { get; set; }
        public double TopRight { get; set; }
        public double BottomRight { get; set; }
        public double BottomLeft { get; set; }
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextAlignment { Center, Left, Right, Justify }
    /// <summary>
    /// Here Wrap is 0 and NoWrap is 1, while in Silverlight NoWrap is 1 and Wrap is 2. A cast
    /// between this enum and an int therefore gives other values than the runtime, and
    /// default(TextWrapping) is Wrap.
    /// </summary>
    public enum TextWrapping { Wrap, NoWrap }
}

namespace System.Windows.Media
{
    /// <summary>An affine 2-D transform: x' = M11 x + M21 y + OffsetX, y' = M12 x + M22 y + OffsetY.</summary>
    public struct Matrix
    {
        public Matrix(double m11, double m12, double m21, double m22, double offsetX, double offsetY) : this()
        {
            M11 = m11; M12 = m12; M21 = m21; M22 = m22; OffsetX = offsetX; OffsetY = offsetY; _set = true;
        }
        private bool _set;
        private double _m11, _m22;
        public double M11 { get { return _set ? _m11 : 1; } set { Init(); _m11 = value; } }
        public double M12 { get; set; }
        public double M21 { get; set; }
        public double M22 { get { return _set ? _m22 : 1; } set { Init(); _m22 = value; } }
        public double OffsetX { get; set; }
        public double OffsetY { get; set; }
        private void Init() { if (!_set) { _m11 = 1; _m22 = 1; _set = true; } }
        public static Matrix Identity { get { return new Matrix(1, 0, 0, 1, 0, 0); } }
        public bool IsIdentity { get { return M11 == 1 && M12 == 0 && M21 == 0 && M22 == 1 && OffsetX == 0 && OffsetY == 0; } }
        public Point Transform(Point p) { return new Point(M11 * p.X + M21 * p.Y + OffsetX, M12 * p.X + M22 * p.Y + OffsetY); }
        /// <summary>This transform followed by <paramref name="b"/>.</summary>
        public static Matrix Multiply(Matrix a, Matrix b)
        {
            return new Matrix(a.M11 * b.M11 + a.M12 * b.M21, a.M11 * b.M12 + a.M12 * b.M22,
                              a.M21 * b.M11 + a.M22 * b.M21, a.M21 * b.M12 + a.M22 * b.M22,
                              a.OffsetX * b.M11 + a.OffsetY * b.M21 + b.OffsetX, a.OffsetX * b.M12 + a.OffsetY * b.M22 + b.OffsetY);
        }
        public static Matrix operator *(Matrix a, Matrix b) { return Multiply(a, b); }
        public bool HasInverse { get { return M11 * M22 - M12 * M21 != 0; } }
        public Matrix Inverse()
        {
            double d = M11 * M22 - M12 * M21;
            if (d == 0) throw new InvalidOperationException("The matrix is not invertible.");
            return new Matrix(M22 / d, -M12 / d, -M21 / d, M11 / d, (M21 * OffsetY - M22 * OffsetX) / d, (M12 * OffsetX - M11 * OffsetY) / d);
        }
        public static bool operator ==(Matrix a, Matrix b) { return a.M11 == b.M11 && a.M12 == b.M12 && a.M21 == b.M21 && a.M22 == b.M22 && a.OffsetX == b.OffsetX && a.OffsetY == b.OffsetY; }
        public static bool operator !=(Matrix a, Matrix b) { return !(a == b); }
        public override bool Equals(object o) { return o is Matrix && (Matrix)o == this; }
        public override int GetHashCode() { return M11.GetHashCode() ^ M12.GetHashCode() ^ OffsetX.GetHashCode() ^ OffsetY.GetHashCode(); }
    }
}
