/*
 * Shows one user's actions for one day. The user name comes from the "user" request parameter, and
 * the first date from session "UsersHistorySelectedDate". Each handler picks a database path: a
 * snapshot via CreateSnapshot when the date is today, otherwise the day's action database.
 * PopulateGrid then runs UserActionDetails population on a worker thread, keeps the response alive
 * while waiting, and binds the first table. The snapshot path and handler are kept in session;
 * there is no paging or sort state.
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

using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Shows the action details of a user
    /// </summary>
    public partial class userActionDetails : ParentPage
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
                // Runs on every request, postbacks included, so the progress bar script is sent
                // before any handler starts its load.
                Response.Buffer = true;
                Response.Write("<script language='javascript'>");
                Response.Write("                                                                                       ");
                Response.Write("                                                                                       ");
                Response.Write("parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = '';");
                Response.Write("                                                                                       ");
                Response.Write("                                                                                       ");
                Response.Write("</script>");
                Response.Flush();

                if (!IsPostBack)
                {
                    btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                    btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");

                    btnRefresh.ToolTip = "Refresh";

                    // Convert.ToDateTime returns DateTime.MinValue for a missing session value,
                    // which is never today, so no snapshot is taken in that case.
                    DateTime selectedDate = Convert.ToDateTime(Session["UsersHistorySelectedDate"]);
                    
                    string sSnapshotDBPath = null;
                    if (selectedDate.Date == DateTime.Today)
                    {
                        sSnapshotDBPath = CreateSnapshot(selectedDate);
                    }

                    // A missing "user" parameter makes ToString throw; the catch logs it and the
                    // grid stays empty.
                    string userName = Request.Params["user"].ToString();
                    PopulateGrid(selectedDate, sSnapshotDBPath ,userName);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion            

        #region Populate Grid
        /// <summary>
        /// Binds the actions of userName for p_Date. A non-empty p_SnapshotDBPath is used as is;
        /// otherwise the day's action database comes from DBHelper.GetActionDBpath. A missing file
        /// or an empty result hides the grid and shows an error.
        /// </summary>
        private void PopulateGrid(DateTime p_Date, string p_SnapshotDBPath, string userName)
        {
            try
            {
                ShowControls();
                HideError();

                // Syncing the picker with the loaded date lets Previous and Next step from the
                // date actually shown.
                dtDate.SelectedDate = p_Date;
                // The user name comes from the request, so it is HTML-encoded before going into
                // the label.
                lblTitle.Text = HttpUtility.HtmlEncode(userName);
                DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");                
                
                string url = string.Empty;
                // With no snapshot path the label is hidden and the session path cleared, so
                // nothing later reuses an older snapshot.
                if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
                {
                    url = DBHelper.GetActionDBpath(Request, p_Date);
                    lblSnapshot.Visible = false;
                    Session["SnapshotDBPath"] = string.Empty;
                }
                else
                {
                    url = p_SnapshotDBPath;
                    lblSnapshot.Visible = true;
                    Session["SnapshotDBPath"] = p_SnapshotDBPath;
                }
                DebugHelper.LogInfo("DB being used: " + url, "LANDETRO.WebMonitor.GUI");
                
                if (System.IO.File.Exists(url))
                {
                    UserActionDetails handler = new UserActionDetails(url,userName);
                    Session["DataHandler.UserActionDetails"] = handler;
                                        
                    Thread op = new Thread(handler.PopulateUserActionDetails);
                    op.Start();
                    int loop = 0;
                    while (op.IsAlive)
                    {
                        // Same keep-alive loop as the site history page with a longer period. The
                        // hidden span is written when loop reaches 12 and the counter wraps at 13.
                        // So the first write comes after 12 sleeps (about 6 s) and then every 13
                        // sleeps (about 6.5 s).
                        if (loop == 12)
                        {
                            Response.Write("<span style=\"display: none;\"></span>");
                            Response.Flush();
                        }
                        loop++;

                        if (loop == 13)
                        {
                            loop = 0;
                        }

                        Thread.Sleep(500);
                    }

                    DataSet grdDataSource = handler.UserHistoryDataSet;
                                        
                    // Only the first table is bound; zero rows is treated like a missing database,
                    // with the grid hidden and a message naming the date.
                    if (grdDataSource.Tables[0].Rows.Count > 0)
                    {
                        RadGrid.DataSource = grdDataSource.Tables[0];
                        RadGrid.DataBind();
                    }
                    else
                    {
                        DebugHelper.LogWarning("Database not empty!","LANDETRO.WebMonitor.GUI");
                        HideControls();
                        ShowError("No Data present for " + p_Date.ToShortDateString() + ".");
                    }                        
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!","LANDETRO.WebMonitor.GUI");
                    HideControls();
                    ShowError("Data for " + p_Date.ToShortDateString() + " was unable to be retrieved.");
                }
                DebugHelper.LogInfo("Finished at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI"); 
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region CreateSnapshot
        /// <summary>
        /// Returns the snapshot action database path and shows the time
        /// DBHelper.GetSnapshotActionDBPath reports through its out parameter. It returns null if
        /// that call throws, so PopulateGrid falls back to the day's database.
        /// </summary>
        private string CreateSnapshot(DateTime date)
        {
            string url = null;
            DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

            try
            {
                // The initial value is replaced by the out argument before it is read.
                DateTime now = DateTime.Now;
                url = DBHelper.GetSnapshotActionDBPath(Request,date, out now);                                                
                lblSnapshot.Text = string.Format("Snapshot taken at {0}",now.ToLongTimeString());
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return url;
        }
        #endregion

        #region Show / Hide Error

        /// <summary>
        /// Shows a div(Label) with an error message
        /// </summary>
        /// <param name="p_sErrorMessage">Data to show on the pnl</param>
        private void ShowError(String p_sErrorMessage)
        {
            lblError.Text = p_sErrorMessage.Trim();
            pnlError.Visible = true;
        }

        /// <summary>
        /// Hides the div(Label) with the error message
        /// </summary>
        private void HideError()
        {
            lblError.Text = String.Empty;
            pnlError.Visible = false;
        }
        #endregion
                
        #region ShowControls
        private void ShowControls()
        {
            RadGrid.Visible = true;
            lblSnapshot.Visible = true;
        }
        #endregion

        #region HideControls
        private void HideControls()
        {
            RadGrid.Visible = false;
            lblSnapshot.Visible = false;
        }
        #endregion
        
        #region GoButton Click
        protected void btnGo_Click(object sender, EventArgs e)
        {
            try
            {
                // The user name is read from the request on every postback, since it is not kept
                // in session or view state.
                string userName = Request.Params["user"].ToString();               
               
                string sSnapshotDBPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    sSnapshotDBPath = CreateSnapshot(dtDate.SelectedDate.Value);
                }
                
                PopulateGrid(dtDate.SelectedDate.Value, sSnapshotDBPath, userName);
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
                // The date moves before the today check, so reaching today by stepping back takes
                // a fresh snapshot.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(-1);
                               
                string userName = Request.Params["user"].ToString();
                                
                string sSnapshotDBPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    sSnapshotDBPath = CreateSnapshot(dtDate.SelectedDate.Value);
                }

                PopulateGrid(dtDate.SelectedDate.Value, sSnapshotDBPath,userName);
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
                // The date moves first, so stepping forward onto today takes a fresh snapshot.
                dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(1);
               
                string userName = Request.Params["user"].ToString();
                                
                string sSnapshotDBPath = null;
                if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
                {
                    sSnapshotDBPath = CreateSnapshot(dtDate.SelectedDate.Value);
                }
                
                PopulateGrid(dtDate.SelectedDate.Value, sSnapshotDBPath,userName);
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
               string userName = Request.Params["user"].ToString();
               
               string sSnapshotDBPath = null;
               // Refreshing today takes a new snapshot; any other date simply reloads that day's
               // database.
               if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
               {
                   sSnapshotDBPath = CreateSnapshot(dtDate.SelectedDate.Value);
               }
                
               PopulateGrid(dtDate.SelectedDate.Value, sSnapshotDBPath,userName);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

    }
}
