/*
 * Builds today's hourly chart of hits and downloaded bytes from the ACCESS table as soon as it is
 * constructed. It uses a connection the caller supplies, which this class never opens or closes.
 * Per-TIMESLOT sums from the database are spread into a 1440-entry array, then every 60
 * consecutive slots are folded into one chart point, giving 24 points labelled "0" to "23". The
 * object sponsors its own remoting lease and stops renewing it five minutes after its last
 * successful build.
 */
using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.WebMonitor.DataFactory.Base;



namespace LANDETRO.WebMonitor.DataFactory
{
    public class TodayBandwidthHitsChart : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, ITodayBandwidthHitsChart
    {

        #region Accessors
        public List<BandwidthHitsChartObj> ChartList
        {
            get { return chartList; }
        }
        #endregion

        #region Private Class Variables
        /// <summary>
        /// Filled by GetTodayBandwidthHitsChart, which appends without clearing, so calling it
        /// again adds another 24 points after the first set.
        /// </summary>
        private List<BandwidthHitsChartObj> chartList = new List<BandwidthHitsChartObj>();
        private DateTime dtLastUse = DateTime.Now;
        private FbConnection fbConn;
        private FbCommand fbComm;
        #endregion

        #region Constructor - Destructor

        public TodayBandwidthHitsChart(FbConnection conn)
        {
            fbConn = conn;
            GetTodayBandwidthHitsChart();
        }

        public void GetTodayBandwidthHitsChart()
        {
            try
            {
                // The command is kept in a field but disposed when this block ends, so it cannot
                // be reused after the method returns.
                using (fbComm = new FbCommand("", fbConn))
                {
                    string SQL = "SELECT ACCESS.TIMESLOT, SUM(ACCESS.BYTESIN) AS TOTALDOWNLOAD, SUM(ACCESS.HITS) AS TOTALHITS FROM ACCESS " +
                                " WHERE ACCESS.ACCESSDATE = @ACCESSDATEFROM " +
                               " GROUP BY ACCESS.TIMESLOT ORDER BY ACCESS.TIMESLOT ASC;";

                    fbComm.CommandText = SQL;
                    fbComm.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = DateTime.Now.ToShortDateString();

                    // Slot numbers index these arrays directly, so TIMESLOT must lie in 0..1439.
                    // Any other value throws, and the catch below reports it as a generic failure.
                    long[] timeSlotHits = new long[1440];
                    long[] timeSlotDownload = new long[1440];

                    using (FbDataReader reader = fbComm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            int timeSlotNum = Convert.ToInt32(reader[reader.GetOrdinal("TIMESLOT")]);
                            timeSlotHits[timeSlotNum] += System.Convert.ToInt64(reader[reader.GetOrdinal("TOTALHITS")]);
                            timeSlotDownload[timeSlotNum] += System.Convert.ToInt64(reader[reader.GetOrdinal("TOTALDOWNLOAD")]);
                        }
                        reader.Close();
                    }

                    long totalHits = 0;
                    long totalBandwidth = 0;

                    //populate chart object
                    int hourCount = 0;
                    // Running totals reset every 60 slots: slots 0–59 become point "0", slots
                    // 60–119 become point "1", and so on up to slots 1380–1439 as point "23".
                    // Hours with no rows still produce a point with zero hits and bandwidth.
                    for (int i = 0; i < 1440; i++)
                    {
                        totalHits += timeSlotHits[i];
                        totalBandwidth += timeSlotDownload[i];

                        if ((i + 1) % 60 == 0)
                        {
                            BandwidthHitsChartObj c = new BandwidthHitsChartObj();
                            c.Hits = totalHits;
                            c.BandWidth = totalBandwidth;
                            c.Date = hourCount.ToString();
                            chartList.Add(c);
                            totalHits = 0;
                            totalBandwidth = 0;
                            hourCount++;
                        }
                    }
                    // Reached only after a successful query, since the catch rethrows; the stamp
                    // after the try repeats it.
                    dtLastUse = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to create TodayBandwidthHitsChart");
            }
            dtLastUse = DateTime.Now;
        }


        #endregion

        #region ISPonsor

        /// <summary>
        /// Sets the 30-second lease times only on the first call, while the lease is still initial.
        /// It registers this object as its own sponsor so that Renewal decides whether it survives.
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
        /// Declines renewal once more than five minutes have passed since the chart was last built
        /// successfully, which lets the lease lapse; otherwise it extends the lease by 180 seconds.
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
