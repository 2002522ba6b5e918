/*
 * Shows a paged, sortable grid of per-site history for one day, with the title and starting sort
 * picked by the numeric "ID" request parameter (1, 2 or 3). Every event handler ends in
 * PopulateGrid. PopulateGrid picks a snapshot database path or the day's database path, runs the
 * data handler's population on a worker thread while keeping the response alive, then binds the
 * resulting DataSet. Session carries the sort order, snapshot path, date and handler between
 * postbacks. The shared DBCounter handle count and lock time are read and updated around snapshot
 * creation and grid population.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Threading;
using Telerik.Web.UI;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Shows Top Sites page
    /// </summary>
    public partial class URLHistory : ParentPage
    {
        #region Page Load 
        
        /// <summary>
        /// Page_Load event handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">arguments</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                int pageID = 0;
                pageID = GetPageID();

                // Written on every request, postback or not, so the session always holds the ID of
                // the latest request to this page.
                Session["SiteHistoryPageID"] = pageID;

                if (!IsPostBack)
                {
                    // First load always shows today, so the snapshot requested below is always for
                    // the current day.
                    dtDate.SelectedDate = DateTime.Today;
                    DebugHelper.LogInfo("SelectedDate = " + DateTime.Today.ToLongDateString(), "LANDETRO.WebMonitor.GUI");
                    // Swaps the refresh image on hover in the browser; both attributes are added
                    // only on first load and then kept in view state.
                    btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                    btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");

                    btnRefresh.ToolTip = "Refresh";

                    GridColumn column = RadGrid.Columns.FindByUniqueName("SurfTime"); ;
                    
                    switch (pageID)
                    {
                        case 1:
                            lblTitle.Text = "Sites Top Bandwidth Consumption";
                            Session["GridSortOn"] = URLHistorySort.SortOn.SiteBytesInDesc;
                            break;
                        case 2:
                            lblTitle.Text = "Top Time Consumption";
                            Session["GridSortOn"] = URLHistorySort.SortOn.SiteSurfTimeDesc;
                            break;
                        case 3:
                            lblTitle.Text = "Top Hits Count";
                            Session["GridSortOn"] = URLHistorySort.SortOn.NumHitsDesc;
                            break;
                        default:
                            break;
                    }

                    // The label must start with the 18-character prefix "Snapshot taken at ",
                    // because CreateDBSnapshot strips exactly 18 characters to recover the
                    // previous time; it has to be set before that call.
                    lblSnapshot.Text = "Snapshot taken at " + DateTime.Now.ToLongTimeString();
                    string sSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                    // A first load always starts at page 1.
                    PopulateGrid(pageID, dtDate.SelectedDate.Value ,(URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, 1);
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged; the page renders with whatever controls were set
                // before the exception.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Show / Hide Error

        /// <summary>
        /// Shows a div(Label) with an error message
        /// </summary>
        /// <param name="p_sErrorMessage">Data to show on the pnl</param>
        private void ShowError(String p_sErrorMessage)
        {
            // Paired with HideControls in PopulateGrid, so an error replaces the grid rather than
            // showing beside it.
            lblError.Text = p_sErrorMessage.Trim();
            pnlError.Visible = true;
        }

        /// <summary>
        /// Hides the div(Label) with the error message
        /// </summary>
        private void HideError()
        {
            // Called at the start of every PopulateGrid, so an error label kept in view state from
            // an earlier postback does not linger over fresh data.
            lblError.Text = String.Empty;
            pnlError.Visible = false;
        }
        #endregion

        #region GetPageID
        /// <summary>
        /// Gets the PageID from the query strings
        /// </summary>
        private int GetPageID()
        {
            // Returns 0 whenever "ID" is missing or not an integer.
            int pageID = 0;
            try
            {
                string sPageID = "";

                try
                {
                    // Request.Params searches query string, form, cookies and server variables. A
                    // missing key gives null, and ToString on null throws, which the catch turns
                    // into "0".
                    sPageID = Request.Params["ID"].ToString();
                }
                catch
                {
                    sPageID = "0";
                }
                // TryParse leaves 0 on failure (for example "abc" or "2.5"), so its return value
                // is not needed.
                Int32.TryParse(sPageID, out pageID);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return pageID;
        }
        #endregion
        
        #region Populate Grid
        
        /// <summary>
        /// Loads page p_iPageNumber of data for p_Date, sorted by p_SortField, and binds it to
        /// RadGrid. A non-empty p_SnapshotDBPath is used as is; otherwise the day's database from
        /// DBHelper.GetDBPath is used. The chosen path goes into session so later sorting and
        /// paging read the same file.
        /// </summary>
        private void PopulateGrid(int p_iPageID, DateTime p_Date, URLHistorySort.SortOn p_SortField, string p_SnapshotDBPath, int p_iPageNumber)
        {
            // Records whether this call incremented DBCounter.DbHandleCount, so the finally block
            // only gives back a count this call took.
            bool isCounted = false;
            try
            {
                ShowControls();
                HideError();
                lblCurrentPage.Text = p_iPageNumber.ToString();

                DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");
                // Columns are hidden by position, so these indexes must match the column order in
                // the grid markup. Page 2 also hides the chart checkbox.
                switch (p_iPageID)
                {
                    case 1:
                        RadGrid.Columns[2].Visible = false;                        
                        break;
                    case 2:
                        RadGrid.Columns[3].Visible = false;
                        RadGrid.Columns[4].Visible = false;
                        RadGrid.Columns[7].Visible = false;
                        chkShowCharts.Visible = false;

                        break;
                    case 3:
                        RadGrid.Columns[2].Visible = false;
                        RadGrid.Columns[3].Visible = false;
                        RadGrid.Columns[7].Visible = false;                       
                        break;
                    default:
                        break;
                }
                string url = string.Empty;
                // With no snapshot path, the snapshot label set visible by ShowControls is hidden
                // again. The session path is cleared so paging falls back to the day's database.
                if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
                {
                    url = DBHelper.GetDBPath(Request, p_Date);
                    lblSnapshot.Visible = false;
                    Session["SnapshotDBPath"] = string.Empty;
                }
                else
                {
                    lblSnapshot.Visible = true;
                    url = p_SnapshotDBPath;
                    Session["SnapshotDBPath"] = p_SnapshotDBPath;
                }
                DebugHelper.LogInfo("DB being used: " + url, "LANDETRO.WebMonitor.GUI");                                
                Session["URLHistorySelectedDate"] = p_Date;
                // File.Exists is false for a null or empty path as well, so a failed path lookup
                // ends in the error branch.
                if (System.IO.File.Exists(url))
                {
                    LANDETRO.WebMonitor.DataHandler.URLHistory handler = null;

                    // TotalPages is read right after construction, before the population thread
                    // starts, and feeds both the label and the paging buttons' bounds.
                    handler = new LANDETRO.WebMonitor.DataHandler.URLHistory(url, p_SortField, p_iPageNumber, chkShowCharts.Checked,false,DBHelper.GetConfigurationDBPath(Request));                    
                    lblTotalPages.Text = handler.TotalPages.ToString();
                    // The paging buttons read and change this instance's PageNumber and TotalPages
                    // on later postbacks.
                    Session["DataHandler.URLHistory"] = handler;
                    
                    // Sends the output buffered so far before the long population begins.
                    Response.Flush();
                    // DbHandleCount is a shared counter of requests currently reading a database;
                    // CreateDBSnapshot passes it to DBHelper.GetSnapshotDBPath.
                    DBCounter.DbHandleCount++;
                    isCounted = true;
                    DebugHelper.LogInfo("Number of users using snapshot: " + DBCounter.DbHandleCount, "LANDETRO.WebMonitor.GUI");

                    Thread op = null;
                    // The population method depends on the database format that IsNewDBFormat
                    // reports for this file.
                    if (handler.IsNewDBFormat(url))
                    {
                        op = new Thread(handler.PopulateURLHistoryWithFileTypes); 
                    }
                    else
                    {
                        op = new Thread(handler.PopulateURLHistory); 
                    }
                    // The request thread polls the worker rather than joining it, so it can write
                    // to the response while it waits.
                    op.Start();
                    int loop = 0;
                    while (op.IsAlive)
                    {
                        // The loop counts 500 ms sleeps. The hidden span is written when loop
                        // reaches 6, and the counter then wraps from 7 to 0. So the first write
                        // comes after 6 sleeps (about 3 s) and the next ones every 7 sleeps (about
                        // 3.5 s), keeping output flowing during a long load.
                        if (loop == 6)
                        {
                            Response.Write("<span style=\"display: none;\"></span>");
                            Response.Flush();
                        }
                        loop++;

                        if (loop == 7)
                        {
                            loop = 0;
                        }

                        Thread.Sleep(500);
                    }

                    // Read only after the worker has ended, so the data set is complete when
                    // bound.
                    DataSet grdDataSource = handler.URLHistoryDataSet;

                    Session["InlineChart"] = handler.ChartValuesList;                    

                    // Chart column visibility is set from the checkbox on every bind, not only
                    // when it changes.
                    if (chkShowCharts.Checked)
                    {
                        GridColumn column = RadGrid.Columns.FindByUniqueName("Chart"); ;
                        column.Visible = true;
                    }
                    else
                    {
                        GridColumn column = RadGrid.Columns.FindByUniqueName("Chart"); ;
                        column.Visible = false;
                    }

                    RadGrid.DataSource = grdDataSource;
                    RadGrid.DataBind();
                    // One page or none hides the paging panel; ShowControls shows it again at the
                    // start of the next call.
                    if (handler.TotalPages <= 1)
                    {
                        pnlPaging.Visible = false;
                    }
                }

                else
                {
                    DebugHelper.LogInfo("Database not found!", "LANDETRO.WebMonitor.GUI");
                    // A missing file hides the grid, paging and chart checkbox and shows a message
                    // naming the date instead.
                    HideControls();
                    ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            finally 
            {
                // Decrements only if this call incremented the counter and the count is still
                // positive. CreateDBSnapshot may reset the count to 0 while this request is
                // reading, and the second check keeps the count from going below zero.
                if (isCounted && DBCounter.DbHandleCount > 0)
                {
                    DBCounter.DbHandleCount--;   
                }
            }
        }
        #endregion
        
        #region chkShowCharts_CheckedChanged
        /// <summary>
        /// Shows the progress bar first. Turning charts on reloads through GoClick so the handler
        /// is rebuilt with charts; turning them off only hides the column without reloading.
        /// </summary>
        protected void chkShowCharts_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                ForcePageFlush();
                if (chkShowCharts.Checked == true)
                {
                    GridColumn column = RadGrid.Columns.FindByUniqueNameSafe("Chart"); ;
                    column.Visible = true;
                    GoClick();
                }
                else
                {
                    GridColumn column = RadGrid.Columns.FindByUniqueNameSafe("Chart"); ;
                    column.Visible = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion        

        #region ForcePageFlush
        /// <summary>
        /// Setting Buffer and then flushing sends this script to the browser at once. The script
        /// reaches up two parent frames to make the progress bar element in the banner frame
        /// visible.
        /// </summary>
        private void ForcePageFlush()
        {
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

        #region GoButton Click
        protected void btnGo_Click(object sender, EventArgs e)
        {
            GoClick();
        }

        /// <summary>
        /// Only today gets a fresh snapshot; other dates pass null, so PopulateGrid reads that
        /// day's database. The reload starts at page 1 with the sort kept in session.
        /// </summary>
        private void GoClick()
        {
            try
            {
                string sSnapshotDBPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    sSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                int pageID = GetPageID();

                PopulateGrid(pageID, dtDate.SelectedDate.Value ,(URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, 1);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Previous Click

        /// <summary>
        /// Event raised when the Previous Button is clicked
        /// .
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        protected void btnPrevious_Click(object sender, EventArgs e)
        {
            try
            {
                // The date moves first, so stepping from yesterday back to today still takes a
                // snapshot.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(-1);

                string sSnapshotDBPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    sSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                int pageID = GetPageID();                

                PopulateGrid(pageID, dtDate.SelectedDate.Value ,(URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, 1);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Next OnClick

        ///<summary>
        /// Event raised when the Next Button is clicked
        /// .
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        protected void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // The date moves first, so stepping forward onto today takes a snapshot.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(1);

                string sSnapshotDBPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    sSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                int pageID = GetPageID();
                                
                PopulateGrid(pageID, dtDate.SelectedDate.Value ,(URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, 1);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion           

        #region Grid Sort Command

        /// <summary>
        /// Event handler for column sorting
        /// </summary>
        /// <param name="source">Event Source</param>
        /// <param name="e">Event Sort Commands</param>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {                
                GridTableView item = e.Item.OwnerTableView;
                int pageID = GetPageID();

                // The lowercased command argument picks the sort field. Ascending gives the
                // ascending value, and any other order gives the descending one. An unknown
                // argument keeps the previous sort.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "name":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                        {
                            Session["GridSortOn"] = URLHistorySort.SortOn.Name;
                        }
                        else
                            Session["GridSortOn"] = URLHistorySort.SortOn.NameDesc;
                        break;
                    case "sitesurftime":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                            Session["GridSortOn"] = URLHistorySort.SortOn.SiteSurfTime;
                        else
                            Session["GridSortOn"] = URLHistorySort.SortOn.SiteSurfTimeDesc;
                        break;
                    case "sitebytesin":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                            Session["GridSortOn"] = URLHistorySort.SortOn.SiteBytesIn;
                        else
                            Session["GridSortOn"] = URLHistorySort.SortOn.SiteBytesInDesc;
                        break;
                    case "hits":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                            Session["GridSortOn"] = URLHistorySort.SortOn.NumHits;
                        else
                            Session["GridSortOn"] = URLHistorySort.SortOn.NumHitsDesc;
                        break;
                    case "sitecategory":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                            Session["GridSortOn"] = URLHistorySort.SortOn.SiteCategory;
                        else
                            Session["GridSortOn"] = URLHistorySort.SortOn.SiteCategoryDesc;
                        break;

                    default:
                        break;
                }

                string sSnapshotDBPath = null;
                // Sorting reuses the snapshot already in session instead of taking a new one, so
                // the new order applies to the same data shown before; the grid returns to page 1.
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    sSnapshotDBPath = Session["SnapshotDBPath"] as string;
                }

                PopulateGrid(pageID, dtDate.SelectedDate.Value ,(URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, 1);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion                 
        
        #region Refresh

        /// <summary>
        /// Event raised when the Refresh icon is clicked
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event arguments</param>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                string sSnapshotDBPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    // Passes isRefresh true, unlike Go and the date buttons, so
                    // DBHelper.GetSnapshotDBPath is told a refresh was asked for.
                    sSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, true);
                }

                int pageID = GetPageID();                

                PopulateGrid(pageID, dtDate.SelectedDate.Value ,(URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, 1);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion        

        #region CreateDBSnapshot
        /// <summary>
        /// Returns the snapshot database path from DBHelper.GetSnapshotDBPath and updates the
        /// snapshot label and the shared lock time. If anything throws, it returns null, and
        /// PopulateGrid falls back to the day's database.
        /// </summary>
        private string CreateDBSnapshot(DateTime p_Date, bool isRefresh)
        {
            string url = null;
            DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

            try
            {
                // The label must hold at least 18 characters, or Remove throws and the method
                // returns null. Example: "Snapshot taken at 10:15:00 AM" yields "10:15:00 AM".
                string strOutputTime = lblSnapshot.Text.Remove(0, 18);
                bool isForce = false;
                // strOutputTime is passed both by value and as out. The by-value argument is
                // copied when arguments are evaluated, so the callee gets the previous time and
                // writes the new one back through out.
                url = DBHelper.GetSnapshotDBPath(Request, p_Date,out strOutputTime, DBCounter.DbHandleCount, strOutputTime, isRefresh, DBCounter.SnapshotLockTime, out isForce);                
                // The lock time is stamped after every successful call, forced or not.
                DBCounter.SnapshotLockTime = DateTime.Now;

                if (isForce)
                {
                    // A forced snapshot resets the count to zero; PopulateGrid's finally guard
                    // then skips decrements that would go negative.
                    DBCounter.DbHandleCount = 0;
                }

                lblSnapshot.Text = string.Format("Snapshot taken at {0}", strOutputTime);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return url;
        }
        #endregion      
  
        #region btnFirst_DC_Click
        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            try
            {
              // Setting PageNumber on the session handler is followed by PopulateGrid building and
              // storing a new handler at page 1, using the session snapshot path (empty means the
              // day's database).
              DataHandler.URLHistory handler = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;
              handler.PageNumber = 1;

              string sSnapshotDBPath = Session["SnapshotDBPath"] as string;
              int pageID = GetPageID();

              PopulateGrid(pageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, 1);                
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region btnPrevious_DC_Click
        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            try
            {
                DataHandler.URLHistory handler = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;

                // On page 1 the number stays 1, so Previous reloads the first page.
                if (handler.PageNumber > 1)
                {
                    handler.PageNumber--;
                }

                string sSnapshotDBPath = Session["SnapshotDBPath"] as string;
                int pageID = GetPageID();

                PopulateGrid(pageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, handler.PageNumber);
             }
                
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region btnNext_DC_Click
        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            try
            {
                DataHandler.URLHistory handler = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;

                // The bound comes from the handler stored by the last PopulateGrid, so Next stops
                // at the last page known then.
                if (handler.PageNumber < handler.TotalPages)
                {
                    handler.PageNumber++;
                }

                string sSnapshotDBPath = Session["SnapshotDBPath"] as string;
                int pageID = GetPageID();
                
                PopulateGrid(pageID,dtDate.SelectedDate.Value ,(URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, handler.PageNumber);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region btnLast_DC_Click
        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            try
            {
                string sSnapshotDBPath = Session["SnapshotDBPath"] as string;

                DataHandler.URLHistory handler = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;
                handler.PageNumber = handler.TotalPages;
                int pageID = GetPageID();
                
                // Jumps to the last page known to the stored handler.
                PopulateGrid(pageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, handler.TotalPages);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region btnGo_DC_Click
        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            try
            {
                int pageNumber = 0;
                // Text that is not a number parses to 0 and then becomes page 1 below.
                Int32.TryParse(txtCurrentPage.Text.Trim(), out pageNumber);

                DataHandler.URLHistory handler = Session["DataHandler.URLHistory"] as DataHandler.URLHistory;

                // Clamps the page into 1..TotalPages, upper bound first. With TotalPages 5, "9"
                // gives 5 and "-2" gives 1. With TotalPages 0, "3" becomes 0 and then 1.
                if (pageNumber > handler.TotalPages)
                {
                    pageNumber = handler.TotalPages;
                }

                if (pageNumber <= 0)
                {
                    pageNumber = 1;
                }

                string sSnapshotDBPath = Session["SnapshotDBPath"] as string;

                handler.PageNumber = pageNumber;
                int pageID = GetPageID();
                
                PopulateGrid(pageID, dtDate.SelectedDate.Value, (URLHistorySort.SortOn)Session["GridSortOn"], sSnapshotDBPath, pageNumber);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion
     
        #region ShowControls
        private void ShowControls()
        {
            // Undoes HideControls. PopulateGrid calls this first and then hides pieces that do not
            // apply, such as the snapshot label or paging.
            RadGrid.Visible = true;
            chkShowCharts.Enabled = true;
            pnlPaging.Visible = true;
            lblSnapshot.Visible = true;
        }
        #endregion

        #region HideControls
        private void HideControls()
        {
            RadGrid.Visible = false;
            chkShowCharts.Enabled = false;
            pnlPaging.Visible = false;
            lblSnapshot.Visible = false;
        }
        #endregion   
    }
}
