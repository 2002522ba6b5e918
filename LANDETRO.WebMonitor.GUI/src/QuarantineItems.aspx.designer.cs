namespace LANDETRO.WebMonitor.GUI
{
    public partial class QuarantineItems
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Image imgTitle;
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::System.Web.UI.WebControls.Label lblDescription;
        protected global::System.Web.UI.WebControls.Button btnDelete;
        protected global::System.Web.UI.WebControls.Button btnApprove;
        protected global::Telerik.Web.UI.RadTabStrip tabMain;
        protected global::Telerik.Web.UI.RadMultiPage RadMultiPage1;
        protected global::Telerik.Web.UI.RadPageView RadPageView1;
        protected global::Telerik.Web.UI.RadGrid grdDownloadControlRules;
        protected global::System.Web.UI.WebControls.LinkButton btnFirst_DC;
        protected global::System.Web.UI.WebControls.LinkButton btnPrevious_DC;
        protected global::System.Web.UI.WebControls.LinkButton btnNext_DC;
        protected global::System.Web.UI.WebControls.LinkButton btnLast_DC;
        protected global::System.Web.UI.WebControls.Label lblFooter_DC;
        protected global::System.Web.UI.WebControls.TextBox txtCurrentPage_DC;
        protected global::System.Web.UI.WebControls.Button btnGo_DC;
        protected global::System.Web.UI.WebControls.Button btnDeleteAllDC;
        protected global::System.Web.UI.WebControls.Button btnApproveAllDC;
        protected global::Telerik.Web.UI.RadPageView RadPageView2;
        protected global::Telerik.Web.UI.RadGrid grdWebFilteringRules;
        protected global::System.Web.UI.WebControls.LinkButton btnFirst_WF;
        protected global::System.Web.UI.WebControls.LinkButton btnPrevious_WF;
        protected global::System.Web.UI.WebControls.LinkButton btnNext_WF;
        protected global::System.Web.UI.WebControls.LinkButton btnLast_WF;
        protected global::System.Web.UI.WebControls.Label lblFooter_WF;
        protected global::System.Web.UI.WebControls.TextBox txtCurrentPage_WF;
        protected global::System.Web.UI.WebControls.Button btnGo_WF;
        protected global::System.Web.UI.WebControls.Button btnDeleteAllWF;
        protected global::System.Web.UI.WebControls.Button btnApproveAllWF;
        protected global::Telerik.Web.UI.RadPageView RadPageView3;
        protected global::Telerik.Web.UI.RadGrid grdVirusScanningRules;
        protected global::System.Web.UI.WebControls.LinkButton btnFirst_VS;
        protected global::System.Web.UI.WebControls.LinkButton btnPrevious_VS;
        protected global::System.Web.UI.WebControls.LinkButton btnNext_VS;
        protected global::System.Web.UI.WebControls.LinkButton btnLast_VS;
        protected global::System.Web.UI.WebControls.Label lblFooter_VS;
        protected global::System.Web.UI.WebControls.TextBox txtCurrentPage_VS;
        protected global::System.Web.UI.WebControls.Button btnGo_VS;
        protected global::System.Web.UI.WebControls.Button btnDeleteAllVS;
    }
}
