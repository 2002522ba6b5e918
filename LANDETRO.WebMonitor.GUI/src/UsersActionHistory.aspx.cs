/*
 * Shows one day's user action history in a paged Telerik grid, and can export that day's rows to
 * CSV. For today's date, each handler first asks DBHelper for a snapshot database path; for other
 * dates it passes null, so PopulateGrid falls back to that date's stored action database.
 * PopulateGrid runs the UsersAction load on a worker thread while the request thread waits, then
 * binds the first table of the result. Session keys carry state between postbacks: the snapshot
 * path, the selected date and the UsersAction instance. The paging and export handlers read those
 * keys, so PopulateGrid must have run earlier in the session.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using System.Threading;
using System.IO;

namespace LANDETRO.WebMonitor.GUI
{
	public partial class usersActionHistory : ParentPage
	{
		#region Methods

		#region Page_Load
		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				Int32 pageID = 0;

				pageID = GetPageID();

				// Written on every request, postbacks included, so the session always holds the ID
				// from the current query string.
				Session["UserHistoryPageID"] = pageID;

				if (!IsPostBack)
				{
                    //Set default date to today's date.
                    dtDate.SelectedDate = DateTime.Today;
                    DebugHelper.LogInfo("SelectedDate = " + DateTime.Today.ToLongDateString(), "LANDETRO.WebMonitor.GUI");
					btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
					btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");
					btnRefresh.ToolTip = "Refresh";

					// On first load the picker holds today, so a snapshot is always taken and page
					// 1 is shown sorted by date and time.
					string snapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
					PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, 1);
				}
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
		#endregion

		#region Create database snapshot, for today's data.
		/// <summary>
		/// Creates the snapshot, if today's data is requested.
		/// </summary>
		/// <returns></returns>
		private string CreateDBSnapshot(DateTime date)
		{
			string snapshotDBPath = null;
			DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

			try
			{
				DateTime snapshotTime = DateTime.Now;
				// The out parameter overwrites the DateTime.Now placeholder. If the call throws,
				// the label keeps its old text and null is returned, which makes PopulateGrid use
				// the date's regular database.
				snapshotDBPath = DBHelper.GetSnapshotActionDBPath(Request, date, out snapshotTime);

				lblSnapshot.Text = string.Format("Snapshot taken at {0}", snapshotTime.ToLongTimeString());
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}

			return snapshotDBPath;
		}
		#endregion

		#region PopulateGrid
		/// <summary>
		/// Builds a new UsersAction for the requested page and stores it in session, replacing any
		/// earlier one. The page number passed in is therefore what gets displayed, whatever was
		/// set on the old session instance. Any exception is logged and leaves the controls as they
		/// were set up to that point.
		/// </summary>
		private void PopulateGrid(int p_iPageID, DateTime p_Date, UsersActionSort.SortOn p_SortField, string p_SnapshotDBPath, int p_iPageNumber)
		{
			try
			{
				ShowControls();
				HideError();

				lblCurrentPage.Text = p_iPageNumber.ToString();

				DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

				//If today's data is required, the snapshot should be used
				//SnapshotDBPath will be empty if we're retrieving previous days data, therefore the default DB will be used
				string databasePath = string.Empty;
				// Null and empty are treated alike. ShowControls has just made the snapshot label
				// visible, so it is hidden again here. The session key is reset to empty so later
				// paging clicks also skip the snapshot.
				if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
				{
					databasePath = DBHelper.GetActionDBpath(Request, p_Date);
					lblSnapshot.Visible = false;
					Session["SnapshotDBPath"] = string.Empty;
				}
				else
				{
					lblSnapshot.Visible = true;
					databasePath = p_SnapshotDBPath;
					Session["SnapshotDBPath"] = p_SnapshotDBPath;
				}

				DebugHelper.LogInfo("DB being used: " + databasePath, "LANDETRO.WebMonitor.GUI");

				Session["UsersHistorySelectedDate"] = p_Date;

				// If the chosen database file does not exist, no UsersAction is built or stored,
				// and the grid and paging are hidden behind an error message.
				if (File.Exists(databasePath))
				{
					UsersAction userHistoryItem = new UsersAction(databasePath, p_SortField, p_iPageNumber, DBHelper.GetConfigurationDBPath(Request));

					lblTotalPages.Text = userHistoryItem.TotalPages.ToString();
					Session["DataHandler.UsersAction"] = userHistoryItem;

					// The load runs on a separate thread; the request thread blocks in the loop
					// below until it ends, so the DataSet is complete before it is read.
					Thread dataPopulateThread = new Thread(userHistoryItem.PopulateUserActions);
					dataPopulateThread.Start();

					#region PopulationMarker Check
					int charRepeat = 0;
					// The loop sleeps 500 ms per pass and the counter cycles 0 to 12. The hidden
					// span is written and flushed when the counter is 12, which is on the 13th
					// pass: first after 12 sleeps (about 6 s), then every 13 sleeps (about 6.5 s).
					while (dataPopulateThread.IsAlive)
					{
						if (charRepeat == 12)
						{
							//Inorder for the data table to bind sucessfuly we need to render
							//something every so often to stop it from timing out
							Response.Write("<span style=\"display: none;\"></span>");
							Response.Flush();
						}

						charRepeat++;
						if (charRepeat == 13)
						{
							charRepeat = 0;
						}
						Thread.Sleep(500);
					}
					#endregion

					DataSet ds = userHistoryItem.UserHistoryDataSet;

					if (ds.Tables[0].Rows.Count > 0)
					{
						RadGrid.DataSource = ds.Tables[0];
						RadGrid.DataBind();
						// ShowControls re-shows the paging panel on every call, so it is hidden
						// here only for results of one page or none.
						if (userHistoryItem.TotalPages <= 1)
						{
							pnlPaging.Visible = false;
						}
					}
					else
					{
						DebugHelper.LogWarning("Database not empty!", "LANDETRO.WebMonitor.GUI");
						HideControls();
						ShowError("No Policy Breakers present for " + p_Date.ToShortDateString() + ".");
					}
				}
				else
				{
					DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");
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

		#region ShowControls
		private void ShowControls()
		{
			RadGrid.Visible = true;
			pnlPaging.Visible = true;
			lblSnapshot.Visible = true;
		}
		#endregion

		#region HideControls
		private void HideControls()
		{
			RadGrid.Visible = false;
			pnlPaging.Visible = false;
			lblSnapshot.Visible = false;
		}
		#endregion

		#region ShowError
		private void ShowError(string p_sErrorMessage)
		{
			lblError.Text = p_sErrorMessage.Trim();
			pnlError.Visible = true;
		}
		#endregion

		#region HideError
		private void HideError()
		{
			lblError.Text = string.Empty;
			pnlError.Visible = false;
		}
		#endregion

		#region GetPageID
		/// <summary>
		/// This function checks the request params for page ID passed by the previous page.
		/// Then it returns that value.
		/// </summary>
		/// <returns>Page ID</returns>
		private Int32 GetPageID()
		{
			Int32 pageID = 0;
			string IDParam = "";

			try
			{
				try
				{
					// A missing ID makes the indexer return null, ToString throws, and the catch
					// substitutes "0". TryParse then leaves 0 for non-numeric text, so "?ID=7"
					// gives 7 and "?ID=x" gives 0.
					IDParam = Request.Params["ID"].ToString();
				}
				catch (Exception)
				{
					IDParam = "0";
				}

				Int32.TryParse(IDParam, out pageID);
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}

			return pageID;
		}
		#endregion
		#endregion

		#region Control_Methods

		#region btnGo_Click
		protected void btnGo_Click(Object sender, EventArgs e)
		{
			GoClick();
		}

		private void GoClick()
		{
			try
			{
				string snapshotDBPath = null;
				// A snapshot is taken only when the picked day is today; any other day passes
				// null, so the stored database for that date is read.
				if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
				{
					snapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
				}
				
				Int32 pageID = GetPageID();
                PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, 1);
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
		#endregion

		#region btnPrevious_Click
		protected void btnPrevious_Click(Object sender, EventArgs e)
		{
			try
			{
				// The date is shifted before the today check, so stepping back from tomorrow onto
				// today takes a fresh snapshot.
				dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(-1);

				string snapshotDBPath = null;
				if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
				{
					snapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
				}

				Int32 pageID = GetPageID();
				PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, 1);
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
		#endregion

		#region btnNext_Click
		protected void btnNext_Click(Object sender, EventArgs e)
		{
			try
			{
				dtDate.SelectedDate = dtDate.SelectedDate.Value.AddDays(1);

				string snapshotDBPath = null;
				if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
				{
					snapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
				}

				Int32 pageID = GetPageID();
				PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, 1);
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
		#endregion

		#region btnRefresh_Click
		protected void btnRefresh_Click(Object sender, ImageClickEventArgs e)
		{
			try
			{
				Thread.Sleep(500);	// sleep for half a second so that the human eye can track the image rotation

				string snapshotDBPath = null;
				if (dtDate.SelectedDate.Value.Date == DateTime.Now.Date)
				{
					snapshotDBPath = CreateDBSnapshot(dtDate.SelectedDate.Value);
				}

				Int32 pageID = GetPageID();
				PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, 1);
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
		#endregion

		#region btnFirst_DC_Click
		protected void btnFirst_DC_Click(object sender, EventArgs e)
		{
			try
			{
				UsersAction userHistoryItem = Session["DataHandler.UsersAction"] as UsersAction;
				userHistoryItem.PageNumber = 1;

				// The paging handlers reuse the session's snapshot path instead of taking a new
				// snapshot, so every page of today's data comes from the same copy. If there is no
				// UsersAction in session, the as-cast yields null, the member access throws, and
				// the catch logs it.
				string snapshotDBPath = Session["SnapshotDBPath"] as string;

				Int32 pageID = GetPageID();
				PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, 1);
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
				UsersAction userHistoryItem = Session["DataHandler.UsersAction"] as UsersAction;

				// Stops at page 1; on page 1 the same page is simply reloaded.
				if (userHistoryItem.PageNumber > 1)
				{
					userHistoryItem.PageNumber -= 1;
				}

				string snapshotDBPath = Session["SnapshotDBPath"] as string;

				Int32 pageID = GetPageID();
				PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, userHistoryItem.PageNumber);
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
					UsersAction userHistoryItem = Session["DataHandler.UsersAction"] as UsersAction;

					// Stops at TotalPages; clicking Next on the last page reloads it.
					if (userHistoryItem.PageNumber < userHistoryItem.TotalPages)
					{
						userHistoryItem.PageNumber += 1;
					}

					string snapshotDBPath = Session["SnapshotDBPath"] as string;

					Int32 pageID = GetPageID();
					PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, userHistoryItem.PageNumber);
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
				string snapshotDBPath = Session["SnapshotDBPath"] as string;
				UsersAction userHistoryItem = Session["DataHandler.UsersAction"] as UsersAction;
				userHistoryItem.PageNumber = userHistoryItem.TotalPages;

				Int32 pageID = GetPageID();
				PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, userHistoryItem.TotalPages);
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
				Int32 pageNumber = 0;
				// The typed value is clamped to the range 1 to TotalPages. With 5 pages, "9"
				// becomes 5. Both "abc" (TryParse gives 0) and "-3" become 1. With 0 total pages,
				// any input ends at 1 because the lower bound is applied second.
				Int32.TryParse(txtCurrentPage.Text.Trim(), out pageNumber);

				UsersAction userHistoryItem = Session["DataHandler.UsersAction"] as UsersAction;

				if (pageNumber > userHistoryItem.TotalPages)
				{
					pageNumber = userHistoryItem.TotalPages;
				}

				if (pageNumber <= 0)
				{
					pageNumber = 1;
				}

				string snapshotDBPath = Session["SnapshotDBPath"] as string;

				userHistoryItem.PageNumber = pageNumber;

				Int32 pageID = GetPageID();
				PopulateGrid(pageID, dtDate.SelectedDate.Value, UsersActionSort.SortOn.DateAndTime, snapshotDBPath, pageNumber);
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
		#endregion		

		#region btnExportCSV_Click
		protected void btnExportCSV_Click(object sender, EventArgs e)
		{
			try
			{
				ShowControls();
				HideError();
				DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

				//If today's data is required, the snapshot should be used
				//SnapshotDBPath will be empty if we're retrieving previous days data, therefore the default DB will be used
				string databasePath = string.Empty;
				// Reads the path and date stored by the last PopulateGrid call, so the export
				// covers the data last shown. If the key is missing, ToString throws and the catch
				// logs it.
				string p_SnapshotDBPath = Session["SnapshotDBPath"].ToString();
				DateTime p_Date = (DateTime)Session["UsersHistorySelectedDate"];

				if (p_SnapshotDBPath == null || p_SnapshotDBPath == string.Empty)
				{
					databasePath = DBHelper.GetActionDBpath(Request, p_Date);
					lblSnapshot.Visible = false;
					Session["SnapshotDBPath"] = string.Empty;
				}
				else
				{
					lblSnapshot.Visible = true;
					databasePath = p_SnapshotDBPath;
					Session["SnapshotDBPath"] = p_SnapshotDBPath;
				}

				DebugHelper.LogInfo("DB being used: " + databasePath, "LANDETRO.WebMonitor.GUI");

				if (File.Exists(databasePath))
				{
					UsersAction userHistoryItem = new UsersAction(databasePath, UsersActionSort.SortOn.DateAndTime, 1, DBHelper.GetConfigurationDBPath(Request));
					// Replaces the session's UsersAction with this page-1 instance, so later
					// paging clicks read PageNumber and TotalPages from it.
					Session["DataHandler.UsersAction"] = userHistoryItem;

					Thread dataPopulateThread = new Thread(userHistoryItem.PopulateUserActionsForCSV);
					dataPopulateThread.Start();

					#region PopulationMarker Check
					int charRepeat = 0;
					// Same wait as in PopulateGrid, but nothing is written to the response while
					// waiting; the counter only cycles.
					while (dataPopulateThread.IsAlive)
					{
						charRepeat++;
						if (charRepeat == 13)
						{
							charRepeat = 0;
						}
						Thread.Sleep(500);
					}
					#endregion

					DataSet ds = userHistoryItem.UserHistoryDataSet;
					if (ds.Tables[0].Rows.Count > 0)
					{
						CSVExporter csvExporter = new CSVExporter();
                        csvExporter.ExportGridToCSV("PolicyBreakers_" + dtDate.SelectedDate.Value.ToShortDateString() + ".csv", ds.Tables[0]);
					}
					else
					{
						DebugHelper.LogWarning("Database not empty!", "LANDETRO.WebMonitor.GUI");
					}
				}
				else
				{
					DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");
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

		#endregion
	}
}
