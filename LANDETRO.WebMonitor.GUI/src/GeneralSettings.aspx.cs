/*
 * Code-behind for the general settings page. On first load it fills the language list, reads each
 * option from the configuration database into the form, and wires change events that show an
 * unsaved-settings banner. Save validates the form, writes every option back through one
 * ConfigSettings instance, switches the download window language, then notifies the proxy and
 * refreshes the plugin configuration. Cancel reloads the stored values, and all feedback reaches
 * the user as client script queued on RadAjaxManager.
 */
using System;
using System.Runtime.InteropServices;
using System.Web.UI.WebControls;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.GUI.Helpers;
using LANDETRO.WebMonitor.Common;

[assembly: System.Reflection.AssemblyVersionAttribute("20110.511.0.1")]

namespace LANDETRO.WebMonitor.GUI
{
    public partial class GeneralSettings : SuperPage
    {
        /// <summary>
        /// Notify proxy service a change has been done
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Controls keep their values in view state across postbacks, so the list and the
                // stored values are loaded only on the first request.
                if (!IsPostBack)
                {
                    // Must run before LoadConfiguration, which selects the stored language by
                    // value and needs the items to exist.
                    AddLanguageValues();

                    LoadConfiguration();

                    // Any edit in these fields shows the attention banner on the client until the
                    // page is saved or reloaded.
                    cmbDownloadWindowLanguage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtDataRetention.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtDownloadCache.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtResultsPerPage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtProxyArray.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtTTL.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");


                    txtDataRetention.Attributes.Add("style", "text-align:right;");
                    txtResultsPerPage.Attributes.Add("style", "text-align:right;");
                    txtDownloadCache.Attributes.Add("style", "text-align:right;");
                    txtTTL.Attributes.Add("style", "text-align:right;");

                    // The restart note names the service the download window language depends on:
                    // the LANDETRO Proxy service when the version is "net", otherwise the
                    // Microsoft Firewall service.
                    if(NagWareHelper.GetWMonVersion().Equals("net"))
                        lblProxyLangNote.Text = "NOTE: In order for the language change to take effect, the LANDETRO Proxy service must be restarted.";
                    else
                        lblProxyLangNote.Text = "NOTE: In order for the language change to take effect, the Microsoft Firewall service must be restarted.";
                }

