/*
 * Hosts one dashboard widget on a page of its own. The query string supplies the widget file name,
 * its size and the target div, and hidden fields keep these across postbacks. The named user
 * control is loaded only if it is on a fixed list. On the first request the dashboard refresh
 * cookie decides whether a timer posts the page back at a set interval. Each response also queues
 * a setDiv script call with the widget title, size and div, escaped for JavaScript string
 * literals.
 */
using System;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.Common;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class DashboardWidgetLoader : System.Web.UI.Page
    {
        /// <summary>
        /// Calls DashboardHandler.GetDashboard on every read, and the getter keeps no copy of the
        /// result.
        /// </summary>
        public IDashboard DbObj
        {
            get { return DashboardHandler.GetDashboard(); }
        }

        protected void Page_Load(object sender, EventArgs e)
        {
            int intSecondsToRefresh = 30000;

            if (!IsCallback && !IsPostBack)
            {
                //get the refresh values on DASHBOARD
                try
                {
                    // If this returned null, Equals would throw and the outer catch would reset
                    // the cookie.
                    string cookieValue = CookieHelper.GetIDashboardRefreshCookieValue(Server, Request);
                    if (!cookieValue.Equals(""))
                    {
                        string[] s = new string[2];
                        // The value is expected as "flag,seconds". For example, "true,60" enables
                        // the timer with 60 × 1000 = 60000 ms. A value without a comma makes s[1]
                        // throw inside the inner try, so 30 seconds is used.
                        s = cookieValue.Split(',');//s[0]=autorefresh value, s[1]=refresh interval
                        // A flag that Convert.ToBoolean cannot parse, such as "abc", throws to the
                        // outer catch, which blanks the cookie and leaves the timer off.
                        bool refreshOn = Convert.ToBoolean(s[0]);
                        if (refreshOn)
                        {
                            try
                            {
                                intSecondsToRefresh = Convert.ToInt32(s[1]);
                            }
                            catch
                            {
                                //use the defaul values
                                intSecondsToRefresh = 30;
                            }
                            intSecondsToRefresh = intSecondsToRefresh * 1000; //ms
                            this.RefreshTimer.Enabled = true;
                            // Timer.Interval is in milliseconds, which is why the seconds from the
                            // cookie are multiplied by 1000 first.
                            this.RefreshTimer.Interval = intSecondsToRefresh;
                        }
                        else
                        {
                            try
                            {
                                intSecondsToRefresh = Convert.ToInt32(s[1]);
                            }
                            catch
                            {
                                //use the defaul values
                                intSecondsToRefresh = 30;
                            }
                            intSecondsToRefresh = intSecondsToRefresh * 1000; //ms
                            this.RefreshTimer.Enabled = false;
                        }
                    }
                    else
                    {
                        this.RefreshTimer.Enabled = false;
                    }
                }
                catch (Exception)
                {
                    DebugHelper.LogWarning("Refresh Cookie is not initialised!", "LANDETRO.WebMonitor.GUI");
                    CookieHelper.SetIDashboardRefreshCookie("", Response);
                    this.RefreshTimer.Enabled = false;
                }

                // The query string is read only on the first request. Later postbacks take these
                // values from the posted hidden fields instead.
                this.ControlToLoad.Value = Request.QueryString["control"];
                this.ControlHeight.Value = Request.QueryString["controlHeight"];
                this.ControlWidth.Value = Request.QueryString["controlWidth"];
                this.ControlDiv.Value = Request.QueryString["divName"];
            }
            // This runs on postbacks too, because a control added in code is not kept between
            // requests and must be added again each time. The list check stops the query string
            // from naming any other control file.
            if (IsDashboardWidget(this.ControlToLoad.Value))
            {
                this.MaxWindowDiv.Controls.Add(this.LoadControl(this.ControlToLoad.Value));
            }
            // Every argument passes through EncodeJsString, so query-string text cannot close the
            // single-quoted literals in the script.
            this.RadAjaxManager1.ResponseScripts.Add("setDiv('" + EncodeJsString(GetPageTitle()) + "','" + EncodeJsString(this.ControlHeight.Value) + "','" + EncodeJsString(this.ControlWidth.Value) + "','" + EncodeJsString(this.ControlDiv.Value) + "');");

        }

        private static bool IsDashboardWidget(string control)
        {
            if (string.IsNullOrEmpty(control))
            {
                return false;
            }
            // Matches case-insensitively against ten widget file names. Null or empty input has
            // already returned false.
            switch (control.ToLower())
            {
                case "bandwidthusagetrends.ascx":
                case "hitsovertime.ascx":
                case "todaysstats.ascx":
                case "topblockedcategoriesbyhits.ascx":
                case "topcategoriesbyhits.ascx":
                case "topcategoriesbybandwidth.ascx":
                case "latestblockedthreats.ascx":
                case "latestblockedrequests.ascx":
                case "latestblockedcategories.ascx":
                case "hitsbandwidthchart.ascx":
                    return true;
                default:
                    return false;
            }
        }

        private static string EncodeJsString(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == ' ' || c == '.' || c == '_' || c == '-')
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
            }
            return sb.ToString();
        }

        private string GetPageTitle()
        {
            // A null ControlToLoad value is treated as empty, which falls through to the default
            // title.
            switch ((this.ControlToLoad.Value ?? string.Empty).ToLower())
            {
                case "bandwidthusagetrends.ascx":
                    return "Bandwidth Usage Trends";
                case "hitsovertime.ascx":
                    return "Hits Over Time";
                case "todaysstats.ascx":
                    return "Today&#39;s Statistics";
                case "topblockedcategoriesbyhits.ascx":
                    return "Top Blocked Categories";
                case "topcategoriesbyhits.ascx":
                    return "Top Categories(Sites)";
                case "topcategoriesbybandwidth.ascx":
                    return "Top Categories(Bandwidth)";
                case "latestblockedthreats.ascx":
                    return "Last Blocked Threats";
                case "latestblockedrequests.ascx":
                    return "Last Blocked Users";
                case "hitsbandwidthchart.ascx":
                    return "Hits and Bandwidth Chart";
                // latestblockedcategories.ascx also lands here: the widget list accepts it, but no
                // title case names it.
                default:
                    return "LANDETRO WebMonitor";
            }
        }

        /// <summary>
        /// Left empty because the timer's postback itself reruns Page_Load, which adds the widget
        /// again and re-sends the setDiv script.
        /// </summary>
        protected void RefreshTimer_Tick(object sender, EventArgs e)
        {
        }
    }
}
