/*
 * Builds a per-category traffic summary (hits, minutes, bytes, distinct users and sites) from the
 * ACCESS table of a Firebird history database, all inside the constructor, for a remote client.
 * Optional user, domain and site filters and a referral flag add joins, clauses and bound
 * parameters to a shared FROM list and filter string. When a page is requested, a COUNT of
 * distinct categories sizes the paging first. Then a grouped SELECT with FIRST/SKIP and a chosen
 * sort fills CategoryList. The same lease and sponsor logic keeps the object alive until five
 * minutes after loading.
 */
using System;
using System.Collections.Generic;
using System.Text;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Runtime.Remoting;
using FirebirdSql.Data.FirebirdClient;
using System.Runtime.Remoting.Lifetime;

namespace LANDETRO.WebMonitor.DataFactory
{
    public class CategoryReport : MarshalByRefObject, ISponsor, ICategoryReport, ICsv
    {
        /// <summary>
        /// Assigned only here and in the constructor's finally block, so Renewal counts idle
        /// minutes from the end of loading.
        /// </summary>
        DateTime dtLastUse = DateTime.Now;

        private int totalPages = 0;

        /// <summary>
        /// Stays 0 when a requested page has no matching categories.
        /// </summary>
        public int TotalPages
        {
            get { return totalPages; }
        }

        private List<Category> categoryList = new List<Category>();
        public List<Category> CategoryList
        {
            get { return categoryList; }
            set { categoryList = value; }
        }

