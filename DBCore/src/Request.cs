/*
 * Holds the running totals for one group of requests that share user, site, service and payload
 * types, non-referral flag and day. RequestHandler creates one per group key, adds to its counters
 * as matching requests arrive, and writes it out once the group is flushed.
 */
using System;

namespace DBCore
{
    class Request
    {
        public String UserName
        {
            set;
            get;
        }
        public String SiteName
        {
            set;
            get;
        }
        public String CategoryName
        {
            set;
            get;
        }
        public String FromIP
        {
            set;
            get;
        }
        public Int64 Hits
        {
            set;
            get;
        }
        public UInt64 BytesIn
        {
            set;
            get;
        }
        public UInt64 BytesOut
        {
            set;
            get;
        }
        public DateTime TimeFrom
        {
            set;
            get;
        }
        public DateTime TimeTo
        {
            set;
            get;
        }
        public Int32 ServiceTypeIn
        {
            set;
            get;
        }
        public Int32 ServiceTypeOut
        {
            set;
            get;
        }
        public Int32 PayloadTypeIn
        {
            set;
            get;
        }
        public Int32 PayloadTypeOut
        {
            set;
            get;
        }
        public Int32 NonReferral
        {
            set;
            get;
        }
        public DateTime AccessDate
        {
            set;
            get;
        }
        public DateTime LastUpdate
        {
            set;
            get;
        }

        public Request(String userName, String siteName, String categoryName, String fromIP, Int64 hits, UInt64 bytesIn,
                        UInt64 bytesOut, DateTime timeFrom, DateTime timeTo, DateTime date, Int32 serviceIn, Int32 serviceOut, Int32 payIn, Int32 payOut, Int32 nonRef)
        {
            this.UserName = userName;
            this.SiteName = siteName;
            this.CategoryName = categoryName;
            this.FromIP = fromIP;
            // A new group counts the request that created it; RequestHandler adds 1 for each later
            // request merged into the same group.
            this.Hits = 1; 
            this.BytesIn = bytesIn;
            this.BytesOut = bytesOut;
            this.TimeFrom = timeFrom;

            this.ServiceTypeIn=serviceIn;
            this.ServiceTypeOut=serviceOut;
            this.PayloadTypeIn=payIn;
            this.PayloadTypeOut=payOut;
            this.NonReferral=nonRef;

            // Windows shorter than one minute, including ones where timeTo precedes timeFrom, are
            // widened to one minute: from 10:00:00 to 10:00:20 gives TimeTo 10:01:00.
            if ((timeTo - timeFrom).TotalMinutes < 1)
            {
                this.TimeTo = TimeFrom.AddMinutes(1);
                
            }
            else
            {
                this.TimeTo = timeTo;
            }

            this.AccessDate = date;
            // RequestHandler's timer compares this stamp with the clock to find groups idle for
            // more than two minutes.
            this.LastUpdate = DateTime.Now;
        }
    }
}
