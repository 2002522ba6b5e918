using System.Xml.Serialization;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Holds all general information regarding Web Filtering features.
    /// </summary>
    public class WebFilteringDatabase
    {
        /// <summary>
        /// Holds the database ID for current version.
        /// </summary>
        public string ID = "";
        /// <summary>
        /// Do we have time left on the trial version.
        /// </summary>
        public bool LicenseExpired = false;
        /// <summary>
        /// Is web filtering database enabled.
        /// </summary>
        public bool Enabled = true;
        /// <summary>
        /// What categories are there.
        /// </summary>
        public string Description = "";
        /// <summary>
        /// How to check for updates.
        /// </summary>
        public int CheckHours = 0;
        /// <summary>
        /// Enable/disable online checking for updates.
        /// </summary>
        public bool CheckForUpdates = false;
        /// <summary>
        /// Enable/Disable status of the WF Data base download.
        /// </summary>
        public bool NotifyUpdateSuccessful = false;
    }
}
