namespace LANDETRO.WebMonitor.GUI
{
    public partial class BandwidthUsageTrends
    {
        protected global::Telerik.Web.UI.RadChart ChartTotalBandwidth;
    }
}
