/*
 * Builds a 30-day series of downloaded bytes and hit counts per day for a trends chart, from the
 * ACCESS table, over a connection the caller supplies already open; this class never opens or
 * closes it. The constructor runs the load at once: it seeds one zero-valued entry per day from 29
 * days ago through today, then sums BYTESIN and HITS per ACCESSDATE and copies each day's totals
 * onto the entry with the same short date string. The object is served through .NET Remoting and
 * sponsors its own lease, which it stops renewing five minutes after the load finishes.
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
	/// Data object for Bandwidth Hits Usage Trends Chart
	/// </summary>
    public class BandwidthHitsUsageTrendsChart : MarshalByRefObject, System.Runtime.Remoting.Lifetime.ISponsor, IBandwidthHitsUsageTrendsChart
	{
		/// <summary>
		/// List of BandwidthHitsChartObj
		/// </summary>
		public List<BandwidthHitsChartObj> ChartList
		{
			// Returns the list itself, so callers see and can change the same entries this object
			// filled.
			get { return chartList; }
		}		
		#region Private fields
		FbConnection fbConn;
		FbCommand fbComm;
		List<BandwidthHitsChartObj> chartList = new List<BandwidthHitsChartObj>();
		#endregion

        /// <summary>
        /// Time the last load finished; Renewal compares against it to decide whether to keep the
        /// remote object alive.
        /// </summary>
        private DateTime dtLastUse = DateTime.Now;

		public BandwidthHitsUsageTrendsChart(FbConnection conn)
		{
			this.fbConn = conn;
			GetBandwidthHitsUsageTrendsChart();			
		}

		/// <summary>
		/// Get Bandwidth Hits Usage Trends Chart from database
		/// </summary>
		public void GetBandwidthHitsUsageTrendsChart()
		{
			try
			{											
				StringBuilder sbQuery = new StringBuilder();
				sbQuery.Append("SELECT ACCESS.ACCESSDATE, SUM(ACCESS.BYTESIN) AS DOWNLOADED, SUM(ACCESS.HITS) AS TOTALHITS FROM ACCESS ");

				// The query uses greater-than-or-equal, so rows dated exactly 29 days back are
				// included, matching the oldest slot in the list below.
				DateTime dtFrom = DateTime.Now.AddDays(-29);
				sbQuery.Append(" WHERE ACCESS.ACCESSDATE >= @ACCESSDATEFROM ");				
				sbQuery.Append(" GROUP BY ACCESS.ACCESSDATE;");

				BandwidthHitsChartObj bhChartObj;
				// Slots run oldest first: i = 29 gives the date 29 days before today and i = 0
				// gives today, 30 entries in all. Days with no ACCESS rows keep zero totals, so
				// the chart has no gaps.
				for (int i = 29; i >= 0; i--)
				{
					bhChartObj = new BandwidthHitsChartObj();
					bhChartObj.Date = DateTime.Now.AddDays(-i).ToShortDateString();
					bhChartObj.BandWidth = 0;
					bhChartObj.Hits = 0;
					chartList.Add(bhChartObj);
				}								
				fbComm = new FbCommand(sbQuery.ToString(), fbConn);
				using (fbComm)
				{
					fbComm.Parameters.Add("@ACCESSDATEFROM", FirebirdSql.Data.FirebirdClient.FbDbType.Date).Value = dtFrom.ToShortDateString();
					using (System.Data.Common.DbDataReader rdr = fbComm.ExecuteReader())
					{												
						string dtRead;
						while (rdr.Read())
						{
							// Database dates are matched to slots by their short date string in
							// the current culture, the same format used to build the slots; a row
							// whose date has no slot, such as one after today, matches nothing and
							// is dropped.
							dtRead = Convert.ToDateTime(rdr[rdr.GetOrdinal("ACCESSDATE")]).ToShortDateString();
							foreach (BandwidthHitsChartObj bhchart in chartList)
							{
								if (String.Equals(dtRead, bhchart.Date, StringComparison.CurrentCultureIgnoreCase))
								{
									// Totals overwrite the slot's values rather than add to them,
									// and the break stops at the first slot with the same date.
									bhchart.BandWidth = Convert.ToInt64(rdr[rdr.GetOrdinal("DOWNLOADED")]);
									bhchart.Hits = Convert.ToInt64(rdr[rdr.GetOrdinal("TOTALHITS")]);
									break;
								}
							}
						}
						rdr.Close();
					}
				}
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
				// Callers get only this generic message; the original exception goes to the log
				// first.
				throw new Exception(String.Format("Failed to create BandwidthHitsUsageTrendsChart"));
			}
			dtLastUse = DateTime.Now;			
		}

        /// <summary>
        /// On first activation sets a 30-second lease, which each remote call tops up to 30
        /// seconds, and registers this object as its own sponsor so Renewal is asked when the lease
        /// expires.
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

        public TimeSpan Renewal(System.Runtime.Remoting.Lifetime.ILease lease)
        {
            // Grants another 180 seconds while the last load is under five minutes old; after that
            // a zero renewal lets the lease lapse. dtLastUse changes only when a load finishes,
            // not on each call.
            if ((DateTime.Now - dtLastUse).TotalMinutes > 5)
                return TimeSpan.Zero;
            return TimeSpan.FromSeconds(180);
        }
	}
}
