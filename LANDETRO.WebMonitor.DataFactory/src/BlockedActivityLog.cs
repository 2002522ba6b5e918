/*
 * Loads one page, or all, of blocked-access records for a date range, optionally narrowed by user,
 * category, policy and blocking engine, from a Firebird history database that the constructor
 * opens and closes itself. Each active filter adds its tables to the FROM lists and its conditions
 * and parameters to one shared command, so the count query and the row query apply the same
 * filters. The count sets TotalPages and is skipped when every row is wanted; the row query fills
 * BlockedUserList in date order. The object is remotable and sponsors its own lease until five
 * minutes after loading.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.WebMonitor.DataFactory.Base;

namespace LANDETRO.WebMonitor.DataFactory
{
	/// <summary>
	/// Blocked Activity By User Sites
	/// </summary>
    public class BlockedActivityLog : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, IBlockedActivityLog, ICsv
	{
		/// <summary>
		/// Stays 0 when a paged request finds no matching rows, since the page calculation is then
		/// skipped.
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
        /// Time the constructor finished; Renewal uses it to stop extending the lease five minutes
        /// later.
        /// </summary>
        private DateTime dtLastUse = DateTime.Now;
		private List<BlockedActivityLogRow> blockedUserList = new List<BlockedActivityLogRow>();
		/// <summary>
		/// Holds the rows in query order; the setter replaces the whole list.
		/// </summary>
		public List<BlockedActivityLogRow> BlockedUserList
		{
			get { return blockedUserList; }
			set { blockedUserList = value; }
		}

        /// <summary>
        /// A pageNumber of -1 skips the count query and loads every matching row. Any other value
        /// loads that page (counting from 1) of recordsPerPage rows.
        /// </summary>
        public BlockedActivityLog(string userFilter, string categoryFilter, string policyFilter, string policyTypeFilter, DateTime dtFrom,
                DateTime dtTo, int pageNumber, int recordsPerPage)
        {
 			// Each instance opens its own connection; pooling in the connection string lets
 			// repeated reports reuse server connections.
 			FbConnection conn = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
			FbCommand comm;
			string hitsFilter = "";
			// tableName feeds the row query and already holds USERS, which that query always joins
			// for the user name; fromTables feeds the count query and gains USERS only under a
			// user filter.
			string tableName = " USERS, BLOCKED ";
			string fromTables = "BLOCKED ";
			long totalRecords = 0;
			try
			{
                using (comm = new FbCommand("", conn))
                {
                    conn.Open();
                    DebugHelper.LogInfo("Creating BlockedActivityLog...", "LANDETRO.WebMonitor.DataFactory");
                    
                    // Category text matches anywhere in CATEGORYNAME: a filter of news becomes the
                    // pattern %news%.
                    if (categoryFilter.Trim() != "")
                    {
                        fromTables += ", CATEGORIES ";
                        tableName += ", CATEGORIES ";
                        hitsFilter += " AND CATEGORIES.CATEGORYID=BLOCKED.CATEGORYID AND CATEGORIES.CATEGORYNAME LIKE @CATNAME ";
                        comm.Parameters.Add("@CATNAME", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = String.Format("%{0}%", categoryFilter); ;
                    }
                    if (policyFilter.Trim() != "")
                    {
                        // The policy name must match exactly, unlike the LIKE-based category and
                        // user filters.
                        hitsFilter += " AND BLOCKED.POLICYNAME=@POLICYNAME ";
                        comm.Parameters.Add("@POLICYNAME", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = policyFilter;
                    }

                    if (policyTypeFilter.Trim() != "")
                    {
                        fromTables += ", ENGINEBLOCKED, ENGINES ";
                        tableName += ", ENGINEBLOCKED, ENGINES ";
                        // The value AntiVirus stands for a group of three fixed engine names; any
                        // other value must equal one ENGINENAME.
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
                    if (userFilter.Trim() != "")
                    {
                        // USERS goes only into the count query's tables here, since tableName has
                        // it already. The user filter reaches LIKE unchanged, so it matches
                        // exactly unless the caller includes % or _.
                        fromTables += ", USERS ";
                        hitsFilter += " AND BLOCKED.USERID=USERS.USERID AND USERS.USERNAME LIKE @USERNAME ";
                        comm.Parameters.Add("@USERNAME", FirebirdSql.Data.FirebirdClient.FbDbType.VarChar).Value = userFilter;
                    }
                    totalRecords = 0;
                    // Both bounds are inclusive. These parameters stay on the command with the
                    // filter ones, so the count and the row query bind the same values by name.
                    comm.Parameters.Add("@ACCESSDATEFROM", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = dtFrom;
                    comm.Parameters.Add("@ACCESSDATETO", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = dtTo;
                    if (pageNumber != -1)
                    {
                        StringBuilder sbQuery = new StringBuilder();
                        // Counting distinct BLOCKEDID keeps a record joined to several engine or
                        // category rows from being counted more than once.
                        sbQuery.Append("SELECT COUNT(DISTINCT BLOCKED.BLOCKEDID) ");
                        sbQuery.Append(String.Format("FROM {0} WHERE BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ", fromTables));
                        sbQuery.Append(hitsFilter);


                        comm.CommandText = sbQuery.ToString();
                        totalRecords = Convert.ToInt64(comm.ExecuteScalar());
                    }

                    // On a paged request with no matching rows the row query is skipped and the
                    // list stays empty.
                    if (totalRecords > 0 || pageNumber == -1)
                    {
                        totalPages = Common.GetTotalPages(totalRecords, recordsPerPage);
                        string firstSkip = "";
                        if (pageNumber != -1)
                        {
                            // Firebird takes FIRST and SKIP straight after SELECT, before
                            // DISTINCT; page 3 with 20 per page gives FIRST 20 SKIP 40, rows 41 to
                            // 60.
                            firstSkip = String.Format("FIRST {0} SKIP {1} ", recordsPerPage, recordsPerPage * (pageNumber - 1));
                        }
                        StringBuilder sbQuery = new StringBuilder();

                        sbQuery.Append("SELECT " + firstSkip + "DISTINCT BLOCKED.BLOCKEDID, USERS.USERNAME, BLOCKED.POLICYNAME, BLOCKED.TIMEBLOCKED, ");
                        sbQuery.Append("BLOCKED.DATEBLOCKED, BLOCKED.FULLSITE AS SITE ");
                        // The row query always joins USERS on USERID, so only blocked records
                        // whose user has a USERS row appear.
                        sbQuery.Append(String.Format("FROM {0} WHERE USERS.USERID = BLOCKED.USERID ", tableName));
                        sbQuery.Append("AND BLOCKED.DATEBLOCKED >= @ACCESSDATEFROM AND BLOCKED.DATEBLOCKED <= @ACCESSDATETO ");


                        sbQuery.Append(hitsFilter);

                        // DESC applies only to TIMEBLOCKED: dates run oldest first and, within one
                        // date, latest time first.
                        sbQuery.Append("ORDER BY DATEBLOCKED, TIMEBLOCKED DESC;");

                        comm.CommandText = sbQuery.ToString();
                        using (System.Data.Common.DbDataReader rdr = comm.ExecuteReader())
                        {
                            BlockedActivityLogRow bRow;
                            while (rdr.Read())
                            {
                                bRow = new BlockedActivityLogRow();

                                bRow.UserName = Convert.ToString(rdr[rdr.GetOrdinal("USERNAME")]);
                                // Description carries the policy name of the blocked record.
                                bRow.Description = Convert.ToString(rdr[rdr.GetOrdinal("POLICYNAME")]);
                                bRow.DateBlocked = Convert.ToDateTime(rdr[rdr.GetOrdinal("DATEBLOCKED")]);
                                bRow.TimeBlocked = Convert.ToDateTime(Convert.ToString(rdr[rdr.GetOrdinal("TIMEBLOCKED")]));
                                bRow.Site = Convert.ToString(rdr[rdr.GetOrdinal("SITE")]);

                                BlockedUserList.Add(bRow);
                            }
                            rdr.Close();
                        }
                    }
                }
				DebugHelper.LogInfo("Creating BlockedActivityLog... DONE", "LANDETRO.WebMonitor.DataFactory");

			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
				throw new Exception(String.Format("Failed to create Blocked Activity Log"));
			}
			finally
			{
				// Runs on success and failure alike, so the connection is released even when the
				// constructor throws.
				if (conn.State == ConnectionState.Open)
					conn.Close();
                conn.Dispose();
                dtLastUse = DateTime.Now;
			}
		}

        /// <summary>
        /// Same lease setup as the other report objects: 30 seconds at start and per call, with
        /// this object as its own sponsor.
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
        /// Keeps the object 180 seconds more while the load is under five minutes old, then returns
        /// zero so the lease expires.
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
            return "User, DateTime, Description, URL";
        }
	}
}
