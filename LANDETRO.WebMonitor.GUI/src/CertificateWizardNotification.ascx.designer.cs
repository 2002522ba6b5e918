namespace LANDETRO.WebMonitor.GUI
{
    public partial class CertificateWizardNotification
    {
        protected Telerik.Web.UI.RadAjaxPanel RadAjaxPanel1;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.CheckBox chkShowScanningWarning;
    }
}
