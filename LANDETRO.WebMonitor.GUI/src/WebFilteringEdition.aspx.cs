/*
 * Shows a web filtering edition page whose only code is a license check on load.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.GUI
{
    public class WebFilterEdition : SuperPage
	{
        [DllImport("wmlh.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern int GetState(Int32 ComponentID);

        protected System.Web.UI.HtmlControls.HtmlForm form1;
        protected System.Web.UI.WebControls.Label lblTitle;
        protected System.Web.UI.WebControls.Label Label1;
        protected System.Web.UI.WebControls.Label Label2;
        protected System.Web.UI.WebControls.Label Label3;

        /// <summary>
        /// The check runs on every request, postbacks included. A license state of 0, or a stage of
        /// 3 or 4, redirects to Unlicensed.htm.
        /// </summary>
        protected void Page_Load(object sender, System.EventArgs e)
        {
            int nStage = GetState(3);
            int nLicenseState = GetState(1);

            if (nLicenseState == 0 || nStage == 3 || nStage == 4)
            {
                Response.Redirect("Unlicensed.htm");
            }
        }
	}
}
