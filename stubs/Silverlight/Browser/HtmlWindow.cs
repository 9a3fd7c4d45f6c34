// Stands in for the Silverlight 5 runtime: System.Windows.Browser.HtmlWindow, the page's window
// object. Confirm and Navigate call the window's script functions "confirm" and "open", which the
// host program supplies.
namespace System.Windows.Browser
{
    public class HtmlWindow : ScriptObject
    {
        public bool Confirm(string confirmText)
        {
            return (bool)Invoke("confirm", confirmText);
        }

        public void Navigate(Uri navigateToUri, string target, string targetFeatures)
        {
            Invoke("open", navigateToUri.ToString(), target, targetFeatures);
        }
    }
}
