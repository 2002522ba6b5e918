/*
 * Edits the instant-messaging disclaimer settings: an on/off flag kept under IMDisclaimerEnabled
 * and the text kept under IMDisclaimerText, both read and written through ConfigSettings under
 * "Config" in the configuration database. The first request applies the same license gate as the
 * other settings pages and then loads the values. Save writes both options and calls ConfigChanged
 * in wmlh.dll, and Cancel reloads the stored values. Results and errors appear through client
 * script calls queued on RadAjaxManager.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Security.Policy;

using Microsoft.Win32;

using Telerik.Web.UI;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Definitions;

namespace LANDETRO.WebMonitor.GUI
{
    public class imConfiguration : LANDETRO.WebMonitor.GUI.SuperPage
    {
        #region Controls
        protected HtmlForm form1;
        protected RadScriptManager RadScriptManager1;
        protected Label lblTitle;
        protected Button btnSave;
        protected Button btnCancel;
        protected Label lblDescription;
        protected Label Label12;
        protected CheckBox chkbxDisclaimers;
        protected Label Label2;
        protected TextBox txtDisclaimer;
        protected RadAjaxManager RadAjaxManager;
        #endregion

        #region Imports
        /// <summary>
        /// ConfigChanged is called after each save and after any load that reports a value was set;
        /// its int result is only logged.
        /// </summary>
        [DllImport("wmlh.dll")]
        unsafe public static extern int ConfigChanged(string CfgChangedFullPath);

        [DllImport("wmlh.dll")]
        unsafe public static extern int GetState(int ComponentID);
        #endregion

        #region Event handlers
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                // Redirects to Unlicensed.htm when the web monitor state is 0 or the virus scan
                // component is NOT_SET or NOT_FOUND; this runs only on the first request, not on
                // postbacks.
                int componentState = GetState((int)ComponetIDs.VIRUS_SCAN_COMPONENT);
                if ((GetState((int)ComponetIDs.LANDETRO_WEBMONITOR) == 0) || (componentState == ((int)Components.ComponetStates.NOT_SET)) || (componentState == ((int)Components.ComponetStates.NOT_FOUND)))
                {
                    Response.Redirect("Unlicensed.htm");
                }
                
                
                // Editing the text or toggling the box shows the unsaved-settings attention banner
                // on the client.
                txtDisclaimer.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                chkbxDisclaimers.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");

                // populate the page with data
                LoadConfiguration();
            }
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Loads both options into the form; one ConfigSettings object is pointed at the second
        /// option by changing OptionName, so the order of calls on it matters.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();

                bool valueWasSet = false;

                ConfigSettings cso = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "IMDisclaimerEnabled");
                // The flag comes back as a bool, and the valueWasSet out value decides whether
                // ConfigChanged is called below.
                chkbxDisclaimers.Checked = cso.CheckOptionEnabled(false, out valueWasSet);

                cso.OptionName = "IMDisclaimerText";
                // GetOptionValue is given a built-in disclaimer text, a separator line followed by
                // the monitoring notice, as its argument.
                string imDisclaimer = cso.GetOptionValue("____\r\nThis messaging is monitored by LANDETRO Webmonitor. Any disclosure is prohibited.");    

                txtDisclaimer.Text = imDisclaimer;

                // When valueWasSet is false, the load signals nothing.
                if (valueWasSet)
                {
                    int lhResult = ConfigChanged("");
                    DebugHelper.LogInfo("SaveConfiguration() - ConfigChanged returned: " + lhResult.ToString(), "LANDETRO.WebMonitor.GUI");
                }
            }
            catch (Exception ex)
            {
                // The exception text goes to the error banner, encoded by ShowErrorNote.
                ShowErrorNote("Error loading configuration! " + ex.Message);

                // disable save, cancel buttons so user wont be able to save the invalid values
                btnSave.CssClass = "button button_disabled";
                btnCancel.CssClass = "button button_disabled";
                
                // disable text box that contains the disclaimer text
                txtDisclaimer.CssClass = "editbox editbox_disabled";

                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// These helpers queue client calls on RadAjaxManager that run after the AJAX response;
        /// only ShowErrorNote JavaScript-encodes its message, since that message carries exception
        /// text.
        /// </summary>
        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }
        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }
        private void ShowErrorNote(string p_sErrorMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }
        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// The save handler runs no validation, so the disclaimer text is stored exactly as typed.
        /// </summary>
        protected void btnApply_Click(object sender, EventArgs e)
        {
            SaveConfiguration();
        }
        /// <summary>
        /// Discards edits by reloading the stored options.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadConfiguration();
        }
        /// <summary>
        /// Stores the flag as the text "Enabled" or "Disabled" (a checked box writes "Enabled") and
        /// then the disclaimer text, both through one ConfigSettings object retargeted by
        /// OptionName. It then calls ConfigChanged, so the change is signalled after both writes.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                string strIMEnabled = string.Empty;
                if (chkbxDisclaimers.Checked)
                {
                    strIMEnabled = "Enabled";
                }
                else
                {
                    strIMEnabled = "Disabled";
                }
                ConfigSettings cso = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "IMDisclaimerEnabled");
                cso.UpdateOptionValue(strIMEnabled);

                cso.OptionName = "IMDisclaimerText";
                cso.UpdateOptionValue(txtDisclaimer.Text);

                int lhresult = ConfigChanged("");
                DebugHelper.LogInfo("SaveConfiguration() - ConfigChanged returned: " + lhresult.ToString(), "LANDETRO.WebMonitor.GUI");

                ShowSaveSuccessfulNote("Settings Saved");
            }
            catch (Exception ex)
            {
                // A failure in either write or in ConfigChanged skips the success note, and a flag
                // already written before the failure stays stored.
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion
    }
}
