/*
 * Abstract base for the blocked-report row types, holding the identifiers, counts, reason and
 * description of a blocked request, with its moment split into a date part and a time part that
 * DateTimeBlocked joins back together.
 */
using System;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public abstract class BlockedObj
    {   
        private DateTime dateTimeBlocked;
        
        public long BlockedID { get; set; }
        public string FromIp { get; set; }   
        public string Action { get; set; }
        public string Description { get; set; }
        public string DescriptionShort { get; set; }
        public string MimeType { get; set; }
        public int RealType { get; set; }
        public string BlockReason { get; set; }
        public long NumberOfSites { get; set; }
        public long NumberOfBreaches { get; set; }
        public DateTime TimeBlocked { get; set; }
        public DateTime DateBlocked { get; set; }
        public DateTime DateTimeBlocked 
        {
            get
            {
                // Year, month and day come from DateBlocked, hour, minute and second from
                // TimeBlocked, so a time of 14:05:09.750 gives 14:05:09 on DateBlocked's day;
                // milliseconds are dropped and the Kind is Unspecified. Each read rebuilds the
                // value and overwrites the field.
                dateTimeBlocked = new DateTime(DateBlocked.Year, DateBlocked.Month, DateBlocked.Day, TimeBlocked.Hour, TimeBlocked.Minute, TimeBlocked.Second);
                return dateTimeBlocked;
            }
        }
    }
}
