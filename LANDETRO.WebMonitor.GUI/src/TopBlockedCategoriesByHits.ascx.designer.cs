namespace LANDETRO.WebMonitor.GUI
{
    public partial class TopBlockedCategoriesByHits
    {
        protected global::Telerik.Web.UI.RadChart ChartBlockedCats;
    }
}
