/*
 * Abstract base for the traffic report rows, holding date and time range as strings, hits, raw
 * bytes in and out, and minutes; Download, Upload and SurfTime are read-only texts recomputed
 * through Common on every read.
 */
using System;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public abstract class ReportingObj
    {        
        public string Date { get; set; }
        public string TimeTo { get; set; }
        public string TimeFrom { get; set; }
        public long Hits { get; set; }
        public UInt64 BytesIn { get; set; }
        public UInt64 BytesOut { get; set; }
        public string Download { get { return Common.GetFormattedBytes(BytesIn); } }
        public string Upload { get { return Common.GetFormattedBytes(BytesOut); } }
        public int Minutes { get; set; }
        public string SurfTime { get { return Common.GetFormattedHours(Minutes); } }
    }
}
