/*
 * Code-behind for a Web Forms page that creates or edits one download control policy. A policy has
 * a name and description, the users, groups and IP entries it applies to, notification addresses
 * and messages, and an allow, quarantine or block action for each file type and content type. On
 * the first request the page reads the ID and Edit query values, loads the policy through
 * PolicyHelper into several Session entries, and binds the grids from them. Later postbacks and
 * AJAX events change only those Session copies and rebuild the grids from them. Save validates the
 * form, writes each Session list back to the database tables, and then calls the native
 * ConfigChanged export.
 */
using System;
using System.Data;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Configuration;
using System.Drawing;

using Telerik.Web.UI;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.ActiveDirectory;
using LANDETRO.WebMonitor.DataHandler;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// The page keeps its working state in Session under the keys RuleID, PreviousRuleID, Edit,
    /// UsersList, NotificationsList, DefaultFileTypes, DownloadControlRuleFileTypes and
    /// DownloadControlRuleContentTypes. Two browser tabs that share one ASP.NET session therefore
    /// share that state.
    /// </summary>
    public class DownloadControlRule : ParentPage
    {
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected RadScriptManager RadScriptManager1;
        protected Label lblTitle;
        protected Button btnSave;
        protected Button btnCancel;
        protected Label lblDescription;
        protected RadTabStrip tabMain;
        protected RadMultiPage RadMultiPage1;
        protected RadPageView RadPageView1;
        protected Label Label3;
        protected TextBox txtName;
        protected RequiredFieldValidator valrName;
        protected Label Label4;
        protected TextBox txtDescription;
        protected HiddenField txtRuleID;
        protected RadPageView RadPageView2;
        protected RadGrid RadGridDownloadControl;
        protected Label Label13;
        protected Label Label14;
        protected Label Label15;
        protected Label Label16;
        protected Button btnAddContentType;
        protected RadPageView RadPageView3;
        protected Label lblDefaultText;
        protected DropDownList cboUserTypes;
        protected System.Web.UI.HtmlControls.HtmlGenericControl UsersDiv;
        protected RadComboBox cboUsersUser;
        protected RadComboBox cboUsersGroup;
        protected TextBox txtUsersIP;
        protected Panel pnlUsersIPRange;
        protected TextBox txtUsersIPFrom;
        protected Label lblUsersIPRange;
        protected TextBox txtUsersIPTo;
        protected Button btnUsersAdd;
        protected System.Web.UI.HtmlControls.HtmlGenericControl UsersErrorDiv;
        protected Label lblUsersError;
        protected GridView grdUsers;
        protected RadPageView RadPageView4;
        protected CheckBox chkNotifyAdmins;
        protected Label Label8;
        protected RadComboBox cboNotificationsEmail;
        protected Button btnNotificationsAdd;
        protected Label lblNotificationsError;
        protected GridView grdNotifications;
        protected Label Label18;
        protected TextBox txtAdminNotificationMessage;
        protected CheckBox chkNotifyUsers;
        protected Label Label19;
        protected Label Label21;
        protected TextBox txtUserNotificationMessage;
        protected Label Label49;
        /// <summary>
        /// txtFileTypeID and txtType tell btnPFTypeAdd_Click which row the action popup is editing.
        /// RadGridDownloadControl_ItemCommand fills them. txtType is "1" for a file type, and
        /// txtFileTypeID then holds its ID. txtType is "2" for a content type, and txtFileTypeID
        /// then holds the content type text.
        /// </summary>
        protected HiddenField txtFileTypeID;
        protected HiddenField txtType;
        protected Label lblPFTypeFileTypeLabel;
        protected Label lblPFTypeFileTypeName;
        protected Label Label1;
        protected Label lblFTypeContentType;
        protected Label Label5;
        protected Label lblPFTypeDescription;
        protected Label lblActionLabel;
        protected DropDownList cboFileTypeAction;
        protected System.Web.UI.WebControls.Image imgFileTypeAction;
        protected Button btnPFTypeAdd;
        protected Button btnPFTypeCancel;
        protected Label Label2;
        protected Label Label6;
        protected TextBox txtCTypeContentType;
        protected Label lblContentTypeError;
        protected Label Label7;
        protected TextBox txtCTypeDescription;
        protected Button btnPCTypeAdd;
        protected Button btnPCTypeCancel;
        protected RadToolTip tt_AppliesToIP;
        protected RadAjaxManager RadAjaxManager;

        /// <summary>
        /// Native export from wmlh.dll. SaveConfiguration calls it once, with the string
        /// "LiveRules", after all tables are written. Its int result is only written to the debug
        /// log.
        /// </summary>
        [DllImport("wmlh.dll", EntryPoint = "ConfigChanged")]
        public static extern int ConfigChanged(String CfgChangedFullPath);

        /// <summary>
        /// Builds the page only on the first request that is neither a postback nor a callback. On
        /// any later request it only clears the users error label, so the Session lists loaded here
        /// carry through the page's events. Any exception is logged and the page stays as far as
        /// setup got.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
				// A callback is excluded as well as a postback, so the AJAX combo lookups do not
				// reload the policy and overwrite unsaved edits in Session.
				if (!Page.IsPostBack && !Page.IsCallback)
                {
                    grdUsers.EmptyDataText = "No records available.";
                    grdNotifications.EmptyDataText = "No records available.";

                    // Users Tab
                    cboUserTypes.Items.Clear();
                    // "user", "group" and "ip" are the strings that
                    // cboUserTypes_SelectedIndexChanged and btnUsersAdd_Click compare against
                    // SelectedValue, so the values must not be renamed on only one side.
                    ListItem item = new ListItem("User", "user");
                    cboUserTypes.Items.Add(item);
                    item = new ListItem("Group", "group");
                    cboUserTypes.Items.Add(item);
                    item = new ListItem("IP", "ip");
                    cboUserTypes.Items.Add(item);

                    // File Types for Advanced Settings
                    cboFileTypeAction.Items.Clear();
                    // SetFileTypeActionImage and btnPFTypeAdd_Click read these values. "Block and
                    // Quarantine" maps to the Quarantine action and "Block and Delete" maps to
                    // Block. RadGridDownloadControl_ItemCommand adds the last two back if the
                    // quarantine item is ever missing.
                    item = new ListItem("Allow", "allow");
                    cboFileTypeAction.Items.Add(item);
                    item = new ListItem("Block and Quarantine", "quarantine");
                    cboFileTypeAction.Items.Add(item);
                    item = new ListItem("Block and Delete", "block");
                    cboFileTypeAction.Items.Add(item);

                    // Events fired because of user interaction
                    txtName.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtDescription.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtAdminNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtUserNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    // Check boxes use onclick rather than onchange. Every client hook here calls
                    // DisplayAB with the same text, so an edit in any of these fields shows the
                    // unsaved-settings note at once, without a postback.
                    chkNotifyAdmins.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkNotifyUsers.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");

                    // Get Rule ID
                    string sPolicyID = Request.Params["ID"];
                    // A missing ID becomes an empty string. Both LoadConfiguration and
                    // SaveConfiguration treat an empty ID as a new rule.
                    if (sPolicyID == null)
                        sPolicyID = "";
                    // A missing or empty Edit counts as "false". Later code tests only the exact
                    // strings "true" and "false". Any other value, such as "True" with a capital,
                    // matches neither, and SaveConfiguration then inserts a new policy on every
                    // save.
                    string sEdit = Request.Params["Edit"];
                    if (string.IsNullOrEmpty(sEdit))
                        sEdit = "false";

                    // For the one fixed policy ID compared here, matched with or without braces
                    // and in any letter case, the name, description and user-adding controls are
                    // locked and lblDefaultText is hidden.
                    if (sPolicyID.ToLower() == "{0235DA35-DA17-4c48-A441-680FF7DFE5F6}".ToLower() || sPolicyID.ToLower() == "0235DA35-DA17-4c48-A441-680FF7DFE5F6".ToLower())
                    {
                        txtName.Enabled = false;
                        txtDescription.Enabled = false;
                        btnUsersAdd.Enabled = false;
                        cboUserTypes.Enabled = false;
                        cboUsersUser.Enabled = false;
                        lblDefaultText.Visible = false;
                    }

                    // This check runs after the fixed-ID check. When Edit is "false" it re-enables
                    // everything that block locked, so the lock holds only when Edit is some other
                    // value.
                    if (sEdit.Equals("false"))
                    {
                        txtName.Enabled = true;
                        txtDescription.Enabled = true;
                        btnUsersAdd.Enabled = true;
                        cboUserTypes.Enabled = true;
                        cboUsersUser.Enabled = true;
                        lblDefaultText.Visible = true;
                    }
                    // RuleID and PreviousRuleID start equal. After an insert, SaveConfiguration
                    // replaces RuleID with a new GUID. With Edit "true" or "false", that change
                    // makes the next save from the same page update the inserted row instead of
                    // inserting again.
                    Session["RuleID"] = sPolicyID;
                    Session["PreviousRuleID"] = sPolicyID;
                    Session["Edit"] = sEdit;

                    // This call must come after the Session writes above, because
                    // LoadConfiguration reads the policy ID from Session and not from the query
                    // string.
                    LoadConfiguration();
                    txtName.Focus();
                }
                else
                {
                    // Postbacks only reset the users error text. All other state stays in Session
                    // and in the controls.
                    ClearErrorLabels();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
		}
		
		/// <summary>
		/// Fills the name, description, both notification messages and both notify check boxes from
		/// the Hashtable returned by GetPolicyGeneralInfo. A null helper leaves the fields as they
		/// are. A missing key yields null, and its ToString throws; the exception is caught and
		/// logged, and the fields after it stay unset.
		/// </summary>
		private void PopulateGeneral(PolicyHelper helper, string policyID)
        {
            try
            {
                if (helper != null)
                {
                    // All the Populate methods share one helper, so each sets TableName itself
                    // before its query instead of relying on what the previous call left there.
                    helper.TableName = "tb_DownloadControlPolicies";
                    Hashtable hash = helper.GetPolicyGeneralInfo(policyID);

                    txtName.Text = hash["name"].ToString();
                    txtDescription.Text = hash["description"].ToString();
                    txtAdminNotificationMessage.Text = hash["admin_notification_message"].ToString();
                    txtUserNotificationMessage.Text = hash["user_notification_message"].ToString();
                    // Convert.ToBoolean accepts a bool, a number (non-zero counts as true) or the
                    // text "True"/"False". Other text throws, and the method stops here.
                    chkNotifyAdmins.Checked = Convert.ToBoolean(hash["notify_admins"]);
                    chkNotifyUsers.Checked = Convert.ToBoolean(hash["notify_users"]);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
		}

        #region Users Code
        /// <summary>
        /// Rebuilds the Session UsersList table behind the Users tab from the policy's user rows.
        /// With a null helper (a new rule) the table is stored empty, and WebFormIsValid rejects it
        /// until at least one entry is added.
        /// </summary>
        private void PopulateUsers(PolicyHelper helper, string policyID)
        {
            try
            {
                // Cleared first so that a failure while building leaves null in Session rather
                // than an older list. WebFormIsValid treats null the same as an empty list.
                Session["UsersList"] = null;

                // These five columns are the row shape shared with btnUsersAdd_Click and
                // SaveConfiguration. Icon and Delete hold image paths, DisplayName is what the
                // grid shows, and Value and ItemType are the two fields that get saved.
                DataTable dtUsers = new DataTable("table");
                DataColumn col = new DataColumn("Icon", typeof(string));
                dtUsers.Columns.Add(col);
                col = new DataColumn("Value", typeof(string));
                dtUsers.Columns.Add(col);
                col = new DataColumn("DisplayName", typeof(string));
                dtUsers.Columns.Add(col);
                col = new DataColumn("ItemType", typeof(string));
                dtUsers.Columns.Add(col);
                col = new DataColumn("Delete", typeof(string));
                dtUsers.Columns.Add(col);

                if (helper != null)
                {
                    helper.TableName = "tb_DownloadControlPoliciesUsers";
                    DataTable _UsersList = helper.GetPolicyUsers(policyID);

                    for (int i = 0; i < _UsersList.Rows.Count; i++)
                    {
                        // item_value is cast directly to string, so a DBNull value throws and ends
                        // the whole load with UsersList left null. item_type goes through ToString
                        // instead.
                        string value = (string) _UsersList.Rows[i]["item_value"];
                        string itemType = _UsersList.Rows[i]["item_type"].ToString();
                        
                        DataRow row = dtUsers.NewRow();
                        // An item_type other than the four listed leaves Icon and ItemType unset.
                        // The row is still shown, and it is saved with an empty type.
                        switch (itemType)
                        {
                            case "user":
                                row["Icon"] = "images/singleuser16.gif";
                                row["ItemType"] = "user";
                                break;
                            case "group":
                                row["Icon"] = "images/multiuser16.gif";
                                row["ItemType"] = "group";
                                break;
                            case "ip":
                                row["Icon"] = "images/singleip16.gif";
                                row["ItemType"] = "ip";
                                break;
                            case "iprange":
                                row["Icon"] = "images/multiip16.gif";
                                row["ItemType"] = "iprange";
                                break;
                        }

                        row["Value"] = value;
                        row["Delete"] = "images/remove16.gif";
                        // The stored value "allusers" is shown as "All users".
                        // grdUsers_RowDataBound uses that display text to hide the row's delete
                        // button, and btnUsersAdd_Click refuses the same text as a typed user or
                        // group name.
                        if (value == "allusers")
                        {
                            row["DisplayName"] = "All users";
                        }
                        else
                        {
                            row["DisplayName"] = value;
                        }

                        dtUsers.Rows.Add(row);
                    }
                }

                Session["UsersList"] = dtUsers;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sorts the Session users table and binds grdUsers. It runs once at load and after every
        /// change to the list. It expects UsersList to be non-null; otherwise the exception is
        /// logged and the grid keeps what it showed before.
        /// </summary>
        private void PopulateUsersList()
        {
            try
            {
                DataTable dtUsers = (Session["UsersList"] as DataTable);

                DataView dv = dtUsers.DefaultView;
                // The sort expression is built from column positions 2 and 1, giving
                // "[DisplayName],[Value] asc": rows sort by display name, then by value, both
                // ascending. Moving columns in PopulateUsers would change these sort keys without
                // any error. The sorted copy from ToTable then replaces the Session table.
                dv.Sort = "[" + dtUsers.Columns[2].ColumnName + "],[" + dtUsers.Columns[1].ColumnName + "] asc";
                DataTable sortedDt = dtUsers.DefaultView.ToTable();

                Session["UsersList"] = sortedDt;
                grdUsers.DataSource = dtUsers;
                grdUsers.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Handle the deleting of a row in GridView
        /// </summary>
        protected void grdUsers_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dtUsers = (Session["UsersList"] as DataTable);
                // RemoveAt uses the clicked grid row's index as a row index in the Session table,
                // so the entry removed is whichever row sits at that position in Session.
                dtUsers.Rows.RemoveAt(e.RowIndex);

                PopulateUsersList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Disable/Remove "Delete" button if it is the "All filtered users" row in the grid
        /// </summary>
        protected void grdUsers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Cell 1 is read as the display-name column. If the grid's column order
                    // changes, this test no longer finds the "All users" row, and that row becomes
                    // deletable.
                    if (e.Row.Cells[1].Text.Trim() == "All users")
                    {
                        ImageButton btnDelete = (ImageButton)e.Row.FindControl("btnUsersDelete");
                        if (btnDelete != null)
                        {
                            btnDelete.Visible = false;
                        }
                    }
                    else
                    {
                        ImageButton btnDelete = (ImageButton)e.Row.FindControl("btnUsersDelete");
                        if (btnDelete != null)
                        {
                            // Swaps the icon on hover and shows the unsaved note on the client
                            // before the delete postback runs.
                            btnDelete.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                            btnDelete.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                            btnDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";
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
        /// Visibiliy of controls depends on what user type it selected
        /// </summary>
        protected void cboUserTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Shows only the input that fits the chosen entry type and blanks it, so text
                // typed for one type is not carried into another. The range branch blanks both of
                // its end boxes.
                if (cboUserTypes.SelectedValue == "user")
                {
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
        /// Add item into Users gridview and validate input
        /// </summary>
        protected void btnUsersAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Builds one row from the input for the selected type. The row is appended to the
                // Session users table only when every check for that type passes. A failed check
                // only sets lblUsersError and leaves the list as it was.
                bool addToList = false;
                DataTable dtUsers = (Session["UsersList"] as DataTable);
                DataRow row = dtUsers.NewRow();

                if (dtUsers != null)
                {
                    if (cboUserTypes.SelectedValue == "user")
                    {
                        // The duplicate check comes first. Only text not already in the list goes
                        // on to the empty and reserved-name checks.
                        if (!ValidatorMethods.IsValueInList(dtUsers, cboUsersUser.Text))
                        {
                            // Blank text and the reserved "All users" display name, compared after
                            // trimming and without regard to case, are refused. The trimmed text
                            // becomes both Value and DisplayName.
                            if ((cboUsersUser.Text.Trim() != string.Empty) && (cboUsersUser.Text.Trim().ToLower() != "All users".ToLower()))
                            {
                                row["Icon"] = "images/singleuser16.gif";
                                row["ItemType"] = "user";
                                row["Value"] = cboUsersUser.Text.Trim();
                                row["DisplayName"] = cboUsersUser.Text.Trim();
                                row["Delete"] = "images/remove16.gif";
                                addToList = true;
                            }
                            else
                            {
                                addToList = false;
                                lblUsersError.Text = "Invalid User!";
                            }
                        }
                        else
                        {
                            addToList = false;
                            lblUsersError.Text = "User already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "group")
                    {
                        if (!ValidatorMethods.IsValueInList(dtUsers, cboUsersGroup.Text))
                        {
                            // Same rules as the user branch, for group names from cboUsersGroup;
                            // only the icon and item type differ.
                            if ((cboUsersGroup.Text.Trim() != string.Empty) && (cboUsersGroup.Text.Trim().ToLower() != "All users".ToLower()))
                            {
                                row["Icon"] = "images/multiuser16.gif";
                                row["ItemType"] = "group";
                                row["Value"] = cboUsersGroup.Text.Trim();
                                row["DisplayName"] = cboUsersGroup.Text.Trim();
                                row["Delete"] = "images/remove16.gif";
                                addToList = true;
                            }
                            else
                            {
                                addToList = false;
                                lblUsersError.Text = "Invalid Group!";
                            }
                        }
                        else
                        {
                            addToList = false;
                            lblUsersError.Text = "Group already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "ip")
                    {
                        if (!ValidatorMethods.IsValueInList(dtUsers, txtUsersIP.Text))
                        {
                            // IPValid decides what counts as an address. The trimmed text is
                            // stored unchanged as both Value and DisplayName.
                            if (ValidatorMethods.IPValid(txtUsersIP.Text.Trim()))
                            {
                                row["Icon"] = "images/singleip16.gif";
                                row["ItemType"] = "ip";
                                row["Value"] = txtUsersIP.Text.Trim();
                                row["DisplayName"] = txtUsersIP.Text.Trim();
                                row["Delete"] = "images/remove16.gif";
                                addToList = true;
                            }
                            else
                            {
                                addToList = false;
                                lblUsersError.Text = "Invalid IP Address!";
                            }
                        }
                        else
                        {
                            addToList = false;
                            lblUsersError.Text = "IP already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "iprange")
                    {
                        // A range needs both ends to pass IPValid. This path has no duplicate
                        // check, and the two ends are taken in the order typed.
                        if ((ValidatorMethods.IPValid(txtUsersIPFrom.Text.Trim()) && ValidatorMethods.IPValid(txtUsersIPTo.Text.Trim())))
                        {
                            row["Icon"] = "images/multiip16.gif";
                            row["ItemType"] = "iprange";
                            // The value joins the two trimmed ends with " - ", so ends <from> and
                            // <to> are stored as "<from> - <to>". PopulateUsers shows that text
                            // unchanged when the policy is reloaded.
                            row["Value"] = txtUsersIPFrom.Text.Trim() + " - " + txtUsersIPTo.Text.Trim();
                            row["DisplayName"] = txtUsersIPFrom.Text.Trim() + " - " + txtUsersIPTo.Text.Trim();
                            row["Delete"] = "images/remove16.gif";
                            addToList = true;
                        }
                        else
                        {
                            addToList = false;
                            lblUsersError.Text = "Invalid IP Address Range!";
                        }
                    }

                    // On success the row is added, the list is re-sorted and rebound, the unsaved
                    // note is queued, and every user input box is blanked, including the boxes for
                    // the other types.
                    if (addToList)
                    {
                        dtUsers.Rows.Add(row);
                        PopulateUsersList();
                        ShowAttentionNote("This page has unsaved settings");
                        cboUsersUser.Text = string.Empty;
                        cboUsersGroup.Text = string.Empty;
                        txtUsersIP.Text = string.Empty;
                        txtUsersIPFrom.Text = string.Empty;
                        txtUsersIPTo.Text = string.Empty;

                        // clear the error label
                        lblUsersError.Text = string.Empty;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Search AD Functions
        /// <summary>
        /// Get users list from AD for given transcript
        /// </summary>
        protected void cboUsersUser_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                // Fills the combo on demand. Each string in the ADUserList built from the trimmed
                // typed text becomes one item. The typed text is logged before the lookup, so
                // failed lookups can be traced to their input.
                DebugHelper.LogInfo("AD Users requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");

                RadComboBox combo = (RadComboBox)o;
                ADUserList _UserList = new ADUserList(e.Text.Trim());

                foreach (string userNamesString in _UserList.UserList)
                {
                    RadComboBoxItem item = new RadComboBoxItem(userNamesString);
                    combo.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Get group list from AD for given transcript
        /// </summary>
        protected void cboUsersGroup_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                // Same on-demand pattern as the user lookup, using ADGroupList for group names.
                DebugHelper.LogInfo("AD Group requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");

                RadComboBox combo = (RadComboBox)o;
                ADGroupList _GroupList = new ADGroupList(e.Text.Trim());

                foreach (string groupNamesString in _GroupList.GroupList)
                {
                    RadComboBoxItem item = new RadComboBoxItem(groupNamesString);
                    combo.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Get email address list from AD for given transcript
        /// </summary>
        protected void cboNotificationsEmail_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                // Same on-demand pattern, using ADEmailList to fill the notification address
                // combo.
                DebugHelper.LogInfo("AD Email requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");

                RadComboBox combo = (RadComboBox)o;
                ADEmailList _EmailList = new ADEmailList(e.Text.Trim());

                foreach (string emailAddressString in _EmailList.EmailList)
                {
                    RadComboBoxItem item = new RadComboBoxItem(emailAddressString);
                    combo.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Notifications Code
        /// <summary>
        /// Add item into Notification gridview and validate input
        /// </summary>
        protected void btnNotificationsAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Follows the users add pattern. An address is appended to the Session
                // NotificationsList only if it is not already in the list and passes EmailValid.
                // Otherwise lblNotificationsError says which check failed and the list is
                // unchanged.
                bool addToList = false;
                DataTable dtNotifications = (Session["NotificationsList"] as DataTable);
                DataRow row = dtNotifications.NewRow();

                if (dtNotifications != null)
                {
                    if (!ValidatorMethods.IsValueInList(dtNotifications, cboNotificationsEmail.Text))
                    {
                        if (ValidatorMethods.EmailValid(cboNotificationsEmail.Text.Trim()))
                        {
                            // Notification rows have no DisplayName column. Value is the only
                            // field SaveConfiguration writes for them.
                            row["Icon"] = "images/emailaddress.gif";
                            row["ItemType"] = "email";
                            row["Value"] = cboNotificationsEmail.Text.Trim();
                            row["Delete"] = "images/remove16.gif";
                            addToList = true;
                        }
                        else
                        {
                            addToList = false;
                            lblNotificationsError.Text = "Invalid Email Address!";
                        }
                    }
                    else
                    {
                        addToList = false;
                        lblNotificationsError.Text = "Email Address already in list!";
                    }
                }

                if (addToList)
                {
                    dtNotifications.Rows.Add(row);
                    PopulateNotificationsList();
                    ShowAttentionNote("This page has unsaved settings");
                    cboNotificationsEmail.Text = string.Empty;
                    // clear the label
                    lblNotificationsError.Text = string.Empty;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Rebuilds the Session NotificationsList. With a helper (an existing policy) it loads that
        /// policy's addresses. With a null helper (a new rule) it fills the two default messages
        /// and copies the address list from nHelper, if one is given. LoadConfiguration passes
        /// exactly one of helper and nHelper.
        /// </summary>
        private void PopulateNotifications(PolicyHelper helper, string policyID, NotificationHelper nHelper)
        {
            try
            {
                Session["NotificationsList"] = null;

                DataTable dtNotifications = new DataTable("table");
                DataColumn col = new DataColumn("Icon", typeof(string));
                dtNotifications.Columns.Add(col);
                col = new DataColumn("Value", typeof(string));
                dtNotifications.Columns.Add(col);
                col = new DataColumn("ItemType", typeof(string));
                dtNotifications.Columns.Add(col);
                col = new DataColumn("Delete", typeof(string));
                dtNotifications.Columns.Add(col);

                if (helper != null)
                {
                    helper.TableName = "tb_DownloadControlPoliciesNotifications";
                    // Each returned row contributes only its email_address; the icon, type and
                    // delete image are the same fixed values for every row.
                    DataTable NotificationList = helper.GetPolicyNotifications(policyID);

                    for (int i = 0; i < NotificationList.Rows.Count; i++)
                    {
                        string value = NotificationList.Rows[i]["email_address"].ToString();

                        DataRow row = dtNotifications.NewRow();
                        row["Icon"] = "images/emailaddress.gif";
                        row["ItemType"] = "email";
                        row["Value"] = value;
                        row["Delete"] = "images/remove16.gif";

                        dtNotifications.Rows.Add(row);
                    }

                    // Depends on PopulateGeneral having already set chkNotifyAdmins from the
                    // database, which LoadConfiguration ensures by calling it first. When the box
                    // is unchecked, the add button keeps whatever state the markup gave it.
                    if (chkNotifyAdmins.Checked)
                    {
                        btnNotificationsAdd.Enabled = true;
                        btnNotificationsAdd.CssClass = "button";
                    }
                }
                else
                {
                    // Set Default Notifications
                    txtAdminNotificationMessage.Text = "LANDETRO WebMonitor has blocked access to download content that breaches a download control policy.";
                    txtUserNotificationMessage.Text = "Your download has been blocked. The content breaches a LANDETRO WebMonitor download control policy.";

                    // Without nHelper the new rule starts with no addresses. LoadConfiguration
                    // always supplies one on the new-rule path.
                    if (nHelper != null)
                    {
                        List<string> list = nHelper.GetEmailAddresses();
                        for (int i = 0; i < list.Count; i++)
                        {
                            string value = list[i];

                            DataRow row = dtNotifications.NewRow();
                            row["Icon"] = "images/emailaddress.gif";
                            row["ItemType"] = "email";
                            row["Value"] = value;
                            row["Delete"] = "images/remove16.gif";

                            dtNotifications.Rows.Add(row);
                        }
                    }
                }

                Session["NotificationsList"] = dtNotifications;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sorts the Session notifications by column 1, which is Value, so addresses sort
        /// alphabetically. The sorted copy then replaces the Session table, and the grid is bound.
        /// </summary>
        private void PopulateNotificationsList()
        {
            try
            {
                DataTable dtNotifications = (Session["NotificationsList"] as DataTable);

                dtNotifications.DefaultView.Sort = "[" + dtNotifications.Columns[1].ColumnName + "] asc";
                DataTable sortedDt = dtNotifications.DefaultView.ToTable();

                Session["NotificationsList"] = sortedDt;
                grdNotifications.DataSource = dtNotifications;
                grdNotifications.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Handle the deleting of a row in GridView
        /// </summary>
        protected void grdNotifications_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dtNotifications = (Session["NotificationsList"] as DataTable);
                // As with the users grid, the clicked row's index is used directly as a row index
                // in the Session table.
                dtNotifications.Rows.RemoveAt(e.RowIndex);

                PopulateNotificationsList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Gives each data row's delete button the hover image swap and the client unsaved note.
        /// Unlike the users grid, no row here is protected from deletion.
        /// </summary>
        protected void grdNotifications_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton btnDelete = (ImageButton)e.Row.FindControl("btnNotificationsDelete");
                    btnDelete.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                    btnDelete.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                    btnDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Advanced Code
        /// <summary>
        /// Builds the Session DownloadControlRuleFileTypes list from Session DefaultFileTypes,
        /// which LoadFileTypes must fill first. For an existing policy it keeps only the types that
        /// have a row in the policy's file type table, with their stored actions. For a new rule
        /// every listed type is added with Allow. Type "0" is handled separately and appended at
        /// the end.
        /// </summary>
        private void PopulateFileTypesArray(PolicyHelper helper, string policyID)
        {
            try
            {
                // Default filetypes
                ArrayList _FileTypes = (ArrayList)Session["DefaultFileTypes"];
                // Rule FTypes: either list (only) from DB or full list with defult action
                ArrayList _FTypes = new ArrayList();

                DataTable FileTypeList = null;
                if (helper != null)
                {
                    helper.TableName = "tb_DownloadControlPoliciesFileTypes";
                    FileTypeList = helper.GetPolicyFileTypeInfo(policyID, false);
                }

                DownloadControlRuleFileType _RuleFType;
                foreach (FileType _FType in _FileTypes)
                {
                    // IDs "0" and "27" to "31" are skipped in this pass. "0" is added separately
                    // below. The others never enter the rule's list, so they are neither shown in
                    // the grid nor saved for this policy.
                    if ((_FType.File_Type != "0") && (_FType.File_Type != "27") && (_FType.File_Type != "28")
                        && (_FType.File_Type != "29") && (_FType.File_Type != "30") && (_FType.File_Type != "31"))
                    {
                        if (helper != null)
                        {
                            // FindRuleFileType gives null when the policy's table has no row for
                            // this ID. Such a type is left out, as it is not in the policy.
                            _RuleFType = FindRuleFileType(FileTypeList, _FType.File_Type);
                            // Add element to list
                            if (_RuleFType != null)
                                _FTypes.Add(_RuleFType);
                        }
                        else
                        {
                            // New rule: every remaining known type starts as Allow, so the first
                            // save writes a row for each of them.
                            _RuleFType = new DownloadControlRuleFileType();
                            _RuleFType.FileTypeID = _FType.File_Type;
                            _RuleFType.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                            _FTypes.Add(_RuleFType);
                        }
                    }
                }

                DownloadControlRuleFileType _RuleFileCustomType;
                if (helper != null)
                {
                    // For an existing policy, "0" is included only if the policy has a row for it.
                    // For a new rule it is always added with Allow. The grid draws it as the last,
                    // shaded row.
                    _RuleFileCustomType = FindRuleFileType(FileTypeList, "0");
                    if (_RuleFileCustomType != null)
                        _FTypes.Add(_RuleFileCustomType);
                }
                else
                {
                    _RuleFileCustomType = new DownloadControlRuleFileType();
                    _RuleFileCustomType.FileTypeID = "0";
                    _RuleFileCustomType.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                    _FTypes.Add(_RuleFileCustomType);
                }

                // If DefaultFileTypes is null, the foreach throws before this line, the exception
                // is logged, and this Session entry keeps whatever value it held before.
                Session["DownloadControlRuleFileTypes"] = _FTypes;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Builds the Session DownloadControlRuleContentTypes list from the policy's content type
        /// rows, each with its stored action, content type and description. A new rule (null
        /// helper) gets an empty list. Content types are the only grid entries the user can add or
        /// remove.
        /// </summary>
        private void PopulateContentTypesArray(PolicyHelper helper, string policyID)
        {
            try
            {
                // Rule CTypes: only list from DB
                ArrayList _CTypes = new ArrayList();

                DataTable ContentTypeList = null;
                if (helper != null)
                {
                    helper.TableName = "tb_DownloadControlPoliciesContentTypes";
                    ContentTypeList = helper.GetPolicyContentTypeInfo(policyID, false);
                }

                if (helper != null)
                {
                    for (int i = 0; i < ContentTypeList.Rows.Count; i++)
                    {
                        DownloadControlRuleContentType _RuleCType = new DownloadControlRuleContentType();
                        // The stored action is an int cast straight to the enum, so the database
                        // numbering must match ContentTypeAction. contenttype and description are
                        // cast as strings, and a DBNull in either throws, ending the load before
                        // the Session entry is set.
                        _RuleCType.Action = (DownloadControlRuleContentType.ContentTypeAction)Convert.ToInt32(ContentTypeList.Rows[i]["action"]);
                        _RuleCType.ContentType = (string)ContentTypeList.Rows[i]["contenttype"];
                        _RuleCType.Description = (string)ContentTypeList.Rows[i]["description"];

                        _CTypes.Add(_RuleCType);
                    }
                }
                Session["DownloadControlRuleContentTypes"] = _CTypes;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Gives every file type and content type in the rule the same action, then rebuilds the
        /// grid and queues the unsaved note. One action string sets both enums: "allow", "block" or
        /// "quarantine". Any other string leaves both at Allow.
        /// </summary>
        private void SetAll(string action)
        {
            DownloadControlRuleFileType.FileTypeAction _FileTypeAction = DownloadControlRuleFileType.FileTypeAction.Allow;
            DownloadControlRuleContentType.ContentTypeAction _ContentTypeAction = DownloadControlRuleContentType.ContentTypeAction.Allow;

            switch (action)
            {
                case "allow":
                    _FileTypeAction = DownloadControlRuleFileType.FileTypeAction.Allow;
                    _ContentTypeAction = DownloadControlRuleContentType.ContentTypeAction.Allow;
                    break;
                case "block":
                    _FileTypeAction = DownloadControlRuleFileType.FileTypeAction.Block;
                    _ContentTypeAction = DownloadControlRuleContentType.ContentTypeAction.Block;
                    break;
                case "quarantine":
                    _FileTypeAction = DownloadControlRuleFileType.FileTypeAction.Quarantine;
                    _ContentTypeAction = DownloadControlRuleContentType.ContentTypeAction.Quarantine;
                    break;
            }

            // change for all FileTypes
            ArrayList _FTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];
            // This includes type "0", so the shaded last row also follows the bulk choice. SetAll
            // has no try/catch, so a missing Session list throws to the click handler that called
            // it.
            foreach (DownloadControlRuleFileType _FType in _FTypes)
            {
                _FType.Action = _FileTypeAction;
            }

            // change for all ContentTypes
            ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];
            foreach (DownloadControlRuleContentType _CType in _CTypes)
            {
                _CType.Action = _ContentTypeAction;
            }

            PopulateDownloadControlGrid();
            RadAjaxManager.ResponseScripts.Add("DisplayAB('This page has unsaved settings');");
        }

        /// <summary>
        /// Builds a fresh DataTable from the two Session rule lists and rebinds
        /// RadGridDownloadControl. Rows come in three runs: file types other than "0" (Type "1"),
        /// then content types (Type "2"), then type "0" (Type "0"). The Type column drives the
        /// shading and remove button in ItemDataBound and the list choice in ItemCommand.
        /// </summary>
        private void PopulateDownloadControlGrid()
        {
            try
            {
                DataTable dt = new DataTable("FileTypes");
                DataColumn col = new DataColumn("AllowIcon", typeof(string));
                dt.Columns.Add(col);
                col = new DataColumn("QuarIcon", typeof(string));
                dt.Columns.Add(col);
                col = new DataColumn("BlockIcon", typeof(string));
                dt.Columns.Add(col);
                col = new DataColumn("FileType", typeof(string));
                dt.Columns.Add(col);
                col = new DataColumn("FileTypeName", typeof(string));
                dt.Columns.Add(col);
                col = new DataColumn("Type", typeof(string));
                dt.Columns.Add(col);

                ArrayList _FTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];
                foreach (DownloadControlRuleFileType _FType in _FTypes)
                {
                    if (_FType.FileTypeID != "0")
                    {
                        DataRow row = dt.NewRow();
                        string allowImg = string.Empty;
                        string quarImg = string.Empty;
                        string blockImg = string.Empty;

                        // Only Allow, Block and Quarantine pick images. Any other action, such as
                        // Warn, leaves all three icon columns empty for that row.
                        switch (_FType.Action)
                        {
                            case DownloadControlRuleFileType.FileTypeAction.Allow:
                                allowImg = "images/actionallow16.gif";
                                quarImg = "images/actionblock16off.gif";
                                blockImg = "images/actionquarantine16off.gif";
                                break;
                            case DownloadControlRuleFileType.FileTypeAction.Block:
                                allowImg = "images/actionallow16off.gif";
                                quarImg = "images/actionblock16.gif";
                                blockImg = "images/actionquarantine16off.gif";
                                break;
                            case DownloadControlRuleFileType.FileTypeAction.Quarantine:
                                allowImg = "images/actionallow16off.gif";
                                quarImg = "images/actionblock16off.gif";
                                blockImg = "images/actionquarantine16.gif";
                                break;
                        }

                        // The local names are crossed with their images, and these assignments
                        // cross them back. BlockIcon always receives an actionblock image and
                        // QuarIcon an actionquarantine image. For the three handled actions,
                        // exactly one of the three columns holds the lit image without "off".
                        row["AllowIcon"] = allowImg;
                        row["BlockIcon"] = quarImg;
                        row["QuarIcon"] = blockImg;
                        row["FileType"] = _FType.FileTypeID;
                        if (_FType.FileTypeID == "0")
                        {
                            row["Type"] = "0";
                        }
                        else
                        {
                            row["Type"] = "1";
                        }

                        // GetFileType returns a newly created FileType when the ID is not in
                        // DefaultFileTypes, so the row still appears, showing that new object's
                        // Name.
                        FileType fileType = GetFileType(_FType.FileTypeID);
                        row["FileTypeName"] = fileType.Name;

                        dt.Rows.Add(row);
                    }
                }

                ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];
                foreach (DownloadControlRuleContentType _CType in _CTypes)
                {
                    DataRow row = dt.NewRow();
                    string allowImg = string.Empty;
                    string quarImg = string.Empty;
                    string blockImg = string.Empty;

                    switch (_CType.Action)
                    {
                        case DownloadControlRuleContentType.ContentTypeAction.Allow:
                            allowImg = "images/actionallow16.gif";
                            quarImg = "images/actionblock16off.gif";
                            blockImg = "images/actionquarantine16off.gif";
                            break;
                        case DownloadControlRuleContentType.ContentTypeAction.Block:
                            allowImg = "images/actionallow16off.gif";
                            quarImg = "images/actionblock16.gif";
                            blockImg = "images/actionquarantine16off.gif";
                            break;
                        case DownloadControlRuleContentType.ContentTypeAction.Quarantine:
                            allowImg = "images/actionallow16off.gif";
                            quarImg = "images/actionblock16off.gif";
                            blockImg = "images/actionquarantine16.gif";
                            break;
                    }

                    row["AllowIcon"] = allowImg;
                    row["BlockIcon"] = quarImg;
                    row["QuarIcon"] = blockImg;
                    // Content type text is HTML-encoded in both shown columns. ItemCommand and
                    // DeleteCommand therefore decode the FileType cell before comparing it with
                    // the raw text held in Session.
                    row["FileType"] = HttpUtility.HtmlEncode(_CType.ContentType);
                    // Type "2" marks a content type row, which keeps its remove button and is
                    // looked up in the content type list when clicked.
                    row["Type"] = "2";
                    row["FileTypeName"] = "Content-type: " + HttpUtility.HtmlEncode(_CType.ContentType);

                    dt.Rows.Add(row);
                }

                // This second pass over the same list adds type "0" after the content types, which
                // puts it on the last row of the grid.
                foreach (DownloadControlRuleFileType _FType in _FTypes)
                {
                    if (_FType.FileTypeID == "0")
                    {
                        DataRow row = dt.NewRow();
                        string allowImg = string.Empty;
                        string quarImg = string.Empty;
                        string blockImg = string.Empty;

                        switch (_FType.Action)
                        {
                            case DownloadControlRuleFileType.FileTypeAction.Allow:
                                allowImg = "images/actionallow16.gif";
                                quarImg = "images/actionblock16off.gif";
                                blockImg = "images/actionquarantine16off.gif";
                                break;
                            case DownloadControlRuleFileType.FileTypeAction.Block:
                                allowImg = "images/actionallow16off.gif";
                                quarImg = "images/actionblock16.gif";
                                blockImg = "images/actionquarantine16off.gif";
                                break;
                            case DownloadControlRuleFileType.FileTypeAction.Quarantine:
                                allowImg = "images/actionallow16off.gif";
                                quarImg = "images/actionblock16off.gif";
                                blockImg = "images/actionquarantine16.gif";
                                break;
                        }

                        row["AllowIcon"] = allowImg;
                        row["BlockIcon"] = quarImg;
                        row["QuarIcon"] = blockImg;
                        row["FileType"] = _FType.FileTypeID;
                        row["Type"] = "0";
                        FileType fileType = GetFileType(_FType.FileTypeID);
                        row["FileTypeName"] = fileType.Name;

                        dt.Rows.Add(row);
                    }
                }

                // Every change to either Session list ends here, so the grid is rebuilt from
                // Session rather than edited row by row, except for the icon updates in
                // ItemCommand.
                RadGridDownloadControl.DataSource = dt;
                RadGridDownloadControl.Rebind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Handles the per-row action buttons and any other row command. "Allow", "BlockQuarantine"
        /// and "BlockDelete" set the matching entry's action in Session and relight that row's
        /// three icons in place, without rebuilding the grid. Any other command fills the action
        /// popup for the row instead. The handler expects a data item; for other items the cast
        /// yields null, the indexer throws, and the exception is logged.
        /// </summary>
        protected void RadGridDownloadControl_ItemCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                string cmdName = e.CommandName;
                GridDataItem item = e.Item as GridDataItem;
                TableCell cellFType = item["FileType"];
                TableCell cellType = item["Type"];
                // The cell text is decoded because PopulateDownloadControlGrid encoded content
                // types. File type IDs decode to themselves.
                string sFType = HttpUtility.HtmlDecode(cellFType.Text);

                if (cmdName.Equals("Allow"))
                {
                    // update FileType list in Session
                    ArrayList _FTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];
                    // Both lists are searched with the same trimmed, case-insensitive key, and the
                    // first match in each is changed. A content type whose text equals a file type
                    // ID would change both entries.
                    foreach (DownloadControlRuleFileType _FType in _FTypes)
                    {
                        if (sFType.Trim().ToLower() == _FType.FileTypeID.Trim().ToLower())
                        {
                            _FType.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                            break;
                        }
                    }

                    // update CType list in Session
                    ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];
                    foreach (DownloadControlRuleContentType _CType in _CTypes)
                    {
                        if (sFType.Trim().ToLower() == _CType.ContentType.Trim().ToLower())
                        {
                            _CType.Action = DownloadControlRuleContentType.ContentTypeAction.Allow;
                            break;
                        }
                    }

                    // Icons are reached by cell position: cell 2 holds the allow button, cell 3
                    // the quarantine button and cell 4 the block button, each as the cell's first
                    // control. These positions must follow the column order in the grid's markup.
                    ImageButton btn;
                    // update image in datagrid
                    btn = (ImageButton)item.Cells[2].Controls[0];
                    btn.ImageUrl = "images/actionallow16.gif";
                    btn = (ImageButton)item.Cells[4].Controls[0];
                    btn.ImageUrl = "images/actionblock16off.gif";
                    btn = (ImageButton)item.Cells[3].Controls[0];
                    btn.ImageUrl = "images/actionquarantine16off.gif";

                    // Tells the client script to drop its loading indicator when this AJAX
                    // response arrives.
                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
                }
                else if (cmdName.Equals("BlockQuarantine"))
                {
                    // update FileType list in Session
                    ArrayList _FTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];
                    // "BlockQuarantine" maps to the Quarantine action, and the "BlockDelete"
                    // branch below maps to Block, matching the "Block and Quarantine" and "Block
                    // and Delete" dropdown labels.
                    foreach (DownloadControlRuleFileType _FType in _FTypes)
                    {
                        if (sFType.Trim().ToLower() == _FType.FileTypeID.Trim().ToLower())
                        {
                            _FType.Action = DownloadControlRuleFileType.FileTypeAction.Quarantine;
                            break;
                        }
                    }

                    // update CType list in Session
                    ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];
                    foreach (DownloadControlRuleContentType _CType in _CTypes)
                    {
                        if (sFType.Trim().ToLower() == _CType.ContentType.Trim().ToLower())
                        {
                            _CType.Action = DownloadControlRuleContentType.ContentTypeAction.Quarantine;
                            break;
                        }
                    }

                    ImageButton btn;
                    // update image in datagrid
                    btn = (ImageButton)item.Cells[2].Controls[0];
                    btn.ImageUrl = "images/actionallow16off.gif";
                    btn = (ImageButton)item.Cells[4].Controls[0];
                    btn.ImageUrl = "images/actionblock16off.gif";
                    btn = (ImageButton)item.Cells[3].Controls[0];
                    btn.ImageUrl = "images/actionquarantine16.gif";

                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
                }
                else if (cmdName.Equals("BlockDelete"))
                {
                    // update FileType list in Session
                    ArrayList _FTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];
                    // "BlockDelete" sets the Block action; its icon update below lights cell 4,
                    // the block button.
                    foreach (DownloadControlRuleFileType _FType in _FTypes)
                    {
                        if (sFType.Trim().ToLower() == _FType.FileTypeID.Trim().ToLower())
                        {
                            _FType.Action = DownloadControlRuleFileType.FileTypeAction.Block;
                            break;
                        }
                    }

                    // update CType list in Session
                    ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];
                    foreach (DownloadControlRuleContentType _CType in _CTypes)
                    {
                        if (sFType.Trim().ToLower() == _CType.ContentType.Trim().ToLower())
                        {
                            _CType.Action = DownloadControlRuleContentType.ContentTypeAction.Block;
                            break;
                        }
                    }

                    ImageButton btn;
                    // update image in datagrid
                    btn = (ImageButton)item.Cells[2].Controls[0];
                    btn.ImageUrl = "images/actionallow16off.gif";
                    btn = (ImageButton)item.Cells[4].Controls[0];
                    btn.ImageUrl = "images/actionblock16.gif";
                    btn = (ImageButton)item.Cells[3].Controls[0];
                    btn.ImageUrl = "images/actionquarantine16off.gif";

                    RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
                }
                else
                {
                    // Rows of Type "0" and "1" are file types, and their popup data comes from
                    // DefaultFileTypes. Type "2" rows are content types, and their data comes from
                    // the Session content type list. Both paths record the row in txtType and
                    // txtFileTypeID for btnPFTypeAdd_Click.
                    if ((cellType.Text.Trim().ToLower() == "0") || (cellType.Text.Trim().ToLower() == "1"))
                    {
                        ArrayList _FTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];
                        foreach (DownloadControlRuleFileType _FType in _FTypes)
                        {
                            if (sFType.Trim().ToLower() == _FType.FileTypeID.Trim().ToLower())
                            {
                                FileType file = GetFileType(sFType.Trim().ToLower());
                                // Content_Type holds several types separated by single spaces, and
                                // each piece is shown on its own line. For example, "a b" becomes
                                // "a<br />b<br />".
                                string[] contentTypeArr = file.Content_Type.Split(' ');
                                txtType.Value = "1";
                                txtFileTypeID.Value = file.File_Type;
                                lblFTypeContentType.Text = "";
                                foreach (string s in contentTypeArr)
                                {
                                    lblFTypeContentType.Text += s + "<br />";
                                }
                                lblPFTypeFileTypeName.Text = file.Name;
                                lblPFTypeDescription.Text = file.Description;
                                // If the quarantine item is missing, the block item is removed and
                                // both are added back, which restores the order Allow, Block and
                                // Quarantine, Block and Delete set in Page_Load.
                                if (cboFileTypeAction.Items.FindByValue("quarantine") == null)
                                {
                                    cboFileTypeAction.Items.Remove(cboFileTypeAction.Items.FindByValue("block"));
                                    ListItem listItem = new ListItem("Block and Quarantine", "quarantine");
                                    cboFileTypeAction.Items.Add(listItem);
                                    listItem = new ListItem("Block and Delete", "block");
                                    cboFileTypeAction.Items.Add(listItem);
                                }
                                // Selects the dropdown value that matches the stored action. An
                                // action outside the four cases leaves the previous selection in
                                // place.
                                switch (_FType.Action)
                                {
                                    case DownloadControlRuleFileType.FileTypeAction.Allow:
                                        cboFileTypeAction.SelectedValue = "allow";
                                        break;
                                    case DownloadControlRuleFileType.FileTypeAction.Warn:
                                        cboFileTypeAction.SelectedValue = "warn";
                                        break;
                                    case DownloadControlRuleFileType.FileTypeAction.Block:
                                        cboFileTypeAction.SelectedValue = "block";
                                        break;
                                    case DownloadControlRuleFileType.FileTypeAction.Quarantine:
                                        cboFileTypeAction.SelectedValue = "quarantine";
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];
                        foreach (DownloadControlRuleContentType _CType in _CTypes)
                        {
                            if (sFType.Trim().ToLower() == _CType.ContentType.Trim().ToLower())
                            {
                                // For a content type the hidden fields get "2" and the raw,
                                // unencoded content type text. btnPFTypeAdd_Click compares that
                                // text without regard to case.
                                txtType.Value = "2";
                                txtFileTypeID.Value = _CType.ContentType;
                                lblFTypeContentType.Text = HttpUtility.HtmlEncode(_CType.ContentType);
                                lblPFTypeFileTypeName.Text = HttpUtility.HtmlEncode(_CType.ContentType);
                                lblPFTypeDescription.Text = HttpUtility.HtmlEncode(_CType.Description);

                                switch (_CType.Action)
                                {
                                    case DownloadControlRuleContentType.ContentTypeAction.Allow:
                                        cboFileTypeAction.SelectedValue = "allow";
                                        break;
                                    case DownloadControlRuleContentType.ContentTypeAction.Warn:
                                        cboFileTypeAction.SelectedValue = "warn";
                                        break;
                                    case DownloadControlRuleContentType.ContentTypeAction.Block:
                                        cboFileTypeAction.SelectedValue = "block";
                                        break;
                                    case DownloadControlRuleContentType.ContentTypeAction.Quarantine:
                                        cboFileTypeAction.SelectedValue = "quarantine";
                                        break;
                                    default:
                                        break;
                                }
                                break;
                            }
                        }
                    }

                    // Brings the popup's large icon in line with the selection just made, for both
                    // file and content type rows.
                    SetFileTypeActionImage();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        
        /// <summary>
        /// Runs for grid item events and gives any item that has an imgRemove button its hover
        /// image swap, tooltip and client unsaved note. Items without that button are skipped.
        /// </summary>
        protected void RadGridDownloadControl_ItemEvent(object sender, GridItemEventArgs e)
        {
            try
            {
                ImageButton btn = (ImageButton)e.Item.FindControl("imgRemove");
                if (btn != null)
                {
                    btn.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/removelight16.gif';");
                    btn.Attributes.Add("OnMouseOut", "this.src='images/remove16.gif';");
                    btn.ToolTip = "Remove From List";
                    btn.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Styles each data row after binding, based on its Type cell. Type "0" gets a light blue
        /// background. File type rows (Type "0" or "1") lose their remove button, so only content
        /// types can be removed from the grid.
        /// </summary>
        protected void RadGridDownloadControl_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridDataItem)
                {
                    GridDataItem item = e.Item as GridDataItem;
                    TableCell cellType = item["Type"];

                    if (cellType.Text.Trim().ToLower() == "0")
                    {
                        item.BackColor = ColorTranslator.FromHtml("#DFE9F5");
                    }

                    if ((cellType.Text.Trim().ToLower() == "0") || (cellType.Text.Trim().ToLower() == "1"))
                    {
                        ImageButton btn = (ImageButton)item.FindControl("imgRemove");
                        if (btn != null)
                        {
                            btn.Visible = false;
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
        /// Removes from Session the first content type whose text equals the clicked row's decoded
        /// FileType cell, then rebuilds the grid. Only the content type list is searched, so this
        /// command cannot remove a file type. A row with no match only causes a rebuild.
        /// </summary>
        protected void RadGridDownloadControl_DeleteCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                if (e.Item is GridDataItem)
                {
                    GridDataItem item = e.Item as GridDataItem;
                    TableCell cellFType = item["FileType"];

                    ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];
                    foreach (DownloadControlRuleContentType _CType in _CTypes)
                    {
                        if (HttpUtility.HtmlDecode(cellFType.Text).Trim().ToLower() == _CType.ContentType.Trim().ToLower())
                        {
                            // Removing an item while enumerating works here only because the loop
                            // breaks at once. Continuing would make the ArrayList enumerator throw
                            // on its next step.
                            _CTypes.Remove(_CType);
                            break;
                        }
                    }
                }

                PopulateDownloadControlGrid();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Filetype array functions
        /// <summary>
        /// Reads every known file type through the helper and stores them in Session as
        /// DefaultFileTypes. PopulateFileTypesArray, PopulateDownloadControlGrid, GetFileType and
        /// ItemCommand all read that list. LoadConfiguration calls this before any Populate method
        /// changes the helper's TableName.
        /// </summary>
        private void LoadFileTypes(PolicyHelper helper)
        {
            try
            {
                ArrayList _FTypes = new ArrayList();
                DataTable dt = helper.GetFileTypes();
                foreach (DataRow r in dt.Rows)
                {
                    FileType _FType = new FileType();
                    // Every column is read through ToString, so a DBNull value becomes an empty
                    // string here instead of throwing.
                    _FType.File_Type = r["filetype_id"].ToString();
                    _FType.Content_Type = r["contenttype"].ToString();
                    _FType.Name = r["name"].ToString();
                    _FType.Description = r["description"].ToString();

                    _FTypes.Add(_FType);
                }
                Session["DefaultFileTypes"] = _FTypes;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Looks up a file type by ID in Session DefaultFileTypes, trimmed and case-insensitive,
        /// and returns the first match. When nothing matches, or the lookup throws, it returns the
        /// newly created FileType instead of null, so callers read its properties without a null
        /// check.
        /// </summary>
        private FileType GetFileType(string p_sFileType)
        {
            FileType _FType = new FileType();

            try
            {
                ArrayList _FTypes = new ArrayList();
                _FTypes = (ArrayList)Session["DefaultFileTypes"];
                foreach (FileType f in _FTypes)
                {
                    if (f.File_Type.Trim().ToLower() == p_sFileType.Trim().ToLower())
                    {
                        _FType = f;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return _FType;
        }

        /// <summary>
        /// Searches a policy's file type rows for the given ID, trimmed and case-insensitive. A
        /// match yields a new rule entry with the row's own ID text and its action cast from int.
        /// The result is null when no row matches or the table is null, so callers add only the
        /// types the policy holds.
        /// </summary>
        private DownloadControlRuleFileType FindRuleFileType(DataTable p_FileTypeList, string p_sFileTypeID)
        {
            DownloadControlRuleFileType _RuleFType = null;

            try
            {
                for (int i = 0; i < p_FileTypeList.Rows.Count; i++)
                {
                    string sFTypeFileID = p_FileTypeList.Rows[i]["filetype_id"].ToString();

                    if (p_sFileTypeID.Trim().ToLower() == sFTypeFileID.Trim().ToLower())
                    {
                        _RuleFType = new DownloadControlRuleFileType();
                        // The int from the action column is cast straight to FileTypeAction, so
                        // the stored numbers must follow that enum's values. SaveConfiguration
                        // writes them back with the reverse cast.
                        _RuleFType.Action = (DownloadControlRuleFileType.FileTypeAction)Convert.ToInt32(p_FileTypeList.Rows[i]["action"]);
                        _RuleFType.FileTypeID = sFTypeFileID;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return _RuleFType;
        }
        #endregion

        #region Showing, hiding and setting messages
        /// <summary>
        /// Queues a DisplayWB call for the client to run when the AJAX response arrives. The
        /// message is escaped first, so quotes or line breaks in it, such as those in an exception
        /// message, cannot end the quoted literal.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + EncodeScriptString(p_sErrorMessage) + "');");
        }

        private static string EncodeScriptString(string p_sValue)
        {
            if (string.IsNullOrEmpty(p_sValue))
                return string.Empty;

            StringBuilder sb = new StringBuilder(p_sValue.Length);
            foreach (char c in p_sValue)
            {
                if (c == '\\' || c == '\'' || c == '"' || c == '<' || c == '>' || c == '&' || c < ' ' || c == '\u2028' || c == '\u2029')
                    sb.AppendFormat("\\u{0:x4}", (int)c);
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The Hide methods queue client calls with no arguments. LoadConfiguration and
        /// SaveConfiguration hide the error note before doing their work, so an old error does not
        /// stay on screen.
        /// </summary>
        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            // Called only at the end of SaveConfiguration, after the native config call has
            // returned.
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + EncodeScriptString(p_sMessage) + "');");
        }

        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        /// <summary>
        /// The add and popup handlers use this to show the unsaved-settings note from the server
        /// side, matching the DisplayAB calls that Page_Load wires to client events.
        /// </summary>
        private void ShowAttentionNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + EncodeScriptString(p_sMessage) + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }
        #endregion

        #region Internal button methods
        /// <summary>
        /// Save webpage. 
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // When CheckForLiveRules reports true, the save is refused with the locked message
                // before any validation runs.
                if (FileHelper.CheckForLiveRules(Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                    return;
                }

                string usernameCheck = string.Empty;
                // Reading RuleID here throws if the session has lost it. The catch below only logs
                // that, and nothing is saved.
                string rulenameCheck = Session["RuleID"].ToString();
                bool usersEmpty = false;

                // Check form
                bool formIsValid = WebFormIsValid(out usersEmpty);

                if (formIsValid && usernameCheck != string.Empty)
                {
                    this.SaveConfiguration();
                }
                else if (!formIsValid)
                {
                    MessageBox.Show("Some required fields are empty!");
                    // When the users list was the problem, WebFormIsValid has already selected the
                    // Users tab, so that choice is kept. Otherwise the first tab is selected.
                    if (!usersEmpty)
                    {
                        tabMain.Tabs[0].Selected = true;
                        RadPageView1.Selected = true;
                    }
                }
                else if (formIsValid && usernameCheck == string.Empty)
                {
                    // Save normally if just renaming a username
                    this.SaveConfiguration();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }


        /// <summary>
        /// Returns to the download control rules list.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Leaves without saving. The Session lists are not cleared; the next first load of
            // this page rebuilds them.
            Response.Redirect("DownloadControlRules.aspx");
        }
        #endregion

        #region Form validation methods
        /// <summary>
        /// This method is called when the Save button is pressed and it checks all the validators on the form.
        /// </summary>
        /// <returns>Returns true if page is valid or false if some validators failed.</returns>
        private bool WebFormIsValid(out bool usersEmpty)
        {
            // Combines the page validators with the rule that the users list must hold at least
            // one entry. usersEmpty tells the caller that the Users tab has already been selected,
            // so the caller does not switch away from it.
            usersEmpty = false;
            bool pageValid = true;

            ClearErrorLabels();

            // Page.IsValid reflects validators such as valrName. It needs validation to have run
            // for this postback, which a clicked button that causes validation provides.
            if (!Page.IsValid)
            {
                pageValid = false;
            }

            // users list must not be empty
            DataTable dtUsers = (Session["UsersList"] as DataTable);
            // An empty users list fails validation, and so does a null session table (users
            // that failed to load, or session loss).
            if ((dtUsers == null) || (dtUsers.Rows.Count == 0))
            {
                lblUsersError.Text = "List cannot be empty!";
                pageValid = false;
                usersEmpty = true;

                // Tab index 2 and RadPageView3 are both selected so that the tab strip and the
                // visible page agree.
                tabMain.Tabs[2].Selected = true;
                RadPageView3.Selected = true;
            }

            return pageValid;
        }

        /// <summary>
        /// Disables all controls on the form except the Cancel button.
        /// </summary>
        private void DisableAllControls()
        {
            // Disables buttons, text boxes, list boxes, radio buttons and check boxes that are
            // direct children of the form, and swaps in disabled CSS classes. Controls nested in
            // panels or page views are not in Form.Controls and keep their state.
            // LoadConfiguration calls this when loading fails.
            try
            {
                foreach (System.Web.UI.Control ctl in this.Form.Controls)
                {
                    if (ctl is Button)
                    {
                        Button b = (Button)ctl;

                        if (b.ID != this.btnCancel.ClientID)
                        {
                            b.Enabled = false;
                            b.CssClass = "button button_disabled";
                        }
                    }
                    if (ctl is TextBox)
                    {
                        TextBox t = (TextBox)ctl;
                        t.Enabled = false;
                        t.CssClass = "editbox editbox_disabled";
                    }

                    if (ctl is ListBox)
                    {
                        ListBox l = (ListBox)ctl;
                        l.Enabled = false;
                        l.CssClass = "editbox editbox_disabled";
                    }

                    if (ctl is RadioButton)
                    {
                        RadioButton r = (RadioButton)ctl;
                        r.Enabled = false;
                        r.CssClass = "radio_button radio_button_disabled";
                    }

                    // RadioButton derives from CheckBox, so a radio button also passes this test
                    // and ends up with the check box classes.
                    if (ctl is CheckBox)
                    {
                        CheckBox c = (CheckBox)ctl;
                        c.Enabled = false;
                        c.CssClass = "checkbox checkbox_disabled";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Clear the error labels on the various tabs
        /// </summary>
        private void ClearErrorLabels()
        {
            // Users Tab
            lblUsersError.Text = string.Empty;
        }
        #endregion

        /// <summary>
        /// Loads everything the page edits into Session and binds the grids, for an existing policy
        /// (non-empty RuleID) or a new one. The order matters: LoadFileTypes before the file type
        /// list and grid, PopulateGeneral before PopulateNotifications, and all Populate methods
        /// before the two List methods that sort and bind. Each Populate method logs its own
        /// failures, so this catch mainly sees errors from Session or helper setup, and then it
        /// shows the error and disables the form.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                // Make sure these are hidden at all times at page load.
                this.HideErrorNote();

                string sPolicyID = Session["RuleID"].ToString();

                // One helper serves every load. It starts on tb_FileTypes for LoadFileTypes, and
                // each later call points it at its own table.
                PolicyHelper _Helper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_FileTypes");

                // Load File Types Info
                LoadFileTypes(_Helper);

                // A blank ID, including one made only of spaces, takes the new-rule branch.
                if (sPolicyID.Trim() != string.Empty)
                {
                    PopulateGeneral(_Helper, sPolicyID);
                    PopulateFileTypesArray(_Helper, sPolicyID);
                    PopulateContentTypesArray(_Helper, sPolicyID);
                    PopulateDownloadControlGrid();
                    PopulateUsers(_Helper, sPolicyID);
                    PopulateNotifications(_Helper, sPolicyID, null);
                }
                else
                {
                    // Read from file types and content types if new rule
                    PopulateFileTypesArray(null, sPolicyID);
                    // For a new rule every Populate call gets a null helper, which selects its
                    // default branch: all file types Allow, no content types, no users, and the
                    // configured notification addresses with the default messages.
                    PopulateContentTypesArray(null, sPolicyID);
                    PopulateDownloadControlGrid();
                    PopulateUsers(null, sPolicyID);

                    // Load Default Notifications
                    NotificationHelper _NHelper = new NotificationHelper(DBHelper.GetConfigurationDBPath(Request), "tb_NotificationEmailList");
                    PopulateNotifications(null, sPolicyID, _NHelper);
                }
                // Called on both paths to sort the two Session tables and bind their grids.
                PopulateUsersList();
                PopulateNotificationsList();
            }
            catch (Exception ex)
            {
                // The exception text is passed through EncodeScriptString by ShowErrorNote, so it
                // can contain quotes or line breaks.
                ShowErrorNote("Error loading configuration! " + ex.Message);
                DisableAllControls();
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes the policy row and its four child lists to the database. It first decides between
        /// insert and update. For each child table it then deletes the policy's existing rows
        /// (update only) and saves the Session list in full. Finally it signals the native config
        /// change. A failure shows the error note, and rows written before the failure stay
        /// written.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                bool retCode = false;
                //Make sure these are hidden at this point in page load.
                this.HideErrorNote();

                string sPolicyID = Session["RuleID"].ToString();
                string sEdit = Session["Edit"].ToString();
                string sPrevPolicyID = Session["PreviousRuleID"].ToString();

                int order = -1;

                PolicyHelper _Helper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_DownloadControlPolicies");

                // Update when editing a known policy (ID set and Edit "true") or when a new-rule
                // page has already saved once (Edit "false" and RuleID no longer equal to
                // PreviousRuleID). Example: a new rule opens with ID "" and Edit "false". The
                // first save inserts under a fresh GUID, and the second save sees RuleID differ
                // from PreviousRuleID and updates that row.
                if (((sPolicyID.Trim() != string.Empty) && sEdit.Equals("true")) || (sEdit.Equals("false") && !sPolicyID.Equals(sPrevPolicyID)))
                {
                    retCode = false;
                }
                else
                {
                    retCode = true;
                    // generate order number (doesn't need to be a parameter in presentation layer)
                    ArrayList ordArr = new ArrayList();
                    DataTable dt = _Helper.GetPolicyList();

                    // The new policy's order is one past the highest existing order below 10000;
                    // orders of 10000 and above are ignored. Example: existing orders 3, 7 and
                    // 10000 give 8.
                    int o = 0;
                    foreach (DataRow row in dt.Rows)
                    {
                        o = Convert.ToInt32(row["order"]);
                        if (o < 10000)
                        {
                            ordArr.Add(o);
                        }
                    }

                    ordArr.Sort();
                    // If no policy has an order below 10000, the new policy is the first one: 1.
                    order = ordArr.Count == 0 ? 1 : Convert.ToInt32(ordArr[ordArr.Count - 1]) + 1;
                }

                if (retCode)
				{
					// The new GUID is kept in Session so that later saves from the same page
					// target the inserted row.
					Session["RuleID"] = System.Guid.NewGuid().ToString();						
					sPolicyID = Session["RuleID"].ToString();

                    // since new policy must be inserted
					_Helper.InsertNewPolicy(sPolicyID, txtName.Text.Trim(), txtDescription.Text.Trim(), true, order, chkNotifyUsers.Checked, chkNotifyAdmins.Checked, txtAdminNotificationMessage.Text.Trim(), txtUserNotificationMessage.Text.Trim(), "");
				}
				else
				{
					_Helper.UpdatePolicy(sPolicyID, txtName.Text.Trim(), txtDescription.Text.Trim(), chkNotifyUsers.Checked, chkNotifyAdmins.Checked, txtAdminNotificationMessage.Text.Trim(), txtUserNotificationMessage.Text.Trim(), "");
				}

                // Save FileTypes
                _Helper.TableName = "tb_DownloadControlPoliciesFileTypes";
				// On update, the policy's existing rows are deleted first and the whole Session
				// list is rewritten. An insert has nothing to delete.
				if (!retCode)
				{
					_Helper.DeletePolicyFileTypes(sPolicyID);
				}
                                
				// Every entry in the Session list, including type "0", is saved with its action
				// converted back to int.
				ArrayList _FTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];
				DataTable dtFTypes = new DataTable();
				DataColumn col;
				col = new DataColumn("filetype_id", typeof(string));
				dtFTypes.Columns.Add(col);
				col = new DataColumn("action", typeof(int));
				dtFTypes.Columns.Add(col);
				foreach (DownloadControlRuleFileType _FType in _FTypes)
				{
					DataRow row = dtFTypes.NewRow();
					row["action"] = (int)_FType.Action;
					row["filetype_id"] = _FType.FileTypeID;
					dtFTypes.Rows.Add(row);
				}
				// The file type table is built with only the two columns the helper receives:
				// filetype_id and action.
				_Helper.SavePolicyFileTypes(sPolicyID, dtFTypes, false);

                // Save ContentTypes
				ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];

				_Helper.TableName = "tb_DownloadControlPoliciesContentTypes";
				if (!retCode)
				{
					_Helper.DeletePolicyContentTypes(sPolicyID);
				}

				DataTable dtCTypes = new DataTable();
				col = new DataColumn("contenttype", typeof(string));
				dtCTypes.Columns.Add(col);
				col = new DataColumn("description", typeof(string));
				dtCTypes.Columns.Add(col);
				col = new DataColumn("action", typeof(int));
				dtCTypes.Columns.Add(col);
				foreach (DownloadControlRuleContentType _CType in _CTypes)
				{
					DataRow row = dtCTypes.NewRow();
					row["action"] = (int)_CType.Action;
					row["contenttype"] = _CType.ContentType;
					row["description"] = _CType.Description;
					dtCTypes.Rows.Add(row);
				}
				// Content types are saved with their description as well as their text and action,
				// so the description typed in the popup survives a reload.
				_Helper.SavePolicyContentTypes(sPolicyID, dtCTypes, false);
			
                // Save Users
				_Helper.TableName = "tb_DownloadControlPoliciesUsers";
				DataTable dtUsers = new DataTable();
				col = new DataColumn("item_value", typeof(string));
				dtUsers.Columns.Add(col);
				col = new DataColumn("item_type", typeof(string));
				dtUsers.Columns.Add(col);

				if (!retCode)
				{
					_Helper.DeletePolicyUsers(sPolicyID);
				}
			
				string sUserValue;
				string sUserType;
				// A null Session UsersList saves no users. WebFormIsValid keeps a save from
				// reaching this point with an empty or null list.
				DataTable temp = Session["UsersList"] as DataTable;
				if (temp != null)
				{
					foreach (DataRow row in temp.Rows)
					{
						sUserValue = row["Value"].ToString();
						sUserType = row["ItemType"].ToString();
						DataRow temprow = dtUsers.NewRow();
						temprow["item_value"] = sUserValue;
						temprow["item_type"] = sUserType;
						dtUsers.Rows.Add(temprow);
					}
				}
				_Helper.SavePolicyUsers(sPolicyID, dtUsers);

                // Save Notifications
                _Helper.TableName = "tb_DownloadControlPoliciesNotifications";
                if (!retCode)
                {
                    _Helper.DeletePolicyNotifications(sPolicyID);
                }

                List<string> _AddrList = new List<string>();
                string sAddr;
                temp = Session["NotificationsList"] as DataTable;
                if (temp != null)
                {
                    foreach (DataRow row in temp.Rows)
                    {
                        sAddr = row["Value"].ToString();
                        _AddrList.Add(sAddr);
                    }
                }
                // Only the address text is saved here. The messages and notify flags were already
                // written with the policy row.
                _Helper.SavePolicyNotifications(sPolicyID, _AddrList);

                // Reached only after every table write succeeded. The result is logged, and the
                // success note is shown whatever it returned.
                int iErrorCode = ConfigChanged("LiveRules");
                DebugHelper.LogInfo("ConfigChanged returned: " + iErrorCode.ToString(), "LANDETRO.WebMonitor.GUI");
                ShowSaveSuccessfulNote("Settings Saved");
            }
            catch (Exception ex)
            {
                // Any exception from the database writes or the native call ends the save here.
                // The Session lists still hold the user's edits, so saving can be tried again.
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #region Advanced Button functions
        /// <summary>
        /// Save File to list and Update list
        /// </summary>
        protected void btnPFTypeAdd_Click(object sender, EventArgs e)
        {
            // Applies the popup's chosen action to the entry named by the hidden fields. txtType
            // "1" searches the file types and "2" the content types, matching txtFileTypeID
            // trimmed and without regard to case. A selection outside the four known values leaves
            // the entry unchanged. The grid is then rebuilt, the popup reset and hidden, and the
            // unsaved note shown.
            try
            {
                // save to listview and update filetype list
                if (txtType.Value.Trim().ToLower() == "1")
                {
                    ArrayList _FTypes = (ArrayList)Session["DownloadControlRuleFileTypes"];
                    foreach (DownloadControlRuleFileType _FType in _FTypes)
                    {
                        if (txtFileTypeID.Value.Trim().ToLower() == _FType.FileTypeID.Trim().ToLower())
                        {
                            if (cboFileTypeAction.SelectedValue == "allow")
                            {
                                _FType.Action = DownloadControlRuleFileType.FileTypeAction.Allow;
                                break;
                            }
                            else if (cboFileTypeAction.SelectedValue == "warn")
                            {
                                _FType.Action = DownloadControlRuleFileType.FileTypeAction.Warn;
                                break;
                            }
                            else if (cboFileTypeAction.SelectedValue == "quarantine")
                            {
                                _FType.Action = DownloadControlRuleFileType.FileTypeAction.Quarantine;
                                break;
                            }
                            else if (cboFileTypeAction.SelectedValue == "block")
                            {
                                _FType.Action = DownloadControlRuleFileType.FileTypeAction.Block;
                                break;
                            }
                        }
                    }
                }
                else if (txtType.Value.Trim().ToLower() == "2")
                {
                    ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];
                    foreach (DownloadControlRuleContentType _CType in _CTypes)
                    {
                        if (txtFileTypeID.Value.Trim().ToLower() == _CType.ContentType.Trim().ToLower())
                        {
                            if (cboFileTypeAction.SelectedValue == "allow")
                            {
                                _CType.Action = DownloadControlRuleContentType.ContentTypeAction.Allow;
                                break;
                            }
                            else if (cboFileTypeAction.SelectedValue == "warn")
                            {
                                _CType.Action = DownloadControlRuleContentType.ContentTypeAction.Warn;
                                break;
                            }
                            else if (cboFileTypeAction.SelectedValue == "quarantine")
                            {
                                _CType.Action = DownloadControlRuleContentType.ContentTypeAction.Quarantine;
                                break;
                            }
                            else if (cboFileTypeAction.SelectedValue == "block")
                            {
                                _CType.Action = DownloadControlRuleContentType.ContentTypeAction.Block;
                                break;
                            }
                        }
                    }
                }

                // repopulate grid
                PopulateDownloadControlGrid();
                // ClearPFileTypes resets the labels and the dropdown but leaves txtType and
                // txtFileTypeID as they are.
                ClearPFileTypes();

                ShowAttentionNote("This page has unsaved settings");
                // The four arguments name the client elements of the file type popup for the
                // HidePopup script.
                RadAjaxManager.ResponseScripts.Add("HidePopup('filetypesPopupMask', 'filetypesPopupShadow', 'filetypesPopupWindow', 'FILETYPES');");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Cancel the add form for File
        /// </summary>
        protected void btnPFTypeCancel_Click(object sender, EventArgs e)
        {
            // Only resets the popup's fields; the Session lists and the grid are untouched.
            ClearPFileTypes();
        }

        private void ClearPFileTypes()
        {
            try
            {
                lblPFTypeFileTypeName.Text = string.Empty;
                lblFTypeContentType.Text = string.Empty;
                lblPFTypeDescription.Text = string.Empty;
                // Resetting to "allow" means the next row opened shows Allow until ItemCommand
                // selects that row's own action.
                cboFileTypeAction.SelectedValue = "allow";
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void cboFileTypeAction_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetFileTypeActionImage();
        }

        /// <summary>
        /// Picks the 32-pixel icon for the dropdown's current value. Any other value leaves the
        /// image unchanged.
        /// </summary>
        private void SetFileTypeActionImage()
        {
            try
            {
                if (cboFileTypeAction.SelectedValue == "allow")
                {
                    imgFileTypeAction.ImageUrl = "~/Images/actionallow32.gif";
                }
                else if (cboFileTypeAction.SelectedValue == "warn")
                {
                    imgFileTypeAction.ImageUrl = "~/Images/actionwarn32.gif";
                }
                else if (cboFileTypeAction.SelectedValue == "quarantine")
                {
                    imgFileTypeAction.ImageUrl = "~/Images/actionquarantine32.gif";
                }
                else if (cboFileTypeAction.SelectedValue == "block")
                {
                    imgFileTypeAction.ImageUrl = "~/Images/actionblock32.gif";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Adds a typed content type to the Session list with the action Allow. An empty entry, or
        /// one already in the list (trimmed, case-insensitive), is refused. On success the grid is
        /// rebuilt, the popup cleared and closed, and the unsaved note shown. On an error the popup
        /// stays open and shows the message.
        /// </summary>
        protected void btnPCTypeAdd_Click(object sender, EventArgs e)
        {
            try
            {
                if (txtCTypeContentType.Text.Trim() != string.Empty)
                {
                    bool ctExists = false;
                    ArrayList _CTypes = (ArrayList)Session["DownloadControlRuleContentTypes"];
                    // default is allow
                    DownloadControlRuleContentType _CType = new DownloadControlRuleContentType();
                    _CType.Action = DownloadControlRuleContentType.ContentTypeAction.Allow;
                    _CType.ContentType = txtCTypeContentType.Text.Trim();
                    _CType.Description = txtCTypeDescription.Text.Trim();
                    foreach (DownloadControlRuleContentType _CT in _CTypes)
                    {
                        if (_CT.ContentType.Trim().ToLower() == txtCTypeContentType.Text.Trim().ToLower())
                        {
                            ctExists = true;
                            lblContentTypeError.Text = "Content type already exists in list!";
                            break;
                        }
                    }

                    if (!ctExists)
                    {
                        _CTypes.Add(_CType);

                        PopulateDownloadControlGrid();
                        ClearContentTypePopup();

                        ShowAttentionNote("This page has unsaved settings");
                        // The popup is closed only on success; the two error paths leave it open
                        // with lblContentTypeError set.
                        RadAjaxManager.ResponseScripts.Add("HidePopup('contenttypesPopupMask', 'contenttypesPopupShadow', 'contenttypesPopupWindow', 'CONTENTTYPES');");
                    }
                }
                else
                {
                    lblContentTypeError.Text = "Content type cannot be empty!";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnPCTypeCancel_Click(object sender, EventArgs e)
        {
            ClearContentTypePopup();
        }

        /// <summary>
        /// Blanks the popup's inputs and error text so that the next open starts empty.
        /// </summary>
        private void ClearContentTypePopup()
        {
            txtCTypeContentType.Text = string.Empty;
            lblContentTypeError.Text = string.Empty;
            txtCTypeDescription.Text = string.Empty;
        }

        /// <summary>
        /// Allows All Download Control
        /// </summary>
        protected void imgBtnAllowAll_Click(object sender, EventArgs e)
        {
            // The image-button versions also hide the client loading indicator. The plain button
            // versions below call SetAll alone.
            SetAll("allow");
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }
        /// <summary>
        /// Quarantines All Download Control
        /// </summary>
        protected void imgBtnQuarAll_Click(object sender, EventArgs e)
        {
            SetAll("quarantine");
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }
        /// <summary>
        /// Block Delete All Download Control
        /// </summary>
        protected void imgBtnBlockAll_Click(object sender, EventArgs e)
        {
            SetAll("block");
            RadAjaxManager.ResponseScripts.Add("hideLoadingGif();");
        }
        /// <summary>
        /// Allows All Download Control
        /// </summary>
        protected void btnAllowAll_Click(object sender, EventArgs e)
        {
            SetAll("allow");
        }
        /// <summary>
        /// Block Delete All Download Control
        /// </summary>
        protected void btnBlockAll_Click(object sender, EventArgs e)
        {
            SetAll("block");
        }
        /// <summary>
        /// Quarantines All Download Control
        /// </summary>
        protected void btnQuarAll_Click(object sender, EventArgs e)
        {
            SetAll("quarantine");
        }
        #endregion
    }
}
