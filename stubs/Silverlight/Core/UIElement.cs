// Stands in for the Silverlight 5 runtime (System.Windows): the element tree, layout and routed
// input. There is no renderer: layout gives true positions and sizes, nothing is drawn.
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows
{
    public abstract class UIElement : DependencyObject
    {
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), typeof(UIElement), new PropertyMetadata(Visibility.Visible, OnVisibilityChanged));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), typeof(UIElement), new PropertyMetadata(1.0));
        public static readonly DependencyProperty RenderTransformProperty = DependencyProperty.Register("RenderTransform", typeof(Transform), typeof(UIElement), new PropertyMetadata(null));
        public static readonly DependencyProperty RenderTransformOriginProperty = DependencyProperty.Register("RenderTransformOrigin", typeof(Point), typeof(UIElement), new PropertyMetadata(new Point()));
        public static readonly DependencyProperty IsHitTestVisibleProperty = DependencyProperty.Register("IsHitTestVisible", typeof(bool), typeof(UIElement), new PropertyMetadata(true));

        private readonly Dictionary<RoutedEvent, List<Tuple<Delegate, bool>>> _handlers = new Dictionary<RoutedEvent, List<Tuple<Delegate, bool>>>();
        private bool _measureValid, _arrangeValid;

        protected static void OnLayoutPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UIElement)d).InvalidateMeasure();
        }

        /// <summary>A collapsed element also gives up the focus that it or an element inside it held.</summary>
        private static void OnVisibilityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OnLayoutPropertyChanged(d, e);
            var focused = FocusManager.Focused as UIElement;
            if ((Visibility)e.NewValue != Visibility.Collapsed) return;
            for (UIElement element = focused; element != null; element = element.VisualParent)
            {
                if (element != d) continue;
                FocusManager.Focused = null;
                focused.RaiseEvent(UIElementEvents.LostFocus, new RoutedEventArgs { OriginalSource = focused });
                return;
            }
        }

        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Transform RenderTransform { get { return (Transform)GetValue(RenderTransformProperty); } set { SetValue(RenderTransformProperty, value); } }
        public Point RenderTransformOrigin { get { return (Point)GetValue(RenderTransformOriginProperty); } set { SetValue(RenderTransformOriginProperty, value); } }
        public bool IsHitTestVisible { get { return (bool)GetValue(IsHitTestVisibleProperty); } set { SetValue(IsHitTestVisibleProperty, value); } }

        #region Tree

        internal UIElement VisualParent { get; private set; }
        internal virtual int VisualChildrenCount { get { return 0; } }
        internal virtual UIElement GetVisualChild(int index) { throw new ArgumentOutOfRangeException("index"); }
        internal IEnumerable<UIElement> VisualChildren { get { for (int i = 0; i < VisualChildrenCount; i++) yield return GetVisualChild(i); } }

        internal override DependencyObject InheritanceParent { get { return VisualParent; } }

        /// <summary>Joins a child to this element's visual tree (panels, borders, templates call it).</summary>
        internal void AddVisualChild(UIElement child)
        {
            if (child == null) return;
            if (child.VisualParent != null && child.VisualParent != this) throw new InvalidOperationException("Element is already the child of another element.");
            child.VisualParent = this;
            child.OnVisualParentChanged();
            if (IsLive) child.SetLive(true);
            InvalidateMeasure();
        }

        internal void RemoveVisualChild(UIElement child)
        {
            if (child == null || child.VisualParent != this) return;
            child.VisualParent = null;
            child.OnVisualParentChanged();
            child.SetLive(false);
            InvalidateMeasure();
        }

        /// <summary>The element's inherited values now come from another parent.</summary>
        internal virtual void OnVisualParentChanged() { }

        /// <summary>Part of a tree that the host shows (the root visual or an open popup).</summary>
        internal bool IsLive { get; private set; }

        internal void SetLive(bool live)
        {
            if (IsLive == live) return;
            IsLive = live;
            if (live) LayoutManager.Instance.Joined(this); else OnLeftTree();
            foreach (var child in new List<UIElement>(VisualChildren)) child.SetLive(live);
            if (live) InvalidateMeasure();
        }

        internal virtual void OnLeftTree() { }

        #endregion
        #region Layout

        public Size DesiredSize { get; private set; }
        public Size RenderSize { get; internal set; }
        /// <summary>Where layout placed the element in its parent.</summary>
        internal Point VisualOffset { get; set; }
        internal Size PreviousArrangeSize { get; set; }

        public void Measure(Size availableSize)
        {
            if (Visibility == Visibility.Collapsed) { DesiredSize = new Size(); _measureValid = true; return; }
            // MeasureCore runs on every call here, while Silverlight skips the work when the
            // element's measure is still valid for the same available size. Code that counts
            // measure calls, or that has side effects in MeasureCore, sees more calls than under
            // the runtime. Arrange below likewise runs ArrangeCore each time.
            DesiredSize = MeasureCore(availableSize);
            _measureValid = true;
        }

        public void Arrange(Rect finalRect)
        {
            if (!_measureValid) Measure(new Size(finalRect.Width, finalRect.Height));
            if (Visibility == Visibility.Collapsed) { RenderSize = new Size(); _arrangeValid = true; return; }
            ArrangeCore(finalRect);
            _arrangeValid = true;
        }

        internal virtual Size MeasureCore(Size availableSize) { return new Size(); }
        internal virtual void ArrangeCore(Rect finalRect) { VisualOffset = new Point(finalRect.X, finalRect.Y); RenderSize = new Size(finalRect.Width, finalRect.Height); }

        public void InvalidateMeasure() { _measureValid = false; _arrangeValid = false; LayoutManager.Instance.Invalidate(this); }
        public void InvalidateArrange() { _arrangeValid = false; LayoutManager.Instance.Invalidate(this); }

        public void UpdateLayout() { LayoutManager.Instance.UpdateLayout(); }

        /// <summary>The transform from this element's space into its parent's: render transform, then layout offset.</summary>
        internal Matrix TransformToParent
        {
            get
            {
                Matrix m = Matrix.Identity;
                Transform transform = RenderTransform;
                if (transform != null)
                {
                    double ox = RenderTransformOrigin.X * RenderSize.Width, oy = RenderTransformOrigin.Y * RenderSize.Height;
                    m = new Matrix(1, 0, 0, 1, -ox, -oy) * transform.Value * new Matrix(1, 0, 0, 1, ox, oy);
                }
                return m * new Matrix(1, 0, 0, 1, VisualOffset.X, VisualOffset.Y);
            }
        }

        /// <summary>The transform from this element's space into the space of its tree's root.</summary>
        internal Matrix TransformToRoot
        {
            get
            {
                Matrix m = Matrix.Identity;
                for (UIElement e = this; e != null; e = e.VisualParent) m = m * e.TransformToParent;
                return m;
            }
        }

        internal UIElement VisualRoot
        {
            get { UIElement e = this; while (e.VisualParent != null) e = e.VisualParent; return e; }
        }

        public GeneralTransform TransformToVisual(UIElement visual)
        {
            if (visual == null) return new MatrixTransform { Matrix = TransformToRoot };
            if (visual.VisualRoot != VisualRoot) throw new ArgumentException("Value does not fall within the expected range.");
            return new MatrixTransform { Matrix = TransformToRoot * visual.TransformToRoot.Inverse() };
        }

        #endregion
        #region Input

        public event MouseButtonEventHandler MouseLeftButtonDown { add { AddHandler(UIElementEvents.MouseLeftButtonDown, value, false); } remove { RemoveHandler(UIElementEvents.MouseLeftButtonDown, value); } }
        public event MouseButtonEventHandler MouseLeftButtonUp { add { AddHandler(UIElementEvents.MouseLeftButtonUp, value, false); } remove { RemoveHandler(UIElementEvents.MouseLeftButtonUp, value); } }
        public event MouseButtonEventHandler MouseRightButtonDown { add { AddHandler(UIElementEvents.MouseRightButtonDown, value, false); } remove { RemoveHandler(UIElementEvents.MouseRightButtonDown, value); } }
        public event MouseButtonEventHandler MouseRightButtonUp { add { AddHandler(UIElementEvents.MouseRightButtonUp, value, false); } remove { RemoveHandler(UIElementEvents.MouseRightButtonUp, value); } }
        public event MouseEventHandler MouseMove { add { AddHandler(UIElementEvents.MouseMove, value, false); } remove { RemoveHandler(UIElementEvents.MouseMove, value); } }
        public event MouseEventHandler MouseEnter { add { AddHandler(UIElementEvents.MouseEnter, value, false); } remove { RemoveHandler(UIElementEvents.MouseEnter, value); } }
        public event MouseEventHandler MouseLeave { add { AddHandler(UIElementEvents.MouseLeave, value, false); } remove { RemoveHandler(UIElementEvents.MouseLeave, value); } }
        public event MouseWheelEventHandler MouseWheel { add { AddHandler(UIElementEvents.MouseWheel, value, false); } remove { RemoveHandler(UIElementEvents.MouseWheel, value); } }
        public event MouseEventHandler LostMouseCapture { add { AddHandler(UIElementEvents.LostMouseCapture, value, false); } remove { RemoveHandler(UIElementEvents.LostMouseCapture, value); } }
        public event KeyEventHandler KeyDown { add { AddHandler(UIElementEvents.KeyDown, value, false); } remove { RemoveHandler(UIElementEvents.KeyDown, value); } }
        public event KeyEventHandler KeyUp { add { AddHandler(UIElementEvents.KeyUp, value, false); } remove { RemoveHandler(UIElementEvents.KeyUp, value); } }
        public event RoutedEventHandler GotFocus { add { AddHandler(UIElementEvents.GotFocus, value, false); } remove { RemoveHandler(UIElementEvents.GotFocus, value); } }
        public event RoutedEventHandler LostFocus { add { AddHandler(UIElementEvents.LostFocus, value, false); } remove { RemoveHandler(UIElementEvents.LostFocus, value); } }

        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            List<Tuple<Delegate, bool>> list;
            if (!_handlers.TryGetValue(routedEvent, out list)) _handlers[routedEvent] = list = new List<Tuple<Delegate, bool>>();
            list.Add(Tuple.Create(handler, handledEventsToo));
        }

        public void RemoveHandler(RoutedEvent routedEvent, Delegate handler)
        {
            List<Tuple<Delegate, bool>> list;
            if (_handlers.TryGetValue(routedEvent, out list)) list.RemoveAll(x => x.Item1 == handler);
        }

        /// <summary>Raises a routed event from this element up through its parents (or on this element alone).</summary>
        internal void RaiseEvent(RoutedEvent routedEvent, RoutedEventArgs e)
        {
            if (e.OriginalSource == null) e.OriginalSource = this;
            for (UIElement element = this; element != null; element = routedEvent.Bubbles ? element.VisualParent : null)
            {
                element.OnRoutedEvent(routedEvent, e);
                List<Tuple<Delegate, bool>> list;
                if (element._handlers.TryGetValue(routedEvent, out list))
                {
                    foreach (var handler in list.ToArray())
                    {
                        bool handled = e is IHandledEventArgs && ((IHandledEventArgs)e).Handled;
                        if (!handled || handler.Item2) handler.Item1.DynamicInvoke(element, e);
                    }
                }
            }
        }

        /// <summary>Controls turn routed events into their On... overrides here.</summary>
        internal virtual void OnRoutedEvent(RoutedEvent routedEvent, RoutedEventArgs e) { }

        public bool CaptureMouse() { return InputManager.Capture(this); }
        public void ReleaseMouseCapture() { InputManager.ReleaseCapture(this); }

        #endregion
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class RoutedEventArgs : EventArgs
    {
        public object OriginalSource { get; internal set; }
    }

    internal interface IHandledEventArgs { bool Handled { get; set; } }

    public sealed class RoutedEvent
    {
        internal RoutedEvent(string name, bool bubbles) { Name = name; Bubbles = bubbles; }
        internal string Name { get; private set; }
        internal bool Bubbles { get; private set; }
        public override string ToString() { return Name; }
    }

    internal static class UIElementEvents
    {
        public static readonly RoutedEvent MouseLeftButtonDown = new RoutedEvent("MouseLeftButtonDown", true);
        public static readonly RoutedEvent MouseLeftButtonUp = new RoutedEvent("MouseLeftButtonUp", true);
        public static readonly RoutedEvent MouseRightButtonDown = new RoutedEvent("MouseRightButtonDown", true);
        public static readonly RoutedEvent MouseRightButtonUp = new RoutedEvent("MouseRightButtonUp", true);
        public static readonly RoutedEvent MouseMove = new RoutedEvent("MouseMove", true);
        public static readonly RoutedEvent MouseEnter = new RoutedEvent("MouseEnter", false);
        public static readonly RoutedEvent MouseLeave = new RoutedEvent("MouseLeave", false);
        public static readonly RoutedEvent MouseWheel = new RoutedEvent("MouseWheel", true);
        public static readonly RoutedEvent LostMouseCapture = new RoutedEvent("LostMouseCapture", false);
        public static readonly RoutedEvent KeyDown = new RoutedEvent("KeyDown", true);
        public static readonly RoutedEvent KeyUp = new RoutedEvent("KeyUp", true);
        public static readonly RoutedEvent GotFocus = new RoutedEvent("GotFocus", true);
        public static readonly RoutedEvent LostFocus = new RoutedEvent("LostFocus", true);
    }
}
