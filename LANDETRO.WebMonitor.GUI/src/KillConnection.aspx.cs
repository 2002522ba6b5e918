/*
 * Ends a live connection on request: Page_Load reads the killid and killpass parameters, converts
 * both to unsigned ints and passes them with the caller's address to KillLiveConnection in
 * wmlh.dll. It then logs the returned text and redirects to activeconnections.aspx.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory;
using CheckProxySettings;
using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.GUI
{
    public class KillConnection : System.Web.UI.Page
    {
        protected HtmlForm form1;

        [DllImport("wmlh.dll")]
        [return: MarshalAs(UnmanagedType.BStr)]
        unsafe public static extern string KillLiveConnection(uint killPass, uint killID, string userIP);
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // A missing parameter makes ToString throw, and a non-numeric or negative value
                // makes ToUInt32 throw; both land in the catch, which logs the error and redirects
                // the same way, so the caller returns to the connection list.
                string strKillID = Request.Params["killid"].ToString();
                string strKillPass = Request.Params["killpass"].ToString();

                DebugHelper.LogInfo("killid: " + strKillID, "LANDETRO.WebMonitor.GUI");

                string lhresult = KillLiveConnection(Convert.ToUInt32(strKillPass), Convert.ToUInt32(strKillID), Request.UserHostAddress);
                
                DebugHelper.LogInfo("KillLiveConnection returned: " + lhresult, "LANDETRO.WebMonitor.GUI");
                
                Response.Redirect("activeconnections.aspx");
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                Response.Redirect("activeconnections.aspx");
            }
        }
    }
}
