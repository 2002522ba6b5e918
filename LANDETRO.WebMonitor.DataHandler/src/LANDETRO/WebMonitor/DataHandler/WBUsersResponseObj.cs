/*
 * Wraps a WBUsersResponse and exposes its user, its rule and two counters as display text. The
 * counters are formatted as a byte size for size rules and as hours for time rules.
 */
using System;
using System.Data.SQLite;

using LANDETRO.WebMonitor.DataFactory;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class WBUsersResponseObj
    {
        WBUsersResponse wbResponse;
        public WBUsersResponseObj(ref WBUsersResponse response)
        {
            wbResponse = response;
        }
        
        public string CurrentCount
        {
            get
            {
                // Any rule type other than size or time yields an empty string.
                if (wbResponse.eRuleType == WBUsersResponse.RULE_TYPE.RULE_SIZE)
                {
                    return LANDETRO.WebMonitor.Common.Formatters.GetFormattedBytes(wbResponse.imCurrentCount);
                }
                else if (wbResponse.eRuleType == WBUsersResponse.RULE_TYPE.RULE_TIME)
                {
                    // Convert.ToInt32 throws OverflowException for a value outside the int range;
                    // the same applies to ImThreshold.
                    return LANDETRO.WebMonitor.Common.Formatters.GetFormattedHours(Convert.ToInt32(wbResponse.imCurrentCount));
                }
                return "";
            }
        }

        public string ImThreshold
        {
            get
            {
                if (wbResponse.eRuleType == WBUsersResponse.RULE_TYPE.RULE_SIZE)
                {
                    return LANDETRO.WebMonitor.Common.Formatters.GetFormattedBytes(wbResponse.imThreshold);
                }
                else if (wbResponse.eRuleType == WBUsersResponse.RULE_TYPE.RULE_TIME)
                {
                    return LANDETRO.WebMonitor.Common.Formatters.GetFormattedHours(Convert.ToInt32(wbResponse.imThreshold));
                }
                return "";
            }
        }

        public string SzUser { get { return wbResponse.szUser;} }

        public string SzRule { get{ return wbResponse.szRule;} }
    }
}
