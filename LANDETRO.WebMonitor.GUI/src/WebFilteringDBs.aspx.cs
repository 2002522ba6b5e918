/*
 * Edits the web filtering database settings. On the first request, Page_Load checks the license
 * and attaches client handlers that flag unsaved changes. It then runs three steps in order.
 * LoadSettings puts a one-entry list of WebFilteringDatabase objects in Session. PopulateGrid
 * renders that list. LoadConfiguration fills the other controls from ConfigSettings options and
 * from status strings returned by wmlh.dll. Ticking a row checkbox changes only the Session list.
 * Save writes the list and the controls back through ConfigSettings and then calls ConfigChanged.
 * Cancel repeats the load sequence, discarding unsaved edits.
 */
using System;
using System.Data;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Runtime.InteropServices;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;


namespace LANDETRO.WebMonitor.GUI
{
    public class WebFilteringDBs : SuperPage
    {
        /// <summary>
        /// These are entry points in the native wmlh.dll. The string-returning ones are marshalled
        /// as BSTR.
        /// </summary>
        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int GetAVState(Int32 AVNumber);
        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int ConfigChanged(string CfgChangedFullPath);
        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetVirusStatus(Int32 AVNumber);
        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetVirusUpdateStatus(Int32 AVNumber);
        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern Int32 StartAction(Int32 ActionID);
        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetCategory(string URL);
        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern Int32 GetState(Int32 ComponentID);

        #region Controls

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Button btnSave;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected Telerik.Web.UI.RadGrid RadGrid;
        protected System.Web.UI.WebControls.Label Label17;
        protected System.Web.UI.WebControls.Label lblEngineVersion;
        protected System.Web.UI.WebControls.Label Label5;
        protected System.Web.UI.WebControls.Label lblLicenseStatus;
        protected System.Web.UI.WebControls.Label Label11;
        protected System.Web.UI.WebControls.CheckBox chkUseOnlineLookups;
        protected System.Web.UI.WebControls.Label lblLookup;
        protected System.Web.UI.WebControls.CheckBox chkManageUpdates;
        protected System.Web.UI.WebControls.Label Label12;
        protected System.Web.UI.WebControls.TextBox txtHours;
        protected System.Web.UI.WebControls.Label Label13;
        protected System.Web.UI.WebControls.CheckBox chkNotifyAdmin;
        protected System.Web.UI.WebControls.Label Label14;
        protected System.Web.UI.WebControls.Label Label15;
        protected System.Web.UI.WebControls.Label lblLastUpdated;
        protected System.Web.UI.WebControls.Button btnUpdateNow;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label4;
        protected System.Web.UI.WebControls.Panel pnlUrl;
        protected System.Web.UI.WebControls.TextBox txtURL;
        protected System.Web.UI.WebControls.Button btnCheckURL;
        protected System.Web.UI.WebControls.Button Button1;
        protected System.Web.UI.WebControls.Label lblURLCategoryReply;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager;

        #endregion

        #region Page Load

