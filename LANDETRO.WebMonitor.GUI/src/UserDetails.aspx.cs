/*
 * Shows one user's usage for a chosen day. Page_Load and the date, sort and refresh handlers each
 * pick a database file, then call PopulatePage, or PopulatePageWithURLS when the request carries a
 * SearchURL. The file is either a snapshot for today from CreateDBSnapshot or the path from
 * DBHelper.GetDBPath. PopulatePage reads the user's per-slot hit and bandwidth blobs into session
 * arrays for the chart images, then calls PopulateGrid. Both grid methods run a
 * DataHandler.UserDetails query on a worker thread while flushing filler output, then bind its
 * table to RadGrid. The session carries the selected date, the sort order, the snapshot path and
 * the chart arrays between requests; exceptions are logged, and a missing database or user
 * disables the controls and fills the error panel.
 */
namespace LANDETRO.WebMonitor.GUI
{
    using System;
    using System.Data;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;
    using System.Web.UI.WebControls.WebParts;
    using System.Web.UI.HtmlControls;

    using System.IO;
    using System.Threading;
    using Telerik.Web.UI;
    using System.Collections.Generic;

    using System.Data.SQLite;

    using LANDETRO.WebMonitor.Common;
    using LANDETRO.WebMonitor.DataHandler;
    

    public partial class UserDetails : ParentPage
    {
        /// <summary>
        /// Counts SQLite retries for this page instance. GetMSNIn, GetMSNOut and PopulatePage all
        /// share it, and each retries only while it is below 3. So one request makes at most three
        /// retries across the three methods together, each after a 200 ms sleep.
        /// </summary>
        private int errorCount;
        /// <summary>
        /// Builds the view only on the first request; postbacks are left to the button, sort and
        /// checkbox handlers. Any exception is logged and the page renders without data, for
        /// example when a missing user parameter makes Request.Params["user"].ToString() throw.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    // Buffering plus the Flush below sends this script to the browser at once, so
                    // the banner frame's G_ProgressBar1 element is shown before the slow database
                    // work that follows. The padding strings only add spaces to the output.
                    Response.Buffer = true;
                    Response.Write("<script language='javascript'>");
                    Response.Write("                                                                                       ");
                    Response.Write("                                                                                       ");
                    Response.Write("parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = '';");
                    Response.Write("                                                                                       ");
                    Response.Write("                                                                                       ");
                    Response.Write("</script>");
                    Response.Flush();

                    // Each checkbox passes its new checked state and its chart's element id to the
                    // page script ShowHideChart in the browser.
                    chkTrafficOverTimeChart.Attributes.Add("onclick", "ShowHideChart(this.checked, 'usertrafficchart');");
                    chkHitsOverTimeChart.Attributes.Add("onclick", "ShowHideChart(this.checked, 'userhitschart');");

                    // the current page
                    Session["SiteHistoryPageID"] = (int)PageID.UserDetails;
                    
                    this.btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                    this.btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");
                    this.btnRefresh.ToolTip = "Refresh";

                    // The handlers and GetMSNIn/GetMSNOut read this query parameter again
                    // themselves rather than receiving this variable.
                    string sName = Request.Params["user"].ToString();
                    // First-load sort is BandwithDown. Every later handler casts
                    // Session["GridSortOn"] back to SortOn, so the key must hold one before any
                    // postback.
                    Session["GridSortOn"] = UserDetailsSort.SortOn.BandwithDown;
                    // With no date in session, Convert.ToDateTime(null) yields DateTime.MinValue.
                    // No snapshot is then taken, and GetDBPath is asked for that date.
                    DateTime date = Convert.ToDateTime(Session["UsersHistorySelectedDate"]);

                    string SnapshotDBPath = null;
                    Session["URLHistorySelectedDate"] = date;

                    // The snapshot is decided from the session date, the date the page shows.
                    if (date.Equals(DateTime.Today))
                    {
                        // Equals compares the full value, so only a stored date at midnight
                        // matches Today; a stored value of today at 14:00 goes to GetDBPath
                        // instead. The label is filled before CreateDBSnapshot because that method
                        // strips its first 18 characters to recover the previous snapshot time.
                        lblSnapshot.Text = "Snapshot taken at " + DateTime.Now.ToLongTimeString();
                        SnapshotDBPath = CreateDBSnapshot(date, false);
                    }

                    // The IM chart stays hidden until its checkbox calls DrawIMHitsChart.
                    imgIMHitsChart.Visible = false;

