/*
 * Builds, in its constructor, one page of a blocked-policy summary from the Firebird history
 * database, with one row per policy name and policy type. The three antivirus engines are folded
 * into a single "AntiVirus" type. Optional filters feed a shared table list, a shared WHERE
 * fragment and command parameters. A count query then sizes the pages, and the grouped report
 * query runs on the same command and fills BlockedPolicyList. The object is served over .NET
 * Remoting and sponsors its own lease, so Renewal keeps it alive only while dtLastUse, stamped
 * when the constructor ends, is recent.
 */
#region Using Directives

using System;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Text;

#endregion Using Directives

namespace LANDETRO.WebMonitor.DataFactory
{
	public class BlockedPolicyReport  : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, IBlockedPolicyReport, ICsv
	{
        #region Members
        /// <summary>
        /// Set only when the report query runs, so it stays 0 when a paged count finds no rows or
        /// the constructor fails before that point.
        /// </summary>
        private int totalPages;
        /// <summary>
        /// Restamped in the constructor's finally block, on success or failure; Renewal measures
        /// idle time from this value.
        /// </summary>
        private DateTime dtLastUse = DateTime.Now;
        #endregion
        #region Properties
        public int TotalPages
        {
            get { return totalPages; }
        }
        /// <summary>
        /// Filled once by the constructor in query order. It stays empty when the paged count is
        /// zero. The public setter lets a caller replace the whole list.
        /// </summary>
        private System.Collections.Generic.List<BlockedPolicy> blockedPolicyList = new System.Collections.Generic.List<BlockedPolicy>();
        public System.Collections.Generic.List<BlockedPolicy> BlockedPolicyList
        {
            get { return blockedPolicyList; }
            set { blockedPolicyList = value; }
        }
        #endregion


