// Stands in for the Silverlight 5 runtime (System.Windows.Controls): panels and their layout
// (Canvas, Grid with rows and columns, StackPanel) and Border.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public sealed class UIElementCollection : Collection<UIElement>
    {
        private readonly UIElement _owner;
        private readonly FrameworkElement _logicalParent;
        internal UIElementCollection(UIElement owner, FrameworkElement logicalParent) { _owner = owner; _logicalParent = logicalParent; }

        /// <summary>
        /// Silverlight throws when the added element already has a parent. This stub accepts such
        /// an element, leaves its Parent as it was, and still adds it as a visual child of this
        /// panel.
        /// </summary>
        protected override void InsertItem(int index, UIElement item)
        {
            if (item == null) throw new ArgumentNullException("item");
            base.InsertItem(index, item);
            var fe = item as FrameworkElement;
            if (fe != null && fe.Parent == null) fe.Parent = _logicalParent;
            _owner.AddVisualChild(item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement item = this[index];
            base.RemoveItem(index);
            Release(item);
        }

        protected override void SetItem(int index, UIElement item)
        {
            RemoveItem(index);
            InsertItem(index, item);
        }

        protected override void ClearItems()
        {
            var items = this.ToList();
            base.ClearItems();
            foreach (var item in items) Release(item);
        }

        private void Release(UIElement item)
        {
            var fe = item as FrameworkElement;
            if (fe != null && fe.Parent == _logicalParent) fe.Parent = null;
            _owner.RemoveVisualChild(item);
        }
    }

    public abstract class Panel : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Panel), new PropertyMetadata(null));
        private readonly UIElementCollection _children;

        protected Panel() { _children = new UIElementCollection(this, this); }

        public UIElementCollection Children { get { return _children; } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }

        internal override int VisualChildrenCount { get { return _children.Count; } }
        internal override UIElement GetVisualChild(int index) { return _children[index]; }
    }

    public class Canvas : Panel
    {
        public static readonly DependencyProperty LeftProperty = DependencyProperty.RegisterAttached("Left", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty TopProperty = DependencyProperty.RegisterAttached("Top", typeof(double), typeof(Canvas), new PropertyMetadata(0.0, OnPositionChanged));
        public static readonly DependencyProperty ZIndexProperty = DependencyProperty.RegisterAttached("ZIndex", typeof(int), typeof(Canvas), new PropertyMetadata(0, OnPositionChanged));

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element != null && element.VisualParent != null) element.VisualParent.InvalidateArrange();
        }

        public static double GetLeft(UIElement element) { return (double)element.GetValue(LeftProperty); }
        public static void SetLeft(UIElement element, double length) { element.SetValue(LeftProperty, length); }
        public static double GetTop(UIElement element) { return (double)element.GetValue(TopProperty); }
        public static void SetTop(UIElement element, double length) { element.SetValue(TopProperty, length); }
        public static int GetZIndex(UIElement element) { return (int)element.GetValue(ZIndexProperty); }
        public static void SetZIndex(UIElement element, int value) { element.SetValue(ZIndexProperty, value); }

        /// <summary>Children from bottom to top: by ZIndex, then in order.</summary>
        internal static IEnumerable<UIElement> InZOrder(IEnumerable<UIElement> children)
        {
            return children.Select((c, i) => new { c, i }).OrderBy(x => GetZIndex(x.c)).ThenBy(x => x.i).Select(x => x.c).ToList();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (var child in Children) child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in Children) child.Arrange(new Rect(new Point(GetLeft(child), GetTop(child)), child.DesiredSize));
            return finalSize;
        }
    }

    public class StackPanel : Panel
    {
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(StackPanel), new PropertyMetadata(Orientation.Vertical, OnLayoutPropertyChanged));
        public Orientation Orientation { get { return (Orientation)GetValue(OrientationProperty); } set { SetValue(OrientationProperty, value); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            bool vertical = Orientation == Orientation.Vertical;
            double along = 0, across = 0;
            foreach (var child in Children)
            {
                child.Measure(vertical ? new Size(availableSize.Width, double.PositiveInfinity) : new Size(double.PositiveInfinity, availableSize.Height));
                along += vertical ? child.DesiredSize.Height : child.DesiredSize.Width;
                across = Math.Max(across, vertical ? child.DesiredSize.Width : child.DesiredSize.Height);
            }
            return vertical ? new Size(across, along) : new Size(along, across);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            bool vertical = Orientation == Orientation.Vertical;
            double offset = 0;
            foreach (var child in Children)
            {
                if (vertical) { child.Arrange(new Rect(0, offset, finalSize.Width, child.DesiredSize.Height)); offset += child.DesiredSize.Height; }
                else { child.Arrange(new Rect(offset, 0, child.DesiredSize.Width, finalSize.Height)); offset += child.DesiredSize.Width; }
            }
            return finalSize;
        }
    }

    public enum Orientation { Vertical, Horizontal }

    public enum GridUnitType { Auto, Pixel, Star }

    public struct GridLength
    {
        public GridLength(double pixels) : this(pixels, GridUnitType.Pixel) { }
        public GridLength(double value, GridUnitType type) : this() { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public bool IsAuto { get { return GridUnitType == GridUnitType.Auto; } }
        public bool IsStar { get { return GridUnitType == GridUnitType.Star; } }
        public static GridLength Auto { get { return new GridLength(1, GridUnitType.Auto); } }
    }

    public sealed class RowDefinition : DependencyObject
    {
        /// <summary>
        /// Silverlight's RowDefinition also has MinHeight and MaxHeight, which clamp the track's
        /// size. This stub has neither, so row sizes are never clamped.
        /// </summary>
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(GridLength), typeof(RowDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnChanged));
        internal Grid Owner { get; set; }
        public GridLength Height { get { return (GridLength)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double ActualHeight { get; internal set; }
        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { var g = ((RowDefinition)d).Owner; if (g != null) g.InvalidateMeasure(); }
    }

    public sealed class ColumnDefinition : DependencyObject
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(GridLength), typeof(ColumnDefinition), new PropertyMetadata(new GridLength(1, GridUnitType.Star), OnChanged));
        internal Grid Owner { get; set; }
        public GridLength Width { get { return (GridLength)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double ActualWidth { get; internal set; }
        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) { var g = ((ColumnDefinition)d).Owner; if (g != null) g.InvalidateMeasure(); }
    }

    public sealed class DefinitionCollection<T> : Collection<T> where T : DependencyObject
    {
        private readonly Grid _owner;
        internal DefinitionCollection(Grid owner) { _owner = owner; }
        /// <summary>
        /// Only insertion is handled here. Removing a definition keeps its Owner and does not
        /// invalidate the grid's measure. Replacing one sets no Owner and does not invalidate
        /// either. Silverlight lays the grid out again whenever its definitions change.
        /// </summary>
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            var row = item as RowDefinition; if (row != null) row.Owner = _owner;
            var column = item as ColumnDefinition; if (column != null) column.Owner = _owner;
            _owner.InvalidateMeasure();
        }
    }

    public class Grid : Panel
    {
        public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0, OnCellChanged));
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0, OnCellChanged));
        public static readonly DependencyProperty RowSpanProperty = DependencyProperty.RegisterAttached("RowSpan", typeof(int), typeof(Grid), new PropertyMetadata(1, OnCellChanged));
        public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1, OnCellChanged));

        private readonly DefinitionCollection<RowDefinition> _rows;
        private readonly DefinitionCollection<ColumnDefinition> _columns;

        public Grid() { _rows = new DefinitionCollection<RowDefinition>(this); _columns = new DefinitionCollection<ColumnDefinition>(this); }

        public DefinitionCollection<RowDefinition> RowDefinitions { get { return _rows; } }
        public DefinitionCollection<ColumnDefinition> ColumnDefinitions { get { return _columns; } }

        private static void OnCellChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = d as UIElement;
            if (element != null && element.VisualParent != null) element.VisualParent.InvalidateMeasure();
        }

        public static int GetRow(FrameworkElement element) { return (int)element.GetValue(RowProperty); }
        public static void SetRow(FrameworkElement element, int value) { element.SetValue(RowProperty, value); }
        public static int GetColumn(FrameworkElement element) { return (int)element.GetValue(ColumnProperty); }
        public static void SetColumn(FrameworkElement element, int value) { element.SetValue(ColumnProperty, value); }
        public static int GetRowSpan(FrameworkElement element) { return (int)element.GetValue(RowSpanProperty); }
        public static void SetRowSpan(FrameworkElement element, int value) { element.SetValue(RowSpanProperty, value); }
        public static int GetColumnSpan(FrameworkElement element) { return (int)element.GetValue(ColumnSpanProperty); }
        public static void SetColumnSpan(FrameworkElement element, int value) { element.SetValue(ColumnSpanProperty, value); }

        private double[] _rowSizes, _columnSizes;

        private static int Cell(UIElement child, DependencyProperty dp, int count) { return Math.Max(0, Math.Min(count - 1, (int)child.GetValue(dp))); }
        private static int Span(UIElement child, DependencyProperty dp, int start, int count) { return Math.Max(1, Math.Min(count - start, (int)child.GetValue(dp))); }

        /// <summary>
        /// This differs from the Silverlight Grid in two ways. Silverlight measures children in
        /// star tracks against their share of the available size, and spanning children can grow
        /// auto tracks. This stub measures a child with infinite room unless all its tracks are
        /// pixel tracks or the grid has a single track in that direction. Only single-span children
        /// grow auto and star tracks.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            var rows = _rows.Count == 0 ? new[] { new GridLength(1, GridUnitType.Star) } : _rows.Select(r => r.Height).ToArray();
            var columns = _columns.Count == 0 ? new[] { new GridLength(1, GridUnitType.Star) } : _columns.Select(c => c.Width).ToArray();
            _rowSizes = new double[rows.Length]; _columnSizes = new double[columns.Length];
            for (int i = 0; i < rows.Length; i++) if (rows[i].GridUnitType == GridUnitType.Pixel) _rowSizes[i] = rows[i].Value;
            for (int i = 0; i < columns.Length; i++) if (columns[i].GridUnitType == GridUnitType.Pixel) _columnSizes[i] = columns[i].Value;
            // Auto tracks take the largest child that sits in them alone; everything is measured once with its cell's room.
            foreach (var child in Children)
            {
                int r = Cell(child, RowProperty, rows.Length), c = Cell(child, ColumnProperty, columns.Length);
                int rs = Span(child, RowSpanProperty, r, rows.Length), cs = Span(child, ColumnSpanProperty, c, columns.Length);
                double w = double.PositiveInfinity, h = double.PositiveInfinity;
                if (Enumerable.Range(c, cs).All(i => columns[i].GridUnitType == GridUnitType.Pixel)) w = Enumerable.Range(c, cs).Sum(i => _columnSizes[i]);
                if (Enumerable.Range(r, rs).All(i => rows[i].GridUnitType == GridUnitType.Pixel)) h = Enumerable.Range(r, rs).Sum(i => _rowSizes[i]);
                if (double.IsInfinity(w) && !double.IsInfinity(availableSize.Width) && columns.Length == 1) w = availableSize.Width;
                if (double.IsInfinity(h) && !double.IsInfinity(availableSize.Height) && rows.Length == 1) h = availableSize.Height;
                child.Measure(new Size(w, h));
                if (rs == 1 && rows[r].GridUnitType != GridUnitType.Pixel) _rowSizes[r] = Math.Max(_rowSizes[r], child.DesiredSize.Height);
                if (cs == 1 && columns[c].GridUnitType != GridUnitType.Pixel) _columnSizes[c] = Math.Max(_columnSizes[c], child.DesiredSize.Width);
            }
            return new Size(_columnSizes.Sum(), _rowSizes.Sum());
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var rows = _rows.Count == 0 ? new[] { new GridLength(1, GridUnitType.Star) } : _rows.Select(r => r.Height).ToArray();
            var columns = _columns.Count == 0 ? new[] { new GridLength(1, GridUnitType.Star) } : _columns.Select(c => c.Width).ToArray();
            double[] rowSizes = Share(rows, _rowSizes, finalSize.Height), columnSizes = Share(columns, _columnSizes, finalSize.Width);
            for (int i = 0; i < _rows.Count; i++) _rows[i].ActualHeight = rowSizes[i];
            for (int i = 0; i < _columns.Count; i++) _columns[i].ActualWidth = columnSizes[i];
            foreach (var child in Children)
            {
                int r = Cell(child, RowProperty, rows.Length), c = Cell(child, ColumnProperty, columns.Length);
                int rs = Span(child, RowSpanProperty, r, rows.Length), cs = Span(child, ColumnSpanProperty, c, columns.Length);
                child.Arrange(new Rect(columnSizes.Take(c).Sum(), rowSizes.Take(r).Sum(), columnSizes.Skip(c).Take(cs).Sum(), rowSizes.Skip(r).Take(rs).Sum()));
            }
            return finalSize;
        }

        /// <summary>Star tracks share what pixel and auto tracks leave, by their weights.</summary>
        private static double[] Share(GridLength[] lengths, double[] measured, double total)
        {
            var sizes = new double[lengths.Length];
            double fixedSum = 0, stars = 0;
            for (int i = 0; i < lengths.Length; i++)
            {
                if (lengths[i].GridUnitType == GridUnitType.Star) stars += lengths[i].Value;
                else { sizes[i] = measured[i]; fixedSum += measured[i]; }
            }
            double left = Math.Max(0, total - fixedSum);
            for (int i = 0; i < lengths.Length; i++)
            {
                if (lengths[i].GridUnitType == GridUnitType.Star) sizes[i] = double.IsInfinity(left) ? measured[i] : left * lengths[i].Value / stars;
            }
            return sizes;
        }
    }

    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty ChildProperty = DependencyProperty.Register("Child", typeof(UIElement), typeof(Border), new PropertyMetadata(null, OnChildChanged));
        public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register("BorderThickness", typeof(Thickness), typeof(Border), new PropertyMetadata(new Thickness(), OnLayoutPropertyChanged));
        public static readonly DependencyProperty PaddingProperty = DependencyProperty.Register("Padding", typeof(Thickness), typeof(Border), new PropertyMetadata(new Thickness(), OnLayoutPropertyChanged));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), new PropertyMetadata(null));
        public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(Border), new PropertyMetadata(null));
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(Border), new PropertyMetadata(new CornerRadius()));

        public UIElement Child { get { return (UIElement)GetValue(ChildProperty); } set { SetValue(ChildProperty, value); } }
        public Thickness BorderThickness { get { return (Thickness)GetValue(BorderThicknessProperty); } set { SetValue(BorderThicknessProperty, value); } }
        public Thickness Padding { get { return (Thickness)GetValue(PaddingProperty); } set { SetValue(PaddingProperty, value); } }
        public Brush Background { get { return (Brush)GetValue(BackgroundProperty); } set { SetValue(BackgroundProperty, value); } }
        public Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }
        public CornerRadius CornerRadius { get { return (CornerRadius)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

        private static void OnChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var border = (Border)d;
            var old = e.OldValue as UIElement;
            if (old != null) { border.RemoveVisualChild(old); var fe = old as FrameworkElement; if (fe != null && fe.Parent == border) fe.Parent = null; }
            var child = e.NewValue as UIElement;
            // As in the panel collection, a child that already has a parent is accepted here,
            // where Silverlight throws.
            if (child != null) { var fe = child as FrameworkElement; if (fe != null && fe.Parent == null) fe.Parent = border; border.AddVisualChild(child); }
        }

        internal override int VisualChildrenCount { get { return Child == null ? 0 : 1; } }
        internal override UIElement GetVisualChild(int index) { return Child; }

        private Thickness Inset { get { Thickness b = BorderThickness, p = Padding; return new Thickness(b.Left + p.Left, b.Top + p.Top, b.Right + p.Right, b.Bottom + p.Bottom); } }

        protected override Size MeasureOverride(Size availableSize)
        {
            Thickness i = Inset;
            Size child = new Size();
            if (Child != null)
            {
                Child.Measure(new Size(Math.Max(0, availableSize.Width - i.Left - i.Right), Math.Max(0, availableSize.Height - i.Top - i.Bottom)));
                child = Child.DesiredSize;
            }
            return new Size(child.Width + i.Left + i.Right, child.Height + i.Top + i.Bottom);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Thickness i = Inset;
            if (Child != null) Child.Arrange(new Rect(i.Left, i.Top, Math.Max(0, finalSize.Width - i.Left - i.Right), Math.Max(0, finalSize.Height - i.Top - i.Bottom)));
            return finalSize;
        }
    }
}
