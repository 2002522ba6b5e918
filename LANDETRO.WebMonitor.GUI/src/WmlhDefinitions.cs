// Ids and states that pages pass to or compare with the engine helper wmlh.dll under names.
// Each value is the number the other pages pass for the same check (shared/reference/wmlh-calls.txt):
// GetState(2) is the content-security component (0 = unavailable), GetState(3) the licence stage
// (3 = subscription expired, 4 = trial expired); AV numbers 1..3 are BitDefender, Kaspersky and
// Norman, GetVirusStatus(n + 4) their activation text.
namespace LANDETRO.WebMonitor.Definitions
{
    public enum ComponetIDs { LANDETRO_WEBMONITOR = 2, VIRUS_SCAN_COMPONENT = 3 }

    public class Components
    {
        public enum ComponetStates { NOT_SET = 3, NOT_FOUND = 4 }
    }
}

namespace LANDETRO.WebMonitor
{
    public enum ComponentID { webmonitor_gui = 2, webmonitor_service = 3 }
    public enum enumComponents { MainSettings = 2, Main = 3 }
    public enum enumFeatureState { Unavailable = 0 }
    public enum enumStates { Failed = 3, Unlicensed = 4 }
    public enum enumAVTypes { BitDefender = 1, Kaspersky = 2, Norman = 3 }
    public enum enumVirusStatusTypes { VersionString = 1, ActivationState = 5 }
    public enum enumVirusUpdateStatusTypes { LastUpdate = 1 }
    public enum enumActions { UpdateVirus = 1 }
}

namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>Rule order from which a policy is the default (IM / Social) policy.</summary>
    public enum xmlRuleOrders { ruleorder_defaultpolicy = 10000 }

    /// <summary>Up to this many policy members are listed one by one in a rules grid.</summary>
    public enum DisplayValues { maxitemsingrid = 5 }

    /// <summary>History page ids in the session: UsersHistory's ?ID= (2 bandwidth, 3 hits) and
    /// the pages that open UserDetails / URLDetails3.</summary>
    public enum PageID { TRAFFIC = 2, HITS = 3, DOWNLOAD = 4, UserDetails = 5 }
}
