namespace LANDETRO.WebMonitor.GUI
{
    public partial class TodaysStats
    {
        protected global::System.Web.UI.WebControls.Label Label3;
        protected global::System.Web.UI.WebControls.Label Label7;
        protected global::System.Web.UI.WebControls.Label lblProcessedRequests;
        protected global::System.Web.UI.WebControls.Label Label9;
        protected global::System.Web.UI.WebControls.Label lblTotalBandwidthConsumed;
        protected global::System.Web.UI.WebControls.Label Label11;
        protected global::System.Web.UI.WebControls.HyperLink lblCurrentActiveConnections;
        protected global::System.Web.UI.WebControls.Label Label13;
        protected global::System.Web.UI.WebControls.HyperLink lblQuarantinedItems;
        protected global::System.Web.UI.WebControls.Label Label17;
        protected global::System.Web.UI.WebControls.Label lblAVScannedDownloads;
        protected global::System.Web.UI.WebControls.Label Label25;
        protected global::System.Web.UI.WebControls.Label Label27;
        protected global::System.Web.UI.WebControls.Label Label10;
        protected global::System.Web.UI.WebControls.HyperLink lblAVAntiPhishingQuar;
        protected global::System.Web.UI.WebControls.HyperLink lblAVAntiPhishingBlocked;
        protected global::System.Web.UI.WebControls.Label Label8;
        protected global::System.Web.UI.WebControls.HyperLink lblDownloadControlQuar;
        protected global::System.Web.UI.WebControls.HyperLink lblDownloadControlBlocked;
        protected global::System.Web.UI.WebControls.Label Label26;
        protected global::System.Web.UI.WebControls.HyperLink lblWebFilteringQuar;
        protected global::System.Web.UI.WebControls.HyperLink lblWebFilteringBlocked;
    }
}
