/*
 * Lists the stored web-filtering policies in a grid and lets the user reorder, enable, disable,
 * remove, edit or clone them before saving. LoadData reads the policy rows into Rule objects,
 * sorts them and keeps them in Session["SCRules"]. That list is the working copy. PopulateGrid
 * rebuilds the grid from it, and the grid events and button handlers change it in place. Nothing
 * reaches the database until btnSave_Click writes the list back, deletes the removed policies and
 * signals the native ConfigChanged entry point. The image-button click handlers only set
 * per-request flags, so they must run before RadGrid_ItemCommand reads them in the same postback.
 */
using System;
using System.Collections;
using System.Data;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class SiteCategoryAccessRules : SuperPage
    {
        /// <summary>
        /// Set by the image-button click handlers and read by RadGrid_ItemCommand. A new page
        /// instance serves each request, so all four start false on every postback and carry
        /// nothing over between clicks.
        /// </summary>
        private bool m_bUpClicked = false;
        private bool m_bEditClicked = false;
        private bool m_bRemoveClicked = false;
        private bool m_bCloneClicked = false;

        /// <summary>
        /// Native entry points. GetState returns an integer status code that Page_Load compares
        /// against Enums values. ConfigChanged is called once per successful save pass with
        /// "LiveRules", and its result is only logged.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);

        [System.Runtime.InteropServices.DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);


        /// <summary>
        /// On first load only, it checks the licence and core states and either redirects or fills
        /// the session list and binds the grid. On postbacks the grid is not rebuilt here; it comes
        /// back from its own state, and the session list is changed by the event handlers.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // The core state is read once and tested against two values. The licence state
                    // is read separately in the same condition.
                    int state = GetState((int)Enums.Monitor.PL_CORE);
                    //Check if license is installed
                    if (GetState((int)Enums.Monitor.PL_LICENSE) == (int)Enums.eLicensingState.LICENSING_UNINSTALLED ||
                        state == (int)Enums.Monitor.ST_RECORD_SESSION ||	//3 Not working in this case
                     	state == (int)Enums.Monitor.ST_NOT_EXIST)			//4 Not working in this case
                        {
                            // Response.Redirect without a second argument ends the request, so
                            // LoadData and PopulateGrid are not reached for an unlicensed or
                            // unsuitable state.
                            Response.Redirect("Unlicensed.htm");							
                        }

                    LoadData();
                    PopulateGrid();
                }//End of if (!IsPostBack)
            }
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }
        }


        #region Private Methods

        /// <summary>
        /// The three note panels each pair a label with a panel; show trims the message and makes
        /// the panel visible, hide clears the label and hides the panel. PopulateGrid hides all
        /// three, so a note that must stay visible has to be shown after each rebind.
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

        /// <summary>
        /// Replaces the session working list with a fresh copy built from every row of the policies
        /// table. Any unsaved reorder, enable or remove is lost, which is how btnCancel_Click
        /// discards edits.
        /// </summary>
        private void LoadData()
        {
            try
            {
                ArrayList theRules = new ArrayList();

                LANDETRO.WebMonitor.DataHandler.PolicyHelper thePolicyHelper = new LANDETRO.WebMonitor.DataHandler.PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_WebFilteringPolicies");
                DataTable thePolicyData = thePolicyHelper.GetPolicyList();

                Rule theRule;
                foreach (DataRow theRow in thePolicyData.Rows)
                {
                    theRule = new Rule();
                    theRule.RuleID = theRow["id"].ToString();
                    theRule.RuleName = theRow["name"].ToString();
                    // Convert.ToBoolean and Convert.ToInt32 throw on a DBNull value, so one row
                    // with a null enabled or order field sends the whole load to the catch below.
                    theRule.RuleEnabled = Convert.ToBoolean(theRow["enabled"]);
                    // Every freshly loaded rule starts as not deleted; only RemoveRule sets the
                    // flag, and only btnSave_Click acts on it.
                    theRule.RuleDeleted = false;
                    theRule.RuleOrder = Convert.ToInt32(theRow["order"]);
                    theRules.Add(theRule);
                }

                // The comparer is asked for descending order, so the highest order comes first:
                // orders 1, 3, 2 become 3, 2, 1. UpdateRuleOrder later numbers the list from
                // Count-1 down to 0, which keeps that same direction.
                RuleComparer theComparer = new RuleComparer(Enums.SortDirection.Descending);
                theRules.Sort(0, theRules.Count, theComparer);

                Session["SCRules"] = theRules;
            }//End of try
            catch (System.Exception theErr)
            {
                // With a null list, the foreach in PopulateGrid throws, and its catch shows the
                // error note and disables the buttons and grid.
                Session["SCRules"] = null;
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }//End of catch
        }//End of LoadData()

        /// <summary>
        /// Builds a five-column table from the non-deleted rules in session order and binds it to
        /// the grid. It queries the users table once per rule to build the HTML for the Applies
        /// column.
        /// </summary>
        private void PopulateGrid()
        {
            try
            {
                HideErrorNote();
                HideSaveSuccessfulNote();
                HideAttentionNote();

                DataTable theData = new DataTable("Rules");
                DataColumn theColumn = new DataColumn("Rule", typeof(System.String));
                theData.Columns.Add(theColumn);
                theColumn = new DataColumn("Applies", typeof(System.String));
                theData.Columns.Add(theColumn);
                theColumn = new DataColumn("Enabled", typeof(System.Boolean));
                theData.Columns.Add(theColumn);
                theColumn = new DataColumn("Order", typeof(System.String));
                theData.Columns.Add(theColumn);
                theColumn = new DataColumn("RuleID", typeof(System.String));
                theData.Columns.Add(theColumn);
                DataRow theRow;

                // The grid order is the list order, so the first shown row is the entry with the
                // highest order after LoadData or UpdateRuleOrder.
                ArrayList theRules = (ArrayList)Session["SCRules"];
                foreach (Rule theItem in theRules)
                {
                    if (!theItem.RuleDeleted)
                    {
                        theRow = theData.NewRow();
                        theRow["Rule"] = theItem.RuleName;
                        theRow["RuleID"] = theItem.RuleID;
                        theRow["Enabled"] = theItem.RuleEnabled;
                        // The int order is stored in a string column. RadGrid_ItemDataBound
                        // compares this cell text with Convert.ToString of the minimum and maximum
                        // orders.
                        theRow["Order"] = theItem.RuleOrder;

                        // A new helper and query are made for every listed rule, so binding costs
                        // one users-table read per non-deleted rule.
                        LANDETRO.WebMonitor.DataHandler.PolicyHelper thePolicyHelper = new LANDETRO.WebMonitor.DataHandler.PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_WebFilteringPoliciesUsers");
                        DataTable theUserData = thePolicyHelper.GetPolicyUsers(theItem.RuleID);

                        string theAppliesTo = "";
                        // One fixed policy ID, matched case-insensitively with or without braces,
                        // is not looked up by user type and always shows a single group line.
                        if (theItem.RuleID.ToLower() != "{092A42A5-3C93-4cda-AF05-C0445F6466A1}".ToLower() && theItem.RuleID.ToLower() != "092A42A5-3C93-4cda-AF05-C0445F6466A1".ToLower())
                        {
                            // Up to five entries are listed one per line; above five they are
                            // summarised per type. For example, seven entries made of 5 users, 1
                            // group and 1 ip show "5 users", the group's value and the ip's value.
                            if (theUserData.Rows.Count <= 5)
                            {
                                for (int i = 0; i < theUserData.Rows.Count; i++)
                                {
                                    string theUserValue = theUserData.Rows[i]["item_value"].ToString();
                                    string theUserType = theUserData.Rows[i]["item_type"].ToString();

                                    // Types other than the four cases add nothing, here and in the
                                    // summary branch, yet they still count towards the five-entry
                                    // threshold.
                                    switch (theUserType)
                                    {
                                        case "user":
                                            // Each line is the markup GetHTML returns for the
                                            // type, a non-breaking space, the raw item value and a
                                            // line break.
                                            theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + @"&nbsp;" + theUserValue + "<br />";
                                            break;
                                        case "group":
                                            theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + @"&nbsp;" + theUserValue + "<br />";
                                            break;
                                        case "ip":
                                            theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + @"&nbsp;" + theUserValue + "<br />";
                                            break;
                                        case "iprange":
                                            theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + @"&nbsp;" + theUserValue + "<br />";
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                int theUsers = 0;
                                int theGroups = 0;
                                int theIPs = 0;
                                int theIPRanges = 0;
                                // The values are joined with no separator, but each string is
                                // shown only when its count is exactly 1, so it then holds a
                                // single value.
                                string theUsersValues = string.Empty;
                                string theGroupsValues = string.Empty;
                                string theIPsValues = string.Empty;
                                string theRangesValues = string.Empty;
                                for (int i = 0; i < theUserData.Rows.Count; i++)
                                {
                                    string theUserValue = theUserData.Rows[i]["item_value"].ToString();
                                    string theUserType = theUserData.Rows[i]["item_type"].ToString();
                                    switch (theUserType)
                                    {
                                        case "user":
                                            theUsers = theUsers + 1;
                                            theUsersValues = theUsersValues + theUserValue;
                                            break;
                                        case "group":
                                            theGroups = theGroups + 1;
                                            theGroupsValues = theGroupsValues + theUserValue;
                                            break;
                                        case "ip":
                                            theIPs = theIPs + 1;
                                            theIPsValues = theIPsValues + theUserValue;
                                            break;
                                        case "iprange":
                                            theIPRanges = theIPRanges + 1;
                                            theRangesValues = theRangesValues + theUserValue;
                                            break;
                                    }
                                }

                                // A count above one shows the number with a plural label, exactly
                                // one shows the value itself, and zero adds no line for that type.
                                if (theUsers > 1)
                                    theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + @"&nbsp;" + theUsers.ToString() + " users" + "<br />";
                                else if (theUsers == 1)
                                    theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.User) + @"&nbsp;" + theUsersValues + "<br />";

                                if (theGroups > 1)
                                    theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + @"&nbsp;" + theGroups.ToString() + " groups" + "<br />";
                                else if (theGroups == 1)
                                    theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + @"&nbsp;" + theGroupsValues + "<br />";

                                if (theIPs > 1)
                                    theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + @"&nbsp;" + theIPs.ToString() + " IPs" + "<br />";
                                else if (theIPs == 1)
                                    theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPAddress) + @"&nbsp;" + theIPsValues + "<br />";

                                if (theIPRanges > 1)
                                    theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + @"&nbsp;" + theIPRanges.ToString() + " IP ranges" + "<br />";
                                else if (theIPRanges == 1)
                                    theAppliesTo = theAppliesTo + GlobalMethods.GetHTML(GlobalMethods.HTMLElement.IPRange) + @"&nbsp;" + theRangesValues + "<br />";
                            }
                        }
                        else
                            theAppliesTo = GlobalMethods.GetHTML(GlobalMethods.HTMLElement.Group) + "&nbsp;" + "Applies to everyone" + "<br />";
                        theRow["Applies"] = theAppliesTo;
                        theData.Rows.Add(theRow);
                    }
                }

                // The table is a new object on each call. Its RuleID and Order cells are what the
                // grid events and EnableRules later read back to find the session rule.
                this.RadGrid.DataSource = theData;
                this.RadGrid.DataBind();
            }//End of try
            catch (System.Exception theErr)
            {
                // Disabling Add, Cancel, Save and the grid stops the user from acting on a list
                // that failed to load or bind.
                ShowErrorNote("Error loading configuration! " + theErr.Message);
                this.btnAddRule.Enabled = false;
                this.btnCancel.Enabled = false;
                this.btnSave.Enabled = false;
                this.RadGrid.Enabled = false;
                this.btnAddRule.CssClass = "button button_disabled";
                this.btnCancel.CssClass = "button button_disabled";
                this.btnSave.CssClass = "button button_disabled";
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }//End of catch
        }//End of PopulateGrid()
        
        #endregion

        #region RadGrid Events

        /// <summary>
        /// Runs for every grid item, headers and footers included, on first load and on postbacks.
        /// FindControl can return null, hence the checks. It adds client-side hover image swaps and
        /// tooltips to whichever action buttons the item contains.
        /// </summary>
        protected void RadGrid_ItemCreated(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            try
            {
                System.Web.UI.WebControls.ImageButton theImage = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("imgUp");
                if (theImage != null)
                {
                    theImage.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/uparrowlight16.gif';");
                    theImage.Attributes.Add("OnMouseOut", "this.src='images/uparrow16.gif';");
                    theImage.ToolTip = "Higher Priority";
                }

                theImage = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("imgDown");
                if (theImage != null)
                {
                    theImage.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/downarrowlight16.gif';");
                    theImage.Attributes.Add("OnMouseOut", "this.src='images/downarrow16.gif';");
                    theImage.ToolTip = "Lower Priority";
                }

                theImage = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("imgEdit");
                if (theImage != null)
                {
                    theImage.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/editsettingslight16.gif';");
                    theImage.Attributes.Add("OnMouseOut", "this.src='images/editsettings16.gif';");
                    theImage.ToolTip = "Edit Settings";
                }

                theImage = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("imgRemove");
                if (theImage != null)
                {
                    theImage.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/removelight16.gif';");
                    theImage.Attributes.Add("OnMouseOut", "this.src='images/remove16.gif';");
                    theImage.ToolTip = "Remove Policy";
                }

                theImage = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("imgClone");
                if (theImage != null)
                {
                    theImage.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/PolicyCloning_Light_16.gif';");
                    theImage.Attributes.Add("OnMouseOut", "this.src='images/PolicyCloning_16.gif';");
                    theImage.ToolTip = "Clone Policy";
                }
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }//End of catch
        }//End of RadGrid_ItemCreated()

        /// <summary>
        /// Only data rows are styled. The fixed policy row gets a background colour, a disabled
        /// checkbox, and hidden up, down, clone and remove buttons, while edit stays available. Any
        /// row whose order equals the list's maximum loses its up arrow, and any row whose order
        /// equals the reported minimum loses its down arrow.
        /// </summary>
        protected void RadGrid_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            //check if row is inside grid
            try
            {
                if (e.Item is Telerik.Web.UI.GridDataItem)
                {
                    Telerik.Web.UI.GridDataItem theItem = e.Item as Telerik.Web.UI.GridDataItem;

                    // The RuleID cell text comes from the bound table. The comparison trims and
                    // lower-cases it, and accepts the ID with or without braces.
                    System.Web.UI.WebControls.TableCell theRuleIDCell = theItem["RuleID"];
                    if (theRuleIDCell.Text.Trim().ToLower() == "{092A42A5-3C93-4cda-AF05-C0445F6466A1}".ToLower() || theRuleIDCell.Text.Trim().ToLower() == "092A42A5-3C93-4cda-AF05-C0445F6466A1".ToLower())
                    {
                        theItem.BackColor = System.Drawing.ColorTranslator.FromHtml("#DFE9F5");
                        //Disable row selection checkbox
                        System.Web.UI.WebControls.CheckBox theCheckBox = (System.Web.UI.WebControls.CheckBox)theItem.FindControl("chkRow");
                        if (theCheckBox != null)
                            theCheckBox.Enabled = false;
                        //Disable move row up button
                        System.Web.UI.WebControls.ImageButton theImageButton = (System.Web.UI.WebControls.ImageButton)theItem.FindControl("imgUp");
                        if (theImageButton != null)
                            theImageButton.Visible = false;
                        //Disable move row down button
                        theImageButton = (System.Web.UI.WebControls.ImageButton)theItem.FindControl("imgDown");
                        if (theImageButton != null)
                            theImageButton.Visible = false;
                        //Disable clone row button
                        theImageButton = (System.Web.UI.WebControls.ImageButton)theItem.FindControl("imgClone");
                        if (theImageButton != null)
                            theImageButton.Visible = false;
                        //Disable remove row button
                        theImageButton = (System.Web.UI.WebControls.ImageButton)theItem.FindControl("imgRemove");
                        if (theImageButton != null)
                            theImageButton.Visible = false;
                    }

                    //Disable move up and move down for 
                    //First rule(disable move up) and last rule(disable move down
                    System.Web.UI.WebControls.TableCell theOrderCell = theItem["Order"];
                    ArrayList theRules = (ArrayList)Session["SCRules"];
                    // The order cell text is compared with the helpers' results as strings; with
                    // orders 3, 2, 1 the row showing "3" loses its up arrow.
                    if (theOrderCell.Text.Trim().ToLower() == Convert.ToString(GetMinRuleOrder(theRules)))
                    {
                        //Disable move row down button
                        System.Web.UI.WebControls.ImageButton theImageButton = (System.Web.UI.WebControls.ImageButton)theItem.FindControl("imgDown");
                        if (theImageButton != null)
                            theImageButton.Visible = false;
                    }
                    if (theOrderCell.Text.Trim().ToLower() == Convert.ToString(GetMaxRuleOrder(theRules)))
                    {
                        //Disable move row up button
                        System.Web.UI.WebControls.ImageButton theImageButton = (System.Web.UI.WebControls.ImageButton)theItem.FindControl("imgUp");
                        if (theImageButton != null)
                            theImageButton.Visible = false;
                    }

                    e.Item.Attributes.Add("OnMouseOver", "this.style.cursor='default';");
                    e.Item.Attributes.Add("OnMouseOut", "this.style.cursor='default';");
                }//End of if
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }//End of catch
        }//End of RadGrid_ItemDataBound()

        /// <summary>
        /// Returns the largest order among non-deleted rules. It starts from 0, so an empty list,
        /// an all-deleted list or only negative orders give 0. A null list throws inside the try,
        /// is logged, and also gives 0.
        /// </summary>
        private int GetMaxRuleOrder(ArrayList p_Rules)
        {
            int theOrder = 0;
            int theCounter = 0;
            try
            {
                foreach (Rule theRule in p_Rules)
                {
                    if (!theRule.RuleDeleted)
                    {
                        theCounter = theRule.RuleOrder;
                        if (theCounter > theOrder)
                            theOrder = theCounter;
                    }
                }
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }
            return theOrder;
        }

        /// <summary>
        /// Starts from the maximum and lowers it to the smallest non-deleted order other than zero.
        /// Entries with order 0 are passed over, so if every order is 0 the result is the maximum,
        /// 0.
        /// </summary>
        private int GetMinRuleOrder(ArrayList p_Rules)
        {
            int theOrder = GetMaxRuleOrder(p_Rules);
            int theCounter = 0;
            try
            {
                foreach (Rule theRule in p_Rules)
                {
                    if (!theRule.RuleDeleted)
                    {
                        theCounter = theRule.RuleOrder;
                        if (theCounter < theOrder && theCounter != 0)
                            theOrder = theCounter;
                    }
                }
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }
            return theOrder;
        }

        /// <summary>
        /// Dispatches on the flags that the image-button click handler set earlier in the same
        /// postback. Edit and clone redirect with the rule ID, remove marks the rule, and the arrow
        /// buttons swap the rule with its neighbour in the session list.
        /// </summary>
        protected void RadGrid_ItemCommand(object source, Telerik.Web.UI.GridCommandEventArgs e)
        {
            //Check if user is viewing detail or editing it
            try
            {
                // The as-cast yields null for an item that is not a data row, and the indexer
                // access on the next line then throws into the catch.
                Telerik.Web.UI.GridDataItem theItem = e.Item as Telerik.Web.UI.GridDataItem;
                System.Web.UI.WebControls.TableCell theID = theItem["RuleID"];

                if (m_bEditClicked)
                {
                    // Redirect with false does not end the request, so the rest of the page life
                    // cycle still runs before the browser follows the redirect. Edit=true opens
                    // the rule for editing, and Edit=false is used for cloning.
                    Response.Redirect("SiteCategoryAccessRule.aspx?ID=" + theID.Text.Trim() + "&Edit=true", false);
                }
                else if (m_bCloneClicked)
                {
                    Response.Redirect("SiteCategoryAccessRule.aspx?ID=" + theID.Text.Trim() + "&Edit=false", false);
                }
                else if (m_bRemoveClicked)
                {
                    RemoveRule(theID.Text.Trim());
                }
                else
                {
                    ArrayList theRules = (ArrayList)Session["SCRules"];
                    // The position counts deleted entries too, because they stay in the session
                    // list until saved. If the ID is not found the result is 0, the same as the
                    // first entry.
                    int theRowPosition = GetRulePosition(theID.Text.Trim());
                    // Reverse over two elements swaps neighbours. In [A,B,C], up on B runs
                    // Reverse(0,2) and gives [B,A,C]; down on B runs Reverse(1,2) and gives
                    // [A,C,B]. The down handler leaves m_bUpClicked false, so it takes the second
                    // call.
                    if (m_bUpClicked)
                        theRules.Reverse(theRowPosition - 1, 2);
                    else
                        theRules.Reverse(theRowPosition, 2);

                    // The orders must be renumbered from the new positions before rebinding,
                    // because PopulateGrid and RadGrid_ItemDataBound read RuleOrder, not list
                    // position.
                    UpdateRuleOrder();

                    PopulateGrid();
                    // PopulateGrid hides every note, so the unsaved-changes note is shown again
                    // after it.
                    ShowAttentionNote("This page has unsaved settings");
                }
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Gives every entry, deleted ones included, an order equal to its distance from the end:
        /// four entries get 3, 2, 1, 0. These are the values btnSave_Click writes.
        /// </summary>
        private void UpdateRuleOrder()
        {
            try
            {
                ArrayList theRules = (ArrayList)Session["SCRules"];

                for (int i = 0; i <= theRules.Count - 1; i++)
                {
                    Rule theRule = (Rule)theRules[i];
                    theRule.RuleOrder = theRules.Count - 1 - i;
                }
            }
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        protected void btnAddRule_Click(object sender, EventArgs e)
        {
            // An empty ID opens the rule page for a new policy. This redirect ends the request.
            Response.Redirect("SiteCategoryAccessRule.aspx?ID=");
        }

        /// <summary>
        /// For each grid row whose checkbox is both checked and visible, sets the enabled flag of
        /// the matching non-deleted session rule, then rebinds. Rows are matched by trimmed,
        /// case-insensitive RuleID.
        /// </summary>
        private void EnableRules(bool p_bEnable)
        {
            try
            {
                ArrayList theRules = (ArrayList)Session["SCRules"];

                for (int i = 0; i < this.RadGrid.Items.Count; i++)
                {
                    Telerik.Web.UI.GridDataItem theItem = this.RadGrid.Items[i];

                    System.Web.UI.WebControls.CheckBox theCheckBox = (System.Web.UI.WebControls.CheckBox)theItem.FindControl("chkRow");
                    Telerik.Web.UI.GridTableCell theID = theItem["RuleID"] as Telerik.Web.UI.GridTableCell;

                    if (theCheckBox.Checked && theCheckBox.Visible)
                    {
                        foreach (Rule theRule in theRules)
                        {
                            if (!theRule.RuleDeleted)
                            {
                                if (theRule.RuleID.Trim().ToLower() == theID.Text.Trim().ToLower())
                                {
                                    theRule.RuleEnabled = p_bEnable;
                                }
                            }
                        }
                    }
                }

                PopulateGrid();
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Returns the first non-deleted rule whose trimmed ID matches case-insensitively, or null
        /// when there is none or the lookup fails.
        /// </summary>
        private Rule FindRule(string p_sRuleID)
        {
            Rule theRule = null;
            try
            {
                ArrayList theRules = (ArrayList)Session["SCRules"];
                foreach (Rule theItem in theRules)
                {
                    if (!theItem.RuleDeleted)
                    {
                        if (theItem.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
                        {
                            theRule = theItem;
                            break;
                        }
                    }
                }
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }
            return theRule;
        }

        /// <summary>
        /// Returns the index in the full session list, deleted entries included, because
        /// RadGrid_ItemCommand swaps list elements by this index.
        /// </summary>
        private int GetRulePosition(string p_sRuleID)
        {
            int theIndex = 0;
            try
            {
                ArrayList theRules = (ArrayList)Session["SCRules"];
                for (int i = 0; i <= theRules.Count - 1; i++)
                {
                    Rule theItem = (Rule)theRules[i];
                    if (!theItem.RuleDeleted)
                    {
                        if (theItem.RuleID.Trim().ToLower() == p_sRuleID.Trim().ToLower())
                        {
                            theIndex = i;
                            break;
                        }
                    }
                }
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }
            return theIndex;
        }

        /// <summary>
        /// Only flags the rule as deleted; PopulateGrid then hides it, and the database rows are
        /// removed only by btnSave_Click. A cancel before saving brings it back.
        /// </summary>
        protected void RemoveRule(string p_sRuleID)
        {
            try
            {
                ArrayList theRules = (ArrayList)Session["SCRules"];
                Rule theRule = FindRule(p_sRuleID);
                if (theRule != null)
                    theRule.RuleDeleted = true;

                PopulateGrid();
                ShowAttentionNote("This page has unsaved settings");
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Only records which arrow was pressed. RadGrid_ItemCommand does the move, because the
        /// button's command bubbles to the grid after this click handler runs.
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
        /// Copies every grid row's checkbox state into the enabled flag of the session rule with
        /// the same ID, not only the row that changed. This match is exact and case-sensitive,
        /// unlike the trimmed, lower-cased matches elsewhere.
        /// </summary>
        protected void chkRow_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                for (int i = 0; i < this.RadGrid.Items.Count; i++)
                {
                    Telerik.Web.UI.GridDataItem theItem = this.RadGrid.Items[i];

                    System.Web.UI.WebControls.TableCell theID = theItem["RuleID"];
                    System.Web.UI.WebControls.CheckBox theCheckBox = (System.Web.UI.WebControls.CheckBox)theItem.FindControl("chkRow");

                    ArrayList theRules = (ArrayList)Session["SCRules"];
                    foreach (Rule theItem2 in theRules)
                    {
                        if (theID.Text.Trim() == theItem2.RuleID)
                        {
                            theItem2.RuleEnabled = theCheckBox.Checked;
                        }
                    }
                }

                // No rebind happens here, so the grid keeps the user's checkbox states, and only
                // the notes change.
                HideSaveSuccessfulNote();
                ShowAttentionNote("This page has unsaved settings");
            }//End of try
            catch (System.Exception theErr)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }//End of catch
        }

        /// <summary>
        /// Discards the session edits by reloading from the database, then rebinds the grid.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadData();
            PopulateGrid();
        }

        /// <summary>
        /// Writes the session list back to the database unless live rules are locked. Kept rules
        /// get their enabled flag and order updated. Removed rules have their list items and their
        /// policy, user, category and notification rows deleted. The native change notification
        /// follows.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            try
            {
                // When this check is true nothing is written, and the session list keeps its
                // unsaved changes so the user can retry.
                if (FileHelper.CheckForLiveRules(Request))
                {
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                }
                else
                {
                    ArrayList theRules = (ArrayList)Session["SCRules"];

                    // One helper is reused for every table, so TableName must be set before each
                    // call; the delete branch leaves it pointing at the notifications table.
                    LANDETRO.WebMonitor.DataHandler.PolicyHelper thePolicyHelper = new LANDETRO.WebMonitor.DataHandler.PolicyHelper(DBHelper.GetConfigurationDBPath(Request), "tb_WebFilteringPolicies");
                    bool theDeleteFailed = false;
                    foreach (Rule theRule in theRules)
                    {
                        if (!theRule.RuleDeleted)
                        {
                            thePolicyHelper.TableName = "tb_WebFilteringPolicies";
                            thePolicyHelper.UpdatePolicy(theRule.RuleID, theRule.RuleEnabled, theRule.RuleOrder);
                        }
                        else
                        {
                            // A failure while deleting one rule is logged and shown, but the loop
                            // continues with the other rules, and the success note below is then
                            // not shown.
                            try
                            {
                                // Blacklist and whitelist items are removed before the policy row
                                // and its linked user, category and notification rows, all keyed
                                // by the same rule ID.
                                LANDETRO.WebMonitor.DataHandler.SiteCategoryRule theSCRule = new LANDETRO.WebMonitor.DataHandler.SiteCategoryRule(DBHelper.GetConfigurationDBPath(Request), theRule.RuleID);
                                theSCRule.DeleteBlacklistItems();
                                theSCRule.DeleteWhitelistItems();

                                thePolicyHelper.TableName = "tb_WebFilteringPolicies";
                                thePolicyHelper.DeletePolicy(theRule.RuleID);
                                thePolicyHelper.TableName = "tb_WebFilteringPoliciesUsers";
                                thePolicyHelper.DeletePolicyUsers(theRule.RuleID);
                                thePolicyHelper.TableName = "tb_WebFilteringPoliciesCategories";
                                thePolicyHelper.DeletePolicyCategories(theRule.RuleID);
                                thePolicyHelper.TableName = "tb_WebFilteringPoliciesNotifications";
                                thePolicyHelper.DeletePolicyNotifications(theRule.RuleID);
                            }
                            catch (System.Exception theErr)
                            {
                                theDeleteFailed = true;
                                ShowErrorNote("Error: " + theErr.Message);
                                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
                            }
                        }
                    }

                    // Called even when a delete failed. The return value is logged but does not
                    // change what the user sees.
                    int result = ConfigChanged("LiveRules");
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("ConfigChanged returned: " + result.ToString(), "LANDETRO.WebMonitor.GUI");

                    HideAttentionNote();
                    // After a failed delete the error note stays visible in place of the success
                    // note, while the updates and the notification have still run.
                    if (!theDeleteFailed)
                    {
                        HideErrorNote();
                        ShowSaveSuccessfulNote("Settings Saved");
                    }
                }
            }//End of try
            catch (System.Exception theErr)
            {
                ShowErrorNote("Error: " + theErr.Message);
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(theErr, "LANDETRO.WebMonitor.GUI");
            }//End of catch
        }//End of btnSave_Click
    }

    /// <summary>
    /// Draws a chosen pixel region of a source image, scaled to a new size, into a new bitmap that
    /// the caller receives and owns.
    /// </summary>
    public abstract class GeneralImage
    {
        public System.Drawing.Bitmap GetResizedImage(System.Drawing.Image originalImage, System.Drawing.Rectangle section, int newWidth, int newHeight)
        {
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(newWidth, newHeight);
            // The destination always fills the whole new bitmap, so the output shape follows
            // newWidth and newHeight, not the section. A 100×50 section drawn at 50×50 is squeezed
            // to half its width.
            System.Drawing.Rectangle destRegion = new System.Drawing.Rectangle(0, 0, newWidth, newHeight);
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
            // High-quality bicubic interpolation is set before drawing so that scaling up or down
            // is smoothed.
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            // The section is read in source pixels, starting at its X and Y with its width and
            // height, and stretched over the destination rectangle.
            g.DrawImage(originalImage, destRegion, section.X, section.Y, section.Width, section.Height, System.Drawing.GraphicsUnit.Pixel);
            return bitmap;
        }
    }
}
