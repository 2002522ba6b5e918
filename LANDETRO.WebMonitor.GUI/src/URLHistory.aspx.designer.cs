namespace LANDETRO.WebMonitor.GUI
{
    public partial class URLHistory
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Image imgTitle;
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::System.Web.UI.WebControls.Label lblSnapshot;
        protected global::System.Web.UI.WebControls.ImageButton btnRefresh;
        protected global::System.Web.UI.WebControls.Panel pnlError;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.CheckBox chkShowCharts;
        protected global::System.Web.UI.WebControls.Label lblViewDataFor;
        protected global::Telerik.Web.UI.RadDatePicker dtDate;
        protected global::System.Web.UI.WebControls.Button btnGo;
        protected global::System.Web.UI.WebControls.Button btnPrevious;
        protected global::System.Web.UI.WebControls.Button btnNext;
        protected global::Telerik.Web.UI.RadGrid RadGrid;
        protected global::System.Web.UI.WebControls.Panel pnlPaging;
        protected global::System.Web.UI.WebControls.LinkButton btnFirst_DC;
        protected global::System.Web.UI.WebControls.LinkButton btnPrevious_DC;
        protected global::System.Web.UI.WebControls.LinkButton btnNext_DC;
        protected global::System.Web.UI.WebControls.LinkButton btnLast_DC;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label lblCurrentPage;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.Label lblTotalPages;
        protected global::System.Web.UI.WebControls.TextBox txtCurrentPage;
        protected global::System.Web.UI.WebControls.Button btnGo_DC;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;
    }
}
