/*
 * Reads the access_event table of a SQLite file in pages of 4000 rows. The constructor stores the
 * path and page number, then counts the rows right away to set TotalPages. PopulateActivityLog
 * then loads the chosen page, newest timeinday first, into the shared DataSet and adds a formatted
 * time column. If the file is missing or a query fails, the error is logged and the results stay
 * empty. SQLite errors are retried after 100 ms pauses. Each method has its own retry counter that
 * is never reset, so each instance gets at most ten retries per method over its whole life.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SQLite;
using LANDETRO.WebMonitor.Common;
using System.Threading;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class ActivityLog
    {
        private string dbPath = String.Empty;
        /// <summary>
        /// Page size used both for the LIMIT/OFFSET of the page query and for the page count.
        /// </summary>
        private int recordsPerPage = 4000;  //RECORDS_PER_PAGE
        private DataSet ds;
        
        /// <summary>
        /// One-based. PopulateActivityLog turns it into an offset, so changing it between calls
        /// moves to another page.
        /// </summary>
        private int pageNumber = 1;

        private int errorCount = 0;
        private int errorCount2 = 0;
        private int errorCount3 = 0;

        /// <summary>
        /// GET
        /// </summary>
        public string DatabasePath
        {
            get { return dbPath; }
        }

        /// <summary>
        /// GET
        /// </summary>
        public DataSet ActivityLogDataSet
        {
            get { return ds; }
        }

        public int PageNumber
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }

        /// <summary>
        /// Set once in the constructor, so rows added to the table later do not change it.
        /// </summary>
        private int totalPages = 0;
        public int TotalPages
        {
            get { return totalPages; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_sDatabasePath">Path to wm.db</param>
        /// <param name="p_iPageNumber">Page # to get results from</param>
        public ActivityLog(string p_sDatabasePath, int p_iPageNumber)
        {
            ds = new DataSet();
            dbPath = p_sDatabasePath.Trim();
            this.pageNumber = p_iPageNumber;
            totalPages = GetTotalPages();
        }

        /// <summary>
        /// Method to calculate the number of pages in the query
        /// </summary>
        /// <returns>integer</returns>
        private int GetTotalPages()
        {
            long totalRecordCount = GetRecordCount();

            // Both operands are integers, so the division truncates before Ceiling sees it, and
            // the remainder check adds the partial page. For example, 9000 rows gives 9000/4000 =
            // 2 with remainder 1000, so 3 pages. 8000 rows gives 2 pages, and 0 rows gives 0.
            double quotient = totalRecordCount / recordsPerPage;
            int iQuotient = (int)(Math.Ceiling(quotient));
            int remainder = (int)(totalRecordCount % recordsPerPage);
            if (remainder == 0)
                return iQuotient;
            return iQuotient + 1;
        }

        /// <summary>
        /// Method to get total # of records
        /// </summary>
        /// <returns>Long integer</returns>
        private long GetRecordCount()
        {
            // Stays 0 when the file is missing, after the tenth failed SQLite retry, or on any
            // other error.
            long retValue = 0;

            try
            {
                if (File.Exists(dbPath))
                {
                    string sql = "select count(user) from access_event";

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(sql, conn);

                    conn.Open();

                    retValue = (long)cmd.ExecuteScalar();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException SqlEx)
            {
                if (errorCount3 < 10)
                {

                    DebugHelper.LogError(SqlEx, "LANDETRO.WebMonitor.DataHandler");

                    //Retry getting record count every 100ms for 10 times
                    errorCount3++;
                    Thread.Sleep(100);
                    // The retry calls this method again, and the nested call's count, or its 0
                    // once retries run out, becomes this call's result.
                    retValue = GetRecordCount();
                }
                else
                {
                    return retValue;
                }
            }
            catch (Exception Ex)
            {
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.DataHandler");
            }

            return retValue;
        }

        /// <summary>
        /// Initiates Activity Log DataGrid
        /// </summary>
        public void PopulateActivityLog()
        {
            try
            {
                if (File.Exists(dbPath))
                {
                    string sql = "Select user, url, timeinday, description from access_event ";
                    sql += "order by timeinday desc ";

                    // OFFSET skips the earlier pages. For example, page 3 starts at row 4000 * 2 =
                    // 8000.
                    sql += " limit " + recordsPerPage + " offset " + recordsPerPage * (pageNumber - 1);
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");
                    SQLiteDataAdapter adapt = new SQLiteDataAdapter(sql, conn);
                    ds.Reset();
                    adapt.Fill(ds);

                    // The time column is added after Fill, so it exists only on the filled table.
                    // The DataSet is reset before each fill, so a second call starts from an empty set.
                    ds.Tables[0].Columns.Add("time");

                    conn.Open();
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        // timeinday is read as HHMMSS digits whose leading zeros may be lost, so
                        // it is left-padded to six characters. For example, 93005 becomes 093005
                        // and then 09:30:05.
                        string s = dr["timeinday"].ToString();
                        while (s.Length < 6)
                            s = "0" + s;

                        string fs = String.Empty;

                        fs = s.Substring(0, 2) + ":";
                        fs = fs + s.Substring(2, 2) + ":";
                        fs += s.Substring(4, 2);

                        dr["time"] = fs;

                    }
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException SqlEx)
            {
                if (errorCount < 10)
                {
                    DebugHelper.LogError(SqlEx, "LANDETRO.WebMonitor.DataHandler");

                    //Retry getting activity log every 100ms for 10 times
                    errorCount++;
                    Thread.Sleep(100);
                    // Re-runs the whole query. Once ten retries are used, later SQLite errors
                    // return at once without logging.
                    PopulateActivityLog();
                }
                else
                {
                    return;
                }
            }
            catch (Exception Ex)
            {
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

    }
}
