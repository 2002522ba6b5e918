/*
 * Reporting row for one site, adding its name, domain, category and user count to the shared
 * traffic figures, and writing them as a comma-separated line.
 */
using System;
using System.Linq;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class Site : ReportingObj, ICsvObj
    {
        public string SiteName { get; set; }
        public string Domain { get; set; }
        public string Category { get; set; }
        public int NumberOfUsers { get; set; }

        public string GetCsvRow()
        {
            StringBuilder csv = new StringBuilder();

            // Nine columns ending with the user count; Domain and Category are not written, and no
            // field is quoted.
            csv.Append(string.Format("{0}, {1}, ", SiteName, Hits));
            csv.Append(string.Format("{0}, {1}, ", BytesIn, BytesOut));
            csv.Append(string.Format("{0}, {1}, ", Download, Upload));
            csv.Append(string.Format("{0}, {1}, ", Minutes, SurfTime));
            csv.Append(string.Format("{0}", NumberOfUsers));

            return csv.ToString();
        }
    }
}
