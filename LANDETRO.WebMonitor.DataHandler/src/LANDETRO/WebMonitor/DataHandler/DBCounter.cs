using System;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Process-wide state of the day-file snapshots shared by the pages and DashboardHelper:
    /// how many readers use the current snapshot, when it was last locked for reading, and
    /// whether a copy of the day file is in progress (1) or not (0).
    /// </summary>
    public static class DBCounter
    {
        public static int CopyCount = 0;
        public static int DbHandleCount = 0;
        public static DateTime SnapshotLockTime = DateTime.MinValue;
    }
}