                    //If it's for URL
                    if((Request.Params["SearchURL"] != "") && (Request.Params["SearchURL"] != null))
                    {
                        // A SearchURL that is neither null nor empty switches to the URL search
                        // view; on this path the value is URL-decoded before being passed.
                        PopulatePageWithURLS(sName, SnapshotDBPath, date, (UserDetailsSort.SortOn)Session["GridSortOn"],HttpUtility.UrlDecode(Request.Params["SearchURL"]));
                    }
                    else
                    {
                        // SnapshotDBPath is still null when the date is not today, which makes
                        // PopulatePage look the path up itself.
                        PopulatePage(sName, SnapshotDBPath, date, (UserDetailsSort.SortOn)Session["GridSortOn"]);
                    }
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return;
            }
        }

        /// <summary>
        /// Set the control states to their default on refresh.
        /// </summary>
        private void SetControlStates()
        {
            try
            {
                // Turns back on what SetControlsForError turns off and empties the error panel.
                // Both populate methods call this first, so a good result after an earlier failure
                // shows the grid again; checked states are left as they are.
                this.RadGrid.Visible = true;
                this.chkHitsOverTimeChart.Enabled = true;
                this.chkTrafficOverTimeChart.Enabled = true;
                this.chkIMhitsOverTimeChart.Enabled = true;

                this.imgChartDownloads.Visible = true;
                this.imgChartHits.Visible = true;
                this.HideError();

                // The four branches cover every combination of the two checkboxes. Each queues a
                // script through RadAjaxManager that runs in the browser after the response,
                // setting each chart's visibility to match its checkbox.
                if (chkHitsOverTimeChart.Checked && !chkTrafficOverTimeChart.Checked)
                {
                    RadAjaxManager.ResponseScripts.Add("ShowHideChart(true, 'userhitschart');" + "ShowHideChart(false, 'usertrafficchart');");
                }
                else if (!chkHitsOverTimeChart.Checked && chkTrafficOverTimeChart.Checked)
                {
                    RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'userhitschart');" + "ShowHideChart(true, 'usertrafficchart');");
                }
                else if (chkHitsOverTimeChart.Checked && chkTrafficOverTimeChart.Checked)
                {
                    RadAjaxManager.ResponseScripts.Add("ShowHideChart(true, 'userhitschart');" + "ShowHideChart(true, 'usertrafficchart');");
                }
                else if (!chkHitsOverTimeChart.Checked && !chkTrafficOverTimeChart.Checked)
                {
                    RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'userhitschart');" + "ShowHideChart(false, 'usertrafficchart');");
                }

                try
                {
                    // In URL search mode all three chart images and their checkboxes are hidden.
                    // Any exception here is ignored by the empty catch, so the reset above still
                    // stands.
                    if ((Request.Params["SearchURL"] != "") && (Request.Params["SearchURL"] != null))
                    {
                        this.imgChartDownloads.Visible = false;
                        this.imgChartHits.Visible = false;
                        this.imgIMHitsChart.Visible = false;
                        this.chkHitsOverTimeChart.Visible = false;
                        this.chkIMhitsOverTimeChart.Visible = false;
                        this.chkTrafficOverTimeChart.Visible = false;
                    }
                }
                catch
                { }
            }
            catch (Exception e)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(e, "LANDETRO.WebMonitor.GUI");
                return;
            }
        }

        /// <summary>
        /// Set the controls for Error; for example if the DB is not found.
        /// </summary>
        private void SetControlsForError()
        {
            try
            {
                // Hides the grid and chart images and disables all three checkboxes. The hits and
                // IM boxes are also unchecked, while the traffic box keeps its checked state;
                // callers add ShowError when they have a message.
                this.RadGrid.Visible = false;
                this.chkTrafficOverTimeChart.Enabled = false;

                this.chkHitsOverTimeChart.Enabled = false;
                this.chkHitsOverTimeChart.Checked = false;

                this.chkIMhitsOverTimeChart.Enabled = false;
                this.chkIMhitsOverTimeChart.Checked = false;
                this.imgIMHitsChart.Visible = false;

                this.imgChartDownloads.Visible = false;
                this.imgChartHits.Visible = false;
            }
            catch (Exception e)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(e, "LANDETRO.WebMonitor.GUI");
                return;
            }
        }

        /// <summary>
        /// Get the MSN IN hits from SQLite DB
        /// @dbPath  = The path of the database to use
        /// </summary>
        private int[] GetMSNIn(string dbPath)
        {
            // Returns one count per 5-minute slot, 288 per day. It sums access.count per timeslot
            // for rows with payloadtypein 27 and the user named in the query string, writing each
            // sum at its timeslot index; slots with no rows stay 0. Example: rows (slot 12, count
            // 3) and (slot 12, count 4) give IMhits[12] = 7.
            int[] IMhits = new int[288];  // Array to store the MSN data

            try
            {
                // When the file is missing, the method logs a warning, applies the error control
                // state and returns all zeros.
                if (System.IO.File.Exists(dbPath))
                {
                    string selectQuery = "select SUM(access.count) as count, access.timeslot as timeslot from access , users where access.userROWID = users.rowid and payloadtypein = 27 and users.name = @User group by access.timeslot ";
                    using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                    {
                        cn.Open();
                        SQLiteCommand cmd = new SQLiteCommand(selectQuery, cn);
                        SQLiteParameter parameter1 = new SQLiteParameter("User");
                        parameter1.Value = Request.Params["user"].ToString();
                        cmd.Parameters.Add(parameter1);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // A timeslot outside 0 to 287 throws IndexOutOfRangeException. The
                                // general catch logs it, and the array is returned with the slots
                                // filled so far.
                                IMhits[Convert.ToInt32(reader["timeslot"])] = Convert.ToInt32(reader["count"]);
                            }

                        }

                        cn.Close();
                    }
                }
                else
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");
                    this.SetControlsForError();
                }
            }
            catch (SQLiteException ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                // On an SQLite error the whole query runs again after 200 ms and its result
                // replaces the partial array, until errorCount reaches 3; after that the array is
                // returned as filled so far.
                if (this.errorCount < 3)
                {
                    this.errorCount++;
                    Thread.Sleep(200);
                    IMhits = this.GetMSNIn(dbPath);
                }
                else
                {
                    return IMhits;
                }
            }
            catch (Exception e)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(e, "LANDETRO.WebMonitor.GUI");
            }

            return IMhits;
        }

        /// <summary>
        /// Get the MSN OUT hits from SQLite DB
        /// @dbPath  = The path of the database to use
        /// </summary>
        private int[] GetMSNOut(string dbPath)
        {
            // Works like GetMSNIn except that the filter is payloadtypein 28. It shares
            // errorCount, so retries used there reduce the retries left here.
            int[] IMhits = new int[288];  // Array to store the data

            try
            {
                if (System.IO.File.Exists(dbPath))
                {
                    string selectQuery = "select SUM(access.count) as count, access.timeslot as timeslot from access , users where access.userROWID = users.rowid and payloadtypein = 28 and users.name = @User group by access.timeslot ";
                    using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                    {
                        cn.Open();
                        SQLiteCommand cmd = new SQLiteCommand(selectQuery, cn);

                        SQLiteParameter parameter1 = new SQLiteParameter("User");
                        parameter1.Value = Request.Params["user"].ToString();
                        cmd.Parameters.Add(parameter1);

                        using (SQLiteDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                IMhits[Convert.ToInt32(reader["timeslot"])] = Convert.ToInt32(reader["count"]);
                            }

                        }

                        cn.Close();
                    }
                }
                else
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");
                    this.SetControlsForError();
                }
            }
            catch (SQLiteException ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                if (this.errorCount < 3)
                {
                    this.errorCount++;
                    Thread.Sleep(200);
                    IMhits = this.GetMSNOut(dbPath);
                }
                else
                {
                    return IMhits;
                }
            }
            catch (Exception e)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(e, "LANDETRO.WebMonitor.GUI");
            }

            return IMhits;
        }

        /// <summary>
        /// Populate the page, and the sites the user browsed
        /// p_sName  = The name of the user
        /// </summary>
        private void PopulatePageWithURLS(string p_sName, string p_SnapshotDBPath, DateTime p_Date, UserDetailsSort.SortOn p_SortField,string sites)
        {
            // Called first, SetControlStates also hides all charts and their checkboxes here,
            // since SearchURL is present.
            this.SetControlStates();
            // The title includes the user name and the raw SearchURL, both taken from the request,
            // so the text is HTML-encoded before it goes into the label.
            this.lblTitle.Text = HttpUtility.HtmlEncode("Search results for " + p_sName + " and " + Request.Params["SearchURL"].ToString());
            this.dtDate.SelectedDate = p_Date;

            string dbPath = string.Empty;

            // Without a snapshot path (date not today, or CreateDBSnapshot returned null), the
            // path comes from GetDBPath. The path, or an empty string, is kept in
            // Session["SnapshotDBPath"] for RadGrid_SortCommand to reuse.
            if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
            {
                dbPath = DBHelper.GetDBPath(this.Request, p_Date);
                this.lblSnapshot.Visible = false;
                Session["SnapshotDBPath"] = string.Empty;
            }
            else
            {
                this.lblSnapshot.Visible = true;
                dbPath = p_SnapshotDBPath;
                Session["SnapshotDBPath"] = p_SnapshotDBPath;
            }

            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("DB being used: " + dbPath, "LANDETRO.WebMonitor.GUI");

            // The file is checked here and again inside PopulateGridWithURLS, which also reports a
            // missing file.
            if (System.IO.File.Exists(dbPath))
            {
                this.PopulateGridWithURLS(p_sName, dbPath, p_Date, p_SortField,sites);
            }
            else
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");
                this.SetControlsForError();
                this.ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");
            }
        }


        /// <summary>
        /// Runs the URL-filtered query for one user and binds it to RadGrid. It records the date
        /// under both history session keys, then adjusts columns and client charts for the page the
        /// user came from. It then hands the query to a DataHandler.UserDetails on a worker thread
        /// while this request thread waits.
        /// </summary>
        private void PopulateGridWithURLS(string p_sName, string p_sDBPath, DateTime p_Date, UserDetailsSort.SortOn p_SortField,string sites)
        {
            bool isCounted = false;
            try
            {
                Session["UsersHistorySelectedDate"] = p_Date;
                Session["URLHistorySelectedDate"] = p_Date;

                // A page ID never set in the session (the category pages set none) reads as 0.
                int pageID = Convert.ToInt32(Session["UserHistoryPageID"]);
                // TRAFFIC hides grid columns 1 and 4 and the traffic checkbox, while HITS and
                // DOWNLOAD only hide the hits chart in the browser. Any other ID changes nothing.
                switch (pageID)
                {
                    case (int)PageID.TRAFFIC:
                        this.RadGrid.Columns[1].Visible = false;
                        this.RadGrid.Columns[4].Visible = false;
                        this.chkTrafficOverTimeChart.Visible = false;
                        this.RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'usertrafficchart');");
                        break;
                    case (int)PageID.HITS:
                        this.RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'userhitschart');");
                        break;
                    case (int)PageID.DOWNLOAD:
                        this.RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'userhitschart');");
                        break;
                }

                if (System.IO.File.Exists(p_sDBPath))
                {
                    LANDETRO.WebMonitor.DataHandler.UserDetails userDetails = new LANDETRO.WebMonitor.DataHandler.UserDetails();
                    userDetails.DatabasePath = p_sDBPath;
                    userDetails.Date = p_Date;
                    userDetails.UserName = p_sName;
                    userDetails.SortField = p_SortField;
                    // The site filter is read straight from Request.Params["SearchURL"].
                    userDetails.Site = Request.Params["SearchURL"];

                    // Sends the buffered output to the browser before the wait below.
                    Response.Flush();

                    // Counts this request as using the database. isCounted tells the finally block
                    // to undo the count, even when an exception occurs after this point.
                    DBCounter.DbHandleCount++;
                    isCounted = true;
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Number of users using snapshot: " + DBCounter.DbHandleCount, "LANDETRO.WebMonitor.GUI");

                    Thread t;
                    // A missing IsCat converts to false and picks the sites query. A value other
                    // than true or false throws FormatException, which the catch below logs,
                    // leaving the grid unbound.
                    if (Convert.ToBoolean(Request.Params["IsCat"]))
                    {
                            t = new Thread(new ThreadStart(userDetails.PopulateUserDetailsWithCategory));
                    }
                    else
                    {
                            t = new Thread(new ThreadStart(userDetails.PopulateUserDetailsWithSites));
                    }

                    t.Start();

                    // Waits for the worker in Joins of up to 500 ms while nCount cycles from 0 to
                    // 6; each time it is 6, a hidden empty span is written and flushed. Trace: the
                    // first write comes after six Joins (up to 3 s) and later ones every seven
                    // Joins (up to 3.5 s), so output keeps reaching the browser during a long
                    // query.
                    int nCount = 0;
                    while (t.IsAlive)
                    {
                        if (nCount == 6)
                        {
                            Response.Write("<span style=\"display: none;\"></span>");
                            Response.Flush();
                        }

                        nCount++;
                        if (nCount == 7)
                        {
                            nCount = 0;
                        }

                        t.Join(500);
                    }

                    // Read only after IsAlive turns false, so the worker has finished filling the
                    // table.
                    DataTable dataTable = userDetails.UserDetailsDataTable;
                    this.RadGrid.DataSource = dataTable;
                    this.RadGrid.DataBind();
                }
                else
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Database not found!", "LANDETRO.WebMonitor.GUI");
                    this.SetControlsForError();
                    this.ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return;
            }
            finally
            {
                // The > 0 guard matters because CreateDBSnapshot may set the count to 0 when the
                // snapshot is forced; a decrement after that would take it below zero.
                if (isCounted && DBCounter.DbHandleCount > 0)
                {
                    DBCounter.DbHandleCount--;
                }
            }
        }

        /// <summary>
        /// Populate the page; and get the data from the database.
        /// @p_sName  = The name of the user
        /// </summary>
        private void PopulatePage(string p_sName, string p_SnapshotDBPath, DateTime p_Date, UserDetailsSort.SortOn p_SortField)
        {
            try
            {
                this.SetControlStates(); //set the controls

                string dbPath = string.Empty;

                // Chooses the database path and records it in session the same way
                // PopulatePageWithURLS does.
                if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
                {
                    dbPath = DBHelper.GetDBPath(this.Request, p_Date);
                    this.lblSnapshot.Visible = false;
                    Session["SnapshotDBPath"] = string.Empty;
                }
                else
                {
                    this.lblSnapshot.Visible = true;
                    dbPath = p_SnapshotDBPath;
                    Session["SnapshotDBPath"] = p_SnapshotDBPath;
                }

                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("DB being used: " + dbPath, "LANDETRO.WebMonitor.GUI");

                if (System.IO.File.Exists(dbPath))
                {

                    uint[] DailyHits = new uint[288]; //288 samples, in 5-minute slots
                    uint[] DailyBandwidth = new uint[576]; //576 samples

                    // Reads at most one users row. If none matches, both arrays stay zero and
                    // usersExist stays false, which leads to the not-found message below.
                    string selectQuery = "select dailyusage, dailybandwidth from users where name=@User limit 1";
                    using (SQLiteConnection cn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                    {
                        cn.Open();
                        SQLiteCommand cmd = new SQLiteCommand(selectQuery, cn);
                        SQLiteParameter parameter1 = new SQLiteParameter("User");
                        parameter1.Value = p_sName;
                        cmd.Parameters.Add(parameter1);
                        SQLiteDataReader reader = cmd.ExecuteReader();

                        bool usersExist = false;
                        while (reader.Read())
                        {
                            usersExist = true;

                            object objHits = reader["dailyusage"];
                            object objDownloads = reader["dailybandwidth"];

                            // A NULL column fails this cast with InvalidCastException. A hits blob
                            // shorter than 1152 bytes (288 × 4) or a bandwidth blob shorter than
                            // 2304 bytes (576 × 4) makes ReadUInt32 throw EndOfStreamException.
                            // Both go to the general catch, which only logs.
                            byte[] byteArrayHits = (byte[])objHits;
                            byte[] byteArrayDownloads = (byte[])objDownloads;

                            Stream stream = new MemoryStream(byteArrayHits);
                            BinaryReader br = new BinaryReader(stream);

                            for (int i = 0; i <= 287; i++)
                            {
                                // BinaryReader reads little-endian unsigned 32-bit values, so each
                                // slot takes the next four bytes in order.
                                DailyHits[i] = br.ReadUInt32();
                            }

                            stream = new MemoryStream(byteArrayDownloads);
                            br = new BinaryReader(stream);

                            for (int i = 0; i <= 575; i++)
                            {
                                DailyBandwidth[i] = br.ReadUInt32();
                            }
                        }

                        reader.Close();
                        cmd.Dispose();

                        //set the session
                        Session["UsersHistoryDailyHits"] = DailyHits;
                        Session["UsersHistoryDailyDownloads"] = DailyBandwidth;

                        // The chart URLs are set even for an unknown user, whose session arrays
                        // are all zeros; SetControlsForError then hides the images.
                        this.imgChartHits.ImageUrl = "~/WebUsageChart.ashx";
                        this.imgChartDownloads.ImageUrl = "~/UserDownloadsChart.ashx";

                        // The Search query parameter changes only the title wording, and a missing
                        // one converts to false.
                        if (Convert.ToBoolean(Request.Params["Search"]))
                        {
                            this.lblTitle.Text = HttpUtility.HtmlEncode("Search results for " + p_sName);
                        }
                        else
                        {
                            this.lblTitle.Text = HttpUtility.HtmlEncode("User History Details - " + p_sName);
                        }

                        this.dtDate.SelectedDate = p_Date;

                        // The not-found message comes after the title and date picker are set, so
                        // the page still names the user and the day.
                        if (usersExist == false)
                        {
                            SetControlsForError();
                            this.ShowError("User " + p_sName + " is not found on " + p_Date.ToShortDateString() + ".");
                        }
                        else
                        {
                            // The IM chart is redrawn only while its checkbox is checked.
                            // DrawIMHitsChart looks up its own database path and does not use
                            // dbPath.
                            if (chkIMhitsOverTimeChart.Checked)
                            {
                                this.DrawIMHitsChart();
                            }

                            this.PopulateGrid(p_sName, dbPath, p_Date, p_SortField);

                        }
                    }
                }
                else
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");
                    this.SetControlsForError();
                    this.ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");

                }
            }
            catch (SQLiteException ex)
            {
                // On an SQLite error, the whole PopulatePage runs again from the start after 200
                // ms, including SetControlStates, while errorCount is below 3.
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                if (this.errorCount < 3)
                {
                    this.errorCount++;
                    Thread.Sleep(200);
                    this.PopulatePage(p_sName, p_SnapshotDBPath, p_Date, p_SortField);
                }
                else
                {
                    return;
                }
            }
            catch (Exception e)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(e, "LANDETRO.WebMonitor.GUI");
                return;
            }

        }

        /// <summary>
        /// Populate the grid with the data from thr database.
        /// @p_sName     = the name of the user
        /// @p_sDBPath   = database path
        /// </summary>
        private void PopulateGrid(string p_sName, string p_sDBPath, DateTime p_Date, UserDetailsSort.SortOn p_SortField)
        {
            bool isCounted = false;
            try
            {
                Session["UsersHistorySelectedDate"] = p_Date;

                Session["URLHistorySelectedDate"] = p_Date;

                // TRAFFIC is handled as in the URL view. Here HITS instead hides columns 2 and 3
                // and the hits checkbox, and there is no DOWNLOAD case.
                int pageID = Convert.ToInt32(Session["UserHistoryPageID"]);
                switch (pageID)
                {
                    case (int)PageID.TRAFFIC:
                        this.RadGrid.Columns[1].Visible = false;
                        this.RadGrid.Columns[4].Visible = false;
                        this.chkTrafficOverTimeChart.Visible = false;
                        this.RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'usertrafficchart');");
                        break;
                    case (int)PageID.HITS:
                        this.RadGrid.Columns[2].Visible = false;
                        this.RadGrid.Columns[3].Visible = false;
                        this.chkHitsOverTimeChart.Visible = false;
                        this.RadAjaxManager.ResponseScripts.Add("ShowHideChart(false, 'userhitschart');");
                        break;

                }

                if (System.IO.File.Exists(p_sDBPath))
                {
                    LANDETRO.WebMonitor.DataHandler.UserDetails userDetails = new LANDETRO.WebMonitor.DataHandler.UserDetails();
                    userDetails.DatabasePath = p_sDBPath;
                    userDetails.Date = p_Date;
                    userDetails.UserName = p_sName;
                    userDetails.SortField = p_SortField;

                    Response.Flush();

                    DBCounter.DbHandleCount++;
                    isCounted = true;
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Number of users using snapshot: " + DBCounter.DbHandleCount, "LANDETRO.WebMonitor.GUI");

                    // Same flush, counting and Join loop as PopulateGridWithURLS, but this always
                    // runs PopulateUserDetails without a site filter.
                    Thread t = new Thread(new ThreadStart(userDetails.PopulateUserDetails));

                    t.Start();

                    int nCount = 0;
                    while (t.IsAlive)
                    {
                        if (nCount == 6)
                        {
                            Response.Write("<span style=\"display: none;\"></span>");
                            Response.Flush();
                        }

                        nCount++;
                        if (nCount == 7)
                        {
                            nCount = 0;
                        }

                        t.Join(500);
                    }

                    DataTable dataTable = userDetails.UserDetailsDataTable;
                    this.RadGrid.DataSource = dataTable;
                    this.RadGrid.DataBind();
                }
                else
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Database not found!", "LANDETRO.WebMonitor.GUI");
                    this.SetControlsForError();
                    this.ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");
                }

            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return;
            }
            finally
            {
                // Balances the increment above, also after an exception.
                if (isCounted && DBCounter.DbHandleCount > 0)
                {
                    DBCounter.DbHandleCount--;
                }
            }
        }


        
        /// <summary>
        /// The ButtonGo click event handler; responsible for populating the form with data.
        /// @sender = the object that raised the event
        /// @e      = the event arguments raised by the object
        /// </summary>
        protected void btnGo_Click(object sender, EventArgs e)
        {
            try
            {
                // Rebuilds the view for the picker's date. Comparing .Date on both sides ignores
                // the time of day, and a snapshot is taken only for today, with isRefresh false.
                // An empty picker makes SelectedDate.Value throw InvalidOperationException, which
                // is logged and nothing is redrawn.
                string userSelected = Request.Params["user"].ToString();
                string SnapshotDBPath = null;

                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    SnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                //If it's for URL
                if ((Request.Params["SearchURL"] != "") && (Request.Params["SearchURL"] != null))
                {
                    PopulatePageWithURLS(userSelected, SnapshotDBPath, this.dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"], Request.Params["SearchURL"]);
                }
                else
                {
                    PopulatePage(userSelected, SnapshotDBPath, dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"]);
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return;
            }
        }

       
        /// <summary>
        /// The Button Previous Click event handler
        /// @sender = the object that raised the event
        /// @e      = the event arguments raised by the object
        /// </summary>
        protected void btnPrevious_Click(object sender, EventArgs e)
        {
            try
            {
                // The date moves first, so the today check sees the new day; stepping back from
                // tomorrow lands on today and creates a snapshot.
                this.dtDate.SelectedDate = this.dtDate.SelectedDate.Value.AddDays(-1);

                string userSelected = Request.Params["user"].ToString();
                string SnapshotDBPath = null;

                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    SnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                //If it's for URL
                if ((Request.Params["SearchURL"] != "") && (Request.Params["SearchURL"] != null))
                {
                    PopulatePageWithURLS(userSelected, SnapshotDBPath, dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"],Request.Params["SearchURL"]);
                }
                else
                {
                    PopulatePage(userSelected, SnapshotDBPath, dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"]);
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return;
            }
        }

        /// <summary>
        /// The Button Next Click event handler
        /// @sender = the object that raised the event
        /// @e      = the event arguments raised by the object
        /// </summary>
        protected void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                // Moving forward from yesterday reaches today and takes a snapshot; any other step
                // uses GetDBPath.
                this.dtDate.SelectedDate = this.dtDate.SelectedDate.Value.AddDays(1);
                string userSelected = Request.Params["user"].ToString();
                string SnapshotDBPath = null;

                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    SnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                //If it's for URL
                if ((Request.Params["SearchURL"] != "") && (Request.Params["SearchURL"] != null))
                {
                    PopulatePageWithURLS(userSelected, SnapshotDBPath, dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"],Request.Params["SearchURL"]);
                }
                else
                {
                    PopulatePage(userSelected, SnapshotDBPath, dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"]);
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return;
            }
        }
        
        /// <summary>
        /// Show the error on the page; for BAD_DATA and UNREACHABLE_DB
        /// @p_sErrorMessage = the error to be shown
        /// </summary>
        private void ShowError(string p_sErrorMessage)
        {
            // Trims the message and HTML-encodes it, since messages can include the user name from
            // the query string.
            this.lblError.Text = HttpUtility.HtmlEncode(p_sErrorMessage.Trim());
            this.pnlError.Visible = true;
        }

        /// <summary>
        /// Hide the error form, so it's not visible.
        /// </summary>
        private void HideError()
        {
            // Called from SetControlStates, so each new populate run starts with an empty, hidden
            // error panel.
            this.lblError.Text = string.Empty;
            this.pnlError.Visible = false;
        }

        /// <summary>
        /// The Grid Sort Command event handler; responsible for sorting the grid
        /// @sender = the object that raised the event
        /// @e      = the event arguments raised by the object
        /// </summary>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                GridTableView tableData = e.Item.OwnerTableView;

                // Maps the sort column and direction to a SortOn kept in session. For example,
                // sitehits ascending becomes HitsDown and any other direction HitsUp, while usage
                // ascending becomes BandwithDown. An unrecognised column leaves the stored order
                // unchanged.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "sitename":
                        {
                            if (e.NewSortOrder == GridSortOrder.Ascending)
                            {
                                Session["GridSortOn"] = UserDetailsSort.SortOn.Sites;
                            }
                            else
                            {
                                Session["GridSortOn"] = UserDetailsSort.SortOn.SitesUp;
                            }
                            break;
                        }
                    case "usage":
                        {
                            if (e.NewSortOrder == GridSortOrder.Ascending)
                            {
                                Session["GridSortOn"] = UserDetailsSort.SortOn.BandwithDown;
                            }
                            else
                            {
                                Session["GridSortOn"] = UserDetailsSort.SortOn.BandwidthUp;
                            }
                            break;
                        }
                    case "sitehits":
                        {
                            if (e.NewSortOrder == GridSortOrder.Ascending)
                            {
                                Session["GridSortOn"] = UserDetailsSort.SortOn.HitsDown;
                            }
                            else
                            {
                                Session["GridSortOn"] = UserDetailsSort.SortOn.HitsUp;
                            }
                            break;
                        }
                }

                string userSelected = Request.Params["user"].ToString();
                string SnapshotDBPath = null;

                // For today, the snapshot path saved by the last populate run is reused instead of
                // taking a new one, so sorting works on the same data. A missing entry (null from
                // as) or an empty one makes the populate method fall back to GetDBPath.
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    SnapshotDBPath = Session["SnapshotDBPath"] as string;
                }

                //If it's for URL
                if ((Request.Params["SearchURL"] != "") && (Request.Params["SearchURL"] != null))
                {
                    PopulatePageWithURLS(userSelected, SnapshotDBPath, dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"],Request.Params["SearchURL"]);
                }
                else
                {
                    PopulatePage(userSelected, SnapshotDBPath, dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"]);
                }

            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return;
            }
        }

        /// <summary>
        /// The refresh button click event handler
        /// @sender = the object that raised the event
        /// @e      = the event arguments raised by the object
        /// </summary>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                // Follows the same flow as btnGo_Click except for the flag passed below. For any
                // day other than today, Refresh just reads the day's database again.
                string userSelected = Request.Params["user"].ToString();
                string SnapshotDBPath = null;

                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    // Only Refresh passes true, asking for a newer snapshot for today.
                    SnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, true);
                }

                //If it's for URL
                if ((Request.Params["SearchURL"] != "") && (Request.Params["SearchURL"] != null))
                {
                    PopulatePageWithURLS(userSelected, SnapshotDBPath, dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"], Request.Params["SearchURL"]);
                }
                else
                {
                    PopulatePage(userSelected, SnapshotDBPath, dtDate.SelectedDate.Value, (UserDetailsSort.SortOn)Session["GridSortOn"]);
                }
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return;
            }
        }

        /// <summary>
        /// Returns a snapshot database path for p_Date from DBHelper.GetSnapshotDBPath, or null if
        /// anything throws, which callers treat as no snapshot. It passes in the time shown in
        /// lblSnapshot, the handle count, isRefresh and the last lock time. It then sets the lock
        /// time to now, resets the handle count to 0 when the helper reports isForced, and writes
        /// the helper's time back into the label.
        /// </summary>
        private string CreateDBSnapshot(DateTime p_Date, bool isRefresh)
        {
            string SnapshotDBPath = null;
            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("UsersDetails.CreateDBSnapshot() called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

            try
            {
                // Strips the 18-character prefix "Snapshot taken at ", so "Snapshot taken at
                // 10:15:30 AM" gives "10:15:30 AM". Label text shorter than 18 characters makes
                // Remove throw ArgumentOutOfRangeException, and the method then returns null.
                string currTime = this.lblSnapshot.Text.Remove(0, 18);
                bool isForced = false;
                
                // currTime is both an input and the out parameter. The by-value argument carries
                // the old time into the call, and the out argument receives the time the helper
                // returns.
                SnapshotDBPath = DBHelper.GetSnapshotDBPath(Request, p_Date, out currTime, DBCounter.DbHandleCount, currTime, isRefresh, DBCounter.SnapshotLockTime, out isForced);

                //set the timer so the session wont expire while using the snapshot
                DBCounter.SnapshotLockTime = DateTime.Now;

                // A forced snapshot resets the handle count to 0. The > 0 guards in the grid
                // methods keep their later decrements from taking it negative.
                if (isForced)
                {
                    DBCounter.DbHandleCount = 0;
                }
                // Written in the same format that the Remove above expects, so the next call can
                // read the time back.
                this.lblSnapshot.Text = string.Format("Snapshot taken at {0}", currTime);
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return SnapshotDBPath;
        }

        

        /// <summary>
        /// The checkbox MSN IN hits over time event handler
        /// @sender = the object that raised the event
        /// @e      = the event arguments raised by the object
        /// </summary>
        protected void chkIMhitsOverTimeChart_CheckedChanged(object sender, EventArgs e)
        {
            // Checking draws the chart at once from the current date. Unchecking clears the image
            // URL as well as hiding the image.
            if (chkIMhitsOverTimeChart.Checked)
            {
                this.DrawIMHitsChart();
            }
            else
            {
                this.imgIMHitsChart.ImageUrl = string.Empty;
                this.imgIMHitsChart.Visible = false;
            }
        }

        /// <summary>
        /// Fills Session["MsnInChart"] and Session["MsnOutChart"] with the 288-slot arrays from
        /// GetMSNIn and GetMSNOut, then points the IM image at its handler. The URL is cleared
        /// first. For today it takes a snapshot, which also updates the snapshot label; otherwise
        /// it uses GetDBPath and hides the label. A null path from a failed snapshot fails
        /// File.Exists, so both arrays are zeros and the error control state is applied.
        /// </summary>
        private void DrawIMHitsChart()
        {
            string dbPath = null;
            this.imgIMHitsChart.ImageUrl = string.Empty;
            if (this.dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
            {
                dbPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
            }
            else
            {
                dbPath = DBHelper.GetDBPath(this.Request, this.dtDate.SelectedDate.Value);
                lblSnapshot.Visible = false;
            }

            Session["MsnInChart"] = GetMSNIn(dbPath);
            Session["MsnOutChart"] = GetMSNOut(dbPath);

            this.imgIMHitsChart.Visible = true;
            this.imgIMHitsChart.ImageUrl = "~/UserIMHitsChart.ashx";
        }

    }
}
