/*
 * Shows a paged report of blocked users that a separate data service returns over IPC remoting,
 * filtered by the date range and by any policy, policy type or category passed in from an earlier
 * report. Filters, page number, page count, page size and sort order are kept in hidden form
 * fields so they survive postbacks. Each handler that changes them calls PopulateGrid, which
 * queries the service and rebinds the grid. First load reads the configured page size and the
 * range held by ReportsRange, then applies the query string. Context menu items open related
 * reports with the current context appended, and Back returns to a local BackUrl.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;

using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels.Http;
using System.Runtime.Remoting.Channels.Tcp;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.GUI.Helpers;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Blocked users report page class.
    /// </summary>
    public partial class BlockedUserReport : ReportPage
    {
        #region Properties

        /// <summary>
        /// Colon-separated chain of the report names in the drill path that led here, taken from
        /// the FromPage query value; BuildQueryString appends "Users" to it for the next page.
        /// </summary>
        private string fromPage
        {
            get { return this.hFromPage.Value; }
            set { this.hFromPage.Value = value; }
        }
        private string policyName
        {
            get { return this.hPolicyName.Value; }
            set { this.hPolicyName.Value = value; }
        }
        private string policyType
        {
            get { return this.hPolicyType.Value; }
            set { this.hPolicyType.Value = value; }
        }
        private string categoryName
        {
            get { return this.hCategoryName.Value; }
            set { this.hCategoryName.Value = value; }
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
        /// Parsed from the hidden field on every read, so Page_Load writes "1" there before the
        /// first PopulateGrid call needs it.
        /// </summary>
        private int pageNumber
        {
            get { return Convert.ToInt32(hPageNumber.Value); }
            set { hPageNumber.Value = Convert.ToString(value); }
        }
        /// <summary>
        /// Holds the page count written by the last successful PopulateGrid; the Next, Last and Go
        /// handlers bound their page changes by it.
        /// </summary>
        private int totalPages
        {
            get { return Convert.ToInt32(hTotalPages.Value); }
            set { hTotalPages.Value = Convert.ToString(value); }
        }
        /// <summary>
        /// Page size sent to the data service; set once from configuration on first load and
        /// carried across postbacks in the hidden field.
        /// </summary>
        private int recordsPerPage
        {
            get { return Convert.ToInt32(hRecordsPerPage.Value); }
            set { hRecordsPerPage.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// The BlockedSortOn value is stored as its Int16 number in the sortOnField hidden input;
        /// an empty field falls back to the enum member with value 0.
        /// </summary>
        private BlockedSortOn SortField
        {
            get
            {
                if (sortOnField.Value == "")
                {
                    return (BlockedSortOn)(0);
                }
                else
                {
                    return (BlockedSortOn)Convert.ToInt16(sortOnField.Value);
                }
            }
            set
            {
                sortOnField.Value = Convert.ToInt16(value).ToString();
            }
        }

        #endregion

        #region EventHandlers

        /// <summary>
        /// Runs before any control event handler, so every request starts with the error cleared
        /// and the grid, paging and export button shown; PopulateGrid or a handler may hide them
        /// again later in the same request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            HideError();
            ShowControls();
            if (!IsPostBack && !IsCallback)
            {
                // The configuration database path is derived from the current request.
                recordsPerPage = LANDETRO.WebMonitor.GUI.ConfigurationHelper.GetRecordsPerPage(LANDETRO.WebMonitor.GUI.DBHelper.GetConfigurationDBPath(Request));
                // Username ascending is the default, which agrees with the grid sort expression
                // added further down.
                SortField = BlockedSortOn.BlockedUserNameAlphabetical;
                // Uses the range type's numeric value as the dropdown index, so the dropdown items
                // must follow the ReportRangeType order.
                ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
                dtDateFrom.SelectedDate = ReportsRange.StartDate;
                dtDateTo.SelectedDate = ReportsRange.EndDate;

                if (ReportsRange.RangeType != ReportRangeType.Custom)
                {
                    ChangeDateControlsVisibility(false);
                }
                else
                {
                    ChangeDateControlsVisibility(true);
                }         
                // Runs after the pickers take the ReportsRange dates, so DateFrom and DateTo
                // values in the query string override them.
                ParseQueryString(); 
                // The hidden date fields are written only after the query string has been applied,
                // so they hold the final dates.
                dateFrom = dtDateFrom.SelectedDate.Value.ToString();
                dateTo = dtDateTo.SelectedDate.Value.ToString();
                hPageNumber.Value = "1";                                

                PopulateGrid(this.SortField, this.dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);

                // Adds a matching sort expression so the grid's sort indicator on UserName agrees
                // with the ascending SortField chosen above.
                GridSortExpression newSortExpression = new GridSortExpression();
                newSortExpression.FieldName = "UserName";
                newSortExpression.SetSortOrder(GridSortOrder.Ascending.ToString());

                RadGrid.MasterTableView.SortExpressions.AddSortExpression(newSortExpression);
                RadGrid.MasterTableView.Rebind();
            }
        }

        #region DropDownControls
        /// <summary>
        /// Applies the picked dates only when From is not after To. It stores them in ReportsRange,
        /// returns to page 1 and reloads. Otherwise it shows an error and hides paging.
        /// ddlRange_SelectedIndexChanged also calls it, with null arguments.
        /// </summary>
        protected void btnApplyDate_Click(object sender, EventArgs e)
        {
            if (this.dtDateFrom.SelectedDate.Value <= this.dtDateTo.SelectedDate.Value)
            {
                ReportsRange.StartDate =  this.dtDateFrom.SelectedDate.Value;
                ReportsRange.EndDate = this.dtDateTo.SelectedDate.Value;
                this.pageNumber = 1;
                this.PopulateGrid(this.SortField, this.dtDateFrom.SelectedDate.Value, this.dtDateTo.SelectedDate.Value);
            }
            else
            {
                this.ShowError("'From' date cannot be after the 'To' date.");
                pnlPaging.Visible = false;
            }
        }
        #endregion
        #region RadMenu1_ItemClicked
        /// <summary>
        /// Radmenu control event handler which is raised when a radmenu item is clicked.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event Arguments passed when the event is raised.</param>
        protected void RadMenu1_ItemClick(object sender, RadMenuEventArgs e)
        {
            // Client script posts the index of the right-clicked row in this form field;
            // Convert.ToInt32 turns a missing value into 0.
            int p_iClickedRowIndex = Convert.ToInt32(Request.Form["radGridClickedRowIndex"]);
            // Matches on the menu item text, so these strings must stay equal to the ones
            // PrepareContextMenu removes by text.
            switch (e.Item.Text)
            {
                case "View Blocked Policies":
                    // Cells[2] of the clicked row supplies the user name. Navigation is done by
                    // script added to the AJAX response, which runs in the browser.
                    this.RadAjaxManager.ResponseScripts.Add("window.location = \"BlockedPolicyReport.aspx" +
                                                            this.BuildQueryString(((TableRow)(this.RadGrid.Items[p_iClickedRowIndex])).Cells[2].Text) + "\";");
                    break;
                case "View Blocked Policy Types":
                    this.RadAjaxManager.ResponseScripts.Add("window.location = \"BlockedPolicyTypeReport.aspx" +
                                                            this.BuildQueryString(((TableRow)(this.RadGrid.Items[p_iClickedRowIndex])).Cells[2].Text) + "\";");
                    break;
                case "View Blocked Categories":
                    this.RadAjaxManager.ResponseScripts.Add("window.location = \"BlockedCategoryReport.aspx" +
                                                            this.BuildQueryString(((TableRow)(this.RadGrid.Items[p_iClickedRowIndex])).Cells[2].Text) + "\";");
                    break;
                case "View Blocked Activity Log":
                    this.RadAjaxManager.ResponseScripts.Add("window.location = \"BlockedActivityLog.aspx" +
                                                            this.BuildQueryString(((TableRow)(this.RadGrid.Items[p_iClickedRowIndex])).Cells[2].Text) + "\";");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the query string to be passed to the next page dynamically depending on the drill-path.
        /// </summary>
        /// <param name="userName">Selected user').</param>
        /// <returns>The built query string.</returns>
        private string BuildQueryString(string userName)
        {
            // Extends the drill path by one step. For example, fromPage "Policies" yields
            // "?FromPage=Policies%3aUsers", and an empty fromPage yields "?FromPage=Users" with no
            // separator.
            string returnString = string.Format("?FromPage={0}", HttpUtility.UrlEncode(fromPage));
            returnString += (!fromPage.Equals("")) ? HttpUtility.UrlEncode(":") : "";
            returnString += "Users";
            returnString += string.Format("&UserName={0}", HttpUtility.UrlEncode(userName));

            // Filters are forwarded only when set, so the next report keeps this page's context.
            if (!categoryName.Equals(""))
                returnString += string.Format("&CategoryName={0}", HttpUtility.UrlEncode(categoryName));

            if (!policyType.Equals(""))
                returnString += string.Format("&PolicyType={0}", HttpUtility.UrlEncode(policyType));

            if (!policyName.Equals(""))
                returnString += string.Format("&PolicyName={0}", HttpUtility.UrlEncode(policyName));

            // Dates are sent as culture-dependent short date strings; ParseQueryString on the
            // receiving page reads them back with Convert.ToDateTime.
            returnString += string.Format("&DateFrom={0}", HttpUtility.UrlEncode(this.dtDateFrom.SelectedDate.Value.ToShortDateString()));
            returnString += string.Format("&DateTo={0}", HttpUtility.UrlEncode(this.dtDateTo.SelectedDate.Value.ToShortDateString()));

            // The current path and query become BackUrl, so the next page's Back button can return
            // to this exact view.
            string backButtonURLIndex = this.Request.Url.PathAndQuery;
            returnString += string.Format("&BackUrl={0}", HttpUtility.UrlEncode(backButtonURLIndex));
            return returnString;
        }
        #endregion
        #region Grid

        /// <summary>
        /// Parses the querystring to find context.
        /// </summary>

        private void ParseQueryString()
        {
            // The Back button appears only when a BackUrl was passed in.
            if (!string.IsNullOrEmpty(Request.Params["BackUrl"]))
            {
                this.btnBack.Visible = true;
            }
            // Context is read only when FromPage is present; without it the filters, title and
            // context menu keep their current state.
            if (Request.Params["FromPage"] != null)
            {
                this.fromPage = Request.Params["FromPage"];               
                if (Request.Params["CategoryName"] != null)
                {
                    this.categoryName = Request.Params["CategoryName"].ToString();
                }
                if (Request.Params["PolicyName"] != null)
                {
                    this.policyName = Request.Params["PolicyName"].ToString();
                }
                if (Request.Params["PolicyType"] != null)
                {
                    this.policyType = Request.Params["PolicyType"].ToString();
                }

                // Query-string dates replace both the hidden values and the picker selections.
                if (Request.Params["DateFrom"] != null)
                {
                    this.dateFrom = Request.Params["DateFrom"].ToString();
                    this.dtDateFrom.SelectedDate = Convert.ToDateTime(this.dateFrom);
                }

                if (Request.Params["DateTo"] != null)
                {
                    this.dateTo = Request.Params["DateTo"].ToString();
                    this.dtDateTo.SelectedDate = Convert.ToDateTime(this.dateTo);
                }
                // Each step of the drill path adds one part to the filter title, with an arrow
                // after every part except the last. For example, "Policies:Categories" gives
                // "Policy: P -> Category: C".
                string[] pagesWhereComeFrom = fromPage.Split(':');
                bool finalAdd = true;
                for (int i = 0; i < pagesWhereComeFrom.Length; i++)
                {
                    finalAdd = (i + 1) == pagesWhereComeFrom.Length;
                    PreparePageTitle(pagesWhereComeFrom[i], finalAdd);
                }
                // Runs after the filters are read, because it decides from them which menu items
                // to remove.
                PrepareContextMenu();                               
            }
        }

        /// <summary>
        /// Hides unnecessary context menu items.
        /// </summary>

        private void PrepareContextMenu()
        {
            // at the minimum the category data will exist in the Request
            // as coming from the a previously called page this should never hide more than 1 menu item
            if (!categoryName.Equals(""))
                this.RadMenu1.Items.Remove(this.RadMenu1.Items.FindItemByText("View Blocked Categories"));

            // A known policy name removes both the policy and the policy type drill-downs. A
            // policy type alone removes only the policy type drill-down.
            if (!policyName.Equals(""))
            {
                this.RadMenu1.Items.Remove(this.RadMenu1.Items.FindItemByText("View Blocked Policies"));
                this.RadMenu1.Items.Remove(this.RadMenu1.Items.FindItemByText("View Blocked Policy Types"));
            }
            else
            {
                if (!policyType.Equals(""))
                    this.RadMenu1.Items.Remove(this.RadMenu1.Items.FindItemByText("View Blocked Policy Types"));
            }            
        }


        /// <summary>
        /// Prepares page title.
        /// </summary>
        /// <param name="pageFrom">Query string string item to check the page come from.</param>
        /// <param name="finalAdd">Last add.</param>
        private void PreparePageTitle(string pageFrom, bool finalAdd)
        {
            // Query-string values are HTML-encoded before being appended to the label text. Names
            // not listed below, such as "Users", add nothing, not even an arrow.
            string arrow = " -> ";
            if (finalAdd)
            {
                arrow = "";
            }

            switch (pageFrom)
            {
                case "Policies":
                    this.lblFilterTitle.Text += string.Format("Policy: {0}{1}",HttpUtility.HtmlEncode(policyName),HttpUtility.HtmlEncode(arrow));
                    break;
                case "PolicyTypes":
                    this.lblFilterTitle.Text += string.Format("Policy Type: {0}{1}", HttpUtility.HtmlEncode(policyType), HttpUtility.HtmlEncode(arrow));
                    break;
                case "Categories":
                    this.lblFilterTitle.Text += string.Format("Category: {0}{1}", HttpUtility.HtmlEncode(categoryName),HttpUtility.HtmlEncode(arrow));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Populates the data grid.
        /// </summary>
        /// <param name="sortField">Sort field for sorting.</param>
        /// <param name="dtFrom">Start date.</param>
        /// <param name="dtTo">End date.</param>
        private void PopulateGrid(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo)
        {

            // A client IPC channel is registered for this call only and unregistered in finally,
            // whether the query succeeds or throws.
            IpcClientChannel myTcpChannel = new IpcClientChannel();
            ChannelHelper.RegisterChannel(myTcpChannel);
            try
            {
                // Returns a proxy for the remote DBCore object at this IPC address; the service is
                // first contacted when a method is called on it.
                IDBCore testObject = (IDBCore)Activator.GetObject(typeof(IDBCore), @"ipc://WMonDataService/DBCore");
                // The service applies the filters, the current SortField, the page number and the
                // page size, and returns one page plus the total page count.
                IBlockedUserReport tuReport = testObject.GetBlockedUserReport(this.policyName, this.policyType,
                                                                            this.categoryName, SortField,
                                                                            dtFrom, dtTo, this.pageNumber,
                                                                            this.recordsPerPage);

                // Copies into a local list so the rows can be re-sorted. The BlockedUser objects
                // are shared, so hashing changes them in place.
                List<BlockedUser> users = new List<BlockedUser>(tuReport.BlockedUserList);
                
                // With anonymization on, user names and IPs are replaced by hashes before binding.
                // The service sorted by real name, so the name sorts are redone on the hashed
                // values, only within the current page. Count-based sorts are unaffected by
                // hashing and are left as returned.
                if (AnonymizationHelper.AnonymizationEnabled(this.Context))
                {
                    // Hash'em.
                    foreach (BlockedUser user in users)
                    {
                        user.UserName = AnonymizationHelper.HashUser(user.UserName);
                        user.FromIp = AnonymizationHelper.HashIP(user.FromIp);
                    }
                    // If we've hashed we're going to have to resort the list :\.
                    if (this.SortField == BlockedSortOn.BlockedUserNameAlphabetical)
                    {
                        users.Sort(new BlockedUserComparer(true));
                    }

                    if (BlockedSortOn.BlockedUserNameAlphabeticalDescending == this.SortField)
                    {
                        users.Sort(new BlockedUserComparer(false));
                    }
                }

                this.RadGrid.DataSource = users;
                this.RadGrid.DataBind();

                // Stored in the hidden field so the pager handlers on later postbacks can bound
                // the page number.
                totalPages = tuReport.TotalPages;

                //Control Paging visibility.
                if (totalPages < 2)
                {
                    pnlPaging.Visible = false;
                }
                else
                {
                    pnlPaging.Visible = true;
                    this.lblCurrentPage.Text = pageNumber.ToString();
                    this.lblTotalPages.Text = totalPages.ToString();
                }

                // An empty result shows the date range in the error and hides the grid, export and
                // paging.
                if (tuReport.BlockedUserList.Count < 1)
                {
                    ShowError(string.Format("No data found from {0} to {1}.",
                        this.dtDateFrom.SelectedDate.Value.ToShortDateString(),
                        this.dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception ex)
            {
                // Any failure, including the data service not running, is logged and replaces the
                // grid with an error message.
                ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                HideControls();
            }
            finally
            {
                ChannelHelper.UnregisterChannel(myTcpChannel);
            }
        }

        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                // Cancels the grid's own sorting; the page sets the sort expression itself and
                // asks the service to sort.
                e.Canceled = true;
                bool enableSort = true;
                // A different column, or no current sort, starts at descending. A repeat click on
                // the same column follows the grid's proposed NewSortOrder.
                if (RadGrid.MasterTableView.SortExpressions.Count == 0 || this.RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression)
                {
                    GridSortExpression exp = new GridSortExpression();
                    exp.FieldName = e.SortExpression;
                    exp.SortOrder = GridSortOrder.Descending;

                    this.RadGrid.MasterTableView.SortExpressions.Clear();
                    this.RadGrid.MasterTableView.SortExpressions.AddSortExpression(exp);
                    enableSort = true;
                }
                else
                {
                    GridSortExpression exp = new GridSortExpression();
                    exp.FieldName = e.SortExpression;
                    
                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        enableSort = false;
                        exp.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        enableSort = true;
                        exp.SortOrder = GridSortOrder.Descending;
                    }

                    this.RadGrid.MasterTableView.SortExpressions.Clear();
                    this.RadGrid.MasterTableView.SortExpressions.AddSortExpression(exp);
                }
                // enableSort is true for a descending header. On username that selects the
                // descending enum value. On the count columns it selects the "Ascending" enum
                // value. Unknown columns leave SortField unchanged, and the page number is kept.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "username":
                        if (!enableSort)
                            this.SortField = BlockedSortOn.BlockedUserNameAlphabetical;
                        else
                            this.SortField = BlockedSortOn.BlockedUserNameAlphabeticalDescending;
                        break;
                    case "numberofsites":
                        if (enableSort)
                            this.SortField = BlockedSortOn.NumberOfSitesAscending;
                        else
                            this.SortField = BlockedSortOn.NumberOfSitesDescending;
                        break;
                    case "numberofpolicies":
                        if (enableSort)
                            this.SortField = BlockedSortOn.NumberOfPoliciesAscending;
                        else
                            this.SortField = BlockedSortOn.NumberOfPoliciesDescending;
                        break;
                    case "numberofbreaches":
                        if (enableSort)
                            this.SortField = BlockedSortOn.NumberOfBreachesAscending;
                        else
                            this.SortField = BlockedSortOn.NumberOfBreachesDescending;
                        break;
                    default:
                        break;
                }
                PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
            }
            catch (Exception ex)
            {
                // Errors here are only logged, so the grid keeps its previous contents.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }


        }
        #endregion
        #region Export

        /// <summary>
        /// Refresh button click eventhandler
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event Arguments passed when the event is raised.</param>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            // Reloads the same page, sort and dates, picking up new data from the service.
            this.PopulateGrid(this.SortField, this.dtDateFrom.SelectedDate.Value, this.dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Casts each BlockedUser to ICsvObj for ConvertAll; if the cast fails, the exception is
        /// caught by the export handler.
        /// </summary>
        private ICsvObj UserToICsvObj(BlockedUser user)
        {
            ICsvObj obj = (ICsvObj)user;
            return obj;
        }
        protected void btnExportCSV_Click(object sender, EventArgs e)
        {           
            // Uses the same per-call channel registration and cleanup as PopulateGrid.
            IpcClientChannel myTcpChannel = new IpcClientChannel();
            ChannelHelper.RegisterChannel(myTcpChannel);

            try
            {
                IDBCore testObject = (IDBCore)Activator.GetObject(typeof(IDBCore), @"ipc://WMonDataService/DBCore");

                // Passes -1 as page number and page size instead of the current paging values, so
                // the export is not tied to the page on screen.
                IBlockedUserReport userReport = testObject.GetBlockedUserReport(this.policyName, this.policyType, this.categoryName, SortField, this.dtDateFrom.SelectedDate.Value, this.dtDateTo.SelectedDate.Value, -1, -1);
                if (userReport.BlockedUserList.Count > 0)
                {
                    CSVExporter csvExporter = new CSVExporter();
                    List<ICsvObj> lstICsvObj = userReport.BlockedUserList.ConvertAll<ICsvObj>(this.UserToICsvObj);
                    // Only the user name is hashed here; the rows go to the exporter with their
                    // other fields as returned.
                    if (AnonymizationHelper.AnonymizationEnabled(this.Context))
                    {
                        foreach (ICsvObj item in lstICsvObj)
                        {
                            ((BlockedUser)item).UserName = AnonymizationHelper.HashUser(((BlockedUser)item).UserName);
                        }
                    }
                    // The file name embeds the short date strings, and the report itself is passed
                    // as the ICsv argument.
                    csvExporter.ExportGridToCSV(string.Format("BlockedUserReport-{0}TO{1}.csv", this.dtDateFrom.SelectedDate.Value.ToShortDateString(), this.dtDateTo.SelectedDate.Value.ToShortDateString()), (ICsv)userReport, lstICsvObj);
                }
                else
                {
                    ShowError(string.Format("No data found from {0} to {1}.", this.dtDateFrom.SelectedDate.Value.ToShortDateString(), this.dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception ex)
            {
                // The error is logged before the message is shown, so the log keeps the cause even
                // though the page displays only a generic service message.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                // If ASP traps this for any reason CSV export breaks, so smooth it out.
                ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                HideControls();
            }
            finally
            {
                ChannelHelper.UnregisterChannel(myTcpChannel);
            }          
        }
        #endregion
        #region Chart
        protected void chkShowCharts_CheckedChanged(object sender, EventArgs e)
        {
           
        }
        #endregion
        #region Pager
        /// <summary>
        /// Go button click event handler.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event Arguments passed when the event is raised.</param>
        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            //Go button click event handler.
            int go_pageNumber = 0;
            // A number outside 1..totalPages, or text that does not parse, leaves the page
            // unchanged but still reloads. For example, with 5 pages, entering 7 redisplays the
            // current page.
            int go_totalPages;
            if (Int32.TryParse(this.txtCurrentPage.Text, out go_pageNumber))
            {
                go_totalPages = totalPages;
                if (go_pageNumber <= go_totalPages && go_pageNumber >= 1)
                {
                    this.pageNumber = go_pageNumber;
                }
            }
            this.PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }


        /// <summary>
        /// First page button click event handler.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event Arguments passed when the event is raised.</param>
        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            // Jumps to page 1 and reloads.
            this.pageNumber = 1;
            this.PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }


        /// <summary>
        /// Previous page button click event handler.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event Arguments passed when the event is raised.</param>
        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            // Stops at page 1, so Previous on the first page just reloads it.
            if (this.pageNumber > 1)
            {
                this.pageNumber = this.pageNumber - 1;
            }
            this.PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }


        /// <summary>
        /// Next page button click event handler.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event Arguments passed when the event is raised.</param>
        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            // Stops at the last known page, so Next on the last page just reloads it.
            if (this.pageNumber < this.totalPages)
            {
                this.pageNumber = this.pageNumber + 1;
            }
            this.PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }


        /// <summary>
        /// Last page button click event handler.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event Arguments passed when the event is raised.</param>
        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            // Uses the page count stored by the previous load.
            this.pageNumber = totalPages;
            this.PopulateGrid(this.SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        #endregion
        #region Error
        /// <summary>
        /// Displays the error message.
        /// </summary>
        /// <param name="p_sErrorMessage">Error message to be displayed.</param>
        private void ShowError(string p_sErrorMessage)
        {
            // The message is trimmed and the error panel is shown.
            this.lblError.Text = p_sErrorMessage.Trim();
            this.pnlError.Visible = true;
        }

        /// <summary>
        /// Called at the start of every Page_Load, so an error lasts for one response only.
        /// </summary>
        private void HideError()
        {
            this.lblError.Text = string.Empty;
            this.pnlError.Visible = false;
        }

        /// <summary>
        /// Only called when we specifically know no data was found.
        /// </summary>
        private void HideControls()
        {
            // The export button is disabled through client script that looks it up by the id
            // 'btnExportCSV', so its rendered client id must equal that string.
            this.RadGrid.Visible = false;
            this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=true");
            pnlPaging.Visible = false;
        }
        
        /// <summary>
        /// Runs on every Page_Load; a later HideControls in the same request adds the disabling
        /// script after this one.
        /// </summary>
        private void ShowControls()
        {          
            this.RadGrid.Visible = true;
            this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=false");
            pnlPaging.Visible = true;           
        }
        #endregion
        #region Back button
           protected void btnBack_Click(object sender, EventArgs e)
        {
            // Redirects only to a local URL, so a BackUrl pointing off-site does nothing when
            // clicked.
            string backUrl = Request["BackUrl"];
            if (IsLocalUrl(backUrl))
            {
                Response.Redirect(backUrl);
            }
        }

        private static bool IsLocalUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }
            if (url[0] == '/')
            {
                return url.Length == 1 || (url[1] != '/' && url[1] != '\\');
            }
            return url.Length > 1 && url[0] == '~' && url[1] == '/';
        }
        #endregion
        #endregion
        #region Dropdownlist
        /// <summary>
        /// Drop down list event handler to set the date.
        /// </summary>
        /// <param name="sender">Object which raised the event.</param>
        /// <param name="e">Event Arguments passed when the event is raised.</param>
        protected void ddlRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The selected value is parsed as the ReportRangeType number.
            ReportRangeType newRange = (ReportRangeType)int.Parse(ddlRange.SelectedValue);
            switch (newRange)
            {
                // The preset ranges count today as one of their days. Today sets both pickers to
                // now, Last7Days starts 6 days back and Last30Days starts 29 days back. Custom
                // keeps the current picker dates.
                case ReportRangeType.Today:
                    ReportsRange.RangeType = ReportRangeType.Today;
                    this.dtDateFrom.SelectedDate = DateTime.Now;
                    this.dtDateTo.SelectedDate = DateTime.Now;
                    break;
                case ReportRangeType.Last7Days:
                    ReportsRange.RangeType = ReportRangeType.Last7Days;
                    this.dtDateFrom.SelectedDate = DateTime.Now.AddDays(-6);
                    this.dtDateTo.SelectedDate = DateTime.Now;
                    break;
                case ReportRangeType.Last30Days:
                    ReportsRange.RangeType = ReportRangeType.Last30Days;
                    this.dtDateFrom.SelectedDate = DateTime.Now.AddDays(-29);
                    this.dtDateTo.SelectedDate = DateTime.Now;
                    break;
                case ReportRangeType.Custom:
                    ReportsRange.RangeType = ReportRangeType.Custom;
                    break;
                default:
                    break;
            }
            // Date pickers are shown only for a custom range.
            if (ReportsRange.RangeType != ReportRangeType.Custom)
            {
                ChangeDateControlsVisibility(false);
            }
            else
            {
                ChangeDateControlsVisibility(true);
            }
            // Reuses the Apply handler with null arguments, which it never reads, to validate the
            // range, store it in ReportsRange and reload from page 1.
            btnApplyDate_Click(null, null);
        }


        /// <summary>
        /// Changes the visibility of controls.
        /// </summary>
        /// <param name="visible">Visibility.</param>
        private void ChangeDateControlsVisibility(bool visible)
        {
            // The chained assignment sets all four date label and picker panels to the same
            // visibility.
            this.pnlTogglelblFromVisibility.Visible =
                this.pnlToggledtDateFromVisibility.Visible =
                this.pnlTogglelblToVisibility.Visible =
                this.pnlToggledtDateToVisibility.Visible = visible;
        }
        #endregion

    }
}
