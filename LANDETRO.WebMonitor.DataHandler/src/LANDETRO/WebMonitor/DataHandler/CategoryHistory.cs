/*
 * Builds one table of traffic, site and user totals per category from the access and sites tables,
 * and keeps it in a DataSet for display. The constructor only stores the path and sort order, so
 * nothing is read until PopulateCategoryHistory is called. That method fills a typed table, adds a
 * readable usage text to each row, then swaps the table for a copy sorted by SortField. SQLite
 * errors are retried up to 10 times, 100 ms apart, with one counter for the object's whole life.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using LANDETRO.WebMonitor.Common;
using System.Threading;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Builds traffic, site and user totals per category. Afterwards Tables[0] holds the sorted
    /// copy.
    /// </summary>
    public class CategoryHistory
    {
        private string dbPath = String.Empty;
        private CategorySort.SortOn sortField;
        private DataSet ds;
        private int pageNumber = 1;

        /// <summary>
        /// Never reset, so all calls to PopulateCategoryHistory on one instance share the same 10
        /// retries.
        /// </summary>
        int errorCount = 0;

        /// <summary>
        /// Get/Set
        /// </summary>
        public CategorySort.SortOn SortField
        {
            get { return sortField; }
            set { sortField = value; }
        }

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
        public DataSet URLHistoryDataSet
        {
            get { return ds; }
        }

        public int PageNumber
        {
            get { return pageNumber; }
            set { pageNumber = value; }
        }
        private int totalPages = 0;

        /// <summary>
        /// Get
        /// </summary>
        public int TotalPages
        {
            get { return totalPages; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_sDatabasePath">Path to wm.db</param>
        /// <param name="p_SortField">Sort to display</param>
        public CategoryHistory(string p_sDatabasePath, CategorySort.SortOn p_SortField)
        {
            // No database access happens here. A missing file is only noticed, and logged as a
            // warning, when PopulateCategoryHistory runs.
            ds = new DataSet();
            dbPath = p_sDatabasePath.Trim();
            this.SortField = p_SortField;
        }

        /// <summary>
        /// Method to populate the Category Datagrid
        /// </summary>
        public void PopulateCategoryHistory()
        {
            try
            {
                if (File.Exists(dbPath))
                {
                    // The columns are typed before Fill so that the (long) casts below match the
                    // stored values.
                    ds.Tables.Add("CategoryTable");
                    ds.Tables[0].Columns.Add("sites", typeof(int));
                    ds.Tables[0].Columns.Add("users", typeof(int));
                    ds.Tables[0].Columns.Add("bytesin", typeof(long));
                    ds.Tables[0].Columns.Add("bytesout", typeof(long));

                    // Each siteinfo value gives one row. Users are counted by distinct userROWID
                    // and sites by distinct name. Access rows whose siteROWID matches no site are
                    // dropped by the join. The siteinfo column is not pre-typed, so Fill adds it
                    // with the type SQLite reports.
                    string sql = "select " +
                      " sum(access.bytesin) as bytesin, sum(access.bytesout) as bytesout, count(distinct access.userROWID) as users, count(distinct sites.name) as sites, sites.siteinfo as siteinfo " +
                      " from access, sites where sites.rowid = access.siteROWID " + 
                      " group by sites.siteinfo";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");
                    SQLiteDataAdapter adapt = new SQLiteDataAdapter(sql, conn);
                    adapt.Fill(ds.Tables[0]);

                    // Usage is display text, for example "in" alone when bytesout is 0, or "in /
                    // out" with both values formatted. Sorting by bandwidth still uses the numeric
                    // bytesin column.
                    ds.Tables[0].Columns.Add("usage");
                    
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        if ((long)dr["bytesout"] == 0)
                        {
                            dr["usage"] = Formatters.GetFormattedBytes((long)dr["bytesin"]);
                        }
                        else
                        {
                            dr["usage"] = (Formatters.GetFormattedBytes((long)dr["bytesin"]) + " / " + Formatters.GetFormattedBytes((long)dr["bytesout"]));
                        }
                    }


                    // Create a sorted table from the query result
                    DataView dvCategory = ds.Tables[0].DefaultView;
                    // A SortOn value with no case leaves Sort empty, so the copy keeps the query's
                    // group order.
                    switch (sortField)
                    {
                        case CategorySort.SortOn.BW_Asc:
                            dvCategory.Sort = "bytesin ASC";
                            break;
                        case CategorySort.SortOn.BW_Dsc:
                            dvCategory.Sort = "bytesin DESC";
                            break;
                        case CategorySort.SortOn.Categories_Asc:
                            dvCategory.Sort = "siteinfo ASC";
                            break;
                        case CategorySort.SortOn.Categories_Dsc:
                            dvCategory.Sort = "siteinfo DESC";
                            break;
                        case CategorySort.SortOn.Sites_Asc:
                            dvCategory.Sort = "sites ASC";
                            break;
                        case CategorySort.SortOn.Sites_Dsc:
                            dvCategory.Sort = "sites DESC";
                            break;
                        case CategorySort.SortOn.Users_Asc:
                            dvCategory.Sort = "users ASC";
                            break;
                        case CategorySort.SortOn.Users_Dsc:
                            dvCategory.Sort = "users DESC";
                            break;
                    }

                    // The unsorted table is removed and its sorted copy is added, so the result
                    // stays at index 0.
                    ds.Tables.RemoveAt(0);
                    ds.Tables.Add(dvCategory.ToTable());

                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException SqlEx)
            {
                // The counter is checked before logging, so only the first 10 failures are written
                // to the log.
                if (errorCount < 10)
                {
                    DebugHelper.LogError(SqlEx, "LANDETRO.WebMonitor.DataHandler");

                    //Retry getting data set every 100ms for 10 times
                    errorCount++;
                    Thread.Sleep(100);
                    // Clearing the tables stops the retry from adding a second "CategoryTable",
                    // which would throw a duplicate-name error.
                    ds.Tables.Clear();
                    PopulateCategoryHistory();
                }
                else
                {
                    // By now the failed attempt has already added CategoryTable. DataSet.Clear
                    // removes its rows but keeps the table and columns, so callers find an empty
                    // CategoryTable at index 0. The return then unwinds the recursive calls, and
                    // the outer levels do no further work.
                    ds.Clear();
                    return;
                }
            }
            catch (Exception Ex)
            {
                // Errors other than SQLite errors are logged once and not retried. Any table added
                // before the failure stays in the DataSet, possibly unsorted.
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

    }
}
