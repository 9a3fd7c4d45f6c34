// Stands in for the Silverlight 5 runtime (System.Windows.Controls.Primitives.Thumb): a press on the
// thumb captures the mouse; moves and the release report the change in the thumb's parent's space.
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls.Primitives
{
    public delegate void DragStartedEventHandler(object sender, DragStartedEventArgs e);
    public delegate void DragDeltaEventHandler(object sender, DragDeltaEventArgs e);
    public delegate void DragCompletedEventHandler(object sender, DragCompletedEventArgs e);

    public sealed class DragStartedEventArgs : RoutedEventArgs
    {
        public DragStartedEventArgs(double horizontalOffset, double verticalOffset) { HorizontalOffset = horizontalOffset; VerticalOffset = verticalOffset; }
        public double HorizontalOffset { get; private set; }
        public double VerticalOffset { get; private set; }
    }

    public sealed class DragDeltaEventArgs : RoutedEventArgs
    {
        public DragDeltaEventArgs(double horizontalChange, double verticalChange) { HorizontalChange = horizontalChange; VerticalChange = verticalChange; }
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
    }

    public sealed class DragCompletedEventArgs : RoutedEventArgs
    {
        public DragCompletedEventArgs(double horizontalChange, double verticalChange, bool canceled) { HorizontalChange = horizontalChange; VerticalChange = verticalChange; Canceled = canceled; }
        public double HorizontalChange { get; private set; }
        public double VerticalChange { get; private set; }
        public bool Canceled { get; private set; }
    }

    public class Thumb : Control
    {
        private Point _origin, _previous;

        public Thumb() { DefaultStyleKey = typeof(Thumb); }

        public bool IsDragging { get; private set; }

        public event DragStartedEventHandler DragStarted;
        public event DragDeltaEventHandler DragDelta;
        public event DragCompletedEventHandler DragCompleted;

        private Point PositionOf(MouseEventArgs e) { return e.GetPosition(VisualTreeHelper.GetParent(this) as UIElement); }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.Handled || IsDragging || !IsEnabled) return;
            e.Handled = true;
            CaptureMouse();
            IsDragging = true;
            _origin = _previous = PositionOf(e);
            var handler = DragStarted;
            if (handler != null) handler(this, new DragStartedEventArgs(_origin.X, _origin.Y) { OriginalSource = this });
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!IsDragging) return;
            Point p = PositionOf(e);
            if (p == _previous) return;
            var args = new DragDeltaEventArgs(p.X - _previous.X, p.Y - _previous.Y) { OriginalSource = this };
            _previous = p;
            var handler = DragDelta;
            if (handler != null) handler(this, args);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!IsDragging) return;
            e.Handled = true;
            IsDragging = false;
            ReleaseMouseCapture();
            var handler = DragCompleted;
            // Canceled is always false here, because this stub has no CancelDrag and ignores lost
            // mouse capture. The Silverlight Thumb ends the drag with Canceled set in both of
            // those cases.
            if (handler != null) handler(this, new DragCompletedEventArgs(_previous.X - _origin.X, _previous.Y - _origin.Y, false) { OriginalSource = this });
        }
    }
}
