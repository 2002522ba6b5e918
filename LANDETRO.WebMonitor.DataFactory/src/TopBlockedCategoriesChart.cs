/*
 * Loads the five categories with the most blocks today, as name and count pairs for a pie chart,
 * when constructed over a caller-supplied connection. Only blocks linked through ENGINEBLOCKED to
 * the engine named 'WebFiltering' are counted, and the 'Unknown' category is left out. The lease
 * of this remoting object is renewed until five minutes pass without a successful load.
 */
using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.WebMonitor.DataFactory.Base;





namespace LANDETRO.WebMonitor.DataFactory
{
    public class TopBlockedCategoriesChart : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, ITopBlockedCategoriesChart
    {
        #region Accessors
        public List<PieChartObj> TopCategoriesList
        {
            get { return topCategoriesList; }
            set { topCategoriesList = value; }
        }
        #endregion

        #region Private Class Variables
        private DateTime dtLastUse = DateTime.Now;

        /// <summary>
        /// Each call of GetTopBlockedCategoriesChart appends to this list without clearing it; the
        /// setter lets a caller replace the list.
        /// </summary>
        private List<PieChartObj> topCategoriesList = new List<PieChartObj>();
        private FbConnection fbConn;
        private FbCommand fbComm;
        #endregion

        #region Constructor - Destructor

        public TopBlockedCategoriesChart(FbConnection conn)
        {
            fbConn = conn;
            GetTopBlockedCategoriesChart();
        }

        public void GetTopBlockedCategoriesChart()
        {
            try
            {

                using (fbComm = new FbCommand("", fbConn))
                {
                    // FIRST 5 with ORDER BY CATCOUNT DESC returns at most five categories, highest
                    // count first. Fewer rows come back when fewer categories had blocks today,
                    // and none on a day without blocks.
                    string SQL = "SELECT FIRST 5 CATEGORIES.CATEGORYNAME, COUNT(BLOCKED.BLOCKEDID) AS CATCOUNT " +
                                "FROM CATEGORIES, BLOCKED, ENGINEBLOCKED, ENGINES " +
                               " WHERE ENGINES.ENGINENAME ='WebFiltering' AND CATEGORIES.CATEGORYNAME!='Unknown' " +
                               "AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID " +
                               " AND ENGINEBLOCKED.BLOCKEDID=BLOCKED.BLOCKEDID AND BLOCKED.DATEBLOCKED=@ACCESSDATEFROM " +
                               "AND CATEGORIES.CATEGORYID = BLOCKED.CATEGORYID " +
                               " GROUP BY CATEGORIES.CATEGORYNAME ORDER BY CATCOUNT DESC";

                    fbComm.CommandText = SQL;
                    fbComm.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = DateTime.Now.ToShortDateString();

                    using (FbDataReader reader = fbComm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            PieChartObj p = new PieChartObj();
                            p.NameValue = System.Convert.ToString(reader[reader.GetOrdinal("CATEGORYNAME")]);
                            // CATCOUNT fills CountValue, the same field the bandwidth chart fills
                            // with byte totals.
                            p.CountValue = System.Convert.ToInt64(reader[reader.GetOrdinal("CATCOUNT")]);
                            topCategoriesList.Add(p);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to create TopBlockedCategoriesChart");
            }
            // Reached only when the query succeeded, because the catch rethrows; failures leave
            // the idle stamp unchanged.
            dtLastUse = DateTime.Now;
        }


        #endregion

        #region ISPonsor

        /// <summary>
        /// Sets 30-second lease times only while the lease is initial, and registers this object as
        /// its sponsor.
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
        /// Zero ends the lease once the last successful load is more than five minutes old;
        /// otherwise the lease is extended by 180 seconds.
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
