/*
 * Fetches today's total hits and total downloaded bytes from ACCESS into a two-element array when
 * constructed. It uses a connection the caller provides, which this class never opens or closes.
 * GetTodaysStatsGrid can be called again to refresh the sums and the idle stamp that Renewal uses
 * to end the remoting lease after five idle minutes.
 */
using System;
using FirebirdSql.Data.FirebirdClient;
using System.Data;
using LANDETRO.WebMonitor.DataFactory.Base;






namespace LANDETRO.WebMonitor.DataFactory
{
    public class TodaysStatsGrid : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, ITodaysStatsGrid
    {
        #region Accessors
        public long[] StatsSums
        {
            get { return statsSums; }
            set { statsSums = value; }
        }
        #endregion

        #region Private Class Variables
        private DateTime dtLastUse = DateTime.Now;
        /// <summary>
        /// Index 0 holds today's total hits and index 1 today's total BYTESIN; both start at 0.
        /// </summary>
        private long[] statsSums = new long[2];
        private FbConnection fbConn;
        private FbCommand fbComm;
        #endregion

        #region Constructor - Destructor

        public TodaysStatsGrid(FbConnection conn)
        {
            fbConn = conn;
            GetTodaysStatsGrid();
        }

        public void GetTodaysStatsGrid()
        {
            try
            {

                using (fbComm = new FbCommand("", fbConn))
                {

                    // An aggregate without GROUP BY returns exactly one row even when no ACCESS
                    // rows match today, but then both sums are NULL.
                    string SQL = "SELECT SUM(ACCESS.HITS) AS TOTALHITS, SUM(ACCESS.BYTESIN) AS TOTALBANDWIDTH " +
                                "FROM ACCESS " +
                                "WHERE ACCESS.ACCESSDATE = @ACCESSDATEFROM ";

                    fbComm.CommandText = SQL;
                    fbComm.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = DateTime.Now.ToShortDateString();

                    using (FbDataReader reader = fbComm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A NULL sum leaves the array slot unchanged. A fresh instance
                            // therefore reads 0 for a day with no traffic, while a refresh keeps
                            // the previous values.
                            if (!reader.IsDBNull(0))
                                statsSums[0] = reader.GetInt64(0);
                            if (!reader.IsDBNull(1))
                                statsSums[1] = reader.GetInt64(1);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // The original exception is only logged; callers get a generic message, and
                // dtLastUse is not updated.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to create TodaysStatsGrid");
            }
            dtLastUse = DateTime.Now;
        }

        #endregion

        #region ISPonsor

        /// <summary>
        /// Applies the 30-second lease settings once, while the lease is still initial, and makes
        /// this object its own sponsor.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            System.Runtime.Remoting.Lifetime.ILease lease = (System.Runtime.Remoting.Lifetime.ILease)base.InitializeLifetimeService();
            if (lease.CurrentState == System.Runtime.Remoting.Lifetime.LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(30);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
                lease.Register(this);
            }
            return lease;
        }

        /// <summary>
        /// Lets the lease lapse after more than five minutes without a successful refresh;
        /// otherwise it renews for 180 seconds.
        /// </summary>
        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
        {
            if ((DateTime.Now - dtLastUse).TotalMinutes > 5)
            {
                return TimeSpan.Zero; // return TimeSpan.Zero for disconnect
            }
            else
            {
                return TimeSpan.FromSeconds(180); // return new renewal time
            }
        }

        #endregion
    }
}
