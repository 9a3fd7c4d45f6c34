// Stands in for the Silverlight 5 runtime (System.Windows.Controls.Primitives.ButtonBase and
// System.Windows.Controls.Button): a press on the button and a release over it raise Click.
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        public bool IsPressed { get; private set; }

        protected virtual void OnClick()
        {
            var handler = Click;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (e.Handled || !IsEnabled) return;
            e.Handled = true;
            IsPressed = true;
            CaptureMouse();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (!IsPressed) return;
            e.Handled = true;
            IsPressed = false;
            ReleaseMouseCapture();
            Point p = e.GetPosition(this);
            if (p.X >= 0 && p.Y >= 0 && p.X <= RenderSize.Width && p.Y <= RenderSize.Height) OnClick();
        }
    }
}

namespace System.Windows.Controls
{
    public class Button : Primitives.ButtonBase
    {
        public Button() { DefaultStyleKey = typeof(Button); }
    }
}
