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

        /// <summary>The elements whose bounds meet a rectangle given in host (root) coordinates, topmost first.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Rect intersectingRect, UIElement subtree)
        {
            var hits = new List<UIElement>();
            if (subtree != null) HitTest(subtree, intersectingRect, hits);
            hits.Reverse();
            return hits;
        }

        private static void HitTest(UIElement element, Rect rect, List<UIElement> hits)
        {
            if (element.Visibility == Visibility.Collapsed || !element.IsHitTestVisible) return;
            Matrix toRoot = element.TransformToRoot;
            var bounds = new MatrixTransform { Matrix = toRoot }.TransformBounds(new Rect(new Point(), element.RenderSize));
            Rect meet = bounds;
            meet.Intersect(rect);
            if (!meet.IsEmpty && element.RenderSize.Width + element.RenderSize.Height > 0 && ShowsSomething(element)) hits.Add(element);
            foreach (var child in Controls.Canvas.InZOrder(element.VisualChildren)) HitTest(child, rect, hits);
        }

        /// <summary>A leaf, or an element with a shown child that shows something: a host of collapsed elements only (a hidden adorner's container) is not hit.</summary>
        private static bool ShowsSomething(UIElement element)
        {
            if (element.Visibility == Visibility.Collapsed) return false;
            bool leaf = true;
            foreach (var child in element.VisualChildren) { leaf = false; if (ShowsSomething(child)) return true; }
            return leaf;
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
