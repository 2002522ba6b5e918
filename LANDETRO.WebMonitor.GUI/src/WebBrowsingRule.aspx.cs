/*
 * Edits one browsing policy: its name and description, a time or bandwidth threshold per period,
 * the sites or categories it covers, excluded sites, the users, groups or IP addresses it applies
 * to, and notification settings. On a first request Page_Load stores the rule ID and edit flag in
 * session, deletes any temporary configuration copy and calls LoadConfiguration, which fills the
 * simple controls and builds four DataTables kept in session (SiteCatList, UsersList,
 * NotificationsList, BrowsingExceptionlist). Later postbacks add or remove rows only in those
 * session tables and rebind the grids, so nothing reaches the database until Save. btnSave_Click
 * validates through WebFormIsValid, then SaveConfiguration writes the general row, replaces each
 * child table from the session tables and notifies the native library through ConfigChanged.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Runtime.InteropServices;
using System.Data;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using System.Collections.Generic;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class WebBrowsingRule : System.Web.UI.Page
    {

        /// <summary>
        /// Native entry points; ConfigChanged is called once at the end of SaveConfiguration with
        /// the string "LiveRules", and its return code is only logged.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);
        /// <summary>
        /// GetWebCatCount and GetWebCatName work as a pair in LoadAllWebCategories: the count
        /// bounds the index passed to the name lookup, from 0 to count - 1.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int GetWebCatCount();
        /// <summary>
        /// The name comes back as a COM BSTR, which the marshaler turns into a managed string.
        /// </summary>
        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetWebCatName(int i);

        #region Event Handlers

        /// <summary>
        /// Setup runs only on a plain first request. On postbacks and callbacks only the section
        /// error labels are cleared, so everything set here (session keys, client handlers, list
        /// items) has to survive through view state and session.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                string _sRuleID = "";

                // if this is the first time that the page is requested (not a needed call back)
                if (!this.Page.IsPostBack && !this.Page.IsCallback)
                {
                    // The category dropdown starts hidden; ddlURLCat_SelectedIndexChanged shows it
                    // when Category is chosen and hides it again for Site.
                    ddlCategories.Visible = false;
                    grdUsers.EmptyDataText = "No records available.";
                    grdNotifications.EmptyDataText = "No records available.";
                    // The item values user, group and ip are the exact strings that
                    // cboUserTypes_SelectedIndexChanged and btnUsersAdd_Click compare against.
                    cboUserTypes.Items.Clear();
                    ListItem li = new ListItem("User", "user");
                    cboUserTypes.Items.Add(li);
                    li = new ListItem("Group", "group");
                    cboUserTypes.Items.Add(li);
                    li = new ListItem("IP", "ip");
                    cboUserTypes.Items.Add(li);

                    // Attention Bar naggers

                    txtName.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    // DisplayAB is a client-side function on the page. These handlers call it in
                    // the browser as soon as a field changes, with no round trip, while
                    // server-side list additions emit the same call through ShowAttentionNote.
                    txtDescription.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtAdminNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtUserNotificationMessage.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    chkNotifyAdmins.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    chkNotifyUsers.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    rdbtnByTime.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    rdbtnByBW.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    txtHours.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtBW.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    ddlBandwithFrame.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    ddlTimeFrame.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    ddlTime.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    ddlBW.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    btnBrowsingAdd.Attributes.Add("onclick","DisplayAB('This page has unsaved settings');");

                    // A missing ID becomes the empty string, which LoadConfiguration and
                    // SaveConfiguration treat as a new rule.
                    _sRuleID = Request.Params["ID"];
                    if (_sRuleID == null)
                    {
                        _sRuleID = "";
                    }

                    // PreviousRuleID keeps the ID the page was opened with. SaveConfiguration
                    // compares it with RuleID, which the first insert replaces with a new GUID, so
                    // a second Save on the same page takes the update path instead of inserting
                    // again.
                    Session["RuleID"] = _sRuleID;
                    Session["PreviousRuleID"] = _sRuleID;

                    // Edit defaults to "false" when it is absent or empty. SaveConfiguration
                    // compares it as a case-sensitive string, so only the exact lowercase "true"
                    // counts as editing.
                    string _sEdit = Request.Params["Edit"];
                    if (string.IsNullOrEmpty(_sEdit))
                    {
                        _sEdit = "false";
                    }
                    Session["Edit"] = _sEdit;

                    // initially delete the saved config DB for this WMPage
                    // to revert to the configuration file of the service (changes are otherwise discarded)
                    DBHelper.DeleteTempConfigurationDB(Request);
                    Session["ConfigCopyExists"] = false;

                    // load configuration from database to web page
                    LoadConfiguration();

                    txtName.Focus();
                }
                else
                {
                    // Label text persists through view state, so each postback blanks the section
                    // labels first; the handler that runs afterwards sets only the label for the
                    // current problem.
                    ClearErrorLabels();
                }
            }
            catch (Exception ex)
            {
                // Any exception during setup is only logged, and the page still renders with
                // whatever was filled in before the failure.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Reads the configuration database path for this request and fills every section. The
        /// Populate* methods build the session tables and set the simple controls, and the *List
        /// methods that follow read those tables and bind the grids, so the Populate calls must run
        /// first.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();

                string _sRuleID = Session["RuleID"].ToString();

                // All the Populate calls share one PolicyHelper, and each sets its own TableName
                // before querying, so they depend on running one after another.
                PolicyHelper helper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_BrowsingPolicies");
                
                // Categories load before the sections so the category dropdown is filled for both
                // new and existing rules.
                LoadAllWebCategories();

                // A non-blank ID loads the stored rule. Otherwise every section gets a null helper
                // and builds an empty table or default values.
                if (_sRuleID.Trim() != "")
                {
                    PopulateGeneral(helper, _sRuleID);
                    PopulateUsers(helper, _sRuleID);
                    PopulateNotifications(helper, null, _sRuleID);
                    PopulateCategorySite(helper, _sRuleID);
                    PopulateExceptions(helper, _sRuleID);
                }
                else
                {
                    PopulateGeneral(null, _sRuleID);
                    PopulateUsers(null, _sRuleID);
                    PopulateCategorySite(null, _sRuleID);
                    // Only a new rule seeds its notification list from the global e-mail list
                    // table; an existing rule shows only its own stored addresses.
                    NotificationHelper notificationHelper = new NotificationHelper(DBHelper.GetConfigurationDBPath(Request), "tb_NotificationEmailList");
                    PopulateNotifications(null, notificationHelper, _sRuleID);
                    PopulateExceptions(null, _sRuleID);
                }

                PopulateCategorySiteList();
                PopulateUsersList();
                PopulateNotificationsList();
                PopulateExceptionList();
            }
            catch (Exception ex)
            {
                // On failure the page shows the message, disables the form's inputs apart from
                // Cancel so a partly loaded rule cannot be edited, and logs the exception.
                ShowErrorNote("Error loading configuration! " + ex.Message);
                DisableAllControls();
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Builds the excluded-sites table with the columns icon and site and stores it in session
        /// under BrowsingExceptionlist. With a null helper the table stays empty.
        /// </summary>
        private void PopulateExceptions(PolicyHelper helper, string ruleID)
        {
            // create excluded sites table
            DataTable browsingTable = new DataTable();
            DataColumn col1 = new DataColumn("icon", typeof(string));
            browsingTable.Columns.Add(col1);
            col1 = new DataColumn("site", typeof(string));
            browsingTable.Columns.Add(col1);

            if (helper != null)
            {
                // TableName is switched on the shared helper before the query. The helper is
                // reused after this call returns, so the next Populate call has to set its own
                // name.
                helper.TableName = "tb_BrowsingPoliciesExcludedSites";

                DataRow row;
                DataTable table = helper.GetPolicyExcludedSites(ruleID);
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    row = browsingTable.NewRow();
                    // DataRow lookup by column name falls back to a case-insensitive match, so
                    // "Icon" here addresses the "icon" column created above.
                    row["Icon"] = "images/site16.gif";
                    row["site"] = table.Rows[i]["url"].ToString();

                    browsingTable.Rows.Add(row);
                }
            }

            // The table is stored even when it is empty, so PopulateExceptionList and
            // btnBlacklistAdd_Click can expect it to exist once LoadConfiguration has finished.
            Session["BrowsingExceptionlist"] = browsingTable;
        }

        /// <summary>
        /// Binds grdBlacklist to the session table in its stored order. It runs after every add or
        /// remove so the grid mirrors the session.
        /// </summary>
        private void PopulateExceptionList()
        {
            try
            {
                DataTable blTable = Session["BrowsingExceptionlist"] as DataTable;
                grdBlacklist.DataSource = blTable;
                grdBlacklist.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sorts the site/category table by ItemType, then Value, and puts the sorted copy back in
        /// session before binding. For example, rows (Site, a.com) and (Category, News) come out
        /// with the Category row first. Keeping the session copy in grid order matters because
        /// GVSiteCat_RowDeleting removes rows by grid index.
        /// </summary>
        private void PopulateCategorySiteList()
        {
            try
            {
                DataTable table = Session["SiteCatList"] as DataTable;
                
                DataView view = table.DefaultView;
                // Index 2 is ItemType and index 1 is Value only because of the column order set in
                // PopulateCategorySite (Icon, Value, ItemType, Delete); reordering those columns
                // changes this sort.
                view.Sort = "[" + table.Columns[2].ColumnName + "],[" + table.Columns[1].ColumnName + "] asc";
                table = table.DefaultView.ToTable();

                Session["SiteCatList"] = table;

                GVSiteCat.DataSource = table;
                GVSiteCat.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Builds the site/category table. It maps the stored type Site or Category to its icon and
        /// replaces the stored keywords any and unknown with display labels.
        /// </summary>
        private void PopulateCategorySite(PolicyHelper helper, string ruleID)
        {
            // Cleared first, so an exception part way through leaves null rather than an earlier
            // rule's table. This method has no catch of its own, so LoadConfiguration handles the
            // exception.
            Session["SiteCatList"] = null;
            // create browsing policy table
            DataTable catsitesTable = new DataTable("table");
            DataColumn col1 = new DataColumn("Icon", typeof(string));
            catsitesTable.Columns.Add(col1);
            col1 = new DataColumn("Value", typeof(string));
            catsitesTable.Columns.Add(col1);
            col1 = new DataColumn("ItemType", typeof(string));
            catsitesTable.Columns.Add(col1);
            col1 = new DataColumn("Delete", typeof(string));
            catsitesTable.Columns.Add(col1);

            if (helper != null)
            {
                helper.TableName = "tb_BrowsingPoliciesCategories";

                DataRow row;
                DataTable table = helper.GetPolicyCategories(ruleID);
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    string url = table.Rows[i]["cat_url"].ToString();
                    string urlType = table.Rows[i]["type"].ToString();

                    row = catsitesTable.NewRow();
                    // A type other than Site or Category leaves Icon null, but the row is still
                    // added.
                    switch (urlType)
                    {
                        case "Site":
                            row["Icon"] = "images/site16.gif";
                            break;
                        case "Category":
                            row["Icon"] = "images/sitecategories16.gif";
                            break;
                    }
                    row["ItemType"] = urlType;

                    row["Value"] = url;
                    // Only Value is rewritten for display. The match ignores case, so ANY and Any
                    // also show as All Categories, and unknown in any case shows as Uncategorized
                    // Sites.
                    if (url.ToLower().Equals("any"))
                    {
                        row["Value"] = "All Categories";
                    }

                    if (url.ToLower().Equals("unknown"))
                    {
                        row["Value"] = "Uncategorized Sites";
                    }
                    row["Delete"] = "images/remove16.gif";

                    catsitesTable.Rows.Add(row);
                }
            }

            Session["SiteCatList"] = catsitesTable;
        }

        //fill in general configuration for the browsing policy
        private void PopulateGeneral(PolicyHelper helper, string ruleID)
        {
            try
            {
                // A null helper means a new rule, which starts in time-threshold mode: the time
                // inputs are enabled and the bandwidth inputs disabled, the same split
                // rdbtnByTime_CheckedChanged makes.
                if (helper == null)
                {
                    txtHours.Enabled = true;
                    ddlTime.Enabled = true;
                    ddlTimeFrame.Enabled = true;
                    ddlBW.Enabled = false;
                    txtBW.Enabled = false;
                    ddlBandwithFrame.Enabled = false;

                    rdbtnByTime.Checked = true;
                }
                else
                {
                    // Every key read below has to be present. A missing key gives null, ToString
                    // throws, and the catch only logs it, leaving the remaining fields unset.
                    Hashtable table = helper.GetPolicyGeneralInfoBrowsing(ruleID);
                    txtName.Text = table["name"].ToString();
                    txtDescription.Text = table["description"].ToString();

                    txtAdminNotificationMessage.Text = table["admin_notification_message"].ToString();
                    txtUserNotificationMessage.Text = table["user_notification_message"].ToString();
                    chkNotifyAdmins.Checked = Convert.ToBoolean(table["notify_admins"]);
                    chkNotifyUsers.Checked = Convert.ToBoolean(table["notify_users"]);

                    // A bw_threshold of -1 marks a time-based rule. SaveConfiguration stores -1
                    // for whichever mode is not selected.
                    if (table["bw_threshold"].ToString().Equals("-1"))
                    {
                        // The stored time threshold is in minutes and is shown in hours when it
                        // divides by 60. For example, 180 is shown as 3 with hours selected, while
                        // 90 stays 90 and the time-frame dropdown keeps its current value.
                        int timethresholdMinutes = Convert.ToInt32(table["time_threshold"]);
                        if (timethresholdMinutes % 60 == 0)
                        {
                            ddlTimeFrame.SelectedValue = "hours";
                            timethresholdMinutes /= 60;
                        }
                        txtHours.Text = timethresholdMinutes.ToString();
                        ddlTime.SelectedValue = table["period"].ToString();
                        ddlBandwithFrame.Enabled = false;
                        ddlBW.Enabled = false;
                        txtBW.Enabled = false;
                        rdbtnByTime.Checked = true;
                    }
                    else
                    {
                        // The stored bandwidth is the entered number times 1024, and times 1024
                        // again for mb. Dividing by 1024 gives the KB figure, and a second
                        // division happens only when that divides evenly: 5242880 gives 5120 and
                        // then 5 with mb selected, while 1536000 stays 1500. Integer division
                        // drops any remainder.
                        long threshold = Convert.ToInt64(table["bw_threshold"].ToString());
                        threshold /= 1024;
                        if (threshold % 1024 == 0)
                        {
                            ddlBandwithFrame.SelectedValue = "mb";
                            threshold /= 1024;
                        }
                        txtBW.Text = threshold.ToString();
                        ddlBW.SelectedValue = table["period"].ToString();
                        ddlTimeFrame.Enabled = false;
                        ddlTime.Enabled = false;
                        txtHours.Enabled = false;
                        rdbtnByBW.Checked = true;
                    }
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        //fill in users panel for the browsing policy
        private void PopulateUsers(PolicyHelper helper, string ruleID)
        {
            try
            {
                // Cleared first, so an exception below, which is only logged, leaves UsersList
                // null rather than an earlier rule's table. WebFormIsValid treats null as an empty
                // list.
                Session["UsersList"] = null;

                // create browsing policy table
                DataTable usersTable = new DataTable("table");
                // The column order Icon, Value, DisplayName, ItemType, Delete is what
                // PopulateUsersList relies on when it sorts by indexes 2 and 1.
                DataColumn col = new DataColumn("Icon", typeof(string));
                usersTable.Columns.Add(col);
                col = new DataColumn("Value", typeof(string));
                usersTable.Columns.Add(col);
                col = new DataColumn("DisplayName", typeof(string));
                usersTable.Columns.Add(col);
                col = new DataColumn("ItemType", typeof(string));
                usersTable.Columns.Add(col);
                col = new DataColumn("Delete", typeof(string));
                usersTable.Columns.Add(col);

                if (helper != null)
                {
                    helper.TableName = "tb_BrowsingPoliciesUsers";
                    DataTable useresTable = helper.GetPolicyUsers(ruleID);
                    DataRow row;

                    for (int i = 0; i < useresTable.Rows.Count; i++)
                    {
                        string user = useresTable.Rows[i]["item_value"].ToString();
                        string userType = useresTable.Rows[i]["item_type"].ToString();

                        row = usersTable.NewRow();
                        // An unknown item type leaves Icon and ItemType null, but the row is still
                        // added.
                        switch (userType)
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

                        row["Value"] = user;
                        row["Delete"] = "images/remove16.gif";

                        // Only DisplayName shows All users; Value keeps the raw keyword any, which
                        // SaveConfiguration writes back unchanged. The comparison is
                        // case-sensitive, so ANY is shown as it is.
                        if (user == "any")
                        {
                            row["DisplayName"] = "All users";
                        }
                        else
                        {
                            row["DisplayName"] = user;
                        }

                        usersTable.Rows.Add(row);
                    }   
                }

                Session["UsersList"] = usersTable;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sorts the users table by DisplayName, then Value, and stores the sorted copy in session.
        /// The grid is bound to the original table, whose DefaultView now carries that sort, so the
        /// grid rows and the session copy are in the same order.
        /// </summary>
        private void PopulateUsersList()
        {
            try
            {
                DataTable use = Session["UsersList"] as DataTable;
                DataView view = use.DefaultView;
                // Index 2 is DisplayName and index 1 is Value, following the column order set in
                // PopulateUsers.
                view.Sort = "[" + use.Columns[2].ColumnName + "],[" + use.Columns[1].ColumnName + "] asc";
                DataTable table = use.DefaultView.ToTable();

                Session["UsersList"] = table;
                
                grdUsers.DataSource = use;
                grdUsers.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        //fill in notifications panel for the browsing policy
        private void PopulateNotifications(PolicyHelper helper, NotificationHelper notificationHelper, string ruleID)
        {
            try
            {

                // Cleared first, so an exception below, which is only logged, does not leave an
                // earlier rule's addresses in session.
                Session["NotificationsList"] = null;

                // create browsing policy table
                DataTable emailTable = new DataTable("table");
                DataColumn col = new DataColumn("Icon", typeof(string));
                emailTable.Columns.Add(col);
                col = new DataColumn("Value", typeof(string));
                emailTable.Columns.Add(col);
                col = new DataColumn("ItemType", typeof(string));
                emailTable.Columns.Add(col);
                col = new DataColumn("Delete", typeof(string));
                emailTable.Columns.Add(col);

                DataRow row;

                // An existing rule lists only its own stored addresses, each shown with the same
                // icon, item type and delete image as rows added later.
                if (helper != null)
                {
                    helper.TableName = "tb_BrowsingPoliciesNotifications";
                    DataTable notificationsTable = helper.GetPolicyNotifications(ruleID);
                    
                    for (int i = 0; i < notificationsTable.Rows.Count; i++)
                    {
                        string user = notificationsTable.Rows[i]["email_address"].ToString();

				        row = emailTable.NewRow();
                        row["Icon"] = "images/emailaddress.gif";
                        row["ItemType"] = "email";
                        row["Value"] = user;
                        row["Delete"] = "images/remove16.gif";

                        emailTable.Rows.Add(row);
                    }

                    // For an existing rule, the add button is switched on here only when admin
                    // notification is checked. In every other case it keeps the state declared in
                    // the markup.
                    if (chkNotifyAdmins.Checked)
                    {
                        btnNotificationsAdd.Enabled = true;
                        btnNotificationsAdd.CssClass = "button";
                    }
                }
                else
                {
                    // Default messages for a new rule. PopulateGeneral's null branch leaves these
                    // boxes alone, so these are the texts the user first sees.
                    txtAdminNotificationMessage.Text = "LANDETRO WebMonitor has blocked access to a user who has exceeded the threshold of a web browsing policy.";
                    txtUserNotificationMessage.Text = "Your request has been blocked by LANDETRO WebMonitor. The web browsing policy threshold has been exceeded.";

                    if (notificationHelper != null)
                    {
                        List<string> addresses = notificationHelper.GetEmailAddresses();
                        for (int i = 0; i < addresses.Count; i++)
                        {
                            string address = addresses[i];

                            row = emailTable.NewRow();
                            row["Icon"] = "images/emailaddress.gif";
                            row["ItemType"] = "email";
                            row["Value"] = address;
                            row["Delete"] = "images/remove16.gif";

                            emailTable.Rows.Add(row);
                        }
                    }
                }

                Session["NotificationsList"] = emailTable;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Sorts by Value (column 1) and stores the sorted copy. The grid binds the original table,
        /// whose DefaultView carries the same sort, so grid indexes line up with the session copy
        /// for grdNotifications_RowDeleting.
        /// </summary>
        private void PopulateNotificationsList()
        {
            try
            {
                DataTable emailTable = Session["NotificationsList"] as DataTable;
                DataView view = emailTable.DefaultView;
                view.Sort = "[" + emailTable.Columns[1].ColumnName + "] asc";

                DataTable table = emailTable.DefaultView.ToTable();

                Session["NotificationsList"] = table;

                grdNotifications.DataSource = emailTable;
                grdNotifications.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Reads category names from the native library and skips the one named RTG_SHADOW,
        /// compared after trimming and upper-casing. The rest are sorted by name and added to
        /// ddlCategories after a leading All Categories item. SortedList.Add throws on a duplicate
        /// key, so two categories with the same name end in the catch before anything is added to
        /// the dropdown.
        /// </summary>
        private void LoadAllWebCategories()
        {
            try
            {
                int count = GetWebCatCount();
                SortedList sortedCategories = new SortedList();
                if (count > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        WebCategory item = new WebCategory();
                        item.Name = GetWebCatName(i);
                        //Forget about RTG_SHADOW category
                        if (item.Name.ToUpper().Trim() != "RTG_SHADOW")
                        {
                            sortedCategories.Add(item.Name, item);
                        }
                    }
                    // Uncategorized Sites is sorted in among the real names rather than placed
                    // last, and it is added only when the library reports at least one category.
                    // Its value object is the string unknown, but only the keys reach the
                    // dropdown.
                    sortedCategories.Add("Uncategorized Sites", "unknown");
                }

                //Put the Content Of WMWebCat Object in WebCategoryComboBox
                ddlCategories.Items.Add("All Categories");
                // Each item takes the key as both text and value, so btnBrowsingAdd_Click stores
                // display names such as All Categories or Uncategorized Sites, the same labels
                // PopulateCategorySite makes from any and unknown.
                foreach (DictionaryEntry categoryPair in sortedCategories)
                {
                    ddlCategories.Items.Add((string)categoryPair.Key);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Blanks four section error labels; btnNotificationsAdd_Click clears its own label after a
        /// successful add.
        /// </summary>
        private void ClearErrorLabels()
        {
            lblErrorCatSite.Text = string.Empty;
            lblErrorThreshold.Text = string.Empty;
            lblUsersError.Text = string.Empty;
            lblBlacklistError.Text = string.Empty;
        }

        /// <summary>
        /// The message is encoded for the single-quoted JavaScript string it is placed in.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            // ResponseScripts run in the browser after the AJAX response; this is how server code
            // shows and hides the page's warning, message and attention bars.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + System.Web.HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            // The message is placed inside single quotes as it is, so callers pass fixed text with
            // no single quote in it.
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }

        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        private void ShowAttentionNote(string p_sMessage)
        {
            // Called after every successful server-side list change, matching the client-side
            // handlers wired in Page_Load.
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }

        /// <summary>
        /// Walks only the direct children of the form, not controls nested inside panels or page
        /// views. It disables buttons other than Cancel, text boxes, list boxes, radio buttons and
        /// check boxes, and swaps in the disabled CSS classes.
        /// </summary>
        private void DisableAllControls()
        {
            try
            {
                foreach (Control c in Form.Controls)
                {
                    if (c is Button)
                    {
                        Button tmpButton = (Button)c;
                        if (tmpButton.ID != btnCancel.ClientID)
                        {
                            tmpButton.Enabled = false;
                            tmpButton.CssClass = "button button_disabled";
                        }
                    }

                    if (c is TextBox)
                    {
                        TextBox tmpButton = (TextBox)c;
                        tmpButton.Enabled = false;
                        tmpButton.CssClass = "editbox editbox_disabled";
                    }
                    
                    if (c is ListBox)
                    {
                        ListBox tmpButton = (ListBox)c;
                        tmpButton.Enabled = false;
                        tmpButton.CssClass = "editbox editbox_disabled";
                    }

                    if (c is RadioButton)
                    {
                        RadioButton tmpButton = (RadioButton)c;
                        tmpButton.Enabled = false;
                        tmpButton.CssClass = "radio_button radio_button_disabled";
                    }

                    if (c is CheckBox)
                    {
                        CheckBox tmpButton = (CheckBox)c;
                        tmpButton.Enabled = false;
                        tmpButton.CssClass = "checkbox checkbox_disabled";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion
        
        #region ButtonAction
        /// <summary>
        /// Refuses to save while FileHelper reports live rules for this request. Otherwise it
        /// checks the user rows against other policies, validates the form and saves.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // The lock check comes before any reads or writes, so nothing is touched while the
                // configuration is reported as locked.
                if (FileHelper.CheckForLiveRules(Request))
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                else
                {
                    PolicyHelper policyHelper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_BrowsingPoliciesUsers");

                    DataTable usersTable = Session["UsersList"] as DataTable;
                    string usernameInAnotherRule = String.Empty;
                    string ruleID = Session["RuleID"].ToString();

                    if (usersTable != null)
                    {
                        string listItemValue;
                        string listItemType;
                        int ruleCount;
                        foreach (DataRow row in usersTable.Rows)
                        {
                            listItemValue = row["Value"].ToString();
                            listItemType = row["ItemType"].ToString();

                            // Each user row is checked against the current rule ID. The first row
                            // with a positive count ends the loop, and its trimmed value is kept.
                            ruleCount = policyHelper.CheckIfUserInPolicy(ruleID, listItemValue, listItemType);

                            if (ruleCount > 0)
                            {
                                usernameInAnotherRule = listItemValue.Trim();
                                break;
                            }
                        }
                    }

                    bool usersEmpty;
                    if (WebFormIsValid(out usersEmpty))
                    {
                        if (usernameInAnotherRule != String.Empty)
                        {
                            SaveConfiguration();
                        }
                        else
                        {
                            SaveConfiguration();
                        }
                    }
                    else
                    {
                        ShowErrorNote("Some required fields are empty!");

                        // usersEmpty is set whenever a users, site/category or threshold check
                        // failed, and that check has already selected its own tab. Only when none
                        // of them failed, for example when a page validator such as the required
                        // name fails, is the general tab selected.
                        if (usersEmpty == false)
                        {
                            tabMain.Tabs[0].Selected = true;
                            RadPageView1.Selected = true;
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
        /// Chooses insert or update, converts the threshold inputs to stored units, writes the
        /// general row, then, for each child table, deletes the rule's old rows (on update) and
        /// writes the session table, and finally calls ConfigChanged. Any exception is shown and
        /// logged, and this method does not undo writes made before it.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                bool adding = false;
                int order = -1;

                HideErrorNote();

                string ruleID = Session["RuleID"].ToString();
                string editRule = Session["Edit"].ToString();
                string prevRuleID = Session["PreviousRuleID"].ToString();

                PolicyHelper general_helper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_BrowsingPolicies");

                // adding or editing

                if ((ruleID.Trim() != "" && editRule.Equals("true")) || (editRule.Equals("false") && !ruleID.Equals(prevRuleID)))
                {
                    adding = false;
                }
                else
                {
                    adding = true;

                    // A new rule goes after every existing rule: order is one more than the
                    // highest stored order, or 1 when there are none. For example, orders 3, 1 and
                    // 2 sort to 1, 2, 3 and give 4.
                    DataTable table = general_helper.GetPolicyList();
                    ArrayList list = new ArrayList();
                    foreach (DataRow row in table.Rows)
                    {
                        list.Add(Convert.ToInt32(row["order"]));
                    }

                    list.Sort();

                    if (table.Rows.Count == 0)
                    {
                        order = 1;
                    }
                    else
                    {
                        order = Convert.ToInt32(list[list.Count - 1]) + 1;
                    }
                }

                // The mode that is not selected is stored as -1, which PopulateGeneral uses to
                // tell the modes apart. If neither radio button is checked, the starting values 0,
                // 0 and Day are written.
                int threshold = 0;
                long bwThreshold = 0;
                string period = "Day";

                if (rdbtnByBW.Checked)
                {
                    threshold = -1;
                    // Bandwidth is multiplied by 1024, and again for mb, so 5 MB becomes 5 × 1024
                    // × 1024 = 5242880. Non-numeric text has already been rejected by
                    // WebFormIsValid.
                    bwThreshold = Convert.ToInt64(txtBW.Text.Trim());
                    bwThreshold *= 1024;
                    if (ddlBandwithFrame.SelectedValue.Equals("mb"))
                    {
                        bwThreshold *= 1024;
                    }
                    period = ddlBW.SelectedValue;
                }
                else if (rdbtnByTime.Checked)
                {
                    bwThreshold = -1;
                    // Hours are stored as minutes, so 3 hours becomes 180.
                    threshold = Convert.ToInt32(txtHours.Text.Trim());
                    if (ddlTimeFrame.SelectedValue.Equals("hours"))
                    {
                        threshold *= 60;
                    }
                    period = ddlTime.SelectedValue;
                }


                if (adding)
                {
                    // The new rule gets a fresh GUID, kept in session so a later Save from this
                    // page takes the update path.
                    Session["RuleID"] = Guid.NewGuid().ToString();
                    ruleID = Session["RuleID"].ToString();

                    general_helper.InsertNewPolicy(ruleID, txtName.Text.Trim(), txtDescription.Text.Trim(), 
                        true, order, chkNotifyUsers.Checked, chkNotifyAdmins.Checked, 
                        txtAdminNotificationMessage.Text.Trim(), txtUserNotificationMessage.Text.Trim(), 
                        threshold.ToString(), bwThreshold.ToString(), period);
                }
                else
                {
                    general_helper.UpdatePolicy(ruleID, txtName.Text.Trim(), txtDescription.Text.Trim(),
                        chkNotifyUsers.Checked, chkNotifyAdmins.Checked,
                        txtAdminNotificationMessage.Text.Trim(), txtUserNotificationMessage.Text.Trim(),
                        bwThreshold.ToString(), threshold.ToString(), period);
                }

                general_helper.TableName = "tb_BrowsingPoliciesCategories";
                // On update, the rule's old rows are deleted before the session list is written,
                // so each save fully replaces the stored list rather than merging with it; a new
                // rule has nothing to delete.
                if (!adding)
                {
                    general_helper.DeletePolicyCategories(ruleID);
                }

                general_helper.SaveBrowsingPolicyCategories(ruleID, Session["SiteCatList"] as DataTable);

                // TableName now points at the excluded-sites table, so the delete and save below
                // act on that table.
                general_helper.TableName = "tb_BrowsingPoliciesExcludedSites";
                if (!adding)
                {
                    general_helper.DeletePolicyCategories(ruleID);
                }
                general_helper.SavePolicyExceptions(ruleID, Session["BrowsingExceptionlist"] as DataTable);

                #region Update WebMonitoredUsers table

                DataColumn cols;
                DataRow row1;

                // Copies the users session table into a two-column table with the stored names
                // item_value and item_type, leaving out icons and display names.
                DataTable dataTable1 = new DataTable();

                cols = new DataColumn("item_value");
                cols.DataType = typeof(string);
                dataTable1.Columns.Add(cols);

                cols = new DataColumn("item_type");
                cols.DataType = typeof(string);
                dataTable1.Columns.Add(cols);

                general_helper.TableName = "tb_BrowsingPoliciesUsers";
                if (!adding)
                {
                    general_helper.DeletePolicyUsers(ruleID);
                }

                DataTable whitelistUsers = Session["UsersList"] as DataTable;
                if (whitelistUsers != null)
                {
                    foreach (DataRow row in whitelistUsers.Rows)
                    {
                        string item = row["Value"].ToString();
                        string itemType = row["ItemType"].ToString();

                        row1 = dataTable1.NewRow();
                        // A Value of "all users", in any case, is stored as the keyword any. Rows
                        // loaded from the database already hold any in Value.
                        if (item.ToLower().Equals("all users"))
                        {
                            row1["item_value"] = "any";
                        }
                        else
                        {
                            row1["item_value"] = item;
                        }
                        row1["item_type"] = itemType;

                        dataTable1.Rows.Add(row1);
                    }
                }

                // Called even when UsersList is null; the table passed is then empty.
                general_helper.SavePolicyUsers(ruleID, dataTable1);

                #endregion

                #region Update LANDETROWebMonitorRules table

                List<string> emails = new List<string>();

                general_helper.TableName = "tb_BrowsingPoliciesNotifications";
                if (!adding)
                {
                    general_helper.DeletePolicyNotifications(ruleID);
                }

                // Only each row's Value, the address, is collected; the icon and type columns are
                // not stored.
                DataTable emailAddresses = Session["NotificationsList"] as DataTable;
                if (emailAddresses != null)
                {
                    foreach (DataRow row in emailAddresses.Rows)
                    {
                        string item = row["Value"].ToString();

                        emails.Add(item);
                    }
                }

                general_helper.SavePolicyNotifications(ruleID, emails);

                #endregion

                // The native library is notified only after every table has been written. Its
                // return code is logged and does not change the success message.
                int cfgChanged = WebBrowsingRule.ConfigChanged("LiveRules");
                DebugHelper.LogInfo("ConfigChanged returned: " + cfgChanged.ToString(), "LANDETRO.WebMonitor.GUI");

                ShowSaveSuccessfulNote("Settings Saved");
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Runs every check instead of stopping at the first failure, so each relevant error label
        /// gets set. Each failing check selects its tab, and a later failure's tab replaces an
        /// earlier one, so a site/category or threshold error wins over a users error.
        /// </summary>
        private bool WebFormIsValid(out bool usersEmpty)
        {
            usersEmpty = false;
            bool OK = true;

            ClearErrorLabels();

            // IsValid reports the page's validators, such as valrName on the name box.
            if (!IsValid)
            {
                OK = false;
            }

            DataTable users = Session["UsersList"] as DataTable;
            // A missing or empty users table fails.
            if (users == null || users.Rows.Count == 0)
            {
                lblUsersError.Text = "List cannot be empty!";
                OK = false;
                usersEmpty = true;
                tabMain.Tabs[3].Selected = true;
                RadPageView3.Selected = true;
            }

            DataTable sitecat = Session["SiteCatList"] as DataTable;


            // An empty site/category list fails and selects the category tab.
            if (sitecat.Rows.Count == 0)
            {
                OK = false;
                lblErrorCatSite.Text = "List cannot be empty at least one site or category must be added.";
                usersEmpty = true;
                tabMain.Tabs[1].Selected = true;
                RadPageView2.Selected = true;
            }

            int threshold = 0;
            bool val = false;

            if (rdbtnByBW.Checked)
            {
                // Bandwidth only has to parse as a positive int; no upper limit is applied to it.
                val = int.TryParse(txtBW.Text, out threshold);
                if (txtBW.Text.Trim().Equals("") || !val || threshold <= 0)
                {
                    OK = false;
                    lblErrorThreshold.Text = "Threshold must be a whole number greater than 0";
                    usersEmpty = true;
                    tabMain.Tabs[1].Selected = true;
                    RadPageView2.Selected = true;
                }
            }
            else if (rdbtnByTime.Checked)
            {
                val = int.TryParse(txtHours.Text, out threshold);
                if (txtHours.Text.Trim().Equals("") || !val || threshold <= 0)
                {
                    OK = false;
                    lblErrorThreshold.Text = "Threshold must be a whole number greater than 0";
                    usersEmpty = true;
                    tabMain.Tabs[1].Selected = true;
                    RadPageView2.Selected = true;
                }
                else
                {
                    // The limit is the number of minutes in the chosen period: 1440 = 24 × 60 for
                    // Day, 10080 = 7 × 1440 for Week and 44640 = 31 × 1440 for Month. Any other
                    // period value keeps 50000. For example, 25 hours per Day is 1500 minutes,
                    // which is above 1440 and fails, while 24 hours passes.
                    if (ddlTimeFrame.SelectedValue.Equals("hours"))
                    {
                        threshold *= 60;
                    }
                    int limit = 50000;
                    if (ddlTime.SelectedValue.Equals("Day"))
                    {
                        limit = 1440;
                    }
                    else if (ddlTime.SelectedValue.Equals("Week"))
                    {
                        limit = 10080;
                    }
                    else if (ddlTime.SelectedValue.Equals("Month"))
                    {
                        limit = 44640;
                    }

                    if (threshold > limit)
                    {
                        OK = false;
                        lblErrorThreshold.Text = "Threshold cannot amount to more hours than there is in the specified time frame.";
                        usersEmpty = true;
                        tabMain.Tabs[1].Selected = true;
                        RadPageView2.Selected = true;
                    }
                }
            }

            return OK;
        }

        /// <summary>
        /// Handles the Click event of the btnCancel control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Leaves without saving. The session tables are rebuilt the next time this page loads
            // fresh.
            Response.Redirect("WebBrowsingRules.aspx");
        }
        #endregion

        #region Category Site

        /// <summary>
        /// Switches the add input between the category dropdown and the free-text site box; any
        /// other value leaves visibility unchanged.
        /// </summary>
        protected void ddlURLCat_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (ddlURLCat.SelectedValue == "Category")
            {
                ddlCategories.Visible = true;
                txtSite.Visible = false;
            }
            else if (ddlURLCat.SelectedValue == "Site")
            {
                ddlCategories.Visible = false;
                txtSite.Visible = true;
            }
        }

        #endregion

        #region Blacklist
        //add blacklist entry
        protected void btnBlacklistAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // Only emptiness is checked. The trimmed text is added to the session table with
                // no duplicate or format check.
                if (txtBlacklist.Text.Trim() != string.Empty)
                {
                    DataTable grdControl = (DataTable)Session["BrowsingExceptionlist"];
                    DataRow newRow = grdControl.NewRow();
                    // Columns are set by position, in the order PopulateExceptions created them: 1
                    // is site and 0 is icon.
                    newRow[1] = txtBlacklist.Text.Trim();
                    newRow[0] = "images/site16.gif";

                    grdControl.Rows.Add(newRow);
                    PopulateExceptionList();
                    ShowAttentionNote("This page has unsaved settings");
                    txtBlacklist.Text = string.Empty;
                }
                else
                {
                    lblBlacklistError.Text = "Invalid URL!";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        //remove blacklist entry, url in second column
        protected void grdBlacklist_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable Controlgridview = (DataTable)Session["BrowsingExceptionlist"];
                // The row is found by value rather than by index. The site is read from the grid's
                // second cell, HTML-decoded because bound cells are encoded, and its single quotes
                // are doubled for the Select filter. Select returns every row with that site and
                // the first is removed, so duplicate entries go one at a time.
                DataRow row = Controlgridview.Select("site= '" + Server.HtmlDecode(grdBlacklist.Rows[e.RowIndex].Cells[1].Text).Replace("'", "''") + "'")[0];
                Controlgridview.Rows.Remove(row);
                PopulateExceptionList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Gives each row's delete image a hover swap and makes a click raise the unsaved-settings
        /// bar in the browser before the postback.
        /// </summary>
        protected void grdBlacklist_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton ImageDelete = (ImageButton)e.Row.FindControl("btnBlacklistDelete");
                    if (ImageDelete != null)
                    {
                        ImageDelete.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                        ImageDelete.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                        ImageDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Users

        /// <summary>
        /// Shows only the input for the chosen type and clears it; a value that matches no branch
        /// leaves the inputs as they are.
        /// </summary>
        protected void cboUserTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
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
                    // The tooltip is retargeted by client ID so it attaches to the IP box once
                    // that box is visible.
                    tt_AppliesToIP.TargetControlID = txtUsersIP.ClientID;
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

        //add user
        protected void btnUsersAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool insert = false;

                DataTable grdControl = Session["UsersList"] as DataTable;
                DataRow newRow = grdControl.NewRow();

                if (grdControl != null)
                {
                    if (cboUserTypes.SelectedValue == "user")
                    {
                        // Each type looks for an existing entry of the same type before checking
                        // the text; an IP range has no duplicate check.
                        if (!ValidatorMethods.IsValueInList(grdControl, cboUsersUser.Text, "user"))
                        {
                            if (cboUsersUser.Text.Trim() != "")
                            {
                                newRow["Icon"] = "images/singleuser16.gif";
                                newRow["ItemType"] = "user";
                                newRow["Value"] = cboUsersUser.Text.Trim();
                                newRow["DisplayName"] = cboUsersUser.Text.Trim();
                                newRow["Delete"] = "images/remove16.gif";
                                insert = true;
                            }
                            else
                            {
                                insert = false;
                                lblUsersError.Text = "Invalid User!";
                            }
                        }
                        else
                        {
                            insert = false;
                            lblUsersError.Text = "User already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "group")
                    {
                        if (!ValidatorMethods.IsValueInList(grdControl, cboUsersGroup.Text, "group"))
                        {
                            // A group named All users, in any case, is refused.
                            if (cboUsersGroup.Text.Trim() != "" && cboUsersGroup.Text.Trim().ToLower() != "All users".ToLower())
                            {
                                newRow["Icon"] = "images/multiuser16.gif";
                                newRow["ItemType"] = "group";
                                newRow["Value"] = cboUsersGroup.Text.Trim();
                                newRow["DisplayName"] = cboUsersGroup.Text.Trim();
                                newRow["Delete"] = "images/remove16.gif";
                                insert = true;
                            }
                            else
                            {
                                insert = false;
                                lblUsersError.Text = "Invalid Group!";
                            }
                        }
                        else
                        {
                            insert = false;
                            lblUsersError.Text = "Group already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "ip")
                    {
                        if (!ValidatorMethods.IsValueInList(grdControl, txtUsersIP.Text, "ip"))
                        {
                            if (ValidatorMethods.IPValid(txtUsersIP.Text.Trim()))
                            {
                                newRow["Icon"] = "images/singleip16.gif";
                                newRow["ItemType"] = "ip";
                                newRow["Value"] = txtUsersIP.Text.Trim();
                                newRow["DisplayName"] = txtUsersIP.Text.Trim();
                                newRow["Delete"] = "images/remove16.gif";
                                insert = true;
                            }
                            else
                            {
                                insert = false;
                                lblUsersError.Text = "Invalid IP Address!";
                            }
                        }
                        else
                        {
                            insert = false;
                            lblUsersError.Text = "IP already in list!";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "iprange")
                    {
                        if (ValidatorMethods.IPValid(txtUsersIPFrom.Text.Trim()) && ValidatorMethods.IPValid(txtUsersIPTo.Text.Trim()))
                        {
                            newRow["Icon"] = "images/multiip16.gif";
                            newRow["ItemType"] = "iprange";
                            newRow["Value"] = txtUsersIPFrom.Text.Trim() + " - " + txtUsersIPTo.Text.Trim();
                            newRow["DisplayName"] = txtUsersIPFrom.Text.Trim() + " - " + txtUsersIPTo.Text.Trim();
                            newRow["Delete"] = "images/remove16.gif";
                            insert = true;
                        }
                        else
                        {
                            insert = false;
                            lblUsersError.Text = "Invalid IP Address Range!";
                        }
                    }

                    // Only on success is the list re-sorted and rebound, the bar raised and every
                    // input cleared; on failure the entered text stays for correction.
                    if (insert)
                    {
                        grdControl.Rows.Add(newRow);
                        PopulateUsersList();
                        ShowAttentionNote("This page has unsaved settings");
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

        //set up the delete button of each user row
        protected void grdUsers_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton ImageDelete = (ImageButton)e.Row.FindControl("btnUsersDelete");
                    if (ImageDelete != null)
                    {
                        ImageDelete.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                        ImageDelete.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                        ImageDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdUsers_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable table = Session["UsersList"] as DataTable;
                // Removes by grid row index, which matches the session table because
                // PopulateUsersList keeps both in the same sorted order.
                table.Rows.RemoveAt(e.RowIndex);
                PopulateUsersList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Fills the group combo on demand from the typed text, adding each name returned by the
        /// directory lookup as an item.
        /// </summary>
        protected void cboUsersGroup_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Group requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox comboBox = (RadComboBox)o;

                LANDETRO.WebMonitor.ActiveDirectory.ADGroupList list = new LANDETRO.WebMonitor.ActiveDirectory.ADGroupList(e.Text.Trim());

                RadComboBoxItem item;
                foreach (string group in list.GroupList)
                {
                    item = new RadComboBoxItem(group);
                    comboBox.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Same on-demand pattern as the group combo, using the user lookup.
        /// </summary>
        protected void cboUsersUser_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Users requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox comboBox = (RadComboBox)o;

                LANDETRO.WebMonitor.ActiveDirectory.ADUserList list = new LANDETRO.WebMonitor.ActiveDirectory.ADUserList(e.Text.Trim());

                RadComboBoxItem item;
                foreach (string group in list.UserList)
                {
                    item = new RadComboBoxItem(group);
                    comboBox.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Same on-demand pattern again, using the e-mail lookup.
        /// </summary>
        protected void cboNotificationsEmail_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                DebugHelper.LogInfo("AD Email requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                RadComboBox comboBox = (RadComboBox)o;

                LANDETRO.WebMonitor.ActiveDirectory.ADEmailList list = new LANDETRO.WebMonitor.ActiveDirectory.ADEmailList(e.Text.Trim());

                RadComboBoxItem item;
                foreach (string group in list.EmailList)
                {
                    item = new RadComboBoxItem(group);
                    comboBox.Items.Add(item);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// The duplicate check covers the whole list, and the trimmed address must pass EmailValid.
        /// After an add the list is re-sorted through PopulateNotificationsList.
        /// </summary>
        protected void btnNotificationsAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool insert = false;

                DataTable table = Session["NotificationsList"] as DataTable;
                DataRow newRow = table.NewRow();

                if (table != null)
                {
                    if (ValidatorMethods.IsValueInList(table, cboNotificationsEmail.Text) == false)
                    {
                        if (ValidatorMethods.EmailValid(cboNotificationsEmail.Text.Trim()))
                        {
                            newRow["Icon"] = "images/emailaddress.gif";
                            newRow["ItemType"] = "email";
                            newRow["Value"] = cboNotificationsEmail.Text.Trim();
                            newRow["Delete"] = "images/remove16.gif";
                            insert = true;
                        }
                        else
                        {
                            insert = false;
                            lblNotificationsError.Text = "Invalid Email Address!";
                        }
                    }
                    else
                    {
                        insert = false;
                        lblNotificationsError.Text = "Email Address already in list!";
                    }
                }

                if (insert)
                {
                    table.Rows.Add(newRow);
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

        protected void grdNotifications_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Unlike the users and exception grids, this handler does not check the delete
                    // button for null; a row without btnNotificationsDelete ends in the catch.
                    ImageButton ImageDelete = (ImageButton)e.Row.FindControl("btnNotificationsDelete");
                    ImageDelete.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                    ImageDelete.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                    ImageDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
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
                DataTable table = Session["NotificationsList"] as DataTable;
                // Removes by grid index, relying on PopulateNotificationsList keeping the grid and
                // session copy in the same order.
                table.Rows.RemoveAt(e.RowIndex);
                PopulateNotificationsList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion


        /// <summary>
        /// Enables only the time inputs, matching PopulateGeneral. The bandwidth inputs keep their
        /// values, but SaveConfiguration stores -1 for the mode that is not selected.
        /// </summary>
        protected void rdbtnByTime_CheckedChanged(object sender, EventArgs e)
        {
            txtHours.Enabled = true;
            ddlTime.Enabled = true;
            ddlTimeFrame.Enabled = true;
            ddlBW.Enabled = false;
            txtBW.Enabled = false;
            ddlBandwithFrame.Enabled = false;
        }

        /// <summary>
        /// The mirror of rdbtnByTime_CheckedChanged: only the bandwidth inputs can be edited.
        /// </summary>
        protected void rdbtnByBW_CheckedChanged(object sender, EventArgs e)
        {
            txtHours.Enabled = false;
            ddlTime.Enabled = false;
            ddlTimeFrame.Enabled = false;
            ddlBW.Enabled = true;
            txtBW.Enabled = true;
            ddlBandwithFrame.Enabled = true;
        }

        /// <summary>
        /// Adds a site or category unless an entry with the same Value, compared without regard to
        /// case, is already listed; for example News is refused when news is present. An empty site
        /// box does nothing and shows no message.
        /// </summary>
        protected void btnBrowsingAdd_Click(object sender, EventArgs e)
        {
            DataTable table = Session["SiteCatList"] as DataTable;

            bool contained = false;
            bool selectText = false;
            string itemToAdd = "";
            if (ddlURLCat.SelectedValue.Equals("Site"))
            {
                if(txtSite.Text.Trim().Equals(""))
                {
                    selectText = true;
                }
                else
                {
                    itemToAdd = txtSite.Text.Trim().ToLower();
                }
            }
            else if (ddlURLCat.SelectedValue.Equals("Category"))
            {
                // The category value is the dropdown's display name, so All Categories and
                // Uncategorized Sites are compared with the labels PopulateCategorySite put in
                // Value.
                itemToAdd = ddlCategories.SelectedValue.ToLower();
            }

            if (!selectText)
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row["Value"].ToString().ToLower().Equals(itemToAdd))
                    {
                        contained = true;
                        break;
                    }
                }

                if (contained)
                {
                    lblErrorCatSite.Text = "Site/Category has already been added.";
                    return;
                }

                DataRow row1 = table.NewRow();

                // add URL to list
                row1 = table.NewRow();
                switch (ddlURLCat.SelectedValue)
                {
                    case "Site":
                        row1["Icon"] = "images/site16.gif";
                        row1["ItemType"] = "Site";
                        row1["Value"] = txtSite.Text;
                        break;
                    case "Category":
                        row1["Icon"] = "images/sitecategories16.gif";
                        row1["ItemType"] = "Category";
                        row1["Value"] = ddlCategories.SelectedValue;
                        break;
                }
                row1["Delete"] = "images/remove16.gif";

                table.Rows.Add(row1);
                // Rebinding re-sorts the table, so the new row lands in ItemType/Value order
                // rather than at the end.
                PopulateCategorySiteList();
            }
        }

        protected void GVSiteCat_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // Same delete-image wiring as the other grids, and like the notifications grid
                    // it does not check the button for null.
                    ImageButton ImageDelete = (ImageButton)e.Row.FindControl("btnCatSiteDelete");
                    ImageDelete.Attributes.Add("onmouseover", "this.src='Images/removelight16.gif';");
                    ImageDelete.Attributes.Add("onmouseout", "this.src='Images/remove16.gif';");
                    ImageDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void GVSiteCat_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable table = Session["SiteCatList"] as DataTable;
                // Removes by grid index, which lines up with the session table because
                // PopulateCategorySiteList stores the sorted copy that the grid shows.
                table.Rows.RemoveAt(e.RowIndex);
                PopulateCategorySiteList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
    }
}
