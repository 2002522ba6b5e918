/*
 * Code-behind for a web report page that lists blocked policies for a date range, optionally
 * narrowed by user, category and policy type values that arrive in the query string. Filters,
 * paging and sort state are kept in hidden input fields so they survive postbacks, and every data
 * load or export opens an IPC client channel, calls the data service through a remoting proxy and
 * unregisters the channel in a finally block. Paging buttons, sort clicks, refresh, date changes
 * and range changes all adjust that hidden state and then reload through PopulateGrid. Context
 * menu clicks send the browser to related report pages with a query string built from the current
 * filters and a back URL to this page.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Collections.Generic;
using Telerik.Web.UI;
using System.Drawing.Imaging;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.GUI.Helpers;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class BlockedPolicyReport : ReportPage
    {
        #region Properties

        /// <summary>
        /// Colon-separated chain of page names, such as "Users:Categories". ParseQueryString reads
        /// it to build the title, and BuildQueryString extends it for the next page.
        /// </summary>
        private string fromPage
        {
            get { return hFromPage.Value; }
            set { hFromPage.Value = value; }
        }

        private string policyType
        {
            get { return hPolicyTypeName.Value; }
            set { hPolicyTypeName.Value = value; }
        }

        private string userName
        {
            get { return hUserName.Value; }
            set { hUserName.Value = value; }
        }

        private string categoryName
        {
            get { return hCategoryName.Value; }
            set { hCategoryName.Value = value; }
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
        /// Convert.ToInt32 on an empty string throws FormatException, so hPageNumber is set to "1"
        /// in Page_Load before PopulateGrid first reads this.
        /// </summary>
        private int pageNumber
        {
            get { return Convert.ToInt32(hPageNumber.Value); }
            set { hPageNumber.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Only PopulateGrid writes this, from the service result. The Next, Go and Last handlers
        /// read it, so they depend on an earlier load having stored a number.
        /// </summary>
        private int totalPages
        {
            get { return Convert.ToInt32(hTotalPages.Value); }
            set { hTotalPages.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Written once, on the first load, from the configuration database, and then sent back
        /// with every postback.
        /// </summary>
        private int recordsPerPage
        {
            get { return Convert.ToInt32(hRecordsPerPage.Value); }
            set { hRecordsPerPage.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Stored as the enum's Int16 value in text form. An empty field falls back to
        /// policyNameAscending, so reads before the first write still return a valid sort.
        /// </summary>
        private BlockedSortOn SortField
        {
            get
            {
                if (sortOnField.Value == "")
                    return BlockedSortOn.policyNameAscending;
                else
                {
                    return (BlockedSortOn)Convert.ToInt16(sortOnField.Value);
                }
            }
            set { sortOnField.Value = Convert.ToInt16(value).ToString(); }
        }

        #endregion Properties

        #region Page Events

        /// <summary>
        /// HideError and ShowControls run on every request, so a message or hidden grid from the
        /// last request does not carry over. Only the first non-callback load sets up defaults and
        /// runs the query.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {

            HideError();
            ShowControls();
            if (!IsPostBack && !IsCallback)
            {
                recordsPerPage = ConfigurationHelper.GetRecordsPerPage(DBHelper.GetConfigurationDBPath(Request));
                SortField = BlockedSortOn.policyNameAscending;

                ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
                dtDateFrom.SelectedDate = ReportsRange.StartDate;
                dtDateTo.SelectedDate = ReportsRange.EndDate;

                // The From and To pickers are shown only for a Custom range. Preset ranges fill
                // the dates themselves.
                if (ReportsRange.RangeType != ReportRangeType.Custom)
                {
                    //turn off the controls 
                    ChangeDateControlsVisibility(false);
                }
                else
                {
                    //turn on the controls
                    ChangeDateControlsVisibility(true);
                }

                // Must follow the picker setup above so that DateFrom and DateTo in the query
                // string override the stored range.
                ParseQueryString();

                //set these from the date fields in case the query string started us off 
                //elsewhere and we want to keep the dates from there
                dateFrom = dtDateFrom.SelectedDate.Value.ToString();
                dateTo = dtDateTo.SelectedDate.Value.ToString();

                // Written straight to the hidden field because the pageNumber getter would try to
                // parse whatever is there now.
                hPageNumber.Value = "1";
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
                // Marks PolicyType ascending as the grid's current sort expression.
                // RadGrid_SortCommand compares SortExpressions[0] with the clicked column to
                // decide whether to toggle the order.
                Telerik.Web.UI.GridSortExpression exp = new Telerik.Web.UI.GridSortExpression();
                exp.FieldName = "PolicyType";
                exp.SetSortOrder("Ascending");
                RadGrid.MasterTableView.SortExpressions.AddSortExpression(exp);
                RadGrid.MasterTableView.Rebind();
            }
        }

        /// <summary>
        /// Request.Params also searches the form, cookies and server variables, not only the query
        /// string. Filters are read only when FromPage is present, and otherwise they stay empty.
        /// </summary>
        private void ParseQueryString()
        {
            if (!String.IsNullOrEmpty(Request.Params["BackUrl"]))
                btnBack.Visible = true;

            if (Request.Params["FromPage"] != null)
            {
                fromPage = Request.Params["FromPage"];
                if (Request.Params["CategoryName"] != null)
                    categoryName = Request.Params["CategoryName"].ToString();
                if (Request.Params["PolicyType"] != null)
                    policyType = Request.Params["PolicyType"].ToString();
                if (Request.Params["UserName"] != null)
                {
                    userName = Request.Params["UserName"].ToString();
                    //if Anonymization is ON, unhash the user name
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                        userName = AnonymizationHelper.UnHashUser(userName);
                }
                if (Request.Params["DateFrom"] != null)
                {
                    dateFrom = Request.Params["DateFrom"].ToString();
                    // Convert.ToDateTime parses with the server's current culture, and text that
                    // does not parse throws.
                    dtDateFrom.SelectedDate = Convert.ToDateTime(dateFrom);

                }
                if (Request.Params["DateTo"] != null)
                {
                    dateTo = Request.Params["DateTo"].ToString();
                    dtDateTo.SelectedDate = Convert.ToDateTime(dateTo);
                }

                // Example: "Users:Categories" gives two segments. The first is written as "User: x
                // -> " and the last, with finalAdd true, as "Category: y" without a spacer.
                string[] col = fromPage.Split(':');  //seperated by ':' we get columns
                bool finalAdd = true;
                for (int i = 0; i < col.Length; i++)
                {
                    finalAdd = i + 1 == col.Length;
                    PreparePageTitle(col[i], finalAdd);
                }

                // Runs only when FromPage was supplied, after the filters above have been set.
                PrepareContextMenu();
            }
        }

        /// <summary>
        /// Drops the drill-down entry for any filter that is already applied. The texts must match
        /// the case labels in RadMenu1_ItemClick.
        /// </summary>
        private void PrepareContextMenu()
        {
            if (!categoryName.Equals(""))
                RadMenu1.Items.Remove(RadMenu1.Items.FindItemByText("View Blocked Categories"));

            if (!userName.Equals(""))
                RadMenu1.Items.Remove(RadMenu1.Items.FindItemByText("View Blocked Users"));
        }

        /// <summary>
        /// Appends one segment to the filter title. Values are HTML-encoded because the label
        /// renders its text as markup, and unknown page names add nothing.
        /// </summary>
        private void PreparePageTitle(string pageFrom, bool finalAdd)
        {
            string spacer = " -> ";
            if (finalAdd)
                spacer = "";

            switch (pageFrom)
            {
                case "PolicyTypes":
                    lblFilterTitle.Text = lblFilterTitle.Text + string.Format("Policy Type: {0}{1}", HttpUtility.HtmlEncode(policyType), spacer);
                    break;
                case "Users":
                    //if AnonymizationIsON then hash the user name
                    string displayLabel = userName;
                    // The stored name is plain text after ParseQueryString, so it is hashed again
                    // for display, matching what is sent in links.
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                        displayLabel = AnonymizationHelper.HashUser(userName);

                    lblFilterTitle.Text = lblFilterTitle.Text + string.Format("User: {0}{1}", HttpUtility.HtmlEncode(displayLabel), spacer);
                    break;
                case "Categories":
                    lblFilterTitle.Text = lblFilterTitle.Text + string.Format("Category: {0}{1}", HttpUtility.HtmlEncode(categoryName), spacer);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Also called by ddlRange_SelectedIndexChanged with null arguments. A lifted comparison
        /// that involves a null date yields false, so the else branch runs.
        /// </summary>
        protected void btnApplyDate_Click(object sender, EventArgs e)
        {
            //make sure we specified a valid range before running the report 
            if (dtDateFrom.SelectedDate > dtDateTo.SelectedDate)
            {
                ShowError("'From' date cannot be after the 'To' date.");
                pnlPaging.Visible = false;
            }
            else
            {
                // Writes the range back to ReportsRange, which Page_Load uses to set up the
                // pickers on a later first load. The page resets to 1 because a new range may have
                // fewer pages.
                ReportsRange.StartDate = dtDateFrom.SelectedDate.Value;
                ReportsRange.EndDate = dtDateTo.SelectedDate.Value;
                pageNumber = 1;
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
            }
        }
        #endregion Page Events

        /// <summary>
        /// The row index comes from a posted form field. Convert.ToInt32 turns a missing value
        /// (null) into 0, the first row. Navigation is done by script added to the AJAX response.
        /// </summary>
        protected void RadMenu1_ItemClick(object sender, RadMenuEventArgs e)
        {
            int rowIndex = Convert.ToInt32(Request.Form["radGridClickedRowIndex"]);

            //go back top the appropriate information based on the item selected 
            switch (e.Item.Text)
            {
                case "View Blocked Users":
                    // Cells[3] and Cells[2] are passed as the policy name and policy type, so the
                    // cell order must match the grid's column layout.
                    RadAjaxManager.ResponseScripts.Add("window.location = \"BlockedUserReport.aspx" + BuildQueryString(((TableRow)RadGrid.Items[rowIndex]).Cells[3].Text,((TableRow)RadGrid.Items[rowIndex]).Cells[2].Text) + "\";");
                    break;
                case "View Blocked Categories":
                    RadAjaxManager.ResponseScripts.Add("window.location = \"BlockedCategoryReport.aspx" + BuildQueryString(((TableRow)RadGrid.Items[rowIndex]).Cells[3].Text, ((TableRow)RadGrid.Items[rowIndex]).Cells[2].Text) + "\";");
                    break;
                case "View Blocked Activity Log":
                    RadAjaxManager.ResponseScripts.Add("window.location = \"BlockedActivityLog.aspx" + BuildQueryString(((TableRow)RadGrid.Items[rowIndex]).Cells[3].Text, ((TableRow)RadGrid.Items[rowIndex]).Cells[2].Text) + "\";");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Example: with fromPage "Users", this gives
        /// "?FromPage=Users%3aPolicies&amp;PolicyName=...". With an empty fromPage it gives
        /// "?FromPage=Policies". The chain lets the target page build its title.
        /// </summary>
        private string BuildQueryString(string PolicyName, string PolicyT)
        {
            string queryString = String.Format("?FromPage={0}", HttpUtility.UrlEncode(fromPage));
            if (!fromPage.Equals(""))
                queryString = queryString + HttpUtility.UrlEncode(":");

            queryString = queryString + "Policies";
            queryString = queryString + String.Format("&PolicyName={0}", HttpUtility.UrlEncode(PolicyName));

            if (!categoryName.Equals(""))
                queryString = queryString + String.Format("&CategoryName={0}", HttpUtility.UrlEncode(categoryName));

            if (!userName.Equals(""))
            {
                //if Anonymization is ON, hash the user name
                string displayLabel = userName;
                if (AnonymizationHelper.AnonymizationEnabled(Context))
                    displayLabel = AnonymizationHelper.HashUser(userName);

                queryString = queryString + String.Format("&UserName={0}", HttpUtility.UrlEncode(displayLabel));
            }

            // The parameter is added only when this page has a policy type filter, but its value
            // is the clicked row's type, not the stored filter.
            if (!policyType.Equals(""))
                queryString = queryString + String.Format("&PolicyType={0}", HttpUtility.UrlEncode(PolicyT));

            // Short date strings use the server culture, which ParseQueryString parses back with
            // Convert.ToDateTime.
            queryString = queryString + String.Format("&DateFrom={0}", HttpUtility.UrlEncode(dtDateFrom.SelectedDate.Value.ToShortDateString()));
            queryString = queryString + String.Format("&DateTo={0}", HttpUtility.UrlEncode(dtDateTo.SelectedDate.Value.ToShortDateString()));

            // Add a redirect url to the URL. 
            String path = Request.Url.PathAndQuery;
            // The current path and query become BackUrl, which btnBack_Click accepts only when
            // IsLocalUrl passes.
            queryString += String.Format("&BackUrl={0}", HttpUtility.UrlEncode(path));

            return queryString;
        }

        private void PopulateGrid(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo)
        {
            // Each call registers its own IPC channel and unregisters it in finally, so no channel
            // stays registered after the request.
            var channel = new System.Runtime.Remoting.Channels.Ipc.IpcClientChannel();
            ChannelHelper.RegisterChannel(channel);

            try
            {
                //Create a proxy for the Server object.
                IDBCore dbCore = (IDBCore)(Activator.GetObject(
                           typeof(IDBCore), "ipc://WMonDataService/DBCore"));

                // The user name is lowercased before the query. The page number and page size come
                // from the hidden fields.
                IBlockedPolicyReport result = dbCore.GetBlockedPolicyReport(userName.ToLower(), policyType, categoryName, SortField, dtFrom, dtTo, pageNumber, recordsPerPage);
                RadGrid.DataSource = result.BlockedPolicyList;
                RadGrid.DataBind();

                totalPages = result.TotalPages;

                // Example: with one result page, totalPages is 1 and the paging panel is hidden.
                // With 5 pages it shows "1" of "5" on the first page.
                if (totalPages < 2)
                    pnlPaging.Visible = false;
                else
                {
                    pnlPaging.Visible = true;
                    lblCurrentPage.Text = pageNumber.ToString();
                    lblTotalPages.Text = totalPages.ToString();
                }

                // Runs after the paging update, so HideControls finally hides the paging panel and
                // the grid when no rows came back.
                if (result.BlockedPolicyList.Count < 1)
                {
                    ShowError(string.Format("No data found from {0} to {1}.", dtDateFrom.SelectedDate.Value.ToShortDateString(), dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception ex)
            {
                ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                HideControls();
            }
            finally
            {
                ChannelHelper.UnregisterChannel(channel);
            }
        }

        /// <summary>
        /// Cancels the grid's own sorting and reloads from the service with the matching
        /// BlockedSortOn value. The current page number is kept.
        /// </summary>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                e.Canceled = true;
                bool ASC = true;

                //depending on weather we click on an allready orderd field the order is reverted
                if (RadGrid.MasterTableView.SortExpressions.Count == 0 || RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression)
                {
                    GridSortExpression newSortExpr = new GridSortExpression();
                    newSortExpr.FieldName = e.SortExpression;
                    newSortExpr.SortOrder = GridSortOrder.Descending;
                    this.RadGrid.MasterTableView.SortExpressions.Clear();//keep in mind we do not handle multi column ordering in this example
                    this.RadGrid.MasterTableView.SortExpressions.AddSortExpression(newSortExpr);
                    // When this flag is true, the switch below picks the Descending member.
                    // Example: a first click on NumberOfUsers gives noOfUsersDescending.
                    ASC = true;
                }
                else
                {
                    GridSortExpression newSortExpr = new GridSortExpression();
                    newSortExpr.FieldName = e.SortExpression;                    
                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        ASC = false;
                        newSortExpr.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        ASC = true;
                        newSortExpr.SortOrder = GridSortOrder.Descending;
                    }
                    this.RadGrid.MasterTableView.SortExpressions.Clear();//keep in mind we do not handle multi column ordering in this example
                    this.RadGrid.MasterTableView.SortExpressions.AddSortExpression(newSortExpr);
                }

                // Matched against the lowercased command argument. An unknown column leaves
                // SortField unchanged.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "policyname":
                        if (!ASC)
                            SortField = BlockedSortOn.policyNameAscending;
                        else
                            SortField = BlockedSortOn.policyNameDescending;
                        break;
                    case "policytype":
                        if (!ASC)
                            SortField = BlockedSortOn.policyTypeAscending;
                        else
                            SortField = BlockedSortOn.policyTypeDescending;
                        break;
                    case "numberofusers":
                        if (!ASC)
                            SortField = BlockedSortOn.noOfUsersAscending;
                        else
                            SortField = BlockedSortOn.noOfUsersDescending;
                        break;
                    case "numberofbreaches":
                        if (!ASC)
                            SortField = BlockedSortOn.noOfBreachesAscending;
                        else
                            SortField = BlockedSortOn.noOfBreachesDescending;
                        break;
                    case "numberofsites":
                        if (!ASC)
                            SortField = BlockedSortOn.noOfSitesAscending;
                        else
                            SortField = BlockedSortOn.noOfSitesDescending;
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
        /// Reloads with the current page, sort and dates.
        /// </summary>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Converter for List.ConvertAll, which relies on BlockedPolicy being assignable to
        /// ICsvObj.
        /// </summary>
        private ICsvObj PolicyToICsvObj(BlockedPolicy policy)
        {
            return policy;
        }

        /// <summary>
        /// Uses the same channel pattern as PopulateGrid but passes -1 for the page number and page
        /// size, and sends the result to CSVExporter.
        /// </summary>
        protected void btnExportCSV_Click(object sender, EventArgs e)
        {
            var channel = new System.Runtime.Remoting.Channels.Ipc.IpcClientChannel();
            ChannelHelper.RegisterChannel(channel);

            try
            {
                //Create a proxy for the Server object.
                IDBCore dbCore = (IDBCore)(Activator.GetObject(
                           typeof(IDBCore), "ipc://WMonDataService/DBCore"));

                IBlockedPolicyReport result = dbCore.GetBlockedPolicyReport(userName.ToLower(), policyType, categoryName, SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value, -1, -1);
                if (result.BlockedPolicyList.Count > 0)
                {
                    CSVExporter csvEx = new CSVExporter();
                    List<ICsvObj> csvList = result.BlockedPolicyList.ConvertAll<ICsvObj>(PolicyToICsvObj);
                    // The cast to ICsv throws if the result does not implement it, and that
                    // exception goes to the catch below.
                    csvEx.ExportGridToCSV(string.Format("BlockedPolicyReport-{0}TO{1}.csv", dtDateFrom.SelectedDate.Value.ToShortDateString(), dtDateTo.SelectedDate.Value.ToShortDateString()), (ICsv)result, csvList);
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
        {

        }

        /// <summary>
        /// Accepts only a whole number from 1 to totalPages. Example: with 5 pages an entry of "7"
        /// keeps the current page, but the grid still reloads.
        /// </summary>
        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            int tempPage;

            if (int.TryParse(txtCurrentPage.Text, out tempPage) && tempPage <= totalPages && tempPage >= 1)
            {
                pageNumber = tempPage;
            }

            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            pageNumber = 1;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// The page number is clamped at 1 and at totalPages in the handler below, so these buttons
        /// never leave the range.
        /// </summary>
        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber > 1)
                pageNumber--;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber < totalPages)
                pageNumber++;

            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            pageNumber = totalPages;
            PopulateGrid(SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
        }

        #region Misc Functions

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
        /// The export button is disabled through client script. ShowControls adds the opposite
        /// script earlier in the same request, and the later script runs last, so this one takes
        /// effect.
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
        }

        #endregion Misc Functions

        #region Events

        /// <summary>
        /// Request's indexer searches the query string, form, cookies and server variables. A URL
        /// that is not local is ignored and no redirect happens.
        /// </summary>
        protected void btnBack_Click(object sender, EventArgs e)
        {
            string backUrl = Request["BackUrl"];
            if (IsLocalUrl(backUrl))
                Response.Redirect(backUrl);
        }

        private static bool IsLocalUrl(string url)
        {
            return !String.IsNullOrEmpty(url) && url[0] == '/'
                && (url.Length == 1 || (url[1] != '/' && url[1] != '\\'));
        }

        protected void ddlRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            //convert the lookup value from an integer to ReportRange type 
            ReportRangeType range = (ReportRangeType)int.Parse(ddlRange.SelectedValue);
            switch (range)
            {
                case ReportRangeType.Today:
                    ReportsRange.RangeType = ReportRangeType.Today;
                    dtDateFrom.SelectedDate = DateTime.Now;
                    dtDateTo.SelectedDate = DateTime.Now;
                    break;
                case ReportRangeType.Last7Days:
                    ReportsRange.RangeType = ReportRangeType.Last7Days;
                    // AddDays(-6) plus today gives seven calendar days. The 30-day case uses -29
                    // in the same way.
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
                //turn off the controls 
                ChangeDateControlsVisibility(false);
            }
            else
            {
                //turn on the controls
                ChangeDateControlsVisibility(true);
            }
            // Reloads the grid straight away, with the same From/To check as the Apply button.
            btnApplyDate_Click(null, null);
        }

        #endregion Events

        /// <summary>
        /// The chained assignment sets all four label and picker panels to the same visibility.
        /// </summary>
        private void ChangeDateControlsVisibility(bool visible)
        {
            pnlTogglelblFromVisibility.Visible = pnlToggledtDateFromVisibility.Visible
                = pnlTogglelblToVisibility.Visible = pnlToggledtDateToVisibility.Visible = visible;
        }
    }
}
