// Stands in for the Silverlight 5 runtime (System.Windows.Media): transforms as data with their maths.
using System.Collections.ObjectModel;

namespace System.Windows.Media
{
    public abstract class GeneralTransform : DependencyObject
    {
        public Point Transform(Point point) { return Apply(point); }
        internal abstract Point Apply(Point point);
        public abstract GeneralTransform Inverse { get; }
        public Rect TransformBounds(Rect rect)
        {
            Rect result = Rect.Empty;
            result.Union(Transform(new Point(rect.Left, rect.Top)));
            result.Union(Transform(new Point(rect.Right, rect.Top)));
            result.Union(Transform(new Point(rect.Left, rect.Bottom)));
            result.Union(Transform(new Point(rect.Right, rect.Bottom)));
            return result;
        }
        public bool TryTransform(Point inPoint, out Point outPoint) { outPoint = Transform(inPoint); return true; }
    }

    public abstract class Transform : GeneralTransform
    {
        /// <summary>The transform's matrix.</summary>
        public abstract Matrix Value { get; }
        internal override Point Apply(Point point) { return Value.Transform(point); }
        public override GeneralTransform Inverse { get { return new MatrixTransform { Matrix = Value.Inverse() }; } }
        protected static void OnTransformChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { }
    }

    public sealed class MatrixTransform : Transform
    {
        public static readonly DependencyProperty MatrixProperty = DependencyProperty.Register("Matrix", typeof(Matrix), typeof(MatrixTransform), new PropertyMetadata(Matrix.Identity));
        public Matrix Matrix { get { return (Matrix)GetValue(MatrixProperty); } set { SetValue(MatrixProperty, value); } }
        public override Matrix Value { get { return Matrix; } }
    }

    public sealed class TranslateTransform : Transform
    {
        public static readonly DependencyProperty XProperty = DependencyProperty.Register("X", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty YProperty = DependencyProperty.Register("Y", typeof(double), typeof(TranslateTransform), new PropertyMetadata(0.0));
        public double X { get { return (double)GetValue(XProperty); } set { SetValue(XProperty, value); } }
        public double Y { get { return (double)GetValue(YProperty); } set { SetValue(YProperty, value); } }
        public override Matrix Value { get { return new Matrix(1, 0, 0, 1, X, Y); } }
    }

    public sealed class ScaleTransform : Transform
    {
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(ScaleTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(ScaleTransform), new PropertyMetadata(0.0));
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        public override Matrix Value { get { return new Matrix(ScaleX, 0, 0, ScaleY, CenterX - ScaleX * CenterX, CenterY - ScaleY * CenterY); } }
    }

    public sealed class RotateTransform : Transform
    {
        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle", typeof(double), typeof(RotateTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(RotateTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(RotateTransform), new PropertyMetadata(0.0));
        public double Angle { get { return (double)GetValue(AngleProperty); } set { SetValue(AngleProperty, value); } }
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        public override Matrix Value { get { return TransformMath.Rotation(Angle, CenterX, CenterY); } }
    }

    /// <summary>Scale, skew, rotate, then translate, each about the centre point.</summary>
    public sealed class CompositeTransform : Transform
    {
        /// <summary>
        /// This stub has no SkewX or SkewY, so Value leaves out the skew step. Silverlight's
        /// CompositeTransform has both and applies the skew between the scale and the rotation.
        /// </summary>
        public static readonly DependencyProperty CenterXProperty = DependencyProperty.Register("CenterX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty CenterYProperty = DependencyProperty.Register("CenterY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ScaleXProperty = DependencyProperty.Register("ScaleX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty ScaleYProperty = DependencyProperty.Register("ScaleY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RotationProperty = DependencyProperty.Register("Rotation", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public double CenterX { get { return (double)GetValue(CenterXProperty); } set { SetValue(CenterXProperty, value); } }
        public double CenterY { get { return (double)GetValue(CenterYProperty); } set { SetValue(CenterYProperty, value); } }
        public double ScaleX { get { return (double)GetValue(ScaleXProperty); } set { SetValue(ScaleXProperty, value); } }
        public double ScaleY { get { return (double)GetValue(ScaleYProperty); } set { SetValue(ScaleYProperty, value); } }
        public double Rotation { get { return (double)GetValue(RotationProperty); } set { SetValue(RotationProperty, value); } }
        public double TranslateX { get { return (double)GetValue(TranslateXProperty); } set { SetValue(TranslateXProperty, value); } }
        public double TranslateY { get { return (double)GetValue(TranslateYProperty); } set { SetValue(TranslateYProperty, value); } }
        public override Matrix Value
        {
            get
            {
                Matrix scale = new Matrix(ScaleX, 0, 0, ScaleY, CenterX - ScaleX * CenterX, CenterY - ScaleY * CenterY);
                return scale * TransformMath.Rotation(Rotation, CenterX, CenterY) * new Matrix(1, 0, 0, 1, TranslateX, TranslateY);
            }
        }
    }

    public sealed class TransformGroup : Transform
    {
        private readonly TransformCollection _children = new TransformCollection();
        /// <summary>
        /// Children has only a getter here. In Silverlight, TransformGroup.Children is a settable
        /// dependency property.
        /// </summary>
        public TransformCollection Children { get { return _children; } }
        public override Matrix Value
        {
            get { Matrix m = Matrix.Identity; foreach (var t in _children) m = m * t.Value; return m; }
        }
    }

    public sealed class TransformCollection : Collection<Transform> { }

    internal static class TransformMath
    {
        public static Matrix Rotation(double angle, double centerX, double centerY)
        {
            double rad = angle * Math.PI / 180, cos = Math.Cos(rad), sin = Math.Sin(rad);
            return new Matrix(cos, sin, -sin, cos, centerX - cos * centerX + sin * centerY, centerY - sin * centerX - cos * centerY);
        }
    }
}
