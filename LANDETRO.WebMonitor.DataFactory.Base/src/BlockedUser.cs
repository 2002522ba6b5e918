/*
 * One row of the blocked-by-user report, adding user name, site and policy count to the shared
 * blocked-request fields, writable as a comma-separated line.
 */
using System;
using System.Linq;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class BlockedUser : BlockedObj, ICsvObj
    {
        public string UserName { get; set; } 
        public string Site { get; set; } 
        public long NumberOfPolicies { get; set; }

        public string GetCsvRow()
        {
            StringBuilder csv = new StringBuilder();

            // Columns run user name, breaches, sites, policies, ending with a space; Site is not
            // written.
            csv.Append(string.Format("{0}, {1}, ", UserName, NumberOfBreaches));
            csv.Append(string.Format("{0}, {1} ", NumberOfSites, NumberOfPolicies));

            return csv.ToString();
        }
    }
}
