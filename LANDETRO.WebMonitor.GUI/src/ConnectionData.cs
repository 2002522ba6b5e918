/*
 * Holds one connection row in public mutable fields filled by one of two constructors.
 */
namespace LANDETRO.WebMonitor.GUI
{
    /// <summary>
    /// This class is a wrapper for keeping the user and connection info for each authenticated
    /// user that is currently accessing the web. Used for the "Current Users" report page.
    /// </summary>
    public class ConnectionData
    {
        public string User;
        public string IP;
        public ulong BytesReceived;
        public ulong BytesSent;
        public string Status;
        public string URL;
        /// <summary>
        /// Sort key compared numerically by ConnectionComparer; the other fields play no part in
        /// ordering.
        /// </summary>
        public uint Order;
        public string EndTime;
        public string KillID;
        /// <summary>
        /// Set only by the eleven-argument constructor.
        /// </summary>
        public string KillPass;
        public string Category;

        public ConnectionData(string p_sUser, string p_sCategory, string p_sIP, string p_sEndTime, ulong p_iBytesReceived, ulong p_iBytesSent, string p_sStatus, string p_sURL, uint p_iOrder, string p_sKillID, string p_sKillPass)
        {
            User = p_sUser;
            Category = p_sCategory;
            IP = p_sIP;
            EndTime = p_sEndTime;
            BytesReceived = p_iBytesReceived;
            BytesSent = p_iBytesSent;
            Status = p_sStatus;
            URL = p_sURL;
            Order = p_iOrder;
            KillID = p_sKillID;
            KillPass = p_sKillPass;
        }

        /// <summary>
        /// Leaves KillID and KillPass null, so code reading them must handle null as well as empty
        /// strings.
        /// </summary>
        public ConnectionData(string p_sUser, string p_sCategory, string p_sIP, string p_sEndTime, ulong p_iBytesReceived, ulong p_iBytesSent, string p_sStatus, string p_sURL, uint p_iOrder)
        {
            User = p_sUser;
            Category = p_sCategory;
            IP = p_sIP;
            EndTime = p_sEndTime;
            BytesReceived = p_iBytesReceived;
            BytesSent = p_iBytesSent;
            Status = p_sStatus;
            URL = p_sURL;
            Order = p_iOrder;
        }


    }
}
