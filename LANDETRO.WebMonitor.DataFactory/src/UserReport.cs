/*
 * Builds a per-user traffic report for a date range from a Firebird history database, with
 * optional filters, sorting and paging, and lets remoting clients hold the result for a limited
 * time. The constructor does all the work: it opens its own connection, builds the FROM list and
 * filter clauses together with their parameters, runs a count query to size the pages, and then
 * runs the main aggregate query, whose rows fill UserList. Both queries share one command, so
 * every parameter added for the count is reused by the main query. The lease override and the
 * Renewal callback keep the object reachable until five minutes after the report was built, and
 * GetCsvColumns supplies the CSV header.
 */
using System;
using System.Collections.Generic;
using LANDETRO.WebMonitor.DataFactory.Base;
using FirebirdSql.Data.FirebirdClient;
using System.Data.Common;
using System.Text;
using System.Data;
using System.Runtime.Remoting.Lifetime;

namespace LANDETRO.WebMonitor.DataFactory
{
    public class UserReport : MarshalByRefObject, ISponsor, IUserReport, ICsv
    {
        #region Private Members
        DateTime dtLastUse = DateTime.Now;
        /// <summary>
        /// Stays 0 when the paged count finds no rows, because the page calculation is skipped in
        /// that case.
        /// </summary>
        private int totalPages = 0;
        #endregion

        #region Public Properties
        public int TotalPages
        {
            get { return totalPages; }
        }
        /// <summary>
        /// Content of userListreport
        /// </summary>
        private List<User> userList = new List<User>();
        public List<User> UserList
        {
            get { return userList; }
            set { userList = value; }
        }
        #endregion


