/*
 * Shows one day's site access history. Page_Load and the date, refresh and sort handlers each work
 * out the site string, taken from the session when searching and from the Site parameter
 * otherwise, and pass it to PopulatePage. PopulatePage picks a database file, using a snapshot
 * when the date is today, and sums the stored usage and bandwidth blobs of the matching rows into
 * arrays kept in session. It then calls PopulateGrid to bind either the per-user grid or the
 * grouped grid. Sort choices and the snapshot path are kept in session between postbacks, and
 * CreateDBSnapshot passes the shared DBCounter values to the snapshot path lookup.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Threading;
using System.Security.Cryptography.X509Certificates;
using Telerik.Web.UI;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.DataHandler;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// ASP.NET creates a new page object for each request, so instance fields such as errorCount
    /// start fresh each time, while Session and DBCounter values carry over between requests.
    /// </summary>
    public class URLDetails : System.Web.UI.Page
    {
        /// <summary>
        /// Counts the SQLite failures that PopulatePage has retried within this request; once three
        /// retries have been made, a further SQLiteException makes it give up.
        /// </summary>
        private int errorCount = 0;

        /// <summary>
        /// ASP.NET fills these protected fields with the markup controls that share their IDs, so
        /// renaming a field needs the matching ID changed in the .aspx markup.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected System.Web.UI.WebControls.Image imgTitle;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;
        protected System.Web.UI.WebControls.Label lblSnapshot;
        protected System.Web.UI.WebControls.ImageButton btnRefresh;
        protected System.Web.UI.WebControls.Panel pnlError;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.CheckBox chkTrafficOverTimeChart;
        protected System.Web.UI.WebControls.CheckBox chkHitsOverTimeChart;
        protected System.Web.UI.WebControls.Label lblViewDataFor;
        protected Telerik.Web.UI.RadDatePicker dtDate;
        protected System.Web.UI.WebControls.Button btnGo;
        protected System.Web.UI.WebControls.Button btnPrevious;
        protected System.Web.UI.WebControls.Button btnNext;
        protected System.Web.UI.WebControls.Image imgChartDownloads;
        protected System.Web.UI.WebControls.Image imgChartHits;
        protected Telerik.Web.UI.RadGrid RadGrid;
        protected Telerik.Web.UI.RadGrid RadGridGrouped;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager;

        #region OnLoad
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // Setup runs only on the first load. Postbacks rebuild the page through the button
                // and sort handlers instead, and those handlers rely on the session keys set
                // below.
                if (!IsPostBack)
                {

                    // Need to send some data to User Interface immediately
                    // so that user won't have to wait until the whole Webpage is rendered
                    // before seeing anything.
                    Response.Buffer = true;
                    
                    // This is so that ProgressBar on Framework Page being shown from this page.
                    Response.Write("<script language='javascript'>");
                    // The space-only writes add padding around the single statement that unhides
                    // the progress bar in the parent frame; they carry no script.
                    Response.Write("                                                                                       ");
                    Response.Write("                                                                                       ");
                    Response.Write("parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = '';");
                    Response.Write("                                                                                       ");
                    Response.Write("                                                                                       ");
                    Response.Write("</script>");
                    // Flush sends the script to the browser now, before the slower database work
                    // below.
                    Response.Flush();

                    // These toggles run only in the browser: ticking a box shows or hides its
                    // chart div without a postback.
                    chkTrafficOverTimeChart.Attributes.Add("onclick", "ShowHideChart(this.checked, 'sitetrafficchart');");
                    chkHitsOverTimeChart.Attributes.Add("onclick", "ShowHideChart(this.checked, 'sitehitschart');");

                    Session["UserHistoryPageID"] = 1; // This is the PageID used in the database.

                    btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                    btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");
                    btnRefresh.ToolTip = "Refresh";

                    string sSite = "";
                    // Convert.ToBoolean gives false for a missing parameter, so a plain link falls
                    // back to the Site parameter; any value other than true or false throws and
                    // lands in the catch below.
                    bool searching = Convert.ToBoolean(Request.Params["Search"]);

                    // A missing Session["Sites"] or Site parameter throws here, and the page then
                    // renders without data.
                    if (searching) sSite = Session["Sites"].ToString();
                    else           sSite = Request.Params["Site"].ToString();

                    // Default sorts are stored for later postbacks, which unbox these values back
                    // into the enums, so the handlers depend on both keys being present.
                    Session["GridSortOn"] = URLDetailsSort.SortOn.Usage_ASC;
                    Session["SiteGridSortOn"] = URLHistorySort.SortOn.SiteName;
                    // An absent session date converts to DateTime.MinValue, which is not today, so
                    // that case goes to the dated database path.
                    DateTime dt = Convert.ToDateTime(Session["URLHistorySelectedDate"]);
                    Session["UsersHistorySelectedDate"] = dt;
                    
                    string dbPath = null;
                    // Today's data is read from a snapshot.
                    if (dt.Equals(DateTime.Today))
                    {
                        // CreateDBSnapshot later strips the 18-character prefix of this label text
                        // to recover the time, so the wording and length of the prefix must stay
                        // in step with it.
                        lblSnapshot.Text = "Snapshot taken at " + DateTime.Now.ToLongTimeString();

                        // A snapshot is taken only when the date equals DateTime.Today, time part
                        // included; any other date leaves dbPath null, so PopulatePage uses the
                        // dated database.
                        dbPath = CreateDBSnapshot(dt, false);
                    }

                    // The site sort is passed as the literal SiteName, which matches the value
                    // just stored in session.
                    PopulatePage(sSite, dbPath, dt, (URLDetailsSort.SortOn)Session["GridSortOn"], URLHistorySort.SortOn.SiteName);
                }
            }
            catch (Exception err)
            {
                DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Page Rendering
        /// <summary>
        /// Resets the page to its normal state before a load and queues a script that makes both
        /// chart divs match their checkboxes. The four branches cover every checked and unchecked
        /// pair, so each call adds exactly one script.
        /// </summary>
        private void SetControlStates()
        {
            try
            {
                RadGrid.Visible = true;
                chkHitsOverTimeChart.Enabled = true;
                chkTrafficOverTimeChart.Enabled = true;
                imgChartDownloads.Visible = true;
                imgChartHits.Visible = true;
                HideError();

                if (chkHitsOverTimeChart.Checked && !chkTrafficOverTimeChart.Checked)
                {
                    // ResponseScripts run in the browser after the AJAX response, so chart
                    // visibility follows the checkboxes after the partial update.
                    RadAjaxManager.ResponseScripts.Add("ShowHideChart(true, 'sitehitschart');ShowHideChart(false, 'sitetrafficchart');");
                }
                else if (!chkHitsOverTimeChart.Checked && chkTrafficOverTimeChart.Checked)
                {
                    RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'sitehitschart');ShowHideChart(true, 'sitetrafficchart');");
                }
                else if (chkHitsOverTimeChart.Checked && chkTrafficOverTimeChart.Checked)
                {
                    RadAjaxManager.ResponseScripts.Add("ShowHideChart(true, 'sitehitschart');ShowHideChart(true, 'sitetrafficchart');");
                }
                else if (!chkHitsOverTimeChart.Checked && !chkTrafficOverTimeChart.Checked)
                {
                    RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'sitehitschart');ShowHideChart(false, 'sitetrafficchart');");
                }
            }
            catch (Exception err)
            {
                DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Hides both grids and both charts and disables the two chart checkboxes; only the hits
        /// box is also unchecked, so the traffic box keeps its checked state for the next
        /// successful load.
        /// </summary>
        private void SetControlsForError()
        {
            try
            {
                //Disable the grid & charts when there is an error.
                RadGrid.Visible = false;
                RadGridGrouped.Visible = false;
                chkTrafficOverTimeChart.Enabled = false;
                chkHitsOverTimeChart.Enabled = false;
                chkHitsOverTimeChart.Checked = false;
                imgChartDownloads.Visible = false;
                imgChartHits.Visible = false;
            }
            catch (Exception err)
            {
                DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Loads one day's data for a single site or a pipe-separated group. It chooses the
        /// snapshot or the dated database, sums the site rows' binary arrays into session, sets the
        /// title and the date picker, then either shows a not-found error or hands off to
        /// PopulateGrid. SQLite errors are retried after a 200 ms pause, up to three times per
        /// request.
        /// </summary>
        private void PopulatePage(string p_sSite, string p_SnapshotDBPath, DateTime p_Date, URLDetailsSort.SortOn p_SortField, URLHistorySort.SortOn siteSortField)
        {
            SQLiteDataReader sqliteDataReader = null;
            SQLiteConnection sqliteConnection = null;
            SQLiteCommand executeCommand = null;
            bool bDataExist = false;
            try
            {
                // The normal state is restored first so that an earlier error display does not
                // carry over; the failure branches below hide the controls again.
                SetControlStates();

                string sDBPath = string.Empty;
                // A null or empty snapshot path means a past date or a snapshot that failed, so
                // the dated database is used and the stored snapshot path is cleared for the sort
                // handlers.
                if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
                {
                    sDBPath = DBHelper.GetDBPath(Request, p_Date);
                    lblSnapshot.Visible = false;
                    Session["SnapshotDBPath"] = string.Empty;
                }
                else
                {
                    lblSnapshot.Visible = true;

                    sDBPath = p_SnapshotDBPath;
                    // The path is kept in session so that sort postbacks reuse this same snapshot
                    // instead of taking a new one.
                    Session["SnapshotDBPath"] = p_SnapshotDBPath;
                }

                DebugHelper.LogInfo("DB being used: " + sDBPath, "LANDETRO.WebMonitor.GUI");

                // A missing file skips every query and shows the unable-to-retrieve error instead.
                if (File.Exists(sDBPath))
                {
                    // Totals across all matching rows: 288 values from dailyusage and 576 from
                    // dailybandwidth, each an unsigned 32-bit integer. Each row's blobs must
                    // therefore hold at least 1152 and 2304 bytes, or ReadUInt32 throws and the
                    // general catch logs it.
                    uint[] HitsPerHour = new uint[288];
                    uint[] DownloadsPerHour = new uint[2 * 288];

                    string sqlstring = "select dailyusage, dailybandwidth from sites where ";
                    string[] sSites = null;
                    // Example: "a.com|b.com" builds "... where name= @site0 or name= @site1" with
                    // one parameter per member, while a plain "a.com" builds "name=@site0 limit
                    // 1", so at most one row is summed.
                    if (!p_sSite.Contains("|"))
                    {
                        //if the selected site is not a (group) name, query for the exact site
                        sqlstring += "name=@site0 limit 1";
                    }
                    else
                    {
                        // if the selected site is a group name, query for group members
                        sSites = p_sSite.Split('|');
                        for (int i = 0; i < sSites.Length; i++)
                        {
                            sqlstring += "name= @site" + i;
                            if (i != sSites.Length - 1)
                            {
                                sqlstring += " or ";
                            }
                        }
                    }

                    // Version=3 selects the SQLite 3 file format; the finally block closes this
                    // connection on every path.
                    sqliteConnection = new SQLiteConnection("Data Source=" + sDBPath + ";Version=3");
                    sqliteConnection.Open();
                    executeCommand = new SQLiteCommand(sqlstring, sqliteConnection);
                    // The parameter names here must match those built into sqlstring above: @site0
                    // alone, or @site0 through @siteN-1 for a group.
                    if (sSites == null)
                    {
                        executeCommand.Parameters.AddWithValue("@site0", p_sSite);
                    }
                    else
                    {
                        for (int i = 0; i < sSites.Length; i++)
                        {
                            executeCommand.Parameters.AddWithValue("@site" + i, sSites[i]);
                        }
                    }
                    sqliteDataReader = executeCommand.ExecuteReader();

                    bDataExist = false;
                    // bDataExist turns true on the first row, so zero matching rows leads to the
                    // not-found message rather than an empty grid.
                    while (sqliteDataReader.Read())
                    {
                        bDataExist = true;
                        byte[] DailyUsageFromDB = (byte[])sqliteDataReader["dailyusage"];
                        byte[] DailyBandwidthFromDB = (byte[])sqliteDataReader["dailybandwidth"];

                        Stream strmDailyUsage = new MemoryStream(DailyUsageFromDB);
                        BinaryReader brDailyUsage = new BinaryReader(strmDailyUsage);
                        // The addition is element by element: for a group, slot i ends up as the
                        // sum of slot i over every member row.
                        for (int i = 0; i <= 287; i++)
                        {
                            HitsPerHour[i] += brDailyUsage.ReadUInt32();
                        }

                        Stream strmDailyBandwidth = new MemoryStream(DailyBandwidthFromDB);
                        BinaryReader brDailyBandwidth = new BinaryReader(strmDailyBandwidth);
                        for (int i = 0; i <= (575); i++)
                        {
                            DownloadsPerHour[i] += brDailyBandwidth.ReadUInt32();
                        }
                    }
                    sqliteDataReader.Close();
                    executeCommand.Dispose();

                    // The totals are stored under these session keys; the browser fetches the two
                    // image URLs below as separate requests.
                    Session["UsersHistoryDailyHits"] = HitsPerHour;
                    Session["UsersHistoryDailyDownloads"] = DownloadsPerHour;

                    imgChartHits.ImageUrl = "~/WebUsageChart.ashx";
                    imgChartDownloads.ImageUrl = "~/UserDownloadsChart.ashx";

                    bool searching = Convert.ToBoolean(Request.Params["Search"]);
                    // The titles are HTML-encoded because they come from the query string or from
                    // site names; a group title uses the Name query parameter because the pipe
                    // list is not meant for display.
                    if (searching) lblTitle.Text = "Search results for " + HttpUtility.HtmlEncode(Request.Params["SearchFor"]);
                    else
                    {
                        if (!p_sSite.Contains("|"))
                        {
                            lblTitle.Text = "Site Access History for: " + HttpUtility.HtmlEncode(p_sSite);
                        }
                        else
                        {
                            //If the title is from the Group page, the name should be in the url
                            lblTitle.Text = "Site Access History for: " + HttpUtility.HtmlEncode(Request.QueryString["Name"]);
                        }
                    }
                    // Keeps the picker in step with the date actually loaded, and the Previous and
                    // Next buttons step from that date.
                    dtDate.SelectedDate = p_Date;

                    if (!bDataExist)
                    {
                        this.SetControlsForError();
                        if (!p_sSite.Contains("|"))
                        {
                            //If the title is from the SiteOrGroup Access History page
                            ShowError("Site " + HttpUtility.HtmlEncode(p_sSite) + " is not found on " + p_Date.ToShortDateString() + ".");
                        }
                        else
                        {
                            //If the title is from the Group page, the name should
                            //be in the url
                            ShowError("Site " + HttpUtility.HtmlEncode(Request.QueryString["Name"]) + " is not found on " + p_Date.ToShortDateString() + ".");
                        }
                    }
                    else
                    {
                        // The grid is bound only when at least one row exists, and it gets the
                        // same database path, so the grid and the charts show the same snapshot.
                        PopulateGrid(p_sSite, sDBPath, p_Date, p_SortField, siteSortField);
                    }
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");

                    this.SetControlsForError();
                    ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");
                }
            }
            catch (SQLiteException ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");

                // The retry works by recursion: the nested call runs before this frame's finally
                // closes its connection. Example: three failures in a row raise errorCount to 3,
                // so a fourth failure is logged and the method returns without retrying.
                if (errorCount < 3)
                {
                    errorCount++;

                    Thread.Sleep(200);
                    PopulatePage(p_sSite, p_SnapshotDBPath, p_Date, p_SortField, siteSortField);
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            finally
            {
                if (sqliteConnection != null)
                {
                    sqliteConnection.Close();
                }
            }
        }


        /// <summary>
        /// Binds the main grid for one site or the grouped grid for a pipe-separated list, and
        /// counts itself in DBCounter while the data handler reads the file. isCounted makes the
        /// finally undo only an increment this call made, and the &gt; 0 check keeps the count from
        /// going negative after CreateDBSnapshot resets it to zero.
        /// </summary>
        private void PopulateGrid(string p_sSite, string p_sDBPath, DateTime p_Date, URLDetailsSort.SortOn p_SortField, URLHistorySort.SortOn siteSortField)
        {
            bool isCounted = false;
            try
            {
                //User Access History
                Session["UsersHistorySelectedDate"] = p_Date;
                // Both date keys are written here; Page_Load reads URLHistorySelectedDate, so a
                // later fresh load of this page opens on the date last shown.
                Session["URLHistorySelectedDate"] = p_Date;

                // A key never set in the session reads as 0. Page IDs 2 and 3 hide column 1 and the
                // traffic chart.
                int iPageID = Convert.ToInt32(Session["SiteHistoryPageID"]);
                switch (iPageID)
                {
                    case 2:
                        RadGrid.Columns[1].Visible = false;
                        chkTrafficOverTimeChart.Visible = false;
                        RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'sitetrafficchart');");
                        break;
                    case 3:
                        RadGrid.Columns[1].Visible = false;
                        chkTrafficOverTimeChart.Visible = false;
                        RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'sitetrafficchart');");
                        break;
                    default:
                        break;
                }

                // The file is checked again here, so a missing file leads to the same error
                // display as in PopulatePage.
                if (File.Exists(p_sDBPath))
                {
                    if (p_sSite.Contains("|"))
                    {
                        RadGrid.Visible = false;
                        RadGridGrouped.Visible = true;
                        LANDETRO.WebMonitor.DataHandler.URLHistory urlHistory =
                            new LANDETRO.WebMonitor.DataHandler.URLHistory(p_sDBPath, siteSortField, 1,
                                false, false, DBHelper.GetConfigurationDBPath(Request));
                        
                        // Only the group branch keeps its handler in session, under the
                        // DataHandler.URLHistory key.
                        Session["DataHandler.URLHistory"] = urlHistory;

                        // The count goes up before the handler reads the database and comes down
                        // in finally, so it reflects the reads in progress when CreateDBSnapshot
                        // passes it on.
                        DBCounter.DbHandleCount++;
                        isCounted = true;
                        DebugHelper.LogInfo("Number of users using snapshot: " + DBCounter.DbHandleCount, "LANDETRO.WebMonitor.GUI");
                        
                        RadGridGrouped.DataSource = urlHistory.PopulateURLBWHistoryDetailsTable(p_sSite);
                        RadGridGrouped.DataBind();

                    }
                    else
                    {
                        //Users Who Visited A Site
                        RadGrid.Visible = true;
                        RadGridGrouped.Visible = false;
                        // Single-site path: every property must be set before PopulateURLDetails
                        // is called, and that call fills URLDetailsDataTable for binding.
                        LANDETRO.WebMonitor.DataHandler.URLDetails urlDetails = new LANDETRO.WebMonitor.DataHandler.URLDetails();
                        urlDetails.DatabasePath = p_sDBPath;
                        urlDetails.Date = p_Date;
                        urlDetails.SiteName = p_sSite;
                        urlDetails.SortField = p_SortField;

                        DBCounter.DbHandleCount++;
                        isCounted = true;
                        DebugHelper.LogInfo("Number of users using snapshot: " + DBCounter.DbHandleCount, "LANDETRO.WebMonitor.GUI");
                        
                        urlDetails.PopulateURLDetails();
                        DataTable dt = urlDetails.URLDetailsDataTable;
                        RadGrid.DataSource = dt;
                        RadGrid.DataBind();
                    }
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");

                    this.SetControlsForError();
                    ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            finally
            {
                if (isCounted && DBCounter.DbHandleCount > 0)
                {
                    --DBCounter.DbHandleCount;
                }
            }
        }
        #endregion

        #region Date Filtering
        /// <summary>
        /// Reloads the page for the picked date; only today's date gets a new snapshot, and other
        /// dates pass null, so the dated database is read.
        /// </summary>
        protected void btnGo_Click(object sender, EventArgs e)
        {
            try
            {
                string sSite = "";
                bool bSearch = Convert.ToBoolean(Request.Params["Search"]);
                if (bSearch) sSite = Session["Sites"].ToString();
                else         sSite = Request.Params["Site"].ToString();

                string dbSnapshotPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    dbSnapshotPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }
                PopulatePage(sSite, dbSnapshotPath, dtDate.SelectedDate.Value, (URLDetailsSort.SortOn)Session["GridSortOn"], (URLHistorySort.SortOn)Session["SiteGridSortOn"]);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnPrevious_Click(object sender, EventArgs e)
        {
            try
            {
                // Steps the picker back one day before reading it, so the rest of the handler
                // works with the new date.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(-1);

                string sSite = "";
                bool bSearch = Convert.ToBoolean(Request.Params["Search"]);
                if (bSearch) sSite = Session["Sites"].ToString();
                else sSite = Request.Params["Site"].ToString();

                string dbSnapshotPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    dbSnapshotPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                PopulatePage(sSite, dbSnapshotPath, dtDate.SelectedDate.Value, (URLDetailsSort.SortOn)Session["GridSortOn"], (URLHistorySort.SortOn)Session["SiteGridSortOn"]);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // Same flow as btnPrevious_Click, one day forward; stepping onto today's date
                // takes a snapshot.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(1);

                string sSite = "";
                bool bSearch = Convert.ToBoolean(Request.Params["Search"]);
                if (bSearch) sSite = Session["Sites"].ToString();
                else sSite = Request.Params["Site"].ToString();

                string dbSnapshotPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    dbSnapshotPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                PopulatePage(sSite, dbSnapshotPath, dtDate.SelectedDate.Value, (URLDetailsSort.SortOn)Session["GridSortOn"], (URLHistorySort.SortOn)Session["SiteGridSortOn"]);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region ShowError/HideError
        /// <summary>
        /// Puts the trimmed text into the error label; the panel stays visible until
        /// SetControlStates calls HideError on the next load.
        /// </summary>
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
        #endregion

        #region Grids Sorting
        /// <summary>
        /// Maps the clicked column to a URLDetailsSort value in session and then reloads the page.
        /// Ascending picks the _ASC member and descending picks the other member for that column,
        /// while an unknown column keeps the previous sort.
        /// </summary>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                GridTableView tableView = e.Item.OwnerTableView;

                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "username":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                        { Session["GridSortOn"] = URLDetailsSort.SortOn.UserName_ASC; }
                        else
                        { Session["GridSortOn"] = URLDetailsSort.SortOn.UserName_DESC; }
                        break;
                    case "usage":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                        { Session["GridSortOn"] = URLDetailsSort.SortOn.Usage_ASC; }
                        else { Session["GridSortOn"] = URLDetailsSort.SortOn.UsageInMegabytes; }
                        break;
                    case "userhits":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                        { Session["GridSortOn"] = URLDetailsSort.SortOn.UserHits_ASC; }
                        else { Session["GridSortOn"] = URLDetailsSort.SortOn.UserHits; }
                        break;
                    default:
                        break;
                }

                string sSite = "";
                bool bSearch = Convert.ToBoolean(Request.Params["Search"]);
                if (bSearch) sSite = Session["Sites"].ToString();
                else sSite = Request.Params["Site"].ToString();

                string dbSnapshotPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    // Sorting reuses the snapshot path stored in session instead of taking a new
                    // snapshot, so only the row order changes; an empty stored path sends
                    // PopulatePage to the dated database.
                    dbSnapshotPath = Session["SnapshotDBPath"] as string;
                }

                PopulatePage(sSite, dbSnapshotPath, dtDate.SelectedDate.Value, (URLDetailsSort.SortOn)Session["GridSortOn"], (URLHistorySort.SortOn)Session["SiteGridSortOn"]);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Works like btnGo_Click but passes isRefresh as true to CreateDBSnapshot, which forwards
        /// it to DBHelper.GetSnapshotDBPath.
        /// </summary>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                string sSite = "";
                bool bSearch = Convert.ToBoolean(Request.Params["Search"]);
                if (bSearch) sSite = Session["Sites"].ToString();
                else sSite = Request.Params["Site"].ToString();

                
                string dbSnapshotPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    dbSnapshotPath = CreateDBSnapshot(dtDate.SelectedDate.Value, true);
                }

                PopulatePage(sSite, dbSnapshotPath, dtDate.SelectedDate.Value, (URLDetailsSort.SortOn)Session["GridSortOn"], (URLHistorySort.SortOn)Session["SiteGridSortOn"]);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }


        /// <summary>
        /// Returns a snapshot database path for the date, or null if anything throws. It hands the
        /// previous snapshot time, the handle count and the last lock time to
        /// DBHelper.GetSnapshotDBPath, then writes the returned time back into the label.
        /// </summary>
        private string CreateDBSnapshot(DateTime p_Date, bool isRefresh)
        {
            string dbSnapshotPath = null;
            DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");
            try
            {
                // Removing the first 18 characters, "Snapshot taken at ", leaves the previous
                // time: a label reading "Snapshot taken at 10:15:00 AM" gives "10:15:00 AM". A
                // label shorter than 18 characters makes Remove throw, and the catch below logs it
                // and returns null.
                string snapshotTime = lblSnapshot.Text.Remove(0, 18);
                bool forceNew = false;
                dbSnapshotPath = DBHelper.GetSnapshotDBPath(Request, p_Date, out snapshotTime,
                    DBCounter.DbHandleCount, snapshotTime, isRefresh,
                    DBCounter.SnapshotLockTime, out forceNew);

                // Every successful call updates the lock time, and a forced new snapshot resets
                // the shared handle count to zero.
                DBCounter.SnapshotLockTime = DateTime.Now;
                if (forceNew)
                {
                    DBCounter.DbHandleCount = 0;
                }

                lblSnapshot.Text = string.Format("Snapshot taken at {0}", snapshotTime);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return dbSnapshotPath;
        }
        #endregion

        #region Grids Sorting
        /// <summary>
        /// Supplies the rows for a group row's expanded detail table: it works out the database
        /// path the same way PopulatePage does, then loads per-user details for the site in the
        /// parent row. Telerik binds DataSource itself after this event, so no DataBind call is
        /// made here.
        /// </summary>
        protected void RadGridGrouped_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
        {
            string dbpath = string.Empty;
            string path = string.Empty;
            // Equals compares the full value, so a snapshot is taken only when the selected date
            // has no time part.
            if (dtDate.SelectedDate.Value.Equals(DateTime.Today))
            {
                path = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
            }

            if (path == null || path == string.Empty)
            {
                dbpath = DBHelper.GetDBPath(Request, dtDate.SelectedDate.Value);
                lblSnapshot.Visible = false;
                Session["SnapshotDBPath"] = string.Empty;
            }
            else
            {
                lblSnapshot.Visible = true;

                dbpath = path;
                Session["SnapshotDBPath"] = path;
            }

            LANDETRO.WebMonitor.DataHandler.URLDetails p_URLDetails = new LANDETRO.WebMonitor.DataHandler.URLDetails();
            GridDataItem item = (GridDataItem)e.DetailTableView.ParentItem;
            p_URLDetails.Date = dtDate.SelectedDate.Value;
            p_URLDetails.DatabasePath = dbpath;
            // The parent row's Name data key picks the site whose users are listed; SortField is
            // left at its default here.
            p_URLDetails.SiteName = item.GetDataKeyValue("Name").ToString();
            p_URLDetails.PopulateURLDetails();
            e.DetailTableView.DataSource = p_URLDetails.URLDetailsDataTable;



        }
        /// <summary>
        /// Follows the same pattern as RadGrid_SortCommand for the grouped grid, storing a
        /// URLHistorySort value under SiteGridSortOn. For name and sitecategory, ascending maps to
        /// the member without a suffix and descending to the _DESC member, the reverse of the other
        /// columns.
        /// </summary>
        protected void RadGridGrouped_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                GridTableView tableView = e.Item.OwnerTableView;

                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "name":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                        { Session["SiteGridSortOn"] = URLHistorySort.SortOn.SiteName; }
                        else
                        { Session["SiteGridSortOn"] = URLHistorySort.SortOn.SiteName_DESC; }
                        break;
                    case "sitesurftime":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                        { Session["SiteGridSortOn"] = URLHistorySort.SortOn.SiteSurfTime_ASC; }
                        else { Session["SiteGridSortOn"] = URLHistorySort.SortOn.SiteSurfTime; }
                        break;
                    case "sitebytesin":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                        { Session["SiteGridSortOn"] = URLHistorySort.SortOn.BytesIn_ASC; }
                        else { Session["SiteGridSortOn"] = URLHistorySort.SortOn.BytesIn; }
                        break;

                    case "hits":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                        { Session["SiteGridSortOn"] = URLHistorySort.SortOn.Hits_ASC; }
                        else { Session["SiteGridSortOn"] = URLHistorySort.SortOn.Hits; }
                        break;

                    case "sitecategory":
                        if (e.NewSortOrder == GridSortOrder.Ascending)
                        { Session["SiteGridSortOn"] = URLHistorySort.SortOn.Category; }
                        else { Session["SiteGridSortOn"] = URLHistorySort.SortOn.Category_DESC; }
                        break;
                    default:
                        break;
                }

                string sSite = "";
                bool bSearch = Convert.ToBoolean(Request.Params["Search"]);
                if (bSearch) sSite = Session["Sites"].ToString();
                else sSite = Request.Params["Site"].ToString();

                string dbSnapshotPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    dbSnapshotPath = Session["SnapshotDBPath"] as string;
                }

                // Both sort keys are passed, so the main grid's sort is kept through a
                // grouped-grid sort.
                PopulatePage(sSite, dbSnapshotPath, dtDate.SelectedDate.Value, (URLDetailsSort.SortOn)Session["GridSortOn"], (URLHistorySort.SortOn)Session["SiteGridSortOn"]);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

    }
}
