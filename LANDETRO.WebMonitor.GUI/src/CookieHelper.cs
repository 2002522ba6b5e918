/*
 * Writes and reads the browser cookies that keep GUI state across visits: the last selected page,
 * whether the dashboard is minimized, and two dashboard refresh intervals. Each setter adds a
 * cookie to the response that expires 365 days after the call. Each getter reads the request
 * cookie, HTML-encodes its value, and falls back to a default with a logged warning when the
 * cookie is absent.
 */
using System;
using System.Web;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    public class CookieHelper
    {
        /// <summary>
        /// Stores only the file name of the running script; for example, SCRIPT_NAME
        /// "/GeneralSettings.aspx" gives "GeneralSettings.aspx".
        /// </summary>
        public static void SetPageCookie(HttpRequest Request, HttpResponse Response)
        {
            HttpCookie pageCookie = new HttpCookie("WebMonSelectedPage");
            pageCookie.Expires = DateTime.Now.AddDays(365);
            pageCookie.Value = System.IO.Path.GetFileName(Request.ServerVariables["SCRIPT_NAME"]);
            Response.Cookies.Add(pageCookie);
        }

        /// <summary>
        /// The two overloads that take a page name do the same thing and differ only in parameter
        /// order.
        /// </summary>
        public static void SetPageCookie(HttpResponse Response, string PageName)
        {
            HttpCookie pageCookie = new HttpCookie("WebMonSelectedPage");
            pageCookie.Expires = DateTime.Now.AddDays(365);
            pageCookie.Value = PageName;
            Response.Cookies.Add(pageCookie);
        }

        public static void SetPageCookie(string PageName, HttpResponse Response)
        {
            HttpCookie pageCookie = new HttpCookie("WebMonSelectedPage");
            pageCookie.Expires = DateTime.Now.AddDays(365);
            pageCookie.Value = PageName;
            Response.Cookies.Add(pageCookie);
        }


        public static void SetDashboardCookie(bool Minimized, HttpResponse Response)
        {
            HttpCookie dashboardCookie = new HttpCookie("WebMonDashboard");
            dashboardCookie.Expires = DateTime.Now.AddDays(365);
            // The encoding is inverted: minimized writes "0" and expanded writes "1".
            dashboardCookie.Value = (Minimized == true) ? "0" : "1";
            Response.Cookies.Add(dashboardCookie);
        }

        /// <summary>
        /// Returns true only when the cookie holds "1", that is, when the dashboard was left
        /// expanded; "0", any other value or a missing cookie gives false.
        /// </summary>
        public static bool GetDashboardCookieValue(HttpServerUtility Server, HttpRequest Request)
        {
            bool cookieValue = false;

            try
            {
                HttpCookie serverCookie = Request.Cookies["WebMonDashboard"];
                // A missing cookie leaves serverCookie null, so reading Value throws and control
                // lands in the catch.
                string cookieString = Server.HtmlEncode(serverCookie.Value);
                if (cookieString == "1")
                {
                    cookieValue = true;
                }
                else
                    if (cookieString == "0")
                        cookieValue = false;
            }
            catch
            {
                DebugHelper.LogWarning("Cookie is not initialised!", Constants.LANDETRO_WEBMONITOR_GUI);
            }
            return cookieValue;
        }


        public static void SetDashboardRefreshCookie(string refreshInt, HttpResponse Response)
        {
            HttpCookie dashboardCookie = new HttpCookie("WebMonDashboardRefresh");
            dashboardCookie.Expires = DateTime.Now.AddDays(365);
            dashboardCookie.Value = refreshInt;
            Response.Cookies.Add(dashboardCookie);
        }

        public static string GetDashboardRefreshCookieValue(HttpServerUtility Server, HttpRequest Request)
        {
            string cookieString = "";

            try
            {
                HttpCookie serverCookie = Request.Cookies["WebMonDashboardRefresh"];
                // Returns the encoded text without parsing it; the caller must convert it, and
                // gets "" when the cookie is missing.
                cookieString = Server.HtmlEncode(serverCookie.Value);
            }
            catch
            {
                DebugHelper.LogWarning("Cookie is not initialised!",Constants.LANDETRO_WEBMONITOR_GUI);
            }
            return cookieString;
        }

        /// <summary>
        /// Works like the dashboard refresh getter but reads its own cookie, the one written by
        /// SetIDashboardRefreshCookie.
        /// </summary>
        public static string GetIDashboardRefreshCookieValue(HttpServerUtility Server, HttpRequest Request)
        {
            string cookieString = "";
            try
            {
                HttpCookie serverCookie = Request.Cookies["WebMonIDashboardRefresh"];
                cookieString = Server.HtmlEncode(serverCookie.Value);
            }
            catch
            {
                DebugHelper.LogWarning("Cookie is not initialised!",Constants.LANDETRO_WEBMONITOR_GUI);
            }
            return cookieString;    
        
        }

        public static void SetIDashboardRefreshCookie(string refreshInt, HttpResponse Response)
        {
            HttpCookie dashboardCookie = new HttpCookie("WebMonIDashboardRefresh");
            dashboardCookie.Expires = DateTime.Now.AddDays(365);
            dashboardCookie.Value = refreshInt;
            Response.Cookies.Add(dashboardCookie);
        }
    }
}
