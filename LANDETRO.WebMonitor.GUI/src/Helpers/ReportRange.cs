/*
 * Keeps the report period in the ASP.NET session, so the selection persists across a user's
 * requests and every instance sees the same values. Each getter stores its default on first read
 * (Today as the range type, the current time for both dates), so later reads return the stored
 * value. It works only inside a request that has session state.
 */
using System;
using System.Web;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public class ReportRange
    {
        public ReportRangeType RangeType
        {
            get
            {
                if (HttpContext.Current.Session["RangeType"] == null)
                    HttpContext.Current.Session["RangeType"] = ReportRangeType.Today;

                return (ReportRangeType)HttpContext.Current.Session["RangeType"];
            }
            set { HttpContext.Current.Session["RangeType"] = value; }
        }

        public DateTime StartDate
        {
            get
            {
                // StartDate and EndDate each take DateTime.Now at their own first read, so the two
                // defaults can differ slightly.
                if (HttpContext.Current.Session["StartDate"] == null)
                    HttpContext.Current.Session["StartDate"] = DateTime.Now;

                return Convert.ToDateTime(HttpContext.Current.Session["StartDate"]);
            }
            set { HttpContext.Current.Session["StartDate"] = value; }
        }

        public DateTime EndDate
        {
            get
            {
                if (HttpContext.Current.Session["EndDate"] == null)
                    HttpContext.Current.Session["EndDate"] = DateTime.Now;

                return Convert.ToDateTime(HttpContext.Current.Session["EndDate"]);
            }
            set { HttpContext.Current.Session["EndDate"] = value; }
        }
    }
}
