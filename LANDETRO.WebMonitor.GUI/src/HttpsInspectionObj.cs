/*
 * Holds HTTPS inspection settings as plain properties, with no logic of its own. A new instance
 * has the notification page enabled, the revocation, non-validated and expired options off,
 * DaysAfterExpiration at 5, and Certificate null until a caller sets it. Nothing here checks
 * DaysAfterExpiration against a range.
 */
using LANDETRO.WebMonitor.Common;
using System.Security.Cryptography;

namespace LANDETRO.WebMonitor.GUI
{
    public class HttpsInspectionObj
    {
        bool notificationPageEnabled = true;
        bool revocationCheck;
        bool nonValidated;
        bool expired;
        int daysAfterExpiration = 5;

        public bool NotificationPageEnabled
        {
            get { return notificationPageEnabled; }
            set 
            { 
                notificationPageEnabled = value;
            }
        }

        public bool RevocationCheck
        {
            get { return revocationCheck; }
            set { revocationCheck = value; }
        }

        public bool NonValidated
        {
            get { return nonValidated; }
            set { nonValidated = value; }
        }

        public bool Expired
        {
            get { return expired; }
            set { expired = value; }
        }

        public int DaysAfterExpiration
        {
            get { return daysAfterExpiration; }
            set { daysAfterExpiration = value; }
        }

        public byte[] Certificate { get; set; }
    }
}
