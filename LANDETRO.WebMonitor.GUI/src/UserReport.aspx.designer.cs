namespace LANDETRO.WebMonitor.GUI
{
    public partial class UserReport
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
        protected global::System.Web.UI.WebControls.Image imgTitle;
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::System.Web.UI.WebControls.Label lblFilterTitle;
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;
        protected global::System.Web.UI.WebControls.ImageButton btnRefresh;
        protected global::System.Web.UI.WebControls.Panel pnlError;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.Button btnBack;
        protected global::System.Web.UI.WebControls.Button btnExportCSV;
        protected global::System.Web.UI.WebControls.CheckBox chkbxNonRef;
        protected global::System.Web.UI.WebControls.Label lblViewDataFor;
        protected global::System.Web.UI.WebControls.DropDownList ddlRange;
        protected global::System.Web.UI.WebControls.Panel pnlTogglelblFromVisibility;
        protected global::System.Web.UI.WebControls.Label lblFrom;
        protected global::System.Web.UI.WebControls.Panel pnlToggledtDateFromVisibility;
        protected global::Telerik.Web.UI.RadDatePicker dtDateFrom;
        protected global::System.Web.UI.WebControls.Panel pnlTogglelblToVisibility;
        protected global::System.Web.UI.WebControls.Label lblTo;
        protected global::System.Web.UI.WebControls.Panel pnlToggledtDateToVisibility;
        protected global::Telerik.Web.UI.RadDatePicker dtDateTo;
        protected global::System.Web.UI.WebControls.Button btnApplyDate;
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
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hIsNonRef;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hTotalPages;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hIsSearch;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hRecordsPerPage;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hPageNumber;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hCategoryName;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hDomainName;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hSiteName;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hDateFrom;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hDateTo;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden hFromPage;
        protected global::System.Web.UI.HtmlControls.HtmlInputHidden sortOnField;
        protected global::Telerik.Web.UI.RadContextMenu RadMenu1;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;
    }
}
