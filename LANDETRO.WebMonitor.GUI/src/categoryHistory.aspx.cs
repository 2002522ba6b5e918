/*
 * Lists every category for one day in a Telerik RadGrid. Page_Load uses the ID query parameter to
 * pick the starting sort and title. Each handler then settles the date, calls CreateDBSnapshot
 * when it is today, and lets PopulateGrid run the CategoryHistory query on a worker thread while
 * the request flushes filler output, then bind the DataSet. PopulateGrid records the date in
 * Session["CategoryHistorySelectedDate"], which categoryDetails reads on its first load, and
 * raises and lowers the shared DBCounter.DbHandleCount around each query. RadGrid_ItemDataBound
 * colours each category link as its row is bound.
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
    public partial class categoryHistory : ParentPage
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                
                // Prepare the Response for streaming
                Response.Buffer = true;

				// Sent and flushed before any query starts, so the browser runs it at once and
				// unhides the progress bar element in the bannerframe of the grandparent frame.
				Response.Write("<script language='javascript'>");
				Response.Write(Environment.NewLine);
				Response.Write(Environment.NewLine);
				Response.Write(@"parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = '';");
              
				Response.Write(Environment.NewLine);
				Response.Write(Environment.NewLine);
                Response.Write("</script>");
				Response.Flush();

                if (!IsPostBack)
                {
                    // GetPageID returns 1 when ID is missing, 2 for "2", and 0 when ID is not a
                    // number, so the initial 1 here is always replaced.
                    int iPageID = 1;
                    iPageID = GetPageID();

                    if (Convert.ToBoolean(Request.Params["Search"]))
                    {
                        // A search keeps the date last viewed, or uses today when that session
                        // entry is missing.
                        dtDate.SelectedDate = (Session["CategoryHistorySelectedDate"] as DateTime?) ?? DateTime.Today;
                        lblTitle.Text = "Search results for All Categories";
                    }
                    else
                    {
                        // A normal visit opens on today, which then takes a snapshot below.
                        dtDate.SelectedDate = DateTime.Today;
                        lblTitle.Text = "Top Bandwidth Consumption by Categories";
                    }

                    DebugHelper.LogInfo("SelectedDate = " + DateTime.Today.ToLongDateString(), "LANDETRO.WebMonitor.GUI");

                    btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                    btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");
                    btnRefresh.ToolTip = "Refresh";

                    // For any day other than today this stays empty, and PopulateGrid treats empty
                    // like null and uses the dated database.
                    string sDBPath = string.Empty;

                    //Create a DB Snapshot should the current date be refreshed  
                    if (dtDate.SelectedDate.Value.Equals(DateTime.Today))
                    {
                        // CreateDBSnapshot strips the first 18 characters, "Snapshot taken at ",
                        // from this label to get the previous snapshot time, so the text must be
                        // set before the call.
                        lblSnapshot.Text = "Snapshot taken at " + DateTime.Now.ToLongTimeString();
                        sDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                    }

                    // Only IDs 1 and 2 set a sort. Any other value leaves Session["GridSortOn"] as
                    // an earlier request in this session left it, and the cast below throws, and
                    // is logged, when there is none. Case 2 replaces the title even for a search.
                    switch (iPageID)
                    {
                        case 1:
                            Session["GridSortOn"] = CategorySort.SortOn.BANDWIDTH_DSC_SITES_DSC;

                            if (Convert.ToBoolean(Request.Params["Search"]))
                            {
                                lblTitle.Text = "Search results for All Categories";
                            }
                            else
                            {
                                lblTitle.Text = "Top Bandwidth Consumption by Categories";
                            }
                            break;
                        case 2:
                            Session["GridSortOn"] = CategorySort.SortOn.SITES_DSC_BANDWIDTH_DSC;
                            lblTitle.Text = "Top Categories by Site";
                            break;
                    }

                    PopulateGrid(dtDate.SelectedDate.Value, sDBPath, (CategorySort.SortOn)Session["GridSortOn"]);
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// A null or empty p_SnapshotDBPath selects the dated database from DBHelper.GetDBPath;
        /// otherwise the snapshot path is used. A missing file hides the grid and shows an error.
        /// Exceptions are logged, not rethrown, and the finally block undoes this call's
        /// DbHandleCount increment.
        /// </summary>
        private void PopulateGrid(DateTime p_Date, string p_SnapshotDBPath, CategorySort.SortOn p_SortField)
        {
            bool isCounted = false;
            try
            {
                ShowControls();
                HideError();

                DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

                string sDBPath = string.Empty;

                if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
                {
                    sDBPath = DBHelper.GetDBPath(Request, p_Date);
                    lblSnapshot.Visible = false;
                    // Clearing the stored path makes a later sort on today read the live database
                    // rather than an older snapshot, because RadGrid_SortCommand reads this entry.
                    Session["SnapshotDBPath"] = string.Empty;
                }
                else
                {
                    lblSnapshot.Visible = true;
                    sDBPath = p_SnapshotDBPath;
                    Session["SnapshotDBPath"] = p_SnapshotDBPath;
                }

                DebugHelper.LogInfo("DB being used: " + sDBPath, "LANDETRO.WebMonitor.GUI");

                // categoryDetails reads this value on its first load to pick its date.
                Session["CategoryHistorySelectedDate"] = p_Date;

                if (System.IO.File.Exists(sDBPath))
                {
                    CategoryHistory CategoryHistoryObject = new CategoryHistory(sDBPath, p_SortField);
                    Session["DataHandler.CategoryHistory"] = CategoryHistoryObject;
                    
                    Response.Flush();

                    // Raised only after the file is known to exist. isCounted makes the finally
                    // block subtract just this increment.
                    DBCounter.DbHandleCount += 1;
                    isCounted = true;
                    DebugHelper.LogInfo("Number of users using snapshot: " + DBCounter.DbHandleCount, "LANDETRO.WebMonitor.GUI");

                    Thread thrdCategoryHistory = new Thread(new ThreadStart(CategoryHistoryObject.PopulateCategoryHistory));
                    thrdCategoryHistory.Start();

                    int counter = 0;

                    while (thrdCategoryHistory.IsAlive)
                    {
                        // counter runs from 0 to 6, so a hidden span is flushed on every seventh
                        // 500 ms pass while the worker is alive: first after 3 s, then every 3.5
                        // s.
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

                    // Read after the worker thread has ended, so the DataSet is complete when
                    // bound.
                    DataSet dsCategoryHistory = CategoryHistoryObject.URLHistoryDataSet;

                    RadGrid.DataSource = dsCategoryHistory;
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
                    // The > 0 guard keeps the shared count from going below zero after
                    // CreateDBSnapshot reset it to 0 during this query.
                    DBCounter.DbHandleCount -= 1;
                }
            }
        }

        /// <summary>
        /// Returns the snapshot path from DBHelper.GetSnapshotDBPath, or null if anything throws,
        /// which sends PopulateGrid to the dated database. It records SnapshotLockTime as now,
        /// clears DbHandleCount for all sessions when the snapshot has expired, and writes the new
        /// time back into lblSnapshot.
        /// </summary>
        private string CreateDBSnapshot(DateTime p_Date, bool isRefresh)
        {
            string sSnapshotDBPath = null;
            DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

            try
            {
                // Example: "Snapshot taken at 9:05:12 PM" gives "9:05:12 PM". A label under 18
                // characters throws ArgumentOutOfRangeException, and the method returns null.
                string sSnapshotTime = lblSnapshot.Text.Remove(0, 18);

                bool isSnapshotExpired = false;

                // The by-value sSnapshotTime is read before the call, so the helper receives the
                // old time, and the out parameter replaces it with the new one.
                sSnapshotDBPath = DBHelper.GetSnapshotDBPath(Request, p_Date, out sSnapshotTime, DBCounter.DbHandleCount, sSnapshotTime, isRefresh, DBCounter.SnapshotLockTime, out isSnapshotExpired);

                //should snapshot creation time already past a day then snapshot counter will be reset
                DBCounter.SnapshotLockTime = DateTime.Now;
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
        /// Only Refresh passes isRefresh true; Go, Previous and Next pass false. Days other than
        /// today use the dated database.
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

                PopulateGrid(dtDate.SelectedDate.Value, sDBPath, (CategorySort.SortOn)Session["GridSortOn"]);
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

                PopulateGrid(dtDate.SelectedDate.Value, sDBPath, (CategorySort.SortOn)Session["GridSortOn"]);
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnPrevious_Click(object sender, EventArgs e)
        {
            try
            {
                // The date changes before the today check, so stepping onto today takes a
                // snapshot, and any other day reads its own database.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(-1);
                string sDBPath = null;

                //Create a DB Snapshot should the current date be selected                
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    sDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value, false);
                }

                PopulateGrid(dtDate.SelectedDate.Value, sDBPath, (CategorySort.SortOn)Session["GridSortOn"]);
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

                PopulateGrid(dtDate.SelectedDate.Value, sDBPath, (CategorySort.SortOn)Session["GridSortOn"]);
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Runs for each grid item. Column 4 of the bound row holds the category name. Six listed
        /// categories get a dark red link in cell 3, and all others get a navy link whose URL has
        /// each &amp; replaced by %26. Any exception, such as an item with no bound row, is
        /// swallowed by the empty catch, leaving that item as rendered.
        /// </summary>
        protected void RadGrid_ItemDataBound(object sender, Telerik.Web.UI.GridItemEventArgs e)
        {
            try
            {
                System.Data.DataRowView view = (System.Data.DataRowView)e.Item.DataItem;
                string sCategoryName = view.Row.ItemArray.GetValue(4).ToString();

                if (sCategoryName.Equals("Malware Sites") || sCategoryName.Equals("Phishing and Other Frauds")
                     || sCategoryName.Equals("Proxy Avoid and Anonymizers") || sCategoryName.Equals("Spyware and Adware")
                     || sCategoryName.Equals("Confirmed SPAM Sources") || sCategoryName.Equals("SPAM URLs"))
                {
                    // The first control in cell 3 is cast to HyperLink. If it is anything else,
                    // the cast throws and the row keeps its default styling.
                    HyperLink hyperlink = (HyperLink)((TableRow)e.Item).Cells[3].Controls[0];

                    hyperlink.ForeColor = System.Drawing.Color.DarkRed;

                    ((TableRow)e.Item).Cells[3].Controls.RemoveAt(0);
                    ((TableRow)e.Item).Cells[3].Controls.AddAt(0, hyperlink);
                }
                else
                {
					   if (sCategoryName.Trim() == "")
						{
							System.IO.File.Copy(Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\snapshot.db", Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\snapshotdebug.db");
						}
                     HyperLink hyperlink = (HyperLink)((TableRow)e.Item).Cells[3].Controls[0];

                    hyperlink.ForeColor = System.Drawing.Color.FromArgb(0, 0, 99);

                    // Every & anywhere in the URL becomes %26.
                    hyperlink.NavigateUrl = hyperlink.NavigateUrl.Replace("&", "%26");

                    ((TableRow)e.Item).Cells[3].Controls.RemoveAt(0);
                    ((TableRow)e.Item).Cells[3].Controls.AddAt(0, hyperlink);
                }
            }
            catch{}
        }


        /// <summary>
        /// Turns the clicked column and Telerik's new sort order into a CategorySort.SortOn stored
        /// in Session["GridSortOn"]. Outside a search it also sets the title for that column:
        /// bandwidth and category give the bandwidth title, and sites and users get their own. A
        /// column not in the switch keeps the earlier sort and title. For today, the stored
        /// snapshot path is reused instead of taking a new snapshot.
        /// </summary>
        protected void RadGrid_SortCommand(object source, Telerik.Web.UI.GridSortCommandEventArgs e)
        {
            try
            {
                Telerik.Web.UI.GridTableView gridTableView = (Telerik.Web.UI.GridTableView)e.Item.OwnerTableView;
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "bandwidth":
                        if (e.NewSortOrder == Telerik.Web.UI.GridSortOrder.Ascending)
                        {
                            Session["GridSortOn"] = CategorySort.SortOn.BANDWIDTH_DSC_SITES_DSC;
                            if (!Convert.ToBoolean(Request.Params["Search"]))
                            {
                                lblTitle.Text = "Top Bandwidth Consumption by Categories";
                            }
                        }
                        else
                        {
                            Session["GridSortOn"] = CategorySort.SortOn.BANDWIDTH_ASC_SITES_ASC;
                            if (!Convert.ToBoolean(Request.Params["Search"]))
                            {
                                lblTitle.Text = "Top Bandwidth Consumption by Categories";
                            }
                        }
                        break;
                    case "category":
                        if (e.NewSortOrder == Telerik.Web.UI.GridSortOrder.Ascending)
                        {
                            Session["GridSortOn"] = CategorySort.SortOn.CATEGORY_DSC;
                            if (!Convert.ToBoolean(Request.Params["Search"]))
                            {
                                lblTitle.Text = "Top Bandwidth Consumption by Categories";
                            }
                        }
                        else
                        {
                            Session["GridSortOn"] = CategorySort.SortOn.CATEGORY_ASC;
                            if (!Convert.ToBoolean(Request.Params["Search"]))
                            {
                                lblTitle.Text = "Top Bandwidth Consumption by Categories";
                            }
                        }
                        break;

                    case "sites":
                        if (e.NewSortOrder == Telerik.Web.UI.GridSortOrder.Ascending)
                        {
                            Session["GridSortOn"] = CategorySort.SortOn.SITES_DSC_BANDWIDTH_DSC;
                            if (!Convert.ToBoolean(Request.Params["Search"]))
                            {
                                lblTitle.Text = "Top Categories by Site";
                            }
                        }
                        else
                        {
                            Session["GridSortOn"] = CategorySort.SortOn.SITES_ASC_BANDWIDTH_ASC;
                            if (!Convert.ToBoolean(Request.Params["Search"]))
                            {
                                lblTitle.Text = "Top Categories by Site";
                            }
                        }
                        break;
                    case "users":
                        if (e.NewSortOrder == Telerik.Web.UI.GridSortOrder.Ascending)
                        {
                            Session["GridSortOn"] = CategorySort.SortOn.USERS_DSC_BANDWIDTH_DSC;
                            if (!Convert.ToBoolean(Request.Params["Search"]))
                            {
                                lblTitle.Text = "Top Categories by User";
                            }
                        }
                        else
                        {
                            Session["GridSortOn"] = CategorySort.SortOn.USERS_ASC_BANDWIDTH_DSC;
                            if (!Convert.ToBoolean(Request.Params["Search"]))
                            {
                                lblTitle.Text = "Top Categories by User";
                            }
                        }
                        break;

                }

                string sDBPath = null;

                //Create a DB Snapshot should the current date be selected                
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    // as string gives null for a missing entry. Null or empty makes PopulateGrid
                    // use the live database for today.
                    sDBPath = Session["SnapshotDBPath"] as string;
                }

                PopulateGrid(dtDate.SelectedDate.Value, sDBPath, (CategorySort.SortOn)Session["GridSortOn"]);
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Reads the ID query parameter. With no ID, ToString throws, so "1" is used and 1 is
        /// returned. "2" returns 2. "abc" fails TryParse, which leaves iPageID at 0.
        /// </summary>
        private int GetPageID()
        {
            int iPageID = 0;
            string sPageID = "";

            try
            {
                try
                {
                    sPageID = Request.Params["ID"].ToString();
                }
                catch (Exception)
                {
                    sPageID = "1";
                }

                int.TryParse(sPageID, out iPageID);
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }

            return iPageID;
        }


    }
    
}
