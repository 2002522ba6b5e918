/*
 * Fills the today's-statistics dashboard widget with values. Page_Load finds the dashboard data
 * object on the hosting page or, when the control is loaded through a DashboardWidgetLoader, on
 * the parent's page, and hands its daily sums to PopulateLabels. PopulateLabels combines three
 * sources: the sums from that object, live values from native functions in wmlh.dll, and
 * quarantine totals read through DataHandler.Quarantine.
 */
using System;
using LANDETRO.WebMonitor.Common;
using System.Drawing;
using System.Runtime.InteropServices;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.DataHandler;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class TodaysStats : System.Web.UI.UserControl
    {
        /// <summary>
        /// Native export returning a BSTR, which the marshaller turns into a .NET string. The
        /// integer selects which value comes back and is passed through as given.
        /// </summary>
        [DllImport("wmlh.dll", EntryPoint = "GetStatus",
        CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetStatus(int ComponentID);

        [DllImport("wmlh.dll", EntryPoint = "GetLiveConnection",
    CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public static extern string GetLiveConnection(int number, string userIP);

        /// <summary>
        /// Gives how many connection indexes PopulateLabels queries; -1 makes it skip counting.
        /// </summary>
        [DllImport("wmlh.dll", EntryPoint = "GetCheckNumber",
            CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern int GetCheckNumber();

        #region Page Event Handlers

        /// <summary>
        /// If the page is neither an iDashboard nor hosted by a DashboardWidgetLoader, loader is
        /// null and the dereference throws. The empty catch then swallows the exception without
        /// logging, leaving every label at its markup value.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {

                IDashboard dbObj;
                iDashboard page = Page as iDashboard;


                if (page != null)
                {
                    dbObj = page.DbObj;
                }
                else
                {
                    DashboardWidgetLoader loader = this.Parent.Page as DashboardWidgetLoader;
                    dbObj = loader.DbObj;
                }

                PopulateLabels(dbObj.TodaysStats.StatsSums);


            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Expects sums to hold at least two entries: index 0 is shown as a grouped number (e.g.
        /// 1234567 as 1,234,567 in an English culture) and index 1 as a formatted byte count. Any
        /// exception is logged and stops the method, so labels after the failing step keep their
        /// markup values.
        /// </summary>
        private void PopulateLabels(long[] sums)
        {


            try
            {

                //TodaysStats
                #region TodaysStats


                lblProcessedRequests.Text = sums[0].ToString("#,##0");
                lblTotalBandwidthConsumed.Text = Formatters.GetFormattedBytes(sums[1]);
                #endregion

                //CurrentStats
                #region CurrentStats

                int iNbCount = 0;
                // Counts connections by asking for each index from 0 to num − 1 with the caller's
                // IP and counting every non-empty answer. When num is -1 the count stays 0.
                int num = GetCheckNumber();
                if (num != -1)
                    for (int i = 0; i < num; i++)
                    {
                        string Connect = GetLiveConnection(i, Request.UserHostAddress);
                        if (Connect != "")
                        {
                            iNbCount++;
                        }
                    }
                lblCurrentActiveConnections.Text = iNbCount.ToString();
                #endregion

                //QuarantinedItems
                #region QuarantinedItems

                int iCountQue = 0;
                DataHandler.Quarantine objQuar = new DataHandler.Quarantine();

                // Three quarantine totals from the same database are summed, and any positive sum
                // turns the label red.
                string strDBQPath = DBHelper.GetQuarDBPath(Request);
                int iCountAVQue = objQuar.getQuarTotals(strDBQPath, "today_110");
                int iCountAntiPQue = objQuar.getQuarTotals(strDBQPath, "today_109");
                int iCountDownloadControlQue = objQuar.getQuarTotals(strDBQPath, "today_111");


                iCountQue = iCountAVQue + iCountAntiPQue + iCountDownloadControlQue;

                lblQuarantinedItems.Text = iCountQue.ToString();
                if (iCountQue > 0)
                {
                    lblQuarantinedItems.ForeColor = Color.Red;
                }
                #endregion

                lblAVScannedDownloads.Text = TodaysStats.GetStatus(7);
                lblAVAntiPhishingQuar.Text = TodaysStats.GetStatus(11);
                // These two results are parsed as numbers and added. A string that does not parse
                // counts as 0, so "12" and "" give 12. The other GetStatus results are shown
                // exactly as returned.
                string TempBlockedAntiPhishingUrl = TodaysStats.GetStatus(10);
                string TempBlockedAntiPhishingKeyword = TodaysStats.GetStatus(14);
                long BlockedAntiPhishingUrl = 0, BlockedAntiPhishingKeyword = 0;

                long.TryParse(TempBlockedAntiPhishingUrl, out BlockedAntiPhishingUrl);
                long.TryParse(TempBlockedAntiPhishingKeyword, out BlockedAntiPhishingKeyword);

                long BlockedAntiPhishing = BlockedAntiPhishingUrl+BlockedAntiPhishingKeyword;
                
                lblAVAntiPhishingBlocked.Text = BlockedAntiPhishing.ToString();
                lblDownloadControlQuar.Text = TodaysStats.GetStatus(13);
                lblDownloadControlBlocked.Text = TodaysStats.GetStatus(12);
                lblWebFilteringQuar.Text = TodaysStats.GetStatus(9);
                lblWebFilteringBlocked.Text = TodaysStats.GetStatus(8);
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #endregion
    }
}
