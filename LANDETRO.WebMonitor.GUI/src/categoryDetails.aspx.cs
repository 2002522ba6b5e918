/*
 * Shows one category's rows for a single day in a Telerik RadGrid, sortable on the username,
 * sitename, bandwidth and hits columns. Page_Load and each button handler follow one path. They
 * settle the date, call CreateDBSnapshot for a snapshot path when that date is today, and pass the
 * path and the sort kept in Session["GridSortOn"] to PopulateGrid. PopulateGrid picks the database
 * file, runs the CategoryDetails query on a worker thread while the request thread flushes filler
 * output, and binds the DataSet it produces. The static DBCounter members are shared by all
 * requests: DbHandleCount is raised around each query and reset when a snapshot has expired.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Threading;
using LANDETRO.WebMonitor.Common;

using LANDETRO.WebMonitor.DataHandler;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class categoryDetails : ParentPage
    {
        string categoryName = string.Empty;
        /// <summary>
        /// Holds the category from the "Category" query parameter. Page_Load sets it on every
        /// request, postbacks included, so the click and sort handlers below pass the current
        /// category to PopulateGrid.
        /// </summary>
        private string CategoryName 
        {
            get
            {
                return categoryName;
            }
            set
            {
                categoryName = value;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // With buffering on, nothing reaches the browser until Flush, so the script block
                // below goes out at once while the rest of the page waits for the query.
                Response.Buffer = true;

				Response.Write("<script language='javascript'>");
				Response.Write(Environment.NewLine);
				Response.Write(Environment.NewLine);
				// The script runs in the browser and unhides the progress bar element in the
				// bannerframe of the grandparent frame, so it shows during the slow grid load.
				Response.Write(@"parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = '';");
              
				Response.Write(Environment.NewLine);
				Response.Write(Environment.NewLine);
                Response.Write("</script>");
				Response.Flush();
                // Convert.ToBoolean returns false for a missing parameter and accepts "true" or
                // "false" in any case. Any other text throws FormatException, which the catch
                // below logs, and the page is left unpopulated.
                if (Convert.ToBoolean(Request.Params["Search"]))
                {
                    // Search requests URL-decode the category once more. A missing Category
                    // parameter throws NullReferenceException here, and the load ends in the
                    // catch.
                    CategoryName = HttpUtility.UrlDecode(Request.Params["Category"].ToString());
                }
                else
                {
                    CategoryName = Request.Params["Category"].ToString();
                }

                if (!IsPostBack)
                {
                    btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                    btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");
                    btnRefresh.ToolTip = "Refresh";

                    if (Convert.ToBoolean(Request.Params["Search"]))
                    {
                        CategoryName = HttpUtility.UrlDecode(Request.Params["Category"].ToString());
                    }
                    else
                    {
                        CategoryName = Request.Params["Category"].ToString();
                    }

                    // Comes from the value the category history page stores in the session.
                    // Convert.ToDateTime turns a missing entry into DateTime.MinValue, which is
                    // not today, so no snapshot is taken and PopulateGrid looks for the file for
                    // that date.
                    DateTime dtDateSelected = Convert.ToDateTime(Session["CategoryHistorySelectedDate"]);
                    dtDate.SelectedDate = dtDateSelected;
                    string sDBPath = null;

                    //Create a DB Snapshot should the current date be selected                
                    if (dtDate.SelectedDate.Value.Equals(DateTime.Today))
                    {
                        // The label must start with the 18 characters "Snapshot taken at " before
                        // CreateDBSnapshot runs, because that method strips exactly that prefix to
                        // recover the previous snapshot time.
                        lblSnapshot.Text = "Snapshot taken at " + DateTime.Now.ToLongTimeString();
                        sDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                    }

                    // First load resets the sort. The handlers below cast this session value back
                    // to CatDetailsSort.SortOn, so it has to be set before any postback.
                    Session["GridSortOn"] = CatDetailsSort.SortOn.SITE_DSC_USER_ASC;
                    PopulateGrid(CategoryName, sDBPath, dtDateSelected, (CatDetailsSort.SortOn)Session["GridSortOn"]);
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }           
        }

        /// <summary>
        /// Returns the snapshot database path for p_Date from DBHelper.GetSnapshotDBPath, or null
        /// when anything throws; on null, PopulateGrid falls back to the dated database. It gives
        /// the helper the previous snapshot time from lblSnapshot, the shared DbHandleCount and
        /// SnapshotLockTime, and isRefresh, which is true only from btnRefresh_Click. It then
        /// stores the new time back in the label.
        /// </summary>
        private string CreateDBSnapshot(DateTime p_Date, bool isRefresh)
        {
            string sSnapshotDBPath = null;
            DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

            try
            {
                // Example: the label "Snapshot taken at 10:15:30 AM" leaves "10:15:30 AM". A label
                // shorter than 18 characters throws ArgumentOutOfRangeException, and the method
                // returns null.
                string sSnapshotTime = lblSnapshot.Text.Remove(0, 18);

                bool isSnapshotExpired = false;

                // sSnapshotTime is passed twice. The by-value argument is read before the call, so
                // the helper gets the old label time as input, and the out parameter overwrites
                // the variable with the new time on return.
                sSnapshotDBPath = DBHelper.GetSnapshotDBPath(Request, p_Date, out sSnapshotTime, DBCounter.DbHandleCount, sSnapshotTime, isRefresh, DBCounter.SnapshotLockTime, out isSnapshotExpired);
                
                //should snapshot creation time already past a day then snapshot counter will be reset
                DBCounter.SnapshotLockTime = DateTime.Now;
                // An expired snapshot clears the count of requests using the database for every
                // session, since DbHandleCount is static.
                if (isSnapshotExpired)
                {
                    DBCounter.DbHandleCount = 0;
                }
                lblSnapshot.Text = string.Format("Snapshot taken at {0}", sSnapshotTime);

            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }

            return sSnapshotDBPath;
        }

        /// <summary>
        /// Binds the grid for p_category on p_Date with sort p_SortField. A null or empty p_sDBPath
        /// selects the dated database from DBHelper.GetDBPath; otherwise the snapshot path is used.
        /// If the file does not exist, the grid is hidden and an error shown. Exceptions are
        /// logged, not rethrown, and the finally block gives back the DbHandleCount this call took.
        /// </summary>
        private void PopulateGrid(string p_category, string p_sDBPath, DateTime p_Date, CatDetailsSort.SortOn p_SortField)
        {
            bool isCounted = false;
            try
            {
                // Controls are shown and the error cleared first. The branch below then sets
                // lblSnapshot.Visible again, depending on whether a snapshot is in use.
                ShowControls();
                HideError();
                if (Convert.ToBoolean(Request.Params["Search"]))
                {
                    // The category comes from the query string, and Label.Text renders as raw
                    // HTML, so the name is encoded before display.
                    lblTitle.Text = "Search results for " + HttpUtility.HtmlEncode(CategoryName);
                }
                else
                {
                    lblTitle.Text = HttpUtility.HtmlEncode(CategoryName);
                }
                DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

                string sDBPath = string.Empty;
                if (p_sDBPath == null || p_sDBPath == string.Empty)
                {
                    sDBPath = DBHelper.GetDBPath(Request, p_Date);
                    lblSnapshot.Visible = false;
                    // An empty stored path makes a later sort on today's date read the live
                    // database instead of an earlier snapshot.
                    Session["SnapshotDBPath"] = string.Empty;
                }
                else
                {
                    sDBPath = p_sDBPath;
                    lblSnapshot.Visible = true;
                    // RadGrid_SortCommand reads this entry back, so re-sorting keeps the same
                    // snapshot instead of taking a new one.
                    Session["SnapshotDBPath"] = p_sDBPath;
                }

                DebugHelper.LogInfo("DB being used: " + sDBPath, "LANDETRO.WebMonitor.GUI");
                // The user and site pages linked from the grid read the day under their own keys.
                Session["UsersHistorySelectedDate"] = p_Date;
                Session["URLHistorySelectedDate"] = p_Date;

                if (System.IO.File.Exists(sDBPath))
                {
                    CategoryDetails CategoryDetailsObject = new CategoryDetails(sDBPath, p_category, p_SortField);
                    Session["DataHandler.CategoryDetails"] = CategoryDetailsObject;

                    if (Convert.ToBoolean(Request.Params["Search"]))
                    {
                        CategoryDetailsObject.IsSearch = true;
                    }
                    else
                    {
                        CategoryDetailsObject.IsSearch = false;
                    }

                    Response.Flush();

                    // The count rises only once the file is known to exist. isCounted lets the
                    // finally block undo exactly this increment and no other.
                    DBCounter.DbHandleCount += 1;
                    isCounted = true;
                    DebugHelper.LogInfo("Number of users using snapshot: " + DBCounter.DbHandleCount, "LANDETRO.WebMonitor.GUI");                    

                    // The query runs on its own thread while this request thread waits in the loop
                    // below, polling every 500 ms until the thread ends.
                    Thread thrdCategoryDetails = new Thread(new ThreadStart(CategoryDetailsObject.PopulateCategoryDetails));
                    thrdCategoryDetails.Start();

                    int counter = 0;

                    while (thrdCategoryDetails.IsAlive)
                    {
                        // counter cycles from 0 to 6, so a hidden empty span is written and
                        // flushed on every seventh pass. The first comes after six sleeps (3 s),
                        // then one every 3.5 s, which keeps output flowing to the browser during a
                        // long query.
                        if (counter == 6)
                        {
                            Response.Write(@"<span style=""display: none;""></span>");
                            Response.Flush();
                        }

                        counter++;
                        if (counter == 7)
                            counter = 0;

                        Thread.Sleep(500);
                    }

                    // Read only after the worker thread has ended, so the DataSet is complete when
                    // bound.
                    DataSet dsCategoryDetails = CategoryDetailsObject.CategoryDetailsDataSet;

                    RadGrid.DataSource = dsCategoryDetails;
                    RadGrid.DataBind();
                }
                else
                {
                    DebugHelper.LogInfo("Database not found!", "LANDETRO.WebMonitor.GUI");
                    HideControls();
                    ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
            finally
            {
                //Maintain Count of Users using DB
                if (isCounted && DBCounter.DbHandleCount > 0)
                {
                    // The > 0 check stops the shared count going negative when CreateDBSnapshot
                    // has reset it to 0 while this query ran.
                    DBCounter.DbHandleCount -= 1;
                }
            }
        }

        private void ShowControls()
        {
            RadGrid.Visible = true;
            lblSnapshot.Visible = true;
        }

        private void HideControls()
        {
            RadGrid.Visible = false;
            lblSnapshot.Visible = false;
        }

        private void ShowError(string p_sErrorMessage)
        {
            lblError.Text = p_sErrorMessage.Trim();
            pnlError.Visible = true;
        }

        private void HideError()
        {
            lblError.Text = String.Empty;
            pnlError.Visible = false;
        }



        /// <summary>
        /// Refresh is the only caller that passes isRefresh true to GetSnapshotDBPath. Dates other
        /// than today read the dated database.
        /// </summary>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            try
            {
                string sDBPath = null;

                //Create a DB Snapshot should the current date be refreshed                
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {                    
                    sDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, true);
                }

                // Casting Session["GridSortOn"] throws when the session entry is gone. The catch
                // then logs it, and the grid is not rebound.
                PopulateGrid(CategoryName, sDBPath, dtDate.SelectedDate.Value, (CatDetailsSort.SortOn)Session["GridSortOn"]);
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }           
        }

        protected void btnGo_Click(object sender, EventArgs e)
        {
            GoClick();
        }

        private void GoClick()
        {
            try
            {
                string sDBPath = null;

                //Create a DB Snapshot should the current date be selected                
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    sDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                PopulateGrid(CategoryName, sDBPath, dtDate.SelectedDate.Value, (CatDetailsSort.SortOn)Session["GridSortOn"]);

            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// The date moves before the today check, so stepping back from tomorrow onto today takes a
        /// snapshot, while any other day reads that day's database.
        /// </summary>
        protected void btnPrevious_Click(object sender, EventArgs e)
        {
            try
            {
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(-1);
                string sDBPath = null;

                //Create a DB Snapshot should the current date be selected                
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {         
                    sDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                PopulateGrid(CategoryName, sDBPath, dtDate.SelectedDate.Value, (CatDetailsSort.SortOn)Session["GridSortOn"]);
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
          }


        protected void btnNext_Click(object sender, EventArgs e)
        {
            try
            {
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(1);
                string sDBPath = null;

                //Create a DB Snapshot should the current date be selected                
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {           
                    sDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                PopulateGrid(CategoryName, sDBPath, dtDate.SelectedDate.Value, (CatDetailsSort.SortOn)Session["GridSortOn"]);
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Maps the clicked column and Telerik's new sort order to a CatDetailsSort.SortOn value
        /// kept in Session["GridSortOn"], then rebinds. A column not in the switch leaves the
        /// previous sort. For today, the snapshot path saved by PopulateGrid is reused rather than
        /// taking a new snapshot.
        /// </summary>
        protected void RadGrid_SortCommand(object source, Telerik.Web.UI.GridSortCommandEventArgs e)
        {
            try
            {
                Telerik.Web.UI.GridTableView gridTableView = (Telerik.Web.UI.GridTableView)e.Item.OwnerTableView;
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "username":
                        if (e.NewSortOrder == Telerik.Web.UI.GridSortOrder.Ascending)
                        {
                            Session["GridSortOn"] = CatDetailsSort.SortOn.USER_DSC_BANDWIDTH_DSC;
                        }
                        else
                        {
                            Session["GridSortOn"] = CatDetailsSort.SortOn.USER_ASC_BANDWIDTH_DSC;
                        }
                        break;
                    case "sitename":
                        if (e.NewSortOrder == Telerik.Web.UI.GridSortOrder.Ascending)
                        {
                            Session["GridSortOn"] = CatDetailsSort.SortOn.SITE_DSC_USER_ASC;
                        }
                        else
                        {
                            Session["GridSortOn"] = CatDetailsSort.SortOn.SITE_ASC_USER_ASC;
                        }
                        break;
                    case "bandwidth":
                        if (e.NewSortOrder == Telerik.Web.UI.GridSortOrder.Ascending)
                        {
                            Session["GridSortOn"] = CatDetailsSort.SortOn.BANDWIDTH_DSC_USER_ASC;
                        }
                        else
                        {
                            Session["GridSortOn"] = CatDetailsSort.SortOn.BANDWIDTH_ASC_USER_ASC;
                        }
                        break;
                    case "hits":
                        if (e.NewSortOrder == Telerik.Web.UI.GridSortOrder.Ascending)
                        {
                            Session["GridSortOn"] = CatDetailsSort.SortOn.HITS_DSC_USER_ASC;
                        }
                        else
                        {
                            Session["GridSortOn"] = CatDetailsSort.SortOn.HITS_ASC_USER_ASC;
                        }
                        break;

                }   //end switch(e.CommandArgument.ToString().ToLower())
                string sDBPath = null;

                //Create a DB Snapshot should the current date be selected                
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    // as string gives null when the entry is missing. Null and empty both make
                    // PopulateGrid use the live database.
                    sDBPath = Session["SnapshotDBPath"] as string;
                }

                PopulateGrid(CategoryName, sDBPath, dtDate.SelectedDate.Value, (CatDetailsSort.SortOn)Session["GridSortOn"]);
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
           
        }
    }
}
