/*
 * Loads today's five most recent blocked requests from several blocking engines into
 * LastBlockedList. Each entry holds the user, the source address, the block time and a reason
 * built from the engine and policy names. The constructor runs the query on the open connection it
 * is given, and the caller keeps ownership of that connection. A self-sponsored remoting lease
 * keeps the object alive while it was recently used.
 */
using System;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Collections.Generic;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using System.Data.SqlClient;
using System.Runtime.Remoting.Lifetime;

namespace LANDETRO.WebMonitor.DataFactory
{
    public class LatestBlockedRequestsGrid : MarshalByRefObject, ISponsor, ILatestBlockedRequestsGrid
    {
        /// <summary>
        /// Connection borrowed from the caller; it must already be open, and it is not closed here.
        /// </summary>
        private FbConnection fbConn;
        private FbCommand fbComm;

        #region Properties

        public List<BlockedUser> LastBlockedList
        {
            get { return lastBlockedList; }
            set { lastBlockedList = value; }
        }
        #endregion Properties

        #region MemberArray

        private DateTime dtLastUse = DateTime.Now;

        /// <summary>
        /// Query results are appended, so calling GetLatestBlockedRequestsGrid again adds up to
        /// five more entries rather than replacing the list.
        /// </summary>
        private List<BlockedUser> lastBlockedList = new List<BlockedUser>();
        #endregion MemberArray

        public LatestBlockedRequestsGrid(FbConnection conn)
        {
            fbConn = conn;
            GetLatestBlockedRequestsGrid();
        }

        public void GetLatestBlockedRequestsGrid()
        {
            try
            {

                using (fbComm = new FbCommand("", fbConn))
                {

                    // Accepts blocks from five engines: Download Control, Blacklist, Web Browsing,
                    // IM Control and WebFiltering. Rows are joined to the user and engine and
                    // limited to today's date. Ordering by block time descending with FIRST 5
                    // keeps the newest five.
                    string cmdText = "SELECT FIRST 5 BLOCKED.FROMIP, BLOCKED.TIMEBLOCKED, USERS.USERNAME, " +
                        "ENGINES.ENGINEID, ENGINES.ENGINENAME, BLOCKED.POLICYNAME  FROM USERS, BLOCKED, ENGINEBLOCKED, ENGINES  " +
                        "WHERE (ENGINES.ENGINENAME ='Download Control' OR ENGINES.ENGINENAME ='Blacklist' OR ENGINES.ENGINENAME ='Web Browsing' OR ENGINES.ENGINENAME ='IM Control' OR ENGINES.ENGINENAME ='WebFiltering') " +
                        "AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID " +
                        "AND ENGINEBLOCKED.BLOCKEDID=BLOCKED.BLOCKEDID " +
                        "AND USERS.USERID=BLOCKED.USERID " +
                        "AND BLOCKED.DATEBLOCKED=@ACCESSDATEFROM " +
                        "ORDER BY BLOCKED.TIMEBLOCKED DESC;";
                    fbComm.CommandText = cmdText;

                    // The parameter takes the server's current local date, so "today" is the
                    // server's calendar day.
                    fbComm.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = DateTime.Now.ToShortDateString();


                    using (DbDataReader reader = fbComm.ExecuteReader())
                    {

                        BlockedUser record;
                        while (reader.Read())
                        {
                            record = new BlockedUser();
                            record.UserName = Convert.ToString(reader[reader.GetOrdinal("USERNAME")]);
                            record.FromIp = Convert.ToString(reader[reader.GetOrdinal("FROMIP")]);
                            // TIMEBLOCKED is read as text and parsed back into a DateTime.
                            record.TimeBlocked = Convert.ToDateTime(Convert.ToString(reader[reader.GetOrdinal("TIMEBLOCKED")]));
                            // The reason has the form "engine: (policy)". For example, engine
                            // Blacklist with policy Default gives "Blacklist: (Default)". On a new
                            // record whose BlockReason starts null or empty, the += leaves just
                            // this text.
                            record.BlockReason += string.Format("{0}: ({1})", Convert.ToString(reader[reader.GetOrdinal("ENGINENAME")]), Convert.ToString(reader[reader.GetOrdinal("POLICYNAME")]));
                            lastBlockedList.Add(record);
                        }
                        reader.Close();
                    }

                 }
            }
            catch (Exception ex) 
            {
                // The error is logged and replaced by a generic exception. Because this runs from
                // the constructor, no object is created on failure.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to create LatestBlockedRequestsGrid");
            }
            // Reached only after a successful load, this starts the 5-minute idle window checked
            // by Renewal.
            dtLastUse = DateTime.Now;
        }

        #region ISponsor Members
        /// <summary>
        /// On first activation only, sets a 30-second initial lease, sponsor timeout and per-call
        /// renewal, and registers this object as its own sponsor.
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
        /// Grants 180 more seconds while the last load was within 5 minutes, and returns zero
        /// otherwise so the lease lapses. For example, a load 6 minutes ago gives zero.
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
    }
}
