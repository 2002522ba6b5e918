/*
 * Drives a five-step wizard that builds HTTPS inspection settings in one HttpsInspectionObj held
 * in session under "httpssettingswizard". Page_Load puts a fresh object there. The step user
 * controls read it on first display and write checkbox changes back to it. The Next handler checks
 * the third step, which creates or imports a CA certificate into the object, and the fourth step,
 * which stores the days-after-expiration value. Any failure shows an error on that step's control
 * and cancels navigation, so the user stays on the step.
 */
using System;
using System.Linq;
using LANDETRO.WebMonitor.DataFactory;
using System.Security.Cryptography.X509Certificates;
using LandeTroCertificateManager;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class CertificateWizard : System.Web.UI.Page
    {

        /// <summary>
        /// A new page instance serves each request, so this field holds nothing between postbacks;
        /// the handlers reload it from session before using it.
        /// </summary>
        private HttpsInspectionObj httpsObj;
        
        protected void Page_Load(object sender, EventArgs e)
        {
            
            // Only the first GET with no object already in session creates one, so settings
            // entered earlier in the same session are kept. The page loads before its child
            // controls, so the step controls find the object when their own Page_Load reads it.
            if (!IsPostBack && Session["httpssettingswizard"] == null)
            {

                httpsObj = new HttpsInspectionObj();
                Session["httpssettingswizard"] = httpsObj;

            }

        }

        protected void Wizard1_FinishButtonClick(object sender, System.Web.UI.WebControls.WizardNavigationEventArgs e)
        {

        }

        protected void Wizard1_NextButtonClick(object sender, System.Web.UI.WebControls.WizardNavigationEventArgs e)
        {
            // Step indexes are zero-based: 2 is WizardStep3, which holds Step3Ctrl, and 3 is
            // WizardStep4, which holds Step4Ctrl.
            if (e.CurrentStepIndex == 2)
            {
                Step3Ctrl.HideError();

                httpsObj = (HttpsInspectionObj)Session["httpssettingswizard"];

                // Set by any validation or certificate failure below, then checked once at the end
                // to cancel the move to the next step.
                bool bError = false;

                if (Step3Ctrl.CreateNew)
                {

                    try
                    {
                        System.Web.UI.WebControls.TextBox txtNewCertName = (System.Web.UI.WebControls.TextBox)Step3Ctrl.FindControl("txtNewCertName");
                        if (!txtNewCertName.Text.Trim().Equals(""))
                        {
                            Telerik.Web.UI.RadDatePicker dtCertExpiration = (Telerik.Web.UI.RadDatePicker)Step3Ctrl.FindControl("dtCertExpiration");
                            // If no date is picked, Value throws and the catch below reports a
                            // generation error.
                            DateTime CertExpirationDate = dtCertExpiration.SelectedDate.Value;

                            // The expiration must be later than the current moment, so a past date
                            // takes the error branch; the step control's default of two years
                            // ahead passes.
                            if (CertExpirationDate > DateTime.Now)
                            {
                                //We create the certificate with today-1 as a start date to avoid .net time issues
                                httpsObj.Certificate = LandeTroCertificateManager.CertificateManager.CreateCACertificate("CN=\"" + txtNewCertName.Text.Trim() + "\""
                                                , DateTime.Now.AddDays(-1), CertExpirationDate);
                            }
                            else
                            {
                                bError = true;
                                Step3Ctrl.ShowError("Error: The expiration date of the certificate cannot be today or earlier!");
                            }
                        }
                        else
                        {
                            Step3Ctrl.ShowError("Error: The certificate name cannot be left empty!");
                            bError = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        bError = true;
                        LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                        Step3Ctrl.ShowError("An Error has occured during the generation of the certificate.");
                    }

                }
                else
                {

                    // In import mode the first uploaded file is taken as the certificate, and any
                    // further files are ignored.
                    Telerik.Web.UI.RadUpload radUploadCert = (Telerik.Web.UI.RadUpload)Step3Ctrl.FindControl("radUploadCert");

                    if (radUploadCert.UploadedFiles.Count > 0)
                    {
                        try
                        {
                            System.Web.UI.WebControls.TextBox txtCertPassword = (System.Web.UI.WebControls.TextBox)Step3Ctrl.FindControl("txtCertPassword");

                            //save the uploaded file first somewhere on the hdd
                            string certPath = Guid.NewGuid().ToString("N") + System.IO.Path.GetExtension(radUploadCert.UploadedFiles[0].FileName);
                            // A unique name keeps only the client file's extension, so the upload
                            // replaces no stored file in the data root.
                            certPath = DBHelper.GetDBRootPath(Request) + certPath;

                            // The certificate manager imports from a path, so the upload is
                            // written to disk first and deleted after a successful import.
                            radUploadCert.UploadedFiles[0].SaveAs(certPath);

                            // A blank password field leaves this null, so the import is called
                            // with no password rather than an empty one. Otherwise the trimmed
                            // text is copied into a SecureString one character at a time.
                            System.Security.SecureString certPassword = null;
                            if (!txtCertPassword.Text.Trim().Equals(""))
                            {
                                certPassword = new System.Security.SecureString();
                                foreach (char ch in txtCertPassword.Text.Trim())
                                {
                                    certPassword.AppendChar(ch);
                                }
                            }
                            httpsObj.Certificate = LandeTroCertificateManager.CertificateManager.ImportCACertificate(certPath, certPassword);

                            //erase the certificate pfx file from the drive
                            System.IO.File.Delete(certPath);
                        }
                        catch (Exception ex)
                        {
                            bError = true;
                            Step3Ctrl.ShowError("An Error has occured during the importing of the certificate. If certificate requires a password, ensure that it was entered correctly.");
                            LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                        }
                    }
                    else
                    {
                        bError = true;
                        Step3Ctrl.ShowError("A certificate file must be specified in order to perform import.");
                    }
                }

                if (bError)
                {
                    // Cancelling keeps the wizard on the current step, so the error just shown
                    // stays visible.
                    e.Cancel = true;
                }
            }
            else if (e.CurrentStepIndex == 3)
            {
                Step4Ctrl.HideError();

                System.Web.UI.WebControls.CheckBox chkBlockedExpired = (System.Web.UI.WebControls.CheckBox)Step4Ctrl.FindControl("chkBlockedExpired");
                // The days value is read and checked only when expired certificates are blocked;
                // otherwise the box's content is not saved here.
                if (chkBlockedExpired.Checked == true)
                {
                    System.Web.UI.WebControls.TextBox txtCertExpDays = (System.Web.UI.WebControls.TextBox)Step4Ctrl.FindControl("txtCertExpDays");

                    String sCertExpDays = txtCertExpDays.Text;
                    UInt32 nDaysAfterExpiration = 0;
                    // UInt32 parsing rejects negatives such as "-1", blanks and non-numeric text,
                    // which all take the error branch.
                    if (UInt32.TryParse(sCertExpDays, out nDaysAfterExpiration))
                    {
                        httpsObj = (HttpsInspectionObj)Session["httpssettingswizard"];
                        httpsObj.DaysAfterExpiration = Convert.ToInt32(nDaysAfterExpiration);
                    }
                    else
                    {
                        Step4Ctrl.ShowError("Error: The number of days after expiration that a certificate will still be accepted is invalid!");
                        e.Cancel = true;
                    }

                }

            }

        }

        protected void Wizard1_PreviousButtonClick(object sender, System.Web.UI.WebControls.WizardNavigationEventArgs e)
        {

        }
    }
}
