/*
 * Builds a per-user summary of traffic to one site, or to several sites joined by '|', from a
 * SQLite database and stores it as HTML link cells in a DataTable. A caller sets DatabasePath,
 * SiteName, Date and SortField, calls PopulateURLDetails, then reads URLDetailsDataTable.
 * PopulateURLDetails sums hits and bytes per user and orders them by SortField. For each user it
 * calls GetTypes on the same connection to list that user's payload types by count. Both methods
 * retry on SQLiteException through per-instance counters that are never reset.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Net;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class URLDetails
    {
        /// <summary>
        /// Chooses the order by clause; a value with no matching case leaves the rows in the order
        /// SQLite returns them.
        /// </summary>
        private URLDetailsSort.SortOn sortField;
        private String dbPath;
        private DataTable dtUsers;
        /// <summary>
        /// Holds one site name, or several separated by '|', each matched exactly against
        /// sites.name. It must be set before PopulateURLDetails, which calls Contains on it.
        /// </summary>
        private String siteName;
        /// <summary>
        /// Not used in any query; it is written into the chart links only, in the sortable "s"
        /// pattern.
        /// </summary>
        private DateTime date;

        /// <summary>
        /// Retry counters for PopulateURLDetails and GetTypes respectively. They are never reset,
        /// so ten retries is the total for the life of an instance, not per call.
        /// </summary>
        int errorCount;
        int errorCount2;

        public URLDetailsSort.SortOn SortField
        {
            get
            {
                return sortField;
            }

            set
            {
                this.sortField = value;
            }
        }

        public String DatabasePath
        {
            get
            {
                return this.dbPath;
            }

            set
            {
                this.dbPath = value;
            }
        }

        /// <summary>
        /// Returns the same table instance that PopulateURLDetails fills, so the table has no
        /// columns until that call finds the database file.
        /// </summary>
        public DataTable URLDetailsDataTable
        {
            get { return this.dtUsers; }
        }

        public String SiteName
        {
            get
            {
                return siteName;
            }

            set
            {
                siteName = value;
            }
        }

        public DateTime Date
        {
            get
            {
                return date;
            }

            set
            {
                date = value;
            }
        }

        public URLDetails()
        {
            this.dtUsers = new DataTable("Users");
        }

        /// <summary>
        /// Adds one row per user name that has access rows for the chosen sites. Columns are added
        /// on every call, so a second call on the same instance fails with a duplicate column name,
        /// which the general catch logs.
        /// </summary>
        public void PopulateURLDetails()
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    // Create the table columns
                    DataColumn col = new DataColumn("UserID", typeof(string));
                    this.dtUsers.Columns.Add(col);

                    col = new DataColumn("UserName", typeof(string));
                    dtUsers.Columns.Add(col);

                    col = new DataColumn("UserHits", typeof(string));
                    dtUsers.Columns.Add(col);

                    col = new DataColumn("Usage", typeof(string));
                    dtUsers.Columns.Add(col);

                    col = new DataColumn("FileTypes", typeof(string));
                    dtUsers.Columns.Add(col);

                    col = new DataColumn("SurfTime", typeof(string));
                    dtUsers.Columns.Add(col);

                    DataRow dr;

                    String SQL = "" +
                    "select " +
                        "u.rowid as userrowid, " +
                        "u.name as username, " +
                        "sum(a.count) as userhits, " +
                        "sum(a.bytesin) as userbytesin, " +
                        "sum(a.bytesout) as userbytesout " +
                    "from " +
                        "sites s, access a, users u " +
                    "where " +
                        "a.userrowid = u.rowid and " +
                        "a.siterowid = s.rowid and (";


                    List<SQLiteParameter> parameters = new List<SQLiteParameter>();

                    SQLiteParameter pr;

                    // Each '|'-separated name gets its own numbered parameter, joined with or.
                    // Example: "a.com|b.com" appends " s.name = @Site0  or  s.name = @Site1 ) "
                    // and adds parameters Site0 and Site1.
                    if (siteName.Contains("|"))
                    {
                        String[] SiteList = siteName.Split('|');
                        for (int i = 0; i < SiteList.Length; i++)
                        {
                            SQL += " s.name = @Site" + i + " ";
                            pr = new SQLiteParameter("Site" + i);
                            pr.Value = SiteList[i];
                            parameters.Add(pr);

                            if (i != SiteList.Length - 1)
                            {
                                SQL += " or ";
                            }
                            else
                            {
                                SQL += ") ";
                            }
                        }
                    }
                    else
                    {
                        SQL += " s.name = @Site)";
                        pr = new SQLiteParameter("Site");
                        pr.Value = siteName;
                        parameters.Add(pr);
                    }

                    // Grouping is by user name, so all access rows for one name across the chosen
                    // sites are summed into one result row.
                    SQL += "group by u.name ";

                    String sSort = "";
                    switch (sortField)
                    {
                        case URLDetailsSort.SortOn.Hits_Asc :
                            sSort = "order by userhits asc";
                            break; 

                        case URLDetailsSort.SortOn.Hits_Desc :
                            sSort = "order by userhits desc";
                            break;

                        case URLDetailsSort.SortOn.User_Asc:
                            sSort = "order by username asc";
                            break;

                        case URLDetailsSort.SortOn.User_Desc:
                            sSort = "order by username desc";
                            break;

                        case URLDetailsSort.SortOn.Usage_Asc:
                            sSort = "order by userbytesin asc";
                            break;

                        case URLDetailsSort.SortOn.Usage_Desc:
                            sSort = "order by userbytesin desc";
                            break;  
                    }

                    SQL += sSort;

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteDataAdapter da = new SQLiteDataAdapter(SQL, conn);
                    DataSet ds = new DataSet();

                    foreach (SQLiteParameter temp in parameters)
                    {
                        da.SelectCommand.Parameters.Add(temp);
                    }

                    da.Fill(ds);

                    foreach (DataRow dataRow in ds.Tables[0].Rows)
                    {
                        dr = dtUsers.NewRow();
                        dr["UserID"] = Convert.ToString(dataRow["userrowid"]);
                        string userName = Convert.ToString(dataRow["username"]);
                        // Values placed in query strings are URL-encoded, and the visible user
                        // name is HTML-encoded before it is wrapped in a link.
                        string siteParam = WebUtility.UrlEncode(SiteName ?? string.Empty);
                        dr["UserName"] = "<a href=\"userdetails.aspx?user=" + WebUtility.UrlEncode(userName) + "\">" + WebUtility.HtmlEncode(userName) + "</a>";
                        // N0 formats the hit count with group separators and no decimals, for
                        // example 12345 as 12,345 under an English culture.
                        dr["UserHits"] = "<a class=\"Usage\" href=\"UserHitsFloatingChart.ashx?id=" + Convert.ToString(dataRow["userrowid"]) + "&site=" + siteParam + "&dt=" + Date.ToString("s") + "\">" + string.Format("{0:N0}", Convert.ToInt64(dataRow["userhits"])) + "</a>";

                        Int64 iUserIn = Convert.ToInt64(dataRow["userbytesin"]);
                        Int64 iUserOut = Convert.ToInt64(dataRow["userbytesout"]);

                        // With zero bytes out only the bytes-in figure is shown; otherwise the
                        // cell reads "in / out".
                        if (iUserOut == 0)
                        {
                            dr["Usage"] = "<a class=\"Usage\" href=\"UserUsageFloatingChart.ashx?id=" + Convert.ToString(dataRow["userrowid"]) + "&site=" + siteParam + "&dt=" + Date.ToString("s") + "\">" + Formatters.GetFormattedBytes(iUserIn) + "</a>";
                        }
                        else
                        {
                            dr["Usage"] = "<a class=\"Usage\" href=\"UserUsageFloatingChart.ashx?id=" + Convert.ToString(dataRow["userrowid"]) + "&site=" + siteParam + "&dt=" + Date.ToString("s") + "\">" + Formatters.GetFormattedBytes(iUserIn) + " / " + Formatters.GetFormattedBytes(iUserOut) + "</a>";
                        }

                        // UserID was stored as a string and is converted back here. A rowid above
                        // Int32.MaxValue throws OverflowException, which ends the fill in the
                        // general catch.
                        dr["FileTypes"] = GetTypes(Convert.ToInt32(dr["UserID"]), this.siteName, conn);

                        this.dtUsers.Rows.Add(dr);
                    }

                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException exc1)
            {
                // The whole method reruns after 100 ms. Reset clears columns as well as rows,
                // which is why the rerun can add the columns again. Once this instance has used
                // ten retries, a further failure returns silently and leaves whatever that attempt
                // had added.
                if (errorCount < 10)
                {
                    DebugHelper.LogError(exc1, "LANDETRO.WebMonitor.DataHandler");
                    errorCount++;
                    System.Threading.Thread.Sleep(100);
                    dtUsers.Reset();
                    PopulateURLDetails();
                }
                else
                {
                    return;
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Returns one link per payload type that the user has for the chosen sites, for example
        /// "...&gt;T1(5), &lt;/a&gt;&lt;a ...&gt;T2(2)&lt;/a&gt;". The user id is written into the
        /// SQL as digits, while the site names go through parameters built as in
        /// PopulateURLDetails.
        /// </summary>
        private string GetTypes(int p_iUserID, string p_sSiteName, SQLiteConnection p_Conn)
        {
            string sTypesString = string.Empty;

            try
            {
                String SQL = "";

                SQLiteDataAdapter da;
                DataSet ds;

                SQL = "" +
                "select " +
                    "a.payloadtypein as accesspayloadtypein, " +
                    "sum(a.count) as mycount " +
                "from " +
                    "access a, " +
                    "sites s " +
                "where " +
                    "a.userrowid = " + p_iUserID + " and " +
                    "s.rowid = a.siterowid and (";

                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                SQLiteParameter pr;

                if (siteName.Contains("|"))
                {
                    String[] SiteList = siteName.Split('|');
                    for (int i = 0; i < SiteList.Length; i++)
                    {
                        SQL += " s.name = @Site" + i + " ";
                        pr = new SQLiteParameter("Site" + i);
                        pr.Value = SiteList[i];
                        parameters.Add(pr);

                        if (i != SiteList.Length - 1)
                        {
                            SQL += " or ";
                        }
                        else
                        {
                            SQL += ")";
                        }
                    }
                }
                else
                {
                    SQL += " s.name = @Site) ";
                    pr = new SQLiteParameter("Site");
                    pr.Value = siteName;
                    parameters.Add(pr);
                }

                // Sorting by the summed count puts the most frequent type first in the string.
                SQL += "group by a.payloadtypein " +
                "order by mycount desc";

                da = new SQLiteDataAdapter(SQL, p_Conn);
                foreach (SQLiteParameter temp in parameters)
                {
                    da.SelectCommand.Parameters.Add(temp);
                }
                ds = new DataSet();
                da.Fill(ds);

                int iTypeIn;
                string type;
                string count;

                foreach (DataRow dataRow in ds.Tables[0].Rows)
                {
                    iTypeIn = Convert.ToInt32(dataRow["accesspayloadtypein"]);
                    type = LANDETRO.WebMonitor.Common.FileTypes.GetFileType(iTypeIn);
                    count = Convert.ToString(dataRow["mycount"]);

                    sTypesString += "<a class=\"Usage\" href=\"UserFTypeFloatingChart.ashx?id=" + Convert.ToString(p_iUserID) + "&site=" + WebUtility.UrlEncode(this.siteName ?? string.Empty) + "&dt=" + Date.ToString("s") + "&type=" + iTypeIn + "\">" + WebUtility.HtmlEncode(type) + "(" + WebUtility.HtmlEncode(count) + "), </a>";
                }

                // Every entry ends in ", </a>", which is six characters; cutting them and adding
                // "</a>" drops the separator after the last entry. With no rows the string is
                // empty, so Substring receives a length of -6 and throws. The general catch logs
                // that, and an empty string is returned.
                sTypesString = (sTypesString.Substring(0, sTypesString.Length - 6)) + "</a>";

            }
            catch (SQLiteException exc1)
            {
                // Reruns the query after 100 ms and returns the nested call's result. errorCount2
                // is shared by every user of this instance, so once ten retries have been used, a
                // failure returns the string as built so far.
                if (errorCount2 < 10)
                {
                    DebugHelper.LogError(exc1, "LANDETRO.WebMonitor.DataHandler");
                    errorCount2++;
                    System.Threading.Thread.Sleep(100);
                    sTypesString = GetTypes(p_iUserID, p_sSiteName, p_Conn);
                }
                else
                {
                    return sTypesString;
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }

            return sTypesString;
        }
    }
}
