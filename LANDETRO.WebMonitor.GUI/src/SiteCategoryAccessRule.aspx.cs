/*
 * Edits one web-filtering rule in an ASP.NET Web Forms page that uses Telerik controls: its name,
 * schedule and messages, the users, groups and addresses it covers, its notification recipients, a
 * per-category action grid, an ordered list of advanced category conditions, and URL block and
 * allow lists. On the first GET, Page_Load puts the rule ID and edit flag in the session, and
 * LoadConfiguration reads the rule from the configuration database into session-held tables and
 * lists, each bound to a grid. Postback handlers change only those session objects and rebind, so
 * the database is untouched until btnSave_Click passes the lock and form checks. SaveConfiguration
 * then deletes and rewrites the rule's rows table by table and finishes with ConfigChanged.
 * Category names come from the native library through GetWebCatCount and GetWebCatName, are kept
 * in the session as WebCategories, and both loading and saving filter stored categories against
 * them.
 */
namespace LANDETRO.WebMonitor.GUI
{
    using System;
    using System.Data;
    using System.Web.UI;
    using System.Drawing;
    using System.Collections;
    using System.Web.UI.WebControls;
    using LANDETRO.WebMonitor.Common;
    using LANDETRO.WebMonitor.DataHandler;
    using LANDETRO.WebMonitor.ActiveDirectory;
    using System.Runtime.InteropServices;
    using System.Collections.Generic;
    using Telerik.Web.UI;

    public partial class SiteCategoryAccessRule : ParentPage
    {
        /// <summary>
        /// Tells the filtering engine that the configuration at the given path has changed.
        /// SaveConfiguration calls it only after every table for the rule has been written.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        /// <summary>
        /// Number of web categories the engine knows. LoadAllWebCategories fetches the names by
        /// index from 0 to this count minus one.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int GetWebCatCount();

        /// <summary>
        /// Returns the category name at index i, marshalled from an ANSI BSTR. Valid indexes run
        /// from 0 to GetWebCatCount() - 1.
        /// </summary>
        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetWebCatName(int i);

        /// <summary>
        /// Set to 1 by imgUp_Click and to 2 by imgDown_Click, and 0 means no reorder. A new page
        /// instance handles every postback, so the value only lasts for the request in which the
        /// arrow was clicked. grdSiteCategoryAccess_ItemCommand reads it later in that same
        /// request.
        /// </summary>
        private int m_iOrderClicked = 0;

