namespace LANDETRO.WebMonitor.GUI
{
    public partial class CertificateWizardChecks
    {
        protected Telerik.Web.UI.RadAjaxPanel RadAjaxPanel1;
        protected System.Web.UI.WebControls.Label Label11;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.CheckBox chkBlockUnvalidated;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.CheckBox chkBlockedExpired;
        protected System.Web.UI.WebControls.Label lblCertExpDaysDesc;
        protected System.Web.UI.WebControls.TextBox txtCertExpDays;
        protected System.Web.UI.WebControls.Label lblCertExpDays;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.CheckBox chkRevocationCheck;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.Label Label6;
        protected System.Web.UI.WebControls.Label Label7;
        protected System.Web.UI.WebControls.Label lblError;
    }
}
