/*
 * Code-behind for a paged, sortable site report built on ASP.NET WebForms and Telerik controls.
 * Filters, paging, sort order and the search flag live in hidden inputs behind private properties,
 * so they survive postbacks. On first load it reads the query string to set filters and the
 * breadcrumb title, sets the date range controls, then fetches data. Every fetch goes through
 * PopulateGrid, which opens an IPC client channel, asks the remote IDBCore for one page and binds
 * the grid. Paging, sorting, date and checkbox handlers update that hidden state and call
 * PopulateGrid, and the context menu builds a query string to drill into UserReport.aspx.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Runtime.Remoting.Channels.Ipc;
using LANDETRO.WebMonitor.GUI.Helpers;
using System.Linq;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class SiteReport : ReportPage
    {
        /// <summary>
        /// Colon-separated trail of earlier report pages, taken from the FromPage parameter;
        /// ParseQueryString splits it into the title, and BuildQueryString extends it with Sites.
        /// </summary>
        private string fromPage
        {
            get { return hFromPage.Value; }
            set { hFromPage.Value = value; }
        }

        /// <summary>
        /// Domain filter passed to GetSiteReport and carried into drill-down URLs.
        /// </summary>
        private string domainName
        {
            get { return hDomainName.Value; }
            set { hDomainName.Value = value; }
        }

        /// <summary>
        /// Category filter passed to GetSiteReport and carried into drill-down URLs.
        /// </summary>
        private string categoryName
        {
            get { return hCategoryName.Value; }
            set { hCategoryName.Value = value; }
        }

        /// <summary>
        /// Kept un-hashed: ParseQueryString unhashes an incoming name, and it is hashed again only
        /// when written to the title or a URL.
        /// </summary>
        private string userName
        {
            get { return hUserName.Value; }
            set { hUserName.Value = value; }
        }

        /// <summary>
        /// Text copy of the start date; queries read the date pickers directly.
        /// </summary>
        private string dateFrom
        {
            get { return hDateFrom.Value; }
            set { hDateFrom.Value = value; }
        }

        /// <summary>
        /// Text copy of the end date; queries read the date pickers directly.
        /// </summary>
        private string dateTo
        {
            get { return hDateTo.Value; }
            set { hDateTo.Value = value; }
        }

        /// <summary>
        /// One-based page sent to GetSiteReport; Page_Load writes "1" before the first fetch, so
        /// later reads parse a number.
        /// </summary>
        private int pageNumber
        {
            get { return Convert.ToInt32(hPageNumber.Value); }
            set { hPageNumber.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Page size from configuration, sent with pageNumber to GetSiteReport.
        /// </summary>
        private int recordsPerPage
        {
            get { return Convert.ToInt32(hRecordsPerPage.Value); }
            set { hRecordsPerPage.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Page count from the last fetch; Next, Last and Go clamp pageNumber against it on later
        /// postbacks.
        /// </summary>
        private int totalPages
        {
            get { return Convert.ToInt32(hTotalPages.Value); }
            set { hTotalPages.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// When true, SetReportingRangeControls derives the range type from the pickers' dates; the
        /// flag also goes to GetSiteReport and into drill-down URLs.
        /// </summary>
        private bool isSearch
        {
            get { return Convert.ToBoolean(hIsSearch.Value); }
            set { hIsSearch.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Set true on first load and possibly overridden by the query string; its only use is
        /// seeding chkbxNonRef, and queries read the checkbox.
        /// </summary>
        private bool IsNonRef
        {
            get { return Convert.ToBoolean(hIsNonRef.Value); }
            set { hIsNonRef.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Stored as the enum's Int16 value; an empty field reads as SurftimeDesc. Setting
        /// SiteNameAsc writes its number, which is cast back to the enum on the next read.
        /// </summary>
        private SortOn SortField
        {
            get
            {
                if (sortOnField.Value == "") return SortOn.SurftimeDesc;
                else return (SortOn)Convert.ToInt16(sortOnField.Value);
            }
            set { sortOnField.Value = (Convert.ToInt16(value)).ToString(); }
        }

        /// <summary>
        /// HideError and ShowControls run on every request, so an error or hidden grid from the
        /// last response is cleared; handlers that run later can hide them again.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            HideError();
            ShowControls();

            // Initial state is set only on the first plain GET, not on postbacks or callbacks.
            if (!IsPostBack && !IsCallback)
            {
                // Page size comes from the configuration database whose path is derived from the
                // request.
                recordsPerPage = ConfigurationHelper
                    .GetRecordsPerPage(DBHelper.GetConfigurationDBPath(Request));
                isSearch = false;

                // The default is set before ParseQueryString so an IsNonRef parameter can override
                // it; the result is copied back to the checkbox further down.
                IsNonRef = true;
                chkbxNonRef.Checked = true;

                // Must run before SetReportingRangeControls, because it sets isSearch and, for a
                // search, fills the pickers from DateFrom and DateTo.
                ParseQueryString();
                SetReportingRangeControls(isSearch);

                // Relies on both pickers holding a date by now, either assigned from ReportsRange
                // or from the query string.
                dateFrom = dtDateFrom.SelectedDate.Value.ToString();
                dateTo = dtDateTo.SelectedDate.Value.ToString();

                chkbxNonRef.Checked = IsNonRef;

                // The first fetch always starts on page 1 with site name ascending.
                hPageNumber.Value = "1";
                SortField = SortOn.SiteNameAsc;

                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);

                // Mirrors the server-side sort in the grid's SortExpressions; RadGrid_SortCommand
                // reads SortExpressions[0] to decide how the next header click toggles.
                GridSortExpression g = new GridSortExpression();
                g.FieldName = "SiteName";
                g.SetSortOrder("Ascending");
                RadGrid.MasterTableView.SortExpressions.AddSortExpression(g);
                RadGrid.MasterTableView.Rebind();
            }
        }

        /// <summary>
        /// For a search, the range type starts as Custom and each preset whose dates match the
        /// pickers overwrites it. For example, from = today minus 6 and to = today gives Last7Days.
        /// Outside a search, the stored ReportsRange drives the dropdown and pickers instead.
        /// </summary>
        private void SetReportingRangeControls(bool isSearch)
        {
            if (isSearch)
            {
                ReportsRange.RangeType = ReportRangeType.Custom;
                // Equals compares the full DateTime, so a picker holding a time of day does not
                // match a preset.
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today.AddDays(-29)) 
                    && dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                {
                    ReportsRange.RangeType = ReportRangeType.Last30Days;
                }
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today.AddDays(-6)) 
                    && dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                {
                    ReportsRange.RangeType = ReportRangeType.Last7Days;
                }
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today) 
                    && dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                {
                    ReportsRange.RangeType = ReportRangeType.Today;
                }
                // The dropdown index is the enum's numeric value, so the enum order must match the
                // order of dropdown items.
                ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
            }
            else
            {
                ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
                dtDateFrom.SelectedDate = ReportsRange.StartDate;
                dtDateTo.SelectedDate = ReportsRange.EndDate;                
            }

            // The from/to labels and pickers are shown only for a custom range.
            if (ReportsRange.RangeType != ReportRangeType.Custom)
            {
                ChangeDateControlsVisibility(false);
            }
            else
            {
                ChangeDateControlsVisibility(true);
            }
        }

        /// <summary>
        /// Reads filters from Request.Params, which also covers form, cookie and server values.
        /// Everything except the Back button depends on FromPage being present.
        /// </summary>
        private void ParseQueryString()
        {
            // btnBack_Click later reads and checks the same BackUrl value.
            if (!string.IsNullOrEmpty(Request.Params["BackUrl"]))
            {
                btnBack.Visible = true;
            }

            if (Request.Params["FromPage"] != null)
            {
                //The Last Page
                fromPage = Request.Params["FromPage"];
                if (Request.Params["IsSearch"] != null)
                {
                    isSearch = Convert.ToBoolean(Request.Params["IsSearch"].ToString());
                    // Index 3 is set for a search, but SetReportingRangeControls replaces it with
                    // the index of the matched range type.
                    ddlRange.SelectedIndex = 3;
                    ChangeDateControlsVisibility(true);
                }
                if (Request.Params["IsNonRef"] != null)
                {
                    IsNonRef = Convert.ToBoolean(Request.Params["IsNonRef"].ToString());
                }
                if (Request.Params["Category"] != null)
                {
                    categoryName = Request.Params["Category"].ToString();
                }
                if (Request.Params["User"] != null)
                {
                    this.userName = Request.Params["User"].ToString();
                    // With anonymization on, incoming names are hashed and are unhashed here so
                    // the report query uses the real name.
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        this.userName = AnonymizationHelper.UnHashUser(this.userName);
                    }
                }
                if (Request.Params["Domain"] != null)
                {
                    domainName = Request.Params["Domain"].ToString();
                }
                if (Request.Params["DateFrom"] != null)
                {
                    dateFrom = Request.Params["DateFrom"].ToString();
                    // Convert.ToDateTime uses the current culture and throws on text it cannot
                    // parse.
                    dtDateFrom.SelectedDate = Convert.ToDateTime(dateFrom);
                }
                if (Request.Params["DateTo"] != null)
                {
                    dateTo = Request.Params["DateTo"].ToString();
                    dtDateTo.SelectedDate = Convert.ToDateTime(dateTo);
                }

                // For FromPage "Users:Domains" the title becomes "User: u -> Domains: d"; finalAdd
                // is true only for the last segment, so no arrow trails it.
                string[] pages = fromPage.Split(':');
                bool finalAdd = true;
                for (int i = 0; i < pages.Length; i++)
                {
                    finalAdd = (i + 1) == pages.Length;
                    PreparePageTitle(pages[i], finalAdd);
                }

                PrepareContextMenu();
            }
        }

        /// <summary>
        /// Builds the query string for the next report. The separator is URL-encoded and "Sites"
        /// appended, so fromPage "Users" yields "?FromPage=Users%3ASites&amp;Site=…", and an empty
        /// fromPage yields "?FromPage=Sites&amp;Site=…".
        /// </summary>
        private string BuildQueryString(string siteName)
        {
            string strUrl = string.Format("?FromPage={0}", HttpUtility.UrlEncode(fromPage));
            if (!fromPage.Equals(""))
                strUrl += HttpUtility.UrlEncode(":");
            strUrl += "Sites";
            strUrl += string.Format("&Site={0}", HttpUtility.UrlEncode(siteName)); 
            if (!categoryName.Equals(""))
                strUrl += string.Format("&Category={0}", HttpUtility.UrlEncode(categoryName));
            if (!domainName.Equals(""))
                strUrl += string.Format("&Domain={0}", HttpUtility.UrlEncode(domainName));
            if (!userName.Equals(""))
            {
                string userNameStr = userName;
                if (AnonymizationHelper.AnonymizationEnabled(Context))
                {
                    // Hashing here matches the unhash in ParseQueryString on the receiving page.
                    userNameStr = AnonymizationHelper.HashUser(userName);
                }
                strUrl += string.Format("&User={0}", HttpUtility.UrlEncode(userNameStr));
            }
            if (isSearch)
                strUrl += "&IsSearch=true";
            // Taken from the checkbox's current state rather than the hidden field.
            strUrl += "&IsNonRef=" + chkbxNonRef.Checked.ToString();
            // Short dates use the current culture, matching the Convert.ToDateTime read in
            // ParseQueryString.
            strUrl += string.Format("&DateFrom={0}",HttpUtility.UrlEncode(dtDateFrom.SelectedDate.Value.ToShortDateString()));
            strUrl += string.Format("&DateTo={0}", HttpUtility.UrlEncode(dtDateTo.SelectedDate.Value.ToShortDateString()));
            // This page's own path and query, so Back on the next page returns here with the same
            // filters.
            string urlBack = Request.Url.PathAndQuery;
            strUrl += string.Format("&BackUrl={0}", HttpUtility.UrlEncode(urlBack));
            return strUrl;
        }

        /// <summary>
        /// When the report is already narrowed to one user, the row click, context menu and hover
        /// client events are cleared and the menu disabled, so the View Users drill-down cannot
        /// open.
        /// </summary>
        private void PrepareContextMenu()
        {
            if (!userName.Equals(""))
            {
                RadGrid.ClientSettings.ClientEvents.OnRowClick = "";
                RadGrid.ClientSettings.ClientEvents.OnRowContextMenu = "";
                RadGrid.ClientSettings.ClientEvents.OnRowMouseOver = "";
                RadMenu1.Enabled = false;
            }
           
        }

        /// <summary>
        /// Appends one HTML-encoded breadcrumb segment to lblFilterTitle; names other than the
        /// three cases add nothing.
        /// </summary>
        private void PreparePageTitle(string pageFrom, bool finalAdd)
        {
            string arrow = " -> ";
            if (finalAdd)
                arrow = "";

            switch (pageFrom)
            {
                case "Users":
                    string userNameStr = userName;
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        userNameStr = AnonymizationHelper.HashUser(userName);
                    }
                    lblFilterTitle.Text += string.Format("User: {0}{1}", HttpUtility.HtmlEncode(userNameStr), arrow);
                    break;

                case "Domains":
                    lblFilterTitle.Text += string.Format("Domains: {0}{1}", HttpUtility.HtmlEncode(domainName), arrow);
                    break;

                case "Categories":
                    lblFilterTitle.Text += string.Format("Category: {0}{1}", HttpUtility.HtmlEncode(categoryName), arrow);
                    break;
            }
        }

        /// <summary>
        /// Also called with null arguments from ddlRange_SelectedIndexChanged. A valid range is
        /// saved in ReportsRange and reloaded from page 1; otherwise only the error shows and
        /// paging is hidden.
        /// </summary>
        protected void btnApplyDate_Click(object sender, EventArgs e)
        {
            if (dtDateFrom.SelectedDate.Value <= dtDateTo.SelectedDate.Value)
            {
                ReportsRange.StartDate = dtDateFrom.SelectedDate.Value;
                ReportsRange.EndDate = dtDateTo.SelectedDate.Value;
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
        /// Registers a new IPC client channel on each call and unregisters it in finally, whether
        /// the remote call succeeds or throws.
        /// </summary>
        private void PopulateGrid(SortOn sortField, DateTime dtFrom, DateTime dtTo)
        {
            var channel = new IpcClientChannel();
            ChannelHelper.RegisterChannel(channel);
            try
            {
                // Activator.GetObject returns a remoting proxy; the service is contacted only when
                // GetSiteReport runs.
                var dbCore =
                    (IDBCore)
                    Activator.GetObject(
                        typeof (IDBCore), "ipc://WMonDataService/DBCore");

                // The name is lower-cased for the query, and the non-ref flag comes from the
                // checkbox.
                ISiteReport iSite = dbCore.GetSiteReport(
                    userName.ToLower(),
                    domainName,
                    categoryName,
                    sortField,
                    dtFrom,
                    dtTo,
                    chkbxNonRef.Checked,
                    pageNumber,
                    recordsPerPage,
                    isSearch);

                RadGrid.DataSource = iSite.SiteList;
                RadGrid.DataBind();

                // The paging panel appears only with two or more pages; one or zero pages hides
                // it.
                totalPages = iSite.TotalPages;
                if (totalPages < 2)
                    pnlPaging.Visible = false;
                else
                {
                    pnlPaging.Visible = true;
                    lblCurrentPage.Text = pageNumber.ToString();
                    lblTotalPages.Text = totalPages.ToString();
                }

                // An empty page shows a "no data" message and hides the grid, export and paging.
                if (iSite.SiteList.Count < 1)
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
                ChannelHelper.UnregisterChannel(channel);
            }
        }

        /// <summary>
        /// Sorting is done by the service, not the grid: the event is cancelled, one sort
        /// expression is kept for the header, SortField is chosen and the page reloaded.
        /// </summary>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                e.Canceled = true;
                bool ascendingSort = true;
                // A click on a different or unsorted column starts at Descending; a repeat click
                // on the same column follows e.NewSortOrder.
                if ((RadGrid.MasterTableView.SortExpressions.Count == 0) ||
                     (RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression))
                {
                    //if it is not sorted initialize toggle SortOrder descending
                    var gridSortExpression = new GridSortExpression();
                    gridSortExpression.FieldName = e.SortExpression;
                    gridSortExpression.SortOrder = GridSortOrder.Descending;
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(gridSortExpression);
                    ascendingSort = true;
                }
                else
                {
                    // Only enable sorting on one column at a time 
                    var gridSortExpression = new GridSortExpression();
                    gridSortExpression.FieldName = e.SortExpression;
                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        ascendingSort = false;
                        gridSortExpression.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        ascendingSort = true;
                        gridSortExpression.SortOrder = GridSortOrder.Descending;
                    }
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(gridSortExpression);
                }

                // In every case, ascendingSort true selects the Desc member and false the Asc
                // member, matching the SortOrder set above. An unknown argument leaves SortField
                // unchanged but still reloads.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "sitename":
                        if (!ascendingSort)
                            SortField = SortOn.SiteNameAsc;
                        else
                            SortField = SortOn.SiteNameDesc;
                        break;

                    case "surftime":
                        if (ascendingSort)
                            SortField = SortOn.SurftimeDesc;
                        else
                            SortField = SortOn.SurftimeAsc;
                        break;

                    case "upload":
                        if (ascendingSort)
                            SortField = SortOn.UploadDesc;
                        else
                            SortField = SortOn.UploadAsc;
                        break;

                    case "download":
                        if (ascendingSort)
                            SortField = SortOn.DownloadDesc;
                        else
                            SortField = SortOn.DownloadAsc;
                        break;

                    case "hits":
                        if (ascendingSort)
                            SortField = SortOn.HitsDesc;
                        else
                            SortField = SortOn.HitsAsc;
                        break;

                    case "numberofsites":
                        if (ascendingSort)
                            SortField = SortOn.NumberOfSitesDesc;
                        else
                            SortField = SortOn.NumberOfSitesAsc;
                        break;

                    case "numberofusers":
                        if (ascendingSort)
                            SortField = SortOn.NumberOfUsersDesc;
                        else
                            SortField = SortOn.NumberOfUsersAsc;
                        break;

                    default:
                        break;
                }
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Reloads with the current filters, page and sort.
        /// </summary>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Converter for List.ConvertAll; Site is returned as its ICsvObj interface.
        /// </summary>
        private ICsvObj SiteToICsvObj(Site site)
        {
            return site;
        }

        /// <summary>
        /// Fetches the report with -1 for page number and page size instead of the current paging
        /// values, then writes the rows to a CSV named after the short start and end dates. It uses
        /// the same channel setup and error handling as PopulateGrid.
        /// </summary>
        protected void btnExportCSV_Click(object sender, EventArgs e)
        {
            var channel = new IpcClientChannel();
            ChannelHelper.RegisterChannel(channel);
            try
            {
                var dbCore =
                    (IDBCore)
                    Activator.GetObject(
                        typeof (IDBCore), "ipc://WMonDataService/DBCore");

                ISiteReport iSiteReport = 
					dbCore.GetSiteReport(
                        userName.ToLower(), 
                        domainName, 
                        categoryName, 
                        SortField, 
                        dtDateFrom.SelectedDate.Value, 
                        dtDateTo.SelectedDate.Value, 
                        chkbxNonRef.Checked, 
                        -1, -1,
                        isSearch);

                if (iSiteReport.SiteList.Count > 0)
                {
                    var csvExporter = new CSVExporter();

                    List<ICsvObj> siteList = iSiteReport.SiteList.ConvertAll<ICsvObj>(SiteToICsvObj);

                    csvExporter.ExportGridToCSV
                        (string.Format("SiteReport-{0}TO{1}.csv", 
                            dtDateFrom.SelectedDate.Value.ToShortDateString(), 
                            dtDateTo.SelectedDate.Value.ToShortDateString()), 
                        (ICsv)iSiteReport, 
                        siteList);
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
                ChannelHelper.UnregisterChannel(channel);
            }
        }

        protected void chkShowCharts_CheckedChanged(object sender, EventArgs e)
        { }

        /// <summary>
        /// The typed page is used only if it parses and lies in 1..totalPages; with 5 pages, "7"
        /// keeps the current page, and the grid reloads either way.
        /// </summary>
        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            int currentPage = 0;
            if (int.TryParse(txtCurrentPage.Text, out currentPage) && currentPage <= totalPages && currentPage >= 1)
            {
                pageNumber = currentPage;
            }
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            pageNumber = 1;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Does not go below page 1 but still reloads.
        /// </summary>
        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber > 1)
            {
                pageNumber--;
            }
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Does not go past totalPages but still reloads.
        /// </summary>
        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber < totalPages)
            {
                pageNumber++;
            }
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Jumps to the page count stored by the last fetch.
        /// </summary>
        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            pageNumber = totalPages;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);	
        }

        /// <summary>
        /// The clicked row index comes from a posted form field; a missing value converts to 0.
        /// Cell 2 of that row is read as the site name, and navigation runs as script added to the
        /// AJAX response.
        /// </summary>
        protected void RadMenu1_ItemClick(object sender, RadMenuEventArgs e)
        {
            int rowIndex = Convert.ToInt32(Request.Form["radGridClickedRowIndex"]);
            switch (e.Item.Text)
            {
                case "View Users":
                    RadAjaxManager.ResponseScripts.Add
                        (string.Format("window.location = \"UserReport.aspx{0}\";", 
                            BuildQueryString(((TableRow)RadGrid.Items[rowIndex]).Cells[2].Text)));
                    break;
            }
        }

        /// <summary>
        /// The message is trimmed before display.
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
        /// The export button is disabled through client script by its element id, so the id in
        /// markup must stay btnExportCSV.
        /// </summary>
        private void HideControls()
        {
            RadGrid.Visible = false;
            RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=true");
            pnlPaging.Visible = false;
        }

        private void ShowControls()
        {
            RadGrid.Visible = true;
            RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=false");
            pnlPaging.Visible = true;
            chkbxNonRef.Enabled = true;
        }

        /// <summary>
        /// The non-ref flag changes the result set, so paging restarts at page 1.
        /// </summary>
        protected void chkbxNonRef_CheckedChanged(object sender, EventArgs e)
        {
            pageNumber = 1;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Redirects only when IsLocalUrl accepts BackUrl; otherwise the click does nothing.
        /// </summary>
        protected void btnBack_Click(object sender, EventArgs e)
        {
            string backUrl = Request["BackUrl"];
            if (IsLocalUrl(backUrl))
            {
                Response.Redirect(backUrl);
            }
        }

        /// <summary>
        /// Accepts only paths starting with a single '/', rejecting "//" and "/\" prefixes, so
        /// absolute and protocol-relative addresses are not followed.
        /// </summary>
        private static bool IsLocalUrl(string url)
        {
            return !string.IsNullOrEmpty(url)
                && url.StartsWith("/")
                && !url.StartsWith("//")
                && !url.StartsWith("/\\");
        }

        protected void ddlRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The dropdown value is parsed as the enum's number; a value that is not an integer
            // throws.
            ReportRangeType reportRangeType = (ReportRangeType)int.Parse(ddlRange.SelectedValue);
            switch (reportRangeType)
            {
                case ReportRangeType.Today:
                    ReportsRange.RangeType = ReportRangeType.Today;
                    // Presets take their dates from DateTime.Now, so the pickers keep the current
                    // time of day.
                    dtDateFrom.SelectedDate = DateTime.Now;
                    dtDateTo.SelectedDate = DateTime.Now;                    
                    break;
                case ReportRangeType.Last7Days:
                    ReportsRange.RangeType = ReportRangeType.Last7Days;
                    dtDateFrom.SelectedDate = DateTime.Now.AddDays(-6);
                    dtDateTo.SelectedDate = DateTime.Now;
                    break;
                case ReportRangeType.Last30Days:
                    ReportsRange.RangeType = ReportRangeType.Last30Days;
                    dtDateFrom.SelectedDate = DateTime.Now.AddDays(-29);
                    dtDateTo.SelectedDate = DateTime.Now;
                    break;
                // Custom keeps whatever dates the pickers already hold.
                case ReportRangeType.Custom:
                    ReportsRange.RangeType = ReportRangeType.Custom;
                    break;
            }

            if (ReportsRange.RangeType != ReportRangeType.Custom)
            {
                ChangeDateControlsVisibility(false);
            }
            else
            {
                ChangeDateControlsVisibility(true);
            }

            // The new range is applied at once through the same check and reload as the Apply
            // button.
            btnApplyDate_Click(null, null);
        }

        /// <summary>
        /// The two labels and two pickers always switch visibility together.
        /// </summary>
        private void ChangeDateControlsVisibility(bool visible)
        {
            pnlTogglelblFromVisibility.Visible = pnlToggledtDateFromVisibility.Visible = pnlTogglelblToVisibility.Visible = pnlToggledtDateToVisibility.Visible = visible;
        }
    }
}
