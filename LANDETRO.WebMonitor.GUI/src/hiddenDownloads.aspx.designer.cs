namespace LANDETRO.WebMonitor.GUI
{
    public partial class hiddenDownloads
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::System.Web.UI.WebControls.Label Label2;
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;
        protected global::System.Web.UI.WebControls.ImageButton btnRefresh;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.Label Label10;
        protected global::System.Web.UI.WebControls.Panel pnlError;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.RadioButton rdbtnURL;
        protected global::System.Web.UI.WebControls.RadioButton rdbtnAgent;
        protected global::System.Web.UI.WebControls.RadioButton rdbtnIP;
        protected global::System.Web.UI.WebControls.Label lblViewDataFor;
        protected global::System.Web.UI.WebControls.DropDownList cmbRange;
        protected global::System.Web.UI.WebControls.Label Label4;
        protected global::System.Web.UI.WebControls.RadioButton rdbtnAll;
        protected global::System.Web.UI.WebControls.RadioButton rdbtnPackages;
        protected global::Telerik.Web.UI.RadGrid RadGrid;
        protected global::System.Web.UI.WebControls.Label Label6;
    }
}
