namespace LANDETRO.WebMonitor.GUI
{
    public partial class CertificateWizardCreateImport
    {
        protected Telerik.Web.UI.RadAjaxManagerProxy RadAjaxManagerProxy1;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label3;
        protected System.Web.UI.WebControls.RadioButton rdbtnCreateCert;
        protected System.Web.UI.WebControls.Label Label28;
        protected System.Web.UI.WebControls.TextBox txtNewCertName;
        protected System.Web.UI.WebControls.Label Label29;
        protected Telerik.Web.UI.RadDatePicker dtCertExpiration;
        protected System.Web.UI.WebControls.RadioButton rdbtnImportCert;
        protected System.Web.UI.WebControls.Label Label36;
        protected Telerik.Web.UI.RadUpload radUploadCert;
        protected System.Web.UI.WebControls.Label Label40;
        protected System.Web.UI.WebControls.TextBox txtCertPassword;
        protected System.Web.UI.WebControls.CustomValidator Customvalidator1;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.Label lblError;
        protected Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
        protected System.Web.UI.WebControls.HiddenField hfCreateNewCert;
        protected System.Web.UI.WebControls.HiddenField hExpirationDate;
    }
}
