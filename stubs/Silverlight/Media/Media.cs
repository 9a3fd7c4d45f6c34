// Stands in for the Silverlight 5 runtime (System.Windows.Media): colours, brushes, collections,
// font family and the visual-tree helper.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public static bool operator ==(Color x, Color y) { return x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object o) { return o is Color && (Color)o == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    /// <summary>
    /// Only seven of the fifteen Silverlight Colors members are here. Green, Yellow, Orange,
    /// DarkGray, Brown, Cyan, Magenta and Purple cannot be reached from code, though XAML text
    /// still reads them through the converter's own table.
    /// </summary>
    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
    }

    public abstract class Brush : DependencyObject
    {
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(Brush), new PropertyMetadata(1.0));
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
    }

    public sealed class SolidColorBrush : Brush
    {
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register("Color", typeof(Color), typeof(SolidColorBrush), new PropertyMetadata(Colors.Transparent));
        public SolidColorBrush() { }
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get { return (Color)GetValue(ColorProperty); } set { SetValue(ColorProperty, value); } }
        public override string ToString() { return Color.ToString(); }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public sealed class PointCollection : Collection<Point>
    {
        public PointCollection() { }
        public PointCollection(IEnumerable<Point> points) { foreach (var p in points) Add(p); }
    }

    public sealed class DoubleCollection : Collection<double>
    {
        public DoubleCollection() { }
        public DoubleCollection(IEnumerable<double> values) { foreach (var v in values) Add(v); }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
        public override bool Equals(object o) { var f = o as FontFamily; return f != null && f.Source == Source; }
        public override int GetHashCode() { return Source == null ? 0 : Source.GetHashCode(); }
        public override string ToString() { return Source; }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? null : element.VisualParent;
        }

        public static int GetChildrenCount(DependencyObject reference)
        {
            var element = reference as UIElement;
            return element == null ? 0 : element.VisualChildrenCount;
        }

        public static DependencyObject GetChild(DependencyObject reference, int childIndex)
        {
            return ((UIElement)reference).GetVisualChild(childIndex);
        }

        /// <summary>The elements under a point given in host (root) coordinates, topmost first.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Point intersectingPoint, UIElement subtree)
        {
            return FindElementsInHostCoordinates(new Rect(intersectingPoint, intersectingPoint), subtree);
        }

        /// <summary>The elements that draw within a rectangle given in host (root) coordinates, and their ancestors, topmost first.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Rect intersectingRect, UIElement subtree)
        {
            var hits = new List<UIElement>();
            if (subtree != null) HitTest(subtree, intersectingRect, hits);
            return hits;
        }

        /// <summary>Adds the hit elements of a subtree, topmost first, each before its parent; true if any was hit.</summary>
        private static bool HitTest(UIElement element, Rect rect, List<UIElement> hits)
        {
            if (element.Visibility == Visibility.Collapsed || !element.IsHitTestVisible) return false;
            bool hit = false;
            var children = new List<UIElement>(Controls.Canvas.InZOrder(element.VisualChildren));
            for (int i = children.Count - 1; i >= 0; i--) hit |= HitTest(children[i], rect, hits);
            if (!hit)
            {
                Matrix toRoot = element.TransformToRoot;
                // The transformed size is widened to an axis-aligned box, so a rotated element is
                // hit in the corners of that box, where Silverlight tests only what it actually
                // draws.
                Rect meet = new MatrixTransform { Matrix = toRoot }.TransformBounds(new Rect(new Point(), element.RenderSize));
                meet.Intersect(rect);
                hit = !meet.IsEmpty && element.RenderSize.Width + element.RenderSize.Height > 0 && DrawsAt(element, toRoot, rect);
            }
            if (hit) hits.Add(element);
            return hit;
        }

        /// <summary>
        /// As in Silverlight, an element is hit only where it draws: a panel or border with a
        /// background, text, a filled shape, or near a stroked shape's lines. Presenters, empty
        /// panels and transparent-free holders let the press through to what lies under them.
        /// </summary>
        private static bool DrawsAt(UIElement element, Matrix toRoot, Rect rect)
        {
            var panel = element as Controls.Panel;
            if (panel != null) return panel.Background != null;
            var border = element as Controls.Border;
            if (border != null) return border.Background != null || border.BorderBrush != null;
            var control = element as Controls.Control;
            // A control with no visual children counts as hit across its whole box, although a
            // Silverlight control without a template draws nothing. A templated one is hit only
            // through its template's elements.
            if (control != null) return element.VisualChildrenCount == 0;
            var shape = element as Shapes.Shape;
            if (shape != null)
            {
                if (shape.Fill != null) return true;
                if (shape.Stroke == null) return false;
                var path = shape as Shapes.Path;
                var line = shape as Shapes.Line;
                // A stroked shape other than Path or Line, such as an unfilled Rectangle or
                // Ellipse, is hit anywhere inside its box. In Silverlight a press inside the
                // outline passes through.
                if (path == null && line == null) return true;
                // Near the stroke: the press's centre, in the shape's own space, within half the
                // stroke (and half the press's size) of a segment.
                Point center = toRoot.Inverse().Transform(new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
                // Adds a floor that Silverlight's exact stroke test does not have. For example,
                // StrokeThickness 4 with a 6 by 6 press gives 2 + 3 = 5. A hairline of 0.5 still
                // reaches 1, plus half the press.
                double reach = Math.Max(shape.StrokeThickness / 2, 1) + Math.Max(rect.Width, rect.Height) / 2;
                if (line != null) return Distance(center, new Point(line.X1, line.Y1), new Point(line.X2, line.Y2)) <= reach;
                var geometry = path.Data as PathGeometry;
                // Data that is not a PathGeometry counts as hit anywhere in the shape's box
                // whenever it is set.
                if (geometry == null) return path.Data != null;
                foreach (var figure in geometry.Figures)
                {
                    Point from = figure.StartPoint;
                    foreach (var segment in figure.Segments)
                    {
                        // A Bézier segment is measured along its control polygon, the straight
                        // lines through Point1, Point2 and Point3, rather than along the drawn
                        // curve.
                        foreach (var to in segment.Points) { if (Distance(center, from, to) <= reach) return true; from = to; }
                    }
                }
                return false;
            }
            return element is Controls.TextBlock || element.VisualChildrenCount == 0 && !(element is Controls.ContentPresenter);
        }

        private static double Distance(Point p, Point a, Point b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y, length = dx * dx + dy * dy;
            double t = length == 0 ? 0 : Math.Max(0, Math.Min(1, ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / length));
            double x = a.X + t * dx - p.X, y = a.Y + t * dy - p.Y;
            return Math.Sqrt(x * x + y * y);
        }
    }
}

