using System.Windows.Browser;

namespace ERDDiagram.helpers
{
    /// <summary>
    /// Reaches the CRM form's page script through the HTML bridge.
    /// </summary>
    public static class ClientScript
    {
        /// <summary>
        /// The CRM server's address, from Xrm.Page.context.getServerUrl().
        /// </summary>
        public static string GetServerUrl()
        {
            ScriptObject xrm = (ScriptObject)HtmlPage.Window.GetProperty("Xrm");
            ScriptObject page = (ScriptObject)xrm.GetProperty("Page");
            ScriptObject context = (ScriptObject)page.GetProperty("context");
            return (string)context.Invoke("getServerUrl");
        }
    }
}
