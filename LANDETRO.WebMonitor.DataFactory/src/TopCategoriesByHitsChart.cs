/*
 * Loads the five categories with the most distinct sites accessed today into a list of name/count
 * pairs for a pie chart, and keeps the object alive as a remoting object while it is in use. The
 * constructor stores a connection supplied by the caller and runs the query at once, so the list
 * is filled before the object is handed out. The lifetime override makes the object the sponsor of
 * its own lease, and the sponsor callback keeps renewing the lease until five minutes have passed
 * since the last query.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Runtime.Remoting.Lifetime;
using LANDETRO.WebMonitor.DataFactory.Base;
using FirebirdSql.Data.FirebirdClient;

namespace LANDETRO.WebMonitor.DataFactory
{
    public class TopCategoriesByHitsChart : MarshalByRefObject, ISponsor, ITopCategoriesByHitsChart
    {
        #region Private Members
        /// <summary>
        /// Time of the last completed query; Renewal compares the current time against it to decide
        /// whether to extend the lease.
        /// </summary>
        DateTime dtLastUse = DateTime.Now;
        private FbConnection fbConn;
        private FbCommand fbComm;
        
        private List<PieChartObj> topCategoriesList = new List<PieChartObj>();
        #endregion

        #region Public Properties
        public List<PieChartObj> TopCategoriesList
        {
            get { return topCategoriesList; }
            set { topCategoriesList = value; }
        }
        #endregion


        #region Constructor
        /// <summary>
        /// The connection is neither opened nor closed here, so the caller must pass one that is
        /// already open and remains responsible for it.
        /// </summary>
        public TopCategoriesByHitsChart(FbConnection conn)
        {
            fbConn = conn;
            GetTopCategoriesByHitsChart();
        }
        #endregion

        #region Public Methods
        public void GetTopCategoriesByHitsChart()
        {
            try
            {
                //get today datetime
                String sqlCommand;
                FbDbType cmdDate;
                String paramDate;
              

                fbComm = new FbCommand("", fbConn);
                cmdDate = FbDbType.Date;
                using (FbCommand cmd = (FbCommand)fbComm)
                {
                    // Despite its alias, TOTALHITS counts distinct sites per category rather than
                    // hits; FIRST 5 together with the descending order keeps the five largest
                    // counts.
                    sqlCommand =  "SELECT FIRST 5 CATEGORIES.CATEGORYNAME, COUNT(DISTINCT " +
                                    "ACCESS.SITEID) AS TOTALHITS " +
                                    "FROM ACCESS, CATEGORIES " +
                                    " WHERE ACCESS.ACCESSDATE = @ACCESSDATEFROM " +
                                    " AND CATEGORIES.CATEGORYNAME != 'Unknown'" +
                                        " AND ACCESS.CATEGORYID = CATEGORIES.CATEGORYID " +
                                    " GROUP BY CATEGORIES.CATEGORYNAME " +
                                    " ORDER BY TOTALHITS DESC;";
                    // The short date string carries no time of day, so the equality test on
                    // ACCESSDATE covers every access recorded today.
                    paramDate = DateTime.Now.ToShortDateString();

                    cmd.CommandText = sqlCommand;

                    cmd.Parameters.Add("@ACCESSDATEFROM", cmdDate).Value = paramDate; 
                    
                    using (FbDataReader reader = fbComm.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var cat = new PieChartObj
                            {
                                NameValue = Convert.ToString(reader[reader.GetOrdinal("CATEGORYNAME")]),
                                CountValue = Convert.ToInt64(reader[reader.GetOrdinal("TOTALHITS")])
                            };
                            // Rows are appended to the existing list, which is never cleared, so
                            // calling this method again adds a second set of rows.
                            topCategoriesList.Add(cat);
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                //write exception to log
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataFactory");
                // The original exception reaches only the log; callers get a new exception that
                // does not carry it as the inner exception.
                throw new Exception("Failed to create TopCategoriesByBandwidthChart");
            }
            dtLastUse = DateTime.Now;
        }
        #region Overriden
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();

            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.FromSeconds(30);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(30);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(30);
                // Registering as sponsor makes the lease manager call Renewal when the lease runs
                // out, instead of letting it lapse after 30 seconds.
                lease.Register(this);
            }
            return lease;
        }
        #endregion
        public TimeSpan Renewal(ILease lease)
        {
            // Example: a query finished at 10:00; a renewal at 10:04 grants 180 more seconds,
            // while one at 10:06 returns zero and the lease ends.
            if ((DateTime.Now - dtLastUse).TotalMinutes > 5)
            {
                //returning TimeSpan.Zero allows the Garbage collector
                //to clean up this object
                return TimeSpan.Zero;
            }
            return TimeSpan.FromSeconds(180);
        }
        #endregion


    }
}