        /// <summary>
        /// Constructor for the class
        /// </summary>
        public BlockedPolicyReport(string userFilter, string policyTypeFilter, string categoryFilter,
            BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
		{
            // Opened inside the try and closed in finally, so a failure at any later step still
            // returns the pooled connection.
            FbConnection myConnection = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
			try
			{
                // One command carries every parameter for both queries. Both SQL texts use the
                // same parameter names, so each parameter is added once before either query runs.
                using (FbCommand myCommand = new FbCommand("", myConnection))
                {
                    myConnection.Open();

                    DebugHelper.LogInfo("Creating UserReport...", "LANDETRO.WebMonitor.DataFactory");

                    // Each filter fragment starts with " AND " so it can follow the fixed date and
                    // join conditions of either query. A null filter string makes Trim throw, and
                    // the catch below turns that into the generic failure.
                    string blockedFilter = "";
                    string tables = " BLOCKED, ENGINES, ENGINEBLOCKED ";
                    // The count query uses the same tables and engine join, because it counts
                    // policy and type pairs.

                    if (categoryFilter.Trim() != "")
                    {
                        tables += ", CATEGORIES ";
                        // The % on both sides matches the text anywhere in the category name, so
                        // "mail" matches "Webmail". The user and engine filters below need exact
                        // equality instead.
                        blockedFilter += " AND CATEGORIES.CATEGORYID=BLOCKED.CATEGORYID AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";
                        myCommand.Parameters.Add("@CATNAME", FbDbType.VarChar).Value = string.Format("%{0}%", categoryFilter);
                    }
                    if (userFilter.Trim() != "")
                    {
                        tables += ", USERS ";
                        blockedFilter += " AND BLOCKED.USERID=USERS.USERID AND USERS.USERNAME=@USERNAME ";
                        myCommand.Parameters.Add("@USERNAME", FbDbType.VarChar).Value = userFilter;
                    }
                    if (policyTypeFilter.Trim() != "")
                    {
                        // Both queries already hold the engine tables in their base table list.
                        // "AntiVirus" is not a single engine name. It stands for the three engines
                        // that the report folds into one type.
                        if (policyTypeFilter != "AntiVirus")
                        {
                            // Any non-empty value other than "AntiVirus" must equal a single
                            // engine name exactly.
                            blockedFilter += " AND ENGINES.ENGINENAME=@ENGNAME ";
                            myCommand.Parameters.Add("@ENGNAME", FbDbType.VarChar).Value = policyTypeFilter;
                        }
                        else
                        {
                            // These literals must stay the same three names that the IIF in both
                            // queries folds, or filtered rows and displayed types would disagree.
                            blockedFilter += " AND (ENGINES.ENGINENAME='Kaspersky' OR ENGINES.ENGINENAME='Norman' OR ENGINES.ENGINENAME='BitDefender') ";
                        }
                    }

                    // Stays 0 in unpaged mode, because the count query is skipped there.
                    long itemsCount = 0;
                    myCommand.Parameters.Add("@ACCESSDATEFROM", FbDbType.TimeStamp).Value = dtFrom;
                    myCommand.Parameters.Add("@ACCESSDATETO", FbDbType.TimeStamp).Value = dtTo;
                    // A page number of -1 asks for every row with no FIRST/SKIP and no count
                    // query.
                    if (pageNumber != -1)
                    {
                        StringBuilder sbPages = new StringBuilder();
                        // Counts distinct "policy|type" strings, which is the number of groups the
                        // report query yields. For example, policy P1 blocked by two antivirus
                        // engines and by one other engine X gives "P1|AntiVirus" and "P1|X", so
                        // the count is 2.
                        sbPages.Append("SELECT COUNT(DISTINCT BLOCKED.POLICYNAME || '|' || IIF(ENGINES.ENGINENAME='Norman' OR ENGINES.ENGINENAME='Kaspersky' OR ENGINES.ENGINENAME='BitDefender', 'AntiVirus', ENGINES.ENGINENAME)) ");
                        sbPages.Append(string.Format("FROM {0} WHERE BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ", tables));
                        sbPages.Append(" AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND BLOCKED.BLOCKEDID=ENGINEBLOCKED.BLOCKEDID ");
                        sbPages.Append(blockedFilter);

                        myCommand.CommandText = sbPages.ToString();

                        itemsCount = Convert.ToInt64(myCommand.ExecuteScalar());
                    }

                    // In paged mode a zero count skips the report query, which leaves the list
                    // empty and TotalPages at 0.
                    if (itemsCount > 0 || pageNumber == -1)
                    {
                        // In unpaged mode itemsCount is still 0 here, so TotalPages is whatever
                        // Common.GetTotalPages returns for zero items.
                        totalPages = Common.GetTotalPages(itemsCount, recordsPerPage);

                        string firstSkip = "";
                        if (pageNumber != -1)
                        {
                            // Pages are 1-based: page 3 at 20 per page gives FIRST 20 SKIP 40,
                            // which returns rows 41 to 60.
                            int skip = recordsPerPage * (pageNumber - 1);
                            // Firebird takes FIRST/SKIP directly after SELECT, so the clause is
                            // formatted into the first fragment of the query.
                            firstSkip = string.Format("FIRST {0} SKIP {1}", recordsPerPage, skip);
                        }

                        StringBuilder sbReport = new StringBuilder();
                        sbReport.Append(string.Format("SELECT {0} IIF(ENGINES.ENGINENAME='Norman' OR ENGINES.ENGINENAME='Kaspersky' OR ENGINES.ENGINENAME='BitDefender', 'AntiVirus', ENGINES.ENGINENAME) AS ENGINENAME, ", firstSkip));
                        // Rows are grouped by policy name, so NOOFPOLICIES is at most 1 in each
                        // row, and it is not read back into BlockedPolicy.
                        sbReport.Append("BLOCKED.POLICYNAME, COUNT(DISTINCT BLOCKED.POLICYNAME) AS NOOFPOLICIES, COUNT(DISTINCT BLOCKED.USERID) AS NOOFUSERS, ");
                        // Counting distinct BLOCKED ids means a block seen by several engines that
                        // fold into one type counts as one breach.
                        sbReport.Append("COUNT(DISTINCT BLOCKED.SITEID) AS NOOFSITES, COUNT(DISTINCT BLOCKED.BLOCKEDID) AS NOOFBREACHES ");
                        sbReport.Append(string.Format("FROM {0} WHERE BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ", tables));
                        sbReport.Append(" AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND BLOCKED.BLOCKEDID=ENGINEBLOCKED.BLOCKEDID ");

                        sbReport.Append(blockedFilter);

                        sbReport.Append("GROUP BY BLOCKED.POLICYNAME, ENGINENAME ");
                        // Each sort value maps to an ORDER BY on one output column, and the count
                        // pair sorts by distinct users. Any value not listed falls back to policy
                        // name ascending.
                        switch (sortField)
                        {
                            case BlockedSortOn.PolicyNameAsc:
                                sbReport.Append("ORDER BY POLICYNAME ASC;");
                                break;

                            case BlockedSortOn.PolicyNameDesc:
                                sbReport.Append("ORDER BY POLICYNAME DESC;");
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

                            case BlockedSortOn.PolicyTypeAsc:
                                sbReport.Append("ORDER BY ENGINENAME ASC;");
                                break;

                            case BlockedSortOn.PolicyTypeDesc:
                                sbReport.Append("ORDER BY ENGINENAME DESC;");
                                break;

                            default:
                                sbReport.Append("ORDER BY POLICYNAME ASC;");
                                break;
                        }
                        // Replaces the count SQL on the same command, so the parameters added
                        // earlier are reused unchanged.
                        myCommand.CommandText = sbReport.ToString();

                        using (DbDataReader myReader = myCommand.ExecuteReader())
                        {
                            while (myReader.Read())
                            {
                                BlockedPolicy blockedPolicy = new BlockedPolicy();
                                blockedPolicy.PolicyName = Convert.ToString(myReader[myReader.GetOrdinal("POLICYNAME")]);
                                // ENGINENAME is the folded alias, so every antivirus engine row
                                // reads "AntiVirus" here.
                                blockedPolicy.PolicyType = Convert.ToString(myReader[myReader.GetOrdinal("ENGINENAME")]);
                                blockedPolicy.NumberOfBreaches = Convert.ToInt64(myReader[myReader.GetOrdinal("NOOFBREACHES")]);
                                blockedPolicy.NumberOfUsers = Convert.ToInt64(myReader[myReader.GetOrdinal("NOOFUSERS")]);
                                blockedPolicy.NumberOfSites = Convert.ToInt64(myReader[myReader.GetOrdinal("NOOFSITES")]);
                                BlockedPolicyList.Add(blockedPolicy);
                            }
                            myReader.Close();
                        }
                    }
                }

				DebugHelper.LogInfo("Creating UserReport... DONE", "LANDETRO.WebMonitor.DataFactory");
			}
			catch(Exception ex)
			{
				// The original exception is only logged. The caller gets a new Exception with a
				// fixed message and no inner exception.
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
				throw new Exception("Failed to create blocked policy report Report");
			}
			finally
			{
                // Errors from Close or Dispose are swallowed so they cannot replace an exception
                // already thrown from the try.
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

            // The lease accepts these settings only while it is still in its Initial state, so
            // they are applied just once.
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                // The object starts with 30 s to live, and each remote call tops that up to at
                // least 30 s. On expiry the lease manager asks Renewal and waits up to 30 s for
                // the answer.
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
            // If the constructor finished 2 minutes ago, the lease gains 180 s. At 6 minutes it
            // returns TimeSpan.Zero, no renewal happens and the object can be collected. Later
            // property reads do not move dtLastUse.
            TimeSpan dtResult = DateTime.Now - dtLastUse;
            if (dtResult.TotalMinutes > 5) return TimeSpan.Zero;
            return TimeSpan.FromSeconds(180);
        }

        public string GetCsvColumns()
        {
            // One header per value read into BlockedPolicy, in the order type, policy, breaches,
            // users, sites.
            return "Policy Type, Policy, Breaches, Users, Sites";
        }

    }
}
