using System;
using System.Data;
using System.Configuration;
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Drawing;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;

namespace LANDETRO.WebMonitor.GUI
{
    /*
     * This page is used to view and modify policies (rules) which are stored within the
     * database. The user is capable of adding, editing, cloning, establishing precedence,
     * enabling and disabling policies
     */
    public partial class WebBrowsingRules : SuperPage
    {
        //booleans used in evaluating which field was clkd on in grid
        private bool m_bUpClicked;
        private bool m_bEditClicked;
        private bool m_bRemoveClicked;
        private bool m_bCloneClicked;
        private bool m_bResetClicked;

        #region DLL Imports
        /// <summary>
        /// This methods gets called whenever there was a change to the configuration,
        /// passing which file has changed
        /// </summary>
        /// <param name="CfgChangedFullPath"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.DllImportAttribute("wmlh.dll", EntryPoint = "ConfigChanged")]
        public static extern int ConfigChanged(string CfgChangedFullPath);
        /// <summary>
        /// This determines the state of the passed component
        /// </summary>
        /// <param name="ComponentID">1:WebMonitor, 2: ContentSec, 3: WebSec, 4: WebCon</param>
        /// <returns>
        /// gwlh_CompNot,			=-1,
        /// gwlh_CompExpired		=0,
        /// gwlh_CompRegistered		=1,
        /// gwlh_CompPendingRemoval	=2,
        /// gwlh_CompDefeatured		=3
        /// </returns>
        [System.Runtime.InteropServices.DllImportAttribute("wmlh.dll", EntryPoint = "GetState")]
        public static extern int GetState(int ComponentID);
        # endregion

