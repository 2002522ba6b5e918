/*
 * For one site category, builds a table of traffic per user and site from a SQLite file: summed
 * bytes in, bytes out and hit counts from access, joined to sites and users. The category is
 * matched against sites.siteinfo, exactly or, when IsSearch is set, as a substring.
 * PopulateCategoryDetails adds a readable bandwidth column, orders the rows by SortField and
 * appends the result to CategoryDetailsDataSet. The properties can be changed between calls.
 * SQLite errors are retried after 100 ms, up to ten times per instance, because the counter is
 * never reset.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SQLite;
using LANDETRO.WebMonitor.Common;
using System.Threading;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class CategoryDetails
    {
        private string dbPath = String.Empty;
        private CatDetailsSort.SortOn sortField;
        private DataSet ds;
        private string category;
        private bool isSearch;

        int errorCount = 0;

        public bool IsSearch
        {
            get { return isSearch; }
            set { isSearch = value; }
        }

        public CatDetailsSort.SortOn SortField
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
        public DataSet CategoryDetailsDataSet
        {
            get { return ds; }
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_sDatabasePath">Path to wm.db</param>
        /// <param name="category">Category to select results from</param>
        /// <param name="catSort">Sort to Display</param>
        public CategoryDetails(string p_sDatabasePath, string category, CatDetailsSort.SortOn catSort)
        {
            // The DataSet is created once and never cleared, so each successful populate adds
            // another table, and Tables[0] keeps the first result.
            ds = new DataSet();
            dbPath = p_sDatabasePath.Trim();
            this.Category = category;
            this.SortField = catSort;
        }


        /// <summary>
        /// Initiates Category Details DataGrid
        /// </summary>
        public void PopulateCategoryDetails()
        {
            try
            {
                // If the file is missing, a warning is logged and no table is added.
                if (File.Exists(dbPath))
                {
                    DataTable dt = new DataTable();
                    // Declaring the columns before Fill gives them fixed types, so sorting on
                    // bytesin or count compares numbers, not text.
                    dt.Columns.Add("siterow", typeof(int));
                    dt.Columns.Add("userrow", typeof(int));
                    dt.Columns.Add("sitename", typeof(string));
                    dt.Columns.Add("username", typeof(string));
                    dt.Columns.Add("bytesin", typeof(long));
                    dt.Columns.Add("bytesout", typeof(long));
                    dt.Columns.Add("count", typeof(long));
                    // Both queries join access to sites and users by rowid, then sum bytes and
                    // hits for each pair of user name and site name.
                    string sql = "";

                    if (isSearch)
                    {
                        // In search mode, '%' || @Category || '%' makes a LIKE substring match, so
                        // "news" matches any siteinfo that contains it. A null Category becomes an
                        // empty string and then matches every non-null siteinfo.
                        sql = "select " +
                      " access.siteROWID as siterow, users.rowid as userrow, sites.name as sitename, users.name as username, sum(access.bytesin) as bytesin, sum(access.bytesout) as bytesout, sum(access.count) as count " +
                      " from sites, users, access " +
                      " where sites.rowid = access.siteROWID and users.rowid = access.userROWID and sites.siteinfo LIKE '%' || @Category || '%' " +
                      " group by users.name, sites.name";
                    }
                    else
                    {
                        // In exact mode, only sites whose siteinfo equals the category are
                        // included. A null Category becomes an empty string and matches only an
                        // empty siteinfo.
                        sql = "select " +
                      " access.siteROWID as siterow, users.rowid as userrow, sites.name as sitename, users.name as username, sum(access.bytesin) as bytesin, sum(access.bytesout) as bytesout, sum(access.count) as count " +
                      " from sites, users, access " +
                      " where sites.rowid = access.siteROWID and users.rowid = access.userROWID and sites.siteinfo = @Category " +
                      " group by users.name, sites.name";
                    }

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");
                    SQLiteDataAdapter adapt = new SQLiteDataAdapter(sql, conn);

                    SQLiteParameter parVal = new SQLiteParameter("Category");
                    parVal.Value = this.Category ?? String.Empty;
                    adapt.SelectCommand.Parameters.Add(parVal);

                    adapt.Fill(dt);

                    dt.Columns.Add("bandwidth");

                    conn.Open();
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Upload is shown only when it is nonzero. If bytesout is 0, the column
                        // holds just the formatted bytesin; otherwise it holds "in / out".
                        if (Convert.ToInt64(dr["bytesout"]) == 0)
                        {
                            dr["bandwidth"] = Formatters.GetFormattedBytes(Convert.ToInt64(dr["bytesin"]));
                        }
                        else
                        {
                            dr["bandwidth"] = (Formatters.GetFormattedBytes(Convert.ToInt64(dr["bytesin"])) + " / " + Formatters.GetFormattedBytes(Convert.ToInt64(dr["bytesout"])));
                        }
                    }
                    conn.Close();

                    DataView dvICategoryDetails = dt.DefaultView;
                    // The bandwidth sorts use bytesin alone. A value not listed in the switch
                    // leaves the sort empty, which keeps the order the query returned.
                    switch (sortField)
                    {
                        case CatDetailsSort.SortOn.User_Asc:
                            dvICategoryDetails.Sort = "username ASC";
                            break;
                        case CatDetailsSort.SortOn.User_Dsc:
                            dvICategoryDetails.Sort = "username DESC";
                            break;
                        case CatDetailsSort.SortOn.Site_Asc:
                            dvICategoryDetails.Sort = "sitename ASC";
                            break;
                        case CatDetailsSort.SortOn.Site_Dsc:
                            dvICategoryDetails.Sort = "sitename DESC";
                            break;
                        case CatDetailsSort.SortOn.BW_Asc:
                            dvICategoryDetails.Sort = "bytesin ASC";
                            break;
                        case CatDetailsSort.SortOn.BW_Dsc:
                            dvICategoryDetails.Sort = "bytesin DESC";
                            break;
                        case CatDetailsSort.SortOn.Hits_Asc:
                            dvICategoryDetails.Sort = "count ASC";
                            break;
                        case CatDetailsSort.SortOn.Hits_Dsc:
                            dvICategoryDetails.Sort = "count DESC";
                            break;
                    }

                    // ToTable copies the rows in the view's sorted order, so the stored table is
                    // already in that order.
                    ds.Tables.Add(dvICategoryDetails.ToTable());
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

                    //Retry getting data set every 100ms for 10 times
                    errorCount++;
                    Thread.Sleep(100);
                    // The retry rebuilds the table from scratch. After ten SQLite failures, the
                    // method returns without logging and adds no table.
                    PopulateCategoryDetails();
                }
                else
                {
                    return;
                }
            }
            catch (Exception Ex)
            {
                // Other errors are logged once with no retry, and no table is added.
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

    }
}
