using System;

namespace LANDETRO.Common.AutoUpdate
{
    /// <summary>
    /// Context a vendor updater works on (IVendorUpdater.DoWork); no caller reads a member of it.
    /// </summary>
    [Serializable]
    public struct CONTEXT
    {
    }
}
