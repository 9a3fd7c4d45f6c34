// Stands in for the Silverlight 5 runtime (System.Windows.Controls.TextBox): editable text whose
// changes raise TextChanged. Typing is the host setting Text.
namespace System.Windows.Controls
{
    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);

    public sealed class TextChangedEventArgs : RoutedEventArgs { }

    /// <summary>
    /// There is no selection, caret, MaxLength or IsReadOnly here, all of which Silverlight's
    /// TextBox has.
    /// </summary>
    public class TextBox : Control
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBox), new PropertyMetadata("", OnTextChanged));

        public TextBox() { DefaultStyleKey = typeof(TextBox); }

        public string Text { get { return (string)GetValue(TextProperty); } set { SetValue(TextProperty, value); } }

        public event TextChangedEventHandler TextChanged;

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = (TextBox)d;
            textBox.InvalidateMeasure();
            var handler = textBox.TextChanged;
            if (handler != null) handler(textBox, new TextChangedEventArgs { OriginalSource = textBox });
        }
    }
}
