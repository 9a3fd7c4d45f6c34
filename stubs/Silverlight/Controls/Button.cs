// Stands in for the Silverlight 5 runtime (System.Windows.Controls.Primitives.ButtonBase and
// System.Windows.Controls.Button): a press on the button and a release over it raise Click.
using System.Windows.Input;

namespace System.Windows.Controls.Primitives
{
    public abstract class ButtonBase : ContentControl
    {
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(ButtonBase), new PropertyMetadata(null, OnCommandChanged));
        public static readonly DependencyProperty CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(ButtonBase), new PropertyMetadata(null));

        public event RoutedEventHandler Click;

        public bool IsPressed { get; private set; }
        public ICommand Command { get { return (ICommand)GetValue(CommandProperty); } set { SetValue(CommandProperty, value); } }
        public object CommandParameter { get { return GetValue(CommandParameterProperty); } set { SetValue(CommandParameterProperty, value); } }

        protected virtual void OnClick()
        {
            var handler = Click;
            if (handler != null) handler(this, new RoutedEventArgs { OriginalSource = this });
            ICommand command = Command;
            if (command != null && command.CanExecute(CommandParameter)) command.Execute(CommandParameter);
        }

        /// <summary>The button is enabled while its command can run.</summary>
        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var button = (ButtonBase)d;
            var old = e.OldValue as ICommand;
            if (old != null) old.CanExecuteChanged -= button.OnCanExecuteChanged;
            var command = e.NewValue as ICommand;
            if (command != null) command.CanExecuteChanged += button.OnCanExecuteChanged;
            button.OnCanExecuteChanged(null, EventArgs.Empty);
        }

        private void OnCanExecuteChanged(object sender, EventArgs e)
        {
            IsEnabled = Command == null || Command.CanExecute(CommandParameter);
        }

        /// <summary>
        /// Only a left press followed by a release over the button raises Click in this stub. It
        /// has no ClickMode and no key handling, unlike Silverlight, where ClickMode can make the
        /// press itself click, and Space or Enter on a focused button raises Click.
        /// </summary>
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