        protected void Page_Load(object sender, System.EventArgs e)
		{
            try
            {
                if (!IsPostBack)
                {
                    int nStage = GetState(3);
                    int nLicenseState = GetState(1);

                    // A license state of 0, or a stage of 3 or 4, redirects to Unlicensed.htm.
                    if (nLicenseState == 0 || nStage == 3 || nStage == 4)
                    {
                        Response.Redirect("Unlicensed.htm");
                    }

                    // These client handlers only show the unsaved-settings notice in the browser.
                    // Nothing is stored until btnSave_Click.
                    this.txtHours.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    this.chkManageUpdates.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    this.chkNotifyAdmin.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    this.chkUseOnlineLookups.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    // Order matters here. PopulateGrid reads the Session list that LoadSettings
                    // stores.
                    LoadSettings();
                    PopulateGrid();
                    LoadConfiguration();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
		}

        #endregion

        #region Show messages methods

        private void ShowErrorNote(string p_sErrorMessage)
        {
            this.RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        private void HideErrorNote()
        {
            this.RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            this.RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }

        private void HideSaveSuccessfulNote()
        {
            this.RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        private void ShowAttentionNote(string p_sMessage)
        {
            this.RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            this.RadAjaxManager.ResponseScripts.Add("HideAB();");
        }

        #endregion

        #region Core methods

        /// <summary>
        /// Builds the list of filtering databases, currently just the "db1" entry. Its Enabled
        /// value comes from the Webgrade_Database option.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                ArrayList alWebFilteringProperties = new ArrayList();

                WebFilteringDatabase wfd1 = new WebFilteringDatabase();

                ConfigSettings ConfigSettings = new ConfigSettings(DBHelper.GetConfigurationDBPath(this.Request), "Config", "Webgrade_Database");
                bool bChanged = false;

                // The argument is passed as true. When the call sets bChanged, ConfigChanged("")
                // is sent below.
                wfd1.Enabled = ConfigSettings.CheckOptionEnabled(true, out bChanged);
                wfd1.ID = "db1";
                wfd1.LicenseExpired = false;
                wfd1.Description = "WebGrade Database";
                alWebFilteringProperties.Add(wfd1);

                // The list is kept in Session so that chkRow_CheckedChanged and btnSave_Click,
                // running on later postbacks, edit and read the same objects. Any new entry needs
                // an ID that PopulateGrid's switch handles.
                Session["WebFilteringList"] = alWebFilteringProperties;

                if (bChanged)
                {
                    ConfigChanged("");
                }
            }
            catch (Exception ex)
            {
                // If loading fails, Save and Cancel are disabled and styled as disabled. This
                // leaves the user no way to act on a list that was never stored.
                ShowErrorNote("Error loading configuration! " + ex.Message);
                this.btnSave.Enabled = false;
                this.btnCancel.Enabled = false;
                this.btnSave.CssClass = "button button_disabled";
                this.btnCancel.CssClass = "button button_disabled";
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Rebuilds a DataTable from the Session list and binds it to RadGrid. It first clears any
        /// notes still shown in the browser.
        /// </summary>
        private void PopulateGrid()
        {
            try
            {
                HideErrorNote();
                HideSaveSuccessfulNote();
                HideAttentionNote();
                // The column names must match the "ID" and "Page" cells that chkRow_CheckedChanged
                // and RadGrid_ItemCommand read back from the grid.
                DataTable dtDisplay = new DataTable("WebFiltering");
                DataColumn dcDisplay = new DataColumn("Icon", typeof(string));
                dtDisplay.Columns.Add(dcDisplay);
                dcDisplay = new DataColumn("Database", typeof(string));
                dtDisplay.Columns.Add(dcDisplay);                
                dcDisplay = new DataColumn("Enabled", typeof(bool));
                dtDisplay.Columns.Add(dcDisplay);
                dcDisplay = new DataColumn("Status", typeof(string));
                dtDisplay.Columns.Add(dcDisplay);
                dcDisplay = new DataColumn("Page", typeof(string));
                dtDisplay.Columns.Add(dcDisplay);
                dcDisplay = new DataColumn("ID", typeof(string));
                dtDisplay.Columns.Add(dcDisplay);

                DataRow drWeb;

                // If the Session list is missing, the cast yields null and the loop throws. The
                // exception is only logged, and the grid stays unbound.
                ArrayList alWebFilteringProperties = (ArrayList)Session["WebFilteringList"];
                foreach (WebFilteringDatabase oWebFilteringDatabase in alWebFilteringProperties)
                {
                    drWeb = dtDisplay.NewRow();
                    // The Icon cell holds raw HTML markup for the grid to show.
                    drWeb["Icon"] = "<img height='16' src='images/sitecatdatabases16.gif' />";
                    drWeb["Database"] = oWebFilteringDatabase.Description;
                    drWeb["Enabled"] = oWebFilteringDatabase.Enabled;
                    int nAVState = 0;
                    // Only "db1" has a case. Any other ID keeps nAVState at 0 and gets no Page
                    // value.
                    switch (oWebFilteringDatabase.ID)
                    {
                        case "db1":
                            nAVState = GetAVState(4);
                            // its settings are the ones on this page
                            drWeb["Page"] = "WebFilteringDBs.aspx";
                            break;
                    }
                    // States 0 and 1 both show Licensed, and state 2 shows the download notice.
                    // Any other value leaves Status empty.
                    if (nAVState == 0)
                        drWeb["Status"] = "Licensed";
                    else if (nAVState == 1)
                        drWeb["Status"] = "Licensed";
                    else if (nAVState == 2)
                        drWeb["Status"] = "New database has to be downloaded. It will become active automatically once downloaded.";

                    drWeb["ID"] = oWebFilteringDatabase.ID;
                    dtDisplay.Rows.Add(drWeb);
                }
                RadGrid.DataSource = dtDisplay;
                RadGrid.DataBind();
          
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Copies every grid row's checkbox state into the matching Session entry. The
        /// configuration is unchanged until Save.
        /// </summary>
        protected void chkRow_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {
                for (int i = 0; i < RadGrid.Items.Count; i++)
                {
                    Telerik.Web.UI.GridDataItem item = RadGrid.Items[i];
                    TableCell cell = item["ID"];
                    CheckBox oChkRow = (CheckBox)item.FindControl("chkRow");
                    ArrayList alWebFilteringProperties = (ArrayList)Session["WebFilteringList"];
                    foreach (WebFilteringDatabase oWebFilteringDatabase in alWebFilteringProperties)
                    {
                        // IDs are compared after trimming the cell text. A list entry with no
                        // matching row keeps its old Enabled value.
                        if (cell.Text.Trim() == oWebFilteringDatabase.ID)
                        {
                            oWebFilteringDatabase.Enabled = oChkRow.Checked;
                        }
                    }
                }
                ShowAttentionNote("This page has unsaved settings");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Opens the settings page named in the clicked row's Page cell. Passing false lets the
        /// current request finish instead of ending it at the redirect.
        /// </summary>
        protected void RadGrid_ItemCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            try
            {
                Telerik.Web.UI.GridDataItem item = e.Item as Telerik.Web.UI.GridDataItem;
                TableCell cell = item["Page"];
                Response.Redirect(cell.Text.Trim(), false);

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnSave_Click(object sender, System.EventArgs e)
        {
            try
            {
                // While CheckForLiveRules reports true, nothing is written and the user is told
                // the configuration is locked.
                if (FileHelper.CheckForLiveRules(this.Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                    return;
                }
                else if (IsFormValid())
                {
                    ArrayList alWebFilteringProperties = (ArrayList)Session["WebFilteringList"];

                    ConfigSettings ConfigSettings = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "Webgrade_Database");
                    string sValue = "";
                    // Every entry writes the same Webgrade_Database option, so with several
                    // entries only the last state would remain. LoadSettings builds just db1.
                    foreach (WebFilteringDatabase oWebFilteringDatabase in alWebFilteringProperties)
                    {
                        if (oWebFilteringDatabase.Enabled)
                            sValue = "Enabled";
                        else
                            sValue = "Disabled";
                        ConfigSettings.UpdateOptionValue(sValue);
                    }

                    // SaveConfiguration rethrows on failure after queuing its own error note. The
                    // notes and ConfigChanged below are then skipped, and the exception is only
                    // logged in this method's catch.
                    SaveConfiguration();

                    HideAttentionNote();
                    HideErrorNote();
                    ShowSaveSuccessfulNote("Settings Saved");

                    // ConfigChanged("") is sent only after both the database list and the page
                    // options have been written.
                    ConfigChanged("");
                }
                else
                {
                    ShowErrorNote("This page has illegal values!");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }

        /// <summary>
        /// Accepts the form only when the hours field parses to a positive integer. Examples: "12"
        /// passes; "0", "-5", "abc", an empty field and a number too large for Int32 all fail.
        /// Values above 48 pass here and are capped in SaveConfiguration.
        /// </summary>
        private bool IsFormValid()
        {
            bool bRes = true;
            try
            {
                string sValue = txtHours.Text.Trim();
                int nValue = 365;
                // TryParse sets nValue to 0 when it fails, so the initial 365 never survives a bad
                // entry.
                Int32.TryParse(sValue, out nValue);

                if (nValue <= 0)
                {
                    bRes = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return bRes;
        }

        /// <summary>
        /// Runs the same load sequence as the first request, in the same order, replacing the
        /// Session list and every control value.
        /// </summary>
        protected void btnCancel_Click(object sender, System.EventArgs e)
        {
            LoadSettings();
            PopulateGrid();
            LoadConfiguration();
        }

        protected void btnUpdateNow_Click(object sender, System.EventArgs e)
        {
            try
            {
                // A nonzero return counts as failure.
                int nRes = StartAction(4); //4 for AV Update actions
                DebugHelper.LogInfo("btnUpdateNow_Click() - StartAction(" + 4 + ") returned : " + nRes.ToString(), "LANDETRO.WebMonitor.GUI");
                // The labels are refreshed before the error note is queued. If the note came
                // first, the HideWB script that LoadConfiguration queues would hide it again.
                LoadConfiguration();

                if (nRes != 0)
                    ShowErrorNote("Error updating Web Filtering Database!");
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error updating Web Filtering Database!");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Fills the version, last-update and license labels from wmlh.dll. It then reads four
        /// options through one ConfigSettings object, retargeted by setting OptionName before each
        /// read.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();
                this.lblEngineVersion.Text = GetVirusStatus(4); //4 for Web Filtering
                this.lblLastUpdated.Text = GetVirusUpdateStatus(4); //4 for Web Filtering
                this.lblLicenseStatus.Text = GetVirusStatus(8); //8 for License status

                bool bChanged = false;
                ConfigSettings ConfigSettings = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "Webgrade_Online_Lookup");
                chkUseOnlineLookups.Checked = ConfigSettings.CheckOptionEnabled(true, out bChanged);

                ConfigSettings.OptionName = "Webgrade_Auto_Updates";
                chkManageUpdates.Checked = ConfigSettings.CheckOptionEnabled(true, out bChanged);

                ConfigSettings.OptionName = "Webgrade_Update_Check_Hours";
                // The hours field shows the stored Webgrade_Update_Check_Hours value, with "9"
                // passed as the argument.
                txtHours.Text = ConfigSettings.GetOptionValue("9");

                ConfigSettings.OptionName = "Webgrade_Update_Success_Notifications";
                chkNotifyAdmin.Checked = ConfigSettings.CheckOptionEnabled(true, out bChanged);

                // Each CheckOptionEnabled call overwrites bChanged. Only the flag from the last
                // call, for Webgrade_Update_Success_Notifications, reaches this check.
                if (bChanged)
                {
                    ConfigChanged("");
                }
            }
            catch (Exception ex)
            {
                // If loading fails, every setting control and both buttons are disabled and
                // restyled. The form then cannot be saved from a partial load.
                ShowErrorNote("Error loading configuration! " + ex.Message);
                this.chkManageUpdates.Enabled = false;
                this.chkNotifyAdmin.Enabled = false;
                this.txtHours.Enabled = false;
                this.btnCancel.Enabled = false;
                this.btnSave.Enabled = false;
                this.chkUseOnlineLookups.Enabled = false;
                this.chkUseOnlineLookups.CssClass = "checkbox checkbox_highlight";
                this.chkManageUpdates.CssClass = "checkbox checkbox_highlight";
                this.chkNotifyAdmin.CssClass = "checkbox checkbox_highlight";
                this.txtHours.CssClass = "editbox editbox_disabled";
                this.btnCancel.CssClass = "button button_disabled";
                this.btnSave.CssClass = "button button_disabled";
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes the three checkboxes and the hours value back to their options, reusing one
        /// ConfigSettings object by changing OptionName. Exceptions are rethrown so btnSave_Click
        /// stops before its success steps.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                HideErrorNote();

                int nTemp = 0;
                // Text that fails to parse stores 0. Values above 48 are capped: "100" is saved as
                // 48, while "24" is saved unchanged.
                Int32.TryParse(txtHours.Text.Trim(), out nTemp);
                if (nTemp > 48)
                    nTemp = 48;
                string sValue = "";
                if (chkUseOnlineLookups.Checked)
                    sValue = "Enabled";
                else
                    sValue = "Disabled";
                ConfigSettings ConfigSettings = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "Webgrade_Online_Lookup");
                ConfigSettings.UpdateOptionValue(sValue);

                if (chkManageUpdates.Checked)
                    sValue = "Enabled";
                else
                    sValue = "Disabled";
                ConfigSettings.OptionName = "Webgrade_Auto_Updates";
                ConfigSettings.UpdateOptionValue(sValue);

                if (chkNotifyAdmin.Checked)
                    sValue = "Enabled";
                else
                    sValue = "Disabled";
                ConfigSettings.OptionName = "Webgrade_Update_Success_Notifications";
                ConfigSettings.UpdateOptionValue(sValue);

                ConfigSettings.OptionName = "Webgrade_Update_Check_Hours";
                ConfigSettings.UpdateOptionValue(nTemp.ToString());
                ShowSaveSuccessfulNote("Settings Saved");
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                throw;
            }
        }

        /// <summary>
        /// Sends the trimmed URL to the native GetCategory and shows the returned string as it is.
        /// </summary>
        protected void btnCheckURL_Click(object sender, System.EventArgs e)
        {
            lblURLCategoryReply.Text = GetCategory(this.txtURL.Text.Trim());
        }

        #endregion

    }
}
