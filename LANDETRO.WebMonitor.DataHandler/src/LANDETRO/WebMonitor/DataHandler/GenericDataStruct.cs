/*
 * Request and reply records exchanged with the web-based users pipe server: WebBrowsingSearch
 * fills a WBUsersRequest to find a user or reset their count under a rule, and each reply comes
 * back as a WBUsersResponse. Strings are marshalled as fixed 256-character inline buffers, so both
 * structs keep a fixed native size.
 */
using System;
using System.Runtime.InteropServices;

namespace LANDETRO.WebMonitor.DataHandler
{
    public struct WBUsersRequest
    {
        public uint dwVersion;
        public REQUEST_TYPE eRequestType;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szRule;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szUser;
        public long    imNewCount;

        public enum REQUEST_TYPE
        {
            REQUEST_SET  = 0,
            REQUEST_FIND  = 1,
        }
    }

    public struct WBUsersResponse
    {
        public UInt32 dwVersion;
 
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szStatus;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szRule;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string szUser;

        public RULE_TYPE   eRuleType;
        public long     imThreshold, imCurrentCount;

        public enum RULE_TYPE
        {
            RULE_BW     = 0,
            RULE_TIME   = 1,
            /// <summary>
            /// RULE_SIZE shares value 0 with RULE_BW, so the two cannot be told apart.
            /// </summary>
            RULE_SIZE   = RULE_BW,
        }
    }
}
