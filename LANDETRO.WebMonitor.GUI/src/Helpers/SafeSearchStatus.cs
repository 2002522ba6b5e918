/*
 * Two-state setting whose members take implicit values Enabled 0, Disabled 1.
 */
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public enum SafeSearchStatus
    {
        Enabled,
        Disabled
    }
}
