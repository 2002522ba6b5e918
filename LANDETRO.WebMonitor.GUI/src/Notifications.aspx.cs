/*
 * Lets an administrator edit the email notification settings: the sender address, the SMTP server
 * and port, and the list of recipient addresses. LoadConfiguration reads these from the
 * configuration database on first load and on Cancel. It keeps the recipients in
 * Session["AlertingList"] as a DataTable that lives across postbacks. Add and delete change only
 * that session table. Apply validates the form, then SaveConfiguration writes the fields through
 * ConfigSettings and the list through NotificationHelper, and finally calls the native
 * ConfigChanged. Feedback banners are client-side functions queued through
 * RadAjaxManager.ResponseScripts.
 */
using System;
using System.Web.UI;
using System.Runtime.InteropServices;
using LANDETRO.WebMonitor.DataHandler;
using System.Data;
using LANDETRO.WebMonitor.ActiveDirectory;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.Common;
using System.Collections.Generic;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class Notification : SuperPage
    {
        /// <summary>
        /// Native export from wmlh.dll. SaveConfiguration calls it with an empty string after every
        /// write has gone through, and ignores its int result.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        /// <summary>
        /// Runs the full load only on the first request. Postbacks keep the textbox values from
        /// view state and the recipient list from the session.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Set the displaytext in case there is nothing in the list
                    grdList.EmptyDataText = "No records available.";

                    LoadConfiguration();
                    // These handlers show the unsaved-settings banner in the browser as soon as a
                    // field changes, before any postback happens.
                    txtFrom.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtSMTPPort.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtSMTPServer.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                }
            }
            catch (Exception ex)
            {
                // A failure here is only logged, so the page still renders with whatever
                // LoadConfiguration managed to set.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void ShowErrorNote(string p_sErrorMessage)
        {
            // Escapes backslashes first so the backslashes added for quotes are not doubled again.
            // For example, O'Brien becomes O\'Brien. Line breaks become spaces so the text stays a
            // valid single-quoted JavaScript literal, which matters because exception messages are
            // passed in here.
            string sMessage = (p_sErrorMessage ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", " ").Replace("\n", " ");
            // ResponseScripts run in the browser once the AJAX response arrives. DisplayWB and the
            // other Display/Hide functions must exist in the page's client script.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + sMessage + "');");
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

        private void PopulateList()
        {
            try
            {
                // Throws if the session table is gone, for example after the session expires. The
                // catch only logs this, so the grid keeps its previous content.
                DataTable dtAlertingList = Session["AlertingList"] as DataTable;
                // Column index 1 is the Value (address) column as LoadConfiguration builds the
                // table, so rows sort alphabetically by address.
                dtAlertingList.DefaultView.Sort = "[" + dtAlertingList.Columns[1].ColumnName + "] asc";
                DataTable dtSorted = dtAlertingList.DefaultView.ToTable();
                // Storing the sorted copy keeps the session rows in the same order the grid shows.
                // grdList_RowDeleting depends on this because it removes by grid row index.
                Session["AlertingList"] = dtSorted;
                // Binding a DataTable binds its DefaultView, which was just sorted, so the grid
                // shows the same order as the stored copy.
                grdList.DataSource = dtAlertingList;
                grdList.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        protected void grdList_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dtAlertingList = Session["AlertingList"] as DataTable;
                // e.RowIndex is the grid position, and it matches the session row only because
                // PopulateList keeps both in the same sorted order. The removal stays in the
                // session until Apply saves it.
                dtAlertingList.Rows.RemoveAt(e.RowIndex);
                PopulateList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        protected void grdList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Only data rows carry the delete button. Header and footer rows are skipped.
                    ImageButton btnDelete = (ImageButton)e.Row.FindControl("btnDelete");
                    btnDelete.Attributes.Add("onmouseover", "this.src='Images/remove_light.gif';");
                    btnDelete.Attributes.Add("onmouseout", "this.src='Images/remove.gif';");
                    // The click also shows the unsaved-settings banner on the client, because
                    // deleting only changes the session copy.
                    btnDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool bAddEmail = false;
                DataTable dtAlertingList = Session["AlertingList"] as DataTable;
                DataRow newrow;
                // Making Value the primary key is what lets Rows.Contains below look up a row by
                // its address string.
                dtAlertingList.PrimaryKey = new DataColumn[] { dtAlertingList.Columns["Value"] };
                newrow = dtAlertingList.NewRow();
                if (dtAlertingList != null)
                {
                    // The row is filled only for a valid address. An invalid one leaves bAddEmail
                    // false and sets the error label.
                    if (ValidatorMethods.EmailValid(cboEmail.Text.Trim()))
                    {
                        newrow["Icon"] = "images/emailaddress.gif";
                        newrow["ItemType"] = "email";
                        newrow["Value"] = cboEmail.Text.Trim();
                        newrow["Delete"] = "images/remove.gif";
                        bAddEmail = true;
                    }
                    else
                    {
                        bAddEmail = false;
                        lblEmailError.Text = "Invalid Email Address!" + "<br />";
                    }

                    // The duplicate check runs on the trimmed text even when the address was
                    // invalid. A listed address replaces the error text with the duplicate
                    // message.
                    if (!dtAlertingList.Rows.Contains(cboEmail.Text.Trim()))
                    {
                        if (bAddEmail)
                        {
                            // On success the grid is re-sorted, the input and error label are
                            // cleared, and the unsaved banner is shown, since nothing is saved
                            // yet.
                            dtAlertingList.Rows.Add(newrow);
                            PopulateList();
                            ShowAttentionNote("This page has unsaved settings");
                            cboEmail.Text = string.Empty;
                            lblEmailError.Text = string.Empty;
                        }
                    }
                    else
                    {
                        bAddEmail = false;
                        lblEmailError.Text = "Email Address is already listed!" + "<br />";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnApply_Click(object sender, EventArgs e)
        {
            // Nothing is written unless all three fields pass IsFormValid.
            if (IsFormValid())
            {
                SaveConfiguration();
            }
            else
            {
                ShowErrorNote("This page has illegal values!");
            }
        }
        private bool IsFormValid()
        {
            bool bIsValid = false;
            try
            {
                // All three fields must be non-blank to start out valid. The later checks can only
                // turn the result to false.
                if (txtFrom.Text.Trim() != string.Empty && txtSMTPServer.Text.Trim() != string.Empty && txtSMTPPort.Text.Trim() != string.Empty)
                {
                    bIsValid = true;
                }

                // The sender must also pass the same email check used for recipients.
                if (!ValidatorMethods.EmailValid(txtFrom.Text.Trim()))
                {
                    bIsValid = false;
                }

                string sSmtpPort = txtSMTPPort.Text.Trim();
                int iSMTPPort = 25;
                // TryParse writes 0 on failure and overwrites the initial 25. So "abc" gives 0 and
                // makes the form invalid, while "587" gives 587 and passes this check.
                int.TryParse(sSmtpPort, out iSMTPPort);
                if (iSMTPPort == 0)
                {
                    bIsValid = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return bIsValid;
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Throws away unsaved edits by reloading the fields and the recipient list from the
            // database.
            LoadConfiguration();
        }
        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();
                // The stale list is cleared first. If the load fails partway, a later save then
                // keeps the stored recipient list.
                Session["AlertingList"] = null;
                // The database path is derived from the current request, and SaveConfiguration
                // uses the same helper.
                string sdbPath = LANDETRO.WebMonitor.GUI.DBHelper.GetConfigurationDBPath(Request);
                // One ConfigSettings object reads several options by changing OptionName between
                // calls. The argument to GetOptionValue is the value returned when the option is
                // absent, so the port shows 25 by default.
                ConfigSettings cfg = new ConfigSettings(sdbPath, "Config", "Notifications_Email_Address");
                txtFrom.Text = cfg.GetOptionValue("");

                cfg.OptionName = "Notifications_Smtp_Server";
                txtSMTPServer.Text = cfg.GetOptionValue("");

                cfg.OptionName = "Notifications_Smtp_Port";
                txtSMTPPort.Text = cfg.GetOptionValue("25");

                // Columns: Icon and Delete hold image paths for the grid, ItemType marks the row
                // kind, and Value holds the address. btnAdd_Click fills rows with the same four
                // columns.
                DataTable dtAlertingList = new DataTable("table");
                DataColumn colIcon = new DataColumn("Icon", typeof(String));
                dtAlertingList.Columns.Add(colIcon);
                colIcon = new DataColumn("Value", typeof(String));
                dtAlertingList.Columns.Add(colIcon);
                colIcon = new DataColumn("ItemType", typeof(String));
                dtAlertingList.Columns.Add(colIcon);
                colIcon = new DataColumn("Delete", typeof(String));
                dtAlertingList.Columns.Add(colIcon);
                DataRow newrow;

                // Each stored address becomes one row. An empty result leaves the table empty, and
                // the grid shows EmptyDataText.
                NotificationHelper notificationHelper = new NotificationHelper(sdbPath, "tb_NotificationEmailList");
                List<String> listNotifyAddresses;
                listNotifyAddresses = notificationHelper.GetEmailAddresses();
                for (int i = 0; i < listNotifyAddresses.Count; i++)
                {
                    string sTempEmail = listNotifyAddresses[i];
                    newrow = dtAlertingList.NewRow();
                    newrow["Icon"] = "images/emailaddress.gif";
                    newrow["ItemType"] = "email";
                    newrow["Value"] = sTempEmail;
                    newrow["Delete"] = "images/remove.gif";
                    dtAlertingList.Rows.Add(newrow);
                }

                Session["AlertingList"] = dtAlertingList;
                PopulateList();
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error loading configuration! " + ex.Message);
                // Disabling every input and button stops the user from saving over the
                // configuration from a page that did not load.
                btnAdd.Enabled = false;
                txtFrom.Enabled = false;
                txtSMTPServer.Enabled = false;
                txtSMTPPort.Enabled = false;
                btnSave.Enabled = false;
                btnCancel.Enabled = false;
                btnAdd.CssClass = "button button_disabled";
                btnSave.CssClass = "button button_disabled";
                btnCancel.CssClass = "button button_disabled";
                txtFrom.CssClass = "editbox editbox_disabled";
                txtSMTPServer.CssClass = "editbox editbox_disabled";
                txtSMTPPort.CssClass = "editbox editbox_disabled";
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        private void SaveConfiguration()
        {
            try
            {
                // Clears any earlier error banner. The live-rules check below then returns before
                // anything is written, so a locked configuration leaves the database untouched.
                HideErrorNote();

                // -> Check for Live Rules
                if (FileHelper.CheckForLiveRules(this.Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. " +
                        "If the problem persists please restart the LANDETRO WebMonitor service");
                    return;
                }
                int iSMTPPort = 0;
                // The port is saved as the parsed integer, so " 0025 " is stored as "25".
                int.TryParse(txtSMTPPort.Text.Trim(), out iSMTPPort);
                string sDBPath = LANDETRO.WebMonitor.GUI.DBHelper.GetConfigurationDBPath(Request);
                ConfigSettings cfg = new ConfigSettings(sDBPath, "Config", "Notifications_Email_Address");
                // The writes happen one after another. If a later one throws, the earlier ones
                // stay in place, and the catch reports the error.
                cfg.UpdateOptionValue(txtFrom.Text.Trim());

                cfg.OptionName = "Notifications_Smtp_Server";
                cfg.UpdateOptionValue(txtSMTPServer.Text.Trim());

                cfg.OptionName = "Notifications_Smtp_Port";
                cfg.UpdateOptionValue(iSMTPPort.ToString());

                DataTable dtAlertingList = Session["AlertingList"] as DataTable;
                List<String> listNotifyAddresses = new List<String>();

                // A missing session list (for example an expired session) leaves the stored
                // recipients as they are.
                if (dtAlertingList != null)
                {

                    foreach (DataRow row in dtAlertingList.Rows)
                    {
                        // The addresses are collected in the session table's current sorted order,
                        // and that whole list is handed to UpdateNotifications.
                        listNotifyAddresses.Add(row["Value"].ToString());
                    }

                    NotificationHelper notificationHelper = new NotificationHelper(sDBPath, "tb_NotificationEmailList");
                    notificationHelper.UpdateNotifications(listNotifyAddresses);
                }

                    // This runs after every write, so the native side is told about the change
                    // only once the database holds the new values.
                    ConfigChanged("");
                    ShowSaveSuccessfulNote("Settings Saved");
            }
            catch (Exception ex)
            {
                // The exception message goes through ShowErrorNote, which escapes it for the
                // script literal.
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        protected void cboEmail_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                // Called by the combo box's on-demand loading. The typed text is trimmed, used as
                // the search input for ADEmailList, and each result is appended as an item.
                DebugHelper.LogInfo("AD Email requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox comboxbox = (RadComboBox)o;
                ADEmailList emailList = new ADEmailList(e.Text.Trim());
                foreach (string sEmail in emailList.EmailList)
                {
                    RadComboBoxItem item = new RadComboBoxItem(sEmail);
                    comboxbox.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

    }
}
