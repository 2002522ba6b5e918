/*
 * Four report date ranges with fixed values 0 to 3, Custom last.
 */
using Telerik.Web.UI;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public enum ReportRangeType
    {
        Today = 0,
        Last7Days = 1,
        Last30Days = 2,
        Custom = 3
    }
}
