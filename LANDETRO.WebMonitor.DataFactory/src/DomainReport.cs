/*
 * Builds a filtered report of web access totals per domain name by running Firebird queries in its
 * constructor and keeping the rows in DomainList. The constructor adds FROM tables and WHERE
 * conditions for each non-blank filter and binds the filter values as parameters on a single
 * command. It then counts the distinct domains to set TotalPages and fetches only the requested
 * page. With pageNumber -1 it skips both the count and the paging and fetches every domain. The
 * object sponsors its own remoting lease while recently used, and GetCsvColumns supplies a CSV
 * header line.
 */
using System;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using System.Data.SqlClient;
using System.Runtime.Remoting.Lifetime;

namespace LANDETRO.WebMonitor.DataFactory
{
    public class DomainReport : MarshalByRefObject, ISponsor, IDomainReport, ICsv
    {

        #region Members
        private int totalPages;
        /// <summary>
        /// Set when the constructor finishes. Renewal measures idle time from this value against a
        /// 5-minute limit.
        /// </summary>
        private DateTime dtLastUse = DateTime.Now;
        /// <summary>
        /// Rows are only ever added to this list, so it stays empty when the count finds no
        /// matching domains.
        /// </summary>
        private List<Domain> domainList = new List<Domain>();
        #endregion Members

        #region Properties

        public int TotalPages
        {
            get { return totalPages; }
        }
        
        public List<Domain> DomainList
        {
            get { return domainList; }
            set { domainList = value; }
        }

        #endregion Properties

