/*
 * Shows the top blocked categories as a Telerik bar chart in a dashboard widget. Page_Load takes
 * the dashboard data object from the page, or from the parent's DashboardWidgetLoader page, and
 * passes its category list on. PopulateTopBlockedCategories then configures the chart, binds the
 * list and colours each bar.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory.Base;

using Telerik.Charting;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class TopBlockedCategoriesByHits : System.Web.UI.UserControl
    {
        
        #region Page Event Handlers

        /// <summary>
        /// There is no catch here: if neither page type is found, loader is null and the exception
        /// leaves Page_Load.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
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

            PopulateTopBlockedCategories(dbObj.TopBlockedCategoriesByHits.TopCategoriesList);
          
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Only the first series of ChartBlockedCats is bound; any other series are emptied but
        /// left unbound. Each PieChartObj supplies its CountValue as the bar value and its
        /// NameValue as the category axis label.
        /// </summary>
        private void PopulateTopBlockedCategories(List<PieChartObj> chartData)
        {

            try
            {

                ChartBlockedCats.PlotArea.EmptySeriesMessage.TextBlock.Text = "No Data";
                ChartBlockedCats.Style.Clear();
                ChartBlockedCats.PlotArea.YAxis.Appearance.LabelAppearance.Dimensions.Margins.Bottom = new Telerik.Charting.Styles.Unit(-7);
                
                // Removes items left from any earlier binding so they do not mix with the new
                // data.
                for (int i = 0; i < ChartBlockedCats.Series.Count; i++)
                {
                    ChartBlockedCats.Series[i].Clear();
                }

                ChartSeries series = ChartBlockedCats.Series[0];

                series.Type = ChartSeriesType.Bar;

                series.DataYColumn = "CountValue";

                series.Appearance.LabelAppearance.Visible = false;

                ChartBlockedCats.PlotArea.XAxis.DataLabelsColumn = "NameValue";

                ChartBlockedCats.AutoTextWrap = true;

                ChartBlockedCats.PlotArea.YAxis.Appearance.MinorGridLines.Visible = false;
                ChartBlockedCats.PlotArea.YAxis.AxisMode = ChartYAxisMode.Normal;

                ChartBlockedCats.DataSource = chartData;
                
                ChartBlockedCats.DataBind();

               
                // Items exist only after DataBind, so the per-bar gradient colours must be set
                // after binding. Every bar gets the same two colours.
                foreach (ChartSeriesItem chartSeriesItem in ChartBlockedCats.Series[0].Items)
                {

                    chartSeriesItem.Appearance.FillStyle.MainColor = System.Drawing.Color.FromArgb(225,117,85);
                    chartSeriesItem.Appearance.FillStyle.SecondColor = System.Drawing.Color.FromArgb(178,33,0);
                    
                }
                
             
                ChartBlockedCats.PlotArea.Appearance.Dimensions.Margins.Bottom = 43;

                ChartBlockedCats.PlotArea.YAxis.AxisLabel.Visible = true;
                ChartBlockedCats.PlotArea.YAxis.AxisLabel.TextBlock.Visible = true;
                ChartBlockedCats.PlotArea.YAxis.AxisLabel.TextBlock.Appearance.TextProperties.Font = new Font("Verdana", 7, FontStyle.Regular);
                ChartBlockedCats.PlotArea.YAxis.AxisLabel.TextBlock.Appearance.TextProperties.Color = System.Drawing.Color.FromArgb(64, 64, 64);

                series = null;

            }
            catch (Exception ex)
            {
                // Any error is logged, and the chart keeps whatever settings were applied before
                // it.
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }


            
        }

        #endregion
    }
}
