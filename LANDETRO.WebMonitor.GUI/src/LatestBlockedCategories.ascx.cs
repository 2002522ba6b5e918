/*
 * Dashboard widget that lists the latest blocked categories. Page_Load takes the dashboard data
 * object from the hosting page and reads its LatestBlockedCategories list. It hashes user names
 * and source IPs when anonymization is on, then binds the list to the grid.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Telerik.Web.UI;
using System.Collections.Generic;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.GUI.Helpers;

namespace LANDETRO.WebMonitor.GUI
{
    public class LatestBlockedCategories : System.Web.UI.UserControl
    {
        protected RadGrid gridLatestBlockedRequests;

        protected void Page_Load(object sender, EventArgs e)
        {
            IDashboard dashboardDBObject;
            // The host is either an iDashboard page or a DashboardWidgetLoader; both expose DbObj,
            // the object that supplies the blocked-entry lists.
            iDashboard idb = Page as iDashboard;
            if (idb != null)
            {
                dashboardDBObject = idb.DbObj;
            }
            else
            {
                DashboardWidgetLoader dwl = Page as DashboardWidgetLoader;
                dashboardDBObject = dwl.DbObj;
            }

            List<BlockedUser> bul = dashboardDBObject.LatestBlockedCategories.LastBlockedList;

            if (AnonymizationHelper.AnonymizationEnabled(Context))
            {
                // Entries are rewritten in place, with each user name and address replaced by its
                // hash before binding.
                foreach (BlockedUser bu in bul)
                {
                    bu.UserName = AnonymizationHelper.HashUser(bu.UserName);
                    bu.FromIp = AnonymizationHelper.HashIP(bu.FromIp);
                }
            }

            PopulateGrid(bul);
            
        }
        private void PopulateGrid(List<BlockedUser> gridData)
        {
            try
            {
                // Binding errors are swallowed, so a failure here does not propagate to the
                // dashboard page.
                gridLatestBlockedRequests.DataSource = gridData;
                gridLatestBlockedRequests.DataBind();
            }
            catch
            { }
        }
    }
}
