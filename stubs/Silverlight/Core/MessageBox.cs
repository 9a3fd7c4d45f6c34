// Stands in for the Silverlight 5 runtime (System.Windows.MessageBox): a dialog stand-in that
// writes its text where the host shows output and answers OK.
namespace System.Windows
{
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2 }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.Out.WriteLine("MessageBox: " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}
