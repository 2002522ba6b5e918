/*
 * Reporting row for one domain, adding its name, user and site counts and a category text to the
 * shared traffic figures, and writing them as a comma-separated line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class Domain : ReportingObj, ICsvObj
    {
        public string DomainName { get; set; }
        /// <summary>
        /// Private list filled through AddCategory, kept apart from the public Categories string
        /// and not written by GetCsvRow.
        /// </summary>
        List<string> categories = new List<string>();
        public string Categories { get; set; }
        public int NumberOfSites { get; set; }
        public int NumberOfUsers { get; set; }

        /// <summary>
        /// Adds only when no equal string is present, comparing case-sensitively, so "News" and
        /// "news" are both kept.
        /// </summary>
        public void AddCategory(string category)
        {
            if (!(categories.Contains(category)))
            {
                categories.Add(category);
            }
        }

        public string GetCsvRow()
        {
            StringBuilder csv = new StringBuilder();

            // Same ten-column layout as Category: name, hits, raw and formatted bytes in and out,
            // minutes and surf time, then users and sites.
            csv.Append(string.Format("{0}, {1}, ", DomainName, Hits));
            csv.Append(string.Format("{0}, {1}, ", BytesIn, BytesOut));
            csv.Append(string.Format("{0}, {1}, ", Download, Upload));
            csv.Append(string.Format("{0}, {1}, ", Minutes, SurfTime));
            csv.Append(string.Format("{0}, {1}", NumberOfUsers, NumberOfSites));

            return csv.ToString();
        }
    }
}
