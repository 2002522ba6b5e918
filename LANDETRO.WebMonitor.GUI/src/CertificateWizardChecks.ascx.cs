/*
 * Fourth wizard step: shows the certificate checks from the session settings object and writes
 * each checkbox change straight back to it. The days-after-expiration box is enabled only while
 * expired certificates are blocked. Its value is checked and saved by the wizard page's Next
 * handler, which also calls ShowError and HideError here.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class CertificateWizardChecks : System.Web.UI.UserControl
    {
        private HttpsInspectionObj httpsObj;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            // Controls are filled from session only on first display; on later postbacks they keep
            // their posted values.
            if (!IsPostBack)
            {
                HideError();
                
                httpsObj = (HttpsInspectionObj)Session["httpssettingswizard"];

                chkBlockedExpired.Checked = httpsObj.Expired;
                chkBlockUnvalidated.Checked = httpsObj.NonValidated;
                chkRevocationCheck.Checked = httpsObj.RevocationCheck;

                // The days box is filled even when disabled, so enabling it later shows the stored
                // value.
                txtCertExpDays.Text = httpsObj.DaysAfterExpiration.ToString();

                if (chkBlockedExpired.Checked)
                {
                    lblCertExpDaysDesc.Enabled = true;
                    lblCertExpDays.Enabled = true;
                    txtCertExpDays.Enabled = true;
                }
                else
                {
                    lblCertExpDaysDesc.Enabled = false;
                    lblCertExpDays.Enabled = false;
                    txtCertExpDays.Enabled = false;
                }

            }
        }

        protected void chkRevocationCheck_CheckedChanged(object sender, EventArgs e)
        {
            // Each handler rereads the session object because the field is empty on a new request.
            httpsObj = (HttpsInspectionObj)Session["httpssettingswizard"];

            httpsObj.RevocationCheck = chkRevocationCheck.Checked;
        }

        protected void chkBlockUnvalidated_CheckedChanged(object sender, EventArgs e)
        {
            httpsObj = (HttpsInspectionObj)Session["httpssettingswizard"];

            httpsObj.NonValidated = chkBlockUnvalidated.Checked;
        }

        protected void chkBlockedExpired_CheckedChanged(object sender, EventArgs e)
        {
            httpsObj = (HttpsInspectionObj)Session["httpssettingswizard"];

            httpsObj.Expired = chkBlockedExpired.Checked;

            // Applies the same enable rule as Page_Load each time the box is toggled.
            if (chkBlockedExpired.Checked)
            {
                lblCertExpDaysDesc.Enabled = true;
                lblCertExpDays.Enabled = true;
                txtCertExpDays.Enabled = true;
            }
            else
            {
                lblCertExpDaysDesc.Enabled = false;
                lblCertExpDays.Enabled = false;
                txtCertExpDays.Enabled = false;
            }
        }

        /// <summary>
        /// Called by the wizard page when this step fails its checks.
        /// </summary>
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
