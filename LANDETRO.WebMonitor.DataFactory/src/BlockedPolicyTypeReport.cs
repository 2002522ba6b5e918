/*
 * Builds, in its constructor, one page of blocked-activity totals per policy type from the
 * Firebird history database. The three antivirus engines are folded into one "AntiVirus" type.
 * Optional filters feed a shared table list, a shared WHERE fragment and command parameters. A
 * paged count sizes the pages, and a grouped query on the same command fills
 * BlockedPolicyTypeList. The object is served over .NET Remoting and sponsors its own lease, and
 * Renewal keeps it alive only while dtLastUse, stamped when the constructor ends, is recent.
 */
using System;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory
{
	public class BlockedPolicyTypeReport  : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, IBlockedPolicyTypeReport, ICsv
	{
        #region Members
        /// <summary>
        /// Set only when the report query runs; it stays 0 when a paged count finds no types or the
        /// constructor fails first.
        /// </summary>
        private int totalPages;
        /// <summary>
        /// Restamped in the constructor's finally block on success or failure, and read by Renewal
        /// as the start of idle time.
        /// </summary>
        private DateTime dtLastUse = DateTime.Now;
        #endregion
        #region Properties
        public int TotalPages
        {
            get { return totalPages; }
        }
        /// <summary>
        /// Filled once by the constructor in query order. It stays empty when the count is zero,
        /// and the setter lets callers swap the list.
        /// </summary>
        private System.Collections.Generic.List<BlockedPolicyType> blockedPolicyTypeList = new System.Collections.Generic.List<BlockedPolicyType>();
        public System.Collections.Generic.List<BlockedPolicyType> BlockedPolicyTypeList
        {
            get { return blockedPolicyTypeList; }
            set { blockedPolicyTypeList = value; }
        }
        #endregion
        public BlockedPolicyTypeReport(string userFilter, string policyFilter, string categoryFilter,
            BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            // Opened inside the try and closed in finally, so a failure anywhere below still
            // releases the pooled connection.
            FbConnection myConnection = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
            try
            {
                // A single command holds the parameters for both the count and the report query,
                // so each name is added once before either runs.
                using (FbCommand myCommand = new FbCommand("", myConnection))
                {
                    myConnection.Open();

                    DebugHelper.LogInfo("Creating UserReport...", "LANDETRO.WebMonitor.DataFactory");

                    // Filter fragments start with " AND " so they can follow the fixed date and
                    // join conditions. A null filter makes Trim throw, and the catch reports the
                    // generic failure.
                    string blockedFilter = "";
                    string tables = " BLOCKED, ENGINES, ENGINEBLOCKED ";
                    if (categoryFilter.Trim() != "")
                    {
                        tables += ", CATEGORIES ";
                        blockedFilter += " AND CATEGORIES.CATEGORYID=BLOCKED.CATEGORYID AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";
                        // The % on both sides matches the category text anywhere in the name, for
                        // example "news" within "Technology news".
                        myCommand.Parameters.Add("@CATNAME", FbDbType.VarChar).Value = string.Format("%{0}%", categoryFilter);
                    }
                    if (userFilter.Trim() != "")
                    {
                        tables += ", USERS ";
                        blockedFilter += " AND BLOCKED.USERID=USERS.USERID AND USERS.USERNAME=@USERNAME ";
                        myCommand.Parameters.Add("@USERNAME", FbDbType.VarChar).Value = userFilter;
                    }
                    if (policyFilter.Trim() != "")
                    {
                        // Exact policy-name match, unlike the substring match used for categories.
                        blockedFilter += " AND BLOCKED.POLICYNAME=@POLICYNAME";
                        myCommand.Parameters.Add("@POLICYNAME", FbDbType.VarChar).Value = policyFilter;
                    }

                    // Stays 0 when pageNumber is -1, since the count query is skipped in unpaged
                    // mode.
                    long itemsCount = 0;
                    myCommand.Parameters.Add("@ACCESSDATEFROM", FbDbType.TimeStamp).Value = dtFrom;
                    myCommand.Parameters.Add("@ACCESSDATETO", FbDbType.TimeStamp).Value = dtTo;
                    // -1 means the whole report with no FIRST/SKIP clause.
                    if (pageNumber != -1)
                    {
                        StringBuilder sbPages = new StringBuilder();
                        // Counts the folded types: the three antivirus engines make one row.
                        sbPages.Append("SELECT COUNT(DISTINCT IIF(ENGINES.ENGINENAME='Norman' OR ENGINES.ENGINENAME='Kaspersky' OR ENGINES.ENGINENAME='BitDefender', 'AntiVirus', ENGINES.ENGINENAME)) ");
                        sbPages.Append(string.Format("FROM {0} WHERE BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ", tables));
                        sbPages.Append("AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND BLOCKED.BLOCKEDID=ENGINEBLOCKED.BLOCKEDID ");
                        sbPages.Append(blockedFilter);

                        myCommand.CommandText = sbPages.ToString();

                        itemsCount = Convert.ToInt64(myCommand.ExecuteScalar());
                    }
                    
                    // Blocks in range from two antivirus engines and one other engine give a count
                    // of 2. A zero count in paged mode skips the report, leaving the list empty.
                    if (itemsCount > 0 || pageNumber == -1)
                    {
                        // In unpaged mode itemsCount is 0 here, so TotalPages comes from
                        // Common.GetTotalPages for zero items.
                        totalPages = Common.GetTotalPages(itemsCount, recordsPerPage);

                        string firstSkip = "";
                        if (pageNumber != -1)
                        {
                            // 1-based pages: page 2 at 10 per page gives FIRST 10 SKIP 10, which
                            // returns rows 11 to 20.
                            int skip = recordsPerPage * (pageNumber - 1);
                            firstSkip = string.Format("FIRST {0} SKIP {1}", recordsPerPage, skip);
                        }

                        StringBuilder sbReport = new StringBuilder();
                        sbReport.Append(string.Format("SELECT {0} IIF(ENGINES.ENGINENAME='Norman' OR ENGINES.ENGINENAME='Kaspersky' OR ENGINES.ENGINENAME='BitDefender', 'AntiVirus', ENGINES.ENGINENAME) AS ENGINENAME, COUNT(DISTINCT BLOCKED.USERID) AS NOOFUSERS, ", firstSkip));
                        // Here NOOFPOLICIES counts distinct policy names within each type.
                        // NOOFBREACHES counts distinct BLOCKED ids, so a block seen by several
                        // folded engines counts once.
                        sbReport.Append("COUNT(DISTINCT BLOCKED.SITEID) AS NOOFSITES, COUNT(DISTINCT BLOCKED.BLOCKEDID) AS NOOFBREACHES, COUNT(DISTINCT BLOCKED.POLICYNAME) AS NOOFPOLICIES ");
                        sbReport.Append(string.Format("FROM {0} WHERE BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ", tables));
                        sbReport.Append("AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND BLOCKED.BLOCKEDID=ENGINEBLOCKED.BLOCKEDID ");

                        sbReport.Append(blockedFilter);

                        sbReport.Append("GROUP BY ENGINENAME ");
                        // Rows carry no policy name, so the policy-name sorts fall back to type
                        // name. Any unlisted value sorts by type ascending.
                        switch (sortField)
                        {
                            case BlockedSortOn.PolicyNameAsc:
                            case BlockedSortOn.PolicyTypeAsc:
                                sbReport.Append("ORDER BY ENGINENAME ASC;");
                                break;

                            case BlockedSortOn.PolicyNameDesc:
                            case BlockedSortOn.PolicyTypeDesc:
                                sbReport.Append("ORDER BY ENGINENAME DESC;");
                                break;

                            case BlockedSortOn.countAsc:
                                sbReport.Append("ORDER BY NOOFUSERS ASC;");
                                break;

                            case BlockedSortOn.countDesc:
                                sbReport.Append("ORDER BY NOOFUSERS DESC;");
                                break;

                            case BlockedSortOn.NoBlockedAsc:
                                sbReport.Append("ORDER BY NOOFBREACHES ASC;");
                                break;

                            case BlockedSortOn.NoBlockedDesc:
                                sbReport.Append("ORDER BY NOOFBREACHES DESC;");
                                break;

                            case BlockedSortOn.NoOfPoliciesAsc:
                                sbReport.Append("ORDER BY NOOFPOLICIES ASC;");
                                break;

                            case BlockedSortOn.NoOfPoliciesDesc:
                                sbReport.Append("ORDER BY NOOFPOLICIES DESC;");
                                break;

                            case BlockedSortOn.NoOfSitesAsc:
                                sbReport.Append("ORDER BY NOOFSITES ASC;");
                                break;

                            case BlockedSortOn.NoOfSitesDesc:
                                sbReport.Append("ORDER BY NOOFSITES DESC;");
                                break;

                            default:
                                sbReport.Append("ORDER BY ENGINENAME ASC;");
                                break;
                        }
                        // Replaces the count SQL on the same command and keeps every parameter
                        // added above.
                        myCommand.CommandText = sbReport.ToString();

                        using (DbDataReader myReader = myCommand.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                BlockedPolicyType blockedPolicyType = new BlockedPolicyType();
                                // ENGINENAME is the folded alias, so antivirus engines arrive as
                                // one "AntiVirus" row.
                                blockedPolicyType.PolicyTypeName = Convert.ToString(myReader[myReader.GetOrdinal("ENGINENAME")]);
                                blockedPolicyType.NumberOfBreaches = Convert.ToInt64(myReader[myReader.GetOrdinal("NOOFBREACHES")]);
                                blockedPolicyType.NumberOfUsers = Convert.ToInt64(myReader[myReader.GetOrdinal("NOOFUSERS")]);
                                blockedPolicyType.NumberOfSites = Convert.ToInt64(myReader[myReader.GetOrdinal("NOOFSITES")]);
                                // The policy count is converted to int, while the other counts are
                                // converted to long.
                                blockedPolicyType.NumberOfPolicies = Convert.ToInt32(myReader[myReader.GetOrdinal("NOOFPOLICIES")]);
                                BlockedPolicyTypeList.Add(blockedPolicyType);
                            }
                            myReader.Close();
                        }
                    }
                }

                DebugHelper.LogInfo("Creating UserReport... DONE", "LANDETRO.WebMonitor.DataFactory");
            }
            catch (Exception ex)
            {
                // Only the log keeps the original exception. The caller receives a new Exception
                // with a fixed message and no inner exception.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to create User Report");
            }
            finally
            {
                // Close and Dispose errors are swallowed so they cannot hide the exception from
                // the try block.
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
        /// This method defined in MarshalByRefObject. We override it with
        /// our new lifetime.
        /// </summary>
        /// <returns></returns>
        public override object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease =
                (System.Runtime.Remoting.Lifetime.ILease)
                    base.InitializeLifetimeService();

            // Settings can be applied only while the lease is Initial. The object then lives 30 s,
            // each call renews it to at least 30 s, and the manager waits 30 s for Renewal.
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(30);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);

                // Register this object as the sponsor
                lease.Register(this);
            }
            return lease;
        }
        /// <summary>
        /// This is defined by System.Runtime.Remoting.Lifetime.ISponsor. Define 
        /// when we would like to extend our lifetime
        /// Now - we set a 3 min lease time if we have made a call in the last 5 mins
        /// </summary>
        /// <param name="lease"></param>
        /// <returns></returns>
        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
        {
            // A constructor that finished 3 minutes ago earns another 180 s. After more than 5
            // minutes Renewal returns TimeSpan.Zero and the lease lapses.
            TimeSpan dtResult = DateTime.Now - dtLastUse;
            if (dtResult.TotalMinutes > 5) return TimeSpan.Zero;
            return TimeSpan.FromSeconds(180);
        }

        public string GetCsvColumns()
        {
            // One header per BlockedPolicyType value read above, in the order type, breaches,
            // users, sites, policies.
            return "Policy Type, Breaches, Users, Sites, Policies";
        }
    }
}
