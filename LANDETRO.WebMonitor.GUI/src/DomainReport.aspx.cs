/*
 * Shows a paged, sortable grid of per-domain traffic figures, filtered by an optional user, site
 * and category and by a date range. From the grid the user can open a related site, user or
 * category report, or export the rows to CSV. On first load, Page_Load reads the query string,
 * sets up the range controls and calls PopulateGrid. Later postbacks from the paging, sorting,
 * date, checkbox and refresh controls change the page or sort state and call PopulateGrid again.
 * Filter, paging and sort state lives in hidden inputs wrapped by private properties, so it
 * travels with each postback. PopulateGrid and the CSV export each open an IPC client channel, get
 * a remote IDBCore proxy and unregister the channel afterwards.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Web.UI;

using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.GUI.Helpers;
using System.Runtime.Remoting.Channels.Ipc;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// A WebForm that handles visualization control of domains for a given user and site, if any
    /// </summary>
    public class DomainReport : ReportPage
    {
        protected HtmlHead Head1;
        protected HtmlForm form1;
        protected RadScriptManager RadScriptManager1;
        protected RadCodeBlock RadCodeBlock1;
        protected System.Web.UI.WebControls.Image imgTitle;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected System.Web.UI.WebControls.Label lblFilterTitle;
        protected RadAjaxLoadingPanel RadAjaxLoadingPanel1;
        protected System.Web.UI.WebControls.ImageButton btnRefresh;
        protected System.Web.UI.WebControls.Panel pnlError;
        protected System.Web.UI.WebControls.Label lblError;
        protected System.Web.UI.WebControls.Button btnBack;
        protected System.Web.UI.WebControls.Button btnExportCSV;
        protected System.Web.UI.WebControls.CheckBox chkbxNonRef;
        protected System.Web.UI.WebControls.Label lblViewDataFor;
        protected System.Web.UI.WebControls.DropDownList ddlRange;
        protected System.Web.UI.WebControls.Panel pnlTogglelblFromVisibility;
        protected System.Web.UI.WebControls.Label lblFrom;
        protected System.Web.UI.WebControls.Panel pnlToggledtDateFromVisibility;
        protected RadDatePicker dtDateFrom;
        protected System.Web.UI.WebControls.Panel pnlTogglelblToVisibility;
        protected System.Web.UI.WebControls.Label lblTo;
        protected System.Web.UI.WebControls.Panel pnlToggledtDateToVisibility;
        protected RadDatePicker dtDateTo;
        protected System.Web.UI.WebControls.Button btnApplyDate;
        /// <summary>
        /// Grid bound by PopulateGrid to the current page of domains. Its client row events and the
        /// RadMenu1 context menu are the drill-down entry points.
        /// </summary>
        protected RadGrid RadGrid;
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
        /// Hidden inputs that carry filter, paging and sort state between postbacks. They are read
        /// and written only through the private properties below, which convert their text to and
        /// from int, bool or SortOn.
        /// </summary>
        protected HtmlInputHidden hIsNonRef;
        protected HtmlInputHidden hTotalPages;
        protected HtmlInputHidden hIsSearch;
        protected HtmlInputHidden hRecordsPerPage;
        protected HtmlInputHidden hPageNumber;
        protected HtmlInputHidden hSiteName;
        protected HtmlInputHidden hCategoryName;
        protected HtmlInputHidden hUserName;
        protected HtmlInputHidden hDateFrom;
        protected HtmlInputHidden hDateTo;
        protected HtmlInputHidden hFromPage;
        /// <summary>
        /// Holds the numeric value of the current SortOn choice as text. An empty value means no
        /// sort has been stored yet.
        /// </summary>
        protected HtmlInputHidden sortOnField;
        /// <summary>
        /// Context menu offering View Sites, View Users and View Categories for a grid row.
        /// PrepareContextMenu removes or disables entries depending on which filters are set.
        /// </summary>
        protected RadContextMenu RadMenu1;
        protected RadAjaxManager RadAjaxManager;

        /// <summary>
        /// The colon-separated chain of pages passed through to reach this report. BuildQueryString
        /// appends "Domains" to it, and ParseQueryString splits it to build the title.
        /// </summary>
        private string fromPage
        {
            get { return this.hFromPage.Value; }
            set { this.hFromPage.Value = value; }
        }
        private string categoryName
        {
            get { return this.hCategoryName.Value; }
            set { this.hCategoryName.Value = value; }
        }
        private string siteName
        {
            get { return this.hSiteName.Value; }
            set { this.hSiteName.Value = value; }
        }
        private string userName
        {
            get { return this.hUserName.Value; }
            set { this.hUserName.Value = value; }
        }
        private string dateFrom
        {
            get { return this.hDateFrom.Value; }
            set { this.hDateFrom.Value = value; }
        }
        private string dateTo
        {
            get { return this.hDateTo.Value; }
            set { this.hDateTo.Value = value; }
        }
        /// <summary>
        /// Parsed from the hidden field on every read. Page_Load writes it as "1" on first load,
        /// before any postback handler reads it.
        /// </summary>
        private int pageNumber
        {
            get { return Convert.ToInt32(this.hPageNumber.Value); }
            set { this.hPageNumber.Value = Convert.ToString(value); }
        }
        /// <summary>
        /// Page size taken from configuration on first load and sent to the data service with each
        /// request.
        /// </summary>
        private int recordsPerPage
        {
            get { return Convert.ToInt32(this.hRecordsPerPage.Value); }
            set { this.hRecordsPerPage.Value = Convert.ToString(value); }
        }
        /// <summary>
        /// Set from the service result in PopulateGrid. The Next, Last and Go handlers use it as
        /// the upper bound for pageNumber.
        /// </summary>
        private int totalPages
        {
            get { return Convert.ToInt32(this.hTotalPages.Value); }
            set { this.hTotalPages.Value = Convert.ToString(value); }
        }
        /// <summary>
        /// True when the query string says the page was opened from a search. It selects how
        /// SetReportingRangeControls treats the date pickers and is also passed to the data
        /// service.
        /// </summary>
        private bool isSearch
        {
            get { return Convert.ToBoolean(this.hIsSearch.Value); }
            set { this.hIsSearch.Value = Convert.ToString(value); }
        }
        private bool IsNonRef
        {
            get { return Convert.ToBoolean(this.hIsNonRef.Value); }
            set { this.hIsNonRef.Value = Convert.ToString(value); }
        }
        /// <summary>
        /// Stored as the enum's numeric value converted through Int16. For example, SortOn.HitsAsc
        /// is written as its number in text and cast back on read.
        /// </summary>
        private SortOn SortField
        {
            // Default sort is first the Website DESC
            get
            {
                if (this.sortOnField.Value == "")
                    return SortOn.DomainDesc;
                else
                    return ((SortOn)Convert.ToInt16(this.sortOnField.Value));
            }
            set
            {
                this.sortOnField.Value = Convert.ToInt16(value).ToString();
            }
        }

        /// <summary>
        /// Handles the loading of the page
        /// </summary>
        /// <param name="sender">The object that called this event</param>
        /// <param name="e">Arguments</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Reset error and control visibility on every request. Handlers that run later in the
            // same request can hide them again, and the script each adds runs after the one queued
            // here.
            HideError();
            ShowControls();

            // Fill data only when the page loads the first time
            if (!IsPostBack && !IsCallback)
            {
                // First-load defaults. ParseQueryString may overwrite isSearch and IsNonRef from
                // the query, so these assignments must come before it.
                this.recordsPerPage = ConfigurationHelper.GetRecordsPerPage(DBHelper.GetConfigurationDBPath(Request));
                this.isSearch       = false;
                this.IsNonRef       = true;

                // Parse the given query string
                ParseQueryString();

                // Set the reporting range controls
                this.SetReportingRangeControls(this.isSearch);

                // We need to fetch the date selected
                dateFrom = dtDateFrom.SelectedDate.Value.ToString();
                dateTo   = dtDateTo.SelectedDate.Value.ToString();

                // Check the selected status of the Show Non-refferated domains checkbox
                chkbxNonRef.Checked = IsNonRef;

                // Start on page 1 with the default DomainDesc sort before the first fetch, so
                // PopulateGrid sends page 1 to the service.
                this.hPageNumber.Value = "1";
                this.SortField = SortOn.DomainDesc;
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);

                //Sets the default Sorting Expression of the Grid
                GridSortExpression newSortExpression = new GridSortExpression();
                newSortExpression.FieldName = "DomainName";
                newSortExpression.SetSortOrder("Ascending");
                RadGrid.MasterTableView.SortExpressions.AddSortExpression(newSortExpression);
                RadGrid.MasterTableView.Rebind();
            }
        }
        /// <summary>
        /// Sets the ReportingRange type controls, used to determine a request for a Domain report comes from
        /// an embeded page, a search, Users or Sites pages.
        /// </summary>
        /// <param name="isSearch">True if it is a search, false otherwise</param>
        private void SetReportingRangeControls(bool isSearch)
        {
            // Check if it is a search
            if (isSearch)
            {
                // Default to custom
                ReportsRange.RangeType = ReportRangeType.Custom;

                // Compare the search dates to "default" dates
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today.AddDays(-(29)))
                    && (dtDateTo.SelectedDate.Value.Equals(DateTime.Today)))
                {
                    ReportsRange.RangeType = ReportRangeType.Last30Days;
                }
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today.AddDays(-(6)))
                    && (dtDateTo.SelectedDate.Value.Equals(DateTime.Today)))
                {
                    ReportsRange.RangeType = ReportRangeType.Last7Days;
                }
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today))
                {
                    if (dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                        ReportsRange.RangeType = ReportRangeType.Today;
                }
                // Relies on the dropdown list order matching the numeric values of
                // ReportRangeType.
                ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
            }
            else
            {
                // Reset to default range, coming from a non search related page
                ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
                dtDateFrom.SelectedDate = ReportsRange.StartDate;
                dtDateTo.SelectedDate = ReportsRange.EndDate;
            }
            // Set the controls visibility for date custom ranges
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
        /// Parses the query string and fills various data accordingly
        /// </summary>
        private void ParseQueryString()
        {
            // Check if the back button is visible
            if (!string.IsNullOrEmpty(Request.Params["BackUrl"]))
            {
                btnBack.Visible = true;
            }

            // Check if there is a query string
            if (Request.Params["FromPage"] != null)
            {
                this.fromPage = Request.Params["FromPage"];

                // Check if it is search
                if (Request.Params["IsSearch"] != null)
                {
                    // Convert.ToBoolean accepts "true" or "false" in any letter case and throws on
                    // other text, which would end the page load with an exception.
                    this.isSearch = Convert.ToBoolean(Request.Params["IsSearch"].ToString());

                    // Set the reporting range control based on the query string
                    ddlRange.SelectedIndex = 3;

                    ChangeDateControlsVisibility(true);
                }

                // Check references
                if (Request.Params["IsNonRef"] != null)
                {
                    this.IsNonRef = Convert.ToBoolean(Request.Params["IsNonRef"].ToString());
                }

                // Check if there is a category
                if (Request.Params["Category"] != null)
                {
                    this.categoryName = Request.Params["Category"].ToString();
                }

                // Check if there is a user
                if (Request.Params["User"] != null)
                {
                    this.userName = Request.Params["User"].ToString();
                    // When anonymization is on, the query carries the hashed user name. It is
                    // turned back into the real name here, because the data service and the hidden
                    // field use the real name. BuildQueryString and PreparePageTitle hash it again
                    // for output.
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        this.userName = AnonymizationHelper.UnHashUser(this.userName);
                    }
                }

                // Check if there is a site
                if (Request.Params["Site"] != null)
                {
                    this.siteName = Request.Params["Site"].ToString();
                }

                // Check if there is a Start Date
                if (Request.Params["DateFrom"] != null)
                {
                    this.dateFrom = Request.Params["DateFrom"].ToString();
                    // Convert.ToDateTime parses with the server's current culture, matching the
                    // ToShortDateString format that BuildQueryString writes.
                    dtDateFrom.SelectedDate = Convert.ToDateTime(this.dateFrom);
                }

                // Check if there is an End Date
                if (Request.Params["DateTo"] != null)
                {
                    this.dateTo = Request.Params["DateTo"].ToString();
                    dtDateTo.SelectedDate = Convert.ToDateTime(this.dateTo);
                }

                // Check here all pages traversed, and update the titles accordingly
                string[] pages =  this.fromPage.Split(':');
                bool finalPage = true;
                for (int i = 0; i < pages.Length; i++)
                {
                    finalPage = (i + 1) == pages.Length;
                    this.PreparePageTitle(pages[i], finalPage);
                }

                // Will be used to disable/ modify menu items
                this.PrepareContextMenu();                
            }
        }
        /// <summary>
        /// Builds the query string to be forwarded to a drill down level, instead of using GETs and POSTs. A JS is sent
        /// to be executed client side to accomplish a Post request to a Web page.
        /// </summary>
        /// <param name="p_sDomainName">The domain name of the clicked URL</param>
        /// <returns>Returns a string used for querystring</returns>
        private string BuildQueryString(  
                                         string p_sDomainName
                                        )
        {
            // Example trace: with fromPage "Users", domain "example.com" and user "u1", the result
            // is
            // "?FromPage=Users%3aDomains&Domain=example.com&User=u1&IsNonRef=True&DateFrom=…&DateTo=…&BackUrl=…".
            // With an empty fromPage, no ":" separator is added, giving "FromPage=Domains".
            string query = string.Format("?FromPage={0}",
                HttpUtility.UrlEncode(this.fromPage));

            if (!this.fromPage.Equals(""))
            {
                query += HttpUtility.UrlEncode(":");
            }

            query += "Domains";
            
            query += string.Format("&Domain={0}",
                HttpUtility.UrlEncode(p_sDomainName));

            if (!this.categoryName.Equals(""))
                query += string.Format("&Category={0}",
                    HttpUtility.UrlEncode(this.categoryName));

            if (!this.siteName.Equals(""))
                query += string.Format("&Site={0}",
                    HttpUtility.UrlEncode(this.siteName));

            if (!this.userName.Equals(""))
            {
                string _user = this.userName;
                if (AnonymizationHelper.AnonymizationEnabled(Context))
                {
                    _user = AnonymizationHelper.HashUser(this.userName);
                }
                query += string.Format("&User={0}",
                    HttpUtility.UrlEncode(_user));
            }

            if (this.isSearch)
            {
                query += "&IsSearch=true";
            }

            // bool.ToString gives "True" or "False", which ParseQueryString on the target page
            // reads back with Convert.ToBoolean.
            query += "&IsNonRef=" + chkbxNonRef.Checked;

            // The dates come from the pickers, not the hidden dateFrom and dateTo fields, so the
            // target page receives the range currently shown.
            query += string.Format("&DateFrom={0}",
                HttpUtility.UrlEncode(dtDateFrom.SelectedDate.Value.ToShortDateString()));

            query += string.Format("&DateTo={0}",
                HttpUtility.UrlEncode(dtDateTo.SelectedDate.Value.ToShortDateString()));

            // The current path and query become BackUrl, so the target page can return here with
            // the same parameters. The target's btnBack_Click accepts it because it starts with a
            // single "/".
            string backUrl = Request.Url.PathAndQuery;
            query += string.Format("&BackUrl={0}", (HttpUtility.UrlEncode(backUrl)));

            return query;
        }
        /// <summary>
        /// Disables the grid and menus based on intra-connective data
        /// </summary>
        private void PrepareContextMenu()
        {
            // With both a user and a site filter set, drill-down is switched off completely. The
            // grid's client row handlers are cleared and the menu is disabled.
            if (!this.userName.Equals("")
                && !this.siteName.Equals(""))
            {
                RadGrid.ClientSettings.ClientEvents.OnRowMouseOver = "";
                RadGrid.ClientSettings.ClientEvents.OnRowClick = "";
                RadGrid.ClientSettings.ClientEvents.OnRowContextMenu = "";
                RadMenu1.Enabled = false;
            }
            else
            {
                // With only one filter set, the menu entry that would go to the report already
                // filtered by it is removed. FindItemByText relies on the exact item text.
                if (!this.userName.Equals(""))
                {
                    RadMenu1.Items.Remove(RadMenu1.Items.FindItemByText("View Users"));
                }

                if (!this.siteName.Equals(""))
                {
                    RadMenu1.Items.Remove(RadMenu1.Items.FindItemByText("View Sites"));
                }
            }

        }

        /// <summary>
        /// Prepares the page title based on the given page
        /// </summary>
        /// <param name="pageFrom">A string. Fetches either "Users", "Sites" or "Categories"</param>
        /// <param name="finalAdd">If true, don't add --> at the end of the title</param>
        private void PreparePageTitle(string pageFrom, bool finalAdd)
        {
            string separator = " -> ";
            // The last segment of the FromPage chain gets no trailing arrow.
            if (finalAdd)
            {
                separator = "";
            }

            switch (pageFrom)
            {
                case "Users":
                    string _user = this.userName;
                    // The title shows the hashed name when anonymization is on, even though
                    // userName now holds the real name. HtmlEncode keeps query-supplied names from
                    // being read as markup in the label.
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        _user = AnonymizationHelper.HashUser(this.userName);
                    }
                    this.lblFilterTitle.Text += string.Format("User: {0}{1}", HttpUtility.HtmlEncode(_user), separator);
                    break;
                case "Sites":
                    this.lblFilterTitle.Text += string.Format("Domains: {0}{1}", HttpUtility.HtmlEncode(this.siteName), separator);
                    break;
                case "Categories":
                    this.lblFilterTitle.Text += string.Format("Category: {0}{1}", HttpUtility.HtmlEncode(this.categoryName), separator);
                    break;
            }
        }

        /// <summary>
        /// A click event to handle the fetching on new date from the user
        /// </summary>
        /// <param name="sender">Object that invoked this function</param>
        /// <param name="e">Arguments</param>
        protected void btnApplyDate_Click(object sender, EventArgs e)
        {
            // Date From cannot be after Date To, or
            // Date To cannot be before the Date From
            if (dtDateFrom.SelectedDate.Value <= dtDateTo.SelectedDate.Value)
            {
                this.ReportsRange.StartDate = dtDateFrom.SelectedDate.Value;
                this.ReportsRange.EndDate = dtDateTo.SelectedDate.Value;
                this.pageNumber = 1;
                PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value,
                    dtDateTo.SelectedDate.Value);
            }
            else
            {
                ShowError("'From' date cannot be after the 'To' date.");
                // Hide paging with the error so page links for the old result are not offered.
                this.pnlPaging.Visible = false;
            }
        }

        /// <summary>
        /// Handles the fetching and display of the domains based on the provided parameters
        /// </summary>
        /// <param name="sortField">A SortOn enum</param>
        /// <param name="dtFrom">A date FROM</param>
        /// <param name="dtTo">A date TO</param>
        private void PopulateGrid(  
                                    SortOn sortField, 
                                    DateTime dtFrom, 
                                    DateTime dtTo
                                 )
        {
            // A new client channel is registered for each fetch, and the finally block unregisters
            // it whether the call succeeds or throws.
            IpcClientChannel chan = new IpcClientChannel();
            ChannelHelper.RegisterChannel(chan);

            try
            {
                // Activator.GetObject returns a proxy for the object published at the given IPC
                // URI. The remote call happens at GetDomainReport, so a stopped service shows up
                // there and is caught below.
                IDBCore core = (IDBCore)Activator.GetObject(
                        typeof(IDBCore), "ipc://WMonDataService/DBCore");

                // The user name is lowercased before the call. Page number and page size select a
                // single page, and the checkbox state decides whether non-referred domains are
                // included.
                IDomainReport result = 
                    core.GetDomainReport(this.userName.ToLower(), this.siteName, this.categoryName,
                        sortField, dtFrom, dtTo, chkbxNonRef.Checked, this.pageNumber, this.recordsPerPage, isSearch);

                this.RadGrid.DataSource = result.DomainList;
                this.RadGrid.DataBind();

                this.totalPages = result.TotalPages;

                // A result of zero or one page hides the paging panel. Otherwise the labels show,
                // for example, "3" of "7".
                if (this.totalPages < 2)
                    this.pnlPaging.Visible = false;
                else
                {
                    this.pnlPaging.Visible = true;
                    this.lblCurrentPage.Text = pageNumber.ToString();
                    this.lblTotalPages.Text = totalPages.ToString();
                }
                
                // An empty list shows a "no data" message for the picker range and hides the grid,
                // paging and export button.
                if (result.DomainList.Count < 1)
                {
                    ShowError(string.Format("No data found from {0} to {1}.",
                        dtDateFrom.SelectedDate.Value.ToShortDateString(),
                        dtDateTo.SelectedDate.Value.ToShortDateString()));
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
                ChannelHelper.UnregisterChannel(chan);
            }
        }

        /// <summary>
        /// Sorting event of the grid
        /// </summary>
        /// <param name="source">Object that invoked this function</param>
        /// <param name="e">Arguments</param>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                // Cancel the grid's own sorting. The service returns rows already ordered by
                // SortField, so the page is rebound through PopulateGrid instead.
                e.Canceled = true;
                bool asc = true;
                // Clicking the column already first in the sort list flips its grid sort order,
                // based on the order the grid proposes. A proposed Ascending sets asc false, and
                // any other proposal sets asc true.
                if (!(RadGrid.MasterTableView.SortExpressions.Count == 0)
                    && (RadGrid.MasterTableView.SortExpressions[0].FieldName == e.SortExpression))
                {
                    GridSortExpression newSortExpression = new GridSortExpression();
                    newSortExpression.FieldName = e.SortExpression;

                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        asc = false;
                        newSortExpression.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        asc = true;
                        newSortExpression.SortOrder = GridSortOrder.Descending;
                    }

                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(newSortExpression);

                }
                else
                {
                    GridSortExpression newSortExpression = new GridSortExpression();
                    newSortExpression.FieldName = e.SortExpression;
                    newSortExpression.SortOrder = Telerik.Web.UI.GridSortOrder.Descending;

                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(newSortExpression);
                    asc = true;
                }

                // Fetch the command argument
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "domainname":
                        if (!asc)
                        {
                            this.SortField = SortOn.DomainDesc;
                        }
                        else
                        {
                            this.SortField = SortOn.DomainAsc;
                        }

                        break;
                    case "surftime":
                        if (asc)
                        {
                            this.SortField = SortOn.SurfTimeAsc;
                        }
                        else
                        {
                            this.SortField = SortOn.SurfTimeDesc;
                        }
                        break;
                    case "upload":
                        if (asc)
                        {
                            this.SortField = SortOn.UploadAsc;
                        }
                        else
                        {
                            this.SortField = SortOn.UploadDesc;
                        }
                        break;
                    case "download":
                        if (asc)
                        {
                            this.SortField = SortOn.DownloadAsc;
                        }
                        else
                        {
                            this.SortField = SortOn.DownloadDesc;
                        }
                        break;
                    case "hits":
                        if (asc)
                        {
                            this.SortField = SortOn.HitsAsc;
                        }
                        else
                        {
                            this.SortField = SortOn.HitsDesc;
                        }
                        break;
                    case "numberofsites":
                        if (asc)
                        {
                            this.SortField = SortOn.NumberOfSitesAsc;
                        }
                        else
                        { 
                            this.SortField = SortOn.NumberOfSitesDesc;
                        }
                        break;
                    case "numberofusers":
                        if (asc)
                        {
                            this.SortField = SortOn.NumberOfUsersAsc;
                        }
                        else 
                        {
                            this.SortField = SortOn.NumberOfUsersDesc;
                        }
                        break;
                }

                // Fetches again with the new sort. The page number is not reset, so the current
                // page is shown in the new order.
                PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value,
                    dtDateTo.SelectedDate.Value);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Refreshes the site
        /// </summary>
        /// <param name="sender">Object that invoked this function</param>
        /// <param name="e">Arguments</param>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            // Reloads the current page with the stored sort and the current picker dates.
            PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Converts a Domain object to be used by the CSV export
        /// </summary>
        /// <param name="domain">A Domain object</param>
        /// <returns>Returns a ICsv object</returns>
        private ICsvObj DomainToICsvObj(Domain domain)
        {
            // Returns the domain unchanged. This compiles only because Domain converts implicitly
            // to ICsvObj, and it serves as the converter for List.ConvertAll.
            return domain;
        }

        /// <summary>
        /// Handles the CSV export process, within the given range and filters
        /// </summary>
        /// <param name="sender">Object that invoked this function</param>
        /// <param name="e">Arguments</param>
        protected void btnExportCSV_Click(object sender, EventArgs e)
        {
            IpcClientChannel chan = new IpcClientChannel();
            ChannelHelper.RegisterChannel(chan);

            try
            {
                IDBCore core = (IDBCore)Activator.GetObject(
                        typeof(IDBCore), "ipc://WMonDataService/DBCore");

                // The same query as PopulateGrid, but with -1 for page number and page size in
                // place of the paged values.
                IDomainReport result =
                    core.GetDomainReport(this.userName.ToLower(), this.siteName, this.categoryName,
                        this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value,
                        this.chkbxNonRef.Checked, -1, -1, this.isSearch);

                if (result.DomainList.Count > 0)
                {
                    CSVExporter exporter = new CSVExporter();
                    // Each Domain becomes an ICsvObj row. The result itself is cast to ICsv and
                    // passed along with the rows. The file name embeds both picker dates in the
                    // server's short date format.
                    List<ICsvObj> csvObjects = result.DomainList.ConvertAll<ICsvObj>(DomainToICsvObj);
                    exporter.ExportGridToCSV(
                        string.Format("DomainReport-{0}TO{1}.csv", dtDateFrom.SelectedDate.Value.ToShortDateString(),
                        dtDateTo.SelectedDate.Value.ToShortDateString()), (ICsv)result, csvObjects);
                }
                else
                {
                    ShowError(string.Format("No data found from {0} to {1}.",
                        dtDateFrom.SelectedDate.Value.ToShortDateString(),
                        dtDateTo.SelectedDate.Value.ToShortDateString()));
                    // As in PopulateGrid, an empty result shows a message and hides the grid and
                    // export button.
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
                ChannelHelper.UnregisterChannel(chan);
            }
        }

        protected void chkShowCharts_CheckedChanged(object sender, EventArgs e)
        {
            
        }

        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            // Only a whole number from 1 to totalPages changes the page. For example, with
            // totalPages 5, "7", "0" or "abc" keep the current page. The grid reloads in every
            // case.
            int radioCheck = 0;
            if (Int32.TryParse(this.txtCurrentPage.Text, out radioCheck))
            {
                if ((radioCheck <= this.totalPages) && radioCheck >= 1)
                {
                    this.pageNumber = radioCheck;
                }
            }

            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            pageNumber = 1;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            // Stops at page 1, so Previous on the first page reloads the same page.
            if (pageNumber > 1)
                pageNumber = pageNumber - 1;

            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            // Stops at totalPages, so Next on the last page reloads the same page.
            if (pageNumber < totalPages)
                pageNumber = pageNumber + 1;

            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            // Jumps to totalPages as recorded by the last fetch.
            pageNumber = totalPages;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Event that determines the Item clicked of a grid
        /// </summary>
        /// <param name="sender">Object that invoked this function</param>
        /// <param name="e">Event arguments</param>
        protected void RadMenu1_ItemClick(object sender, RadMenuEventArgs e)
        {
            // The row index comes from a form field posted by client script when a row is clicked.
            // Convert.ToInt32 turns a missing value into 0, which selects the first row.
            int radGridClickedRowIndex = Convert.ToInt32(Request.Form["radGridClickedRowIndex"]);

            // Each entry sends the browser to the matching report page with the clicked row's
            // domain. The domain is read from the text of the third cell of that row. Navigation
            // is done by an AJAX response script setting window.location rather than by a server
            // redirect.
            switch (e.Item.Text)
            {
                case ("View Sites"):
                    this.RadAjaxManager.ResponseScripts.Add(String.Format(@"window.location = ""SiteReport.aspx{0}"";",
                        this.BuildQueryString(
                        RadGrid.Items[radGridClickedRowIndex].Cells[2].Text))
                        );
                    break;
                case ("View Users"):
                    this.RadAjaxManager.ResponseScripts.Add(String.Format(@"window.location = ""UserReport.aspx{0}"";",
                        this.BuildQueryString(
                        RadGrid.Items[radGridClickedRowIndex].Cells[2].Text))
                        );
                    break;
                case ("View Categories"):
                    this.RadAjaxManager.ResponseScripts.Add(String.Format(@"window.location = ""CategoryReport.aspx{0}"";",
                        this.BuildQueryString(
                        RadGrid.Items[radGridClickedRowIndex].Cells[2].Text))
                        );
                    break;
            }
        }
        #region Show and hide

        /// <summary>
        /// Shows an error message
        /// </summary>
        /// <param name="p_sErrorMessage">string. A message to be displayed on the screen</param>
        private void ShowError(string p_sErrorMessage)
        {
            // Trim the message, then show the error panel. HideError on the next request clears
            // it.
            this.lblError.Text = p_sErrorMessage.Trim();
            this.pnlError.Visible = true;
        }

        /// <summary>
        /// Hides the error control
        /// </summary>
        private void HideError()
        {
            this.lblError.Text = string.Empty;
            this.pnlError.Visible = false;
        }

        /// <summary>
        /// Sets the Grid and Export buttons visibility to false
        /// </summary>
        private void HideControls()
        {
            this.RadGrid.Visible = false;
            // The export button is disabled in the browser by a queued script rather than on the
            // server. After ShowControls in the same request, this script runs later and takes
            // effect.
            this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=true");
            this.pnlPaging.Visible = false;
        }

        /// <summary>
        /// Sets the Grid and Export buttons to true
        /// </summary>
        private void ShowControls()
        {
            this.RadGrid.Visible = true;
            this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=false");
            this.pnlPaging.Visible = true;
            // The checkbox is enabled here on every request. HideControls does not disable it.
            this.chkbxNonRef.Enabled = true;
        }

        #endregion

        protected void chkbxNonRef_CheckedChanged(object sender, EventArgs e)
        {
            // Changing the filter can change the number of pages, so the view returns to page 1
            // before reloading.
            this.pageNumber = 1;
            PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        protected void btnBack_Click(object sender, EventArgs e)
        {
            // Redirects only when IsLocalUrl accepts the value. Otherwise the click does nothing.
            string backUrl = Request["BackUrl"];
            if (IsLocalUrl(backUrl))
            {
                Response.Redirect(backUrl);
            }
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return false;
            if (url[0] == '/')
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            return url.Length > 1 && url[0] == '~' && url[1] == '/';
        }

        protected void ddlRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Get the selected index (value)
            ReportRangeType value = (ReportRangeType)Int32.Parse(ddlRange.SelectedValue);
            ReportRangeType type = value;
            switch (type)
            {
                case ReportRangeType.Today:
                    ReportsRange.RangeType = ReportRangeType.Today;
                    // The preset ranges use DateTime.Now, so the pickers may carry the current
                    // time of day. Last7Days goes back 6 days and Last30Days 29 days, so today is
                    // included in each span.
                    this.dtDateFrom.SelectedDate = DateTime.Now;
                    this.dtDateTo.SelectedDate = DateTime.Now;
                    break;
                case ReportRangeType.Last7Days:
                    ReportsRange.RangeType = ReportRangeType.Last7Days;
                    this.dtDateFrom.SelectedDate = DateTime.Now.AddDays(-(6));
                    this.dtDateTo.SelectedDate = DateTime.Now;
                    break;
                case ReportRangeType.Last30Days:
                    ReportsRange.RangeType = ReportRangeType.Last30Days;
                    this.dtDateFrom.SelectedDate = DateTime.Now.AddDays(-(29));
                    this.dtDateTo.SelectedDate = DateTime.Now;
                    break;
                // Custom keeps whatever dates the pickers already hold.
                case ReportRangeType.Custom:
                    ReportsRange.RangeType = ReportRangeType.Custom;
                    break;
            }

            // Only visible, if Custom is set
            if (ReportsRange.RangeType != ReportRangeType.Custom)
            {
                ChangeDateControlsVisibility(false);            
            }
            else
            {
                ChangeDateControlsVisibility(true);
            }
            // Reuses the Apply handler to store the range in ReportsRange, reset to page 1 and
            // reload. Its sender and arguments are unused, so null is passed for both.
            btnApplyDate_Click(null, null);
        }
        /// <summary>
        /// Changes the visibility to false for a set of controls (dates)
        /// </summary>
        /// <param name="visible">Determines if the controls on the panels be visible</param>
        private void ChangeDateControlsVisibility(bool visible)
        {
            // One chained assignment gives all four panels, the two date labels and the two
            // pickers, the same visibility.
            this.pnlTogglelblFromVisibility.Visible = this.pnlToggledtDateFromVisibility.Visible
                            = this.pnlTogglelblToVisibility.Visible = this.pnlToggledtDateToVisibility.Visible
                            = visible;
        }
        

    }
}