        #region Constructor
        /// <summary>
        /// pageNumber is 1-based, and -1 returns every row without a count query; isSearch switches
        /// the site filter from an exact match to a contains match.
        /// </summary>
        public UserReport(string siteFilter, string categoryFilter, string domainFilter, SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            using (var conn = new FbConnection("User=SYSDBA; Password=YOUR_PASSWORD; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;"))
            {
                try
                {
                    FbCommand fbComm;

                    fbComm = new FbCommand("", conn);
                    using (FbCommand cmd = (FbCommand)fbComm)
                    {
                        //open connection
                        fbComm.Connection.Open();
                        DebugHelper.LogInfo("Creating UserReport...", "LANDETRO.WebMonitor.DataFactory");
                        // from always starts with USERS and ACCESS; the count query relies on that
                        // exact text to strip USERS later.
                        string catFilter = "", from = " USERS, ACCESS ";
                        // SITES is joined for either a site filter or a domain filter; each of
                        // those filter branches adds the SITEID join condition.
                        if ((siteFilter.Trim() != "") || (domainFilter.Trim() != "")) { from += ", SITES "; }

                        if (categoryFilter.Trim() != "")
                        {
                            from += ", CATEGORIES ";
                            catFilter += " AND CATEGORIES.CATEGORYID=ACCESS.CATEGORYID " +
                                         " AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";
                            // Wrapping the value in % makes LIKE match any category name that
                            // contains the filter text.
                            cmd.Parameters.Add("@CATNAME", FbDbType.VarChar).Value = string.Format("%{0}%", categoryFilter);
                        }

                        if (domainFilter.Trim() != "")
                        {
                            catFilter += " AND SITES.SITEID=ACCESS.SITEID " +
                                         " AND SITES.DOMAINNAME=@DOMNAME ";
                            // Domain matching is exact; unlike the site filter, it has no contains
                            // mode.
                            cmd.Parameters.Add("@DOMNAME", FbDbType.VarChar).Value = domainFilter;
                        }

                        if (siteFilter.Trim() != "")
                        {
                            if (isSearch)
                            {
                                catFilter += " AND SITES.SITEID=ACCESS.SITEID " +
                                             " AND SITES.SITE LIKE @SNAME ";
                                cmd.Parameters.Add("@SNAME", FbDbType.VarChar).Value = string.Format("%{0}%", siteFilter);
                            }
                            else
                            {
                                catFilter += " AND SITES.SITEID=ACCESS.SITEID " +
                                             " AND SITES.SITE=@SNAME ";
                                cmd.Parameters.Add("@SNAME", FbDbType.VarChar).Value = siteFilter;
                            }
                        }

                        if (nonRefOnly)
                        {
                            catFilter += " AND ACCESS.NONREFERRAL=1 ";
                        }

                        // Count is unnecessary if pageNumber == -1
                        long recordCount = 0;
                        // The date parameters are added before either query runs, because both
                        // queries use the same parameter set and the same range bounds, with both
                        // ends included.
                        cmd.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = dtFrom;
                        cmd.Parameters.Add("@ACCESSDATETO", FbDbType.Date).Value = dtTo;
                        // The count is taken only for paged requests; with -1 recordCount stays 0,
                        // and the check below still lets the main query run.
                        if (pageNumber != -1)
                        {
                            StringBuilder sbCount = new StringBuilder();
                            sbCount.Append("SELECT COUNT(DISTINCT ACCESS.USERID) ");
                            // Turns " USERS, ACCESS " into a FROM list of ACCESS plus any joined
                            // filter tables, since counting distinct ACCESS.USERID does not need
                            // the USERS table.
                            string from1 = from.Replace("USERS,","");
                            sbCount.Append(string.Format("FROM {0} WHERE ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ",
                                from1));
                                

                            sbCount.Append(catFilter);


                            cmd.CommandText = sbCount.ToString();

                            

                            //execute to get how many records returned. We need it to calc # of pages
                            recordCount = Convert.ToInt64(cmd.ExecuteScalar());
                        }

                        // A paged request whose count is 0 skips the main query, leaving UserList
                        // empty and TotalPages at 0.
                        if (recordCount > 0 || pageNumber == -1)
                        {
                            //Calc total pages
                            totalPages = Common.GetTotalPages(recordCount, recordsPerPage);

                            //Set LIMIT param accordingly,i.e. limiting results by pages
                            string limitString = "";
                            if (pageNumber != -1)
                            {
                                // Example: page 3 at 20 rows per page gives FIRST 20 SKIP 40,
                                // which is rows 41 to 60 of the sorted result.
                                int offset = recordsPerPage * (pageNumber - 1);
                                limitString = string.Format("FIRST {0} SKIP {1}", recordsPerPage, offset);
                            }

                            StringBuilder sb = new StringBuilder();
                            //main woking part, querying and getting the report's content
                            sb.Append(string.Format("SELECT {0} USERNAME, SUM(TOTALHITS) AS TOTALHITS, ", limitString));
                            sb.Append("SUM(NOOFSITES) AS NOOFSITES, SUM(TOTALBYTESIN) AS TOTALBYTESIN, " +
                                                        "SUM(TOTALBYTESOUT) AS TOTALBYTESOUT, SUM(TOT) AS TOTALMINUTES ");
                            sb.Append("FROM( ");
                            // The inner query groups by user, time slot and date; the outer query
                            // then sums those groups per user.
                            sb.Append("SELECT USERS.USERNAME AS USERNAME, ACCESS.TIMESLOT, ACCESS.ACCESSDATE, MAX(ACCESS.TOTALTIME) AS TOT, " +
                                        "SUM(HITS) AS TOTALHITS, COUNT(DISTINCT ACCESS.SITEID) AS NOOFSITES, SUM(BYTESIN) AS TOTALBYTESIN, " +
                                        "SUM(BYTESOUT) AS TOTALBYTESOUT ");
                            // TOTALMINUTES is the sum of the largest TOTALTIME in each slot, and
                            // NOOFSITES is the sum of the distinct-site counts per slot, so a site
                            // seen in two slots counts twice.
                            sb.Append(string.Format("FROM {0} WHERE USERS.USERID = ACCESS.USERID AND ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ", from));
                            sb.Append(string.Format("ACCESS.ACCESSDATE <= @ACCESSDATETO "));
                            sb.Append(catFilter);
                            sb.Append("GROUP BY USERS.USERNAME, ACCESS.TIMESLOT, ACCESS.ACCESSDATE) ");
                            sb.Append("GROUP BY USERNAME ");
                            // The BANDWIDTH options sort on bytes in and the TOTALBANDWIDTH
                            // options on bytes out; any unlisted value falls back to the user name
                            // in ascending order.
                            switch (sortField)
                            {
                                case SortOn.BANDWIDTHASC:
                                    sb.Append("ORDER BY TOTALBYTESIN ASC;");
                                    break;
                                case SortOn.BANDWIDTHDES:
                                    sb.Append("ORDER BY TOTALBYTESIN DESC;");
                                    break;
                                case SortOn.HITSASC:
                                    sb.Append("ORDER BY TOTALHITS ASC;");
                                    break;
                                case SortOn.HITSDES:
                                    sb.Append("ORDER BY TOTALHITS DESC;");
                                    break;
                                case SortOn.NAMEASC:
                                    sb.Append("ORDER BY USERNAME ASC;");
                                    break;
                                case SortOn.NAMEDES:
                                    sb.Append("ORDER BY USERNAME DESC;");
                                    break;
                                case SortOn.NOOFSITEASC:
                                    sb.Append("ORDER BY NOOFSITES ASC;");
                                    break;
                                case SortOn.NOOFSITEDES:
                                    sb.Append("ORDER BY NOOFSITES DESC;");
                                    break;
                                case SortOn.TIMEASC:
                                    sb.Append("ORDER BY TOTALMINUTES ASC;");
                                    break;
                                case SortOn.TIMEDES:
                                    sb.Append("ORDER BY TOTALMINUTES DESC;");
                                    break;
                                case SortOn.TOTALBANDWIDTHASC:
                                    sb.Append("ORDER BY TOTALBYTESOUT ASC;");
                                    break;
                                case SortOn.TOTALBANDWIDTHDES:
                                    sb.Append("ORDER BY TOTALBYTESOUT DESC;");
                                    break;
                                default:
                                    sb.Append("ORDER BY USERNAME ASC;");
                                    break;
                            }
                            cmd.CommandText = sb.ToString();


                            // The command runs the main query with the same parameters as the
                            // count query; its rows are added to UserList in the order the SQL
                            // returns them.
                            using (FbDataReader reader = fbComm.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    User user = new User();
                                    user.UserName = Convert.ToString(reader[reader.GetOrdinal("USERNAME")]);
                                    user.Hits = Convert.ToInt64(reader[reader.GetOrdinal("TOTALHITS")]);
                                    user.NumberOfSites = Convert.ToInt32(reader[reader.GetOrdinal("NOOFSITES")]);
                                    user.Minutes = Convert.ToInt32(reader[reader.GetOrdinal("TOTALMINUTES")]);
                                    user.BytesIn = Convert.ToUInt64(reader[reader.GetOrdinal("TOTALBYTESIN")]);
                                    user.BytesOut = Convert.ToUInt64(reader[reader.GetOrdinal("TOTALBYTESOUT")]);
                                    UserList.Add(user);
                                }
                                reader.Close();
                            }
                        }
                    }
                    DebugHelper.LogInfo("Creating UserReport... DONE", "LANDETRO.WebMonitor.DataFactory");
                }
                catch (Exception ex)
                {
                    //write exception to log
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                    throw new Exception("Failed to create User Report");
                }
                finally
                {
                    //if connection is open
                    if (conn.State == ConnectionState.Open)
                    {
                        //close it
                        conn.Close();
                    }
                    // Disposing here releases the connection before the using block ends, and
                    // dtLastUse is stamped even when the report fails.
                    conn.Dispose();
                    dtLastUse = DateTime.Now;
                }
            }
        }
        #endregion

