using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.GUI.Helpers;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class Help : SuperPage 
    {
    }
}
