/*
 * Edits a blacklist of users, client IPs and sites kept as a DataTable in session.
 * LoadConfiguration reads tb_BlacklistItems into a four-column table (Icon, Value, ItemType,
 * Delete) and PopulateList sorts it, stores the sorted copy back in session and binds the grid.
 * Adding and deleting change only that session table. Apply writes it to the database and then
 * calls ConfigChanged, and Cancel reloads from the database, discarding those edits. Every handler
 * catches and logs its own exceptions, so a failure leaves the page rendered with whatever state
 * it had reached.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.ActiveDirectory;
using System.Runtime.InteropServices;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class Blacklist : SuperPage
    {
        #region -- DLL Imports ---

        /// <summary>
        /// Native state query; on this page it is only called with 3, whose result is compared
        /// against 3 and 4 in Page_Load.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);

        /// <summary>
        /// Native notification sent after the list is saved; its integer result is written to the
        /// log and does not change what the user sees.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        #endregion

        #region --- Initialization ---

        /// <summary>
        /// Setup runs only on the first request. Postbacks rely on the session table and on the
        /// controls keeping their state between requests.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    int nLicenseState = GetState(3);
                    // Only license states 3 and 4 are blocked here; antivirus state is not checked
                    // on this page.
                    if ((nLicenseState == 4) || (nLicenseState == 3)) //Cannot save unless fully licensed
                    {
                        Response.Redirect("Unlicensed.htm");
                    }
                    // Shown by the grid when the session table has no rows, for example after the
                    // last item is deleted.
                    grdList.EmptyDataText = "No records available.";
                    // The three values user, ip and site must match the ItemType strings that
                    // LoadConfiguration, the Contains checks and the SelectedIndexChanged handler
                    // compare against. Clearing first keeps the list at exactly three entries.
                    cboUserTypes.Items.Clear();
                    ListItem item = new ListItem("User", "user");
                    this.cboUserTypes.Items.Add(item);
                    item = new ListItem("Client IP", "ip");
                    this.cboUserTypes.Items.Add(item);
                    item = new ListItem("Site", "site");
                    this.cboUserTypes.Items.Add(item);
                    // Site is the initial type, so the site textbox must be the visible input in
                    // the markup to match.
                    cboUserTypes.SelectedValue = "site";
                    LoadConfiguration();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        #region --- Control Fx ---
        /// <summary>
        /// Queued on the RadAjaxManager so the banner script runs when the response reaches the
        /// browser. Error texts here can include exc.Message, which is why the text is encoded
        /// before it goes inside the quotes.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        /// <summary>
        /// Callers on this page pass only fixed text, such as "Settings Saved".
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
        /// Used after a successful add, because the new row exists only in session until Apply.
        /// </summary>
        private void ShowAttentionNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }
        #endregion

        #region --- Grid ---

        /// <summary>
        /// Rebinds the grid from the session table. If the session entry is missing, dtSorted is
        /// null, the exception is logged and the grid keeps its previous rows.
        /// </summary>
        private void PopulateList()
        {
            try
            {
                // The working list lives in session between postbacks and is written to the
                // database only on Apply.
                DataTable dtSorted = (Session["Blacklist"]) as DataTable;

                // Columns are addressed by position: index 2 is ItemType and index 1 is Value,
                // following the order LoadConfiguration creates them in. Example: (site,b),
                // (ip,a), (site,a) sort to (ip,a), (site,a), (site,b).
                DataView dv = dtSorted.DefaultView;
                // Sorts by ItemType then Value. The sorted copy replaces the session table so grid
                // row indexes match session row indexes.
                dv.Sort = "[" + dtSorted.Columns[2].ColumnName + "],[" + dtSorted.Columns[1].ColumnName + "] asc";
                // ToTable makes a new table, so earlier references to the session table go stale
                // after this call.
                DataTable sortedDt = dtSorted.DefaultView.ToTable();
                Session["Blacklist"] = sortedDt;
                grdList.DataSource = sortedDt;
                grdList.DataBind();
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Removes the clicked row from the session table and rebinds. Nothing reaches the database
        /// until Apply.
        /// </summary>
        protected void grdList_RowDeleting(
                            object sender, GridViewDeleteEventArgs e)
        {
            try
            {
                DataTable dt = (Session["Blacklist"]) as DataTable;
                // RowIndex is the grid position. It stays valid only because PopulateList keeps
                // the session table in the grid's order.
                dt.Rows.RemoveAt(e.RowIndex);
                PopulateList();
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Wires client-side behaviour onto each data row's delete button. Header and footer rows
        /// are skipped.
        /// </summary>
        protected void grdList_RowDataBound(object sender, GridViewRowEventArgs e)
        {
            try
            {
                if (e.Row.RowType == DataControlRowType.DataRow)
                {
                    // The row template must contain a control named btnDelete. Without it the cast
                    // gives null, the next line throws, and the error is logged for that row.
                    ImageButton btnDelete = (ImageButton)e.Row.FindControl("btnDelete");
                    // Swaps the icon on hover between the light and normal remove images.
                    btnDelete.Attributes.Add("onmouseover", "this.src='Images/remove_light.gif';");
                    btnDelete.Attributes.Add("onmouseout", "this.src='Images/remove.gif';");
                    // Deleting changes only the session copy, so the unsaved-settings banner is
                    // shown on click.
                    btnDelete.OnClientClick = "DisplayAB('This page has unsaved settings');";
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion

        #region --- Form Controls ---

        /// <summary>
        /// Apply does no validation of its own. Entries were already checked when they were added,
        /// so it saves the session table as it stands.
        /// </summary>
        protected void btnApply_Click(object sender, EventArgs e)
        {
            // Same lock check as in save: no write while live rules are in place.
            if (FileHelper.CheckForLiveRules(Request))
            {
                ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                return;
            }
            SaveConfiguration();
        }


        /// <summary>
        /// Throws away unsaved session edits by reading the list again from the database.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadConfiguration();
        }

        #endregion

        #region --- Workings ---

        /// <summary>
        /// Builds the session table from the database. Its column order matters, because
        /// PopulateList sorts by column index.
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                HideErrorNote();
                // Cleared first so a failed load never leaves an earlier session list to be saved.
                Session["Blacklist"] = null;
                BlackWhitelist blackWlHelper = new BlackWhitelist(
                                                    DBHelper.GetConfigurationDBPath(Request), "tb_BlacklistItems");

                // Each returned row is read through its name and item_type columns.
                DataTable dtBlack = blackWlHelper.GetPermList();
                DataTable finalDt = new DataTable("table");

                DataColumn dc;
                dc = new DataColumn("Icon", typeof(string));
                finalDt.Columns.Add(dc);
                dc = new DataColumn("Value", typeof(string));
                finalDt.Columns.Add(dc);
                dc = new DataColumn("ItemType", typeof(string));
                finalDt.Columns.Add(dc);
                dc = new DataColumn("Delete", typeof(string));
                finalDt.Columns.Add(dc);

                // Value plus ItemType is the key, so the same text may appear once per type. A
                // duplicate pair in the database throws on Add and aborts the load.
                finalDt.PrimaryKey = new DataColumn[] {
                    finalDt.Columns["Value"], finalDt.Columns["ItemType"] };

                for (int t = 0; t < dtBlack.Rows.Count; t++)
                {
                    // Cast directly, so a null name in the database throws here, aborts the load
                    // and sends the page into the disabled state below.
                    string sKeyValue = (string)dtBlack.Rows[t]["name"];
                    // Read with ToString, so a null item_type becomes an empty string and matches
                    // no case in the switch.
                    string sKeyType = dtBlack.Rows[t]["item_type"].ToString();

                    DataRow dr = finalDt.NewRow();
                    // An item_type outside user, ip and site leaves Icon and ItemType null, so the
                    // row is added with a null key part.
                    switch (sKeyType)
                    {
                        case "user":
                            dr["Icon"] = "images/singleuser16.gif";
                            dr["ItemType"] = "user";
                            break;
                        case "ip":
                            dr["Icon"] = "images/singleip16.gif";
                            dr["ItemType"] = "ip";
                            break;
                        case "site":
                            dr["Icon"] = "images/site16.gif";
                            dr["ItemType"] = "site";
                            break;
                    }
                    dr["Value"] = sKeyValue;
                    // Icon and Delete hold image paths rather than list data. Only Value and
                    // ItemType form the key.
                    dr["Delete"] = "images/remove.gif";
                    finalDt.Rows.Add(dr);
                }

                // Stored before sorting; PopulateList replaces it with the sorted copy.
                Session["Blacklist"] = finalDt;
                PopulateList();
            }
            catch (Exception exc)
            {
                // Disables saving, cancelling and adding after a failed load. Session was already
                // cleared, so no partial list remains to be applied.
                ShowErrorNote("Error loading configuration! " + exc.Message);
                btnSave.Enabled = false;
                btnCancel.Enabled = false;
                btnUsersAdd.Enabled = false;
                btnSave.CssClass = "button button_disabled";
                btnCancel.CssClass = "button button_disabled";
                btnUsersAdd.CssClass = "button button_disabled";
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Hands the whole session table to SavePermListItems in one call, so deletions and
        /// additions are saved together.
        /// </summary>
        private void SaveConfiguration()
        {
            try
            {
                HideErrorNote();

                DataTable dtSaved = (Session["Blacklist"]) as DataTable;
                // With no session list nothing is written, but ConfigChanged still runs and
                // success is still shown.
                if (dtSaved != null)
                {
                    BlackWhitelist blackWlHelper = new BlackWhitelist(DBHelper.GetConfigurationDBPath(Request), "tb_BlacklistItems");
                    blackWlHelper.SavePermListItems(dtSaved);
                }

                // Passes "LiveRules" here, unlike the empty string used on the antivirus page. The
                // return value is only logged.
                int nResult = ConfigChanged("LiveRules");
                DebugHelper.LogInfo("ConfigChanged returned: " + nResult.ToString(), "LANDETRO.WebMonitor.GUI");
                
                ShowSaveSuccessfulNote("Settings Saved");
            }
            catch (Exception exc)
            {
                ShowErrorNote("Error updating configuration! " + exc.Message);
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Shows only the input for the chosen type and clears it. The inputs for the other types
        /// are hidden but keep their text, and a value other than the three leaves visibility
        /// unchanged.
        /// </summary>
        protected void cboUserTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (cboUserTypes.SelectedValue == "user")
                {
                    cboUsersUser.Text = string.Empty;
                    cboUsersUser.Visible = true;
                    txtUsersIP.Visible = false;
                    txtUsersSite.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "ip")
                {
                    cboUsersUser.Visible = false;
                    txtUsersIP.Text = string.Empty;
                    txtUsersIP.Visible = true;
                    txtUsersSite.Visible = false;
                }
                else if (cboUserTypes.SelectedValue == "site")
                {
                    cboUsersUser.Visible = false;
                    txtUsersIP.Visible = false;
                    txtUsersSite.Text = string.Empty;
                    txtUsersSite.Visible = true;
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnUsersAdd_Click(object sender, EventArgs e)
        {
            try
            {
                bool proceedAdd = false;
                DataTable dtSaved = (Session["Blacklist"]) as DataTable;
                DataRow newRow;

                //Validate KeyTable
                dtSaved.PrimaryKey = new DataColumn[] {
                        dtSaved.Columns["Value"], dtSaved.Columns["ItemType"] };

                // The key is reset on every add because the sorted copy made by ToTable does not
                // keep it.
                newRow = dtSaved.NewRow();
                if (dtSaved != null)
                {
                    if (cboUserTypes.SelectedValue == "user")
                    {
                        // Duplicate checks compare the trimmed text exactly, so the same value in
                        // a different case counts as new.
                        if (dtSaved.Rows.Contains(new string[] { cboUsersUser.Text.Trim(), "user" }))
                        {
                            proceedAdd = false;
                            this.lblUsersError.Text = "User is already in the Blacklist!<br />";
                        }
                        else if (cboUsersUser.Text.Trim() != string.Empty)
                        {
                            newRow["Icon"] = "images/singleuser16.gif";
                            newRow["ItemType"] = "user";
                            newRow["Value"] = cboUsersUser.Text.Trim();
                            newRow["Delete"] = "images/remove.gif";
                            proceedAdd = true;
                        }
                        else
                        {
                            proceedAdd = false;
                            this.lblUsersError.Text = "Invalid User!<br />";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "ip")
                    {
                        // Whether the text counts as an IP is decided entirely by
                        // ValidatorMethods.IPValid. Text that fails it gets the invalid-address
                        // message.
                        if (dtSaved.Rows.Contains(new string[] { txtUsersIP.Text.Trim(), "ip" }))
                        {
                            proceedAdd = false;
                            this.lblUsersError.Text = "IP is already in the Blacklist!<br />";
                        }
                        else if (ValidatorMethods.IPValid(txtUsersIP.Text.Trim()))
                        {
                            newRow["Icon"] = "images/singleip16.gif";
                            newRow["ItemType"] = "ip";
                            newRow["Value"] = txtUsersIP.Text.Trim();
                            newRow["Delete"] = "images/remove.gif";
                            proceedAdd = true;
                        }
                        else
                        {
                            proceedAdd = false;
                            this.lblUsersError.Text = "Invalid IP Address!<br />";
                        }
                    }
                    else if (cboUserTypes.SelectedValue == "site")
                    {
                        if (dtSaved.Rows.Contains(new string[] { txtUsersSite.Text.Trim(), "site" }))
                        {
                            proceedAdd = false;
                            this.lblUsersError.Text = "Site is already in the Blacklist!<br />";
                        }
                        else if (txtUsersSite.Text.Trim() != string.Empty)
                        {
                            newRow["Icon"] = "images/site16.gif";
                            newRow["ItemType"] = "site";
                            newRow["Value"] = txtUsersSite.Text.Trim();
                            newRow["Delete"] = "images/remove.gif";
                            proceedAdd = true;
                        }
                        else
                        {
                            proceedAdd = false;
                            this.lblUsersError.Text = "Invalid Site!<br />";
                        }
                    }

                    // proceedAdd is true only on a branch that filled every column of newRow. On
                    // the error paths the message is left in lblUsersError.
                    if (proceedAdd)
                    {
                        // The row is added only to the session table; Apply persists it.
                        dtSaved.Rows.Add(newRow);
                        // ClearFields also empties the error label, so a successful add removes
                        // any message left by an earlier failed attempt.
                        ClearFields();
                        PopulateList();
                        ShowAttentionNote("This page has unsaved settings");
                    }
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Clears all three inputs and the error label, whichever type is selected.
        /// </summary>
        private void ClearFields()
        {
            this.cboUsersUser.Text = string.Empty;
            this.txtUsersIP.Text = string.Empty;
            this.txtUsersSite.Text = string.Empty;
            this.lblUsersError.Text = string.Empty;
        }

        /// <summary>
        /// Fills the user combo with directory matches for the typed text. The names are appended
        /// to whatever items the request already holds, and if the lookup throws, the error is
        /// logged and no suggestions appear.
        /// </summary>
        protected void cboUsersUser_ItemsRequested(object o,
                                                    Telerik.Web.UI.RadComboBoxItemsRequestedEventArgs e)
        {
            try
            {
                // The typed search text is written to the info log for each request.
                DebugHelper.LogInfo("AD Users requested: " + e.Text.Trim(),"LANDETRO.WebMonitor.GUI");
                RadComboBox combo = (RadComboBox)o;

                // Suggestions are looked up in the directory from the typed text on each request.
                ADUserList adUsers = new ADUserList(e.Text.Trim());

                foreach (string sUserName in adUsers.UserList)
                {
                    RadComboBoxItem comboItem = new RadComboBoxItem(sUserName);                    
                    combo.Items.Add(comboItem);                    
                }                
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion
    }
}
