/*
 * Lists the download-control policies and lets the user reorder, enable, disable, remove, edit or
 * clone them before saving everything in one step. LoadData reads the policies from the
 * configuration database into an ArrayList of Rule objects kept in Session["DCRules"]. Every later
 * action changes that session list, and PopulateGrid rebuilds the grid from it. Nothing reaches
 * the database until btnSave_Click writes each rule back, deletes the rules marked as removed, and
 * signals the native library. Row buttons set instance flags in their Click handlers, and
 * RadGrid_ItemCommand reads those flags to choose the action.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.ActiveDirectory;
using LANDETRO.WebMonitor.DataHandler;
using System.Net;
using System.Security.Principal;
using System.Runtime.InteropServices;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class DownloadControlRules : SuperPage
    {
        /// <summary>
        /// The four flags tell RadGrid_ItemCommand which row button was pressed. A new page
        /// instance is built for each request, so they start false on every postback. ASP.NET
        /// raises an ImageButton's Click before its command bubbles up to the grid's ItemCommand in
        /// the same postback, so the flags are already set when ItemCommand reads them. When
        /// m_bUpClicked is false and no other flag is set, ItemCommand treats the click as a down
        /// move.
        /// </summary>
        private bool m_bUpClicked = false;
        private bool m_bEditClicked = false;
        private bool m_bRemoveClicked = false;
        private bool m_bCloneClicked = false;

        /// <summary>
        /// Native call made after a successful save, passing the name of the changed configuration.
        /// Its return code is only logged.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern Int32 ConfigChanged(string CfgChangedFullPath);

        /// <summary>
        /// Native state query for a component ID. Page_Load compares the results for the GUI and
        /// service components against 0, 3 and 4 to decide whether to show the unlicensed page.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern Int32 GetState(int ComponentID);

        /// <summary>
        /// Runs the license check and the initial load only on the first request. Postbacks rely on
        /// the session list and on the grid state that the framework keeps between requests.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    //verify license state
                    int nDCState = GetState((int)ComponentID.webmonitor_service);
                    // The page redirects if the GUI component reports 0 or the service component
                    // reports 3 or 4. Any other pair of values lets the page load.
                    if (GetState((int)ComponentID.webmonitor_gui) == 0 || nDCState == 3 || nDCState== 4)
                    {
                        Response.Redirect("Unlicensed.htm");
                    }

                    // LoadData must run first, because PopulateGrid reads the session list that
                    // LoadData fills.
                    LoadData();
                    PopulateGrid();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        #region ErrorAndConfirmMessages

        /// <summary>
        /// Each Show/Hide pair below sets a label's text and its panel's visibility together. The
        /// Show methods call Trim on the message, so a null message would throw.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            lblError.Text = p_sErrorMessage.Trim();
            pnlError.Visible = true;
        }

        private void HideErrorNote()
        {
            lblError.Text = string.Empty;
            pnlError.Visible = false;
        }

        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            lblSaveSuccessful.Text = p_sMessage.Trim();
            pnlSaved.Visible = true;
        }

        private void HideSaveSuccessfulNote()
        {
            lblSaveSuccessful.Text = string.Empty;
            pnlSaved.Visible = false;
        }

        private void ShowAttentionNote(string p_sMessage)
        {
            lblAttentionNote.Text = p_sMessage.Trim();
            pnlAttentionNote.Visible = true;
        }

        private void HideAttentionNote()
        {
            lblAttentionNote.Text = string.Empty;
            pnlAttentionNote.Visible = false;
        }

        #endregion

        /// <summary>
        /// Rebuilds Session["DCRules"] from the policies table. Every rule loaded here starts as
        /// not deleted, so calling this again (as Cancel does) throws away all unsaved edits to the
        /// session list.
        /// </summary>
        private void LoadData()
        {
            try
            {
                ArrayList arRules = new ArrayList();
                PolicyHelper phDC = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_DownloadControlPolicies");
                DataTable dtRules = phDC.GetPolicyList();

                Rule r;
                foreach (DataRow drRule in dtRules.Rows)
                {
                    r = new Rule();

                    //get rule order; have to cast it now to verify that the user hasn't manually changed this value
                    r.RuleOrder = Convert.ToInt32(drRule["order"]);
                    // Only rows whose order is below the ruleorder_defaultpolicy enum value are
                    // kept. Rows at or above it never enter the session list, so they are never
                    // shown, reordered or written back by Save.
                    if (r.RuleOrder < (int)xmlRuleOrders.ruleorder_defaultpolicy)
                    {
                        r.RuleID = drRule["id"].ToString();
                        r.RuleName = drRule["name"].ToString();
                        r.RuleEnabled = Convert.ToBoolean(drRule["enabled"]);

                        r.RuleDeleted = false;                        
                        r.RuleOrder = Convert.ToInt32(drRule["order"]);

                        arRules.Add(r);
                    }                    
                }

                // Sorts the list with a RuleComparer set to descending order. From here on the
                // page treats the index in this list as the display position: index 0 is the top
                // row, and UpdateRuleOrder gives it the highest order value.
                RuleComparer comp = new RuleComparer(Enums.SortDirection.Descending);
                arRules.Sort(0, arRules.Count, comp);

                // This session entry is the state shared by every handler on the page. Each
                // handler casts it back to ArrayList and changes the Rule objects in place.
                Session["DCRules"] = arRules;
            }
            catch (Exception ex)
            {
                // On failure the entry is cleared. PopulateGrid then throws on the null list and
                // falls into its error path, which disables the page's controls.
                Session["DCRules"] = null;
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        /// <summary>
        /// Projects the session list into a DataTable and binds the grid. Rules marked deleted are
        /// skipped, so a removed rule disappears from view but stays in the list until Save.
        /// </summary>
        private void PopulateGrid()
        {
            try
            {
                // All three notes are hidden on every rebuild. Callers that want a note must show
                // it after calling this method, as RemoveRule and ItemCommand do.
                HideErrorNote();
                HideSaveSuccessfulNote();
                HideAttentionNote();

                // The "Order" column is typed as string, so the int RuleOrder is stored as text.
                // ItemDataBound later compares that text against the min and max orders converted
                // to strings.
                DataTable dtUsers = new DataTable("Rules");
                DataColumn dcRuleSelectRule;
                dcRuleSelectRule = new DataColumn("Rule", typeof(System.String));
                dtUsers.Columns.Add(dcRuleSelectRule);
                dcRuleSelectRule = new DataColumn("Applies", typeof(System.String));
                dtUsers.Columns.Add(dcRuleSelectRule);
                dcRuleSelectRule = new DataColumn("Enabled", typeof(System.Boolean));
                dtUsers.Columns.Add(dcRuleSelectRule);
                dcRuleSelectRule = new DataColumn("Order", typeof(System.String));
                dtUsers.Columns.Add(dcRuleSelectRule);
                dcRuleSelectRule = new DataColumn("RuleID", typeof(System.String));
                dtUsers.Columns.Add(dcRuleSelectRule);

                DataRow rData;
                // If LoadData left this entry null, the foreach below throws and the catch
                // disables the buttons and the grid.
                ArrayList arRules = (ArrayList)Session["DCRules"];
                foreach (Rule r in arRules)
                {
                    if (!r.RuleDeleted)
                    {
                        rData = dtUsers.NewRow();

                        rData["Rule"] = r.RuleName;
                        rData["RuleID"] = r.RuleID;
                        rData["Enabled"] = r.RuleEnabled;
                        rData["Order"] = r.RuleOrder;

                        // Queries the users table once for each visible rule to build that rule's
                        // "Applies" text.
                        PolicyHelper phDC = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_DownloadControlPoliciesUsers");
                        DataTable dtRule = phDC.GetPolicyUsers(r.RuleID);

                        string sApplies = "";
                        // Rules with this fixed ID, written with or without braces, skip the
                        // lookup result. They are described as applying to everyone instead.
                        if ((r.RuleID.ToLower() != "{0235DA35-DA17-4c48-A441-680FF7DFE5F6}".ToLower()) && (r.RuleID.ToLower() != "0235DA35-DA17-4c48-A441-680FF7DFE5F6".ToLower()))
                        {
                            // When a rule has at most maxitemsingrid entries, each entry is listed
                            // on its own line with an icon. Above that limit, entries are counted
                            // by type.
                            if (dtRule.Rows.Count <= (int)DisplayValues.maxitemsingrid)
                            {
                                for (int i = 0; i < dtRule.Rows.Count; i++)
                                {
                                    // The value is HTML-encoded because the Applies column carries
                                    // raw HTML (icons, &nbsp; and <br />). Encoding keeps entry
                                    // text from being read as markup.
                                    string sItemValue = HttpUtility.HtmlEncode(dtRule.Rows[i]["item_value"].ToString());
                                    string sType = dtRule.Rows[i]["item_type"].ToString();

                                    // An item_type other than user, group, ip or iprange adds
                                    // nothing to the Applies text.
                                    switch (sType)
                                    {
                                        case ("user"):
                                            sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + sItemValue + "<br />";
                                            break;

                                        case ("group"):
                                            sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + sItemValue + "<br />";
                                            break;

                                        case ("ip"):
                                            sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + sItemValue + "<br />";
                                            break;

                                        case ("iprange"):
                                            sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + sItemValue + "<br />";
                                            break;
                                    }
                                }
                            }
                            else //we have a huge list
                            {
                                // The per-type counters decide between a count and a single name.
                                // Each list string only matters when its counter ends at 1,
                                // because it then holds exactly that one encoded value.
                                int nUserCount = 0;
                                int nGroupCount = 0;
                                int nIPCount = 0;
                                int nRangeCount = 0;
                                string sUserList = string.Empty;
                                string sGroupList = string.Empty;
                                string sIPList = string.Empty;
                                string sRangeList = string.Empty;
                                for (int i = 0; i < dtRule.Rows.Count; i++)
                                {
                                    string sItemValue = HttpUtility.HtmlEncode(dtRule.Rows[i]["item_value"].ToString());
                                    string sType = dtRule.Rows[i]["item_type"].ToString();

                                    switch (sType)
                                    {
                                        case ("user"):
                                            nUserCount = nUserCount + 1;
                                            sUserList = sUserList + sItemValue;
                                            break;

                                        case ("group"):
                                            nGroupCount = nGroupCount + 1;
                                            sGroupList = sGroupList + sItemValue;
                                            break;

                                        case ("ip"):
                                            nIPCount = nIPCount + 1;
                                            sIPList = sIPList + sItemValue;
                                            break;

                                        case ("iprange"):
                                            nRangeCount = nRangeCount + 1;
                                            sRangeList = sRangeList + sItemValue;
                                            break;
                                    }
                                }

                                // For example, 5 users, 1 group and 0 IPs produce "<user
                                // icon>&nbsp;5 users<br />" followed by "<group icon>&nbsp;<that
                                // group name><br />". A type with a count of 0 adds no line.
                                if (nUserCount > 1)
                                {
                                    sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + nUserCount.ToString()+ " users<br />";
                                }
                                else if (nUserCount == 1)
                                {
                                    sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + "&nbsp;" + sUserList + "<br />";
                                }

                                if (nGroupCount > 1)
                                {
                                    sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + nGroupCount.ToString() + " groups<br />";
                                }
                                else if (nGroupCount == 1)
                                {
                                    sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + sGroupList + "<br />";
                                }

                                if (nIPCount > 1)
                                {
                                    sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + nIPCount.ToString() + " IPs<br />";
                                }
                                else if (nIPCount == 1)
                                {
                                    sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + "&nbsp;" + sIPList + "<br />";
                                }

                                if (nRangeCount > 1)
                                {
                                    sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + nRangeCount.ToString() + " IP ranges<br />";
                                }
                                else if (nRangeCount == 1)
                                {
                                    sApplies = sApplies + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + "&nbsp;" + sRangeList + "<br />";
                                }
                            }
                        }
                        else
                        {
                            // For the fixed ID, this text replaces any entries returned by the
                            // lookup.
                            sApplies = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;Applies to everyone<br />";
                        }

                        rData["Applies"] = sApplies;

                        dtUsers.Rows.Add(rData);
                    }                    
                }

                // DataBind raises ItemCreated and ItemDataBound for each row, which set the hover
                // images and hide buttons that do not apply.
                RadGrid.DataSource = dtUsers;
                RadGrid.DataBind();
            }
            catch (Exception ex)
            {
                // Any failure while building the table leaves the page read-only: the error note
                // is shown, and Add, Cancel, Save and the grid are disabled and styled as
                // disabled.
                ShowErrorNote("Error loading configuration! " + ex.Message);

                //now disable the controls if we have some error
                btnAddRule.Enabled = false;
                btnCancel.Enabled = false;
                btnSave.Enabled = false;
                RadGrid.Enabled = false;
                btnAddRule.CssClass = "button button_disabled";
                btnCancel.CssClass = "button button_disabled";
                btnSave.CssClass = "button button_disabled";

                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        /// <summary>
        /// Runs whenever a grid item is created, including when the grid is rebuilt on a postback,
        /// so the hover images and tooltips are applied again each time.
        /// </summary>
        protected void RadGrid_ItemCreated(object sender, GridItemEventArgs e)
        {
            //set tooltips etc.

            try
            {

                ImageButton imgUp;
                // FindControl returns null for items without these buttons, such as header rows.
                // That is why each button is only set when it is found.
                imgUp = (ImageButton)e.Item.FindControl("imgUp");

                if (imgUp != null)
                {
                    imgUp.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/uparrowlight16.gif';");
                    imgUp.Attributes.Add("OnMouseOut", "this.src='images/uparrow16.gif';");
                    imgUp.ToolTip = "Higher Priority";
                }

                ImageButton imgDown;
                imgDown = (ImageButton)e.Item.FindControl("imgDown");
                if (imgDown != null)
                {
                    imgDown.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/downarrowlight16.gif';");
                    imgDown.Attributes.Add("OnMouseOut", "this.src='images/downarrow16.gif';");
                    imgDown.ToolTip = "Lower Priority";
                }

                ImageButton imgEdit;
                imgEdit = (ImageButton)e.Item.FindControl("imgEdit");
                if (imgEdit != null)
                {
                    imgEdit.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/editsettingslight16.gif';");
                    imgEdit.Attributes.Add("OnMouseOut", "this.src='images/editsettings16.gif';");
                    imgEdit.ToolTip = "Edit Settings";
                }

                ImageButton imgClone;
                imgClone = (ImageButton)e.Item.FindControl("imgClone");
                if (imgClone != null)
                {
                    imgClone.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/PolicyCloning_Light_16.gif';");
                    imgClone.Attributes.Add("OnMouseOut", "this.src='images/PolicyCloning_16.gif';");
                    imgClone.ToolTip = "Clone Policy";
                }

                ImageButton imgRemove;
                imgRemove = (ImageButton)e.Item.FindControl("imgRemove");
                if (imgRemove != null)
                {
                    imgRemove.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/removelight16.gif';");
                    imgRemove.Attributes.Add("OnMouseOut", "this.src='images/remove16.gif';");
                    imgRemove.ToolTip = "Remove Policy";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        /// <summary>
        /// Runs only when the grid is data-bound, so the button visibility decided here is set on
        /// each PopulateGrid call. It hides controls that must not be used on a given row.
        /// </summary>
        protected void RadGrid_ItemDataBound(object sender, GridItemEventArgs e)
        {
            try
            {
                if(e.Item is GridDataItem)
                {
                    GridDataItem item = e.Item as GridDataItem;

                    TableCell rID;
                    rID = item["RuleID"];

                    // The fixed-ID row is shaded. Its checkbox is disabled and its up, down, clone
                    // and remove buttons are hidden, so only its edit button stays active.
                    if (rID.Text.Trim().ToLower() == "{0235DA35-DA17-4c48-A441-680FF7DFE5F6}".ToLower() || rID.Text.Trim().ToLower() == "0235DA35-DA17-4c48-A441-680FF7DFE5F6".ToLower())
                    {
                        item.BackColor = System.Drawing.ColorTranslator.FromHtml("#DFE9F5");

                        CheckBox chkSelect;
                        chkSelect = (CheckBox)item.FindControl("chkRow");
                        if (chkSelect != null)
                        {
                            chkSelect.Enabled = false;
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

                    // Matches the row's Order text against the extremes of the non-deleted rules.
                    // For orders 3,2,1, the row with 3 loses its up arrow and the row with 1 loses
                    // its down arrow.
                    rID = item["Order"];
                    ArrayList arRules = (ArrayList)Session["DCRules"];
                    if (rID.Text.Trim().ToLower() == Convert.ToString(GetMinRuleOrder(arRules)))
                    {
                        ImageButton imgDown;
                        imgDown = (ImageButton)item.FindControl("imgDown");
                        if (imgDown != null)
                        {
                            imgDown.Visible = false;
                        }
                    }

                    if (rID.Text.Trim().ToLower() == Convert.ToString(GetMaxRuleOrder(arRules)))
                    {
                        ImageButton imgUp;
                        imgUp = (ImageButton)item.FindControl("imgUp");
                        if (imgUp != null)
                        {
                            imgUp.Visible = false;
                        }
                    }

                    // The default cursor is set for both hover states of each data row.
                    e.Item.Attributes.Add("OnMouseOver", "this.style.cursor='default';");
                    e.Item.Attributes.Add("OnMouseOut", "this.style.cursor='default';");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        /// <summary>
        /// Returns the largest RuleOrder among non-deleted rules, starting from 0. An empty list,
        /// or one where every rule is deleted, gives 0.
        /// </summary>
        private int GetMaxRuleOrder(ArrayList p_Rules)
        {
            int nCurRuleOrderMax = 0;
            int nRuleOrder = 0;

            try
            {
                foreach (Rule r in p_Rules)
                {
                    if (!r.RuleDeleted)
                    {
                        nRuleOrder = r.RuleOrder;

                        if (nRuleOrder > nCurRuleOrderMax)
                        {
                            nCurRuleOrderMax = nRuleOrder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
            return nCurRuleOrderMax;
        }

        /// <summary>
        /// Starts from the maximum and lowers it to any smaller non-zero order. For orders 5,3,0
        /// the result is 3. For a single rule with order 0 the result is 0, because the starting
        /// maximum is already 0.
        /// </summary>
        private int GetMinRuleOrder(ArrayList p_Rules)
        {
            int nCurRuleOrderMin = GetMaxRuleOrder(p_Rules);

            int nRuleOrder = 0;

            try
            {
                foreach (Rule r in p_Rules)
                {
                    if (!r.RuleDeleted)
                    {
                        nRuleOrder = r.RuleOrder;

                        // An order of 0 is never chosen as the minimum here.
                        if (nRuleOrder < nCurRuleOrderMin && nRuleOrder != 0)
                        {
                            nCurRuleOrderMin = nRuleOrder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
            return nCurRuleOrderMin;
        }

        /// <summary>
        /// Handles every row command. The flags set by the image-button Click handlers decide which
        /// branch runs. Edit and clone go to the single-rule page with the row's ID, and remove
        /// marks the rule deleted. Any other command moves the rule up or down by swapping it with
        /// its neighbour in the session list.
        /// </summary>
        protected void RadGrid_ItemCommand(object source, GridCommandEventArgs e)
        {
            try
            {
                // The cast gives null for non-data items, so the indexer on the next line would
                // throw and the catch would log the error.
                GridDataItem item = e.Item as GridDataItem;

                TableCell rID;
                rID = item["RuleID"];

                if (m_bEditClicked)
                {
                    // Passing false to Redirect lets the request finish normally instead of ending
                    // it at this call. Edit=true opens the rule for editing, while the clone
                    // branch passes Edit=false with the same ID.
                    Response.Redirect("DownloadControlRule.aspx?ID=" + rID.Text.Trim() + "&Edit=true", false);
                }
                else if (m_bCloneClicked)
                {
                    Response.Redirect("DownloadControlRule.aspx?ID=" + rID.Text.Trim() + "&Edit=false", false);
                }
                else if (m_bRemoveClicked)
                {
                    RemoveRule(rID.Text.Trim());
                }
                else //up/down
                {
                    // Up swaps the entries at nIndex-1 and nIndex, and down swaps those at nIndex
                    // and nIndex+1. Up on the first row would start the range at -1. The top row
                    // has its up arrow hidden by ItemDataBound, which keeps that from being
                    // clicked.
                    ArrayList arRules = (ArrayList)Session["DCRules"];
                    int nIndex = GetRulePosition(rID.Text.Trim());

                    if (m_bUpClicked)
                    {
                        // For example, the list [A,B,C] with Up on B (index 1) reverses the range
                        // starting at 0 with length 2, giving [B,A,C].
                        arRules.Reverse(nIndex - 1, 2);
                    }
                    else
                    {
                        arRules.Reverse(nIndex, 2);
                    }
                    // After the swap, the order values are renumbered from the new positions
                    // before the grid is rebuilt. Otherwise the swapped rules would keep their old
                    // orders and Save would write them unchanged.
                    UpdateRuleOrder();

                    PopulateGrid();

                    ShowAttentionNote("This page has unsaved settings");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        /// <summary>
        /// Gives each rule an order value equal to its distance from the end of the list. With 3
        /// entries, indices 0,1,2 get orders 2,1,0. Deleted rules still count toward the length and
        /// receive a value.
        /// </summary>
        private void UpdateRuleOrder()
        {
            try
            {
                ArrayList arRules = (ArrayList)Session["DCRules"];

                for (int i = 0; i <= arRules.Count - 1; i++)
                {
                    Rule r = (Rule)arRules[i];
                    r.RuleOrder = arRules.Count - 1 - i;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        /// <summary>
        /// An empty ID sends the user to the single-rule page with no existing rule selected.
        /// </summary>
        protected void btnAddRule_Click(object sender, EventArgs e)
        {
           Response.Redirect("DownloadControlRule.aspx?ID=");
        }

        /// <summary>
        /// Sets the enabled flag of every non-deleted rule whose grid row has a visible, checked
        /// checkbox, and then rebuilds the grid. Rows are matched to rules by the RuleID cell text,
        /// compared trimmed and lower-cased.
        /// </summary>
        private void EnableRules(bool p_bEnable)
        {
            try
            {
                ArrayList arRules = (ArrayList)Session["DCRules"];

                for (int i = 0; i < RadGrid.Items.Count; i++)
                {
                    GridDataItem item = RadGrid.Items[i];

                    CheckBox chkSelect;
                    chkSelect = (CheckBox)item.FindControl("chkRow");

                    GridTableCell rID;
                    rID = item["RuleID"] as GridTableCell;

                    if (chkSelect.Checked && chkSelect.Visible)
                    {
                        foreach (Rule r in arRules)
                        {
                            if(!r.RuleDeleted)
                            {
                                if (r.RuleID.Trim().ToLower() == rID.Text.Trim().ToLower())
                                {
                                    r.RuleEnabled = p_bEnable;
                                }
                            }
                        }
                    }
                }

                PopulateGrid();

              }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        /// <summary>
        /// Returns the first non-deleted rule whose ID matches, ignoring case and surrounding
        /// spaces. It returns null when no such rule exists, or when the list is missing and the
        /// error is logged.
        /// </summary>
        private Rule FindRule(string p_sRuleID)
        {
            Rule rToReturn = null;

            try
            {
                ArrayList arRules = (ArrayList)Session["DCRules"];
                foreach (Rule r in arRules)
                {
                    if (!r.RuleDeleted)
                    {
                        if (r.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
                        {
                            rToReturn = r;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }

            return rToReturn;
        }

        /// <summary>
        /// Returns the list index of the first non-deleted rule with a matching ID. When nothing
        /// matches it returns 0, which cannot be told apart from the first rule.
        /// </summary>
        private int GetRulePosition(string p_sRuleID)
        {
            int nRuleIndex = 0;
            try
            {
                ArrayList arRules = (ArrayList)Session["DCRules"];
                for (int i = 0; i <= arRules.Count - 1; i++)
                {
                    Rule r = (Rule)arRules[i];
                    if (!r.RuleDeleted)
                    {
                        if (r.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
                        {
                            nRuleIndex = i;
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }

            return nRuleIndex;
        }

        /// <summary>
        /// Removal is a soft delete: the rule is only flagged, hidden from the grid, and deleted
        /// from the database by btnSave_Click. A missing ID leaves the list unchanged but still
        /// rebuilds the grid and shows the unsaved note.
        /// </summary>
        protected void RemoveRule(string p_sRuleID)
        {
            try
            {
                ArrayList arRules = (ArrayList)Session["DCRules"];

                Rule r = FindRule(p_sRuleID);
                if (r != null)
                {
                    r.RuleDeleted = true;
                }

                PopulateGrid();

                ShowAttentionNote("This page has unsaved settings");

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        /// <summary>
        /// Sets the direction for ItemCommand and shows the unsaved note. ItemCommand shows the
        /// note again after it rebuilds the grid, because PopulateGrid hides all notes.
        /// </summary>
        protected void imgUp_Click(object sender, ImageClickEventArgs e)
        {
            m_bUpClicked = true;
            ShowAttentionNote("This page has unsaved settings");
        }

        /// <summary>
        /// The flag is set to false explicitly so that ItemCommand's up/down branch takes the down
        /// path.
        /// </summary>
        protected void imgDown_Click(object sender, ImageClickEventArgs e)
        {
            m_bUpClicked = false;
            ShowAttentionNote("This page has unsaved settings");
        }

        /// <summary>
        /// Edit, clone and remove only raise their flag. ItemCommand does the actual work in the
        /// same postback.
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
        /// Copies the checked state of every grid row into the matching rule's enabled flag, not
        /// just the row that changed. The list is fetched again inside the loop, but it is the same
        /// session object each time.
        /// </summary>
        protected void chkRow_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < RadGrid.Items.Count; i++)
                {
                    GridDataItem item = RadGrid.Items[i];

                    TableCell ruleID;
                    ruleID = item["RuleID"];

                    CheckBox chkSelect;
                    chkSelect = (CheckBox)item.FindControl("chkRow");

                    ArrayList arRules = (ArrayList)Session["DCRules"];

                    foreach (Rule r in arRules)
                    {
                        // This match uses the trimmed cell text against the stored ID exactly, so
                        // case must agree, unlike the lower-cased matches elsewhere on the page.
                        if (ruleID.Text.Trim() == r.RuleID)
                        {
                            r.RuleEnabled = chkSelect.Checked;
                        }
                    }
                }

                HideSaveSuccessfulNote();
                ShowAttentionNote("This page has unsaved settings");

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }

        /// <summary>
        /// Throws away the unsaved changes by reloading from the database and rebuilding the grid,
        /// which also hides all notes.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadData();
            PopulateGrid();
        }

        /// <summary>
        /// Writes the session list back to the database, unless the configuration is reported as
        /// locked. Each change is written separately with no transaction. An exception partway
        /// through leaves the earlier writes in place and shows the error note.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // When CheckForLiveRules reports true, nothing is written and the session edits
                // are kept, so the user can try saving again.
                if (FileHelper.CheckForLiveRules(Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                }
                else
                {
                    ArrayList arRules = (ArrayList)Session["DCRules"];
                    PolicyHelper phDC = new PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_DownloadControlPolicies");
                    // Every entry is written. Non-deleted rules get their enabled flag and order
                    // updated, while deleted rules have their rows removed from all related
                    // tables.
                    foreach (Rule r in arRules)
                    {
                        if (!r.RuleDeleted)
                        {
                            // One PolicyHelper is reused for every table, so TableName must be set
                            // before each call to point that call at the right table.
                            phDC.TableName = "tb_DownloadControlPolicies";
                            phDC.UpdatePolicy(r.RuleID, r.RuleEnabled, r.RuleOrder);
                        }
                        else
                        {
                            // A deleted rule is removed from the policies table and from its
                            // users, content types, file types and notifications tables, one table
                            // after another.
                            phDC.TableName = "tb_DownloadControlPolicies";
                            phDC.DeletePolicy(r.RuleID);

                            phDC.TableName = "tb_DownloadControlPoliciesUsers";
                            phDC.DeletePolicyUsers(r.RuleID);

                            phDC.TableName = "tb_DownloadControlPoliciesContentTypes";
                            phDC.DeletePolicyContentTypes(r.RuleID);

                            phDC.TableName = "tb_DownloadControlPoliciesFileTypes";
                            phDC.DeletePolicyFileTypes(r.RuleID);

                            phDC.TableName = "tb_DownloadControlPoliciesNotifications";
                            phDC.DeletePolicyNotifications(r.RuleID);
                        }
                    }

                    //alert the Download Control service that something has changed
                    Int32 iSignaled = ConfigChanged("LiveRules");
                    // The native library is signalled only after all database writes succeed. Its
                    // return value is only logged and does not change what the user is told.
                    DebugHelper.LogInfo("ConfigChanged returned: " + iSignaled.ToString(), DebugHelper.CATEGORY_WEBMONITORGUI);

                    // The unsaved note is cleared and success is shown. The session list is not
                    // reloaded, so rules marked deleted remain in it, hidden, after the save.
                    HideAttentionNote();
                    HideErrorNote();
                    ShowSaveSuccessfulNote("Settings Saved");
                }
            }
            catch (Exception ex)
            {
                // The exception message is shown to the user and the full exception is logged.
                ShowErrorNote("Error: " + ex.Message);
                DebugHelper.LogError(ex, DebugHelper.CATEGORY_WEBMONITORGUI);
            }
        }
    }
}
