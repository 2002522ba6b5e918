/*
 * Shows the live connection list from the native wmlh.dll helper in a Telerik RadGrid, with
 * sorting and paging done on the server. Each render goes through PopulateGrid. It asks
 * GetConnectionsList to fetch and parse one XML record per connection, sorts the list with
 * ConnectionDataComparer, cuts out the current page and binds it. Page number, page size, total
 * pages and the sort column and direction live in hidden fields so they survive postbacks. The
 * chosen sort is also kept in session, so a fresh visit starts with it. The paging buttons and the
 * grid's sort command only change that state and call PopulateGrid again, which re-reads the
 * connections from the helper each time.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using System.Runtime.InteropServices;

using Telerik.Web.UI;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.GUI.Helpers;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class ActiveConnections : System.Web.UI.Page
    {
        /// <summary>
        /// Read back from the hidden field on each postback. Page_Load sets it to 50 on the first
        /// request, and the paging arithmetic in PopulateGrid depends on it being present and
        /// non-zero.
        /// </summary>
        public int PageSize
        {
            get { return Convert.ToInt32(hfPageSize.Value); }
            set { hfPageSize.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// One-based page index. An empty hidden field, as on the first request, means page 1.
        /// </summary>
        public int PageNumber
        {
            get
            {
                if (string.IsNullOrEmpty(hfPageNumber.Value))
                {
                    return 1;
                }
                return Convert.ToInt32(hfPageNumber.Value);
            }
            set { hfPageNumber.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Written by PopulateGrid after it counts the connections. It reads as 0 while the hidden
        /// field is still empty.
        /// </summary>
        public int TotalPages
        {
            get
            {
                if (string.IsNullOrEmpty(hfTotalPages.Value))
                {
                    return 0;
                }
                return Convert.ToInt32(hfTotalPages.Value);
            }
            set { hfTotalPages.Value = Convert.ToString(value); }
        }

        /// <summary>
        /// Stored as the grid field name string produced by ConvertSortColumn, not as the enum. An
        /// empty field means sort by user.
        /// </summary>
        public Enums.SortColumn SortColumn
        {
            get
            {
                if (string.IsNullOrEmpty(hfSortColumn.Value))
                {
                    return Enums.SortColumn.User;
                }
                return this.ConvertSortColumn(hfSortColumn.Value);
            }
            set { hfSortColumn.Value = this.ConvertSortColumn(value); }
        }

        /// <summary>
        /// Stored as "Ascending" or "Descending". An empty field or any other text reads back as
        /// Ascending.
        /// </summary>
        public Enums.SortDirection SortDirection
        {
            get
            {
                if (string.IsNullOrEmpty(hfSortDirection.Value))
                {
                    return Enums.SortDirection.Ascending;
                }
                return this.ConvertSortDirection(hfSortDirection.Value);
            }
            set { hfSortDirection.Value = this.ConvertSortDirection(value); }
        }
        #region WMLH
        /// <summary>
        /// Returns how many connections the helper holds, or -1 when it cannot report them.
        /// GetConnectionsList turns -1 into a null list, which makes the page show the warning
        /// panel.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int GetCheckNumber();

        /// <summary>
        /// Returns one connection record as XML for index number, from 0 to count-1, marshalled
        /// from a BSTR. The requesting client's IP is passed with every call, and empty results are
        /// skipped by the caller.
        /// </summary>
        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetLiveConnection(int number, string userIP);

        /// <summary>
        /// Text of the helper's most recent error, exposed to the page through GetLastError.
        /// </summary>
        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetHelperLastError();
        #endregion

        #region Events Handlers
        /// <summary>
        /// Handles page load event.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Setup runs only on the first GET. Postbacks and callbacks get their data from the
            // paging and sort handlers instead.
            if (!IsPostBack && !IsCallback)
            {
                try
                {
                    // Turns off server and browser caching and sets an expiry in the past, so each
                    // visit fetches current connections rather than a stored copy.
                    Response.Cache.SetNoServerCaching();
                    Response.Cache.SetCacheability(HttpCacheability.NoCache);
                    Response.Cache.SetNoStore();
                    Response.Cache.SetExpires(new DateTime(1900, 1, 1));

                    CookieHelper.SetPageCookie(Request, Response);
                    this.PageSize = 50;

                    // Restores a sort chosen earlier in this session. The session holds the
                    // strings written by RadGrid_SortCommand, which the string overloads map back
                    // to the enums.
                    if (Session["ActiveConnectionsPageSortColumn"] != null)
                    {
                        this.SortColumn = ConvertSortColumn(Session["ActiveConnectionsPageSortColumn"].ToString());
                    }

                    if (Session["ActiveConnectionsPageSortDirection"] != null)
                    {
                        this.SortDirection = ConvertSortDirection(Session["ActiveConnectionsPageSortDirection"].ToString());
                    }
                    // Mirrors the restored sort in the grid's own sort expressions so the grid's
                    // sort state matches the order PopulateGrid applies to the list.
                    GridSortExpression sortExpression = new GridSortExpression();
                    sortExpression.FieldName = ConvertSortColumn(this.SortColumn);
                    sortExpression.SetSortOrder(ConvertSortDirection(this.SortDirection));
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(sortExpression);

                    this.PopulateGrid(this.SortColumn, this.SortDirection, this.PageNumber, this.PageSize);
                }
                catch (Exception ex)
                {
                    // Any setup failure is only logged, and the page then renders without grid
                    // data.
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                }
            }
        }

        protected void btnFirst_DC_Click(object sender, EventArgs e)
        {
            this.PageNumber = 1;
            this.PopulateGrid(this.SortColumn, this.SortDirection, this.PageNumber, this.PageSize);
        }

        protected void btnPrevious_DC_Click(object sender, EventArgs e)
        {
            // Keeps the index from dropping below 1. The grid is refreshed either way.
            if (this.PageNumber > 1)
            {
                this.PageNumber--;
            }
            this.PopulateGrid(this.SortColumn, this.SortDirection, this.PageNumber, this.PageSize);
        }

        protected void btnNext_DC_Click(object sender, EventArgs e)
        {
            // Does not step past the last known page. The grid is still re-read and rebound.
            if (this.PageNumber < this.TotalPages)
            {
                this.PageNumber = this.PageNumber + 1;
            }
            this.PopulateGrid(this.SortColumn, this.SortDirection, this.PageNumber, this.PageSize);
        }

        protected void btnLast_DC_Click(object sender, EventArgs e)
        {
            // Jumps to the page count stored by the last PopulateGrid call.
            this.PageNumber = this.TotalPages;
            this.PopulateGrid(this.SortColumn, this.SortDirection, this.PageNumber, this.PageSize);
        }

        protected void btnGo_DC_Click(object sender, EventArgs e)
        {
            int pageNumber = 0;
            // Only a whole number from 1 to TotalPages is accepted. Any other input keeps the
            // current page and just refreshes it.
            if (int.TryParse(txtCurrentPage.Text, out pageNumber) && pageNumber > 0 && pageNumber <= this.TotalPages)
            {
                this.PageNumber = pageNumber;
            }
            this.PopulateGrid(this.SortColumn, this.SortDirection, this.PageNumber, this.PageSize);
        }

        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                // Cancels the grid's built-in sort. Ordering is done on the list in PopulateGrid,
                // and the grid keeps only one sort expression, for display.
                e.Canceled = true;
                // CommandArgument carries the field name, which is mapped to the enum. Unknown
                // names fall back to User.
                this.SortColumn = this.ConvertSortColumn(e.CommandArgument.ToString());

                // A column other than the current one, or the first sort, starts descending. For
                // example, clicking Url while sorted by User gives Url descending. Clicking the
                // current column again takes the order the grid proposes next.
                if (((RadGrid.MasterTableView.SortExpressions.Count == 0) || (RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression)))
                {
                    // set sort expression to be applied
                    GridSortExpression ge = new GridSortExpression();
                    ge.FieldName = e.SortExpression;
                    ge.SortOrder = GridSortOrder.Descending;

                    //clear old expressions and add the only one sort field
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(ge);
                    this.SortDirection = Enums.SortDirection.Descending;

                }
                else
                {
                    // create and set new GridSortExpression
                    GridSortExpression ge = new GridSortExpression();
                    ge.FieldName = e.SortExpression;

                    // Any proposed order other than Ascending, including no sort, is treated as
                    // Descending.
                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        this.SortDirection = Enums.SortDirection.Ascending;
                        ge.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        this.SortDirection = Enums.SortDirection.Descending;
                        ge.SortOrder = GridSortOrder.Descending;
                    }

                    //clear old expressions and add the only one sort field
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(ge);
                }

                // Remembers the sort for later visits in this session. Page_Load reads these same
                // keys.
                Session["ActiveConnectionsPageSortColumn"] = this.ConvertSortColumn(this.SortColumn);
                Session["ActiveConnectionsPageSortDirection"] = this.ConvertSortDirection(this.SortDirection);

                // The page number is kept, so a sort change shows the same page index of the newly
                // ordered list.
                this.PopulateGrid(this.SortColumn, this.SortDirection, this.PageNumber, this.PageSize);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        #endregion

        #region WebMethods
        /// <summary>
        /// Gets the last unmanaged error.
        /// </summary>
        /// <returns>Last unmanaged error</returns>
        protected string GetLastError()
        {
            return GetHelperLastError();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Get the list of active connections.
        /// </summary>
        /// <returns>List of Connections</returns>
        private List<ConnectionData> GetConnectionsList()
        {
            // Returns null only when the helper reports -1. Any other failure still returns the
            // records parsed so far, possibly an empty list.
            List<ConnectionData> nodeList = new List<ConnectionData>();
            try
            {
                int connectionsNumber = GetCheckNumber();
                if (-1 == connectionsNumber)
                {
                    //Display the warning message
                    return null;
                }

                // Records are fetched one index at a time. A record that fails to parse is logged
                // and skipped, and the loop goes on with the rest.
                for (int i = 0; i < connectionsNumber; i++)
                {
                    try
                    {
                        string result = GetLiveConnection(i, Request.UserHostAddress);
                        if (!String.IsNullOrEmpty(result))
                        {
                            // Escapes raw ampersands before parsing so LoadXml accepts records
                            // whose field values contain '&'.
                            result = this.FixXMLString(result);
                            XmlDocument myDoc = new XmlDocument();
                            myDoc.LoadXml(result);

                            // The record's root element holds one child element per field, read by
                            // name below. A missing child makes the indexer return null and the
                            // record is dropped by the catch.
                            XmlNode connectionNode = myDoc.FirstChild;

                            // User and category are taken as InnerXml, the other fields as
                            // InnerText. Blank values become "---" through FixNodeString.
                            string user = FixNodeString(connectionNode["tuser"].InnerXml);
                            string ip = FixNodeString(connectionNode["tcomp"].InnerText);
                            // With anonymization on, the IP is always hashed. The user name is
                            // hashed too unless it reads "unauthenticated", compared ignoring case
                            // and surrounding spaces.
                            if (AnonymizationHelper.AnonymizationEnabled(HttpContext.Current))
                            {
                                if (!user.Trim().ToLower().Equals("unauthenticated", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    user = AnonymizationHelper.HashUser(user);
                                }
                                ip = AnonymizationHelper.HashIP(ip);
                            }

                            // The received, sent and tkid values must parse as unsigned numbers,
                            // or a FormatException sends the whole record to the catch below.
                            nodeList.Add(new ConnectionData(user,
                                                              FixNodeString(connectionNode["tcat"].InnerXml),
                                                              ip,
                                                              "",
                                                              Convert.ToUInt64(connectionNode["trcv"].InnerText),
                                                              Convert.ToUInt64(connectionNode["tsnd"].InnerText),
                                                              FixNodeString(connectionNode["tstat"].InnerText),
                                                              FixNodeString(connectionNode["turl"].InnerText),
                                                              Convert.ToUInt32(connectionNode["tkid"].InnerText),
                                                              FixNodeString(connectionNode["tkid"].InnerText),
                                                              FixNodeString(connectionNode["tkpas"].InnerText)));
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

            return nodeList;
        }

        /// <summary>
        /// Fill the grid.
        /// </summary>        
        private void PopulateGrid(Enums.SortColumn sortColumn, Enums.SortDirection sortDirection, int pageNumber, int pageSize)
        {
            try
            {
                // Every call re-reads all connections from the helper, so sorting and paging
                // always work on fresh data.
                List<ConnectionData> activeConnections = this.GetConnectionsList();
                // Null means the helper reported -1. Only the warning panel is shown and the grid
                // is not bound.
                if (activeConnections == null)
                {
                    // Display the warning message.
                    this.UpdateUI(true);
                }
                else
                {
                    // The whole list is sorted before paging, so each page is a slice of the
                    // overall order.
                    ConnectionDataComparer comparer = new ConnectionDataComparer(sortColumn, sortDirection);
                    activeConnections.Sort(comparer);
                    List<ActiveConnection> items = new List<ActiveConnection>();

                    if (activeConnections.Count > 0)
                    {
                        // With pageSize 50, page 3 covers indexes 100 to 149. The i < Count test
                        // cuts it short, so 120 connections give 20 rows on page 3.
                        int startIndex = (pageNumber - 1) * pageSize;
                        int endIndex = startIndex + pageSize;

                        for (int i = startIndex; i < endIndex; i++)
                        {
                            if (i < activeConnections.Count)
                            {
                                ConnectionData conData = activeConnections[i];
                                // Bytes shows only the received count when nothing was sent, e.g.
                                // "1,234", and "1,234 / 567" otherwise. BytesReceived keeps the
                                // raw number for sorting by size. The status button is shown only
                                // when both kill fields hold real values rather than the "---"
                                // filler from FixNodeString.
                                items.Add(new ActiveConnection()
                                {
                                    Bytes = (conData.BytesSent == 0) ? conData.BytesReceived.ToString("#,##0") : conData.BytesReceived.ToString("#,##0") + " / " + conData.BytesSent.ToString("#,##0"),
                                    Category = conData.Category,
                                    IP = conData.IP,
                                    Status = conData.Status,
                                    Url = conData.URL,
                                    User = conData.User,
                                    ShowStatusButton = (conData.KillID != "---" && conData.KillPass != "---"),
                                    KillId = conData.KillID,
                                    KillPass = conData.KillPass,
                                    BytesReceived = conData.BytesReceived,
                                });
                            }
                        }

                        // Ceiling division: 100 connections at 50 per page give 2 pages, and 101
                        // give 3.
                        if (activeConnections.Count % pageSize == 0)
                        {
                            this.TotalPages = activeConnections.Count / pageSize;
                        }
                        else
                        {
                            this.TotalPages = activeConnections.Count / pageSize + 1;
                        }
                    }
                    // An empty list is still bound, which leaves the grid with no rows.
                    RadGrid.DataSource = items;
                    RadGrid.DataBind();

                    this.UpdateUI(false);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Update the UI.
        /// </summary>
        private void UpdateUI(bool errorOccured)
        {
            // On error only the warning panel is made visible. Otherwise the content panel and the
            // paging labels are updated.
            if (errorOccured)
            {
                warningPanel.Visible = true;
            }
            else
            {
                contentPanel.Visible = true;
                // Paging controls appear only when there are two or more pages.
                this.pnlPaging.Visible = !(this.TotalPages < 2);
                // The label and the Go text box both show the current page, so the box starts with
                // the page being viewed.
                this.lblCurrentPage.Text = this.txtCurrentPage.Text = this.PageNumber.ToString();
                this.lblTotalPages.Text = this.TotalPages.ToString();
            }

            // Both branches queue client scripts that hide the progress bar in the banner frame
            // and restore scrolling on the parent content frame. They run after every render,
            // error included.
            this.AjaxManager.ResponseScripts.Add("parent.parent.bannerframe.document.getElementById('G_ProgressBar1').style.display = 'none'");
            this.AjaxManager.ResponseScripts.Add("parent.document.getElementById('ContentFrame1').setAttribute('scrolling', 'auto');");
        }

        /// <summary>
        /// Convert a string into 'Enums.SortColumn'.
        /// </summary>
        /// <param name="sortColumn">String to be converted</param>
        /// <returns>Enums.SortColumn</returns>
        private Enums.SortColumn ConvertSortColumn(string sortColumn)
        {
            // Keys are the grid field names. "BytesReceived" maps to Size, and any unknown string,
            // null included, falls back to User.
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
                case "User":
                default:
                    return Enums.SortColumn.User;
            }
        }

        /// <summary>
        /// Convert 'Enums.SortColumn' into a string.
        /// </summary>
        /// <param name="sortColumn">Enums.SortColumn to be converted</param>
        /// <returns>String</returns>
        private string ConvertSortColumn(Enums.SortColumn sortColumn)
        {
            // Inverse of the string overload, so a sort survives the round trip through hidden
            // fields and session.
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
                case Enums.SortColumn.User:
                default:
                    return "User";
            }
        }

        /// <summary>
        /// Convert a string into 'Enums.SortDirection'
        /// </summary>
        /// <param name="sortDirection">String to be converted</param>
        /// <returns>Enums.SortDirection</returns>
        private Enums.SortDirection ConvertSortDirection(string sortDirection)
        {
            // Only the exact, case-sensitive text "Descending" gives Descending.
            switch (sortDirection)
            {
                case "Descending":
                    return Enums.SortDirection.Descending;
                default:
                    return Enums.SortDirection.Ascending;
            }
        }

        /// <summary>
        /// Convert 'Enums.SortDirection' into a string.
        /// </summary>
        /// <param name="sortDirection">Enums.SortDirection to be converted</param>
        /// <returns>String</returns>
        private string ConvertSortDirection(Enums.SortDirection sortDirection)
        {
            switch (sortDirection)
            {
                case Enums.SortDirection.Descending:
                    return "Descending";
                default:
                    return "Ascending";
            }
        }

        /// <summary>
        /// Fix the XML string.
        /// </summary>
        /// <param name="p_sString">XML string</param>
        /// <returns>Fixed XML string</returns>
        private string FixXMLString(string p_sString)
        {
            try
            {
                string sRetVal = p_sString;
                // Only ampersands are escaped. Angle brackets and quotes are passed on exactly as
                // the helper sent them.
                sRetVal = sRetVal.Replace("&", "&amp;");
                return sRetVal;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return p_sString;
            }
        }

        /// <summary>
        /// Fix the node's string.
        /// </summary>
        /// <param name="p_sString">Node's inner text or inner XML</param>
        /// <returns>Fixed node's string</returns>
        private string FixNodeString(string p_sString)
        {
            try
            {
                string sRetVal = p_sString;
                // Whitespace-only values become "---", which PopulateGrid also checks to decide on
                // the status button. A null input throws on Trim, and the catch then returns an
                // empty string instead.
                if (sRetVal.Trim() == "")
                {
                    sRetVal = "---";
                }
                return sRetVal;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return "";
            }
        }

        #endregion

        #region Helper Class
        /// <summary>
        /// Represents an active connection data and meta-data.
        /// </summary>
        public class ActiveConnection
        {
            public string User
            {
                set;
                get;
            }

            public string Category
            {
                set;
                get;
            }

            public string IP
            {
                set;
                get;
            }

            /// <summary>
            /// Get or sets the bytes.
            /// The bytes is a concatenation of received and sent bytes.
            /// </summary>
            public string Bytes
            {
                set;
                get;
            }

            public string Status
            {
                set;
                get;
            }

            public string Url
            {
                set;
                get;
            }

            /// <summary>
            /// Set by PopulateGrid to true only when neither KillId nor KillPass is "---".
            /// </summary>
            public bool ShowStatusButton
            {
                set;
                get;
            }

            public string KillId
            {
                set;
                get;
            }

            public string KillPass
            {
                set;
                get;
            }

            /// <summary>
            /// Get the bytes received.
            /// This field is necessary because of sorting.
            /// </summary>
            public ulong BytesReceived
            {
                set;
                get;
            }
        }
        #endregion
    }
}
