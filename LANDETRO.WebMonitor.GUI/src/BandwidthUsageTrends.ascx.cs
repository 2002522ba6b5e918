using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Telerik.Web.UI;
using System.Drawing;
using Telerik.Charting;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory.Base;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class BandwidthUsageTrends : System.Web.UI.UserControl
    {
        /// <summary>
        /// Load logic
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            //Populate chart
            IDashboard dbObj;
            // The hosting page is either a full dashboard exposing iDashboard or a
            // DashboardWidgetLoader; both supply the same DbObj.
            iDashboard dbPage = (this.Parent.Page) as iDashboard;
            if (dbPage != null) 
            {
                dbObj = dbPage.DbObj;
            }
            else
            {
                // If the page is neither type, the as-cast gives null and reading DbObj throws,
                // which Page_Load does not catch.
                DashboardWidgetLoader dbWidgetPage = (this.Parent.Page) as DashboardWidgetLoader;
                dbObj = dbWidgetPage.DbObj;
            }
            PopulateTotalBandwidthChart(dbObj.BandwidthHitsOverTime.ChartList);            
        }

        /// <summary>
        /// Populates the Total Bandwidth Usage Column Chart with current data.
        /// </summary>
        /// <param name="chartData">The data set for the Total Bandwidth Usage Over Time Column Chart.</param>
        private void PopulateTotalBandwidthChart(List<BandwidthHitsChartObj> chartData)
        {
            // Any failure is only logged, so the chart is left in whatever state it reached and
            // the page still renders.
            try
            {
                this.ChartTotalBandwidth.Style.Clear();
                this.ChartTotalBandwidth.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";
                int seriesIndex;
                // Clears items from every series so a repeated load does not append to points from
                // a previous bind.
                for (seriesIndex = 0; seriesIndex < this.ChartTotalBandwidth.Series.Count; seriesIndex++)
                {
                    this.ChartTotalBandwidth.Series[seriesIndex].Clear();
                }
                // Only the first series is configured and recoloured, so the chart markup must
                // define at least one series.
                ChartSeries Series = this.ChartTotalBandwidth.Series[0];
                Series.Type = ChartSeriesType.Bar;
                Series.DataYColumn = "BandWidth";
                Series.Appearance.LabelAppearance.Visible = false;                
                this.ChartTotalBandwidth.PlotArea.XAxis.DataLabelsColumn = "Date";
                this.ChartTotalBandwidth.PlotArea.XAxis.Appearance.LabelAppearance.Dimensions.Margins.Top = (Telerik.Charting.Styles.Unit)8;
                this.ChartTotalBandwidth.PlotArea.XAxis.Appearance.LabelAppearance.RotationAngle = 90;
                this.ChartTotalBandwidth.PlotArea.XAxis.Appearance.LabelAppearance.Position.AlignedPosition = Telerik.Charting.Styles.AlignedPositions.None;
                this.ChartTotalBandwidth.PlotArea.YAxis.Appearance.MinorGridLines.Visible = false;
                // Starts at zero, so an empty list gives a max of 0 and the Bytes label; negative
                // values never raise it.
                double maxBandwidth = 0;
                for (int hit = 0; hit < chartData.Count; hit++)
                {
                    maxBandwidth = Math.Max(maxBandwidth, chartData[hit].BandWidth);
                }
                // Values are scaled in place after the max is found, so every bar shares one unit;
                // this changes the caller's list objects.
                for (int hit = 0; hit < chartData.Count; hit++)
                {
                    chartData[hit].BandWidth = GetFormattedBandwidth(chartData[hit].BandWidth, maxBandwidth);
                }
                // Must use the same max and the same thresholds as GetFormattedBandwidth, or the
                // label and bar values disagree.
                Series.PlotArea.YAxis.AxisLabel.TextBlock.Text = GetBandwidthAxisLabel(maxBandwidth);
                this.ChartTotalBandwidth.PlotArea.YAxis.AxisMode = ChartYAxisMode.Extended;
                this.ChartTotalBandwidth.DataSource = chartData;
                this.ChartTotalBandwidth.DataBind();
                // Colours are set per item after DataBind because the items exist only once
                // binding has created them.
                foreach (var hitItem in this.ChartTotalBandwidth.Series[0].Items)
                {
                    hitItem.Appearance.FillStyle.MainColor = Color.FromArgb(215, 157, 32); //#D79D20
                    hitItem.Appearance.FillStyle.SecondColor = Color.FromArgb(237, 195, 96); //#EDC360
                }
                Series = null;
            }
            catch (Exception ex) //Log Errors, but do not notify client
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// Extracts the Axis Label based on the max bandwidth usage from chart hits.
        /// </summary>
        /// <param name="MaxBandwidth">Max Bandwidth from all chart data hits</param>
        /// <returns>Axis label as string</returns>
        private string GetBandwidthAxisLabel(double MaxBandwidth)
        {
            string axisLabel = string.Empty;            
            try
            {
                // Thresholds are powers of 1024: 1024 for KB, 1048576 for MB, 1073741824 for GB. A
                // max of 1048575 still shows KB.
                if ((MaxBandwidth >= 1024) && (MaxBandwidth < 1048576)) //1,024 <= usage < 1,048,576
                {
                    axisLabel = "Bandwidth (KB)";                   
                }
                else if ((MaxBandwidth >= 1048576) && (MaxBandwidth < 1073741824))
                {
                    axisLabel = "Bandwidth (MB)";                    
                }
                else if (MaxBandwidth >= 1073741824)
                {
                    axisLabel = "Bandwidth (GB)";                    
                }
                else
                {
                    axisLabel = "Bandwidth (Bytes)";
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return axisLabel;
        }
        /// <summary>
        /// Formats the bandwidth of a single Chart hit to the largest data unit needed that contains no floating numbers
        /// </summary>
        /// <param name="Bandwidth">The bandwidth value of a single Chart hit</param>
        /// <param name="MaxBandwidth">The max bandwidth value across all Chart hits</param>
        /// <returns>Formatted Bandwidth value as double</returns>
        private double GetFormattedBandwidth(double Bandwidth, double MaxBandwidth)
        {
            double returnVal = 0;
            try
            {
                // Division is done in decimal before converting back to double for rounding.
                Decimal updatedUsage = Convert.ToDecimal(Bandwidth);
                if ((MaxBandwidth >= 1024) && (MaxBandwidth < 1048576)) //1,024 <= usage < 1,048,576, in KB
                {
                    // Example: 1536 bytes with a max in the KB range gives 1.5.
                    returnVal = Math.Round((double)(updatedUsage / 1024), 2); //Round value to 2 decimal places
                }
                else if ((MaxBandwidth >= 1048576) && (MaxBandwidth < 1073741824)) //1,048,576 <= usage < 1,073741824 in MB
                {
                    returnVal = Math.Round((double)(updatedUsage / 1024 / 1024), 2); //Round value to 2 decimal places
                }
                else if (MaxBandwidth >= 1073741824) //For all usages greater than or equal to 1,073,741824, in GB
                {
                    // Example: 3221225472 bytes gives 3 GB. A small value on a GB-scaled chart can
                    // round to 0.
                    returnVal = Math.Round((double)(updatedUsage / 1024 / 1024 / 1024), 2); //Round value to 2 decimal places
                }
                else //All values less than 1024
                {
                    // Below 1024 the value is returned unchanged and unrounded.
                    returnVal = Bandwidth;
                }
            }
            catch (Exception ex)
            {
                // On failure, such as a value too large for decimal, the bar gets 0 rather than
                // aborting the chart.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return returnVal;
        }
    }
}
