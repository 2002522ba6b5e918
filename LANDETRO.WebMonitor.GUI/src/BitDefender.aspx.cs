/*
 * Shows and saves the Bitdefender anti-virus settings by combining a configuration-database row
 * with live engine status read from the native wmlh.dll. On first load it checks the engine and
 * license state, then fills the form through LoadConfiguration. Save validates the days field,
 * writes the row and tells the native side the configuration changed. Update Now and Cancel both
 * end in LoadConfiguration so the form and status labels are refreshed. Every outcome is reported
 * by queuing client-script calls on RadAjaxManager, which run in the browser in the order they
 * were added.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;
using System.Collections;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class BitDefender : SuperPage
    {
        #region -- DLL Imports ---

        /// <summary>
        /// Native entry points; functions marked with the BStr return attribute get their text back
        /// as a COM BSTR, which the marshaller turns into a .NET string.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetVirusStatus(int AVNumber);

        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetVirusUpdateStatus(int AVNumber);

        [DllImport("wmlh.dll")]
        public static extern int StartAction(int ActionID);

        [DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);

        #endregion

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Runs only on the first request, so on postbacks the values the user typed are
                // kept rather than overwritten from the database.
                if (!IsPostBack)
                {
                    int nLicenseState = GetState(3);
                    int nAntiVirusState = GetState(2);
                    //if BD is not available, or if license is invalid or if it's expired, go to Unlicensed page
                    if ((nAntiVirusState == 0) || (nLicenseState == 3) || (nLicenseState == 4))
                    {
                        // Response.Redirect ends the response here, so the form is loaded only
                        // when these state checks pass.
                        Response.Redirect("Unlicensed.htm");
                    }
                    LoadConfiguration();
                    // These browser handlers show the unsaved-settings note as soon as a field is
                    // edited, before any postback.
                    txtHours.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    chkManageUpdates.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkNotifyAdmin.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        #region --- Control Fx ---
        /// <summary>
        /// JavaScriptStringEncode escapes quotes and line breaks, so exception text passed in from
        /// the catch blocks stays inside the quoted argument.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            // The message is encoded for the quoted script call it is spliced into.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }

        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        private void ShowAttentionNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }
        #endregion

        protected void btnUpdateNow_Click(object sender, EventArgs e)
        {
            try
            {
                int nResult = StartAction(1);
                DebugHelper.LogInfo("StartAction(1) returned : " + nResult.ToString(), "LANDETRO.WebMonitor.GUI");
                // The reload comes before the error note because LoadConfiguration queues HideWB
                // first; queued in this order, the client hides the old note and then shows the
                // new one. It also refreshes the version and last-updated labels after the update
                // attempt.
                LoadConfiguration();
                if (nResult != 0)
                {
                   ShowErrorNote("Error updating anti-virus engine!");
                }
            }
            catch (Exception exc)
            {
                ShowErrorNote("Error updating anti-virus engine!");
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            if (IsFormValid())
            {
                SaveConfiguration();
            }
            else
            {
                ShowErrorNote("This page has illegal values!");
            }
        }
        /// <summary>
        /// Performs simple validation on the Bitdefender page for Workarounds.
        /// </summary>
        /// <returns>True if the form can be saved, false otherwise.</returns>
        private bool IsFormValid()
        {
            bool isValid = true;
            try
            {
                string strHours = txtHours.Text.Trim();
                int nHours = 365; // default value 365 days
                // TryParse writes 0 to nHours whenever parsing fails, so the starting value of 365
                // never survives: "abc" or an empty box gives 0 and the form is invalid, while
                // "30" passes.
                Int32.TryParse(strHours, out nHours);               
                if (nHours <= 0) //# of days to keep messages must be greater than zero
                {
                    isValid = false;
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
            return isValid;
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            //Reset to current values
            LoadConfiguration();
        }

        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();

                VSHelper vsHelper = new VSHelper(DBHelper.GetConfigurationDBPath(Request), "tb_AntivirusEngines");
                Hashtable avEngineInfo = vsHelper.GetAVEngineInfo("bitdefender");

                // The indexer returns null for a key that is not present, so ToString throws and
                // the catch below handles it.
                txtHours.Text = avEngineInfo["check_hours"].ToString();
                // Save stores these flags as "True" or "False" strings, which Convert.ToBoolean
                // reads back here.
                chkManageUpdates.Checked = Convert.ToBoolean(avEngineInfo["check_for_updates"]);
                chkNotifyAdmin.Checked = Convert.ToBoolean(avEngineInfo["notify_updates_success"]);
                lblEngineVersion.Text = GetVirusStatus(1);
                lblLastUpdated.Text = GetVirusUpdateStatus(1);
                lblLicenseStatus.Text = GetVirusStatus(5);
            }
            catch (Exception exc)
            {
                ShowErrorNote("Error loading configuration! " + exc.Message);
                // When loading fails, all inputs and both buttons are disabled and restyled, so a
                // form that may be only partly filled cannot be saved.
                chkManageUpdates.Enabled = false;
                chkNotifyAdmin.Enabled = false;
                txtHours.Enabled = false;
                btnCancel.Enabled = false;
                btnSave.Enabled = false;
                chkManageUpdates.CssClass = "checkbox checkbox_highlight";
                chkNotifyAdmin.CssClass = "checkbox checkbox_highlight";
                txtHours.CssClass = "editbox editbox_disabled";
                btnCancel.CssClass = "button button_disabled";
                btnSave.CssClass = "button button_disabled";
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void SaveConfiguration()
        {
            try
            {
                HideErrorNote();
                // A true result means the configuration is locked; the method returns before
                // anything is written.
                if (FileHelper.CheckForLiveRules(Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                    return;
                }

                Hashtable AVEngine = new Hashtable();
                VSHelper vsHelper = new VSHelper(DBHelper.GetConfigurationDBPath(Request), "tb_AntivirusEngines");
                int nCheckHours = 0;
                // Validation has already rejected anything that parses to zero or less, so
                // normally a positive value is stored here.
                Int32.TryParse(txtHours.Text.Trim(), out nCheckHours); // nCheckHours will be set to 0 if parsing of text input fails.

                AVEngine["check_hours"] = nCheckHours; // Set Hours(i.e. actually # of days) value to check for updates
                AVEngine["check_for_updates"] = chkManageUpdates.Checked.ToString();
                AVEngine["notify_updates_success"] = chkNotifyAdmin.Checked.ToString();
                // These three keys are always written as empty strings; this page has no controls
                // for them.
                AVEngine["suspicious"] = "";
                AVEngine["corrupted"] = "";
                AVEngine["hidden"] = "";

                vsHelper.UpdateAVEngine("bitdefender", AVEngine);

                // Called only after UpdateAVEngine succeeds, so the native side is told about the
                // change only after the new row is written.
                ConfigChanged("");

                ShowSaveSuccessfulNote("Settings Saved");

            }
            catch (Exception exc)
            {
                ShowErrorNote("Error updating configuration! " + exc.Message);
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

    }
}
