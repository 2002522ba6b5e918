using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    /// <summary>
    /// This page serves as the parent page for all the report pages.
    /// It holds the report range shared by the report pages.
    /// </summary>
    public class ReportPage : System.Web.UI.Page
    {
        private ReportRange _reportRange;
        public ReportRange ReportsRange
        {
            get
            {
                if(_reportRange == null)
                {
                    _reportRange = new ReportRange();
                }
                return _reportRange;
            }
        }       
    }
}
