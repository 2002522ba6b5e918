/*
 * Shows a paged, sortable grid of per-user report rows for a date range, optionally filtered by
 * the site, category and domain passed in the query string. The filters, dates, paging, sort field
 * and search flag live in hidden inputs, so each postback can rebuild the same request. Every grid
 * load goes through PopulateGrid: it opens an IPC client channel, asks the remote IDBCore for a
 * user report, can hash user names, binds the grid and sets up the paging controls. The first
 * request parses the query string, sets the range controls and loads page one. Later postbacks
 * from the date, range, checkbox, sort, paging and menu controls update that hidden state and load
 * again, and CSV export fetches the same report through the same service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Runtime.Remoting.Channels.Ipc;
using LANDETRO.WebMonitor.DataHandler;
using System.Security.Principal;
using LANDETRO.WebMonitor.GUI.Helpers;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Report for users
    /// </summary>
    public partial class UserReport : ReportPage
    {
        #region Properties

        /// <summary>
        /// Gets/Sets the page the user came from
        /// </summary>
        private string fromPage
        {
            // Each property in this region reads and writes a hidden input rather than a field, so
            // the value is posted back with the form and survives across requests on this page.
            get { return hFromPage.Value; }
            set { hFromPage.Value = value; }
        }
        /// <summary>
        /// Gets/Sets the domain name
        /// </summary>
        private string domainName
        {
            get { return hDomainName.Value; }
            set { hDomainName.Value = value; }
        }

        /// <summary>
        /// Gets/Sets the site name
        /// </summary>
        private string siteName
        {
            get { return hSiteName.Value; }
            set { hSiteName.Value = value; }
        }

        /// <summary>
        /// Gets/Sets the category name
        /// </summary>
        private string categoryName
        {
            get { return hCategoryName.Value; }
            set { hCategoryName.Value = value; }
        }

        /// <summary>
        /// Gets/Sets the datFrom
        /// </summary>
        private string dateFrom
        {
            get { return hDateFrom.Value; }
            set { hDateFrom.Value = value; }
        }

        /// <summary>
        /// Gets/Sets the dateTo
        /// </summary>
        private string dateTo
        {
            get { return hDateTo.Value; }
            set { hDateTo.Value = value; }
        }

        /// <summary>
        /// Gets/Sets the pagenumber
        /// </summary>
        private int pageNumber
        {
            // Stored as text in the hidden input; Convert.ToString(int) writes it and
            // Convert.ToInt32 parses it back, so the value round-trips through the form as a
            // decimal string.
            get { return Convert.ToInt32(hPageNumber.Value); }
            set { hPageNumber.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Gets/Sets the totalpages
        /// </summary>
        private int totalPages
        {
            get { return Convert.ToInt32(hTotalPages.Value); }
            set { hTotalPages.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Gets/Sets the recordsperpage
        /// </summary>
        private int recordsPerPage
        {
            get { return Convert.ToInt32(hRecordsPerPage.Value); }
            set { hRecordsPerPage.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Gets/Sets the isSearch
        /// </summary>
        private bool isSearch
        {
            // Convert.ToString(bool) writes "True" or "False", which Convert.ToBoolean reads back
            // without regard to case.
            get { return Convert.ToBoolean(hIsSearch.Value); }
            set { hIsSearch.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Gets/Sets the IsNonRef
        /// </summary>
        private bool IsNonRef
        {
            get { return Convert.ToBoolean(hIsNonRef.Value); }
            set { hIsNonRef.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Gets/Sets the sortOn field with what is being sorted on the grid
        /// </summary>
        private SortOn SortField
        {
            // An empty hidden value means no sort has been stored yet and maps to SortByUserID;
            // otherwise the enum is kept as its Int16 number, e.g. a stored "3" becomes (SortOn)3.
            get { return sortOnField.Value == "" ? LANDETRO.WebMonitor.DataFactory.Base.SortOn.SortByUserID : (SortOn)Convert.ToInt16(sortOnField.Value); }
            set { sortOnField.Value = Convert.ToInt16(value).ToString(); }
        }

        #endregion


        /// <summary>
        /// Note that preparing information for use on a page is done here... the rest is done in the
        /// appropriate events
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Runs on every request, first load and postback alike, so each response starts with
            // the error hidden and the controls shown; a handler later in the cycle may hide them
            // again.
            this.HideError();
            this.ShowControls();
            
            if (!IsPostBack && !IsCallback)
            {

                // Defaults are set before ParseQueryString so that query values such as IsSearch
                // and IsNonRef can override them.
                recordsPerPage = ConfigurationHelper.GetRecordsPerPage(DBHelper.GetConfigurationDBPath(Request));
                SortField = SortOn.SortByUserID;
                isSearch = false;
                IsNonRef = true;
                ParseQueryString();
                // Runs after ParseQueryString, because it reads isSearch and the date pickers that
                // the query string may have set.
                SetReportingRangeControls(isSearch);

                //Store the current search values in hidden inputs for reference
                dateFrom = dtDateFrom.SelectedDate.Value.ToString();
                // The hidden date values are overwritten with the pickers' values, so they reflect
                // what SetReportingRangeControls chose rather than the raw query text.
                dateTo = dtDateTo.SelectedDate.Value.ToString();
                chkbxNonRef.Checked = IsNonRef;
                // Must be set before PopulateGrid, because the pageNumber getter parses this
                // hidden value when the report is requested.
                hPageNumber.Value = "1";
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
                // Marks UserName ascending on the grid, matching the SortByUserID default that was
                // sent to the server.
                GridSortExpression newExpression = new GridSortExpression();
                newExpression.FieldName = "UserName";
                newExpression.SetSortOrder("Ascending");
                this.RadGrid.MasterTableView.SortExpressions.AddSortExpression(newExpression);
                this.RadGrid.MasterTableView.Rebind();
            }
        }


        /// <summary>
        /// Chooses the range dropdown entry and whether the from/to pickers are shown. The dropdown
        /// index is cast straight from ReportRangeType, so the dropdown items must be in enum
        /// order.
        /// </summary>
        private void SetReportingRangeControls(bool isSearch)
        {
            //Set dd filter
            if (isSearch)
            {
                //If in search mode then check what range the it is set to so we can switch to that index
                this.ReportsRange.RangeType = ReportRangeType.Custom;
                // DateTime.Equals compares the full value, time included, so only midnight dates
                // match. Example: From = today minus 6 days and To = today leaves Last7Days; the
                // three tests cannot match together because their From dates differ.
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today.AddDays(-29)) && dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                    this.ReportsRange.RangeType = ReportRangeType.Last30Days;
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today.AddDays(-6)) && dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                    this.ReportsRange.RangeType = ReportRangeType.Last7Days;
                if (dtDateFrom.SelectedDate.Value.Equals(DateTime.Today) && dtDateTo.SelectedDate.Value.Equals(DateTime.Today))
                    this.ReportsRange.RangeType = ReportRangeType.Today;

                ddlRange.SelectedIndex = (int)this.ReportsRange.RangeType;
            }
            else
            {
                //Page coming from the left hand tree just out contextMenu, set defaults onto the date picker
                ddlRange.SelectedIndex = (int)this.ReportsRange.RangeType;
                // Outside search mode the pickers take the base page's ReportsRange start and end
                // instead of query values.
                dtDateFrom.SelectedDate = ReportsRange.StartDate;
                dtDateTo.SelectedDate = ReportsRange.EndDate;
            }

            // Only a Custom range shows the date pickers; preset ranges hide them.
            if (this.ReportsRange.RangeType != ReportRangeType.Custom)
            {
                ChangeDateControlsVisibility(false);
            }
            else
            {
                ChangeDateControlsVisibility(true);
            }

        }

        /// <summary>
        /// Parses the URL query string and builds the report accordingly
        /// </summary>
        private void ParseQueryString()
        {
            // BackUrl only makes the button visible here; btnBack_Click reads and checks the value
            // again when clicked.
            if (!String.IsNullOrEmpty(Request.Params["BackUrl"]))
            {
                btnBack.Visible = true;
            }

            //Decipher the query string if it is complete
            if (Request.Params["FromPage"] != null) //see conditional to see completeness
            {
                // Every other parameter is read only when FromPage is present, so a request
                // without it keeps the defaults set in Page_Load.
                fromPage = Request.Params["FromPage"];
                
                if (Request.Params["IsSearch"] != null)
                {
                    // Convert.ToBoolean throws on text other than true/false, and
                    // Convert.ToDateTime below parses with the current culture.
                    isSearch = Convert.ToBoolean(Request.Params["IsSearch"].ToString());
                }
                if (Request.Params["IsNonRef"] != null)
                {
                    IsNonRef = Convert.ToBoolean(Request.Params["IsNonRef"].ToString());
                }
                if (Request.Params["Category"] != null)
                {
                    categoryName = Request.Params["Category"].ToString();
                }

                if (Request.Params["Site"] != null)
                {
                    siteName = Request.Params["Site"].ToString();

                }

                if (Request.Params["Domain"] != null)
                {
                    domainName = Request.Params["Domain"].ToString();
                    
                }
                if (Request.Params["DateFrom"] != null)
                {
                    dateFrom = Request.Params["DateFrom"].ToString();
                    // The pickers are set here so SetReportingRangeControls, called after this
                    // method, sees the requested dates.
                    this.dtDateFrom.SelectedDate = Convert.ToDateTime(dateFrom);
                }
                if (Request.Params["DateTo"] != null)
                {
                    dateTo = Request.Params["DateTo"].ToString();
                    this.dtDateTo.SelectedDate = Convert.ToDateTime(dateTo);                
                }

                //Extract pages from "from page" querystring
                string[] various_FromPages = fromPage.Split(':');

                // FromPage holds the navigation trail separated by ':'. For "Sites:Domains" the
                // loop calls PreparePageTitle("Sites", false) and then PreparePageTitle("Domains",
                // true), which builds "Site: x -> Domain: y".
                bool finalAdd = true;

                for (int index = 0; index < various_FromPages.Length; index++)
                {
                    //needed on the first counter
                    finalAdd = (index + 1 == various_FromPages.Length) ? true : false;

                    //Appends page to pagetitle
                    PreparePageTitle(various_FromPages[index], finalAdd);                
                }

                // Runs after the filters are stored, because the menu is trimmed according to
                // which filter names are non-empty.
                this.PrepareContextMenu();
            }
        }

        private void PrepareContextMenu()
        {
            // With a site filter the row events and the whole menu are switched off, so no
            // drill-down is offered from this grid.
            if (!siteName.Equals(""))
            {
                this.RadGrid.ClientSettings.ClientEvents.OnRowMouseOver = "";
                this.RadGrid.ClientSettings.ClientEvents.OnRowClick = "";
                this.RadGrid.ClientSettings.ClientEvents.OnRowContextMenu = "";
                this.RadMenu1.Enabled = false;
            }
            if (!categoryName.Equals(""))
            {
                this.RadMenu1.Items.Remove(this.RadMenu1.Items.FindItemByText("View Categories"));
            }
            if (!domainName.Equals(""))
            {
                // A null check is needed because the category branch above may already have
                // removed "View Categories".
                if (this.RadMenu1.Items.FindItemByText("View Categories") != null)
                {
                    this.RadMenu1.Items.Remove(this.RadMenu1.Items.FindItemByText("View Categories"));
                }
                this.RadMenu1.Items.Remove(this.RadMenu1.Items.FindItemByText("View Domains"));
            }
        }

        /// <summary>
        /// Prepare appropriate page title in the label tagged as "lblFilterTitle"
        /// </summary>
        /// <param name="pageFrom">"fromPage" querystring data</param>
        /// <param name="finalAdd">did we already read out all the querystring data? "fromPage" querystring</param>
        private void PreparePageTitle(string pageFrom, bool finalAdd)
        {
            // The " -> " separator is appended after every part except the last; the caller passes
            // finalAdd true only for the last part of the trail.
            string temp = " -> ";
            if (finalAdd)
            {
                temp = "";
            }
            //Add details to the appropriate reference from page
            switch (pageFrom)
            {
                case "Sites":
                    // The names come from the query string and are HTML-encoded before being added
                    // to the label text.
                    lblFilterTitle.Text += string.Format("Site: {0}{1}", HttpUtility.HtmlEncode(siteName), temp);
                    break;
                case "Domains":
                    lblFilterTitle.Text += string.Format("Domain: {0}{1}", HttpUtility.HtmlEncode(domainName), temp);
                    break;
                case "Categories":
                    lblFilterTitle.Text += string.Format("Category: {0}{1}", HttpUtility.HtmlEncode(categoryName), temp);
                    break;
                // Unknown trail names add nothing to the title.
                default: //Unable/Unrecognized input received. Won't append any querystring where to go back to
                    break;
            }
        }

        /// <summary>
        /// Also called directly by ddlRange_SelectedIndexChanged with null arguments, so it must
        /// not use sender or e.
        /// </summary>
        protected void btnApplyDate_Click(object sender, EventArgs e)
        {
            //because range dropdown has been placed so that the date controls can hide...
            //we need to verify the date ranges aren't crossed.


            if (dtDateFrom.SelectedDate.Value <= dtDateTo.SelectedDate.Value)
            {
                //set reference value
                this.ReportsRange.StartDate = dtDateFrom.SelectedDate.Value;
                // Storing the dates in ReportsRange keeps them for the base page; the page is
                // reset to 1 because the new range may have fewer pages.
                this.ReportsRange.EndDate = dtDateTo.SelectedDate.Value;
                pageNumber = 1;

                //Populate grid
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
            }
            else
            {
                // The grid is not reloaded; the paging panel is hidden while the error shows.
                ShowError("'From' date cannot be after the 'To' date.");
                pnlPaging.Visible = false;
            }

        }

        protected void RadMenu1_ItemClick(object sender, RadMenuEventArgs e)
        {
            // The clicked row index arrives in a form field set in the browser. Cells[2] of that
            // row is taken as the user name passed on to the next report.
            int index = Convert.ToInt32(Request.Form["radGridClickedRowIndex"]);

            switch (e.Item.Text)
            {
                case "View Sites":
                    // The redirect runs as a script in the AJAX response instead of
                    // Response.Redirect, so the browser navigates itself to the target report.
                    this.RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"SiteReport.aspx{0}\";", BuildQueryString(this.RadGrid.Items[index].Cells[2].Text)));
                    break;
                case "View Domains":
                    this.RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"DomainReport.aspx{0}\";", BuildQueryString(this.RadGrid.Items[index].Cells[2].Text)));
                    break;
                case "View Categories":
                    this.RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"CategoryReport.aspx{0}\";", BuildQueryString(this.RadGrid.Items[index].Cells[2].Text)));
                    break;
            }
        }

        /// <summary>
        /// Builds the query string for the target report. Example: with fromPage "Sites" it starts
        /// "?FromPage=Sites%3aUsers" (UrlEncode turns ':' into "%3a"); with an empty fromPage it is
        /// "?FromPage=Users".
        /// </summary>
        private string BuildQueryString(string userName)
        {
            //Build query string
            string queryString = string.Format("?FromPage={0}", HttpUtility.UrlEncode(fromPage));
            if (!fromPage.Equals(""))
            {
                queryString += HttpUtility.UrlEncode(":");
            }

            // "Users" is appended after the encoded trail, so the receiving page sees this report
            // as the last step of its FromPage trail.
            queryString = queryString + "Users";
            queryString = queryString + string.Format("&User={0}", HttpUtility.UrlEncode(userName));
            
                        
            // Only non-empty filters are forwarded, so the target report keeps the same site,
            // category and domain scope.
            if (!categoryName.Equals(""))
            {
                queryString = queryString + string.Format("&Category={0}", HttpUtility.UrlEncode(categoryName));
            }

            if (!domainName.Equals(""))
            {
                queryString = queryString + string.Format("&Domain={0}", HttpUtility.UrlEncode(domainName));
            }
            if (!siteName.Equals(""))
            {
                queryString = queryString + string.Format("&Site={0}", HttpUtility.UrlEncode(siteName));

            }
            // IsSearch is added only when true; it is absent otherwise.
            if (isSearch)
            {
                queryString = queryString + "&IsSearch=true";
            }
            // IsNonRef comes from the checkbox's current state rather than the hidden value, so a
            // change the user just made is carried over.
            queryString = queryString + "&IsNonRef=" + chkbxNonRef.Checked.ToString();
            // Short date strings depend on the current culture and are parsed back with
            // Convert.ToDateTime in the target page's ParseQueryString.
            queryString = queryString + string.Format("&DateFrom={0}", HttpUtility.UrlEncode(dtDateFrom.SelectedDate.Value.ToShortDateString()));
            queryString = queryString + string.Format("&DateTo={0}", HttpUtility.UrlEncode(dtDateTo.SelectedDate.Value.ToShortDateString()));
            //Store the accessed url so it can be called back later
            string backUrl = Request.Url.PathAndQuery;
            // The current path and query become BackUrl, so the target page can show a back button
            // that returns here with the same filters.
            queryString = queryString + string.Format("&BackUrl={0}", HttpUtility.UrlEncode(backUrl));

            return queryString;
        }

        private void PopulateGrid(SortOn sortField, DateTime dtFrom, DateTime dtTo)
        {

            // A client channel is registered for the length of this call and unregistered in
            // finally, whether the call succeeds or throws.
            IpcClientChannel chan = new IpcClientChannel();
            ChannelHelper.RegisterChannel(chan);

            try
            {
                // Activator.GetObject returns a proxy for the remote object; the service is
                // contacted when GetUserReport is called, so connection failures surface there and
                // land in the catch.
                IDBCore dbCore = (IDBCore)Activator.GetObject(typeof(IDBCore), "ipc://WMonDataService/DBCore");


                // The filters, sort, non-ref flag, page number, page size and search flag all come
                // from the hidden inputs and the checkbox, so callers only need to update that
                // state before calling.
                IUserReport userRpt = dbCore.GetUserReport(siteName, categoryName
                        , domainName, SortField, dtFrom, dtTo, chkbxNonRef.Checked, pageNumber, recordsPerPage , isSearch);

                //Assign datasource
                List<User> users = new List<User>(userRpt.UserList);
                // Once names are hashed, the server's name order no longer matches the displayed
                // values. Only the user-name sorts are redone here, and only within the current
                // page.
                if (AnonymizationHelper.AnonymizationEnabled(Context))
                {
                    foreach (User user in users)
                    {
                        user.UserName = AnonymizationHelper.HashUser(user.UserName);
                    }

                    //First sort by UserName because this will be the default after anonymization - other sorting is honored
                    if(SortField == SortOn.SortByUserID)
                        users.Sort(new UserComparer(true));
                    if (SortOn.SortByUserID_Reverse == SortField)
                        users.Sort(new UserComparer(false));
                }
                RadGrid.DataSource = users;
                RadGrid.DataBind();

                // The total page count is saved in a hidden input so the paging handlers can clamp
                // against it on later postbacks.
                totalPages = userRpt.TotalPages;
                //Check number of pages
                if (totalPages < 2)
                {
                    // With one page or none, the paging panel stays hidden.
                    pnlPaging.Visible = false;
                }
                else
                {
                    pnlPaging.Visible = true;
                    lblCurrentPage.Text = pageNumber.ToString();
                    lblTotalPages.Text = totalPages.ToString();
                }

                //Hide grid and presented them with an error if there are no rows
                if (userRpt.UserList.Count < 1)
                {
                    // An empty result shows a message and hides the grid, the paging panel and the
                    // export button, although the data was bound above.
                    ShowError(string.Format("No data found from {0} to {1}.", dtDateFrom.SelectedDate.Value.ToShortDateString(), dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the channel, the remote call or the binding ends here: it is
                // logged and the page shows the service message with the controls hidden.
                ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                HideControls();
            }
            finally
            {
                // Unregistering in finally lets the next request register a fresh channel.
                ChannelHelper.UnregisterChannel(chan);
            }
        }

        /// <summary>
        /// Turns a header click into a server-side SortOn value and reloads the grid; the page
        /// number is kept as it is.
        /// </summary>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                // Cancelling stops the grid's own in-memory sort; ordering comes from the server
                // through SortField.
                e.Canceled = true;
                bool sortOrderAscending = false;
                
                // A click on a new column, or with no sort set, always starts Descending. A
                // repeated click on the same column follows e.NewSortOrder, where any value other
                // than Ascending counts as descending.
                if (RadGrid.MasterTableView.SortExpressions.Count == 0 || RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression)
                {
                    GridSortExpression newSortExpression = new GridSortExpression();
                    newSortExpression.FieldName = e.SortExpression;
                    newSortExpression.SortOrder = GridSortOrder.Descending;
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(newSortExpression);

                    sortOrderAscending = false;
                }
                else
                {
                    GridSortExpression newSortExpression = new GridSortExpression();
                    newSortExpression.FieldName = e.SortExpression;

                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        sortOrderAscending = true;
                           newSortExpression.SortOrder = GridSortOrder.Ascending;
                    }

                    else
                    {
                        sortOrderAscending = false;
                        newSortExpression.SortOrder = GridSortOrder.Descending;
                    }

                    RadGrid.MasterTableView.SortExpressions.Clear();

                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(newSortExpression);
                }


                // Maps the column's command argument, lowercased, to a SortOn value. Example: the
                // first click on "Hits" sets SortByHistCount_Reverse. An unknown argument leaves
                // SortField unchanged.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "username":
                        if (sortOrderAscending)
                            SortField = SortOn.SortByUserID;
                        else if (!sortOrderAscending)
                            SortField = SortOn.SortByUserID_Reverse;
                        break;
                    case "surftime":
                        if (sortOrderAscending)
                            SortField = SortOn.SortBySurfTime;
                        else
                            SortField = SortOn.SortBySurfTime_Reverse;
                        break;
                    case "upload":
                        if (sortOrderAscending)
                            SortField = SortOn.SortByUpload;
                        else
                            SortField = SortOn.SortByUpload_Reverse;
                        break;
                    case "download":
                        if (sortOrderAscending)
                            SortField = SortOn.SortByDownload;
                        else
                            SortField = SortOn.SortByDownload_Reverse;
                        break;
                    case "hits":
                        if (sortOrderAscending)
                            SortField = SortOn.SortByHitsCount;
                        else
                            SortField = SortOn.SortByHistCount_Reverse;
                        break;
                    case "numberofsites":
                        if (sortOrderAscending)
                            SortField = SortOn.SortByNoOfSites;
                        else
                            SortField = SortOn.SortByNoOfSites_Reverse;
                        break;
                    default: //SortByID
                        break;
                }

                // PopulateGrid reads SortField, which was just stored in the hidden input.
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
            }
            catch (Exception ex)
            {
                // Errors here are only logged and no message is shown; PopulateGrid catches its
                // own errors.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                
            }
        }


        /// <summary>
        /// Reloads with the current hidden state, so the same page, sort and filters are fetched
        /// again.
        /// </summary>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);

        }
        /// <summary>
        /// A plain cast used as the converter for List.ConvertAll; each User object is kept, not
        /// copied.
        /// </summary>
        private ICsvObj UserToICsvObj(User user)
        {
            return (ICsvObj)user;
        }

        protected void btnExportCSV_Click(object sender, EventArgs e)
        {
            IpcClientChannel chan = new IpcClientChannel();
            ChannelHelper.RegisterChannel(chan);

            try
            {
                // Same remote call as PopulateGrid, but it uses the picker dates directly and
                // passes -1 for the page number and the records per page.
                IDBCore dbCore = (IDBCore)Activator.GetObject(typeof(IDBCore), "ipc://WMonDataService/DBCore");


                IUserReport userRpt = dbCore.GetUserReport(siteName, categoryName
                        , domainName, SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value, chkbxNonRef.Checked, -1, -1, isSearch);

                if (userRpt.UserList.Count > 0)
                {

                    CSVExporter export = new CSVExporter();
                    // The list holds the same User objects cast to ICsvObj, so casting back to
                    // User lets the hashing change the rows that are exported.
                    List<ICsvObj> users = userRpt.UserList.ConvertAll(UserToICsvObj);
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        foreach (ICsvObj obj in users)
                        {
                            ((User)obj).UserName = AnonymizationHelper.HashUser(((User)obj).UserName);
                        }
                    }
                    // The file name embeds the culture-formatted short dates, and the report
                    // object itself is passed as ICsv alongside the rows.
                    export.ExportGridToCSV("UserReport-" + dtDateFrom.SelectedDate.Value.ToShortDateString() + "TO" + dtDateTo.SelectedDate.Value.ToShortDateString() + ".csv", (ICsv)userRpt, users);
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
                // Same channel lifetime rule as in PopulateGrid.
                ChannelHelper.UnregisterChannel(chan);
            }
        }


        protected void chkShowCharts_CheckedChanged(object sender, System.EventArgs e)
        {

        }

        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            int goToPageNumber = 0;

            // The typed page is used only if it parses and lies between 1 and totalPages. Example:
            // with 5 pages, "7" or "abc" leaves the current page and reloads it.
            if (Int32.TryParse(txtCurrentPage.Text, out goToPageNumber) && goToPageNumber <= totalPages && goToPageNumber >= 1)
                pageNumber = goToPageNumber;

            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            pageNumber = 1;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            // Previous and Next stay within 1 and totalPages; at either end the same page is
            // reloaded.
            if (pageNumber > 1) pageNumber = pageNumber - 1;

            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber < totalPages) pageNumber = pageNumber + 1;

            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            // Jumps to the page count saved by the last PopulateGrid call.
            pageNumber = totalPages;

            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Error Message
        /// </summary>
        private void ShowError(string p_sErrorMessage)
        {
            // The message is trimmed before display, and the error panel is shown.
            this.lblError.Text = p_sErrorMessage.Trim();
            this.pnlError.Visible = true;
        }

        /// <summary>
        /// Hide error message
        /// </summary>
        private void HideError()
        {
            this.lblError.Text = string.Empty;
            this.pnlError.Visible = false;
        }

        /// <summary>
        /// Hide all the controls on the page
        /// </summary>
        private void HideControls()
        {
            this.RadGrid.Visible = false;
            // The export button is disabled by a client script added to the AJAX response, looked
            // up by its element id.
            this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=true");
            pnlPaging.Visible = false;
        }

        /// <summary>
        /// Show all the controls on the page
        /// </summary>
        private void ShowControls()
        {
            this.RadGrid.Visible = true;
            // This runs on every Page_Load, so the export button is re-enabled on each request
            // unless HideControls later adds the disabling script.
            this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=false");
            pnlPaging.Visible = true;
            this.chkbxNonRef.Enabled = true;
        }

        protected void chkbxNonRef_CheckedChanged(object sender, EventArgs e)
        {
            // Changing the non-ref filter can change the page count, so it restarts at page 1.
            pageNumber = 1;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnBack_Click(object sender, EventArgs e)
        {
            // Read from the request again rather than the hidden state; if the URL fails
            // IsLocalUrl, the click does nothing.
            string backUrl = Request["BackUrl"];
            if (IsLocalUrl(backUrl))
            {
                Response.Redirect(backUrl);
            }
        }

        private static bool IsLocalUrl(string url)
        {
            if (String.IsNullOrEmpty(url))
                return false;
            if (url.StartsWith("//") || url.StartsWith("\\") || url.StartsWith("/\\"))
                return false;
            Uri uri;
            return Uri.TryCreate(url, UriKind.Relative, out uri);
        }

        protected void ddlRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedValue must be the numeric ReportRangeType value; int.Parse throws on
            // anything else.
            ReportRangeType rangeType = (ReportRangeType)int.Parse(ddlRange.SelectedValue);
            switch (rangeType)
            {
                case ReportRangeType.Today:
                    ReportsRange.RangeType = ReportRangeType.Today;
                    // The start is midnight of the first day and the end is the current time.
                    // Example: on the 10th, Last7Days starts on the 4th, which is seven calendar
                    // days including today.
                    dtDateFrom.SelectedDate = DateTime.Now.Date;
                    dtDateTo.SelectedDate = DateTime.Now;
                    break;
                case ReportRangeType.Last7Days:
                    ReportsRange.RangeType = ReportRangeType.Last7Days;
                    dtDateFrom.SelectedDate = DateTime.Now.Date.AddDays(-6);
                    dtDateTo.SelectedDate = DateTime.Now;
                    break;
                case ReportRangeType.Last30Days:
                    ReportsRange.RangeType = ReportRangeType.Last30Days;
                    dtDateFrom.SelectedDate = DateTime.Now.Date.AddDays(-29);
                    dtDateTo.SelectedDate = DateTime.Now;
                    break;
                // Custom keeps whatever dates the pickers already hold.
                case ReportRangeType.Custom:
                    ReportsRange.RangeType = ReportRangeType.Custom;
                    break;
            }
            if (this.ReportsRange.RangeType != ReportRangeType.Custom)
            {
                ChangeDateControlsVisibility(false);
            }
            else
            {
                ChangeDateControlsVisibility(true);
            }
            // Applying through btnApplyDate_Click reuses its from/to check, the page reset to 1
            // and the grid reload.
            this.btnApplyDate_Click(null, null);
        }

        private void ChangeDateControlsVisibility(bool visible)
        {
            // The chained assignment gives all four label and picker panels the same visibility.
            pnlTogglelblFromVisibility.Visible = pnlToggledtDateFromVisibility.Visible = pnlTogglelblToVisibility.Visible = pnlToggledtDateToVisibility.Visible = visible;
        }
    }
}
