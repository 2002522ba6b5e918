using System.Web;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// A data structure for holding all the details to manage the AV engines.
    /// </summary>
    public class AntiVirusEngine
    {
        public string ID = "";
        public bool Enabled = true;
        public string Description = "";
        public string AVPage = "";
        public string Icon = "";
        public bool LicenseExpired;
        public int CheckHours;
        public bool CheckForUpdates;
        public bool NotifyUpdateSuccessful;
    }
}
