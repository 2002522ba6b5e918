/*
 * Serves the settings page for the Kaspersky anti-virus engine. On the first request it checks
 * component states through the native wmlh.dll library and redirects to Unlicensed.htm when that
 * check fails; otherwise it fills the form from the "kaspersky" row of tb_AntivirusEngines and
 * from the native status strings. Save validates the hours field, refuses to write while
 * FileHelper reports live rules, stores the values through VSHelper and then calls ConfigChanged.
 * Update Now starts a native action and reloads the page data. Feedback reaches the browser only
 * as script calls queued on RadAjaxManager, which run in the order they were added.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory;
using LANDETRO.WebMonitor.Definitions;
using CheckProxySettings;
using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Its protected control fields are matched by name to the server controls of the page markup;
    /// settings are stored through VSHelper, and state and status text come from wmlh.dll.
    /// </summary>
    public class Kaspersky : SuperPage
    {
        #region Controls
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected RadScriptManager RadScriptManager1;
        protected Label lblTitle;
        protected Button btnSave;
        protected Button btnCancel;
        protected Label lblDescription;
        protected Label Label1;
        protected Label lblEngineVersion;
        protected Label Label9;
        protected Label lblLicenseStatus;
        protected Label Label11;
        protected CheckBox chkManageUpdates;
        protected Label Label12;
        protected TextBox txtHours;
        protected Label Label13;
        protected CheckBox chkNotifyAdmin;
        protected Label Label14;
        protected Label Label15;
        protected Label lblLastUpdated;
        protected Button btnUpdateNow;
        protected Label Label5;
        protected Label Label2;
        protected CheckBox chkSuspicious;
        protected CheckBox chkCorrupted;
        protected Label Label7;
        protected CheckBox chkHidden;
        protected Label Label8;
        protected RadAjaxManager RadAjaxManager;
        #endregion

        #region Imports
        /// <summary>
        /// Entry points in the native wmlh.dll; the library is loaded on first call, so a missing
        /// DLL surfaces as an exception inside the calling handler's try block.
        /// </summary>
        [DllImport("wmlh.dll")]
        unsafe public static extern int ConfigChanged(string CfgChangedFullPath);

        /// <summary>
        /// The returned status string is marshalled from a BSTR; LoadConfiguration passes it 2 and
        /// 6 and shows each result in a label unchanged.
        /// </summary>
        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        unsafe public static extern string GetVirusStatus(int AVNumber);

        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        unsafe public static extern string GetVirusUpdateStatus(int AVNumber);

        /// <summary>
        /// Its int result is logged, and any nonzero value is reported to the user as a failed
        /// update.
        /// </summary>
        [DllImport("wmlh.dll")]
        unsafe public static extern int StartAction(int ActionID);

        /// <summary>
        /// Used only by the license gate in Page_Load, where results are compared with 0 and with
        /// Components.ComponetStates values.
        /// </summary>
        [DllImport("wmlh.dll")]
        unsafe public static extern int GetState(int ComponentID);

        #endregion

        #region Event handlers
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // The gate, the data load and the client handlers run only on the first request;
                // postbacks keep the posted control values instead of reloading them.
                if (!IsPostBack)
                {
                    int virusScanState = GetState((int)ComponetIDs.VIRUS_SCAN_COMPONENT);
                    // Redirects when the web monitor component reports state 0 or the virus scan
                    // component is NOT_SET or NOT_FOUND; any other virus scan state passes.
                    if ((GetState((int)ComponetIDs.LANDETRO_WEBMONITOR) == 0) || (virusScanState == ((int)Components.ComponetStates.NOT_SET)) || (virusScanState == ((int)Components.ComponetStates.NOT_FOUND)))
                    {
                        Response.Redirect("Unlicensed.htm");
                    }
                    // populate the page with data
                    LoadConfiguration();

                    // Each edit calls the client function DisplayAB with the unsaved-settings
                    // message, so the attention banner appears as soon as a field or box changes,
                    // before any postback.
                    txtHours.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    chkManageUpdates.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkNotifyAdmin.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkSuspicious.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkCorrupted.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkHidden.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged; the page still renders with whatever was loaded
                // before the exception.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Queues a client call to DisplayWB that runs after the AJAX response; the message is
        /// JavaScript-encoded because it can carry exception text, whose quotes would otherwise
        /// break the single-quoted string.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }
        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }
        /// <summary>
        /// The success (MB) and attention (AB) helpers queue their client calls the same way as the
        /// error helpers, and the message goes directly inside the quotes.
        /// </summary>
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

        #region Event Handlers
        /// <summary>
        /// Starts native action 2 and logs its result, then reloads the form and status labels so
        /// the version and last-update text reflect the attempt.
        /// </summary>
        protected void btnUpdateNow_Click(object sender, EventArgs e)
        {
            try
            {
                int lhresult = 0;

                lhresult = StartAction(2);
                DebugHelper.LogInfo("StartAction(2) returned : " + lhresult.ToString(), "LANDETRO.WebMonitor.GUI");
                // LoadConfiguration queues HideWB first, so an error note queued below runs after
                // it and stays visible; swapping the order would hide the error at once.
                LoadConfiguration();


                if (lhresult != 0)
                {
                    ShowErrorNote("Error updating anti-virus engine!");
                }
            }
            catch (Exception ex)
            {
                // A thrown exception shows the same message as a nonzero result.
                ShowErrorNote("Error updating anti-virus engine!");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Nothing is saved unless IsFormValid passes.
        /// </summary>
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
        /// Accepts the hours field only when it parses to a positive int. For example, " 24 " trims
        /// and parses to 24 and passes, while "0", "-3", "abc" or an empty box give 0 or less and
        /// fail, because TryParse writes 0 on failure whatever hr held before.
        /// </summary>
        private bool IsFormValid()
        {
            bool bIsFormValid = true;

            try
            {
                string str_max_history_time = txtHours.Text.Trim();
                int hr = 365;
                int.TryParse(str_max_history_time, out hr);

                if (hr <= 0)
                    bIsFormValid = false;
            }
            catch (Exception ex)
            {
                // On an exception the form is still reported valid, since bIsFormValid keeps its
                // starting value of true.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return bIsFormValid;
        }

        /// <summary>
        /// Discards unsaved edits by reloading the stored values.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadConfiguration();
        }
        /// <summary>
        /// Fills the form from the stored "kaspersky" engine row and the native status strings; any
        /// failure, such as a missing key whose null value makes ToString throw, locks the form.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();
                VSHelper vsHelper = new VSHelper(DBHelper.GetConfigurationDBPath(Request), "tb_AntivirusEngines");
                Hashtable htAVEngine = vsHelper.GetAVEngineInfo("kaspersky");

                



                txtHours.Text = htAVEngine["check_hours"].ToString();
                // The flags are stored as text, so the "True" or "False" written by
                // SaveConfiguration converts back to the checkbox state here.
                chkManageUpdates.Checked = Convert.ToBoolean(htAVEngine["check_for_updates"]);
                chkNotifyAdmin.Checked = Convert.ToBoolean(htAVEngine["notify_updates_success"]);
                chkSuspicious.Checked = Convert.ToBoolean(htAVEngine["suspicious"]);
                chkCorrupted.Checked = Convert.ToBoolean(htAVEngine["corrupted"]);
                chkHidden.Checked = Convert.ToBoolean(htAVEngine["hidden"]);

                // The status labels come from wmlh.dll rather than the database, so they follow
                // the engine even without a save.
                lblEngineVersion.Text = GetVirusStatus(2);
                lblLastUpdated.Text = GetVirusUpdateStatus(2);
                lblLicenseStatus.Text = GetVirusStatus(6);
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error loading configuration! " + ex.Message);

                // Disables every input plus Save and Cancel so values that failed to load can't be
                // written back, and restyles them to look inactive.
                chkManageUpdates.Enabled = false;
                chkNotifyAdmin.Enabled = false;
                chkSuspicious.Enabled = false;
                chkCorrupted.Enabled = false;
                chkHidden.Enabled = false;
                txtHours.Enabled = false;
                btnCancel.Enabled = false;
                btnSave.Enabled = false;

                chkManageUpdates.CssClass = "checkbox checkbox_highlight";
                chkNotifyAdmin.CssClass = "checkbox checkbox_highlight";
                chkSuspicious.CssClass = "checkbox checkbox_highlight";
                chkCorrupted.CssClass = "checkbox checkbox_highlight";
                chkHidden.CssClass = "checkbox checkbox_highlight";
                txtHours.CssClass = "editbox editbox_disabled";
                btnCancel.CssClass = "button button_disabled";
                btnSave.CssClass = "button button_disabled";

                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");

            }
        }

        /// <summary>
        /// Writes the form to the "kaspersky" engine row and signals the change; IsFormValid must
        /// run first, because a non-numeric hours box would be stored here as 0.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                HideErrorNote();

                // While live rules are reported, nothing is written and the user is asked to
                // retry.
                if (FileHelper.CheckForLiveRules(Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");

                }
                else
                {
                    // Holds only the six keys this page edits, and UpdateAVEngine receives just
                    // these.
                    Hashtable htAVEngine = new Hashtable();

                    // first save the updated settings in config db
                    VSHelper vsHelper = new VSHelper(DBHelper.GetConfigurationDBPath(Request), "tb_AntivirusEngines");
                    int iHours = 0;
                    // Hours are stored as an int, so " 12 " becomes 12; the booleans below become
                    // the strings "True" or "False".
                    int.TryParse(txtHours.Text.Trim(), out iHours);
                    htAVEngine["check_hours"] = iHours;
                    htAVEngine["check_for_updates"] = chkManageUpdates.Checked.ToString();
                    htAVEngine["notify_updates_success"] = chkNotifyAdmin.Checked.ToString();
                    htAVEngine["suspicious"] = chkSuspicious.Checked.ToString();
                    htAVEngine["corrupted"] = chkCorrupted.Checked.ToString();
                    htAVEngine["hidden"] = chkHidden.Checked.ToString();
                    

                    // The row is written before ConfigChanged is called, so the change is already
                    // stored when the signal goes out.
                    vsHelper.UpdateAVEngine("kaspersky", htAVEngine);

                    // notify all proccesses that config has been updated
                    ConfigChanged("");

                    // tell user that all went alright
                    ShowSaveSuccessfulNote("Settings Saved");
                }
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

    }
}
