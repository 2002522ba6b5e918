/*
 * Drives a quarantine review page with three Telerik grids, each bound to the same query-string
 * filter ID plus its own suffix: "_110" for the DC grid, "_109" for VS and "_111" for WF. Session
 * holds the per-grid state. The QuarXX_PageIdx keys are written by the paging and bulk-action
 * handlers and read when the grids are rebound, and the QuarXX_TotalPages keys are written by each
 * bind and read by the Next, Last and Go handlers. A handler must store the new index in session
 * before calling PopulatePage, which rebinds all three grids from those keys. Approve and delete
 * go through DataHandler.Quarantine, then the grids are rebound and, after approvals, the
 * unmanaged ConfigChanged export is called with "LiveRules".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;
using Telerik.Web.UI;


namespace LANDETRO.WebMonitor.GUI
{
    public partial class QuarantineItems : ParentPage
    {
        /// <summary>
        /// Rows per grid page, passed to GetItemsByFilter, which returns the total page count for
        /// this size through its out parameter.
        /// </summary>
        private const int PAGE_SIZE = 25;

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Paging is set up and the grids are bound only on the first GET; on postback
                // nothing is rebound here, because the paging and action handlers call
                // PopulatePage themselves after changing session state.
                if (!IsPostBack)
                {                   
                    // Page indexes are 1-based; the Previous handlers treat 0 as below the first
                    // page.
                    Session["QuarDC_PageIdx"] = 1;
                    Session["QuarWF_PageIdx"] = 1;
                    Session["QuarVS_PageIdx"] = 1;

                    // OnClientClick runs in the browser before the postback, and returning the
                    // confirm result lets a cancel stop the bulk action from reaching the server.
                    // The VS tab has only a delete-all button.
                    btnApproveAllDC.OnClientClick = "return confirm('Approve all items?');";
                    btnApproveAllWF.OnClientClick = "return confirm('Approve all items?');";
                    btnDeleteAllDC.OnClientClick = "return confirm('Delete all items?');";
                    btnDeleteAllVS.OnClientClick = "return confirm('Delete all items?');";
                    btnDeleteAllWF.OnClientClick = "return confirm('Delete all items?');";
                        
                 
                    // Binds all three grids at page 1 and selects the tab given in the query
                    // string.
                    PopulatePage(-1);
                }                
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Rebinds all three grids, each with its own page from session (the page of the grid
        /// being paged is stored there before this is called).
        /// </summary>
        private void PopulatePage(int p_iPageNumber)
        {
            try
            {
                string sFilterID = "allitems";
                // The ID query value is trimmed and lower-cased, so "Today" and "today" give the
                // same filter; it drives the labels and prefixes each grid's filter, e.g.
                // "today_110".
                sFilterID = Request.Params["ID"].ToString().Trim().ToLower();
                SetPageLabels(sFilterID);
                // Each call picks its grid, footer and total-pages key from the suffix alone, so
                // the order of these three binds does not affect which grid gets which data.
                PopulateGrid(sFilterID + "_110", Convert.ToInt32(Session["QuarDC_PageIdx"]));
                PopulateGrid(sFilterID + "_109", Convert.ToInt32(Session["QuarVS_PageIdx"]));
                PopulateGrid(sFilterID + "_111", Convert.ToInt32(Session["QuarWF_PageIdx"]));

                // Applied only on first load; btnApprove_Click and btnDelete_Click later read
                // tabMain.SelectedIndex to decide which grid to act on.
                if (!IsPostBack)
                {
                    string sTabID = "0";
                    // A missing tabid makes Params return null so ToString throws; the empty catch
                    // keeps the default "0".
                    try
                    {
                        sTabID = Request.Params["tabid"].ToString().Trim();
                    }
                    catch { }
                    int iTabID = 0;
                    // TryParse yields 0 for non-numeric text, so "abc" selects the first tab; the
                    // tab strip and multipage get the same index so the shown view matches the
                    // tab.
                    Int32.TryParse(sTabID, out iTabID);

                    tabMain.SelectedIndex = iTabID;
                    RadMultiPage1.SelectedIndex = iTabID;
                }
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        
        /// <summary>
        /// Sets only the header image and texts; the filter string itself is passed on unchanged by
        /// PopulatePage.
        /// </summary>
        private void SetPageLabels(string p_sFilterID)
        {
            try
            {
                imgTitle.ImageUrl = "images/searchfolder32.gif";
                switch (p_sFilterID)
                {
                    case "today":
                        {
                            lblTitle.Text = "Today";
                            lblDescription.Text = "Use this page to review downloads that have been quarantined today.";
                            break;
                        }
                    case "yesterday":
                        {
                            lblTitle.Text = "Yesterday";
                            lblDescription.Text = "Use this page to review downloads that have been quarantined yesterday.";
                            break;
                        }
                    case "thisweek":
                        {
                            lblTitle.Text = "This Week";
                            lblDescription.Text = "Use this page to review downloads that have been quarantined during the last week.";
                            break;
                        }
                    case "allitems":
                        {
                            lblTitle.Text = "All Items";
                            lblDescription.Text = "Use this page to review all downloads that have been quarantined.";
                            break;
                        }
                    // Unknown filters show the Today texts, e.g. ID=lastmonth shows "Today" while
                    // the grids are still queried with "lastmonth_110" and so on.
                    default:
                        {
                            lblTitle.Text = "Today";
                            lblDescription.Text = "Use this page to review downloads that have been quarantined today.";
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }       

        /// <summary>
        /// Loads one page of quarantined items for a suffixed filter and binds it to the grid whose
        /// suffix matches, updating that grid's footer and its TotalPages session key.
        /// </summary>
        private void PopulateGrid(string p_sFilterID, int p_iPageNumber)
        {
            try
            {
                Common.DebugHelper.LogInfo("Filter ID: " + p_sFilterID, "LANDETRO.WebMonitor.GUI");
                // -1 is read as page 1; any other value is passed through as given.
                int iPageNumber = 1;
                if (p_iPageNumber != -1)
                {
                    iPageNumber = p_iPageNumber;
                }
                Common.DebugHelper.LogInfo("PageNumber: " + iPageNumber.ToString(), "LANDETRO.WebMonitor.GUI");

                DataHandler.Quarantine oQuar = new DataHandler.Quarantine();
                int iTotalPages = 0;
                
                // The quarantine database path is resolved from the current request; iTotalPages
                // is filled through the out parameter for PAGE_SIZE rows per page.
                DataTable dt = oQuar.GetItemsByFilter(p_sFilterID, iPageNumber, DBHelper.GetQuarDBPath(Request), PAGE_SIZE, out iTotalPages);

                // With anonymization on, every IPUser value in the fetched page is replaced by
                // HashUser's result before binding, so the bound table carries the hashed value.
                if (Helpers.AnonymizationHelper.AnonymizationEnabled(this.Context))
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        row["IPUser"] = Helpers.AnonymizationHelper.HashUser(row["IPUser"].ToString());
                    }
                }


                // The suffix picks the grid; a filter ending in none of 110, 109 or 111 is fetched
                // but bound to no grid.
                if (p_sFilterID.EndsWith("110"))
                {
                    // Read back by btnNext_DC_Click, btnLast_DC_Click and btnGo_DC_Click to bound
                    // the page index.
                    Session["QuarDC_TotalPages"] = iTotalPages;
                    int iPage = Convert.ToInt32(Session["QuarDC_PageIdx"]);
                    string sPageStr = "Displaying page {0} of {1}";
                    // The footer uses the session index, not p_iPageNumber; e.g. index 2 with 5
                    // pages shows "Displaying page 2 of 5".
                    lblFooter_DC.Text = string.Format(sPageStr, iPage, iTotalPages);

                    grdDownloadControlRules.DataSource = dt;
                    grdDownloadControlRules.DataBind();
                    Common.DebugHelper.LogInfo("Bound quarantined DC Rules", "LANDETRO.WebMonitor.GUI");
                }
                else if (p_sFilterID.EndsWith("109"))
                {
                    Session["QuarVS_TotalPages"] = iTotalPages;
                    int iPage = Convert.ToInt32(Session["QuarVS_PageIdx"]);
                    string sPageStr = "Displaying page {0} of {1}";
                    lblFooter_VS.Text = string.Format(sPageStr, iPage, iTotalPages);

                    grdVirusScanningRules.DataSource = dt;
                    grdVirusScanningRules.DataBind();
                    Common.DebugHelper.LogInfo("Bound quarantined VS Rules", "LANDETRO.WebMonitor.GUI");
                }
                else if (p_sFilterID.EndsWith("111"))
                {
                    Session["QuarWF_TotalPages"] = iTotalPages;
                    int iPage = Convert.ToInt32(Session["QuarWF_PageIdx"]);
                    string sPageStr = "Displaying page {0} of {1}";
                    lblFooter_WF.Text = string.Format(sPageStr, iPage, iTotalPages);

                    grdWebFilteringRules.DataSource = dt;
                    grdWebFilteringRules.DataBind();
                    Common.DebugHelper.LogInfo("Bound quarantined WF Rules", "LANDETRO.WebMonitor.GUI");
                }
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        
        /// <summary>
        /// Copies the header checkbox state onto the chkRow box of every item the DC grid currently
        /// holds, that is the rows of the page now shown; ApproveDelete later reads these boxes.
        /// </summary>
        protected void chkColumnDC_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
				System.Web.UI.WebControls.CheckBox chkHeader= (System.Web.UI.WebControls.CheckBox) sender;
					for (int i = 0; i < grdDownloadControlRules.Items.Count; i++)
					{
						GridDataItem item = grdDownloadControlRules.Items[i];

						System.Web.UI.WebControls.CheckBox chkRow = (System.Web.UI.WebControls.CheckBox) item.FindControl("chkRow");

						if (chkHeader.Checked == true)
						{
							chkRow.Checked = true;
						}
						else
						{
							chkRow.Checked = false;
						}
					}
			}
			catch (Exception ex)
			{
				Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
        }

        /// <summary>
        /// Same as chkColumnDC_CheckedChanged, for the WF grid.
        /// </summary>
        protected void chkColumnWF_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
				System.Web.UI.WebControls.CheckBox chkHeader= (System.Web.UI.WebControls.CheckBox) sender;
					for (int i = 0; i < grdWebFilteringRules.Items.Count; i++)
					{
						GridDataItem item = grdWebFilteringRules.Items[i];

						System.Web.UI.WebControls.CheckBox chkRow = (System.Web.UI.WebControls.CheckBox) item.FindControl("chkRow");

						if (chkHeader.Checked == true)
						{
							chkRow.Checked = true;
						}
						else
						{
							chkRow.Checked = false;
						}
					}
			}
			catch (Exception ex)
			{
				Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
        }

        /// <summary>
        /// Same as chkColumnDC_CheckedChanged, for the VS grid.
        /// </summary>
        protected void chkColumnVS_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
				System.Web.UI.WebControls.CheckBox chkHeader= (System.Web.UI.WebControls.CheckBox) sender;
					for (int i = 0; i < grdVirusScanningRules.Items.Count; i++)
					{
						GridDataItem item = grdVirusScanningRules.Items[i];

						System.Web.UI.WebControls.CheckBox chkRow = (System.Web.UI.WebControls.CheckBox) item.FindControl("chkRow");

						if (chkHeader.Checked == true)
						{
							chkRow.Checked = true;
						}
						else
						{
							chkRow.Checked = false;
						}
					}
			}
			catch (Exception ex)
			{
				Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
        }

        /// <summary>
        /// Tab index 0 maps to the DC grid, 1 to WF and any other index to VS, matching the order
        /// of the page views.
        /// </summary>
        protected void btnApprove_Click(object sender, EventArgs e)
        {
            Common.DebugHelper.LogInfo("SelectedTab: " + tabMain.SelectedIndex, "LANDETRO.WebMonitor.GUI");
            if (tabMain.SelectedIndex == 0)
            {
                Common.DebugHelper.LogInfo("Calling ApproveDelete for grdDownloadControlRules", "LANDETRO.WebMonitor.GUI");
                ApproveDelete(Enums.QuarItem.Approve, grdDownloadControlRules);
            }
            else if (tabMain.SelectedIndex == 1)
            {
                Common.DebugHelper.LogInfo("Calling ApproveDelete for grdWebFilteringRules", "LANDETRO.WebMonitor.GUI");
                ApproveDelete(Enums.QuarItem.Approve, grdWebFilteringRules);
            }
            else
            {
                Common.DebugHelper.LogInfo("Calling ApproveDelete for grdVirusScanningRules", "LANDETRO.WebMonitor.GUI");
                ApproveDelete(Enums.QuarItem.Approve, grdVirusScanningRules);
            }
        }

        /// <summary>
        /// Same tab-to-grid mapping as btnApprove_Click, with Delete instead of Approve.
        /// </summary>
        protected void btnDelete_Click(object sender, EventArgs e)
        {
            try
            {
                Common.DebugHelper.LogInfo("SelectedTab: " + tabMain.SelectedIndex, "LANDETRO.WebMonitor.GUI");
                if (tabMain.SelectedIndex == 0)
                {
                    Common.DebugHelper.LogInfo("Calling ApproveDelete for grdDownloadControlRules", "LANDETRO.WebMonitor.GUI");
                    ApproveDelete(Enums.QuarItem.Delete, grdDownloadControlRules);
                }
                else if (tabMain.SelectedIndex == 1)
                {
                    Common.DebugHelper.LogInfo("Calling ApproveDelete for grdWebFilteringRules", "LANDETRO.WebMonitor.GUI");
                    ApproveDelete(Enums.QuarItem.Delete, grdWebFilteringRules);
                }
                else
                {
                    Common.DebugHelper.LogInfo("Calling ApproveDelete for grdVirusScanningRules", "LANDETRO.WebMonitor.GUI");
                    ApproveDelete(Enums.QuarItem.Delete, grdVirusScanningRules);
                }
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Applies approve or delete to each checked row of the given grid, using the integer in
        /// its ID cell. It then resets that grid to page 1, rebinds all grids and, after an
        /// approval, calls ConfigChanged.
        /// </summary>
        private void ApproveDelete(Enums.QuarItem p_QuarItem, RadGrid p_RadGrid)
        {
            try
            {
                // Ends true only if at least one checked row was processed in Approve mode; with
                // nothing checked it stays false and ConfigChanged is not called.
                bool bApprove = false;
                DataHandler.Quarantine oQuar = new DataHandler.Quarantine();
                string sConfigurationDBPath = DBHelper.GetConfigurationDBPath(Request);
                string sQuarantineDBPath = DBHelper.GetQuarDBPath(Request);

                // Only the items in the grid's current page are visited, not every quarantined
                // item matching the filter.
                for (int i = 0; i < p_RadGrid.Items.Count; i++)
                {
                    GridDataItem item = p_RadGrid.Items[i];

                    System.Web.UI.WebControls.CheckBox chkRow = (System.Web.UI.WebControls.CheckBox)item.FindControl("chkRow");
                    GridTableCell cell = item["ID"] as GridTableCell;

                    // A row counts only if its box is both checked and visible; a hidden checkbox
                    // is skipped even if the header toggle checked it.
                    if ((chkRow.Checked == true) && (chkRow.Visible == true))
                    {
                        if (p_QuarItem == Enums.QuarItem.Approve)
                        {
                            bApprove = true;
                            Common.DebugHelper.LogInfo("Approved item: " + cell.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                        }
                        else
                        {
                            bApprove = false;
                            Common.DebugHelper.LogInfo("Deleted item: " + cell.Text.Trim(), "LANDETRO.WebMonitor.GUI");
                        }

                        // The ID cell's trimmed text must parse as an int; otherwise Convert
                        // throws, the catch logs it, rows already processed stay changed and the
                        // rebind below is skipped.
                        oQuar.ApproveDeleteItem(Convert.ToInt32(cell.Text.Trim()), sQuarantineDBPath, sConfigurationDBPath, bApprove);
                    }
                }

                // The grid acted on goes back to page 1, its footer and page box with it.
                string sPageKey = p_RadGrid == grdDownloadControlRules ? "QuarDC_PageIdx" : (p_RadGrid == grdWebFilteringRules ? "QuarWF_PageIdx" : "QuarVS_PageIdx");
                Session[sPageKey] = 1;
                System.Web.UI.WebControls.TextBox txtPage = p_RadGrid == grdDownloadControlRules ? txtCurrentPage_DC : (p_RadGrid == grdWebFilteringRules ? txtCurrentPage_WF : txtCurrentPage_VS);
                txtPage.Text = "1";
                // The rebind shows the changed data; the other two grids keep their own session
                // pages.
                PopulatePage(-1);

                if (bApprove == true)
                {
                    // Waits two seconds before calling ConfigChanged; ApproveDeleteAll makes the
                    // same call without this pause.
                    Thread.Sleep(2000);

                    // ConfigChanged is the wmlh.dll export declared at the end of the class; its
                    // return value is only logged.
                    int iRet = ConfigChanged(@"LiveRules");
                    Common.DebugHelper.LogInfo("ConfigChanged returned: " + iRet.ToString(), "LANDETRO.WebMonitor.GUI");
                }
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Each bulk button resets its grid's page index first, so the rebind in ApproveDeleteAll
        /// shows that grid from page 1.
        /// </summary>
        protected void btnApproveAllDC_Click(object sender, EventArgs e)
        {
            Session["QuarDC_PageIdx"] = 1;
            ApproveDeleteAll(Enums.QuarItem.Approve, "_110");
        }

        protected void btnDeleteAllDC_Click(object sender, EventArgs e)
        {
            Session["QuarDC_PageIdx"] = 1;
            ApproveDeleteAll(Enums.QuarItem.Delete, "_110");
        }

        protected void btnDeleteAllVS_Click(object sender, EventArgs e)
        {
            Session["QuarVS_PageIdx"] = 1;
            ApproveDeleteAll(Enums.QuarItem.Delete, "_109");
        }

        protected void btnApproveAllWF_Click(object sender, EventArgs e)
        {
            Session["QuarWF_PageIdx"] = 1;
            ApproveDeleteAll(Enums.QuarItem.Approve, "_111");
        }

        protected void btnDeleteAllWF_Click(object sender, EventArgs e)
        {
            Session["QuarWF_PageIdx"] = 1;
            ApproveDeleteAll(Enums.QuarItem.Delete, "_111"); 
        }

        /// <summary>
        /// Approves or deletes every item matching the page's filter and the given suffix in one
        /// data-layer call, not only the rows shown. It then rebinds and, on approval, calls
        /// ConfigChanged.
        /// </summary>
        private void ApproveDeleteAll(Enums.QuarItem p_QuarItem, string p_sFilterIDExtension)
        {
            try
            {
                bool bApprove = false;
                string sFilterID = "allitems";
                sFilterID = Request.Params["ID"].ToString().Trim().ToLower();

                // Unlike ApproveDelete, the flag depends only on the mode, so Approve always
                // triggers ConfigChanged even if nothing matched.
                if (p_QuarItem == Enums.QuarItem.Approve)
                {
                    bApprove = true;
                }
                else
                {
                    bApprove = false;
                }

                // Drops the leading underscore, e.g. "_110" becomes "110", because the data layer
                // takes suffix and filter ID as separate arguments, whereas PopulateGrid takes
                // them joined.
                p_sFilterIDExtension = p_sFilterIDExtension.Remove(0, 1);

                DataHandler.Quarantine oQuar = new DataHandler.Quarantine();
                oQuar.ApproveDeleteAllItems(DBHelper.GetQuarDBPath(Request), DBHelper.GetConfigurationDBPath(Request), 
                                            p_sFilterIDExtension, sFilterID, bApprove);

                // The grid just acted on shows page 1 because the calling handler reset its
                // session index.
                PopulatePage(1);

                if (bApprove == true)
                {
                    int iRet = ConfigChanged(@"LiveRules");
                    Common.DebugHelper.LogInfo("ConfigChanged returned: " + iRet.ToString(), "LANDETRO.WebMonitor.GUI");
                }
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        
        /// <summary>
        /// Only items whose template holds an imgDetails button get the hover image swap and
        /// tooltip; for other items FindControl returns null and they are skipped.
        /// </summary>
        protected void grdDownloadControlRules_ItemEvent(object sender, GridItemEventArgs e)
        {
            try
            {
                System.Web.UI.WebControls.ImageButton imgDetails = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("imgDetails");
                if (imgDetails != null)
                {
                    imgDetails.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/informationlight16.gif';");
                    imgDetails.Attributes.Add("OnMouseOut", "this.src='images/information16.gif';");
                    imgDetails.ToolTip = "View More Details";
                }
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        
        /// <summary>
        /// Same as grdDownloadControlRules_ItemEvent, for the VS grid.
        /// </summary>
        protected void grdVirusScanningRules_ItemEvent(object sender, GridItemEventArgs e)
        {
            try
            {
                System.Web.UI.WebControls.ImageButton imgDetails = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("imgDetails");
                if (imgDetails != null)
                {
                    imgDetails.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/informationlight16.gif';");
                    imgDetails.Attributes.Add("OnMouseOut", "this.src='images/information16.gif';");
                    imgDetails.ToolTip = "View More Details";
                }
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Same as grdDownloadControlRules_ItemEvent, for the WF grid.
        /// </summary>
        protected void grdWebFilteringRules_ItemEvent(object sender, GridItemEventArgs e)
        {
            try
            {
                System.Web.UI.WebControls.ImageButton imgDetails = (System.Web.UI.WebControls.ImageButton)e.Item.FindControl("imgDetails");
                if (imgDetails != null)
                {
                    imgDetails.Attributes.Add("OnMouseOver", "this.style.cursor = 'default'; this.src='images/informationlight16.gif';");
                    imgDetails.Attributes.Add("OnMouseOut", "this.src='images/information16.gif';");
                    imgDetails.ToolTip = "View More Details";
                }
            }
            catch (Exception ex)
            {
                Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Each DC paging handler writes the new index to session and to the page box before
        /// PopulatePage, because binding reads the index from session.
        /// </summary>
        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            Session["QuarDC_PageIdx"] = 1;
            txtCurrentPage_DC.Text = "1";
            PopulatePage(1);
        }

        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            int iPageIndex = Convert.ToInt32(Session["QuarDC_PageIdx"]);
            iPageIndex--;
            // From page 1 the decremented index is 0, so nothing changes; from page 3 it moves to
            // 2.
            if (iPageIndex != 0)
            {
                Session["QuarDC_PageIdx"] = iPageIndex;
                txtCurrentPage_DC.Text = iPageIndex.ToString();                
                PopulatePage(iPageIndex);
            }
        }

        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            int iTotalPages = Convert.ToInt32(Session["QuarDC_TotalPages"]);
            int iPageIndex = Convert.ToInt32(Session["QuarDC_PageIdx"]);
            iPageIndex++;
            // The upper bound comes from the last bind; at page 5 of 5 the next index 6 is
            // rejected.
            if (iPageIndex <= iTotalPages)
            {
                Session["QuarDC_PageIdx"] = iPageIndex;
                txtCurrentPage_DC.Text = iPageIndex.ToString();
                PopulatePage(iPageIndex);
            }
        }

        /// <summary>
        /// Jumps to the total page count stored by the last bind of this grid.
        /// </summary>
        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            int iTotalPages = Convert.ToInt32(Session["QuarDC_TotalPages"]);
            Session["QuarDC_PageIdx"] = iTotalPages;
            txtCurrentPage_DC.Text = iTotalPages.ToString();
            PopulatePage(iTotalPages);
        }

        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            int iTotalPages = Convert.ToInt32(Session["QuarDC_TotalPages"]);
            int iPageIndex = 1;
            bool bRet = Int32.TryParse(txtCurrentPage_DC.Text, out iPageIndex);

            // Text that fails to parse or lies outside 1..TotalPages is ignored and the current
            // page stays; e.g. "0", or "7" with 5 pages, does nothing, and the box keeps what was
            // typed.
            if ((bRet == true) && (iPageIndex <= iTotalPages) && (iPageIndex >= 1))
            {
                Session["QuarDC_PageIdx"] = iPageIndex;
                txtCurrentPage_DC.Text = iPageIndex.ToString();
                PopulatePage(iPageIndex);
            }
        }

        /// <summary>
        /// The WF paging handlers mirror the DC ones, using the QuarWF_ session keys and
        /// txtCurrentPage_WF.
        /// </summary>
        protected void btnFirst_WF_Click(object sender, EventArgs e)
        {
            Session["QuarWF_PageIdx"] = 1;
            txtCurrentPage_WF.Text = "1";
            PopulatePage(1);
        }

        protected void btnPrevious_WF_Click(object sender, EventArgs e)
        {
            int iPageIndex = Convert.ToInt32(Session["QuarWF_PageIdx"]);
            iPageIndex--;
            if (iPageIndex != 0)
            {
                Session["QuarWF_PageIdx"] = iPageIndex;
                txtCurrentPage_WF.Text = iPageIndex.ToString();                
                PopulatePage(iPageIndex);
            }
        }

        protected void btnNext_WF_Click(object sender, EventArgs e)
        {
            int iTotalPages = Convert.ToInt32(Session["QuarWF_TotalPages"]);
            int iPageIndex = Convert.ToInt32(Session["QuarWF_PageIdx"]);
            iPageIndex++;
            if (iPageIndex <= iTotalPages)
            {
                Session["QuarWF_PageIdx"] = iPageIndex;
                txtCurrentPage_WF.Text = iPageIndex.ToString();
                PopulatePage(iPageIndex);
            }
        }

        protected void btnLast_WF_Click(object sender, EventArgs e)
        {
            int iTotalPages = Convert.ToInt32(Session["QuarWF_TotalPages"]);
            Session["QuarWF_PageIdx"] = iTotalPages;
            txtCurrentPage_WF.Text = iTotalPages.ToString();
            PopulatePage(iTotalPages);
        }

        protected void btnGo_WF_Click(object sender, EventArgs e)
        {
            int iTotalPages = Convert.ToInt32(Session["QuarWF_TotalPages"]);
            int iPageIndex = 1;
            bool bRet = Int32.TryParse(txtCurrentPage_WF.Text, out iPageIndex);

            if ((bRet == true) && (iPageIndex <= iTotalPages) && (iPageIndex >= 1))
            {
                Session["QuarWF_PageIdx"] = iPageIndex;
                txtCurrentPage_WF.Text = iPageIndex.ToString();
                PopulatePage(iPageIndex);
            }
        }

        /// <summary>
        /// The VS paging handlers mirror the DC ones, using the QuarVS_ session keys and
        /// txtCurrentPage_VS.
        /// </summary>
        protected void btnFirst_VS_Click(object sender, EventArgs e)
        {
            Session["QuarVS_PageIdx"] = 1;
            txtCurrentPage_VS.Text = "1";
            PopulatePage(1);
        }

        protected void btnPrevious_VS_Click(object sender, EventArgs e)
        {
            int iPageIndex = Convert.ToInt32(Session["QuarVS_PageIdx"]);
            iPageIndex--;
            if (iPageIndex != 0)
            {
                Session["QuarVS_PageIdx"] = iPageIndex;
                txtCurrentPage_VS.Text = iPageIndex.ToString();
                PopulatePage(iPageIndex);
            }
        }

        protected void btnNext_VS_Click(object sender, EventArgs e)
        {
            int iTotalPages = Convert.ToInt32(Session["QuarVS_TotalPages"]);
            int iPageIndex = Convert.ToInt32(Session["QuarVS_PageIdx"]);
            iPageIndex++;
            if (iPageIndex <= iTotalPages)
            {
                Session["QuarVS_PageIdx"] = iPageIndex;
                txtCurrentPage_VS.Text = iPageIndex.ToString();
                PopulatePage(iPageIndex);
            }
        }

        protected void btnLast_VS_Click(object sender, EventArgs e)
        {
            int iTotalPages = Convert.ToInt32(Session["QuarVS_TotalPages"]);
            Session["QuarVS_PageIdx"] = iTotalPages;
            txtCurrentPage_VS.Text = iTotalPages.ToString();
            PopulatePage(iTotalPages);
        }

        /// <summary>
        /// Same parse and range check as btnGo_DC_Click, against QuarVS_TotalPages.
        /// </summary>
        protected void btnGo_VS_Click(object sender, EventArgs e)
        {
            int iTotalPages = Convert.ToInt32(Session["QuarVS_TotalPages"]);
            int iPageIndex = 1;
            bool bRet = Int32.TryParse(txtCurrentPage_VS.Text, out iPageIndex);

            if ((bRet == true) && (iPageIndex <= iTotalPages) && (iPageIndex >= 1))
            {
                Session["QuarVS_PageIdx"] = iPageIndex;
                txtCurrentPage_VS.Text = iPageIndex.ToString();
                PopulatePage(iPageIndex);
            }
        }

        // Declaration of unmanaged methods for using WMLH - Quarantine Delete/Approve
        [DllImport("wmlh.dll")]
        public static extern int ConfigChanged(string CfgChangedFullPath);
    }
}
