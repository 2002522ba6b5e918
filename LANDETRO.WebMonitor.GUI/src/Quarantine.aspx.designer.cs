namespace LANDETRO.WebMonitor.GUI
{

	public partial class Quarantine
	{
		protected global::System.Web.UI.HtmlControls.HtmlForm form1;
		protected global::System.Web.UI.WebControls.Label lblTitle;
		protected global::System.Web.UI.WebControls.Label Label2;
		protected global::System.Web.UI.WebControls.Label Label3;
		protected global::System.Web.UI.WebControls.TextBox txtSearch;
		protected global::System.Web.UI.WebControls.Button btnSearch;
		protected global::System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected global::System.Web.UI.WebControls.Label Label13;
		protected global::System.Web.UI.WebControls.Label Label14;
		protected global::System.Web.UI.WebControls.LinkButton lblToday;
		protected global::System.Web.UI.WebControls.Label lblTodayCount;
		protected global::System.Web.UI.WebControls.LinkButton lblYesterday;
		protected global::System.Web.UI.WebControls.Label lblYesterdayCount;
		protected global::System.Web.UI.WebControls.LinkButton lblThisWeek;
		protected global::System.Web.UI.WebControls.Label lblThisWeekCount;
		protected global::System.Web.UI.WebControls.LinkButton lblAllItems;
		protected global::System.Web.UI.WebControls.Label lblAllItemsCount;
	}
}
