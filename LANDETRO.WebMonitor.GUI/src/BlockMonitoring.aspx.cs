/*
 * Code-behind for the block monitoring page; Page_Load is empty, so no server-side logic runs on
 * load.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class BlockMonitoring : System.Web.UI.Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
