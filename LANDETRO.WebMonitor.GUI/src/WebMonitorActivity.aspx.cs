/*
 * Code-behind for a page that lists activity log entries for a chosen day in a paged RadGrid.
 * Every handler ends in PopulateGrid, which picks a database file, loads one page through
 * ActivityLog on a worker thread while keeping the response alive, and then binds the rows or
 * shows a "no activity" message. The date and refresh handlers call CreateDBSnapshot first when
 * the selected date is today and pass null otherwise, letting PopulateGrid resolve the path
 * itself. Paging handlers reuse the ActivityLog and snapshot path that PopulateGrid leaves in
 * session, so they only work after PopulateGrid has run in that session.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using System.Threading;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class WebMonitorActivity : SuperPage
    {
        /// <summary>
        /// Only the first GET sets up the page: the date defaults to today, so the initial load
        /// always takes a snapshot and shows page 1; postbacks are handled by the button events
        /// instead.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!IsPostBack)
                {
                    dtDate.SelectedDate = DateTime.Today;
                    DebugHelper.LogInfo("SelectedDate = " + DateTime.Today.ToLongDateString(), "LANDETRO.WebMonitor.GUI");

                    //change color of picture on mouse hover
                    btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                    btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");
                    btnRefresh.ToolTip = "Refresh";

                    string strSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
                    PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, 1);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        // The DB is always taken out from the location configured in GetActionDBpath
        // unless the date the user enters is different to the current one.
        // If the user has entered a date which is not the current date,
        // the path is returned to the user and stored in a session variable
        private void PopulateGrid(DateTime p_Date, string p_SnapshotDBPath, int p_iPageNumber)
        {
            try
            {
                // Controls are shown and the error cleared up front so an earlier "no activity"
                // state does not stick; the failure branches below hide them again.
                ShowControls();
                HideError();
                lblCurrentPage.Text = p_iPageNumber.ToString();

                DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

                string strDBPath = string.Empty;
                // A null or empty path means the database for the date from GetActionDBpath; the
                // empty string is stored in session so later paging takes this same branch, and
                // lblSnapshot is cleared because there is no snapshot to describe.
                if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
                {
                    strDBPath = DBHelper.GetActionDBpath(Request, p_Date);
                    lblSnapshot.Text = string.Empty;
                    Session["SnapshotDBPath"] = string.Empty;
                }
                else
                {
                    strDBPath = p_SnapshotDBPath;
                    // Storing the snapshot path lets the paging handlers keep reading the same
                    // file instead of taking a new snapshot for each page.
                    Session["SnapshotDBPath"] = p_SnapshotDBPath;
                }
                DebugHelper.LogInfo("DB being used: " + strDBPath, "LANDETRO.WebMonitor.GUI");

                // Put the date in Session for later reuse, as we want to create a new DB when the user goes to a previous date
                Session["ActivityLogSelectedDate"] = p_Date;

                // A missing file is reported to the user as no activity for the date rather than
                // as an error.
                if (System.IO.File.Exists(strDBPath))
                {
                    // A new ActivityLog is built on every call and replaces the one in session, so
                    // the page shown depends on the page number passed in, not on the previous
                    // object.
                    ActivityLog oActivityLog = new ActivityLog(strDBPath, p_iPageNumber);
                    lblTotalPages.Text = oActivityLog.TotalPages.ToString();
                    Session["DataHandler.ActivityLog"] = oActivityLog;

                    // PopulateActivityLog runs on its own thread while this request thread polls
                    // it; ActivityLogDataSet is read only after that thread has ended.
                    Thread PopulateActLog = new Thread(new ThreadStart(oActivityLog.PopulateActivityLog));
                    PopulateActLog.Start();

                    //stay in this loop until thread is complete
                    int scriptCounter = 0;
                    while (PopulateActLog.IsAlive)
                    {
                        //this loop will send a javascript function to keep the
                        //screen active with messages every 12 times the loop has been cycled when complete 12 will write out script tags that do nothing
                        //then the loop will flush output to browser to keep it alive
                        //after we have flushed the output we will reset the screen counter to zero and begin the loop again
                        if (scriptCounter == 12)
                        {
                            //writing script tags to screen this script will do nothing with the client
                            //this is needed becuase there is no other way to make the screen flush
                            //output to the screen that will not affect the performance of the page
                            Response.Write("<span style=\"display: none;\"></span>");
                            Response.Flush();
                        }
                        scriptCounter++;
                        if (scriptCounter == 13)
                        {
                            scriptCounter = 0;
                        }
                        Thread.Sleep(500);
                    }

                    DataSet dsActivityLog = oActivityLog.ActivityLogDataSet;
                    // An empty first table leads to the same message as a missing file.
                    if (dsActivityLog.Tables[0].Rows.Count > 0)
                    {
                        RadGrid.DataSource = dsActivityLog.Tables[0];
                        RadGrid.DataBind();

                        // With one page or none, the paging panel that ShowControls made visible
                        // is hidden again.
                        if (oActivityLog.TotalPages <= 1)
                        {
                            pnlPaging.Visible = false;
                        }
                    }
                    else
                    {
                        DebugHelper.LogWarning("Database not empty!", "LANDETRO.WebMonitor.GUI");
                        HideControls();
                        ShowError("No Activity present for " + p_Date.ToShortDateString() + ".");
                    }
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");
                    HideControls();
                    ShowError("No Activity present for " + p_Date.ToShortDateString() + ".");
                }
                DebugHelper.LogInfo("Finished at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");
            }
            catch (Exception ex)
            {
                // On an exception the grid, paging and snapshot label are hidden but no message is
                // set, so the error panel stays as HideError left it.
                HideControls();
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                // Refresh pauses half a second first; only today's date gets a new snapshot, and
                // other dates use the path from DBHelper.GetActionDBpath.
                Thread.Sleep(500);
                string strSnapshotDBPath = null;

                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    strSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
                }

                PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, 1);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            try
            {
                // Needs the ActivityLog stored by an earlier PopulateGrid; if the session no
                // longer holds it, the null dereference is caught and logged and the grid is not
                // reloaded.
                ActivityLog oActivityLog = Session["DataHandler.ActivityLog"] as ActivityLog;
                oActivityLog.PageNumber = 1;

                string strSnapshotDBPath = Session["SnapshotDBPath"] as string;

                PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, 1);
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
                ActivityLog oActivityLog = Session["DataHandler.ActivityLog"] as ActivityLog;
                // Stops at page 1: from page 3 it goes to 2, and on page 1 it stays on 1 and
                // reloads it.
                if (oActivityLog.PageNumber > 1)
                {
                    oActivityLog.PageNumber -= 1;
                }

                string strSnapshotDBPath = Session["SnapshotDBPath"] as string;

                PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, oActivityLog.PageNumber);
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
                ActivityLog oActivityLog = Session["DataHandler.ActivityLog"] as ActivityLog;
                // Stops at TotalPages: on page 5 of 5 the same page is reloaded.
                if (oActivityLog.PageNumber < oActivityLog.TotalPages)
                {
                    oActivityLog.PageNumber += 1;
                }

                string strSnapshotDBPath = Session["SnapshotDBPath"] as string;

                PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, oActivityLog.PageNumber);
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
                ActivityLog oActivityLog = Session["DataHandler.ActivityLog"] as ActivityLog;
                // Jumps to TotalPages as counted when the log was last loaded.
                oActivityLog.PageNumber = oActivityLog.TotalPages;

                string strSnapshotDBPath = Session["SnapshotDBPath"] as string;

                PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, oActivityLog.PageNumber);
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
                int iPageNumber = 0;
                // A failed parse leaves 0; the upper bound is applied before the lower, so "99"
                // with 5 pages gives 5, "abc" or "-2" gives 1, and with 0 total pages any input
                // ends as 1.
                Int32.TryParse(txtCurrentPage.Text.Trim(), out iPageNumber);

                ActivityLog oActivityLog = Session["DataHandler.ActivityLog"] as ActivityLog;

                if (iPageNumber > oActivityLog.TotalPages)
                {
                    iPageNumber = oActivityLog.TotalPages;
                }

                if (iPageNumber <= 0)
                {
                    iPageNumber = 1;
                }

                string strSnapshotDBPath = Session["SnapshotDBPath"] as string;
                oActivityLog.PageNumber = iPageNumber;
                PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, iPageNumber);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        // If the date input by the user is today, then the DB is copied over, otherwise a path
        // to DB for a date different to today is returned to the caller of the method
        // DBHelper.GetSnapshotActionDBPath
        private string CreateDBSnapshot(DateTime date)
        {
            // Returns null if the snapshot call throws, which makes PopulateGrid fall back to
            // DBHelper.GetActionDBpath and leaves lblSnapshot as it was.
            string strSnapshotDBPath = null;
            DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");
            DateTime dtLastUpdate;
            try
            {
                // If the timestamp we use to compare the tables differs, then we need to call the copy method
                dtLastUpdate = DateTime.Now; // for debugging purposes only
                strSnapshotDBPath = DBHelper.GetSnapshotActionDBPath(Request, date, out dtLastUpdate);
                // The label shows the time handed back through the out parameter, not the time of
                // this request.
                lblSnapshot.Text = string.Format("Snapshot taken at {0}", dtLastUpdate.ToLongTimeString());
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return strSnapshotDBPath;
        }

        /// <summary>
        /// ShowControls and HideControls toggle the same three controls, the ones PopulateGrid
        /// hides whenever no rows are bound.
        /// </summary>
        private void ShowControls()
        {
            RadGrid.Visible = true;
            pnlPaging.Visible = true;
            lblSnapshot.Visible = true;
        }

        private void HideControls()
        {
            RadGrid.Visible = false;
            pnlPaging.Visible = false;
            lblSnapshot.Visible = false;
        }

        private void ShowError(string p_sErrorMessage)
        {
            lblError.Text = p_sErrorMessage.Trim();
            pnlError.Visible = true;
        }

        /// <summary>
        /// HideError also empties the text, so an old message cannot reappear if the panel is shown
        /// again.
        /// </summary>
        private void HideError()
        {
            lblError.Text = string.Empty;
            pnlError.Visible = false;
        }

        /// <summary>
        /// Reloads the picked date from page 1; if the picker holds no date, SelectedDate.Value
        /// throws and the handler only logs.
        /// </summary>
        protected void btnGo_Click(object sender, EventArgs e)
        {
            try
            {
                string strSnapshotDBPath = null;

                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    strSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
                }
                PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, 1);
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
                // Moves the picker back one day before loading; landing on today takes a new
                // snapshot, and any other day uses the path from GetActionDBpath.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(-1);
                string strSnapshotDBPath = null;

                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    strSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
                }
                PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, 1);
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
                // Moves forward one day with no upper limit, so a future date goes through
                // PopulateGrid and shows the no-activity message when no file exists for it.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(1);
                string strSnapshotDBPath = null;

                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    strSnapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
                }
                PopulateGrid(dtDate.SelectedDate.Value, strSnapshotDBPath, 1);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

    }
}
