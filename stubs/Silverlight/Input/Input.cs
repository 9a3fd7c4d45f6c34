// Stands in for the Silverlight 5 runtime (System.Windows.Input): keys, modifiers, mouse and key
// event data, cursors, and mouse capture. The host delivers input through InputManager.
using System.Windows.Media;

namespace System.Windows.Input
{
    public enum Key
    {
        None = 0, Back, Tab, Enter, Shift, Ctrl, Alt, CapsLock, Escape, Space, PageUp, PageDown, End, Home, Left, Up, Right, Down, Insert, Delete,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply, Add, Subtract, Decimal, Divide, Unknown = 255
    }

    [Flags]
    public enum ModifierKeys { None = 0, Alt = 1, Control = 2, Shift = 4, Windows = 8, Apple = 8 }

    public static class Keyboard
    {
        /// <summary>The modifiers held now, as the host last reported them.</summary>
        public static ModifierKeys Modifiers { get { return InputManager.Modifiers; } }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);
    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public delegate void MouseWheelEventHandler(object sender, MouseWheelEventArgs e);

    public sealed class KeyEventArgs : RoutedEventArgs, IHandledEventArgs
    {
        internal KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; private set; }
        /// <summary>
        /// This gives the stub's own Key number, not the platform's native key code that
        /// Silverlight reports here.
        /// </summary>
        public int PlatformKeyCode { get { return (int)Key; } }
        public bool Handled { get; set; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        internal MouseEventArgs(Point hostPosition) { HostPosition = hostPosition; }
        internal Point HostPosition { get; private set; }

        /// <summary>The pointer's position in the space of <paramref name="relativeTo"/> (null: the host).</summary>
        public Point GetPosition(UIElement relativeTo)
        {
            if (relativeTo == null) return HostPosition;
            return relativeTo.TransformToRoot.Inverse().Transform(HostPosition);
        }
    }

    public sealed class MouseButtonEventArgs : MouseEventArgs, IHandledEventArgs
    {
        internal MouseButtonEventArgs(Point hostPosition, int clickCount) : base(hostPosition) { ClickCount = clickCount; }
        public bool Handled { get; set; }
        public int ClickCount { get; private set; }
    }

    public sealed class MouseWheelEventArgs : MouseEventArgs, IHandledEventArgs
    {
        internal MouseWheelEventArgs(Point hostPosition, int delta) : base(hostPosition) { Delta = delta; }
        public int Delta { get; private set; }
        public bool Handled { get; set; }
    }

    public sealed class Cursor
    {
        internal Cursor(string name) { Name = name; }
        private string Name { get; set; }
        public override string ToString() { return Name; }
    }

    public static class Cursors
    {
        public static Cursor Arrow { get { return new Cursor("Arrow"); } }
        public static Cursor Hand { get { return new Cursor("Hand"); } }
        public static Cursor Wait { get { return new Cursor("Wait"); } }
        public static Cursor IBeam { get { return new Cursor("IBeam"); } }
        public static Cursor SizeNS { get { return new Cursor("SizeNS"); } }
        public static Cursor SizeWE { get { return new Cursor("SizeWE"); } }
        public static Cursor SizeNESW { get { return new Cursor("SizeNESW"); } }
        public static Cursor SizeNWSE { get { return new Cursor("SizeNWSE"); } }
        public static Cursor None { get { return new Cursor("None"); } }
        public static Cursor Eraser { get { return new Cursor("Eraser"); } }
        public static Cursor Stylus { get { return new Cursor("Stylus"); } }
    }

    /// <summary>
    /// Not part of Silverlight: the door through which the host program (or a test) delivers mouse and
    /// key input. Positions are host coordinates; the element under the point (or the captured one)
    /// gets the event, which then bubbles to its parents.
    /// </summary>
    public static class InputManager
    {
        private static UIElement _captured, _lastOver;
        private static Point _lastPosition;

        public static ModifierKeys Modifiers { get; set; }

        internal static bool Capture(UIElement element)
        {
            if (_captured != null && _captured != element) return false;
            _captured = element;
            return true;
        }

        internal static void ReleaseCapture(UIElement element)
        {
            if (_captured != element) return;
            _captured = null;
            element.RaiseEvent(UIElementEvents.LostMouseCapture, new MouseEventArgs(_lastPosition) { OriginalSource = element });
        }

        /// <summary>The topmost element at a host point in the shown trees.</summary>
        public static UIElement ElementAt(Point hostPoint)
        {
            foreach (var root in LayoutManager.Instance.Roots)
            {
                foreach (var hit in VisualTreeHelper.FindElementsInHostCoordinates(hostPoint, root)) return hit;
            }
            return null;
        }

        public static void MouseLeftButtonDown(Point hostPoint) { RaiseButton(UIElementEvents.MouseLeftButtonDown, hostPoint); }
        public static void MouseLeftButtonUp(Point hostPoint) { RaiseButton(UIElementEvents.MouseLeftButtonUp, hostPoint); }
        public static void MouseRightButtonDown(Point hostPoint) { RaiseButton(UIElementEvents.MouseRightButtonDown, hostPoint); }
        public static void MouseRightButtonUp(Point hostPoint) { RaiseButton(UIElementEvents.MouseRightButtonUp, hostPoint); }

        public static void MouseMove(Point hostPoint)
        {
            _lastPosition = hostPoint;
            UIElement over = ElementAt(hostPoint);
            if (over != _lastOver)
            {
                if (_lastOver != null) _lastOver.RaiseEvent(UIElementEvents.MouseLeave, new MouseEventArgs(hostPoint));
                if (over != null) over.RaiseEvent(UIElementEvents.MouseEnter, new MouseEventArgs(hostPoint));
                _lastOver = over;
            }
            UIElement target = _captured ?? over;
            if (target != null) target.RaiseEvent(UIElementEvents.MouseMove, new MouseEventArgs(hostPoint));
        }

        public static void MouseWheel(Point hostPoint, int delta)
        {
            UIElement target = _captured ?? ElementAt(hostPoint);
            if (target != null) target.RaiseEvent(UIElementEvents.MouseWheel, new MouseWheelEventArgs(hostPoint, delta));
        }

        /// <summary>Key input goes to the focused element, else to the root visual.</summary>
        public static void KeyDown(Key key) { RaiseKey(UIElementEvents.KeyDown, key); }
        public static void KeyUp(Key key) { RaiseKey(UIElementEvents.KeyUp, key); }

        private static void RaiseButton(RoutedEvent routedEvent, Point hostPoint)
        {
            _lastPosition = hostPoint;
            UIElement target = _captured ?? ElementAt(hostPoint);
            // ClickCount is always 1 from this path, so a quick second click never reports 2 as
            // Silverlight 5 does for double clicks.
            if (target != null) target.RaiseEvent(routedEvent, new MouseButtonEventArgs(hostPoint, 1));
            LayoutManager.Instance.UpdateLayout();
        }

        private static void RaiseKey(RoutedEvent routedEvent, Key key)
        {
            UIElement target = FocusManager.Focused as UIElement;
            if (target == null || !target.IsLive) target = Application.Current == null ? null : Application.Current.RootVisual;
            if (target != null) target.RaiseEvent(routedEvent, new KeyEventArgs(key));
            LayoutManager.Instance.UpdateLayout();
        }
    }

    public static class FocusManager
    {
        internal static object Focused { get; set; }
        public static object GetFocusedElement() { return Focused; }
    }
}
