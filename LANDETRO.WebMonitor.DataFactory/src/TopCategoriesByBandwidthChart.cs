/*
 * Loads today's five categories with the most downloaded bytes into a list of name and value
 * pairs, reading ACCESS joined to CATEGORIES over a caller-supplied connection. The query runs
 * once from the constructor and can be rerun through GetTopCategoriesByBandwidthChart. Each rerun
 * appends to the list and refreshes the idle stamp that decides whether Renewal keeps the remoting
 * lease alive.
 */
using System;
using System.Collections.Generic;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.WebMonitor.DataFactory.Base;





namespace LANDETRO.WebMonitor.DataFactory
{
    public class TopCategoriesByBandwidthChart : MarshalByRefObject, ITopCategoriesByBandwidthChart, System.Runtime.Remoting.Lifetime.ISponsor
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
        /// Grows on every successful call, since rows are appended without clearing; the setter
        /// lets a caller replace the list.
        /// </summary>
        private List<PieChartObj> topCategoriesList = new List<PieChartObj>();
        private FbConnection fbConn;
        private FbCommand fbComm;
        #endregion

        #region Constructor - Destructor

        public TopCategoriesByBandwidthChart(FbConnection conn)
        {
            fbConn = conn;
            GetTopCategoriesByBandwidthChart();
        }

        public void GetTopCategoriesByBandwidthChart()
        {
            try
            {
                using (fbComm = new FbCommand("", fbConn))
                {
                    // Sums BYTESIN per category name for rows dated today, excluding 'Unknown',
                    // and keeps the top five by total, largest first.
                    string SQL = "SELECT FIRST 5 CATEGORIES.CATEGORYNAME, SUM(ACCESS.BYTESIN) AS TOTALBANDWIDTH " +
                                "FROM ACCESS, CATEGORIES " +
                               " WHERE ACCESS.ACCESSDATE = @ACCESSDATEFROM " +
                                " AND CATEGORIES.CATEGORYNAME != 'Unknown' " +
                               "AND ACCESS.CATEGORYID = CATEGORIES.CATEGORYID " +
                               " GROUP BY CATEGORIES.CATEGORYNAME ORDER BY TOTALBANDWIDTH DESC;";

                    fbComm.CommandText = SQL;
                    fbComm.Parameters.Add("@ACCESSDATEFROM", FbDbType.Date).Value = DateTime.Now.ToShortDateString();

                    using (FbDataReader reader = fbComm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            PieChartObj p = new PieChartObj();
                            p.NameValue = System.Convert.ToString(reader[reader.GetOrdinal("CATEGORYNAME")]);
                            // CountValue receives a byte total here rather than a count, so
                            // readers of PieChartObj must interpret it according to which chart
                            // filled it.
                            p.CountValue = System.Convert.ToInt64(reader[reader.GetOrdinal("TOTALBANDWIDTH")]);
                            topCategoriesList.Add(p);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                throw new Exception("Failed to create TopCategoriesByBandwidthChart");
            }
            // Reached only after a successful query, since the catch rethrows the generic
            // exception.
            dtLastUse = DateTime.Now;
        }


        #endregion

        #region ISPonsor

        /// <summary>
        /// Applies the 30-second lease settings only on the first call, while the lease is initial,
        /// and self-registers as sponsor.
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
        /// Declines renewal once more than five minutes have passed since the last successful
        /// query; otherwise it grants 180 seconds.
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
