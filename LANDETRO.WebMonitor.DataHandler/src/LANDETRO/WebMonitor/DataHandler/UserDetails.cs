/*
 * Builds a per-site summary of one user's web traffic from a SQLite database into the Sites
 * DataTable, whose cells hold HTML links to chart handlers and a details page. Callers set
 * DatabasePath, UserName, Date, SortField and, for the filtered variants, Site, then call one of
 * the three Populate methods and read UserDetailsDataTable. All three share the same aggregate
 * query, sort mapping and row building, and differ only in an optional LIKE filter on the site
 * name or the site category. For every site row, GetTypes runs a further query on the same
 * connection to list file types. SQLite errors cause delayed recursive retries bounded by
 * per-instance counters.
 */
using System;
using System.Data;
using System.Data.SQLite;

using LANDETRO.WebMonitor.Common;
using System.IO;
using System.Net;
using System.Threading;

namespace LANDETRO.WebMonitor.DataHandler
{

    /// <summary>
    /// Class to populate the websites used by a specific user.
    /// </summary>
    public class UserDetails
    {
        //Member variables..

        /// <summary>
        /// Enum for sorting options.
        /// </summary>
        private UserDetailsSort.SortOn sortField;
        /// <summary>
        /// Retry budget shared by all three Populate methods and never reset, so together they
        /// retry at most ten times over the instance's life.
        /// </summary>
        private int errorCount = 0;
        /// <summary>
        /// Separate retry budget for GetTypes, which runs once per site, so failures on earlier
        /// sites use up retries that later sites could need.
        /// </summary>
        private int errorCount2 = 0;

        /// <summary>
        /// Holds the LIKE filter text: a site-name fragment for PopulateUserDetailsWithSites and a
        /// category fragment for PopulateUserDetailsWithCategory. The former also rewrites it.
        /// </summary>
        public string Site
        {
            get { return site; }
            set {site = value; }
        }
        /// <summary>
        /// Chooses the ORDER BY clause appended to the query; a value that matches none of the six
        /// cases adds no ORDER BY at all.
        /// </summary>
        public UserDetailsSort.SortOn SortField
        {
            get { return sortField; }
            set { sortField = value; }
        }

        /// <summary>
        /// Property to specify the database path.
        /// </summary>
        public string DatabasePath
        {
            get { return dbPath; }
            // Used exactly as given; no trimming is applied before File.Exists checks it.
            set { dbPath = value; }
        }

        /// <summary>
        /// Property to get the DataTable.
        /// </summary>
        public DataTable UserDetailsDataTable
        {
            get { return dtSites; }
        }

        /// <summary>
        /// Property to specify the name of user.
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        /// <summary>
        /// Property to specify the date.
        /// </summary>
        public DateTime Date
        {
            // Not used in any query here; it only travels into the chart links as the dt argument
            // in the sortable yyyy-MM-ddTHH:mm:ss form.
            get { return date; }
            set { date = value; }
        }
        private string dbPath;
        private DataTable dtSites;
        private string userName;
        private DateTime date;
        private string site;

        /// <summary>
        /// Constructor.
        /// </summary>
        public UserDetails()
        {
            // Columns are added by each Populate method rather than here, so the table has no
            // schema until one of them has run.
            dtSites = new DataTable("Sites");
        }

        /// <summary>
        /// Escapes a value for use as a query string argument inside an HTML attribute.
        /// </summary>
        private static string UrlArg(string value)
        {
            // Percent-escapes the value for a query string, then HTML-encodes the result for use
            // inside an href attribute; null becomes an empty string. For example, "a b&c" becomes
            // "a%20b%26c", which HtmlEncode leaves as it is.
            return WebUtility.HtmlEncode(Uri.EscapeDataString(value ?? string.Empty));
        }

