/*
 * Builds a per-user summary of blocked-access records from a Firebird history database, all inside
 * the constructor, for a remote client. The constructor assembles a FROM list, extra filter
 * clauses and bound parameters from the optional category, policy and engine-type filters. When a
 * page is requested it first runs a COUNT query to size the paging, then a grouped SELECT with
 * FIRST/SKIP and a sort order that fills BlockedUserList. The lease setup and the ISponsor renewal
 * keep the object alive until five minutes after it finished loading.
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
    public class BlockedUserReport : MarshalByRefObject, ISponsor, IBlockedUserReport, ICsv
    {
        /// <summary>
        /// Only set at construction and in the constructor's finally block, so Renewal measures
        /// idle time from when the report finished loading, not from later calls.
        /// </summary>
        DateTime dtLastUse = DateTime.Now;

        private int totalPages = 0;

        /// <summary>
        /// Stays 0 when a requested page finds no matching users.
        /// </summary>
        public int TotalPages
        {
            get { return totalPages; }
        }

        private List<BlockedUser> blockedUserList = new List<BlockedUser>();
        public List<BlockedUser> BlockedUserList
        {
            get { return blockedUserList; }
            set { blockedUserList = value; }
        }

        /// <summary>
        /// Empty or whitespace-only filters are ignored, but a non-empty filter is bound untrimmed.
        /// pageNumber is 1-based, and -1 means no count and no paging, so every matching user is
        /// returned. A null filter fails at Trim and surfaces as the generic report failure.
        /// </summary>
        public BlockedUserReport(string policyFilter, string policyTypeFilter, string categoryFilter, BlockedSortOn sortField,
            DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            FbConnection myConnection = new FbConnection("User=SYSDBA; Password=<db-password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
            try
            {
                using (FbCommand myCommand = new FbCommand("", myConnection))
                {
                    myConnection.Open();
                    DebugHelper.LogInfo("Creating BlockedUserReport...", "LANDETRO.WebMonitor.DataFactory");

                    // filters only ever holds " AND ..." clauses appended after each query's
                    // date-range WHERE, and fromTable grows as filters need more tables.
                    string filters = "";
                    string fromTable = " USERS, BLOCKED ";

                    // Substring match: "web" is bound as "%web%" for LIKE.
                    if (categoryFilter.Trim() != "")
                    {
                        fromTable += ", CATEGORIES ";
                        filters += " AND CATEGORIES.CATEGORYID=BLOCKED.CATEGORYID AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";
                        myCommand.Parameters.Add("@CATNAME", FbDbType.VarChar).Value = String.Format("%{0}%", categoryFilter);
                    }

                    if (policyFilter.Trim() != "")
                    {
                        filters += " AND BLOCKED.POLICYNAME=@POLICYNAME ";
                        myCommand.Parameters.Add("@POLICYNAME", FbDbType.VarChar).Value = policyFilter;

                    }

                    // Joins through ENGINEBLOCKED, so a blocked row may appear once per linked
                    // engine; the COUNT(DISTINCT ...) aggregates keep such a row from being
                    // counted twice.
                    if (policyTypeFilter.Trim() != "")
                    {
                        fromTable += ", ENGINEBLOCKED, ENGINES ";

                        // "AntiVirus" stands for a group of three engine names written literally
                        // into the SQL, so no @ENGNAME parameter is bound in that case. Any other
                        // value must equal one engine name exactly.
                        if (policyTypeFilter != "AntiVirus")
                        {
                            filters += " AND ENGINES.ENGINENAME=@ENGNAME AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND BLOCKED.BLOCKEDID=ENGINEBLOCKED.BLOCKEDID ";
                            myCommand.Parameters.Add("@ENGNAME", FbDbType.VarChar).Value = policyTypeFilter;
                        }
                        else
                        {
                            filters += " AND (ENGINES.ENGINENAME='Kaspersky' OR ENGINES.ENGINENAME='Norman' OR ENGINES.ENGINENAME='BitDefender')" +
                                       "AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND BLOCKED.BLOCKEDID=ENGINEBLOCKED.BLOCKEDID ";
                        }
                    }

                    Int64 totalRecords = 0;

                    //if specified a specific page then get number of records else return everything
                    myCommand.Parameters.Add("@ACCESSDATEFROM", FbDbType.TimeStamp).Value = dtFrom;
                    // Both bounds are inclusive. They are bound before either query text is set
                    // because the count and the main query share this command and its parameters.
                    myCommand.Parameters.Add("@ACCESSDATETO", FbDbType.TimeStamp).Value = dtTo;
                    if (pageNumber != -1)
                    {
                        StringBuilder sbCountQuery = new StringBuilder();

                        sbCountQuery.Append("SELECT COUNT(DISTINCT BLOCKED.USERID) ");
                        // The count needs no USERS table: " USERS, BLOCKED , CATEGORIES " becomes
                        // "  BLOCKED , CATEGORIES ". It counts distinct users rather than blocked
                        // records, because the result has one row per user.
                        string countFromTable = fromTable.Replace("USERS,", "");
                        sbCountQuery.Append(String.Format("FROM {0} WHERE BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ", countFromTable));
                        sbCountQuery.Append(filters);

                        myCommand.CommandText = sbCountQuery.ToString();
                        totalRecords = Convert.ToInt64(myCommand.ExecuteScalar());
                    }

                    // A requested page whose count is zero skips the main query and leaves the
                    // list empty.
                    if (totalRecords > 0 || pageNumber == -1)
                    {
                        totalPages = Common.GetTotalPages(totalRecords, recordsPerPage);

                        string top = "";

                        if (pageNumber != -1)
                        {
                            // Page 3 with 20 per page gives "FIRST 20 SKIP 40", which returns rows
                            // 41 to 60.
                            int skipRecords = recordsPerPage * (pageNumber - 1);
                            top = String.Format("FIRST {0} SKIP {1}", recordsPerPage, skipRecords);
                        }

                        StringBuilder sbQuery = new StringBuilder();
                        sbQuery.Append(String.Format("SELECT {0} USERS.USERNAME, COUNT(DISTINCT BLOCKED.POLICYNAME) AS NOOFPOLICIES, ", top));
                        sbQuery.Append("COUNT(DISTINCT BLOCKED.SITEID) AS NOOFSITES, COUNT(DISTINCT BLOCKED.BLOCKEDID) AS NOOFBREACHES ");
                        sbQuery.Append(String.Format("FROM {0} WHERE USERS.USERID = BLOCKED.USERID AND BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ", fromTable));
                        sbQuery.Append(filters);

                        sbQuery.Append("GROUP BY USERS.USERNAME ");

                        // ORDER BY uses the aggregate aliases from the SELECT list. An unlisted
                        // value falls back to user name ascending.
                        switch (sortField)
                        {
                            case BlockedSortOn.UserNameAsc:
                                sbQuery.Append("ORDER BY USERNAME ASC;");
                                break;
                            case BlockedSortOn.UserNameDesc:
                                sbQuery.Append("ORDER BY USERNAME DESC;");
                                break;
                            case BlockedSortOn.NoOfBreachesAsc:
                                sbQuery.Append("ORDER BY NOOFBREACHES ASC;");
                                break;
                            case BlockedSortOn.NoOfBreachesDesc:
                                sbQuery.Append("ORDER BY NOOFBREACHES DESC;");
                                break;
                            case BlockedSortOn.NoOfPoliciesAsc:
                                sbQuery.Append("ORDER BY NOOFPOLICIES ASC;");
                                break;
                            case BlockedSortOn.NoOfPoliciesDesc:
                                sbQuery.Append("ORDER BY NOOFPOLICIES DESC;");
                                break;
                            case BlockedSortOn.NoOfSitesAsc:
                                sbQuery.Append("ORDER BY NOOFSITES ASC;");
                                break;
                            case BlockedSortOn.NoOfSitesDesc:
                                sbQuery.Append("ORDER BY NOOFSITES DESC;");
                                break;
                            default:
                                sbQuery.Append("ORDER BY USERNAME ASC;");
                                break;
                        }

                        myCommand.CommandText = sbQuery.ToString();

                        // Columns are read by alias through GetOrdinal, so renaming an alias in
                        // the SELECT breaks this mapping.
                        using (FbDataReader myReader = myCommand.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                BlockedUser l = new BlockedUser();
                                l.UserName = Convert.ToString(myReader[myReader.GetOrdinal("USERNAME")]);
                                l.NumberOfBreaches = Convert.ToInt64(myReader[myReader.GetOrdinal("NOOFBREACHES")]);
                                l.NumberOfPolicies = Convert.ToInt64(myReader[myReader.GetOrdinal("NOOFPOLICIES")]);
                                l.NumberOfSites = Convert.ToInt64(myReader[myReader.GetOrdinal("NOOFSITES")]);
                                this.blockedUserList.Add(l);
                            }
                            myReader.Close();
                        }
                    }

                    DebugHelper.LogInfo("Creating BlockedUserReport... DONE", "LANDETRO.WebMonitor.DataFactory");
                }
            }
            catch (Exception e2)
            {
                DebugHelper.LogError(e2, "LANDETRO.WebMonitor.DataFactory");
                // The original exception goes only to the log. Callers get a fixed message with no
                // inner exception.
                throw new Exception("Failed to create BlockedUser Report");
            }
            finally
            {
                // Close errors are swallowed so they cannot replace the exception thrown above.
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
        /// Lease properties can only be set while the lease is Initial. The object registers itself
        /// as sponsor, so Renewal is consulted before the 30-second lease expires.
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
        /// Within five minutes of dtLastUse this extends the lease by 180 seconds; after that it
        /// returns zero, which lets the lease lapse. A check 4 minutes after loading renews; one at
        /// 6 minutes does not.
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
        /// Header order is User, Breaches, Sites, Policies, which is not the SELECT's column order,
        /// so any CSV writer must follow this order.
        /// </summary>
        public string GetCsvColumns()
        {
            return "User, Breaches, Sites, Policies";
        }
    }
}
