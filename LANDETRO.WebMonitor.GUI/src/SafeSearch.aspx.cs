/*
 * Shows and saves a single on/off safe-search setting through SafeSearchHelper for the current
 * request. The checkbox is filled from the stored status on first load and on Cancel. Save writes
 * Enabled or Disabled, calls the native ConfigChanged with an empty string, and queues a browser
 * script that shows a note. Any exception while reading or saving shows a warning and hides the
 * checkbox.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using LANDETRO.WebMonitor.GUI.Helpers;
using System.Runtime.InteropServices;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class SafeSearch : SuperPage
    {
        [DllImport("wmlh.dll", EntryPoint = "ConfigChanged")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        protected void Page_Load(object sender, EventArgs e)
        {
            // Skipped on callbacks and postbacks so that the user's checkbox state lasts until
            // btnSave_Click reads it.
            if (!IsCallback && !IsPostBack)
                UpdateCheckbox();
        }

        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                //save the control value of chkEnable
                if (safeSearchEnabled.Checked)
                    SafeSearchHelper.SetStatus(Request, SafeSearchStatus.Enabled);
                else
                    SafeSearchHelper.SetStatus(Request, SafeSearchStatus.Disabled);

                // Runs only after SetStatus succeeded, since an exception skips straight to the
                // catch.
                ConfigChanged("");

                // show note
                string message = "Settings Saved";
                RadAjaxManager.ResponseScripts.Add("DisplayMB('" + message + "');");
            }
            catch
            {
                SetError("An error occured while attempting to save configuration");
            }
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            UpdateCheckbox();
        }

        private void UpdateCheckbox()
        {
            try
            {
                // Any status other than Disabled checks the box.
                if (SafeSearchHelper.GetStatus(Request) == SafeSearchStatus.Disabled)
                    safeSearchEnabled.Checked = false;
                else
                    safeSearchEnabled.Checked = true;
            }
            catch
            {
                SetError("An error occured while attempting to read configuration");
            }
        }

        private void SetError(string message)
        {
            // The message goes into the script literal as is, so callers pass fixed text without
            // quotes.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + message + "');");
            safeSearchEnabled.Visible = false;
        }
    }
}