		/// <summary>
		/// Runs on every request. Each step sits in one try block, so an exception is logged and
		/// the page still renders with whatever setup had been reached before it; no error is shown
		/// to the user from here.
		/// </summary>
		protected void Page_Load(object sender, EventArgs e)
		{
            try
            {
                // This local is filled only in the first-load branch. Postback handlers never read
                // it and take the rule ID from Session["RuleID"] instead.
                string iRuleID = "";
                // Set up the page only on the first GET. Postbacks and callbacks keep their state
                // in the session lists built here, so running this block again would throw away
                // unsaved edits.
                if (!Page.IsPostBack && !Page.IsCallback)
                {
                    // The grids show this text when the bound table has no rows, for example a new
                    // rule that has no users or recipients yet.
                    this.grdUsers.EmptyDataText = "No records available.";
                    this.grdNotifications.EmptyDataText = "No records available.";

                    #region Populate drop-downs

                    //Populate user types
                    cboUserTypes.Items.Clear();
                    // The item values are the lowercase type strings that btnUsersAdd_Click and
                    // cboUserTypes_SelectedIndexChanged compare against and that end up in the
                    // ItemType column. Only these three types are offered here.
                    ListItem itUser = new ListItem("User", "user");
                    cboUserTypes.Items.Add(itUser);
                    itUser = new ListItem("Group", "group");
                    cboUserTypes.Items.Add(itUser);
                    itUser = new ListItem("IP", "ip");
                    cboUserTypes.Items.Add(itUser);

                    //Populate action drop down
                    this.cboAction.Items.Clear();
                    // The values allow, quarantine and block are the strings that btnP_OK_Click,
                    // SetActionImage and ClearPopup compare, while the visible labels differ from
                    // them. Changing a value here means changing those comparisons too.
                    ListItem itAllow = new ListItem("Allow", "allow");
                    this.cboAction.Items.Add(itAllow);
                    ListItem itQuarantine = new ListItem("Block and Quarantine", "quarantine");
                    this.cboAction.Items.Add(itQuarantine);
                    ListItem itBlock = new ListItem("Block and Delete", "block");
                    this.cboAction.Items.Add(itBlock);
                    
                    #endregion

                    //Set attributes to show warning if unsaved settings and user navigates off page
                    txtName.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    // Every editable general field gets the same client call, so any change flags
                    // the page as having unsaved settings before a postback happens.
                    txtDescription.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtAdminNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtUserNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    // The check boxes use onclick, not onchange, so the notice appears as soon as
                    // the box is ticked or cleared.
                    chkNotifyAdmins.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkNotifyUsers.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");

                    //Get parameters from URL
                    iRuleID = this.Request.Params["ID"];
                    // A missing ID means a new rule. LoadConfiguration and SaveConfiguration both
                    // treat an empty RuleID as "create".
                    if (iRuleID == null)
                    {
                        iRuleID = "";
                    }

                    // Only the exact strings "false" and "true" are tested for, here and in
                    // SaveConfiguration. Any other value leaves the controls as the fixed-ID check
                    // set them and counts as neither in the save decision.
                    string sEdit = this.Request.Params["Edit"];
                    if (sEdit == null)
                    {
                        sEdit = "false";
                    }

                    // Accept this fixed rule ID with or without braces. For this rule the name,
                    // description and user controls are locked.
                    if ((iRuleID.ToLower() == "{092A42A5-3C93-4cda-AF05-C0445F6466A1}".ToLower()) || (iRuleID.ToLower() == "092A42A5-3C93-4cda-AF05-C0445F6466A1".ToLower()))
                    {
                        txtName.Enabled = false;
                        txtDescription.Enabled = false;
                        btnUsersAdd.Enabled = false;
                        cboUserTypes.Enabled = false;
                        this.cboUsersUser.Enabled = false;
                        lblDefaultText.Visible = false;
                    }

                    // This runs after the lock above, so when Edit is missing or "false" the
                    // controls are enabled again, even for the fixed rule ID.
                    if (sEdit.Equals("false"))
                    {
                        txtName.Enabled = true;
                        txtDescription.Enabled = true;
                        btnUsersAdd.Enabled = true;
                        cboUserTypes.Enabled = true;
                        this.cboUsersUser.Enabled = true;
                        lblDefaultText.Visible = true;
                    }
          
                    //Set the session RuleID
                    Session["RuleID"] = iRuleID;
                    // PreviousRuleID starts equal to RuleID. SaveConfiguration compares the two to
                    // tell a first save of a new rule from a later save of the rule it just
                    // created.
                    Session["Edit"] = sEdit;
                    Session["PreviousRuleID"] = iRuleID;

                    //Create the temporary database
                    DBHelper.DeleteTempConfigurationDB(Request);
                    // btnCancel_Click deletes the temporary copy only when this flag is true, so
                    // it starts false right after any old copy has been removed.
                    Session["ConfigCopyExists"] = false;

                    // Everything is loaded after the session keys above are set, because
                    // LoadConfiguration reads RuleID from the session.
                    LoadConfiguration();
                    // Focus is set last, after LoadConfiguration has filled txtName, so the cursor
                    // lands on the loaded name.
                    txtName.Focus();
                }
                else
                {
                    //This clears the error returned from the server-side check for invalid RadComboBox items
                    ClearErrorLabels();
                }

            }
            catch (Exception ex)
            {
                // The exception is only logged. Session keys set before the failure stay set, and
                // later postbacks work with them.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
		}

        #region General
        /// <summary>
        /// A null helper means a new rule: only the schedule gets a default. Otherwise every field
        /// comes from the stored general info for ruleID.
        /// </summary>
        private void PopulateGeneral(PolicyHelper helper, string ruleID)
        {
            // The helper passed in is shared with the other Populate methods; this method only
            // reads through it and does not change its TableName.
            try
            {
                if (helper == null)
                {
                   // Default schedule for a new rule, with every position set to "1". It is saved
                   // as-is through txtRuleSchedule unless the client script changes it.
                   txtRuleSchedule.Value = "111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111"; 
                }
                else
                {
                    //Get general info
                    Hashtable policyGeneralInfo = helper.GetPolicyGeneralInfo(ruleID);

                    // Hashtable returns null for a missing key, so a missing column in the general
                    // info makes ToString throw here. The catch then leaves this and every later
                    // field at its markup value.
                    txtName.Text = policyGeneralInfo["name"].ToString();
                    txtDescription.Text = policyGeneralInfo["description"].ToString();
                    txtRuleSchedule.Value = policyGeneralInfo["rule_schedule"].ToString();
                    txtAdminNotificationMessage.Text = policyGeneralInfo["admin_notification_message"].ToString();
                    txtUserNotificationMessage.Text = policyGeneralInfo["user_notification_message"].ToString();
                    // notify_admins and notify_users are stored values turned into booleans with
                    // Convert.ToBoolean. A value it cannot convert throws, and the catch below
                    // logs it and leaves the remaining fields unset.
                    chkNotifyAdmins.Checked = Convert.ToBoolean(policyGeneralInfo["notify_admins"]);
                    chkNotifyUsers.Checked = Convert.ToBoolean(policyGeneralInfo["notify_users"]);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion General

        #region Users

        /// <summary>
        /// Builds the working users table in the session. The columns are Icon, Value, DisplayName,
        /// ItemType and Delete. PopulateUsersList, the add and delete handlers and
        /// SaveConfiguration all use these column names, so they must not change.
        /// </summary>
        private void PopulateUsers(PolicyHelper helper, string ruleID)
        {
            // The helper is the one LoadConfiguration creates; passing null builds an empty table
            // with the same schema for a new rule.
            try
            {

                // Clear the old list first, so that a failure further down leaves no table from a
                // different rule in the session.
                Session["UsersList"] = null;
                
                //Create schema
                DataTable dtUsers = new DataTable("table");
                
                // Column positions matter as well as names: PopulateUsersList sorts by Columns[2]
                // and Columns[1], so inserting a column before DisplayName would change the sort
                // keys.
                DataColumn dtColumn = new DataColumn("Icon", typeof(string));
                dtUsers.Columns.Add(dtColumn);

                dtColumn = new DataColumn("Value", typeof(string));
                dtUsers.Columns.Add(dtColumn);

                dtColumn = new DataColumn("DisplayName", typeof(string));
                dtUsers.Columns.Add(dtColumn);

                dtColumn = new DataColumn("ItemType", typeof(string));
                dtUsers.Columns.Add(dtColumn);

                dtColumn = new DataColumn("Delete", typeof(string));
                dtUsers.Columns.Add(dtColumn);


                if (helper != null)
                {
                    // The same PolicyHelper instance serves several tables, so each Populate
                    // method sets TableName just before its own query instead of relying on the
                    // value a previous call left.
                    helper.TableName = "tb_WebFilteringPoliciesUsers";
                
                    //Get users
                    DataRow drNewUsersRow;

                    // The returned rows are read through their item_value and item_type columns;
                    // each becomes one row of the working table below.
                    DataTable dtUsersList = helper.GetPolicyUsers(ruleID);

                    for (int i = 0; i < dtUsersList.Rows.Count; i++)
                    {
                        string iItemValue = dtUsersList.Rows[i]["item_value"].ToString();
                        string iItemType = dtUsersList.Rows[i]["item_type"].ToString();

                        // NewRow gives a row with this table's schema that is not yet part of it;
                        // it joins the table through Rows.Add after its columns are filled.
                        drNewUsersRow = dtUsers.NewRow();
                        // Any item_type other than these four leaves Icon and ItemType empty. The
                        // row is still added, and SaveConfiguration would write an empty type
                        // back.
                        switch (iItemType)
                        {
                            case "user":
                                drNewUsersRow["Icon"] = "images/singleuser16.gif";
                                drNewUsersRow["ItemType"] = "user";
                                break;
                            case "group":
                                drNewUsersRow["Icon"] = "images/multiuser16.gif";
                                drNewUsersRow["ItemType"] = "group";
                                break;
                            case "ip":
                                drNewUsersRow["Icon"] = "images/singleip16.gif";
                                drNewUsersRow["ItemType"] = "ip";
                                break;
                            case "iprange":
                                drNewUsersRow["Icon"] = "images/multiip16.gif";
                                drNewUsersRow["ItemType"] = "iprange";
                                break;
                        }
                        // Value always keeps the stored text, including "allusers".
                        // SaveConfiguration writes Value back, so renaming the display text below
                        // never changes what is saved.
                        drNewUsersRow["Value"] = iItemValue;
                        // The Delete column only carries the image path the grid shows on its
                        // delete button; it is not saved.
                        drNewUsersRow["Delete"] = "images/remove16.gif";
                        // The stored value "allusers" is shown as "All users".
                        // grdUsers_RowDataBound matches on that display text to hide the delete
                        // button, and the add handlers reject that text as input.
                        if (iItemValue == "allusers")
                        {
                            drNewUsersRow["DisplayName"] = "All users";
                        }
                        else
                        {
                            drNewUsersRow["DisplayName"] = iItemValue;
                        }
                        //Add row
                        dtUsers.Rows.Add(drNewUsersRow);
                    }
                }

                //Save the table to a seesion variable
                Session["UsersList"] = dtUsers;
                
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sorts by DisplayName, then Value. The sorted copy replaces the session table, so later
        /// row indexes refer to the sorted order.
        /// </summary>
        private void PopulateUsersList()
        {
            try
            {
                // The table is the one PopulateUsers or the previous call stored. If the key is
                // missing, the cast gives null and the next line throws, which the catch logs
                // without binding the grid.
                DataTable dtUsers = Session["UsersList"] as DataTable;

                //Sort table
                DataView dv = dtUsers.DefaultView;
                // Columns[2] is DisplayName and Columns[1] is Value in the schema built by
                // PopulateUsers.
                dv.Sort = "[" + dtUsers.Columns[2].ColumnName + "],[" + dtUsers.Columns[1].ColumnName + "] asc";

                // ToTable copies the rows in the view's sort order into a new table, which becomes
                // the session table for the next request.
                DataTable sortedUsers = dtUsers.DefaultView.ToTable();

                //Refresh datagrid
                Session["UsersList"] = sortedUsers;
                // Binding a DataTable uses its DefaultView, which carries the sort set above, so
                // the grid rows appear in the same order as the sorted copy stored in the session.
                // Row indexes from the grid therefore match positions in that copy.
                grdUsers.DataSource = dtUsers;
                grdUsers.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// e.RowIndex is used as a position in the session table. It only matches when the grid
        /// rows and the table rows are in the same order.
        /// </summary>
        protected void grdUsers_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dtUsers = Session["UsersList"] as DataTable;
                // RemoveAt throws when the index is outside the table; the catch logs it and the
                // list stays as it was.
                dtUsers.Rows.RemoveAt(e.RowIndex);
                // Re-sorting and rebinding also stores a fresh sorted copy, so the next delete
                // again sees matching grid and table positions.
                this.PopulateUsersList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Runs for every row the grid creates, including header and footer; only data rows have
        /// their delete button adjusted.
        /// </summary>
        protected void grdUsers_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            try
            {
                //if all users, hide
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Cells[1] holds the display name. The "All users" row can never be removed
                    // from the grid, so at least that entry survives if it was loaded.
                    if (e.Row.Cells[1].Text.Trim() == "All users")
                    {
                        // FindControl looks only inside this row's template, so the null check
                        // covers rows whose template has no such button.
                        ImageButton delButton = (ImageButton)e.Row.FindControl("btnUsersDelete");
                        if (delButton != null)
                        {
                            delButton.Visible = false;
                        }
                    }
                    else
                    {
                        ImageButton delButton = (ImageButton)e.Row.FindControl("btnUsersDelete");
                        if (delButton != null)
                        {
                            // Hovering swaps the button image between the normal and the
                            // highlighted icon.
                            delButton.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                            delButton.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                            // OnClientClick runs in the browser before the delete postback, so the
                            // unsaved-settings notice shows even before the server answers.
                            delButton.OnClientClick = "DisplayAB('This page has unsaved settings');";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Shows only the input that matches the selected type and clears it, so stale text from
        /// another type is never added. The "iprange" branch only applies if that value is present
        /// in cboUserTypes; Page_Load adds only user, group and ip.
        /// </summary>
        protected void cboUserTypes_SelectedIndexChanged(Object sender, EventArgs e)
        {
            try
            {
                if (cboUserTypes.SelectedValue == "user")
                {
                    // Each branch clears only the input it shows. Inputs left hidden may keep old
                    // text, but btnUsersAdd_Click reads only the input that belongs to the
                    // selected type.
                    cboUsersUser.Text = string.Empty;
                    cboUsersUser.Visible = true;
                    cboUsersGroup.Visible = false;
                    txtUsersIP.Visible = false;
                    pnlUsersIPRange.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "group")
                {
                    cboUsersUser.Visible = false;
                    cboUsersGroup.Text = string.Empty;
                    cboUsersGroup.Visible = true;
                    txtUsersIP.Visible = false;
                    pnlUsersIPRange.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "ip")
                {
                    cboUsersUser.Visible = false;
                    cboUsersGroup.Visible = false;
                    txtUsersIP.Text = string.Empty;
                    txtUsersIP.Visible = true;
                    pnlUsersIPRange.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "iprange")
                {
                    // A range uses its own panel with two boxes, and both are emptied after the
                    // panel is shown.
                    cboUsersUser.Visible = false;
                    cboUsersGroup.Visible = false;
                    txtUsersIP.Visible = false;
                    pnlUsersIPRange.Visible = true;
                    txtUsersIPFrom.Text = string.Empty;
                    txtUsersIPTo.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Adds one user, group, IP or range to the session list after checks for duplicates and
        /// format. On any rejection, bValid stays false and only the error label changes.
        /// </summary>
        protected void btnUsersAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // bValid decides at the end whether the prepared row is added; every rejection
                // path sets it to false and fills lblUsersError.
                bool bValid = false;
                DataTable dtUsersList = Session["UsersList"] as DataTable;

                // The row is prepared detached from the table; it only becomes part of the list
                // through Rows.Add when every check has passed.
                DataRow drNewUserRow = dtUsersList.NewRow();

                if (dtUsersList != null)
                {
                    if (cboUserTypes.SelectedValue == "user")
                    {
                        // The duplicate check runs before the format check, so a value already in
                        // the list reports "already in list" even when it would also be rejected
                        // as invalid.
                        if (!ValidatorMethods.IsValueInList(dtUsersList, cboUsersUser.Text))
                        {
                            // Blank text and the reserved "All users" text (in any case) are
                            // rejected, so the special all-users row cannot be added twice.
                            if ((cboUsersUser.Text.Trim() != "") && (cboUsersUser.Text.Trim().ToLower() != ("All users").ToLower()))
                            {
                                drNewUserRow["Icon"] = "images/singleuser16.gif";
                                drNewUserRow["ItemType"] = "user";
                                drNewUserRow["Value"] = cboUsersUser.Text.Trim();
                                drNewUserRow["DisplayName"] = cboUsersUser.Text.Trim();
                                drNewUserRow["Delete"] = "images/remove16.gif";
                                bValid = true;
                            }
                            else
                            {
                                bValid = false;
                                lblUsersError.Text = "Invalid User!";
                            }
                        }
                        else
                        {
                            bValid = false;
                            lblUsersError.Text = "User already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "group")
                    {
                        if (!ValidatorMethods.IsValueInList(dtUsersList, cboUsersGroup.Text))
                        {
                            if ((cboUsersGroup.Text.Trim() != "") && (cboUsersGroup.Text.Trim().ToLower() != ("All users").ToLower()))
                            {
                                drNewUserRow["Icon"] = "images/multiuser16.gif";
                                drNewUserRow["ItemType"] = "group";
                                drNewUserRow["Value"] = cboUsersGroup.Text.Trim();
                                drNewUserRow["DisplayName"] = cboUsersGroup.Text.Trim();
                                drNewUserRow["Delete"] = "images/remove16.gif";
                                bValid = true;
                            }
                            else
                            {
                                bValid = false;
                                lblUsersError.Text = "Invalid Group!";
                            }
                        }
                        else
                        {
                            bValid = false;
                            lblUsersError.Text = "Group already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "ip")
                    {
                         if (!ValidatorMethods.IsValueInList(dtUsersList, txtUsersIP.Text))
                         {
                            // The IP branch relies on ValidatorMethods.IPValid for blank or
                            // malformed input instead of the blank and "All users" tests used for
                            // users and groups.
                            if (ValidatorMethods.IPValid(txtUsersIP.Text.Trim()))
                            {
                                drNewUserRow["Icon"] = "images/singleip16.gif";
                                drNewUserRow["ItemType"] = "ip";
                                drNewUserRow["Value"] = txtUsersIP.Text.Trim();
                                drNewUserRow["DisplayName"] = txtUsersIP.Text.Trim();
                                drNewUserRow["Delete"] = "images/remove16.gif";
                                bValid = true;
                            }
                            else
                            {
                                bValid = false;
                                lblUsersError.Text = "Invalid IP Address!";
                            }
                        }
                        else
                        {
                            bValid = false;
                            lblUsersError.Text = "IP already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "iprange")
                    {
                        // A range needs both ends to pass the IP check. The order of the two ends
                        // is not checked, and the range is not checked for duplicates.
                        if (ValidatorMethods.IPValid(txtUsersIPFrom.Text.Trim()) && ValidatorMethods.IPValid(txtUsersIPTo.Text.Trim()))
                        {
                            drNewUserRow["Icon"] = "images/multiip16.gif";
                            drNewUserRow["ItemType"] = "iprange";
                            drNewUserRow["Value"] = txtUsersIPFrom.Text.Trim() + " - " + txtUsersIPTo.Text.Trim();
                            drNewUserRow["DisplayName"] = txtUsersIPFrom.Text.Trim() + " - " + txtUsersIPTo.Text.Trim();
                            drNewUserRow["Delete"] = "images/remove16.gif";
                            bValid = true;
                        }
                        else
                        {
                            bValid = false;
                            lblUsersError.Text = "Invalid IP Address Range!";
                        }
                    }

                    // Any rejection leaves bValid false, so nothing below runs and the user's
                    // input remains in the boxes for correction.
                    if (bValid)
                    {
                        dtUsersList.Rows.Add(drNewUserRow);
                        // PopulateUsersList re-sorts the list, so the new entry appears in its
                        // sorted place, not at the bottom.
                        this.PopulateUsersList();
                        // The notice is queued as a response script and is shown when the browser
                        // runs the response.
                        this.ShowAttentionNote("This page has unsaved settings");

                        // Clear every input and the error label only after a successful add, so a
                        // rejected entry stays in place for correction.
                        cboUsersUser.Text = string.Empty;
                        cboUsersGroup.Text = string.Empty;
                        txtUsersIP.Text = string.Empty;
                        txtUsersIPFrom.Text = string.Empty;
                        txtUsersIPTo.Text = string.Empty;
                        lblUsersError.Text = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Fills the combo as the user types, using directory users whose lookup is built from the
        /// typed text. Errors are logged, and the combo is left with whatever items were already
        /// added.
        /// </summary>
        protected void cboUsersUser_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            // Runs when the Telerik combo asks for items as the user types; each name found
            // becomes one selectable item.
            try
            {
                DebugHelper.LogInfo("AD Users requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox combo = (RadComboBox)o;

                // The lookup is built from the trimmed typed text; the names it returns are added
                // in the order UserList yields them.
                ADUserList userList = new ADUserList(e.Text.Trim());
                //populate box

                RadComboBoxItem item;
                foreach (string userName in userList.UserList)
                {
                    item = new RadComboBoxItem(userName);
                    // The item text is what ends up in cboUsersUser.Text when chosen, which is the
                    // value btnUsersAdd_Click stores.
                    combo.Items.Add(item);
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Same load-on-demand flow as the user lookup, over ADGroupList.GroupList; a chosen item's
        /// text becomes cboUsersGroup.Text, which btnUsersAdd_Click stores as a group.
        /// </summary>
        protected void cboUsersGroup_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Group requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox combo = (RadComboBox)o;

                ADGroupList groupList = new ADGroupList(e.Text.Trim());
                //populate box

                RadComboBoxItem item;
                foreach (string group in groupList.GroupList)
                {
                    item = new RadComboBoxItem(group);
                    combo.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion Users

        #region Exceptions
        /// <summary>
        /// Loads the blacklist and whitelist for the rule from the configuration database. Both
        /// tables are kept in the session, because the add and delete handlers edit those tables in
        /// place until the rule is saved.
        /// </summary>
        private void PopulateExceptionsLists(String RuleID)
        {
            try
            {
                // the site cat rule helper handles both whitelist and blacklist
                SiteCategoryRule helper = new SiteCategoryRule(DBHelper.GetConfigurationDBPath(Request), RuleID);

                // populate blacklist
                DataTable blacklist = helper.GetBlacklist();

                // Each grid is bound to the same table instance that is then stored in the
                // session, so later add and delete handlers edit exactly what is on screen.
                this.grdBlacklist.DataSource = blacklist;
                this.grdBlacklist.DataBind();

                //Save the table to a seesion variable
                Session["SCBlacklist"] = blacklist;

                // populated whitelist
                DataTable whitelist = helper.GetWhitelist();

                // For a new rule, RuleID is empty, and SiteCategoryRule is given that empty ID for
                // both lists.
                this.grdWhitelist.DataSource = whitelist;
                this.grdWhitelist.DataBind();
                
                //Save the table to a seesion variable
                Session["SCWhitelist"] = whitelist;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Called with the table the handler already took from the session; storing it again keeps
        /// the session key pointing at the table the grid shows.
        /// </summary>
        private void PopulateWhiteList(DataTable dtWhitelist)
        {
            try
            {
                this.grdWhitelist.DataSource = dtWhitelist;
                this.grdWhitelist.DataBind();
                
                //Save the table to a seesion variable
                Session["SCWhitelist"] = dtWhitelist;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Mirror of PopulateWhiteList for the block list.
        /// </summary>
        private void PopulateBlackList(DataTable dtBlacklist)
        {
            try
            {
                this.grdBlacklist.DataSource = dtBlacklist;
                this.grdBlacklist.DataBind();

                //Save the table to a seesion variable
                Session["SCBlacklist"] = dtBlacklist;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnBlacklistAdd_Click(Object sender, EventArgs e)
        {
            try
            {
                // Only blank input is rejected; any other trimmed text is accepted as a URL
                // without further format checks.
                if (txtBlacklist.Text.Trim() != string.Empty)
                {
                    // The cast throws when the session has no list; the catch logs it and nothing
                    // is added.
                    DataTable dtBlacklist = (DataTable)Session["SCBlacklist"];

                    DataRow row = dtBlacklist.NewRow();

                    // Column 1 is the URL ("url", which the delete handler filters on) and column
                    // 0 is the icon path. Duplicate URLs are not checked.
                    row[1] = txtBlacklist.Text.Trim();
                    // Columns are set by position, so they depend on the layout of the table that
                    // GetBlacklist returned: icon path at 0, URL at 1.
                    row[0] = "images/site16.gif";
                    dtBlacklist.Rows.Add(row);
                    this.PopulateBlackList(dtBlacklist);
                    this.ShowAttentionNote("This page has unsaved settings");

                    // The input is cleared only after a successful add, so text stays in the box
                    // when an error is shown.
                    txtBlacklist.Text = string.Empty;
                }
                else
                {
                    // Page_Load calls ClearErrorLabels on every postback, so this message is shown
                    // for one round trip and disappears on the next.
                    lblBlacklistError.Text = "Invalid URL!";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnWhitelistAdd_Click(Object sender, EventArgs e)
        {
            try
            {
                if (txtWhitelist.Text.Trim() != string.Empty)
                {
                    string sRuleID = Session["RuleID"].ToString();
                    // The allow list uses the same column layout as the block list: icon path at
                    // 0, URL at 1.
                    DataTable dtWhitelist = (DataTable)Session["SCWhitelist"];

                    DataRow row = dtWhitelist.NewRow();

                    row[1] = txtWhitelist.Text.Trim();
                    row[0] = "images/site16.gif";
                    dtWhitelist.Rows.Add(row);
                    this.PopulateWhiteList(dtWhitelist);
                    this.ShowAttentionNote("This page has unsaved settings");

                    txtWhitelist.Text = string.Empty;
                }
                else
                {
                    lblWhitelistError.Text = "Invalid URL!";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdBlacklist_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dtBlacklist = (DataTable)Session["SCBlacklist"];

                // Grid cells hold HTML-encoded text, so decode it back to the stored URL. Single
                // quotes are doubled because DataTable.Select takes a quoted expression. For
                // example, O'Neil.com becomes url= 'O''Neil.com'. The first match is removed, so
                // with duplicate URLs only one row goes.
                DataRow row = dtBlacklist.Select("url= '" + Server.HtmlDecode(grdBlacklist.Rows[e.RowIndex].Cells[1].Text).Replace("'", "''") + "'")[0];

                // Rows.Remove takes the row object itself, so exactly the matched row is dropped
                // wherever it sits in the table.
                dtBlacklist.Rows.Remove(row);
                // Rebinding redraws the grid from the changed table, and the row indexes of the
                // next delete refer to that new rendering.
                this.PopulateBlackList(dtBlacklist);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdWhitelist_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dtWhitelist = (DataTable)Session["SCWhitelist"];

                // Same lookup as the block list: the grid cell text is decoded and quoted for
                // Select. If no row matches, indexing [0] throws, the catch logs it and the list
                // stays unchanged.
                DataRow row = dtWhitelist.Select("url= '" + Server.HtmlDecode(grdWhitelist.Rows[e.RowIndex].Cells[1].Text).Replace("'", "''") + "'")[0];

                dtWhitelist.Rows.Remove(row);
                this.PopulateWhiteList(dtWhitelist);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Only data rows get the hover images and the unsaved-settings notice; header and footer
        /// rows are skipped.
        /// </summary>
        protected void grdBlacklist_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton delButton = (ImageButton)e.Row.FindControl("btnBlacklistDelete");
                    if (delButton != null)
                    {
                        delButton.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                        delButton.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                        delButton.OnClientClick = "DisplayAB('This page has unsaved settings');";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Same decoration as the block-list rows, applied to the allow-list delete buttons.
        /// </summary>
        protected void grdWhitelist_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton delButton = (ImageButton)e.Row.FindControl("btnWhitelistDelete");
                    if (delButton != null)
                    {
                        delButton.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                        delButton.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                        delButton.OnClientClick = "DisplayAB('This page has unsaved settings');";
                    }
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion Exceptions

        #region Notifications

        /// <summary>
        /// Adds an address to the notification list after a duplicate check and an email format
        /// check. A rejected address leaves the list unchanged and sets the error label.
        /// </summary>
        protected void btnNotificationsAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Stays false unless the address passes both the duplicate and the format check,
                // so the add block below is skipped on any rejection.
                bool bValid = false;
                DataTable dtNotificationsList = Session["NotificationsList"] as DataTable;

                // Prepared as a detached row with the list's schema; it joins the table only when
                // bValid is true.
                DataRow drNewNotificationsRow = dtNotificationsList.NewRow();

                if (dtNotificationsList != null)
                {
                    // The duplicate check comes first, so an address already listed reports that
                    // even if its format would also fail.
                    if (!ValidatorMethods.IsValueInList(dtNotificationsList, cboNotificationsEmail.Text))
                    {
                        // The address is trimmed before the format check and stored trimmed.
                        if (ValidatorMethods.EmailValid(cboNotificationsEmail.Text.Trim()))
                        {
                            // This schema has no DisplayName column, so the grid shows the Value
                            // text directly.
                            drNewNotificationsRow["Icon"] = "images/emailaddress.gif";
                            drNewNotificationsRow["ItemType"] = "email";
                            drNewNotificationsRow["Value"] = cboNotificationsEmail.Text.Trim();
                            drNewNotificationsRow["Delete"] = "images/remove16.gif";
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

                if (bValid)
                {
                    dtNotificationsList.Rows.Add(drNewNotificationsRow);
                    // Re-sorts by address and stores the sorted copy, so the new address appears
                    // in its sorted place.
                    this.PopulateNotificationsList();
                    this.ShowAttentionNote("This page has unsaved settings");

                    cboNotificationsEmail.Text = string.Empty;
                    // The error label is cleared only on success, so a rejected address keeps its
                    // message until the next add.
                    lblNotificationsError.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }


        /// <summary>
        /// For an existing rule, the list comes from the rule's stored notifications. For a new
        /// rule it is seeded from the global notification list (notificationHelper), and both
        /// messages get default texts. The Value column is what SaveConfiguration writes back.
        /// </summary>
        private void PopulateNotifications(PolicyHelper helper, NotificationHelper notificationHelper, string ruleID)
        {
            try
            {

                // Cleared first, so a failure further down leaves no list from a different rule in
                // the session.
                Session["NotificationsList"] = null;
                //Create schema
                DataTable dtNotification = new DataTable("table");

                // Column 1 must stay Value: PopulateNotificationsList sorts by Columns[1].
                DataColumn dtColumn = new DataColumn("Icon", typeof(string));
                dtNotification.Columns.Add(dtColumn);

                dtColumn = new DataColumn("Value", typeof(string));
                dtNotification.Columns.Add(dtColumn);

                dtColumn = new DataColumn("ItemType", typeof(string));
                dtNotification.Columns.Add(dtColumn);

                dtColumn = new DataColumn("Delete", typeof(string));
                dtNotification.Columns.Add(dtColumn);

                DataRow drNewNotificationRow;

                if (helper != null)
                {
                    // The shared helper is pointed at the notifications table just before its
                    // query.
                    helper.TableName = "tb_WebFilteringPoliciesNotifications";

                    // Each stored row gives one email_address, which becomes a row with the same
                    // fixed icon and type.
                    DataTable dtNotificationList = helper.GetPolicyNotifications(ruleID);

                    for (int i = 0; i < dtNotificationList.Rows.Count; i++)
                    {
                        string iItemValue = dtNotificationList.Rows[i]["email_address"].ToString();

                        drNewNotificationRow = dtNotification.NewRow();
                        drNewNotificationRow["Icon"] = "images/emailaddress.gif";
                        drNewNotificationRow["ItemType"] = "email";
                        drNewNotificationRow["Value"] = iItemValue;
                        drNewNotificationRow["Delete"] = "images/remove16.gif";
                        //Add row
                        dtNotification.Rows.Add(drNewNotificationRow);
                    }

                    // The add button is enabled only when admin notification is already on for the
                    // loaded rule.
                    if (chkNotifyAdmins.Checked)
                    {
                        // The enabled state goes with the "button" CSS class; when admin
                        // notification is off, the button keeps whatever state the markup gives
                        // it.
                        btnNotificationsAdd.Enabled = true;
                        btnNotificationsAdd.CssClass = "button";
                    }
                }
                else
                {
                    // Default message texts are set only for a new rule; an existing rule already
                    // got both messages from PopulateGeneral, which runs first.
                    txtAdminNotificationMessage.Text = "LANDETRO WebMonitor has blocked access to download content that breaches a web filtering policy.";
                    txtUserNotificationMessage.Text = "Your download has been blocked. The content breaches a LANDETRO WebMonitor web filtering policy.";

                    // LoadConfiguration passes a NotificationHelper only for a new rule, so the
                    // global address list seeds new rules only.
                    if (notificationHelper != null)
                    {
                        // Every address in the global list becomes a recipient of the new rule;
                        // the user can delete them before saving.
                        List<string> emailAddresses = notificationHelper.GetEmailAddresses();
                        
                        for (int i = 0; i < emailAddresses.Count; i++)
                        {
                            string iItemValue = emailAddresses[i];

                            drNewNotificationRow = dtNotification.NewRow();
                            drNewNotificationRow["Icon"] = "images/emailaddress.gif";
                            drNewNotificationRow["ItemType"] = "email";
                            drNewNotificationRow["Value"] = iItemValue;
                            drNewNotificationRow["Delete"] = "images/remove16.gif";
                            //Add row
                            dtNotification.Rows.Add(drNewNotificationRow);
                        }
                    }
 
                }

                //Save the table to a seesion variable
                Session["NotificationsList"] = dtNotification;
                
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sorts by Value (the address). The sorted copy becomes the session table that later row
        /// indexes refer to.
        /// </summary>
        private void PopulateNotificationsList()
        {
            try
            {
                // If the session has no list, the cast gives null and the next line throws; the
                // catch logs it and the grid is not rebound.
                DataTable dtNotifications = Session["NotificationsList"] as DataTable;
                // Column 1 is Value, the address, so recipients are listed alphabetically.
                dtNotifications.DefaultView.Sort = "[" + dtNotifications.Columns[1].ColumnName + "] asc";
                DataTable sortedNotifications = dtNotifications.DefaultView.ToTable();

                Session["NotificationsList"] = sortedNotifications;
                // As with users, binding the table uses its sorted DefaultView, so the grid order
                // matches the sorted copy now in the session.
                grdNotifications.DataSource = dtNotifications;
                grdNotifications.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdNotifications_RowDeleting(Object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dtNotifications = Session["NotificationsList"] as DataTable;
                // The grid row index addresses the session table, which holds the same sorted
                // order the grid was bound with.
                dtNotifications.Rows.RemoveAt(e.RowIndex);
                this.PopulateNotificationsList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Adds the hover images and the unsaved-settings notice to each recipient's delete button.
        /// </summary>
        protected void grdNotifications_RowDataBound(Object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Unlike the other grids, the button is used without a null check, so a row
                    // without it throws and the catch logs it.
                    ImageButton delButton = (ImageButton)e.Row.FindControl("btnNotificationsDelete");
                    delButton.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                    delButton.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                    delButton.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Load-on-demand lookup for the recipient combo, following the same flow as the user and
        /// group lookups.
        /// </summary>
        protected void cboNotificationsEmail_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Email requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox combo = (RadComboBox)o;

                // The lookup is built from the trimmed typed text, and each address it returns
                // becomes one combo item.
                ADEmailList emailList = new ADEmailList(e.Text.Trim());
                //populate box

                RadComboBoxItem item;
                foreach (string email in emailList.EmailList)
                {
                    item = new RadComboBoxItem(email);
                    combo.Items.Add(item);
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion Notifications

        #region Site Categories
        /// <summary>
        /// Splits the stored category rows into the simple grid list (CategoryList) and the ordered
        /// advanced-condition list (SiteAdvancedCategoryList). Priority 0 means allowed, 1 means
        /// blocked or quarantined, and values above 1 mark advanced conditions. The row for "any"
        /// is the default for uncategorized sites.
        /// </summary>
        private void PopulateSiteCategories(PolicyHelper helper, string ruleID)
        {
            try
            {
                //Create Category arraylists
                ArrayList arlSiteAdvancedCategoriesList = new ArrayList();
                ArrayList arlSiteBlockedCategoriesList = new ArrayList();
                ArrayList arlSiteAllowedCategoriesList = new ArrayList();
                ArrayList arlSiteQuarantinedCategoriesList = new ArrayList();
                // Holds every entry of the simple grid: stored priority 0 and 1 rows, the "any"
                // default, and one generated entry per engine category the rule does not mention.
                List<RuleWebCategory> arlCategoriesList = new List<RuleWebCategory>();

                if (helper != null)
                {
                    // The shared helper is pointed at the categories table before the stored rows
                    // are read.
                    helper.TableName = "tb_WebFilteringPoliciesCategories";
                    
                    //Get website category info
                    DataTable siteCategories = helper.GetPolicyCategoryInfo(ruleID);
                    
                    // LoadConfiguration calls LoadAllWebCategories first, so this list is normally
                    // present; if it is missing, the stale-name check and the generated entries
                    // are both skipped.
                    ArrayList configurationCategories = Session["WebCategories"] as ArrayList;

                    // Names of the categories the engine currently reports. A stored category that
                    // is not among them is shown in red with the warning label.
                    Hashtable categoryNameLookup = new Hashtable();
                    if (configurationCategories != null)
                    {
                        foreach (WebCategory category in configurationCategories)
                        {
                            // The names are already distinct, because LoadAllWebCategories stores
                            // the list only after SortedList.Add accepted each name, so this Add
                            // does not meet repeats.
                            categoryNameLookup.Add(category.Name, category.Name);
                        }
                    }

                    // First pass: rows with priority 0 or 1 other than "any" go to the simple grid
                    // list; the later passes handle advanced rows and the default.
                    for (int i = 0; i < siteCategories.Rows.Count; i++)
                    {
                        // Priority-1 rows are kept only for action codes 3 and 2. A priority-1 row
                        // with any other action code is not shown in the simple grid.
                        if ((siteCategories.Rows[i]["category"].ToString() != "any") && (Convert.ToInt32(siteCategories.Rows[i]["priority"]) == 1))
                        {
                            // Action codes 3 and 2 build identical entries; only the local
                            // variable names differ.
                            if (Convert.ToInt32(siteCategories.Rows[i]["action"]) == 3)
                            {
                                RuleWebCategory iBlockedCategory = new RuleWebCategory();
                                // The stored integer is cast straight to the enum, so the grid and
                                // save logic see exactly the stored action code.
                                iBlockedCategory.Action = (RuleWebCategory.WebCategoriesAction)Convert.ToInt32(siteCategories.Rows[i]["action"]);
                                iBlockedCategory.IsDefault = false;
                                iBlockedCategory.Categories = siteCategories.Rows[i]["category"].ToString();
                                // IDs are new GUIDs on every load and are never saved; they only
                                // link grid rows to list entries during this editing session.
                                iBlockedCategory.ID = Guid.NewGuid().ToString();
                                iBlockedCategory.DisplayCategories = siteCategories.Rows[i]["category"].ToString();
                                iBlockedCategory.Priority = Convert.ToInt32(siteCategories.Rows[i]["priority"]);
                                if (configurationCategories != null)
                                {
                                    if (!categoryNameLookup.ContainsKey(iBlockedCategory.DisplayCategories))
                                    {
                                        // Only DisplayCategories gets the red markup; Categories
                                        // keeps the plain name, so IsInList and the save step
                                        // still compare against the stored name.
                                        iBlockedCategory.DisplayCategories = "<label style='color:red'>* " + iBlockedCategory.DisplayCategories + "</labe>";
                                        // The warning stays visible until SaveConfiguration hides
                                        // it after a successful save.
                                        lblCategoryWarning.Visible = true;
                                    }
                                }
                                arlCategoriesList.Add(iBlockedCategory);
                            }
                            else if (Convert.ToInt32(siteCategories.Rows[i]["action"]) == 2)
                            {
                                RuleWebCategory iAllowedCategory = new RuleWebCategory();
                                iAllowedCategory.Action = (RuleWebCategory.WebCategoriesAction)Convert.ToInt32(siteCategories.Rows[i]["action"]);
                                iAllowedCategory.IsDefault = false;
                                iAllowedCategory.Categories = siteCategories.Rows[i]["category"].ToString();
                                iAllowedCategory.ID = Guid.NewGuid().ToString();
                                iAllowedCategory.DisplayCategories = siteCategories.Rows[i]["category"].ToString();
                                iAllowedCategory.Priority = Convert.ToInt32(siteCategories.Rows[i]["priority"]);
                                if (configurationCategories != null)
                                {
                                    if (!categoryNameLookup.ContainsKey(iAllowedCategory.DisplayCategories))
                                    {
                                        iAllowedCategory.DisplayCategories = "<label style='color:red'>* " + iAllowedCategory.DisplayCategories + "</labe>";
                                        lblCategoryWarning.Visible = true;
                                    }
                                }
                                arlCategoriesList.Add(iAllowedCategory);
                            }
                        }
                        else if ((siteCategories.Rows[i]["category"].ToString() != "any") && (Convert.ToInt32(siteCategories.Rows[i]["priority"]) == 0))
                        {
                            // Priority 0 rows are kept whatever their action code is.
                            RuleWebCategory iWarnedCategory = new RuleWebCategory();
                            iWarnedCategory.Action = (RuleWebCategory.WebCategoriesAction)Convert.ToInt32(siteCategories.Rows[i]["action"]);
                            iWarnedCategory.IsDefault = false;
                            iWarnedCategory.Categories = siteCategories.Rows[i]["category"].ToString();
                            iWarnedCategory.ID = Guid.NewGuid().ToString();
                            iWarnedCategory.DisplayCategories = siteCategories.Rows[i]["category"].ToString();
                            iWarnedCategory.Priority = Convert.ToInt32(siteCategories.Rows[i]["priority"]);
                            if (configurationCategories != null)
                            {
                                if (!categoryNameLookup.ContainsKey(iWarnedCategory.DisplayCategories))
                                {
                                    iWarnedCategory.DisplayCategories = "<label style='color:red'>* " + iWarnedCategory.DisplayCategories + "</labe>";
                                    lblCategoryWarning.Visible = true;
                                }
                            }
                            arlCategoriesList.Add(iWarnedCategory);
                        }

                    }

                    // A second pass, so the advanced conditions are collected separately whatever
                    // order the stored rows are in.
                    for (int i = 0; i < siteCategories.Rows.Count; i++)
                    {
                        // Second pass: every priority above 1 is an advanced condition. Its
                        // Categories text may be a joined condition such as "A AND B", and it is
                        // not checked against the engine names.
                        if ((siteCategories.Rows[i]["category"].ToString() != "any") && (Convert.ToInt32(siteCategories.Rows[i]["priority"]) > 1))
                        {
                            RuleWebCategory iAdvancedCategory = new RuleWebCategory();
                            iAdvancedCategory.Action = (RuleWebCategory.WebCategoriesAction)Convert.ToInt32(siteCategories.Rows[i]["action"]);
                            iAdvancedCategory.IsDefault = false;
                            iAdvancedCategory.Categories = siteCategories.Rows[i]["category"].ToString();
                            iAdvancedCategory.ID = Guid.NewGuid().ToString();
                            iAdvancedCategory.DisplayCategories = siteCategories.Rows[i]["category"].ToString();
                            iAdvancedCategory.Priority = Convert.ToInt32(siteCategories.Rows[i]["priority"]);
                            // Kept in stored row order here; PopulateSiteAdvancedCategoryList
                            // sorts the list before it is shown.
                            arlSiteAdvancedCategoriesList.Add(iAdvancedCategory);
                        }
                    }

                    // "a", "b" or "q" is the default action taken from the "any" row. It decides
                    // the action given to engine categories that the rule does not mention. With
                    // no "any" row it stays "a".
                    string sDefaultAction = "a";
                    // Third pass: each "any" row becomes the default entry. If more than one
                    // exists, every one is added and the last one decides sDefaultAction.
                    for (int i = 0; i < siteCategories.Rows.Count; i++)
                    {
                        if (siteCategories.Rows[i]["category"].ToString() == "any")
                        {
                            RuleWebCategory iDefaultCategory = new RuleWebCategory();
                            iDefaultCategory.Action = (RuleWebCategory.WebCategoriesAction)Convert.ToInt32(siteCategories.Rows[i]["action"]);
                            // IsDefault marks this entry as the rule's default; GetCategoryAny
                            // finds it again at save time through its Categories value "any".
                            iDefaultCategory.IsDefault = true;
                            iDefaultCategory.Categories = siteCategories.Rows[i]["category"].ToString();
                            iDefaultCategory.ID = Guid.NewGuid().ToString();
                            iDefaultCategory.DisplayCategories = "Uncategorized sites";
                            iDefaultCategory.Priority = Convert.ToInt32(siteCategories.Rows[i]["priority"]);
                            //Default action block OR quaran
                            if (Convert.ToInt32(siteCategories.Rows[i]["priority"]) == 1)
                            {
                                // A priority 1 default whose action is neither Block nor
                                // Quarantine leaves sDefaultAction at its previous value.
                                if (iDefaultCategory.Action == RuleWebCategory.WebCategoriesAction.Block)
                                {
                                    sDefaultAction = "b";
                                }
                                else if (iDefaultCategory.Action == RuleWebCategory.WebCategoriesAction.Quarantine)
                                {
                                    sDefaultAction = "q";
                                }
                            }
                            else //Default action allowed
                            {
                                // Any default priority other than 1 counts as allow here, whatever
                                // action code is stored.
                                sDefaultAction = "a";
                            }
                            // The default entry is added to the same list as the categories, so
                            // the simple grid shows it as one more row.
                            arlCategoriesList.Add(iDefaultCategory);
                        }
                    }

                    //Rule shadow populate
                    if (configurationCategories != null)
                    {
                        // Each engine category not already in the list gets an entry with the
                        // default action. For example, with default "b" and engine categories CatA
                        // and CatB, where the rule stores CatB as allowed at priority 0, CatB
                        // keeps its stored entry and CatA is added as Block with priority 1.
                        foreach (WebCategory category in configurationCategories)
                        {
                            RuleWebCategory iShadowCategory = new RuleWebCategory();
                            iShadowCategory.IsDefault = false;
                            iShadowCategory.Categories = category.Name;
                            iShadowCategory.ID = Guid.NewGuid().ToString();
                            iShadowCategory.DisplayCategories = category.Name;
                            if (sDefaultAction == "a")
                            {
                                iShadowCategory.Action = RuleWebCategory.WebCategoriesAction.Allow;
                                iShadowCategory.Priority = 0;
                                // IsInList compares Categories, so a stored row for the same name
                                // always wins over the generated entry.
                                if (!this.IsInList(iShadowCategory.Categories, arlCategoriesList))
                                {
                                    arlCategoriesList.Add(iShadowCategory);
                                }
                            }
                            else if (sDefaultAction == "b")
                            {
                                iShadowCategory.Action = RuleWebCategory.WebCategoriesAction.Block;
                                iShadowCategory.Priority = 1;
                                if (!this.IsInList(iShadowCategory.Categories, arlCategoriesList))
                                {
                                    arlCategoriesList.Add(iShadowCategory);
                                }
                            }
                            else if (sDefaultAction == "q")
                            {
                                iShadowCategory.Action = RuleWebCategory.WebCategoriesAction.Quarantine;
                                iShadowCategory.Priority = 1;
                                if (!this.IsInList(iShadowCategory.Categories, arlCategoriesList))
                                {
                                    arlCategoriesList.Add(iShadowCategory);
                                }
                            }
                        }
                    }
                }
                else
                {
                    //Rule shadow populate (when creating new rule)
                    ArrayList configurationCategories = Session["WebCategories"] as ArrayList;
                    // For a new rule, every engine category starts as Allow at priority 0,
                    // followed by an Allow default for uncategorized sites.
                    if (configurationCategories != null)
                    {
                        foreach (WebCategory category in configurationCategories)
                        {
                            RuleWebCategory iShadowCategory = new RuleWebCategory();
                            iShadowCategory.Action = RuleWebCategory.WebCategoriesAction.Allow;
                            iShadowCategory.IsDefault = false;
                            iShadowCategory.Categories = category.Name;
                            iShadowCategory.ID = Guid.NewGuid().ToString();
                            iShadowCategory.DisplayCategories = category.Name;
                            iShadowCategory.Priority = 0;
                            arlCategoriesList.Add(iShadowCategory);
                        }
                    }

                    //Default (other)
                    RuleWebCategory iDefaultCategory = new RuleWebCategory();
                    // The new default is Allow at priority 0, which makes GetCategoryAny find an
                    // allow default at the first save.
                    iDefaultCategory.Action = RuleWebCategory.WebCategoriesAction.Allow;
                    iDefaultCategory.IsDefault = true;
                    iDefaultCategory.Categories = "any";
                    iDefaultCategory.ID = Guid.NewGuid().ToString();
                    iDefaultCategory.DisplayCategories = "Uncategorized sites";
                    iDefaultCategory.Priority = 0;
                    arlCategoriesList.Add(iDefaultCategory);
                }

                //Save the lists in a setting session variable
                //Save default in sb list
                Session["CategoryList"] = arlCategoriesList;
                // These three lists are stored empty; the simple grid uses CategoryList only.
                Session["SiteBlockedCategoryList"] = arlSiteBlockedCategoriesList;
                Session["SiteAllowedCategoryList"] = arlSiteAllowedCategoriesList;
                Session["SiteQuarantinedCategoryList"] = arlSiteQuarantinedCategoriesList;
                Session["SiteAdvancedCategoryList"] = arlSiteAdvancedCategoriesList;


            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Exact, case-sensitive match on the Categories text.
        /// </summary>
        private bool IsInList(string p_sCategoryName, List<RuleWebCategory> p_ArrayList)
        {
            bool bIsInList = false;
            try
            {
                foreach(RuleWebCategory webCategory in p_ArrayList) 
                {
                    // Exact, case-sensitive comparison: "News" and "news" count as different
                    // categories.
                    if (webCategory.Categories == p_sCategoryName)
                    {
                        bIsInList = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return bIsInList;
        }

        /// <summary>
        /// Returns null when no entry has Categories "any". SaveConfiguration reads .Action from
        /// the result, so CategoryList must contain the default row.
        /// </summary>
        private RuleWebCategory GetCategoryAny(List<RuleWebCategory> p_ArrayList)
        {
            RuleWebCategory anyWebCategory = null;
            try
            {
                foreach(RuleWebCategory webCategory in p_ArrayList) 
                {
                    // The first entry named "any" wins, so a second default entry in the list is
                    // never returned.
                    if (webCategory.Categories== "any")
                    {
                        anyWebCategory = webCategory;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return anyWebCategory;
        }
        
        /// <summary>
        /// Rebinds the advanced grid from the session list. The list is first sorted in place in
        /// descending order, so index 0 has the highest priority. GetMaxPriority, GetMinPriority
        /// and the up/down swap rely on that.
        /// </summary>
        private void PopulateSiteAdvancedCategoryList()
        {
            try
            {
                //This method manages the list of advanced web categories

                //Create advanced categories list
                DataTable siteAdvancedCategoriesList = new DataTable("CATEGORIES");

                // The ID column carries the entry's GUID, which the ItemCommand, ItemDataBound and
                // DeleteCommand handlers read back through item["ID"] to find the list entry.
                DataColumn dtColumn = new DataColumn("Icon", typeof(string));
                siteAdvancedCategoriesList.Columns.Add(dtColumn);

                dtColumn = new DataColumn("Categories", typeof(string));
                siteAdvancedCategoriesList.Columns.Add(dtColumn);

                dtColumn = new DataColumn("ID", typeof(string));
                siteAdvancedCategoriesList.Columns.Add(dtColumn);

                //Get category lists from session variables
                DataRow drNewRow;
                // The list is sorted in place below, so the session list itself changes order, not
                // a copy.
                ArrayList arlSiteAdvancedCategories = Session["SiteAdvancedCategoryList"] as ArrayList;

                RuleWebAdvancedCategoryComparer comparer = new RuleWebAdvancedCategoryComparer(Enums.SortDirection.Descending);

                // Sort(0, Count, comparer) covers the whole list; after it, index 0 and the last
                // index are what GetMaxPriority and GetMinPriority read.
                arlSiteAdvancedCategories.Sort(0, arlSiteAdvancedCategories.Count, comparer);
                
                foreach(RuleWebCategory item in arlSiteAdvancedCategories) 
                {
                    // Entries flagged IsDefault are left out of the advanced grid.
                    if (!item.IsDefault)
                    {
                        drNewRow = siteAdvancedCategoriesList.NewRow();

                        
                        string sAction = "";
                        switch (item.Action)
                        {
                            case RuleWebCategory.WebCategoriesAction.Allow:
                                // The Icon column holds HTML from GlobalMethods.GetHTML, not an
                                // image path; an action outside the four cases leaves it empty.
                                sAction = (GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AllowIcon));
                                break;
                            case RuleWebCategory.WebCategoriesAction.Block:
                                sAction = (GlobalMethods.GetHTML(GlobalMethods.HTMLElement.BlockIcon));
                                break;
                            case RuleWebCategory.WebCategoriesAction.Quarantine:
                                sAction = (GlobalMethods.GetHTML(GlobalMethods.HTMLElement.QuarantineIcon));
                                break;
                            case RuleWebCategory.WebCategoriesAction.Warn:
                                sAction = (GlobalMethods.GetHTML(GlobalMethods.HTMLElement.WarnIcon));
                                break;
                        }

                        drNewRow["Icon"] = sAction;
                        // The display text may contain the red markup added for stale names; the
                        // ID column is what maps the row back to its entry.
                        drNewRow["Categories"] = item.DisplayCategories;
                        drNewRow["ID"] = item.ID;
                        
                        //Add row
                        siteAdvancedCategoriesList.Rows.Add(drNewRow);
                    }
                }
                
                //Bind list to grid
                grdSiteCategoryAccess.DataSource = siteAdvancedCategoriesList;
                // The grid is bound to a fresh table on every call, so each call fully replaces
                // the rows shown.
                grdSiteCategoryAccess.DataBind();

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        #region Site Category Advanced Modal
        /// <summary>
        /// The three bulk buttons share SetAll and differ only in the action string.
        /// </summary>
        protected void imgBtnAllowAll_Click(object sender, EventArgs e)
        {
            SetAll("allow");
            // The script is queued after SetAll, so the loading indicator is hidden once the
            // rebuilt grid arrives.
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }

        protected void imgBtnQuarAll_Click(object sender, EventArgs e)
        {
            SetAll("quarantine");
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }

        protected void imgBtnBlockAll_Click(object sender, EventArgs e)
        {
            SetAll("block");
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }


        /// <summary>
        /// Rebinds the simple category grid. Each row shows one lit and two dimmed icons for its
        /// action, and a Warn entry gets no icons at all. The session list is sorted in place in
        /// ascending order.
        /// </summary>
        private void PopulateCategoryGrid()
        {
            //create a datatable with a changing image field (IMAGE, CATEGORY)
            DataTable dtCategories = new DataTable("CATEGORIES");

            // AllowIcon, QuarIcon and BlockIcon hold an image path each: the lit icon for the
            // entry's action and dimmed icons for the other two.
            DataColumn dtColumn = new DataColumn("AllowIcon", typeof(string));
            dtCategories.Columns.Add(dtColumn);

            dtColumn = new DataColumn("QuarIcon", typeof(string));
            dtCategories.Columns.Add(dtColumn);

            dtColumn = new DataColumn("BlockIcon", typeof(string));
            dtCategories.Columns.Add(dtColumn);

            dtColumn = new DataColumn("Category", typeof(string));
            dtCategories.Columns.Add(dtColumn);

            dtColumn = new DataColumn("ID", typeof(string));
            dtCategories.Columns.Add(dtColumn);

            DataRow drNewRow;
            // There is no try block here: a missing CategoryList throws to the caller, and when
            // the caller is LoadConfiguration its catch shows the error note and disables the
            // form.
            List<RuleWebCategory> arlCategories = Session["CategoryList"] as List<RuleWebCategory>;
            IComparer<RuleWebCategory> comparer = new RuleWebCategoryComparer(Enums.SortDirection.Ascending);
            // Sorts the session list in place, so later code that walks CategoryList sees this
            // order.
            arlCategories.Sort(0, arlCategories.Count, comparer);

            foreach(RuleWebCategory item in arlCategories) 
            {
                drNewRow = dtCategories.NewRow();

                string sAllowed = "";
                string sBlocked = "";
                string sQuarantined = "";
                // A Warn entry matches no case, so all three icon strings stay empty.
                switch (item.Action)
                {
                    case RuleWebCategory.WebCategoriesAction.Allow:
                        sAllowed = "images/actionallow16.gif";
                        sBlocked = "images/actionblock16off.gif";
                        sQuarantined = "images/actionquarantine16off.gif";
                        break;

                    case RuleWebCategory.WebCategoriesAction.Block:
                        sAllowed = "images/actionallow16off.gif";
                        sBlocked = "images/actionblock16.gif";
                        sQuarantined = "images/actionquarantine16off.gif";
                        break;

                    case RuleWebCategory.WebCategoriesAction.Quarantine:
                        sAllowed = "images/actionallow16off.gif";
                        sBlocked = "images/actionblock16off.gif";
                        sQuarantined = "images/actionquarantine16.gif";
                        break;
                }

                drNewRow["AllowIcon"] = sAllowed;
                drNewRow["QuarIcon"] = sQuarantined;
                drNewRow["BlockIcon"] = sBlocked;
                drNewRow["Category"] = item.DisplayCategories;
                // The ID lets RadGridCategories_ItemCommand find the entry, and it is also
                // appended to hfAllBlocked with a trailing comma, so two rows give "id1,id2,".
                drNewRow["ID"] = item.ID;
                //Add row
                dtCategories.Rows.Add(drNewRow);

                //Populate selected values
                hfAllBlocked.Value += item.ID + ",";
            }

            //put into grid
            RadGridCategories.DataSource = dtCategories;
            // Rebinding replaces every row, which is how a bulk action makes every icon change at
            // once.
            RadGridCategories.DataBind();

        }

        /// <summary>
        /// Looks only in the advanced list. An ID that is not found returns a fresh empty
        /// RuleWebCategory instead of null.
        /// </summary>
        private RuleWebCategory GetWebCategory(string p_sID)
        {
            RuleWebCategory webCategory = new RuleWebCategory();
            try
            {
                ArrayList categoriesList = Session["SiteAdvancedCategoryList"] as ArrayList;
                foreach (RuleWebCategory item in categoriesList)
                {
                    // IDs are the GUID strings made at load or add time, compared exactly as
                    // stored.
                    if (item.ID == p_sID)
                    {
                        webCategory = item;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return webCategory;
        }

        /// <summary>
        /// Tells whether the used-categories list already holds a name; it can only answer
        /// correctly after that list has been filled for the current condition.
        /// </summary>
        private bool CategoryUsed(string p_sCatagoryName)
        {
            bool bCategoryUsed = false;
            
            try
            {
                foreach (ListItem item in lstUsedCategories.Items)
                {
                    // Compares trimmed item text, not the lowercased item value, so case must
                    // match exactly.
                    if (item.Text.Trim() == p_sCatagoryName.Trim())
                    {
                        bCategoryUsed = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return bCategoryUsed;
        }

        /// <summary>
        /// Opens the condition editor for the clicked advanced row. It fills the used and available
        /// category lists and the action. When an up or down arrow started the command, it also
        /// swaps the row with its neighbour.
        /// </summary>
        protected void grdSiteCategoryAccess_ItemCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                // These are re-enabled first because the default-row branch below disables them
                // and a previous command may have left them off.
                btnRemoveCategory.Enabled = true;
                btnUseCategory.Enabled = true;
                lstAvailableCategories.Enabled = true;
                lstUsedCategories.Enabled = true;

                // Both lists are rebuilt from scratch, so selections from an earlier condition
                // never carry over.
                lstUsedCategories.Items.Clear();
                lstAvailableCategories.Items.Clear();
                
                // For items that are not data rows the cast gives null and item["ID"] throws; the
                // catch logs it and the editor stays cleared.
                GridDataItem item = e.Item as GridDataItem;
                ArrayList webCategories = Session["WebCategories"] as ArrayList;

                // The ID cell text is the entry's GUID, trimmed before lookup to drop spaces the
                // grid may add.
                TableCell idCell = item["ID"];

                // A GUID that matches nothing yields an empty RuleWebCategory, so the editor opens
                // with no categories instead of failing.
                RuleWebCategory webCategory = this.GetWebCategory(idCell.Text.Trim());
                txtID.Value = webCategory.ID;
                
                // Only real conditions can be edited. The default row shows just its own name,
                // with the lists and buttons disabled.
                if (!webCategory.IsDefault) //categories associated to rule
                {
                    foreach (string sCategory in webCategory.CategoriesArray)
                    {
                        // Item text keeps the original case for display and for CategoryUsed; the
                        // value is lowercased.
                        ListItem usedCategory = new ListItem(sCategory, sCategory.ToLower());
                        usedCategory.Attributes.Add("title", sCategory);
                        lstUsedCategories.Items.Add(usedCategory);
                    }

                    // The label shows the condition as it is stored, for example "CatA AND CatB".
                    lblConcatinatedString.Text = webCategory.DisplayCategories;
                }
                else //default category (0) not in system lists, in wmrule lib
                {
                    // The default's own display name is the only used item, with the same text as
                    // both text and value.
                    ListItem usedDefaultCategory = new ListItem(webCategory.DisplayCategories, webCategory.DisplayCategories); 
                    usedDefaultCategory.Attributes.Add("title", webCategory.DisplayCategories);
                    lstUsedCategories.Items.Add(usedDefaultCategory);
                    lblConcatinatedString.Text = webCategory.DisplayCategories;

                    //disable req
                    lstAvailableCategories.Enabled = false;
                    lstUsedCategories.Enabled = false;
                    btnRemoveCategory.Enabled = false;
                    btnUseCategory.Enabled = false;
                }

                // Categories already in the condition are left out of the available list, so the
                // same category cannot be chosen twice.
                foreach (WebCategory category in webCategories)
                {
                    // Relies on lstUsedCategories having been filled above, so every category
                    // already in the condition is skipped.
                    if (!CategoryUsed(category.Name))
                    {
                        ListItem availableCategory = new ListItem(category.Name, category.Name.ToLower());
                        availableCategory.Attributes.Add("title", category.Name);
                        lstAvailableCategories.Items.Add(availableCategory);
                    }
                }
                
                //Set action
                switch (webCategory.Action)
                {
                    case RuleWebCategory.WebCategoriesAction.Allow:
                        // The dropdown follows the entry's action; SetActionImage then shows the
                        // matching large icon.
                        this.cboAction.SelectedValue = "allow";
                        break;
                    case RuleWebCategory.WebCategoriesAction.Warn:
                        this.cboAction.SelectedValue = "warn";
                        break;
                    case RuleWebCategory.WebCategoriesAction.Block:
                        this.cboAction.SelectedValue = "block";
                        break;
                    case RuleWebCategory.WebCategoriesAction.Quarantine:
                        this.cboAction.SelectedValue = "quarantine";
                        break;
                }

                // Called after the action is set so the image always reflects the selection just
                // made.
                SetActionImage();

                //Set object priorities: up or down
                if (this.m_iOrderClicked > 0)
                {
                    // m_iOrderClicked was set earlier in this same request by imgUp_Click or
                    // imgDown_Click.
                    ArrayList arlSiteAdvancedCategories = (ArrayList)Session["SiteAdvancedCategoryList"];
                    // The position comes from the session list, which
                    // PopulateSiteAdvancedCategoryList sorted into the same order the grid shows.
                    int iPos = GetCategoryPosition(idCell.Text.Trim());
                    if (this.m_iOrderClicked == 1)
                    {
                        // Up swaps the entry with the one before it. For example, [A,B,C] with B
                        // at position 1 runs Reverse(0, 2) and gives [B,A,C].
                        arlSiteAdvancedCategories.Reverse(iPos - 1, 2);
                    }
                    else
                    {
                        // Down swaps the entry with the one after it: [A,B,C] with B at position 1
                        // runs Reverse(1, 2) and gives [A,C,B].
                        arlSiteAdvancedCategories.Reverse(iPos, 2);
                    }
                    // Renumbering makes the priorities follow the new positions, so the descending
                    // sort in the rebind keeps the swap instead of undoing it.
                    ReSetAdvancedPriorities(arlSiteAdvancedCategories);
                    // The grid is rebuilt from the reordered list, and ItemDataBound recalculates
                    // which arrows are hidden.
                    this.PopulateSiteAdvancedCategoryList();
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Renumbers by list position, starting at Count + 1 and counting down. For example, 3
        /// items get 4, 3, 2. Every value is above 1, so on reload the rows are read back as
        /// advanced conditions and not as simple grid entries.
        /// </summary>
        private void ReSetAdvancedPriorities(ArrayList p_Categories)
        {
            try
            {
                int i = 0;
                // Position 0 gets the highest value. Because the list was sorted highest first,
                // renumbering keeps the current order.
                foreach (RuleWebCategory webCategory in p_Categories)
                {
                    // Count + 1 - i keeps the lowest value at 2 for the last entry, above the 0
                    // and 1 used by simple grid rows.
                    webCategory.Priority = p_Categories.Count + 1 -  i;
                    i++;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private int GetCategoryPosition(string p_sCategoryID)
        {
            // Returns 0 when the ID is not found, which is the same answer as for the first entry.
            int iPosition = 0;
            try
            {
                ArrayList arlSiteAdvancedCategories = (ArrayList)Session["SiteAdvancedCategoryList"];
                // A linear scan over the session list; trimmed IDs on both sides keep grid padding
                // from breaking the match.
                for (int i = 0; i <= arlSiteAdvancedCategories.Count - 1; i++)
                {
                    RuleWebCategory webCategory = (RuleWebCategory)arlSiteAdvancedCategories[i];
                    if (webCategory.ID.Trim() == p_sCategoryID.Trim())
                    {
                        iPosition = i;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return iPosition;
        }

        /// <summary>
        /// Runs for every grid item; FindControl returns null for items without these buttons,
        /// which the null checks skip.
        /// </summary>
        protected void grdSiteCategoryAccess_ItemEvent(object sender, GridItemEventArgs e)
        {
            try
            {
                ImageButton imgRemove = (ImageButton)e.Item.FindControl("imgRemove");
                if (imgRemove != null)
                {
                    // The cursor style and the image swap make the image button look like a
                    // hoverable icon.
                    imgRemove.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/removelight16.gif';");
                    imgRemove.Attributes.Add("OnMouseOut", "this.src='images/remove16.gif';");
                    imgRemove.ToolTip = "Remove From List";
                    imgRemove.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }

                ImageButton imgUp = (ImageButton)e.Item.FindControl("imgUp");
                if (imgUp != null)
                {
                    imgUp.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/uparrowlight16.gif';");
                    imgUp.Attributes.Add("OnMouseOut", "this.src='images/uparrow16.gif';");
                    imgUp.ToolTip = "Higher Priority";
                    imgUp.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }

                ImageButton imgDown = (ImageButton)e.Item.FindControl("imgDown");
                if (imgDown != null)
                {
                    imgDown.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/downarrowlight16.gif';");
                    imgDown.Attributes.Add("OnMouseOut", "this.src='images/downarrow16.gif';");
                    imgDown.ToolTip = "Lower Priority";
                    imgDown.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdSiteCategoryAccess_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridDataItem)
                {
                    GridDataItem dataBoundItem = e.Item as GridDataItem;

                    TableCell idCell = dataBoundItem["ID"];

                    // Looks the row's entry up in the advanced list to read its IsDefault flag and
                    // priority.
                    RuleWebCategory webCategory = this.GetWebCategory(idCell.Text.Trim());
                    if (webCategory.IsDefault)
                    {
                        // Default rows get a distinct background and cannot be removed.
                        dataBoundItem.BackColor = System.Drawing.ColorTranslator.FromHtml("#DFE9F5");
                        ImageButton imgRemove = (ImageButton)e.Item.FindControl("imgRemove");

                        if (imgRemove != null)
                        {
                            imgRemove.Visible = false;
                        }
                    }

                    // Arrows are hidden at the two ends of the list: up at the highest priority,
                    // down at the lowest. Both values come from the ends of the list as sorted in
                    // descending order.
                    if (webCategory.Priority == this.GetMaxPriority())
                    {
                        // With a single entry, its priority is both the maximum and the minimum,
                        // so both arrows are hidden.
                        ImageButton imgUp = (ImageButton)e.Item.FindControl("imgUp");
                        if (imgUp != null)
                        {
                            imgUp.Visible = false;
                        }
                    }
                    // The last entry after the descending sort has the lowest priority, so its
                    // down arrow is hidden.
                    if ((webCategory.Priority == this.GetMinPriority()))
                    {
                        ImageButton imgDown = (ImageButton)e.Item.FindControl("imgDown");
                        if (imgDown != null)
                        {
                            imgDown.Visible = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private int GetMaxPriority()
        {
            // Returns 0 when the list is empty or missing: indexing [0] throws and the catch logs
            // it.
            int iMaxPriority = 0;
            try
            {
                ArrayList arlSiteAdvancedCategories = Session["SiteAdvancedCategoryList"] as ArrayList;
                // Index 0 holds the highest priority only because PopulateSiteAdvancedCategoryList
                // has just sorted the list in descending order.
                RuleWebCategory webCategory = arlSiteAdvancedCategories[0] as RuleWebCategory;
                iMaxPriority = webCategory.Priority;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return iMaxPriority;
        }

        private int GetMinPriority()
        {
            // Returns 0 when the list is empty or missing, as GetMaxPriority does.
            int iMinPriority = 0;
            try
            {
                ArrayList arlSiteAdvancedCategories = Session["SiteAdvancedCategoryList"] as ArrayList;
                // The last index holds the lowest priority under the same descending sort.
                RuleWebCategory webCategory = arlSiteAdvancedCategories[arlSiteAdvancedCategories.Count - 1] as RuleWebCategory;
                iMinPriority = webCategory.Priority;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return iMinPriority;
        }
        /// <summary>
        /// Removes one advanced condition from the session list; nothing is deleted from the
        /// database until the rule is saved.
        /// </summary>
        protected void grdSiteCategoryAccess_DeleteCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                if (e.Item is GridDataItem)
                {
					GridDataItem dataBoundItem = e.Item as GridDataItem;

					TableCell idCell = dataBoundItem["ID"];

                    // The entry is found by the GUID in the row's ID cell and then removed from
                    // the list by reference.
                    RuleWebCategory webCategory = this.GetWebCategory(idCell.Text.Trim());

                    ArrayList arlSiteAdvancedCategories = Session["SiteAdvancedCategoryList"] as ArrayList;
                    // Removing shifts the rest up, so priorities are renumbered to stay
                    // contiguous.
                    arlSiteAdvancedCategories.Remove(webCategory);
                    this.ReSetAdvancedPriorities(arlSiteAdvancedCategories);

                    // Clearing txtID means a later OK in the editor adds a new condition and does
                    // not update the removed one.
                    txtID.Value = "";
                }
                // The grid is rebuilt even when the command came from an item that is not a data
                // row.
                PopulateSiteAdvancedCategoryList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Reads the category names from the engine and stores them in the session, sorted by name.
        /// "RTG_SHADOW" is left out in any case and with surrounding spaces. A repeated name makes
        /// SortedList.Add throw, and then the session list is not updated.
        /// </summary>
        private void LoadAllWebCategories()
        {
            try
            {
                // The count and names come from the native library; a count of 0 or less gives an
                // empty category list.
                int iWebCatCount = GetWebCatCount();
                ArrayList arlCategories = new ArrayList();
                SortedList arlSortedCategories = new SortedList();

                // Indexes run from 0 to count minus 1, the range GetWebCatName accepts.
                if (iWebCatCount > 0)
                {
                    for (int i = 0; i < iWebCatCount; i++)
                    {
                        WebCategory webCategory = new WebCategory();
                        // Each name is read by its index through the native call.
                        webCategory.Name = GetWebCatName(i);
                        if (webCategory.Name.ToUpper().Trim() != "RTG_SHADOW")
                        {
                            // SortedList keeps its keys ordered with its default comparer, so the
                            // stored list is alphabetical by name.
                            arlSortedCategories.Add(webCategory.Name, webCategory);
                        }
                    }
                }

                // Enumerating a SortedList yields entries in key order, so the ArrayList gets the
                // categories sorted.
                foreach (DictionaryEntry webCategory in arlSortedCategories)
                {
                    arlCategories.Add(webCategory.Value);
                }

                // Stored only after every name was added; any exception above leaves the previous
                // session list in place.
                Session["WebCategories"] = arlCategories;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Starts a new condition: the editor is reset and every engine category is available.
        /// </summary>
        protected void btnAddCondition_Click(object sender, EventArgs e)
        {
            try
            {
                // Every engine category is offered because a new condition has no used categories
                // yet.
                ArrayList arlCategories = Session["WebCategories"] as ArrayList;
                // The buttons may still be disabled from ClearPopup or from a default row, so they
                // are turned on here.
                btnRemoveCategory.Enabled = true;
                btnUseCategory.Enabled = true;
                lstUsedCategories.Items.Clear();
                lstAvailableCategories.Items.Clear();
                // txtID is not reset here; the empty txtID that ClearPopup left after the last OK
                // or Cancel is what makes the next OK add a new condition.
                lblConcatinatedString.Text = string.Empty;
                foreach (WebCategory category in arlCategories)
                {
                    ListItem availableCategory = new ListItem(category.Name, category.Name.ToLower());
                    availableCategory.Attributes.Add("title", category.Name);
                    lstAvailableCategories.Items.Add(availableCategory);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
	
        protected void grdBlocked_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridDataItem)
                {
                    GridDataItem dataBoundItem = e.Item as GridDataItem;
                    TableCell cell = dataBoundItem["ID"];
                    string iID = cell.Text.Trim();
                    // The row's GUID is placed inside a single-quoted script call together with
                    // the direction string 'allow'.
                    dataBoundItem.Attributes["onclick"] = "javascript:RowSelected(this.id, '" + iID + "', 'allow');";
                    // The server ID of the row becomes the GUID, so client code can find the row
                    // by that value.
                    dataBoundItem.ID = iID;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdAllowed_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridDataItem)
                {
                    GridDataItem dataBoundItem = e.Item as GridDataItem;
                    TableCell cell = dataBoundItem["ID"];
                    string iID = cell.Text.Trim();
                    // Same wiring as grdBlocked_ItemDataBound with the direction string 'block'.
                    dataBoundItem.Attributes["onclick"] = "javascript:RowSelected(this.id, '" + iID + "', 'block');";
                    dataBoundItem.ID = iID;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Only records the direction. The move itself happens in
        /// grdSiteCategoryAccess_ItemCommand, which runs later in the same request.
        /// </summary>
        protected void imgUp_Click(object sender, ImageClickEventArgs e)
        {
            // 1 means up; grdSiteCategoryAccess_ItemCommand checks for 1 and treats any other
            // positive value as down.
            this.m_iOrderClicked = 1;
            this.ShowAttentionNote("This page has unsaved settings");
        }

        protected void imgDown_Click(object sender, ImageClickEventArgs e)
        {
            this.m_iOrderClicked = 2;
            this.ShowAttentionNote("This page has unsaved settings");
        }

        /// <summary>
        /// The message is encoded for the single-quoted script string it is placed in.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            // Error messages can include exception text, which is why this one is encoded.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + System.Web.HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            // The message is inserted as given; the callers in this page pass fixed text.
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }

        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        private void ShowAttentionNote(string p_sMessage)
        {
            // The message is inserted as given; every caller in this page passes the same fixed
            // text without quotes.
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }

        #endregion Site Category Advanced Modal

        #region Buttons
        /// <summary>
        /// Saves only when the live rules are not locked. A user who is already in another rule is
        /// reported, but the rule is still saved when the form is valid.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
				// A true result means the live rules are locked, and the save is refused with a
				// message.
				if (FileHelper.CheckForLiveRules(this.Request))
				{
					ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
				}
                else
                {
                    // The advanced-options toggle is reset so the button shows its "Show" text
                    // after each save attempt.
                    btnAdvancedOptions.Text = "Show Advanced Options >>>";
                    bool bValidForm = false;

                    //Check whether a user is already in another rule
                    PolicyHelper helper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_WebFilteringPoliciesUsers");

                    // The duplicate-user check uses the session list as edited, not the stored
                    // users, so users added in this session are checked too.
                    DataTable usersList = Session["UsersList"] as DataTable;
                    string sUserAlreadyExists = string.Empty;
                    
                    string sUserValue;
                    string sUserType;
                    int iCount;
                    
                    // Each user is checked against the other rules, and the check stops at the
                    // first match. Only that one value is reported.
                    string sCurrentRuleID = Session["RuleID"].ToString();
                        // A null list skips the check, leaving sUserAlreadyExists empty;
                        // WebFormIsValid then marks the form invalid.
                        if (usersList != null)
                        {
                            foreach (DataRow drUserRow in usersList.Rows)
                            {
                                sUserValue = drUserRow["Value"].ToString();
                                sUserType = drUserRow["ItemType"].ToString();

                                // A positive count means this value and type are already used by
                                // another rule.
                                iCount = helper.CheckIfUserInPolicy(sCurrentRuleID,sUserValue,sUserType);
                                if (iCount > 0)
                                {
                                    sUserAlreadyExists = sUserValue.Trim();
                                    break;

                                }
                            }
                        }

                    // bValidForm receives the "users list is empty" flag. When the list is not
                    // empty, the General tab is selected so the validator messages there are
                    // visible.
                    bool bFormIsValid = this.WebFormIsValid(out bValidForm);
                
                    // A user found in another rule is reported but does not stop the save: the
                    // rule is saved first and the message is shown afterwards.
                    if (bFormIsValid && sUserAlreadyExists != string.Empty)
                    {
                        SaveConfiguration();
                        // Backslashes are doubled before the text goes into the message script, so
                        // a value such as DOMAIN\name is not read as an escape sequence.
                        MessageBox.Show(sUserAlreadyExists.Replace(@"\", @"\\") + " already exists in another rule!");
                    }
                    else if (!bFormIsValid)
                    {
                        // The user sees one general message, while the labels and validators show
                        // the details.
                        MessageBox.Show("Some required fields are empty!");
                        if (!bValidForm)
                        {
                            tabMain.Tabs[0].Selected = true;
                            RadPageView1.Selected = true;
                        }
                    }
                    else if (bFormIsValid && sUserAlreadyExists == string.Empty)
                    {
                        // The usual path: a valid form with no user found in any other rule.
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
        /// Deletes the temporary configuration only if one was marked as created, then goes back to
        /// the rules list without saving.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Convert.ToBoolean returns false for a null value, so a missing session key counts as
            // no copy.
            bool bConfigCopyExists = Convert.ToBoolean(Session["ConfigCopyExists"]);
            if (bConfigCopyExists)
            {
                DBHelper.DeleteTempConfigurationDB(Request);
                Session["ConfigCopyExists"] = false;
            }
            // The redirect leaves this page without writing anything; the session lists are
            // dropped only when the next first load replaces them.
            Response.Redirect("SiteCategoryAccessRules.aspx");
        }
        #endregion Buttons

        #region Private Methods

        /// <summary>
        /// Fails on page validators or on an empty users list. A null list counts as valid.
        /// usersEmpty is true only when the list exists and has no rows, and in that case the Users
        /// tab is selected.
        /// </summary>
        private bool WebFormIsValid(out bool usersEmpty)
        {
            usersEmpty = false;
            bool bValid = true;
            // Old error texts are cleared first, so only the problems from this check stay
            // visible.
            ClearErrorLabels();

            // Page.IsValid reflects the page validators that ran for this postback.
            if (!this.IsValid)
            {
                bValid = false;
            }

            DataTable dtUsersList = Session["UsersList"] as DataTable;
            // A missing list also counts as empty and sets usersEmpty.
            if ((dtUsersList == null) || (dtUsersList.Rows.Count == 0))
            {
                this.lblUsersError.Text = "List cannot be empty!";
                bValid = false;
                usersEmpty = true;
                // Tab 3 with RadPageView3 is the Users page, so the user lands where the "List
                // cannot be empty!" message is shown.
                tabMain.Tabs[3].Selected = true;
                RadPageView3.Selected = true;
            }
            return bValid;
        }

        private void DisableAllControls()
        {
            try
            {
                // Form.Controls holds only the form's direct children, so controls inside
                // containers such as panels or tab views are not reached by this loop.
                foreach (Control control in Form.Controls)
                {
                    if (control is Button)
                    {
                        Button btn = (Button)control;
                        if (btn.ID != btnCancel.ClientID)
                        {
                            btn.Enabled = false;
                            btn.CssClass = "button button_disabled";
                        }
                    }

                    if (control is TextBox)
                    {
                        TextBox txtBox = (TextBox)control;
                        txtBox.Enabled = false;
                        txtBox.CssClass = "editbox editbox_disabled";
                    }

                    if (control is ListBox)
                    {
                        ListBox listBox = (ListBox)control;
                        listBox.Enabled = false;
                        listBox.CssClass = "editbox editbox_disabled";
                    }
                    
                    if (control is RadioButton)
                    {
                        RadioButton radio = (RadioButton)control;
                        radio.Enabled = false;
                        radio.CssClass = "radio_button radio_button_disabled";
                    }
                    
                    if (control is CheckBox)
                    {
                        CheckBox check = (CheckBox)control;
                        check.Enabled = false;
                        check.CssClass = "checkbox checkbox_disabled";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// The notification error label is not among these, so it is not cleared by this call.
        /// </summary>
        private void ClearErrorLabels()
        {
            lblUsersError.Text = string.Empty;
            lblBlacklistError.Text = string.Empty;
            lblWhitelistError.Text = string.Empty;
        }

        #endregion

        #region User data handler methods

        /// <summary>
        /// Load order matters. The engine categories must be in the session before
        /// PopulateSiteCategories, and the session tables must exist before the Populate...List
        /// binders run. On failure the error is shown and the whole form is disabled.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                // Any error note left from an earlier attempt is hidden before loading starts.
                this.HideErrorNote();
                //This method loads the configuration settings
                string ruleID = Session["RuleID"].ToString();
                
                // One helper serves every Populate call; each one points TableName at its own
                // table before querying.
                PolicyHelper helper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_WebFilteringPolicies");
                
                // Must run before PopulateSiteCategories, which reads WebCategories from the
                // session to mark stale names and add the generated entries.
                LoadAllWebCategories();
                
                // A non-blank ID loads the stored rule; a blank ID builds an empty new rule with
                // defaults.
                if (ruleID.Trim() != "")
                {
                    this.PopulateGeneral(helper, ruleID);
                    this.PopulateSiteCategories(helper, ruleID);
                    this.PopulateUsers(helper, ruleID);
                    //detemine notification setting and who to notify
                    this.PopulateNotifications(helper, null, ruleID);
                }
                else
                {
                    this.PopulateGeneral(null, ruleID);
                    this.PopulateSiteCategories(null, ruleID);
                    this.PopulateUsers(null, ruleID);

                    // Only a new rule gets this helper, which seeds the recipients from the global
                    // email list.
                    NotificationHelper notificationHelper = new NotificationHelper(DBHelper.GetConfigurationDBPath(Request), "tb_NotificationEmailList");

                    this.PopulateNotifications(null, notificationHelper, ruleID);
                }
                
                // The binders run after every session list exists, because each one reads its list
                // from the session.
                this.PopulateUsersList();

                this.PopulateNotificationsList();
                this.PopulateSiteAdvancedCategoryList();
                this.PopulateCategoryGrid();
                // The block and allow lists load last and use the same rule ID, which is empty for
                // a new rule.
                this.PopulateExceptionsLists(ruleID);
            }
            catch (Exception ex)
            {
                // A load failure shows the exception message and disables the form, so an
                // incomplete rule cannot be edited and saved.
                ShowErrorNote("Error loading configuration! " + ex.Message);
                DisableAllControls();
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes the rule in this order: general info, categories, users, notifications, blacklist
        /// and whitelist, and last the engine notification. For an existing rule, the old
        /// categories, users and notifications are deleted first, then the session lists are
        /// written back in full.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                //This method saves the rule, its categories, users, notifications and exception lists
                ArrayList arlCategories = Session["WebCategories"] as ArrayList;
                // Lookup of the engine's current category names; simple grid entries with other
                // names are left out of the save.
                Hashtable hshCategories = new Hashtable();
                // Stays -1 for an existing rule; only the insert path below uses it.
                int iPriority = -1;
                if (arlCategories != null)
                {
                    foreach (WebCategory category in arlCategories)
                    {
                        // Hashtable.Add would throw on a repeated name; the list comes from
                        // LoadAllWebCategories, whose SortedList already refused repeats.
                        hshCategories.Add(category.Name, category.Name);
                    }
                }

                {
                    bool bNew = false;
                    HideErrorNote();

                    // These three session values together decide between inserting and updating.
                    string sRuleID = Session["RuleID"].ToString();
                    string sEdit = Session["Edit"].ToString();
                    string sPreviousRuleID = Session["PreviousRuleID"].ToString();

                    PolicyHelper policyHelper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_WebFilteringPolicies");

                    //if editing an existing rule
                    if ((sRuleID.Trim() != "" && sEdit.Equals("true")) || (sEdit.Equals("false") && !sRuleID.Equals(sPreviousRuleID)))
                    {
                        // Update when the rule has an ID and Edit is "true", or when Edit is
                        // "false" and RuleID changed since load. For example, a new rule starts
                        // with both IDs "", so the first save inserts and sets RuleID to a GUID; a
                        // second save then sees RuleID differ from PreviousRuleID and updates. An
                        // ID loaded with Edit "false" keeps both IDs equal, so it saves as a new
                        // rule with a new GUID and leaves the loaded rule in place.
                        bNew = false;
                    }
                    else
                    {
                        // Insert path: the new rule's order number is computed from the existing
                        // rules first.
                        bNew = true;

                        // Each policy's "order" value is collected as an integer and sorted
                        // ascending, so the last element is the highest.
                        DataTable dtPolicyList = policyHelper.GetPolicyList();
                        ArrayList arlPriorities = new ArrayList();
                        foreach (DataRow drPolicy in dtPolicyList.Rows)
                        {
                            arlPriorities.Add(Convert.ToInt32(drPolicy["order"]));
                        }
                        // ArrayList.Sort on boxed integers sorts numerically, so orders 1, 2 and 5
                        // sort as 1, 2, 5 and not as text.
                        arlPriorities.Sort();

                        // A new rule goes after all existing rules. For example, orders 1, 2 and 5
                        // give 6. With no rules at all, the index is -1 and the exception ends up
                        // in the save error note.
                        iPriority = Convert.ToInt32(arlPriorities[arlPriorities.Count - 1]) + 1;
                    }

                    //if new, generate guid
                    if (bNew)
                    {
                        // The new GUID goes into the session first, so the following steps and any
                        // later save in this session use it.
                        Session["RuleID"] = Guid.NewGuid().ToString();
                        sRuleID = Session["RuleID"].ToString();
                        // The new rule gets the computed order, and every general field is trimmed
                        // before it is written.
                        policyHelper.InsertNewPolicy(sRuleID, txtName.Text.Trim(), txtDescription.Text.Trim(), true, iPriority, chkNotifyUsers.Checked, chkNotifyAdmins.Checked, txtAdminNotificationMessage.Text.Trim(), txtUserNotificationMessage.Text.Trim(), txtRuleSchedule.Value.Trim());
                    }
                    else
                    {
                        // An update rewrites the general fields but passes no order, so the rule
                        // keeps its position.
                        policyHelper.UpdatePolicy(sRuleID, txtName.Text.Trim(), txtDescription.Text.Trim(), chkNotifyUsers.Checked, chkNotifyAdmins.Checked, txtAdminNotificationMessage.Text.Trim(), txtUserNotificationMessage.Text.Trim(), txtRuleSchedule.Value.Trim());
                    }

                    // save categories
                    {
                        // From here on the helper is pointed at each child table in turn before
                        // its delete and save.
                        policyHelper.TableName = "tb_WebFilteringPoliciesCategories";

                        // if editing first delete all categories
                        if (!bNew)
                        {
                            // Deleting first, then saving the full list, means entries removed in
                            // the editor disappear from the database.
                            policyHelper.DeletePolicyCategories(sRuleID);
                        }
                        //Create data table containing values to be saved
                        DataTable dtAssocCategories = new DataTable();

                        // The columns category, action and priority are the shape
                        // SavePolicyCategories receives.
                        DataColumn dtColumn = new DataColumn("category", typeof(string));
                        dtAssocCategories.Columns.Add(dtColumn);

                        dtColumn = new DataColumn("action", typeof(int));
                        dtAssocCategories.Columns.Add(dtColumn);

                        dtColumn = new DataColumn("priority", typeof(int));
                        dtAssocCategories.Columns.Add(dtColumn);

                        List<RuleWebCategory> arlCategoryList = Session["CategoryList"] as List<RuleWebCategory>;
                        // The default entry decides which of the three loops below runs; the "any"
                        // row is written once after them.
                        RuleWebCategory anyWebCategory = GetCategoryAny(arlCategoryList);

                        DataRow drNewCategoriesRow;
                        // Categories with the same action as the default are saved with priority
                        // -1. All others keep their own priority. Names the engine does not report
                        // are left out, and so is "any"; the "any" row is added once after these
                        // loops.
                        if ((int)anyWebCategory.Action == (int)RuleWebCategory.WebCategoriesAction.Allow)
                        {
                            // For example, with default Allow and entries CatA Allow at 0, CatB
                            // Block at 1 and CatC Block at 1, where the engine no longer reports
                            // CatC: CatA is saved with priority -1, CatB keeps 1, CatC is skipped,
                            // and the "any" row follows.
                            foreach (RuleWebCategory iRuleWebCategory in arlCategoryList)
                            {
                                if (hshCategories.ContainsKey(iRuleWebCategory.Categories) && (int)iRuleWebCategory.Action == (int)RuleWebCategory.WebCategoriesAction.Allow && iRuleWebCategory.Categories != "any")
                                {
                                    drNewCategoriesRow = dtAssocCategories.NewRow();
                                    drNewCategoriesRow["category"] = iRuleWebCategory.Categories;
                                    drNewCategoriesRow["action"] = Convert.ToInt32(iRuleWebCategory.Action);
                                    // Priority -1 marks an entry whose action matches the default.
                                    drNewCategoriesRow["priority"] = -1;
                                    //Add row
                                    dtAssocCategories.Rows.Add(drNewCategoriesRow);
                                }
                                else if (hshCategories.ContainsKey(iRuleWebCategory.Categories))
                                {
                                    drNewCategoriesRow = dtAssocCategories.NewRow();
                                    drNewCategoriesRow["category"] = iRuleWebCategory.Categories;
                                    drNewCategoriesRow["action"] = Convert.ToInt32(iRuleWebCategory.Action);
                                    // An entry whose action differs from the default keeps the
                                    // priority set by the grid commands, 0 for allow and 1 for
                                    // block or quarantine.
                                    drNewCategoriesRow["priority"] = iRuleWebCategory.Priority;
                                    //Add row
                                    dtAssocCategories.Rows.Add(drNewCategoriesRow);
                                }
                            }
                        }
                        else if (anyWebCategory.Action == RuleWebCategory.WebCategoriesAction.Block)
                        {
                            foreach (RuleWebCategory iRuleWebCategory in arlCategoryList)
                            {
                                if (hshCategories.ContainsKey(iRuleWebCategory.Categories) && iRuleWebCategory.Action == RuleWebCategory.WebCategoriesAction.Block && iRuleWebCategory.Categories != "any")
                                {
                                    drNewCategoriesRow = dtAssocCategories.NewRow();
                                    drNewCategoriesRow["category"] = iRuleWebCategory.Categories;
                                    drNewCategoriesRow["action"] = Convert.ToInt32(iRuleWebCategory.Action);
                                    drNewCategoriesRow["priority"] = -1;
                                    //Add row
                                    dtAssocCategories.Rows.Add(drNewCategoriesRow);
                                }
                                else if (hshCategories.ContainsKey(iRuleWebCategory.Categories))
                                {
                                    drNewCategoriesRow = dtAssocCategories.NewRow();
                                    drNewCategoriesRow["category"] = iRuleWebCategory.Categories;
                                    drNewCategoriesRow["action"] = Convert.ToInt32(iRuleWebCategory.Action);
                                    drNewCategoriesRow["priority"] = iRuleWebCategory.Priority;
                                    //Add row
                                    dtAssocCategories.Rows.Add(drNewCategoriesRow);
                                }
                            }
                        }
                        else if (anyWebCategory.Action == RuleWebCategory.WebCategoriesAction.Quarantine)
                        {
                            foreach (RuleWebCategory iRuleWebCategory in arlCategoryList)
                            {
                                if (hshCategories.ContainsKey(iRuleWebCategory.Categories) && iRuleWebCategory.Action == RuleWebCategory.WebCategoriesAction.Quarantine && iRuleWebCategory.Categories != "any")
                                {
                                    drNewCategoriesRow = dtAssocCategories.NewRow();
                                    drNewCategoriesRow["category"] = iRuleWebCategory.Categories;
                                    drNewCategoriesRow["action"] = Convert.ToInt32(iRuleWebCategory.Action);
                                    drNewCategoriesRow["priority"] = -1;
                                    //Add row
                                    dtAssocCategories.Rows.Add(drNewCategoriesRow);
                                }
                                else if (hshCategories.ContainsKey(iRuleWebCategory.Categories))
                                {
                                    drNewCategoriesRow = dtAssocCategories.NewRow();
                                    drNewCategoriesRow["category"] = iRuleWebCategory.Categories;
                                    drNewCategoriesRow["action"] = Convert.ToInt32(iRuleWebCategory.Action);
                                    drNewCategoriesRow["priority"] = iRuleWebCategory.Priority;
                                    //Add row
                                    dtAssocCategories.Rows.Add(drNewCategoriesRow);
                                }
                            }
                        }

                        // The default is written once with its own action and priority, after
                        // every simple entry.
                        drNewCategoriesRow = dtAssocCategories.NewRow();
                        drNewCategoriesRow["category"] = anyWebCategory.Categories;
                        drNewCategoriesRow["action"] = Convert.ToInt32(anyWebCategory.Action);
                        drNewCategoriesRow["priority"] = anyWebCategory.Priority;
                        //Add row
                        dtAssocCategories.Rows.Add(drNewCategoriesRow);

                        // Advanced conditions are saved without the engine-name filter, because
                        // their text may join several names with " AND ".
                        ArrayList arlSiteAdvancedCategoryList = Session["SiteAdvancedCategoryList"] as ArrayList;

                        // Advanced conditions are appended as they stand. Their priorities (above
                        // 1) come from ReSetAdvancedPriorities.
                        foreach (RuleWebCategory item in arlSiteAdvancedCategoryList)
                        {
                            drNewCategoriesRow = dtAssocCategories.NewRow();
                            drNewCategoriesRow["category"] = item.Categories;
                            drNewCategoriesRow["action"] = Convert.ToInt32(item.Action);
                            drNewCategoriesRow["priority"] = item.Priority;
                            //Add row
                            dtAssocCategories.Rows.Add(drNewCategoriesRow);
                        }
                        // All category rows for the rule are handed over in one call.
                        policyHelper.SavePolicyCategories(sRuleID, dtAssocCategories);

                        // save users
                        {

                            // The users table sent to the database has only item_value and
                            // item_type; icon and display columns stay on the page.
                            DataTable dtWebFilteringPoliciesUsers = new DataTable();

                            dtColumn = new DataColumn("item_value", typeof(string));
                            dtWebFilteringPoliciesUsers.Columns.Add(dtColumn);

                            dtColumn = new DataColumn("item_type", typeof(string));
                            dtWebFilteringPoliciesUsers.Columns.Add(dtColumn);

                            policyHelper.TableName = "tb_WebFilteringPoliciesUsers";

                            if (!bNew)
                            {
                                // Existing users are deleted before the session list is written
                                // back in full.
                                policyHelper.DeletePolicyUsers(sRuleID);
                            }

                            DataTable dtUsersList = Session["UsersList"] as DataTable;

                            string sUserValue;
                            string sUserType;

                            // A null session list saves an empty table.
                            if (dtUsersList != null)
                            {
                                foreach (DataRow drUserRow in dtUsersList.Rows)
                                {
                                    sUserValue = drUserRow["Value"].ToString();
                                    sUserType = drUserRow["ItemType"].ToString();

                                    //Create row
                                    drNewCategoriesRow = dtWebFilteringPoliciesUsers.NewRow();
                                    drNewCategoriesRow["item_value"] = sUserValue;
                                    drNewCategoriesRow["item_type"] = sUserType;
                                    
                                    //Add row
                                    dtWebFilteringPoliciesUsers.Rows.Add(drNewCategoriesRow);
                                }
                            }
                           
                            // Users are saved with the ItemType the list holds, which can be empty
                            // for a type PopulateUsers did not recognize.
                            policyHelper.SavePolicyUsers(sRuleID, dtWebFilteringPoliciesUsers);
                            
                            //save notifications
                            {
                                // Recipients are saved as a plain list of address strings taken
                                // from the Value column.
                                List<string> notifications = new List<string>();
                                
                                policyHelper.TableName = "tb_WebFilteringPoliciesNotifications";

                                if (!bNew)
                                {
                                    policyHelper.DeletePolicyNotifications(sRuleID);
                                }

                                // The users variable is reused here for the notifications table.
                                dtUsersList = Session["NotificationsList"] as DataTable;

                                string sNotificationValue;

                                if (dtUsersList != null)
                                {
                                    foreach (DataRow drUserRow in dtUsersList.Rows)
                                    {
                                        sNotificationValue = drUserRow["Value"].ToString();

                                        notifications.Add(sNotificationValue);
                                    }
                                }
                              
                                // An empty list is still passed, which saves no recipients for the
                                // rule.
                                policyHelper.SavePolicyNotifications(sRuleID, notifications);

                            }
                            
                           
                            {
                                // save the exception lists
                                SiteCategoryRule scHelper = new SiteCategoryRule(DBHelper.GetConfigurationDBPath(Request), sRuleID);
                                
                                // Both lists are saved whole from the session tables the grids
                                // edited.
                                scHelper.SaveAllBlacklistItems((DataTable)Session["SCBlacklist"]);

                                scHelper.SaveAllWhitelistItems((DataTable)Session["SCWhitelist"]);

                                // Called last, so the engine is told about the change only after
                                // every table for the rule has been written.
                                int iReturn = ConfigChanged("LiveRules");
                                // The return value is only logged; the success note below is shown
                                // whatever it is.
                                DebugHelper.LogInfo("ConfigChanged returned: " + iReturn.ToString(), "LANDETRO.WebMonitor.GUI");

                                // Shown only when every step above has completed without an
                                // exception.
                                ShowSaveSuccessfulNote("Settings Saved");

                                //Hide web cat warning
                                lblCategoryWarning.Visible = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Steps completed before the failure are not rolled back; the catch only reports
                // the error.
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnUseCategory_Click(Object sender, EventArgs e)
        {
            try
            {
                // SelectedItem is the first selected item, so one category moves per click.
                if (lstAvailableCategories.SelectedItem != null)
                {
                    ListItem item = lstAvailableCategories.SelectedItem;
                    // Deselecting first keeps the moved item from arriving selected in the other
                    // list.
                    item.Selected = false;
                    // The same ListItem instance is added to one list and then removed from the
                    // other, so its text, value and attributes move with it.
                    this.lstUsedCategories.Items.Add(item);
                    lstAvailableCategories.Items.Remove(item);
                    // The label is rebuilt after every move, so it always matches the used list.
                    BuildConcatinatedList();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnRemoveCategory_Click(Object sender, EventArgs e)
        {
            try
            {
                if (lstUsedCategories.SelectedItem != null)
                {
                    ListItem item = lstUsedCategories.SelectedItem;
                    item.Selected = false;
                    this.lstAvailableCategories.Items.Add(item);
                    lstUsedCategories.Items.Remove(item);
                    BuildConcatinatedList();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Joins the chosen categories with " AND ". For example, ["A","B"] first becomes "A AND B
        /// AND ". Removing the last 4 characters leaves "A AND B ", which Trim turns into "A AND
        /// B". With no items, the label is empty.
        /// </summary>
        private void BuildConcatinatedList()
        {
            try
            {
                string sLogic = string.Empty;
                foreach (ListItem item in this.lstUsedCategories.Items)
                {
                    sLogic += item.Text + " AND ";
                }
                // With no used items sLogic is empty and the trim step is skipped, leaving the
                // label empty.
                if (sLogic.Length >= 4)
                {
                    sLogic = sLogic.Remove(sLogic.Length - 4, 4).Trim();
                }
                
                lblConcatinatedString.Text = sLogic;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion User data handler methods

        #region Popup Site Category Handlers
        /// <summary>
        /// Sorts the chosen categories by text, then updates the edited condition or adds a new
        /// one. The joined text becomes both the stored Categories value and the displayed value.
        /// </summary>
        protected void btnP_OK_Click(object sender, EventArgs e)
        {
            try
            {
                // A small table is used only to sort the chosen items by their visible text.
                DataTable dtItems = new DataTable();
                dtItems.Columns.Add("Text");
                dtItems.Columns.Add("Value");
                DataRow drRow;

                foreach (ListItem item in lstUsedCategories.Items)
                {
                    drRow = dtItems.NewRow();
                    drRow["Text"] = item.Text;
                    drRow["Value"] = item.Value;
                    dtItems.Rows.Add(drRow);
                }

                DataView dv = dtItems.DefaultView;
                // Sorting by Text makes the saved condition text independent of the order
                // categories were picked, for example "CatB AND CatA" becomes "CatA AND CatB".
                dv.Sort = "Text ASC";
                dtItems = dv.ToTable();

                // The list is rebuilt from the sorted rows; the new items carry only text and
                // value, so the title attributes set earlier are not copied.
                lstUsedCategories.Items.Clear();
                ListItem itemNew;
                foreach (DataRow row in dtItems.Rows)
                {
                    itemNew = new ListItem();
                    itemNew.Text = row["Text"].ToString();
                    itemNew.Value = row["Value"].ToString();
                    lstUsedCategories.Items.Add(itemNew);
                }

                // A non-empty txtID means an existing condition is being edited; ClearPopup and
                // DeleteCommand empty it.
                string sID = txtID.Value.Trim();
                if (sID != String.Empty)
                {
                    RuleWebCategory webCategory = this.GetWebCategory(sID);

                    // The default row keeps its name and only its action can change.
                    if (!webCategory.IsDefault)
                    {
                        // The joined text becomes both the stored Categories and the displayed
                        // text, replacing any red stale-name markup.
                        string sLogic = string.Empty;
                        foreach (ListItem item in this.lstUsedCategories.Items)
                        {
                            sLogic += item.Text + " AND ";
                        }
                        sLogic = sLogic.Remove(sLogic.Length - 4, 4).Trim();

                        //updating an existing category
                        webCategory.Categories = sLogic;
                        webCategory.DisplayCategories = sLogic;
                    }

                    // An action value matching none of these leaves the entry's action unchanged.
                    if (this.cboAction.SelectedValue == "allow")
                    {
                        webCategory.Action = RuleWebCategory.WebCategoriesAction.Allow;
                    }
                    else if (this.cboAction.SelectedValue == "warn")
                    {
                        webCategory.Action = RuleWebCategory.WebCategoriesAction.Warn;
                    }
                    else if (this.cboAction.SelectedValue == "quarantine")
                    {
                        webCategory.Action = RuleWebCategory.WebCategoriesAction.Quarantine;
                    }
                    else if (this.cboAction.SelectedValue == "block")
                    {
                        webCategory.Action = RuleWebCategory.WebCategoriesAction.Block;
                    }

                }
                else
                {
                    // A new condition gets a fresh GUID, the joined categories and the chosen
                    // action.
                    RuleWebCategory newWebCategory = new RuleWebCategory();

                    string sLogic = string.Empty;
                    foreach (ListItem item in this.lstUsedCategories.Items)
                    {
                        sLogic += item.Text + " AND ";
                    }
                    sLogic = sLogic.Remove(sLogic.Length - 4, 4).Trim();

                    // If no branch matches, the new entry keeps the action RuleWebCategory starts
                    // with.
                    if (this.cboAction.SelectedValue == "allow")
                    {
                        newWebCategory.Action = RuleWebCategory.WebCategoriesAction.Allow;
                    }
                    else if (this.cboAction.SelectedValue == "warn")
                    {
                        newWebCategory.Action = RuleWebCategory.WebCategoriesAction.Warn;
                    }
                    else if (this.cboAction.SelectedValue == "quarantine")
                    {
                        newWebCategory.Action = RuleWebCategory.WebCategoriesAction.Quarantine;
                    }
                    else if (this.cboAction.SelectedValue == "block")
                    {
                        newWebCategory.Action = RuleWebCategory.WebCategoriesAction.Block;
                    }

                    newWebCategory.Categories = sLogic;
                    newWebCategory.DisplayCategories = sLogic;
                    // The GUID only links the grid row to this entry during the editing session;
                    // it is not saved.
                    newWebCategory.ID = Guid.NewGuid().ToString();
                    newWebCategory.IsDefault = false;

                    // A new condition is added at the end of the list, and renumbering gives it
                    // the lowest advanced priority (2).
                    ArrayList arlCategoryList = Session["SiteAdvancedCategoryList"] as ArrayList;
                    // The entry is appended to the session list; it reaches the database only when
                    // the rule is saved.
                    arlCategoryList.Add(newWebCategory);
                    this.ReSetAdvancedPriorities(arlCategoryList);
                }

                // Rebinding sorts the list by the renumbered priorities and redraws the arrows.
                PopulateSiteAdvancedCategoryList();
                // ClearPopup empties txtID, so the next opening of the editor does not update this
                // entry again.
                ClearPopup();
                this.ShowAttentionNote("This page has unsaved settings");

                // The client script closes the popup, its mask and its shadow, which are named by
                // their element IDs.
                RadAjaxManager.ResponseScripts.Add("HidePopup('categoriesPopupMask', 'categoriesPopupShadow', 'categoriesPopupWindow', 'CATEGORIES');");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnP_Cancel_Click(object sender, EventArgs e)
        {
            // Cancel resets the editor but changes no list; edits made in the popup without OK are
            // dropped.
            this.ClearPopup();
        }

        /// <summary>
        /// Resets the editor to a new Allow condition with no edit target. An empty txtID makes the
        /// next OK add a condition instead of updating one.
        /// </summary>
        private void ClearPopup()
        {
            try
            {
                lblConcatinatedString.Text = string.Empty;
                lstAvailableCategories.Items.Clear();
                lstUsedCategories.Items.Clear();
                // Both buttons stay off until btnAddCondition_Click or
                // grdSiteCategoryAccess_ItemCommand turns them on again.
                btnUseCategory.Enabled = false;
                btnRemoveCategory.Enabled = false;
                lstAvailableCategories.Enabled = true;
                lstUsedCategories.Enabled = true;
                // "allow" is one of the values Page_Load put in cboAction.
                cboAction.SelectedValue = "allow";
                txtID.Value = String.Empty;
                this.SetActionImage();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion Popup Site Category Handlers

        #region Site Category Action Modal

        protected void cboAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Keeps the large action image in step with the dropdown when the user picks
                // another action.
                this.SetActionImage();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void SetActionImage()
        {
            try
            {
                // The "~" paths resolve from the application root, unlike the relative images/
                // paths used in the grids.
                if (cboAction.SelectedValue == "allow")
                {
                    imgAction.ImageUrl = "~/Images/actionallow32.gif";
                }
                else if (cboAction.SelectedValue == "warn")
                {
                    imgAction.ImageUrl = "~/Images/actionwarn32.gif";
                }
                else if (cboAction.SelectedValue == "quarantine")
                {
                    imgAction.ImageUrl = "~/Images/actionquarantine32.gif";
                }
                else if (cboAction.SelectedValue == "block")
                {
                    imgAction.ImageUrl = "~/Images/actionblock32.gif";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnAdvancedOptions_Click(object sender, EventArgs e)
        {
            // The button text is the only state: any text other than the "Show" text is treated as
            // showing and switches back.
            if (this.btnAdvancedOptions.Text != "Show Advanced Options >>>")
            {
                this.btnAdvancedOptions.Text = "Show Advanced Options >>>";
            }
            else
            {
                this.btnAdvancedOptions.Text = "<<< Hide Advanced Options";
            }
        }
        #endregion Site Category Action Modal

        #region radgrid
        /// <summary>
        /// Sets the action for one simple-grid row. Allow uses priority 0, and quarantine and block
        /// use priority 1, matching how PopulateSiteCategories reads rows back. Cells 2, 3 and 4
        /// hold the allow, quarantine and block buttons.
        /// </summary>
        protected void RadGridCategories_ItemCommand(object source, GridCommandEventArgs e)
        {
            //this method is called when a user clicks one of the action buttons
            string sCommand = e.CommandName;

            // The command comes from one of the three image buttons in a data row of the simple
            // grid.
            GridDataItem item = e.Item as GridDataItem;
            TableCell catCell = item["Category"];
            TableCell idCell = item["ID"];

            // Command names Allow, BlockQuarantine and BlockDelete map to Allow, Quarantine and
            // Block; any other name changes nothing but still hides the loading indicator.
            if (sCommand.Equals("Allow"))
            {
                List<RuleWebCategory> cats = (List<RuleWebCategory>)Session["CategoryList"];
                foreach (RuleWebCategory r in cats)
                {
                    // IDs are compared trimmed and case-insensitive; the loop stops at the first
                    // match.
                    if (idCell.Text.Trim().ToLower() == r.ID.Trim().ToLower())
                    {
                        r.Action = RuleWebCategory.WebCategoriesAction.Allow;
                        // Priority 0 for allow matches what PopulateSiteCategories reads back as
                        // an allowed category.
                        r.Priority = 0;
                        break;
                    }
                }
                ((ImageButton)item.Cells[2].Controls[0]).ImageUrl = "images/actionallow16.gif";
                ((ImageButton)item.Cells[4].Controls[0]).ImageUrl = "images/actionblock16off.gif";
                ((ImageButton)item.Cells[3].Controls[0]).ImageUrl = "images/actionquarantine16off.gif";
            }
            else if (sCommand.Equals("BlockQuarantine"))
            {
                List<RuleWebCategory> cats = (List<RuleWebCategory>)Session["CategoryList"];
                foreach (RuleWebCategory r in cats)
                {
                    if (idCell.Text.Trim().ToLower() == r.ID.Trim().ToLower())
                    {
                        r.Action = RuleWebCategory.WebCategoriesAction.Quarantine;
                        // Quarantine and block both use priority 1, the value
                        // PopulateSiteCategories reads as blocked or quarantined.
                        r.Priority = 1;
                        break;
                    }
                }
                ((ImageButton)item.Cells[2].Controls[0]).ImageUrl = "images/actionallow16off.gif";
                ((ImageButton)item.Cells[4].Controls[0]).ImageUrl = "images/actionblock16off.gif";
                ((ImageButton)item.Cells[3].Controls[0]).ImageUrl = "images/actionquarantine16.gif";
            }
            else if (sCommand.Equals("BlockDelete"))
            {
                List<RuleWebCategory> cats = (List<RuleWebCategory>)Session["CategoryList"];
                foreach (RuleWebCategory r in cats)
                {
                    if (idCell.Text.Trim().ToLower() == r.ID.Trim().ToLower())
                    {
                        r.Action = RuleWebCategory.WebCategoriesAction.Block;
                        r.Priority = 1;
                        break;
                    }
                }
                ((ImageButton)item.Cells[2].Controls[0]).ImageUrl = "images/actionallow16off.gif";
                ((ImageButton)item.Cells[4].Controls[0]).ImageUrl = "images/actionblock16.gif";
                ((ImageButton)item.Cells[3].Controls[0]).ImageUrl = "images/actionquarantine16off.gif";
            }

            // The loading indicator is hidden once the images have been switched in place, with no
            // full rebind.
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }

        /// <summary>
        /// Applies one action to every row, including the "any" default, with the same priorities
        /// as the single-row commands. An unknown action string falls back to Allow at priority 0.
        /// </summary>
        private void SetAll(string action)
        {
            // These defaults are what an unknown action string gets.
            RuleWebCategory.WebCategoriesAction actionType = RuleWebCategory.WebCategoriesAction.Allow;
            int priority = 0;
            switch (action)
            {
                case "allow":
                    actionType = RuleWebCategory.WebCategoriesAction.Allow;
                    priority = 0;
                    break;
                case "block":
                    actionType = RuleWebCategory.WebCategoriesAction.Block;
                    priority = 1;
                    break;
                case "quarantine":
                    actionType = RuleWebCategory.WebCategoriesAction.Quarantine;
                    priority = 1;
                    break;
            }


            // The list is changed in place, so the session keeps the new actions and priorities
            // without a second store.
            List<RuleWebCategory> cats = (List<RuleWebCategory>)Session["CategoryList"];
            foreach (RuleWebCategory r in cats)
            {
                r.Priority = priority;
                r.Action = actionType;
            }

            // The grid is rebuilt so every row, the default one included, shows the new action
            // icons.
            PopulateCategoryGrid();
        }
		
		#endregion
    }
}
