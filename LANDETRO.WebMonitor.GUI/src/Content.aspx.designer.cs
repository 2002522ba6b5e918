namespace LANDETRO.WebMonitor.GUI
{
    public partial class Content
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;

        protected global::Telerik.Web.UI.RadTreeView tvwMain;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.Image Image1;

        protected global::System.Web.UI.WebControls.Label lblPara1;

        protected global::System.Web.UI.HtmlControls.HtmlTableRow lblPara15Row;

        protected global::System.Web.UI.WebControls.Label lblPara15;

        protected global::System.Web.UI.HtmlControls.HtmlTableRow labelPara2Row;

        protected global::System.Web.UI.WebControls.Label lblPara2;

        protected global::System.Web.UI.WebControls.Label lblPara3;

        protected global::System.Web.UI.WebControls.Label lblEvalPeriod;

        protected global::System.Web.UI.WebControls.ImageButton btnExtendEval;

        protected global::System.Web.UI.WebControls.ImageButton btnBuyNow;
    }
}
