/*
 * Lists hidden downloads read from the processing database. Rows are grouped by URL, user or user
 * agent and filtered to packages or all files. Selection state lives partly in the radio buttons
 * and range list, and partly in the session keys GridSortOn, userFilter and ipFilter. Every
 * handler reads these keys back when it calls PopulateGrid, directly or through callPopulate.
 * PopulateGrid toggles controls and the error panel, asks the data handler for rows and binds
 * them. Expanding a row runs RadGrid_DetailTableDataBind, which re-queries that URL's details and
 * hashes users and IPs under anonymization. Sorting is decided by the session sort value passed to
 * the data handler. Row commands either narrow the filters or hand a host to the whitelist page.
 */
using System;
using System.Data;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;
using Telerik.Web.UI;
using System.IO;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.DataHandler;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class hiddenDownloads : System.Web.UI.Page
    {

        /// <summary>
        /// Native entry point; in the shown code only Page_Load calls it, with IDs 2 and 3.
        /// </summary>
        [DllImport("wmlh.dll", EntryPoint = "GetState")]
        public static extern int GetState(int ComponentID);

        
        protected void Page_Load(object sender, EventArgs e)
		{
            try
            {
                // All setup runs on the first request only; postbacks rely on control view state
                // and on the session keys set here.
                if (IsPostBack == false)
                {
                    int iProductStates = GetState(3);
                    int iLicState = GetState(2);
                    // Response.Redirect with one argument ends the response, so none of the setup
                    // below runs for these states.
                    if (iLicState == 0 || iProductStates == 3 || iProductStates == 4)
                    {
                        Response.Redirect("hiddenUnlicensed.htm");
                    }

                    CookieHelper.SetPageCookie(Request, Response);
                    btnRefresh.Attributes.Add("onmouseover", "this.src='Images/refreshlight.gif';");
                    btnRefresh.Attributes.Add("onmouseout", "this.src='Images/refresh.gif';");
                    btnRefresh.ToolTip = "Refresh";

                    rdbtnURL.Checked = true;

                    // Postback handlers unbox Session["GridSortOn"] and cast the filter keys
                    // directly, so these keys must exist before any postback.
                    Session["GridSortOn"] = HiddenDownloadSort.SortOn.LastHit_DESC;

                    RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("UserAgent").Visible = false;
                    RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("suburl").Visible = false;
                    Session["userFilter"] = "";
                    Session["ipFilter"] = "";
                    DisplayHideColumns();
                    // The first load always uses day range 0, URL grouping, the packages filter
                    // and no user or IP filter, whatever the range list shows.
                    PopulateGrid(0, DBHelper.GetProcDBpath(Request), "url", "Packages", (HiddenDownloadSort.SortOn)Session["GridSortOn"], "", "");

                    // If anonymization is on, we need to hide the IP filter and the IP column
                    if (LANDETRO.WebMonitor.GUI.Helpers.AnonymizationHelper.AnonymizationEnabled(Context))
                    {
                        RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("iplink").ItemStyle.CssClass = "disabledColumns";
                        RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("userlink").ItemStyle.CssClass = "disabledColumns";
                        rdbtnIP.Visible = false;
                    }
                }
            }
            catch (Exception Err)
            {
                DebugHelper.LogError(Err, "LANDETRO.WebMonitor.GUI");
            }
        }

       
        /// <summary>
        /// Each call first shows every control and clears the error, then hides parts again
        /// depending on the outcome. sortField and the two filters go straight to the data handler.
        /// </summary>
        private void PopulateGrid(int dayRange, string dbPath, string groupby, string filter, HiddenDownloadSort.SortOn sortField, string userFilter, string ipFilter)
        {
            try
            {
                ShowControls();
                HideError();

                DebugHelper.LogInfo("Started at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");

                // A missing database file also hides the filter radios through
                // HideControls(false). An empty result keeps them visible through
                // HideControls(true), so the user can change range or filter.
                if (File.Exists(dbPath))
                {
                    // When both filters are set, the IP filter wins in the title.
                    if (ipFilter.Trim().Length > 0)
                    {
                        Label2.Text = "Hidden\u00A0Downloads - " + ipFilter;
                    }
                    else if (userFilter.Trim().Length > 0)
                    {
                        Label2.Text = "Hidden\u00A0Downloads - " + userFilter;
                    }
                    else
                    {
                        Label2.Text = "Hidden\u00A0Downloads";
                    }

                    DataHandler.HiddenDownloads oHiddenDownloads = new DataHandler.HiddenDownloads(dbPath);
                    oHiddenDownloads.DayRange = dayRange;
                    Session["DataHandler.HiddenDownloads"] = oHiddenDownloads;
                    oHiddenDownloads.PopulateHiddenDownloads(groupby, filter, sortField, userFilter, ipFilter);

                    DataTable Dt = oHiddenDownloads.HiddenDownloadDataSet.Tables[0];

                    if (Dt.Rows.Count > 0)
                    {
                        //Sort the rad grid with the fieldname and sort direction
                        if (RadGrid.MasterTableView.SortExpressions.Count == 0)
                        {
                            GridSortExpression expression = new GridSortExpression(); 
                            expression.FieldName = "LastTime"; 
                            expression.SetSortOrder(GridSortOrder.Descending.ToString());
                            RadGrid.MasterTableView.SortExpressions.AddSortExpression(expression); 
                        }

                        RadGrid.DataSource = Dt;
                        RadGrid.DataBind();
                    }
                    else
                    {
                        DebugHelper.LogWarning("Database is empty!", "LANDETRO.WebMonitor.GUI");
                        HideControls(true);
                        ShowError("No data found for range and filter selected.");
                    }
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.GUI");
                    HideControls(false);
                    ShowError("No data is present");
                }

                DebugHelper.LogInfo("Finished at: " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.GUI");
            }
            catch (Exception L_Err)
            {
                // On error the grid and filters are hidden but no message is shown; the log is the
                // only trace.
                this.HideControls(false);
                DebugHelper.LogError(L_Err, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Derives grouping and filter keys from the radio buttons. When neither URL nor IP is
        /// checked, grouping falls back to user agent. The given filters are stored in session, so
        /// later refreshes, range changes and sorts reuse them until a FilterByUser or FilterByIP
        /// command replaces them.
        /// </summary>
        private void callPopulate(string userFilter, string ipFilter)
        {
            string groupBy = "";
            string filterBy = "";

            if (rdbtnURL.Checked)
            {
                groupBy = "url";
            }
            else if (rdbtnIP.Checked)
            {
                // The IP radio maps to the "user" grouping key.
                groupBy = "user";
            }
            else
            {
                groupBy = "useragent";
            }

            if (rdbtnAll.Checked)
            {
                filterBy = "All";
            }
            else
            {
                filterBy = "Packages";
            }

            Session["userFilter"] = userFilter;
            Session["ipFilter"] = ipFilter;

            PopulateGrid(Convert.ToInt32(cmbRange.SelectedValue), DBHelper.GetProcDBpath(Request), groupBy, filterBy, (HiddenDownloadSort.SortOn)Session["GridSortOn"], (string)Session["userFilter"], (string)Session["ipFilter"]);
        }

        /// <summary>
        /// Refresh re-queries with the stored filters instead of clearing them.
        /// </summary>
        protected void btnRefresh_Click(object sender, ImageClickEventArgs e)
        {
            callPopulate((string)Session["userFilter"], (string)Session["ipFilter"]);
        }

        /// <summary>
        /// Makes every filter control visible, except that the IP radio follows the anonymization
        /// setting.
        /// </summary>
        private void ShowControls()
        {
            RadGrid.Visible = true;
            rdbtnAgent.Visible = true;
            rdbtnAll.Visible = true;
            rdbtnPackages.Visible = true;
            rdbtnURL.Visible = true;
            Label1.Visible = true;
            Label4.Visible = true;

            // If anonymization is enabled, we need to hide the IP filter option
            if (LANDETRO.WebMonitor.GUI.Helpers.AnonymizationHelper.AnonymizationEnabled(Context))
            {
                rdbtnIP.Visible = false;
            }
            else
            {
                rdbtnIP.Visible = true;
            }
        }

        /// <summary>
        /// With showFilters true, the radios and labels stay visible; the grid is hidden either
        /// way.
        /// </summary>
        private void HideControls(bool showFilters)
        {
            if (!showFilters)
            {
                Label4.Visible = false;
                rdbtnAll.Visible = false;
                rdbtnPackages.Visible = false;
                rdbtnAgent.Visible = false;
                rdbtnURL.Visible = false;
                Label1.Visible = false;
                rdbtnIP.Visible = false;
            }
            RadGrid.Visible = false;
        }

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
        /// A range change re-queries with the stored filters and the current radio choices.
        /// </summary>
        protected void cmbRange_SelectedIndexChanged(object sender, EventArgs e)
        {
            callPopulate((string)Session["userFilter"], (string)Session["ipFilter"]); 
     
        }

        /// <summary>
        /// Runs for each expanded master row. It re-queries the database for that row's URL data
        /// key with a new data handler, the current range and grouping, and the session filters.
        /// </summary>
        protected void RadGrid_DetailTableDataBind(object source, GridDetailTableDataBindEventArgs e)
        {
            DataHandler.HiddenDownloads oHiddenDownloads = new DataHandler.HiddenDownloads(DBHelper.GetProcDBpath(Request));
            GridDataItem dataItem = e.DetailTableView.ParentItem;
            oHiddenDownloads.DayRange =Convert.ToInt32(cmbRange.SelectedValue);
            string groupBy="";
            if (rdbtnURL.Checked)
            {
                groupBy = "url";
            }
            else if (rdbtnIP.Checked)
            {
                groupBy = "user";
            }
            else
            {
                groupBy = "useragent";
            }

            // Arguments go in IP-then-user order here, the reverse of the PopulateHiddenDownloads
            // call in PopulateGrid.
            oHiddenDownloads.PopulateURLDetails(((dataItem.GetDataKeyValue("URL")).ToString()), groupBy, (string) Session["ipFilter"], (string) Session["userFilter"]);
            DataTable Dt=oHiddenDownloads.HiddenDownloadDataSet.Tables[0];

            if (LANDETRO.WebMonitor.GUI.Helpers.AnonymizationHelper.AnonymizationEnabled(Context))
            {
                // Every row's user and IP are replaced with hashes before binding, so the detail
                // table holds only hashed values in anonymized mode.
                foreach(DataRow dr in Dt.Rows)
                {
                    dr["user"] = LANDETRO.WebMonitor.GUI.Helpers.AnonymizationHelper.HashUser(dr["user"].ToString());
                    dr["ip"] = LANDETRO.WebMonitor.GUI.Helpers.AnonymizationHelper.HashIP(dr["ip"].ToString());
                }
            }
            
            e.DetailTableView.DataSource = Dt;
            if (LANDETRO.WebMonitor.GUI.Helpers.AnonymizationHelper.AnonymizationEnabled(Context))
            {
                // Queues a client-side call to changeHref in the AJAX response, only in anonymized
                // mode.
                RadAjaxManager1.ResponseScripts.Add("changeHref();");
            }
        }

        /// <summary>
        /// Each of the three grouping handlers applies the same column layout as DisplayHideColumns
        /// for its mode, then rebinds with a fixed grouping key. They leave the session filters
        /// unchanged.
        /// </summary>
        protected void rdbtnAgent_CheckedChanged(object sender, EventArgs e)
        {
            // Agent layout: the user agent becomes the master column, while URL and IP appear in
            // the detail table.
            RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("URL").Visible = false;
            RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("subuseragent").Visible = false;
            RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("MainIP").Visible = false;
            RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("iplink").Visible = true;
            RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("UserAgent").Visible = true;
            RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("suburl").Visible = true;

            string filterBy = "";
            if (rdbtnAll.Checked)
            {
                filterBy = "All";
            }
            else
            {
                filterBy = "Packages";
            }

            PopulateGrid(Convert.ToInt32(cmbRange.SelectedValue), DBHelper.GetProcDBpath(Request), "useragent", filterBy, (HiddenDownloadSort.SortOn)Session["GridSortOn"], (string)Session["userFilter"], (string)Session["ipFilter"]);

        }

        protected void rdbtnURL_CheckedChanged(object sender, EventArgs e)
        {
            RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("URL").Visible = true;
            RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("subuseragent").Visible = true;
            RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("MainIP").Visible = false;
            RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("iplink").Visible = true;
            RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("UserAgent").Visible = false;
            RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("suburl").Visible = false;

            string filterBy = "";
            if (rdbtnAll.Checked)
            {
                filterBy = "All";
            }
            else
            {
                filterBy = "Packages";
            }

            PopulateGrid(Convert.ToInt32(cmbRange.SelectedValue), DBHelper.GetProcDBpath(Request), "url", filterBy, (HiddenDownloadSort.SortOn)Session["GridSortOn"], (string)Session["userFilter"], (string)Session["ipFilter"]);

        }

        protected void rdbtnIP_CheckedChanged(object sender, EventArgs e)
        {
            // IP layout shows MainIP in the master table and hides the detail IP link; grouping
            // key "user".
            RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("URL").Visible = false;
            RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("subuseragent").Visible = true;
            RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("MainIP").Visible = true;
            RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("iplink").Visible = false;
            RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("UserAgent").Visible = false;
            RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("suburl").Visible = true;

            string filterBy = "";
            if (rdbtnAll.Checked)
            {
                filterBy = "All";
            }
            else
            {
                filterBy = "Packages";
            }

            PopulateGrid(Convert.ToInt32(cmbRange.SelectedValue), DBHelper.GetProcDBpath(Request), "user", filterBy, (HiddenDownloadSort.SortOn)Session["GridSortOn"], (string)Session["userFilter"], (string)Session["ipFilter"]);

        }

        /// <summary>
        /// The Packages and All handlers keep the grouping from the radios, reapply the column
        /// layout and rebind with a fixed filter key.
        /// </summary>
        protected void rdbtnPackages_CheckedChanged(object sender, EventArgs e)
        {
            string groupBy = "";

            if (rdbtnURL.Checked)
            {
                groupBy = "url";
            }
            else if (rdbtnIP.Checked)
            {
                groupBy = "user";
            }
            else
            {
                groupBy = "useragent";
            }

            this.DisplayHideColumns();

            PopulateGrid(Convert.ToInt32(cmbRange.SelectedValue), DBHelper.GetProcDBpath(Request), groupBy, "Packages", (HiddenDownloadSort.SortOn)Session["GridSortOn"], (string)Session["userFilter"], (string)Session["ipFilter"]);

        }

        protected void rdbtnAll_CheckedChanged(object sender, EventArgs e)
        {
            string groupBy = "";

            if (rdbtnURL.Checked)
            {
                groupBy = "url";
            }
            else if (rdbtnIP.Checked)
            {
                groupBy = "user";
            }
            else
            {
                groupBy = "useragent";
            }

            this.DisplayHideColumns();

            PopulateGrid(Convert.ToInt32(cmbRange.SelectedValue), DBHelper.GetProcDBpath(Request), groupBy, "All", (HiddenDownloadSort.SortOn)Session["GridSortOn"], (string)Session["userFilter"], (string)Session["ipFilter"]);
        }

        protected void RadGrid_SortCommand(object source, GridSortCommandEventArgs e)
        {
            try
            {
                // Cancelling stops the grid from sorting itself. The clicked column and direction
                // become a HiddenDownloadSort value in session, and the data is re-queried. A
                // newly clicked column always starts descending. Clicking the current column again
                // follows NewSortOrder, and any order other than Ascending, including none, counts
                // as descending.
                e.Canceled = true; bool isDesc = true;

                if (RadGrid.MasterTableView.SortExpressions.Count == 0 || RadGrid.MasterTableView.SortExpressions[0].FieldName != e.SortExpression)
                {
                    GridSortExpression expression = new GridSortExpression();
                    expression.FieldName = e.SortExpression; expression.SortOrder = GridSortOrder.Descending;
                    RadGrid.MasterTableView.SortExpressions.Clear(); RadGrid.MasterTableView.SortExpressions.AddSortExpression(expression);
                    isDesc = true;
                }
                else
                {
                    GridSortExpression expression = new GridSortExpression();
                    expression.FieldName = e.SortExpression;
                    if (e.NewSortOrder.Equals(GridSortOrder.Ascending))
                    {
                        isDesc = false;
                        expression.SortOrder = GridSortOrder.Ascending;
                    }
                    else
                    {
                        isDesc = true;
                        expression.SortOrder = GridSortOrder.Descending;
                    }
                    RadGrid.MasterTableView.SortExpressions.Clear();
                    RadGrid.MasterTableView.SortExpressions.AddSortExpression(expression); 
                }

                // Keys are matched in lower case. A column not listed leaves the previous session
                // sort in place but still rebinds. Example: a first click on Count gives
                // Hits_DESC; a second click asking for ascending gives Hits.
                switch (e.CommandArgument.ToString().ToLower())
                {
                    case "lasttime":
                        if (isDesc)
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.LastHit_DESC;
                        }
                        else
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.LastHit;
                        }
                        break;
                    case "count":
                        if (isDesc)
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.Hits_DESC;
                        }
                        else
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.Hits;
                        }
                        break;
                    case "filetype":
                        if (isDesc)
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.FileType_DESC;
                        }
                        else
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.FileType;
                        }
                        break;
                    case "contenttype":
                        if (isDesc)
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.ContentType_DESC;
                        }
                        else
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.ContentType;
                        }
                        break;

                    case "url":
                        if (isDesc)
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.URL_DESC;
                        }
                        else
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.URL;
                        }
                        break;
                    case "ip":
                        if (isDesc)
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.IP_DESC;
                        }
                        else
                        {
                            Session["GridSortOn"] = HiddenDownloadSort.SortOn.IP;
                        }
                        break;
                  
                }
                callPopulate((string)Session["userFilter"], (string)Session["ipFilter"]); 
     
            }
            catch (Exception Err)
            {
                DebugHelper.LogError(Err, "LANDETRO.WebMonitor.GUI");
            }
        }

        protected void RadGrid_ItemCommand(object source, GridCommandEventArgs e)
        {
            // Whitelist reads the text of cell 6 in a master row; SubWhitelist reads the text of
            // the LinkButton in cell 6 of a detail row. Only text starting with http, https or ftp
            // is acted on, and any other text does nothing.
            if (e.CommandName.Equals("Whitelist"))
            {
                if (e.Item.Cells[6].Text.ToLower().StartsWith("http://"))
                {
                    DirectToWhitelist(e.Item.Cells[6].Text.Replace("http://", ""));
                    return;
                }
                else if (e.Item.Cells[6].Text.ToLower().StartsWith("ftp://"))
                {
                    DirectToWhitelist(e.Item.Cells[6].Text.Replace("ftp://", ""));
                    return;
                }
                else if (e.Item.Cells[6].Text.ToLower().StartsWith("https://"))
                {
                    DirectToWhitelist(e.Item.Cells[6].Text.Replace("https://", ""));
                    return;
                }
            }
            else if (e.CommandName.Equals("SubWhitelist"))
            {
                LinkButton lnk = (LinkButton) e.Item.Cells[6].Controls[0];

                if (lnk.Text.ToLower().StartsWith("http://"))
                {
                    DirectToWhitelist(lnk.Text.Replace("http://", ""));
                    return;
                }
                else if (lnk.Text.ToLower().StartsWith("ftp://"))
                {
                    DirectToWhitelist(lnk.Text.Replace("ftp://", ""));
                    return;
                }
                else if (lnk.Text.ToLower().StartsWith("https://"))
                {
                    DirectToWhitelist(lnk.Text.Replace("https://", ""));
                    return;
                }
            }
            else if (e.CommandName.Equals("FilterByUser"))
            {
                LinkButton lnk = (LinkButton)e.CommandSource;
                // Setting a user filter clears the IP filter, and the IP command does the reverse,
                // so at most one of them is active afterwards.
                callPopulate(lnk.Text, "");
                return;
            }
            else if (e.CommandName.Equals("FilterByIP"))
            {
                LinkButton lnk = (LinkButton)e.CommandSource;
                callPopulate("", lnk.Text);
                return;
            }
        }

        /// <summary>
        /// This function hides certain columns depending on the selected filter (agent, ip, url)
        /// </summary>
        private void DisplayHideColumns()
        {
            // When none of the three radios is checked, the columns are left unchanged.
            if (rdbtnAgent.Checked)
            {
                RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("URL").Visible = false;
                RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("subuseragent").Visible = false;
                RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("MainIP").Visible = false;
                RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("iplink").Visible = true;
                RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("UserAgent").Visible = true;
                RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("suburl").Visible = true;

            }
            else if (rdbtnIP.Checked)
            {
                RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("URL").Visible = false;
                RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("subuseragent").Visible = true;
                RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("MainIP").Visible = true;
                RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("iplink").Visible = false;
                RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("UserAgent").Visible = false;
                RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("suburl").Visible = true;
            }
            else if (rdbtnURL.Checked)
            {
                RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("URL").Visible = true;
                RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("subuseragent").Visible = true;
                RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("MainIP").Visible = false;
                RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("iplink").Visible = true;
                RadGrid.MasterTableView.Columns.FindByUniqueNameSafe("UserAgent").Visible = false;
                RadGrid.MasterTableView.DetailTables[0].Columns.FindByUniqueNameSafe("suburl").Visible = false;
            }
        }

        private void DirectToWhitelist(string url)
        {
            // Keeps only the part before the first slash, so "host/files/a.zip" becomes "host". A
            // string starting with a slash (index 0) is kept whole.
            int index=url.IndexOf('/');
            if(index>0)
            {
                url=url.Remove(index);
            }
            Session.Add("HiddenURL", url);
            // The host is passed through Session["HiddenURL"], and navigation to the whitelist
            // page happens through a script in the AJAX response.
            RadAjaxManager1.ResponseScripts.Add("window.location = 'whitelist.aspx?hidden=1';");
        }

    }
}
