namespace LANDETRO.WebMonitor.GUI
{
    public partial class VersionInformation
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.WebControls.Image imgMain;

        protected global::System.Web.UI.WebControls.Label lblMain;

        protected global::System.Web.UI.WebControls.Label lblDescription;

        protected global::System.Web.UI.WebControls.Label Label1;

        protected global::System.Web.UI.WebControls.Label lblProductName;

        protected global::System.Web.UI.WebControls.Label Label3;

        protected global::System.Web.UI.WebControls.Label lblVersionNumber;

        protected global::System.Web.UI.WebControls.Label Label6;

        protected global::System.Web.UI.WebControls.Label lblBuild;

        protected global::System.Web.UI.WebControls.Button btnCkeckNewBuild;
    }
}