namespace System.Windows
{
    public struct FontStretch
    {
        internal FontStretch(string name) : this() { Name = name; }
        private string Name { get; set; }
        public override string ToString() { return Name ?? "Normal"; }
        public override bool Equals(object o) { return o is FontStretch && ((FontStretch)o).ToString() == ToString(); }
        public override int GetHashCode() { return ToString().GetHashCode(); }
        public static bool operator ==(FontStretch a, FontStretch b) { return a.Equals(b); }
        public static bool operator !=(FontStretch a, FontStretch b) { return !a.Equals(b); }
    }

    public static class FontStretches
    {
        public static FontStretch UltraCondensed { get { return new FontStretch("UltraCondensed"); } }
        public static FontStretch ExtraCondensed { get { return new FontStretch("ExtraCondensed"); } }
        public static FontStretch Condensed { get { return new FontStretch("Condensed"); } }
        public static FontStretch SemiCondensed { get { return new FontStretch("SemiCondensed"); } }
        public static FontStretch Normal { get { return new FontStretch("Normal"); } }
        public static FontStretch SemiExpanded { get { return new FontStretch("SemiExpanded"); } }
        public static FontStretch Expanded { get { return new FontStretch("Expanded"); } }
        public static FontStretch ExtraExpanded { get { return new FontStretch("ExtraExpanded"); } }
        public static FontStretch UltraExpanded { get { return new FontStretch("UltraExpanded"); } }
    }

    public struct FontStyle
    {
        internal FontStyle(string name) : this() { Name = name; }
        private string Name { get; set; }
        public override string ToString() { return Name ?? "Normal"; }
        public override bool Equals(object o) { return o is FontStyle && ((FontStyle)o).ToString() == ToString(); }
        public override int GetHashCode() { return ToString().GetHashCode(); }
        public static bool operator ==(FontStyle a, FontStyle b) { return a.Equals(b); }
        public static bool operator !=(FontStyle a, FontStyle b) { return !a.Equals(b); }
    }

    public static class FontStyles
    {
        public static FontStyle Normal { get { return new FontStyle("Normal"); } }
        public static FontStyle Italic { get { return new FontStyle("Italic"); } }
    }

    public struct FontWeight
    {
        internal FontWeight(string name) : this() { Name = name; }
        private string Name { get; set; }
        public override string ToString() { return Name ?? "Normal"; }
        public override bool Equals(object o) { return o is FontWeight && ((FontWeight)o).ToString() == ToString(); }
        public override int GetHashCode() { return ToString().GetHashCode(); }
        public static bool operator ==(FontWeight a, FontWeight b) { return a.Equals(b); }
        public static bool operator !=(FontWeight a, FontWeight b) { return !a.Equals(b); }
    }

    public static class FontWeights
    {
        public static FontWeight Thin { get { return new FontWeight("Thin"); } }
        public static FontWeight ExtraLight { get { return new FontWeight("ExtraLight"); } }
        public static FontWeight Light { get { return new FontWeight("Light"); } }
        public static FontWeight Normal { get { return new FontWeight("Normal"); } }
        public static FontWeight Medium { get { return new FontWeight("Medium"); } }
        public static FontWeight SemiBold { get { return new FontWeight("SemiBold"); } }
        public static FontWeight Bold { get { return new FontWeight("Bold"); } }
        public static FontWeight ExtraBold { get { return new FontWeight("ExtraBold"); } }
        public static FontWeight Black { get { return new FontWeight("Black"); } }
        public static FontWeight ExtraBlack { get { return new FontWeight("ExtraBlack"); } }
    }

    public sealed class TextDecorationCollection { }
}
