/*
 * One row of the blocked-by-policy report, adding policy name, policy type and user count to the
 * shared blocked-request fields, and writing them as a comma-separated line.
 */
using System;
using System.Linq;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class BlockedPolicy : BlockedObj, ICsvObj
    {
        public string PolicyName { get; set; }
        public string PolicyType { get; set; }        
        public long NumberOfUsers { get; set; }

        public string GetCsvRow()
        {
            StringBuilder csv = new StringBuilder();

            // Columns run policy type, policy name, breaches, users, then sites; the line ends on
            // the site count with no trailing separator, and no field is quoted.
            csv.Append(string.Format("{0}, {1}, ", PolicyType, PolicyName));
            csv.Append(string.Format("{0}, {1}, ", NumberOfBreaches, NumberOfUsers));
            csv.Append(NumberOfSites);
           
            return csv.ToString();
        }

    }
}