        #region Private Methods

       
        /// <summary>
        /// Calc total number of pages
        /// </summary>
        /// <param name="recordCount">Total Number of Records</param>
        /// <param name="recordsPerPage">Total Number of Records Per Page</param>
        /// <returns></returns>
        private int GetTotalPages(long recordCount, int recordsPerPage)
        {
            // The division is integer division on long values, so Ceiling has no effect; the
            // remainder check below does the rounding up.
            double result = recordCount / recordsPerPage;
            int totalPages = (int)Math.Ceiling(result);
            // Example: 23 records at 10 per page gives 2 with a remainder of 3, so 3 pages; 20
            // records gives 2 pages; a recordsPerPage of 0 throws DivideByZeroException.
            if (recordCount % recordsPerPage == 0)
            {
                return totalPages;
            }
            return totalPages + 1;
        }
        #endregion


        #region Overriden
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();

            // Lease settings can only be changed while the lease is still initial, so an existing
            // lease is returned unchanged.
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(30);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
                // This object becomes its own sponsor, so Renewal decides on each expiry instead
                // of the lease lapsing after 30 seconds.
                lease.Register(this);
            }
            return lease;
        }
        #endregion
        public TimeSpan Renewal(ILease lease)
        {
            // dtLastUse is set only when the report is built, so the lease ends at the first
            // renewal more than five minutes after construction, even if clients keep reading the
            // object.
            if ((DateTime.Now - dtLastUse).TotalMinutes > 5)
            {
                //returning TimeSpan.Zero allows the Garbage collector
                //to clean up this object
                return TimeSpan.Zero;
            }
            return TimeSpan.FromSeconds(180);
        }
        #region ICsv Members

        public string GetCsvColumns()
        {
            StringBuilder tempCsvColumns = new StringBuilder();
            // One comma-separated header line with nine column names.
            tempCsvColumns.Append("User/IP, Hits, Bytes Downloaded, Bytes Uploaded, Total Downloaded, ");
            tempCsvColumns.Append("Total Uploaded, Minutes, Total Surf Time, Number of Sites Viewed");

            return tempCsvColumns.ToString();
        }
        #endregion
    }
}
