/*
 * Lists and edits the rules stored in the tb_DownloadControlPolicies table of the configuration
 * database, for rules with an order of 10000 or more. On first load the page checks the license
 * through a native library, reads the rules into an ArrayList of Rule objects sorted by descending
 * order, and keeps that list in Session["IMRules"]. Every later grid action (move up or down,
 * remove, enable toggle) changes only that session list and rebuilds the grid from it. Nothing
 * reaches the database until Save, which writes each rule back, deletes removed rules from the
 * related tables, and tells the native library the rules changed. Cancel reloads the list from the
 * database.
 */
using System;
using System.Web.UI;
using System.Collections;
using System.Data;
using System.Web.Security;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Net;
using System.Drawing;
using System.Runtime.InteropServices;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.GUI;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// The session key "IMRules" is shared by every method here, so LoadData must have filled it
    /// before any other method reads it.
    /// </summary>
    public class imControlRules : SuperPage
    {
        /// <summary>
        /// Set by the image-button Click handlers and read in RadGrid_ItemCommand. ASP.NET raises
        /// an ImageButton's Click before its command bubbles up to the grid, so the flags are
        /// already set when ItemCommand runs. A new page object is built for each request, so all
        /// four start false on every postback.
        /// </summary>
        private bool m_bUpClicked;
        private bool m_bEditClicked;
        private bool m_bRemoveClicked;
        private bool m_bCloneClicked;

        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Button btnSave;
        protected System.Web.UI.WebControls.Button btnCancel;
        protected System.Web.UI.WebControls.Label lblDescription;
        protected System.Web.UI.WebControls.Panel pnlError;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Panel pnlSaved;
        protected System.Web.UI.WebControls.Label lblSaveSuccessful;
        protected System.Web.UI.WebControls.Panel pnlAttentionNote;
        protected System.Web.UI.WebControls.Label lblAttentionNote;
        protected System.Web.UI.WebControls.Button btnAddRule;
        protected Telerik.Web.UI.RadGrid RadGrid;

        /// <summary>
        /// Calls into the native wmlh.dll. The string passed names what changed; the return value
        /// is only logged by btnSave_Click.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        /// <summary>
        /// Returns an int state for a numeric component ID from the native library; Page_Load reads
        /// it for IDs 2 and 3 to decide whether the page may be shown.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);

        /// <summary>
        /// On postbacks nothing is reloaded, because the rule list lives in session and the grid is
        /// rebuilt by the event handlers that change it.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Check licensing
                    int m_iExpired = GetState(3);
                    // The page redirects away when component 2 reports 0, or when component 3
                    // reports 3 or 4. Any other combination goes on to load the rules.
                    if (GetState(2) == 0 || m_iExpired == 3 || m_iExpired == 4)
                    {
                        // License is Gone or invalidated.
                        Response.Redirect("Unlicensed.htm");
                    }                        


                    // Load the data
                    this.LoadData();
                    // Populate the grid 
                    PopulateGrid();
                }
            }
            catch(Exception Ex)
            {
                // An exception here, including one from the native calls, is only logged and the
                // page renders without data.
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Reads every rule row and keeps only those with order 10000 or higher. Rows below that
        /// are never put into the session list, so Save never updates or deletes them.
        /// </summary>
        private void LoadData()
        {

            try
            {
                string sConfigurationDBPath = DBHelper.GetConfigurationDBPath(Request);

                ArrayList rules = new ArrayList();

                // build policy helper;
                PolicyHelper polRules = new PolicyHelper(sConfigurationDBPath, "tb_DownloadControlPolicies");

                // get rules
                DataTable table = polRules.GetPolicyList();


                foreach (DataRow DR in table.Rows)
                {
                    Rule r = new Rule();
                    // The order is read first so the filter below can skip a row before its other
                    // columns are converted.
                    r.RuleOrder = Convert.ToInt32(DR["order"]);

                    if (r.RuleOrder >= 10000)
                    {
                        r.RuleID = DR["id"].ToString();
                        r.RuleName = DR["name"].ToString();
                        r.RuleEnabled = Convert.ToBoolean(DR["enabled"]);
                        r.RuleDeleted = false;
                        r.RuleOrder = Convert.ToInt32(DR["order"]);
                        rules.Add(r);
                    }
                }

                // Sorted highest order first. UpdateRuleOrder later assigns orders by list index
                // on the same principle, so index 0 is always the highest order.
                RuleComparer rc = new RuleComparer(Enums.SortDirection.Descending);
                rules.Sort(0, rules.Count, (IComparer)rc);

                //Save the rules to session
                Session["IMRules"] = rules;

            }
            catch(Exception Ex)
            {
                // A null session entry makes PopulateGrid throw, and its catch then shows the
                // error and disables the page's controls.
                Session["IMRules"] = null;
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.GUI");
            }

        }

        /// <summary>
        /// Builds a fresh DataTable from the session list on every call and binds it, so the grid
        /// always shows the current unsaved state. Rules flagged as deleted are left out of the
        /// grid but stay in the list so Save can delete them.
        /// </summary>
        private void PopulateGrid()
        {
            try
            {
                // All three notes are cleared here, so callers that want a message must show it
                // after calling this method.
                HideErrorNote();
                HideSaveSuccessfulNote();
                HideAttentionNote();


                // Create the datatable
                DataTable dt = new DataTable("Rules");

                // Columns
                DataColumn DC;

                // Rule
                DC = new DataColumn("Rule", typeof(string));
                dt.Columns.Add(DC);

                // Applies To
                DC = new DataColumn("Applies", typeof(string));
                dt.Columns.Add(DC);

                // Enabled
                DC = new DataColumn("Enabled", typeof(bool));
                dt.Columns.Add(DC);

                // Order
                DC = new DataColumn("Order", typeof(string));
                dt.Columns.Add(DC);

                // RuleID
                DC = new DataColumn("RuleID", typeof(string));
                dt.Columns.Add(DC);

                DataRow DR;

                // Get the rules from the session
                ArrayList rules = (ArrayList)Session["IMRules"];

                // Populate the datatable
                foreach (Rule r in rules)
                {
                    // Deleted rules are skipped, but they are still counted by UpdateRuleOrder
                    // because that method renumbers the whole list.
                    if (!r.RuleDeleted)
                    {
                        DR = dt.NewRow();

                        // Rule
                        DR["Rule"] = r.RuleName;

                        // RuleID
                        DR["RuleID"] = r.RuleID;

                        // Enabled
                        DR["Enabled"] = r.RuleEnabled;

                        // Order
                        DR["Order"] = r.RuleOrder;

                        // Build the Policy Helper
                        string sConfigurationDBPath = DBHelper.GetConfigurationDBPath(Request);

                        // build policy helper;
                        PolicyHelper polUsers = new PolicyHelper(sConfigurationDBPath, "tb_DownloadControlPoliciesUsers");

                        // get users;
                        DataTable tblUsers = polUsers.GetPolicyUsers(r.RuleID);

                        // user string to store ids
                        string sApplies = "";

                        // Check if everyone is included
                        if (r.RuleID.ToLower() != "{A661C127-84AB-4b1d-9C6B-F2179BB0DA16}".ToLower() &&
                            r.RuleID.ToLower() != "A661C127-84AB-4b1d-9C6B-F2179BB0DA16".ToLower())
                        {
                            // Check if more that 5 items are listed
                            if (tblUsers.Rows.Count <= 5)
                            {
                                // With five or fewer entries each one gets its own line: an icon
                                // from GlobalMethods.GetHTML, a non-breaking space, the value and
                                // a line break. Rows whose item_type is not one of the four known
                                // types are left out.
                                for (int i = 0; i < tblUsers.Rows.Count; i++)
                                {
                                    // Each row of tb_DownloadControlPoliciesUsers gives a value
                                    // and its type (user, group, ip or iprange).
                                    string sItem = tblUsers.Rows[i]["item_value"].ToString();
                                    string sType = tblUsers.Rows[i]["item_type"].ToString();

                                    switch (sType)
                                    {
                                        case "user":
                                            sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + sItem + "<br />";
                                            break;
                                        case "group":
                                            sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + sItem + "<br />";
                                            break;
                                        case "ip":
                                            sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + sItem + "<br />";
                                            break;
                                        case "iprange":
                                            sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + sItem + "<br />";
                                            break;
                                    }
                                }
                            }
                            else
                            {


                                // summarize X users, Y groups, Z ips, W ranges
                                int t_users = 0;
                                // With more than five entries each type is counted. For example, 4
                                // users, 1 group and 1 ip give three lines: "4 users", the group's
                                // value, and the ip's value.
                                int t_groups = 0;
                                int t_ips = 0;
                                int t_ranges = 0;

                                // sample user, group, ip and range values
                                String s_users = String.Empty;
                                String s_groups = String.Empty;
                                String s_ips = String.Empty;
                                String s_ranges = String.Empty;

                                // The s_ strings concatenate values with no separator, but a value
                                // is shown only when its count is exactly 1, so only a single
                                // value ever reaches the page.
                                for (int i = 0; i < tblUsers.Rows.Count; i++)
                                {
                                    string sItem = tblUsers.Rows[i]["item_value"].ToString();
                                    string sType = tblUsers.Rows[i]["item_type"].ToString();

                                    switch (sType)
                                    {
                                        case "user":
                                            t_users++;
                                            s_users += sItem;
                                            break;
                                        case "group":
                                            t_groups++;
                                            s_groups += sItem;
                                            break;
                                        case "ip":
                                            t_ips++;
                                            s_ips += sItem;
                                            break;
                                        case "iprange":
                                            t_ranges++;
                                            s_ranges += sItem;
                                            break;
                                    }
                                }

                                // Summarize the list
                                if (t_users > 1) 
                                { 
                                    // More than one entry of a type shows a count. Exactly one
                                    // shows the stored value. Zero adds nothing, so a type that is
                                    // absent produces no line.
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + t_users.ToString() + " users<br />" ; 
                                }
                                else if(t_users == 1)
                                { 
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + s_users + "<br />" ; 

                                }

                                if (t_groups > 1) 
                                {  
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + t_groups.ToString() + " groups<br />"; 
                                }
                                else if (t_groups == 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + s_groups + "<br />";

                                }


                                if (t_ips > 1) 
                                { 
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + t_ips.ToString() + " IPs<br />"; 
                                }
                                else if (t_ips == 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + s_ips + "<br />";

                                }



                                if (t_ranges > 1) 
                                { 
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + t_ranges.ToString() + " IP ranges<br />"; 
                                }
                                else if(t_ranges == 1)
                                { 
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + s_ranges + "<br />" ; 

                                }

                                
                            }
                        }
                        else
                        {
                            // The rule with the fixed ID checked above, written with or without
                            // braces and compared case-insensitively, is labelled as applying to
                            // everyone, and its user rows are not listed.
                            sApplies = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;Applies to everyone<br />";
                        }


                        // This column holds raw HTML, so the grid column must render it unencoded
                        // for the icons to appear.
                        DR["Applies"] = sApplies;

                        dt.Rows.Add(DR);
                    }
                }

                // Bind the grid
                RadGrid.DataSource = dt;
                // Binding raises ItemCreated and ItemDataBound for each row; those handlers style
                // the row buttons.
                RadGrid.DataBind();
            }
            catch(Exception Ex)
            {
                // Any failure while building the grid disables the buttons and the grid and greys
                // the buttons through their CSS class, so the user cannot save or edit a list that
                // failed to load.
                this.ShowErrorNote("Error loading configuration! " + Ex.Message);
                btnAddRule.Enabled = false;
                btnCancel.Enabled = false;
                btnSave.Enabled = false;
                this.RadGrid.Enabled = false;
                btnAddRule.CssClass = "button button_disabled";
                btnCancel.CssClass = "button button_disabled";
                btnSave.CssClass = "button button_disabled";
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.GUI");
            }

        }

        /// <summary>
        /// Runs for every grid item, including header and footer items. The FindControl null checks
        /// let items without these buttons pass through untouched.
        /// </summary>
        protected void RadGrid_ItemCreated(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            try
            {
                // Up
                ImageButton imgUp = (ImageButton)e.Item.FindControl("imgUp");

                if (imgUp != null)
                {
                    // The mouse-over and mouse-out handlers swap each button's image between a
                    // normal and a light version on the client.
                    imgUp.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/uparrowlight16.gif';");
                    imgUp.Attributes.Add("OnMouseOut", "this.src='images/uparrow16.gif';");
                    imgUp.ToolTip = "Higher Priority";
                }

                // Down
                ImageButton imgDown = (ImageButton)e.Item.FindControl("imgDown");

                if (imgDown != null)
                {
                    imgDown.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/downarrowlight16.gif';");
                    imgDown.Attributes.Add("OnMouseOut", "this.src='images/downarrow16.gif';");
                    imgDown.ToolTip = "Lower Priority";
                }

                // Edit Button
                ImageButton imgEdit = (ImageButton)e.Item.FindControl("imgEdit");

                if (imgEdit != null)
                {
                    imgEdit.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/editsettingslight16.gif';");
                    imgEdit.Attributes.Add("OnMouseOut", "this.src='images/editsettings16.gif';");
                    imgEdit.ToolTip = "Edit Settings";
                }

                // Clone Button
                ImageButton imgClone = (ImageButton)e.Item.FindControl("imgClone");

                if (imgClone != null)
                {
                    imgClone.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/PolicyCloning_Light_16.gif';");
                    imgClone.Attributes.Add("OnMouseOut", "this.src='images/PolicyCloning_16.gif';");
                    imgClone.ToolTip = "Clone Policy";
                }

                // Remove Button
                ImageButton imgRemove = (ImageButton)e.Item.FindControl("imgRemove");

                if (imgRemove != null)
                {
                    imgRemove.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/removelight16.gif';");
                    imgRemove.Attributes.Add("OnMouseOut", "this.src='images/remove16.gif';");
                    imgRemove.ToolTip = "Remove Policy";
                }
            }
            catch (Exception Ex)
            {
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Hides move, clone and remove buttons where they would make no sense, using the values
        /// bound into the RuleID and Order columns of each data row.
        /// </summary>
        protected void RadGrid_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            try
            {

                if (e.Item is Telerik.Web.UI.GridDataItem)
                {
                    //Disable the Up, Down, Clone and Remove buttons of the Default policy
                    Telerik.Web.UI.GridDataItem item = e.Item as Telerik.Web.UI.GridDataItem;

                    // The same fixed ID as in PopulateGrid marks the default rule. Its row is
                    // tinted, its checkbox is disabled, and its up, down, clone and remove buttons
                    // are hidden, leaving only edit.
                    TableCell cell = item["RuleID"];
                    if (cell.Text.Trim().ToLower() == "{A661C127-84AB-4b1d-9C6B-F2179BB0DA16}".ToLower() ||
                        cell.Text.Trim().ToLower() == "A661C127-84AB-4b1d-9C6B-F2179BB0DA16".ToLower())
                    {
                        item.BackColor = ColorTranslator.FromHtml("#DFE9F5");

                        CheckBox chkRow;
                        chkRow = (CheckBox)item.FindControl("chkRow");

                        if (chkRow != null)
                        {
                            chkRow.Enabled = false;
                        }

                        ImageButton imgUp;
                        imgUp = (ImageButton)item.FindControl("imgUp");

                        if (imgUp != null)
                        {
                            imgUp.Visible = false;
                        }

                        ImageButton imgDown;
                        imgDown = (ImageButton)item.FindControl("imgDown");

                        if (imgDown != null)
                        {
                            imgDown.Visible = false;
                        }

                        ImageButton imgClone;
                        imgClone = (ImageButton)item.FindControl("imgClone");

                        if (imgClone != null)
                        {
                            imgClone.Visible = false;
                        }

                        ImageButton imgRemove;
                        imgRemove = (ImageButton)item.FindControl("imgRemove");

                        if (imgRemove != null)
                        {
                            imgRemove.Visible = false;
                        }



                    }


                   
                    // The cell text of Order is compared with the decimal string of the computed
                    // minimum and maximum. Both come from the same session list that was just
                    // bound.
                    cell = item["Order"];

                    ArrayList rules = (ArrayList)Session["IMRules"];


                    // The lowest movable rule loses its down arrow. For example, with orders
                    // 10002, 10001 and 10000, GetMinRuleOrder returns 10001, so that row hides
                    // down.
                    if (cell.Text.Trim().ToLower() == Convert.ToString(GetMinRuleOrder(rules)))
                    {
                        ImageButton imgDown = (ImageButton)item.FindControl("imgDown");

                        if (imgDown != null)
                        {
                            imgDown.Visible = false; ;
                        }
                    }


                    // The highest-order rule loses its up arrow because it is already first in the
                    // list.
                    if (cell.Text.Trim().ToLower() == Convert.ToString(GetMaxRuleOrder(rules)))
                    {
                        ImageButton imgUp = (ImageButton)item.FindControl("imgUp");

                        if (imgUp != null)
                        {
                            imgUp.Visible = false; ;
                        }
                    }

                    // Sets the cursor for the whole row, matching the cursor the buttons set on
                    // mouse-over.
                    e.Item.Attributes.Add("OnMouseOver", "this.style.cursor='default';");
                    e.Item.Attributes.Add("OnMouseOut", "this.style.cursor='default';");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Returns the largest order among rules that are not deleted. It returns 0 for an empty
        /// list or when every rule is deleted, because iMax starts at 0.
        /// </summary>
        private int GetMaxRuleOrder(ArrayList p_Rules)
        {
            int iMax = 0;
            int iRuleOrder = 0;

            try
            {
                foreach (Rule r in p_Rules)
                {
                    if (!r.RuleDeleted)
                    {
                        iRuleOrder = r.RuleOrder;

                        if (iRuleOrder > iMax)
                        {
                            iMax = iRuleOrder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return iMax;
        }

        /// <summary>
        /// Starts from the maximum and lowers it to each smaller order, except that an order of
        /// exactly 10000 is never taken. With orders 10002, 10001 and 10000 the result is 10001.
        /// With only 10000 left, the result stays at the maximum, 10000.
        /// </summary>
        private int GetMinRuleOrder(ArrayList p_Rules)
        {
            int iMin = GetMaxRuleOrder(p_Rules);
            int iRuleOrder = 0;

            try
            {
                foreach (Rule r in p_Rules)
                {
                    if (!r.RuleDeleted)
                    {
                        iRuleOrder = r.RuleOrder;

                        if ((iRuleOrder < iMin) && (iRuleOrder != 10000))
                        {
                            iMin = iRuleOrder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return iMin;
        }

        /// <summary>
        /// Every row command lands here. The flags set by the Click handlers decide the action, in
        /// this order: edit, clone, remove, then move. The ID is taken from the row's RuleID cell.
        /// </summary>
        protected void RadGrid_ItemCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            try
            {

                // Uses an as-cast, so a command from a row that is not a data item makes the
                // indexer below throw, and the catch only logs it.
                Telerik.Web.UI.GridDataItem item = e.Item as Telerik.Web.UI.GridDataItem;
                TableCell cell = item["RuleID"];

                // Did someone click 'Edit'
                if (m_bEditClicked)
                {
                    // The false argument lets the current request finish instead of ending it.
                    // Edit=true opens the editor on the existing rule.
                    Response.Redirect("IMControlRule.aspx?ID=" + cell.Text.Trim() + "&Edit=true", false);
                }

                // Did someone click 'Clone'
                else if (m_bCloneClicked)
                {
                    // Clone opens the same editor on the rule's ID with Edit=false.
                    Response.Redirect("IMControlRule.aspx?ID=" + cell.Text.Trim() + "&Edit=false", false);
                }

                // Did someone click 'Remove'
                else if (m_bRemoveClicked)
                {
                    // Removal is only marked in session; the database rows are deleted on Save.
                    RemoveRule(cell.Text.Trim());
                }

                // Someone clicked Up or down
                else
                {
                    // Get the rules from the session
                    ArrayList rules = (ArrayList)Session["IMRules"];

                    // Get the position of the rule in the array
                    int iRulePosition = GetRulePosition(cell.Text.Trim());

                    // Moving swaps the rule with its neighbour in the list by reversing a
                    // two-element range. For example, Up on index 2 reverses indices 1 and 2, and
                    // Down on index 2 reverses indices 2 and 3. When m_bUpClicked is false, the
                    // code takes the Down branch.
                    if (m_bUpClicked)
                    {
                        rules.Reverse(iRulePosition - 1, 2);
                    }
                    else
                    {
                        rules.Reverse(iRulePosition, 2);
                    }

                    // The orders must be renumbered after the swap so they follow the new list
                    // positions before the grid is rebuilt and the arrow visibility is worked out
                    // again.
                    UpdateRuleOrder();

                    PopulateGrid();

                    ShowAttentionNote("This page has unsaved settings");
                }
            }
            catch(Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Gives each list entry the order 10000 plus its distance from the end of the list. For
        /// example, with 3 rules, index 0 gets 10002, index 1 gets 10001 and index 2 gets 10000.
        /// Deleted entries are numbered too, because the loop does not skip them.
        /// </summary>
        private void UpdateRuleOrder()
        {

            try
            {
                // Get the rules from the session
                ArrayList rules = (ArrayList)Session["IMRules"];

                // Update the order by index
                for (int i = 0; i <= rules.Count - 1; i++)
                {
                    Rule r = (Rule)rules[i];
                    r.RuleOrder = (rules.Count - 1 - i) + 10000;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Opens the rule editor with an empty ID. Redirect without the false argument ends the
        /// current request here.
        /// </summary>
        protected void btnAddRule_Click(object sender, System.EventArgs e)
        {
            Response.Redirect("IMControlRule.aspx?ID=");
        }

        /// <summary>
        /// For each grid row whose checkbox is checked and visible, sets the enabled state of the
        /// matching undeleted session rule, compared case-insensitively after trimming. It then
        /// rebuilds the grid, which also clears all notes.
        /// </summary>
        private void EnableRules(bool p_bEnable)
        {

            try
            {
                // Get the rules from the session
                ArrayList rules = (ArrayList)Session["IMRules"];

                for (int i = 0; i < RadGrid.Items.Count; i++)
                {
                    Telerik.Web.UI.GridDataItem item = RadGrid.Items[i];
                    CheckBox chkRow = (CheckBox)item.FindControl("chkRow");
                    Telerik.Web.UI.GridTableCell cell = (item["RuleID"] as Telerik.Web.UI.GridTableCell);


                    if (chkRow.Checked && chkRow.Visible == true)
                    {
                        foreach (Rule r in rules)
                        {
                            if (r.RuleDeleted == false && r.RuleID.Trim().ToLower() == cell.Text.Trim().ToLower())
                            {
                                r.RuleEnabled = p_bEnable;
                            }
                        }
                    }

                }

                this.PopulateGrid();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }

        /// <summary>
        /// Returns the first undeleted rule whose ID matches case-insensitively after trimming. It
        /// returns null when there is no match or when reading the list throws.
        /// </summary>
        private Rule FindRule(string p_sRuleID)
        {
            Rule rule = null;

            try
            {
                // Get the rules from the session
                ArrayList rules = (ArrayList)Session["IMRules"];

                foreach (Rule r in rules)
                {
                    if (!r.RuleDeleted && r.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
                    {
                        rule = r;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return rule;
        }

        /// <summary>
        /// Returns the list index of the first undeleted rule matching the ID. It returns 0 when
        /// nothing matches, so callers get the first position in that case.
        /// </summary>
        private int GetRulePosition(string p_sRuleID)
        {
            int iPosition = 0;

            try
            {
                // Get the rules from the session
                ArrayList rules = (ArrayList)Session["IMRules"];

                for (int i = 0; i <= rules.Count - 1; i++)
                {
                    Rule r = (Rule)rules[i];
                    if (r.RuleDeleted == false && r.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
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
        /// Marks the rule as deleted in the session list and rebuilds the grid so the row
        /// disappears. Nothing is removed from the database here.
        /// </summary>
        protected void RemoveRule(string p_sRuleID)
        {
            try
            {

                // Get the rules from the session
                ArrayList rules = (ArrayList)Session["IMRules"];

                Rule r2 = FindRule(p_sRuleID);
                if (r2 != null)
                {
                    r2.RuleDeleted = true;
                }

                // Repopulate the grid
                PopulateGrid();



                // Show unsaved settings message
                ShowAttentionNote("This page has unsaved settings");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Both arrow handlers only set the direction and show the note. The swap itself happens in
        /// RadGrid_ItemCommand, which rebuilds the grid and shows the note again after PopulateGrid
        /// clears it.
        /// </summary>
        protected void imgUp_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            m_bUpClicked = true;
            ShowAttentionNote("This page has unsaved settings");
        }

        protected void imgDown_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            m_bUpClicked = false;
            ShowAttentionNote("This page has unsaved settings");
        }

        /// <summary>
        /// Edit, clone and remove only raise their flag; RadGrid_ItemCommand performs the action.
        /// </summary>
        protected void imgEdit_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            m_bEditClicked = true;
        }

        protected void imgClone_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            m_bCloneClicked = true;
        }

        protected void imgRemove_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            m_bRemoveClicked = true;
        }

        /// <summary>
        /// Copies every grid row's checkbox state, not only the changed one, into the session rule
        /// whose ID equals the row's trimmed RuleID text exactly. Rules not shown in the grid keep
        /// their state.
        /// </summary>
        protected void chkRow_CheckedChanged(object sender, System.EventArgs e)
        {
            try
            {

                //Enable/Disable the selected checkboxes
                for (int i = 0; i < RadGrid.Items.Count; i++)
                {
                    Telerik.Web.UI.GridDataItem item = RadGrid.Items[i];
                    TableCell cell = item["RuleID"];

                    CheckBox chkRow = (CheckBox)item.FindControl("chkRow");


                    // Get the rules from the session
                    ArrayList rules = (ArrayList)Session["IMRules"];

                    // Check if the rule row shoul be enabled or disabled
                    foreach (Rule r in rules)
                    {
                        if (cell.Text.Trim() == r.RuleID)
                        {
                            r.RuleEnabled = chkRow.Checked;
                        }
                    }
                }

                // The grid is not rebuilt here, so the checkboxes already show the new state.
                HideSaveSuccessfulNote();
                ShowAttentionNote("This page has unsaved settings");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }



        /// <summary>
        /// Drops all unsaved changes by reading the rules from the database again and replacing the
        /// session list.
        /// </summary>
        protected void btnCancel_Click(object sender, System.EventArgs e)
        {

            this.LoadData();
            this.PopulateGrid();

        }

        /// <summary>
        /// The Show methods trim the message, set the label and make the panel visible. The Hide
        /// methods clear the text and hide the panel.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            this.lblError.Text = p_sErrorMessage.Trim();
            this.pnlError.Visible = true;
        }

        private void HideErrorNote()
        {
            this.lblError.Text = string.Empty;
            this.pnlError.Visible = false;
        }

        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            this.lblSaveSuccessful.Text = p_sMessage.Trim();
            this.pnlSaved.Visible = true;
        }

        private void HideSaveSuccessfulNote()
        {
            this.lblSaveSuccessful.Text = string.Empty;
            this.pnlSaved.Visible = false;
        }

        private void ShowAttentionNote(string p_sMessage)
        {
            this.lblAttentionNote.Text = p_sMessage.Trim();
            this.pnlAttentionNote.Visible = true;
        }

        private void HideAttentionNote()
        {
            this.lblAttentionNote.Text = string.Empty;
            this.pnlAttentionNote.Visible = false;
        }

        /// <summary>
        /// Writes the session list back to the database. When FileHelper.CheckForLiveRules reports
        /// a lock, nothing is written and the locked-configuration error is shown instead.
        /// </summary>
        protected void btnSave_Click(object sender, System.EventArgs e)
        {

            try
            {

                // Check if rules are allowed to be changed
                if (FileHelper.CheckForLiveRules(Request))
                {
                    // Show error message
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                }
                else
                {

                    // Get the rules from the session
                    ArrayList rules = (ArrayList)Session["IMRules"];

                    // One PolicyHelper is reused for every table, so TableName is set before each
                    // call to point it at the right table.
                    string sConfigurationDBPath = DBHelper.GetConfigurationDBPath(Request);

                    // build policy helper;
                    PolicyHelper polRules = new PolicyHelper(sConfigurationDBPath, "tb_DownloadControlPolicies");

                    // Save the rules
                    foreach (Rule r in rules)
                    {
                        // Undeleted rules are updated with only their enabled flag and order.
                        // Names and the rest of each rule are left as stored.
                        if (!r.RuleDeleted)
                        {
                            // Update the rule
                            polRules.TableName = "tb_DownloadControlPolicies";
                            polRules.UpdatePolicy(r.RuleID, r.RuleEnabled, r.RuleOrder);                           
                        }
                        else
                        {
                            // Remove the rule
                            polRules.TableName = "tb_DownloadControlPolicies";
                            // A deleted rule is removed from four tables: the rule itself, then
                            // its users, file types and notifications.
                            polRules.DeletePolicy(r.RuleID);

                            // Remove the rule users
                            polRules.TableName = "tb_DownloadControlPoliciesUsers";
                            polRules.DeletePolicyUsers(r.RuleID);

                            // Remove the rule file types (imControlRule writes them there)
                            polRules.TableName = "tb_DownloadControlPoliciesFileTypes";
                            polRules.DeletePolicyFileTypes(r.RuleID);

                                       // Remove the rule Notifications
                            polRules.TableName = "tb_DownloadControlPoliciesNotifications";
                            polRules.DeletePolicyNotifications(r.RuleID);





                        }
                    }

                    // Inform the LANDETRO.WebMonitor.Security of the rules changes
                    int iRetValue = ConfigChanged("LiveRules");
                    // The return code is only logged; the success note below is shown whatever
                    // value it has.
                    DebugHelper.LogInfo("ConfigChanged returned: "+iRetValue.ToString(), "LANDETRO.WebMonitor.GUI");

                    // Hide attention message
                    HideAttentionNote();

                    // Hide error message
                    HideErrorNote();

                    //Show save successful message
                    ShowSaveSuccessfulNote("Settings Saved");

                }
            }
            catch (Exception Ex)
            {
                // Any failure while saving shows the exception message, and the session list keeps
                // its unsaved changes.
                this.ShowErrorNote("Error: " + Ex.Message);
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.GUI");
            }

        }

    }
}
