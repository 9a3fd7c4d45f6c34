// Stands in for the Silverlight 5 runtime: System.Windows.Browser.HtmlPage, the HTML bridge. Window
// is the page's window; a registered scriptable object becomes a property of Plugin (the plug-in's
// Content in page script), where the host program finds it.
namespace System.Windows.Browser
{
    public static class HtmlPage
    {
        public static HtmlWindow Window { get; } = new HtmlWindow();

        public static ScriptObject Plugin { get; } = new ScriptObject();

        public static void RegisterScriptableObject(string scriptKey, object instance)
        {
            Plugin.SetProperty(scriptKey, instance);
        }
    }
}
