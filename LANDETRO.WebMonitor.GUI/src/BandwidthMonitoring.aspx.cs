using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class BandwidthMonitoring : SuperPage
    {
    }
}
