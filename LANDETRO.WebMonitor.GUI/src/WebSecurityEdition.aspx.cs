/*
 * Checks licence state through the native wmlh.dll on each load and redirects to Unlicensed.htm
 * when component 2 reports 0 or component 3 reports 3 or 4.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class WebSecurityEdition : SuperPage
    {
        /// <summary>
        /// P/Invoke binding; if the DLL cannot be loaded the call throws, and Page_Load does not
        /// catch it.
        /// </summary>
        [DllImport("wmlh.dll")]
        public static extern int GetState(int ComponentID);

        protected void Page_Load(object sender, EventArgs e)
        {
            // Determine whether license is applicable for this application
            int wse_state = GetState(3);

            if ((GetState(2) == 0) || (wse_state == 3) || (wse_state == 4))
            {
                // Goto unlicensed page
                Response.Redirect("Unlicensed.htm");
            }
        }
    }
}