        /// <summary>
        /// Populate the data set of URLs of a specific user.
        /// </summary>
        public void PopulateUserDetails()
        {
            try
            {
                // A missing file only logs a warning and leaves the table without columns or rows.
                if (File.Exists(dbPath))
                {
                    // Every column is a string because most cells hold ready-made HTML link markup
                    // rather than raw values.
                    DataColumn dcSiteID = new DataColumn("SiteID", typeof(System.String));
                    dtSites.Columns.Add(dcSiteID);

                    DataColumn dcSiteName = new DataColumn("SiteName", typeof(System.String));
                    dtSites.Columns.Add(dcSiteName);

                    DataColumn dcSiteHits = new DataColumn("SiteHits", typeof(System.String));
                    dtSites.Columns.Add(dcSiteHits);

                    DataColumn dcUsage = new DataColumn("Usage", typeof(System.String));
                    dtSites.Columns.Add(dcUsage);

                    DataColumn dcFileTypes = new DataColumn("FileTypes", typeof(System.String));
                    dtSites.Columns.Add(dcFileTypes);

                    DataColumn dcSiteCategory = new DataColumn("SiteCategory", typeof(System.String));
                    dtSites.Columns.Add(dcSiteCategory);


                    DataRow drSite;

                    //SQL statement that modifies the sort filed based on [User selection.]
                    string mySQL =
    "select s.rowid as siterowid, s.name as sitename, sum(a.count) as sitehits, sum(a.bytesin) as sitebytesin, sum(a.bytesout) as sitebytesout, s.siteinfo as sitecategory from sites s, access a, users u where a.userrowid = u.rowid and a.siterowid = s.rowid and u.name = @User group by s.name ";
                    //modify the sorting order based on user selection
                    string orderBy = "";
                    // The query totals hits and bytes per site for the named user by joining
                    // sites, access and users; the trailing space after "group by s.name" lets the
                    // ORDER BY text be appended directly. Each sort option maps to fixed SQL text,
                    // and the user's name stays in a parameter.
                    switch (sortField)
                    {
                        case UserDetailsSort.SortOn.Hits_Asc:
                            orderBy = "order by sitehits asc";
                            break;
                        case UserDetailsSort.SortOn.Hits_Desc:
                            orderBy = "order by sitehits desc";
                            break;
                        case UserDetailsSort.SortOn.Site_Asc:
                            orderBy = "order by s.name asc";
                            break;
                        case UserDetailsSort.SortOn.Site_Desc:
                            orderBy = "order by s.name desc";
                            break;
                        case UserDetailsSort.SortOn.Usage_Asc:
                            orderBy = "order by sitebytesin asc";
                            break;
                        case UserDetailsSort.SortOn.Usage_Desc:
                            orderBy = "order by sitebytesin desc";
                            break;
                    }
                    mySQL += orderBy;

                    //query the aggregations table to get the information
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");

                    // The connection is never opened explicitly; each adapter Fill, here and in
                    // GetTypes, opens and closes it on its own.
                    SQLiteDataAdapter dA = new SQLiteDataAdapter(mySQL, conn);
                    DataSet ds = new DataSet();

                    SQLiteParameter p1 = new SQLiteParameter("User");
                    p1.Value = this.userName;
                    dA.SelectCommand.Parameters.Add(p1);
                    // With no matching rows, Tables[0] still exists with zero rows, so the loop
                    // below does nothing and dtSites keeps only its columns.
                    dA.Fill(ds);

                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        //create a row
                        drSite = dtSites.NewRow();

                        drSite["SiteID"] = Convert.ToString(dr["siterowid"]);
                        // The site name is URL-escaped for the link and HTML-encoded for the
                        // visible text, so characters such as < or ' in a name are encoded instead
                        // of ending the attribute or adding markup.
                        drSite["SiteName"] = "<a href='urldetails.aspx?site=" + UrlArg(Convert.ToString(dr["sitename"])) + "'>" + WebUtility.HtmlEncode(Convert.ToString(dr["sitename"])) + "</a>";
                        // Hits are shown with the current culture's group separators, e.g. 1234567
                        // as 1,234,567 under en-US; the id is the numeric rowid, and dt is written
                        // without escaping.
                        drSite["SiteHits"] = "<a class=\"Usage\" href=\"SiteHitsFloatingChart.ashx?id=" + Convert.ToString(dr["siterowid"]) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "\">" + string.Format("{0:N0}", Convert.ToInt64(dr["sitehits"])) + "</a>";

                        //hyperlink for the chart
                        Int64 bytesin, bytesout;
                        bytesin = Convert.ToInt64(dr["sitebytesin"]);
                        bytesout = Convert.ToInt64(dr["sitebytesout"]);

                        // When nothing was sent, Usage shows only the incoming total; otherwise it
                        // shows "in / out", with both sized by Formatters.GetFormattedBytes.
                        if (bytesout == 0)
                        {
                            drSite["Usage"] = "<a class=\"Usage\" href=\"SiteUsageFloatingChart.ashx?id=" + Convert.ToString(dr["siterowid"]) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "\">" + Formatters.GetFormattedBytes(bytesin) + "</a>";
                        }
                        else
                        {
                            drSite["Usage"] = "<a class=\"Usage\" href=\"SiteUsageFloatingChart.ashx?id=" + Convert.ToString(dr["siterowid"]) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "\">" + Formatters.GetFormattedBytes(bytesin) + " / " + Formatters.GetFormattedBytes(bytesout) + "</a>";
                        }

                        drSite["SiteCategory"] = Convert.ToString(dr["sitecategory"]);
                        // SiteID is read back from the string just stored and converted to int for
                        // the lookup; since GetTypes runs one query per site row, a user with many
                        // sites means as many extra queries.
                        drSite["FileTypes"] = GetTypes(Convert.ToInt32(drSite["SiteID"]), userName, conn);


                        dtSites.Rows.Add(drSite);

                    }
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException exc)
            {
                // dtSites.Reset drops rows and columns, so the rerun can add its columns again
                // from scratch. After ten counted failures, the exception is dropped and the table
                // keeps whatever the failed attempt had added.
                if (errorCount < 10)
                {
                    DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
                    errorCount++;
                    Thread.Sleep(100);
                    dtSites.Reset();
                    PopulateUserDetails();
                }
                else
                {

                }

            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }

        }

       

