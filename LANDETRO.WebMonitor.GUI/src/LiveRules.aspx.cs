/*
 * Calls the native ConfigChanged export with the fixed argument "LiveRules" on every load of this
 * page, postbacks included.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using LANDETRO.WebMonitor.Common;
using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class LiveRules :  System.Web.UI.Page
    {
        [DllImport("wmlh.dll", EntryPoint = "ConfigChanged")]
        public static extern int ConfigChanged(string CfgChangedFullPath);

        protected void Page_Load(object sender, EventArgs e)
        {
            ConfigChanged("LiveRules");
        }
    }
}
