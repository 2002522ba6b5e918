/*
 * Shows a paged, sortable grid of blocked policy types, which can be filtered by user, policy,
 * category and date range. Each grid load opens an IPC client channel and gets the remote IDBCore
 * object. It asks that object for one page of the report and then unregisters the channel, and the
 * CSV export follows the same steps. Filters, page number, page count, page size and sort order
 * live in hidden inputs, so they survive postbacks. Page_Load seeds them from the configuration,
 * from ReportsRange and from the query string. The paging, sort, date and refresh handlers change
 * them and then call PopulateGrid again. The context menu and BuildQueryString move to related
 * reports, carrying the current filters in the query string along with a BackUrl pointing to this
 * page.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Web;
using System.Runtime.Remoting.Channels.Ipc;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.GUI.Helpers;
namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// The date range it shows is shared through the inherited ReportsRange: Page_Load reads it,
    /// and the date handlers write it back.
    /// </summary>
    public class BlockedPolicyTypeReport : ReportPage
    {
        #region Controls
        protected System.Web.UI.HtmlControls.HtmlHead Head1;
        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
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
        /// These hidden inputs hold the page state between postbacks, and the private properties
        /// below read and write them.
        /// </summary>
        protected System.Web.UI.HtmlControls.HtmlInputHidden hTotalPages;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hRecordsPerPage;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hPageNumber;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hCategoryName;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hPolicyName;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hUserName;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hDateFrom;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hDateTo;
        protected System.Web.UI.HtmlControls.HtmlInputHidden hFromPage;
        protected System.Web.UI.HtmlControls.HtmlInputHidden sortOnField;
        protected Telerik.Web.UI.RadContextMenu RadMenu1;
        protected Telerik.Web.UI.RadAjaxManager RadAjaxManager;
        #endregion

        #region Properties
        /// <summary>
        /// Each filter property is a thin wrapper over a hidden input. An empty string means no
        /// filter for that dimension, and PrepareContextMenu and BuildQueryString test for exactly
        /// that.
        /// </summary>
        private string fromPage
        {
            get { return hFromPage.Value; }
            set { hFromPage.Value = value; }
        }

        private string policyName
        {
            get { return hPolicyName.Value; }
            set { hPolicyName.Value = value; }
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
        /// The setter stores the number as text and the getter converts it back with
        /// Convert.ToInt32. Page_Load writes "1" before any read, so the hidden value already holds
        /// a number by the time the getter runs.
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

        private int recordsPerPage
        {
            get { return Convert.ToInt32(hRecordsPerPage.Value); }
            set { hRecordsPerPage.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// The sort choice is kept as the numeric value of the enum. For example, "3" is read back
        /// as (BlockedSortOn)3, and an empty field, as on a fresh form, means Default.
        /// </summary>
        private BlockedSortOn SortField
        {
            get
            {
                if (sortOnField.Value == "")
                    return BlockedSortOn.Default;
                else
                    return (BlockedSortOn)Convert.ToInt16(sortOnField.Value);

            }
            set
            {
                sortOnField.Value = Convert.ToInt16(value).ToString();
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Hiding the error and showing the controls on every request resets what the last response
        /// left hidden. PopulateGrid can hide them again later in the same request.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            HideError();
            ShowControls();

            // Initial setup runs only on the first GET, because after that the hidden inputs
            // already carry the state.
            if (!IsPostBack && !IsCallback)
            {
                // The page size has to be set before PopulateGrid, since it is passed to the data
                // service as the number of records per page.
                recordsPerPage = ConfigurationHelper.GetRecordsPerPage(DBHelper.GetConfigurationDBPath(Request));
                //Initialize and Prepare Report Range Elements
                SortField = BlockedSortOn.Default;

                // The range dropdown's index is taken straight from the ReportRangeType value, so
                // the list order must match the enum order.
                this.ddlRange.SelectedIndex = (int)ReportsRange.RangeType;
                this.dtDateFrom.SelectedDate = ReportsRange.StartDate;
                this.dtDateTo.SelectedDate = ReportsRange.EndDate;
                if (ReportsRange.RangeType != ReportRangeType.Custom)
                    ChangeDateControlsVisibility(false);
                else
                    ChangeDateControlsVisibility(true);

  

                // ParseQueryString can replace the picker dates with DateFrom and DateTo from the
                // link. That is why the hidden dateFrom and dateTo are copied from the pickers
                // only after it runs.
                this.ParseQueryString();
                dateFrom = dtDateFrom.SelectedDate.Value.ToString();
                dateTo = dtDateTo.SelectedDate.Value.ToString();
                hPageNumber.Value = "1";

                this.PopulateGrid(this.SortField,
                    dtDateFrom.SelectedDate.Value,
                    dtDateTo.SelectedDate.Value);

                // This sets only the grid's sort indicator to PolicyTypeName ascending. The data
                // itself was already fetched with SortField Default, which RadGrid_SortCommand
                // also uses for ascending PolicyTypeName.
                GridSortExpression sortExpression = new GridSortExpression();
                sortExpression.FieldName = "PolicyTypeName";
                sortExpression.SetSortOrder("Ascending");
                this.RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpression);
                this.RadGrid.MasterTableView.Rebind();
            }
        }

        /// <summary>
        /// Reads the filters passed by another report page. Filters are read only when FromPage is
        /// present, and each missing parameter leaves its hidden field as it was.
        /// </summary>
        private void ParseQueryString()
        {
            if (!string.IsNullOrEmpty(Request.Params["BackUrl"]))
            {
                btnBack.Visible = true;
            }
            
            if (Request.Params["FromPage"] != null)
            {
                //viewing blocked policy types for either - user, policy or category, so fill the title text
                fromPage = Request.Params["FromPage"];

                if (Request.Params["CategoryName"] != null)
                {
                    categoryName = Request.Params["CategoryName"].ToString();
                }
                if (Request.Params["PolicyName"] != null)
                {
                    policyName = Request.Params["PolicyName"].ToString();
                }
                // When anonymization is on, incoming user names are hashed. They are unhashed
                // here, so the stored value and the data query use the real name.
                if (Request.Params["UserName"] != null)
                {
                    userName = Request.Params["UserName"].ToString();
                    if(AnonymizationHelper.AnonymizationEnabled(Context))
                        userName = AnonymizationHelper.UnHashUser(userName);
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

                //fromPage can contain two values. E.g. Users:Categories, that is why we do a Split(':').
                string[] pages = fromPage.Split(':');
                bool last = true;
                for (int i = 0; i < pages.Length; i++)
                {
                    last = ((i + 1) == pages.Length);
                    PreparePageTitle(pages[i], last);
                }

                PrepareContextMenu();
            }
        }

        /// <summary>
        /// Removes the menu item that points back to a report the user is already filtered by. For
        /// example, arriving with a CategoryName removes "View Blocked Categories".
        /// </summary>
        void PrepareContextMenu()
        {
            if (!categoryName.Equals(""))
                RadMenu1.Items.Remove(RadMenu1.Items.FindItemByText("View Blocked Categories"));

            if (!policyName.Equals(""))
                RadMenu1.Items.Remove(RadMenu1.Items.FindItemByText("View Blocked Policies"));

            if (!userName.Equals(""))
                RadMenu1.Items.Remove(RadMenu1.Items.FindItemByText("View Blocked Users"));
        }

        /// <summary>
        /// Appends one filter segment to lblFilterTitle. Values are HTML-encoded because the label
        /// shows text taken from the query string, and the user name is hashed again when
        /// anonymization is on. Unknown page names add nothing.
        /// </summary>
        private void PreparePageTitle(string pageFrom, bool finalAdd)
        {
            string postfix = " -> ";
            if (finalAdd) postfix = "";
            switch (pageFrom)
            {
                case "Policies":
                    lblFilterTitle.Text += string.Format("Policy: {0}{1}", HttpUtility.HtmlEncode(policyName), postfix);
                    break;
                case "Users":
                    string hashName = userName;
                    if(AnonymizationHelper.AnonymizationEnabled(Context))
                        hashName = AnonymizationHelper.HashUser(userName);
                    lblFilterTitle.Text += string.Format("User: {0}{1}", HttpUtility.HtmlEncode(hashName), postfix);
                    break;
                case "Categories":
                    lblFilterTitle.Text += string.Format("Category: {0}{1}", HttpUtility.HtmlEncode(categoryName), postfix);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Also called by ddlRange_SelectedIndexChanged with null arguments. If the range is
        /// inverted, it shows an error and keeps the old ReportsRange and page.
        /// </summary>
        protected void btnApplyDate_Click(object sender, EventArgs e)
        {
            if (dtDateFrom.SelectedDate > dtDateTo.SelectedDate)
            {
                ShowError("'From' date cannot be after the 'To' date.");
                pnlPaging.Visible = false;
                return;
            }
            // Saving to ReportsRange lets a later fresh load of the page start with this range.
            // The page number goes back to 1 because the old page may not exist in the new range.
            ReportsRange.StartDate = dtDateFrom.SelectedDate.Value;
            ReportsRange.EndDate = dtDateTo.SelectedDate.Value;
            pageNumber = 1;
            this.PopulateGrid(this.SortField,
                dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// RadMenu - triggered on user right click
        /// </summary>
        protected void RadMenu1_ItemClick(object sender, Telerik.Web.UI.RadMenuEventArgs e)
        {
            // The clicked row index arrives as a posted form field. Cell 2 of that row is passed
            // on as the policy type value for the target report.
            int rowId = Convert.ToInt32(Page.Request.Form["radGridClickedRowIndex"]);
            switch (e.Item.Text)
            {
                case "View Blocked Users":
                    // Navigation is done with a script run after the AJAX response instead of
                    // Response.Redirect, which an AJAX request would not follow as a page change.
                    RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"BlockedUserReport.aspx{0}\";",
                                    this.BuildQueryString(RadGrid.Items[rowId].Cells[2].Text)));
                    break;
                case "View Blocked Policies":
                    RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"BlockedPolicyReport.aspx{0}\";",
                                    this.BuildQueryString(RadGrid.Items[rowId].Cells[2].Text)));
                    break;
                case "View Blocked Categories":
                    RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"BlockedCategoryReport.aspx{0}\";",
                                    this.BuildQueryString(RadGrid.Items[rowId].Cells[2].Text)));
                    break;
                case "View Blocked Activity Log":
                    RadAjaxManager.ResponseScripts.Add(string.Format("window.location = \"BlockedActivityLog.aspx{0}\";",
                                    this.BuildQueryString(RadGrid.Items[rowId].Cells[2].Text)));
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// Builds the query string for a related report by appending "PolicyTypes" to the current
        /// FromPage chain. For example, fromPage "Users" and type "Web" give
        /// "?FromPage=Users%3aPolicyTypes&amp;PolicyType=Web&amp;UserName=…", while an empty
        /// fromPage gives "?FromPage=PolicyTypes". The next page splits the decoded value on ':' to
        /// build its title.
        /// </summary>
        private string BuildQueryString(string policyType)
        {
            string qs = string.Format("?FromPage={0}", System.Web.HttpUtility.UrlEncode(fromPage));
            if (!fromPage.Equals("")) qs += System.Web.HttpUtility.UrlEncode(":");

            qs += "PolicyTypes";
            qs += string.Format("&PolicyType={0}", System.Web.HttpUtility.UrlEncode(policyType));

            // Add the Category Name filter if present
            if (!categoryName.Equals(""))
            {
                qs += string.Format("&CategoryName={0}", System.Web.HttpUtility.UrlEncode(categoryName));
            }
            // Add the User Name filter if present
            if (!userName.Equals(""))
            {
                // The user name is hashed again for the link, because ParseQueryString unhashes
                // incoming names when anonymization is on.
                string hashName = userName;
                if(AnonymizationHelper.AnonymizationEnabled(Context))
                    hashName = AnonymizationHelper.HashUser(userName);

                qs += string.Format("&UserName={0}", System.Web.HttpUtility.UrlEncode(hashName));
            }

            // Add the Policy Name filter if present
            if (!policyName.Equals(""))
            {
                qs += string.Format("&PolicyName={0}", System.Web.HttpUtility.UrlEncode(policyName));
            }

            //Add the date filter
            qs += string.Format("&DateFrom={0}", System.Web.HttpUtility.UrlEncode(dtDateFrom.SelectedDate.Value.ToShortDateString()));
            qs += string.Format("&DateTo={0}", System.Web.HttpUtility.UrlEncode(dtDateTo.SelectedDate.Value.ToShortDateString()));
            // BackUrl is this page's path and query, and the target page's back button returns
            // here with it.
            String backUrl = Request.Url.PathAndQuery;
            qs += string.Format("&BackUrl={0}",HttpUtility.UrlEncode(backUrl));

   
            return qs;
        }

        #endregion

        #region Methods

        #region Private Methods

        /// <summary>
        /// Fetches one page of the report, binds it, and updates the page count and paging panel.
        /// Any failure, such as the IPC service not running, is logged and shown as an error, and
        /// the grid is hidden. The channel is always unregistered in finally, so a channel is never
        /// left registered for the next request.
        /// </summary>
        private void PopulateGrid(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo)
        {
            IpcClientChannel ipcChannel = new IpcClientChannel();

            ChannelHelper.RegisterChannel(ipcChannel);

            try
            {
                IDBCore dbCore = (IDBCore)System.Activator.GetObject(
                            typeof(LANDETRO.WebMonitor.DataFactory.Base.IDBCore),
                            "ipc://WMonDataService/DBCore");


                // The user name is lowercased before the query, while the policy and category
                // names are passed as they are.
                IBlockedPolicyTypeReport policyTypeReport = dbCore.GetBlockedPolicyTypeReport(
                    userName.ToLower(),
                    policyName,
                    categoryName,
                    this.SortField,
                    dtFrom,
                    dtTo,
                    pageNumber,
                    recordsPerPage);

                this.RadGrid.DataSource = policyTypeReport.BlockedPolicyTypeList;
                this.RadGrid.DataBind();

                totalPages = policyTypeReport.TotalPages;

                // Paging controls appear only when there are at least 2 pages. A single page or an
                // empty result hides them.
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

                // An empty result replaces the grid with a "No data found" message for the
                // selected range.
                if (policyTypeReport.BlockedPolicyTypeList.Count < 1)
                {
                    ShowError(string.Format("No data found from {0} to {1}.",
                        dtDateFrom.SelectedDate.Value.ToShortDateString(),
                        dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception exc)
            {
                ShowError("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
                HideControls();
            }
            finally
            {
                ChannelHelper.UnregisterChannel(ipcChannel);
            }
        }

        /// <summary>
        /// Cancelling the event stops the grid's built-in sorting. The sort indicator is set by
        /// hand here and the data is fetched again with a matching BlockedSortOn value.
        /// </summary>
        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                e.Canceled = true;
                bool bToggleOrder = true;

                // Clicking a new column always starts with a descending sort. On the same column,
                // the grid's proposed NewSortOrder decides the direction.
                if (RadGrid.MasterTableView.SortExpressions.Count == 0 ||
                RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression)
                {
                    GridSortExpression sortExpr = new GridSortExpression();
                    sortExpr.FieldName = e.SortExpression;
                    sortExpr.SortOrder = GridSortOrder.Descending;
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpr);
                    bToggleOrder = true;
                }
                else
                {
                    GridSortExpression sortExpr = new GridSortExpression();
                    sortExpr.FieldName = e.SortExpression;
                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        bToggleOrder = false;
                        sortExpr.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        bToggleOrder = true;
                        sortExpr.SortOrder = GridSortOrder.Descending;
                    }

                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpr);
                }

                // Maps the column and direction to a server sort key. For example, clicking
                // NumberOfUsers for the first time gives UsersDescending, and clicking it again
                // with NewSortOrder Ascending gives USERS. Unknown columns keep the previous
                // SortField.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "policytypename":
                        SortField = (bToggleOrder)?
                            BlockedSortOn.PolicyTypeDescending : BlockedSortOn.Default;
                        break;
                    case "numberofusers":
                        SortField = (bToggleOrder)?
                            BlockedSortOn.UsersDescending : BlockedSortOn.USERS;
                        break;
                    case "numberofbreaches":
                        SortField = (bToggleOrder)?
                            BlockedSortOn.BreachesDescending : BlockedSortOn.Breaches;
                        break;
                    case "numberofpolicies":
                        SortField = (bToggleOrder)?
                            BlockedSortOn.PoliciesDescending : BlockedSortOn.Policies;
                        break;
                    case "numberofsites":
                         SortField = (bToggleOrder)?
                            BlockedSortOn.SitesDescending : BlockedSortOn.Sites;
                        break;
                    default:
                        break;
                }

                this.PopulateGrid(this.SortField,
                    dtDateFrom.SelectedDate.Value,
                    dtDateTo.SelectedDate.Value);
            }           
            catch (Exception exc)
            {
                // Errors here are only logged, so a failed sort leaves the page as it was and
                // shows no message.
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
            
        }
        
        /// <summary>
        /// Fetches the data again with the same sort, dates and page number.
        /// </summary>
        protected void btnRefresh_Click(object sender, System.Web.UI.ImageClickEventArgs e)
        {
            this.PopulateGrid(this.SortField,
                dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// Used as the Converter for ConvertAll in the CSV export. The plain return compiles only
        /// because BlockedPolicyType can be converted to ICsvObj.
        /// </summary>
        private ICsvObj PolicyTypeToICsvObj(BlockedPolicyType policyType)
        {
            return policyType;
        }

        /// <summary>
        /// Exports the report as CSV over the same IPC path as PopulateGrid. It uses the current
        /// filters and sort but passes -1 for the page number and page size instead of the grid's
        /// paging values.
        /// </summary>
        protected void btnExportCSV_Click(object sender, EventArgs e)
        {
            

            IpcClientChannel ipcChannel = new IpcClientChannel();

            ChannelHelper.RegisterChannel(ipcChannel);

            try
            {
                IDBCore dbCore = (IDBCore)System.Activator.GetObject(
                           typeof(LANDETRO.WebMonitor.DataFactory.Base.IDBCore),
                           "ipc://WMonDataService/DBCore");

                IBlockedPolicyTypeReport policyTypeReport = dbCore.GetBlockedPolicyTypeReport(
                  userName.ToLower(),
                  policyName,
                  categoryName,
                  this.SortField,
                  dtDateFrom.SelectedDate.Value,
                  dtDateTo.SelectedDate.Value,
                    -1,
                    -1);

                if (policyTypeReport.BlockedPolicyTypeList.Count > 0)
                {
                    CSVExporter exporter = new CSVExporter();
                    // The list has to be converted to List<ICsvObj> because ExportGridToCSV takes
                    // that type. The report itself is cast to ICsv for the second argument.
                    List<ICsvObj> toExport = policyTypeReport.BlockedPolicyTypeList.
                        ConvertAll<ICsvObj>(PolicyTypeToICsvObj);
                    // The file name contains both dates as short date strings, for example
                    // "BlockedPolicyTypeReport-{from}TO{to}.csv".
                    exporter.ExportGridToCSV(
                        string.Format("BlockedPolicyTypeReport-{0}TO{1}.csv",
                        dtDateFrom.SelectedDate.Value.ToShortDateString(),
                        dtDateTo.SelectedDate.Value.ToShortDateString()),
                        (ICsv)policyTypeReport,
                        toExport);
                }
                else
                {
                    ShowError(string.Format("No data found from {0} to {1}.",
                        dtDateFrom.SelectedDate.Value.ToShortDateString(),
                        dtDateTo.SelectedDate.Value.ToShortDateString()));
                    HideControls();
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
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
        /// Accepts only whole numbers from 1 to totalPages. Other input keeps the current page but
        /// still reloads it, so with 5 pages, typing "9" shows the current page again.
        /// </summary>
        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            int inputPageNumber = 0;
            if (Int32.TryParse(txtCurrentPage.Text, out inputPageNumber) && inputPageNumber <= totalPages && inputPageNumber >= 1)
            {
                pageNumber = inputPageNumber;
            }

            this.PopulateGrid(this.SortField,
                dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            pageNumber = 1;

            this.PopulateGrid(this.SortField,
                dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        /// <summary>
        /// The page number is bounded at both ends before reloading: Previous stops at 1, and Next
        /// stops at totalPages.
        /// </summary>
        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber > 1)
                pageNumber--;

            this.PopulateGrid(this.SortField,
                dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            if (pageNumber < totalPages)
                pageNumber++;

            this.PopulateGrid(this.SortField,
                dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            pageNumber = totalPages;

            this.PopulateGrid(this.SortField,
                dtDateFrom.SelectedDate.Value,
                dtDateTo.SelectedDate.Value);
        }

        #endregion

        #endregion

        #region Toggle Visibility

        /// <summary>
        /// The error panel stays visible only for this response, because Page_Load calls HideError
        /// on every request.
        /// </summary>
        private void ShowError(string p_sErrorMessage)
        {
            this.lblError.Text = p_sErrorMessage.Trim();
            this.pnlError.Visible = true;
        }

        private void HideError()
        {
            this.lblError.Text = string.Empty;
            this.pnlError.Visible = false;
        }

        /// <summary>
        /// The export button is disabled with a client script. Page_Load's ShowControls queues the
        /// enabling script earlier in the same response, so this later script decides the final
        /// state.
        /// </summary>
        private void HideControls()
        {
            this.RadGrid.Visible = false;
            this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=true");

            this.pnlPaging.Visible = false;
        }

        private void ShowControls()
        {
            this.RadGrid.Visible = true;
            this.RadAjaxManager.ResponseScripts.Add("document.getElementById('btnExportCSV').disabled=false");

            this.pnlPaging.Visible = true;
        }
        #endregion

        /// <summary>
        /// Redirects only when BackUrl passes IsLocalUrl. Otherwise the click does nothing.
        /// </summary>
        protected void btnBack_Click(object sender, EventArgs e)
        {
            string backUrl = Request["BackUrl"];
            if (IsLocalUrl(backUrl))
                Response.Redirect(backUrl);
        }

        /// <summary>
        /// Accepts only a path that starts with a single "/". It rejects "//" and "/\", which
        /// browsers read as links to another host, and it rejects empty or null values.
        /// </summary>
        private static bool IsLocalUrl(string url)
        {
            return !string.IsNullOrEmpty(url)
                && url.StartsWith("/")
                && !url.StartsWith("//")
                && !url.StartsWith("/\\");
        }

        /// <summary>
        /// The dropdown's SelectedValue is parsed as a ReportRangeType. Preset ranges count today
        /// as a day, so Last7Days runs from today minus 6 to today, which is 7 days in total.
        /// </summary>
        protected void ddlRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            ReportRangeType rt = (ReportRangeType)int.Parse(this.ddlRange.SelectedValue);
            switch (rt)
            {
                case ReportRangeType.Today:
                    ReportsRange.RangeType = ReportRangeType.Today;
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
                // Custom leaves the picker dates unchanged and only shows the pickers so the user
                // can edit them.
                case ReportRangeType.Custom:
                    ReportsRange.RangeType = ReportRangeType.Custom;
                    break;
                default:
                    break;
            }
            if (ReportsRange.RangeType != ReportRangeType.Custom)
                ChangeDateControlsVisibility(false);
            else
                ChangeDateControlsVisibility(true);
            // Applies the new range through the same check, save and reload path as the Apply
            // button. That path also resets the page number to 1.
            btnApplyDate_Click(null, null);
        }

        /// <summary>
        /// All four panels are toggled together so the From and To labels and pickers are shown or
        /// hidden as one group.
        /// </summary>
        private void ChangeDateControlsVisibility(bool visible)
        {
            pnlTogglelblFromVisibility.Visible = pnlToggledtDateFromVisibility.Visible = pnlTogglelblToVisibility.Visible = pnlToggledtDateToVisibility.Visible = visible;
        }
    }

}