        /// <summary>
        /// Builds the FileTypes cell for one site: one link per payload type the user received from
        /// it, most frequent first, labelled by FileTypes.GetFileType with the summed count, e.g.
        /// "X(12)". The query uses p_sUserName while the links use the userName field; every caller
        /// passes that field, so the two agree.
        /// </summary>
        private string GetTypes(int p_iSiteID, string p_sUserName, SQLiteConnection p_Conn)
        {
            string fileTypes = string.Empty;

            try
            {
                string mySQL =
                    "select a.payloadtypein as accesspayloadtypein, sum(a.count) as mycount from access a, users u where a.siterowid = @SiteID and u.rowid = a.userrowid and u.name = @User group by a.payloadtypein order by mycount desc";
                SQLiteDataAdapter dA = new SQLiteDataAdapter(mySQL, p_Conn);

                SQLiteParameter p0 = new SQLiteParameter("SiteID");
                p0.Value = p_iSiteID;
                dA.SelectCommand.Parameters.Add(p0);

                SQLiteParameter p1 = new SQLiteParameter("User");
                p1.Value = p_sUserName;
                dA.SelectCommand.Parameters.Add(p1);


                DataSet ds = new DataSet();
                dA.Fill(ds);

                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    int fileTypeCode = Convert.ToInt32(dr["accesspayloadtypein"]);
                    string fileType = FileTypes.GetFileType(fileTypeCode);
                    string fileCount = Convert.ToString(dr["mycount"]);
                    // Every link is written ending in ", </a>", so links can be joined without
                    // tracking which one is last.
                    fileTypes = fileTypes + "<a class=\"Usage\" href=\"SiteFTypeFloatingChart.ashx?id=" + Convert.ToString(p_iSiteID) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "&type=" + fileTypeCode + "\">" + fileType + "(" + fileCount + ")" + ", </a>";
                }
                // Drops the last six characters, the final ", </a>", and closes that link with
                // "</a>", e.g. "…A(5), </a>…B(2), </a>" becomes "…A(5), </a>…B(2)</a>".
                fileTypes = fileTypes.Substring(0, fileTypes.Length - 6) + "</a>";
            }
            catch (SQLiteException exc)
            {
                // Retries the same site on the same connection after 100 ms, counting in
                // errorCount2; once ten failures are counted, it returns the text built so far.
                if (errorCount2 < 10)
                {
                    DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
                    errorCount2++;
                    Thread.Sleep(100);
                    return GetTypes(p_iSiteID, p_sUserName, p_Conn);
                }
                else
                {
                    return fileTypes;
                }

            }
            catch (Exception exc)
            {
                // Other errors are logged, and the text built so far is returned, so the outer
                // loop goes on with the next site.
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
            return fileTypes;
        }

