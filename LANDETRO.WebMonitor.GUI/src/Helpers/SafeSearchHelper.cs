/*
 * Reads and writes the Enforce_Safe_Search option in the configuration database found from the
 * request, storing the SafeSearchStatus name as text.
 */
using System;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Web;
using LANDETRO.WebMonitor.DataHandler;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public class SafeSearchHelper
    {
        public static void SetStatus(HttpRequest request, SafeSearchStatus status)
        {
            ConfigSettings DBConfig = new ConfigSettings(DBHelper.GetConfigurationDBPath(request), "Config");
            DBConfig.OptionName = "Enforce_Safe_Search";
            DBConfig.GetOptionValue(SafeSearchStatus.Disabled.ToString());
            DBConfig.UpdateOptionValue(status.ToString());
        }

        public static SafeSearchStatus GetStatus(HttpRequest request)
        {
            ConfigSettings DBConfig = new ConfigSettings(DBHelper.GetConfigurationDBPath(request), "Config");
            DBConfig.OptionName = "Enforce_Safe_Search";

            string Search = DBConfig.GetOptionValue(SafeSearchStatus.Disabled.ToString());
            // Only the exact text "Enabled" (case-sensitive) gives Enabled; a missing option or
            // any other text reads as Disabled.
            if (Search.Equals(SafeSearchStatus.Enabled.ToString()))
            {
                return SafeSearchStatus.Enabled;
            }
            return SafeSearchStatus.Disabled;
        }
    }
}
