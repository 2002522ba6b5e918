namespace LANDETRO.WebMonitor.GUI
{
    public partial class categoryHistory
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

        protected global::System.Web.UI.WebControls.Image imgTitle;

        protected global::System.Web.UI.WebControls.Label lblTitle;

        protected global::System.Web.UI.WebControls.Label lblSnapshot;

        protected global::System.Web.UI.WebControls.ImageButton btnRefresh;

        protected global::System.Web.UI.WebControls.Panel pnlError;

        protected global::System.Web.UI.WebControls.Label lblError;

        protected global::System.Web.UI.WebControls.Label lblViewDataFor;

        protected global::Telerik.Web.UI.RadDatePicker dtDate;

        protected global::System.Web.UI.WebControls.Button btnGo;

        protected global::System.Web.UI.WebControls.Button btnPrevious;

        protected global::System.Web.UI.WebControls.Button btnNext;

        protected global::Telerik.Web.UI.RadGrid RadGrid;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;
    }
}
