/*
 * One row of the blocked-activity log: the shared blocked-request fields plus a user name, a site
 * and a policy count, rendered as one comma-separated line.
 */
using System;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class BlockedActivityLogRow : BlockedObj, ICsvObj
    {
        public string UserName { get; set; }
        public string Site { get; set; }
        public long NumberOfPolicies { get; set; }

        /// <summary>
        /// Writes user name, the combined DateTimeBlocked (current culture format), Description and
        /// Site, in that order, ending with a space; NumberOfPolicies is not written and no field
        /// is quoted.
        /// </summary>
        public string GetCsvRow()
        {
            StringBuilder csv = new StringBuilder();
            
            csv.AppendFormat("{0}, {1}, ", this.UserName, this.DateTimeBlocked);
            csv.AppendFormat("{0}, {1} ",this.Description, this.Site);

            return csv.ToString();
        }

    }
}
