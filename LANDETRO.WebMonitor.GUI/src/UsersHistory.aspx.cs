/*
 * Shows one day of per-user history in a Telerik grid, in one of three modes chosen by the ID
 * request value: 1 sorts by surf time, 2 by bytes in and 3 by hits, each descending at first.
 * Every handler ends in PopulateGrid. It picks either a snapshot database path (only when the
 * shown date is today) or the dated database. It then runs the DataHandler UsersHistory load on a
 * worker thread, polls until that finishes, and binds the resulting DataSet. The sort choice,
 * snapshot path, selected date and loaded UsersHistory are kept in Session, so later sorting,
 * paging and date moves reuse them. CreateDBSnapshot and PopulateGrid share the DBCounter handle
 * count and snapshot lock time.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Drawing;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
public class UsersHistory : ParentPage
{
    protected global::System.Web.UI.HtmlControls.HtmlForm form1;
    protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
    protected global::System.Web.UI.WebControls.Image imgTitle;
    protected global::System.Web.UI.WebControls.Label lblTitle;
    protected global::System.Web.UI.WebControls.Label lblSnapshot;
    protected global::System.Web.UI.WebControls.ImageButton btnRefresh;
    protected global::System.Web.UI.WebControls.Panel pnlError;
    protected global::System.Web.UI.WebControls.Label lblError;
    protected global::System.Web.UI.WebControls.CheckBox chkShowCharts;
    protected global::System.Web.UI.WebControls.Label lblViewDataFor;
    protected global::Telerik.Web.UI.RadDatePicker dtDate;
    protected global::System.Web.UI.WebControls.Button btnGo;
    protected global::System.Web.UI.WebControls.Button btnPrevious;
    protected global::System.Web.UI.WebControls.Button btnNext;
    protected global::Telerik.Web.UI.RadGrid RadGrid;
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
    protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;

	/// <summary>
	/// On every request this stores the ID-derived page number in Session. Only on the first GET
	/// does it set today's date, choose the title, sort and SurfTime column visibility by page ID,
	/// take a snapshot of today's data and load page 1.
	/// </summary>
	protected void Page_Load( object sender, EventArgs e )
	{
        try
        {
            int pageID = 0;
            pageID = GetPageID();
            Session["UserHistoryPageID"] = pageID;

            if (!IsPostBack)
            {
                dtDate.SelectedDate = DateTime.Today;
                DebugHelper.LogInfo("SelectedDate = " + DateTime.Today.ToLongDateString(), "LANDETRO.WebMonitor.GUI");
                btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");
                btnRefresh.ToolTip = "Refresh";

                GridColumn surfTimeColumn = RadGrid.Columns.FindByUniqueName("SurfTime");
                string snapshotDbPath;

                // An ID of 0 or any value outside 1 to 3 matches no case, so the title keeps its
                // markup text and GridSortOn keeps whatever the session held. If GridSortOn was
                // never set, unboxing null in the PopulateGrid call throws, and the catch below
                // only logs it.
                switch (pageID)
                {
                    case 1:
                        lblTitle.Text = "Top Surfers";
                        Session["GridSortOn"] = UsersHistorySort.SortOn.SurfTimeDesc;
                        surfTimeColumn.Visible = true;
                        break;
                    case 2:
                        lblTitle.Text = "Top Bandwidth Consumption by Users";
                        Session["GridSortOn"] = UsersHistorySort.SortOn.BytesInDesc;
                        surfTimeColumn.Visible = false;
                        break;
                    case 3:
                        lblTitle.Text = "Top Hits Count";
                        Session["GridSortOn"] = UsersHistorySort.SortOn.HitsDesc;
                        surfTimeColumn.Visible = false;
                        break;
                }

                // The label is written before CreateDBSnapshot because that method reads the time
                // back after stripping the 18-character "Snapshot taken at " prefix, then rewrites
                // the label with the time it gets.
                lblSnapshot.Text = "Snapshot taken at " + DateTime.Now.ToLongTimeString();
                snapshotDbPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, 1);
            }
        }
        catch(Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
	}

    private void ShowError(string p_sErrorMessage)
    {
        lblError.Text = p_sErrorMessage.Trim();
        pnlError.Visible = true;
    }

    private void HideError()
    {
        lblError.Text = string.Empty;
        pnlError.Visible = false;
    }

    /// <summary>
    /// Reads the ID request parameter as an int. A missing parameter makes ToString throw, which is
    /// turned into "0", and text that does not parse also yields 0 through TryParse; for example,
    /// ID=abc gives 0 and ID=2 gives 2.
    /// </summary>
    private int GetPageID()
    {
        int pageID = 0;
        string sPageID = "";
        try
        {
            try
            {
                sPageID = Request.Params["ID"].ToString();
            }
            catch (Exception)
            {
                sPageID = "0";
            }

            Int32.TryParse(sPageID, out pageID);          
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
        return pageID;
    }

    /// <summary>
    /// Loads one page of data and binds it: hides mode-specific columns, chooses the database file,
    /// builds a DataHandler UsersHistory for it, saves that object in Session for the paging
    /// handlers, runs its PopulateUserHistory on a worker thread and binds the resulting DataSet. A
    /// missing file hides the grid controls and shows an error instead. Exceptions are logged and
    /// not rethrown.
    /// </summary>
    private void PopulateGrid( int p_iPageID, DateTime p_Date, UsersHistorySort.SortOn p_SortField, string p_SnapshotDBPath, int p_iPageNumber)
    {
        bool isCounted = false;
        try
        {
            ShowControls();
            HideError();

            lblCurrentPage.Text = p_iPageNumber.ToString();
 
            /* Get Table to Populate */
            DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

            // Columns are hidden here by index, on top of the SurfTime visibility that Page_Load
            // sets by unique name; no branch makes these indexed columns visible again.
            switch (p_iPageID)
            {
                case 1:
                    {
                        RadGrid.Columns[3].Visible = false;
                        RadGrid.Columns[4].Visible = false;
                        chkShowCharts.Visible = false;
                        break;
                    }
                case 2:
                    {
                        RadGrid.Columns[2].Visible = false;
                        break;
                    }
                case 3:
                    {
                        RadGrid.Columns[2].Visible = false;
                        RadGrid.Columns[3].Visible = false;
                        break;
                    }
            }

            String strDBPath = string.Empty;

            // A null or empty snapshot path means the dated database from DBHelper.GetDBPath is
            // read and the snapshot label is hidden. The empty string saved in Session then sends
            // later paging calls down this branch too.
            if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
            {
                strDBPath = DBHelper.GetDBPath(Request, p_Date);
                lblSnapshot.Visible = false;
                Session["SnapshotDBPath"] = string.Empty;
            }
            else
            {
                lblSnapshot.Visible = true;
                strDBPath = p_SnapshotDBPath;
                Session["SnapshotDBPath"] = p_SnapshotDBPath;
            }

            DebugHelper.LogInfo("DB being used: " + strDBPath, "LANDETRO.WebMonitor.GUI");
            Session["UsersHistorySelectedDate"] = p_Date;

            if (File.Exists(strDBPath))
            {
                // The page number and chart flag go into the constructor, so each call builds a
                // new loader. The instance saved in Session replaces the one the paging handlers
                // changed before calling here.
                LANDETRO.WebMonitor.DataHandler.UsersHistory usersHistory = new LANDETRO.WebMonitor.DataHandler.UsersHistory(strDBPath, p_SortField, p_iPageNumber, chkShowCharts.Checked, DBHelper.GetConfigurationDBPath(Request));
                lblTotalPages.Text = usersHistory.TotalPages.ToString();
                Session["DataHandler.UsersHistory"] = usersHistory;

                // The handle count rises only after the loader is built and falls in the finally
                // block. isCounted stops a failure before this point from decrementing, and the >
                // 0 check covers CreateDBSnapshot having reset the count to 0 in the meantime.
                DBCounter.DbHandleCount++;
                isCounted = true;
                DebugHelper.LogInfo("Number of users using snapshot: " + DBCounter.DbHandleCount, "LANDETRO.WebMonitor.GUI");

                Thread objThread = new Thread(new ThreadStart(usersHistory.PopulateUserHistory));
                objThread.Start();

                // Polls the worker every 500 ms. iLoader runs from 0 to 12, and when it reads 12 a
                // hidden span is written and flushed. The first flush therefore comes after 12
                // sleeps (6 s) and later ones every 13 sleeps (6.5 s), until the thread finishes.
                int iLoader = 0;
                while (objThread.IsAlive)
                {
                    if (iLoader == 12)
                    {
                        Response.Write("<span style=\"display: none;\"></span>");
                        Response.Flush();

                    }
                    iLoader++;
                    if (iLoader == 13)
                    {
                        iLoader = 0;
                    }

                    System.Threading.Thread.Sleep(500); //make the thread don't mess up the server too much
                }

                // Read only after the worker thread has ended, so the DataSet and chart values are
                // complete.
                DataSet populatedDS = usersHistory.UserHistoryDataSet;

                // Saved in Session under InlineChart; nothing in this class reads it back.
                Session["InlineChart"] = usersHistory.ChartValuesList;
                if (chkShowCharts.Checked)
                {
                    RadGrid.Columns.FindByUniqueName("Chart").Visible = true;
                }
                else
                {
                    RadGrid.Columns.FindByUniqueName("Chart").Visible = false;
                }

                RadGrid.DataSource = populatedDS;
                RadGrid.DataBind();

                // ShowControls made the paging panel visible at the start, so it is hidden again
                // here when there is at most one page.
                if (usersHistory.TotalPages <= 1)
                {
                    pnlPaging.Visible = false;
                }
            }
            else
            {
                DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");

                HideControls();
                ShowError("Data for " + p_Date.ToShortDateString()  + " was unable to be retrieved.");
            }

            DebugHelper.LogInfo("Finished at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");
           
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
        finally
        {
            if (isCounted && DBCounter.DbHandleCount > 0)
                DBCounter.DbHandleCount--;
        }
    }

    /// <summary>
    /// Checking the box reloads through GoClick because the loader receives the chart flag only
    /// when it is constructed. Unchecking just hides the Chart column and keeps the bound data.
    /// </summary>
    protected void chkShowCharts_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            ForcePageFlush();

            if (chkShowCharts.Checked)
            {
                RadGrid.Columns.FindByUniqueName("Chart").Visible = true;
                GoClick();
            }
            else
            {
                RadGrid.Columns.FindByUniqueName("Chart").Visible = false;
            }
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }

    /// <summary>
    /// Writes and flushes a script block, padded with space-only lines, that clears the display
    /// style of G_ProgressBar1 in parent.parent.bannerframe. This makes that element show before
    /// the reload begins.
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

    protected void RadGrid_ItemCreated(object sender, Telerik.Web.UI.GridItemEventArgs e)
    {
    }


    protected void btnGo_Click(object sender, EventArgs e)
    {
        GoClick();
    }

    /// <summary>
    /// Reloads page 1 for the picked date. A new snapshot is requested (not as a refresh) only when
    /// that date is today; otherwise the path stays null and PopulateGrid reads the dated database.
    /// </summary>
    private void GoClick()
    {
        try
        {
            string snapshotDbPath = null;

            if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
            {
                snapshotDbPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
            }

            int pageID = GetPageID();
            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, 1);
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }


    /// <summary>
    /// Moves the picker back one day and reloads page 1. A snapshot is made only if the new date is
    /// today, for example when stepping back from tomorrow.
    /// </summary>
    protected void btnPrevious_Click(object sender, EventArgs e)
    {
        try
        {
            dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(-1);
            string snapshotDbPath = null;

            if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
            {
                snapshotDbPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
            }

            int pageID = GetPageID();
            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, 1);
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }


    /// <summary>
    /// Same as btnPrevious_Click, but moves one day forward.
    /// </summary>
    protected void btnNext_Click(object sender, EventArgs e)
    {
        try
        {
            dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(1);
            string snapshotDbPath = null;

            if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
            {
                snapshotDbPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
            }

            int pageID = GetPageID();
            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, 1);
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }


    /// <summary>
    /// The grid's Ascending is mapped to the column's Asc sort and Descending to its Desc sort.
    /// </summary>
    protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
    {
        try
        {
			_ = e.Item.OwnerTableView;
            int pageID = GetPageID();
            // The column's command argument is lowercased before matching. A column matching none
            // of these four names leaves GridSortOn as it was, and the grid still reloads.
            string uniqueName = e.CommandArgument.ToString().ToLower();
            switch (uniqueName)
            {
                case "name":
                    if (e.NewSortOrder == GridSortOrder.Ascending)
                        Session["GridSortOn"] = UsersHistorySort.SortOn.Name;
                    else
                        Session["GridSortOn"] = UsersHistorySort.SortOn.NameDesc;
                    break;

                case "surftime":
                    if (e.NewSortOrder == GridSortOrder.Ascending)
                        Session["GridSortOn"] = UsersHistorySort.SortOn.SurfTimeAsc;
                    else
                        Session["GridSortOn"] = UsersHistorySort.SortOn.SurfTimeDesc;
                    break;

                case "userbytesin":
                    if (e.NewSortOrder == GridSortOrder.Ascending)
                        Session["GridSortOn"] = UsersHistorySort.SortOn.BytesInAsc;
                    else
                        Session["GridSortOn"] = UsersHistorySort.SortOn.BytesInDesc;
                    break;

                case "hits":
                    if (e.NewSortOrder == GridSortOrder.Ascending)
                        Session["GridSortOn"] = UsersHistorySort.SortOn.HitsAsc;
                    else
                        Session["GridSortOn"] = UsersHistorySort.SortOn.HitsDesc;
                    break;
            }

            // Sorting reuses the session's snapshot path for today instead of taking a new
            // snapshot; for other dates it reads the dated database.
            string snapshotDbPath = null;

            if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
            {
                snapshotDbPath = Session["SnapshotDBPath"] as string;
            }

            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, 1);
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }



    /// <summary>
    /// Works like GoClick but passes isRefresh = true to CreateDBSnapshot, which hands it on to
    /// DBHelper.GetSnapshotDBPath.
    /// </summary>
    protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
    {

        try
        {
            string snapshotDbPath = null;

            if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
            {
                snapshotDbPath = CreateDBSnapshot(dtDate.SelectedDate.Value, true);
            }

            int pageID = GetPageID();
            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, 1);
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }


    /// <summary>
    /// Asks DBHelper.GetSnapshotDBPath for a snapshot file, passing the current handle count, the
    /// label's previous time, the refresh flag and the last lock time. It gets back the new time
    /// and whether to clear handles. It returns null if anything throws, which makes PopulateGrid
    /// fall back to the dated database.
    /// </summary>
    private string CreateDBSnapshot(DateTime p_Date, bool isRefresh)
    {
        string snapshotDbPath = null;

        DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

        try
        {
            // Strips the 18-character "Snapshot taken at " prefix, so "Snapshot taken at 10:15:00
            // AM" gives "10:15:00 AM". A shorter label makes Remove throw, and the method then
            // returns null.
            string strSnapShotTime = lblSnapshot.Text.Remove(0, 18);

            bool clearHandles;
            snapshotDbPath = DBHelper.GetSnapshotDBPath(Request, p_Date, out strSnapShotTime,
                    DBCounter.DbHandleCount, strSnapShotTime,
                    isRefresh, DBCounter.SnapshotLockTime, out clearHandles);

            // Updated on every call that gets this far, whatever GetSnapshotDBPath decided.
            DBCounter.SnapshotLockTime = DateTime.Now;

            // When told to clear handles, the shared counter restarts at 0, which is why
            // PopulateGrid checks for > 0 before decrementing.
            if (clearHandles)
            {
                DBCounter.DbHandleCount = 0;
            }


            lblSnapshot.Text = String.Format("Snapshot taken at {0}", strSnapShotTime);

        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }

        return snapshotDbPath;
    }

    protected void btnFirst_DC_Click(object sender, EventArgs e)
    {
        try
        {
            // The paging handlers read the loader saved by the last PopulateGrid call. A missing
            // session entry makes the property access throw, which is logged. They reload with the
            // session's snapshot path, so the same database is read as for the previous page.
            LANDETRO.WebMonitor.DataHandler.UsersHistory usersHistory = Session["DataHandler.UsersHistory"] as LANDETRO.WebMonitor.DataHandler.UsersHistory;

            usersHistory.PageNumber = 1;
            string snapshotDbPath = Session["SnapshotDBPath"] as string;
            int pageID = GetPageID();
            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, 1);   
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }

    protected void btnPrevious_DC_Click(object sender, EventArgs e)
    {
        try
        {
            LANDETRO.WebMonitor.DataHandler.UsersHistory usersHistory = Session["DataHandler.UsersHistory"] as LANDETRO.WebMonitor.DataHandler.UsersHistory;

            // Page 1 stays at 1 instead of going below it.
            if (usersHistory.PageNumber > 1)
            {
                usersHistory.PageNumber = usersHistory.PageNumber - 1;
            }

            string snapshotDbPath = Session["SnapshotDBPath"] as string;
            int pageID = GetPageID();

            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, usersHistory.PageNumber);   
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }

    protected void btnNext_DC_Click(object sender, EventArgs e)
    {
        try
        {
            LANDETRO.WebMonitor.DataHandler.UsersHistory usersHistory = Session["DataHandler.UsersHistory"] as LANDETRO.WebMonitor.DataHandler.UsersHistory;

            // Stops at TotalPages; for example, page 5 of 5 stays 5.
            if (usersHistory.PageNumber < usersHistory.TotalPages)
            {
                usersHistory.PageNumber = usersHistory.PageNumber + 1;
            }

            string snapshotDbPath = Session["SnapshotDBPath"] as string;
            int pageID = GetPageID();

            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, usersHistory.PageNumber);
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }

    protected void btnLast_DC_Click(object sender, EventArgs e)
    {
        try
        {
            string snapshotDbPath = Session["SnapshotDBPath"] as string;
            LANDETRO.WebMonitor.DataHandler.UsersHistory usersHistory = Session["DataHandler.UsersHistory"] as LANDETRO.WebMonitor.DataHandler.UsersHistory;

            usersHistory.PageNumber = usersHistory.TotalPages;
            int pageID = GetPageID();


            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, usersHistory.TotalPages);   
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }

    protected void btnGo_DC_Click(object sender, EventArgs e)
    {
        try
        {
            int strPageNum = 0;
            Int32.TryParse(txtCurrentPage.Text.Trim(), out strPageNum);   
            LANDETRO.WebMonitor.DataHandler.UsersHistory usersHistory = Session["DataHandler.UsersHistory"] as LANDETRO.WebMonitor.DataHandler.UsersHistory;

            // Clamps the typed page: "abc" parses to 0 and becomes 1, and 99 with 5 total pages
            // becomes 5. With 0 total pages, any positive entry first becomes 0 and then 1.
            if (strPageNum > usersHistory.TotalPages)
                strPageNum = usersHistory.TotalPages;
            if (strPageNum <= 0)
                strPageNum = 1;

            string snapshotDbPath = Session["SnapshotDBPath"] as string;
            usersHistory.PageNumber = strPageNum; 
            int pageID = GetPageID();

            PopulateGrid(pageID, dtDate.SelectedDate.Value, (UsersHistorySort.SortOn)Session["GridSortOn"], snapshotDbPath, strPageNum);
        }
        catch (Exception ex)
        {
            DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
        }
    }

    /// <summary>
    /// Undoes HideControls at the start of every load; PopulateGrid then sets the snapshot label
    /// and paging visibility for the actual result.
    /// </summary>
    private void ShowControls()
    {
        RadGrid.Visible = true;
        chkShowCharts.Enabled = true;
        pnlPaging.Visible = true;
        lblSnapshot.Visible = true;
    }

    private void HideControls()
    {
        RadGrid.Visible = false;
        chkShowCharts.Enabled = false;
        pnlPaging.Visible = false;
        lblSnapshot.Visible = false;
    }

    protected void btnExportCSV_Click(object sender, EventArgs e)
    {
    }
}
}
