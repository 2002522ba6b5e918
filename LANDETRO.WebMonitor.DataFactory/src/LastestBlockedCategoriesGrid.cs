/*
 * Loads today's five most recent web-filtering blocks into LastBlockedList, each with its
 * category, source address, block time and user. The constructor stores the connection it is given
 * and runs the query at once. The caller must therefore pass an already open connection and
 * remains responsible for closing it. A self-sponsored remoting lease keeps the object alive while
 * it was recently used.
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
    public class LastestBlockedCategoriesGrid : MarshalByRefObject, ISponsor, ILastestBlockedCategoriesGrid
    {
        /// <summary>
        /// Connection borrowed from the caller; this class neither opens nor closes it.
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
        /// Query results are appended, so calling GetLatestBlockedCategoriesGrid again adds up to
        /// five more entries rather than replacing the list.
        /// </summary>
        private List<BlockedUser> lastBlockedList = new List<BlockedUser>();
        #endregion MemberArray

        public LastestBlockedCategoriesGrid(FbConnection conn)
        {
            fbConn = conn;
            GetLatestBlockedCategoriesGrid();
        }

        public void GetLatestBlockedCategoriesGrid()
        {
            try
            {

                using (fbComm = new FbCommand("", fbConn))
                {

                    // Joins BLOCKED to its user, its category and the blocking engine, keeps only
                    // the WebFiltering engine, leaves out the 'unknown' category, and limits rows
                    // to today's date. Ordering by block time descending with FIRST 5 returns the
                    // newest five.
                    string cmdText = "SELECT FIRST 5 CATEGORIES.CATEGORYNAME, BLOCKED.FROMIP, BLOCKED.TIMEBLOCKED, USERS.USERNAME " +
                        "FROM USERS, CATEGORIES, BLOCKED, ENGINEBLOCKED, ENGINES  " +
                        "WHERE ENGINES.ENGINENAME ='WebFiltering' " +
                        "AND CATEGORIES.CATEGORYNAME!='unknown' " +
                        "AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID " +
                        "AND ENGINEBLOCKED.BLOCKEDID=BLOCKED.BLOCKEDID " +
                        "AND CATEGORIES.CATEGORYID=BLOCKED.CATEGORYID " +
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
                            // TIMEBLOCKED is read as text and parsed back into a DateTime, and the
                            // category name becomes the block reason.
                            record.TimeBlocked = Convert.ToDateTime(Convert.ToString(reader[reader.GetOrdinal("TIMEBLOCKED")]));
                            record.BlockReason = Convert.ToString(reader[reader.GetOrdinal("CATEGORYNAME")]);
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
        /// otherwise so the lease lapses and the object can be released.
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