        /// <summary>
        /// All three filter strings must be non-null because Trim is called on each, and a blank or
        /// whitespace-only filter means no filter. pageNumber is 1-based, or -1 for all rows. Any
        /// failure is logged and rethrown as a generic exception, so the constructor yields no
        /// object.
        /// </summary>
        public DomainReport(string userFilter,
            string siteFilter,
            string categoryFilter,
            SortOn sortField,
            DateTime dtFrom,
            DateTime dtTo,
            bool nonRefOnly,
            int pageNumber,
            int recordsPerPage,
            bool isSearch)
        {

            // The connection is closed and disposed in finally whether the report succeeds or
            // fails. Errors from that cleanup are swallowed so they cannot replace the report's
            // own exception.
            FbConnection Conn = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
            try
            {
                using (FbCommand fbComm = new FbCommand("", Conn))
                {
                    Conn.Open();

                    //create DomainReport
                    DebugHelper.LogInfo("Creating DomainReport...", "LANDETRO.WebMonitor.DataFactory");

                    // Every optional condition begins with AND, so where can be appended directly
                    // after the fixed join and date conditions. from grows with the extra tables
                    // that a filter needs.
                    string where = "";
                    string from = " SITES, ACCESS ";

                    if (siteFilter.Trim() != "")
                    {
                        // In search mode the site text may appear anywhere in SITES.SITE because
                        // it is wrapped in % wildcards, so 'news' becomes '%news%'. Otherwise the
                        // text must equal the whole value.
                        if (isSearch)
                        {
                            where += " AND SITES.SITE LIKE @SNAME ";
                            fbComm.Parameters.Add("@SNAME", FbDbType.VarChar).Value = string.Format("%{0}%", siteFilter);

                        }
                        else
                        {
                            where += " AND SITES.SITE=@SNAME ";
                            fbComm.Parameters.Add("@SNAME", FbDbType.VarChar).Value = siteFilter;
                        }
                    }

                    // The category filter is a contains match in both modes, and it adds
                    // CATEGORIES with its join to ACCESS.
                    if (categoryFilter.Trim() != "")
                    {
                        from += ", CATEGORIES ";
                        where += " AND CATEGORIES.CATEGORYID=ACCESS.CATEGORYID AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";
                        fbComm.Parameters.Add("@CATNAME", FbDbType.VarChar).Value = string.Format("%{0}%", categoryFilter);
                    }

                    // The user filter is an exact match on USERNAME, with USERS joined through
                    // ACCESS.USERID.
                    if (userFilter.Trim() != "")
                    {
                        from += ", USERS ";
                        where += " AND USERS.USERID=ACCESS.USERID AND USERS.USERNAME=@UNAME ";
                        fbComm.Parameters.Add("@UNAME", FbDbType.VarChar).Value = userFilter;

                    }

                    // Keeps only rows flagged NONREFERRAL=1. The value is fixed, so no parameter
                    // is needed.
                    if (nonRefOnly)
                    {
                        where += " AND ACCESS.NONREFERRAL=1 ";
                    }

                    //Get the total number of pages
                    long TotalRecords = 0;

                    // The date parameters are added after the filters and serve both queries,
                    // because the count and the data query reuse the same command and parameter
                    // collection. Both bounds are inclusive.
                    fbComm.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = dtFrom;
                    fbComm.Parameters.Add("@ACCESSDATETO", FbDbType.Date).Value = dtTo;
                    // The count uses exactly the same FROM and WHERE as the data query and counts
                    // distinct domain names, so it equals the number of grouped rows that paging
                    // divides.
                    if (pageNumber != -1)
                    {
                        StringBuilder cmdText = new StringBuilder();
                        cmdText.Append("SELECT COUNT(DISTINCT SITES.DOMAINNAME) ");
                        cmdText.Append(string.Format("FROM {0} WHERE SITES.SITEID = ACCESS.SITEID AND ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", from));
                        cmdText.Append(where);

                        fbComm.CommandText = cmdText.ToString();
                        TotalRecords = (System.Convert.ToInt64(fbComm.ExecuteScalar()));

                    }
                    //only retrieve data if user and records returned..
                    if (TotalRecords > 0  || pageNumber == -1)
                    {
                        totalPages = Common.GetTotalPages(TotalRecords, recordsPerPage);
                        string pageLimit = "";
                        if (pageNumber != -1)
                        {
                            // Firebird's FIRST n SKIP m picks the page. For example, page 3 with
                            // 25 records per page gives startRec 50 and FIRST 25 SKIP 50, which is
                            // rows 51 to 75 of the ordered result.
                            int startRec = recordsPerPage * (pageNumber - 1);
                            pageLimit = string.Format("FIRST {0} SKIP {1}", recordsPerPage, startRec);
                        }
                        StringBuilder cmd = new StringBuilder();
                        // pageLimit goes directly after SELECT, where Firebird expects FIRST and
                        // SKIP. When it is empty, all groups are returned.
                        cmd.Append(string.Format("SELECT {0} SITES.DOMAINNAME, SUM(HITS) AS TOTALHITS, SUM(TOTALTIME) as TOTALMINUTES, ", pageLimit));
                        // NOOFUSERS and NOOFSITES count distinct users and distinct sites under
                        // each domain, while hits, minutes and bytes are summed over the filtered
                        // access rows.
                        cmd.Append("COUNT(DISTINCT ACCESS.USERID) AS NOOFUSERS, COUNT(DISTINCT ACCESS.SITEID) AS NOOFSITES, SUM(BYTESIN) AS TOTALBYTESIN, SUM(BYTESOUT) AS TOTALBYTESOUT ");
                        cmd.Append( string.Format("FROM {0} WHERE SITES.SITEID = ACCESS.SITEID AND ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", from));


                        cmd.Append(where);
                        cmd.Append("GROUP BY SITES.DOMAINNAME ");
                        // Each sort value maps to an ORDER BY on one of the output aliases. Any
                        // value without a case falls back to domain name ascending, the same as
                        // NameAsc.
                        switch (sortField)
                        {
                            case SortOn.BandwidthInAsc:
                                cmd.Append("ORDER BY TOTALBYTESIN ASC;");
                                break;

                            case SortOn.BandwidthInDesc:
                                cmd.Append("ORDER BY TOTALBYTESIN DESC;");
                                break;

                            case SortOn.HitsAsc:
                                cmd.Append("ORDER BY TOTALHITS ASC;");
                                break;

                            case SortOn.HitsDesc:
                                cmd.Append("ORDER BY TOTALHITS DESC;");
                                break;

                            case SortOn.NameAsc:
                                cmd.Append("ORDER BY DOMAINNAME ASC;");
                                break;

                            case SortOn.NameDesc:
                                cmd.Append("ORDER BY DOMAINNAME DESC;");
                                break;

                            case SortOn.NoOfSitesAsc:
                                cmd.Append("ORDER BY NOOFSITES ASC;");
                                break;

                            case SortOn.NoOfSitesDesc:
                                cmd.Append("ORDER BY NOOFSITES DESC;");
                                break;

                            case SortOn.NoOfUsersAsc:
                                cmd.Append("ORDER BY NOOFUSERS ASC;");
                                break;

                            case SortOn.NoOfUsersDesc:
                                cmd.Append("ORDER BY NOOFUSERS DESC;");
                                break;

                            case SortOn.MinutesAsc:
                                cmd.Append("ORDER BY TOTALMINUTES ASC;");
                                break;

                            case SortOn.MinutesDesc:
                                cmd.Append("ORDER BY TOTALMINUTES DESC;");
                                break;

                            case SortOn.BandwidthOutAsc:
                                cmd.Append("ORDER BY TOTALBYTESOUT ASC;");
                                break;

                            case SortOn.BandwidthOutDesc:
                                cmd.Append("ORDER BY TOTALBYTESOUT DESC;");
                                break;

                            default:
                                cmd.Append("ORDER BY DOMAINNAME ASC;");
                                break;
                        }
                        fbComm.CommandText = cmd.ToString();
                        using (DbDataReader reader = fbComm.ExecuteReader())
                        {

                            Domain record;
                            while (reader.Read())
                            {
                                record = new Domain();
                                // Columns are read by name, and the Convert calls set the record's
                                // types: users, sites and minutes become Int32, hits Int64, and
                                // bytes UInt64.
                                record.DomainName = Convert.ToString(reader[reader.GetOrdinal("DOMAINNAME")]);
                                record.NumberOfUsers = Convert.ToInt32(reader[reader.GetOrdinal("NOOFUSERS")]);
                                record.NumberOfSites = Convert.ToInt32(reader[reader.GetOrdinal("NOOFSITES")]);
                                record.Hits = Convert.ToInt64(reader[reader.GetOrdinal("TOTALHITS")]);
                                record.Minutes = Convert.ToInt32(reader[reader.GetOrdinal("TOTALMINUTES")]);
                                record.BytesIn = Convert.ToUInt64(reader[reader.GetOrdinal("TOTALBYTESIN")]);
                                record.BytesOut = Convert.ToUInt64(reader[reader.GetOrdinal("TOTALBYTESOUT")]);
                                // Rows are appended in query order, so DomainList keeps the chosen
                                // sort and page.
                                this.DomainList.Add(record);
                            }
                            reader.Close();
                        }
                    }
                    

                }
                DebugHelper.LogInfo("Creating DomainReport... DONE", "LANDETRO.WebMonitor.DataFactory");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to create Domain Report");
            }
            finally
            {

                try
                {
                    Conn.Close();
                    Conn.Dispose();
                }
                catch { }
                // Set after success and after failure alike, this starts the idle window that
                // Renewal checks.
                dtLastUse = DateTime.Now;
            }
        }

        

