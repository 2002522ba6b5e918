using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml.Linq;
using Telerik.Charting;
using Telerik.Charting.Styles;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory.Base;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public class HitsOverTime : System.Web.UI.UserControl
    {
        protected Telerik.Web.UI.RadChart ChartTotalHits;

        protected void Page_Load(object sender, EventArgs e)
        {
            IDashboard DbObj;
            iDashboard page = this.Parent.Page as iDashboard;
            if (page != null)
            {
                DbObj = page.DbObj;
            }
            else
            {
                // The hosting page must be either an iDashboard or a DashboardWidgetLoader, or the
                // load fails here.
                DashboardWidgetLoader page2 = this.Parent.Page as DashboardWidgetLoader;
                DbObj = page2.DbObj;
            }
            PopulateTotalHitsChart(DbObj.BandwidthHitsOverTime.ChartList);
        }

        private void PopulateTotalHitsChart(List<BandwidthHitsChartObj> chartData)
        {
            try
            {
                this.ChartTotalHits.Style.Clear();
                this.ChartTotalHits.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";

                // Old points are cleared before rebinding so they don't pile up across loads;
                // Series[0] must already exist.
                for (int i = 0; i < this.ChartTotalHits.Series.Count; i++)
                {
                    this.ChartTotalHits.Series[i].Clear();
                }

                ChartSeries dataLineHits = this.ChartTotalHits.Series[0];

                #region Line and Area Graph Settings

                //Determining the sereis type of the ChartRsults chart
                dataLineHits.Type = ChartSeriesType.Line;

                // Set the columns to be used for y axis values, series names and x axis values
                dataLineHits.DataYColumn = "Hits";

                // Set the visibility of the Series labels
                dataLineHits.Appearance.LabelAppearance.Visible = false;

                // Set the columns to be used for x axis values
                this.ChartTotalHits.PlotArea.XAxis.DataLabelsColumn = "Date";// values

                #region ChartAxis (X Axis)

                this.ChartTotalHits.PlotArea.XAxis.Appearance.LabelAppearance.Dimensions.Margins.Top = 8.0f;

                // Date labels are turned upright so long dates don't overlap along the axis.
                this.ChartTotalHits.PlotArea.XAxis.Appearance.LabelAppearance.RotationAngle = 90;
                this.ChartTotalHits.PlotArea.XAxis.Appearance.LabelAppearance.Position.AlignedPosition = AlignedPositions.None;

                #endregion

                #region ChartAxis (Y Axis)

                this.ChartTotalHits.PlotArea.YAxis.Appearance.MinorGridLines.Visible = false;
                #endregion

                #endregion

                #region Custom Settings

                // With an empty list, maxHits stays 0, so the axis reads "Hits" and the chart
                // shows the "No Data" message.
                long maxHits = 0;

                for (int i = 0; i < chartData.Count; i++)
                {
                    maxHits = Math.Max(maxHits, chartData[i].Hits);
                }

                // Scaling happens only after the maximum is found, so every point shares one scale
                // decided by the largest raw count.
                for (int i = 0; i < chartData.Count; i++)
                {
                    // Hits are overwritten in place, so after this the list passed in holds scaled
                    // values.
                    chartData[i].Hits = GetFormattedHits(chartData[i].Hits, maxHits);
                }

                // The label is chosen from the unscaled maximum, so it uses the same 1000
                // threshold as the scaling.
                dataLineHits.PlotArea.YAxis.AxisLabel.TextBlock.Text = GetHitsAxisLabel(maxHits);

                this.ChartTotalHits.PlotArea.YAxis.AxisMode = ChartYAxisMode.Extended;

                #endregion

                #region Bind Data
                // Set the Data source for the chart and Bind the chart
                this.ChartTotalHits.DataSource = chartData;
                this.ChartTotalHits.DataBind();
                #endregion

                //Assigning Colours for the chart.
                foreach (ChartSeriesItem item in this.ChartTotalHits.Series[0].Items)
                {
                    item.Appearance.FillStyle.MainColor = Color.FromArgb(215, 157, 32);
                    item.Appearance.FillStyle.SecondColor = Color.FromArgb(237, 195, 96);
                }
                dataLineHits = null;

            }
            catch (Exception ex)
            {
                //Logging errors that caused PopulateTotalHitsChart to fail.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        //If MaxHits is greater than 1000 then the Hits are shown in thousands e.g. 10000 Hits would be shown as 10
        private long GetFormattedHits(long Hits, long MaxHits)
        {
            long res = 0;
            try
            {
                decimal input = Convert.ToDecimal(Hits);
                if (MaxHits >= 1000)
                {
                    // Convert.ToInt64 rounds the two-decimal result to a whole number using
                    // banker's rounding: 1234 gives 1.23, then 1, and 2500 gives 2.5, then 2.
                    res = Convert.ToInt64(Math.Round(input / 1000, 2));
                }
                else
                {
                    res = Hits;
                }
            }
            catch (Exception ex)
            {
                //Logging the errors in calculating or rounding the Hits.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            // If the conversion fails, the error is logged and 0 is plotted for that point.
            return res;
        }

        /// <summary>
        /// The long maximum widens to double implicitly here.
        /// </summary>
        private string GetHitsAxisLabel(double MaxHits)
        {
            string res = string.Empty;
            //If MaxHits is greater than 1000 label it's thousands else label it's pure hits. 
            try
            {
                if (MaxHits >= 1000)
                {
                    res = "Hits ('000)";
                }
                else
                {
                    res = "Hits";
                }
            }
            catch (Exception ex)
            {
                //Logging errors occuring during the labeling ie. 'Hits (thousands)'
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
            return res;
        }
    }
}
