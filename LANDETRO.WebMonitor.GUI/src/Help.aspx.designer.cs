namespace LANDETRO.WebMonitor.GUI
{
    public partial class Help
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.Label lblTitle;
    }
}
