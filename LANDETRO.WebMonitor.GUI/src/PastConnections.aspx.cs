/*
 * Shows a sortable, paged grid of past connections read through native wmlh.dll calls.
 * GetConnectionsList asks for the count, fetches each entry as an XML string, parses it into
 * ConnectionData, and hashes the user and IP when anonymization is on. PopulateGrid loads the
 * whole list on every request, sorts it with ConnectionDataComparer, cuts out one page of
 * PastConnection rows, and binds them. Page number, page size, total pages and sort state live in
 * hidden fields across postbacks. The sort choice is also kept in the session so it is restored on
 * the next first load.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Web.UI;
using System.Runtime.InteropServices;
using LANDETRO.WebMonitor.GUI.Helpers;
using LANDETRO.WebMonitor.Common;
using AnonymizationHelper = LANDETRO.WebMonitor.GUI.Helpers.AnonymizationHelper;
using Telerik.Web.UI;
using System.Web;


namespace LANDETRO.WebMonitor.GUI
{
    public partial class PastConnections : System.Web.UI.Page
    {
        /// <summary>
        /// Row shape bound to RadGrid. Size is display text, while BytesReceived keeps the raw
        /// number used by the grid's BytesReceived sort expression.
        /// </summary>
        public class PastConnection
        {
            public string User { get; set; }
            public string IP { get; set; }
            public string Time { get; set; }
            public string Size { get; set; }
            public string Category { get; set; }
            public string Url { get; set; }
            public string Status { get; set; }
            public UInt64 BytesReceived { get; set; }
        }

        #region External dll function declarations

        /// <summary>
        /// Get the total number of past connections
        /// </summary>
        /// <returns>int</returns>
        [DllImport("wmlh.dll")]
        public static extern int GetCheckNumber();

        /// <summary>
        /// // Gets a past connection
        /// </summary>
        /// <param name="number">int</param>
        /// <returns>String</returns>
        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetPastConnection(
            int number);

        /// <summary>
        /// Returns the native helper's last error text as a BSTR. GetLastError below is its only
        /// caller here.
        /// </summary>
        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetHelperLastError();
        #endregion

        /// <summary>
        /// Read from the hidden field without a default, so it needs the value set in Page_Load. An
        /// empty field would make Convert.ToInt32 throw.
        /// </summary>
        public int PageSize
        {
            get { return Convert.ToInt32(hfPageSize.Value); }
            set { hfPageSize.Value = Convert.ToString(value); }
        }
        public int PageNumber
        {
            // An empty hidden field means the first request, which starts on page 1.
            get { return string.IsNullOrEmpty(hfPageNumber.Value) ? 1 : Convert.ToInt32(hfPageNumber.Value); }
            set { hfPageNumber.Value = Convert.ToString(value); }
        }
        public int TotalPages
        {
            // Defaults to 0 until PopulateGrid computes it from a non-empty list.
            get { return string.IsNullOrEmpty(hfTotalPages.Value) ? 0 : Convert.ToInt32(hfTotalPages.Value); }
            set { hfTotalPages.Value = Convert.ToString(value); }
        }
        public Enums.SortColumn SortColumn
        {
            // Stored as the grid field names ("IP", "BytesReceived" and so on) through
            // ConvertSortColumn, with User as the default.
            get { return string.IsNullOrEmpty(hfSortColumn.Value) ? Enums.SortColumn.User : ConvertSortColumn(hfSortColumn.Value); }
            set { hfSortColumn.Value = ConvertSortColumn(value); }
        }
        public Enums.SortDirection SortDirection
        {
            get { return string.IsNullOrEmpty(hfSortDirection.Value) ? Enums.SortDirection.Ascending : ConvertSortDirection(hfSortDirection.Value); }
            set { hfSortDirection.Value = ConvertSortDirection(value); }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            // The full initialisation runs only on the first GET. Paging and sort events rebuild
            // the grid themselves.
            if (!IsPostBack && !IsCallback)
            {
                try
                {
                    // The headers stop server, proxy and browser caching and set an expiry date in
                    // the past, so each visit fetches the current list.
                    Response.Cache.SetNoServerCaching();
                    Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    Response.Cache.SetNoStore();
                    Response.Cache.SetExpires(new DateTime(1900, 1, 1, 0, 0, 0, 0));

                    // Set the Configuration status cookie
                    CookieHelper.SetPageCookie(Request, Response);

                    PageSize = 50;

                    // Restores the sort chosen on an earlier visit in this session. The round trip
                    // through ConvertSortColumn turns the stored string back into the enum.
                    if (Session["PastConnectionsPageSortColumn"] != null)
                    {
                        SortColumn = ConvertSortColumn(Session["PastConnectionsPageSortColumn"].ToString());
                    }

                    if (Session["PastConnectionsPageSortDirection"] != null)
                    {
                        SortDirection = ConvertSortDirection(Session["PastConnectionsPageSortDirection"].ToString());
                    }

                    // Gives the grid header the same sort indicator as the server-side sort
                    // applied in PopulateGrid.
                    GridSortExpression sortExpr = new GridSortExpression();
                    sortExpr.FieldName = ConvertSortColumn(SortColumn);
                    sortExpr.SetSortOrder(ConvertSortDirection(SortDirection));
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpr);

                    PopulateGrid(SortColumn, SortDirection, PageNumber, PageSize);
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                }
            }
        }

        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            PageNumber = 1;

            // -> Populate grid
            PopulateGrid(SortColumn, SortDirection, PageNumber, PageSize);
        }

        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            // Stays on page 1 when already there, but the grid is still rebuilt with fresh data.
            if (PageNumber > 1)
            {
                PageNumber--;
            }

            // -> Populate grid
            PopulateGrid(SortColumn, SortDirection, PageNumber, PageSize);
        }

        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            // Stops at TotalPages, then reloads the current page.
            if (PageNumber < TotalPages)
            {
                PageNumber++;
            }

            // -> Populate grid
            PopulateGrid(SortColumn, SortDirection, PageNumber, PageSize);
        }

        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            // Jumps to the value PopulateGrid last computed.
            PageNumber = TotalPages;

            // -> Populate grid
            PopulateGrid(SortColumn, SortDirection, PageNumber, PageSize);
        }

        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            int currentPage = 0;
            // Text that is not a number, or is outside 1 to TotalPages, leaves the page as it was.
            // The grid is reloaded either way.
            if (int.TryParse(txtCurrentPage.Text, out currentPage))
            {
                if (currentPage > 0 && currentPage <= TotalPages)
                {
                    PageNumber = currentPage;
                }
            }

            // -> Populate grid
            PopulateGrid(SortColumn, SortDirection, PageNumber, PageSize);
        }

        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                // Cancelling stops RadGrid from sorting its own data. Sorting is done over the
                // full list by ConnectionDataComparer in PopulateGrid instead.
                e.Canceled = true;

                // The command argument is matched case-insensitively. An unknown value leaves
                // SortColumn unchanged.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "user":
                        SortColumn = Enums.SortColumn.User;
                        break;
                    case "ip":
                        SortColumn = Enums.SortColumn.Ip;
                        break;
                    case "time":
                        SortColumn = Enums.SortColumn.Time;
                        break;
                    case "bytesreceived":
                        SortColumn = Enums.SortColumn.Size;
                        break;
                    case "category":
                        SortColumn = Enums.SortColumn.Category;
                        break;
                    case "url":
                        SortColumn = Enums.SortColumn.Url;
                        break;
                    case "status":
                        SortColumn = Enums.SortColumn.Status;
                        break;
                }

                // Choosing a different column, or having no current sort, always starts
                // descending, whatever order the grid proposes.
                if (RadGrid.MasterTableView.SortExpressions.Count == 0 ||
                    RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression)
                {
                    GridSortExpression sortExpr = new GridSortExpression();
                    sortExpr.FieldName = e.SortExpression;
                    sortExpr.SortOrder = GridSortOrder.Descending;
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpr);
                    SortDirection = Enums.SortDirection.Descending;
                }
                else
                {
                    GridSortExpression sortExpr = new GridSortExpression();
                    sortExpr.FieldName = e.SortExpression;
                    // Clicking the same column again takes the order the grid proposes next and
                    // mirrors it in both the hidden field and the sort expression.
                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        SortDirection = Enums.SortDirection.Ascending;
                        sortExpr.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        SortDirection = Enums.SortDirection.Descending;
                        sortExpr.SortOrder = GridSortOrder.Descending;
                    }
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpr);
                }

                // Saved as strings so Page_Load can restore the sort on the next first load in
                // this session.
                Session["PastConnectionsPageSortColumn"] = ConvertSortColumn(SortColumn);
                Session["PastConnectionsPageSortDirection"] = ConvertSortDirection(SortDirection);
                PopulateGrid(SortColumn, SortDirection, PageNumber, PageSize);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected string GetLastError()
        {
            return GetHelperLastError();
        }

        private List<ConnectionData> GetConnectionsList()
        {
            List<ConnectionData> connectionsList = new List<ConnectionData>();
            try
            {
                int checkNumber = 0;
                checkNumber = GetCheckNumber();

                // -1 from the native count is the error signal. The null return makes PopulateGrid
                // show the warning panel instead of the grid.
                if (-1 == checkNumber)
                {
                    return null;
                }

                for (int i = 0; i < checkNumber; i++)
                {
                    // Each entry has its own try/catch, so a malformed entry is logged and skipped
                    // while the rest still load. Empty strings are skipped as well.
                    try
                    {
                        String sCurCheck;

                        sCurCheck = GetPastConnection(i);
                        if (!string.IsNullOrEmpty(sCurCheck))
                        {
                            sCurCheck = FixXMLString(sCurCheck);

                            XmlDocument xDoc = new XmlDocument();
                            // With no resolver, LoadXml fetches nothing external that the string
                            // might reference.
                            xDoc.XmlResolver = null;
                            xDoc.LoadXml(sCurCheck);
                            XmlNode curNode = xDoc.FirstChild;

                            string cleanUserName = FixNodeString(curNode["tuser"].InnerXml);
                            string cleanClientIP = FixNodeString(curNode["tcomp"].InnerText);
                            // When anonymization is on, the IP is always hashed. The user name is
                            // hashed unless it equals "unauthenticated" in any letter case, so
                            // that label stays readable.
                            if (AnonymizationHelper.AnonymizationEnabled(HttpContext.Current))
                            {
                                if (!cleanUserName.Trim().ToLower().Equals("unauthenticated", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    cleanUserName = AnonymizationHelper.HashUser(cleanUserName);
                                }
                                cleanClientIP = AnonymizationHelper.HashIP(cleanClientIP);
                            }

                            // The byte counts and the id go through Convert, so non-numeric text
                            // throws and drops this entry. Text fields pass through FixNodeString,
                            // which shows blanks as "---".
                            connectionsList.Add(new ConnectionData(
                                cleanUserName,
                                FixNodeString(curNode["tcat"].InnerXml),
                                cleanClientIP,
                                FixNodeString(curNode["tend"].InnerText),
                                Convert.ToUInt64(curNode["trcv"].InnerText),
                                Convert.ToUInt64(curNode["tsnd"].InnerText),
                                FixNodeString(curNode["tstat"].InnerText),
                                FixNodeString(curNode["turl"].InnerText),
                                Convert.ToUInt32(curNode["tkid"].InnerText)));
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return connectionsList;
        }

        private void PopulateGrid(Enums.SortColumn sortColumn, Enums.SortDirection sortDirection, int pageNumber, int pageSize)
        {
            try
            {
                // The whole list is fetched again and re-sorted on every call, so each page
                // reflects the current native data.
                List<ConnectionData> connectionsList = GetConnectionsList();
                if (connectionsList == null)
                {
                    // -> Update UI and exit
                    UpdateUI(true);
                    return;
                }

                ConnectionDataComparer comparer = new ConnectionDataComparer(sortColumn, sortDirection);
                connectionsList.Sort(comparer);

                List<PastConnection> outputList = new List<PastConnection>();
                if (connectionsList.Count > 0)
                {
                    // With pageSize 50, page 3 gives startPoint 100 and endPoint 150. For a list
                    // of 120, the bound check below keeps only the 20 rows from 100 to 119.
                    int startPoint = (pageNumber - 1) * pageSize;
                    int endPoint = startPoint + pageSize;

                    for (int i = startPoint; i < endPoint; i++)
                    {
                        if (i < connectionsList.Count)
                        {
                            ConnectionData con = connectionsList[i];
                            string formattedBytesReceived = Common.Formatters.GetFormattedBytes(con.BytesReceived);
                            string formattedBytesSent = Common.Formatters.GetFormattedBytes(con.BytesSent);

                            outputList.Add(new PastConnection
                            {
                                Category = con.Category,
                                IP = con.IP,
                                Size = (con.BytesSent == 0) ? formattedBytesReceived : formattedBytesReceived + " / " + formattedBytesSent,
                                Status = con.Status,
                                Time = con.EndTime,
                                Url = con.URL,
                                User = con.User,
                                BytesReceived = con.BytesReceived
                            });
                        }
                    }

                    // This is ceiling division: 100 rows give 2 pages, and 120 rows give 120/50 =
                    // 2 plus 1, so 3 pages.
                    if ((connectionsList.Count % pageSize) == 0)
                    {
                        TotalPages = (connectionsList.Count / pageSize);
                    }
                    else
                    {
                        TotalPages = (connectionsList.Count / pageSize) + 1;
                    }
                }

                // -> Bind the grid
                RadGrid.DataSource = outputList;
                RadGrid.DataBind();

                // -> Update UI
                UpdateUI(false);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        private void UpdateUI(bool errorOccured)
        {
            if (errorOccured)
            {
                warningPanel.Visible = true;
            }
            else
            {
                contentPanel.Visible = true;

                // Paging controls appear only when there are at least 2 pages. The label and the
                // Go textbox both show the current page.
                pnlPaging.Visible = !(TotalPages < 2);

                lblCurrentPage.Text = txtCurrentPage.Text = PageNumber.ToString();
                lblTotalPages.Text = TotalPages.ToString();
            }

            // These scripts run on both paths. They hide the progress bar in the banner frame and
            // turn on scrolling for the parent content frame, so the page must be loaded inside
            // that frameset.
            AjaxManager.ResponseScripts.Add("parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = 'none'");
            AjaxManager.ResponseScripts.Add("parent.document.getElementById('ContentFrame1').setAttribute('scrolling', 'auto');");
        }

        /// <summary>
        /// Maps grid field names to the enum. Any unknown or empty name falls back to User.
        /// </summary>
        private Enums.SortColumn ConvertSortColumn(string sortColumn)
        {
            // -> Convert filter
            switch (sortColumn)
            {
                case "IP":
                    return Enums.SortColumn.Ip;
                case "Time":
                    return Enums.SortColumn.Time;
                case "BytesReceived":
                    return Enums.SortColumn.Size;
                case "Category":
                    return Enums.SortColumn.Category;
                case "Url":
                    return Enums.SortColumn.Url;
                case "Status":
                    return Enums.SortColumn.Status;
            }

            // -> Return
            return Enums.SortColumn.User;
        }

        /// <summary>
        /// The reverse of the mapping above. Size maps to "BytesReceived", which is the grid field
        /// that holds the raw byte count.
        /// </summary>
        private string ConvertSortColumn(Enums.SortColumn sortColumn)
        {
            // -> Convert filter
            switch (sortColumn)
            {
                case Enums.SortColumn.Ip:
                    return "IP";
                case Enums.SortColumn.Time:
                    return "Time";
                case Enums.SortColumn.Size:
                    return "BytesReceived";
                case Enums.SortColumn.Category:
                    return "Category";
                case Enums.SortColumn.Url:
                    return "Url";
                case Enums.SortColumn.Status:
                    return "Status";
            }

            // -> Return
            return "User";
        }

        /// <summary>
        /// Only the exact text "Descending" gives descending. Anything else means ascending.
        /// </summary>
        private Enums.SortDirection ConvertSortDirection(string sortDirection)
        {
            // -> Convert filter
            switch (sortDirection)
            {
                case "Descending":
                    return Enums.SortDirection.Descending;
            }

            // -> Return
            return Enums.SortDirection.Ascending;
        }

        private string ConvertSortDirection(Enums.SortDirection sortDirection)
        {
            // -> Convert filter
            switch (sortDirection)
            {
                case Enums.SortDirection.Descending:
                    return "Descending";
            }

            // -> Return
            return "Ascending";
        }

        /// <summary>
        /// Replaces each ampersand with &amp;amp; before parsing, so LoadXml does not reject
        /// ampersands in the text. If the input is null, the exception is logged and null is
        /// returned.
        /// </summary>
        private string FixXMLString(string p_sString)
        {
            try
            {
                string sString = p_sString;
                sString = sString.Replace("&", "&amp;");
                return sString;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return p_sString;
            }
        }

        /// <summary>
        /// Turns empty or whitespace-only node text into "---" for display. If the input is null,
        /// the exception is logged and an empty string is returned.
        /// </summary>
        private string FixNodeString(string p_sString)
        {
            try
            {
                string sString = p_sString;
                if (sString.Trim() == "")
                {
                    sString = "---";
                }
                return sString;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return "";
            }
        }
    }
}
