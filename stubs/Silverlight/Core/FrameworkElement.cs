// Stands in for the Silverlight 5 runtime (System.Windows): FrameworkElement with its layout rules
// (Width/Height, Min/Max, Margin, alignment), names, styles, bindings and lifetime events.
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows
{
    public delegate void SizeChangedEventHandler(object sender, SizeChangedEventArgs e);

    public class SizeChangedEventArgs : RoutedEventArgs
    {
        internal SizeChangedEventArgs(Size previousSize, Size newSize) { PreviousSize = previousSize; NewSize = newSize; }
        public Size PreviousSize { get; private set; }
        public Size NewSize { get; private set; }
    }

    public abstract class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnLayoutPropertyChanged));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.NaN, OnLayoutPropertyChanged));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0, OnLayoutPropertyChanged));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(0.0, OnLayoutPropertyChanged));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity, OnLayoutPropertyChanged));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), typeof(FrameworkElement), new PropertyMetadata(double.PositiveInfinity, OnLayoutPropertyChanged));
        public static readonly DependencyProperty MarginProperty = DependencyProperty.Register("Margin", typeof(Thickness), typeof(FrameworkElement), new PropertyMetadata(new Thickness(), OnLayoutPropertyChanged));
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch, OnLayoutPropertyChanged));
        public static readonly DependencyProperty VerticalAlignmentProperty = DependencyProperty.Register("VerticalAlignment", typeof(VerticalAlignment), typeof(FrameworkElement), new PropertyMetadata(VerticalAlignment.Stretch, OnLayoutPropertyChanged));
        public static readonly DependencyProperty DataContextProperty = DependencyProperty.Register("DataContext", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null)) .Inheriting();
        public static readonly DependencyProperty StyleProperty = DependencyProperty.Register("Style", typeof(Style), typeof(FrameworkElement), new PropertyMetadata(null, OnStyleChanged));
        public static readonly DependencyProperty NameProperty = DependencyProperty.Register("Name", typeof(string), typeof(FrameworkElement), new PropertyMetadata(""));
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), new PropertyMetadata(null));
        public static readonly DependencyProperty CursorProperty = DependencyProperty.Register("Cursor", typeof(Cursor), typeof(FrameworkElement), new PropertyMetadata(null));

        private ResourceDictionary _resources;
        private Size _lastSize;

        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public Thickness Margin { get { return (Thickness)GetValue(MarginProperty); } set { SetValue(MarginProperty, value); } }
        public HorizontalAlignment HorizontalAlignment { get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); } set { SetValue(HorizontalAlignmentProperty, value); } }
        public VerticalAlignment VerticalAlignment { get { return (VerticalAlignment)GetValue(VerticalAlignmentProperty); } set { SetValue(VerticalAlignmentProperty, value); } }
        public object DataContext { get { return GetValue(DataContextProperty); } set { SetValue(DataContextProperty, value); } }
        public Style Style { get { return (Style)GetValue(StyleProperty); } set { SetValue(StyleProperty, value); } }
        public string Name { get { return (string)GetValue(NameProperty); } set { SetValue(NameProperty, value); } }
        public object Tag { get { return GetValue(TagProperty); } set { SetValue(TagProperty, value); } }
        public Cursor Cursor { get { return (Cursor)GetValue(CursorProperty); } set { SetValue(CursorProperty, value); } }
        public double ActualWidth { get { return RenderSize.Width; } }
        public double ActualHeight { get { return RenderSize.Height; } }

        /// <summary>The logical parent: the panel, border or content control that holds the element.</summary>
        public DependencyObject Parent { get; internal set; }

        public ResourceDictionary Resources
        {
            get { return _resources ?? (_resources = new ResourceDictionary()); }
            set { _resources = value; }
        }

        /// <summary>The control whose template created this element.</summary>
        internal DependencyObject TemplatedParent { get; set; }

        /// <summary>Names registered by the XAML that created this element as its root.</summary>
        internal Dictionary<string, object> NameScope { get; set; }

        public event RoutedEventHandler Loaded;
        public event RoutedEventHandler Unloaded;
        public event SizeChangedEventHandler SizeChanged;
        public event EventHandler LayoutUpdated;

        internal override void OnEffectiveValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.Property.Inherits)
            {
                foreach (var child in VisualChildren) child.OnInheritedValueChanged(e);
            }
            else if (e.NewValue is DependencyObject && !(e.NewValue is UIElement)) ((DependencyObject)e.NewValue).HoldBy(this);
        }

        internal override void OnVisualParentChanged()
        {
            // Inherited values (the DataContext) may now come from elsewhere.
            if (ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
            {
                OnInheritedValueChanged(new DependencyPropertyChangedEventArgs(DataContextProperty, null, DataContext));
            }
        }

        private static void OnStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (FrameworkElement)d;
            if (e.OldValue != null) ((Style)e.OldValue).Unapply(element);
            if (e.NewValue != null) ((Style)e.NewValue).Apply(element);
        }

        public BindingExpressionBase SetBinding(DependencyProperty dp, Binding binding)
        {
            var expression = new BindingExpression(binding);
            SetBindingExpression(dp, expression);
            return expression;
        }

        public BindingExpression GetBindingExpression(DependencyProperty dp)
        {
            return GetBindingExpressionBase(dp) as BindingExpression;
        }

        public object FindName(string name)
        {
            for (DependencyObject scope = this; scope != null; scope = NextScope(scope))
            {
                var element = scope as FrameworkElement;
                object found;
                if (element != null && element.NameScope != null && element.NameScope.TryGetValue(name, out found)) return found;
            }
            // When no namescope holds the name, this searches the whole visual tree below this
            // element by Name. Silverlight's FindName looks only in the namescope and gives null
            // otherwise.
            return FindByName(this, name);
        }

        private static DependencyObject NextScope(DependencyObject scope)
        {
            var element = scope as FrameworkElement;
            if (element == null) return null;
            return element.Parent ?? element.VisualParent;
        }

        private static object FindByName(UIElement element, string name)
        {
            var fe = element as FrameworkElement;
            if (fe != null && fe.Name == name) return fe;
            foreach (var child in element.VisualChildren)
            {
                object found = FindByName(child, name);
                if (found != null) return found;
            }
            return null;
        }

        public virtual void OnApplyTemplate() { }

        /// <summary>Builds the element's template tree if it has one; true if a new tree was made.</summary>
        internal virtual bool ApplyTemplateCore() { return false; }

        #region Layout

        protected virtual Size MeasureOverride(Size availableSize)
        {
            Size desired = new Size();
            foreach (var child in VisualChildren)
            {
                child.Measure(availableSize);
                desired = new Size(Math.Max(desired.Width, child.DesiredSize.Width), Math.Max(desired.Height, child.DesiredSize.Height));
            }
            return desired;
        }

        protected virtual Size ArrangeOverride(Size finalSize)
        {
            foreach (var child in VisualChildren) child.Arrange(new Rect(0, 0, finalSize.Width, finalSize.Height));
            return finalSize;
        }

        private static double Clamp(double value, double min, double max) { return Math.Max(min, Math.Min(max, value)); }

        private Size Constrain(Size size)
        {
            double w = double.IsNaN(Width) ? size.Width : Width, h = double.IsNaN(Height) ? size.Height : Height;
            return new Size(Clamp(w, MinWidth, MaxWidth), Clamp(h, MinHeight, MaxHeight));
        }

        /// <summary>
        /// Sizes and positions are kept unrounded here. Silverlight rounds them to whole pixels by
        /// default (UseLayoutRounding).
        /// </summary>
        internal override Size MeasureCore(Size availableSize)
        {
            ApplyTemplateCore();
            Thickness m = Margin;
            Size inner = new Size(Math.Max(0, availableSize.Width - m.Left - m.Right), Math.Max(0, availableSize.Height - m.Top - m.Bottom));
            inner = Constrain(inner);
            Size desired = Constrain(MeasureOverride(inner));
            if (!double.IsNaN(Width)) desired.Width = Clamp(Width, MinWidth, MaxWidth);
            if (!double.IsNaN(Height)) desired.Height = Clamp(Height, MinHeight, MaxHeight);
            return new Size(Math.Max(0, desired.Width + m.Left + m.Right), Math.Max(0, desired.Height + m.Top + m.Bottom));
        }

        internal override void ArrangeCore(Rect finalRect)
        {
            Thickness m = Margin;
            double availableWidth = Math.Max(0, finalRect.Width - m.Left - m.Right), availableHeight = Math.Max(0, finalRect.Height - m.Top - m.Bottom);
            double desiredWidth = Math.Max(0, DesiredSize.Width - m.Left - m.Right), desiredHeight = Math.Max(0, DesiredSize.Height - m.Top - m.Bottom);
            double w = HorizontalAlignment == HorizontalAlignment.Stretch ? availableWidth : Math.Min(desiredWidth, availableWidth);
            double h = VerticalAlignment == VerticalAlignment.Stretch ? availableHeight : Math.Min(desiredHeight, availableHeight);
            if (double.IsInfinity(w)) w = desiredWidth;
            if (double.IsInfinity(h)) h = desiredHeight;
            Size rendered = ArrangeOverride(Constrain(new Size(w, h)));
            double x = finalRect.X + m.Left, y = finalRect.Y + m.Top;
            double freeWidth = double.IsInfinity(availableWidth) ? 0 : availableWidth - rendered.Width, freeHeight = double.IsInfinity(availableHeight) ? 0 : availableHeight - rendered.Height;
            if (HorizontalAlignment == HorizontalAlignment.Center || HorizontalAlignment == HorizontalAlignment.Stretch) x += Math.Max(0, freeWidth) / 2;
            else if (HorizontalAlignment == HorizontalAlignment.Right) x += freeWidth;
            if (VerticalAlignment == VerticalAlignment.Center || VerticalAlignment == VerticalAlignment.Stretch) y += Math.Max(0, freeHeight) / 2;
            else if (VerticalAlignment == VerticalAlignment.Bottom) y += freeHeight;
            VisualOffset = new Point(x, y);
            RenderSize = rendered;
        }

        /// <summary>Raised by the layout manager after a layout pass, in this order.</summary>
        internal void RaiseLoaded() { var h = Loaded; if (h != null) h(this, new RoutedEventArgs { OriginalSource = this }); }

        internal override void OnLeftTree() { var h = Unloaded; if (h != null) h(this, new RoutedEventArgs { OriginalSource = this }); }

        internal void RaiseSizeChangedIfNeeded()
        {
            if (_lastSize == RenderSize) return;
            var e = new SizeChangedEventArgs(_lastSize, RenderSize) { OriginalSource = this };
            _lastSize = RenderSize;
            var h = SizeChanged; if (h != null) h(this, e);
        }

        internal void RaiseLayoutUpdated() { var h = LayoutUpdated; if (h != null) h(this, EventArgs.Empty); }

        #endregion
    }

    internal static class DependencyPropertyExtensions
    {
        public static DependencyProperty Inheriting(this DependencyProperty dp) { dp.Inherits = true; return dp; }
    }
}
