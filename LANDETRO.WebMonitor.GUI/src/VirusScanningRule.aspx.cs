/*
 * Lets a user create or edit one virus scanning rule: its general text, the users, groups and IPs
 * it covers, the emails to notify, and a grid of scan action, engine and download-window settings
 * for each file type and content type. On first load Page_Load puts the rule ID and edit flag in
 * session, and LoadConfiguration builds in-memory lists there from the database. Later postback
 * handlers change those session lists in place and rebuild the grids from them. btnSave_Click
 * validates, then SaveConfiguration writes the policy, replaces its child rows through one
 * PolicyHelper whose TableName is switched per table, and signals the native ConfigChanged export.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;

using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.ActiveDirectory;

using Telerik;
using Telerik.Web.UI;
using System.Drawing;

using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class VirusScanningRule : ParentPage
    {
        /// <summary>
        /// Native export called once, at the end of SaveConfiguration, with the text "LiveRules";
        /// its int result is only logged. P/Invoke loads the library at the first call, so a
        /// missing or unloadable library shows up as an exception there. By that point every table
        /// has already been written, and the exception is reported through SaveConfiguration's
        /// error note.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);


        /// <summary>
        /// Engine-enabled flag kept in a hidden field rather than a class field, so the value
        /// GetVirusEnginesStatus sets on first load comes back with every postback. The setter
        /// stores "True" or "False". The getter's Convert.ToBoolean gives false for null and throws
        /// FormatException for empty or other text, so the field must be set before the grid code
        /// reads it.
        /// </summary>
        public bool BitDefenderEnabled
        {
            get { return System.Convert.ToBoolean(this.HFBitDefenderEnabled.Value); }
            set { this.HFBitDefenderEnabled.Value = System.Convert.ToString(value); }
        }

        /// <summary>
        /// Same hidden-field pattern as the property above, for the second engine.
        /// PopulateVirusScanningGrid reads it to choose this engine's icon, and
        /// RadGridDownloadControl_ItemDataBound reads it to disable the engine's row and header
        /// buttons.
        /// </summary>
        public bool KasperskyEnabled
        {
            get { return System.Convert.ToBoolean(this.HFKasperskyEnabled.Value); }
            set { this.HFKasperskyEnabled.Value = System.Convert.ToString(value); }
        }

        /// <summary>
        /// Same hidden-field pattern again, for the third engine, read by the same grid code as the
        /// other two.
        /// </summary>
        public bool NormanEnabled
        {
            get { return System.Convert.ToBoolean(this.HFNormanEnabled.Value); }
            set { this.HFNormanEnabled.Value = System.Convert.ToString(value); }
        }

        /// <summary>
        /// The first request (neither postback nor callback) does all the setup: engine flags,
        /// combos, column toggles, client hooks for the unsaved banner, rule ID and edit flag into
        /// session, then the full load. A postback only clears the users error label, because all
        /// other state already lives in session, hidden fields or view state. Exceptions are logged
        /// and swallowed, so a failure renders the page only as far as setup got.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                String sRuleID = "";

                //Page loading first time
                if (!Page.IsPostBack && !Page.IsCallback)
                {
                    // Runs before LoadConfiguration so the three engine hidden fields hold "True"
                    // or "False" before PopulateVirusScanningGrid reads the engine properties
                    // during the load.
                    GetVirusEnginesStatus();

                    //Initialize virus scanning grid
                    this.HFDcWindowAll.Value = "false";
                    // These four 'all' hidden fields (the first is set just above) hold the last
                    // value each column-wide button applied. Each imgBtn...All_Click handler flips
                    // its field and writes the new value to every row, so starting at "false"
                    // makes the first click switch that setting on for all rows.
                    this.HFBitDefenderAll.Value = "false";
                    this.HFKasperskyAll.Value = "false";
                    this.HFNormanAll.Value = "false";

                    //Initialize users grid
                    this.grdUsers.EmptyDataText = "No records available.";

                    //Initialize notifications grid
                    this.grdNotifications.EmptyDataText = "No records available.";

                    //Initialie users grid item types combo
                    this.cboUserTypes.Items.Clear();
                    ListItem item;
                    // These values are the item type keys tested in
                    // cboUserTypes_SelectedIndexChanged and btnUsersAdd_Click and saved as
                    // item_type. PopulateUsers maps the same keys back to icons, so all of these
                    // places must change together.
                    item = new ListItem("User", "user");
                    this.cboUserTypes.Items.Add(item);
                    item = new ListItem("Group", "group");
                    this.cboUserTypes.Items.Add(item);
                    item = new ListItem("IP", "ip");
                    this.cboUserTypes.Items.Add(item);

                    //Initialize AV Action combo
                    this.cboAVAction.Items.Clear();
                    // The grid's popup branch selects these values, btnPFTypeAdd_Click maps them
                    // back to an action and SetFileTypeActionImage maps them to an image.
                    // ClearPFileTypes also selects "warn_and_allow", so that entry must stay in
                    // this list.
                    item = new ListItem("Warn and Allow", "warn_and_allow");
                    this.cboAVAction.Items.Add(item);
                    item = new ListItem("Block and Quarantine", "block_and_quarantine");
                    this.cboAVAction.Items.Add(item);
                    item = new ListItem("Block and Delete", "block_and_delete");
                    this.cboAVAction.Items.Add(item);



                    // Attach onchange events to controls

                    this.txtName.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    this.txtDescription.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    this.txtAdminNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    this.txtUserNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    // Check boxes get onclick rather than onchange so the unsaved banner appears
                    // at the click itself. Like the text box hooks above, this only changes the
                    // client display and sends nothing to the server.
                    this.chkNotifyAdmins.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    this.chkNotifyUsers.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");




                    //Get RuleID from querystring
                    sRuleID = Request.Params["ID"];
                    // A missing ID means a new rule, and the empty string is what
                    // LoadConfiguration and SaveConfiguration test to take their new-rule paths.
                    // Request.Params searches the query string, form fields, cookies and server
                    // variables, so the value may come from any of them.
                    if (sRuleID == null) //New rule, no previous ruleid and no edit; new rule id to be generated
                        sRuleID = "";

                    // Edit defaults to "false" when missing or empty; any other text is kept as
                    // given. Later tests compare with the exact lowercase strings "false" and
                    // "true", so "True" matches neither.
                    String sEdit = Request.Params["Edit"];
                    if (String.IsNullOrEmpty(sEdit)) //was not set in querystring
                        sEdit = "false";

                    //Check if default rule (Predefined)
                    if (sRuleID.Trim().ToLower() == "{0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1}".ToLower() ||
                        sRuleID.Trim().ToLower() == "0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1".ToLower())
                    {
                        // For the predefined rule, whose fixed ID is matched case-insensitively
                        // with or without braces, the name, description and user-adding controls
                        // are disabled and the default-text label is hidden.
                        this.txtName.Enabled = false;
                        this.txtDescription.Enabled = false;
                        this.btnUsersAdd.Enabled = false;
                        this.cboUserTypes.Enabled = false;
                        this.cboUsersUser.Enabled = false;
                        this.lblDefaultText.Visible = false;
                    }

                    // This test runs after the predefined-rule check and undoes it: with Edit
                    // "false", which is also the default when Edit is absent, every control listed
                    // above is enabled and the label shown, even for the predefined ID. The lock
                    // therefore holds only when Edit is some other value, such as "true".
                    if (sEdit.Equals("false"))
                    {
                        this.txtName.Enabled = true;
                        this.txtDescription.Enabled = true;
                        this.btnUsersAdd.Enabled = true;
                        this.cboUserTypes.Enabled = true;
                        this.cboUsersUser.Enabled = true;
                        this.lblDefaultText.Visible = true;
                    }
                    
                    
                    //Set Session["RuleID"] to pass RuleID to other page controls
                    Session["RuleID"] = sRuleID;
                    
                    //Set Session["Edit"] to check when creting new PolicyID
                    Session["Edit"] = sEdit;
                    //Store previous rule id just in case
                    Session["PreviousRuleID"] = sRuleID;

                    // RuleID and PreviousRuleID start equal. SaveConfiguration compares them,
                    // together with Edit, to choose between insert and update; after an insert
                    // RuleID holds the new GUID while PreviousRuleID keeps this value.
                    // LoadConfiguration must follow these writes because it reads RuleID from
                    // session.
                    LoadConfiguration();

                    this.txtName.Focus();
                }
                else
                {
                    // Postback event handlers run after Page_Load, so this clears a message left
                    // from an earlier attempt while still letting the current handler, such as
                    // btnUsersAdd_Click or WebFormIsValid, set a new one.
                    ClearErrorLabels();
                }

            }
            catch (Exception ex)
            {
                // As in every handler in this class, errors are only logged, not rethrown or
                // shown, so a failed first load can leave the page partly filled with no message.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }


        ///////////////////////////////////////////////////////////////////////
        //GENERAL TAB
        
        private void PopulateGeneral(PolicyHelper helper, string policyID)
        {
            // Fills the General tab from the policy row. TableName is set first because
            // LoadConfiguration passes one PolicyHelper through all the Populate methods, and each
            // points it at its own table. Reading a key the Hashtable lacks yields null, and
            // ToString on it throws; the catch logs it and the fields after that point stay empty.
            try
            {
                //Change to corresponding table
                helper.TableName = "tb_VirusScanningPolicies";

                Hashtable generalInfo = helper.GetPolicyGeneralInfo(policyID);
                txtName.Text = generalInfo["name"].ToString();
                txtDescription.Text = generalInfo["description"].ToString();
                txtAdminNotificationMessage.Text = generalInfo["admin_notification_message"].ToString();
                txtUserNotificationMessage.Text = generalInfo["user_notification_message"].ToString();
                // Convert.ToBoolean on an object accepts a bool, a number (non-zero is true) or
                // the text "True"/"False". A DBNull value throws InvalidCastException, leaving the
                // notify-users box unset. PopulateNotifications relies on chkNotifyAdmins having
                // been set here first.
                chkNotifyAdmins.Checked = System.Convert.ToBoolean(generalInfo["notify_admins"]);
                chkNotifyUsers.Checked = System.Convert.ToBoolean(generalInfo["notify_users"]);

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }


        ///////////////////////////////////////////////////////////////////////
        //USERS TAB

        private void PopulateUsers(PolicyHelper helper, string policyID)
        {
            // Builds the users table that backs grdUsers; btnUsersAdd_Click, btnSave_Click,
            // WebFormIsValid and SaveConfiguration read it from session. The entry is cleared
            // first so a failure leaves it null instead of holding another rule's list. With a
            // null helper, as for a new rule, an empty table is stored, which WebFormIsValid then
            // reports as an empty list.
            try
            {
                //Initialize list data table
                Session["UsersList"] = null;
                // Column order matters: PopulateUsersList sorts by position on Columns[2]
                // (DisplayName) and then Columns[1] (Value), so inserting a column before these
                // changes the sort keys.
                DataTable usersTable = new DataTable("table");
                DataColumn column = new DataColumn("Icon", typeof(string));
                usersTable.Columns.Add(column);
                column = new DataColumn("Value", typeof(string));
                usersTable.Columns.Add(column);
                column = new DataColumn("DisplayName", typeof(string));
                usersTable.Columns.Add(column);
                column = new DataColumn("ItemType", typeof(string));
                usersTable.Columns.Add(column);
                column = new DataColumn("Delete", typeof(string));
                usersTable.Columns.Add(column);

                if (helper != null)
                {
                    //Change to corresponding table
                    helper.TableName = "tb_VirusScanningPoliciesUsers";

                    DataTable usersFromDB = helper.GetPolicyUsers(policyID);
                    for (int i = 0; i < usersFromDB.Rows.Count; i++)
                    {
                        // The string cast throws on a DBNull item_value, which ends the loop with
                        // nothing stored, since Session is only set after it. item_type goes
                        // through ToString, so DBNull becomes "". A type outside the four cases
                        // leaves Icon and ItemType as DBNull in the new row.
                        string itemValue = (string)usersFromDB.Rows[i]["item_value"];
                        string itemType = usersFromDB.Rows[i]["item_type"].ToString();

                        DataRow newRow = usersTable.NewRow();

                        switch (itemType)
                        {
                            case "user":
                                newRow["Icon"] = "images/singleuser16.gif";
                                newRow["ItemType"] = "user";
                                break;
                            case "group":
                                newRow["Icon"] = "images/multiuser16.gif";
                                newRow["ItemType"] = "group";
                                break;
                            case "ip":
                                newRow["Icon"] = "images/singleip16.gif";
                                newRow["ItemType"] = "ip";
                                break;
                            case "iprange":
                                newRow["Icon"] = "images/multiip16.gif";
                                newRow["ItemType"] = "iprange";
                                break;

                        }

                        newRow["Value"] = itemValue;
                        newRow["Delete"] = "images/remove16.gif";


                        // "allusers" is a stored key shown as "All users". grdUsers_RowDataBound
                        // hides the delete button for exactly that display text, and
                        // btnUsersAdd_Click refuses a typed user or group equal to it, ignoring
                        // case.
                        if (itemValue == "allusers")
                            newRow["DisplayName"] = "All users";
                        else
                            newRow["DisplayName"] = itemValue;

                        usersTable.Rows.Add(newRow);
                    }
                }
                Session["UsersList"] = usersTable;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void PopulateUsersList()
        {
            try
            {
                // Sorts the session users table and binds the grid. ToTable returns a sorted copy
                // that replaces the session entry. The grid is bound to the original table, which
                // a DataTable source exposes through its DefaultView carrying the same sort, so
                // grid rows and session rows share one order; grdUsers_RowDeleting relies on this
                // when it removes by e.RowIndex. A null entry throws at DefaultView and is logged.
                DataTable usersTable = Session["UsersList"] as DataTable;


                DataView dv = usersTable.DefaultView;
                // The expression becomes "[DisplayName],[Value] asc"; the first key has no
                // direction, so it also sorts ascending. Example: rows ("bob","bob") and ("All
                // users","allusers") come out with "All users" first, since comparison ignores
                // case by default and "a" sorts before "b".
                dv.Sort = "[" + usersTable.Columns[2].ColumnName + "],[" + usersTable.Columns[1].ColumnName + "] asc";
                DataTable sortedUsers = usersTable.DefaultView.ToTable();
                Session["UsersList"] = sortedUsers;

                this.grdUsers.DataSource = usersTable;
                this.grdUsers.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Removes the session row at the grid's row index. This is valid only because
        /// PopulateUsersList left the session table in the grid's display order; PopulateUsersList
        /// then re-sorts and rebinds. The unsaved banner comes from the delete button's client
        /// click set in grdUsers_RowDataBound, not from this handler.
        /// </summary>
        protected void grdUsers_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable usersTable = Session["UsersList"] as DataTable;
                usersTable.Rows.RemoveAt(e.RowIndex);
                PopulateUsersList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdUsers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                // Only data rows carry the delete button, so header and footer rows are skipped.
                // Cells[1] is taken to be the display name column, so the grid's column order must
                // keep it there.
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    if (e.Row.Cells[1].Text.Trim() == "All users")
                    {
                        // The "All users" entry gets no delete button, so it cannot be removed
                        // from the grid; every other row gets a hover image swap and shows the
                        // unsaved banner on click.
                        ImageButton btnUsersDelete = (ImageButton)e.Row.FindControl("btnUsersDelete");
                        if (btnUsersDelete != null)
                            btnUsersDelete.Visible = false;
                    }
                    else
                    {
                        ImageButton btnUsersDelete = (ImageButton)e.Row.FindControl("btnUsersDelete");
                        if (btnUsersDelete != null)
                        {
                            btnUsersDelete.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                            btnUsersDelete.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                            btnUsersDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";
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
        /// Shows only the input for the chosen item type and empties that input, so text typed for
        /// an earlier type is not reused by btnUsersAdd_Click, which reads the input belonging to
        /// the selected type. A value outside the four handled keys changes nothing.
        /// </summary>
        protected void cboUserTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.cboUserTypes.SelectedValue == "user")
                {
                    this.cboUsersUser.Text = string.Empty;
                    this.cboUsersUser.Visible = true;
                    this.cboUsersGroup.Visible = false;
                    this.txtUsersIP.Visible = false;
                    this.pnlUsersIPRange.Visible = false;
                }
                else if (this.cboUserTypes.SelectedValue == "group")
                {
                    this.cboUsersUser.Visible = false;
                    this.cboUsersGroup.Text = string.Empty;
                    this.cboUsersGroup.Visible = true;
                    this.txtUsersIP.Visible = false;
                    this.pnlUsersIPRange.Visible = false;
                }
                else if (this.cboUserTypes.SelectedValue == "ip")
                {
                    this.cboUsersUser.Visible = false;
                    this.cboUsersGroup.Visible = false;
                    this.txtUsersIP.Text = string.Empty;
                    this.txtUsersIP.Visible = true;
                    this.pnlUsersIPRange.Visible = false;
                }
                else if (this.cboUserTypes.SelectedValue == "iprange")
                {
                    this.cboUsersUser.Visible = false;
                    this.cboUsersGroup.Visible = false;
                    this.txtUsersIP.Visible = false;
                    this.pnlUsersIPRange.Visible = true;
                    this.txtUsersIPFrom.Text = string.Empty;
                    this.txtUsersIPTo.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Validates the input of the selected item type and appends one row to the session users
        /// table. Each type first checks for a duplicate through ValidatorMethods.IsValueInList
        /// with the item type, then checks the value itself. A failure puts the reason in
        /// lblUsersError and leaves the inputs for correction; success re-sorts, rebinds, queues
        /// the unsaved banner and empties every input.
        /// </summary>
        protected void btnUsersAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool blValid = false;
                DataTable oDataTable = Session["UsersList"] as DataTable;
                DataRow dr = (DataRow)oDataTable.NewRow();
                if (oDataTable != null)
                {
                    if (this.cboUserTypes.SelectedValue == "user")
                    {
                        if (!ValidatorMethods.IsValueInList(oDataTable, this.cboUsersUser.Text, "user"))
                        {
                            // Blank text and the built-in entry's display text are both refused,
                            // the latter ignoring case, so "ALL USERS" fails. The trimmed text is
                            // stored as both Value and DisplayName.
                            if (this.cboUsersUser.Text.Trim() != "" && this.cboUsersUser.Text.Trim().ToLower() != ("All users").ToLower())
                            {
                                dr["Icon"] = "images/singleuser16.gif";
                                dr["ItemType"] = "user";
                                dr["Value"] = this.cboUsersUser.Text.Trim();
                                dr["DisplayName"] = this.cboUsersUser.Text.Trim();
                                dr["Delete"] = "images/remove16.gif";
                                blValid = true;
                            }
                            else
                            {
                                blValid = false;
                                this.lblUsersError.Text = "Invalid User!";
                            }
                        }
                        else
                        {
                            blValid = false;
                            this.lblUsersError.Text = "User already in list!";
                        }
                    }
                    else if (this.cboUserTypes.SelectedValue == "group")
                    {
                        // Groups follow the same steps as users, with the group combo's text and
                        // the "group" type key.
                        if (!ValidatorMethods.IsValueInList(oDataTable, this.cboUsersGroup.Text, "group"))
                        {
                            if (this.cboUsersGroup.Text.Trim() != "" && this.cboUsersGroup.Text.Trim().ToLower() != ("All users").ToLower())
                            {
                                dr["Icon"] = "images/multiuser16.gif";
                                dr["ItemType"] = "group";
                                dr["Value"] = this.cboUsersGroup.Text.Trim();
                                dr["DisplayName"] = this.cboUsersGroup.Text.Trim();
                                dr["Delete"] = "images/remove16.gif";
                                blValid = true;
                            }
                            else
                            {
                                blValid = false;
                                this.lblUsersError.Text = "Invalid Group!";
                            }
                        }
                        else
                        {
                            blValid = false;
                            this.lblUsersError.Text = "Group already in list!";
                        }
                    }
                    else if (this.cboUserTypes.SelectedValue == "ip")
                    {
                        // IP entries are checked for duplicates on the untrimmed text, then for
                        // format with ValidatorMethods.IPValid on the trimmed text.
                        if (!ValidatorMethods.IsValueInList(oDataTable, this.txtUsersIP.Text, "ip"))
                        {
                            if (ValidatorMethods.IPValid(this.txtUsersIP.Text.Trim()))
                            {
                                dr["Icon"] = "images/singleip16.gif";
                                dr["ItemType"] = "ip";
                                dr["Value"] = this.txtUsersIP.Text.Trim();
                                dr["DisplayName"] = this.txtUsersIP.Text.Trim();
                                dr["Delete"] = "images/remove16.gif";
                                blValid = true;
                            }
                            else
                            {
                                blValid = false;
                                this.lblUsersError.Text = "Invalid IP Address!";
                            }
                        }
                        else
                        {
                            blValid = false;
                            this.lblUsersError.Text = "IP already in list!";
                        }
                    }
                    else if (this.cboUserTypes.SelectedValue == "iprange")
                    {
                        // A range only needs each end to pass IPValid, and ranges get no duplicate
                        // check. Value and DisplayName join the trimmed ends with " - ", so ends A
                        // and B give "A - B".
                        if (ValidatorMethods.IPValid(this.txtUsersIPFrom.Text.Trim()) &&
                            ValidatorMethods.IPValid(this.txtUsersIPTo.Text.Trim()))
                        {
                            dr["Icon"] = "images/multiip16.gif";
                            dr["ItemType"] = "iprange";
                            dr["Value"] = this.txtUsersIPFrom.Text.Trim() + " - " + this.txtUsersIPTo.Text.Trim();
                            dr["DisplayName"] = this.txtUsersIPFrom.Text.Trim() + " - " + this.txtUsersIPTo.Text.Trim();
                            dr["Delete"] = "images/remove16.gif";
                            blValid = true;
                        }
                        else
                        {
                            blValid = false;
                            this.lblUsersError.Text = "Invalid IP Address Range!";
                        }
                    }

                    if (blValid == true)
                    {
                        // Only a valid row reaches this point. PopulateUsersList then stores a
                        // sorted copy, so the new row's grid position follows display-name order
                        // rather than the end of the list.
                        oDataTable.Rows.Add(dr);
                        PopulateUsersList();
                        ShowAttentionNote("This page has unsaved settings");
                        this.cboUsersUser.Text = string.Empty;
                        this.cboUsersGroup.Text = string.Empty;
                        this.txtUsersIP.Text = string.Empty;
                        this.txtUsersIPFrom.Text = string.Empty;
                        this.txtUsersIPTo.Text = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Load-on-demand handler for the user combo: the typed text, trimmed, goes to ADUserList,
        /// and each string in its UserList is appended to the combo that raised the event, in the
        /// order given. The typed text is also written to the info log.
        /// </summary>
        protected void cboUsersUser_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Users requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox oCombo = (RadComboBox)o;

                ADUserList userList = new ADUserList(e.Text.Trim());

                RadComboBoxItem item;
                foreach (string s in userList.UserList)
                {
                    item = new RadComboBoxItem(s);
                    oCombo.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Same load-on-demand pattern as the user combo, using ADGroupList and its GroupList.
        /// </summary>
        protected void cboUsersGroup_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Group requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox oCombo = (RadComboBox)o;

                ADGroupList groupList = new ADGroupList(e.Text.Trim());

                RadComboBoxItem item;
                foreach (string s in groupList.GroupList)
                {
                    item = new RadComboBoxItem(s);
                    oCombo.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }


        ///////////////////////////////////////////////////////////////////////
        //NOTIFICATIONS TAB

        protected void btnNotificationsAdd_Click(object sender, EventArgs e)
        {
            // Adds one email to the session notifications table after a duplicate check and an
            // EmailValid format check. The duplicate check is this page's IsValueInList, which
            // compares Value only, trimmed and ignoring case. Success re-sorts, rebinds, queues
            // the unsaved banner and clears the input and error label; failure sets
            // lblNotificationsError.
            try
            {
                bool blValid = false;
                DataTable oDataTable = Session["NotificationsList"] as DataTable;
                DataRow dr = (DataRow)oDataTable.NewRow();
                if (oDataTable != null)
                {
                    if (!IsValueInList(oDataTable, this.cboNotificationsEmail.Text))
                    {
                        if (ValidatorMethods.EmailValid(this.cboNotificationsEmail.Text.Trim()) == true)
                        {
                            dr["Icon"] = "images/emailaddress.gif";
                            dr["ItemType"] = "email";
                            dr["Value"] = this.cboNotificationsEmail.Text.Trim();
                            dr["Delete"] = "images/remove16.gif";
                            blValid = true;
                        }
                        else
                        {
                            blValid = false;
                            this.lblNotificationsError.Text = "Invalid Email Address!";
                        }
                    }
                    else
                    {
                        blValid = false;
                        this.lblNotificationsError.Text = "Email Address already in list!";
                    }
                }


                if (blValid == true)
                {
                    oDataTable.Rows.Add(dr);
                    PopulateNotificationsList();
                    ShowAttentionNote("This page has unsaved settings");
                    this.cboNotificationsEmail.Text = string.Empty;
                    this.lblNotificationsError.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Linear scan that returns true at the first row whose Value, trimmed and lower-cased,
        /// equals the given text treated the same way, so " ABC " matches "abc". An empty table
        /// returns false. A null table, or a null value when rows exist, throws, is logged and also
        /// returns false, so callers treat a failure as 'not in list'.
        /// </summary>
        private bool IsValueInList(DataTable p_DataTable, string p_sValue)
        {
            bool blReturn = false;

            try
            {
                foreach (DataRow row in p_DataTable.Rows)
                {
                    if (row["Value"].ToString().Trim().ToLower() == p_sValue.Trim().ToLower())
                    {
                        blReturn = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return blReturn;
        }

        /// <summary>
        /// Builds the notifications table that backs grdNotifications. When editing, rows come from
        /// the rule's saved email_address values, and the add button is enabled if chkNotifyAdmins
        /// is ticked, which relies on PopulateGeneral having run first. For a new rule the two
        /// messages get default text, and the list is seeded from nHelper's addresses when nHelper
        /// is given. The session entry is cleared first and set only at the end, so a failure
        /// leaves it null.
        /// </summary>
        private void PopulateNotifications(PolicyHelper helper, string policyID, NotificationHelper nHelper)
        {
            try
            {
                Session["NotificationsList"] = null;
                // Value must stay the second column, because PopulateNotificationsList sorts by
                // position on Columns[1].
                DataTable emailsTable = new DataTable("table");
                DataColumn column = new DataColumn("Icon", typeof(string));
                emailsTable.Columns.Add(column);
                column = new DataColumn("Value", typeof(string));
                emailsTable.Columns.Add(column);
                column = new DataColumn("ItemType", typeof(string));
                emailsTable.Columns.Add(column);
                column = new DataColumn("Delete", typeof(string));
                emailsTable.Columns.Add(column);

                DataRow newRow;


                //Editing
                if (helper != null)
                {
                    helper.TableName = "tb_VirusScanningPoliciesNotifications";

                    DataTable emailsFromDB = helper.GetPolicyNotifications(policyID);
                    for (int i = 0; i < emailsFromDB.Rows.Count; i++)
                    {
                        string itemValue = emailsFromDB.Rows[i]["email_address"].ToString();

                        newRow = emailsTable.NewRow();

                        newRow["Icon"] = "images/emailaddress.gif";
                        newRow["ItemType"] = "email";
                        newRow["Value"] = itemValue;
                        newRow["Delete"] = "images/remove16.gif";

                        emailsTable.Rows.Add(newRow);
                    }

                    // The add button is only switched on here, never off; when the admin box is
                    // clear, the button keeps whatever state it had before this call.
                    if (this.chkNotifyAdmins.Checked == true)
                    {
                        this.btnNotificationsAdd.Enabled = true;
                        this.btnNotificationsAdd.CssClass = "button";
                    }

                }
                else //New
                {
                    // Default messages apply only to a new rule; an edited rule keeps the texts
                    // PopulateGeneral loaded.
                    this.txtAdminNotificationMessage.Text = "LANDETRO WebMonitor has blocked access to download content that breaches a virus scanning policy.";
                    this.txtUserNotificationMessage.Text = "Your download has been blocked. The content breaches a LANDETRO WebMonitor virus scanning policy.";

                    if (nHelper != null)
                    {
                        List<string> emails = nHelper.GetEmailAddresses();

                        for (int i = 0; i < emails.Count; i++)
                        {
                            string emailAddress = emails[i];

                            newRow = emailsTable.NewRow();

                            newRow["Icon"] = "images/emailaddress.gif";
                            newRow["ItemType"] = "email";
                            newRow["Value"] = emailAddress;
                            newRow["Delete"] = "images/remove16.gif";

                            emailsTable.Rows.Add(newRow);

                        }
                    }
                }
                Session["NotificationsList"] = emailsTable;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void PopulateNotificationsList()
        {
            try
            {
                // Same scheme as PopulateUsersList with a single key, giving "[Value] asc". The
                // sorted copy replaces the session entry so grdNotifications_RowDeleting's row
                // index matches, and the grid is bound to the original table, whose DefaultView
                // carries the same sort.
                DataTable emailsList = Session["NotificationsList"] as DataTable;

                emailsList.DefaultView.Sort = "[" + emailsList.Columns[1].ColumnName + "] asc";
                DataTable sortedList = emailsList.DefaultView.ToTable();
                Session["NotificationsList"] = sortedList;

                this.grdNotifications.DataSource = emailsList;
                this.grdNotifications.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdNotifications_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                // Removes by grid row index, which lines up with the session table only because
                // PopulateNotificationsList stored it in display order. The unsaved banner comes
                // from the delete button's client click.
                DataTable emailsList = Session["NotificationsList"] as DataTable;
                emailsList.Rows.RemoveAt(e.RowIndex);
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
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Every data row keeps its delete button. FindControl is used without a null
                    // check, so the row template must contain btnNotificationsDelete; otherwise
                    // the attribute calls throw and the error is logged.
                    ImageButton btnUsersDelete = (ImageButton)e.Row.FindControl("btnNotificationsDelete");
                    btnUsersDelete.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                    btnUsersDelete.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                    btnUsersDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";

                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void cboNotificationsEmail_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                // Same load-on-demand pattern as the user and group combos, using ADEmailList and
                // its EmailList.
                DebugHelper.LogInfo("AD Email requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox oCombo = (RadComboBox)o;

                ADEmailList emailList = new ADEmailList(e.Text.Trim());
                RadComboBoxItem item;
                foreach (string s in emailList.EmailList)
                {
                    item = new RadComboBoxItem(s);
                    oCombo.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }



        ///////////////////////////////////////////////////////////////////////
        // VIRUS SCANNING CONTENT TAB

        private void PopulateFileTypesArray(PolicyHelper helper, string policyID)
        {
            // Builds Session["VirusScanningRuleFileTypes"]: one entry per catalog type from
            // Session["DefaultFileTypes"] (which LoadFileTypes must have stored), in catalog
            // order, then one entry for ID "0" appended last. Editing takes each entry from the
            // rule's saved rows where one exists; a new rule gets warn-and-allow with no engine
            // and no download window everywhere. The session entry is written only at the end, so
            // a failure keeps whatever was there before.
            try
            {
                ArrayList dbList = (ArrayList)Session["DefaultFileTypes"];
                ArrayList ruleFileTypesList = new ArrayList();

                DataTable FileTypeList = null;

                //If editing rule
                if (helper != null)
                {
                    helper.TableName = "tb_VirusScanningPoliciesFileTypes";
                    // FileTypeList stays null for a new rule; it is read only in branches guarded
                    // by the same helper test.
                    FileTypeList = helper.GetPolicyFileTypeInfo(policyID, true);
                }


                foreach (FileType ft in dbList)
                {
                    // ID "0" is left out here so that the single entry added after the loop ends
                    // up last. The five IDs "27" to "31" get no entry at all, so the grid never
                    // shows them, and SaveConfiguration, which writes only this list, saves no
                    // rows for them. IDs are compared as exact strings.
                    if (ft.File_Type != "0" &&
                        ft.File_Type != "27" && ft.File_Type != "28" && ft.File_Type != "29" && ft.File_Type != "30" && ft.File_Type != "31")
                    {
                        if (helper != null) //Editing rule
                        {
                            // When editing, each default file type is looked up in the rule's
                            // saved rows. FindRuleFileType returns null when there is no saved row
                            // for that type, and a default entry is added in its place.
                            VirusScanningRuleFileType ruleFT = FindRuleFileType(FileTypeList, ft.File_Type);
                            if (ruleFT == null)
                            {
                                ruleFT = new VirusScanningRuleFileType(ft.File_Type, VirusScanningRuleFileType.FileTypeAction.WarnAndAllow, false, false, false, false);
                            }
                            ruleFileTypesList.Add(ruleFT);
                        }
                        else //New rule
                        {
                            // New-rule default. PopulateVirusScanningGrid shows such a row with
                            // all three action icons off because no engine is selected, even
                            // though its Action is warn-and-allow.
                            VirusScanningRuleFileType newRuleFT = new VirusScanningRuleFileType();

                            newRuleFT.FileTypeID = ft.File_Type;
                            newRuleFT.Action = VirusScanningRuleFileType.FileTypeAction.WarnAndAllow;
                            newRuleFT.AV_BitDefender = false;
                            newRuleFT.AV_Kaspersky = false;
                            newRuleFT.AV_Norman = false;
                            newRuleFT.DCWindow = false;

                            ruleFileTypesList.Add(newRuleFT);
                        }
                    }
                }

                //GENERIC FILE TYPE ("0")
                //If editing rule
                if (helper != null)
                {
                    // Unlike the loop above, no default is put in place here: the entry for "0" is
                    // exactly what FindRuleFileType returns from the saved rows.
                    VirusScanningRuleFileType ruleFT = FindRuleFileType(FileTypeList, "0");
                    ruleFileTypesList.Add(ruleFT);
                }
                else //New rule
                {
                    VirusScanningRuleFileType newRuleFT = new VirusScanningRuleFileType();

                    newRuleFT.FileTypeID = "0";
                    newRuleFT.Action = VirusScanningRuleFileType.FileTypeAction.WarnAndAllow;
                    newRuleFT.AV_BitDefender = false;
                    newRuleFT.AV_Kaspersky = false;
                    newRuleFT.AV_Norman = false;
                    newRuleFT.DCWindow = false;

                    ruleFileTypesList.Add(newRuleFT);
                }

                Session["VirusScanningRuleFileTypes"] = ruleFileTypesList;

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void PopulateContentTypesArray(PolicyHelper helper, string policyID)
        {
            try
            {
                // Builds Session["VirusScanningRuleContentTypes"] from the rule's saved
                // content-type rows, in the order returned. A new rule starts with an empty list,
                // to which btnPCTypeAdd_Click appends. The session entry is written only at the
                // end.
                ArrayList ruleContentTypesList = new ArrayList();
                DataTable contentTypeList = null;

                //If editing rule
                if (helper != null)
                {
                    helper.TableName = "tb_VirusScanningPoliciesContentTypes";
                    contentTypeList = helper.GetPolicyContentTypeInfo(policyID, true);
                }

                VirusScanningRuleContentType newRuleCT = null;

                if (helper != null) //If editing rule
                {
                    for (int i = 0; i < contentTypeList.Rows.Count; i++)
                    {
                        newRuleCT = new VirusScanningRuleContentType();

                        // The stored action integer is cast straight to ContentTypeAction, so the
                        // numbers SaveConfiguration writes as (int)Action round-trip. The string
                        // casts below throw on DBNull, which stops the loop and leaves the session
                        // entry unchanged.
                        newRuleCT.Action = (VirusScanningRuleContentType.ContentTypeAction)System.Convert.ToInt32(contentTypeList.Rows[i]["action"]);
                        newRuleCT.ContentType = (string)contentTypeList.Rows[i]["contenttype"];
                        newRuleCT.Description = (string)contentTypeList.Rows[i]["description"];
                        newRuleCT.AV_BitDefender = System.Convert.ToBoolean(contentTypeList.Rows[i]["use_bitdefender"]);
                        newRuleCT.AV_Kaspersky = System.Convert.ToBoolean(contentTypeList.Rows[i]["use_kaspersky"]);
                        newRuleCT.AV_Norman = System.Convert.ToBoolean(contentTypeList.Rows[i]["use_norman"]);
                        newRuleCT.DCWindow = System.Convert.ToBoolean(contentTypeList.Rows[i]["show_downloadcontrolwindow"]);

                        ruleContentTypesList.Add(newRuleCT);
                    }
                }


                Session["VirusScanningRuleContentTypes"] = ruleContentTypesList;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void GetVirusEnginesStatus()
        {
            // Reads the engines' enabled state into the three hidden-field properties. A key
            // missing from the SortedList gives null, and Convert.ToBoolean(null) gives false, so
            // an engine absent from the table counts as disabled. LoadConfiguration reads the same
            // status separately into Session["AVEnginesStatus"], which only the BuildAVIcons
            // overloads use.
            try
            {
                VSHelper helper = new VSHelper(DBHelper.GetConfigurationDBPath(Request), "tb_AntivirusEngines");
                AntiVirusEngine anEngine = new AntiVirusEngine();

                SortedList oAVEnginesStatus = helper.GetVSEnginesEnabled();
                BitDefenderEnabled = System.Convert.ToBoolean(oAVEnginesStatus["bitdefender"]);
                KasperskyEnabled = System.Convert.ToBoolean(oAVEnginesStatus["kaspersky"]);
                NormanEnabled = System.Convert.ToBoolean(oAVEnginesStatus["norman"]);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }



        private void PopulateVirusScanningGrid()
        {
            // Rebuilds the grid's data source from the two session lists on every call, in three
            // passes: file-type rows in list order with the generic entry skipped, then
            // content-type rows, then the generic "0" row last. Each row holds icon paths for the
            // three action columns, the download-window column and the three engine columns. It
            // also holds FileType, the key that ItemCommand, DeleteCommand and the popup match
            // against the session lists, and Type, which tells ItemDataBound and the popup which
            // list the row came from.
            try
            {
                DataTable vsGridSource = new DataTable("FileTypes");

                DataColumn column = new DataColumn("WarnIcon", typeof(string));
                vsGridSource.Columns.Add(column);

                column = new DataColumn("QuarIcon", typeof(string));
                vsGridSource.Columns.Add(column);

                column = new DataColumn("BlockIcon", typeof(string));
                vsGridSource.Columns.Add(column);

                column = new DataColumn("FileType", typeof(string));
                vsGridSource.Columns.Add(column);

                column = new DataColumn("FileTypeName", typeof(string));
                vsGridSource.Columns.Add(column);

                column = new DataColumn("DCWindowIcon", typeof(string));
                vsGridSource.Columns.Add(column);

                column = new DataColumn("BitDefenderIcon", typeof(string));
                vsGridSource.Columns.Add(column);

                column = new DataColumn("KasperskyIcon", typeof(string));
                vsGridSource.Columns.Add(column);

                column = new DataColumn("NormanIcon", typeof(string));
                vsGridSource.Columns.Add(column);

                //0 = generic file type
                //1 = file type
                //2 = content-type
                column = new DataColumn("Type", typeof(string));
                vsGridSource.Columns.Add(column);

                //FILE TYPES
                DataRow newRow;
                // The session lists are cast without null checks; if an earlier populate step
                // failed, this throws and is logged, and the grid is not rebound.
                ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                {
                    if (ruleFT.FileTypeID != "0")
                    {
                        newRow = vsGridSource.NewRow();

                        // For file types the warn icon is lit only when the download window is
                        // also on, so WarnAndAllow with DCWindow false shows all three action
                        // icons off. An Action outside the three cases leaves the action columns
                        // DBNull.
                        switch (ruleFT.Action)
                        {
                            case VirusScanningRuleFileType.FileTypeAction.WarnAndAllow:
                                {
                                    if (ruleFT.DCWindow == true)
                                        newRow["WarnIcon"] = "images/actionwarn16.gif";
                                    else
                                        newRow["WarnIcon"] = "images/actionwarn16off.gif";

                                    newRow["BlockIcon"] = "images/actionblock16off.gif";
                                    newRow["QuarIcon"] = "images/actionquarantine16off.gif";
                                }
                                break;
                            case VirusScanningRuleFileType.FileTypeAction.BlockAndQuarantine:
                                {
                                    newRow["WarnIcon"] = "images/actionwarn16off.gif";
                                    newRow["BlockIcon"] = "images/actionblock16off.gif";
                                    newRow["QuarIcon"] = "images/actionquarantine16.gif";
                                }
                                break;
                            case VirusScanningRuleFileType.FileTypeAction.BlockAndDelete:
                                {
                                    newRow["WarnIcon"] = "images/actionwarn16off.gif";
                                    newRow["BlockIcon"] = "images/actionblock16.gif";
                                    newRow["QuarIcon"] = "images/actionquarantine16off.gif";
                                }
                                break;
                        }

                        // This overrides the switch: a file type with no engine selected shows
                        // every action icon off, whatever its Action is. Content-type rows and the
                        // generic row below are not subject to this rule.
                        if (ruleFT.AV_BitDefender == false && ruleFT.AV_Kaspersky == false && ruleFT.AV_Norman == false)
                        {
                            newRow["WarnIcon"] = "images/actionwarn16off.gif";
                            newRow["BlockIcon"] = "images/actionblock16off.gif";
                            newRow["QuarIcon"] = "images/actionquarantine16off.gif";
                        }

                        newRow["FileType"] = ruleFT.FileTypeID;

                        //Genric
                        if (ruleFT.FileTypeID == "0")
                            newRow["Type"] = "0";
                        else
                            newRow["Type"] = "1";

                        // GetFileType never returns null; for an ID not in the catalog it returns
                        // a fresh FileType, so the name column gets that object's unset Name.
                        FileType oFileType = GetFileType(ruleFT.FileTypeID);

                        newRow["FileTypeName"] = oFileType.Name;



                        // A globally disabled engine always shows its off icon, even if the row
                        // selects it; the row's flag itself is unchanged and is still saved. The
                        // same three-way choice repeats for the other two engines.
                        if (this.BitDefenderEnabled == true)
                        {
                            if (ruleFT.AV_BitDefender == true)
                                newRow["BitDefenderIcon"] = "images/av_bitdefender16.gif";
                            else
                                newRow["BitDefenderIcon"] = "images/av_bitdefender16off.gif";
                        }
                        else
                        {
                            newRow["BitDefenderIcon"] = "images/av_bitdefender16off.gif";
                        }


                        if (this.KasperskyEnabled == true)
                        {
                            if (ruleFT.AV_Kaspersky == true)
                                newRow["KasperskyIcon"] = "images/av_kaspersky16.gif";
                            else
                                newRow["KasperskyIcon"] = "images/av_kaspersky16off.gif";
                        }
                        else
                        {
                            newRow["KasperskyIcon"] = "images/av_kaspersky16off.gif";
                        }

                        if (this.NormanEnabled == true)
                        {
                            if (ruleFT.AV_Norman == true)
                                newRow["NormanIcon"] = "images/av_norman16.gif";
                            else
                                newRow["NormanIcon"] = "images/av_norman16off.gif";
                        }
                        else
                        {
                            newRow["NormanIcon"] = "images/av_norman16off.gif";
                        }


                        if (ruleFT.DCWindow == true)
                            newRow["DCWindowIcon"] = "images/downloadstatus16.gif";
                        else
                            newRow["DCWindowIcon"] = "images/downloadstatus16off.gif";

                        vsGridSource.Rows.Add(newRow);
                    }
                }

                //CONTENT TYPES
                ArrayList ruleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                foreach (VirusScanningRuleContentType ruleCT in ruleContentTypesList)
                {
                    newRow = vsGridSource.NewRow();

                    // Content-type rows light the warn icon for WarnAndAllow without checking the
                    // download window or any engine, unlike the file-type rows above.
                    switch (ruleCT.Action)
                    {
                        case VirusScanningRuleContentType.ContentTypeAction.WarnAndAllow:
                            {
                                newRow["WarnIcon"] = "images/actionwarn16.gif";
                                newRow["BlockIcon"] = "images/actionblock16off.gif";
                                newRow["QuarIcon"] = "images/actionquarantine16off.gif";
                            }
                            break;
                        case VirusScanningRuleContentType.ContentTypeAction.BlockAndQuarantine:
                            {
                                newRow["WarnIcon"] = "images/actionwarn16off.gif";
                                newRow["BlockIcon"] = "images/actionblock16off.gif";
                                newRow["QuarIcon"] = "images/actionquarantine16.gif";
                            }
                            break;
                        case VirusScanningRuleContentType.ContentTypeAction.BlockAndDelete:
                            {
                                newRow["WarnIcon"] = "images/actionwarn16off.gif";
                                newRow["BlockIcon"] = "images/actionblock16.gif";
                                newRow["QuarIcon"] = "images/actionquarantine16off.gif";
                            }
                            break;
                    }


                    // The content type text is the row key. ItemCommand and DeleteCommand match it
                    // trimmed and ignoring case, which is why btnPCTypeAdd_Click refuses a type
                    // that differs only in case.
                    newRow["FileType"] = ruleCT.ContentType;
                    newRow["Type"] = "2";
                    newRow["FileTypeName"] = "Content-type: " + ruleCT.ContentType;



                    if (this.BitDefenderEnabled == true)
                    {
                        if (ruleCT.AV_BitDefender == true)
                            newRow["BitDefenderIcon"] = "images/av_bitdefender16.gif";
                        else
                            newRow["BitDefenderIcon"] = "images/av_bitdefender16off.gif";
                    }
                    else
                    {
                        newRow["BitDefenderIcon"] = "images/av_bitdefender16off.gif";
                    }

                    if (this.KasperskyEnabled == true)
                    {
                        if (ruleCT.AV_Kaspersky == true)
                            newRow["KasperskyIcon"] = "images/av_kaspersky16.gif";
                        else
                            newRow["KasperskyIcon"] = "images/av_kaspersky16off.gif";
                    }
                    else
                    {
                        newRow["KasperskyIcon"] = "images/av_kaspersky16off.gif";
                    }

                    if (this.NormanEnabled == true)
                    {
                        if (ruleCT.AV_Norman == true)
                            newRow["NormanIcon"] = "images/av_norman16.gif";
                        else
                            newRow["NormanIcon"] = "images/av_norman16off.gif";
                    }
                    else
                    {
                        newRow["NormanIcon"] = "images/av_norman16off.gif";
                    }

                    if (ruleCT.DCWindow == true)
                        newRow["DCWindowIcon"] = "images/downloadstatus16.gif";
                    else
                        newRow["DCWindowIcon"] = "images/downloadstatus16off.gif";

                    vsGridSource.Rows.Add(newRow);

                }

                //GENERIC FILE TYPE
                foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                {
                    // The generic entry is added after the content types, so it is always the last
                    // row, which ItemDataBound shades. Its action icons follow Action alone and
                    // its engine icons follow the row's flags alone, without the download-window,
                    // no-engine and global engine checks used for the other rows.
                    if (ruleFT.FileTypeID == "0")
                    {
                        newRow = vsGridSource.NewRow();

                        switch (ruleFT.Action)
                        {
                            case VirusScanningRuleFileType.FileTypeAction.WarnAndAllow:
                                {
                                    newRow["WarnIcon"] = "images/actionwarn16.gif";
                                    newRow["BlockIcon"] = "images/actionblock16off.gif";
                                    newRow["QuarIcon"] = "images/actionquarantine16off.gif";
                                }
                                break;
                            case VirusScanningRuleFileType.FileTypeAction.BlockAndQuarantine:
                                {
                                    newRow["WarnIcon"] = "images/actionwarn16off.gif";
                                    newRow["BlockIcon"] = "images/actionblock16off.gif";
                                    newRow["QuarIcon"] = "images/actionquarantine16.gif";
                                }
                                break;
                            case VirusScanningRuleFileType.FileTypeAction.BlockAndDelete:
                                {
                                    newRow["WarnIcon"] = "images/actionwarn16off.gif";
                                    newRow["BlockIcon"] = "images/actionblock16.gif";
                                    newRow["QuarIcon"] = "images/actionquarantine16off.gif";
                                }
                                break;
                        }

                        newRow["FileType"] = ruleFT.FileTypeID;

                        //Genric
                        newRow["Type"] = "0";

                        // The generic row's name comes from the catalog entry with ID "0", as read
                        // by LoadFileTypes.
                        FileType oFileType = GetFileType(ruleFT.FileTypeID);

                        newRow["FileTypeName"] = oFileType.Name;


                        if (ruleFT.AV_BitDefender == true)
                            newRow["BitDefenderIcon"] = "images/av_bitdefender16.gif";
                        else
                            newRow["BitDefenderIcon"] = "images/av_bitdefender16off.gif";


                        if (ruleFT.AV_Kaspersky == true)
                            newRow["KasperskyIcon"] = "images/av_kaspersky16.gif";
                        else
                            newRow["KasperskyIcon"] = "images/av_kaspersky16off.gif";


                        if (ruleFT.AV_Norman == true)
                            newRow["NormanIcon"] = "images/av_norman16.gif";
                        else
                            newRow["NormanIcon"] = "images/av_norman16off.gif";


                        if (ruleFT.DCWindow == true)
                            newRow["DCWindowIcon"] = "images/downloadstatus16.gif";
                        else
                            newRow["DCWindowIcon"] = "images/downloadstatus16off.gif";

                        vsGridSource.Rows.Add(newRow);
                    }
                }




                // Rebind is called after setting DataSource so this response shows the new rows.
                // The DataTable is not kept across requests, so every change must come back
                // through this method to appear after a rebind.
                this.RadGridDownloadControl.DataSource = vsGridSource;
                this.RadGridDownloadControl.Rebind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Handles the grid's row commands by CommandName. The row key is matched, trimmed and
        /// ignoring case, against the file-type list and then the content-type list. Warn,
        /// BlockQuarantine and BlockDelete set the entry's action and update the clicked row's
        /// images in place without rebinding. ShowDCWindow and the three engine commands flip one
        /// flag and rebuild the grid. Any other command fills the edit popup from the matched
        /// entry.
        /// </summary>
        protected void RadGridDownloadControl_ItemCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            try
            {
                string sCommand = e.CommandName;

                // Stays false when no entry matches, so an unknown key shows the action's off
                // image and the error note.
                bool blNeedEngineResponseScript = false;

                Telerik.Web.UI.GridDataItem oGridDataItem = e.Item as Telerik.Web.UI.GridDataItem;
                // The row key and row kind come from the cells named "FileType" and "Type", which
                // carry the values PopulateVirusScanningGrid put in those columns. e.Item is cast
                // with as, so a command from a non-data item makes these reads throw, and the
                // error is logged.
                TableCell oFileTypeCell = oGridDataItem["FileType"];
                TableCell oTypeCell = oGridDataItem["Type"];



                if (sCommand.Equals("Warn"))
                {
                    ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                    foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleFT.FileTypeID.Trim().ToLower())
                        {
                            ruleFT.Action = VirusScanningRuleFileType.FileTypeAction.WarnAndAllow;


                            // Warn-and-allow counts as active only with the download window on and
                            // at least one engine, so DCWindow true with no engine gives false.
                            // Action is set to WarnAndAllow either way; the flag only decides the
                            // image and whether the error note is shown.
                            if (ruleFT.DCWindow == false || (ruleFT.AV_BitDefender == false && ruleFT.AV_Kaspersky == false && ruleFT.AV_Norman == false))
                            {
                                blNeedEngineResponseScript = false;
                            }
                            else
                            {
                                blNeedEngineResponseScript = true;
                            }
                            break;
                        }
                    }

                    ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                    foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleCT.ContentType.Trim().ToLower())
                        {
                            ruleCT.Action = VirusScanningRuleContentType.ContentTypeAction.WarnAndAllow;


                            if (ruleCT.DCWindow == false || (ruleCT.AV_BitDefender == false && ruleCT.AV_Kaspersky == false && ruleCT.AV_Norman == false))
                            {
                                blNeedEngineResponseScript = false;
                            }
                            else
                            {
                                blNeedEngineResponseScript = true;
                            }

                            break;
                        }
                    }

                    // Cells 2, 3 and 4 are taken to hold the warn, quarantine and block buttons as
                    // their first child control, in that order, so these indexes must follow the
                    // grid's column layout. The other two action images are switched off because
                    // only one action applies at a time.
                    ImageButton btnWarn = (ImageButton)((TableRow)oGridDataItem).Cells[2].Controls[0];
                    if (blNeedEngineResponseScript == true)
                    {
                        btnWarn.ImageUrl = "images/actionwarn16.gif";
                    }
                    else
                    {
                        btnWarn.ImageUrl = "images/actionwarn16off.gif";
                        ShowErrorNote("Warn and Allow cannot be enabled without enabling the download control window and at least one AV Engine");
                    }
                    btnWarn = (ImageButton)((TableRow)oGridDataItem).Cells[4].Controls[0];
                    btnWarn.ImageUrl = "images/actionblock16off.gif";

                    btnWarn = (ImageButton)((TableRow)oGridDataItem).Cells[3].Controls[0];
                    btnWarn.ImageUrl = "images/actionquarantine16off.gif";

                    // Each command branch queues hideLoadingGif so the client clears its loading
                    // indicator when the AJAX response arrives.
                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");

                }
                else if (sCommand.Equals("BlockQuarantine"))
                {
                    ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                    foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleFT.FileTypeID.Trim().ToLower())
                        {
                            ruleFT.Action = VirusScanningRuleFileType.FileTypeAction.BlockAndQuarantine;


                            // Block actions need at least one engine; unlike warn-and-allow above,
                            // the download window does not matter for them.
                            if (ruleFT.AV_BitDefender == false && ruleFT.AV_Kaspersky == false && ruleFT.AV_Norman == false)
                            {
                                blNeedEngineResponseScript = false;
                            }
                            else
                            {
                                blNeedEngineResponseScript = true;
                            }
                            break;
                        }
                    }

                    ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                    foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleCT.ContentType.Trim().ToLower())
                        {
                            ruleCT.Action = VirusScanningRuleContentType.ContentTypeAction.BlockAndQuarantine;


                            if (ruleCT.AV_BitDefender == false && ruleCT.AV_Kaspersky == false && ruleCT.AV_Norman == false)
                            {
                                blNeedEngineResponseScript = false;
                            }
                            else
                            {
                                blNeedEngineResponseScript = true;
                            }

                            break;
                        }
                    }

                    ImageButton btnWarn = (ImageButton)((TableRow)oGridDataItem).Cells[2].Controls[0];
                    btnWarn.ImageUrl = "images/actionwarn16off.gif";
                    btnWarn = (ImageButton)((TableRow)oGridDataItem).Cells[4].Controls[0];
                    btnWarn.ImageUrl = "images/actionblock16off.gif";

                    btnWarn = (ImageButton)((TableRow)oGridDataItem).Cells[3].Controls[0];
                    if (blNeedEngineResponseScript == true)
                    {
                        btnWarn.ImageUrl = "images/actionquarantine16.gif";
                    }
                    else
                    {
                        btnWarn.ImageUrl = "images/actionquarantine16off.gif";
                        ShowErrorNote("Block and Quarantine cannot be enabled without enabling at least one AV Engine");
                    }

                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
                }
                else if (sCommand.Equals("BlockDelete"))
                {
                    ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                    foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleFT.FileTypeID.Trim().ToLower())
                        {
                            ruleFT.Action = VirusScanningRuleFileType.FileTypeAction.BlockAndDelete;


                            if (ruleFT.AV_BitDefender == false && ruleFT.AV_Kaspersky == false && ruleFT.AV_Norman == false)
                            {
                                blNeedEngineResponseScript = false;
                            }
                            else
                            {
                                blNeedEngineResponseScript = true;
                            }
                            break;
                        }
                    }

                    ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                    foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleCT.ContentType.Trim().ToLower())
                        {
                            ruleCT.Action = VirusScanningRuleContentType.ContentTypeAction.BlockAndDelete;

                            if (ruleCT.AV_BitDefender == false && ruleCT.AV_Kaspersky == false && ruleCT.AV_Norman == false)
                            {
                                blNeedEngineResponseScript = false;
                            }
                            else
                            {
                                blNeedEngineResponseScript = true;
                            }

                            break;
                        }
                    }

                    ImageButton btnWarn = (ImageButton)((TableRow)oGridDataItem).Cells[2].Controls[0];
                    btnWarn.ImageUrl = "images/actionwarn16off.gif";

                    btnWarn = (ImageButton)((TableRow)oGridDataItem).Cells[4].Controls[0];
                    if (blNeedEngineResponseScript == true)
                    {
                        btnWarn.ImageUrl = "images/actionblock16.gif";
                    }
                    else
                    {
                        btnWarn.ImageUrl = "images/actionblock16off.gif";
                        ShowErrorNote("Block and Delete cannot be enabled without enabling at least one AV Engine");
                    }

                    btnWarn = (ImageButton)((TableRow)oGridDataItem).Cells[3].Controls[0];
                    btnWarn.ImageUrl = "images/actionquarantine16off.gif";

                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
                }
                else if (sCommand.Equals("ShowDCWindow"))
                {
                    ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                    foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleFT.FileTypeID.Trim().ToLower())
                        {
                            if (ruleFT.DCWindow == true)
                                ruleFT.DCWindow = false;
                            else
                                ruleFT.DCWindow = true;
                            break;
                        }
                    }

                    ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                    foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleCT.ContentType.Trim().ToLower())
                        {
                            if (ruleCT.DCWindow == true)
                                ruleCT.DCWindow = false;
                            else
                                ruleCT.DCWindow = true;
                            break;
                        }
                    }

                    // The download-window toggle rebuilds the whole grid rather than patching
                    // images, because the flag also decides whether a file type's warn icon is
                    // lit.
                    PopulateVirusScanningGrid();
                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
                }
                else if (sCommand.Equals("BitDefender"))
                {

                    ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                    foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleFT.FileTypeID.Trim().ToLower())
                        {
                            // Each engine command flips that engine's flag on the matched entry.
                            // ItemDataBound disables the row's engine button when the engine is
                            // off globally, so a disabled engine's button does not post this
                            // command.
                            if (ruleFT.AV_BitDefender == true)
                                ruleFT.AV_BitDefender = false;
                            else
                                ruleFT.AV_BitDefender = true;
                            break;
                        }
                    }

                    ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                    foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleCT.ContentType.Trim().ToLower())
                        {
                            if (ruleCT.AV_BitDefender == true)
                                ruleCT.AV_BitDefender = false;
                            else
                                ruleCT.AV_BitDefender = true;
                            break;
                        }
                    }

                    PopulateVirusScanningGrid();
                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
                }
                else if (sCommand.Equals("Kaspersky"))
                {
                    ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                    foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleFT.FileTypeID.Trim().ToLower())
                        {
                            if (ruleFT.AV_Kaspersky == true)
                                ruleFT.AV_Kaspersky = false;
                            else
                                ruleFT.AV_Kaspersky = true;
                            break;
                        }
                    }

                    ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                    foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleCT.ContentType.Trim().ToLower())
                        {
                            if (ruleCT.AV_Kaspersky == true)
                                ruleCT.AV_Kaspersky = false;
                            else
                                ruleCT.AV_Kaspersky = true;
                            break;
                        }
                    }

                    PopulateVirusScanningGrid();
                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
                }
                else if (sCommand.Equals("Norman"))
                {
                    ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                    foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleFT.FileTypeID.Trim().ToLower())
                        {
                            if (ruleFT.AV_Norman == true)
                                ruleFT.AV_Norman = false;
                            else
                                ruleFT.AV_Norman = true;
                            break;
                        }
                    }

                    ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                    foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleCT.ContentType.Trim().ToLower())
                        {
                            if (ruleCT.AV_Norman == true)
                                ruleCT.AV_Norman = false;
                            else
                                ruleCT.AV_Norman = true;
                            break;
                        }
                    }

                    PopulateVirusScanningGrid();
                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
                }
                else
                {
                    // Any other command name fills the edit popup. Rows of Type "0" or "1" are
                    // looked up in the file-type list, and others in the content-type list.
                    // txtType records the list ("1" for both file-type kinds, "2" for content
                    // types) and txtFileTypeID the key, so btnPFTypeAdd_Click can write the popup
                    // back to the same entry.
                    if (oTypeCell.Text.Trim().ToLower() == "0" || oTypeCell.Text.Trim().ToLower() == "1")
                    {
                        ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                        foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                        {
                            if (oFileTypeCell.Text.Trim().ToLower() == ruleFT.FileTypeID.Trim().ToLower())
                            {
                                FileType ft = GetFileType(oFileTypeCell.Text.Trim().ToLower());

                                // Content_Type holds space-separated values, each shown on its own
                                // line, so "a b" becomes "a<br />b<br />".
                                string[] types = ft.Content_Type.Split(' ');

                                txtType.Value = "1";
                                txtFileTypeID.Value = ft.File_Type;

                                this.lblFTypeContentType.Text = "";

                                foreach (string s in types)
                                {
                                    this.lblFTypeContentType.Text += s + "<br />";
                                }

                                // The download-window checkbox is disabled for file type IDs "27"
                                // and "28" and enabled for all others, which also undoes the state
                                // left by an earlier popup.
                                if (ft.File_Type == "27" || ft.File_Type == "28")
                                {
                                    this.chkDownloadStatusWindow.Enabled = false;
                                }
                                else
                                {
                                    this.chkDownloadStatusWindow.Enabled = true;
                                }

                                this.lblPFTypeFileTypeName.Text = ft.Name;
                                this.lblPFTypeDescription.Text = ft.Description;

                                this.chkAVBitDefender.Checked = ruleFT.AV_BitDefender;
                                this.chkAVKaspersky.Checked = ruleFT.AV_Kaspersky;
                                this.chkAVNorman.Checked = ruleFT.AV_Norman;
                                this.chkDownloadStatusWindow.Checked = ruleFT.DCWindow;

                                switch (ruleFT.Action)
                                {
                                    case VirusScanningRuleFileType.FileTypeAction.WarnAndAllow:
                                        this.cboAVAction.SelectedValue = "warn_and_allow";
                                        break;
                                    case VirusScanningRuleFileType.FileTypeAction.BlockAndQuarantine:
                                        this.cboAVAction.SelectedValue = "block_and_quarantine";
                                        break;
                                    case VirusScanningRuleFileType.FileTypeAction.BlockAndDelete:
                                        this.cboAVAction.SelectedValue = "block_and_delete";
                                        break;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                        foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                        {
                            if (oFileTypeCell.Text.Trim().ToLower() == ruleCT.ContentType.Trim().ToLower())
                            {
                                txtType.Value = "2";
                                txtFileTypeID.Value = ruleCT.ContentType;

                                // A content type is shown in the label as one raw string, without
                                // the line-break split used for file types.
                                this.lblFTypeContentType.Text = ruleCT.ContentType;

                                this.lblPFTypeFileTypeName.Text = ruleCT.ContentType;
                                this.lblPFTypeDescription.Text = ruleCT.Description;


                                this.chkAVBitDefender.Checked = ruleCT.AV_BitDefender;
                                this.chkAVKaspersky.Checked = ruleCT.AV_Kaspersky;
                                this.chkAVNorman.Checked = ruleCT.AV_Norman;
                                this.chkDownloadStatusWindow.Checked = ruleCT.DCWindow;

                                switch (ruleCT.Action)
                                {
                                    case VirusScanningRuleContentType.ContentTypeAction.WarnAndAllow:
                                        this.cboAVAction.SelectedValue = "warn_and_allow";
                                        break;
                                    case VirusScanningRuleContentType.ContentTypeAction.BlockAndQuarantine:
                                        this.cboAVAction.SelectedValue = "block_and_quarantine";
                                        break;
                                    case VirusScanningRuleContentType.ContentTypeAction.BlockAndDelete:
                                        this.cboAVAction.SelectedValue = "block_and_delete";
                                        break;
                                }

                                break;
                            }
                        }
                    }

                    // Brings the popup's large action image in line with the action just selected.
                    // It runs even when no entry matched, in which case the combo keeps its
                    // previous value.
                    SetFileTypeActionImage();
                }

            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Gives every item that contains an imgRemove button a hover image swap, a tooltip and the
        /// client unsaved banner on click. ItemDataBound hides that button on rows of Type "0" and
        /// "1", so only content-type rows show it.
        /// </summary>
        protected void RadGridDownloadControl_ItemEvent(object sender, GridItemEventArgs e)
        {
            try
            {
                ImageButton imgRemove = (ImageButton)e.Item.FindControl("imgRemove");
                if (imgRemove != null)
                {
                    imgRemove.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/removelight16.gif';");
                    imgRemove.Attributes.Add("OnMouseOut", "this.src='images/remove16.gif';");
                    imgRemove.ToolTip = "Remove From List";
                    imgRemove.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sets per-row display rules as the grid binds. The generic row is shaded, and file-type
        /// and generic rows lose their remove button, so only content types can be removed; this
        /// matches RadGridDownloadControl_DeleteCommand, which searches only the content-type list.
        /// For each globally disabled engine, the row's engine button and the header's select-all
        /// button get the off image and are disabled. These FindControl results are used unchecked,
        /// so each engine button ID must exist in the templates.
        /// </summary>
        protected void RadGridDownloadControl_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is Telerik.Web.UI.GridDataItem)
                {
                    Telerik.Web.UI.GridDataItem gridItem = e.Item as Telerik.Web.UI.GridDataItem;
                    TableCell oTypeCell = gridItem["Type"];
                    if (oTypeCell.Text.Trim().ToLower() == "0")
                        gridItem.BackColor = ColorTranslator.FromHtml("#DFE9F5");
                    if (oTypeCell.Text.Trim().ToLower() == "0" || oTypeCell.Text.Trim().ToLower() == "1")
                    {//disable removing files for file types  and  generic file type
                        ImageButton imgRemove = (ImageButton)((Control)gridItem).FindControl("imgRemove");
                        if (imgRemove != null)
                            imgRemove.Visible = false;
                    }

                    if (this.BitDefenderEnabled == false)
                    {
                        ImageButton imgBitDefender = (ImageButton)((Control)gridItem).FindControl("imgBitDefender");
                        imgBitDefender.ImageUrl = "images/av_bitdefender16off.gif";
                        imgBitDefender.Enabled = false;
                    }

                    if (this.KasperskyEnabled == false)
                    {
                        ImageButton imgKaspersky = (ImageButton)((Control)gridItem).FindControl("imgKaspersky");
                        imgKaspersky.ImageUrl = "images/av_kaspersky16off.gif";
                        imgKaspersky.Enabled = false;
                    }

                    if (this.NormanEnabled == false)
                    {
                        ImageButton imgNorman = (ImageButton)((Control)gridItem).FindControl("imgNorman");
                        imgNorman.ImageUrl = "images/av_norman16off.gif";
                        imgNorman.Enabled = false;
                    }
                }
                else if (e.Item is Telerik.Web.UI.GridHeaderItem)
                {
                    Telerik.Web.UI.GridHeaderItem gridHeader = e.Item as Telerik.Web.UI.GridHeaderItem;

                    if (this.BitDefenderEnabled == false)
                    {
                        ImageButton imgBitDefender = (ImageButton)((Control)gridHeader).FindControl("imgBtnBitDefenderAll");
                        imgBitDefender.ImageUrl = "images/av_bitdefender16off.gif";
                        imgBitDefender.Enabled = false;
                    }

                    if (this.KasperskyEnabled == false)
                    {
                        ImageButton imgKaspersky = (ImageButton)((Control)gridHeader).FindControl("imgBtnKasperskyAll");
                        imgKaspersky.ImageUrl = "images/av_kaspersky16off.gif";
                        imgKaspersky.Enabled = false;
                    }

                    if (this.NormanEnabled == false)
                    {
                        ImageButton imgNorman = (ImageButton)((Control)gridHeader).FindControl("imgBtnNormanAll");
                        imgNorman.ImageUrl = "images/av_norman16off.gif";
                        imgNorman.Enabled = false;
                    }
                }

            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Removes the first content type whose text matches the row key, then rebuilds the grid.
        /// Breaking right after Remove matters, because continuing the foreach over the changed
        /// ArrayList would throw InvalidOperationException. A key with no match removes nothing but
        /// still rebuilds.
        /// </summary>
        protected void RadGridDownloadControl_DeleteCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            try
            {
                if (e.Item is Telerik.Web.UI.GridDataItem)
                {
                    Telerik.Web.UI.GridDataItem gridItem = e.Item as Telerik.Web.UI.GridDataItem;
                    TableCell oFileTypeCell = gridItem["FileType"];
                    ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];

                    foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                    {
                        if (oFileTypeCell.Text.Trim().ToLower() == ruleCT.ContentType.Trim().ToLower())
                        {
                            RuleContentTypesList.Remove(ruleCT);
                            break;
                        }
                    }

                }

                PopulateVirusScanningGrid();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Reads the file type catalog into Session["DefaultFileTypes"], which
        /// PopulateFileTypesArray walks and GetFileType searches, so it must run before both. Each
        /// column goes through ToString, so DBNull becomes an empty string. No TableName is set
        /// here: the helper uses the table it was created with in LoadConfiguration, which is why
        /// LoadConfiguration calls this before any Populate method changes the table.
        /// </summary>
        private void LoadFileTypes(PolicyHelper helper)
        {
            try
            {
                ArrayList list = new ArrayList();

                DataTable table = helper.GetFileTypes();
                foreach (DataRow row in table.Rows)
                {
                    FileType ft = new FileType();
                    ft.File_Type = row["filetype_id"].ToString();
                    ft.Content_Type = row["contenttype"].ToString();
                    ft.Name = row["name"].ToString();
                    ft.Description = row["description"].ToString();

                    list.Add(ft);
                }

                Session["DefaultFileTypes"] = list;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Linear lookup in the catalog by ID, trimmed and ignoring case. A miss, or a missing
        /// catalog (logged), returns a new FileType instead of null, so callers read its properties
        /// without a null check.
        /// </summary>
        private FileType GetFileType(string p_sFileType)
        {
            FileType oReturn = new FileType();
            try
            {
                ArrayList Types = (ArrayList)Session["DefaultFileTypes"];
                foreach (FileType ft in Types)
                {
                    if (ft.File_Type.Trim().ToLower() == p_sFileType.Trim().ToLower())
                    {
                        oReturn = ft;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return oReturn;
        }

        /// <summary>
        /// Looks up the saved row for one file type ID, trimmed and ignoring case, and converts it
        /// to a new VirusScanningRuleFileType. No match, or a null table, returns null; if a
        /// conversion fails after a match, the partly filled object is returned. The stored action
        /// is cast to FileTypeAction through Convert.ToInt32, so a number outside the enum still
        /// casts without error.
        /// </summary>
        private VirusScanningRuleFileType FindRuleFileType(DataTable p_FileTypeList, string p_sFileTypeID)
        {
            VirusScanningRuleFileType returnFT = null;

            try
            {
                for (int i = 0; i < p_FileTypeList.Rows.Count; i++)
                {
                    string fileTypeID = p_FileTypeList.Rows[i]["filetype_id"].ToString();

                    if (p_sFileTypeID.Trim().ToLower() == fileTypeID.Trim().ToLower())
                    {
                        returnFT = new VirusScanningRuleFileType();

                        returnFT.Action = (VirusScanningRuleFileType.FileTypeAction)System.Convert.ToInt32(p_FileTypeList.Rows[i]["action"]);
                        returnFT.FileTypeID = fileTypeID;
                        // SaveConfiguration writes these flags as "True"/"False" text, which
                        // Convert.ToBoolean reads back ignoring case.
                        returnFT.AV_BitDefender = System.Convert.ToBoolean(p_FileTypeList.Rows[i]["use_bitdefender"]);
                        returnFT.AV_Kaspersky = System.Convert.ToBoolean(p_FileTypeList.Rows[i]["use_kaspersky"]);
                        returnFT.AV_Norman = System.Convert.ToBoolean(p_FileTypeList.Rows[i]["use_norman"]);
                        returnFT.DCWindow = System.Convert.ToBoolean(p_FileTypeList.Rows[i]["show_downloadcontrolwindow"]);

                        break;
                    }

                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return returnFT;
        }

        /// <summary>
        /// Builds a three-cell HTML table with one icon cell per engine. A cell gets markup only
        /// when the entry selects that engine, and the enabled or disabled markup is chosen from
        /// Session["AVEnginesStatus"]. The session value is cast before the try, so a wrong type
        /// there is not caught here. Inside, a missing engine key makes the bool unboxing throw,
        /// and the method returns an empty string.
        /// </summary>
        private string BuildAVIcons(VirusScanningRuleFileType p_FileType)
        {
            string sResult = string.Empty;

            //AVEnginesStatus
            SortedList oAVEnginesStatus = (SortedList)Session["AVEnginesStatus"];

            try
            {
                sResult = "<table cellpadding='0' cellspacing='0' border='0'><tr><td style='width:16px; padding: 0px 5px 0px 5px;'>";
                if (p_FileType.AV_BitDefender == true)
                {
                    if ((bool)oAVEnginesStatus["bitdefender"] == true)
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVBitDefender_Enabled);
                    }
                    else
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVBitDefender_Disabled);
                    }
                }
                sResult += "</td><td style='width:16px;; padding: 0px 5px 0px 5px;'>";

                if (p_FileType.AV_Kaspersky == true)
                {
                    if ((bool)oAVEnginesStatus["kaspersky"] == true)
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVKaspersky_Enabled);
                    }
                    else
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVKaspersky_Disabled);
                    }
                }
                sResult += "</td><td style='width:16px;; padding: 0px 5px 0px 5px;'>";

                if (p_FileType.AV_Norman == true)
                {
                    if ((bool)oAVEnginesStatus["norman"] == true)
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVNorman_Enabled);
                    }
                    else
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVNorman_Disabled);
                    }
                }
                sResult += "</td></tr></table>";
            }
            catch (Exception ex)
            {
                sResult = string.Empty;
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return sResult;
        }

        /// <summary>
        /// Same markup as the file-type overload, driven by the content type's three engine flags.
        /// </summary>
        private string BuildAVIcons(VirusScanningRuleContentType p_ContentType)
        {
            string sResult = string.Empty;

            //AVEnginesStatus
            SortedList oAVEnginesStatus = (SortedList)Session["AVEnginesStatus"];

            try
            {
                sResult = "<table cellpadding='0' cellspacing='0' border='0'><tr><td style='width:16px; padding: 0px 5px 0px 5px;'>";
                if (p_ContentType.AV_BitDefender == true)
                {
                    if ((bool)oAVEnginesStatus["bitdefender"] == true)
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVBitDefender_Enabled);
                    }
                    else
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVBitDefender_Disabled);
                    }
                }
                sResult += "</td><td style='width:16px;; padding: 0px 5px 0px 5px;'>";
                if (p_ContentType.AV_Kaspersky == true)
                {
                    if ((bool)oAVEnginesStatus["kaspersky"] == true)
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVKaspersky_Enabled);
                    }
                    else
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVKaspersky_Disabled);
                    }
                }
                sResult += "</td><td style='width:16px;; padding: 0px 5px 0px 5px;'>";
                if (p_ContentType.AV_Norman == true)
                {
                    if ((bool)oAVEnginesStatus["norman"] == true)
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVNorman_Enabled);
                    }
                    else
                    {
                        sResult += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.AVNorman_Disabled);
                    }
                }
                sResult += "</td></tr></table>";
            }
            catch (Exception ex)
            {
                sResult = string.Empty;
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return sResult;
        }

        /// <summary>
        /// Queues a client DisplayWB call carrying the message, which runs when the AJAX response
        /// is processed. Callers include LoadConfiguration and SaveConfiguration, which append
        /// exception messages to the text.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            // The message is encoded for the single-quoted script string it is placed in.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        /// <summary>
        /// Queued at the start of LoadConfiguration and SaveConfiguration so an earlier error note
        /// is hidden before new work.
        /// </summary>
        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        /// <summary>
        /// Inserts the message between single quotes without encoding, so it must not contain a
        /// quote, backslash or line break; the only caller passes fixed text.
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
        /// Same rule as ShowSaveSuccessfulNote: the message is inserted as is, and every caller
        /// passes the fixed unsaved-settings text.
        /// </summary>
        private void ShowAttentionNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }




        /// <summary>
        /// Saves only when FileHelper.CheckForLiveRules reports no lock. It scans the users list
        /// for an entry already in another policy, stopping at the first, then validates. A valid
        /// form is saved even with such an entry, and a message box then names it. An invalid form
        /// is not saved and, unless the users list was the cause, the first tab is selected.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (FileHelper.CheckForLiveRules(Request) == true)
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                }
                else
                {
                    PolicyHelper helper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_VirusScanningPoliciesUsers");
                    DataTable usersList = Session["UsersList"] as DataTable;
                    string userExists = string.Empty;
                    // RuleID is "" for an unsaved new rule, so CheckIfUserInPolicy then gets an
                    // empty policy ID. A null session entry throws here and is logged before
                    // anything is saved.
                    string policyID = Session["RuleID"].ToString();

                    //Check if user exists in another policy
                    if (usersList != null)
                    {
                        foreach (DataRow row in usersList.Rows)
                        {
                            string sValue = row["Value"].ToString();
                            string sItemType = row["ItemType"].ToString();

                            // Any count above zero is taken as a conflict, and only the first such
                            // value is reported.
                            int iExists = helper.CheckIfUserInPolicy(policyID, sValue, sItemType);
                            if (iExists > 0)
                            {
                                userExists = sValue.Trim();
                                break;
                            }
                        }
                    }


                    bool usersEmpty = false;
                    bool formValid = WebFormIsValid(out usersEmpty);
                    if (formValid == true && userExists != string.Empty)
                    {
                        SaveConfiguration();
                        // Each backslash is doubled before the text goes to MessageBox.Show, so
                        // GROUP\name is passed as GROUP\\name. The save has already run by now, so
                        // this message is a warning, not a refusal.
                        MessageBox.Show(userExists.Replace("\\", "\\\\") + " already exists in another rule!");
                    }
                    else if (formValid == false)
                    {
                        MessageBox.Show("Some required fields are empty!");

                        //Page doesnt validate, go to first tab where a required field is present
                        //except if users grid is empty
                        if (!usersEmpty)
                        {
                            // Tab index 0 with RadPageView1 is chosen only when the users list was
                            // not empty. When it was empty, WebFormIsValid already selected tab 2,
                            // and that choice is kept.
                            this.tabMain.Tabs[0].Selected = true;
                            this.RadPageView1.Selected = true;
                        }
                    }
                    else if (formValid == true && userExists == string.Empty)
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



        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Leaves without saving; the session lists built for this page stay until the next
            // first load replaces them.
            Response.Redirect("VirusScanningRules.aspx");
        }

        /// <summary>
        /// Combines the page validators' result with the rule that the users list is not empty.
        /// IsValid needs validation to have run in this request, as it does for a button that
        /// causes validation. On an empty list it sets usersEmpty, writes the label and selects tab
        /// 2 with RadPageView3 so the message is visible.
        /// </summary>
        private bool WebFormIsValid(out bool usersEmpty)
        {
            usersEmpty = false;
            bool valid = true;
            // Clearing first means the label shows only this call's result.
            ClearErrorLabels();

            if (!this.IsValid)
                valid = false;

            DataTable usersTable = Session["UsersList"] as DataTable;
            // A missing list (null), which means the users failed to load, fails the same as a
            // list with zero rows.
            if (usersTable == null || usersTable.Rows.Count == 0)
            {
                lblUsersError.Text = "List cannot be empty!";
                valid = false;
                usersEmpty = true;
                tabMain.Tabs[2].Selected = true;
                RadPageView3.Selected = true;
            }

            return valid;
        }

        //Disables all controls on error loading conf. or permissions
        private void DisableAllControls()
        {
            // Walks only the direct children of the form, not nested containers. It disables
            // buttons other than Cancel, text boxes, list boxes, radio buttons and check boxes,
            // and gives them disabled CSS classes. RadioButton derives from CheckBox, so a radio
            // button matches both tests and ends up with the check box classes.
            try
            {
                foreach (Control c in Form.Controls)
                {
                    if (c is Button)
                    {
                        Button b = (Button)c;
                        //Always keep the Cancel key enabled
                        if (b.ID != this.btnCancel.ClientID)
                        {
                            b.Enabled = false;
                            b.CssClass = "button button_disabled";
                        }
                    }

                    if (c is TextBox)
                    {
                        TextBox t = (TextBox)c;
                        t.Enabled = false;
                        t.CssClass = "editbox editbox_disabled";
                    }

                    if (c is ListBox)
                    {
                        ListBox l = (ListBox)c;
                        l.Enabled = false;
                        l.CssClass = "editbox editbox_disabled";
                    }

                    if (c is RadioButton)
                    {
                        RadioButton r = (RadioButton)c;
                        r.Enabled = false;
                        r.CssClass = "radio_button radio_button_disabled";
                    }

                    if (c is CheckBox)
                    {
                        CheckBox k = (CheckBox)c;
                        k.Enabled = false;
                        k.CssClass = "checkbox checkbox_disabled";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Only the users error label is cleared here. The notification and content type error
        /// labels are reset on their own add and clear paths.
        /// </summary>
        private void ClearErrorLabels()
        {
            this.lblUsersError.Text = string.Empty;
        }

        /// <summary>
        /// Rebuilds all page state for the rule ID in session. The catalog is loaded first, while
        /// the helper still points at its initial table, then the engine status, then each tab. An
        /// edit passes the same PolicyHelper to every Populate method, each switching its
        /// TableName; a new rule passes null helpers so defaults apply, and seeds notifications
        /// from the global email list. Both list grids are bound last, and anything reaching this
        /// catch shows an error note and disables the form.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();

                //RuleID
                string sRuleID = Session["RuleID"].ToString();


                string sConfDatabase = DBHelper.GetConfigurationDBPath(Request);

                //FileTypes
                PolicyHelper policyHelper = new PolicyHelper(sConfDatabase, "tb_FileTypes");
                LoadFileTypes(policyHelper);



                //AV Engines
                VSHelper vsHelper = new VSHelper(sConfDatabase, "tb_AntivirusEngines");
                Session["AVEnginesStatus"] = vsHelper.GetVSEnginesEnabled();


                if (sRuleID.Trim() != "")//Editing Rule
                {
                    // PopulateGeneral must run before PopulateNotifications, which reads
                    // chkNotifyAdmins to decide whether to enable the notifications add button.
                    PopulateGeneral(policyHelper, sRuleID);
                    PopulateFileTypesArray(policyHelper, sRuleID);
                    PopulateContentTypesArray(policyHelper, sRuleID);
                    PopulateVirusScanningGrid();

                    PopulateUsers(policyHelper, sRuleID);
                    PopulateNotifications(policyHelper, sRuleID, null);
                }
                else //New Rule
                {
                    PopulateFileTypesArray(null, sRuleID);
                    PopulateContentTypesArray(null, sRuleID);
                    PopulateVirusScanningGrid();

                    PopulateUsers(null, sRuleID);

                    NotificationHelper notificationsHelper = new NotificationHelper(DBHelper.GetConfigurationDBPath(Request), "tb_NotificationEmailList");
                    PopulateNotifications(null, sRuleID, notificationsHelper);
                }

                // These read the session tables stored just above. Each has its own catch, so a
                // missing table is logged there and does not reach this method's error note.
                PopulateUsersList();
                PopulateNotificationsList();
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error loading configuration! " + ex.Message);
                DisableAllControls();
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes the whole rule. It chooses insert or update and writes the policy row. Then, for
        /// each child table (file types, content types, users, notifications), it points the shared
        /// helper at that table, deletes the old rows when updating and saves the session list.
        /// Finally it calls the native ConfigChanged. Each step is a separate helper call, so an
        /// exception stops at that step, keeps the earlier writes and shows the error note with the
        /// exception message.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                bool blNewPolicy = false;
                int orderNum = 0;

                HideErrorNote();

                //RuleID
                string sRuleID = Session["RuleID"].ToString();
                string sEdit = Session["Edit"].ToString();
                string sPreviousRuleID = Session["PreviousRuleID"].ToString();
                PolicyHelper helper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_VirusScanningPolicies");



                #region "Rules List Tables"
                // Update when editing an existing ID (non-blank, Edit "true"), or when Edit is
                // "false" and RuleID differs from PreviousRuleID, which happens after a first save
                // has replaced RuleID with a new GUID. Otherwise insert. For example, a new rule
                // (ID "", Edit "false", both IDs "") inserts on its first save, and a second save
                // on the same page updates the GUID row. An ID given with Edit "false" also
                // inserts, as a copy under a new GUID.
                if ((sRuleID.Trim() != "" && sEdit.Equals("true")) || (sEdit.Equals("false") && !sRuleID.Equals(sPreviousRuleID)))
                {
                    blNewPolicy = false;
                }
                else
                {
                    blNewPolicy = true;

                    //Get New Order ID
                    ArrayList al = new ArrayList();
                    DataTable dt = helper.GetPolicyList();

                    foreach (DataRow dr in dt.Rows)
                    {
                        al.Add(System.Convert.ToInt32(dr["order"]));
                    }
                    al.Sort();
                    // The new order number is one more than the highest existing order: orders 1,
                    // 4, 2 sort to 1, 2, 4 and give 5. With no policies in the list, al[al.Count -
                    // 1] throws ArgumentOutOfRangeException, and the save stops before any write.
                    orderNum = System.Convert.ToInt32(al[al.Count - 1]) + 1;

                }

                if (blNewPolicy == true)
                {
                    // RuleID is replaced by the new GUID before the insert while PreviousRuleID is
                    // left unchanged, so the next save on this page sees them differ and updates
                    // instead of inserting again.
                    Session["RuleID"] = System.Guid.NewGuid().ToString();
                    sRuleID = Session["RuleID"].ToString();

                    //Insert the new policy
                    helper.InsertNewPolicy(sRuleID,
                                           this.txtName.Text.Trim(),
                                           this.txtDescription.Text.Trim(),
                                           true, orderNum,
                                           this.chkNotifyUsers.Checked,
                                           this.chkNotifyAdmins.Checked,
                                           this.txtAdminNotificationMessage.Text.Trim(),
                                           this.txtUserNotificationMessage.Text.Trim(),
                                           "");
                }
                else
                {
                    //Update the policy
                    helper.UpdatePolicy(sRuleID,
                                        this.txtName.Text.Trim(), 
                                        this.txtDescription.Text.Trim(),
                                        this.chkNotifyUsers.Checked,
                                        this.chkNotifyAdmins.Checked,
                                        this.txtAdminNotificationMessage.Text.Trim(),
                                        this.txtUserNotificationMessage.Text.Trim(),
                                        "");
                }
                #endregion

                #region "FileTypesList and ContentTypesList Tables"
                //FILE TYPES LIST AND CONTENT TYPES LIST VAR
                ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                // The TableName assignment before each delete-and-save pair is what points the
                // single helper at each child table, so it must stay ahead of those calls.
                helper.TableName = "tb_VirusScanningPoliciesFileTypes";
                if (blNewPolicy == false)
                {
                    //Existing policy, overwrite file types
                    helper.DeletePolicyFileTypes(sRuleID);
                }

                // Flags are written as bool.ToString text ("True"/"False") and the action as its
                // enum integer; FindRuleFileType and PopulateContentTypesArray read them back with
                // Convert.ToBoolean and Convert.ToInt32.
                DataTable ruleFileTypesTable = new DataTable();
                DataColumn column = new DataColumn("filetype_id", typeof(string));
                ruleFileTypesTable.Columns.Add(column);
                column = new DataColumn("action", typeof(int));
                ruleFileTypesTable.Columns.Add(column);
                column = new DataColumn("use_bitdefender", typeof(string));
                ruleFileTypesTable.Columns.Add(column);
                column = new DataColumn("use_kaspersky", typeof(string));
                ruleFileTypesTable.Columns.Add(column);
                column = new DataColumn("use_norman", typeof(string));
                ruleFileTypesTable.Columns.Add(column);
                column = new DataColumn("show_downloadcontrolwindow", typeof(string));
                ruleFileTypesTable.Columns.Add(column);

                // Every entry in the session list is written, including untouched defaults, so
                // after a save the rule has a row for each file type the grid shows plus the
                // generic one.
                foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
                {
                    DataRow dr = ruleFileTypesTable.NewRow();
                    dr["action"] = (int)ruleFT.Action;
                    dr["filetype_id"] = ruleFT.FileTypeID;
                    dr["use_bitdefender"] = ruleFT.AV_BitDefender.ToString();
                    dr["use_kaspersky"] = ruleFT.AV_Kaspersky.ToString();
                    dr["use_norman"] = ruleFT.AV_Norman.ToString();
                    dr["show_downloadcontrolwindow"] = ruleFT.DCWindow.ToString();

                    ruleFileTypesTable.Rows.Add(dr);
                }
                helper.SavePolicyFileTypes(sRuleID, ruleFileTypesTable, true);


                //CONTENT TYPES
                ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                helper.TableName = "tb_VirusScanningPoliciesContentTypes";
                if (blNewPolicy == false)
                {
                    //Existing policy, overwrite content types
                    helper.DeletePolicyContentTypes(sRuleID);
                }

                DataTable ruleContentTypesTable = new DataTable();
                column = new DataColumn("contenttype", typeof(string));
                ruleContentTypesTable.Columns.Add(column);
                column = new DataColumn("description", typeof(string));
                ruleContentTypesTable.Columns.Add(column);
                column = new DataColumn("action", typeof(int));
                ruleContentTypesTable.Columns.Add(column);
                column = new DataColumn("use_bitdefender", typeof(string));
                ruleContentTypesTable.Columns.Add(column);
                column = new DataColumn("use_kaspersky", typeof(string));
                ruleContentTypesTable.Columns.Add(column);
                column = new DataColumn("use_norman", typeof(string));
                ruleContentTypesTable.Columns.Add(column);
                column = new DataColumn("show_downloadcontrolwindow", typeof(string));
                ruleContentTypesTable.Columns.Add(column);
                
                // Description is written as held on the entry; for types added on this page it is
                // the trimmed popup text, which may be empty.
                foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                {
                    DataRow dr = ruleContentTypesTable.NewRow();
                    dr["action"] = (int)ruleCT.Action;
                    dr["contenttype"] = ruleCT.ContentType;
                    dr["description"] = ruleCT.Description;
                    dr["use_bitdefender"] = ruleCT.AV_BitDefender.ToString();
                    dr["use_kaspersky"] = ruleCT.AV_Kaspersky.ToString();
                    dr["use_norman"] = ruleCT.AV_Norman.ToString();
                    dr["show_downloadcontrolwindow"] = ruleCT.DCWindow.ToString();

                    ruleContentTypesTable.Rows.Add(dr);
                }
                helper.SavePolicyContentTypes(sRuleID, ruleContentTypesTable, true);
                #endregion

                #region "Users and Notifications Tables"
                helper.TableName = "tb_VirusScanningPoliciesUsers";
                if (blNewPolicy == false)
                {
                    //Existing policy, overwrite users
                    helper.DeletePolicyUsers(sRuleID);
                }
                DataTable usersTable =  Session["UsersList"] as DataTable;
                DataTable uTable = new DataTable();
                column = new DataColumn("item_value", typeof(string));
                uTable.Columns.Add(column);
                column = new DataColumn("item_type", typeof(string));
                uTable.Columns.Add(column);
                // A null users list saves an empty user set; btnSave_Click reaches this only after
                // WebFormIsValid has refused an empty or missing list.
                if (usersTable != null)
                {
                    foreach (DataRow row in usersTable.Rows)
                    {
                        string sValue = row["Value"].ToString();
                        string sItemType = row["ItemType"].ToString();
                        DataRow dr = uTable.NewRow();
                        dr["item_value"] = sValue;
                        dr["item_type"] = sItemType;
                        uTable.Rows.Add(dr);
                    }
                }
                helper.SavePolicyUsers(sRuleID, uTable);


                helper.TableName = "tb_VirusScanningPoliciesNotifications";
                if (blNewPolicy == false)
                {
                    //Existing policy, overwrite emails
                    helper.DeletePolicyNotifications(sRuleID);
                }
                // The usersTable variable is reused here for the notifications table; only its
                // Value column is saved, as a list of strings.
                usersTable = Session["NotificationsList"] as DataTable;
                List<string> emailsPolicyList = new List<string>();
                if (usersTable != null)
                {
                    foreach (DataRow row in usersTable.Rows)
                    {
                        string sValue = row["Value"].ToString();
                        emailsPolicyList.Add(sValue);
                    }
                }
                helper.SavePolicyNotifications(sRuleID, emailsPolicyList);
                #endregion

                #region "ConfigChanged"
                //ConfigChanged - Notify wmlh.dll from changes
                int resultValue = ConfigChanged("LiveRules");
                // ConfigChanged is called only after every table is written, so the native side
                // sees the complete rule. Its result is only logged, and the success note is shown
                // whatever it returns.
                DebugHelper.LogInfo("ConfigChanged returned: " + resultValue.ToString(), "LANDETRO.WebMonitor.GUI");
                this.ShowSaveSuccessfulNote("Settings Saved");
                #endregion
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes the popup's action, engine and download-window values back to the session entry
        /// that the grid's popup branch recorded in txtType and txtFileTypeID, then rebuilds the
        /// grid and clears and hides the popup. Warn-and-allow without the download window is
        /// refused with an alert; nothing changes and the popup stays open. Unlike the grid's Warn
        /// command, this path does not also require an engine.
        /// </summary>
        protected void btnPFTypeAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool blCanUpdate = true;

                if (this.chkDownloadStatusWindow.Checked == false && this.cboAVAction.SelectedValue == "warn_and_allow")
                {
                    blCanUpdate = false;
                    RadAjaxManager.ResponseScripts.Add("alert('\"Warn and Allow\" functionality is possible only when \"Display download progress and status\" is selected.');");
                }

                if (blCanUpdate == true)
                {
                    // txtType "1" means the file-type list (grid rows of Type "0" and "1" were
                    // both recorded as "1") and "2" the content-type list. Any other value updates
                    // nothing but still rebuilds the grid and hides the popup.
                    if (txtType.Value.Trim().ToLower() == "1")
                    {
                        ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
                        foreach (VirusScanningRuleFileType ft in ruleFileTypesList)
                        {
                            if (txtFileTypeID.Value.Trim().ToLower() == ft.FileTypeID.Trim().ToLower())
                            {
                                if (this.cboAVAction.SelectedValue == "warn_and_allow")
                                {
                                    ft.Action = VirusScanningRuleFileType.FileTypeAction.WarnAndAllow;
                                }
                                else if (this.cboAVAction.SelectedValue == "block_and_quarantine")
                                {
                                    ft.Action = VirusScanningRuleFileType.FileTypeAction.BlockAndQuarantine;
                                }
                                else if (this.cboAVAction.SelectedValue == "block_and_delete")
                                {
                                    ft.Action = VirusScanningRuleFileType.FileTypeAction.BlockAndDelete;
                                }

                                ft.AV_BitDefender = this.chkAVBitDefender.Checked;
                                ft.AV_Kaspersky = this.chkAVKaspersky.Checked;
                                ft.AV_Norman = this.chkAVNorman.Checked;
                                ft.DCWindow = this.chkDownloadStatusWindow.Checked;
                                break;
                            }
                        }
                    }
                    else if (txtType.Value.Trim().ToLower() == "2")
                    {
                        ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
                        foreach (VirusScanningRuleContentType ft in RuleContentTypesList)
                        {
                            if (txtFileTypeID.Value.Trim().ToLower() == ft.ContentType.Trim().ToLower())
                            {
                                if (this.cboAVAction.SelectedValue == "warn_and_allow")
                                {
                                    ft.Action = VirusScanningRuleContentType.ContentTypeAction.WarnAndAllow;
                                }
                                else if (this.cboAVAction.SelectedValue == "block_and_quarantine")
                                {
                                    ft.Action = VirusScanningRuleContentType.ContentTypeAction.BlockAndQuarantine;
                                }
                                else if (this.cboAVAction.SelectedValue == "block_and_delete")
                                {
                                    ft.Action = VirusScanningRuleContentType.ContentTypeAction.BlockAndDelete;
                                }

                                ft.AV_BitDefender = this.chkAVBitDefender.Checked;
                                ft.AV_Kaspersky = this.chkAVKaspersky.Checked;
                                ft.AV_Norman = this.chkAVNorman.Checked;
                                ft.DCWindow = this.chkDownloadStatusWindow.Checked;
                                break;
                            }
                        }
                    }

                    PopulateVirusScanningGrid();
                    ClearPFileTypes();
                    ShowAttentionNote("This page has unsaved settings");
                    RadAjaxManager.ResponseScripts.Add("HidePopup('filetypesPopupMask', 'filetypesPopupShadow', 'filetypesPopupWindow', 'FILETYPES');");

                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Only resets the popup fields; no session entry changes.
        /// </summary>
        protected void btnPFTypeCancel_Click(object sender, EventArgs e)
        {
            ClearPFileTypes();
        }

        /// <summary>
        /// Resets the popup to the new-rule defaults (warn-and-allow, no engines, no download
        /// window) and refreshes the action image. txtType and txtFileTypeID are not reset, so they
        /// still hold the last edited entry.
        /// </summary>
        private void ClearPFileTypes()
        {
            try
            {
                this.lblPFTypeFileTypeName.Text = string.Empty;
                this.lblFTypeContentType.Text = string.Empty;
                this.lblPFTypeDescription.Text = string.Empty;
                this.cboAVAction.SelectedValue = "warn_and_allow";
                this.chkAVBitDefender.Checked = false;
                this.chkAVKaspersky.Checked = false;
                this.chkAVNorman.Checked = false;
                this.chkDownloadStatusWindow.Checked = false;

                SetFileTypeActionImage();
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }

        protected void cboAVAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetFileTypeActionImage();
        }

        /// <summary>
        /// Maps the action combo value to its large icon, with block-and-delete using the block
        /// image as the grid does. An unknown value leaves the current image.
        /// </summary>
        private void SetFileTypeActionImage()
        {
            try
            {
                if (this.cboAVAction.SelectedValue == "warn_and_allow")
                {
                    this.imgAVAction.ImageUrl = "~/Images/actionwarn32.gif";
                }
                else if (this.cboAVAction.SelectedValue == "block_and_quarantine")
                {
                    this.imgAVAction.ImageUrl = "~/Images/actionquarantine32.gif";
                }
                else if (this.cboAVAction.SelectedValue == "block_and_delete")
                {
                    this.imgAVAction.ImageUrl = "~/Images/actionblock32.gif";
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }




        /// <summary>
        /// Adds a content type with warn-and-allow and no engine or download window. It refuses
        /// empty trimmed text, and text already in the list ignoring case, so "Text/Plain" is
        /// refused if "text/plain" exists. The new entry goes to the end of the session list, so
        /// after the rebuild it appears after the existing content types and before the generic
        /// row.
        /// </summary>
        protected void btnPCTypeAdd_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.txtCTypeContentType.Text.Trim() != string.Empty)
                {
                    bool blExists = false;
                    ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];

                    VirusScanningRuleContentType CToAdd = new VirusScanningRuleContentType();
                    CToAdd.Action = VirusScanningRuleContentType.ContentTypeAction.WarnAndAllow;
                    CToAdd.ContentType = this.txtCTypeContentType.Text.Trim();
                    CToAdd.Description = this.txtCTypeDescription.Text.Trim();


                    foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
                    {
                            if (ruleCT.ContentType.Trim().ToLower() == this.txtCTypeContentType.Text.Trim().ToLower())
                            {
                                blExists = true;
                                this.lblContentTypeError.Text = "Content type already exists in list!";
                                break;
                            }
                    }

                    if (blExists == false)
                    {
                        RuleContentTypesList.Add(CToAdd);
                        PopulateVirusScanningGrid();
                        ClearContentTypePopup();
                        ShowAttentionNote("This page has unsaved settings");
                        RadAjaxManager.ResponseScripts.Add("HidePopup('contenttypesPopupMask', 'contenttypesPopupShadow', 'contenttypesPopupWindow', 'CONTENTTYPES');");
                    }

                }
                else
                {
                    this.lblContentTypeError.Text = "Content type cannot be empty!";
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnPCTypeCancel_Click(object sender, EventArgs e)
        {
            ClearContentTypePopup();
        }

        /// <summary>
        /// Empties the content type popup's inputs and error label; called after a successful add
        /// and on cancel.
        /// </summary>
        private void ClearContentTypePopup()
        {
            this.txtCTypeContentType.Text = string.Empty;
            this.lblContentTypeError.Text = string.Empty;
            this.txtCTypeDescription.Text = string.Empty;
        }

        /// <summary>
        /// Each of the three column-wide action buttons passes a key that SetActionAll maps to an
        /// action, then clears the client loading indicator.
        /// </summary>
        protected void imgBtnWarnAll_Click(object sender, EventArgs e)
        {
            SetActionAll("allow");
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }

        protected void imgBtnQuarAll_Click(object sender, EventArgs e)
        {
            SetActionAll("quarantine");
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }

        protected void imgBtnBlockAll_Click(object sender, EventArgs e)
        {
            SetActionAll("block");
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }

        /// <summary>
        /// Column-wide toggle for the download window on every file type (generic included) and
        /// content type. HFDcWindowAll remembers the last value this button applied, not what the
        /// rows show, so after single rows have been changed, a click still applies the opposite of
        /// the last column-wide value. For example, with the field at "false", a click sets it to
        /// "true" and turns the window on everywhere.
        /// </summary>
        protected void imgBtnShowDCWindowAll_Click(object sender, EventArgs e)
        {
            bool blActive = false;

            if (System.Convert.ToBoolean(this.HFDcWindowAll.Value) == true)
            {
                this.HFDcWindowAll.Value = "false";
                blActive = false;
            }
            else
            {
                this.HFDcWindowAll.Value = "true";
                blActive = true;
            }

            ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
            foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
            {
                ruleFT.DCWindow = blActive;
            }

            ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
            foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
            {
                ruleCT.DCWindow = blActive;
            }

            PopulateVirusScanningGrid();
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }

        /// <summary>
        /// Same toggle scheme as imgBtnShowDCWindowAll_Click, for the first engine flag on every
        /// entry; ItemDataBound disables this header button when the engine is off globally.
        /// </summary>
        protected void imgBtnBitDefenderAll_Click(object sender, EventArgs e)
        {
            bool blActive = false;

            if (System.Convert.ToBoolean(this.HFBitDefenderAll.Value) == true)
            {
                this.HFBitDefenderAll.Value = "false";
                blActive = false;
            }
            else
            {
                this.HFBitDefenderAll.Value = "true";
                blActive = true;
            }

            ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
            foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
            {
                ruleFT.AV_BitDefender = blActive;
            }

            ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
            foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
            {
                ruleCT.AV_BitDefender = blActive;
            }

            PopulateVirusScanningGrid();
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }

        /// <summary>
        /// Same toggle scheme for the second engine flag, with its own hidden field HFKasperskyAll.
        /// </summary>
        protected void imgBtnKasperskyAll_Click(object sender, EventArgs e)
        {
            bool blActive = false;

            if (System.Convert.ToBoolean(this.HFKasperskyAll.Value) == true)
            {
                this.HFKasperskyAll.Value = "false";
                blActive = false;
            }
            else
            {
                this.HFKasperskyAll.Value = "true";
                blActive = true;
            }

            ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
            foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
            {
                ruleFT.AV_Kaspersky = blActive;
            }

            ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
            foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
            {
                ruleCT.AV_Kaspersky = blActive;
            }

            PopulateVirusScanningGrid();
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }

        /// <summary>
        /// Same toggle scheme for the third engine flag, with its own hidden field HFNormanAll.
        /// </summary>
        protected void imgBtnNormanAll_Click(object sender, EventArgs e)
        {
            bool blActive = false;

            if (System.Convert.ToBoolean(this.HFNormanAll.Value) == true)
            {
                this.HFNormanAll.Value = "false";
                blActive = false;
            }
            else
            {
                this.HFNormanAll.Value = "true";
                blActive = true;
            }

            ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
            foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
            {
                ruleFT.AV_Norman = blActive;
            }

            ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
            foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
            {
                ruleCT.AV_Norman = blActive;
            }

            PopulateVirusScanningGrid();
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }


        /// <summary>
        /// Applies one action to every file type (generic included) and every content type, then
        /// rebuilds the grid and shows the unsaved banner. An unknown key falls through to the
        /// warn-and-allow values set before the switch. No engine or download-window check is made
        /// here, so file-type rows with no engine keep the new action while the grid shows their
        /// action icons off.
        /// </summary>
        private void SetActionAll(string action)
        {
            VirusScanningRuleFileType.FileTypeAction ftAction = VirusScanningRuleFileType.FileTypeAction.WarnAndAllow;
            VirusScanningRuleContentType.ContentTypeAction ctAction = VirusScanningRuleContentType.ContentTypeAction.WarnAndAllow;

            switch (action)
            {
                case "allow":
                    {
                        ftAction = VirusScanningRuleFileType.FileTypeAction.WarnAndAllow;
                        ctAction = VirusScanningRuleContentType.ContentTypeAction.WarnAndAllow;
                        break;
                    }
                case "block":
                    {
                        ftAction = VirusScanningRuleFileType.FileTypeAction.BlockAndDelete;
                        ctAction = VirusScanningRuleContentType.ContentTypeAction.BlockAndDelete;
                        break;
                    }
                case "quarantine":
                    {
                        ftAction = VirusScanningRuleFileType.FileTypeAction.BlockAndQuarantine;
                        ctAction = VirusScanningRuleContentType.ContentTypeAction.BlockAndQuarantine;
                        break;
                    }
            }


            ArrayList ruleFileTypesList = (ArrayList)Session["VirusScanningRuleFileTypes"];
            foreach (VirusScanningRuleFileType ruleFT in ruleFileTypesList)
            {
                ruleFT.Action = ftAction;
            }

            ArrayList RuleContentTypesList = (ArrayList)Session["VirusScanningRuleContentTypes"];
            foreach (VirusScanningRuleContentType ruleCT in RuleContentTypesList)
            {
                ruleCT.Action = ctAction;
            }

            PopulateVirusScanningGrid();
            RadAjaxManager.ResponseScripts.Add("DisplayAB('This page has unsaved settings');");
        }

    }
}
