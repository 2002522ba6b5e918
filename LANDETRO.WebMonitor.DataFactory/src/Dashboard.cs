/*
 * Builds the monitoring dashboard. It opens one Firebird connection to the history database,
 * constructs each chart and grid object on that connection, and stores the objects in properties
 * that a remote caller reads afterwards. Each part's constructor receives the open connection, and
 * the two grid types shown here run their query straight away. That is why all parts are built
 * before GetDashboard closes and disposes the connection. As a MarshalByRefObject the class
 * sponsors its own remoting lease, renewing it in 180-second steps while dtLastUse is recent and
 * letting it lapse after a long idle spell.
 */
using System;
using System.Data;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Collections.Generic;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;
using System.Data.SqlClient;
using System.Runtime.Remoting.Lifetime;

namespace LANDETRO.WebMonitor.DataFactory
{
    /// <summary>
    /// Every part property stays null until a GetDashboard overload or its setter assigns it, so
    /// callers reading a part that was not requested get null.
    /// </summary>
    public sealed class Dashboard : MarshalByRefObject, ISponsor, IDashboard
    {
        #region members

        private ITodaysStatsGrid todaysStats;
        private ITopCategoriesByHitsChart topCategoriesByHits;
        private IBandwidthHitsUsageTrendsChart bandwidthHitsOverTime;
        private ITodayBandwidthHitsChart todayBandwidthHitsChart;
        private ITopCategoriesByBandwidthChart topCategoriesByBandwidth;
        private ITopBlockedCategoriesChart topBlockedCategoriesByHits;
        private ILatestBlockedRequestsGrid latestBlockedRequests;
        private ILatestBlockedThreatsGrid latestBlockedThreats;
        private ILastestBlockedCategoriesGrid latestBlockedCategories;
        /// <summary>
        /// Time of the last data load, which Renewal compares with the current time. It starts at
        /// construction, so a new instance gets the full idle window before its lease can lapse.
        /// </summary>
        private DateTime dtLastUse = DateTime.Now;
        
        #endregion members

        #region properties

        public ITodaysStatsGrid TodaysStats
        {
            get { return todaysStats; }
            set { todaysStats = value; }
        }

        public ILastestBlockedCategoriesGrid LatestBlockedCategories
        {
            get { return latestBlockedCategories; }
            set { latestBlockedCategories = value; }
        }

        public ILatestBlockedThreatsGrid LatestBlockedThreats
        {
            get { return latestBlockedThreats; }
            set { latestBlockedThreats = value; }
        }

        public ILatestBlockedRequestsGrid LatestBlockedRequests
        {
            get { return latestBlockedRequests; }
            set { latestBlockedRequests = value; }
        }

        public ITopBlockedCategoriesChart TopBlockedCategoriesByHits
        {
            get { return topBlockedCategoriesByHits; }
            set { topBlockedCategoriesByHits = value; }
        }

        public ITopCategoriesByBandwidthChart TopCategoriesByBandwidth
        {
            get { return topCategoriesByBandwidth; }
            set { topCategoriesByBandwidth = value; }
        }

        public ITodayBandwidthHitsChart TodayBandwidthHitsChart
        {
            get { return todayBandwidthHitsChart; }
            set { todayBandwidthHitsChart = value; }
        }

        public IBandwidthHitsUsageTrendsChart BandwidthHitsOverTime
        {
            get { return bandwidthHitsOverTime; }
            set { bandwidthHitsOverTime = value; }
        }

        public ITopCategoriesByHitsChart TopCategoriesByHits
        {
            get { return topCategoriesByHits; }
            set { topCategoriesByHits = value; }
        }

        #endregion properties

        #region Public Methods

