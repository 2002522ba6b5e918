/*
 * Holds the component name this assembly passes to its debug log calls.
 */
namespace LANDETRO.WebMonitor.DataHandler
{
    public class Constants
    {
        public const string LANDETRO_WEBMONITOR_DATAHANDLER = "LANDETRO.WebMonitor.DataHandler";
    }
}
