/*
 * Reporting row for one user, adding the user name and site count to the shared traffic figures,
 * and writing them as a comma-separated line.
 */
using System;
using System.Linq;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class User : ReportingObj, ICsvObj
    {
        public string UserName { get; set; }
        public int NumberOfSites { get; set; }

        public string GetCsvRow()
        {
            StringBuilder csv = new StringBuilder();

            // Nine columns: name, hits, raw and formatted bytes in and out, minutes and surf time,
            // then the site count.
            csv.Append(string.Format("{0}, {1}, ", UserName, Hits));
            csv.Append(string.Format("{0}, {1}, ", BytesIn, BytesOut));
            csv.Append(string.Format("{0}, {1}, ", Download, Upload));
            csv.Append(string.Format("{0}, {1}, ", Minutes, SurfTime));
            csv.Append(string.Format("{0}", NumberOfSites));

            return csv.ToString();
        }
    }
}
