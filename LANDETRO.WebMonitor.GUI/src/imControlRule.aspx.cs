/*
 * Backs the page that creates, clones and edits an IM control rule. It loads the rule from the
 * configuration database into controls and Session, lets the user edit it, and writes it back
 * through PolicyHelper. Page_Load reads the ID and Edit query values into Session and calls
 * LoadConfiguration once per visit. The Populate methods fill the "UsersList", "NotificationsList"
 * and "DownloadControlRuleFileTypes" Session entries, and the grid and add handlers then change
 * those tables in place. SaveConfiguration reads the same Session entries and the IM checkboxes,
 * rewrites the rule's rows in each table, and then calls the native ConfigChanged export.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using System.Runtime.InteropServices;

using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.ActiveDirectory;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class imControlRule : ParentPage
    {
        /// <summary>
        /// Entry point in wmlh.dll, called only by SaveConfiguration after every table write has
        /// run. It is passed the literal "LiveRules", and the int it returns is only logged, so a
        /// nonzero result still leads to the "Settings Saved" note.
        /// </summary>
        [DllImport("wmlh.dll", EntryPoint = "ConfigChanged")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        /// <summary>
        /// Does the full setup only on the first GET of the page. On postbacks and callbacks the
        /// controls keep their state and the lists stay in Session, so setup is skipped and only
        /// the radio script and error labels are refreshed.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                String sApplicationPath = Request.PhysicalApplicationPath;
                // The chat and file checkboxes get an empty display style only when msntest.tmp
                // exists in the application root. TrimEnd removes a trailing backslash so the
                // joined path has exactly one separator.
                if (System.IO.File.Exists(sApplicationPath.TrimEnd('\\') + @"\msntest.tmp"))
                {
                    chkChat.Attributes.Add("Style", "display:");
                    chkFileIn.Attributes.Add("Style", "display:");
                    chkFileOut.Attributes.Add("Style", "display:");
                }

                string ruleID = "";

                // Rerunning this block on a postback would reload the rule from the database and
                // throw away the user's unsaved edits in the Session lists.
                if (!Page.IsPostBack && !Page.IsCallback)
                {
                    grdUsers.EmptyDataText = "No records available.";
                    grdNotifications.EmptyDataText = "No records available.";
                    // The dropdown values "user", "group" and "ip" are the strings that
                    // cboUserTypes_SelectedIndexChanged and btnUsersAdd_Click test for, so
                    // renaming one breaks both handlers.
                    cboUserTypes.Items.Clear();
                    ListItem userItem = new ListItem("User", "user");
                    cboUserTypes.Items.Add(userItem);
                    ListItem groupItem = new ListItem("Group", "group");
                    cboUserTypes.Items.Add(groupItem);
                    ListItem ipItem = new ListItem("IP", "ip");
                    cboUserTypes.Items.Add(ipItem);

                    // Each of these edits shows the client-side unsaved-settings note at once,
                    // with no round trip; the server shows the same note through
                    // ShowAttentionNote.
                    txtName.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtDescription.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtAdminNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtUserNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    chkNotifyAdmins.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkNotifyUsers.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");

                    // A missing ID becomes the empty string. LoadConfiguration treats that as a
                    // new rule and loads defaults, and SaveConfiguration then inserts a new row.
                    ruleID = Request.Params["ID"];
                    if (ruleID == null)
                    {
                        ruleID = "";
                    }

                    
                    // Only the exact string "true" later leads to an update of an existing row. A
                    // missing or empty value becomes "false", and any other value (for example
                    // "yes") matches neither test in SaveConfiguration, so it takes the insert
                    // path.
                    String IsEdit = Request.Params["Edit"];
                    if (String.IsNullOrEmpty(IsEdit))
                    {
                        IsEdit = "false"; //this means is a new rule created using the clone button
                    }
                    
                    // Both sides are lowercased, so the fixed GUID matches in any letter case,
                    // with or without braces. A match disables the name, description and
                    // user-adding inputs and hides lblDefaultText.
                    if (ruleID.ToLower() == "{A661C127-84AB-4b1d-9C6B-F2179BB0DA16}".ToLower() || 
                        ruleID.ToLower() == "A661C127-84AB-4b1d-9C6B-F2179BB0DA16".ToLower())
                    {
                        txtName.Enabled = false;
                        txtDescription.Enabled = false;
                        btnUsersAdd.Enabled = false;
                        cboUserTypes.Enabled = false;
                        cboUsersUser.Enabled = false;

                        lblDefaultText.Visible = false;
                    }
                    // This test runs after the GUID test, so Edit=false re-enables every input and
                    // shows lblDefaultText again, even for the fixed ID. Only with Edit=true does
                    // that lock stay in place.
                    if (IsEdit.Equals("false"))
                    {
                        txtName.Enabled = true;
                        txtDescription.Enabled = true;
                        btnUsersAdd.Enabled = true;
                        cboUserTypes.Enabled = true;
                        cboUsersUser.Enabled = true;
                        lblDefaultText.Visible = true;
                    }

                    // RuleID and PreviousRuleID start out equal. SaveConfiguration gives RuleID a
                    // new GUID when it inserts, so a second save of the same clone sees two
                    // different values and updates the row it just inserted instead of inserting
                    // another one.
                    Session["PreviousRuleID"] = ruleID;
                    Session["RuleID"] = ruleID;
                    Session["Edit"] = IsEdit;
                    //continue loading the configuration as normal...

                    LoadConfiguration();

                    // Focus applies only to this first render; postbacks leave focus to the
                    // browser.
                    txtName.Focus();
                }
                else
                {
                    // PopulateIMControl queues this script only during the first load. It is
                    // queued again here on each postback while the Yes radio stays checked.
                    if (RdBtnIMAllYes.Checked)
                    {
                        RadAjaxManager.ResponseScripts.Add("DisableRadioButtons2(document.getElementById('RdBtnIMAllYes'))");
                    }

                    // Clears messages left from the previous request; a handler that runs later in
                    // this request may set new ones.
                    ClearErrorLabels();
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and not shown, so the page renders with whatever was set
                // before the failure.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #region General Tab
        /// <summary>
        /// Copies the rule's name, description, both notification messages and both notify flags
        /// from the policy table into the General tab controls. It does nothing when helper is
        /// null, which LoadConfiguration passes only for new rules.
        /// </summary>
        private void PopulateGeneral(PolicyHelper helper, String policyID)
        {
            try
            {
                if (helper != null)
                {
                    // The helper is shared across the Populate calls in LoadConfiguration, and
                    // each call points it at its own table before querying. Without this line the
                    // query would run against the table left by the previous call.
                    helper.TableName = "tb_DownloadControlPolicies";
                    Hashtable generalInfo = helper.GetPolicyGeneralInfo(policyID);
                    txtName.Text = generalInfo["name"].ToString();
                    txtDescription.Text = generalInfo["description"].ToString();
                    txtAdminNotificationMessage.Text = generalInfo["admin_notification_message"].ToString();
                    txtUserNotificationMessage.Text = generalInfo["user_notification_message"].ToString();
                    // Convert.ToBoolean accepts a bool, a numeric 0 or 1, or the strings
                    // "True"/"False"; any other stored value throws and lands in the catch.
                    chkNotifyAdmins.Checked = Convert.ToBoolean(generalInfo["notify_admins"]);
                    chkNotifyUsers.Checked = Convert.ToBoolean(generalInfo["notify_users"]);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Users tab

        #region Populate Users List

        /// <summary>
        /// Builds the users table for the rule and stores it in Session["UsersList"], the table the
        /// add, delete and save code all work on. With a null helper (a new rule) the table has
        /// columns but no rows.
        /// </summary>
        private void PopulateUsers(PolicyHelper helper, String policyID)
        {
            try
            {
                // The entry is cleared before anything else, so a failure partway through leaves
                // null rather than a previous rule's list. WebFormIsValid then treats the null
                // list as empty and blocks the save.
                Session["UsersList"] = null;

                DataTable dtList = new DataTable("table");

                // The column order Icon, Value, DisplayName, ItemType, Delete is relied on by
                // PopulateUsersList, which sorts by column index 2 and then 1.
                DataColumn Icon = new DataColumn("Icon", typeof(System.String));
                dtList.Columns.Add(Icon);

                Icon = new DataColumn("Value", typeof(System.String));
                dtList.Columns.Add(Icon);

                Icon = new DataColumn("DisplayName", typeof(System.String));
                dtList.Columns.Add(Icon);

                Icon = new DataColumn("ItemType", typeof(System.String));
                dtList.Columns.Add(Icon);

                Icon = new DataColumn("Delete", typeof(System.String));
                dtList.Columns.Add(Icon);

                if (helper != null)
                {
                    helper.TableName = "tb_DownloadControlPoliciesUsers";
                    // Each returned row must have item_value and item_type columns. The direct
                    // string cast throws on a DBNull item_value, which drops every remaining row
                    // through the catch.
                    DataTable users = helper.GetPolicyUsers(policyID);

                    for (int k = 0; k < users.Rows.Count; k++)
                    {
                        string userText = (string)users.Rows[k]["item_value"];
                        string type = users.Rows[k]["item_type"].ToString();
                        DataRow newRow = dtList.NewRow();

                        // An item_type outside these four cases still gets a row, but its Icon and
                        // ItemType stay unset, and SaveConfiguration later writes that unset
                        // ItemType back as an empty string.
                        switch (type)
                        {
                            case "user":
                                newRow["Icon"] = @"images/singleuser16.gif";
                                newRow["ItemType"] = "user";
                                break;
                            case "group":
                                newRow["Icon"] = @"images/multiuser16.gif";
                                newRow["ItemType"] = "group";
                                break;
                            case "ip":
                                newRow["Icon"] = @"images/singleip16.gif";
                                newRow["ItemType"] = "ip";
                                break;
                            case "iprange":
                                newRow["Icon"] = @"images/multiip16.gif";
                                newRow["ItemType"] = "iprange";
                                break;
                        }
                        newRow["Value"] = userText;
                        newRow["Delete"] = @"images/remove16.gif";

                        // The stored value "allusers" is shown as "All users".
                        // grdUsers_RowDataBound hides the delete button on that exact text, and
                        // btnUsersAdd_Click refuses to add a user or group with that name.
                        if (userText == "allusers")
                        {
                            newRow["DisplayName"] = "All users";
                        }
                        else
                        {
                            newRow["DisplayName"] = userText;
                        }

                        dtList.Rows.Add(newRow);
                    }
                }

                Session["UsersList"] = dtList;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Reads Session["UsersList"], stores a sorted copy back in Session, and binds grdUsers. It
        /// must run after PopulateUsers or after a change to the table; a null entry throws, and
        /// the exception is only logged.
        /// </summary>
        private void PopulateUsersList()
        {
            try
            {
                DataTable dtList = Session["UsersList"] as DataTable;

                DataView dv = dtList.DefaultView;
                // Sorts by DisplayName and then by Value. For example, rows with display names
                // "bob" and "alice" come out as alice, bob, and two rows with the same display
                // name are ordered by their values.
                dv.Sort = "[" + dtList.Columns[2].ColumnName + "],[" + dtList.Columns[1].ColumnName + "] asc";

                // ToTable copies the view's rows in sorted order into a new table, and that copy
                // replaces the Session entry.
                DataTable dtSorted = dtList.DefaultView.ToTable();

                Session["UsersList"] = dtSorted;

                grdUsers.DataSource = dtList;
                grdUsers.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        /// <summary>
        /// Removes the deleted row from the Session table and rebinds; nothing reaches the database
        /// until Save. e.RowIndex is a position in the grid and is used directly as an index into
        /// the Session table, so the two must list rows in the same order.
        /// </summary>
        protected void grdUsers_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dtData = Session["UsersList"] as DataTable;
                dtData.Rows.RemoveAt(e.RowIndex);
                PopulateUsersList();

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sets up the delete image button for each data row: the "All users" row gets none, and
        /// every other row gets hover images and the client-side unsaved note.
        /// </summary>
        protected void grdUsers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    //Hides delete button for 'AllUsers'
                    if (e.Row.Cells[1].Text.Trim() == "All users")
                    {
                        // The comparison uses the second cell's text, which must hold the display
                        // name produced by PopulateUsers for this check to match.
                        ImageButton deleteBtn = (ImageButton)e.Row.FindControl("btnUsersDelete");
                        if (deleteBtn != null)
                        {
                            deleteBtn.Visible = false;
                        }
                        // Returning early skips the hover and click setup, which the hidden button
                        // does not need.
                        return;
                    }
                    else
                    {
                        ImageButton deleteBtn = (ImageButton)e.Row.FindControl("btnUsersDelete");
                        if (deleteBtn != null)
                        {
                            deleteBtn.Attributes.Add("onmouseover", @"this.src='Images/removelight16.gif';");
                            deleteBtn.Attributes.Add("onmouseout", @"this.src='Images/remove16.gif';");
                            deleteBtn.OnClientClick = "DisplayAB('This page has unsaved settings');";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #region UI interaction

        /// <summary>
        /// Shows only the input that matches the chosen type and clears its text, so a value typed
        /// for one type is not carried over to another. The "iprange" branch shows the panel with
        /// both range boxes.
        /// </summary>
        protected void cboUserTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {

                if (cboUserTypes.SelectedValue == "user")
                {
                    cboUsersUser.Text = String.Empty;
                    cboUsersUser.Visible = true;
                    cboUsersGroup.Visible = false;
                    txtUsersIP.Visible = false;
                    pnlUsersIPRange.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "group")
                {
                    cboUsersUser.Visible = false;
                    cboUsersGroup.Text = String.Empty;
                    cboUsersGroup.Visible = true;
                    txtUsersIP.Visible = false;
                    pnlUsersIPRange.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "ip")
                {
                    cboUsersUser.Visible = false;
                    cboUsersGroup.Visible = false;
                    txtUsersIP.Text = String.Empty;
                    txtUsersIP.Visible = true;
                    pnlUsersIPRange.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "iprange")
                {
                    cboUsersUser.Visible = false;
                    cboUsersGroup.Visible = false;
                    txtUsersIP.Visible = false;
                    pnlUsersIPRange.Visible = true;
                    txtUsersIPFrom.Text = String.Empty;
                    txtUsersIPTo.Text = String.Empty;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Validates the current input for the selected type and, if it passes, adds one row to
        /// Session["UsersList"] and rebinds the grid. On any failure the row is dropped, the reason
        /// goes to lblUsersError, and the inputs keep their text so the user can correct it.
        /// </summary>
        protected void btnUsersAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool allOK = false;
                DataTable dtUsersList = Session["UsersList"] as DataTable;
                // NewRow creates a row that fits the table's columns but does not add it; it joins
                // the table only through Rows.Add below, so a rejected entry leaves no trace.
                DataRow dtRow = dtUsersList.NewRow();

                if (dtUsersList != null)
                {
                    if (cboUserTypes.SelectedValue == "user")
                    {
                        // The duplicate check runs first, so a repeated entry reports "already in
                        // list" even when it would also fail the later checks.
                        if (!ValidatorMethods.IsValueInList(dtUsersList, cboUsersUser.Text))
                        {
                            // Blank names and "All users" in any letter case are rejected. That
                            // text is the display name of the allusers row, and
                            // grdUsers_RowDataBound matches rows by it.
                            if (cboUsersUser.Text.Trim() != "" && cboUsersUser.Text.Trim().ToLower() != "All users".ToLower())
                            {
                                dtRow["Icon"] = @"images/singleuser16.gif";
                                dtRow["ItemType"] = "user";
                                dtRow["Value"] = cboUsersUser.Text.Trim();
                                dtRow["DisplayName"] = cboUsersUser.Text.Trim();
                                dtRow["Delete"] = @"images/remove16.gif";
                                allOK = true;
                            }
                            else
                            {
                                allOK = false;
                                lblUsersError.Text = "Invalid User!";
                            }
                        }
                        else
                        {
                            allOK = false;
                            lblUsersError.Text = "User already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "group")
                    {
                        if (!ValidatorMethods.IsValueInList(dtUsersList, cboUsersGroup.Text))
                        {
                            if (cboUsersGroup.Text.Trim() != "" && cboUsersGroup.Text.Trim().ToLower() != "All users".ToLower())
                            {
                                dtRow["Icon"] = @"images/multiuser16.gif";
                                dtRow["ItemType"] = "group";
                                dtRow["Value"] = cboUsersGroup.Text.Trim();
                                dtRow["DisplayName"] = cboUsersGroup.Text.Trim();
                                dtRow["Delete"] = @"images/remove16.gif";
                                allOK = true;
                            }
                            else
                            {
                                allOK = false;
                                lblUsersError.Text = "Invalid Group!";
                            }
                        }
                        else
                        {
                            allOK = false;
                            lblUsersError.Text = "Group already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "ip")
                    {
                        if (!ValidatorMethods.IsValueInList(dtUsersList, txtUsersIP.Text))
                        {
                            if (ValidatorMethods.IPValid(txtUsersIP.Text.Trim()))
                            {
                                dtRow["Icon"] = @"images/singleip16.gif";
                                dtRow["ItemType"] = "ip";
                                dtRow["Value"] = txtUsersIP.Text.Trim();
                                dtRow["DisplayName"] = txtUsersIP.Text.Trim();
                                dtRow["Delete"] = @"images/remove16.gif";
                                allOK = true;
                            }
                            else
                            {
                                allOK = false;
                                lblUsersError.Text = "Invalid IP Address!";
                            }
                        }
                        else
                        {
                            allOK = false;
                            lblUsersError.Text = "IP already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "iprange")
                    {
                        if (ValidatorMethods.IPValid(txtUsersIPFrom.Text.Trim()) && ValidatorMethods.IPValid(txtUsersIPTo.Text.Trim()))
                        {
                            dtRow["Icon"] = @"images/multiip16.gif";
                            dtRow["ItemType"] = "iprange";
                            dtRow["Value"] = txtUsersIPFrom.Text.Trim() + " - " + txtUsersIPTo.Text.Trim();
                            dtRow["DisplayName"] = txtUsersIPFrom.Text.Trim() + " - " + txtUsersIPTo.Text.Trim();
                            dtRow["Delete"] = @"images/remove16.gif";
                            allOK = true;
                        }
                        else
                        {
                            allOK = false;
                            lblUsersError.Text = "Invalid IP Address Range!";
                        }
                    }

                    // Only a successful add rebinds, shows the attention note, and clears every
                    // input and the error label. A failed add keeps the typed text so it can be
                    // corrected.
                    if (allOK)
                    {
                        dtUsersList.Rows.Add(dtRow);
                        PopulateUsersList();
                        ShowAttentionNote("This page has unsaved settings");
                        cboUsersUser.Text = String.Empty;
                        cboUsersGroup.Text = String.Empty;
                        txtUsersIP.Text = String.Empty;
                        txtUsersIPFrom.Text = String.Empty;
                        txtUsersIPTo.Text = String.Empty;
                        lblUsersError.Text = String.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Queues a DisplayWB call into the current response through RadAjaxManager. The message is
        /// encoded for the single-quoted JavaScript string it is placed in.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            // The message is encoded for the single-quoted JS string it is put in.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        /// <summary>
        /// Each Hide and Show helper only queues a client function call for this response; the
        /// function itself runs in the browser.
        /// </summary>
        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        /// <summary>
        /// Queues DisplayMB with the message inserted directly between single quotes. Callers pass
        /// only the fixed text "Settings Saved".
        /// </summary>
        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }

        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        /// <summary>
        /// Callers pass only the fixed unsaved-settings text, which is inserted directly between
        /// single quotes.
        /// </summary>
        private void ShowAttentionNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }

        #region Configuration Validation
        /// <summary>
        /// Saves only when the live-rules check reports no lock and WebFormIsValid passes. An
        /// invalid form shows a message and switches to the tab that holds the problem.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // When FileHelper.CheckForLiveRules returns true, only the error note is shown and
                // nothing is validated or written.
                if (FileHelper.CheckForLiveRules(this.Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                }
                else
                {
                    DataTable dtPolicySettings = Session["UsersList"] as DataTable;

                    string validationString = string.Empty;

                    // Session["RuleID"] is set on the first load. If the session has expired it is
                    // null, ToString throws, and the catch only logs the error.
                    string id = Session["RuleID"].ToString();

                    bool usersEmpty = false;

                    // WebFormIsValid sets usersEmpty and, for an empty users list, already selects
                    // the Users tab. The branch below uses usersEmpty so it does not move the user
                    // away from that tab.
                    bool validForm = WebFormIsValid(out usersEmpty);
                    if (validForm && validationString != string.Empty)
                    {
                        SaveConfiguration();
                    }
                    else if (!validForm)
                    {
                        MessageBox.Show("Some required fields are empty!");
                        //if users are empty, the users tab is already selected, else select rule...
                        if (!usersEmpty)
                        {
                            // Select Rule Tab
                            tabMain.Tabs[0].Selected = true;
                            // With validators failing and the users list not empty, the problem is
                            // on the Rule tab, so the first tab and its page view are selected
                            // together.
                            RadPageView1.Selected = true;
                        }
                    }
                    else if (validForm && validationString == string.Empty)
                    {
                        SaveConfiguration();
                    }
                }
             }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Leaves without saving. The Session lists stay behind until the next LoadConfiguration
        /// replaces them.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            Response.Redirect("imControlRules.aspx");
        }

        /// <summary>
        /// Returns false when any page validator failed or the users list is null or has zero rows.
        /// usersEmpty is true only in the second case, which also selects the Users tab (index 2)
        /// and RadPageView3.
        /// </summary>
        private bool WebFormIsValid(out bool usersEmpty)
        {
            usersEmpty = false;
            bool isValid = true;

            // Clearing first means only the errors found by this check are shown.
            ClearErrorLabels();

            // IsValid reflects the page's validators, such as valrName on txtName. It has been set
            // by the time a button handler calls this method.
            if (!IsValid)
                isValid = false;

            DataTable users = Session["UsersList"] as DataTable;
            // A missing list, which means the users failed to load, fails the same as a list
            // with zero rows.
            if (users == null || users.Rows.Count == 0)
            {
                lblUsersError.Text = "List cannot be empty!";
                isValid = false;
                usersEmpty = true;

                // Select Users Tab
                tabMain.Tabs[2].Selected = true;
                RadPageView3.Selected = true;
            }

            return isValid;
        }

        /// <summary>
        /// Called after a failed load to make the page read-only. Each control type gets a matching
        /// disabled CSS class.
        /// </summary>
        private void DisableAllControls()
        {
            try
            {
                // Form.Controls holds only the form's direct children, so controls inside
                // containers such as the tab page views are not visited by this loop.
                foreach (Control ctrl in Form.Controls)
                {
                    if (ctrl is Button)
                    {
                        Button btn = (Button)ctrl;
                        if (btn.ID != btnCancel.ClientID)
                        {
                            btn.Enabled = false;
                            btn.CssClass = "button button_disabled";
                        }
                    }
                    if (ctrl is TextBox)
                    {
                        TextBox txt = (TextBox)ctrl;
                        txt.Enabled = false;
                        txt.CssClass = "editbox editbox_disabled";
                    }
                    if (ctrl is ListBox)
                    {
                        ListBox lst = (ListBox)ctrl;
                        lst.Enabled = false;
                        lst.CssClass = "editbox editbox_disabled";
                    }
                    if (ctrl is RadioButton)
                    {
                        RadioButton rad = (RadioButton)ctrl;
                        rad.Enabled = false;
                        rad.CssClass = "radio_button radio_button_disabled";
                    }
                    if (ctrl is CheckBox)
                    {
                        CheckBox chk = (CheckBox)ctrl;
                        chk.Enabled = false;
                        chk.CssClass = "checkbox checkbox_disabled";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Only the users error label is cleared here; lblNotificationsError keeps its text until
        /// btnNotificationsAdd_Click succeeds.
        /// </summary>
        private void ClearErrorLabels()
        {
            lblUsersError.Text = string.Empty;
        }
        #endregion

        /// <summary>
        /// Load-on-demand handler for the user combo: each name in the list built from the trimmed
        /// text the user typed becomes one item.
        /// </summary>
        protected void cboUsersUser_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Users requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox me = (RadComboBox)o;
                var users = new ADUserList(e.Text.Trim());

                foreach (var s in users.UserList)
                {
                    var item = new RadComboBoxItem(s);
                    me.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Same as the user handler, but fills the group combo from the group list built for the
        /// typed text.
        /// </summary>
        protected void cboUsersGroup_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Group requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox me = (RadComboBox)o;
                var groups = new ADGroupList(e.Text.Trim());

                foreach (var s in groups.GroupList)
                {
                    var item = new RadComboBoxItem(s);
                    me.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #endregion

        #region Notifications Tab

        /// <summary>
        /// Adds one validated email address to Session["NotificationsList"] and rebinds. Duplicates
        /// and invalid addresses set lblNotificationsError and add nothing.
        /// </summary>
        protected void btnNotificationsAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool allOK = false;
                DataTable dtList = Session["NotificationsList"] as DataTable;
                DataRow dtRow = dtList.NewRow();

                if (dtList != null)
                {
                    // The duplicate check runs before the format check, so a repeated address
                    // always reports "already in list".
                    if (!ValidatorMethods.IsValueInList(dtList, cboNotificationsEmail.Text))
                    {
                        if (ValidatorMethods.EmailValid(cboNotificationsEmail.Text.Trim()))
                        {
                            dtRow["Icon"] = @"images/emailaddress.gif";
                            dtRow["ItemType"] = "email";
                            dtRow["Value"] = cboNotificationsEmail.Text.Trim();
                            dtRow["Delete"] = @"images/remove16.gif";
                            allOK = true;
                        }
                        else
                        {
                            allOK = false;
                            lblNotificationsError.Text = "Invalid Email Address!";
                        }
                    }
                    else
                    {
                        allOK = false;
                        lblNotificationsError.Text = "Email Address already in list!";
                    }
                }

                // This sits outside the null check, but allOK can only be true when a row was
                // built inside it.
                if (allOK)
                {
                    dtList.Rows.Add(dtRow);
                    // Rebinding here also replaces the Session entry with the sorted copy made in
                    // PopulateNotificationsList.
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

        #region Populate Notifications List

        /// <summary>
        /// Builds the notification email table in Session["NotificationsList"]. An existing rule
        /// (non-null helper) loads its stored addresses. A new rule gets the default message texts
        /// and the addresses from nHelper. With both helpers null the table is empty.
        /// </summary>
        private void PopulateNotifications(PolicyHelper helper, String policyID, NotificationHelper nHelper)
        {
            try
            {
                // Cleared first so a failure leaves null instead of the previous rule's list.
                Session["NotificationsList"] = null;

                DataTable dtList = new DataTable("table");

                DataColumn Icon = new DataColumn("Icon", typeof(System.String));
                dtList.Columns.Add(Icon);

                Icon = new DataColumn("Value", typeof(System.String));
                dtList.Columns.Add(Icon);

                Icon = new DataColumn("ItemType", typeof(System.String));
                dtList.Columns.Add(Icon);

                Icon = new DataColumn("Delete", typeof(System.String));
                dtList.Columns.Add(Icon);
                // The columns are Icon, Value, ItemType, Delete; PopulateNotificationsList sorts
                // by index 1, which is Value.
                if (helper != null)
                {
                    helper.TableName = "tb_DownloadControlPoliciesNotifications";
                    DataTable notifications = helper.GetPolicyNotifications(policyID);

                    for (int k = 0; k < notifications.Rows.Count; k++)
                    {
                        string emailText = notifications.Rows[k]["email_address"].ToString();
                        DataRow newRow = dtList.NewRow();

                        newRow["Icon"] = @"images/emailaddress.gif";
                        newRow["ItemType"] = "email";
                        newRow["Value"] = emailText;
                        newRow["Delete"] = @"images/remove16.gif";

                        dtList.Rows.Add(newRow);
                    }

                    // The add button is enabled only when notify-admins is checked. That checkbox
                    // is set by PopulateGeneral, which LoadConfiguration calls earlier, so this
                    // order of calls must be kept.
                    if (chkNotifyAdmins.Checked)
                    {
                        btnNotificationsAdd.Enabled = true;
                        btnNotificationsAdd.CssClass = "button";
                    }
                }
                else
                {
                    // A new rule starts with these default messages. The admin message holds
                    // placeholder text that asks the user to put in the policy name.
                    txtAdminNotificationMessage.Text = "A user tried to use instant messaging communications that breaches an IM control policy, LANDETRO WebMonitor blocked access to this content."
                        +Environment.NewLine+Environment.NewLine+"IM Control policy breached: (Replace enclosed text with this policy name)";
                    txtUserNotificationMessage.Text = "The instant messaging service you tried to use breached a LANDETRO WebMonitor IM Control Policy, and thus was blocked.";

                    if (nHelper != null)
                    {
                        // The addresses from the configured notification email list become the
                        // starting recipients of a new rule, and the user can remove or extend
                        // them before saving.
                        List<string> emails = nHelper.GetEmailAddresses();

                        for (int k = 0; k < emails.Count; k++)
                        {
                            string emailText = emails[k];
                            DataRow newRow = dtList.NewRow();

                            newRow["Icon"] = @"images/emailaddress.gif";
                            newRow["ItemType"] = "email";
                            newRow["Value"] = emailText;
                            newRow["Delete"] = @"images/remove16.gif";

                            dtList.Rows.Add(newRow);
                        }
                    }
                }
                Session["NotificationsList"] = dtList;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sorts the notification table by address, stores the sorted copy in Session, and rebinds
        /// grdNotifications. For example, "b@x" and "a@x" are stored as a@x, b@x.
        /// </summary>
        private void PopulateNotificationsList()
        {
            try
            {
                DataTable dtList = Session["NotificationsList"] as DataTable;

                dtList.DefaultView.Sort = "[" + dtList.Columns[1].ColumnName + "] asc";

                DataTable dtSorted = dtList.DefaultView.ToTable();

                Session["NotificationsList"] = dtSorted;

                grdNotifications.DataSource = dtList;
                grdNotifications.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        /// <summary>
        /// Same in-memory delete as the users grid: the grid row index is used directly on the
        /// Session table, and nothing is written until Save.
        /// </summary>
        protected void grdNotifications_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dtData = Session["NotificationsList"] as DataTable;
                dtData.Rows.RemoveAt(e.RowIndex);
                PopulateNotificationsList();

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Gives every notification row hover images and the client-side unsaved note; unlike the
        /// users grid, no row is exempt.
        /// </summary>
        protected void grdNotifications_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton deleteBtn = (ImageButton)e.Row.FindControl("btnNotificationsDelete");
                    deleteBtn.Attributes.Add("onmouseover", @"this.src='Images/removelight16.gif';");
                    deleteBtn.Attributes.Add("onmouseout", @"this.src='Images/remove16.gif';");
                    deleteBtn.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Load-on-demand handler that fills the email combo from the email list built for the
        /// typed text.
        /// </summary>
        protected void cboNotificationsEmail_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Email requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox me = (RadComboBox)o;
                var emailList = new ADEmailList(e.Text.Trim());

                foreach (var s in emailList.EmailList)
                {
                    var item = new RadComboBoxItem(s);
                    me.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Downloads & Uploads tab

        /// <summary>
        /// Reads every known file type into FileType objects and stores them in
        /// Session["DefaultFileTypes"]. PopulateFileTypesArray iterates that list, so this must run
        /// first.
        /// </summary>
        private void LoadFileTypes(PolicyHelper helper)
        {
            try
            {
                ArrayList list = new ArrayList();
                DataTable dt = helper.GetFileTypes();

                FileType fileType;
                foreach (DataRow row in dt.Rows)
                {
                    fileType = new FileType();
                    fileType.File_Type = row["filetype_id"].ToString();
                    fileType.Content_Type = row["contenttype"].ToString();
                    fileType.Name = row["name"].ToString();
                    fileType.Description = row["description"].ToString();
                    list.Add(fileType);
                }

                Session["DefaultFileTypes"] = list;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Builds Session["DownloadControlRuleFileTypes"]: one entry per known file type with the
        /// rule's action, or Allow when the rule has none. The entry for ID "0" always comes last.
        /// With a null helper (a new rule) every action is Allow.
        /// </summary>
        private void PopulateFileTypesArray(PolicyHelper helper, String policyID)
        {
            try
            {
                // A direct cast; if LoadFileTypes failed and left no list, the foreach below
                // throws and the whole list is left unset.
                ArrayList fileTypes = (ArrayList)Session["DefaultFileTypes"];
                ArrayList list = new ArrayList();
                DataTable _RuleFileTypes = null;

                if (helper != null)
                {
                    helper.TableName = "tb_DownloadControlPoliciesFileTypes";
                    _RuleFileTypes = helper.GetPolicyFileTypeInfo(policyID, false);
                }

                foreach (FileType ft in fileTypes)
                {
                    // ID "0" is skipped here and appended once after the loop, so it ends up last
                    // no matter where it appears in the list of types.
                    if (ft.File_Type != "0")
                    {
                        if (helper != null)
                        {
                            // If the policy has no row for this type, it starts as Allow, the
                            // same as for a new rule.
                            DownloadControlRuleFileType ruleFileType = FindRuleFileType(_RuleFileTypes, ft.File_Type);
                            if (ruleFileType == null)
                            {
                                ruleFileType = new DownloadControlRuleFileType(ft.File_Type, DownloadControlRuleFileType.FileTypeAction.Allow);
                            }
                            // Types with no row in the policy table enter the list as Allow, the
                            // same as for a new rule, so every known type has exactly one entry.
                            list.Add(ruleFileType);
                        }
                        else
                        {
                            DownloadControlRuleFileType r = new DownloadControlRuleFileType();
                            r.FileTypeID = ft.File_Type;
                            r.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                            list.Add(r);
                        }
                    }
                }
                
                    if (helper != null)
                    {
                        // Whatever FindRuleFileType returns is added as is, whether or not the
                        // policy has a row for "0".
                        DownloadControlRuleFileType ruleFileType = FindRuleFileType(_RuleFileTypes, "0");
                        list.Add(ruleFileType);
                    }
                    else
                    {
                        DownloadControlRuleFileType r = new DownloadControlRuleFileType();
                        r.FileTypeID = "0";
                        r.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                        list.Add(r);
                    }
                                   
                    Session["DownloadControlRuleFileTypes"] = list;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Scans the rule's rows for the first filetype_id that matches after trimming and
        /// lowercasing both sides, and returns it with its action. Returns null when nothing
        /// matches, and also when an exception occurs, which is logged.
        /// </summary>
        private DownloadControlRuleFileType FindRuleFileType(DataTable p_FileTypeList, string p_sFileTypeID)
        {
            DownloadControlRuleFileType ruleFileType = null;
            try
            {
                for (int i = 0; i < p_FileTypeList.Rows.Count; i++)
                {
                    string fileTypeID = p_FileTypeList.Rows[i]["filetype_id"].ToString();
                    if (p_sFileTypeID.Trim().ToLower() == fileTypeID.Trim().ToLower())
                    {
                        ruleFileType = new DownloadControlRuleFileType();
                        // The stored action is read as an int and cast to FileTypeAction, so the
                        // database values must match that enum's numeric values.
                        ruleFileType.Action = (DownloadControlRuleFileType.FileTypeAction)Convert.ToInt32(p_FileTypeList.Rows[i]["action"]);
                        ruleFileType.FileTypeID = fileTypeID;

                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return ruleFileType;
        }

        /// <summary>
        /// Sets the IM controls from the built file type list: IDs 27, 29 and 30 drive chkChat,
        /// chkFileIn and chkFileOut, and ID 31 drives the All Yes/No radios. Other IDs are ignored.
        /// </summary>
        private void PopulateIMControl()
        {
            try
            {
                ArrayList fileTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];

                foreach (DownloadControlRuleFileType ruleFileType in fileTypes)
                {
                    if (ruleFileType.FileTypeID.Equals("27"))
                    {
                        // Any action other than Allow checks the box, so the checkbox means block.
                        // SaveConfiguration maps checked back to Block.
                        if (ruleFileType.Action == DownloadControlRuleFileType.FileTypeAction.Allow)
                        {
                            chkChat.Checked = false;
                        }
                        else
                        {
                            chkChat.Checked = true;
                        }
                    }
                    else if (ruleFileType.FileTypeID.Equals("29"))
                    {
                        if (ruleFileType.Action == DownloadControlRuleFileType.FileTypeAction.Allow)
                        {
                            chkFileIn.Checked = false;
                        }
                        else
                        {
                            chkFileIn.Checked = true;
                        }
                    }
                    else if (ruleFileType.FileTypeID.Equals("30"))
                    {
                        if (ruleFileType.Action == DownloadControlRuleFileType.FileTypeAction.Allow)
                        {
                            chkFileOut.Checked = false;
                        }
                        else
                        {
                            chkFileOut.Checked = true;
                        }
                    }
                    else if (ruleFileType.FileTypeID.Equals("31"))
                    {
                        if (ruleFileType.Action == DownloadControlRuleFileType.FileTypeAction.Allow)
                        {
                            RdBtnIMAllNo.Checked = true;
                        }
                        else
                        {
                            RdBtnIMAllYes.Checked = true;
                            // With Yes checked, the client script that applies that state is
                            // queued for this response; Page_Load queues it again on postbacks.
                            RadAjaxManager.ResponseScripts.Add("DisableRadioButtons2(document.getElementById('RdBtnIMAllYes'))");
                        }
                    }
                }

                // Added after the actions are applied so that changing a box shows the unsaved
                // note in the browser.
                chkChat.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                chkFileIn.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                chkFileOut.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        
        #endregion

        #region Load & Save Configuration

        /// <summary>
        /// Loads the configuration compatible with DBPipe and local policy database.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                //remove any previous error notes
                HideErrorNote();
                // Needs Session["RuleID"], which Page_Load sets just before calling this. An empty
                // ID means a new rule.
                string policyID = Session["RuleID"].ToString();

                // The helper is created once and passed to each Populate call; each one changes
                // TableName before it queries.
                PolicyHelper helper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_FileTypes");
                LoadFileTypes(helper);
                // Both branches build the file type list before PopulateIMControl reads it. In the
                // existing-rule branch, PopulateGeneral runs before PopulateNotifications because
                // that method reads chkNotifyAdmins.
                if (policyID.Trim() != "")
                {
                    PopulateGeneral(helper, policyID);

                    PopulateFileTypesArray(helper, policyID);
                    PopulateIMControl();

                    //populate users list
                    PopulateUsers(helper, policyID);

                    PopulateNotifications(helper, policyID, null);
                }
                else
                {
                    // Passing a null helper makes each Populate method use defaults: every file
                    // type Allow, no users, and default notification texts and emails.
                    PopulateFileTypesArray(null, policyID); //FileType initialization...
                    PopulateIMControl();

                    //populate users list
                    PopulateUsers(null, policyID);

                    NotificationHelper nHelper = new NotificationHelper(DBHelper.GetConfigurationDBPath(Request), "tb_NotificationEmailList");
                    PopulateNotifications(null, policyID, nHelper);
                }

                // Binding is the last step, so both grids show the sorted lists built above.
                PopulateUsersList();
                PopulateNotificationsList();
            }
            catch (Exception ex)
            {
                // The Populate methods catch their own errors, so this catch sees only failures
                // outside them, such as a missing Session entry or a failed helper construction.
                // It disables the controls so no half-loaded rule can be saved.
                ShowErrorNote("Error loading configuration! " + ex.Message);
                DisableAllControls();
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes the rule to the configuration database: the policy row, then its file types,
        /// users and notification emails, then the ConfigChanged call. If any step throws, the
        /// steps already done stay written, the error note shows the exception text, and
        /// ConfigChanged is not called.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                bool addNew = false;
                int order = 0;

                HideErrorNote();
                string policyID = Session["RuleID"].ToString();
                string isEdit = Session["Edit"].ToString();
                string previousPolicyID = Session["PreviousRuleID"].ToString();

                PolicyHelper policyHelper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_DownloadControlPolicies");

                // Since && binds tighter than ||, this updates when the ID is non-empty and Edit
                // is "true", or when Edit is "false" and RuleID differs from PreviousRuleID. A
                // clone's first save has both IDs equal and inserts; its next save finds a new
                // GUID in RuleID and updates.
                if (policyID.Trim() != "" && isEdit.Equals("true") || (isEdit.Equals("false") && !policyID.Equals(previousPolicyID)))
                {
                    addNew = false;
                }
                else
                {
                    addNew = true;
                    ArrayList list = new ArrayList();
                    DataTable _RulePolicyList = policyHelper.GetPolicyList();
                    // Only orders of 10000 or more count, and a new rule goes just after the
                    // highest of them. For example, existing orders 5, 10001 and 10003 give 10004;
                    // if none are 10000 or above, the order is 10001.
                    int rankTmp = 0;
                    foreach (DataRow policyRow in _RulePolicyList.Rows)
                    {
                        rankTmp = Convert.ToInt32(policyRow["order"]);
                        if (rankTmp >= 10000)
                            list.Add(rankTmp);
                    }

                    if (list.Count == 0)
                    {
                        order = 10001;
                    }
                    else
                    {
                        list.Sort();
                        order = Convert.ToInt32(list[list.Count - 1]) + 1;
                    }
                }


                if (addNew)
                {
                    // The new GUID also becomes RuleID in Session, which turns later saves in this
                    // session into updates.
                    Session["RuleID"] = Guid.NewGuid().ToString();
                    policyID = Session["RuleID"].ToString();

                    policyHelper.InsertNewPolicy(policyID, txtName.Text.Trim(), txtDescription.Text.Trim(), true, order,
                                                       chkNotifyUsers.Checked, chkNotifyAdmins.Checked,
                                                       txtAdminNotificationMessage.Text.Trim(), txtUserNotificationMessage.Text.Trim(), "");

                }
                else
                {
                    policyHelper.UpdatePolicy(policyID, txtName.Text.Trim(), txtDescription.Text.Trim(), chkNotifyUsers.Checked, chkNotifyAdmins.Checked, txtAdminNotificationMessage.Text.Trim(), txtUserNotificationMessage.Text.Trim(), "");
                }

                //Save FileTypes
                policyHelper.TableName = "tb_DownloadControlPoliciesFileTypes";
                ArrayList ruleFileTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];

                // Updates delete the rule's existing file type rows first and then write the full
                // list again, so every type present in the list ends up with exactly one row.
                if (!addNew)
                {
                    policyHelper.DeletePolicyFileTypes(policyID);
                }
                DataTable allFileTypes = new DataTable();
                DataColumn filetype_id = new DataColumn("filetype_id", typeof(System.String));
                allFileTypes.Columns.Add(filetype_id);
                filetype_id = new DataColumn("action", typeof(System.Int32));
                allFileTypes.Columns.Add(filetype_id);

                DataRow row;

                // Each entry's action is reset from the current controls and not from the loaded
                // values: 27, 29, 30 and 31 follow their controls, and every other type is written
                // as Allow.
                foreach (DownloadControlRuleFileType r in ruleFileTypes)
                {
                    // Resolve each Instant Messaging "type" from the UI startup controls, into array of files... 
                    if (r.FileTypeID.Equals("27"))  //27 Chat
                    {
                        if (chkChat.Checked)
                        {
                            r.Action = DownloadControlRuleFileType.FileTypeAction.Block;
                        }
                        else
                        {
                            r.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                        }
                    }
                    else if (r.FileTypeID.Equals("29"))  //29 File In
                    {
                        if (chkFileIn.Checked)
                        {
                            r.Action = DownloadControlRuleFileType.FileTypeAction.Block;
                        }
                        else
                        {
                            r.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                        }
                    }
                    else if (r.FileTypeID.Equals("30"))  //30 File Out
                    {
                        if (chkFileOut.Checked)
                        {
                            r.Action = DownloadControlRuleFileType.FileTypeAction.Block;
                        }
                        else
                        {
                            r.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                        }
                    }
                    else if (r.FileTypeID.Equals("31"))  //31 All
                    {
                        if (RdBtnIMAllYes.Checked)
                        {
                            r.Action = DownloadControlRuleFileType.FileTypeAction.Block;
                        }
                        else
                        {
                            r.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                        }
                    }
                    else
                    {
                        r.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                    }

                    //'28' is left out here and added together with '27' below
                    if (!r.FileTypeID.Equals("28"))
                    {
                        row = allFileTypes.NewRow();
                        row["action"] = (int)r.Action;
                        row["filetype_id"] = r.FileTypeID;
                        allFileTypes.Rows.Add(row);
                    }

                    //'27' represents 'chat'
                    //'28' ('in' types 'attachements') always takes the same action as 'chat'
                    if (r.FileTypeID.Equals("27"))
                    {
                        // This row goes in right after the 27 row with the same action; for
                        // example, checking chkChat writes Block for both 27 and 28.
                        row = allFileTypes.NewRow();
                        row["action"] = (int)r.Action;
                        row["filetype_id"] = 28;
                        allFileTypes.Rows.Add(row);
                    }
                }

                // The table passed here holds one row per file type in the Session list except 28,
                // plus the 28 row added next to 27.
                policyHelper.SavePolicyFileTypes(policyID, allFileTypes, false);

                //save Users list
                policyHelper.TableName = "tb_DownloadControlPoliciesUsers";

                // Runs only for updates, against the users table that TableName was just set to,
                // so the list saved below replaces the rule's old user rows.
                if (!addNew)
                {
                    policyHelper.DeletePolicyContentTypes(policyID);
                }

                DataTable mergedUsers = new DataTable();
                DataColumn item_value = new DataColumn("item_value", typeof(System.String));
                mergedUsers.Columns.Add(item_value);
                item_value = new DataColumn("item_type", typeof(System.String));
                mergedUsers.Columns.Add(item_value);

                DataTable dtUsersList = Session["UsersList"] as DataTable;

                // A missing users list saves zero user rows here. btnSave_Click reaches this point
                // only after WebFormIsValid has rejected a null or empty list.
                if (dtUsersList != null)
                {
                    foreach (DataRow dataRow in dtUsersList.Rows)
                    {
                        string userVal = dataRow["Value"].ToString();
                        string userType = dataRow["ItemType"].ToString();
                        row = mergedUsers.NewRow();
                        row["item_value"] = userVal;
                        row["item_type"] = userType;
                        mergedUsers.Rows.Add(row);
                    }
                }
                policyHelper.SavePolicyUsers(policyID, mergedUsers);

                //save Notifications list
                policyHelper.TableName = "tb_DownloadControlPoliciesNotifications";

                if (!addNew)
                {
                    policyHelper.DeletePolicyNotifications(policyID);
                }

                List<string> emails = new List<string>();

                // The same variable now holds the notifications table; only its Value column is
                // read.
                dtUsersList = Session["NotificationsList"] as DataTable;

                if (dtUsersList != null)
                {
                    foreach (DataRow dataRow in dtUsersList.Rows)
                    {
                        string emailText = dataRow["Value"].ToString();
                        emails.Add(emailText);
                    }
                }
                // For updates the old addresses were deleted just above, so this list becomes the
                // rule's full set of recipients.
                policyHelper.SavePolicyNotifications(policyID, emails);
                
                // Called only after every database write above has finished without throwing.
                int result = ConfigChanged(@"LiveRules");
                DebugHelper.LogInfo("ConfigChanged returned: " + result, "LANDETRO.WebMonitor.GUI");
                ShowSaveSuccessfulNote("Settings Saved");
            }
            catch (Exception ex)
            {
                // The error note includes the exception message, encoded by ShowErrorNote for the
                // client script string.
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

    }
}
