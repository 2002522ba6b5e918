/*
 * Edits a permanent and a temporary whitelist on one page. On first load both lists are read from
 * the configuration database and reshaped into grid tables kept in session as WhiteListPerm and
 * WhiteListTemp. Every add, delete and clear changes only those session tables, rebinds the grid
 * and shows an unsaved-settings banner. Saving writes both tables back and then notifies the
 * native library; cancelling reloads from the database, dropping pending edits. Temporary entries
 * get an expiry time from the hours entered, and entries already past it are left out when
 * loading.
 */
using System;
using System.Data;
using System.Configuration;
using System.Collections.Generic;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Collections;
using System.Runtime.InteropServices;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.ActiveDirectory;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class Whitelist : SuperPage
    {
        #region DLL Inports
        /// <summary>
        /// Native entry point from wmlh.dll; SaveConfiguration calls it with LiveRules after
        /// writing both lists and only logs the integer it returns.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);
        #endregion

        #region WebMonitor_Events
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Setup runs only on the first request; postback handlers then work from the
                // session tables that LoadConfiguration fills here.
                if (!IsPostBack)
                {
                    // Prefills the site box only when the query string has hidden=1 and a
                    // HiddenURL session value exists; checking the session value first avoids
                    // calling ToString on null.
                    if( Session["HiddenURL"] != null && Request.QueryString["hidden"] != null && Request.QueryString["hidden"].Equals("1"))
                    {
                        txtUsersSite.Text = Session["HiddenURL"].ToString();
                    }

                    grdList.EmptyDataText = "No records available.";

                    cboUserTypes.Items.Clear();
                    cboTempUser.Items.Clear();

                    cboUserTypes.Items.Clear();
                    // The item values user, ip and site are the strings the add and selection
                    // handlers compare against and the ItemType values stored in the permanent
                    // table; site is preselected.
                    ListItem li = new ListItem("User", "user");
                    cboUserTypes.Items.Add(li);
                    li = new ListItem("Client IP", "ip");
                    cboUserTypes.Items.Add(li);
                    li = new ListItem("Site", "site");
                    cboUserTypes.Items.Add(li);
                    cboUserTypes.SelectedValue = "site";

                    // The temporary list accepts only user and ip; user comes first, and
                    // ClearPopupFields restores it as the default.
                    cboTempUser.Items.Clear();
                    li = new ListItem("User", "user");
                    cboTempUser.Items.Add(li);
                    li = new ListItem("IP", "ip");
                    cboTempUser.Items.Add(li);

                    LoadConfiguration();

                    // With anonymization on, the button for adding temporary entries is hidden and
                    // the explanatory label text is replaced.
                    if (Helpers.AnonymizationHelper.AnonymizationEnabled(Context)) {
                        btnAddTempWhitelist.Visible = false;
                        Label1.Text = "This list includes the sites that were approved from the LANDETRO WebMonitor Quarantine.";
                    }
                }
            }
            catch (Exception ex)
            {
                // Setup failures are only logged; the page still renders with whatever was set
                // before the exception.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Buttons_Action
        private void ShowErrorNote(string p_sErrorMessage)
        {
            // Backslashes are doubled first so the backslashes added for quotes are not doubled
            // again; quotes are escaped and line breaks become spaces so the text stays one valid
            // single-quoted script literal. Example: it's plus a newline plus gone becomes it\'s
            // gone. A null message gives an empty one.
            string l_sEscaped = (p_sErrorMessage ?? String.Empty).Replace("\\", "\\\\").Replace("'", "\\'").Replace("\r", " ").Replace("\n", " ");
            // Scripts in ResponseScripts run in the browser after the response, so the named
            // function must exist in the page's client script.
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + l_sEscaped + "');");
        }

        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        /// <summary>
        /// These pairs work like the error note: Display queues a client call showing the banner
        /// used after a save (MB) or for unsaved edits (AB), Hide queues one removing it; every
        /// caller in this page passes fixed text.
        /// </summary>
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

        protected void btnApply_Click(object sender, EventArgs e)
        {
            // When CheckForLiveRules reports true for this request nothing is written, and the
            // session edits stay pending so the user can retry.
            if (FileHelper.CheckForLiveRules(this.Request))
            {
                this.ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                return;
            }

            SaveConfiguration();
        }

        protected void btnCancel_Click(object sender, EventArgs e)
        {
            // Reloading replaces both session tables from the database, discarding every unsaved
            // add and delete.
            LoadConfiguration();
        }

        protected void cboUser_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                // The typed text, trimmed, is passed to ADUserList and each returned name is
                // appended as a combo item. On failure the error is logged and the combo keeps any
                // items already added.
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("AD Users requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");

                // Retrieve a RadComboBox instance; note we cast the o parameter
                RadComboBox combo = (RadComboBox)o;

                // populate the RadComboBox with items from a generic List
                // each step, ItemsRequested is raised to populate the combo
                ADUserList moItems = new ADUserList(e.Text.Trim());

                foreach (string item in moItems.UserList)
                {
                    RadComboBoxItem comboItem = new RadComboBoxItem(item);
                    combo.Items.Add(comboItem);
                }

            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        #region GUI_Controls_Management_LoadConfiguration and SaveConfiguration
        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();

                // Cleared first so that if loading throws, no permanent table is in session and
                // SaveConfiguration skips it instead of writing a stale one.
                Session["WhiteListPerm"] = null;

                DebugHelper.LogInfo("Calling list helper.", "LANDETRO.WebMonitor.GUI");

                // One BlackWhitelist object serves both reads: it starts on the permanent table
                // and its TableName is switched to the temporary table before GetTempList.
                LANDETRO.WebMonitor.DataHandler.BlackWhitelist l_oBlackWhitelist = new LANDETRO.WebMonitor.DataHandler.BlackWhitelist(DBHelper.GetConfigurationDBPath(Request), "tb_WhitelistPermItems");

                // The raw rows are reshaped into grid tables before storing; the Populate calls
                // below then replace these session tables with sorted copies.
                Session["WhiteListPerm"] = this.LoadWhiteListPerm(l_oBlackWhitelist.GetPermList()); 

                l_oBlackWhitelist.TableName = "tb_WhitelistTempItems";
                Session["WhiteListTemp"] = this.LoadWhiteListTemp(l_oBlackWhitelist.GetTempList()); 

                PopulatePermanentWhiteList();
                PopulateTemporaryWhiteList();
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error loading configuration! " + ex.Message);

                // After a failed load all four action buttons are disabled and styled as disabled,
                // so no save or add can run against missing session data.
                btnSave.Enabled = false;
                btnCancel.Enabled = false;
                btnAddTempWhitelist.Enabled = false;
                btnUsersAdd.Enabled = false;

                btnSave.CssClass = "button button_disabled";
                btnCancel.CssClass = "button button_disabled";
                btnAddTempWhitelist.CssClass = "button button_disabled";
                btnUsersAdd.CssClass = "button button_disabled";

                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void SaveConfiguration()
        {
            try
            {
                HideErrorNote();

                // Only the session tables are saved, so rows are written exactly as the add and
                // delete handlers left them; a null table, as after a failed load, is skipped.
                DataTable l_dtUsersTable = Session["WhiteListPerm"] as DataTable;
                LANDETRO.WebMonitor.DataHandler.BlackWhitelist l_oWhitelist = new LANDETRO.WebMonitor.DataHandler.BlackWhitelist(DBHelper.GetConfigurationDBPath(Request), "tb_WhitelistPermItems"); 

                if (l_dtUsersTable != null)
                {
                    l_oWhitelist.SavePermListItems(l_dtUsersTable);
                }

                l_dtUsersTable = Session["WhiteListTemp"] as DataTable;
                if (l_dtUsersTable != null)
                {
                    l_oWhitelist.TableName = "tb_WhitelistTempItems";
                    l_oWhitelist.SaveTempListItems(l_dtUsersTable);
                }

                // Runs only after both tables are written; the return value is logged but does not
                // change the outcome, and the success note appears whenever no exception was
                // raised.
                int ret = ConfigChanged("LiveRules");
                DebugHelper.LogInfo("ConfigChanged returned: " + ret.ToString(), "LANDETRO.WebMonitor.GUI");
                
                ShowSaveSuccessfulNote("Settings Saved");
            }
            catch (Exception ex)
            {
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region GUI_Controls_Management_Functions_PermanentWhiteList
        private void PopulatePermanentWhiteList()
        {
            try
            {
                DataTable l_dt = Session["WhiteListPerm"] as DataTable;

                DataView l_dv = l_dt.DefaultView;
                l_dv.Sort = "[" + l_dt.Columns[2].ColumnName + "],[" + l_dt.Columns[1].ColumnName + "] asc";

                // ToTable copies the rows in sorted order and that copy replaces the session
                // table. The grid is bound to the original, but binding a DataTable goes through
                // its DefaultView, which carries the same sort, so grid row positions match the
                // row indexes the delete handler uses.
                DataTable l_dtSorted = l_dt.DefaultView.ToTable();

                Session["WhiteListPerm"] = l_dtSorted;

                grdList.DataSource = l_dt;
                grdList.DataBind();
            }
            catch (Exception ex)
            {
                // Errors, including a missing session table, are logged and the grid is left as it
                // was.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void grdList_RowDeleting(object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable l_dtUsersTable = Session["WhiteListPerm"] as DataTable;
                // Removes by the grid's row index from the sorted session table, which lines up
                // because both follow the same sort; the change stays in session until saved.
                l_dtUsersTable.Rows.RemoveAt(e.RowIndex);

                PopulatePermanentWhiteList();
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
                // Only data rows hold the btnDelete button, so header and footer rows are skipped
                // before the cast. Hovering swaps the image and the click shows the
                // unsaved-settings banner before the delete postback.
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    ImageButton ibtnTmp = (ImageButton)e.Row.FindControl("btnDelete");
                    ibtnTmp.Attributes.Add("onmouseover", "this.src='Images/remove_light.gif';");
                    ibtnTmp.Attributes.Add("onmouseout", "this.src='Images/remove.gif';");
                    ibtnTmp.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Converts database rows into the grid table. Value plus ItemType is the primary key, so
        /// two stored rows with the same pair throw, and the error is passed on to the caller.
        /// </summary>
        private DataTable LoadWhiteListPerm(DataTable p_WhiteListPerm)
        {
            DataTable l_WhiteListPerm = null;
            try
            {
                l_WhiteListPerm = new DataTable("table");

                DataColumn column = new DataColumn("Icon", typeof(string));
                l_WhiteListPerm.Columns.Add(column);
                column = new DataColumn("Value", typeof(string));
                l_WhiteListPerm.Columns.Add(column);
                column = new DataColumn("ItemType", typeof(string));
                l_WhiteListPerm.Columns.Add(column);
                column = new DataColumn("Delete", typeof(string));
                l_WhiteListPerm.Columns.Add(column);

                // Primary key columns cannot hold null, so a stored row whose item_type is none of
                // user, ip or site leaves ItemType null and Rows.Add throws, failing the whole
                // load.
                l_WhiteListPerm.PrimaryKey = new DataColumn[] { l_WhiteListPerm.Columns["Value"], l_WhiteListPerm.Columns["ItemType"] };
                
                DataRow l_NewDataRow;

                for (int i = 0; i < p_WhiteListPerm.Rows.Count; i++)
                {
                    // The cast requires name to be a string; a database null throws here.
                    string l_sValue = (string)p_WhiteListPerm.Rows[i]["name"];
                    string l_sItemType = p_WhiteListPerm.Rows[i]["item_type"].ToString();

                    l_NewDataRow = l_WhiteListPerm.NewRow();

                    switch (l_sItemType)
                    {
                        case "user":
                            l_NewDataRow["Icon"] = "images/singleuser16.gif";
                            l_NewDataRow["ItemType"] = "user";
                            break;
                        case "ip":
                            l_NewDataRow["Icon"] = "images/singleip16.gif";
                            l_NewDataRow["ItemType"] = "ip";
                            break;
                        case "site":
                            l_NewDataRow["Icon"] = "images/site16.gif";
                            l_NewDataRow["ItemType"] = "site";
                            break;
                        default:
                            break;
                    }

                    l_NewDataRow["Value"] = l_sValue;
                    l_NewDataRow["Delete"] = "images/remove.gif";

                    l_WhiteListPerm.Rows.Add(l_NewDataRow);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                // Rethrown so LoadConfiguration's handler shows the error and disables the buttons
                // instead of showing a partial list.
                throw;
            }

            return l_WhiteListPerm;
        }
        #endregion

        #region Permanent_Whitelist_User_Type_Selection_Changed
        protected void cboUserTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Shows only the input for the chosen type and clears it; the other inputs are
                // hidden but keep their text.
                if (cboUserTypes.SelectedValue == "user")
                {
                    cboUsersUser.Text = String.Empty;
                    cboUsersUser.Visible = true;
                    txtUsersIP.Visible = false;
                    txtUsersSite.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "ip")
                {
                    cboUsersUser.Visible = false;
                    txtUsersIP.Text = String.Empty;
                    txtUsersIP.Visible = true;
                    txtUsersSite.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "site")
                {
                    cboUsersUser.Visible = false;
                    txtUsersIP.Visible = false;
                    txtUsersSite.Text = String.Empty;
                    txtUsersSite.Visible = true;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Add_new_user_IP_site_to_permanent_List
        protected void btnUsersAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool l_bValid = false;
                // The primary key is assigned here because Rows.Contains needs one to look up the
                // Value and ItemType pair and throws without it.
                DataTable l_dtUsersTable = Session["WhiteListPerm"] as DataTable;
                DataRow l_NewDataRow = l_dtUsersTable.NewRow();
                l_dtUsersTable.PrimaryKey = new DataColumn[] { l_dtUsersTable.Columns["Value"], l_dtUsersTable.Columns["ItemType"] };

                if (l_dtUsersTable != null)
                {
                    if (cboUserTypes.SelectedValue == "user")
                    {
                        // Each branch checks for a duplicate first and then for a usable value;
                        // only a new, non-empty entry (for ip, a valid address) sets l_bValid.
                        if (l_dtUsersTable.Rows.Contains(new object[2] { cboUsersUser.Text.Trim(), "user" }))
                        {
                            l_bValid = false;
                            lblUsersError.Text = "User is already in the Whitelist!<br />";
                        }
                        else if (cboUsersUser.Text.Trim() != "")
                        {
                            l_NewDataRow["Icon"] = "images/singleuser16.gif";
                            l_NewDataRow["ItemType"] = "user";
                            l_NewDataRow["Value"] = cboUsersUser.Text.Trim();
                            l_NewDataRow["Delete"] = "images/remove.gif";
                            l_bValid = true;
                        }
                        else
                        {
                            l_bValid = false;
                            lblUsersError.Text = "Invalid User!<br />";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "ip")
                    {
                        if (l_dtUsersTable.Rows.Contains(new object[2] { txtUsersIP.Text.Trim(), "ip" }))
                        {
                            l_bValid = false;
                            lblUsersError.Text = "IP is already in the Whitelist!<br />";
                        }
                        else if (ValidatorMethods.IPValid(txtUsersIP.Text.Trim()))
                        {
                            l_NewDataRow["Icon"] = "images/singleip16.gif";
                            l_NewDataRow["ItemType"] = "ip";
                            l_NewDataRow["Value"] = txtUsersIP.Text.Trim();
                            l_NewDataRow["Delete"] = "images/remove.gif";
                            l_bValid = true;
                        }
                        else
                        {
                            l_bValid = false;
                            lblUsersError.Text = "Invalid IP Address!<br />";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "site")
                    {
                        // Rows.Contains compares strings with the DataTable's default
                        // case-insensitive setting, so Example.com counts as a duplicate of an
                        // existing example.com.
                        if (l_dtUsersTable.Rows.Contains(new object[2] { txtUsersSite.Text.Trim(), "site" }))
                        {
                            l_bValid = false;
                            lblUsersError.Text = "Site is already in the Whitelist!<br />";
                        }
                        else if (txtUsersSite.Text.Trim() != "")
                        {
                            l_NewDataRow["Icon"] = "images/site16.gif";
                            l_NewDataRow["ItemType"] = "site";
                            l_NewDataRow["Value"] = txtUsersSite.Text.Trim();
                            l_NewDataRow["Delete"] = "images/remove.gif";
                            l_bValid = true;
                        }
                        else
                        {
                            l_bValid = false;
                            lblUsersError.Text = "Invalid Site!<br />";
                        }
                    }

                    // Nothing is added for an invalid entry: the error text set above stays in
                    // lblUsersError and the inputs keep their values for correction.
                    if (l_bValid)
                    {
                        l_dtUsersTable.Rows.Add(l_NewDataRow);

                        // ClearFields also empties lblUsersError, removing any earlier error
                        // message.
                        ClearFields();
                        PopulatePermanentWhiteList();

                        ShowAttentionNote("This page has unsaved settings");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void ClearFields()
        {
            cboUsersUser.Text = String.Empty;
            txtUsersIP.Text = String.Empty;
            txtUsersSite.Text = String.Empty;
            lblUsersError.Text = String.Empty;
        }

        #endregion

        #region GUI_Controls_Management_Functions_TemporaryWhiteList
        private void PopulateTemporaryWhiteList()
        {
            try
            {
                DataTable l_dt = Session["WhiteListTemp"] as DataTable;

                // Sorts by column 4, Hours, which holds text, so the order is a string comparison:
                // 12.5 comes before 3.0.
                DataView l_dv = l_dt.DefaultView;
                l_dv.Sort = "[" + l_dt.Columns[4].ColumnName + "] asc";

                DataTable l_dtSorted = l_dt.DefaultView.ToTable();

                // As with the permanent list, the sorted copy replaces the session table so that
                // grid indexes used by the delete handler match it.
                Session["WhiteListTemp"] = l_dtSorted;

                // With anonymization on, each GrantTo keeps the text before its first semicolon,
                // and the rest is replaced by a hash of GrantToName. These rows belong to the
                // table just stored in session, so the session values change too.
                if(Helpers.AnonymizationHelper.AnonymizationEnabled(Context))
                {
                    DataTable modifiedTable = new DataTable();

                    foreach (DataRow ro in l_dtSorted.Rows)
                    {
                        string[] usergroup = ro[0].ToString().Split(';');
                        ro[0] = String.Format("{0}{1}{2}",
                            usergroup[0],
                            ";",
                            Helpers.AnonymizationHelper.HashUser(ro[1].ToString()));
                    }
                }

                RadGridTempWhitelist.DataSource = l_dtSorted;
                RadGridTempWhitelist.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private DataTable LoadWhiteListTemp(DataTable p_WhiteListTemp) //WhiteListTemp
        {
            DataTable l_WhiteListTemp = null;
            try
            {
                l_WhiteListTemp = new DataTable("table");

                DataColumn column = new DataColumn("GrantTo", typeof(string));
                l_WhiteListTemp.Columns.Add(column);
                column = new DataColumn("GrantToName", typeof(string));
                l_WhiteListTemp.Columns.Add(column);
                column = new DataColumn("GrantType", typeof(string));
                l_WhiteListTemp.Columns.Add(column);
                column = new DataColumn("AccessTo", typeof(string));
                l_WhiteListTemp.Columns.Add(column);
                column = new DataColumn("Hours", typeof(string));
                l_WhiteListTemp.Columns.Add(column);
                column = new DataColumn("Delete", typeof(string));
                l_WhiteListTemp.Columns.Add(column);
                column = new DataColumn("TTL", typeof(string));
                l_WhiteListTemp.Columns.Add(column);
                
                DataRow l_NewDataRow;
                // Collects the indexes of rows whose time has run out.
                ArrayList l_arrNonExpired = new ArrayList();
                for (int i = 0; i < p_WhiteListTemp.Rows.Count; i++)
                {
                    string l_sName = (string)p_WhiteListTemp.Rows[i]["grant_name"];
                    string l_sGrantType = p_WhiteListTemp.Rows[i]["grant_type"].ToString();
                    l_NewDataRow = l_WhiteListTemp.NewRow();

                    // The ttl must be a string Convert.ToDateTime can parse, and remaining time is
                    // measured against local now. Example: a ttl 2 hours 30 minutes ahead gives
                    // 2.5 and Hours shows 2.5; a ttl now or in the past gives zero or less and the
                    // row is left out.
                    DateTime l_TTL = Convert.ToDateTime((string)p_WhiteListTemp.Rows[i]["ttl"]);
                    DateTime l_CurrTime = DateTime.Now;
                    TimeSpan l_difference = l_TTL - l_CurrTime;
                    if (l_difference.TotalHours > 0)
                    {
                        l_NewDataRow["Hours"] = string.Format("{0:N1}", l_difference.TotalHours);
                        switch (l_sGrantType)
                        {
                            case "user":
                                // The name is HTML-encoded only for display in GrantTo;
                                // GrantToName keeps the raw text that the anonymization hash uses.
                                l_NewDataRow["GrantTo"] = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + HttpUtility.HtmlEncode(l_sName);
                                l_NewDataRow["GrantType"] = "user";
                                break;
                            case "ip":
                                l_NewDataRow["GrantTo"] = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + HttpUtility.HtmlEncode(l_sName);
                                l_NewDataRow["GrantType"] = "ip";
                                break;
                            // An unknown grant_type still adds the row, but with GrantTo and
                            // GrantType left null.
                            default:
                                break;
                        }

                        l_NewDataRow["GrantToName"] = l_sName;
                        l_NewDataRow["AccessTo"] = (string)p_WhiteListTemp.Rows[i]["access"];
                        l_NewDataRow["Delete"] = "images/remove.gif";
                        l_NewDataRow["TTL"] = (string)p_WhiteListTemp.Rows[i]["ttl"];

                        l_WhiteListTemp.Rows.Add(l_NewDataRow);
                    }
                    else
                    {
                        l_arrNonExpired.Add(i); //gather temp items that has expired
                    }
                }

                //delete the items in the source datatable that have expired
                foreach (int index in l_arrNonExpired)
                    p_WhiteListTemp.Rows[index].Delete();
            }
            catch (Exception ex)
            {
                // Failures are logged and the table built so far is returned, unlike the permanent
                // load, which rethrows.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return l_WhiteListTemp;
        }

        protected void RadGridTempWhitelist_DeleteCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                DataTable l_dtAccessTable = Session["WhiteListTemp"] as DataTable;

                // Removes by the grid item's index in the sorted session table; the change stays
                // unsaved until Save.
                l_dtAccessTable.Rows.RemoveAt(e.Item.ItemIndex);

                this.PopulateTemporaryWhiteList();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void RadGridTempWhitelist_ItemCommand(object source, GridCommandEventArgs e)
        {
        }

        protected void RadGridTempWhitelist_ItemEvent(object sender, GridItemEventArgs e)
        {
            try
            {
                //change up mouse over images
                ImageButton img = (ImageButton)e.Item.FindControl("imgRemove");
                // FindControl returns null for items without imgRemove, such as header and footer
                // items, so only data rows get the hover images and the unsaved-settings banner on
                // click.
                if (img != null)
                {
                    img.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/removelight16.gif';");
                    img.Attributes.Add("OnMouseOut", "this.src='images/remove16.gif';");
                    img.Attributes.Add("OnClick", "DisplayAB('This page has unsaved settings');");
                    img.ToolTip = "Remove From List";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void RadGridTempWhitelist_ItemDataBound(object sender, GridItemEventArgs e)
        {

        }
        #endregion

        #region Temporary_Whitelist_User_Type_Selection_Changed
        protected void cboTempUser_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Same pattern as the permanent list: show and clear the chosen input, hide the
                // other.
                if (cboTempUser.SelectedValue == "user")
                {
                    cboUser.Text = String.Empty;
                    cboUser.Visible = true;
                    txtTempIP.Visible = false;
                }
                else if (cboTempUser.SelectedValue == "ip")
                {
                    cboUser.Visible = false;
                    txtTempIP.Text = String.Empty;
                    txtTempIP.Visible = true;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Add_new_user_IP_site_to_temporary_List
        protected void btnTempAdd_Click(object sender, EventArgs e)
        {
            try
            {
                // When validation fails nothing is added and lblError is shown; the popup stays
                // open because its hide script is queued only on success.
                if (IsPopupValid())
                {
                    lblError.Visible = false;
                    // Builds the row in the shape LoadWhiteListTemp produces, except that Hours
                    // keeps the typed text, such as 5, not a one-decimal value such as 5.0.
                    DataTable l_dtGrantAccess = Session["WhiteListTemp"] as DataTable;
                    DataRow l_NewDataRow = l_dtGrantAccess.NewRow();

                    if (cboTempUser.SelectedValue == "user")
                    {
                        l_NewDataRow["GrantTo"] = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + HttpUtility.HtmlEncode(cboUser.Text.Trim());
                        l_NewDataRow["GrantType"] = "user";
                        l_NewDataRow["GrantToName"] = cboUser.Text.Trim();
                    }
                    else if (cboTempUser.SelectedValue == "ip")
                    {
                        l_NewDataRow["GrantTo"] = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + HttpUtility.HtmlEncode(txtTempIP.Text.Trim());
                        l_NewDataRow["GrantType"] = "ip";
                        l_NewDataRow["GrantToName"] = txtTempIP.Text.Trim();
                    }

                    l_NewDataRow["AccessTo"] = txtTempAccessTo.Text.Trim();
                    l_NewDataRow["Hours"] = txtTempHours.Text.Trim();
                    l_NewDataRow["Delete"] = "images/remove.gif";

                    DateTime l_TTL = DateTime.Now; 
                    int l_iHoursValue = 0;
                    // The TTL is now plus the whole hours entered, stored in the sortable
                    // yyyy-MM-ddTHH:mm:ss form that LoadWhiteListTemp parses back. Example: 5
                    // entered at 10:00 gives 15:00 that day. IsPopupValid has already rejected
                    // text that does not parse, so the zero fallback is not reached.
                    Int32.TryParse(txtTempHours.Text.Trim(), out l_iHoursValue);
                    l_TTL = l_TTL.AddHours(l_iHoursValue);
                    l_NewDataRow["TTL"] = l_TTL.ToString("s");

                    l_dtGrantAccess.Rows.Add(l_NewDataRow);

                    PopulateTemporaryWhiteList();
                    ClearPopupFields();
                    ShowAttentionNote("This page has unsaved settings");
                    // Closes the client popup only after a successful add.
                    RadAjaxManager.ResponseScripts.Add("HidePopup('grantAccessPopupMask', 'grantAccessPopupShadow', 'grantAccessPopupWindow', 'GRANTTEMPACCESS');");
                }
                else
                {
                    lblError.Visible = true;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private bool IsPopupValid()
        {
            bool l_bValid = false;
            try
            {
                // Requires the name or IP, the access text and the hours to be non-empty; for ip
                // the address must also pass IPValid, which is checked after the emptiness test
                // and overrides it.
                if (cboTempUser.SelectedValue == "user")
                {
                    if ((cboUser.Text.Trim() != String.Empty) && (txtTempAccessTo.Text.Trim() != String.Empty) && (txtTempHours.Text.Trim() != String.Empty))
                    {
                        l_bValid = true;
                    }
                }
                else if (cboTempUser.SelectedValue == "ip")
                {
                    if ((txtTempIP.Text.Trim() != String.Empty) && (txtTempAccessTo.Text.Trim() != String.Empty) && (txtTempHours.Text.Trim() != String.Empty))
                    {
                        l_bValid = true;
                    }
                    if ( ! ValidatorMethods.IPValid(txtTempIP.Text.Trim()) )
                    {
                        l_bValid = false;
                    }
                }

                string l_sHoursValue = txtTempHours.Text.Trim();
                int l_iHoursValue = 1;
                // TryParse sets 0 whenever parsing fails, so the initial 1 never survives: text
                // such as abc or 1.5 counts as 0 and fails, as does 0 itself.
                Int32.TryParse(l_sHoursValue, out l_iHoursValue);
                if (l_iHoursValue == 0)
                {
                    l_bValid = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return l_bValid;
        }

        protected void btnTempCancel_Click(object sender, EventArgs e)
        {
            ClearPopupFields();
        }

        private void ClearPopupFields()
        {
            txtTempAccessTo.Text = String.Empty;
            txtTempHours.Text = String.Empty;
            txtTempIP.Text = String.Empty;
            cboUser.Text = String.Empty;
            // Resets the popup to user mode, with the same visibility
            // cboTempUser_SelectedIndexChanged sets for user.
            cboTempUser.SelectedValue = "user";
            cboUser.Visible = true;
            txtTempIP.Visible = false;
        }

        #endregion

        protected void btnDeleteAll_Click(object sender, EventArgs e)
        {
            try
            {
                DataTable l_dtAccessTable = Session["WhiteListTemp"] as DataTable;
                // Clears only when there are rows, so an empty list does not raise the
                // unsaved-settings banner.
                if (l_dtAccessTable.Rows.Count > 0)
                {
                    l_dtAccessTable.Rows.Clear();
                    this.PopulateTemporaryWhiteList();
                    ShowAttentionNote("This page has unsaved settings");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void cboUsersUser_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                // Same lookup as cboUser_ItemsRequested, serving the user combo of the permanent
                // list.
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("AD Users requested: " + e.Text.Trim(), "LANDETRO.WebMonitor.GUI");

                // Retrieve a RadComboBox instance; note we cast the o parameter
                RadComboBox combo = (RadComboBox)o;

                // populate the RadComboBox with items from a generic List
                // each step, ItemsRequested is raised to populate the combo
                ADUserList moItems = new ADUserList(e.Text.Trim());

                foreach (string item in moItems.UserList)
                {
                    RadComboBoxItem comboItem = new RadComboBoxItem(item);
                    combo.Items.Add(comboItem);
                }

            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
    }
}
