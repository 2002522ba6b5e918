/*
 * Serializable holder for one blocked-request entry shown in a chart or grid, with user, IP
 * address, reason and time kept as plain strings behind pass-through properties.
 */
using System;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class BlockedChartObj
    {
        /// <summary>
        /// All four values are untyped strings, so no format is enforced for IP or Time; whoever
        /// fills and reads the object decides how they are written.
        /// </summary>
        private string user, ip, reason, time;

        public string User
        {
            get
            {
                return user;
            }

            set
            {
                user = value;
            }
        }

        public string IP
        {

            get
            {
                return ip;
            }

            set
            {
                ip = value;
            }

        }

        public string Reason
        {
            get
            {
                return reason;
            }

            set
            {
                reason = value;
            }
        }

        public string Time
        {
            get
            {
                return time;
            }

            set
            {
                time = value;
            }
        }
    }
}
