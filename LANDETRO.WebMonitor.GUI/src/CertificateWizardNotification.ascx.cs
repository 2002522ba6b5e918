/*
 * Second wizard step: shows the notification-page setting from the session settings object and
 * writes the checkbox back to it whenever its change is posted back.
 */
using System;
using LANDETRO.WebMonitor.DataFactory;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class CertificateWizardNotification : System.Web.UI.UserControl
    {

        private HttpsInspectionObj httpsObj;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Loaded only on first display; later postbacks keep the posted checkbox state.
                httpsObj = (HttpsInspectionObj)Session["httpssettingswizard"];

                chkShowScanningWarning.Checked = httpsObj.NotificationPageEnabled;
            }
        }

        protected void chkShowScanningWarning_CheckedChanged(object sender, EventArgs e)
        {
            httpsObj = (HttpsInspectionObj)Session["httpssettingswizard"];

            httpsObj.NotificationPageEnabled = chkShowScanningWarning.Checked;

        }
    }
}
