/*
 * Builds a monitoring dashboard page from two SQLite-backed data sources and from functions
 * imported from wmlh.dll. On a first GET, Page_Load restores the panel layout and the auto-refresh
 * settings from cookies, then fills the charts, grids, summary labels and status indicators.
 * PopulateDashboard opens a history connection and an action connection through DashboardHelper
 * and passes them to the chart, grid and label helpers. It closes both connections in finally and
 * keeps a handle count in DBCounter. The formatting helpers pick one unit from each series'
 * maximum, so bar values and axis captions agree. Button1_Click repeats the data and status passes
 * and re-arms the client-side refresh timer from hiddenTime.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Charting.Styles;
using Telerik.Charting;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;
using System.Xml;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting;
using Telerik.Web.UI;
using System.Data.SQLite;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class Dashboard : SuperPage
    {
        /// <summary>
        /// GetCheckNumber is the upper bound of the live-connection loop in PopulateLabels. A
        /// result of -1 skips that loop.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wmlh.dll")]
        public static extern int GetCheckNumber();

        /// <summary>
        /// GetAVState is queried for numbers 1 to 3 and for 4 in PopulateStatus. Only the results 1
        /// and 2 are tested there; any other value falls through to the inactive branches.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wmlh.dll")]
        public static extern int GetAVState(int AVNumber);

        /// <summary>
        /// GetVirusStatus returns a BSTR that is marshalled to a managed string. Callers trim it,
        /// lower-case it and test whether it starts with "active".
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wmlh.dll")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public static extern string GetVirusStatus(int AVNumber);

        /// <summary>
        /// GetLiveConnection is called once per index with the requesting client's address. A
        /// non-empty result counts as one live connection.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wmlh.dll")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public static extern string GetLiveConnection(int number,String userIP);
        /// <summary>
        /// GetStatus returns the text for several summary labels. Its results are written to the
        /// labels verbatim, except for 10 and 14, which PopulateLabels parses as numbers and adds
        /// together.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wmlh.dll")]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
        public static extern string GetStatus(int ComponentID);

        /// <summary>
        /// GetState(3) drives both the panel choice in Page_Load and the main branches of
        /// PopulateStatus. PopulateStatus also reads GetState(9) and GetState(4).
        /// </summary>
        [System.Runtime.InteropServices.DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);

        /// <summary>
        /// All setup runs only on the initial GET, not on postbacks or callbacks. The outer catch
        /// logs any remaining exception, so the page still renders with whatever was filled in
        /// before the failure.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack && !IsCallback)
                {
                    try
                    {
                        // The flush happens before any cookie or database work. This sends the
                        // progress-indicator script to the browser while the slower population
                        // steps below are still running.
                        ForcePageFlush();
                        // The cookie's true value selects the maximized panel in both branches. If
                        // reading the cookie throws, the catch below tries to write a fresh "false"
                        // cookie, but the panels keep their markup defaults for this request.
                        bool cookieval = CookieHelper.GetDashboardCookieValue(Server, Request);
                        // A GetState(3) result of 3 or 4 selects the FreeWare panel pair; any
                        // other value selects the normal pair. For example, status 4 with the
                        // cookie true shows pnlFreeWareMax and hides pnlFreeWareMin, pnlMinimize
                        // and pnlMaximize. Each of the four branches leaves exactly one of the
                        // four panels visible.
                        int status = GetState(3);
                        bool exp = false;
                        if (status == 3 || status == 4)
                        {
                            exp = true;
                        }
                        if (exp)
                        {
                            pnlMinimize.Visible = false;
                            pnlMaximize.Visible = false;
                            if (cookieval)
                            {
                                pnlFreeWareMax.Visible = true;
                                pnlFreeWareMin.Visible = false;
                            }
                            else
                            {
                                pnlFreeWareMin.Visible = true;
                                pnlFreeWareMax.Visible = false;
                            }
                        }
                        else
                        {
                            pnlFreeWareMin.Visible = false;
                            pnlFreeWareMax.Visible = false;
                            if (cookieval)
                            {
                                pnlMaximize.Visible = true;
                                pnlMinimize.Visible = false;
                            }
                            else
                            {
                                pnlMinimize.Visible = true;
                                pnlMaximize.Visible = false;
                            }
                        }
                        
                    }
                    catch
                    {
                        // Reached when reading the cookie or calling GetState throws. A failure to
                        // write the replacement cookie is logged and swallowed, so
                        // PopulateCombobox and the steps after it still run.
                        DebugHelper.LogWarning("Cookie is not initialised!", "LANDETRO.WebMonitor.GUI");
                        try
                        {
                            CookieHelper.SetDashboardCookie(false, Response);
                        }
                        catch (Exception cookieEx)
                        {
                            DebugHelper.LogError(cookieEx, "LANDETRO.WebMonitor.GUI");
                        }
                    }

                    // The list must be filled before cmbRefreshTime.SelectedValue is set below.
                    // ListControl rejects a selected value that is not among its items, and that
                    // rejection lands in the refresh catch block.
                    PopulateCombobox();
                    
                    try
                    {
                        // The refresh cookie has the form "bool,seconds", for example "True,60",
                        // as SetRefreshCookie writes it. An empty string means nothing has been
                        // saved: auto-refresh is off, 30 seconds is selected and hiddenTime holds
                        // 30000.
                        string cookieval = CookieHelper.GetDashboardRefreshCookieValue(Server, Request);
                        // The interval is kept in seconds here, converted to milliseconds for
                        // hiddenTime and the timer, then converted back to seconds to select the
                        // combo item.
                        int timeintsec = 30; // default 
                        if (cookieval.Equals(""))
                        {
                            chkbxAutoRefresh.Checked = false;
                            cmbRefreshTime.SelectedValue = (timeintsec).ToString();
                            hiddenTime.Value = (timeintsec * 1000).ToString();
                        }
                        else
                        {
                            // Split replaces the pre-sized array. Convert.ToBoolean accepts only
                            // "True" or "False" (in any case). Any other first part throws into
                            // the outer catch, which resets the cookie to an empty string and
                            // falls back to 30 seconds.
                            string[] splitchar = new string[2];
                            splitchar = cookieval.Split(',');
                            bool ischkbx = System.Convert.ToBoolean(splitchar[0]);
                            
                            if (ischkbx)
                            {
                                chkbxAutoRefresh.Checked = true;
                                // A missing or non-numeric second part falls back to 30. For
                                // example, "True" alone makes splitchar[1] throw
                                // IndexOutOfRangeException, and the catch sets 30.
                                try
                                {
                                    timeintsec = System.Convert.ToInt32(splitchar[1]);
                                }
                                catch
                                {
                                    timeintsec = 30;
                                }
                                // Trace for "True,60": 60 becomes 60000, which goes into
                                // hiddenTime and into the setTimeout call. The value is then
                                // divided back to 60 so the matching combo item can be selected.
                                timeintsec = timeintsec * 1000;
                                hiddenTime.Value = timeintsec.ToString();
                                string script = "timeoutID = setTimeout('RefreshPage()', " + timeintsec + ")";
                                timeintsec = timeintsec / 1000;
                                // The script runs on the client after the response. timeoutID is
                                // the handle that SetRefreshCookie later passes to clearTimeout.
                                RadAjaxManager.ResponseScripts.Add(script);
                            }
                            else
                            {
                                // With auto-refresh off, the interval is still stored in
                                // hiddenTime and in the combo box, but no timer script is
                                // registered.
                                chkbxAutoRefresh.Checked = false;
                                try
                                {
                                    timeintsec = System.Convert.ToInt32(splitchar[1]);
                                }
                                catch
                                {
                                    timeintsec = 30;
                                }
                                timeintsec = timeintsec * 1000;
                                hiddenTime.Value = timeintsec.ToString();
                                timeintsec = timeintsec / 1000;
                            }
                            // A saved number of seconds outside 15, 30, 60, 90 and 120 is rejected
                            // here. The catch block then rewrites the cookie and selects "30".
                            cmbRefreshTime.SelectedValue = timeintsec.ToString();
                        }
                        
                    }
                    catch
                    {
                        // The cookie is reset to an empty string so that the next first load takes
                        // the empty-value path above instead of failing again.
                        DebugHelper.LogWarning("Refresh Cookie is not initialised!", "LANDETRO.WebMonitor.GUI");
                        try
                        {
                            CookieHelper.SetDashboardRefreshCookie("", Response);
                        }
                        catch (Exception cookieEx)
                        {
                            DebugHelper.LogError(cookieEx, "LANDETRO.WebMonitor.GUI");
                        }
                        chkbxAutoRefresh.Checked = false;
                        cmbRefreshTime.SelectedValue = "30"; // default value
                        // hiddenTime holds milliseconds, as Button1_Click reads it.
                        hiddenTime.Value = "30000";
                    }

                    // Both calls also run from Button1_Click, where the manual refresh repeats
                    // this pass.
                    PopulateDashboard();
                    PopulateStatus();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// The values are seconds. SetRefreshCookie multiplies the selected value by 1000, and
        /// Page_Load selects an item by value, so any interval saved in the cookie has to be one of
        /// these five strings.
        /// </summary>
        private void PopulateCombobox()
        {
            ListItem timevalues = new ListItem("15", "15");
            cmbRefreshTime.Items.Add(timevalues);
            timevalues = new ListItem("30", "30");
            cmbRefreshTime.Items.Add(timevalues);
            timevalues = new ListItem("60", "60");
            cmbRefreshTime.Items.Add(timevalues);
            timevalues = new ListItem("90", "90");
            cmbRefreshTime.Items.Add(timevalues);
            timevalues = new ListItem("120", "120");
            cmbRefreshTime.Items.Add(timevalues);
        }

        /// <summary>
        /// The history connection feeds the hit and bandwidth charts, the category pies and the
        /// hourly chart. The action connection feeds the blocked-category chart and the grids, and
        /// PopulateLabels receives both. DBCounter.DbHandleCount goes up once both connections are
        /// open and comes down in finally while it is positive. It is also passed, together with
        /// SnapshotLockTime, to GetWMHistoryConnection.
        /// </summary>
        private void PopulateDashboard() 
        {
            DashboardHelper DataHelper = null;
            SQLiteConnection WMHistoryConn = null;
            SQLiteConnection WMActionConn = null;
            try
            {
                // The database root path is derived from the current request.
                DataHelper = new DashboardHelper(DBHelper.GetDBRootPath(Request));
                WMHistoryConn = DataHelper.GetWMHistoryConnection(DateTime.Now, DBCounter.DbHandleCount, DBCounter.SnapshotLockTime);
                WMActionConn = DataHelper.GetWMActionConnection(DateTime.Now);
                // The count is raised only after both connections have been opened without
                // throwing.
                DBCounter.DbHandleCount++;

                // Index 0 holds the hit table and index 1 the bandwidth table. Each chart helper
                // rescales its table in place.
                DataTable[] DataTableArray = DataHelper.GetDataTables(WMHistoryConn);
                PopulateTotalHitsChart(DataTableArray[0]);
                PopulateTotalBandwidthChart(DataTableArray[1]);

                // The category tables follow the same order: hits at index 0, bandwidth at 1.
                DataTable[] CatDataTableArray = DataHelper.GetTopCategories(WMHistoryConn);
                PopulateHitsPieChart(CatDataTableArray[0]);
                PopulateBandwidthPieChart(CatDataTableArray[1]);

                PopulateHitsBandwidthChart(DataHelper.GetTodayHitsAndBandwidth(WMHistoryConn));

                PopulateTopBlockedCategories(DataHelper.GetTopBlockedCategories(WMActionConn));

                PopulateGrids(DataHelper.GetLastBlockedRequestsThreats(WMActionConn));

                // PopulateLabels receives the helper and both connections because it runs its own
                // sum query. It also calls into wmlh.dll and the quarantine database.
                PopulateLabels(DataHelper, WMHistoryConn, WMActionConn);

                // recreate db connection if locked for 5 minutes
                if (DBCounter.SnapshotLockTime < DateTime.Now.AddMinutes(-5))
                {
                    // Example: with SnapshotLockTime at 10:00 and the clock at 10:06, 10:00 is
                    // earlier than 10:01, so the count drops to 0. The finally block then leaves
                    // it at 0 instead of decrementing it.
                    DBCounter.DbHandleCount = 0;
                }

                // if more than one conn available then snapshot DB is use 
                if (DBCounter.DbHandleCount > 1)
                {
                    // A count above 1 at this point means another page load is still counted.
                    // Moving the lock time to now postpones the five-minute reset above for later
                    // loads.
                    DBCounter.SnapshotLockTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            finally
            {
                DataHelper.CloseConnection(WMHistoryConn);
                DataHelper.CloseConnection(WMActionConn);
                // The guard keeps the counter from going below zero, for example after the reset
                // above has set it to 0.
                if (DBCounter.DbHandleCount > 0)
                {
                    DBCounter.DbHandleCount--;
                }
            }
        }

        /// <summary>
        /// Sets the image, text and colour of the web security and web filter indicators from
        /// GetState(3) and the per-engine native states. For a state other than 0, 1, 3 or 4,
        /// neither indicator is touched and the markup defaults stay. Engines 1 to 3 are combined
        /// with OR on each test separately. For example, av1state 1 together with av2license
        /// "active…" counts as active even if the first engine's licence text differs.
        /// </summary>
        private void PopulateStatus()
        {
            try
            {
                bool isVsAv = false;
                bool isVsAv2 = false;
                bool isVsAv3 = false;
                AntiVirusEngine vsAntivirusCheck = new AntiVirusEngine();
                isVsAv = true;
                AntiVirusEngine vsAntivirusCheck2 = new AntiVirusEngine();
                isVsAv2 = true;
                AntiVirusEngine vsAntivirusCheck3 = new AntiVirusEngine();
                isVsAv3 = true;
                //Antivirus and Antiphishing
                   
                int state =0;
                int av1state = 0;
                int av2state = 0;
                int av3state = 0;
                
                state = GetState(3);
                av1state = GetAVState(1);
                av2state = GetAVState(2);
                av3state = GetAVState(3);
                // Trimming and lower-casing make the prefix test ignore case and surrounding
                // spaces, so " Active " still matches.
                string av1license = GetVirusStatus(1).Trim().ToLower();
                string av2license = GetVirusStatus(2).Trim().ToLower();
                string av3license = GetVirusStatus(3).Trim().ToLower();

                // Under state 1, the security indicator is decided first. The subscription check
                // further down can then overwrite it.
                if (state == 1)
                {
                    if (isVsAv || isVsAv2 || isVsAv3)
                    {
                        if ((av1state == 1 || av2state == 1 || av3state == 1)
                            && (av1license.StartsWith("active") || av2license.StartsWith("active") || av3license.StartsWith("active")))
                        {
                            imgWebSecurityStatus.ImageUrl = "~/Images/active.gif";
                            txtWebSecurityStatus.Text = "ACTIVE";
                            txtWebSecurityStatus.ForeColor = Color.Green;
                        }
                        else if (av1state == 2 || av2state == 2 || av3state == 2)
                        {
                            imgWebSecurityStatus.ImageUrl = "~/Images/initializing.gif";
                            txtWebSecurityStatus.Text = "INITIALIZING";
                            txtWebSecurityStatus.ForeColor = Color.DarkOrange;
                        }
                        else
                        {
                            imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                            txtWebSecurityStatus.Text = "INACTIVE";
                            txtWebSecurityStatus.ForeColor = Color.Red;
                        }
                    }
                    else
                    {
                        imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                        txtWebSecurityStatus.Text = "INACTIVE";
                        txtWebSecurityStatus.ForeColor = Color.Red;
                    }
                }

                //WebFilter

                bool iswf = false;
                iswf = true;
                // Slot 4 supplies both the web filter licence text and the web filter state.
                string wflicense = GetVirusStatus(4);
                wflicense = wflicense.Trim().ToLower();
                int wfabsent = GetAVState(4);

                if (state == 1)
                {
                    // A positive GetState(9) is checked before the filter's own state. It replaces
                    // both indicators, including the security result that was just set above.
                    if (GetState(9) > 0) //WebFilter Subscription Expired
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                        txtWebFilterStatus.Text = "Expired(Renew Now)";
                        txtWebFilterStatus.ForeColor = Color.Red;

                        imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                        txtWebSecurityStatus.Text = "Expired(Renew Now)";
                        txtWebSecurityStatus.ForeColor = Color.Red;
                    }
                    else if (iswf && wfabsent == 1 && wflicense.StartsWith("active"))
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/active.gif";
                        txtWebFilterStatus.Text = "ACTIVE";
                        txtWebFilterStatus.ForeColor = Color.Green;
                    }
                    else if (iswf && wfabsent == 2)
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/initializing.gif";
                        txtWebFilterStatus.Text = "INITIALIZING";
                        txtWebFilterStatus.ForeColor = Color.DarkOrange;
                    }
                    else
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                        txtWebFilterStatus.Text = "INACTIVE";
                        txtWebFilterStatus.ForeColor = Color.Red;
                    }
                }
                else if (state == 3)
                {
                    imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                    txtWebFilterStatus.Text = "Expired";
                    txtWebFilterStatus.ForeColor = Color.Red;

                    imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                    txtWebSecurityStatus.Text = "Expired";
                    txtWebSecurityStatus.ForeColor = Color.Red;
                }
                else if (state == 0)
                {
                    if ((av1state == 1 || av2state == 1 || av3state == 1)
                        && (av1license.StartsWith("active") || av2license.StartsWith("active") || av3license.StartsWith("active")))
                    {
                        imgWebSecurityStatus.ImageUrl = "~/Images/active.gif";
                        txtWebSecurityStatus.Text = "Evaluation";
                        txtWebSecurityStatus.ForeColor = Color.Green;
                    }
                    else if (av1state == 2 || av2state == 2 || av3state == 2)
                    {
                        imgWebSecurityStatus.ImageUrl = "~/Images/initializing.gif";
                        txtWebSecurityStatus.Text = "INITIALIZING";
                        txtWebSecurityStatus.ForeColor = Color.DarkOrange;
                    }
                    else
                    {
                        imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                        txtWebSecurityStatus.Text = "INACTIVE";
                        txtWebSecurityStatus.ForeColor = Color.Red;
                    }



                    if (iswf && wfabsent == 1 && wflicense.StartsWith("active"))
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/active.gif";
                        // The days-left figure is read from GetState(4) at render time. For
                        // example, a result of 12 gives "Evaluation  (12 days left)".
                        txtWebFilterStatus.Text = "Evaluation  (" + System.Convert.ToString(GetState(4)) + " days left)";
                        txtWebFilterStatus.ForeColor = Color.Green;
                    }
                    else if (iswf && wfabsent == 2)
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/initializing.gif";
                        txtWebFilterStatus.Text = "INITIALIZING";
                        txtWebFilterStatus.ForeColor = Color.DarkOrange;
                    }
                    else
                    {
                        imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                        txtWebFilterStatus.Text = "INACTIVE";
                        txtWebFilterStatus.ForeColor = Color.Red;
                    }
                }
                else if (state == 4)
                {

                    // Under state 4, both indicators show "Unlicensed " and the native engine
                    // states are ignored.
                    imgWebFilterStatus.ImageUrl = "~/Images/inactive.gif";
                    txtWebFilterStatus.Text = "Unlicensed ";
                    txtWebFilterStatus.ForeColor = Color.Red;

                    imgWebSecurityStatus.ImageUrl = "~/Images/inactive.gif";
                    txtWebSecurityStatus.Text = "Unlicensed ";
                    txtWebSecurityStatus.ForeColor = Color.Red;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

        }

        /// <summary>
        /// Fills the top summary bar and the bottom counters. The numbers come from DashboardHelper
        /// sums, from native live-connection and status calls, and from quarantine totals. If any
        /// step throws, the labels after that step keep their markup text, and the error is logged.
        /// </summary>
        private void PopulateLabels(DashboardHelper DashHelper, SQLiteConnection WMHistoryConn, SQLiteConnection WMActionConn) 
        {
            try
            {
                /*  Summary Bar  */
                long[] Sums = DashHelper.GetSums(WMHistoryConn);
                // "#,##0" adds group separators under the current culture; with en-US, 1234567
                // becomes "1,234,567".
                lblProcessedRequests.Text = Sums[0].ToString("#,##0");
                // Sums[1] is the byte total, formatted by the shared Formatters helper.
                lblTotalBandwidthConsumed.Text = Formatters.GetFormattedBytes(Sums[1]);

                int nLiveConnCount = 0;


                // The count is the number of indices from 0 to nCheckNumber - 1 whose result is
                // non-empty for this client's address. A result of 0 or -1 leaves the count at 0.
                int nCheckNumber = GetCheckNumber();
                if (nCheckNumber != -1)
                {
                    string strLiveConn;
                    for (int i = 0; i < nCheckNumber; i++)
                    {
                        strLiveConn = GetLiveConnection(i,Request.UserHostAddress);
                        if (strLiveConn != "")
                        {
                            nLiveConnCount++;
                        }
                    }
                }

                lblCurrentActiveConnections.Text = nLiveConnCount.ToString();

                int nQuarCount = 0;

                // The three totals are read with the keys passed as given and then summed. Any
                // non-zero sum turns the label red.
                LANDETRO.WebMonitor.DataHandler.Quarantine quarDB = new LANDETRO.WebMonitor.DataHandler.Quarantine();
                string WmQuarDBPath = DBHelper.GetQuarDBPath(Request);
                int totalscannedfiles = quarDB.getQuarTotals(WmQuarDBPath, "today_110");
                int totalscannedfilesToday = quarDB.getQuarTotals(WmQuarDBPath, "today_109");
                int totalscannedfilesyesterday = quarDB.getQuarTotals(WmQuarDBPath, "today_111");
                nQuarCount = totalscannedfiles + totalscannedfilesToday + totalscannedfilesyesterday;


                lblQuarantinedItems.Text = nQuarCount.ToString();
                if (nQuarCount > 0)
                {
                    lblQuarantinedItems.ForeColor = Color.Red;
                }

                /*  Summary Labels (Bottom)  */

                lblAVScannedDownloads.Text =  GetStatus(7);
                // The GetStatus strings are written as returned, with no parsing.
                lblAVAntiPhishingQuar.Text = GetStatus(11);

                String apb1;
                String apb2;

                apb1 = GetStatus(10);
                apb2 = GetStatus(14);


                long apb1long = 0;
                // TryParse leaves 0 when parsing fails, so a non-numeric status adds nothing. For
                // example, "12" and "abc" give a total of 12.
                long.TryParse(apb1, out apb1long);
                long apb2long = 0;
                long.TryParse(apb2, out apb2long);
                long apb3long = apb1long + apb2long;
                lblAVAntiPhishingBlocked.Text = apb3long.ToString();

                lblDownloadControlQuar.Text = GetStatus(13);
                lblDownloadControlBlocked.Text = GetStatus(12);

                lblWebFilteringQuar.Text = GetStatus(9);
                lblWebFilteringBlocked.Text = GetStatus(8);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Clears the chart's style and series and binds a bar series to "myhits", with "mydate"
        /// labels on the X axis. The first loop finds the maximum and the second rewrites each
        /// value in the caller's table using that maximum. The bars and the axis caption therefore
        /// share one scale. Item colours are set after DataBind because the series items exist only
        /// after binding.
        /// </summary>
        private void PopulateTotalHitsChart(DataTable HitsTable)
        {
            try
            {
                ChartTotalHits.Style.Clear();

                ChartTotalHits.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";

                for (int i = 0; i < ChartTotalHits.Series.Count; i++)
                {
                    ChartTotalHits.Series[i].Clear();
                }

                // Series
                ChartSeries MySeries1 = ChartTotalHits.Series[0];
                MySeries1.Type = ChartSeriesType.Bar;
                MySeries1.DataYColumn = "myhits";
                MySeries1.Appearance.LabelAppearance.Visible = false;

                // XAxis
                ChartTotalHits.PlotArea.XAxis.DataLabelsColumn = "mydate";
                ChartTotalHits.PlotArea.XAxis.Appearance.LabelAppearance.Dimensions.Margins.Top = (Telerik.Charting.Styles.Unit)8F;
                ChartTotalHits.PlotArea.XAxis.Appearance.LabelAppearance.RotationAngle = (float)90.0;
                ChartTotalHits.PlotArea.XAxis.Appearance.LabelAppearance.Position.AlignedPosition = AlignedPositions.None;

                // YAxis
                ChartTotalHits.PlotArea.YAxis.Appearance.MinorGridLines.Visible = false;


                // Formatting
                double MaxHits = (double)0;
                for (int i = 0; i < HitsTable.Rows.Count; i++)
                {
                    MaxHits = Math.Max(MaxHits, Convert.ToDouble(HitsTable.Rows[i]["myhits"]));
                }
                for (int i = 0; i < HitsTable.Rows.Count; i++)
                {
                    // Example: with a maximum of 2048, a row of 1024 becomes 1.0 and the axis
                    // caption becomes "Hits ('000)". With a maximum below 1000, the values are
                    // left as they are.
                    HitsTable.Rows[i]["myhits"] = GetFormattedHits(Convert.ToDouble(HitsTable.Rows[i]["myhits"]), MaxHits);
                }
                MySeries1.PlotArea.YAxis.AxisLabel.TextBlock.Text = GetHitsAxisLabel(MaxHits);
                ChartTotalHits.PlotArea.YAxis.AxisMode = ChartYAxisMode.Extended;

                ChartTotalHits.DataSource = HitsTable;
                ChartTotalHits.DataBind();

                // Every bar gets the same main and second fill colours.
                foreach (ChartSeriesItem item in ChartTotalHits.Series[0].Items)
                {
                    item.Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(215, 157, 32);
                    item.Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(237, 195, 96);
                }

                MySeries1 = null;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Mirrors PopulateTotalHitsChart for "mybandwidth". The bandwidth unit (bytes, KB, MB or
        /// GB) is chosen from the largest row and then applied to every row and to the axis
        /// caption.
        /// </summary>
        private void PopulateTotalBandwidthChart(DataTable BandwidthTable)
        {
            try
            {
                ChartTotalBandwidth.Style.Clear();

                ChartTotalBandwidth.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";

                for (int i = 0; i < ChartTotalBandwidth.Series.Count; i++)
                {
                    ChartTotalBandwidth.Series[i].Clear();
                }

                // Series
                ChartSeries MySeries2 = ChartTotalBandwidth.Series[0];
                MySeries2.Type = ChartSeriesType.Bar;
                MySeries2.DataYColumn = "mybandwidth";
                MySeries2.Appearance.LabelAppearance.Visible = false;

                // XAxis
                ChartTotalBandwidth.PlotArea.XAxis.DataLabelsColumn = "mydate";
                ChartTotalBandwidth.PlotArea.XAxis.Appearance.LabelAppearance.Dimensions.Margins.Top = (Telerik.Charting.Styles.Unit)8F;
                ChartTotalBandwidth.PlotArea.XAxis.Appearance.LabelAppearance.RotationAngle = (float)90.0;
                ChartTotalBandwidth.PlotArea.XAxis.Appearance.LabelAppearance.Position.AlignedPosition = AlignedPositions.None;

                // YAxis
                ChartTotalBandwidth.PlotArea.YAxis.Appearance.MinorGridLines.Visible = false;


                // Formatting
                double MaxBandwidth = (double)0;
                for (int i = 0; i < BandwidthTable.Rows.Count; i++)
                {
                    MaxBandwidth = Math.Max(MaxBandwidth, Convert.ToDouble(BandwidthTable.Rows[i]["mybandwidth"]));
                }
                for (int i = 0; i < BandwidthTable.Rows.Count; i++)
                {
                    // Example: with a maximum of 5,242,880 bytes the unit is MB, so a row of
                    // 1,048,576 becomes 1.0 and the caption becomes "Bandwidth (MB)".
                    BandwidthTable.Rows[i]["mybandwidth"] = GetFormattedBandwidth(Convert.ToDouble(BandwidthTable.Rows[i]["mybandwidth"]), MaxBandwidth);
                }
                MySeries2.PlotArea.YAxis.AxisLabel.TextBlock.Text = GetBandwidthAxisLabel(MaxBandwidth);
                ChartTotalBandwidth.PlotArea.YAxis.AxisMode = ChartYAxisMode.Extended;

                ChartTotalBandwidth.DataSource = BandwidthTable;
                ChartTotalBandwidth.DataBind();

                foreach (ChartSeriesItem item in ChartTotalBandwidth.Series[0].Items)
                {
                    item.Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(215, 157, 32);
                    item.Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(237, 195, 96);
                }

                MySeries2 = null;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Plots today's hourly hits on the primary Y axis and bandwidth on YAxis2. Items are added
        /// one at a time with AddItem rather than through data binding. Both columns are scaled
        /// first, using the same helpers as the daily charts, and the X axis is then given 24 fixed
        /// hour labels.
        /// </summary>
        private void PopulateHitsBandwidthChart(DataTable HitsBandwidthTable)
        {
            try
            {
                ChartHitsBandwidth.Style.Clear();

                ChartHitsBandwidth.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";

                // Every series is cleared here; both series then get their items through AddItem
                // below.
                for (int s = 0; s < ChartHitsBandwidth.Series.Count; s++)
                {
                    ChartHitsBandwidth.Series[s].Clear();
                }

                // Series
                ChartSeries HitsSeries = ChartHitsBandwidth.Series[0];
                ChartSeries BandwidthSeries = ChartHitsBandwidth.Series[1];

                HitsSeries.Appearance.LabelAppearance.Visible = false;
                HitsSeries.DataYColumn = "hits";
                HitsSeries.DataXColumn = "hour";
                BandwidthSeries.Appearance.LabelAppearance.Visible = false;
                BandwidthSeries.DataYColumn = "bandwidth";
                BandwidthSeries.DataXColumn = "hour";

                // Formatting
                double MaxHits = (double)0;
                double MaxBandwidth = (double)0;
                int i = 0;
                for (i = 0; i < HitsBandwidthTable.Rows.Count; i++)
                {
                    MaxHits = Math.Max(MaxHits, Convert.ToDouble(HitsBandwidthTable.Rows[i]["hits"]));
                    MaxBandwidth = Math.Max(MaxBandwidth, Convert.ToDouble(HitsBandwidthTable.Rows[i]["bandwidth"]));
                }

                for (i = 0; i < HitsBandwidthTable.Rows.Count; i++)
                {
                    HitsBandwidthTable.Rows[i]["hits"] = GetFormattedHits(Convert.ToDouble(HitsBandwidthTable.Rows[i]["hits"]), MaxHits);
                    HitsBandwidthTable.Rows[i]["bandwidth"] = GetFormattedBandwidth(Convert.ToDouble(HitsBandwidthTable.Rows[i]["bandwidth"]), MaxBandwidth);
                }
                HitsSeries.PlotArea.YAxis.AxisLabel.TextBlock.Text = GetHitsAxisLabel(MaxHits);
                // The bandwidth caption goes on YAxis2 so the two series can use different units.
                BandwidthSeries.PlotArea.YAxis2.AxisLabel.TextBlock.Text = GetBandwidthAxisLabel(MaxBandwidth);

                // XAxis
                ChartHitsBandwidth.PlotArea.XAxis.AutoScale = false;

                // An item is added for row i when its value is non-zero, or when any row from i to
                // 23 is non-zero. Trailing zero hours after the last non-zero row get no item.
                // Example: hits are non-zero only in rows 3 and 10, so rows 0 to 10 are plotted
                // and rows 11 to 23 are not.
                double Hours = (double)0;
                double Values = (double)0;
                bool foundNonZeros = true;
                for (i = 0; i < HitsBandwidthTable.Rows.Count; i++)
                {
                    // These unboxing casts need the cells to be stored as double. The inner scans
                    // read up to row 23, so a table with fewer than 24 rows throws once a zero
                    // value is reached, and the error is logged.
                    Hours = (double)(HitsBandwidthTable.Rows[i]["hits"]);
                    Values = (double)(HitsBandwidthTable.Rows[i]["bandwidth"]);

                    if  (Hours != 0)
                    {
                        // Each item is labelled with its row index as a string.
                        HitsSeries.AddItem((double)HitsBandwidthTable.Rows[i]["hits"], i.ToString());
                    }
                    else
                    {
                        for (int j = i; j < 24; j++)
                        {
                            Hours = (double)(HitsBandwidthTable.Rows[j]["hits"]);
                            if (Hours != 0)
                            {
                                foundNonZeros = false;
                            }
                        }
                        if (foundNonZeros == false)
                        {
                            HitsSeries.AddItem((double)HitsBandwidthTable.Rows[i]["hits"], i.ToString());
                        }
                    }
                    // The flag is reset before the bandwidth check and again after it, so each
                    // series and each row starts its scan fresh.
                    foundNonZeros = true;
                    if (Values != 0)
                    {
                        BandwidthSeries.AddItem((double)HitsBandwidthTable.Rows[i]["bandwidth"], i.ToString());
                    }
                    else
                    {
                        for (int j = i; j < 24; j++)
                        {
                            Values = (double)(HitsBandwidthTable.Rows[j]["bandwidth"]);
                            if (Values !=0){
                                foundNonZeros =false;
                            }
                        }
                        if (foundNonZeros == false)
                        {
                            BandwidthSeries.AddItem((double)HitsBandwidthTable.Rows[i]["bandwidth"], i.ToString());
                        }
                    }
                    foundNonZeros = true;
                }


                // The labels are built from today's date at hours 0 to 23, so they read "00:00"
                // through "23:00". Because AutoScale is off, these 24 labels are used instead of
                // automatic ones.
                ChartHitsBandwidth.PlotArea.XAxis.Items.Clear();
                for (i = 0; i < 24; i++)
                {
                    DateTime dt = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, i, 0, 0);
                    ChartHitsBandwidth.PlotArea.XAxis.Items.Add(new ChartAxisItem(dt.ToString("HH:mm")));
                }

                // Series Colors
                HitsSeries.Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(113, 88, 143);
                BandwidthSeries.Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(219, 132, 61);

                BandwidthSeries = null;
                HitsSeries = null;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Draws the top-category hit pie. The "unknown" category is moved to the end, each segment
        /// gets a label scaled by the largest value, and a legend entry with a colour pair is set
        /// for indexes 0 to 4 only. Rows beyond the fifth are still plotted, but they get no legend
        /// entry and no explicit colour.
        /// </summary>
        private void PopulateHitsPieChart(DataTable HitsTable)
        {
            try
            {
                ChartHitsPie.Style.Clear();

                ChartHitsPie.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";

                for (int i = 0; i < ChartHitsPie.Series.Count; i++)
                {
                    ChartHitsPie.Series[i].Clear();
                }

                // Series
                ChartSeries MySeries3 = ChartHitsPie.Series[0];
                MySeries3.Type = ChartSeriesType.Pie;
                MySeries3.Appearance.DiameterScale = 0.5;

                // Formatting
                long MaxHits = 0;
                for (int i = 0; i < HitsTable.Rows.Count; i++)
                {
                    // The maximum is taken before "unknown" is moved, and moving a row does not
                    // change it.
                    MaxHits = Math.Max(MaxHits, Convert.ToInt64(HitsTable.Rows[i]["hits"]));
                }
                // Add unknown category last
                try
                {
                    // set category as primary key
                    DataColumn[] key = new DataColumn[1];
                    key[0] = HitsTable.Columns["category"];
                    // The primary key makes Rows.Contains and Rows.Find work by category.
                    // Duplicate or null categories make this assignment throw. The empty catch
                    // then leaves the order unchanged and plotting continues.
                    HitsTable.PrimaryKey = key;

                    // check if unknown has value
                    if (HitsTable.Rows.Contains("unknown"))
                    {
                        // A copy of the row is built before the original is removed. Adding the
                        // copy then places it after every other row.
                        DataRow unknownRow = HitsTable.NewRow();
                        unknownRow["category"] = HitsTable.Rows.Find("unknown")["category"];
                        unknownRow["hits"] = HitsTable.Rows.Find("unknown")["hits"];
                        HitsTable.Rows.Remove(HitsTable.Rows.Find("unknown"));
                        HitsTable.Rows.Add(unknownRow);
                    }
                }
                catch
                { }

                for (int i = 0; i < HitsTable.Rows.Count; i++)
                {
                    // The (long) casts need the hits stored as Int64. Example: hits 1536 with a
                    // maximum of 2000 give the label "1.5K".
                    string LabelText = GetPieSegmentHitsLabel((long)HitsTable.Rows[i]["hits"], MaxHits);
                    MySeries3.AddItem((double)((long)HitsTable.Rows[i]["hits"]), LabelText);

                    // Index i sets lblHitsSegment(i+1), its image and a fixed colour pair.
                    // PopulateBandwidthPieChart uses the same five colour pairs, so a given
                    // position has the same colours in both pies.
                    switch (i)
                    {
                        case 0:
                            lblHitsSegment1.Visible = true;
                            imgHitsSegment1.Visible = true;
                            lblHitsSegment1.Text = Convert.ToString(HitsTable.Rows[i]["category"]);
                            MySeries3.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(138, 215, 227);
                            MySeries3.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(65, 177, 201);
                            break;

                        case 1:
                            lblHitsSegment2.Visible = true;
                            imgHitsSegment2.Visible = true;
                            lblHitsSegment2.Text = Convert.ToString(HitsTable.Rows[i]["category"]);
                            MySeries3.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(218, 195, 141);
                            MySeries3.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(176, 142, 57);
                            break;

                        case 2:
                            lblHitsSegment3.Visible = true;
                            imgHitsSegment3.Visible = true;
                            lblHitsSegment3.Text = Convert.ToString(HitsTable.Rows[i]["category"]);
                            MySeries3.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(146, 209, 105);
                            MySeries3.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(98, 178, 42);
                            break;

                        case 3:
                            lblHitsSegment4.Visible = true;
                            imgHitsSegment4.Visible = true;
                            lblHitsSegment4.Text = Convert.ToString(HitsTable.Rows[i]["category"]);
                            MySeries3.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(200, 122, 215);
                            MySeries3.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(155, 38, 174);
                            break;

                        case 4:
                            lblHitsSegment5.Visible = true;
                            imgHitsSegment5.Visible = true;
                            lblHitsSegment5.Text = Convert.ToString(HitsTable.Rows[i]["category"]);
                            MySeries3.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(89, 130, 235);
                            MySeries3.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(16, 61, 131);
                            break;
                    }
                }


                // The segment label text is set to a small Verdana font in dark grey.
                MySeries3.Appearance.TextAppearance.TextProperties.Font = new System.Drawing.Font("Verdana", 6);
                MySeries3.Appearance.TextAppearance.TextProperties.Color = System.Drawing.Color.FromArgb(64, 64, 64);

                MySeries3 = null;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Mirrors PopulateHitsPieChart for the "bandwidth" column. Labels use the same unit
        /// thresholds as the bar charts. For example, 3,145,728 bytes with a maximum of at least 1
        /// MB give "3MB".
        /// </summary>
        private void PopulateBandwidthPieChart(DataTable BandwidthTable)
        {
            try
            {
                ChartBandwidthPie.Style.Clear();

                ChartBandwidthPie.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";

                for (int i = 0; i < ChartBandwidthPie.Series.Count; i++)
                {
                    ChartBandwidthPie.Series[i].Clear();
                }

                // Series
                ChartSeries MySeries4 = ChartBandwidthPie.Series[0];
                MySeries4.Type = ChartSeriesType.Pie;
                MySeries4.Appearance.DiameterScale = 0.5;

                // Formatting
                long MaxBandwidth = 0;
                for (int i = 0; i < BandwidthTable.Rows.Count; i++)
                {
                    MaxBandwidth = Math.Max(MaxBandwidth, Convert.ToInt64(BandwidthTable.Rows[i]["bandwidth"]));
                }
                // Add unknown category last
                try
                {
                    // set category as primary key
                    DataColumn[] key = new DataColumn[1];
                    key[0] = BandwidthTable.Columns["category"];
                    BandwidthTable.PrimaryKey = key;

                    // check if unknown has value
                    if (BandwidthTable.Rows.Contains("unknown"))
                    {
                        // Only the category and bandwidth values are copied into the new row. Any
                        // other column of the re-added unknown row is left empty.
                        DataRow unknownRow = BandwidthTable.NewRow();
                        unknownRow["category"] = BandwidthTable.Rows.Find("unknown")["category"];
                        unknownRow["bandwidth"] = BandwidthTable.Rows.Find("unknown")["bandwidth"];
                        BandwidthTable.Rows.Remove(BandwidthTable.Rows.Find("unknown"));
                        BandwidthTable.Rows.Add(unknownRow);
                    }
                }
                catch
                { }

                for (int i = 0; i < BandwidthTable.Rows.Count; i++)
                {
                    // The label's unit comes from the largest row, so every segment in the pie
                    // shows the same unit.
                    string LabelText = GetPieSegmentBandwidthLabel((long)BandwidthTable.Rows[i]["bandwidth"], MaxBandwidth);
                    MySeries4.AddItem((double)((long)BandwidthTable.Rows[i]["bandwidth"]), LabelText);

                    // Index i sets lblBandwidthSegment(i+1) and the same colour pair as the hit
                    // pie at that position.
                    switch (i)
                    {
                        case 0:
                            lblBandwidthSegment1.Visible = true;
                            imgBandwidthSegment1.Visible = true;
                            lblBandwidthSegment1.Text = Convert.ToString(BandwidthTable.Rows[i]["category"]);
                            MySeries4.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(138, 215, 227);
                            MySeries4.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(65, 177, 201);
                            break;

                        case 1:
                            lblBandwidthSegment2.Visible = true;
                            imgBandwidthSegment2.Visible = true;
                            lblBandwidthSegment2.Text = Convert.ToString(BandwidthTable.Rows[i]["category"]);
                            MySeries4.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(218, 195, 141);
                            MySeries4.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(176, 142, 57);
                            break;

                        case 2:
                            lblBandwidthSegment3.Visible = true;
                            imgBandwidthSegment3.Visible = true;
                            lblBandwidthSegment3.Text = Convert.ToString(BandwidthTable.Rows[i]["category"]);
                            MySeries4.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(146, 209, 105);
                            MySeries4.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(98, 178, 42);
                            break;

                        case 3:
                            lblBandwidthSegment4.Visible = true;
                            imgBandwidthSegment4.Visible = true;
                            lblBandwidthSegment4.Text = Convert.ToString(BandwidthTable.Rows[i]["category"]);
                            MySeries4.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(200, 122, 215);
                            MySeries4.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(155, 38, 174);
                            break;

                        case 4:
                            lblBandwidthSegment5.Visible = true;
                            imgBandwidthSegment5.Visible = true;
                            lblBandwidthSegment5.Text = Convert.ToString(BandwidthTable.Rows[i]["category"]);
                            MySeries4.Items[i].Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(89, 130, 235);
                            MySeries4.Items[i].Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(16, 61, 131);
                            break;
                    }
                }


                MySeries4.Appearance.TextAppearance.TextProperties.Font = new System.Drawing.Font("Verdana", 6);
                MySeries4.Appearance.TextAppearance.TextProperties.Color = System.Drawing.Color.FromArgb(64, 64, 64);

                MySeries4 = null;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Data-binds a bar chart of blocked-category counts, with "catcount" on Y and "category"
        /// labels on X. Unlike the hit and bandwidth charts, the values are not rescaled, so the Y
        /// axis shows raw counts. Item colours and Y-axis caption styling are applied after
        /// DataBind.
        /// </summary>
        private void PopulateTopBlockedCategories(DataTable BlockedCategoriesTable)
        {
            try
            {
                ChartBlockedCats.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";

                ChartBlockedCats.Style.Clear();

                // Plot Area
                ChartBlockedCats.PlotArea.YAxis.Appearance.LabelAppearance.Dimensions.Margins.Bottom = (Telerik.Charting.Styles.Unit)(-7F);

                for (int i = 0; i < ChartBlockedCats.Series.Count; i++)
                {
                    ChartBlockedCats.Series[i].Clear();
                }

                // Series
                ChartSeries MySeries5 = ChartBlockedCats.Series[0];
                MySeries5.Type = ChartSeriesType.Bar;
                MySeries5.DataYColumn = "catcount";
                MySeries5.Appearance.LabelAppearance.Visible = false;

                // XAxis
                ChartBlockedCats.PlotArea.XAxis.DataLabelsColumn = "category";

                // YAxis
                ChartBlockedCats.AutoTextWrap = true;
                ChartBlockedCats.PlotArea.YAxis.Appearance.MinorGridLines.Visible = false;
                // Extended axis mode is also used on the two daily bar charts.
                ChartBlockedCats.PlotArea.YAxis.AxisMode = ChartYAxisMode.Extended;

                ChartBlockedCats.DataSource = BlockedCategoriesTable;
                ChartBlockedCats.DataBind();

                foreach (ChartSeriesItem item in ChartBlockedCats.Series[0].Items)
                {
                    item.Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(225, 117, 85);
                    item.Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(178, 33, 0);
                }


                // The bottom margin of the plot area is set after binding, together with the
                // caption font and colour.
                ChartBlockedCats.PlotArea.Appearance.Dimensions.Margins.Bottom = (Telerik.Charting.Styles.Unit)43F;
                ChartBlockedCats.PlotArea.YAxis.AxisLabel.Visible = true;
                ChartBlockedCats.PlotArea.YAxis.AxisLabel.TextBlock.Visible = true;
                ChartBlockedCats.PlotArea.YAxis.AxisLabel.TextBlock.Appearance.TextProperties.Font = new System.Drawing.Font(new FontFamily("Verdana"), 7F, System.Drawing.FontStyle.Regular);
                ChartBlockedCats.PlotArea.YAxis.AxisLabel.TextBlock.Appearance.TextProperties.Color = System.Drawing.Color.FromArgb(64, 64, 64);

                MySeries5 = null;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Index 0 goes to the blocked-requests grid and index 1 to the blocked-threats grid. If
        /// the first bind throws, the second grid is not bound.
        /// </summary>
        private void PopulateGrids(DataTable[] DataTableArray)
        {
            try
            {
                gridLatestBlockedRequests.DataSource = DataTableArray[0];
                gridLatestBlockedRequests.DataBind();

                gridLatestBlockedThreats.DataSource = DataTableArray[1];
                gridLatestBlockedThreats.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }



        /// <summary>
        /// The scale depends on the maximum, not on the value itself. With a maximum of 1000 or
        /// more, every value is divided by 1024 and rounded to two places. Example: a maximum of
        /// 1000 with hits of 999 gives 0.98. Below that maximum the value is returned unchanged. A
        /// NaN or infinite value makes Convert.ToDecimal throw, which is logged, and 0 is returned.
        /// </summary>
        private double GetFormattedHits(double Hits, double MaxHits)
        {
            double FormattedHits = 0;
            try
            {
                decimal myhits = Convert.ToDecimal(Hits);
                if (MaxHits >= 1000)
                {
                    FormattedHits = Math.Round((double)(myhits / 1024), 2);
                }
                else
                {
                    FormattedHits = Hits;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return FormattedHits;
        }

        /// <summary>
        /// The ranges are: below 1024 stays in bytes, 1024 up to 1 MiB gives KB, 1 MiB up to 1 GiB
        /// gives MB, and anything larger gives GB. Example: a maximum of 2,000,000 selects MB, and
        /// a row of 500,000 becomes 0.48. On a conversion failure, 0 is returned after logging.
        /// </summary>
        private double GetFormattedBandwidth(double Bandwidth, double MaxBandwidth)
        {
            double FormattedBandwidth = 0;
            try
            {
                decimal myBandwidth = Convert.ToDecimal(Bandwidth);
                // The constants are int products; 1024*1024*1024 is 1,073,741,824, which still
                // fits in an int.
                if (MaxBandwidth >= 1024 && MaxBandwidth < (1024 * 1024))
                {
                    FormattedBandwidth = Math.Round((double)(myBandwidth / 1024), 2);
                }
                else if (MaxBandwidth >= (1024 * 1024) && MaxBandwidth < (1024 * 1024 * 1024))
                {
                    FormattedBandwidth = Math.Round((double)(myBandwidth / 1024 / 1024), 2);
                }
                else if (MaxBandwidth >= (1024 * 1024 * 1024))
                {
                    FormattedBandwidth = Math.Round((double)(myBandwidth / 1024 / 1024 / 1024), 2);
                }
                else
                {
                    FormattedBandwidth = Bandwidth;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return FormattedBandwidth;
        }

        /// <summary>
        /// These thresholds must stay in step with GetFormattedBandwidth. If they differ, the
        /// caption names a unit that the plotted values do not use.
        /// </summary>
        private string GetBandwidthAxisLabel(double MaxBandwidth) 
        {
            string Label = string.Empty;
            try
            {
                if (MaxBandwidth >= 1024 && MaxBandwidth < (1024 * 1024))
                {
                    Label = "Bandwidth (KB)";
                }
                else if (MaxBandwidth >= (1024 * 1024) && MaxBandwidth < (1024 * 1024 * 1024))
                {
                    Label = "Bandwidth (MB)";
                }
                else if (MaxBandwidth >= (1024 * 1024 * 1024))
                {
                    Label = "Bandwidth (GB)";
                }
                else
                {
                    Label = "Bandwidth (Bytes)";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return Label;
        }

        /// <summary>
        /// This caption pairs with GetFormattedHits and shares its threshold of 1000.
        /// </summary>
        private string GetHitsAxisLabel(double MaxHits) 
        {
            string Label = string.Empty;
            try
            {
                if (MaxHits >= 1000)
                {
                    Label = "Hits ('000)";
                }
                else
                {
                    Label = "Hits";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return Label;
        }


        /// <summary>
        /// Uses the same unit ranges as GetFormattedBandwidth, but compares them as long values and
        /// adds the unit to the text. Below 1024, the plain number is returned with no unit.
        /// </summary>
        private string GetPieSegmentBandwidthLabel(long Bandwidth, long MaxBandwidth) 
        {
            string Label = string.Empty;
            try
            {
                decimal myBandwidth = Convert.ToDecimal(Bandwidth);
                if (MaxBandwidth >= 1024 && MaxBandwidth < (1024 * 1024))
                {
                    Label = Convert.ToString(Math.Round((double)(myBandwidth / 1024), 2)) + "KB";
                }
                else if (MaxBandwidth >= (1024 * 1024) && MaxBandwidth < (1024 * 1024 * 1024))
                {
                    Label = Convert.ToString(Math.Round((double)(myBandwidth / 1024 / 1024), 2)) + "MB";
                }
                else if (MaxBandwidth >= (1024 * 1024 * 1024))
                {
                    Label = Convert.ToString(Math.Round((double)(myBandwidth / 1024 / 1024 / 1024), 2)) + "GB";
                }
                else
                {
                    Label = Convert.ToString(Bandwidth);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return Label;
        }

        /// <summary>
        /// With a maximum of 1000 or more, the value is divided by 1024 and suffixed "K". Example:
        /// 2048 gives "2K".
        /// </summary>
        private string GetPieSegmentHitsLabel(long Hits, long MaxHits) 
        {
            string Label = string.Empty;
            try
            {
                decimal myhits = Convert.ToDecimal(Hits);
                if (MaxHits >= 1000)
                {
                    Label = Convert.ToString(Math.Round((double)(myhits / 1024), 2)) + "K";
                }
                else
                {
                    Label = Convert.ToString(Hits);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return Label;
        }


        /// <summary>
        /// Swaps which FreeWare panel is visible. btnFWMaximize_Click has the same body, so either
        /// button toggles the pair whatever its current state.
        /// </summary>
        protected void btnFWMinimize_Click(object sender, ImageClickEventArgs e)
        {
            if (pnlFreeWareMin.Visible)
            {
                pnlFreeWareMin.Visible = false;
                pnlFreeWareMax.Visible = true;
            }
            else
            {
                pnlFreeWareMin.Visible = true;
                pnlFreeWareMax.Visible = false;
            }
            CookieHelper.SetDashboardCookie(pnlMinimize.Visible, Response);
        }

        /// <summary>
        /// Swaps the two normal panels so exactly one stays visible. btnMaximize_Click has the same
        /// body.
        /// </summary>
        protected void btnMinimize_Click(object sender, ImageClickEventArgs e)
        {
            if (pnlMinimize.Visible)
            {
                pnlMinimize.Visible = false;
                pnlMaximize.Visible = true;
            }
            else
            {
                pnlMinimize.Visible = true;
                pnlMaximize.Visible = false;
            }
            CookieHelper.SetDashboardCookie(pnlMinimize.Visible, Response);
        }

        protected void btnFWMaximize_Click(object sender, ImageClickEventArgs e)
        {
            if (pnlFreeWareMin.Visible)
            {
                pnlFreeWareMin.Visible = false;
                pnlFreeWareMax.Visible = true;
            }
            else
            {
                pnlFreeWareMin.Visible = true;
                pnlFreeWareMax.Visible = false;
            }
            CookieHelper.SetDashboardCookie(pnlMinimize.Visible, Response);
        }

        protected void btnMaximize_Click(object sender, ImageClickEventArgs e)
        {
            if (pnlMinimize.Visible)
            {
                pnlMinimize.Visible = false;
                pnlMaximize.Visible = true;
            }
            else
            {
                pnlMinimize.Visible = true;
                pnlMaximize.Visible = false;
            }
            CookieHelper.SetDashboardCookie(pnlMinimize.Visible, Response);
        }

        /// <summary>
        /// Both the check box and the combo box route through SetRefreshCookie, which resets the
        /// client timer and stores both settings together.
        /// </summary>
        protected void chkbxAutoRefresh_CheckedChanged(object sender, EventArgs e)
        {
            SetRefreshCookie();
        }

        protected void cmbRefreshTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            SetRefreshCookie();
        }

        /// <summary>
        /// The pending timer is always cleared first, then re-armed only when auto-refresh is
        /// checked. The cookie gets bool.ToString plus the seconds. Example: "90" with the box
        /// checked gives hiddenTime "90000", a 90000 ms setTimeout and the cookie "True,90", which
        /// Page_Load reads back.
        /// </summary>
        private void SetRefreshCookie()
        {
            string cookieval = "";
            // The selected value is one of the five strings that PopulateCombobox adds, so the
            // conversion receives a whole number of seconds.
            int timeintsec = System.Convert.ToInt32(cmbRefreshTime.SelectedValue)*1000; // time in ms
            hiddenTime.Value = timeintsec.ToString();
            string script;
            script = "clearTimeout(timeoutID)";
            RadAjaxManager.ResponseScripts.Add(script);
            if (chkbxAutoRefresh.Checked)
            {
                bool t = true;
                cookieval = t.ToString() + ",";
                script = "timeoutID = setTimeout('RefreshPage()', " + timeintsec + ")";
                
            }
            else
            {
                // The unchecked branch registers a second clearTimeout. The cookie still keeps the
                // chosen seconds, so re-enabling restores that interval.
                cookieval = false.ToString() + ",";
                script = "clearTimeout(timeoutID)";
            }
            RadAjaxManager.ResponseScripts.Add(script);
            cookieval += cmbRefreshTime.SelectedValue;
            CookieHelper.SetDashboardRefreshCookie(cookieval, Response);
        }

        /// <summary>
        /// Response.Buffer plus Flush sends everything written so far to the client before the rest
        /// of the page is rendered. The script reaches two frame levels up to a banner frame and
        /// shows its progress element, so it relies on the page being loaded inside that frame
        /// layout.
        /// </summary>
        private void ForcePageFlush()
        {
            Response.Buffer = true; 
            Response.Write("<script language='javascript'>");
            // The blank writes add only whitespace inside the script block.
            Response.Write("                                                                                       ");
            Response.Write("                                                                                       ");
            Response.Write("parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = '';");
            Response.Write("                                                                                       ");
            Response.Write("                                                                                       ");
            Response.Write("</script>");
            Response.Flush();
        }

        /// <summary>
        /// Reloads the data and status for an existing page, then re-arms the timer from
        /// hiddenTime, which holds milliseconds. An unparsable value falls back to 30000; for
        /// example, an empty string gives a 30-second timer.
        /// </summary>
        protected void Button1_Click(object sender, EventArgs e)
        {
            PopulateDashboard();
            PopulateStatus();
            string script;
            int refreshms;
            if (!int.TryParse(hiddenTime.Value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out refreshms))
            {
                refreshms = 30 * 1000; // default
            }
            // Formatting with InvariantCulture keeps the millisecond number free of group
            // separators inside the generated script.
            script = "timeoutID = setTimeout('RefreshPage()', " + refreshms.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
            RadAjaxManager.ResponseScripts.Add(script);
            // The page's own ViewState bag is cleared only after the controls have been
            // repopulated.
            this.ViewState.Clear();
        }
    }    
}