                //if we are running as a proxy plugin then the proxy array settings are not required
                if (System.IO.File.Exists(Request.PhysicalApplicationPath.TrimEnd('\\') + "\\ProxySettings.aspx"))
                {
                    // This check also runs on postbacks, so each response queues the script that
                    // hides the proxy array fieldset again.
                    RadAjaxManager.ResponseScripts.Add("document.getElementById('fsproxyarray').style.display = 'none'");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_GUI);
            }
        }

        private void AddLanguageValues()
        {
            // Each item shows a display name but holds a value string, and the value is what gets
            // saved to Download_Status_Window_Language.
            ListItem newItem = new ListItem("English", "English");
            cmbDownloadWindowLanguage.Items.Add(newItem);

            newItem = new ListItem("Chinese (simplified)", "Simplified Chinese");
            cmbDownloadWindowLanguage.Items.Add(newItem);

            newItem = new ListItem("Chinese (traditional)", "Traditional Chinese");
            cmbDownloadWindowLanguage.Items.Add(newItem);

            newItem = new ListItem("French", "French");
            cmbDownloadWindowLanguage.Items.Add(newItem);

            newItem = new ListItem("German", "German");
            cmbDownloadWindowLanguage.Items.Add(newItem);

            newItem = new ListItem("Italian", "Italian");
            cmbDownloadWindowLanguage.Items.Add(newItem);

            newItem = new ListItem("Russian", "Russian");
            cmbDownloadWindowLanguage.Items.Add(newItem);

            newItem = new ListItem("Spanish", "Spanish");
            cmbDownloadWindowLanguage.Items.Add(newItem);

            // English stays selected as the default until LoadConfiguration applies the stored
            // value.
            cmbDownloadWindowLanguage.SelectedIndex = 0;
        }

        private void ShowErrorNote(String p_sErrorMessage)
        {
            // The message is escaped with JavaScriptStringEncode so that quotes or line breaks in
            // exception text cannot break the single-quoted script call.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + System.Web.HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "')");
        }

        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        private void ShowSaveSuccessfulNote(String p_sMessage)
        {
            // Queues the script that shows the success banner in the Ajax response.
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "')");
        }

        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        private void ShowAttentionNote(String p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }

        /// <summary>
        /// Nothing is saved unless every field passes IsFormValid; otherwise only the error banner
        /// is shown.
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
        /// Checks every field and returns false if any is out of range; it sets a flag instead of
        /// returning early, so all checks run.
        /// </summary>
        private bool IsFormValid()
        {
            bool isFormvalid = true;

            try
            {
                //validation the Results Per Page
                string resultPerPage = txtResultsPerPage.Text.Trim();
                // The starting value is not a fallback, because TryParse sets it to 0 on failure;
                // for example, "abc" gives 0, which is below 100 and fails the 100 to 2000 range.
                int resultsIntPerPage = 500;
                Int32.TryParse(resultPerPage, out resultsIntPerPage);

                if ((resultsIntPerPage < 100) || (resultsIntPerPage > 2000))
                {
                    isFormvalid = false;
                }


                //validation for the data retention period value
                string dataRetention = txtDataRetention.Text.Trim();
                int dataRetentionInt = 365;
                // An unparsable entry also becomes 0 here, so retention must be a whole number of
                // at least 1 day.
                Int32.TryParse(dataRetention, out dataRetentionInt);

                if (dataRetentionInt <= 0)
                {
                    isFormvalid = false;
                }

                //validation for the download cache value
                string downloadCache = txtDownloadCache.Text.Trim();
                int downloadCacheInt = 27;
                bool tryParseDC = Int32.TryParse(downloadCache, out downloadCacheInt);

                // Zero cache hours is accepted, but negative values and non-numeric text are not.
                if ((downloadCacheInt < 0) || (!tryParseDC))
                {
                    isFormvalid = false;
                }

                //validation for the temp whitelist ttl value
                string ttl = txtTTL.Text.Trim();
                int ttlInt = 52;
                bool tryParseTL = Int32.TryParse(ttl, out ttlInt);

                // The TTL must parse and be at least 1.
                if ((ttlInt <= 0) || (!tryParseTL))
                {
                    isFormvalid = false;
                }

                //validation proxy array
                if (txtProxyArray.Text.Trim().Length > 0)
                {
                    string[] vals = txtProxyArray.Text.Split(';');
                    long IP = 0;
                    for (int i = 0; i < vals.Length; i++)
                    {
                        bool res1 = Int64.TryParse(vals[i].Replace(".", ""), out IP);
                        if (!res1)
                        {
                            isFormvalid = false;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception is logged, and the result then reflects only the checks that ran
                // before it.
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_GUI);
            }

            return isFormvalid;
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Discards unsaved edits by reloading every field from the database.
            LoadConfiguration();
        }

        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();

                // One ConfigSettings is created for Proxy_Array and then pointed at each later
                // option by changing OptionName; the argument to GetOptionValue is the value used
                // when the option is not stored.
                ConfigSettings Conf = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "Proxy_Array");

                txtProxyArray.Text = Conf.GetOptionValue("");

                Conf.OptionName = "General_Temp_Whitelist_Hours";
                txtTTL.Text = Conf.GetOptionValue("52");

                Conf.OptionName = "General_Download_Cache_Hours";
                txtDownloadCache.Text = Conf.GetOptionValue("27");

                Conf.OptionName = "General_Data_Retention_Days";
                txtDataRetention.Text = Conf.GetOptionValue("365");

                Conf.OptionName = "Download_Status_Window_Language";
                // Setting SelectedValue needs a matching item added by AddLanguageValues.
                cmbDownloadWindowLanguage.SelectedValue = Conf.GetOptionValue("English");

                Conf.OptionName = "Stats_Results_Per_Page";
                txtResultsPerPage.Text = Conf.GetOptionValue("500");
            }
            catch (Exception ex)
            {
                // When loading fails, the inputs and buttons are disabled and greyed out so that
                // empty or partial values cannot be saved.
                ShowErrorNote("Error loading configuration! " + ex.Message);

                txtTTL.Enabled = false;
                txtDownloadCache.Enabled = false;
                txtDataRetention.Enabled = false;
                txtResultsPerPage.Enabled = false;

                btnCancel.Enabled = false;
                btnSave.Enabled = false;

                cmbDownloadWindowLanguage.Enabled = false;

                txtDataRetention.CssClass = "editbox editbox_disabled";
                txtResultsPerPage.CssClass = "editbox editbox_disabled";
                txtDownloadCache.CssClass = "editbox editbox_disabled";
                txtTTL.CssClass = "editbox editbox_disabled";
                txtProxyArray.CssClass = "editbox editbox_disabled";

                btnCancel.CssClass = "button button_disabled";
                btnSave.CssClass = "button button_disabled";

                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_GUI);
            }
        }

        private void SaveConfiguration()
        {
            try
            {
                HideErrorNote();

                // While live rules are in use, the configuration is treated as locked and nothing
                // is written.
                if (FileHelper.CheckForLiveRules(Request))
                {
                    ShowErrorNote(Constants.LOCKERROR);
                    return;
                }

                // IsFormValid has just accepted these four fields, so each parse succeeds with the
                // entered number.
                int downloadCache = 0;
                Int32.TryParse(txtDownloadCache.Text.Trim(), out downloadCache);

                int retentionPeriod = 0;
                Int32.TryParse(txtDataRetention.Text.Trim(), out retentionPeriod);

                int resultsPerPage = 100;
                Int32.TryParse(txtResultsPerPage.Text.Trim(), out resultsPerPage);

                int TTL = 0;
                Int32.TryParse(txtTTL.Text.Trim(), out TTL);

                ConfigSettings Conf = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "Proxy_Array");

                Conf.UpdateOptionValue(txtProxyArray.Text);

                Conf.OptionName = "General_Download_Cache_Hours";
                Conf.UpdateOptionValue(downloadCache.ToString());

                Conf.OptionName = "General_Data_Retention_Days";
                Conf.UpdateOptionValue(retentionPeriod.ToString());

                Conf.OptionName = "Stats_Results_Per_Page";
                Conf.UpdateOptionValue(resultsPerPage.ToString());
                // Also updates the in-memory page size so that it applies without reloading the
                // configuration.
                ConfigurationHelper.recordsPerPage = System.Convert.ToInt32(resultsPerPage.ToString());

                Conf.OptionName = "General_Temp_Whitelist_Hours";
                Conf.UpdateOptionValue(TTL.ToString());

                // Set only when the language step succeeds; it decides whether the success banner
                // appears.
                bool writeChanges = false;

                //change download window language
                try
                {
                    Conf.OptionName = "Download_Status_Window_Language";
                    Conf.UpdateOptionValue(cmbDownloadWindowLanguage.SelectedValue);
                    // Applies the chosen language using the root path and the application's
                    // physical path. A failure here is caught separately, so the options saved
                    // above stay saved.
                    Conf.ChangeDownloadWindowLanguage(DBHelper.GetRootPath(Request),
                                                      Request.PhysicalApplicationPath,
                                                      cmbDownloadWindowLanguage.SelectedValue);
                    writeChanges = true;
                }
                catch (Exception ex)
                {
                    // Single quotes are stripped from the exception text before it is HTML-encoded
                    // and shown.
                    ShowErrorNote("Error updating language! " + Server.HtmlEncode(ex.Message.Replace("'", "")));
                    writeChanges = false;
                }

                // Runs whether or not the language step succeeded, after every option has been
                // written; the plugin configuration is refreshed after it.
                ConfigChanged("");

                ConfigurationHelper.UpdatePluginConfig();

                if (writeChanges)
                {
                    ShowSaveSuccessfulNote("Settings Saved");
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including a failed write, shows the message and logs the
                // exception; options written before the failure stay written.
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_GUI);
            }
        }
    }
}
