/*
 * Draws a pie chart of the top categories by hit count, with a five-entry legend beside it. On
 * page load the control takes the dashboard data object from its hosting page and passes that
 * object's hits category list to the chart builder. The builder clears the chart, finds the
 * largest count, and adds one slice per category. It gives the first five slices a legend entry
 * and a two-tone colour. Each slice label comes from a helper that switches every label to
 * thousands once the largest count reaches 1000.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using Telerik.Charting;
using Telerik.Charting.Styles;
using Telerik.Web.UI;

using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.Common;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public class TopCategoriesByHits : System.Web.UI.UserControl
    {
        protected RadChart ChartHitsPie;
        /// <summary>
        /// These five image and label pairs form the legend: pair n describes the slice at index
        /// n-1. This code sets them visible but never hides them.
        /// </summary>
        protected System.Web.UI.WebControls.Image imgHitsSegment1;
        protected System.Web.UI.WebControls.Label lblHitsSegment1;
        protected System.Web.UI.WebControls.Image imgHitsSegment2;
        protected System.Web.UI.WebControls.Label lblHitsSegment2;
        protected System.Web.UI.WebControls.Image imgHitsSegment3;
        protected System.Web.UI.WebControls.Label lblHitsSegment3;
        protected System.Web.UI.WebControls.Image imgHitsSegment4;
        protected System.Web.UI.WebControls.Label lblHitsSegment4;
        protected System.Web.UI.WebControls.Image imgHitsSegment5;
        protected System.Web.UI.WebControls.Label lblHitsSegment5;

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

            PopulateHitsPieChart(dashboard_obj.TopCategoriesByHits.TopCategoriesList);
        }

        /// <summary>
        /// This method populates the Piechart with data.
        /// </summary>
        private void PopulateHitsPieChart(List<PieChartObj> chartData)
        {
            try
            {
                // Clear Chart.
                this.ChartHitsPie.Style.Clear();
                this.ChartHitsPie.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";
                // Items are cleared from every series, but only Series[0] is refilled, so the
                // chart must define at least one series.
                for (int i = 0; i < this.ChartHitsPie.Series.Count; i++)
                {
                    this.ChartHitsPie.Series[i].Clear();
                }

                // Get PieChart series and adjust properties.
                ChartSeries sSeries = this.ChartHitsPie.Series[0];
                sSeries.Type = ChartSeriesType.Pie;
                sSeries.Appearance.DiameterScale = 0.5;

                // The largest count sets the scale for all labels. An empty list leaves 0, and
                // each label then shows the raw count.
                long MaxHits = 0;
                for (int i = 0; i < chartData.Count; i++)
                {
                    MaxHits = Math.Max(MaxHits, Convert.ToInt64(chartData[i].CountValue));
                }

                // Set Chart data.
                for (int i = 0; i < chartData.Count; i++)
                {
                    string strTextValue = GetPieSegmentHitsLabel(chartData[i].CountValue, MaxHits);
                    // Slices are appended in list order, so Items[i] below is the slice just
                    // added.
                    sSeries.AddItem(Convert.ToDouble(chartData[i].CountValue), strTextValue);
                    // Only the first five categories get a legend line and custom colours. Any
                    // further ones are drawn with the chart's default fill.
                    switch (i)
                    {
                        case 0:
                            this.lblHitsSegment1.Visible = true;
                            this.imgHitsSegment1.Visible = true;
                            this.lblHitsSegment1.Text = Convert.ToString(chartData[i].NameValue);
                            // Each slot's colour pair matches the bandwidth chart, so slot n looks
                            // the same in both widgets.
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(138, 215, 227);
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(65, 177, 201);
                            break;
                        case 1:
                            this.lblHitsSegment2.Visible = true;
                            this.imgHitsSegment2.Visible = true;
                            this.lblHitsSegment2.Text = Convert.ToString(chartData[i].NameValue);
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(218, 195, 141);
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(176, 142, 57);
                            break;
                        case 2:
                            this.lblHitsSegment3.Visible = true;
                            this.imgHitsSegment3.Visible = true;
                            this.lblHitsSegment3.Text = Convert.ToString(chartData[i].NameValue);
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(146, 209, 105);
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(98, 178, 42);
                            break;
                        case 3:
                            this.lblHitsSegment4.Visible = true;
                            this.imgHitsSegment4.Visible = true;
                            this.lblHitsSegment4.Text = Convert.ToString(chartData[i].NameValue);
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(200, 122, 215);
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(155, 38, 174);
                            break;
                        case 4:
                            this.lblHitsSegment5.Visible = true;
                            this.imgHitsSegment5.Visible = true;
                            this.lblHitsSegment5.Text = Convert.ToString(chartData[i].NameValue);
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.MainColor = Color.FromArgb(89, 130, 235);
                            this.ChartHitsPie.Series[0].Items[i].Appearance.FillStyle.SecondColor = Color.FromArgb(16, 61, 131);
                            break;
                    }
                }

                // Adjust Chart Font and text options.
                sSeries.Appearance.TextAppearance.TextProperties.Font = new Font("Verdana", 6, FontStyle.Regular);
                sSeries.Appearance.TextAppearance.TextProperties.Color = Color.FromArgb(64, 64, 64);

                // Clean-up
                sSeries = null;


            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a partial chart can still be rendered.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
        /// <summary>
        /// This method is used to set the pie segment labels. It shows only two digits after decimal point.
        /// </summary>
        /// <param name="Hits"></param>
        /// <param name="MaxHits"></param>
        /// <returns></returns>
        private string GetPieSegmentHitsLabel(long Hits, long MaxHits)
        {
            // The result stays empty if a conversion throws, so a failed label is blank.
            string strResult = string.Empty;
            try
            {
                decimal kDividend = Convert.ToDecimal(Hits);

                // The threshold is tested on MaxHits, not on this slice, so every slice uses the
                // same unit. With a maximum of 2,500, a slice of 400 reads "0.4K" rather than
                // "400".
                if (MaxHits >= 1000)
                {
                    // The division is done in decimal and rounded to two places, with base 1000
                    // rather than 1024. For example, 1,234 becomes 1.234, which rounds to "1.23K".
                    strResult = Convert.ToString(Math.Round((double)(kDividend / (new decimal(1000))), 2)) + "K";
                }
                else
                {
                    // When the maximum is below 1000, each slice shows its plain count with no
                    // suffix.
                    strResult = Convert.ToString(Hits);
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
