// Stands in for the Silverlight 5 runtime (System.Windows.Shapes): shapes as elements with their
// geometry; their size comes from layout, nothing is drawn.
using System.Windows.Media;

namespace System.Windows.Shapes
{
    public abstract class Shape : FrameworkElement
    {
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(Shape), new PropertyMetadata(null));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(Shape), new PropertyMetadata(null));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(Shape), new PropertyMetadata(1.0));
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(Shape), new PropertyMetadata(null));
        public static readonly DependencyProperty StrokeStartLineCapProperty = DependencyProperty.Register("StrokeStartLineCap", typeof(PenLineCap), typeof(Shape), new PropertyMetadata(PenLineCap.Flat));
        public static readonly DependencyProperty StrokeEndLineCapProperty = DependencyProperty.Register("StrokeEndLineCap", typeof(PenLineCap), typeof(Shape), new PropertyMetadata(PenLineCap.Flat));
        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        public Brush Stroke { get { return (Brush)GetValue(StrokeProperty); } set { SetValue(StrokeProperty, value); } }
        public double StrokeThickness { get { return (double)GetValue(StrokeThicknessProperty); } set { SetValue(StrokeThicknessProperty, value); } }
        public DoubleCollection StrokeDashArray { get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); } set { SetValue(StrokeDashArrayProperty, value); } }
        public PenLineCap StrokeStartLineCap { get { return (PenLineCap)GetValue(StrokeStartLineCapProperty); } set { SetValue(StrokeStartLineCapProperty, value); } }
        public PenLineCap StrokeEndLineCap { get { return (PenLineCap)GetValue(StrokeEndLineCapProperty); } set { SetValue(StrokeEndLineCapProperty, value); } }
        public static readonly DependencyProperty StretchProperty = DependencyProperty.Register("Stretch", typeof(Stretch), typeof(Shape), new PropertyMetadata(Stretch.None));
        public Stretch Stretch { get { return (Stretch)GetValue(StretchProperty); } set { SetValue(StretchProperty, value); } }

        /// <summary>The shape's extent in its own space.</summary>
        internal virtual Rect GeometryBounds { get { return Rect.Empty; } }

        /// <summary>
        /// Measures only to the right and bottom edge of the geometry bounds, ignoring
        /// StrokeThickness and Stretch. In Silverlight a shape's desired size also allows for its
        /// stroke and its stretch.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            Rect bounds = GeometryBounds;
            return bounds.IsEmpty ? new Size() : new Size(Math.Max(0, bounds.Right), Math.Max(0, bounds.Bottom));
        }
    }

    public sealed class Path : Shape
    {
        public static readonly DependencyProperty DataProperty = DependencyProperty.Register("Data", typeof(Geometry), typeof(Path), new PropertyMetadata(null, OnLayoutPropertyChanged));
        public Geometry Data { get { return (Geometry)GetValue(DataProperty); } set { SetValue(DataProperty, value); } }
        internal override Rect GeometryBounds { get { return Data == null ? Rect.Empty : Data.Bounds; } }
    }

    public sealed class Line : Shape
    {
        public static readonly DependencyProperty X1Property = DependencyProperty.Register("X1", typeof(double), typeof(Line), new PropertyMetadata(0.0, OnLayoutPropertyChanged));
        public static readonly DependencyProperty Y1Property = DependencyProperty.Register("Y1", typeof(double), typeof(Line), new PropertyMetadata(0.0, OnLayoutPropertyChanged));
        public static readonly DependencyProperty X2Property = DependencyProperty.Register("X2", typeof(double), typeof(Line), new PropertyMetadata(0.0, OnLayoutPropertyChanged));
        public static readonly DependencyProperty Y2Property = DependencyProperty.Register("Y2", typeof(double), typeof(Line), new PropertyMetadata(0.0, OnLayoutPropertyChanged));
        public double X1 { get { return (double)GetValue(X1Property); } set { SetValue(X1Property, value); } }
        public double Y1 { get { return (double)GetValue(Y1Property); } set { SetValue(Y1Property, value); } }
        public double X2 { get { return (double)GetValue(X2Property); } set { SetValue(X2Property, value); } }
        public double Y2 { get { return (double)GetValue(Y2Property); } set { SetValue(Y2Property, value); } }
        internal override Rect GeometryBounds { get { return new Rect(new Point(X1, Y1), new Point(X2, Y2)); } }
    }

    /// <summary>
    /// Rectangle and Ellipse keep the empty GeometryBounds, so MeasureOverride always gives them
    /// zero size. In Silverlight these shapes take their size from the layout slot or from Width
    /// and Height.
    /// </summary>
    public sealed class Rectangle : Shape { }

    public sealed class Ellipse : Shape { }
}

namespace System.Windows.Media
{
    public enum PenLineCap { Flat, Square, Round, Triangle }
}