        /// <summary>
        /// Works like PopulateUserDetails but keeps only sites whose name contains Site, matched
        /// with LIKE '%Site%'. In that pattern, % and _ inside Site also act as wildcards, and
        /// SQLite's LIKE ignores ASCII letter case by default.
        /// </summary>
        public void PopulateUserDetailsWithSites()
        {
            try
            {
                if (File.Exists(dbPath))
                {
                    DataColumn dcSiteID = new DataColumn("SiteID", typeof(System.String));
                    dtSites.Columns.Add(dcSiteID);

                    DataColumn dcSiteName = new DataColumn("SiteName", typeof(System.String));
                    dtSites.Columns.Add(dcSiteName);

                    DataColumn dcSiteHits = new DataColumn("SiteHits", typeof(System.String));
                    dtSites.Columns.Add(dcSiteHits);

                    DataColumn dcUsage = new DataColumn("Usage", typeof(System.String));
                    dtSites.Columns.Add(dcUsage);

                    DataColumn dcFileTypes = new DataColumn("FileTypes", typeof(System.String));
                    dtSites.Columns.Add(dcFileTypes);

                    DataColumn dcSiteCategory = new DataColumn("SiteCategory", typeof(System.String));
                    dtSites.Columns.Add(dcSiteCategory);

                    DataRow drSite;

                    //SQL statement that modifies the sort filed based on [User selection.]
                    string mySQL =
    "select s.rowid as siterowid, s.name as sitename, sum(a.count) as sitehits, sum(a.bytesin) as sitebytesin, sum(a.bytesout) as sitebytesout, s.siteinfo as sitecategory from sites s, access a, users u where a.userrowid = u.rowid and a.siterowid = s.rowid and u.name = @User  and s.name LIKE @Site group by s.name ";
                    //modify the sorting order based on user selection
                    string orderBy = "";
                    switch (sortField)
                    {
                        case UserDetailsSort.SortOn.Hits_Asc:
                            orderBy = "order by sitehits asc";
                            break;
                        case UserDetailsSort.SortOn.Hits_Desc:
                            orderBy = "order by sitehits desc";
                            break;
                        case UserDetailsSort.SortOn.Site_Asc:
                            orderBy = "order by s.name asc";
                            break;
                        case UserDetailsSort.SortOn.Site_Desc:
                            orderBy = "order by s.name desc";
                            break;
                        case UserDetailsSort.SortOn.Usage_Asc:
                            orderBy = "order by sitebytesin asc";
                            break;
                        case UserDetailsSort.SortOn.Usage_Desc:
                            orderBy = "order by sitebytesin desc";
                            break;
                    }
                    mySQL += orderBy;

                    //query the aggregations table to get the information
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");

                    SQLiteDataAdapter dA = new SQLiteDataAdapter(mySQL, conn);
                    DataSet ds = new DataSet();

                    SQLiteParameter p1 = new SQLiteParameter("User");
                    p1.Value = this.userName;
                    dA.SelectCommand.Parameters.Add(p1);
                    //adding site name
                    if (site.Contains("http://"))
                    { 
                        site = site.Replace("http://", "");
                    }
                    p1 = new SQLiteParameter("Site");
                    // Wraps the fragment so that any site name containing it matches, e.g. "news"
                    // becomes "%news%".
                    p1.Value = "%"+ site +"%";
                    dA.SelectCommand.Parameters.Add(p1);


                    dA.Fill(ds);

                    // Row building from here on matches PopulateUserDetails, including one
                    // GetTypes query per site.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        //create a row
                        drSite = dtSites.NewRow();

                        drSite["SiteID"] = Convert.ToString(dr["siterowid"]);
                        drSite["SiteName"] = "<a href='urldetails.aspx?site=" + UrlArg(Convert.ToString(dr["sitename"])) + "'>" + WebUtility.HtmlEncode(Convert.ToString(dr["sitename"])) + "</a>";
                        drSite["SiteHits"] = "<a class=\"Usage\" href=\"SiteHitsFloatingChart.ashx?id=" + Convert.ToString(dr["siterowid"]) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "\">" + string.Format("{0:N0}", Convert.ToInt64(dr["sitehits"])) + "</a>";

                        //hyperlink for the chart
                        Int64 bytesin, bytesout;
                        bytesin = Convert.ToInt64(dr["sitebytesin"]);
                        bytesout = Convert.ToInt64(dr["sitebytesout"]);

                        if (bytesout == 0)
                        {
                            drSite["Usage"] = "<a class=\"Usage\" href=\"SiteUsageFloatingChart.ashx?id=" + Convert.ToString(dr["siterowid"]) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "\">" + Formatters.GetFormattedBytes(bytesin) + "</a>";
                        }
                        else
                        {
                            drSite["Usage"] = "<a class=\"Usage\" href=\"SiteUsageFloatingChart.ashx?id=" + Convert.ToString(dr["siterowid"]) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "\">" + Formatters.GetFormattedBytes(bytesin) + " / " + Formatters.GetFormattedBytes(bytesout) + "</a>";
                        }

                        drSite["SiteCategory"] = Convert.ToString(dr["sitecategory"]);
                        drSite["FileTypes"] = GetTypes(Convert.ToInt32(drSite["SiteID"]), userName, conn);


                        dtSites.Rows.Add(drSite);

                    }
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException exc)
            {
                // Shares errorCount with the other Populate methods; because site already holds
                // its stripped value, the rerun finds nothing more to strip.
                if (errorCount < 10)
                {
                    DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
                    errorCount++;
                    Thread.Sleep(100);
                    dtSites.Reset();
                    PopulateUserDetailsWithSites();
                }
                else
                {

                }

            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }

        }


