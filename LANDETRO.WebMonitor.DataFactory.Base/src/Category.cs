/*
 * One row of the traffic-by-category report, adding the category name and counts of sites and
 * users to the shared traffic figures, exportable as a comma-separated line.
 */
using System;
using System.Linq;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class Category : ReportingObj, ICsvObj
    {
        public string CategoryName { get; set; }
        public int NumberOfSites { get; set; }
        public int NumberOfUsers { get; set; }

        public string GetCsvRow()
        {
            StringBuilder csv = new StringBuilder();

            // Ten columns: name, hits, raw BytesIn and BytesOut, formatted Download and Upload,
            // raw Minutes and formatted SurfTime, then users and sites; the formatted texts are
            // recomputed through Common on every call.
            csv.Append(string.Format("{0}, {1}, ", CategoryName, Hits));
            csv.Append(string.Format("{0}, {1}, ", BytesIn, BytesOut));
            csv.Append(string.Format("{0}, {1}, ", Download, Upload));
            csv.Append(string.Format("{0}, {1}, ", Minutes, SurfTime));
            csv.Append(string.Format("{0}, {1}", NumberOfUsers, NumberOfSites));
           
            return csv.ToString();
        }


    }
}
