/*
 * Third wizard step: lets the user either create a new CA certificate or import one from an
 * uploaded file, and enables only the inputs of the chosen mode. The choice is kept in a hidden
 * field, so the wizard page can read it through CreateNew on the postback that validates the step.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using LANDETRO.WebMonitor.DataFactory;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class CertificateWizardCreateImport : System.Web.UI.UserControl
    {

        private HttpsInspectionObj httpsObj;
        
        public bool CreateNew
        {
            // Parses the text written by the setter, "True" or "False"; Page_Load sets it on first
            // display.
            get { return Convert.ToBoolean(hfCreateNewCert.Value); }
            set { hfCreateNewCert.Value = value.ToString(); }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                HideError();

                httpsObj = (HttpsInspectionObj)Session["httpssettingswizard"];

                CreateNew = true;
                rdbtnCreateCert.Checked = true;
                // Defaults to create mode with an expiry two years from now.
                dtCertExpiration.SelectedDate = DateTime.Now.AddYears(2);

                //enable controls related to the creation of a certificate
                txtNewCertName.Enabled = true;
                dtCertExpiration.Enabled = true;

                //make sure that controls related to import of a certificate are disabled
                txtCertPassword.Enabled = false;
                radUploadCert.Enabled = false;

            }
        }

        protected void rdbtnCreateCert_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio handlers act only for the button that became checked, since the button
            // being cleared can also raise CheckedChanged.
            if (rdbtnCreateCert.Checked)
            {
                CreateNew = true;

                txtNewCertName.Enabled = true;
                dtCertExpiration.Enabled = true;
                txtCertPassword.Enabled = false;
                radUploadCert.Enabled = false;
            }
        }

        protected void rdbtnImportCert_CheckedChanged(object sender, EventArgs e)
        {
            if (rdbtnImportCert.Checked)
            {
                CreateNew = false;

                txtNewCertName.Enabled = false;
                dtCertExpiration.Enabled = false;
                txtCertPassword.Enabled = true;
                radUploadCert.Enabled = true;
            }
        }

        public void ShowError(String msg)
        {
            lblError.Text = msg;
            lblError.Visible = true;
        }

        public void HideError()
        {
            lblError.Visible = false;
        }
    }
}
