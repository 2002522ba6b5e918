/*
 * One row of the blocked-by-category report, adding a category name and user and policy counts to
 * the shared blocked-request fields, exportable as a comma-separated line.
 */
using System;
using System.Linq;
using System.Text;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    [Serializable()]
    public class BlockedCategory : BlockedObj, ICsvObj
    {
        public string CategoryName { get; set; }
        public long NumberOfPolicies { get; set; }
        public long NumberOfUsers { get; set; }

        public string GetCsvRow()
        {
            StringBuilder csv = new StringBuilder();

            // Commas in CategoryName become " and " so the name stays one field; a null
            // CategoryName throws NullReferenceException here. NumberOfPolicies is not written.
            csv.Append(string.Format("{0}, {1}, ", CategoryName.Replace(",", " and "), NumberOfBreaches));
            csv.Append(string.Format("{0}, {1} ", NumberOfUsers, NumberOfSites));
           
            return csv.ToString();
        }
    }
}
