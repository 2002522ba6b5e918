namespace LANDETRO.WebMonitor.GUI
{
    public partial class PastConnections
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Panel warningPanel;
        protected global::System.Web.UI.WebControls.Panel contentPanel;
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
        protected global::System.Web.UI.WebControls.HiddenField hfPageNumber;
        protected global::System.Web.UI.WebControls.HiddenField hfPageSize;
        protected global::System.Web.UI.WebControls.HiddenField hfTotalPages;
        protected global::System.Web.UI.WebControls.HiddenField hfSortColumn;
        protected global::System.Web.UI.WebControls.HiddenField hfSortDirection;
        protected global::Telerik.Web.UI.RadAjaxManager AjaxManager;
    }
}
