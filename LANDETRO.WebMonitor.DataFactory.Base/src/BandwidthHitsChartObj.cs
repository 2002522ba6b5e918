/*
 * Serializable data holder for one point of a bandwidth-and-hits chart, keeping the date as a
 * string, hits as a whole number and bandwidth as a floating-point value.
 */
using System;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class BandwidthHitsChartObj
    {
        private string date;
        private long hits;
        private double bandwidth;

        public double BandWidth
        {
            get { return bandwidth; }
            set { bandwidth = value; }
        }

        public long Hits
        {
            get { return hits; }
            set { hits = value; }
        }

        public string Date
        {
            get { return date; }
            set { date = value; }
        }
    }
}
