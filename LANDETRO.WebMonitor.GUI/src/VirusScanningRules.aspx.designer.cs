namespace LANDETRO.WebMonitor.GUI
{
    public partial class VirusScanningRules
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Button btnSave;
        protected global::System.Web.UI.WebControls.Button btnCancel;
        protected global::System.Web.UI.WebControls.Label lblDescription;
        protected global::System.Web.UI.WebControls.Panel pnlError;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.Panel pnlSaved;
        protected global::System.Web.UI.WebControls.Label lblSaveSuccessful;
        protected global::System.Web.UI.WebControls.Panel pnlAttentionNote;
        protected global::System.Web.UI.WebControls.Label lblAttentionNote;
        protected global::System.Web.UI.WebControls.Button btnAddRule;
        protected global::Telerik.Web.UI.RadGrid RadGrid;
    }
}
