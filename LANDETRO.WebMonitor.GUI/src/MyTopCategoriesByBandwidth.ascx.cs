/*
 * Draws a pie chart of the top categories by bandwidth, with a five-entry legend beside it. On
 * page load the control takes the dashboard data object from its hosting page and passes that
 * object's bandwidth category list to the chart builder. The builder clears the chart, finds the
 * largest value, and adds one slice per category. It gives the first five slices a legend entry
 * and a two-tone colour. Each slice label comes from a helper that picks KB, MB or GB from the
 * largest value, so all slices share one unit.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Telerik.Charting;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.DataFactory.Base;
using Telerik.Charting.Styles;
using LANDETRO.WebMonitor.Common;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public class TopCategoriesByBandwidth : System.Web.UI.UserControl
    {
        protected RadChart ChartBandwidthPie;
        /// <summary>
        /// These five image and label pairs form the legend: pair n describes the slice at index
        /// n-1. This code only ever sets them visible and never hides them.
        /// </summary>
        protected System.Web.UI.WebControls.Image imgBandwidthSegment1;
        protected System.Web.UI.WebControls.Label lblBandwidthSegment1;
        protected System.Web.UI.WebControls.Image imgBandwidthSegment2;
        protected System.Web.UI.WebControls.Label lblBandwidthSegment2;
        protected System.Web.UI.WebControls.Image imgBandwidthSegment3;
        protected System.Web.UI.WebControls.Label lblBandwidthSegment3;
        protected System.Web.UI.WebControls.Image imgBandwidthSegment4;
        protected System.Web.UI.WebControls.Label lblBandwidthSegment4;
        protected System.Web.UI.WebControls.Image imgBandwidthSegment5;
        protected System.Web.UI.WebControls.Label lblBandwidthSegment5;

        protected void Page_Load(object sender, EventArgs e)
        {
            IDashboard dashboard_obj;

            // The host may be a full dashboard page or a widget loader, and either one supplies
            // the data through its DbObj.
            iDashboard dashboard_page = this.Parent.Page as iDashboard;
            if (dashboard_page != null)
            {
                dashboard_obj = dashboard_page.DbObj;
            }
            else
            {
                // Any host page that is not an iDashboard is treated as a DashboardWidgetLoader.
                DashboardWidgetLoader dashboard_widget_loader = this.Parent.Page as DashboardWidgetLoader;
                dashboard_obj = dashboard_widget_loader.DbObj;
            }

            PopulateBandwidthPieChart(dashboard_obj.TopCategoriesByBandwidth.TopCategoriesList);
        }

        /// <summary>
        /// This method populates the Piechart with data.
        /// </summary>
        private void PopulateBandwidthPieChart(List<PieChartObj> chartData)
        {
            try
            {
                // Clear Chart.
                this.ChartBandwidthPie.Style.Clear();
                this.ChartBandwidthPie.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";
                // Items are removed from every series so the pie is rebuilt from scratch. Only
                // Series[0] is refilled below, so the chart must define at least one series.
                for (int i = 0; i < this.ChartBandwidthPie.Series.Count; i++)
                {
                    this.ChartBandwidthPie.Series[i].Clear();
                }

                // Get PieChart series and adjust properties.
                ChartSeries sSeries = this.ChartBandwidthPie.Series[0];
                sSeries.Type = ChartSeriesType.Pie;
                sSeries.Appearance.DiameterScale = 0.5;

                // Starting at zero means an empty list leaves the maximum at 0, which sends every
                // label down the raw-number branch.
                long MaxBandwidth = 0;
                for (int i = 0; i < chartData.Count; i++)
                {
                    MaxBandwidth = Math.Max(MaxBandwidth, Convert.ToInt64(chartData[i].CountValue));
                }

                // Set Chart data.
                for (int i = 0; i < chartData.Count; i++)
                {
                    // The slice text carries only the scaled amount, and the category name goes to
                    // the legend label.
                    string strTextValue = GetPieSegmentBandwidthLabel(chartData[i].CountValue, MaxBandwidth);
                    // Slices are added in list order after the clear, so Items[i] below is the
                    // slice just added.
                    sSeries.AddItem(Convert.ToDouble(chartData[i].CountValue), strTextValue);
                    // Only indexes 0 to 4 get a legend entry and custom colours. A sixth or later
                    // category is still drawn in the pie with the chart's default fill and has no
                    // legend line.
                    switch (i)
                    {
                        case 0:
                            this.lblBandwidthSegment1.Visible = true;
                            this.imgBandwidthSegment1.Visible = true;
                            this.lblBandwidthSegment1.Text = Convert.ToString(chartData[i].NameValue);
                            // Each slot gets a main and a second colour for a two-tone fill. The
                            // hits chart uses the same pairs per slot, so slice colours line up
                            // across both widgets.
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(138, 215, 227);
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(65, 177, 201);
                            break;
                        case 1:
                            this.lblBandwidthSegment2.Visible = true;
                            this.imgBandwidthSegment2.Visible = true;
                            this.lblBandwidthSegment2.Text = Convert.ToString(chartData[i].NameValue);
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(218, 195, 141);
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(176, 142, 57);
                            break;
                        case 2:
                            this.lblBandwidthSegment3.Visible = true;
                            this.imgBandwidthSegment3.Visible = true;
                            this.lblBandwidthSegment3.Text = Convert.ToString(chartData[i].NameValue);
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(146, 209, 105);
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(98, 178, 42);
                            break;
                        case 3:
                            this.lblBandwidthSegment4.Visible = true;
                            this.imgBandwidthSegment4.Visible = true;
                            this.lblBandwidthSegment4.Text = Convert.ToString(chartData[i].NameValue);
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(200, 122, 215);
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(155, 38, 174);
                            break;
                        case 4:
                            this.lblBandwidthSegment5.Visible = true;
                            this.imgBandwidthSegment5.Visible = true;
                            this.lblBandwidthSegment5.Text = Convert.ToString(chartData[i].NameValue);
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(89, 130, 235);
                            this.ChartBandwidthPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(16, 61, 131);
                            break;
                    }
                }

                // Adjust Chart Font and text options.
                sSeries.Appearance.TextAppearance.TextProperties.Font = new Font("Verdana", 6, FontStyle.Regular);
                // The font and colour are applied to the whole series after the items exist, so
                // they style every slice label.
                sSeries.Appearance.TextAppearance.TextProperties.Color = Color.FromArgb(64, 64, 64);

                // Clean-up
                sSeries = null;


            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so the chart may be left half built while
                // the page still renders.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// This method is used to set the pie segment labels. It shows only two digits after decimal point.
        /// </summary>
        /// <param name="Bandwidth"></param>
        /// <param name="MaxBandwidth"></param>
        /// <returns></returns>
        private string GetPieSegmentBandwidthLabel(long Bandwidth, long MaxBandwidth)
        {
            // The result stays empty if a conversion throws, so a failed label shows as blank
            // slice text.
            string strResult = string.Empty;
            try
            {
                decimal kDividend = Convert.ToDecimal(Bandwidth);

                // The unit follows MaxBandwidth, not this slice's value, with values treated as
                // bytes. For example, with a maximum of 5,000,000 (MB range) a slice of 524,288
                // gives 524288/1024/1024 = 0.5 and reads "0.5MB".
                if (MaxBandwidth >= 1024 && MaxBandwidth < 1048576)
                {
                    // The division is done in decimal, then cast to double and rounded to two
                    // places. For example, a maximum of 2,048 and a slice of 1,536 give "1.5KB".
                    // No space separates the number from the unit.
                    strResult = Convert.ToString(Math.Round((double)(kDividend / (new decimal(1024))), 2)) + "KB";
                }
                else if (MaxBandwidth >= 1048576 && MaxBandwidth < 1073741824)
                {
                    strResult = Convert.ToString(Math.Round((double)(kDividend / (new decimal(1024)) / (new decimal(1024))), 2)) + "MB";
                }
                else if (MaxBandwidth >= 1073741824)
                {
                    // Any maximum of 1,073,741,824 or more lands here, so GB is the largest unit
                    // shown.
                    strResult = Convert.ToString(Math.Round((double)(kDividend / (new decimal(1024)) / (new decimal(1024)) / (new decimal(1024))), 2)) + "GB";
                }
                else
                {
                    // When the maximum is below 1024, and also for an empty or all-zero list, the
                    // raw value is shown with no unit.
                    strResult = Convert.ToString(Bandwidth);
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return strResult;
        }
    }
}