        /// <summary>
        /// This method is executed when the page is loaded. It checks the license state,
        /// of WebMonitor, if unlicensed, it redirects the page to show that it is unlicensed.
        /// If still licensed, it checks if the page is being loaded for the first time, and if
        /// so it calls the load method method with which is populates the grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Nothing happens on postbacks here: the grid and the session list are only rebuilt
            // from the database on the first request or by Cancel, so unsaved edits survive later
            // postbacks.
            try
            {
                if (!IsPostBack)
                {
                    //check for webmon license, and redirect to unlicensed page if not
                    int nState2 = GetState(3);
                    int nState = GetState(1);

                    // GetState values are described on the import above. A WebMonitor state of 0,
                    // or a WebSec state of 3 or 4, sends the user to the unlicensed page before
                    // any data is read.
                    if (nState == 0 || nState2 == 3 || nState2 == 4)
                    {
                        // This overload ends the response, so LoadData is not reached for an
                        // unlicensed product.
                        Response.Redirect("Unlicensed.htm");
                    }
                    LoadData();
                }
            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// This method loads the rules from the database into a inbuilt session within the GUI's
        /// context. Its purpose is to store and access the rules locally for modifications such as
        /// removals, additions and re-prioritising.
        /// </summary>
        private void LoadData()
        {
            try
            {
                ArrayList itemList = new ArrayList();
                // The path is resolved per request, and every PolicyHelper on this page points at
                // the same configuration database, switched between tables by name.
                PolicyHelper oPolicy = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_BrowsingPolicies");

                //create a new data table to store the data
                DataTable dtPolicy;
                dtPolicy = oPolicy.GetPolicyList();

                //go thro each policy into a business object (rule), and add those rules into the hard coded session
                foreach (DataRow dr in dtPolicy.Rows)
                {
                    Rule rule = new Rule();
                    // The order is read twice with the same value, so removing either assignment
                    // leaves the result unchanged.
                    rule.RuleOrder = System.Convert.ToInt32(dr["order"]);
                    rule.RuleID = dr["id"].ToString();
                    rule.RuleName = dr["name"].ToString();
                    rule.RuleEnabled = System.Convert.ToBoolean(dr["enabled"]);
                    // Every loaded rule starts as not deleted. Deletion is only a flag until Save
                    // runs.
                    rule.RuleDeleted = false;
                    rule.RuleOrder = System.Convert.ToInt32(dr["order"]);

                    itemList.Add(rule);
                }

                //sort the items according to the rule's order, descending
                RuleComparer comparer = new RuleComparer(Enums.SortDirection.Descending);
                // The descending sort is what the rest of the page relies on. Index 0 holds the
                // highest order, "Up" moves a rule towards index 0, and UpdateRuleOrder renumbers
                // from Count down to 1 on that assumption.
                itemList.Sort(0, itemList.Count, comparer);

                //store the list into our hard coded session
                Session["WBRules"] = itemList;

                //now the list is populated, may populate the grid
                PopulateGrid();

            }
            catch (System.Exception exp)
            {
                //make sure that if an error has occurred the session is nulled,
                //so that the next PopulateGrid inspects that fact and does not corrupt
                //the data within the database
                Session["WBRules"] = null;

                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// This method sorts and displays the rules in the grid by looping thro the item list within the hard coded Session
        /// and loads the respective attributes into the grid
        /// </summary>
        private void PopulateGrid()
        {
            try
            {
                //hide all notification messages
                HideErrorNote();
                HideSaveSuccessfulNote();
                HideAttentionNote();

                //create a new local table to store the data
                DataTable dt = new DataTable("Rules");

                //add columns with their respective data types
                DataColumn dc = new DataColumn("Rule", typeof(string));
                dt.Columns.Add(dc);
                dc = new DataColumn("Applies", typeof(string));
                dt.Columns.Add(dc);
                dc = new DataColumn("Enabled", typeof(bool));
                dt.Columns.Add(dc);
                dc = new DataColumn("Order", typeof(string));
                dt.Columns.Add(dc);
                dc = new DataColumn("RuleID", typeof(string));
                dt.Columns.Add(dc);

                //create a temporary row, and assign the respective values to each column
                DataRow drow;

                // If LoadData failed, the session holds null, and the foreach throws. The catch
                // below then disables Add, Cancel, Save and the grid, so nothing can be saved from
                // a failed load.
                ArrayList itemList = (ArrayList)Session["WBRules"];
                foreach (Rule r in itemList)
                {
                    // Rules flagged as deleted stay in the session list until Save, but they are
                    // never shown.
                    if (!r.RuleDeleted)
                    {
                        drow = dt.NewRow();
                        drow["Rule"] = r.RuleName;
                        drow["RuleID"] = r.RuleID;
                        drow["Enabled"] = r.RuleEnabled;
                        drow["Order"] = r.RuleOrder;

                        //get the users beloging to that rule
                        PolicyHelper oPolicy = new PolicyHelper(
                            DBHelper.GetConfigurationDBPath(Request), "tb_BrowsingPoliciesUsers");

                        DataTable dtPolicyUsers = null;
                        dtPolicyUsers = oPolicy.GetPolicyUsers(r.RuleID);

                        string strTempApplies = string.Empty;
                        // The built-in global policy ID is compared both with and without braces,
                        // ignoring case, because either form can be stored. Its Applies text is
                        // fixed below and its user rows are ignored.
                        if (r.RuleID.ToLower() != "{A661C127-84AB-4b1d-9C6B-F2179BB0DA16}".ToLower() && r.RuleID.ToLower() != "A661C127-84AB-4b1d-9C6B-F2179BB0DA16".ToLower()) //only go into this area of code, if it is not public, meaning a specific rule has been selected
                        {
                            // Five or fewer entries are listed one per line. Above five, only
                            // counts per type are shown, so a rule with many members still fits in
                            // one cell.
                            if (dtPolicyUsers.Rows.Count <= 5)
                            {
                                //the number of users is less than 5
                                for (int j = 0; j < dtPolicyUsers.Rows.Count; j++)
                                {
                                    //get the user
                                    string strUser = dtPolicyUsers.Rows[j]["item_value"].ToString();

                                    //get the type
                                    string strUserType = dtPolicyUsers.Rows[j]["item_type"].ToString();

                                    // Entries whose item_type is none of the four known types are
                                    // skipped silently in both branches.
                                    switch (strUserType)
                                    {
                                        case "user":
                                            strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + strUser + "<br />";
                                            break;
                                        case "group":
                                            strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group)  + "&nbsp;" + strUser + "<br />";
                                            break;
                                        case "ip":
                                            strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + strUser + "<br />";
                                            break;
                                        case "iprange":
                                            strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + strUser + "<br />";
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                //show the amount of users belonging to each respective type						

                                int nUsers = 0;
                                int nGroups = 0;
                                int nIPAddresses = 0;
                                int nIPRanges = 0;

                                string strUsers = string.Empty;
                                string strGroups = string.Empty;
                                string strIPAddresses = string.Empty;
                                string strIPRanges = string.Empty;

                                for (int j = 0; j < dtPolicyUsers.Rows.Count; j++)
                                {
                                    //get the user
                                    string strUser = dtPolicyUsers.Rows[j]["item_value"].ToString();

                                    //get the type
                                    string strUserType = dtPolicyUsers.Rows[j]["item_type"].ToString();

                                    switch (strUserType)
                                    {
                                        case "user":
                                            nUsers++;
                                            // The concatenated value is only shown when its count
                                            // is exactly 1, so it is then a single name.
                                            strUsers += strUser;
                                            break;
                                        case "group":
                                            nGroups++;
                                            strGroups += strUser;
                                            break;
                                        case "ip":
                                            nIPAddresses++;
                                            strIPAddresses += strUser;
                                            break;
                                        case "iprange":
                                            nIPRanges++;
                                            strIPRanges += strUser;
                                            break;
                                    }
                                }

                                // Example: 7 entries made of 6 users and 1 group give "6 users" on
                                // one line and the group's own name on the next line. A type with
                                // a count of 0 adds no line.
                                if (nUsers > 1)
                                    strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + nUsers + " users<br />";
                                else if (nUsers == 1)
                                    strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + strUsers + "<br />";

                                if (nGroups > 1)
                                    strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + nGroups + " groups<br />";
                                else if (nGroups == 1)
                                    strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + strGroups + "<br />";

                                if (nIPAddresses > 1)
                                    strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + nIPAddresses + " IPs<br />";
                                else if (nIPAddresses == 1)
                                    strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + strIPAddresses + "<br />";

                                if (nIPRanges > 1)
                                    strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + nIPRanges + " IP ranges<br />";
                                else if (nIPRanges == 1)
                                    strTempApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + strIPRanges + "<br />";

                            }//end else
                        } //end if
                        else
                        {
                            //cater for the built in global policy
                            strTempApplies = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;Applies to everyone<br />";
                        }
                        // This cell holds markup built from the icon HTML and the stored values,
                        // with <br /> separators between lines.
                        drow["Applies"] = strTempApplies;
                        dt.Rows.Add(drow);
                    }
                }

                //set the table as the grids datasource, and rebind it to show our modifications
                this.RadGrid.DataSource = dt;
                // Binding the grid raises ItemCreated and ItemDataBound for each row, and those
                // handlers read Session["WBRules"] again.
                this.RadGrid.DataBind();
            }
            catch (System.Exception exp)
            {
                // The grid is left disabled, so a partial or failed render cannot be edited and
                // saved back.
                ShowErrorNote("Error loading configuration! " + exp.Message);
                btnAddRule.Enabled = false;
                btnCancel.Enabled = false;
                btnSave.Enabled = false;
                RadGrid.Enabled = false;
                btnAddRule.CssClass = "button button_disabled";
                btnCancel.CssClass = "button button_disabled";
                btnSave.CssClass = "button button_disabled";
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Adds client-side hover images, tooltips and the reset confirmation to the action buttons
        /// of each grid item. Items without these buttons, such as headers, return null from
        /// FindControl and are skipped.
        /// </summary>
        protected void RadGrid_ItemCreated(Object sender, GridItemEventArgs e)
        {
            try
            {
                ImageButton imgUp = (ImageButton)e.Item.FindControl("imgUp");
                if (imgUp != null)
                {
                    imgUp.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/uparrowlight16.gif';");
                    imgUp.Attributes.Add("OnMouseOut", "this.src='images/uparrow16.gif';");
                    imgUp.ToolTip = "Higher Priority";
                }
                ImageButton imgDown = (ImageButton)e.Item.FindControl("imgDown");
                if (imgDown != null)
                {
                    imgDown.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/downarrowlight16.gif';");
                    imgDown.Attributes.Add("OnMouseOut", "this.src='images/downarrow16.gif';");
                    imgDown.ToolTip = "Lower Priority";
                }
                ImageButton imgReset = (ImageButton)e.Item.FindControl("imgReset");
                if (imgReset != null)
                {
                    // Returning false from confirm cancels the postback, so imgReset_Click and the
                    // reset in ItemCommand run only after the user agrees.
                    imgReset.OnClientClick = "return confirm('Are you sure you want to reset the threshold for ALL users under this policy?');";
                    imgReset.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/refreshlight.gif';");
                    imgReset.Attributes.Add("OnMouseOut", "this.src='images/refresh.gif';");
                    imgReset.ToolTip = "Reset Threshold for all users under this policy";
                }
                ImageButton imgEdit = (ImageButton)e.Item.FindControl("imgEdit");
                if (imgEdit != null)
                {
                    imgEdit.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/editsettingslight16.gif';");
                    imgEdit.Attributes.Add("OnMouseOut", "this.src='images/editsettings16.gif';");
                    imgEdit.ToolTip = "Edit Settings";
                }
                ImageButton imgClone = (ImageButton)e.Item.FindControl("imgClone");
                if (imgClone != null)
                {
                    imgClone.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/PolicyCloning_Light_16.gif';");
                    imgClone.Attributes.Add("OnMouseOut", "this.src='images/PolicyCloning_16.gif';");
                    imgClone.ToolTip = "Clone Policy";
                }
                ImageButton imgRemove = (ImageButton)e.Item.FindControl("imgRemove");
                if (imgRemove != null)
                {
                    imgRemove.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/removelight16.gif';");
                    imgRemove.Attributes.Add("OnMouseOut", "this.src='images/remove16.gif';");
                    imgRemove.ToolTip = "Remove Policy";
                }
            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// This method is called everytime an item in the grid is populated.
        /// Therefore we modify the grid according to its type eg. check boxes, priority buttons, and rules
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RadGrid_ItemDataBound(Object sender, GridItemEventArgs e)
        {
            try
            {

                if (e.Item is GridDataItem)
                {
                    GridDataItem dataItem = e.Item as GridDataItem;

                    TableCell id = dataItem["RuleID"];
                    // Substring(1, Length - 2) drops the first and last character. For example,
                    // "{X}" becomes "X", which matches the brace-less form of the global policy
                    // ID.
                    if (id.Text.Trim().ToLower() == Constants.GlobalPolicyID.ToLower() || id.Text.Trim().ToLower() == Constants.GlobalPolicyID.Substring(1, Constants.GlobalPolicyID.Length - 2).ToLower())
                    {
                        dataItem.BackColor = ColorTranslator.FromHtml("#DFE9F5");

                        // The global policy cannot be selected, moved or removed from this page.
                        // It can still be edited, cloned and reset.
                        CheckBox chkRow = (CheckBox)dataItem.FindControl("chkRow");
                        if (chkRow != null)
                            chkRow.Enabled = false;

                        ImageButton imgUp = (ImageButton)dataItem.FindControl("imgUp");
                        if (imgUp != null)
                            imgUp.Visible = false;

                        ImageButton imgDown = (ImageButton)dataItem.FindControl("imgDown");
                        if (imgDown != null)
                            imgDown.Visible = false;

                        ImageButton imgRemove = (ImageButton)dataItem.FindControl("imgRemove");
                        if (imgRemove != null)
                            imgRemove.Visible = false;
                    }

                    // Arrow visibility is decided by comparing the displayed order text with the
                    // string form of the minimum and maximum orders. With a single visible rule,
                    // both arrows are hidden.
                    TableCell order = dataItem["Order"];
                    ArrayList itemList = (ArrayList)Session["WBRules"];

                    //if this rule is the first rule disable the down button
                    if (order.Text.Trim().ToLower() == System.Convert.ToString(GetMinRuleOrder(itemList)))
                    {
                        ImageButton imgDown = (ImageButton)dataItem.FindControl("imgDown");
                        if (imgDown != null)
                            imgDown.Visible = false;
                    }

                    //if this rule is the last rule disable the up button
                    if (order.Text.Trim().ToLower() == System.Convert.ToString(GetMaxRuleOrder(itemList)))
                    {
                        ImageButton imgUp = (ImageButton)dataItem.FindControl("imgUp");
                        if (imgUp != null)
                            imgUp.Visible = false;
                    }

                    e.Item.Attributes.Add("OnMouseOver", "this.style.cursor='default';");
                    e.Item.Attributes.Add("OnMouseOut", "this.style.cursor='default';");
                }

            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// This method enumerates thro the item list and finds the rule with the highest order
        /// and returns it.
        /// </summary>
        /// <param name="p_Rules"></param>
        /// <returns></returns>
        private int GetMaxRuleOrder(ArrayList p_Rules)
        {
            // Starting at 0 means an empty list, or a list where every rule is deleted, returns 0.
            // Orders are assumed to be positive.
            int nMaxOrder = 0;
            int nLoopOrder = 0;

            try
            {
                foreach (Rule r in p_Rules)
                {
                    if (!r.RuleDeleted)
                    {
                        nLoopOrder = r.RuleOrder;
                        if (nLoopOrder > nMaxOrder)
                            nMaxOrder = nLoopOrder;
                    }
                }
            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }

            return nMaxOrder;

        }

        /// <summary>
        /// This method enumerates thro the item list and finds the rule with lowest order
        /// and returns it.
        /// </summary>
        /// <param name="p_Rules"></param>
        /// <returns></returns>
        private int GetMinRuleOrder(ArrayList p_Rules)
        {
            // The minimum starts at the maximum and only decreases. An order of exactly 10000 is
            // never taken as the minimum.
            int nMinOrder = GetMaxRuleOrder(p_Rules);
            int nLoopOrder = 0;

            try
            {
                foreach (Rule r in p_Rules)
                {
                    if (!r.RuleDeleted)
                    {
                        nLoopOrder = r.RuleOrder;
                        if (nLoopOrder < nMinOrder && nLoopOrder != 10000)
                            nMinOrder = nLoopOrder;
                    }
                }
            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }

            return nMinOrder;

        }

        /// <summary>
        /// This method inspects which item has been clked upon, and further inspects which action button has been
        /// clked, and calls its respective method to further major on that action.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void RadGrid_ItemCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                GridDataItem dataItem = e.Item as GridDataItem;
                TableCell cell = dataItem["RuleID"];

                if (m_bEditClicked) //edit
                {
                    //pass ID, and act like a edit
                    Response.Redirect("WebBrowsingRule.aspx?ID=" + cell.Text.Trim() + "&Edit=true", false);
                }
                else if (m_bCloneClicked)
                {
                    //pass id, and act like an insert
                    Response.Redirect("WebBrowsingRule.aspx?ID=" + cell.Text.Trim() + "&Edit=false", false);
                }
                else if (m_bRemoveClicked) //remove
                {
                    RemoveRule(cell.Text.Trim());
                }
                else if (m_bResetClicked)
                {
                    //we need the name of the rule, in order to call our starter methods, to start our worker process to reset
                    //the users under this policy
                    HyperLink hNameControl = (dataItem["rule"].Controls[0] as HyperLink);
                    DataHandler.WebBrowsingSearch wbs = new DataHandler.WebBrowsingSearch();
                    wbs.SetUserCount(hNameControl.Text, "all_BCE4BB7A11904d58B5D47BB8C38320F5");
                    ShowSaveSuccessfulNote(string.Format("The threshold for all users under the policy {0} has been reset.", hNameControl.Text));
                }
                else //is an order swap (up/down)
                {
                    ArrayList itemList = (ArrayList)Session["WBRules"];
                    int nPosition;

                    // A position of 0 is also returned when the ID is not found, so a missing rule
                    // behaves like the first row.
                    nPosition = GetRulePosition(cell.Text.Trim());


                    // Example: with [A, B, C], clicking Up on B (index 1) runs Reverse(0, 2) and
                    // gives [B, A, C]. Clicking Down on B runs Reverse(1, 2) and gives [A, C, B].
                    // Deleted rules still sit in the list, so a swap can pair a rule with a hidden
                    // one.
                    if (m_bUpClicked)
                    {
                        itemList.Reverse(nPosition - 1, 2);
                    }
                    else
                    {
                        itemList.Reverse(nPosition, 2);
                    }

                    // The order numbers must be rewritten after the swap. Otherwise PopulateGrid
                    // and the arrow checks would still see the old values, and Save would write
                    // them.
                    UpdateRuleOrder();
                    PopulateGrid();
                    ShowAttentionNote("This page has unsaved settings");
                }

            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// This method updates the rule order within the item list.
        /// We work from the beginning of the list to the end of the list.
        /// We start from nCount, with nCount being the total amount of item within the ItemList, and
        /// ending with 1, whereby each item is set with its own order.
        /// </summary>
        private void UpdateRuleOrder()
        {
            try
            {
                ArrayList itemList = (ArrayList)Session["WBRules"];
                // Orders are reassigned from position alone, for example, 3 items become 3, 2 and
                // 1. Deleted rules are counted too, so the numbers can have gaps among the visible
                // rules.
                for (int i = 0; i <= itemList.Count - 1; i++)
                {
                    Rule r = (Rule)itemList[i];
                    r.RuleOrder = itemList.Count - i;
                }
            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// This method is called when the add new rule button is clked. Its responsible for redirecting
        /// the page towards our main admin page WebBrowsingRule.aspx.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnAddRule_Click(object sender, EventArgs e)
        {
            // An empty ID tells the target page to create a new rule.
            this.Response.Redirect("WebBrowsingRule.aspx?ID=");
        }
        # region helper methods

        /// <summary>
        /// This method loops thro each item within the item collection. In the case where the
        /// item is checked, we find the respective rule within the item list and set its enabled
        /// attribute to be the same as the check box.
        /// Once completed we call populate grid with does our sorting, etc.
        /// </summary>
        /// <param name="p_bEnable"></param>
        private void EnableRules(bool p_bEnable)
        {
            try
            {
                ArrayList itemList;
                itemList = (ArrayList)Session["WBRules"];
                // This loop assumes every grid item is a GridDataItem with a chkRow. A null here
                // throws, and the catch logs it, so PopulateGrid is skipped.
                for (int i = 0; i < this.RadGrid.Items.Count; i++)
                {
                    GridDataItem v_DataItem = this.RadGrid.Items[i] as GridDataItem;
                    CheckBox chkRow = (CheckBox)v_DataItem.FindControl("chkRow");
                    GridTableCell id = (v_DataItem["RuleID"] as GridTableCell);

                    if (chkRow.Checked && chkRow.Visible) //if the item has been checked
                    {
                        foreach (Rule r in itemList)
                        {
                            if (!r.RuleDeleted) //ensure that the current item has not been deleted
                            {
                                if (r.RuleID.Trim().ToLower() == id.Text.Trim().ToLower())
                                {
                                    r.RuleEnabled = p_bEnable;
                                }

                            }
                        }
                    }
                }
                PopulateGrid();
            }

            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// This method looks thur the item list and searches for the respective item
        /// by its rule id, once found it is returned
        /// </summary>
        /// <param name="p_sRuleID"></param>
        /// <returns></returns>
        private Rule FindRule(string p_sRuleID)
        {
            // Returns null when the ID is absent or the rule is deleted. The match ignores case
            // and surrounding spaces.
            Rule result = null;
            try
            {
                ArrayList itemList = (ArrayList)Session["WBRules"];
                foreach (Rule r in itemList)
                {
                    if (!r.RuleDeleted)
                    {
                        if (r.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
                        {
                            result = r;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }

            return result;
        }

        /// <summary>
        /// This method will inspect the item list and retrieve the respective index
        /// of the rule.
        /// </summary>
        /// <param name="p_sRuleID"></param>
        /// <returns></returns>
        private int GetRulePosition(string p_sRuleID)
        {
            // The result is an index into the full list, deleted rules included, because Reverse
            // works on that list.
            int result = 0;
            try
            {
                ArrayList itemList = (ArrayList)Session["WBRules"];
                for (int i = 0; i <= itemList.Count - 1; i++)
                {
                    Rule r = (Rule)itemList[i];
                    if (!r.RuleDeleted)
                    {
                        if (r.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
                        {
                            result = i;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }

            return result;
        }

        /// <summary>
        /// find the respective rule within the item list, and set it to deleted.
        /// We do the physical deleting when the user clks on the save button.
        /// </summary>
        /// <param name="p_sRuleID"></param>
        protected void RemoveRule(string p_sRuleID)
        {
            try
            {
                ArrayList itemList = (ArrayList)Session["WBRules"];
                Rule rule = FindRule(p_sRuleID);
                if (rule != null)
                {
                    rule.RuleDeleted = true;
                }
                this.PopulateGrid();
                this.ShowAttentionNote("This page has unsaved settings");
            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }
        # endregion

        # region events

        /// <summary>
        /// This method is executed when the user clks on up button.
        ///
        /// It behaves just as our itemCommand, in the case of the up button
        /// being clked it will raise this boolean variable. Once the rules
        /// are re-prioritised the item list is resaved to the session and recalled
        /// thus our sorted list is immediately redisplayed. However no commits
        /// are put into the database until the user clks on the save button.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void imgUp_Click(Object sender, ImageClickEventArgs e)
        {
            // Only the flag is set here. The swap itself happens in RadGrid_ItemCommand, which
            // runs after this handler for the same click.
            this.m_bUpClicked = true;

            ShowAttentionNote("This page has unsaved settings");
        }

        protected void imgDown_Click(Object sender, ImageClickEventArgs e)
        {
            this.m_bUpClicked = false;

            ShowAttentionNote("This page has unsaved settings");
        }

        protected void imgEdit_Click(Object sender, ImageClickEventArgs e)
        {
            this.m_bEditClicked = true;
        }

        protected void imgClone_Click(Object sender, ImageClickEventArgs e)
        {
            this.m_bCloneClicked = true;
        }

        protected void imgRemove_Click(Object sender, ImageClickEventArgs e)
        {
            this.m_bRemoveClicked = true;
        }

        protected void imgReset_Click(Object sender, ImageClickEventArgs e)
        {
            this.m_bResetClicked = true;
        }

        /// <summary>
        /// This method is executed when the user clks the check box anywhere within the grid
        /// thus calling a postback and executing this method. We loop check what has been
        /// checked and unchecked, and modify the item list within the session accordingly.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void chkRow_CheckedChanged(Object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < this.RadGrid.Items.Count; i++)
                {
                   GridDataItem v_DataItem = this.RadGrid.Items[i];
                   TableCell id = (v_DataItem["RuleID"]);
                   CheckBox chkRow = (CheckBox)v_DataItem.FindControl("chkRow");

                    ArrayList itemList = (ArrayList)Session["WBRules"];
                    foreach (Rule r in itemList)
                    {
                        if (id.Text.Trim() == r.RuleID)
                        {
                            r.RuleEnabled = chkRow.Checked;
                        }
                    }
                }

                this.HideSaveSuccessfulNote();
                this.ShowAttentionNote("This page has unsaved settings");
            }
            catch (System.Exception exp)
            {
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// This method cancel all edits that have not been committed (saved) to the database, and
        /// inspects the database once again and reproduce the list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnCancel_Click(Object sender, EventArgs e)
        {
            // LoadData already calls PopulateGrid, so the grid is bound twice.
            this.LoadData(); //reload the data
            this.PopulateGrid(); //sort the list to our priorities, our GUI
        }

        # endregion

        # region GUI notification methods

        /// <summary>
        /// This method manages the notifcations to the user. It does this by reading the passed
        /// message and displaying whatever passed.
        /// </summary>
        /// <param name="p_sErrorMessage"></param>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            // The message is trimmed, so a null argument throws here.
            this.lblError.Text = p_sErrorMessage.Trim();
            this.pnlError.Visible = true;
        }
        
        /// <summary>
        /// This method hides the error note
        /// </summary>
        private void HideErrorNote()
        {
            this.lblError.Text = string.Empty;
            this.pnlError.Visible = false;
        }

        /// <summary>
        /// This method displayes the save successfull note
        /// </summary>
        /// <param name="p_sMessage"></param>
        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            this.lblSaveSuccessful.Text = p_sMessage.Trim();
            this.pnlSaved.Visible = true;
        }
        
        /// <summary>
        /// This method hides the save succesful note
        /// </summary>
        private void HideSaveSuccessfulNote()
        {
            this.lblSaveSuccessful.Text = string.Empty;
            this.pnlSaved.Visible = false;
        }

        /// <summary>
        /// This method shows the attention note. It is used when the user chagnes the grid (enable, disable, rules elimination)
        /// and has not saved it yet, we remind him to before proceeding to different locations.
        /// </summary>
        /// <param name="p_sMessage"></param>
        private void ShowAttentionNote(string p_sMessage)
        {
            this.lblAttentionNote.Text = p_sMessage.Trim();
            this.pnlAttentionNote.Visible = true;
        }
        
        /// <summary>
        /// This method hides the attention note
        /// </summary>
        private void HideAttentionNote()
        {
            this.lblAttentionNote.Text = string.Empty;
            this.pnlAttentionNote.Visible = false;
        }
        # endregion

        /// <summary>
        /// This method handles the saving of the rules. Rules that have been set to be deleted are
        /// physically removed from the database together with their auxiliary data, all other rules
        /// are updated with their enabled state and order. Finally the configuration change is
        /// notified.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            // Write order: each live rule gets its enabled flag and order, and each deleted rule
            // has its policy row and auxiliary rows removed. Only then is the filtering service
            // told through ConfigChanged. An exception partway through leaves the earlier writes
            // in place and skips the notification.
            try
            {
                // When this returns true, the configuration is treated as locked and nothing is
                // written.
                if (FileHelper.CheckForLiveRules(Request))
                {
                    //means that the configuration is locked at current time, so do not attempt to save the rules
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                    return;
                }
                ArrayList itemList;
                // The session list is kept after saving, so deleted rules stay flagged and would
                // be deleted again on the next Save.
                itemList = (ArrayList)Session["WBRules"];
                //create a policyhelper for the policies table
                PolicyHelper polPolicyHelper = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request),
                                                                "tb_BrowsingPolicies");
                // TableName is set before every call because one helper instance is reused across
                // several tables.
                foreach (Rule r in itemList)
                {
                    if (!r.RuleDeleted)
                    {
                        //update entire policy
                        polPolicyHelper.TableName = "tb_BrowsingPolicies";
                        polPolicyHelper.UpdatePolicy(r.RuleID, r.RuleEnabled, r.RuleOrder);
                    }
                    else
                    {
                        //delete policy
                        polPolicyHelper.TableName = "tb_BrowsingPolicies";
                        polPolicyHelper.DeletePolicy(r.RuleID);
                        //policy users auxilary table
                        polPolicyHelper.TableName = "tb_BrowsingPoliciesUsers";
                        polPolicyHelper.DeletePolicyUsers(r.RuleID);
                        //policy categories auxilary table
                        polPolicyHelper.TableName = "tb_BrowsingPoliciesCategories";
                        polPolicyHelper.DeletePolicyCategories(r.RuleID);
                        //policy notifications auxilary table
                        polPolicyHelper.TableName = "tb_BrowsingPoliciesNotifications";
                        polPolicyHelper.DeletePolicyNotifications(r.RuleID);
                        //policy excluded sites
                        polPolicyHelper.TableName = "tb_BrowsingPoliciesExcludedSites";
                        polPolicyHelper.DeletePolicyNotifications(r.RuleID);
                    }
                }
                // The return value is only logged. A nonzero result does not stop the success
                // note.
                int nResult = ConfigChanged("LiveRules");
                DebugHelper.LogInfo("ConfigChanged returned: " + nResult.ToString(), "LANDETRO.WebMonitor.GUI");
                this.HideAttentionNote();
                this.HideErrorNote();
                ShowSaveSuccessfulNote("Settings Saved");
            }
            catch (System.Exception exp)
            {
                ShowErrorNote("Error: " + exp.Message);
                DebugHelper.LogError(exp, "LANDETRO.WebMonitor.GUI");
            }
        }
    }
}