        #region ISponsor Members
        /// <summary>
        /// On first activation only, sets a 30-second initial lease, a 30-second sponsor timeout
        /// and a 30-second minimum renewal per call, and registers this object as its own sponsor.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(30);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
                lease.Register(this);
            }
            return lease;
        }

        /// <summary>
        /// Grants a further 180 seconds while the report was last used within 5 minutes, and
        /// returns zero otherwise so the lease lapses. Only the constructor sets dtLastUse in this
        /// class, so renewal stops being granted about 5 minutes after creation.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
            if ((DateTime.Now - dtLastUse).TotalMinutes > 5)
            {
                return TimeSpan.Zero;
            }

            return TimeSpan.FromSeconds(180);
        }
        #endregion

        #region ICsv Members

        /// <summary>
        /// Returns a fixed, comma-separated header of ten column names for CSV export. Any row
        /// written under this header has to supply values in the same order and count.
        /// </summary>
        public string GetCsvColumns()
        {
            StringBuilder str = new StringBuilder();
            str.Append("Domain, Hits, Bytes Downloaded, Bytes Uploaded, Total Downloaded, ");
            str.Append("Total Uploaded, Minutes, Total Surf Time, Number of Users, Number of Sites");
            return str.ToString();
        }

        #endregion ICsv Members
    }
}
