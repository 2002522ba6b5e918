/*
 * Streams a CSV download straight into the current HTTP response, built either from an ICsv header
 * source plus a list of ICsvObj rows or from a DataTable. Each public overload runs the same
 * sequence: reset the response, set download headers, write one header line, then one line per
 * row, each ended with Environment.NewLine, and finally flush and end the response. Because the
 * response is ended, a call to either overload has to be the last work the request does. Only the
 * DataTable path quotes cells; the ICsv path writes the supplied text unchanged.
 */
using System;
using System.Collections.Generic;
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Web;
using System.Data;

namespace LANDETRO.WebMonitor.GUI
{
    public class CSVExporter
    {
        public void ExportGridToCSV(string fileName, ICsv csv, List<ICsvObj> csvList)
        {
            string attachment = string.Format("attchment; filename={0}", fileName);

            // Clearing buffered content and headers first drops anything the page already wrote,
            // so the download holds only the CSV lines.
            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ClearHeaders();
            HttpContext.Current.Response.ClearContent();
            HttpContext.Current.Response.AddHeader("content-disposition", attachment);
            HttpContext.Current.Response.ContentType = "text/csv";
            HttpContext.Current.Response.AddHeader("Pragma", "public");

            // Headers and rows are written in this order before the closing calls below; nothing
            // written after Response.End reaches the client.
            WriteColumnHeaders(csv);
            WriteRows(csvList);
            // The file is sent and the response closed to further output: under Mono the abort of
            // Response.End can end in the page's own catch, and the page then goes on rendering.
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.SuppressContent = true;
            HttpContext.Current.Response.End();
        }

        public void ExportGridToCSV(string fileName, DataTable dt)
        {
            string attachment = string.Format("attchment; filename={0}", fileName);

            HttpContext.Current.Response.Clear();
            HttpContext.Current.Response.ClearHeaders();
            HttpContext.Current.Response.ClearContent();
            HttpContext.Current.Response.AddHeader("content-disposition", attachment);
            HttpContext.Current.Response.ContentType = "text/csv";
            HttpContext.Current.Response.AddHeader("Pragma", "public");

            WriteColumnHeaders(dt);
            WriteRows(dt);
            HttpContext.Current.Response.Flush();
            HttpContext.Current.Response.SuppressContent = true;
            HttpContext.Current.Response.End();
        }

        private void WriteColumnHeaders(ICsv csvList)
        {
            HttpContext.Current.Response.Write(csvList.GetCsvColumns());
            HttpContext.Current.Response.Write(Environment.NewLine);
        }

        private void WriteColumnHeaders(DataTable dt)
        {
            string headers = "";
            foreach (DataColumn dc in dt.Columns)
            {
                headers += dc.ColumnName + ", ";
            }
            // Each name is followed by ", ", so the last two characters are cut: columns User and
            // Ip give "User, Ip". Column names are written without quoting.
            headers = headers.Remove(headers.Length - 2);
            HttpContext.Current.Response.Write(headers);
            HttpContext.Current.Response.Write(Environment.NewLine);
        }

        private void WriteRows(List<ICsvObj> csvList)
        {
            foreach (ICsvObj csvObj in csvList)
            {
                // The text from GetCsvRow is written as is, with no quoting added here, so each
                // ICsvObj has to escape its own fields.
                HttpContext.Current.Response.Write(csvObj.GetCsvRow());
                HttpContext.Current.Response.Write(Environment.NewLine);
            }
        }

        /// <summary>
        /// Cells are written with their ToString text, quoted when they contain a comma, quote or
        /// line break; a DBNull cell becomes an empty field.
        /// </summary>
        private void WriteRows(DataTable dt)
        {
            string fields = "";
            foreach (DataRow dr in dt.Rows)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string cell = QuoteField(dr[i].ToString());
                    // A quoted cell follows its comma directly, so that readers see the quote.
                    fields = (cell.StartsWith("\"") ? fields.TrimEnd(' ') : fields) + cell + ", ";
                }
                // Drops the ", " left after the last cell: for cells a and b,c the line becomes
                // a,"b,c".
                fields = fields.Remove(fields.Length - 2);
                HttpContext.Current.Response.Write(fields);
                HttpContext.Current.Response.Write(Environment.NewLine);
                fields = string.Empty;
            }
        }

        private static string QuoteField(string value)
        {
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            // Inner quotes are doubled inside the surrounding quotes, so a"b becomes "a""b" and
            // 1,5 becomes "1,5"; text without any of the four characters is returned unchanged.
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }
}
