/*
 * Builds a two-series chart of today's hourly hits and bandwidth inside a dashboard widget.
 * Page_Load takes the chart list from the hosting page's dashboard object and passes it to
 * PopulateHitsBandwidthChart. That method finds each series' maximum, rescales every point in
 * place with GetFormattedHits and GetFormattedBandwidth, and titles the two Y axes with the
 * matching label helpers. Formatters and label helpers test the same thresholds, so the numbers
 * drawn agree with the unit shown on each axis.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Telerik.Charting;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory.Base;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class HitsBandwidthChart : System.Web.UI.UserControl
    {
        protected void Page_Load(object sender, EventArgs e)
        {
            IDashboard oPage;
            // The host page must be either an iDashboard or a DashboardWidgetLoader. For any other
            // page the second cast yields null, and reading DbObj then throws outside any try
            // block.
            if (this.Parent.Page as iDashboard != null)
            {
                oPage = (this.Parent.Page as iDashboard).DbObj;
            }
            else
            {
                oPage = (this.Parent.Page as DashboardWidgetLoader).DbObj;
            }
            PopulateHitsBandwidthChart(oPage.TodayBandwidthHitsChart.ChartList);
        }
        
        /// <summary>
        /// Expects one entry per hour of the day. The zero-value look-ahead below reads indexes up
        /// to 23, so a shorter list that contains a zero throws. The catch only logs it, and the
        /// chart stays partly built.
        /// </summary>
        private void PopulateHitsBandwidthChart(System.Collections.Generic.List<BandwidthHitsChartObj> chartData)
        {
            try
            {
                ChartHitsBandwidth.Style.Clear();
                // Shown when a series gets no items, for example when every hour is zero and the
                // trailing-zero rule below adds nothing.
                ChartHitsBandwidth.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";

                // Every series is cleared before items are added. The designer defines at least
                // two series.
                for (int i = 0; i < ChartHitsBandwidth.Series.Count; i++)
                {
                    ChartHitsBandwidth.Series[i].Clear();
                }

                // Position matters: series 0 carries hits on YAxis and series 1 carries bandwidth
                // on YAxis2, matching the axis titles set below.
                ChartSeries hitsTrend = ChartHitsBandwidth.Series[0];
                hitsTrend.Appearance.LabelAppearance.Visible = false;
                hitsTrend.DataYColumn = "Hits";
                hitsTrend.DataXColumn = "Date";

                ChartSeries bandwidthTrend = ChartHitsBandwidth.Series[1];
                bandwidthTrend.Appearance.LabelAppearance.Visible = false;
                bandwidthTrend.DataYColumn = "Bandwidth";
                bandwidthTrend.DataXColumn = "Date";

                // Both maxima come from a full pass before any value is scaled. Every point is
                // then divided by the same factor, and the axis unit reflects the largest raw
                // value.
                long maxHits = 0;
                double maxBandwidth = 0;

                for (int i = 0; i < chartData.Count; i++)
                {
                    maxHits = Math.Max(maxHits, chartData[i].Hits);
                    maxBandwidth = Math.Max(maxBandwidth, chartData[i].BandWidth);
                }
                // Overwrites the list entries, so after this call the dashboard's chart list holds
                // scaled figures instead of raw ones.
                for (int i = 0; i < chartData.Count; i++)
                {
                    // Example: with maxHits 2500, a raw 1234 becomes 1.234, rounds to 1.23 and is
                    // converted to 1. A raw 400 becomes 0 and is then handled as an empty hour
                    // below.
                    chartData[i].Hits = GetFormattedHits(chartData[i].Hits, maxHits);
                    chartData[i].BandWidth = GetFormattedBandwidth(chartData[i].BandWidth, maxBandwidth);
                }

                hitsTrend.PlotArea.YAxis.AxisLabel.TextBlock.Text = GetHitsAxisLabel(maxHits);
                bandwidthTrend.PlotArea.YAxis2.AxisLabel.TextBlock.Text = GetBandwidthAxisLabel(maxBandwidth);

                ChartHitsBandwidth.PlotArea.XAxis.AutoScale = false;

                long hits = 0;
                double bandwidth = 0;
                bool doesNotHaveData = true;
                
                // A zero value is plotted only if some later hour in the same series is non-zero.
                // Leading and inner gaps therefore show as zero, while the line stops after the
                // last hour with data. Example: hits 5,0,3,0,0 plots hours 0 to 2 only.
                for (int i = 0; i < chartData.Count; i++)
                {
                    hits = chartData[i].Hits;
                    bandwidth = chartData[i].BandWidth;

                    if (hits != 0)
                    {
                        hitsTrend.AddItem(chartData[i].Hits, i.ToString());
                    }
                    else
                    {
                        for (int j = i; j < 24; j++)
                        {
                            hits = chartData[j].Hits;
                            if (hits != 0)
                            {
                                doesNotHaveData = false;
                            }
                        }
                        if (!doesNotHaveData)
                        {
                            hitsTrend.AddItem(chartData[i].Hits, i.ToString());
                        }
                    }
                    // Reset so the bandwidth look-ahead does not inherit the result of the hits
                    // look-ahead.
                    doesNotHaveData = true;

                    if (bandwidth != 0)
                    {
                        bandwidthTrend.AddItem(chartData[i].BandWidth, i.ToString());
                    }
                    else
                    {
                        for (int j = i; j < 24; j++)
                        {
                            bandwidth = chartData[j].BandWidth;
                            if (bandwidth != 0)
                            {
                                doesNotHaveData = false;
                            }
                        }
                        if (!doesNotHaveData)
                        {
                            bandwidthTrend.AddItem(chartData[i].BandWidth, i.ToString());
                        }
                    }
                    doesNotHaveData = true;
                    
                }

                // Adds 24 fixed axis items labelled 00:00 to 23:00; only the hour of each built
                // date reaches the text.
                for (int i = 0; i < 24; i++)
                {
                    DateTime date = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, i, 0, 0);
                    ChartHitsBandwidth.PlotArea.XAxis.Items.Add(new ChartAxisItem(date.ToString("HH:mm")));
                }
                
                hitsTrend.Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(113, 88, 143);
                bandwidthTrend.Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(219, 132, 61);
                
                bandwidthTrend = null;
                hitsTrend = null;
            }
            catch (Exception exc)
            {
                // Errors are only logged; items added before the failure stay on the chart.
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
        }
        
        /// <summary>
        /// Get the axis label depending on the hits received.
        /// </summary>
        private string GetHitsAxisLabel(double MaxHits)
        {
            string label = string.Empty;
            try
            {
                // 1000 is the same threshold at which GetFormattedHits divides by 1000.
                if (MaxHits >= 1000)
                {
                    label = "Hits ('000)";
                }
                else
                {
                    label = "Hits";
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
            return label;
        }

        /// <summary>
        /// Get the axis label depending on the bandwidth received.
        /// </summary>
        private string GetBandwidthAxisLabel(double MaxBandwidth)
        {
            string label = string.Empty;
            try
            {
                // Bands are in bytes with 1024-based steps: below 1024, including zero, the unit
                // stays bytes, then KB, MB and GB. Example: a maximum of 5,000,000 falls in the MB
                // band.
                if (MaxBandwidth >= 1024 && MaxBandwidth < 1048576)
                {
                    label = "Bandwidth (KB)";
                }
                else if (MaxBandwidth >= 1048576 && MaxBandwidth < 1073741824)
                {
                    label = "Bandwidth (MB)";
                }
                else if (MaxBandwidth >= 1073741824)
                {
                    label = "Bandwidth (GB)";
                }
                else
                {
                    label = "Bandwidth (Bytes)";
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
            return label;
        }

        /// <summary>
        /// Returns the right value which fits into the axis range.
        /// </summary>
        private long GetFormattedHits(long Hits, long MaxHits)
        {
            long value = 0;
            try
            {
                decimal hits = Convert.ToDecimal(Hits);
                if (MaxHits >= 1000)
                {
                    // Convert.ToInt64 rounds the two-decimal result again to a whole number, so
                    // hits in thousands are plotted as integers.
                    value = Convert.ToInt64(Math.Round((hits / 1000),2));
                }
                else
                {
                    value = Hits;
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
            return value;
        }

        /// <summary>
        /// Returns the right value which fits into the axis range.
        /// </summary>
        private double GetFormattedBandwidth(double Bandwidth, double MaxBandwidth)
        {
            double value = 0;
            try
            {
                decimal bandwidth = Convert.ToDecimal(Bandwidth);
                // The unit comes from the series maximum, not from this value, so all points share
                // it. Example: with a maximum of 5,000,000, a value of 2,097,152 becomes 2,097,152
                // / 1024 / 1024 = 2.
                if (MaxBandwidth >= 1024 && MaxBandwidth < 1048576)
                {
                    value = Math.Round((double)(bandwidth / 1024), 2);
                }
                else if (MaxBandwidth >= 1048576 && MaxBandwidth < 1073741824)
                {
                    value = Math.Round((double)(bandwidth / 1024 / 1024), 2);
                }
                else if (MaxBandwidth >= 1073741824)
                {
                    value = Math.Round((double)(bandwidth / 1024 / 1024 / 1024), 2);
                }
                else
                {
                    value = Bandwidth;
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.GUI");
            }
            return value;
        }
    }
}