        /// <summary>
        /// Builds only the parts named in the two lists, each on the shared connection. A null or
        /// empty list skips that whole group. A duplicate entry rebuilds the same part and the last
        /// one wins. An enum value with no matching case is ignored. TodaysStats and
        /// LatestBlockedCategories have no case here, so they keep whatever value they already had.
        /// </summary>
        public void GetDashboard(List<HistoryChart> historyList, List<ActionChart> actionList)
        {
            // A throwaway connection is created first so the finally block can read State and call
            // Dispose without a null check, even if the real constructor below throws.
            FbConnection conn = new FbConnection();
            try
            {
                conn = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
                // The connection has to be open before any part is constructed, because each part
                // queries inside its constructor.
                conn.Open();

                // History box items
                if (historyList != null && historyList.Count > 0)
                {
                    for (int i = 0; i < historyList.Count; i++)
                    {
                        switch (historyList[i])
                        {
                            case HistoryChart.TopCategoriesByHits:
                                TopCategoriesByHits = new TopCategoriesByHitsChart(conn);
                                break;

                            case HistoryChart.BandwidthHitsOverTime:
                                BandwidthHitsOverTime = new BandwidthHitsUsageTrendsChart(conn);
                                break;

                            case HistoryChart.TodaysBandwidthHits:
                                TodayBandwidthHitsChart = new TodayBandwidthHitsChart(conn);
                                break;

                            case HistoryChart.TopCategoriesByBandwidth:
                                TopCategoriesByBandwidth = new TopCategoriesByBandwidthChart(conn);
                                break;

                            default:
                                break;
                        }
                    }
                }

                // Action box items
                if (actionList != null && actionList.Count > 0)
                {
                    for (int j = 0; j < actionList.Count; j++)
                    {
                        switch (actionList[j])
                        {
                            case ActionChart.LatestBlockedRequests:
                                LatestBlockedRequests = new LatestBlockedRequestsGrid(conn);
                                break;

                            case ActionChart.LatestBlockedThreats:
                                LatestBlockedThreats = new LatestBlockedThreatsGrid(conn);
                                break;

                            case ActionChart.TopBlocked:
                                TopBlockedCategoriesByHits = new TopBlockedCategoriesChart(conn);
                                break;

                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure from opening the connection or from any part's query is logged and
                // replaced by a generic exception. Parts assigned before the failure remain on the
                // object.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to retrieve Dashboard");
            }
            finally
            {
                // Close is only attempted on an open connection, and Dispose follows in every
                // case, so a failed Open still releases the connection object.
                if (conn.State == ConnectionState.Open)
                    conn.Close();

                conn.Dispose();
            }
        }

        /// <summary>
        /// Builds every part, including TodaysStats and LatestBlockedCategories. The parts are
        /// built in sequence on one connection, so a failure stops the remaining ones, and later
        /// properties keep their previous values.
        /// </summary>
        public void GetDashboard()
        {
            // dtLastUse is set at the start, after success and in finally, so the idle timer
            // checked by Renewal restarts from the end of the load even when the load fails.
            dtLastUse = DateTime.Now;
            FbConnection conn = new FbConnection();
            try
            {
                conn = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
                conn.Open();

                // Todays Stats box
                TodaysStats = new TodaysStatsGrid(conn);

                // History box items
                TopCategoriesByHits = new TopCategoriesByHitsChart(conn);
                BandwidthHitsOverTime = new BandwidthHitsUsageTrendsChart(conn);
                TodayBandwidthHitsChart = new TodayBandwidthHitsChart(conn);
                TopCategoriesByBandwidth = new TopCategoriesByBandwidthChart(conn);

                // Action box items
                LatestBlockedRequests = new LatestBlockedRequestsGrid(conn);
                LatestBlockedThreats = new LatestBlockedThreatsGrid(conn);
                LatestBlockedCategories = new LastestBlockedCategoriesGrid(conn);
                TopBlockedCategoriesByHits = new TopBlockedCategoriesChart(conn);
                dtLastUse = DateTime.Now;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to retrieve Dashboard");
            }
            finally
            {
                if (conn.State == ConnectionState.Open)
                    conn.Close();

                conn.Dispose();

                dtLastUse = DateTime.Now;
            }
        }
        #endregion Public Methods

        #region ISponsor Members
        /// <summary>
        /// Configures the lease on first activation only. The initial lifetime is 30 seconds, a
        /// sponsor gets 30 seconds to answer, and each remote call extends the lease to at least 30
        /// seconds. The object registers itself as sponsor so Renewal is asked when the lease runs
        /// out. Lease settings can only be changed in the Initial state, hence the check.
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
        /// The lease manager calls this when the lease expires. Returning TimeSpan.Zero refuses
        /// renewal so the object can be released, and otherwise the lease is extended by 180
        /// seconds. Example: last use 4 minutes ago gives 180 seconds, while 11 minutes ago gives
        /// zero. Because each renewal is 3 minutes, an idle object can outlive the 10-minute limit
        /// by up to about 3 minutes.
        /// </summary>
        public TimeSpan Renewal(ILease lease)
        {
            if ((DateTime.Now - dtLastUse).TotalMinutes > 10)
            {
                return TimeSpan.Zero;
            }

            return TimeSpan.FromSeconds(180);
        }
        #endregion

    }
}
