/*
 * Builds either one page or an unpaged top list of per-site traffic totals from the Firebird
 * history database, all inside the constructor. It puts the rows in SiteList and the page count in
 * TotalPages. The constructor builds the FROM list and the WHERE filter from the optional user,
 * domain and category filters. For a paged request it counts the matching sites first, then runs
 * the grouped, sorted query on the same command, so both queries share the date and filter
 * parameters. The instance is a remoting object that sponsors its own lease and stops renewing it
 * five minutes after the report was built.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.WebMonitor.DataFactory.Base;






namespace LANDETRO.WebMonitor.DataFactory
{
    public class SiteReport : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, ISiteReport, ICsv
    {
        /// <summary>
        /// Set only by the constructor; it stays 0 when a paged request counts no matching sites,
        /// because the result block is then skipped.
        /// </summary>
        int totalPages = 0;

        #region Accessors
        public int TotalPages
        {
            get { return totalPages; }
        }

        public List<Site> SiteList
        {
            get { return siteList; }
            set { siteList = value; }
        }
        #endregion

        #region Private Class Variables
        /// <summary>
        /// Time the report finished building, set in the constructor's finally block. Renewal
        /// measures idle time from it, and nothing else in this class refreshes it.
        /// </summary>
        private DateTime dtLastUse = DateTime.Now;

        private List<Site> siteList = new List<Site>();
        #endregion

        #region Constructor - Destructor

        /// <summary>
        /// This class stores site report datails
        /// that retrieved as result of specific user query
        /// </summary>
        /// <param name="pageNumber">page number of results (-1 top)</param>
        /// <param name="recordsPerPage">records per page</param>
        /// <param name="isSearch">paging or search from beginning</param>
        /// <param name="sortField">sort fied. See Sort Enum</param>
        public SiteReport(string userFilter, string domainFilter, string categoryFilter, SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            // The connection is created and owned here; the finally block below closes and
            // disposes it whether the queries succeed or fail.
            var fbConn = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
            try
            {
                using (FbCommand fbComm = new FbCommand("", fbConn))
                {
                    fbConn.Open();

                    DebugHelper.LogInfo("Creating SiteReport...", "LANDETRO.WebMonitor.DataFactory");

                    // filter collects extra AND clauses added after each query's fixed WHERE
                    // conditions, and TableSites collects the FROM list. Each optional filter adds
                    // its join table, join condition and parameter together so the three stay in
                    // step.
                    string filter = "";
                    string TableSites = " SITES, ACCESS ";
                    //check filtering
                    if (domainFilter.Trim() != "")
                    {
                        // The domain must match exactly. This clause is also why the count query
                        // keeps SITES in its FROM list when a domain filter is given.
                        filter += " AND SITES.SITEID=ACCESS.SITEID" +
                                  " AND SITES.DOMAINNAME=@DOMNAME ";

                        fbComm.Parameters.Add("@DOMNAME", FbDbType.VarChar).Value = domainFilter;
                    }
                    if (categoryFilter.Trim() != "")
                    {
                        TableSites += ", CATEGORIES ";

                        filter += " AND CATEGORIES.CATEGORYID=ACCESS.CATEGORYID" +
                                  " AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";

                        // Category names match by substring: "Sport" becomes "%Sport%" and matches
                        // any category name containing it.
                        fbComm.Parameters.Add("@CATNAME", FbDbType.VarChar).Value = string.Format("%{0}%", categoryFilter);
                    }
                    if (userFilter.Trim() != "")
                    {
                        TableSites += ", USERS ";

                        filter += " AND USERS.USERID=ACCESS.USERID" +
                                  " AND USERS.USERNAME=@UNAME ";

                        fbComm.Parameters.Add("@UNAME", FbDbType.VarChar).Value = userFilter;
                    }
                    // Keeps only ACCESS rows flagged NONREFERRAL = 1; no extra table is needed.
                    if (nonRefOnly)
                    {
                        filter += " AND ACCESS.NONREFERRAL=1 ";
                    }

                    Int64 numRecords = 0;

                    //skip count for top n list
                    fbComm.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = dtFrom;
                    // Both date bounds are inclusive (>= and <=). Like every parameter above, they
                    // stay on the command for both the count query and the main query, which is
                    // why they are added before this branch.
                    fbComm.Parameters.Add("@ACCESSDATETO", FbDbType.Date).Value = dtTo;
                    // A pageNumber of -1 asks for an unpaged top list, so the count is skipped and
                    // numRecords stays 0.
                    if (pageNumber != -1)
                    {
                        //First count the number of available records
                        StringBuilder SQLCount = new StringBuilder();
                        // Counts distinct site ids within the same date range and filters, which
                        // gives the number of rows to page over.
                        SQLCount.Append("SELECT COUNT(DISTINCT ACCESS.SITEID) ");

                        string tableSitesOrReportingTable = TableSites;
                        // Without a domain filter nothing in the count query refers to SITES, so
                        // "SITES," is removed: " SITES, ACCESS , CATEGORIES " becomes "  ACCESS ,
                        // CATEGORIES ". With a domain filter SITES must stay, because that filter
                        // tests SITES.DOMAINNAME.
                        if (domainFilter.Trim() == "")
                        {
                            tableSitesOrReportingTable = TableSites.Replace("SITES,", "");
                        }

                        SQLCount.Append(string.Format("FROM {0} WHERE ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", tableSitesOrReportingTable));
                        SQLCount.Append(filter);



                        fbComm.CommandText = SQLCount.ToString();
                        numRecords = Convert.ToInt64(fbComm.ExecuteScalar());
                    }

                    // A paged request with zero matches skips the main query and leaves SiteList
                    // empty; a top list always runs it.
                    if ((numRecords > 0) || (pageNumber == -1))
                    {
                        totalPages = Common.GetTotalPages(numRecords, recordsPerPage);
                        string top = "";

                        if (pageNumber != -1)
                        {
                            // Pages start at 1. With recordsPerPage 20 and pageNumber 3, prevCount
                            // is 40 and the clause is "FIRST 20 SKIP 40", which returns rows 41 to
                            // 60 of the sorted result. For a top list, top stays empty and every
                            // grouped row comes back.
                            int prevCount = recordsPerPage * (pageNumber - 1);
                            top = string.Format("FIRST {0} SKIP {1}", recordsPerPage, prevCount);
                        }

                        StringBuilder SQL = new StringBuilder();
                        // Firebird expects FIRST/SKIP directly after SELECT, so the clause is
                        // formatted into the start of the statement.
                        SQL.Append(string.Format("SELECT {0} SITES.SITE, SUM(HITS) AS TOTALHITS, SUM(TOTALTIME) as TOTALMINUTES, ", top));
                        SQL.Append("COUNT(DISTINCT ACCESS.USERID) AS NOOFUSERS, SUM(BYTESIN) AS TOTALBYTESIN, SUM(BYTESOUT) AS TOTALBYTESOUT ");
                        // Unlike the count query, this one always joins SITES, because it groups
                        // by and returns SITES.SITE.
                        SQL.Append(string.Format("FROM {0} WHERE SITES.SITEID = ACCESS.SITEID AND ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", TableSites));
                        SQL.Append(filter);

                        SQL.Append("GROUP BY SITES.SITE ");

                        // ORDER BY uses the output aliases. Any SortOn value without its own case
                        // falls back to site name ascending, the same as NAME_ASC.
                        switch (sortField)
                        {
                            //Sort Begin
                            case SortOn.SITEDOWNLOAD_ASC:
                                SQL.Append("ORDER BY TOTALBYTESIN ASC;");
                                break;
                            case SortOn.SITEDOWNLOAD_DESC:
                                SQL.Append("ORDER BY TOTALBYTESIN DESC;");
                                break;
                            case SortOn.HITS_ASC:
                                SQL.Append("ORDER BY TOTALHITS ASC;");
                                break;
                            case SortOn.HITS_DESC:
                                SQL.Append("ORDER BY TOTALHITS DESC;");
                                break;
                            case SortOn.NAME_ASC:
                                SQL.Append("ORDER BY SITE ASC;");
                                break;
                            case SortOn.NAME_DESC:
                                SQL.Append("ORDER BY SITE DESC;");
                                break;
                            case SortOn.NOOFUSERS_ASC:
                                SQL.Append("ORDER BY NOOFUSERS ASC;");
                                break;
                            case SortOn.NOOFUSERS_DESC:
                                SQL.Append("ORDER BY NOOFUSERS DESC;");
                                break;
                            case SortOn.SURFTIME_ASC:
                                SQL.Append("ORDER BY TOTALMINUTES ASC;");
                                break;
                            case SortOn.SURFTIME_DESC:
                                SQL.Append("ORDER BY TOTALMINUTES DESC;");
                                break;
                            case SortOn.UPLOAD_ASC:
                                SQL.Append("ORDER BY TOTALBYTESOUT ASC;");
                                break;
                            case SortOn.UPLOAD_DESC:
                                SQL.Append("ORDER BY TOTALBYTESOUT DESC;");
                                break;
                            default:
                                SQL.Append("ORDER BY SITE ASC;");
                                break;
                            //Sort End
                        }

                        fbComm.CommandText = SQL.ToString();

                        using (FbDataReader reader = fbComm.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Site aSite = new Site();
                                // Columns are found by alias name, so renaming an alias in the SQL
                                // above must be matched here.
                                aSite.SiteName = System.Convert.ToString(reader[reader.GetOrdinal("SITE")]);
                                aSite.NumberOfUsers = System.Convert.ToInt32(reader[reader.GetOrdinal("NOOFUSERS")]);

                                aSite.Hits = System.Convert.ToInt64(reader[reader.GetOrdinal("TOTALHITS")]);
                                aSite.Minutes = System.Convert.ToInt32(reader[reader.GetOrdinal("TOTALMINUTES")]);
                                aSite.BytesIn = System.Convert.ToUInt64(reader[reader.GetOrdinal("TOTALBYTESIN")]);
                                aSite.BytesOut = System.Convert.ToUInt64(reader[reader.GetOrdinal("TOTALBYTESOUT")]);


                                //add to list
                                siteList.Add(aSite);
                            }
                            reader.Close();

                        }
                    }
                }
                DebugHelper.LogInfo("Creating SiteReport... DONE", "LANDETRO.WebMonitor.DataFactory");
            }
            catch (Exception ex)
            {
                // The original exception goes only to the log; callers receive a generic exception
                // carrying just this message.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to create Site Report");
            }
            finally
            {
                // Close errors are swallowed so that Dispose and the dtLastUse update still run.
                // dtLastUse is stamped even when building the report failed.
                try
                {
                    fbConn.Close();
                }
                catch { }
                fbConn.Dispose();
                dtLastUse = DateTime.Now;
            }
        }


        #endregion

        #region ISPonsor

        /// <summary>
        /// Configures the lease only while it is still in its initial state. It gets 30 seconds of
        /// initial life and 30 seconds for a sponsor to answer, and each remote call extends it to
        /// at least 30 seconds. The object registers itself as its own sponsor, so Renewal decides
        /// whether it lives on.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(30);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
                lease.Register(this);
            }
            return lease;
        }

        /// <summary>
        /// Returning zero declines renewal, so the lease lapses; otherwise 180 more seconds are
        /// granted. Because dtLastUse is set only when the report is built, a report built 4
        /// minutes ago gets 180 seconds, while one built 6 minutes ago gets zero, however often it
        /// has been read since.
        /// </summary>
        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
        {
            if ((DateTime.Now - dtLastUse).TotalMinutes > 5)
            {
                return TimeSpan.Zero; // return TimeSpan.Zero for disconnect
            }
            else
            {
                return TimeSpan.FromSeconds(180); // return new renewal time
            }
        }

        #endregion

        /// <summary>
        /// Returns nine column headers joined into one comma-separated line, in the fixed order
        /// given by these two appends.
        /// </summary>
        public string GetCsvColumns()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Site, Hits, Bytes Downloaded, Bytes Uploaded, Total Downloaded, ");
            sb.Append("Total Uploaded, Minutes, Total Surf Time, Number of Users");

            return sb.ToString();
        }

    }
}
