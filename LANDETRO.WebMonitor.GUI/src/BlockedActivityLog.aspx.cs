/*
 * Shows a paged, sortable grid of blocked activity rows fetched from a data service over an IPC
 * remoting channel. The grid is filtered by date range and, optionally, by user, category, policy
 * and policy type taken from the query string. State that must survive postbacks (filters, dates,
 * page number, page size, total pages and sort field) lives in hidden form inputs wrapped by
 * private properties. Page_Load fills these on the first request and calls PopulateGrid, and the
 * date, sort, refresh and paging handlers each change one value and call PopulateGrid again, which
 * queries one page and sorts it in memory. CSV export runs the same filtered query and writes the
 * rows to a file, and when anonymization is on, user names are hashed before they are shown.
 */
namespace LANDETRO.WebMonitor.GUI
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.Remoting.Channels.Ipc;
	using System.Web;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using LANDETRO.WebMonitor.DataHandler;

	using LANDETRO.WebMonitor.GUI.Helpers;

	using LANDETRO.WebMonitor.DataFactory.Base;
	using Telerik.Web.UI;


	/// <summary>
	///		Page listing the blocked activity log.
	/// </summary>
	public class BlockedActivityLog : ReportPage
	{
		/// <summary>
		/// Server controls that ASP.NET matches by ID to the page markup and assigns before
		/// Page_Load runs.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlHead Head1;
		protected System.Web.UI.HtmlControls.HtmlForm form1;
		protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
		protected System.Web.UI.WebControls.Image imgTitle;
		protected System.Web.UI.WebControls.Label lblTitle;
		protected System.Web.UI.WebControls.Label lblFilterTitle;
		protected Telerik.Web.UI.RadAjaxLoadingPanel RadAjaxLoadingPanel1;
		protected System.Web.UI.WebControls.ImageButton btnRefresh;
		protected System.Web.UI.WebControls.Panel pnlError;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnBack;
		protected System.Web.UI.WebControls.Button btnExportCSV;
		protected System.Web.UI.WebControls.Label lblViewDataFor;
		protected System.Web.UI.WebControls.DropDownList ddlRange;
		protected System.Web.UI.WebControls.Panel pnlTogglelblFromVisibility;
		protected System.Web.UI.WebControls.Label lblFrom;
		protected System.Web.UI.WebControls.Panel pnlToggledtDateFromVisibility;
		protected Telerik.Web.UI.RadDatePicker dtDateFrom;
		protected System.Web.UI.WebControls.Panel pnlTogglelblToVisibility;
		protected System.Web.UI.WebControls.Label lblTo;
		protected System.Web.UI.WebControls.Panel pnlToggledtDateToVisibility;
		protected Telerik.Web.UI.RadDatePicker dtDateTo;
		protected System.Web.UI.WebControls.Button btnApplyDate;
		protected Telerik.Web.UI.RadGrid RadGrid;
		protected System.Web.UI.WebControls.Panel pnlPaging;
		protected System.Web.UI.WebControls.LinkButton btnFirst_DC;
		protected System.Web.UI.WebControls.LinkButton btnPrevious_DC;
		protected System.Web.UI.WebControls.LinkButton btnNext_DC;
		protected System.Web.UI.WebControls.LinkButton btnLast_DC;
		protected System.Web.UI.WebControls.Label Label1;
		protected System.Web.UI.WebControls.Label lblCurrentPage;
		protected System.Web.UI.WebControls.Label Label3;
		protected System.Web.UI.WebControls.Label lblTotalPages;
		protected System.Web.UI.WebControls.TextBox txtCurrentPage;
		protected System.Web.UI.WebControls.Button btnGo_DC;
		/// <summary>
		/// These hidden inputs are posted back with the form, so values written on one request are
		/// read back on the next; the private properties below are typed wrappers over them.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hTotalPages;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hRecordsPerPage;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hPageNumber;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hCategoryName;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hPolicyName;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hPolicyTypeName;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hUserName;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hDateFrom;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hDateTo;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hFromPage;
		protected System.Web.UI.HtmlControls.HtmlInputHidden sortOnField;
		protected Telerik.Web.UI.RadAjaxManager RadAjaxManager;

		/// <summary>
		/// Tells us where the user came from
		/// </summary>
		private string fromPage
		{
			get
			{
				return hFromPage.Value;
			}
			set
			{
				hFromPage.Value = value;
			}
		}

		/// <summary>
		/// The total number of pages
		/// </summary>
		private int totalPages
		{
			get
			{
				// Only PopulateGrid writes this field, so the paging handlers rely on an earlier
				// grid load having stored it; Convert.ToInt32 accepts null but throws
				// FormatException on an empty string.
				return Convert.ToInt32(hTotalPages.Value);
			}
			set
			{
				hTotalPages.Value = Convert.ToString(value);
			}
		}

		/// <summary>
		/// The Policy Type
		/// </summary>
		private string policyType
		{
			get
			{
				return hPolicyTypeName.Value;
			}
			set
			{
				hPolicyTypeName.Value = value;
			}
		}

		/// <summary>
		/// The user name
		/// </summary>
		private string userName
		{
			get
			{
				return hUserName.Value;
			}
			set
			{
				hUserName.Value = value;
			}
		}
        
		/// <summary>
		/// The Category for the page
		/// </summary>
		private string categoryName
		{
			get
			{
				return hCategoryName.Value;
			}
			set
			{
				hCategoryName.Value = value;
			}
		}

		/// <summary>
		/// The policy for the page
		/// </summary>
		private string policyName
		{
			get
			{
				return hPolicyName.Value;
			}
			set
			{
				hPolicyName.Value = value;
			}
		}
        
		/// <summary>
		/// The from date
		/// </summary>
		private string dateFrom
		{
			get
			{
				return hDateFrom.Value;
			}
			set
			{
				hDateFrom.Value = value;
			}
		}
        
		/// <summary>
		/// the lates date
		/// </summary>
		private string dateTo
		{
			get
			{
				return hDateTo.Value;
			}
			set
			{
				hDateTo.Value = value;
			}
		}

		/// <summary>
		/// the field we use to sort on.
		/// </summary>
		private BlockedSortOn SortField
		{
			get
			{
				// An empty field, meaning no sort chosen yet, maps to enum value 0, the same as
				// default(BlockedSortOn).
				if (sortOnField.Value == "")
				{
					return (BlockedSortOn)0;
				}
				return (BlockedSortOn)Convert.ToInt16(sortOnField.Value);
			}
			set
			{
				// The enum is stored as its number, so a member with value 3 is kept as "3" and
				// the getter casts it back.
				sortOnField.Value = Convert.ToInt16(value).ToString();
			}
		}


		/// <summary>
		/// The page number
		/// </summary>
		private int pageNumber
		{
			get
			{
				// One-based; Page_Load writes "1" straight into the hidden field, and the paging
				// handlers move it within 1 to totalPages.
				return Convert.ToInt32(hPageNumber.Value);
			}
			set
			{
				hPageNumber.Value = Convert.ToString(value);
			}
		}

		/// <summary>
		/// The records per page
		/// </summary>
		private int recordsPerPage
		{
			get
			{
				return Convert.ToInt32(hRecordsPerPage.Value);
			}
			set
			{
				hRecordsPerPage.Value = Convert.ToString(value);
			}
		}


		/// <summary>
		/// Page load method
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
		{
			// Resets the error panel and re-shows the grid, pager and export button on every
			// request, so an earlier "no data" or error state does not carry over; PopulateGrid
			// hides them again if the new result is empty.
			HideError();
			ShowControls();
			// Setup runs only on the first request; on postbacks the hidden fields already hold
			// the state.
			if (!IsPostBack && !IsCallback)
			{
				//set the records per page
				this.recordsPerPage = ConfigurationHelper.GetRecordsPerPage(
					DBHelper.GetConfigurationDBPath(this.Request));

				//Sort the list by Username first
				SortField = default(BlockedSortOn);
				// The dropdown and pickers start from ReportsRange, so a previously chosen range
				// is reused.
				ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
				this.dtDateFrom.SelectedDate = ReportsRange.StartDate;
				this.dtDateTo.SelectedDate = ReportsRange.EndDate;

				// The pickers are shown only for a custom range; preset ranges fill in the dates
				// themselves.
				if (ReportsRange.RangeType != ReportRangeType.Custom)
				{
					this.ChangeDateControlsVisibility(false);
				}
				else
				{
					this.ChangeDateControlsVisibility(true);
				}

				// Runs after the pickers are set, so DateFrom and DateTo in the query string
				// override the stored range.
				this.ParseQueryString();
				dateFrom = dtDateFrom.SelectedDate.Value.ToString();
				dateTo = dtDateTo.SelectedDate.Value.ToString();
				
				hPageNumber.Value = "1";

				// Marks UserName ascending on the grid so its header shows the first sort; the
				// actual row order comes from the comparer in PopulateGrid.
				GridSortExpression gFirst    = new GridSortExpression();
				gFirst.FieldName   = "UserName";
				gFirst.SetSortOrder("Ascending");
				RadGrid.MasterTableView.SortExpressions.AddSortExpression(gFirst);
				PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
			}
		}

		protected void btnBack_Click(object sender, System.EventArgs e)
		{
			// Request[...] searches the query string, form, cookies and server variables.
			string backUrl = Request["BackUrl"];
			// Only a URL on this host and port is followed; otherwise the click does nothing.
			if (IsLocalUrl(backUrl))
			{
				Response.Redirect(backUrl);
			}
		}

		/// <summary>
		/// Checks that a url points to this site
		/// </summary>
		/// <param name="url">The url to check</param>
		/// <returns>True if the url resolves to the current host</returns>
		private bool IsLocalUrl(string url)
		{
			if (string.IsNullOrEmpty(url))
				return false;

			Uri target;
			// Relative input resolves against the current request URL, so a path such as "/x.aspx"
			// becomes an absolute URL on this host, while absolute input keeps its own host.
			if (!Uri.TryCreate(Request.Url, url, out target))
				return false;

			// Rejects every scheme other than http and https, such as javascript: or file:.
			if (target.Scheme != Uri.UriSchemeHttp && target.Scheme != Uri.UriSchemeHttps)
				return false;

			// Compares host and port only, case-insensitively; a scheme-relative
			// "//other-host/..." resolves to that other host and fails here.
			return Uri.Compare(target, Request.Url, UriComponents.HostAndPort,
				UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
		}

		/// <summary>
		/// Parses the query string
		/// </summary>
		private void ParseQueryString()
		{
			// The Back button appears only when a BackUrl is given.
			if (!string.IsNullOrEmpty(Request.Params["BackUrl"]))			
				btnBack.Visible = true;

			// Filters are read only when FromPage is present; without it they stay as posted.
			if (Request.Params["FromPage"] != null)
			{
				fromPage = Request.Params["FromPage"];

				if (Request.Params["PolicyName"] != null)
					policyName = Request.Params["PolicyName"].ToString();

				if (Request.Params["PolicyType"] != null)
					policyType = Request.Params["PolicyType"].ToString();

				if (Request.Params["UserName"] != null)
				{
                    userName = Request.Params["UserName"].ToString();
                    // With anonymization on, the caller passes the hashed name shown on the other
                    // report; it is turned back into the real name so the service filters on it,
                    // and PreparePageTitle hashes it again for display.
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        userName = AnonymizationHelper.UnHashUser(userName);
                    }
				}

				if (Request.Params["CategoryName"] != null)
					categoryName = Request.Params["CategoryName"].ToString();

				if (Request.Params["DateFrom"] != null)
				{
					dateFrom = Request.Params["DateFrom"].ToString();
					// Convert.ToDateTime parses with the current culture; the picker value then
					// drives the query.
					dtDateFrom.SelectedDate = Convert.ToDateTime(dateFrom);
				}

				if (Request.Params["DateTo"] != null)
				{
					dateTo = Request.Params["DateTo"].ToString();
					dtDateTo.SelectedDate = Convert.ToDateTime(dateTo);
				}

				// FromPage is a ':'-separated trail of report names; for example,
				// "Users:Categories" builds "User: name -> Category: cat", and only the last entry
				// gets no arrow.
				string[] pages = fromPage.Split(':');
				bool lastPage = true;
				for (int i = 0; i < pages.Length; i++)
				{
					lastPage = (i + 1 == pages.Length);
					PreparePageTitle(pages[i], lastPage);
				}
			}
		}

		/// <summary>
		/// Wrapper to add the next page to the link 
		/// </summary>
		/// <param name="pageFrom">The page the user came from</param>
		/// <param name="finalAdd">Whether this is the last page in the chain</param>
		private void PreparePageTitle(string pageFrom, bool finalAdd)
		{
			// Separator appended after every entry except the final one.
			string strAdd = " -> ";

			if (finalAdd)
				strAdd = "";

			// Names other than these four add nothing to the title.
			switch (pageFrom)
			{
				case "PolicyTypes":
					// Values are HTML-encoded because they come from the query string and
					// Label.Text is rendered as markup.
					lblFilterTitle.Text += string.Format("Policy Type: {0}{1}"
						, HttpUtility.HtmlEncode(policyType)
						, strAdd);
					break;
				case "Users":
                    {
                        string user = userName;
                        // The stored name is the un-hashed one (see ParseQueryString), so it is
                        // hashed again before being shown.
                        if (AnonymizationHelper.AnonymizationEnabled(Context))
                        {
                            user = AnonymizationHelper.HashUser(userName);
                        }
                        lblFilterTitle.Text += string.Format("User: {0}{1}", HttpUtility.HtmlEncode(user), strAdd); ;
                        break;
                    }
				case "Policies":
					lblFilterTitle.Text += string.Format("Policy: {0}{1}"
						, HttpUtility.HtmlEncode(policyName)
						, strAdd);
					break;
				case "Categories":
					lblFilterTitle.Text += string.Format("Category: {0}{1}"
						, HttpUtility.HtmlEncode(categoryName)
						, strAdd);
					break;
			}
		}

		/// <summary>
		/// Apply the date selctions
		/// </summary>
		protected void btnApplyDate_Click(object sender, System.EventArgs e)
		{

			// Equal dates are allowed, giving a single-day range.
			if (dtDateFrom.SelectedDate.Value <= dtDateTo.SelectedDate.Value)
			{
				// Stores the range in ReportsRange and resets to page 1, since the new range may
				// have fewer pages.
				ReportsRange.StartDate = dtDateFrom.SelectedDate.Value;
				ReportsRange.EndDate = dtDateTo.SelectedDate.Value;
				this.pageNumber = 1;

				PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
			}
			else
			{
				this.ShowError("'From' date cannot be after the 'To' date.");
			}
		}

		/// <summary>
		/// Populates reports
		/// </summary>
		/// <param name="sortField">The field the rows are sorted on</param>
		/// <param name="dtFrom">The start date</param>
		/// <param name="dtTo">The end date</param>
		private void PopulateGrid(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo)
		{
			// The client channel is registered for this call only and unregistered in finally, so
			// repeated grid loads do not pile up registrations.
			IpcClientChannel icc = new IpcClientChannel();
			ChannelHelper.RegisterChannel(icc);
			try
			{
				// Activator.GetObject returns a proxy for the remote object at the ipc URI;
				// nothing is sent until a method is called on it.
				IDBCore dbCore = ((IDBCore)(System.Activator.GetObject(
				   typeof(IDBCore), "ipc://WMonDataService/DBCore")));

				// The service applies the filters and the paging; the user name is lowercased
				// before it is sent.
				IBlockedActivityLog activityReport = dbCore.GetActivityReport(this.userName.ToLower(), this.categoryName
					, this.policyName, this.policyType, dtFrom, dtTo, this.pageNumber, this.recordsPerPage);
				// Only the current page comes back, so the sort below orders rows within this page
				// only.
				List<BlockedActivityLogRow> lstLogRows = new List<BlockedActivityLogRow>(activityReport.BlockedUserList);

				// Hashing happens before binding, so the grid receives hashed user names and IPs.
				if (AnonymizationHelper.AnonymizationEnabled(Context))
				{
					foreach (BlockedActivityLogRow row in lstLogRows)
					{
						row.FromIp = AnonymizationHelper.HashIP(row.FromIp);
						row.UserName = AnonymizationHelper.HashUser(row.UserName);
					}
				}
				

				// Row order follows SortField, which RadGrid_SortCommand sets after cancelling the
				// grid's own sort.
				BlockedActivityLogRowComparer comparer = new BlockedActivityLogRowComparer(sortField);
				lstLogRows.Sort(comparer);

				this.RadGrid.DataSource = lstLogRows;
				this.RadGrid.DataBind();
				// Kept in a hidden field for the paging handlers on the next postback.
				this.totalPages = activityReport.TotalPages;

				// With one page or none the pager is hidden; with TotalPages 3 on the first page
				// it shows "1" of "3".
				if (this.totalPages < 2)
				{
					pnlPaging.Visible = false;
				}
				else
				{
					pnlPaging.Visible = true;
					lblCurrentPage.Text = pageNumber.ToString();
					lblTotalPages.Text = totalPages.ToString();
				}

				// An empty result shows a message and hides the grid, pager and export button.
				if (activityReport.BlockedUserList.Count < 1)
				{
					ShowError(string.Format(
						"No data found from {0} to {1}.",
						this.dtDateFrom.SelectedDate.Value.ToShortDateString(),
						this.dtDateTo.SelectedDate.Value.ToShortDateString()));
					this.HideControls();
				}
			}
			catch (Exception ex)
			{
				// Any failure, including an unreachable service, shows this message and is logged.
				ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
			finally
			{
				ChannelHelper.UnregisterChannel(icc);
			}
		}

		protected void RadGrid_SortCommand(object source, Telerik.Web.UI.GridSortCommandEventArgs e)
		{

			try
			{
				//the rows are sorted by the page itself
				e.Canceled = true;

				// The order the user gets is carried in bAscending and turned into a SortField
				// value by the switch below.
				bool bAscending = true;

				// A column other than the current one, or no sort yet, starts over with a single
				// expression marked Descending; clicking the same column again follows the grid's
				// NewSortOrder.
				if ((RadGrid.MasterTableView.SortExpressions.Count == 0) ||
					(RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression))
				{
					//first time sorting - add sort expression
					GridSortExpression expression = new GridSortExpression();
					expression.FieldName = e.SortExpression;
					expression.SortOrder = GridSortOrder.Descending;
					RadGrid.MasterTableView.SortExpressions.Clear();
					RadGrid.MasterTableView.SortExpressions.AddSortExpression(expression);

					// A newly chosen column maps to the ascending member of its SortField pair.
					bAscending = true;
				}
				else
				{
					//there could be only one sort expression at a time
					GridSortExpression expression = new GridSortExpression();
					expression.FieldName = e.SortExpression;

					// A requested Ascending sets bAscending false and so picks the Desc member
					// below; any other request picks the ascending member.
					if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
					{
						bAscending = false;
						expression.SortOrder = GridSortOrder.Ascending;
					}
					else
					{
						bAscending = true;
						expression.SortOrder = GridSortOrder.Descending;
					}

					RadGrid.MasterTableView.SortExpressions.Clear();
					RadGrid.MasterTableView.SortExpressions.AddSortExpression(expression);
				}


				// Maps the lowercased command argument to a BlockedSortOn pair; for example,
				// "DateTimeBlocked" with bAscending false gives DateTimeBlockedDesc, and
				// "description" maps to PolicyName. Unknown arguments leave SortField unchanged.
				switch (e.CommandArgument.ToString().ToLower())
				{
					case "username":
						if (bAscending)
							SortField = BlockedSortOn.UserName;
						else
							SortField = BlockedSortOn.UserNameDesc;
						break;
					case "datetimeblocked":
						if (bAscending)
							SortField = BlockedSortOn.DateTimeBlocked;
						else
							SortField = BlockedSortOn.DateTimeBlockedDesc;
						break;
					case "description":
						if (bAscending)
							SortField = BlockedSortOn.PolicyName;
						else
							SortField = BlockedSortOn.PolicyNameDesc;
						break;
					case "site":
						if (bAscending)
							SortField = BlockedSortOn.Site;
						else
							SortField = BlockedSortOn.SiteDesc;
						break;
				}
				
				// Re-queries the current page in the new order; SortField stays in its hidden
				// field for later postbacks.
				PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
			}
			catch (Exception ex)
			{
				// Errors here are only logged, with no message shown.
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}
		}
		protected void btnRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			// Reloads with the current filters, page and sort.
			PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
		}

		/// <summary>
		/// Converts a user to a csv object
		/// </summary>
		/// <param name="user">The row to convert</param>
		/// <returns>The row as a csv object</returns>
		private ICsvObj BlockedUserToICsvObj(BlockedActivityLogRow user)
		{
			// Used as the converter for List.ConvertAll in the export; a cast to an interface
			// throws InvalidCastException at run time if the row type does not implement it.
			return (ICsvObj)user;
		}

		/// <summary>
		/// Exports the whole range: page number and page size -1, as the other reports' exports pass.
		/// </summary>
		protected void btnExportCSV_Click(object sender, System.EventArgs e)
		{
			// Uses the same per-call channel registration as PopulateGrid.
			IpcClientChannel icc = new IpcClientChannel();
			ChannelHelper.RegisterChannel(icc);
			try
			{
				IDBCore dbCore = ((IDBCore)(System.Activator.GetObject(
					typeof(IDBCore), "ipc://WMonDataService/DBCore")));

				IBlockedActivityLog activityReport = dbCore.GetActivityReport(this.userName.ToLower(), this.categoryName
					, this.policyName, this.policyType, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value, -1, -1);

				if (activityReport.BlockedUserList.Count > 0)
				{
					CSVExporter Export = new CSVExporter();
                    // Turns the returned rows into the ICsvObj list the exporter takes.
                    List<ICsvObj> rows = activityReport.BlockedUserList.ConvertAll<ICsvObj>(BlockedUserToICsvObj);

                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        foreach (ICsvObj row in rows)
                        {
                            // The conversion was a cast, so casting back reaches the same row
                            // objects, and the exported rows carry the hashed name.
                            BlockedActivityLogRow logRow = (BlockedActivityLogRow)row;

                            logRow.UserName = AnonymizationHelper.HashUser(logRow.UserName);
                        }
                    }
	
					// The file name embeds both dates as short date strings, and the report itself
					// is passed as ICsv alongside the rows.
					Export.ExportGridToCSV(string.Format(
						"BlockedActivityReport-{0}TO{1}.csv",
						this.dtDateFrom.SelectedDate.Value.ToShortDateString(),
						this.dtDateTo.SelectedDate.Value.ToShortDateString()),
						(ICsv)activityReport,
                        rows);
				}
				else
				{
					ShowError(string.Format(
						"No data found from {0} to {1}.",
						this.dtDateFrom.SelectedDate.Value.ToShortDateString(),
						this.dtDateTo.SelectedDate.Value.ToShortDateString()));
					this.HideControls();
				}
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
				ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
				// Unlike the grid load, a failure here also hides the grid, pager and export
				// button.
				HideControls();
			}
			finally
			{
				ChannelHelper.UnregisterChannel(icc);
			}
		}

		protected void chkShowCharts_CheckedChanged(object sender, System.EventArgs e)
		{

		}

		#region Paging Functions

		protected void btnGo_DC_Click(object sender, System.EventArgs e)
		{
			int pageToGo = 0;
			// Non-numeric or out-of-range input keeps the current page but still reloads; with 5
			// pages, entering 7 or "abc" stays on the same page.
			if (int.TryParse(txtCurrentPage.Text, out pageToGo))
			{
				if (pageToGo <= this.totalPages && pageToGo >= 1)
					this.pageNumber = pageToGo;
			}
			PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
		}
		protected void btnFirst_DC_Click(object sender, System.EventArgs e)
		{
			pageNumber = 1;
			PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
		}

		protected void btnPrevious_DC_Click(object sender, System.EventArgs e)
		{
			// Stops at page 1.
			if (this.pageNumber > 1)
			{
				pageNumber--;
			}
			PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
		}

		protected void btnNext_DC_Click(object sender, System.EventArgs e)
		{
			// Stops at totalPages, the count stored by the last grid load.
			if (this.pageNumber < this.totalPages)
			{
				pageNumber++;
			}
			PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
		}

		protected void btnLast_DC_Click(object sender, System.EventArgs e)
		{
			// Jumps to the page count stored by the previous grid load.
			pageNumber = this.totalPages;
			PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
		}
		#endregion

		#region Error Handling

		/// <summary>
		/// Shows an error message
		/// </summary>
		/// <param name="p_sErrorMessage">The message to show</param>
		private void ShowError(string p_sErrorMessage)
		{
			// The text is trimmed, and the panel stays visible until HideError runs at the start
			// of the next request.
			this.lblError.Text = p_sErrorMessage.Trim();
			this.pnlError.Visible = true;
		}

		/// <summary>
		/// Hides the error message
		/// </summary>
		private void HideError()
		{
			this.lblError.Text = string.Empty;
			this.pnlError.Visible = false;
		}

		/// <summary>
		/// Hides the grid, the paging and the export button
		/// </summary>
		private void HideControls()
		{
			this.RadGrid.Visible = false;
			// The export button is disabled on the client, by script sent back in the AJAX
			// response, aimed at the element id 'btnExportCSV'.
			this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=true");
			this.pnlPaging.Visible = false;
		}

		private void ShowControls()
		{
            this.RadGrid.Visible = true;
            // Enables the button the same way; when HideControls runs later in the same request,
            // its disabling script is added after this one.
            this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=false");
            this.pnlPaging.Visible = true;
        }

		/// <summary>
		/// The range dropdown list has changed
		/// </summary>
		protected void ddlRange_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// The selected item's value is parsed as a ReportRangeType; a value outside these four
			// cases leaves RangeType and the pickers as they were.
			ReportRangeType rType = (ReportRangeType)int.Parse(ddlRange.SelectedValue);
			switch (rType)
			{
				case ReportRangeType.Today:
					ReportsRange.RangeType = ReportRangeType.Today;
					dtDateFrom.SelectedDate = DateTime.Now;
					dtDateTo.SelectedDate = DateTime.Now;
					break;

				case ReportRangeType.Last7Days:
					ReportsRange.RangeType = ReportRangeType.Last7Days;
					// Going back 6 days from today gives seven days including today; on the 10th,
					// the range is the 4th to the 10th.
					dtDateFrom.SelectedDate = DateTime.Now.AddDays(-6);
					dtDateTo.SelectedDate = DateTime.Now;
					break;

				case ReportRangeType.Last30Days:
					ReportsRange.RangeType = ReportRangeType.Last30Days;
					// Going back 29 days likewise gives thirty days including today.
					dtDateFrom.SelectedDate = DateTime.Now.AddDays(-29);
					dtDateTo.SelectedDate = DateTime.Now;
					break;

				case ReportRangeType.Custom:
					// Custom keeps the current picker dates for the user to edit and apply.
					ReportsRange.RangeType = ReportRangeType.Custom;
					break;
			}

			if (ReportsRange.RangeType != ReportRangeType.Custom)
			{
				this.ChangeDateControlsVisibility(false);
			}
			else
			{
				this.ChangeDateControlsVisibility(true);
			}
			// Reuses the apply handler to check the range, store it, reset to page 1 and reload;
			// the handler does not read its sender or event arguments.
			btnApplyDate_Click(null, null);
		}

		/// <summary>
		/// Shows or hides the custom date controls
		/// </summary>
		/// <param name="visible">Whether the controls are visible</param>
		private void ChangeDateControlsVisibility(bool visible)
		{
			// A chained assignment that shows or hides all four date panels together.
			pnlTogglelblFromVisibility.Visible = pnlToggledtDateFromVisibility.Visible = pnlTogglelblToVisibility.Visible = pnlToggledtDateToVisibility.Visible = visible;
		}

		#endregion

	}
}
