/*
 * On first load this fills four count labels (today, yesterday, this week, all items) with
 * quarantine totals, sets their link texts and puts the cursor in the search box. Each total is
 * built by asking the DataHandler Quarantine object for three keyed counts and adding them
 * together. The quarantine database path is worked out again from the current request for every
 * one of the twelve calls. Exceptions are written to the error log and never shown on the page.
 */
using System;
using System.Data.OleDb;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;

namespace LANDETRO.WebMonitor.GUI
{
	public partial class Quarantine : SuperPage
	{

		protected void Page_Load(object sender, EventArgs e)
		{
			try
			{
				// Postbacks skip this block, so a button click does not run the twelve count
				// queries again.
				if (!IsPostBack)
				{
					PopulateLabels();
					txtSearch.Focus();
				}
			}
			catch (Exception ex)
			{
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
			}

		}

		protected void btnSearch_Click(object sender, EventArgs e)
		{
		}	

		private void PopulateLabels()
		{
            try 
            {
                // One DataHandler instance serves all twelve count queries.
                LANDETRO.WebMonitor.DataHandler.Quarantine objQuarantine = new LANDETRO.WebMonitor.DataHandler.Quarantine();

                //Today
                int totalCounttoday_110 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "today_110");
                int totalCounttoday_109 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "today_109");
                int totalCounttoday_111 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "today_111");
                // A period's total is the sum of three keys that share a prefix and differ only in
                // suffix; for example, counts of 2, 0 and 5 show as 7.
                int totalCounttoday = totalCounttoday_110 + totalCounttoday_109 + totalCounttoday_111;
                lblTodayCount.Text = totalCounttoday.ToString();
                // The link text is set here, next to its count, rather than in the markup.
                lblToday.Text = "Today";

                //Yesterday
                int totalCountyesterday_110 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "yesterday_110");
                int totalCountyesterday_109 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "yesterday_109");
                int totalCountyesterday_111 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "yesterday_111");
                int totalCountyesterday = totalCountyesterday_110 + totalCountyesterday_109 + totalCountyesterday_111;
                lblYesterdayCount.Text = totalCountyesterday.ToString();
                lblYesterday.Text = "Yesterday";

                //This Week
                int totalCountthisweek_110 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "thisweek_110");
                int totalCountthisweek_109 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "thisweek_109");
                int totalCountthisweek_111 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "thisweek_111");
                int totalCountthisweek = totalCountthisweek_110 + totalCountthisweek_109 + totalCountthisweek_111;
                lblThisWeekCount.Text = totalCountthisweek.ToString();
                lblThisWeek.Text = "This Week";

                //All Items
                int totalCountallitems_110 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "allitems_110");
                int totalCountallitems_109 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "allitems_109");
                int totalCountallitems_111 = objQuarantine.getQuarTotals(DBHelper.GetQuarDBPath(Request), "allitems_111");
                int totalCountallitems = totalCountallitems_110 + totalCountallitems_109 + totalCountallitems_111;
                lblAllItemsCount.Text = totalCountallitems.ToString();
                lblAllItems.Text = "All Items";
            }
            catch (Exception ex)
            {
                // One failing query skips every label after it, while labels already set keep
                // their values.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
		}
	}
}
