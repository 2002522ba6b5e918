/*
 * Code-behind for a settings page that reads and writes anti-phishing options and a list of
 * notification email recipients in the configuration database. On first load, Page_Load checks
 * component states through the native library, attaches client scripts that flag unsaved changes,
 * and calls LoadConfiguration. LoadConfiguration fills the General fields, builds the recipient
 * table in Session["NotificationsList"] and reads the engine status labels. The add and delete
 * handlers change only that session table; nothing reaches the database until btnSave_Click passes
 * IsFormValid and SaveConfiguration writes each option, replaces the stored recipients and calls
 * ConfigChanged. Messages reach the browser as scripts queued on RadAjaxManager.ResponseScripts.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.ActiveDirectory;
using LANDETRO.WebMonitor.DataHandler;
using System.Data.OleDb;
using System.Data.SQLite;
using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class AntiPhishingRule : SuperPage
    {
        #region "native methods"

        /// <summary>
        /// SaveConfiguration calls this with an empty string after all options are written; its
        /// return code is only logged.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern System.String GetVirusStatus(int AVNumber);

        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern System.String GetVirusUpdateStatus(int AVNumber);

        /// <summary>
        /// btnUpdateNow_Click treats a return of 0 as success and shows an error note for any other
        /// value.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int StartAction(int ActionID);

        [DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);

        #endregion

        #region "form functions"

        protected void Page_Load(object sender, EventArgs e)
        {

            try
            {
                // Setup runs only on the first request. On postbacks and Ajax callbacks the
                // controls keep their view state, and the session recipient list keeps any unsaved
                // edits.
                if (!Page.IsPostBack && !Page.IsCallback)
                {
                    int iLicenseState = GetState((int)enumComponents.Main);

                    // The page is left when the MainSettings component reports Unavailable, or
                    // when the Main component reports Failed or Unlicensed.
                    if (GetState((int)enumComponents.MainSettings) == (int)enumFeatureState.Unavailable ||
                        (iLicenseState == (int)enumStates.Failed || iLicenseState == (int)enumStates.Unlicensed))
                    {
                        // Redirect ends the response by raising ThreadAbortException, so the setup
                        // below does not run for this request; the catch logs that exception
                        // before the runtime raises it again.
                        Response.Redirect("Unlicensed.htm");
                    }

                    grdNotifications.EmptyDataText = "No records available.";

                    // Each edit field and checkbox shows the unsaved-settings bar in the browser
                    // as soon as it changes, without a postback.
                    txtHours.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtAdminNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtUserNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");

                    chkNotifyAdmins.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkNotifyUsers.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkManageUpdates.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkNotifyAdmin.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkBlockAccess.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");

                    // Runs last, after the client handlers are attached, and fills every control
                    // from the database.
                    LoadConfiguration();
                }
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        #region "General Tab"

        /// <summary>
        /// Fills the General tab. The shared ConfigSettings helper reads whichever option its
        /// OptionName currently names, so the name is set before each read.
        /// </summary>
        private void PopulateGeneral(ConfigSettings helper)
        {
            try
            {
                bool bFound = false;

                helper.OptionName = "Antiphishing";
                chkBlockAccess.Checked = helper.CheckOptionEnabled(true, out bFound);

                helper.OptionName = "Antiphishing_Check_Hours";
                txtHours.Text = helper.GetOptionValue("24");

                helper.OptionName = "Antiphishing_Check_For_Updates";
                chkManageUpdates.Checked = helper.CheckOptionEnabled(true, out bFound);

                helper.OptionName = "Antiphishing_Update_Success_Notifications";
                chkNotifyAdmin.Checked = helper.CheckOptionEnabled(false, out bFound);
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                // LoadConfiguration's catch then locks the form.
                throw;
            }
        }


        #endregion

        #region "Notifications Tab"

        /// <summary>
        /// Adds the typed address to the session recipient table only. The row reaches the database
        /// only when Save is pressed.
        /// </summary>
        protected void btnNotificationsAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool bValid = false;
                DataTable dt = Session["NotificationsList"] as DataTable;
                DataRow dr = dt.NewRow();

                if (dt != null)
                {
                    // The duplicate check runs before the format check, so an address that is
                    // already listed gets the "already in list" message.
                    if (!ValidatorMethods.IsValueInList(dt, cboNotificationsEmail.Text))
                    {
                        if (ValidatorMethods.EmailValid(cboNotificationsEmail.Text.Trim()))
                        {
                            dr["Icon"] = "images/emailaddress.gif";
                            dr["ItemType"] = "email";
                            dr["Value"] = cboNotificationsEmail.Text.Trim();
                            dr["Delete"] = "images/remove16.gif";

                            bValid = true;
                        }
                        else
                        {
                            bValid = false;
                            lblNotificationsError.Text = "Invalid Email Address!";
                        }
                    }
                    else
                    {
                        bValid = false;
                        lblNotificationsError.Text = "Email Address already in list!";
                    }
                }

                // On either failure, the error label keeps its message and the typed text stays in
                // the box so it can be corrected.
                if (bValid)
                {
                    dt.Rows.Add(dr);

                    // Re-sorts the session table, which now holds the new row, and rebinds the
                    // grid.
                    PopulateNotificationsList();
                    ShowAttentionNote("This page has unsaved settings");

                    cboNotificationsEmail.Text = string.Empty;
                    lblNotificationsError.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }

        /// <summary>
        /// Builds a fresh recipient table from the stored "antiphishing" notifications and
        /// publishes it in the session. It also fills the two message boxes and the two notify
        /// checkboxes.
        /// </summary>
        private void PopulateNotifications(ConfigSettings cHelper, PolicyHelper pHelper)
        {
            try
            {                
                // Clearing the session list first means a failure below leaves it null. A later
                // save then skips the recipient step and keeps the stored recipients.
                Session["NotificationsList"] = null;

                // Column order matters: Value is column index 1, which PopulateNotificationsList
                // sorts by.
                DataTable dt = new DataTable("table");

                DataColumn dc = new DataColumn("Icon", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Value", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("ItemType", typeof(string));
                dt.Columns.Add(dc);

                dc = new DataColumn("Delete", typeof(string));
                dt.Columns.Add(dc);

                // With no policy helper the table stays empty and the message and checkbox
                // controls keep their current values.
                if (pHelper != null)
                {
                    DataRow dr = null;
                    DataTable Notifications = pHelper.GetPolicyNotifications("antiphishing");

                    // Every stored row becomes one "email" row, with the same icon and delete
                    // image that btnNotificationsAdd_Click uses.
                    for (int c = 0; c < Notifications.Rows.Count; c++)
                    {
                        string sValue = Notifications.Rows[c]["email_address"].ToString();

                        dr = dt.NewRow();
                        dr["Icon"] = "images/emailaddress.gif";
                        dr["ItemType"] = "email";
                        dr["Value"] = sValue;
                        dr["Delete"] = "images/remove16.gif";
                        dt.Rows.Add(dr);
                    }

                    cHelper.OptionName = "Antiphishing_Admin_Notification_Message";
                    txtAdminNotificationMessage.Text = cHelper.GetOptionValue("");

                    cHelper.OptionName = "Antiphishing_User_Notification_Message";
                    txtUserNotificationMessage.Text = cHelper.GetOptionValue("");

                    bool bEnabled = false;

                    cHelper.OptionName = "Antiphishing_Notify_Admins";
                    chkNotifyAdmins.Checked = cHelper.CheckOptionEnabled(false, out bEnabled);

                    cHelper.OptionName = "Antiphishing_Notify_Users";
                    chkNotifyUsers.Checked = cHelper.CheckOptionEnabled(false, out bEnabled);

                    // The Add button is enabled only when admin notifications are on; otherwise
                    // its state is left as it is.
                    if (chkNotifyAdmins.Checked)
                    {
                        btnNotificationsAdd.Enabled = true;
                        btnNotificationsAdd.CssClass = "button";
                    }
                }

                Session["NotificationsList"] = dt;
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                // LoadConfiguration's catch then locks the form.
                throw;
            }
        }

        /// <summary>
        /// Needs Session["NotificationsList"] to hold a table already. If it is null,
        /// dt.DefaultView throws and the error is only logged.
        /// </summary>
        private void PopulateNotificationsList()
        {
            try
            {
                DataTable dt = Session["NotificationsList"] as DataTable;

                // Sorts ascending on the Value column; for example, rows "c@x" and "a@x" are
                // stored back in the session as "a@x", then "c@x".
                dt.DefaultView.Sort = "[" + dt.Columns[1].ColumnName + "] asc";
                DataTable dtSorted = dt.DefaultView.ToTable();

                Session["NotificationsList"] = dtSorted;

                grdNotifications.DataSource = dt;
                grdNotifications.DataBind();
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Removes the row from the session table only; the stored recipients change when Save is
        /// pressed.
        /// </summary>
        protected void grdNotifications_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dt = Session["NotificationsList"] as DataTable;

                // e.RowIndex is used directly as the position in the session table.
                dt.Rows.RemoveAt(e.RowIndex);

                PopulateNotificationsList();
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdNotifications_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // Header and footer rows have no delete button, so only data rows are handled.
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton img_Delete = (ImageButton)e.Row.FindControl("btnNotificationsDelete");
                    img_Delete.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                    img_Delete.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");

                    // The client click shows the unsaved-settings bar before the delete postback
                    // runs.
                    img_Delete.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Fills the combo box while the user types, appending one item for each address in the
        /// list that ADEmailList returns for the trimmed text.
        /// </summary>
        protected void cboNotificationsEmail_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Email requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");

                RadComboBox cboParent = (RadComboBox)o;
                
                ADEmailList ADHelper = new ADEmailList(e.Text.Trim());

                foreach (string ADEntry in ADHelper.EmailList)
                {
                    RadComboBoxItem cboItem = new RadComboBoxItem(ADEntry);
                    cboParent.Items.Add(cboItem);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region "Telerik functions"

        private void ShowErrorNote(string p_sErrorMessage)
        {
            // The text is encoded for the single-quoted JavaScript string it is inserted in.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + System.Web.HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        /// <summary>
        /// Scripts queued on ResponseScripts run in the browser in the order they are added.
        /// LoadConfiguration and SaveConfiguration queue this first, so an error note added later
        /// in the same request stays visible.
        /// </summary>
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

        #region "Bottom buttons"

        /// <summary>
        /// Nothing is written when validation fails; the error note is the only effect.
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
        /// Only the hours field is checked; every other field is accepted as it is.
        /// </summary>
        private bool IsFormValid()
        {
            bool bValid = true;

            try
            {
                string sHours = txtHours.Text.Trim();
                int iHours = 365;
                // TryParse always assigns its out value, so the 365 start value never survives.
                // Example: "24" gives 24 and is valid, while "0", "-3", "abc", an empty box or a
                // number too large for int all give 0 or less and are invalid.
                Int32.TryParse(sHours, out iHours);

                if (iHours <= 0)
                {
                    bValid = false;
                }
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return bValid;
        }

        /// <summary>
        /// Reloads everything from the database, which drops unsaved edits to the form and to the
        /// session recipient list.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadConfiguration();
        }

        #endregion

        #region "Access control"

        /// <summary>
        /// Used after a load failure so that settings which were not read cannot be saved back.
        /// Each matched control is disabled and given its disabled CSS class.
        /// </summary>
        private void DisableAllControls()
        {
            try
            {
                foreach (Control c in Form.Controls)
                {
                    if (c is Button)
                    {
                        Button Temp = (Button)c;
                        Temp.Enabled = false;
                        Temp.CssClass = "button button_disabled";
                    }

                    if (c is TextBox)
                    {
                        TextBox Temp = (TextBox)c;
                        Temp.Enabled = false;
                        Temp.CssClass = "editbox editbox_disabled";
                    }

                    if (c is ListBox)
                    {
                        ListBox Temp = (ListBox)c;
                        Temp.Enabled = false;
                        Temp.CssClass = "editbox editbox_disabled";
                    }

                    if (c is RadioButton)
                    {
                        RadioButton Temp = (RadioButton)c;
                        Temp.Enabled = false;
                        Temp.CssClass = "radio_button radio_button_disabled";
                    }

                    if (c is CheckBox)
                    {
                        CheckBox Temp = (CheckBox)c;
                        Temp.Enabled = false;
                        Temp.CssClass = "checkbox checkbox_disabled";
                    }
                }
            }
            catch (Exception ex)
            {
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        #region "Load/Save Configuration"

        /// <summary>
        /// Order matters here: PopulateNotificationsList sorts the table that PopulateNotifications
        /// has just stored in the session.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();

                string sPathToConfigDB = DBHelper.GetConfigurationDBPath(Request);
                ConfigSettings cHelper = new ConfigSettings(sPathToConfigDB, "Config");
                PolicyHelper pHelper = new PolicyHelper(sPathToConfigDB, "tb_AntiphishingNotifications");

                // PopulateGeneral and PopulateNotifications log and rethrow, so a failure in
                // either skips the remaining steps and reaches the catch below.
                PopulateGeneral(cHelper);
                PopulateNotifications(cHelper, pHelper);
                PopulateNotificationsList();

                // The status labels come from the native library, not from the database.
                lblEngineVersion.Text = GetVirusStatus((int)enumVirusStatusTypes.VersionString);
                lblLastUpdated.Text = GetVirusUpdateStatus((int)enumVirusUpdateStatusTypes.LastUpdate);
                lblLicenseStatus.Text = GetVirusStatus((int)enumVirusStatusTypes.ActivationState);
            }
            catch (Exception ex)
            {
                // Shows the error and locks the form, so a partly filled page cannot be saved.
                ShowErrorNote("Error loading configuration! " + ex.Message);

                DisableAllControls();

				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// When the configuration is locked, nothing is written and only the error note is shown.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                HideErrorNote();

                if (FileHelper.CheckForLiveRules(Request) == true)
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                }
                else
                {
                    string sPathToConfigDB = DBHelper.GetConfigurationDBPath(Request);

                    ConfigSettings cHelper = new ConfigSettings(sPathToConfigDB, "Config");

                    #region "Save General Tab..."

                    string sEnable = "";

                    // Each checkbox is stored as the string "Enabled" or "Disabled".
                    if (chkBlockAccess.Checked == true)
                    {
                        sEnable = "Enabled";
                    }
                    else
                    {
                        sEnable = "Disabled";
                    }
                    
                    cHelper.OptionName = "Antiphishing";
                    cHelper.UpdateOptionValue(sEnable);

                    int iHours = 0;
                    // btnSave_Click has already checked this field with IsFormValid, so the parsed
                    // value is positive here.
                    Int32.TryParse(txtHours.Text.Trim(), out iHours);

                    cHelper.OptionName = "Antiphishing_Check_Hours";
                    cHelper.UpdateOptionValue(iHours.ToString());

                    if (chkManageUpdates.Checked == true)
                    {
                        sEnable = "Enabled";
                    }
                    else
                    {
                        sEnable = "Disabled";
                    }

                    cHelper.OptionName = "Antiphishing_Check_For_Updates";
                    cHelper.UpdateOptionValue(sEnable);

                    if (chkNotifyAdmin.Checked == true)
                    {
                        sEnable = "Enabled";
                    }
                    else
                    {
                        sEnable = "Disabled";
                    }

                    cHelper.OptionName = "Antiphishing_Update_Success_Notifications";
                    cHelper.UpdateOptionValue(sEnable);

                    #endregion

                    #region "Save Notifications Tab"

                    PolicyHelper pHelper = new PolicyHelper(sPathToConfigDB, "tb_AntiphishingNotifications");
                    
                    DataTable dt = Session["NotificationsList"] as DataTable;
                    List<string> Notifications = new List<string>();

                    // A missing session list (the session has ended) leaves the stored recipients
                    // as they are. Otherwise they are deleted first and the whole session list is
                    // written again. If the save below throws, the recipient list is left empty.
                    if (dt != null)
                    {
                        pHelper.DeletePolicyNotifications("antiphishing");

                        foreach (DataRow dr in dt.Rows)
                        {
                            string sAddress = dr["Value"].ToString();
                            Notifications.Add(sAddress);
                        }

                        pHelper.SavePolicyNotifications("antiphishing", Notifications);
                    }

                    cHelper.OptionName = "Antiphishing_Admin_Notification_Message";
                    cHelper.UpdateOptionValue(txtAdminNotificationMessage.Text.Trim());

                    cHelper.OptionName = "Antiphishing_User_Notification_Message";
                    cHelper.UpdateOptionValue(txtUserNotificationMessage.Text.Trim());

                    if (chkNotifyAdmins.Checked == true)
                    {
                        sEnable = "Enabled";
                    }
                    else
                    {
                        sEnable = "Disabled";
                    }

                    cHelper.OptionName = "Antiphishing_Notify_Admins";
                    cHelper.UpdateOptionValue(sEnable);

                    if (chkNotifyUsers.Checked == true)
                    {
                        sEnable = "Enabled";
                    }
                    else
                    {
                        sEnable = "Disabled";
                    }

                    cHelper.OptionName = "Antiphishing_Notify_Users";
                    cHelper.UpdateOptionValue(sEnable);

                    #endregion

                    // Called only after every option and the recipient list are written; the
                    // return value is logged and not checked.
                    int iReturn = ConfigChanged("");
                    DebugHelper.LogInfo("SaveConfiguration() - ConfigChanged returned: " + iReturn, "LANDETRO.WebMonitor.GUI");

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

        #region "Manage Updates"

        /// <summary>
        /// Starts the engine update through the native library, then reloads the page so the
        /// version and last-update labels are read again.
        /// </summary>
        protected void btnUpdateNow_Click(object sender, EventArgs e)
        {
            try
            {
                int iResult = StartAction((int)enumActions.UpdateVirus);

                DebugHelper.LogInfo("StartAction(5) returned : " + iResult, "LANDETRO.WebMonitor.GUI");

                // Reloading comes before the error check because LoadConfiguration queues
                // HideErrorNote first. An error note queued earlier would be hidden again.
                LoadConfiguration();

                if (iResult != 0)
                {
                    ShowErrorNote("Error updating anti-phishing engine!");
                }
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error updating anti-phishing engine!");
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion
    }
}
