namespace LANDETRO.WebMonitor.GUI
{
    public partial class DashboardWidgetLoader
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::System.Web.UI.Timer RefreshTimer;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl MaxWindowDiv;

        protected global::System.Web.UI.WebControls.HiddenField ControlToLoad;

        protected global::System.Web.UI.WebControls.HiddenField ControlHeight;

        protected global::System.Web.UI.WebControls.HiddenField ControlWidth;

        protected global::System.Web.UI.WebControls.HiddenField ControlDiv;
    }
}
