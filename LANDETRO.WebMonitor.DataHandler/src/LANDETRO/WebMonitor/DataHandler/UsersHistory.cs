/*
 * Produces a paged, sortable list of users from the users table of a SQLite database, with
 * formatted traffic, surf time and a short list of visited sites for each user. The constructor
 * reads the page size from configuration and counts users to set TotalPages. PopulateUserHistory
 * then fills UserHistoryDataSet with one page in the order chosen by SortField. When ShowCharts is
 * true, it also decodes each user's dailyusage blob into ChartValuesList, keyed by rowid. GetSites
 * runs a per-user query on the page's connection, and SQLite errors are retried after 100 ms by
 * recursion, bounded by separate per-instance counters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Threading;

using LANDETRO.WebMonitor.DataFactory;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Business logic layer for Users History actions.
    /// </summary>
    public class UsersHistory
    {
        private int recordsPerPage = 2000;
        private UsersHistorySort.SortOn sortField;
        private string dbPath = string.Empty;
        private int pageNumber = 1; 
        private SortedList chartValuesList;
        private DataSet ds;
        /// <summary>
        /// When false, the dailyusage blobs are not decoded and ChartValuesList stays empty.
        /// </summary>
        private bool showCharts = true;


        /// <summary>
        /// errorCount guards PopulateUserHistory, errorCount2 covers all GetSites calls together,
        /// and errorCount3 guards GetRecordCount. Each allows ten retries per instance and is never
        /// reset.
        /// </summary>
        int errorCount = 0;
        int errorCount2 = 0;
        int errorCount3 = 0;
        private int totalPages;

        /// <summary>
        /// Display charts
        /// </summary>
        public bool ShowCharts
        {
            get { return showCharts; }
            set { showCharts = value; }
        }

        /// <summary>
        /// Sort by field.
        /// </summary>
        public UsersHistorySort.SortOn SortField 
        { 
            get { return sortField; }
        }

        public string DatabasePath
        {
            get { return dbPath; }
        }

        public System.Collections.SortedList ChartValuesList
        {
            get { return chartValuesList; }
        }

        public DataSet UserHistoryDataSet
        {
            get { return ds; }
        }

        /// <summary>
        /// Gets the current page number. Set current page number
        /// </summary>
        public int PageNumber
        {
            get { return pageNumber; }
            // PopulateUserHistory reads this to compute the OFFSET; TotalPages is not recomputed.
            set { pageNumber = value; }
        }

        /// <summary>
        /// Gets the total number of pages 
        /// </summary>
        public int TotalPages
        {
            get { return totalPages; }
        }

        /// <param name="p_sDatabasePath">Path to UMS Table DB (Database)</param>
        /// <param name="p_SortField">Column to sort by</param>
        /// <param name="p_iPageNumber">Page number</param>
        /// <param name="showCharts">True/False - For only '7' days the data is charted </param>
        /// <param name="configPath"></param>
        public UsersHistory(string p_sDatabasePath, UsersHistorySort.SortOn p_SortField, int p_iPageNumber, bool showCharts, string configPath)
        {
            chartValuesList = new System.Collections.SortedList();
            ds = new DataSet();
            this.showCharts = showCharts;
            // Trim throws on a null path.
            dbPath = p_sDatabasePath.Trim();
            sortField = p_SortField;
            pageNumber = p_iPageNumber;
            // The page size must be set before GetTotalPages, which divides by it.
            recordsPerPage = GetHistoryPageSize(configPath);
            totalPages = GetTotalPages();
        }

        /// <summary>
        /// Get the number of items to display
        /// </summary>
        /// <param name="configPath"></param>
        /// <returns></returns>
        private int GetHistoryPageSize(string configPath)
        {
            int recordsPerPgae = 500;
            try
            {
                ConfigSettings obj = new ConfigSettings(configPath, "Config", "Stats_Results_Per_Page");
                // A failed parse leaves 0 in the out variable, so it is reset to 500. Any
                // exception while reading the setting is swallowed, and 500 is returned.
                if (!int.TryParse(obj.GetOptionValue("500"), out recordsPerPgae)) recordsPerPgae = 500;
            }
            catch { }
            return recordsPerPgae;
        }

        public void PopulateUserHistory()
        {
            try
            {
                if (File.Exists(dbPath))
                {
                    // The empty-string columns are placeholders that the row loop fills with
                    // formatted text, so the formatted values get their own string columns beside
                    // the raw numbers they are built from.
                    string queryStr = "select u.rowid, u.name, u.hits, u.bytesin as bytesin, u.bytesout as bytesout, '' as userbytesin, '' as domainsaccessed, u.surftime as usersurftime, u.dailyusage, '' as surftime  from users u ";
                    string orderstr = "";

                    // A SortOn value not listed here leaves orderstr empty, so rows come back in
                    // no set order. Usage sorts on bytesin alone.
                    switch (sortField)
                    {
                        case UsersHistorySort.SortOn.User_Asc:
                            orderstr = "order by u.name asc";
                            break;

                        case UsersHistorySort.SortOn.User_Desc:
                            orderstr = "order by u.name desc";
                            break;
 
                        case UsersHistorySort.SortOn.SurfTime_Asc:
                            orderstr = "order by u.surftime asc";
                            break;

                        case UsersHistorySort.SortOn.SurfTime_Desc:
                            orderstr = "order by u.surftime desc";
                            break;

                        case UsersHistorySort.SortOn.Usage_Asc:
                            orderstr = "order by u.bytesin asc";
                            break;

                        case UsersHistorySort.SortOn.Usage_Desc:
                            orderstr = "order by u.bytesin desc";
                            break;

                        case UsersHistorySort.SortOn.Hits_Asc:
                            orderstr = "order by u.hits asc";
                            break;

                        case UsersHistorySort.SortOn.Hits_Desc:
                            orderstr = "order by u.hits desc";
                            break;
                    }

                    queryStr = queryStr + orderstr;
                    // Page 1 gives offset 0; page 2 at 500 per page skips 500 rows.
                    queryStr = queryStr + " limit " + recordsPerPage + " offset " + (recordsPerPage * (pageNumber - 1));

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(queryStr, conn);

                    // Fill opens and closes the connection by itself, and GetSites relies on the
                    // same behaviour when it fills through this connection.
                    adapter.Fill(ds);

                    foreach (System.Data.DataRow rw in ds.Tables[0].Rows)
                    {
                        if (showCharts)
                        {
                            // Each blob is read as 288 consecutive UInt32 values, so it must hold
                            // at least 1152 bytes. A shorter blob or a null value throws; the
                            // general catch logs it, and the remaining rows keep their empty
                            // placeholders.
                            byte[] bRef = ((byte[])rw["dailyusage"]);
                            Stream stream = new MemoryStream(bRef);
                            BinaryReader binaryReader = new BinaryReader(stream);

                            UInt32[] iData = new UInt32[288];

                            for (int i = 0; i <= 287; i++)
                            {
                                iData[i] = binaryReader.ReadUInt32();
                            }

                            string iRowId = rw["rowid"].ToString();
                            // Keys are rowid strings, and SortedList orders them as strings, so
                            // "10" sorts before "2".
                            chartValuesList.Add(iRowId, iData);
                        }

                        int iUserRowID = 0;

                        int.TryParse(rw["rowid"].ToString(), out iUserRowID);

                        // The query names this column domainsaccessed. DataRow lookup falls back
                        // to a case-insensitive match, so this writes to that column.
                        rw["DomainsAccessed"] = GetSites(iUserRowID, conn);

                        long userBytesIn = Convert.ToInt64(rw["bytesin"]);
                        long userBytesOut = Convert.ToInt64(rw["bytesout"]);

                        // When bytesout is 0 the cell shows only the formatted incoming bytes;
                        // otherwise it reads "in / out", with both values formatted.
                        if (userBytesOut == 0)
                        {
                            rw["userbytesin"] = Formatters.GetFormattedBytes(userBytesIn);
                        }
                        else
                        {
                            rw["userbytesin"] = Formatters.GetFormattedBytes(userBytesIn) + " / " + Formatters.GetFormattedBytes(userBytesOut);
                        }

                        // Convert.ToInt32 throws OverflowException for a stored surf time outside
                        // the int range, and the general catch stops the loop.
                        rw["surftime"] = Formatters.GetFormattedHours(Convert.ToInt32(rw["usersurftime"]));
                    }

                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException sqlEx)
            {
                // Both the DataSet and the chart list are cleared so the retried run does not add
                // rows or chart keys a second time; a repeated chart key would throw.
                if (errorCount < 10)
                {
                    DebugHelper.LogError(sqlEx, "LANDETRO.WebMonitor.DataHandler");
                    errorCount++;
                    Thread.Sleep(100);
                    ds.Reset();
                    chartValuesList.Clear();
                    PopulateUserHistory();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Returns the number of distinct site names the user visited, followed by at most five of
        /// them. Example: sites a, b and c build "a, b, c, ", which Trim and TrimEnd(',') turn into
        /// "a, b, c", giving "3 sites - a, b, c". Seven sites stop after the fifth with "...",
        /// giving "7 sites - a, b, c, d, e, ...".
        /// </summary>
        private string GetSites(int p_iUserRowID, SQLiteConnection p_Conn)
        {
            string sites = string.Empty;
            try
            {
                // The row id is an int, so concatenating it inserts only a number into the SQL.
                string query = "select s.name as sitename from sites s, access a where s.rowid = a.siterowid and a.userrowid = " + p_iUserRowID + " group by s.name";

                SQLiteDataAdapter adapter = new SQLiteDataAdapter(query, p_Conn);

                // This local DataSet hides the field of the same name, so the page's data is
                // untouched.
                DataSet ds = new DataSet();
                adapter.Fill(ds);

                int iCounter = 0;
                // The total counts every matched site, even though at most five names are listed.
                int iTotalSites = ds.Tables[0].Rows.Count;

                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    sites += row["sitename"].ToString() + ", ";
                    iCounter++;

                    if (iCounter > 4)
                    {
                        sites += "...";
                        break;
                    }
                }

                sites = sites.Trim().TrimEnd(',');
                sites = iTotalSites.ToString() + " sites - " + sites;
            }
            catch (SQLiteException sqlEx)
            {
                // errorCount2 is shared by every user's call. After ten SQLite failures across the
                // page, later failures return an empty string immediately.
                if (errorCount2 < 10)
                {
                    DebugHelper.LogError(sqlEx, "LANDETRO.WebMonitor.DataHandler");
                    errorCount2++;
                    Thread.Sleep(100);
                    sites = GetSites(p_iUserRowID, p_Conn);
                }
                else
                {
                    return sites;
                }
            }
            catch (Exception ex)
            {
                // Other errors are logged, and the method returns the text built so far.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }

            return sites;
        }

        /// <summary>
        /// Get total number of pages
        /// </summary>
        /// <returns></returns>
        private int GetTotalPages()
        {
            int totalPages = 0;
            long totalCount = GetRecordCount();
            // Integer division truncates before the conversion, so Ceiling has no effect and the
            // remainder test does the rounding up. Example: 1001 users at 500 per page give 2 plus
            // 1, so 3 pages; 1000 users give 2.
            double divtorRes = totalCount / recordsPerPage;
            totalPages = (int)Math.Ceiling(divtorRes);
            if (totalCount % recordsPerPage == 0)
            {
                return totalPages;
            }
            else
            {
                return totalPages + 1;
            }
        }

        /// <summary>
        /// Gets the total record count to calculate the total pages
        /// </summary>
        /// <returns>Record count</returns>
        private long GetRecordCount()
        {
            long totalRecordCount = 0;
            try
            {
                // A missing database is only logged, which leaves the count, and therefore
                // TotalPages, at 0.
                if (File.Exists(dbPath))
                {
                    string queryStr = "select count(rowid) as mycount from users ";

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(queryStr, conn);
                    conn.Open();

                    totalRecordCount = (Int64)cmd.ExecuteScalar();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException sqlEx)
            {
                // Retries after 100 ms, up to ten times per instance; after that it returns 0
                // without logging.
                if (errorCount3 < 10)
                {
                    DebugHelper.LogError(sqlEx, "LANDETRO.WebMonitor.DataHandler");
                    errorCount3++;
                    Thread.Sleep(100);
                    totalRecordCount = GetRecordCount();
                }
                else
                {
                    return totalRecordCount;
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }

            return totalRecordCount;
        }
    }
}
