namespace LANDETRO.WebMonitor.GUI
{
    public partial class HitsBandwidthChart
    {
        protected global::Telerik.Web.UI.RadChart ChartHitsBandwidth;
    }
}