        /// <summary>
        /// Works like PopulateUserDetails but keeps only sites whose siteinfo contains the text in
        /// Site, using LIKE '%Site%'; here Site is a category fragment and is not changed.
        /// </summary>
        public void PopulateUserDetailsWithCategory()
        {
            try
            {
                if (File.Exists(dbPath))
                {
                    DataColumn dcSiteID = new DataColumn("SiteID", typeof(System.String));
                    dtSites.Columns.Add(dcSiteID);

                    DataColumn dcSiteName = new DataColumn("SiteName", typeof(System.String));
                    dtSites.Columns.Add(dcSiteName);

                    DataColumn dcSiteHits = new DataColumn("SiteHits", typeof(System.String));
                    dtSites.Columns.Add(dcSiteHits);

                    DataColumn dcUsage = new DataColumn("Usage", typeof(System.String));
                    dtSites.Columns.Add(dcUsage);

                    DataColumn dcFileTypes = new DataColumn("FileTypes", typeof(System.String));
                    dtSites.Columns.Add(dcFileTypes);

                    DataColumn dcSiteCategory = new DataColumn("SiteCategory", typeof(System.String));
                    dtSites.Columns.Add(dcSiteCategory);

                    DataRow drSite;

                    //SQL statement that modifies the sort filed based on [User selection.]
                    string mySQL =
    "select s.rowid as siterowid, s.name as sitename, sum(a.count) as sitehits, sum(a.bytesin) as sitebytesin, sum(a.bytesout) as sitebytesout, s.siteinfo as sitecategory from sites s, access a, users u where a.userrowid = u.rowid and a.siterowid = s.rowid and u.name = @User  and s.siteinfo LIKE @Category group by s.name ";
                    //modify the sorting order based on user selection
                    string orderBy = "";
                    switch (sortField)
                    {
                        case UserDetailsSort.SortOn.Hits_Asc:
                            orderBy = "order by sitehits asc";
                            break;
                        case UserDetailsSort.SortOn.Hits_Desc:
                            orderBy = "order by sitehits desc";
                            break;
                        case UserDetailsSort.SortOn.Site_Asc:
                            orderBy = "order by s.name asc";
                            break;
                        case UserDetailsSort.SortOn.Site_Desc:
                            orderBy = "order by s.name desc";
                            break;
                        case UserDetailsSort.SortOn.Usage_Asc:
                            orderBy = "order by sitebytesin asc";
                            break;
                        case UserDetailsSort.SortOn.Usage_Desc:
                            orderBy = "order by sitebytesin desc";
                            break;
                    }
                    mySQL += orderBy;

                    //query the aggregations table to get the information
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");

                    SQLiteDataAdapter dA = new SQLiteDataAdapter(mySQL, conn);
                    DataSet ds = new DataSet();

                    SQLiteParameter p1 = new SQLiteParameter("User");
                    p1.Value = this.userName;
                    dA.SelectCommand.Parameters.Add(p1);
                    
                    //create  the site category parameter
                    p1 = new SQLiteParameter("Category");
                    // Same wildcard wrapping as the site filter, but matched against s.siteinfo;
                    // an empty Site gives "%%", which keeps every site whose siteinfo is not null.
                    p1.Value = "%" + site + "%";
                    dA.SelectCommand.Parameters.Add(p1);


                    dA.Fill(ds);

                    // Row building from here on matches PopulateUserDetails, including one
                    // GetTypes query per site.
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        //create a row
                        drSite = dtSites.NewRow();

                        drSite["SiteID"] = Convert.ToString(dr["siterowid"]);
                        drSite["SiteName"] = "<a href='urldetails.aspx?site=" + UrlArg(Convert.ToString(dr["sitename"])) + "'>" + WebUtility.HtmlEncode(Convert.ToString(dr["sitename"])) + "</a>";
                        drSite["SiteHits"] = "<a class=\"Usage\" href=\"SiteHitsFloatingChart.ashx?id=" + Convert.ToString(dr["siterowid"]) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "\">" + string.Format("{0:N0}", Convert.ToInt64(dr["sitehits"])) + "</a>";

                        //hyperlink for the chart
                        Int64 bytesin, bytesout;
                        bytesin = Convert.ToInt64(dr["sitebytesin"]);
                        bytesout = Convert.ToInt64(dr["sitebytesout"]);

                        if (bytesout == 0)
                        {
                            drSite["Usage"] = "<a class=\"Usage\" href=\"SiteUsageFloatingChart.ashx?id=" + Convert.ToString(dr["siterowid"]) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "\">" + Formatters.GetFormattedBytes(bytesin) + "</a>";
                        }
                        else
                        {
                            drSite["Usage"] = "<a class=\"Usage\" href=\"SiteUsageFloatingChart.ashx?id=" + Convert.ToString(dr["siterowid"]) + "&user=" + UrlArg(userName) + "&dt=" + date.ToString("s") + "\">" + Formatters.GetFormattedBytes(bytesin) + " / " + Formatters.GetFormattedBytes(bytesout) + "</a>";
                        }

                        drSite["SiteCategory"] = Convert.ToString(dr["sitecategory"]);
                        drSite["FileTypes"] = GetTypes(Convert.ToInt32(drSite["SiteID"]), userName, conn);


                        dtSites.Rows.Add(drSite);

                    }
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException exc)
            {
                // Uses the same shared errorCount and Reset-then-rerun pattern as the other
                // Populate methods.
                if (errorCount < 10)
                {
                    DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
                    errorCount++;
                    Thread.Sleep(100);
                    dtSites.Reset();
                    PopulateUserDetailsWithCategory();
                }
                else
                {

                }

            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }

        }


    }
}
