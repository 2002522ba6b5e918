/*
 * Holds shared constants for the web GUI: list item type tags, default rule identifiers,
 * quarantine filter suffixes, engine numbers, and fixed messages and names. Every member is a
 * compile-time const, so its value is copied into each calling assembly when that assembly is
 * built.
 */
using System.Runtime.Remoting.Channels.Ipc;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.DataHandler;
using System.Web;

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// Constants used throughout the app.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Type tags for list items; the all-users entry uses "0", while the others use lower-case
        /// words.
        /// </summary>
        public const string LIST_ITEM_TYPE_ALL_USERS = "0";
        public const string LIST_ITEM_TYPE_USER = "user";
        public const string LIST_ITEM_TYPE_GROUP = "group";
        public const string LIST_ITEM_TYPE_IP = "ip";
        public const string LIST_ITEM_TYPE_EMAIL = "email";
        public const string LIST_ITEM_TYPE_IPRANGE = "iprange";
        public const string LIST_ITEM_TYPE_SITE = "site";

        /// <summary>
        /// Default rule identifiers in braced GUID form; the *_RULE2 set below holds the same GUIDs
        /// without braces, so code that compares ids must use the form that matches its source.
        /// </summary>
        public const string DEFAULT_DC_RULE = "{0235DA35-DA17-4c48-A441-680FF7DFE5F6}";
        public const string DEFAULT_VS_RULE = "{0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1}";
        public const string DEFAULT_SC_RULE = "{092A42A5-3C93-4cda-AF05-C0445F6466A1}";
        public const string DEFAULT_IM_RULE = "{A661C127-84AB-4b1d-9C6B-F2179BB0DA16}";
        public const string DEFAULT_WB_RULE = "";

        public const string DEFAULT_DC_RULE2 = "0235DA35-DA17-4c48-A441-680FF7DFE5F6";
        public const string DEFAULT_VS_RULE2 = "0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1";
        public const string DEFAULT_SC_RULE2 = "092A42A5-3C93-4cda-AF05-C0445F6466A1";
        public const string DEFAULT_IM_RULE2 = "A661C127-84AB-4b1d-9C6B-F2179BB0DA16";
        public const string DEFAULT_WB_RULE2 = "";
        public const string LOCKERROR = "Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service";

        public const string RULE_ALL_USERS = "All users";

        /// <summary>
        /// Suffixes appended to a quarantine filter id.
        /// </summary>
        public const string QUARANTINE_FILTER_ID_EXTENSION_VS = "_109";
        public const string QUARANTINE_FILTER_ID_EXTENSION_DC = "_110";
        public const string QUARANTINE_FILTER_ID_EXTENSION_WF = "_111";
        /// <summary>
        /// Name passed as the source with each log call in the GUI.
        /// </summary>
        public const string LANDETRO_WEBMONITOR_GUI = "LANDETRO.WebMonitor.GUI";

        /// <summary>
        /// Integer identifiers 1 to 5 for the scanning and filtering engines.
        /// </summary>
        public const int BITDEFENDER = 1;
        public const int KASPERSKY = 2;
        public const int NORMAN = 3;
        public const int WEBFILTERING = 4;
        public const int ANTIPHISHING = 5;

        /// <summary>
        /// Same value as DEFAULT_IM_RULE.
        /// </summary>
        public const string GlobalPolicyID = "{A661C127-84AB-4b1d-9C6B-F2179BB0DA16}";

		public const string PRODUCT_CODE = "WEBMON5";
    }
}
