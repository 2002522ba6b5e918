/*
 * Lists the top web sites for one chosen day, ranked by bytes received, surf time or hits, reading
 * either that day's history database file or a snapshot of today's. Each handler works out a
 * database path, taking a snapshot through CreateDBSnapshot only when today is selected, and hands
 * it to PopulateGrid. PopulateGrid builds a DataHandler.URLHistory, stores it in session and binds
 * it to either the flat grid or the domain-grouped grid. The sort order, the snapshot path and the
 * loaded URLHistory are kept in Session, so the sort, paging, detail and export handlers depend on
 * an earlier load. A shared DBCounter count is raised while a database is being read and lowered
 * afterwards, and is reset to zero when a snapshot reports itself locked.
 */
using System;
using System.Collections.Generic;
using System.Web;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;
using Telerik.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Charting;
using System.IO;
using System.Data;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// All view state that spans requests lives in Session rather than in fields. The paging,
    /// sorting, detail-table and CSV handlers read the values that an earlier PopulateGrid run left
    /// under "GridSortOn", "SnapshotDBPath" and "DataHandler.URLHistory".
    /// </summary>
    public class TopBWConsumptionSite : System.Web.UI.Page
    {
        /// <summary>
        /// ASP.NET assigns these fields from the server controls in the page markup whose IDs match
        /// the field names.
        /// </summary>
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::System.Web.UI.WebControls.Image imgTitle;
        protected global::System.Web.UI.WebControls.Label lblTitle;
        protected global::Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;
        protected global::System.Web.UI.WebControls.Label lblSnapshot;
        protected global::System.Web.UI.WebControls.ImageButton btnRefresh;
        protected global::System.Web.UI.WebControls.Panel pnlError;
        protected global::System.Web.UI.WebControls.Label lblError;
        protected global::System.Web.UI.WebControls.CheckBox chkShowCharts;
        protected global::System.Web.UI.WebControls.Label lblViewDataFor;
        /// <summary>
        /// Every handler reads SelectedDate.Value, so the picker must hold a date. Page_Load sets
        /// it to today on the first request.
        /// </summary>
        protected global::Telerik.Web.UI.RadDatePicker dtDate;
        protected global::System.Web.UI.WebControls.Button btnGo;
        protected global::System.Web.UI.WebControls.Button btnPrevious;
        protected global::System.Web.UI.WebControls.Button btnNext;
        protected global::System.Web.UI.WebControls.Label lblFilter;
        protected global::System.Web.UI.WebControls.CheckBox chkGroupDomains;
        protected global::System.Web.UI.WebControls.CheckBox chkbxNonRef;
        /// <summary>
        /// Flat per-site list with an optional "Chart" column; it is shown when domains are not
        /// grouped.
        /// </summary>
        protected global::Telerik.Web.UI.RadGrid RadGrid;
        /// <summary>
        /// Domain-grouped list whose expandable detail rows are filled by
        /// RadGrid2_DetailTableDataBind.
        /// </summary>
        protected global::Telerik.Web.UI.RadGrid RadGrid2;
        protected global::System.Web.UI.WebControls.Panel pnlPaging;
        protected global::System.Web.UI.WebControls.LinkButton btnFirst_DC;
        protected global::System.Web.UI.WebControls.LinkButton btnPrevious_DC;
        protected global::System.Web.UI.WebControls.LinkButton btnNext_DC;
        protected global::System.Web.UI.WebControls.LinkButton btnLast_DC;
        protected global::System.Web.UI.WebControls.Label Label1;
        protected global::System.Web.UI.WebControls.Label lblCurrentPage;
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.Label lblTotalPages;
        protected global::System.Web.UI.WebControls.TextBox txtCurrentPage;
        protected global::System.Web.UI.WebControls.Button btnGo_DC;
        protected global::Telerik.Web.UI.RadToolTip tt_NonReferral;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;

        #region Page_Load
        /// <summary>
        /// On every request the page ID is read and stored. Only the first, non-postback request
        /// sets the date, the title and the default sort, takes a snapshot and binds the grid;
        /// after that the grid is rebuilt only by the event handlers.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Get Page ID from querystring
                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                // GetPageID yields 0 when the ID parameter is missing or not a number, and 0
                // matches none of the title cases below.
                iPageID = GetPageID();

                // This is written on postbacks too, so it always reflects the current request's
                // ID.
                Session["SiteHistoryPageID"] = iPageID;

                // Then use the page ID to determine page title
                if (!IsPostBack)
                {
                    //Set initial date to TODAY
                    dtDate.SelectedDate = DateTime.Today;
                    DebugHelper.LogInfo("SelectedDate = " + DateTime.Today.ToLongDateString(), "LANDETRO.WebMonitor.GUI");


                    //Refresh image button
                    this.btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                    this.btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");
                    this.btnRefresh.ToolTip = "Refresh";

                    // The page ID chooses both the title and the initial descending sort: 1 sorts
                    // by bytes in, 2 by time and 3 by hits. Any other ID leaves the title as it is
                    // and leaves the session sort unchanged.
                    switch (iPageID)
                    {
                        case 1: // Top Sites
                            this.lblTitle.Text = "Top Bandwidth Consumption by Sites";
                            Session["GridSortOn"] = URLHistorySort.SortOn.BytesIn;
                            break;
                        case 2: // Top Time Consumed
                            this.lblTitle.Text = "Top Time Consumption";
                            Session["GridSortOn"] = URLHistorySort.SortOn.Time;
                            break;
                        case 3: // Top Hits Counts
                            this.lblTitle.Text = "Top Hits Count";
                            Session["GridSortOn"] = URLHistorySort.SortOn.Hits;
                            break;
                    }
                    // This must be set before CreateDBSnapshot runs, because that method strips
                    // the first 18 characters of this label to get the current snapshot time.
                    this.lblSnapshot.Text = "Snapshot taken at " + DateTime.Now.ToLongTimeString();
                    // The date was just set to today, so a snapshot is always requested on the
                    // first load. If creation fails, null comes back and PopulateGrid falls back
                    // to the day's database.
                    string sSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value,false);
                    this.chkbxNonRef.Checked = true;
                    // The first view is grouped by domain with referrals hidden and starts on page
                    // 1. Later handlers take these two flags from the checkboxes instead.
                    PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, 1,true,true);
                    // Hides the progress bar in the parent banner frame once the first load is
                    // done. ForcePageFlush writes the script that shows the same element.
                    RadAjaxManager.ResponseScripts.Add("parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = 'none'");
                }

            }
            catch (Exception ex)
            {
                // Errors are only logged, so the page still renders with whatever controls were
                // set before the failure.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region ShowError
        /// <summary>
        /// Shows the trimmed message in the error panel. PopulateGrid calls HideError at the start
        /// of every load, so a message from an earlier failure is cleared by the next successful
        /// reload.
        /// </summary>
        private void ShowError(string p_sErrorMessage)
        {
            this.lblError.Text = p_sErrorMessage.Trim();
            pnlError.Visible = true;
        }
        #endregion

        #region HideError
        private void HideError()
        {
            this.lblError.Text = string.Empty;
            pnlError.Visible = false;
        }
        #endregion

        #region GetPageID
        /// <summary>
        /// This methods gets the page id from the query.
        /// </summary>
        /// <returns>Page ID matching the recordview definition file</returns>
        private int GetPageID()
        {
            int iPageID = 0;
            string pageID;
            try
            {
                try
                {
                    // Request.Params searches the query string, form, cookies and server
                    // variables. A missing "ID" returns null, its ToString throws, and the inner
                    // catch substitutes "0".
                    pageID = Request.Params["ID"].ToString();
                }
                catch
                {
                    pageID = "0";
                }
                    // TryParse leaves 0 on failure. For example, "abc" gives 0 and "3" gives 3.
                    Int32.TryParse(pageID, out iPageID);
               
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return iPageID;
        }
        #endregion

        #region PopulateGrid

        /// <summary>
        /// This method populates the site history grid.
        /// </summary>
        /// <param name="p_iPageID">The Page ID.</param>
        /// <param name="p_Date">The date.</param>
        /// <param name="p_SortField">The sort field.</param>
        private void PopulateGrid(int p_iPageID, DateTime p_Date, URLHistorySort.SortOn p_SortField, string p_SnapshotDBPath, int p_iPageNumber,bool nonReferralsOnly,bool groupByDomain)
        {
            // Set only after the shared counter has been raised, so the finally block lowers the
            // counter only for a load that actually raised it.
            bool isCounted = false;
            try
            {
                // Resets the visibility to the flat-grid layout before each load. The branches
                // below then switch to the grouped grid, or hide everything when the database file
                // is missing.
                ShowControls();
                HideError();

                    // The page label shows the requested number even if the database turns out to
                    // be missing.
                    this.lblCurrentPage.Text = p_iPageNumber.ToString();
                    DebugHelper.LogInfo("Started at: "+DateTime.Now.ToLongTimeString(),"LANDETRO.WebMonitor.GUI");
                    string sDBPath = string.Empty;
                    
                    //check if a snapshot DB path is provided...i.e. not null
                    if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)//don't use  snapshot...use from DB
                    {
                        // With no snapshot, the day's database path comes from DBHelper. Storing
                        // an empty snapshot path makes the later paging, sorting and export
                        // handlers also read the day's database.
                        sDBPath = DBHelper.GetDBPath(Request, p_Date);
                        this.lblSnapshot.Visible = false;
                        Session["SnapshotDBPath"] = string.Empty;
                       
                    }
                    else
                    {
                        sDBPath = p_SnapshotDBPath;
                        this.lblSnapshot.Visible = true;
                        // Remembering the snapshot path lets paging and sorting keep reading the
                        // same snapshot instead of taking a newer one.
                        Session["SnapshotDBPath"] = p_SnapshotDBPath;
                    }

                    DebugHelper.LogInfo("DB being used: " + sDBPath, "LANDETRO.WebMonitor.GUI");
                    Session["URLHistorySelectedDate"] = p_Date;

                    // A path for a date with no recorded data fails this check and leads to the
                    // error branch below.
                    if (File.Exists(sDBPath))
                    {
                        // The requested page number, the chart flag and the referral filter all go
                        // to the constructor. The configuration database path is a separate file
                        // from the history database being read.
                        DataHandler.URLHistory urlHistoryDataSet = new DataHandler.URLHistory(sDBPath, p_SortField, p_iPageNumber, this.chkShowCharts.Checked, nonReferralsOnly,DBHelper.GetConfigurationDBPath(Request));

                        //set visibility for no referrals
                        bool ifNewDB = urlHistoryDataSet.IsNewDBFormat(sDBPath);
                        // Only new-format databases can filter referrals. For an old-format file
                        // the checkbox is unchecked and disabled, and the filter is forced off, so
                        // the constructor's referral value is overridden on the next line.
                        if (ifNewDB)
                        {
                            chkbxNonRef.Text = "Hide Referrals";
                            this.chkbxNonRef.Enabled = true;
                        }
                        else
                        {
                            chkbxNonRef.Text = "Hide Referrals (No Infomation)";
                            chkbxNonRef.Checked = false;
                            chkbxNonRef.Enabled = false;
                            nonReferralsOnly = false;
                        }
                        // Set after the format check, so it carries the corrected value even
                        // though the constructor received the original one.
                        urlHistoryDataSet.NonRefferalsOnly = nonReferralsOnly;
                        
                        this.lblTotalPages.Text = urlHistoryDataSet.TotalPages.ToString();
                        // The same object is read by the paging handlers, by the detail-table bind
                        // and by nothing else in this class, and the next load replaces it.
                        Session["DataHandler.URLHistory"] = urlHistoryDataSet;
                        //increment DB snapshot count
                        DBCounter.DbHandleCount++;
                        isCounted = true;
                        DebugHelper.LogInfo("Number of users using snapshot: "+DBCounter.DbHandleCount,"LANDETRO.WebMonitor.GUI");

                        ShowNewControls();
                        
                        // The grouped view swaps the grids and turns charts off, because the Chart
                        // column exists only in the flat grid.
                        if (groupByDomain)
                        {
                            this.RadGrid2.Visible = true;
                            this.RadGrid.Visible = false;

                            urlHistoryDataSet.PopulateURLHistoryGrouped();
                            this.chkShowCharts.Checked = false;
                            this.chkShowCharts.Enabled = false;
                            //Refresh user control count.
                            this.lblTotalPages.Text = urlHistoryDataSet.TotalPages.ToString();
                        }
                        else
                        {
                            urlHistoryDataSet.NewPopulateURLHistoryNonRef();
                        }

                        // Both views bind the same DataSet property that was filled by whichever
                        // populate call ran above.
                        DataSet urlHistoryDataMapSet = urlHistoryDataSet.URLHistoryDataSet; //our current implementation of in memory database                  
                        
                        if (groupByDomain)
                        {
                            this.RadGrid2.DataSource = urlHistoryDataMapSet;
                            RadGrid2.DataBind();
                        }
                        else
                        {
                            // The session entry is refreshed only when charts are on, so
                            // "InlineChart" holds the values of the last load that had charts
                            // enabled.
                            if (this.chkShowCharts.Checked)
                            {
                                Session["InlineChart"] = urlHistoryDataSet.ChartValuesList;
                                RadGrid.Columns.FindByUniqueName("Chart").Visible = true;
                            }
                            else
                            {
                                RadGrid.Columns.FindByUniqueName("Chart").Visible = false;
                            }
                           
                            this.RadGrid.DataSource = urlHistoryDataMapSet;
                            DebugHelper.LogInfo("Beginning Databind","LANDETRO.WebMonitor.GUI");
                            RadGrid.DataBind();
                        }

                        // Paging stays visible after ShowControls unless there is at most one
                        // page. For example, TotalPages of 1 hides the panel, while 0 is also
                        // hidden.
                        if (urlHistoryDataSet.TotalPages <= 1)
                            this.pnlPaging.Visible = false;
                    }
                    else
                    {
                        DebugHelper.LogInfo("Database not found!", "LANDETRO.WebMonitor.GUI");
                        // The missing-file case hides the grids and paging, then shows the short
                        // date in the error message.
                        HideControls();
                        this.ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");
                    }
               
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            finally
            {
                // Balances the increment made after the URLHistory is built. Only a request that
                // incremented decrements, and only while the count is positive, so a count
                // already reset by CreateDBSnapshot never drives it below zero.
                if(isCounted && DBCounter.DbHandleCount>0)
                {
                    DBCounter.DbHandleCount--;
                }
                DebugHelper.LogInfo("Finished Load","LANDETRO.WebMonitor.GUI");
            }

        }
        #endregion

        #region Show,Hide New Controls

        /// <summary>
        /// Shows the referral checkbox, the group checkbox and the filter label. PopulateGrid calls
        /// this once the database has opened.
        /// </summary>
        private void ShowNewControls()
        {
            this.chkbxNonRef.Visible = true;
            this.chkGroupDomains.Visible = true;
            this.lblFilter.Visible = true;
        }

        /// <summary>
        /// Leaves both checkboxes visible and hides only the filter label.
        /// </summary>
        private void HideNewControls()
        {
            this.chkbxNonRef.Visible = true;
            this.chkGroupDomains.Visible = true;
            this.lblFilter.Visible = false;
        }
        #endregion

        #region chkShowCharts_CheckedChanged

        /// <summary>
        /// Turning charts on needs a full reload, because chart values are collected only when
        /// URLHistory is built with the chart flag. Turning charts off just hides the column and
        /// keeps the current page.
        /// </summary>
        protected void chkShowCharts_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                if (this.chkShowCharts.Checked)
                {
                    RadGrid.Columns.FindByUniqueNameSafe("Chart").Visible  = true;
                    // GoClick reloads from page 1 with the current date and filters, taking a new
                    // snapshot if the date is today.
                    GoClick();
                }
                else
                {
                    RadGrid.Columns.FindByUniqueNameSafe("Chart").Visible =false;
                    
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex,"LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Writes a script that sets the parent banner frame's progress bar display to '' and sends
        /// it at once with Flush. This is the reverse of the script Page_Load adds after the first
        /// load.
        /// </summary>
        private void ForcePageFlush()
        {
            // Flushes buffer immediately to prevent hourglass.
            Response.Buffer = true;
            Response.Write("<script language='javascript'>");
            Response.Write("                                                                                       ");
            Response.Write("                                                                                       ");
            Response.Write("parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = '';");
            Response.Write("                                                                                       ");
            Response.Write("                                                                                       ");
            Response.Write("</script>");
            Response.Flush();
        }
        #endregion

        #region btnGo_Click
        /// <summary>
        /// Handles the Click event of the btnGo control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>

        protected void btnGo_Click(object sender, EventArgs e)
        {
            GoClick();
        }
        #endregion

        /// <summary>
        /// Reloads the grid for the selected date at page 1. A past date gets a null snapshot path,
        /// so PopulateGrid reads that day's database file.
        /// </summary>
        private void GoClick()
        {
            try
            {
                string snapshotPath = null;

                //Only if today is selected, that a snapshot will be provided, otherwise is will always reload from DB
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    snapshotPath =CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }
                
                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();
                // The sort comes from session, while the referral and grouping flags come from the
                // current checkbox state.
                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath,1,chkbxNonRef.Checked,chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #region btnPrevious_Click
        /// <summary>
        /// The date shifts before the today check, so the check tests the new date. For example,
        /// moving back from today gives yesterday and no snapshot.
        /// </summary>
        protected void btnPrevious_Click(object sender, EventArgs e)
        {
            try
            {
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(-1);
                string snapshotPath = null;

                //Only if today is selected, that a snapshot will be provided, otherwise is will always reload from DB
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    snapshotPath = CreateDBSnapshot(dtDate.SelectedDate.Value,false);
                }

                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();
                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath,1,chkbxNonRef.Checked,chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region btnNext_Click
        protected void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // Moving forward onto today takes a fresh snapshot, and moving past today uses the
                // day's database path, which may not exist.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(1);
                string snapshotPath = null;

                //Only if today is selected, that a snapshot will be provided, otherwise is will always reload from DB
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    snapshotPath = CreateDBSnapshot(dtDate.SelectedDate.Value,false);
                }

                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();
                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath,1,chkbxNonRef.Checked, chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region RadGrid_SortCommand
        /// <summary>
        /// Maps the clicked column and direction to a session sort value, then reloads from page 1.
        /// The command argument is lower-cased, so "SiteBytesIn" matches "sitebytesin".
        /// </summary>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                GridTableView clickedTable = e.Item.OwnerTableView;
                //Call populate...

                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();
                // The grid's sort direction is mapped to the data layer's sort values: Ascending
                // to the ascending value of the column, Descending to the descending one; sorting
                // by name or category uses SortOnNothing/Referrer and SiteCategory/Client.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "name":
                           if (e.NewSortOrder == GridSortOrder.Ascending)
                                Session["GridSortOn"] = URLHistorySort.SortOn.SortOnNothing;
                           else
                                Session["GridSortOn"] = URLHistorySort.SortOn.Referrer;
                    break;
                    case "sitesurftime":
                            if (e.NewSortOrder == GridSortOrder.Ascending)
                                Session["GridSortOn"] = URLHistorySort.SortOn.TimeAsc;
                            else
                            Session["GridSortOn"] = URLHistorySort.SortOn.Time;
                    break;
                    case "sitebytesin":
                            if (e.NewSortOrder == GridSortOrder.Ascending)
                                Session["GridSortOn"] = URLHistorySort.SortOn.BytesInAsc;
                            else
                                Session["GridSortOn"] = URLHistorySort.SortOn.BytesIn;
                    break;
                    case "hits":
                            if (e.NewSortOrder == GridSortOrder.Ascending)
                                Session["GridSortOn"] = URLHistorySort.SortOn.HitsAsc;
                            else
                            Session["GridSortOn"] = URLHistorySort.SortOn.Hits;
                    break;
                    case "sitecategory":
                            if (e.NewSortOrder == GridSortOrder.Ascending)
                                Session["GridSortOn"] = URLHistorySort.SortOn.SiteCategory;
                            else
                            Session["GridSortOn"] = URLHistorySort.SortOn.Client;
                    break;
                }

                // An argument that matches none of the cases leaves the previous sort in session
                // unchanged.
                string snapshotPath = null;

                //Only if today is selected, that a snapshot will be provided, otherwise is will always reload from DB
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    // Sorting reuses the stored snapshot path instead of taking a new one, so the
                    // sorted rows come from the same snapshot time. An empty stored path means the
                    // day's database is read.
                    snapshotPath = Session["SnapshotDBPath"] as string;
                }
                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"],snapshotPath,1,chkbxNonRef.Checked,chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }


        #endregion

        #region btnRefresh_Click
        /// <summary>
        /// Same as Go, except a today snapshot is requested with the refresh flag set.
        /// </summary>
        protected void btnRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            try
            {
                string snapshotPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    // The true flag is passed on to DBHelper.GetSnapshotDBPath as its refresh
                    // argument.
                    snapshotPath = CreateDBSnapshot(dtDate.SelectedDate.Value,true);
                }
                
                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();


                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath, 1, chkbxNonRef.Checked, chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion
        #region CreateDBSnapshot
        /// <summary>
        /// Asks DBHelper for a snapshot path for the date, passing the label's current time, the
        /// shared reader count and the last lock time. It then records the new lock time and
        /// updates the label. Any exception is logged and null is returned, which makes
        /// PopulateGrid use the day's database.
        /// </summary>
        private string CreateDBSnapshot(DateTime p_Date,bool isRefresh)
        {
            string snapshotpath = null;

            DebugHelper.LogInfo("Called at "+DateTime.Now.ToLongTimeString(),"LANDETRO.WebMonitor.GUI");

            
                //First get Snapshot Time. It is placed in the label which contains text "Snapshot taken at 11:09:59 AM"
                String snapshotTime;

                // Remove(0, 18) drops the 18-character "Snapshot taken at " prefix. For example,
                // "Snapshot taken at 11:09:59 AM" becomes "11:09:59 AM". A label shorter than 18
                // characters makes Remove throw, so null is returned.
                try
                {
                    //remove text and leave just the time
                     snapshotTime = lblSnapshot.Text.Remove(0, 18);
                    
                    bool isLocked = false;
                    // The stripped time goes in by value as the current snapshot time, and the out
                    // parameter returns the time to display.
                    snapshotpath = DBHelper.GetSnapshotDBPath(Request,
                                                            p_Date,
                                                            out snapshotTime,
                                                            DBCounter.DbHandleCount,
                                                            snapshotTime,
                                                            isRefresh,
                                                            DBCounter.SnapshotLockTime,
                                                            out isLocked);
                    // Updated after every call, whether or not a new snapshot was made, so the
                    // next call receives the time of this request.
                    DBCounter.SnapshotLockTime = DateTime.Now;
                    // When DBHelper reports the snapshot as locked, the shared reader count
                    // restarts at zero.
                    if (isLocked)
                        DBCounter.DbHandleCount = 0;

                    // Rebuilds the label with the same prefix that the next call strips off.
                    this.lblSnapshot.Text = String.Format("Snapshot taken at {0}",snapshotTime);

                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                }
                   
            return snapshotpath;
        }
        
        #endregion

        #region btnFirst_DC_Click
        /// <summary>
        /// Jumps to page 1 using the stored snapshot path. If no URLHistory is in session, the
        /// PageNumber access throws and the catch logs it.
        /// </summary>
        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            try
            {
                //Set  current page to first page and then repopulate gird
                DataHandler.URLHistory urlHistory = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;
                // PopulateGrid builds a new URLHistory and replaces the session entry, so this
                // assignment only affects the old object.
                urlHistory.PageNumber = 1;
                string snapshotPath = Session["SnapshotDBPath"] as string;

                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();
                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath, 1,chkbxNonRef.Checked, chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region btnPrevious_DC_Click
        /// <summary>
        /// Steps back one page but never below 1. For example, page 3 becomes 2, and page 1 stays
        /// 1.
        /// </summary>
        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            try
            {
                DataHandler.URLHistory urlHistory = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;

                //Decrease page number only if current page number is greater than 1
                if (urlHistory.PageNumber > 1)
                {
                    urlHistory.PageNumber -= 1;
                }
                
                string snapshotPath = Session["SnapshotDBPath"] as string;

                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();

                //repolulate
                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath, urlHistory.PageNumber, chkbxNonRef.Checked, chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region btnNext_DC_Click
        /// <summary>
        /// Steps forward one page but never past TotalPages. For example, page 5 of 5 stays 5, and
        /// page 2 of 5 becomes 3.
        /// </summary>
        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            try
            {
                DataHandler.URLHistory urlHistory = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;

                //Increase page number only ifcurrent page number is lesser than total pages
                if (urlHistory.PageNumber < urlHistory.TotalPages)
                {
                    urlHistory.PageNumber += 1;
                }

                string snapshotPath = Session["SnapshotDBPath"] as string;

                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();

                //repolulate
                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath, urlHistory.PageNumber, chkbxNonRef.Checked, chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region btnLast_DC_Click
        /// <summary>
        /// Jumps to TotalPages of the URLHistory from the last load, passing that count straight to
        /// PopulateGrid.
        /// </summary>
        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            try
            {
                //Set  current page to last page and then repopulate gird
                string snapshotPath = Session["SnapshotDBPath"] as string;
                DataHandler.URLHistory urlHistory = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;

                urlHistory.PageNumber = urlHistory.TotalPages;
                
                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();

                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath, urlHistory.TotalPages, chkbxNonRef.Checked, chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region btnGo_DC_Click
        /// <summary>
        /// Loads the page typed in the text box, clamped to the range from 1 to TotalPages.
        /// </summary>
        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            try
            {
                int iGoToPageNumber = 0;
                // Text that does not parse leaves 0, which the second check turns into 1.
                Int32.TryParse(this.txtCurrentPage.Text.Trim(), out iGoToPageNumber);
                DataHandler.URLHistory urlHistory = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;
                // The upper clamp runs first. For example, with 7 pages "12" becomes 7, and "-3"
                // becomes 1. With 0 pages, "5" becomes 0 and then 1.
                if (iGoToPageNumber > urlHistory.TotalPages)
                    iGoToPageNumber = urlHistory.TotalPages;
                if (iGoToPageNumber <= 0)
                    iGoToPageNumber = 1;

                string snapshotPath = Session["SnapshotDBPath"] as string;
                urlHistory.PageNumber = iGoToPageNumber;

                int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
                iPageID = GetPageID();

                //repolulate
                PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath, iGoToPageNumber, chkbxNonRef.Checked, chkGroupDomains.Checked);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Show,Hide controls

        /// <summary>
        /// This is the flat-grid layout that PopulateGrid applies before every load. It shows the
        /// snapshot label, which PopulateGrid then hides again when no snapshot is used.
        /// </summary>
        private void ShowControls()
        {
            #region Site Level Details

            RadGrid.Visible = true;
            RadGrid2.Visible = false;
            this.chkShowCharts.Enabled = true;
            this.pnlPaging.Visible = true;
            this.lblSnapshot.Visible = true;
            #endregion
            ShowNewControls();
        }

        /// <summary>
        /// Hides both grids, paging and the snapshot label and disables charts. This is used when
        /// the database file for the date does not exist.
        /// </summary>
        private void HideControls()
        {
            #region Site Level Details

            RadGrid.Visible = false;
            RadGrid2.Visible = false;
            this.chkShowCharts.Enabled = false;
            this.pnlPaging.Visible = false;
            this.lblSnapshot.Visible = false;
            #endregion
        }
        #endregion

        /// <summary>
        /// Reloads from page 1 with the new referral setting, taking a new snapshot when today is
        /// selected. PopulateGrid may uncheck the box again if the database is in the old format.
        /// </summary>
        protected void chkbxNonRef_CheckedChanged(object sender, EventArgs e)
        {
            string snapshotPath = null;

            //Only if today is selected, that a snapshot will be provided, otherwise is will always reload from DB
            if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
            {
                snapshotPath = CreateDBSnapshot(dtDate.SelectedDate.Value,false);
            }

            int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
            iPageID = GetPageID();
            PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath, 1, chkbxNonRef.Checked, chkGroupDomains.Checked);
        }

        /// <summary>
        /// Switching grouping reloads from page 1. Turning grouping on also unchecks and disables
        /// charts, while ShowControls re-enables the chart checkbox for the next flat load.
        /// </summary>
        protected void chkGroupDomains_CheckedChanged(object sender, EventArgs e)
        {
            string snapshotPath = null;

            //Only if today is selected, that a snapshot will be provided, otherwise is will always reload from DB
            if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
            {
                snapshotPath = CreateDBSnapshot(dtDate.SelectedDate.Value,false);
            }

            int iPageID = 0; // This is the page ID matches the page ID given in the aspx recordview file.
            iPageID = GetPageID();
            PopulateGrid(iPageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], snapshotPath, 1, chkbxNonRef.Checked, chkGroupDomains.Checked);
        }

        /// <summary>
        /// Fills the expanded detail rows of a grouped row from the URLHistory that the last
        /// PopulateGrid stored in session.
        /// </summary>
        protected void RadGrid2_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
        {
           
            
                DataHandler.URLHistory urlHistoryDataSet = (DataHandler.URLHistory)Session["DataHandler.URLHistory"];

                GridDataItem parentItem = e.DetailTableView.ParentItem;
                // The parent row's "Sites" data key is the lookup value for its detail rows.
                e.DetailTableView.DataSource = urlHistoryDataSet.PopulateURLBWHistoryDetailsTable(parentItem.GetDataKeyValue("Sites").ToString());
           
        }

        /// <summary>
        /// Repeats PopulateGrid's database selection and format check, but always uses page 1 with
        /// no sort and the CSV populate methods. It then writes Tables[0] to a CSV file named after
        /// the view and the selected date.
        /// </summary>
        protected void btnExportCSV_Click(object sender, EventArgs e)
        {
            bool isCounted = false;
            try
            {
                ShowControls();
                HideError();

                string sDBPath = string.Empty;
                // PopulateGrid stores either a snapshot path or an empty string under this key, so
                // an earlier load is needed; a null entry makes ToString throw into the catch.
                string snapshotPath = Session["SnapshotDBPath"].ToString();
                DateTime p_Date = dtDate.SelectedDate.Value;
                bool nonReferrals = chkbxNonRef.Checked;
                bool groupDomains = chkGroupDomains.Checked;
                
                DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

                //check if a snapshot DB path is provided...i.e. not null
                if (snapshotPath == null || snapshotPath == string.Empty)//don't use  snapshot...use from DB
                {
                    sDBPath = DBHelper.GetDBPath(Request, p_Date);
                    this.lblSnapshot.Visible = false;
                    Session["SnapshotDBPath"] = string.Empty;

                }
                else
                {
                    sDBPath = snapshotPath;
                    this.lblSnapshot.Visible = true;
                    Session["SnapshotDBPath"] = snapshotPath;
                }

                DebugHelper.LogInfo("DB being used: " + sDBPath, "LANDETRO.WebMonitor.GUI");
                Session["URLHistorySelectedDate"] = p_Date;

                if (File.Exists(sDBPath))
                {
                    // Built with no sort and page 1, and unlike PopulateGrid the grid sort in
                    // session is not used here.
                    DataHandler.URLHistory urlHistoryDataSet = new DataHandler.URLHistory(sDBPath, URLHistorySort.SortOn.SortOnNothing, 1, this.chkShowCharts.Checked, nonReferrals, DBHelper.GetConfigurationDBPath(Request));

                    //set visibility for no referrals
                    bool ifNewDB = urlHistoryDataSet.IsNewDBFormat(sDBPath);
                    if (ifNewDB)
                    {
                        chkbxNonRef.Text = "Hide Referrals";
                        this.chkbxNonRef.Enabled = true;
                    }
                    else
                    {
                        chkbxNonRef.Text = "Hide Referrals (No Infomation)";
                        chkbxNonRef.Checked = false;
                        chkbxNonRef.Enabled = false;
                        nonReferrals = false;
                    }
                    urlHistoryDataSet.NonRefferalsOnly = nonReferrals;

                    // Replaces the URLHistory that the paging and detail handlers read with this
                    // export's object.
                    Session["DataHandler.URLHistory"] = urlHistoryDataSet;
                    //increment DB snapshot count
                    DBCounter.DbHandleCount++;
                    isCounted = true;
                    DebugHelper.LogInfo("Number of users using snapshot: " + DBCounter.DbHandleCount, "LANDETRO.WebMonitor.GUI");

                    ShowNewControls();
                                     
                    // The CSV variants of the populate calls fill the same URLHistoryDataSet
                    // property that the grids bind to.
                    if (groupDomains)
                    {
                        urlHistoryDataSet.PopulateURLHistroyGroupedForCSV();
                    }
                    else
                    {
                        urlHistoryDataSet.NewPopulateURLHistoryNonRefForCSV();
                    }

                    DataSet urlHistoryDataMapSet = urlHistoryDataSet.URLHistoryDataSet; //our current implementation of in memory database                  

                    CSVExporter csvExporter = new CSVExporter();
                    if (groupDomains)
                    {
                        // The file name encodes whether rows are grouped, plus ToShortDateString
                        // of the selected date, whose format depends on the current culture.
                        csvExporter.ExportGridToCSV("TopSitesByBandwidthGrouped_" + dtDate.SelectedDate.Value.ToShortDateString() + ".csv", urlHistoryDataMapSet.Tables[0]);
                    }
                    else
                    {
                        csvExporter.ExportGridToCSV("TopSitesByBandwidth_" + dtDate.SelectedDate.Value.ToShortDateString() + ".csv", urlHistoryDataMapSet.Tables[0]);
                    }
                   
                }
                else
                {
                    // Unlike PopulateGrid, a missing file only hides the controls and shows no
                    // error message.
                    DebugHelper.LogInfo("Database not found!", "LANDETRO.WebMonitor.GUI");
                    HideControls();
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            finally
            {
                // Lowers the shared count only if this export raised it and it is still positive,
                // matching the balance kept in PopulateGrid.
                if (isCounted && DBCounter.DbHandleCount > 0)
                {
                    DBCounter.DbHandleCount--;
                }
                DebugHelper.LogInfo("Finished Load", "LANDETRO.WebMonitor.GUI");
            }
        }
    }
}
