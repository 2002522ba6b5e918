/*
 * Lists the virus scanning policies in a grid where they can be reordered, enabled or disabled,
 * removed, edited or cloned, and holds pending changes in session until they are saved. On the
 * first load, after a state check through the native library, LoadData reads the policies into an
 * ArrayList of Rule objects kept in Session["VSRules"]. PopulateGrid then turns that list into a
 * DataTable bound to the Telerik RadGrid. Postback handlers change only the session list, by
 * swapping entries and renumbering orders, flipping enabled flags or flagging rules as deleted,
 * then rebuild the grid and show an unsaved-settings note. Row image buttons set per-request flags
 * that RadGrid_ItemCommand reads to decide what a row command means. btnSave_Click writes the list
 * back, deletes flagged rules with their related rows and notifies the native library, while
 * btnCancel_Click discards changes by reloading.
 */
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
using System.Runtime.InteropServices;
using System.Drawing;
using LANDETRO.WebMonitor.Common;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class VirusScanningRules : SuperPage
    {
        /// <summary>
        /// Native export from wmlh.dll. btnSave_Click calls it with "LiveRules" after all database
        /// writes and only logs the integer it returns.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);
        /// <summary>
        /// Native export from wmlh.dll that returns an integer for a component ID. Page_Load
        /// compares the results for IDs 2 and 3 against fixed values to decide whether to redirect.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);
        /// <summary>
        /// Direction flag for a reorder command. imgUp_Click sets it true, imgDown_Click sets it
        /// false, and RadGrid_ItemCommand reads it. It has no initializer and so starts false,
        /// which means an ordering command that ran neither click handler is treated as a move
        /// down.
        /// </summary>
        private bool m_bUpClicked;
        /// <summary>
        /// These flags live on the page instance, which is created anew for each request. They
        /// start false on every postback, and only the image button clicked in the current postback
        /// sets one. RadGrid_ItemCommand checks them in the order edit, clone, remove.
        /// </summary>
        private bool m_bEditClicked = false;
        private bool m_bRemoveClicked = false;
        private bool m_bCloneClicked = false;
        /// <summary>
        /// Work is done only on the first request. On postbacks the rule list already sits in the
        /// session and the grid keeps its rows, so reloading here would throw away unsaved edits.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Both states are read before any data is touched. The redirect below ends the
                    // request, so LoadData and PopulateGrid do not run for that request.
                    int state = GetState(3);
                    if ((GetState(2) == 0) || (state == 3) || (state == 4))
                    {
                        //if unlicensed redirect without saving settings
                        Response.Redirect("Unlicensed.htm");
                    }

                    // LoadData must run before PopulateGrid, because the grid is built from the
                    // list that LoadData stores in Session["VSRules"].
                    LoadData();
                    PopulateGrid();
                }

            }
            catch (Exception ex)
            {
                // Errors here are only logged, so the page still renders, possibly with an empty
                // grid.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// The three note panels are toggled by these paired show and hide helpers. PopulateGrid
        /// hides all three each time it rebuilds, so a caller that wants a note after a rebuild
        /// must show it after calling PopulateGrid, as RemoveRule and the reorder branch do.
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
        /// Reads every row of the policies table into Rule objects, all marked not deleted, and
        /// replaces the session list with them. Calling it therefore discards any unsaved changes.
        /// </summary>
        private void LoadData()
        {
            try
            {
                ArrayList dsRules = new ArrayList();
                DataHandler.PolicyHelper oHelper = new DataHandler.PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_VirusScanningPolicies");
                DataTable dt = oHelper.GetPolicyList();
                Rule oRule;
                foreach (DataRow drRow in dt.Rows)
                {
                    oRule = new Rule();
                    oRule.RuleID       = drRow["id"].ToString();
                    oRule.RuleName     = drRow["name"].ToString();
                    // Convert.ToBoolean and Convert.ToInt32 throw on values they cannot convert.
                    // That lands in the catch below and leaves the session list null.
                    oRule.RuleEnabled  = Convert.ToBoolean(drRow["enabled"]);
                    oRule.RuleDeleted  = false;
                    oRule.RuleOrder    = Convert.ToInt32(drRow["order"]);
                    dsRules.Add(oRule);
                }
                // The list is sorted with RuleComparer in descending direction. UpdateRuleOrder
                // and the up/down swaps treat index 0 as the top of the grid and give it the
                // largest order.
                RuleComparer comparer = new RuleComparer(Enums.SortDirection.Descending);
                dsRules.Sort(0,dsRules.Count,comparer);
                Session["VSRules"] = dsRules;
            }
            catch (Exception ex)
            {
                // A null list makes the foreach in PopulateGrid throw. Its catch then shows the
                // load error and disables the buttons and the grid.
                Session["VSRules"] = null;
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Rebuilds the grid from the session list. Each non-deleted rule becomes a row, in list
        /// order, with an HTML summary of whom the rule applies to. Deleted rules stay in the list
        /// but are skipped here.
        /// </summary>
        private void PopulateGrid()
        {
            try
            {
                HideErrorNote();
                HideSaveSuccessfulNote();
                HideAttentionNote();

                // Order is a string column, so the int RuleOrder assigned below is stored as its
                // text. RadGrid_ItemDataBound compares that text with Convert.ToString of the
                // minimum and maximum orders.
                DataTable dt = new DataTable("Rules");
                DataColumn dc = new DataColumn("Rule", typeof(System.String));
                dt.Columns.Add(dc);
                dc = new DataColumn("Applies", typeof(System.String));
                dt.Columns.Add(dc);
                dc = new DataColumn("Enabled", typeof(System.Boolean));
                dt.Columns.Add(dc);
                dc = new DataColumn("Order", typeof(System.String));
                dt.Columns.Add(dc);
                dc = new DataColumn("RuleID", typeof(System.String));
                dt.Columns.Add(dc);

                DataRow dr;
                ArrayList Rules = (ArrayList)Session["VSRules"];
                foreach (Rule oRule in Rules)
                {
                    if (!oRule.RuleDeleted)
                    {
                        dr = dt.NewRow();
                        dr["Rule"]      = oRule.RuleName;
                        dr["RuleID"]    = oRule.RuleID;
                        dr["Enabled"]   = oRule.RuleEnabled;
                        dr["Order"]     = oRule.RuleOrder;

                        // A fresh helper on the users table is opened for each shown rule, so the
                        // page makes one user lookup per rule.
                        DataHandler.PolicyHelper oHelper = new DataHandler.PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_VirusScanningPoliciesUsers");
                        DataTable dtUsers = oHelper.GetPolicyUsers(oRule.RuleID);

                        string sApplies = "";
                        // The default rule is recognized by this fixed ID, matched
                        // case-insensitively with or without braces. It gets a single "Applies to
                        // everyone" line instead of its user list.
                        if ((oRule.RuleID.ToLower() != "{0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1}".ToLower()) && (oRule.RuleID.ToLower() != "0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1".ToLower()))
                        {                            
                            // Up to five entries are listed one per line, each with the icon for
                            // its type. More than five are summarized per type. In both branches,
                            // entries whose item_type is not one of the four known values add
                            // nothing.
                            if (dtUsers.Rows.Count <= 5)
                            {
                                for (int i = 0; i < dtUsers.Rows.Count; i++)
                                {
                                    string sValue = dtUsers.Rows[i]["item_value"].ToString();
                                    string sType = dtUsers.Rows[i]["item_type"].ToString();

                                    switch (sType)
                                    {
                                        case "user":
                                            sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + sValue + "<br />";
                                            break;

                                        case "group":
                                            sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + sValue + "<br />";
                                            break;

                                        case "ip":
                                            sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + sValue + "<br />";
                                            break;

                                        case "iprange":
                                            sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + sValue + "<br />";
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // Counts and values are kept per type. A type's value string is
                                // shown only when its count is exactly 1, so values joined without
                                // a separator never appear. Example: six users and one group give
                                // one line reading 6 users and one line with the group's value,
                                // and types with no entries add no line.
                                int iUserEntries = 0, iGroupEntries = 0, iIPEntries = 0, iIPRangeEntries = 0;
                                string sUsers = String.Empty, sGroups = String.Empty, sIPs = String.Empty, sIPRanges = String.Empty;
                                for (int i = 0; i < dtUsers.Rows.Count; i++)
                                {
                                    string sValue = dtUsers.Rows[i]["item_value"].ToString();
                                    string sType = dtUsers.Rows[i]["item_type"].ToString();
                                    switch (sType.ToString())
                                    {
                                        case "user":
                                            iUserEntries += 1;
                                            sUsers += sValue;
                                            break;

                                        case "group":
                                            iGroupEntries += 1;
                                            sGroups += sValue;
                                            break;

                                        case "ip":
                                            iIPEntries += 1;
                                            sIPs += sValue;
                                            break;

                                        case "iprange":
                                            iIPRangeEntries += 1;
                                            sIPRanges += sValue;
                                            break;
                                    }
                                }
                                if (iUserEntries > 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + iUserEntries.ToString() + " users<br />";
                                }
                                else if (iUserEntries == 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + sUsers + "<br />";
                                }
                                if (iGroupEntries > 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + iGroupEntries.ToString() + " groups<br />";
                                }
                                else if (iGroupEntries == 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + sGroups + "<br />";
                                }
                                if (iIPEntries > 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + iIPEntries.ToString() + " IPs<br />";
                                }
                                else if (iIPEntries == 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + sIPs + "<br />";
                                }
                                if (iIPRangeEntries > 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + iIPRangeEntries.ToString() + " IP ranges<br />";
                                }
                                else if (iIPRangeEntries == 1)
                                {
                                    sApplies += GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + sIPRanges + "<br />";
                                }
                            }
                        }
                        else
                        {
                            sApplies = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;Applies to everyone" + "<br />";
                        }
                        
                        // For a non-default rule with no entries, sApplies is still empty here and
                        // the Applies cell is left blank.
                        dr["Applies"] = sApplies;

                        dt.Rows.Add(dr);
                    }
                }

                // Binding happens only after the whole table is built. A failure before this point
                // skips binding and goes to the catch.
                RadGrid.DataSource = dt;
                RadGrid.DataBind();
            }
            catch (Exception ex)
            {
                // Any failure while building disables adding, cancelling, saving and the grid
                // itself, so no edits can be made against a list that did not load.
                ShowErrorNote("Error loading configuration! " + ex.Message);
                btnAddRule.Enabled = false;
                btnCancel.Enabled = false;
                btnSave.Enabled = false;
                RadGrid.Enabled = false;

                this.btnAddRule.CssClass = "button button_disabled";
                this.btnCancel.CssClass = "button button_disabled";
                this.btnSave.CssClass = "button button_disabled";

                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Runs for each item the grid creates, including items such as the header where
        /// FindControl finds no buttons, hence the null checks. It adds client-side hover swaps
        /// between the normal and light images and sets the tooltips.
        /// </summary>
        protected void RadGrid_ItemCreated(object sender, GridItemEventArgs e)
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
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Adjusts each data row after binding. The default rule row gets a highlight, a disabled
        /// checkbox and only its edit button. The rows at either end of the ordering lose the arrow
        /// that would move them out of range.
        /// </summary>
        protected void RadGrid_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if (e.Item is GridDataItem)
                {
                    GridDataItem dataItem = e.Item as GridDataItem;

                    TableCell cellRuleID = (dataItem)["RuleID"];
                    // Same default-rule ID test as in PopulateGrid, applied here to the bound
                    // RuleID cell text.
                    if ((cellRuleID.Text.Trim().ToLower() == "{0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1}".ToLower()) || (cellRuleID.Text.Trim().ToLower() == "0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1".ToLower()))
                    {
                        //this only happens for default rule, it's always last
                        dataItem.BackColor = ColorTranslator.FromHtml("#DFE9F5");

                        CheckBox chkRow = (CheckBox)dataItem.FindControl("chkRow");
                        if (chkRow != null)
                        {
                            chkRow.Enabled = false;
                        }
                        ImageButton imgUp = (ImageButton)dataItem.FindControl("imgUp");
                        if (imgUp != null)
                        {
                            imgUp.Visible = false;
                        }
                        ImageButton imgDown = (ImageButton)dataItem.FindControl("imgDown");
                        if (imgDown != null)
                        {
                            imgDown.Visible = false;
                        }
                        ImageButton imgClone = (ImageButton)dataItem.FindControl("imgClone");
                        if (imgClone != null)
                        {
                            imgClone.Visible = false;
                        }
                        ImageButton imgRemove = (ImageButton)dataItem.FindControl("imgRemove");
                        if (imgRemove != null)
                        {
                            imgRemove.Visible = false;
                        }
                    }

                    // Example: orders 3, 2, 1 and a default of 0 give a maximum of 3 and a minimum
                    // of 1. The row with order 3 loses its up arrow, and the row with order 1
                    // loses its down arrow, which keeps a normal rule from being swapped below the
                    // default rule. Both bounds are recomputed for every row.
                    TableCell cellOrder = (dataItem)["Order"];
                    ArrayList Rules = (ArrayList)Session["VSRules"];
                    if (cellOrder.Text.Trim().ToLower() == Convert.ToString(GetMinRuleOrder(Rules)))
                    {
                        ImageButton imgDown = (ImageButton)dataItem.FindControl("imgDown");
                        if (imgDown != null)
                        {
                            imgDown.Visible = false;
                        }
                    }

                    if (cellOrder.Text.Trim().ToLower() == Convert.ToString(GetMaxRuleOrder(Rules)))
                    {
                        ImageButton imgUp = (ImageButton)dataItem.FindControl("imgUp");
                        if (imgUp != null)
                        {
                            imgUp.Visible = false;
                        }
                    }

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
        /// Returns the largest RuleOrder among non-deleted rules. The search starts at 0, so the
        /// result is never below 0 and an empty list gives 0.
        /// </summary>
        private int GetMaxRuleOrder(ArrayList p_Rules)
        {
            int iMax = 0;
            int iOrder = 0;
            try
            {
                foreach (Rule oRule in p_Rules)
                {
                    if (!oRule.RuleDeleted)
                    {
                        iOrder = oRule.RuleOrder;
                        if (iOrder > iMax)
                        {
                            iMax = iOrder;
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
        /// Returns the smallest non-zero RuleOrder among non-deleted rules, starting the search
        /// from the maximum. Example: orders 4, 2 and 0 give 2. If every order is 0, as with only
        /// the default rule, the result stays at the maximum, 0.
        /// </summary>
        private int GetMinRuleOrder(ArrayList p_Rules)
        {
            int iMin = GetMaxRuleOrder(p_Rules);
            int iOrder = 0;
            try
            {
                foreach (Rule oRule in p_Rules)
                {
                    if (!oRule.RuleDeleted)
                    {
                        iOrder = oRule.RuleOrder;
                        if (iOrder < iMin && iOrder != 0) //don't want to deal with the default rule in this case
                        {
                            iMin = iOrder;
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
        /// Handles every command bubbled up from a grid row. The image buttons' Click handlers run
        /// earlier in the same postback and set the flags read here. Edit and clone navigate away,
        /// remove flags the rule, and any other command is treated as a move up or down.
        /// </summary>
        protected void RadGrid_ItemCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                GridDataItem dataItem = e.Item as GridDataItem;
                TableCell cellRuleID = (dataItem)["RuleID"];

                if (m_bEditClicked)
                {
                    // The redirect passes endResponse false, so the request is not aborted and the
                    // catch below is not reached through the redirect. Edit=true is passed for
                    // edit, and the same ID with Edit=false for clone.
                    Response.Redirect("VirusScanningRule.aspx?ID=" + cellRuleID.Text.Trim() + "&Edit=true", false);
                }
                else if (m_bCloneClicked)
                {
                    Response.Redirect("VirusScanningRule.aspx?ID=" + cellRuleID.Text.Trim() + "&Edit=false", false);
                }
                else if (m_bRemoveClicked)
                {
                    RemoveRule(cellRuleID.Text.Trim());
                }
                else //if it is not edit, clone, or remove, it must be ordering
                {
                    ArrayList Rules = (ArrayList)Session["VSRules"];
                    // iOrder holds the rule's index in the session list, which still includes
                    // deleted rules, not its RuleOrder.
                    int iOrder = GetRulePosition(cellRuleID.Text.Trim());
                    if (m_bUpClicked)
                    {
                        // Reversing a two-item range swaps neighbours. Example: for [A, B, C] and
                        // up on B at index 1, Reverse(0, 2) gives [B, A, C]. Down on B uses
                        // Reverse(1, 2) and gives [A, C, B].
                        Rules.Reverse(iOrder - 1, 2);
                    }
                    else
                    {
                        Rules.Reverse(iOrder, 2);
                    }
                    // The swap only moves entries. UpdateRuleOrder must run next to renumber
                    // RuleOrder from the new positions before the grid is rebuilt.
                    UpdateRuleOrder();
                    PopulateGrid();
                    // Shown after PopulateGrid, because PopulateGrid hides all notes.
                    ShowAttentionNote("This page has unsaved settings");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }
        /// <summary>
        /// Renumbers every rule in the session list, deleted ones included, from its index. Index 0
        /// gets the highest value and the last entry gets 0. Example: four rules get orders 3, 2, 1
        /// and 0 from top to bottom.
        /// </summary>
        private void UpdateRuleOrder()
        {
            try
            {
                ArrayList Rules = (ArrayList)Session["VSRules"];
                for (int i = 0; i <= Rules.Count - 1; i++)
                {
                    Rule oRule = (Rule)Rules[i];
                    oRule.RuleOrder = Rules.Count - 1 - i;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Opens the single-rule page with an empty ID. This Redirect overload ends the current
        /// request.
        /// </summary>
        protected void btnAddRule_Click(object sender, EventArgs e)
        {
            Response.Redirect("VirusScanningRule.aspx?ID=");
        }
        /// <summary>
        /// Goes through the grid rows and, for each row whose checkbox is visible and checked, sets
        /// RuleEnabled on the non-deleted session rule with the same ID. IDs are matched trimmed
        /// and case-insensitively. It then rebuilds the grid, which also hides any notes.
        /// </summary>
        private void EnableRules(bool p_bEnable)
        {
            try
            {
                ArrayList Rules = (ArrayList)Session["VSRules"];
                for (int i = 0; i < RadGrid.Items.Count; i++)
                {
                    GridDataItem dataItem = RadGrid.Items[i];
                    CheckBox chkRow = (CheckBox)dataItem.FindControl("chkRow");
                    GridTableCell cellRuleID = (dataItem)["RuleID"] as GridTableCell;
                    if (chkRow.Checked && chkRow.Visible == true)
                    {
                        foreach (Rule oRule in Rules)
                        {
                            if (!oRule.RuleDeleted && oRule.RuleID.Trim().ToLower() == cellRuleID.Text.Trim().ToLower())
                            {
                                oRule.RuleEnabled = p_bEnable;
                            }
                        }
                    }
                }
                PopulateGrid();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Returns the first non-deleted session rule whose ID matches after trimming and
        /// lowercasing. It returns null when nothing matches or when the lookup throws.
        /// </summary>
        private Rule FindRule(string p_sRuleID)
        {
            Rule oFoundRule = null;
            try
            {
                ArrayList Rules = (ArrayList)Session["VSRules"];
                foreach (Rule oRule in Rules)
                {
                    if (!oRule.RuleDeleted && oRule.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
                    {
                        oFoundRule = oRule;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return oFoundRule;
        }
        /// <summary>
        /// Returns the index of the matching non-deleted rule in the session list. A missing ID
        /// also yields 0, the same value as the first entry.
        /// </summary>
        private int GetRulePosition(string p_sRuleID)
        {
            int iPosition = 0;
            try
            {
                ArrayList Rules = (ArrayList)Session["VSRules"];
                for (int i = 0; i <= Rules.Count - 1; i++)
                {
                    Rule oRule = (Rule)Rules[i];
                    if (!oRule.RuleDeleted && oRule.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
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
        /// Removal only flags the rule. The rule vanishes from the grid but stays in the list until
        /// btnSave_Click deletes it and its related rows from the database, and btnCancel_Click can
        /// bring it back by reloading. An unknown ID changes nothing but still rebuilds the grid.
        /// </summary>
        protected void RemoveRule(string p_sRuleID)
        {
            try
            {
                ArrayList Rules = (ArrayList)Session["VSRules"];
                Rule oRule = FindRule(p_sRuleID);
                if (oRule != null)
                {
                    oRule.RuleDeleted = true;
                }
                PopulateGrid();
                ShowAttentionNote("This page has unsaved settings");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Sets only the direction. The swap itself happens when the grid's ItemCommand for the
        /// same click arrives.
        /// </summary>
        protected void imgUp_Click(object sender, ImageClickEventArgs e)
        {
            m_bUpClicked = true;
            ShowAttentionNote("This page has unsaved settings");
        }
        protected void imgDown_Click(object sender, ImageClickEventArgs e)
        {
            m_bUpClicked = false;
            ShowAttentionNote("This page has unsaved settings");
        }
        /// <summary>
        /// The edit, clone and remove handlers only raise their flag. RadGrid_ItemCommand does the
        /// work.
        /// </summary>
        protected void imgEdit_Click(object sender, ImageClickEventArgs e)
        {
            m_bEditClicked = true;
        }
        protected void imgClone_Click(object sender, ImageClickEventArgs e)
        {
            m_bCloneClicked = true;
        }
        protected void imgRemove_Click(object sender, ImageClickEventArgs e)
        {
            m_bRemoveClicked = true;
        }
        /// <summary>
        /// Fires for one changed checkbox but copies the checked state of every grid row onto the
        /// session rules, so all rows stay in step. Unlike the other lookups in this page, the ID
        /// match here is exact and case-sensitive, and deleted rules are not skipped.
        /// </summary>
        protected void chkRow_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < RadGrid.Items.Count; i++)
                {
                    GridDataItem dataItem = RadGrid.Items[i];
                    TableCell cellRuleID = (dataItem)["RuleID"];
                    CheckBox chkRow = (CheckBox)dataItem.FindControl("chkRow");

                    ArrayList Rules = (ArrayList)Session["VSRules"];
                    foreach (Rule oRule in Rules)
                    {
                        if (cellRuleID.Text.Trim() == oRule.RuleID)
                        {
                            oRule.RuleEnabled = chkRow.Checked;
                        }
                    }
                }
                HideSaveSuccessfulNote();
                ShowAttentionNote("This page has unsaved settings");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Discards unsaved changes by reloading the list from the database and rebuilding the
        /// grid, which also hides every note.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadData();
            PopulateGrid();
        }
        /// <summary>
        /// Writes the session list to the database, unless the live-rules check reports that the
        /// configuration is locked.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                if (FileHelper.CheckForLiveRules(Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                }
                else
                {
                    // One helper is shared by all writes, so TableName is set before each call to
                    // point it at the table that call acts on.
                    DataHandler.PolicyHelper oHelper = new DataHandler.PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_VirusScanningPolicies");
                    ArrayList Rules = (ArrayList)Session["VSRules"];
                    foreach (Rule oRule in Rules)
                    {
                        if (!oRule.RuleDeleted)
                        {
                            //we're editing a state or order
                            oHelper.TableName = "tb_VirusScanningPolicies";
                            // Enabled state and order are written for every remaining rule,
                            // whether or not it changed.
                            oHelper.UpdatePolicy(oRule.RuleID, oRule.RuleEnabled, oRule.RuleOrder);
                        }
                        else
                        {
                            //we're deleting a policy
                            oHelper.TableName = "tb_VirusScanningPolicies";
                            // A flagged rule is removed from the policies table and from the
                            // users, content types, file types and notifications tables, all keyed
                            // by its ID.
                            oHelper.DeletePolicy(oRule.RuleID);
                            oHelper.TableName = "tb_VirusScanningPoliciesUsers";
                            oHelper.DeletePolicyUsers(oRule.RuleID);
                            oHelper.TableName = "tb_VirusScanningPoliciesContentTypes";
                            oHelper.DeletePolicyContentTypes(oRule.RuleID);
                            oHelper.TableName = "tb_VirusScanningPoliciesFileTypes";
                            oHelper.DeletePolicyFileTypes(oRule.RuleID);
                            oHelper.TableName = "tb_VirusScanningPoliciesNotifications";
                            oHelper.DeletePolicyNotifications(oRule.RuleID);
                        }
                    }

                    // Called only after all database writes. Whatever it returns is logged, and
                    // the page shows Settings Saved regardless.
                    int RetVal = ConfigChanged("LiveRules");
                    DebugHelper.LogInfo("ConfigChanged returned: " + Convert.ToString(RetVal), "LANDETRO.WebMonitor.GUI");

                    // The session list is not reloaded after saving, so deleted rules remain in
                    // it, still flagged.
                    this.HideAttentionNote();
                    this.HideErrorNote();
                    this.ShowSaveSuccessfulNote("Settings Saved");
                }
            }
            catch (Exception ex)
            {
                // Shows the exception message on the page and logs it. The unsaved-settings note
                // is left as it was.
                ShowErrorNote("Error: " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
    }
}
