/*
 * Summarises blocked records by category for a date range: for each category name it gives the
 * number of distinct policies, blocked rows, distinct sites and distinct users, optionally
 * narrowed by user, policy and engine, sorted on a chosen column and paged. The constructor opens
 * its own Firebird connection, builds filter conditions and parameters on one command that a count
 * query and a grouped row query share, and closes the connection whether or not loading succeeds.
 * The count gives TotalPages and is skipped when pageNumber is -1, which loads every category. The
 * object sponsors its own remoting lease until five minutes after the load.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.WebMonitor.DataFactory.Base;

namespace LANDETRO.WebMonitor.DataFactory
{
	/// <summary>
	/// Blocked Activity By User Categories
	/// </summary>
    public class BlockedCategoryReport : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, IBlockedCategoryReport, ICsv
	{
		/// <summary>
		/// Stays 0 when a paged request finds no matching categories, because the page calculation
		/// is then skipped.
		/// </summary>
		private int totalPages;
		/// <summary>
		/// Get the TotalPages
		/// </summary>
		public int TotalPages
		{
			get { return totalPages; }
		}

        /// <summary>
        /// Time the constructor finished; Renewal stops extending the lease five minutes after it.
        /// </summary>
        private DateTime dtLastUse = DateTime.Now;

		private List<BlockedCategory> blockedCategoryList = new List<BlockedCategory>();
		/// <summary>
		/// Holds one entry per category in the chosen sort order; the setter replaces the whole
		/// list.
		/// </summary>
		public List<BlockedCategory> BlockedCategoryList
		{
			get { return blockedCategoryList; }
			set { blockedCategoryList = value; }
		}
        public BlockedCategoryReport(string policyFilter, string policyTypeFilter, string userFilter, BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, 
            int pageNumber, int recordsPerPage)
        {
 			// Each instance opens its own connection; pooling lets repeated reports reuse server
 			// connections.
 			FbConnection conn = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
			FbCommand comm;
			string hitsFilter = "";
			// Both queries start from this list: the row query needs CATEGORIES for the name,
			// while the count strips it out below.
			string tableName = " CATEGORIES, BLOCKED ";
			long totalRecords = 0;
			try
			{
                using (comm = new FbCommand("", conn))
                {
                    conn.Open();
                    DebugHelper.LogInfo("Creating BlockedCategoryReport...", "LANDETRO.WebMonitor.DataFactory");

                    // USERS joins only under a user filter, and the value reaches LIKE unchanged,
                    // so it matches exactly unless the caller includes % or _.
                    if (userFilter.Trim() != "")
                    {
                        tableName += ", USERS ";
                        hitsFilter += " AND USERS.USERID=BLOCKED.USERID AND USERS.USERNAME LIKE @USERNAME ";
                        comm.Parameters.Add("@USERNAME", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = userFilter;
                    }
                    if (policyFilter.Trim() != "")
                    {
                        // The policy name must match exactly.
                        hitsFilter += " AND BLOCKED.POLICYNAME=@POLICYNAME ";
                        comm.Parameters.Add("@POLICYNAME", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = policyFilter;
                    }
                    if (policyTypeFilter.Trim() != "")
                    {
                        tableName += ", ENGINEBLOCKED, ENGINES ";
                        // AntiVirus expands to a group of three fixed engine names; any other
                        // value must equal one ENGINENAME.
                        if (policyTypeFilter != "AntiVirus")
                        {
                            hitsFilter += " AND ENGINES.ENGINENAME=@ENGNAME AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND BLOCKED.BLOCKEDID=ENGINEBLOCKED.BLOCKEDID ";
                            comm.Parameters.Add("@ENGNAME", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = policyTypeFilter;
                        }
                        else
                        {
                            hitsFilter += " AND (ENGINES.ENGINENAME='Kaspersky' OR ENGINES.ENGINENAME='Norman' OR ENGINES.ENGINENAME='BitDefender')"
                            + "AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND BLOCKED.BLOCKEDID=ENGINEBLOCKED.BLOCKEDID ";
                        }
                    }


                    totalRecords = 0;
                    // Both bounds are inclusive; these parameters stay on the command for both
                    // queries, which bind them by name.
                    comm.Parameters.Add("@ACCESSDATEFROM", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = dtFrom;
                    comm.Parameters.Add("@ACCESSDATETO", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = dtTo;
                    if (pageNumber != -1)
                    {
                        StringBuilder sbQuery = new StringBuilder();
                        // Counts the distinct categories: the row query returns one row per category.
                        sbQuery.Append("SELECT COUNT(DISTINCT BLOCKED.CATEGORYID) ");
                        // Removing the text CATEGORIES, turns " CATEGORIES, BLOCKED , USERS " into
                        // "  BLOCKED , USERS ", so the count reads BLOCKED.CATEGORYID without
                        // joining CATEGORIES; this relies on tableName starting with exactly that
                        // text.
                        string fromTables = tableName.Replace("CATEGORIES,", "");
                        sbQuery.Append(String.Format("FROM {0} WHERE BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ", fromTables));
                        sbQuery.Append(hitsFilter);


                        comm.CommandText = sbQuery.ToString();
                        totalRecords = Convert.ToInt64(comm.ExecuteScalar());
                    }

                    // On a paged request with no matching categories the row query is skipped and
                    // the list stays empty.
                    if (totalRecords > 0 || pageNumber == -1)
                    {
                        totalPages = Common.GetTotalPages(totalRecords, recordsPerPage);
                        StringBuilder sbQuery = new StringBuilder();
                        string skipString = "";
                        if (pageNumber != -1)
                        {
                            // Page numbers start at 1: page 2 with 25 per page gives FIRST 25 SKIP
                            // 25, categories 26 to 50 in the chosen order.
                            int startRecord = recordsPerPage * (pageNumber - 1);
                            skipString = String.Format("FIRST {0} SKIP {1}", recordsPerPage, startRecord);
                        }
                        // NOOFBREACHES counts every joined row that has a user id, while
                        // NOOFPOLICIES, NOOFSITES and NOOFUSERS count distinct values.
                        sbQuery.Append(String.Format("SELECT {0} CATEGORIES.CATEGORYNAME, COUNT(DISTINCT BLOCKED.POLICYNAME) AS NOOFPOLICIES, COUNT(BLOCKED.USERID) AS NOOFBREACHES, ", skipString));
                        sbQuery.Append("COUNT(DISTINCT BLOCKED.SITEID) AS NOOFSITES, COUNT(DISTINCT BLOCKED.USERID) AS NOOFUSERS ");

                        sbQuery.Append(String.Format("FROM {0} WHERE CATEGORIES.CATEGORYID = BLOCKED.CATEGORYID ", tableName) +
                                    "AND BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ");

                        sbQuery.Append(hitsFilter);

                        // One output row per category name; FIRST and SKIP page over these grouped
                        // rows, not over blocked records.
                        sbQuery.Append("GROUP BY CATEGORIES.CATEGORYNAME ");
                        // Each sort value maps to one column and direction; CATEGORYNAME_A and any
                        // value not listed both sort by name ascending.
                        switch (sortField)
                        {
                            case BlockedSortOn.CATEGORYNAME_A:
                                sbQuery.Append("ORDER BY CATEGORYNAME ASC;");
                                break;
                            case BlockedSortOn.CATEGORYNAME_D:
                                sbQuery.Append("ORDER BY CATEGORYNAME DESC;");
                                break;
                            case BlockedSortOn.USERS_A:
                                sbQuery.Append("ORDER BY NOOFUSERS ASC;");
                                break;
                            case BlockedSortOn.USERS_D:
                                sbQuery.Append("ORDER BY NOOFUSERS DESC;");
                                break;
                            case BlockedSortOn.BREACHES_A:
                                sbQuery.Append("ORDER BY NOOFBREACHES ASC;");
                                break;
                            case BlockedSortOn.BREACHES_D:
                                sbQuery.Append("ORDER BY NOOFBREACHES DESC;");
                                break;
                            case BlockedSortOn.POLICIES_A:
                                sbQuery.Append("ORDER BY NOOFPOLICIES ASC;");
                                break;
                            case BlockedSortOn.POLICIES_D:
                                sbQuery.Append("ORDER BY NOOFPOLICIES DESC;");
                                break;
                            case BlockedSortOn.SITES_A:
                                sbQuery.Append("ORDER BY NOOFSITES ASC;");
                                break;
                            case BlockedSortOn.SITES_D:
                                sbQuery.Append("ORDER BY NOOFSITES DESC;");
                                break;
                            default:
                                sbQuery.Append("ORDER BY CATEGORYNAME ASC;");
                                break;
                        }

                        comm.CommandText = sbQuery.ToString();
                        using (System.Data.Common.DbDataReader rdr = comm.ExecuteReader())
                        {
                            BlockedCategory bRow;
                            while (rdr.Read())
                            {
                                bRow = new BlockedCategory();

                                bRow.CategoryName = Convert.ToString(rdr[rdr.GetOrdinal("CATEGORYNAME")]);
                                bRow.NumberOfBreaches = Convert.ToInt64(rdr[rdr.GetOrdinal("NOOFBREACHES")]);
                                bRow.NumberOfUsers = Convert.ToInt64(rdr[rdr.GetOrdinal("NOOFUSERS")]);
                                bRow.NumberOfSites = Convert.ToInt64(rdr[rdr.GetOrdinal("NOOFSITES")]);
                                bRow.NumberOfPolicies = Convert.ToInt64(rdr[rdr.GetOrdinal("NOOFPOLICIES")]);

                                BlockedCategoryList.Add(bRow);
                            }
                            rdr.Close();
                        }
                    }
                }
				DebugHelper.LogInfo("Creating BlockedCategoryReport... DONE", "LANDETRO.WebMonitor.DataFactory");

			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
				throw new Exception(String.Format("Failed to create BlockedCategoryReport"));
			}
			finally
			{
                try
                {
                    // Errors from closing or disposing are swallowed so they cannot replace an
                    // exception already leaving the try block.
                    conn.Close();
                    conn.Dispose();
                }
                catch { }
                dtLastUse = DateTime.Now;
			}
		}

        /// <summary>
        /// Same lease setup as the other report objects: 30 seconds at start and per call, with
        /// this object registered as its own sponsor.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease =
                (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(30);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);

                // Register as sponsor
                lease.Register(this);
            }

            return lease;
        }

        /// <summary>
        /// Extends by 180 seconds while the load is under five minutes old, then returns zero so
        /// the lease expires.
        /// </summary>
        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
        {
            if ((DateTime.Now - dtLastUse).TotalMinutes > 5)
                return TimeSpan.Zero;
            return TimeSpan.FromSeconds(180);
        }

        /// <summary>
        /// Fixed header line naming the four columns of this report's CSV export.
        /// </summary>
        public string GetCsvColumns()
        {
            return "Category, Breaches, Users, Sites";
        }
    }
}
