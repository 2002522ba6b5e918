namespace LANDETRO.WebMonitor.GUI
{
    public partial class AntiVirus
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.WebControls.Label lblDescription;
        protected global::Telerik.Web.UI.RadGrid RadGrid;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;
    }
}
