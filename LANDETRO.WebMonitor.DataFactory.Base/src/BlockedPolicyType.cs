/*
 * One row of the blocked-by-policy-type report, adding the type name and counts of policies and
 * users to the shared blocked-request fields, exportable as one comma-separated line.
 */
using System;
using System.Linq;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class BlockedPolicyType : BlockedObj, ICsvObj
    {
        public string PolicyTypeName { get; set; }
        public int NumberOfPolicies { get; set; }
        public long NumberOfUsers { get; set; }

        public string GetCsvRow()
        {
            StringBuilder csv = new StringBuilder();

            // Columns run type name, breaches, users, sites, then policies last; the line ends on
            // the policy count with no trailing separator or space.
            csv.Append(string.Format("{0}, {1}, ", PolicyTypeName, NumberOfBreaches));
            csv.Append(string.Format("{0}, {1}, ", NumberOfUsers, NumberOfSites));
            csv.Append(NumberOfPolicies);

            return csv.ToString();
        }
    }
}
