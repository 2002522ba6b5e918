namespace LANDETRO.WebMonitor.GUI
{
    using System.Web;
    using System.Web.UI;

    /// <summary>
    /// A message shown to the user of the current page: an alert script registered on the page
    /// being rendered, also in an AJAX partial response. Quotes and line breaks are escaped;
    /// backslashes are left to the caller.
    /// </summary>
    public static class MessageBox
    {
        public static void Show(string message)
        {
            Page page = HttpContext.Current == null ? null : HttpContext.Current.Handler as Page;
            if (page == null)
                return;
            string text = message.Replace("'", "\\'").Replace("\r", "").Replace("\n", "\\n");
            string key = "MessageBox" + text.GetHashCode(), script = "alert('" + text + "');";
            // A page with a ScriptManager may answer an AJAX request: the manager carries the script.
            if (ScriptManager.GetCurrent(page) != null)
                ScriptManager.RegisterStartupScript(page, typeof(MessageBox), key, script, true);
            else
                page.ClientScript.RegisterStartupScript(typeof(MessageBox), key, script, true);
        }
    }
}
