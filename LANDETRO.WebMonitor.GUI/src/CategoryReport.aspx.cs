/*
 * Code-behind for a paged web report of browsing totals per category, filtered by optional user,
 * site and domain, a date range and a non-ref checkbox. Filter and paging state lives in hidden
 * form inputs, so every postback handler reads it back through the private properties and then
 * calls PopulateGrid. PopulateGrid fetches one page from a remote IDBCore service over an IPC
 * channel, and the CSV export fetches the whole list the same way. On first load the query string
 * fills the filters and the breadcrumb title, and a context menu later builds a query string to
 * open the Site, User or Domain report for the chosen category.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory.Base;
using Telerik.Web.UI;
using System.Web.Caching;
using System.Collections.Generic;
using System.Runtime.Remoting.Channels.Ipc;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class CategoryReport : LANDETRO.WebMonitor.GUI.Helpers.ReportPage
    {
        #region Private Members

        /// <summary>
        /// Holds the colon-separated chain of report names that led to this page, such as
        /// "Domains:Users". It is kept in a hidden input so it survives postbacks, as are the other
        /// filter and paging values below.
        /// </summary>
        private string fromPage
        {
            get { return hFromPage.Value; }
            set { hFromPage.Value = value; }
        }

        private string domainName
        {
            get { return hDomainName.Value; }
            set { hDomainName.Value = value; }
        }

        private string siteName
        {
            get { return hSiteName.Value; }
            set { hSiteName.Value = value; }
        }

        private string userName
        {
            get { return hUserName.Value; }
            set { hUserName.Value = value; }
        }

        private string dateFrom
        {
            get { return hDateFrom.Value; }
            set { hDateFrom.Value = value; }
        }

        private string dateTo
        {
            get { return hDateTo.Value; }
            set { hDateTo.Value = value; }
        }

        /// <summary>
        /// Holds the sort column and direction the service sorts by, not just the grid's display
        /// order.
        /// </summary>
        private LANDETRO.WebMonitor.DataFactory.Base.SortOn SortField
        {
            get
            {
                // An empty hidden field, as on the very first request, falls back to ascending
                // category name. Otherwise the field holds the enum's numeric value written by the
                // setter.
                if (sortOnField.Value == "")
                    return SortOn.CategoryName;
                else
                    return (LANDETRO.WebMonitor.DataFactory.Base.SortOn)Convert.ToInt16(sortOnField.Value);
            }
            set
            {
                sortOnField.Value = Convert.ToInt16(value).ToString();
            }
        }

        /// <summary>
        /// Holds the 1-based page requested from the service. The paging handlers change it before
        /// they call PopulateGrid.
        /// </summary>
        private int pageNumber
        {
            get { return Convert.ToInt32(hPageNumber.Value); }
            set { hPageNumber.Value = Convert.ToString(value); }
        }

        private int totalPages
        {
            get { return Convert.ToInt32(hTotalPages.Value); }
            set { hTotalPages.Value = Convert.ToString(value); }
        }

        private bool isSearch
        {
            get { return Convert.ToBoolean(hIsSearch.Value); }
            set { hIsSearch.Value = Convert.ToString(value); }
        }

        private bool IsNonRef
        {
            get { return Convert.ToBoolean(hIsNonRef.Value); }
            set { hIsNonRef.Value = Convert.ToString(value); }
        }

        private int recordsPerPage
        {
            get { return Convert.ToInt32(hRecordsPerPage.Value); }
            set { hRecordsPerPage.Value = Convert.ToString(value); }
        }
        #endregion

        #region Protected Events
        /// <summary>
        /// Every request starts by clearing the error panel and showing the grid, pager and export
        /// button. PopulateGrid hides them again when a load fails or returns nothing.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            HideError();
            ShowControls();

            if (!IsPostBack && !IsCallback)
            {
                // The page size must be stored before the first PopulateGrid call, because every
                // later query reads it from the hidden field.
                recordsPerPage = ConfigurationHelper.GetRecordsPerPage(DBHelper.GetConfigurationDBPath(Request));
                isSearch = false;
                IsNonRef = true;

                // Defaults are set first so that IsSearch and IsNonRef in the query string can
                // override them.
                ParseQueryString();

                // This must run after ParseQueryString, because in search mode it reads the dates
                // that the query string put into the pickers.
                SetReportingRangeControls(isSearch);

                // The hidden date fields are taken from the pickers, whether those dates came from
                // the query string or from ReportsRange.
                dateFrom = dtDateFrom.SelectedDate.Value.ToString();
                dateTo = dtDateTo.SelectedDate.Value.ToString();

                chkbxNonRef.Checked = IsNonRef;

                // The page number is written straight to the hidden input, which holds no value
                // before this point.
                hPageNumber.Value = "1";
                SortField = DataFactory.Base.SortOn.CategoryName;

                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);

                // Sort grid by CategoryName
                GridSortExpression sortExpr = new GridSortExpression();
                // The grid's sort indicator is set to match SortOn.CategoryName chosen above.
                // RadGrid_SortCommand later compares against this expression to tell whether a
                // click repeats the same column.
                sortExpr.FieldName = "CategoryName";
                sortExpr.SetSortOrder("Ascending");
                this.RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpr);
                this.RadGrid.MasterTableView.Rebind();

            }
        }

        /// <summary>
        /// Chooses the range dropdown entry and the visibility of the date pickers. In search mode
        /// the range is derived from the picker dates; otherwise the pickers take their dates from
        /// ReportsRange.
        /// </summary>
        private void SetReportingRangeControls(bool isSearch)
        {
            if (isSearch)
            {
                ReportsRange.RangeType = GUI.Helpers.ReportRangeType.Custom;
                // If report type is one of the predefined types, we must check if the passed start and end dates match
                // If they do, we will select the proper type instead of custom.
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today.AddDays(-29))
                    && dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                {
                    ReportsRange.RangeType = GUI.Helpers.ReportRangeType.Last30Days;
                }
                
                // The checks run in sequence, so a later match overrides an earlier one. For
                // example, from Today-6 to Today fails the 30-day test and becomes Last7Days,
                // while from Today to Today ends as Today.
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today.AddDays(-6))
                    && dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                {
                    ReportsRange.RangeType = GUI.Helpers.ReportRangeType.Last7Days;
                }

                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today))
                {
                    if (dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                    {
                        ReportsRange.RangeType = GUI.Helpers.ReportRangeType.Today;
                    }
                }

                // The cast relies on the dropdown items being listed in the same order as the
                // ReportRangeType values.
                ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
            }
            else
            {
                ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
                dtDateFrom.SelectedDate = ReportsRange.StartDate;
                dtDateTo.SelectedDate = ReportsRange.EndDate;
            }

            // Only a Custom range shows the from and to pickers. A predefined range hides them
            // because its dates are fixed.
            if (ReportsRange.RangeType != GUI.Helpers.ReportRangeType.Custom)
            {
                ChangeDateControlsVisibility(false);
            }
            else
            {
                ChangeDateControlsVisibility(true);
            }
        }

        /// <summary>
        /// Reads the filter values passed by the calling report. Every value except BackUrl is read
        /// only when FromPage is present, so a bare request keeps the defaults and has no title or
        /// context menu changes.
        /// </summary>
        private void ParseQueryString()
        {
            if (!string.IsNullOrEmpty(Request.Params["BackUrl"]))
            {
                btnBack.Visible = true;
            }

            if (Request.Params["FromPage"] != null)
            {
                fromPage = Request.Params["FromPage"];

                if (Request.Params["IsSearch"] != null)
                {
                    // A search request forces the dropdown to Custom and shows the pickers at
                    // once. SetReportingRangeControls may still switch it to a predefined range if
                    // the dates match one.
                    isSearch = Convert.ToBoolean(Request.Params["IsSearch"].ToString());

                    // If search results report passed, set reporting range to custom
                    ddlRange.SelectedIndex = (int)GUI.Helpers.ReportRangeType.Custom;
                    ChangeDateControlsVisibility(true);
                }

                if (Request.Params["IsNonRef"] != null)
                {
                    IsNonRef = Convert.ToBoolean(Request.Params["IsNonRef"].ToString());
                }

                if (Request.Params["Domain"] != null)
                {
                    domainName = Request.Params["Domain"].ToString();
                }

                if (Request.Params["User"] != null)
                {
                    userName = Request.Params["User"].ToString();
                    // When anonymization is enabled, the user arrives hashed and is stored
                    // unhashed for service queries. BuildQueryString and PreparePageTitle hash it
                    // again before it leaves the page.
                    if (Helpers.AnonymizationHelper.AnonymizationEnabled(this.Context))
                        userName = Helpers.AnonymizationHelper.UnHashUser(userName);
                }

                if (Request.Params["Site"] != null)
                {
                    siteName = Request.Params["Site"].ToString();
                }

                // Dates are parsed with the current culture, which matches the ToShortDateString
                // format BuildQueryString writes under the same culture.
                if (Request.Params["DateFrom"] != null)
                {
                    dateFrom = Request.Params["DateFrom"].ToString();
                    dtDateFrom.SelectedDate = Convert.ToDateTime(dateFrom);
                }

                if (Request.Params["DateTo"] != null)
                {
                    dateTo = Request.Params["DateTo"].ToString();
                    dtDateTo.SelectedDate = Convert.ToDateTime(dateTo);
                }

                // Each segment of the chain adds one breadcrumb. Only the last segment is told not
                // to append the arrow; for example "Domains:Users" gives "Domain: d -> User: u".
                string[] pageURLs = fromPage.Split(':');
                bool finalAdd = true;
                for (int i = 0; i < pageURLs.Length; i++)
                {
                    finalAdd = (i+1 == pageURLs.Length);
                    PreparePageTitle(pageURLs[i], finalAdd);
                }
                PrepareContextMenu();
            }
        }

        /// <summary>
        /// Builds the query string for a drill-down report on one category. The current filters are
        /// carried forward and "Categories" is appended to the FromPage chain. For example,
        /// fromPage "Users" produces "?FromPage=Users%3aCategories&amp;Category=..." because the
        /// colon is URL-encoded separately.
        /// </summary>
        private string BuildQueryString(string categoryName)
        {
            string query = string.Format("?FromPage={0}", HttpUtility.UrlEncode(fromPage));
            // With an empty chain no separator is added, so the next page sees just "Categories".
            if (!fromPage.Equals(""))
            {
                query += HttpUtility.UrlEncode(":");
            }
            query += "Categories";

            query += string.Format("&Category={0}", HttpUtility.UrlEncode(categoryName));

            if (!domainName.Equals(""))
            {
                query += string.Format("&Domain={0}", HttpUtility.UrlEncode(domainName));
            }
            if (!siteName.Equals(""))
            {
                query += string.Format("&Site={0}", HttpUtility.UrlEncode(siteName));
            }
            // The user is hashed again when anonymization is on, so the target page can unhash it
            // the way ParseQueryString does here.
            if (!userName.Equals(""))
            {
                string user = userName;
                if (Helpers.AnonymizationHelper.AnonymizationEnabled(this.Context))
                    user = Helpers.AnonymizationHelper.HashUser(userName);

                query += string.Format("&User={0}", HttpUtility.UrlEncode(user));
            }
            if (isSearch)
            {
                query += string.Format("&IsSearch=true");
            }
            // The current checkbox state is sent rather than the hidden IsNonRef value, so a
            // change the user made on this page carries over.
            query += "&IsNonRef=" + chkbxNonRef.Checked.ToString();

            query += string.Format("&DateFrom={0}", HttpUtility.UrlEncode(dtDateFrom.SelectedDate.Value.ToShortDateString()));
            query += string.Format("&DateTo={0}", HttpUtility.UrlEncode(dtDateTo.SelectedDate.Value.ToShortDateString()));

            // The current path and query become the BackUrl, so the target page's back button
            // returns here with the same filters. This is the value btnBack_Click checks with
            // IsLocalUrl.
            string backURL = Request.Url.PathAndQuery;
            query += string.Format("&BackUrl={0}", HttpUtility.UrlEncode(backURL));

            return query;
        }      

        /// <summary>
        /// Adjusts the row context menu to the filters already applied. A menu entry that would
        /// drill into a dimension already fixed by the filter is removed.
        /// </summary>
        private void PrepareContextMenu()
        {
            // In Users or Sites view disable the Context Menu for this grid
            if (!userName.Equals("") && !siteName.Equals(""))
            {
                // With both a user and a site fixed, the row hover, click and context-menu client
                // handlers are cleared and the menu is disabled, so no drill-down is offered.
                this.RadGrid.ClientSettings.ClientEvents.OnRowMouseOver = "";
                this.RadGrid.ClientSettings.ClientEvents.OnRowClick = "";
                this.RadGrid.ClientSettings.ClientEvents.OnRowContextMenu = "";
                this.RadMenu1.Enabled = false;
            }
            else
            {
                // Items are found by their display text, so these strings must match the menu item
                // texts exactly, as RadMenu1_ItemClick also requires.
                if (!userName.Equals(""))
                {
                    this.RadMenu1.Items.Remove(this.RadMenu1.Items.FindItemByText("View Users"));
                }
                if (!siteName.Equals(""))
                {
                    this.RadMenu1.Items.Remove(this.RadMenu1.Items.FindItemByText("View Sites"));
                }
            }
        }

        /// <summary>
        /// Appends one "Label: value" breadcrumb to lblFilterTitle, HTML-encoding the value. Page
        /// names other than Users, Sites and Domains add nothing.
        /// </summary>
        private void PreparePageTitle(string pageFrom, bool finalAdd)
        {
            // Always append - from the end. If this is the last one, do not append " -> "
            string delimiter = " -> ";
            if (finalAdd)
            {
                delimiter = "";
            }

            switch (pageFrom)
            {                
                case "Users":
                    string user = userName;
                    if (Helpers.AnonymizationHelper.AnonymizationEnabled(this.Context))
                        user = Helpers.AnonymizationHelper.HashUser(userName);

                    lblFilterTitle.Text += string.Format("User: {0}{1}", HttpUtility.HtmlEncode(user), delimiter);
                    break;
                case "Sites":
                    lblFilterTitle.Text += string.Format("Site: {0}{1}", HttpUtility.HtmlEncode(siteName), delimiter);
                    break;
                case "Domains":
                    lblFilterTitle.Text += string.Format("Domain: {0}{1}", HttpUtility.HtmlEncode(domainName), delimiter);
                    break;
            }

        }

        /// <summary>
        /// Applies the picker dates when From is not after To. Equal dates are allowed and give a
        /// one-day report.
        /// </summary>
        protected void btnApplyDate_Click(Object sender, EventArgs e)
        {
            // The valid dates are copied into ReportsRange and into the hidden fields before the
            // grid is reloaded.
            if (dtDateFrom.SelectedDate.Value <= dtDateTo.SelectedDate.Value)
            {
                ReportsRange.StartDate = dtDateFrom.SelectedDate.Value;
                ReportsRange.EndDate = dtDateTo.SelectedDate.Value;
                dateFrom = dtDateFrom.SelectedDate.Value.ToShortDateString();
                dateTo = dtDateTo.SelectedDate.Value.ToShortDateString();
                // The page number is reset because the old page may not exist for the new range.
                pageNumber = 1;
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
            }
            else
            {
                ShowError("'From' date cannot be after the 'To' date.");
                pnlPaging.Visible = false;
            }
        }

        /// <summary>
        /// Loads one page of the category report into the grid and updates the pager. Any failure
        /// is logged and shown as a service-not-running error, and the grid is hidden.
        /// </summary>
        private void PopulateGrid(DataFactory.Base.SortOn sortField, DateTime dtFrom, DateTime dtTo)
        {
            // A client IPC channel is registered for the duration of this call, and the finally
            // block always unregisters it, whether the call succeeds or fails.
            IpcClientChannel ipcChannel = new IpcClientChannel();
            ChannelHelper.RegisterChannel(ipcChannel);
            try
            {
                IDBCore dbCore = (IDBCore)Activator.GetObject(typeof(IDBCore), "ipc://WMonDataService/DBCore");
                // The user is lowercased for the query. The non-ref flag comes from the checkbox
                // itself, and pageNumber and recordsPerPage come from the hidden fields.
                DataFactory.Base.ICategoryReport reportList = dbCore.GetCategoryReport(userName.ToLower(), siteName, domainName, sortField, dtFrom, dtTo, chkbxNonRef.Checked, pageNumber, recordsPerPage, isSearch);

                RadGrid.DataSource = reportList.CategoryList;
                RadGrid.DataBind();

                // The total page count is stored so that the Next, Last and Go handlers can keep
                // pageNumber in range on later postbacks.
                totalPages = reportList.TotalPages;


                // With zero or one page, the pager is hidden.
                if (totalPages < 2)
                {
                    // Only one page, no need for paging control on bottom
                    pnlPaging.Visible = false;
                }
                else
                {
                    pnlPaging.Visible = true;
                    lblCurrentPage.Text = pageNumber.ToString();
                    lblTotalPages.Text = totalPages.ToString();
                }

                // An empty result shows a message naming the date range and hides the grid, pager
                // and export button.
                if (reportList.CategoryList.Count < 1)
                {
                    ShowError(string.Format("No data found from {0} to {1}.", dtDateFrom.SelectedDate.Value.ToShortDateString(), dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                HideControls();
            }
            finally
            {
                ChannelHelper.UnregisterChannel(ipcChannel);
            }
        }

        /// <summary>
        /// Handles header-click sorting on the server. The grid's own sort is cancelled, a new sort
        /// expression is set for the indicator, SortField is mapped to a SortOn value, and the grid
        /// is reloaded from the service.
        /// </summary>
        protected void RadGrid_SortCommand(Object source, GridSortCommandEventArgs e)
        {
            try
            {
                // Cancelling the grid's sort stops it from re-sorting only the current page. The
                // reload from the service sorts across all pages.
                e.Canceled = true;

                //true is asc, false is desc
                bool isAscending = true; // default is ascending - Category, ...

                // A click on a different column, or the first sort, sets the indicator to
                // Descending and the flag to true. The switch below then picks the Descending_
                // SortOn value for that column.
                if (RadGrid.MasterTableView.SortExpressions.Count == 0 || RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression)
                {
                    GridSortExpression sortExpr = new GridSortExpression();
                    sortExpr.FieldName = e.SortExpression;
                    sortExpr.SortOrder = GridSortOrder.Descending;
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpr);
                    isAscending = true;

                }
                else
                {
                    // A repeat click on the same column follows the grid's proposed order. If the
                    // grid proposes Ascending, the flag becomes false and the plain SortOn value
                    // is chosen; otherwise the Descending_ value is chosen.
                    GridSortExpression sortExpr = new GridSortExpression();
                    sortExpr.FieldName = e.SortExpression;

                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        isAscending = false;
                        sortExpr.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        isAscending = true;
                        sortExpr.SortOrder = GridSortOrder.Descending;
                    }

                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpr);
                }

                // The command argument is compared in lower case against the column names. An
                // unknown column leaves SortField unchanged, but the grid is still reloaded.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "categoryname":
                        if (isAscending)
                        {
                            SortField = DataFactory.Base.SortOn.Descending_CategoryName;
                        }
                        else
                        {
                            SortField = DataFactory.Base.SortOn.CategoryName;
                        }
                        break;
                    case "surftime":
                        if (isAscending)
                        {
                            SortField = DataFactory.Base.SortOn.Descending_SurfTime;
                        }
                        else
                        {
                            SortField = DataFactory.Base.SortOn.SurfTime;
                        }
                        break;
                    case "upload":
                        if (isAscending)
                        {
                            SortField = DataFactory.Base.SortOn.Descending_Upload;
                        }
                        else
                        {
                            SortField = DataFactory.Base.SortOn.Upload;
                        }
                        break;
                    case "download":
                        if (isAscending)
                        {
                            SortField = DataFactory.Base.SortOn.Descending_Download;
                        }
                        else
                        {
                            SortField = DataFactory.Base.SortOn.Download;
                        }
                        break;
                    case "hits":
                        if (isAscending)
                        {
                            SortField = DataFactory.Base.SortOn.Descending_Hits;
                        }
                        else
                        {
                            SortField = DataFactory.Base.SortOn.Hits;
                        }
                        break;
                    case "numberofsites":
                        if (isAscending)
                        {
                            SortField = DataFactory.Base.SortOn.Descending_NumberOfSites;
                        }
                        else
                        {
                            SortField = DataFactory.Base.SortOn.NumberOfSites;
                        }
                        break;
                    case "numberofusers":
                        if (isAscending)
                        {
                            SortField = DataFactory.Base.SortOn.Descending_NumberOfUsers;
                        }
                        else
                        {
                            SortField = DataFactory.Base.SortOn.NumberOfUsers;
                        }
                        break;
                }

                // The sort changes but the current page number does not.
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Converts a category for List.ConvertAll by casting it to ICsvObj.
        /// </summary>
        private ICsvObj CategoryToICsvObj(LANDETRO.WebMonitor.DataFactory.Base.Category cat)
        {
            return (ICsvObj)cat;
        }

        /// <summary>
        /// Exports the whole filtered report as a CSV file, using the same IPC pattern as
        /// PopulateGrid. The file name carries the from and to short dates.
        /// </summary>
        protected void btnExportCSV_Click(object sender, EventArgs e)
        {
            IpcClientChannel ipcChannel = new IpcClientChannel();
            ChannelHelper.RegisterChannel(ipcChannel);
            try
            {
                IDBCore dbCore = (IDBCore)Activator.GetObject(typeof(IDBCore), "ipc://WMonDataService/DBCore");
                // The call matches the one in PopulateGrid except that it passes -1 for both the
                // page number and the page size.
                DataFactory.Base.ICategoryReport reportList = dbCore.GetCategoryReport(userName.ToLower(), siteName, domainName, SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value, chkbxNonRef.Checked, -1, -1, isSearch);

                if (reportList.CategoryList.Count > 0)
                {
                    CSVExporter csv = new CSVExporter();
                    // Each category is cast to ICsvObj, and the report itself is cast to ICsv,
                    // which ExportGridToCSV receives along with the rows.
                    List<ICsvObj> list = reportList.CategoryList.ConvertAll<ICsvObj>(new Converter<LANDETRO.WebMonitor.DataFactory.Base.Category, LANDETRO.WebMonitor.DataFactory.Base.ICsvObj>(CategoryToICsvObj));
                    csv.ExportGridToCSV(string.Format("CategoryReport-{0}TO{1}.csv", dtDateFrom.SelectedDate.Value.ToShortDateString(), dtDateTo.SelectedDate.Value.ToShortDateString()), (DataFactory.Base.ICsv)reportList, list);
                }
                else
                {
                    ShowError(string.Format("No data found from {0} to {1}.", dtDateFrom.SelectedDate.Value.ToShortDateString(), dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                HideControls();
            }
            finally
            {
                ChannelHelper.UnregisterChannel(ipcChannel);
            }
        }

        protected void chkShowCharts_CheckedChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Typed page numbers outside 1..totalPages, or text that is not a number, leave the page
        /// unchanged. The grid is still reloaded either way.
        /// </summary>
        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            int newPage;
            // totalPages comes from the hidden field written by the last PopulateGrid call.
            if ((int.TryParse(txtCurrentPage.Text, out newPage)) && (newPage <= totalPages) && (newPage >= 1))
            {
                pageNumber = newPage;
            }
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            pageNumber = 1;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Previous and Next clamp at 1 and totalPages, so extra clicks simply reload the same
        /// page.
        /// </summary>
        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber > 1)
            {
                pageNumber--;
            }
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber < totalPages)
            {
                pageNumber++;
            }
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            // Jumps to the last page count reported by the most recent load.
            pageNumber = totalPages;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Opens the chosen drill-down report for the category in the clicked row. The page is
        /// redirected by a client script, because the click is handled through the Ajax manager.
        /// </summary>
        protected void RadMenu1_ItemClick(object sender, RadMenuEventArgs e)
        {
            // The row index is read from a form field that client script posts, and it indexes the
            // grid's current items.
            int clickedRowIndex = Convert.ToInt32(Request.Form["radGridClickedRowIndex"]);

            switch (e.Item.Text)
            {
                case "View Sites":
                    // The category name is taken from the text of the row's third cell, so a
                    // change to the grid's column layout changes which value is passed.
                    RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"SiteReport.aspx{0}\";", BuildQueryString(((System.Web.UI.WebControls.TableRow)RadGrid.Items[clickedRowIndex]).Cells[2].Text)));
                    break;
                case "View Users":
                    RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"UserReport.aspx{0}\";", BuildQueryString(((System.Web.UI.WebControls.TableRow)RadGrid.Items[clickedRowIndex]).Cells[2].Text)));
                    break;
                case "View Domains":
                    RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"DomainReport.aspx{0}\";", BuildQueryString(((System.Web.UI.WebControls.TableRow)RadGrid.Items[clickedRowIndex]).Cells[2].Text)));
                    break;
            }
        }
        
        #endregion
        #region Private functions
        /// <summary>
        /// Shows a message in the error panel with its leading and trailing whitespace trimmed.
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

        /// <summary>
        /// Hides the grid and pager on the server and disables the export button through a client
        /// script. The export button is reached by its element id.
        /// </summary>
        private void HideControls()
        {
            RadGrid.Visible = false;
            // The script runs on the client after the response arrives, so the element id must
            // match the button's rendered id.
            RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=true");
            pnlPaging.Visible = false;
        }

        /// <summary>
        /// Undoes HideControls. Page_Load calls it on every request, so a failure only hides the
        /// controls for the response where it happened.
        /// </summary>
        private void ShowControls()
        {
            RadGrid.Visible = true;
            RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=false");
            pnlPaging.Visible = true;
            chkbxNonRef.Enabled = true;
        }
        #endregion



        /// <summary>
        /// A change to the non-ref filter restarts at page 1. PopulateGrid reads the checkbox
        /// directly.
        /// </summary>
        protected void chkbxNonRef_CheckedChanged(object sender, EventArgs e)
        {
            pageNumber = 1;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Redirects to BackUrl only when it is a local path. If it is not local, the postback does
        /// nothing.
        /// </summary>
        protected void btnBack_Click(object sender, EventArgs e)
        {
            string backUrl = Request["BackUrl"];
            if (IsLocalUrl(backUrl))
            {
                Response.Redirect(backUrl);
            }
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url) || url[0] != '/')
                return false;
            return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
        }

        /// <summary>
        /// Sets the picker dates for the chosen predefined range, then reuses the apply handler to
        /// validate the dates and reload the grid.
        /// </summary>
        protected void ddlRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            GUI.Helpers.ReportRangeType rangeType = (GUI.Helpers.ReportRangeType)int.Parse(ddlRange.SelectedValue);

            switch (rangeType)
            {
                case GUI.Helpers.ReportRangeType.Today:
                    {
                        ReportsRange.RangeType = GUI.Helpers.ReportRangeType.Today;
                        // These use DateTime.Now, so the pickers get the current time of day as
                        // well as the date.
                        dtDateFrom.SelectedDate = DateTime.Now;
                        dtDateTo.SelectedDate = DateTime.Now;
                        break;
                    }
                case GUI.Helpers.ReportRangeType.Last7Days:
                    {
                        ReportsRange.RangeType = GUI.Helpers.ReportRangeType.Last7Days;
                        // Last7Days spans Now-6 days to Now, which is seven calendar days counting
                        // today. Last30Days uses -29 the same way.
                        dtDateFrom.SelectedDate = DateTime.Now.AddDays(-6);
                        dtDateTo.SelectedDate = DateTime.Now;
                        break;
                    }
                case GUI.Helpers.ReportRangeType.Last30Days:
                    {
                        ReportsRange.RangeType = GUI.Helpers.ReportRangeType.Last30Days;
                        dtDateFrom.SelectedDate = DateTime.Now.AddDays(-29);
                        dtDateTo.SelectedDate = DateTime.Now;
                        break;
                    }
                case GUI.Helpers.ReportRangeType.Custom:
                    {
                        ReportsRange.RangeType = GUI.Helpers.ReportRangeType.Custom;
                        break;
                    }
            }

            if (ReportsRange.RangeType != GUI.Helpers.ReportRangeType.Custom)
            {
                ChangeDateControlsVisibility(false);
            }
            else
            {
                ChangeDateControlsVisibility(true);
            }

            // The sender and event arguments are unused by the apply handler, so passing nulls is
            // enough to run its validation and reload.
            btnApplyDate_Click(null, null);
        }

        /// <summary>
        /// A single chained assignment gives the From and To label and picker panels the same
        /// visibility.
        /// </summary>
        private void ChangeDateControlsVisibility(bool visible)
        {
            pnlTogglelblFromVisibility.Visible = pnlToggledtDateFromVisibility.Visible = pnlTogglelblToVisibility.Visible = pnlToggledtDateToVisibility.Visible = visible;
        }

    }
}