        /// <summary>
        /// Blank filters are ignored, and non-blank ones are bound untrimmed. isSearch only changes
        /// the site filter, from exact equality to a substring match. pageNumber is 1-based, and -1
        /// returns every category without counting. A null filter fails at Trim and becomes the
        /// generic report failure.
        /// </summary>
        public CategoryReport(string userFilter, string siteFilter, string domainFilter,
            SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            FbConnection myConnection = new FbConnection("User=SYSDBA; Password=<db-password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
            try
            {
                using (FbCommand myCommand = new FbCommand("", myConnection))
                {
                    myConnection.Open();
                    DebugHelper.LogInfo("Creating DomainReport...", "LANDETRO.WebMonitor.DataFactory");

                    string filters = "";
                    string fromTable = " CATEGORIES, ACCESS ";
                    // SITES is added once if either the site or the domain filter is set. Each of
                    // those filters appends its own SITES.SITEID=ACCESS.SITEID join, so either one
                    // alone still ties SITES to ACCESS.
                    if (siteFilter.Trim() != "" || domainFilter.Trim() != "")
                    {
                        fromTable += ", SITES ";
                    }
                    // The user is matched by exact name through a USERS join on ACCESS.USERID.
                    if (userFilter.Trim() != "")
                    {
                        fromTable += ", USERS ";
                        filters += " AND USERS.USERID=ACCESS.USERID AND USERS.USERNAME=@UNAME ";
                        myCommand.Parameters.Add("@UNAME", FbDbType.VarChar).Value = userFilter;
                    }

                    if (domainFilter.Trim() != "")
                    {
                         filters += " AND SITES.SITEID=ACCESS.SITEID AND SITES.DOMAINNAME=@DOMNAME ";
                        myCommand.Parameters.Add("@DOMNAME", FbDbType.VarChar).Value = domainFilter;
                    }

                    if (siteFilter.Trim() != "")
                    {
                        // In search mode "news" is bound as "%news%", so any site containing it
                        // matches. Otherwise the site must match exactly.
                        if (isSearch)
                        {
                            filters += " AND SITES.SITEID=ACCESS.SITEID AND SITES.SITE LIKE @SNAME ";
                            myCommand.Parameters.Add("@SNAME", FbDbType.VarChar).Value = String.Format("%{0}%", siteFilter);
                        }
                        else
                        {
                            filters += " AND SITES.SITEID=ACCESS.SITEID AND SITES.SITE=@SNAME ";
                            myCommand.Parameters.Add("@SNAME", FbDbType.VarChar).Value = siteFilter;
                        }
                    }

                    // Keeps only accesses flagged as non-referral.
                    if (nonRefOnly)
                    {
                        filters += " AND ACCESS.NONREFERRAL=1 ";
                    }

                    Int64 totalRecords = 0;

                    //if specified a specific page then get number of records else return everything
                    myCommand.Parameters.Add("@ACCESSDATEFROM", FbDbType.TimeStamp).Value = dtFrom;
                    // Both dates are inclusive bounds. They are bound before either query is
                    // built, because the count and the main query run on this one command with the
                    // same parameters.
                    myCommand.Parameters.Add("@ACCESSDATETO", FbDbType.TimeStamp).Value = dtTo;
                    if (pageNumber != -1)
                    {
                        StringBuilder sbCountQuery = new StringBuilder();

                        sbCountQuery.Append("SELECT COUNT(DISTINCT ACCESS.CATEGORYID) ");
                        // The count reads category IDs straight from ACCESS, so CATEGORIES is
                        // dropped: " CATEGORIES, ACCESS , SITES " becomes "  ACCESS , SITES ".
                        // Distinct category IDs give the number of grouped rows the main query
                        // pages over.
                        string countFromTable = fromTable.Replace("CATEGORIES,", "");
                        sbCountQuery.Append(String.Format("FROM {0} WHERE ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", countFromTable));
                        sbCountQuery.Append(filters);

                        myCommand.CommandText = sbCountQuery.ToString();
                        totalRecords = Convert.ToInt64(myCommand.ExecuteScalar());
                    }

                    // With a page requested and a zero count, the main query is skipped and the
                    // list stays empty.
                    if (totalRecords > 0 || pageNumber == -1)
                    {
                        totalPages = Common.GetTotalPages(totalRecords, recordsPerPage);

                        string top = "";

                        if (pageNumber != -1)
                        {
                            // Page 1 with 25 rows per page gives "FIRST 25 SKIP 0". Page 4 gives
                            // "FIRST 25 SKIP 75", which returns rows 76 to 100.
                            int skipRecords = recordsPerPage * (pageNumber - 1);
                            top = String.Format("FIRST {0} SKIP {1}", recordsPerPage, skipRecords);
                        }

                        StringBuilder sbQuery = new StringBuilder();
                        // Firebird expects FIRST/SKIP directly after SELECT, which is why top is
                        // placed before the column list. Hits, minutes and bytes are sums, while
                        // users and sites are distinct counts per category.
                        sbQuery.Append(String.Format("SELECT {0} CATEGORIES.CATEGORYNAME, SUM(HITS) AS TOTALHITS, SUM(TOTALTIME) as TOTALMINUTES, ", top));
                        sbQuery.Append("COUNT(DISTINCT ACCESS.USERID) AS NOOFUSERS, COUNT(DISTINCT ACCESS.SITEID) AS NOOFSITES, SUM(BYTESIN) AS TOTALBYTESIN, SUM(BYTESOUT) AS TOTALBYTESOUT ");
                        sbQuery.Append(String.Format("FROM {0} WHERE CATEGORIES.CATEGORYID = ACCESS.CATEGORYID AND ACCESS.ACCESSDATE >= @ACCESSDATEFROM AND ACCESS.ACCESSDATE <= @ACCESSDATETO ", fromTable));
                        sbQuery.Append(filters);

                        sbQuery.Append("GROUP BY CATEGORIES.CATEGORYNAME ");

                        // Each case orders by an alias defined in the SELECT. Any value not listed
                        // sorts by category name ascending.
                        switch (sortField)
                        {
                            case SortOn.BytesInAsc:
                                sbQuery.Append("ORDER BY TOTALBYTESIN ASC;");
                                break;
                            case SortOn.BytesInDesc:
                                sbQuery.Append("ORDER BY TOTALBYTESIN DESC;");
                                break;
                            case SortOn.HitsAsc:
                                sbQuery.Append("ORDER BY TOTALHITS ASC;");
                                break;
                            case SortOn.HitsDesc:
                                sbQuery.Append("ORDER BY TOTALHITS DESC;");
                                break;
                            case SortOn.NameAsc:
                                sbQuery.Append("ORDER BY CATEGORYNAME ASC;");
                                break;
                            case SortOn.NameDesc:
                                sbQuery.Append("ORDER BY CATEGORYNAME DESC;");
                                break;
                            case SortOn.NoOfSitesAsc:
                                sbQuery.Append("ORDER BY NOOFSITES ASC;");
                                break;
                            case SortOn.NoOfSitesDesc:
                                sbQuery.Append("ORDER BY NOOFSITES DESC;");
                                break;
                            case SortOn.NoOfUsersAsc:
                                sbQuery.Append("ORDER BY NOOFUSERS ASC;");
                                break;
                            case SortOn.NoOfUsersDesc:
                                sbQuery.Append("ORDER BY NOOFUSERS DESC;");
                                break;
                            case SortOn.MinutesAsc:
                                sbQuery.Append("ORDER BY TOTALMINUTES ASC;");
                                break;
                            case SortOn.MinutesDesc:
                                sbQuery.Append("ORDER BY TOTALMINUTES DESC;");
                                break;
                            case SortOn.BytesOutAsc:
                                sbQuery.Append("ORDER BY TOTALBYTESOUT ASC;");
                                break;
                            case SortOn.BytesOutDesc:
                                sbQuery.Append("ORDER BY TOTALBYTESOUT DESC;");
                                break;
                            default:
                                sbQuery.Append("ORDER BY CATEGORYNAME ASC;");
                                break;
                        }

                        myCommand.CommandText = sbQuery.ToString();

                        // Aliases are looked up by name, so they must match the SELECT. Counts and
                        // minutes are converted to int, hits to long and byte totals to ulong. A
                        // value outside those ranges, such as a negative byte sum, throws and ends
                        // as the generic failure.
                        using (FbDataReader myReader = myCommand.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                Category c = new Category();
                                c.CategoryName = Convert.ToString(myReader[myReader.GetOrdinal("CATEGORYNAME")]);
                                c.NumberOfUsers = Convert.ToInt32(myReader[myReader.GetOrdinal("NOOFUSERS")]);
                                c.NumberOfSites = Convert.ToInt32(myReader[myReader.GetOrdinal("NOOFSITES")]);
                                c.Hits = Convert.ToInt64(myReader[myReader.GetOrdinal("TOTALHITS")]);
                                c.Minutes = Convert.ToInt32(myReader[myReader.GetOrdinal("TOTALMINUTES")]);
                                c.BytesIn = Convert.ToUInt64(myReader[myReader.GetOrdinal("TOTALBYTESIN")]);
                                c.BytesOut = Convert.ToUInt64(myReader[myReader.GetOrdinal("TOTALBYTESOUT")]);

                                this.CategoryList.Add(c);
                            }
                            myReader.Close();
                        }
                    }

                    DebugHelper.LogInfo("Creating DomainReport... DONE", "LANDETRO.WebMonitor.DataFactory");
                }
            }
            catch (Exception e2)
            {
                DebugHelper.LogError(e2, "LANDETRO.WebMonitor.DataFactory");
                // Callers only see this fixed message. The real cause is in the log.
                throw new Exception("Failed to create Category Report");
            }
            finally
            {
                // Errors while closing are ignored so they cannot mask the exception above.
                try
                {
                    myConnection.Close();
                    myConnection.Dispose();
                }
                catch { }
                dtLastUse = DateTime.Now;
            }
        }

        /// <summary>
        /// Settings apply only to a lease still in the Initial state. Each remote call keeps at
        /// least 30 seconds on the lease, and self-registration makes Renewal the sponsor consulted
        /// at expiry.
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
        /// Returns 180 more seconds while no more than five minutes have passed since dtLastUse.
        /// After that it returns zero, and the lease is allowed to expire.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
            //lease expried after 5 minutes of inactivity otherwise renew it
            if ((DateTime.Now - this.dtLastUse).TotalMinutes > 5)
            {
                return TimeSpan.Zero;
            }
            else
            {
                return TimeSpan.FromSeconds(180);
            }
        }

        /// <summary>
        /// Ten header columns, where the query yields seven values per category, so any writer of
        /// these rows has to produce values matching this header order.
        /// </summary>
        public string GetCsvColumns()
        {
            // The order here is the only column contract for CSV output. Inserting or moving a
            // heading shifts every column after it.
            StringBuilder sbHeader = new StringBuilder();
            sbHeader.Append("Category, Hits, Bytes Downloaded, Bytes Uploaded, Total Downloaded, ");
            sbHeader.Append("Total Uploaded, Minutes, Total Surf Time, Number of Users, Number of Sites");
            return sbHeader.ToString();
        }
    }
}
