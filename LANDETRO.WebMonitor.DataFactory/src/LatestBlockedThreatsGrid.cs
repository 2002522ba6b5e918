/*
 * Loads a short list of today's most recent blocked threats from a Firebird database when the
 * object is constructed. The constructor calls GetLatestBlockedThreatsGrid on a connection the
 * caller supplies. That method runs one query for up to five blocked entries, then runs a second
 * query per entry to fill its block reason. The object is exposed through .NET remoting and acts
 * as its own lease sponsor: InitializeLifetimeService registers it, and Renewal keeps the lease
 * alive only while dtLastUse is recent.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using LANDETRO.WebMonitor.DataFactory.Base;
using FirebirdSql.Data.FirebirdClient;

namespace LANDETRO.WebMonitor.DataFactory
{
    public class LatestBlockedThreatsGrid : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, ILatestBlockedThreatsGrid
    {
        FbConnection fbConn;
        FbCommand fbComm;
        /// <summary>
        /// Set only after a load finishes without an exception; Renewal measures idle time from
        /// this value.
        /// </summary>
        DateTime dtLastUse = DateTime.Now;
        /// <summary>
        /// Rows are appended and the list is never cleared, so each further call to
        /// GetLatestBlockedThreatsGrid adds to what is already here.
        /// </summary>
        List<BlockedUser> lastBlockedList = new List<BlockedUser>();

        public List<BlockedUser> LastBlockedList
        {
            get { return lastBlockedList; }
            set { lastBlockedList = value; }
        }

        /// <summary>
        /// The connection is used as given and is never opened or closed here, so it must already
        /// be open. A failed load makes the constructor throw.
        /// </summary>
        public LatestBlockedThreatsGrid(FbConnection conn)
        {
            this.fbConn = conn;
            this.GetLatestBlockedThreatsGrid();

        }

        // override way how the sponsor work
        public override object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease =
                   (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            // Lease properties can only be changed while the lease is still in its Initial state;
            // on later calls the lease is returned unchanged.
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                //default 5 mins
                lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(30);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
                // Registering this object as sponsor makes the lease manager call Renewal when the
                // lease runs out.
                lease.Register(this);
            }
            return lease;
        }


        public void GetLatestBlockedThreatsGrid()
        {
            try
            {
                string strSQL;

                //Retrieve list of 5 distincts users with the most recent blocked threats
                using (fbComm = new FbCommand("", this.fbConn))
                {
                    // Returns at most five rows for today from the four listed engines, newest
                    // TIMEBLOCKED first. DISTINCT applies to the whole selected row, so one user
                    // name can appear more than once under different BLOCKEDIDs.
                    strSQL = "SELECT FIRST 5 DISTINCT BLOCKED.BLOCKEDID AS BLOCKEDID, BLOCKED.FROMIP, BLOCKED.TIMEBLOCKED, USERS.USERNAME  FROM USERS, BLOCKED, ENGINEBLOCKED, ENGINES  WHERE ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND ENGINEBLOCKED.BLOCKEDID=BLOCKED.BLOCKEDID  AND USERS.USERID=BLOCKED.USERID AND BLOCKED.DATEBLOCKED=@ACCESSDATEFROM  AND (ENGINES.ENGINENAME='BitDefender' OR ENGINES.ENGINENAME='Norman' OR  ENGINES.ENGINENAME='Kaspersky' OR ENGINES.ENGINENAME='Antiphishing' )  ORDER BY BLOCKED.TIMEBLOCKED DESC; ";

                    fbComm.CommandText = strSQL;

                    // The date is sent as the short date string of the current culture, so only
                    // rows blocked today match.
                    fbComm.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = DateTime.Now.ToShortDateString();

                    using (FbDataReader rdr = fbComm.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            BlockedUser bu = new BlockedUser();
                            bu.BlockedID = System.Convert.ToInt64(rdr[rdr.GetOrdinal("BLOCKEDID")]);
                            bu.UserName = System.Convert.ToString(rdr[rdr.GetOrdinal("USERNAME")]);
                            bu.FromIp = System.Convert.ToString(rdr[rdr.GetOrdinal("FROMIP")]);
                            // The value goes through a string and is parsed back, so the result
                            // depends on the current culture's date format.
                            bu.TimeBlocked = System.Convert.ToDateTime(System.Convert.ToString(rdr[rdr.GetOrdinal("TIMEBLOCKED")]));
                            bu.BlockReason = "";
                            lastBlockedList.Add(bu);
                        }

                        rdr.Close();
                    }
                }

                // Each entry gets its own command with the same two parameters. If no rows match,
                // BlockReason keeps the empty string it was given.
                foreach (BlockedUser bu in lastBlockedList)
                {
                    //retrieve block reason
                    using (fbComm = new FbCommand("", this.fbConn))
                    {
                        strSQL = "SELECT ENGINES.ENGINENAME, BLOCKED.DESCRIPTION FROM BLOCKED, ENGINEBLOCKED, ENGINES  WHERE ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID AND ENGINEBLOCKED.BLOCKEDID=BLOCKED.BLOCKEDID  AND BLOCKED.DATEBLOCKED=@ACCESSDATEFROM AND BLOCKED.BLOCKEDID=@BLOCKEDID  ORDER BY BLOCKED.TIMEBLOCKED DESC;";
                        fbComm.CommandText = strSQL;

                        fbComm.Parameters.Add("@BLOCKEDID", FbDbType.BigInt).Value = bu.BlockedID;
                        fbComm.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = DateTime.Now.ToShortDateString();

                        using (FbDataReader rdr = fbComm.ExecuteReader())
                        {

                            // Each row overwrites BlockReason, so the last row read wins. A row
                            // from the Antiphishing engine gives the literal engine name; any
                            // other engine gives the DESCRIPTION column.
                            while (rdr.Read())
                            {
                                String engineName = Convert.ToString(rdr[rdr.GetOrdinal("ENGINENAME")]);

                                if (engineName.Equals("Antiphishing"))
                                {
                                    bu.BlockReason = "Antiphishing";
                                }
                                else
                                {
                                    bu.BlockReason = Convert.ToString(rdr[rdr.GetOrdinal("DESCRIPTION")]);
                                }
                            }

                            rdr.Close();
                        }
                    }
                    
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex,"LANDETRO.WebMonitor.DataFactory");
                // The original exception is only logged; it is not attached to the exception
                // thrown here.
                throw new Exception("Failed to create LatestBlockedThreatsGrid");
            }
            dtLastUse = DateTime.Now;

        }


        // support for dynamic change of lifetime.
        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
        {
            TimeSpan r;
            TimeSpan intercal = DateTime.Now - dtLastUse;
            // The lease stays alive while the object is in use. For example, a last use 2 minutes
            // ago gives another 180 seconds. After 6 minutes idle, TimeSpan.Zero is returned, the
            // lease is not renewed and the object can be disconnected.
            if (intercal.TotalMinutes > 5)
                r = TimeSpan.Zero;
            else
                r = TimeSpan.FromSeconds(180);
            return r;
        }
    }
}
