using System;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using System.Runtime.Remoting.Channels.Ipc;
using LANDETRO.WebMonitor.GUI.Helpers;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Collections.Generic;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// This class implements the Blocked Category Report page logic.
    /// </summary>
    public partial class BlockedCategoryReport : ReportPage
    {
        /// <summary>
        /// from which page came the request of this page
        /// </summary>
        private string fromPage
        {
            get { return hFromPage.Value; }
            set { hFromPage.Value = value; }
        }

        /// <summary>
        /// the policy type
        /// </summary>
        private string policyType
        {
            get { return hPolicyTypeName.Value; }
            set { hPolicyTypeName.Value = value; }
        }

        /// <summary>
        /// user name
        /// </summary>
        private string userName
        {
            get { return hUserName.Value; }
            set { hUserName.Value = value; }
        }

        /// <summary>
        /// policy name
        /// </summary>
        private string policyName
        {
            get { return hPolicyName.Value; }
            set { hPolicyName.Value = value; }
        }

        /// <summary>
        /// date from
        /// </summary>
        private string dateFrom
        {
            get { return hDateFrom.Value; }
            set { hDateFrom.Value = value; }
        }

        /// <summary>
        /// date to
        /// </summary>
        private string dateTo
        {
            get { return hDateTo.Value; }
            set { hDateTo.Value = value; }
        }

        /// <summary>
        /// page number
        /// </summary>
        private int pageNumber
        {
            // The value lives in a hidden input so it survives postbacks. A non-numeric value
            // would make Convert.ToInt32 throw.
            get { return Convert.ToInt32(hPageNumber.Value); }
            set { hPageNumber.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// total pages
        /// </summary>
        private int totalPages
        {
            get { return Convert.ToInt32(hTotalPages.Value); }
            set { hTotalPages.Value = Convert.ToString(value); }
        }
		
		/// <summary>
        /// Contains the number of records to be shown.
        /// </summary>
        private int recordsPerPage
        {
            get { return Convert.ToInt32(hRecordsPerPage.Value);}
            set { hRecordsPerPage.Value = Convert.ToString(value);}
        }

        /// <summary>
        /// the field on which to sort
        /// </summary>
        private BlockedSortOn SortField
        {
            get
            {
                // An empty hidden field, as on a request before a sort was stored, falls back to
                // CategoryName.
                if (sortOnField.Value == "")
                    return BlockedSortOn.CategoryName;
                else
                    return (BlockedSortOn)Convert.ToInt16(sortOnField.Value);
            }
            set
            {
                // The enum is stored as its numeric value so the getter can cast it back.
                sortOnField.Value = (Convert.ToInt16(value)).ToString() ;
            }
        }

        #region Events
        /// <summary>
        /// Checks if this is the first time the page is loaded.
        /// If so, this function initializes the page with the received data.
        /// Else, it does nothing.
        /// </summary>
        /// <param name="sender">The object which raised the event.</param>
        /// <param name="e">The arguments for the event.</param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The error is cleared and the controls shown on every request. Later steps in the
            // same request may hide them again.
            HideError();       
            ShowControls();
            if (!Page.IsPostBack && !Page.IsCallback)
            {
                // The page size is read from configuration once and kept in a hidden field for
                // later postbacks.
                recordsPerPage = ConfigurationHelper.GetRecordsPerPage(DBHelper.GetConfigurationDBPath(Request));
                
                SortField = BlockedSortOn.CategoryName;

                // set the range and the dates from the saved report range
                ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
                dtDateFrom.SelectedDate = ReportsRange.StartDate;
                dtDateTo.SelectedDate = ReportsRange.EndDate;
                //in case the range type is custom,show the date controls
                if (ReportsRange.RangeType != ReportRangeType.Custom)
                {
                    ChangeDateControlsVisibility(false);
                }
                else
                {
                    ChangeDateControlsVisibility(true);
                }

                // This runs after the saved range is applied, so DateFrom and DateTo in the query
                // string override it. It must also run before the hidden date fields below are
                // filled.
                ParseQueryString();
                // SelectedDate is nullable, and .Value throws if a picker ended up with no date.
                dateFrom = dtDateFrom.SelectedDate.Value.ToString();
                dateTo = dtDateTo.SelectedDate.Value.ToString();
                // The page number must be set before PopulateGrid, which reads it through
                // pageNumber. A fresh load always starts at page 1.
                hPageNumber.Value = "1";
            
                //populate grid with data
                PopulateGrid(SortField, dtDateFrom.SelectedDate.Value,dtDateTo.SelectedDate.Value);
                //add default sorting
                GridSortExpression sortExpression = new GridSortExpression();
                // This only sets the grid's header arrow. The data was already ordered by
                // SortField in the service call above.
                sortExpression.FieldName = "CategoryName";
                sortExpression.SetSortOrder("Ascending");
                RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpression);
                RadGrid.MasterTableView.Rebind();
            }
        }

        /// <summary>
        /// Parses the querystring from the URL.
        /// </summary>
        private void ParseQueryString()
        {
            // if backurl is specified in query string
            // show back button
            if (!String.IsNullOrEmpty(Request.Params["BackUrl"]))
            {
                btnBack.Visible = true;
            }

            if (Request.Params["FromPage"] != null)
            {
                fromPage = Request.Params["FromPage"];//Depending on the report you were thay have different data to use in the querystring for filters
                if (Request.Params["PolicyName"] != null)
                {
                    policyName = Request.Params["PolicyName"].ToString();
                }

                if (Request.Params["PolicyType"] != null)
                {
                    policyType = Request.Params["PolicyType"].ToString();
                }
                
                if (Request.Params["UserName"] != null)
                {
                    userName = Request.Params["UserName"].ToString();
                    //if Anonymization is enabled
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        // User names arrive hashed when anonymization is on and are kept in plain
                        // form in the hidden field. They are hashed again whenever shown or passed
                        // on.
                        userName = AnonymizationHelper.UnHashUser(userName);
                    }
                }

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
                
                
                // FromPage holds the navigation chain separated by ':'. For example,
                // "Policies:Users" gives the title "Policy: P -> User: U", because only the last
                // entry has no arrow.
                string[] allPages = fromPage.Split(':');
                bool finalAdd = true;
                for (int a = 0; a < allPages.Length; a++)
                {
                    if (a + 1 == allPages.Length)
                        finalAdd = true;
                    else
                        finalAdd = false;
                    PreparePageTitle(allPages[a],finalAdd);
                }
                //Remove the view users entry from the context menu when filtering on a user.
               PrepareContextMenu();

            }
        }

        /// <summary>
        /// Removes the view blocked users entry from the RadMenu when a user filter is set
        /// </summary>
        private void PrepareContextMenu()
        {
            // The hidden field is empty unless a UserName came in the query string. With a user
            // filter set, the per-category user list would only hold that one user, so the menu
            // entry is removed.
            if (!userName.Equals(""))
            {
                RadMenu1.Items.Remove(RadMenu1.Items.FindItemByText("View Blocked Users"));
                
            }
        }

        /// <summary>
        /// Add the filter title based on the filter type
        /// </summary>
        /// <param name="pageFrom">from which page</param>
        /// <param name="finalAdd">is this the final add in sequence,if false:add "->" between them,o,w: add nothing</param>
        private void PreparePageTitle(string pageFrom, bool finalAdd)
        {
            string addition = " -> ";
            if (finalAdd)
            {
                addition = "";
            }

            switch (pageFrom)
            {
                case "Policies":
                    lblFilterTitle.Text += String.Format("Policy: {0}{1}", HttpUtility.HtmlEncode(policyName), addition);
                    break;

                case "Users":
                    string userN = userName;
                    //if Anonymization is enabled
                    if (AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        userN = AnonymizationHelper.HashUser(userName);
                    }
                    lblFilterTitle.Text += String.Format("User: {0}{1}", HttpUtility.HtmlEncode(userN), addition);
                    break;

                case "PolicyTypes":
                    lblFilterTitle.Text += String.Format("Policy Type: {0}{1}", HttpUtility.HtmlEncode(policyType), addition);
                    break;
            }
        }

        /// <summary>
        /// Date selection is used to filter on date when the user is clicking the apply button after selecting the starting range
        /// </summary>
        /// <param name="sender">this button</param>
        /// <param name="e">button click</param>
        protected void btnApplyDate_Click(object sender, EventArgs e)
        {
            // Equal dates are allowed and select a single day.
            if (dtDateFrom.SelectedDate.Value <= dtDateTo.SelectedDate.Value)
            {
                //Before populating the grid with new data ,we need to save the session variables to identify the range
                ReportsRange.StartDate = dtDateFrom.SelectedDate.Value;
                // The chosen dates are saved in ReportsRange so other report pages start from the
                // same range.
                ReportsRange.EndDate = dtDateTo.SelectedDate.Value;
                pageNumber = 1;
                PopulateGrid(SortField,dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value);
            }
            else
            {
                //show error message
                ShowError("'From' date cannot be after the 'To' date.");
                // After an invalid range, the pager is hidden while the grid keeps its earlier
                // rows.
                pnlPaging.Visible = false;
            }
        }


        protected void RadMenu1_ItemClick(object sender, RadMenuEventArgs e)
        {
            //get the row clicked on the grid
            int clickedIndex = Convert.ToInt32(Request.Form["radGridClickedRowIndex"]);
            switch (e.Item.Text)
            {
                case "View Blocked Users":

                    RadAjaxManager.ResponseScripts.Add(String.Format("window.location = \"BlockedUserReport.aspx{0}\";", BuildQueryString(((TableRow)RadGrid.Items[clickedIndex]).Cells[2].Text)));
                    break;
                case "View Blocked Activity Log":

                    RadAjaxManager.ResponseScripts.Add(String.Format("window.location = \"BlockedActivityLog.aspx{0}\";", BuildQueryString(((TableRow)RadGrid.Items[clickedIndex]).Cells[2].Text)));
                    break;
            }
        }

        /// <summary>
        /// Build a query string to pass to another page
        /// </summary>
        /// <param name="categoryName">category name</param>
        /// <returns>Return the query string</returns>
        private string BuildQueryString(string categoryName)
        {
            string query = String.Format("?FromPage={0}", HttpUtility.UrlEncode(fromPage));

            if (!fromPage.Equals(""))
            {
                // The chain is extended with "Categories" so the next page knows the path. A
                // FromPage of "Users" becomes "Users%3aCategories" in the URL, and an empty
                // FromPage becomes just "Categories".
                query += HttpUtility.UrlEncode(":");
            }
            query += "Categories";

            query += String.Format("&CategoryName={0}", HttpUtility.UrlEncode(categoryName));

            if (!policyName.Equals(""))
            {
                query += String.Format("&PolicyName={0}", HttpUtility.UrlEncode(policyName));
            }

            if (!userName.Equals(""))
            {
                string userN = userName;
                //if Anonymization is enabled
                if (AnonymizationHelper.AnonymizationEnabled(Context))
                {
                    // The name is re-hashed before it leaves the page, so the plain name never
                    // appears in the outgoing query string.
                    userN = AnonymizationHelper.HashUser(userName);
                }
                query += String.Format("&UserName={0}", HttpUtility.UrlEncode(userN));
            }

            if (!policyType.Equals(""))
            {
                query += String.Format("&PolicyType={0}", HttpUtility.UrlEncode(policyType));
            }
            
            // Dates are passed as short date strings in the server's culture. ParseQueryString
            // reads them back with Convert.ToDateTime in that same culture.
            query += String.Format("&DateFrom={0}", HttpUtility.UrlEncode(dtDateFrom.SelectedDate.Value.ToShortDateString()));
            query += String.Format("&DateTo={0}", HttpUtility.UrlEncode(dtDateTo.SelectedDate.Value.ToShortDateString()));
            
            // The current path and query, including any BackUrl it carries, become the next page's
            // BackUrl. Each step back returns to the exact filtered view.
            string backUrl = Request.Url.PathAndQuery;
            query += String.Format("&BackUrl={0}", HttpUtility.UrlEncode(backUrl));
            
            return query;
        }

        /// <summary>
        /// Populate the grid
        /// </summary>
        /// <param name="sortField">the sort field</param>
        private void PopulateGrid(BlockedSortOn sortField,DateTime dtFrom,DateTime dtTo)
        {
            // A client channel is registered for each call and always unregistered in finally,
            // even when the remote call fails.
            IpcClientChannel chan = new IpcClientChannel();
            //Register the channel to be able to call any methods on server
            ChannelHelper.RegisterChannel(chan);
            try
            {
                //Create object instance and connect it using remoting to the class which is hosted in the Remoting Service 
                IDBCore DBCoreService = (IDBCore)Activator.GetObject(
                           typeof(IDBCore), "ipc://WMonDataService/DBCore");

                // Get the data requested in the class of type IBlockedCategoryReport
                IBlockedCategoryReport data = DBCoreService.GetBlockedCategoryReport(policyName, policyType, userName.ToLower(), SortField, dtFrom, dtTo, pageNumber, recordsPerPage);

               
                RadGrid.DataSource = data.BlockedCategoryList;
                RadGrid.DataBind();

                totalPages = data.TotalPages;

                // With zero or one page there is nothing to navigate, so the pager is hidden.
                if (totalPages < 2)
                {
                    pnlPaging.Visible = false;
                }
                else
                {
                    pnlPaging.Visible = true;
                    lblCurrentPage.Text = pageNumber.ToString();
                    lblTotalPages.Text = totalPages.ToString();
                }

                // An empty result shows the date range in the message and hides the grid, pager
                // and export button.
                if (data.BlockedCategoryList.Count < 1)
                {
                    ShowError(String.Format("No data found from {0} to {1}.",dtDateFrom.SelectedDate.Value.ToShortDateString(),dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception exc)
            {
                // Any failure, including the remoting service being down, is logged, and the grid
                // is hidden instead of the error being passed up.
                ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                DebugHelper.LogError(exc,"LANDETRO.WebMonitor.GUI");
                HideControls();
            }
            finally
            {
                //unregister the channel
                ChannelHelper.UnregisterChannel(chan);
            }
        }

        /// <summary>
        /// Sort grid depending on the clicked field
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                //Cancel the default request
                e.Canceled = true;
                bool isAscending = true;

                Telerik.Web.UI.GridSortExpression sortExpression;
                // This branch handles a first click on a column, or a different column than the
                // current one. The grid's arrow is set to Descending, but isAscending stays true,
                // so the service gets the matching "...Asc" member.
                if (RadGrid.MasterTableView.SortExpressions.Count == 0 || RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression)
                {
                    sortExpression = new GridSortExpression();
                    sortExpression.FieldName = e.SortExpression;
                    sortExpression.SortOrder = GridSortOrder.Descending;
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpression);
                    isAscending = true;

                }
                else
                {
                    sortExpression = new GridSortExpression();
                    sortExpression.FieldName = e.SortExpression;
                    // The grid reports the order it would switch to. That order is inverted into
                    // isAscending: an Ascending NewSortOrder sends the plain member, and a
                    // Descending one sends the "...Asc" member.
                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        isAscending = false;
                        sortExpression.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        isAscending = true;
                        sortExpression.SortOrder = GridSortOrder.Descending;
                    }
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpression);
                }
                // The column's CommandArgument, compared in lower case, picks the enum member. An
                // unknown argument leaves SortField unchanged, and the grid is reloaded with the
                // previous order.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "categoryname": if (!isAscending) SortField = BlockedSortOn.CategoryName; else SortField = BlockedSortOn.CategoryNameAsc; break;
                    case "numberofusers": if (!isAscending) SortField = BlockedSortOn.NumberOfUsers; else SortField = BlockedSortOn.NumberOfUsersAsc; break;
                    case "numberofbreaches": if (!isAscending) SortField = BlockedSortOn.NumberOfBreaches; else SortField = BlockedSortOn.NumberOfBreachesAsc; break;
                    case "numberofpolicies": if (!isAscending) SortField = BlockedSortOn.NumberOfPolicies; else SortField = BlockedSortOn.NumberOfPoliciesAsc; break;
                    case "numberofsites": if (!isAscending) SortField = BlockedSortOn.NumberOfSites; else SortField = BlockedSortOn.NumberOfSitesAsc; break;
                }
                PopulateGrid(SortField,dtDateFrom.SelectedDate.Value,dtDateTo.SelectedDate.Value);
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }
        #region refresh button

        /// <summary>
        /// Refresh button is clicked
        /// </summary>
        /// <param name="sender">refresh button</param>
        /// <param name="e">button click</param>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            PopulateGrid(SortField,dtDateFrom.SelectedDate.Value,dtDateTo.SelectedDate.Value);
        }
        #endregion

        #region ExportCSV
        /// <summary>
        /// casts an iblockedcategory to icsvobj
        /// </summary>
        /// <param name="category">iblockedcategory</param>
        /// <returns>icsvobj object</returns>
        private ICsvObj CategoryToICsvObj(BlockedCategory category)
        {
            // BlockedCategory converts to ICsvObj implicitly. This method only exists to supply a
            // Converter for ConvertAll.
            return category;
        }
        /// <summary>
        /// This event occurs when the export button is clicked on the grid
        /// Asks the datafactory for data and prepares the CSV exporter to perform the task
        /// </summary>
        /// <param name="sender">The object which raised the event. </param>
        /// <param name="e">Contains the event data</param>
        protected void btnExportCSV_Click(object sender, EventArgs e)
        {
            IpcClientChannel chan = new IpcClientChannel();
            //Register the channel to be able to call any methods on server
            ChannelHelper.RegisterChannel(chan);
            try
            {
                //Create object instance and connect it using remoting to the class 
                //which is hosted in the Remoting Service 
                IDBCore DBCoreService = (IDBCore)Activator.GetObject(
                           typeof(IDBCore), "ipc://WMonDataService/DBCore");

                // Get the data requested in the class of type IBlockedCategoryReport
                IBlockedCategoryReport data = DBCoreService.GetBlockedCategoryReport(policyName, policyType, userName.ToLower(), SortField, dtDateFrom.SelectedDate.Value, dtDateTo.SelectedDate.Value, -1, -1);

                if (data.BlockedCategoryList.Count>0)
                {
                    CSVExporter csvExport = new CSVExporter();
                    List<ICsvObj> cs = data.BlockedCategoryList.ConvertAll<ICsvObj>(CategoryToICsvObj);
                    // The file name includes both dates in short date form.
                    csvExport.ExportGridToCSV(String.Format("BlockedCategoryReport-{0}TO{1}.csv",dtDateFrom.SelectedDate.Value.ToShortDateString(),dtDateTo.SelectedDate.Value.ToShortDateString()), (ICsv)data,cs);
                }
                else
                {
                    ShowError(String.Format("No data found from {0} to {1}.", dtDateFrom.SelectedDate.Value.ToShortDateString(), dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc,"LANDETRO.WebMonitor.GUI");
                ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                HideControls();
            }
            finally
            {
                //unregister the channel
                ChannelHelper.UnregisterChannel(chan);
            }
        }
        #endregion

        protected void chkShowCharts_CheckedChanged(object sender, EventArgs e)
        {

        }

        #region Paging Methods
        /// <summary>
        /// This event occurs when the go button is clicked on the data grid control
        /// </summary>
        /// <param name="sender">The object which raised the event. </param>
        /// <param name="e">Contains the event data</param>
        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            int currentPage = 0;
            if (int.TryParse(txtCurrentPage.Text, out currentPage))
            {
                // A page number that is not numeric or out of range is ignored. The grid is still
                // reloaded on the current page.
                if (currentPage <= totalPages && currentPage >= 1)
                {
                    pageNumber = currentPage;
                }
            }
            PopulateGrid(SortField,dtDateFrom.SelectedDate.Value,dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// This event occurs when the first button is clicked on the data grid control
        /// </summary>
        /// <param name="sender">The object which raised the event. </param>
        /// <param name="e">Contains the event data</param>
        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            pageNumber = 1;
            PopulateGrid(SortField,dtDateFrom.SelectedDate.Value,dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// This event occurs when the previous button is clicked on the data grid control
        /// </summary>
        /// <param name="sender">The object which raised the event. </param>
        /// <param name="e">Contains the event data</param>
        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber > 1)
            {
                pageNumber = pageNumber - 1;
            }
            PopulateGrid(SortField,dtDateFrom.SelectedDate.Value,dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// This event occurs when the next button is clicked on the data grid control
        /// </summary>
        /// <param name="sender">The object which raised the event. </param>
        /// <param name="e">Contains the event data</param>
        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            // pageNumber never goes past totalPages or below 1 through these buttons.
            if (pageNumber < totalPages)
            {
                pageNumber = pageNumber + 1;
            }
            PopulateGrid(SortField,dtDateFrom.SelectedDate.Value,dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// This event occurs when the last button is clicked on the data grid control
        /// </summary>
        /// <param name="sender">The object which raised the event. </param>
        /// <param name="e">Contains the event data</param>
        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            // totalPages comes from the last load.
            pageNumber = totalPages;
            PopulateGrid(SortField,dtDateFrom.SelectedDate.Value,dtDateTo.SelectedDate.Value);
        }
        #endregion
      
        #endregion

        #region GUI Functions
        /// <summary>
        /// This function displays an error message.
        /// </summary>
        /// <param name="p_sErrorMessage">The error message to be displayed.</param>
        private void ShowError(string p_sErrorMessage)
        {
            lblError.Text = p_sErrorMessage.Trim();
            pnlError.Visible = true;
        }

        /// <summary>
        /// This function hides the error message.
        /// </summary>
        private void HideError()
        {
            lblError.Text = string.Empty;
            pnlError.Visible = false;
        }

        /// <summary>
        /// hide the controls
        /// </summary>
        private void HideControls()
        {
            RadGrid.Visible = false;
            RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=true");
            pnlPaging.Visible = false;
        }

        /// <summary>
        /// show the controls
        /// </summary>
        private void ShowControls()
        {
            RadGrid.Visible = true;
            RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=false");
            pnlPaging.Visible = true;
        }
      
        /// <summary>
        /// Navigate to back page
        /// </summary>
        protected void btnBack_Click(object sender, EventArgs e)
        {
            string backUrl = Request["BackUrl"];
            if (IsLocalUrl(backUrl))
            {
                // When the check fails, the click does nothing and the page stays as it is.
                Response.Redirect(backUrl);
            }
        }

        /// <summary>
        /// Checks that a url points to a page of this site
        /// </summary>
        private static bool IsLocalUrl(string url)
        {
            // Only relative URLs pass. Empty input fails, and so do "//host", "/\" and "\"
            // prefixes, which browsers can treat as another host. Any string that parses as an
            // absolute URI also fails.
            if (String.IsNullOrEmpty(url))
                return false;
            url = url.Trim();
            if (url.Length == 0 || url.StartsWith("//") || url.StartsWith("/\\") || url.StartsWith("\\"))
                return false;
            Uri parsed;
            return !Uri.TryCreate(url, UriKind.Absolute, out parsed);
        }
        #endregion

        #region Handle change Date
        /// <summary>
        /// Handle changing of the dates by the selection of dropdownlist
        /// </summary>
        /// <param name="sender">dropdownlist object</param>
        /// <param name="e">event</param>
        protected void ddlRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReportRangeType rangeType = (ReportRangeType)Int32.Parse(ddlRange.SelectedValue);
            switch (rangeType)
            {
                case ReportRangeType.Today:
                    {
                        ReportsRange.RangeType = ReportRangeType.Today;
                        //Get from to, to dates based on the selection choosen
                        dtDateFrom.SelectedDate = DateTime.Now;
                        dtDateTo.SelectedDate = DateTime.Now;
                    } break;
                case ReportRangeType.Last7Days:
                    {
                        ReportsRange.RangeType = ReportRangeType.Last7Days;
                        //Get from to, to dates based on the selection choosen
                        dtDateFrom.SelectedDate = DateTime.Now.AddDays(-6);//6 days + today
                        dtDateTo.SelectedDate = DateTime.Now;
                    } break;
                case ReportRangeType.Last30Days:
                    {
                        ReportsRange.RangeType = ReportRangeType.Last30Days;
                        //Get from to, to dates based on the selection choosen
                        dtDateFrom.SelectedDate = DateTime.Now.AddDays(-29);//29 days + today
                        dtDateTo.SelectedDate = DateTime.Now;
                    } break;
                case ReportRangeType.Custom:
                    {
                        // A custom range keeps whatever dates the pickers already hold.
                        ReportsRange.RangeType = ReportRangeType.Custom;
                    } break;
            }
            //if its not a custom range,hide the date controls
            if (ReportsRange.RangeType != ReportRangeType.Custom)
            {
                ChangeDateControlsVisibility(false);
            }
            else
            {
                ChangeDateControlsVisibility(true);
            }
            // The handler ignores its arguments, so nulls are passed. This applies and validates
            // the new dates immediately.
            btnApplyDate_Click(null, null);
        }
        /// <summary>
        /// Hide the custom date controls in case of standard selection in ddlRange
        /// </summary>
        /// <param name="visible">true:show,false:hide</param>
        private void ChangeDateControlsVisibility(bool visible)
        {
            // All four panels for the from and to labels and pickers are toggled together.
            pnlTogglelblFromVisibility.Visible = pnlToggledtDateFromVisibility.Visible = pnlTogglelblToVisibility.Visible = pnlToggledtDateToVisibility.Visible = visible;
        }
        #endregion
    }
}
