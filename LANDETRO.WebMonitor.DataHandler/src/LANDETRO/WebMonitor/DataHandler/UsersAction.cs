/*
 * Builds per-user breach summaries from the access_event table of a SQLite database, for paged
 * display and for export. The constructor reads a page size from configuration, then counts
 * distinct users to work out TotalPages. PopulateUserActions later fills UserHistoryDataSet with
 * one page of users ordered by breach count and adds an HTML-formatted BreachDesc column to each
 * row. PopulateUserActionsForCSV fills the same DataSet with every user and no paging. Each query
 * opens its own connection from DatabasePath, and SQLite errors are retried after 100 ms by
 * recursion, bounded by per-instance counters that are never reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.IO;

using LANDETRO.WebMonitor.DataFactory;
using LANDETRO.WebMonitor.Common;
using System.Threading;


namespace LANDETRO.WebMonitor.DataHandler
{
    public class UsersAction
    {
        /// <summary>
        /// The constructor overwrites this with the configured page size before any query runs, so
        /// this initial value never reaches the paging arithmetic.
        /// </summary>
        private int recordsPerPage = 2000;
        private UsersActionSort.SortOn sortField;
        private string dbPath = string.Empty;
        private int pageNumber = 1;
        private SortedList chartValuesList;
        private DataSet ds;

        /// <summary>
        /// These are retry budgets for SQLiteException: errorCount is shared by both Populate
        /// methods and errorCount3 belongs to GetRecordCount. Each allows ten retries over the life
        /// of the instance, not ten per call.
        /// </summary>
        int errorCount = 0;
        int errorCount2 = 0;
        int errorCount3 = 0;

        /// <summary>
        /// Computed once in the constructor; it does not change when PageNumber is later set or
        /// when rows are added to the database.
        /// </summary>
        private int totalPages;

        /// <summary>
        /// Column to sort on
        /// </summary>
        public UsersActionSort.SortOn SortField 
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

        public int PageNumber
        {
            get { return pageNumber; }
            // Set this before calling PopulateUserActions, which turns it into the OFFSET.
            // TotalPages is not recomputed.
            set { pageNumber = value; }
        }

        public int TotalPages
        {
            get { return totalPages; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="p_sDatabasePath">Path to UMS Table DB (Database)</param>
        /// <param name="p_SortField">Column to sort by</param>
        /// <param name="p_iPageNumber">Page number </param>
        /// <param name="configPath"></param>
        public UsersAction(string p_sDatabasePath, UsersActionSort.SortOn p_SortField, int p_iPageNumber, string configPath)
        {
            chartValuesList = new System.Collections.SortedList();
            ds = new DataSet();
            // Trim throws NullReferenceException on a null path, so a path is required.
            dbPath = p_sDatabasePath.Trim();
            sortField = p_SortField;
            pageNumber = p_iPageNumber;
            // The page size must be known before GetTotalPages runs, since that method divides by
            // it. Both calls also need dbPath, which is assigned above.
            recordsPerPage = GetActionPageSize(configPath);
            totalPages = GetTotalPages();
        }        

        /// <summary>
        /// Get the number of items to display
        /// </summary>
        /// <param name="configPath"></param>
        /// <returns></returns>
        private int GetActionPageSize(string configPath)
        {
            // Used if the config read throws or the stored text is not a number.
            int recordsPerPgae = 500;
            // Any exception from reading the setting is swallowed, and the 500 above is returned.
            try
            {
                ConfigSettings obj = new ConfigSettings(configPath, "Config", "Stats_Results_Per_Page");
                // A failed parse leaves the out variable at 0, so it is set back to 500. A stored
                // "0" or a negative number parses successfully and is returned unchanged.
                if (!int.TryParse(obj.GetOptionValue("500"), out recordsPerPgae))
                    recordsPerPgae = 500;
            }
            catch { }
            return recordsPerPgae;
        }

        /// <summary>
        /// Get total number of pages
        /// </summary>
        /// <returns></returns>
        private int GetTotalPages()
        {
            int totalPages = 0;
            long totalCount = GetRecordCount();
            // Both operands are integers, so the division truncates before the conversion to
            // double, and Math.Ceiling leaves the value unchanged; the remainder check below does
            // the rounding up. Example: 4501 users at 500 per page gives 9 with remainder 1, so 10
            // pages; 4500 users gives exactly 9; 0 users gives 0 pages. A page size of 0 throws
            // DivideByZeroException here, and it propagates out of the constructor.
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
                // A missing file is only logged, so the count stays 0 and TotalPages becomes 0.
                if (File.Exists(dbPath))
                {
                    // Counts distinct user values, matching the one-row-per-user grouping used in
                    // PopulateUserActions.
                    string queryStr = "select count(distinct user) from access_event";

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(queryStr, conn);
                    conn.Open();

                    // SQLite's count() comes back as a 64-bit integer, which is what the unboxing
                    // cast expects.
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
                // Each SQLite failure waits 100 ms and retries by recursion, and the recursive
                // result replaces the count. Once ten retries have been used in this instance, the
                // method returns 0 without logging.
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
                // Any other exception is logged, and the method returns 0.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }

            return totalRecordCount;
        }

        /// <summary>
        /// Populate user action data
        /// </summary>
        public void PopulateUserActions()
        {
            try
            {
                if (File.Exists(dbPath))
                {
                    // Each count((select [user] where ...)) term holds a subquery that yields the
                    // user only when its condition holds and NULL otherwise, so count() tallies
                    // only that user's matching rows; breaches counts all of them. Example: a user
                    // with 5 rows, 2 of which have a non-zero kaspersky value, gets breaches 5 and
                    // avcount 2.
                    string queryStr = "select user, count([user]) as breaches, count((select [user] where (norman != 0 or kaspersky != 0 or bitdefender != 0))) as avcount, "
                            + "count((select [user] where (downloadControl != 0))) as downloadControlCount, "
                            + "count((select [user] where (antiphishing != 0))) as antiphishingCount, "
                            + "count((select [user] where (webgrade != 0))) as webgradeCount from access_event group by [user] order by breaches desc";

                    // The OFFSET is records per page times the zero-based page. Example: page 3 at
                    // 500 per page reads rows 1000 to 1499 of the breach-ordered list.
                    queryStr = queryStr + " limit " + recordsPerPage + " offset " + (recordsPerPage * (pageNumber - 1));

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(queryStr, conn);

                    // Fill opens and closes the connection by itself when the connection is
                    // closed, so the explicit Open below serves only the per-row category queries.
                    adapter.Fill(ds);
                    // The rows below fill this extra column. Adding it a second time would throw,
                    // which is one reason the retry path resets the DataSet.
                    ds.Tables[0].Columns.Add("BreachDesc");
                    // One table is reused for every row and cleared at the end of each iteration.
                    Hashtable userBreachHT = new Hashtable();
                    conn.Open();

                    foreach (System.Data.DataRow rw in ds.Tables[0].Rows)
                    {
                        userBreachHT.Add("AVs", Convert.ToInt32(rw["avcount"]));
                        userBreachHT.Add("Download & IM Control Policies", Convert.ToInt32(rw["downloadControlCount"]));
                        userBreachHT.Add("Antiphishing", Convert.ToInt32(rw["antiphishingCount"]));

                        // Only users with web-grade rows get a second query, which adds one entry
                        // per category, counted over that user's rows with webgrade=1. A category
                        // named like one of the three fixed keys makes Add throw
                        // ArgumentException. The general catch logs it, and later rows on the page
                        // get no description.
                        if (Convert.ToInt32(rw["webgradeCount"]) > 0)
                        {
                            queryStr = "Select count(category)as catcount, category from access_event where user=@User and webgrade=1 group by category";
                            using (SQLiteCommand cmdGetWebCategoryInfo = new SQLiteCommand(queryStr, conn))
                            {
                                SQLiteParameter p = new SQLiteParameter("User");
                                p.Value = rw["user"];
                                cmdGetWebCategoryInfo.Parameters.Add(p);

                                using (SQLiteDataReader dr = cmdGetWebCategoryInfo.ExecuteReader())
                                {
                                    while (dr.Read())
                                    {
                                        userBreachHT.Add(dr.GetString(1), dr.GetInt32(0));
                                    }
                                }
                            }
                        }

                        string[] Keys = new string[userBreachHT.Count];
                        int[] Values = new int[userBreachHT.Count];
                        userBreachHT.Keys.CopyTo(Keys, 0);
                        userBreachHT.Values.CopyTo(Values, 0);
                        // Sorts the counts ascending and moves the keys along with them, so
                        // walking from the end lists the largest counts first. Example: AVs 3,
                        // Download & IM Control Policies 2 and Antiphishing 1 give AVs(3), then
                        // Download & IM Control Policies(2), then Antiphishing(1), each inside its
                        // own label and separated by commas.
                        Array.Sort(Values, Keys);

                        rw["BreachDesc"] = "";
                        for (int iCounter = Keys.Length - 1; iCounter >= 0; iCounter--)
                        {
                            // A comma is added only after something has already been written, and
                            // only before a non-zero count.
                            if (rw["BreachDesc"].ToString() != "" && Values[iCounter] > 0)
                                rw["BreachDesc"] += ", ";

                            // The three fixed categories each get their own label colour; every
                            // web category shares the last one.
                            if (Keys[iCounter] == "AVs")
                                rw["BreachDesc"] += "<label style='color:#780000;'>";
                            else if (Keys[iCounter] == "Download & IM Control Policies")
                                rw["BreachDesc"] += "<label style='color:black;'>";
                            else if (Keys[iCounter] == "Antiphishing")
                                rw["BreachDesc"] += "<label style='color:#380000;'>";
                            else
                                rw["BreachDesc"] += "<label style='color:#0000AA;'>";

                            if (Values[iCounter] > 0)
                                rw["BreachDesc"] += Keys[iCounter] + "(" + Values[iCounter] + ")</label>";
                        }
                        // Emptying the table lets the next row add the same fixed keys without a
                        // duplicate-key error.
                        userBreachHT.Clear();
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
                // On a SQLite error the DataSet is reset, so the retry starts with no tables, and
                // the whole page is rebuilt after 100 ms. Once the shared ten-retry budget is
                // used, the method returns with whatever the DataSet already holds.
                if (errorCount < 10)
                {
                    DebugHelper.LogError(sqlEx, "LANDETRO.WebMonitor.DataHandler");
                    errorCount++;
                    Thread.Sleep(100);
                    ds.Reset();
                    PopulateUserActions();
                }
                else
                {
                    return;
                }


            }
            catch (Exception ex)
            {
                // Other exceptions, such as a non-numeric count or a duplicate category key, are
                // logged, and the DataSet is left as far as it got.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Get user action data for export
        /// </summary>
        public void PopulateUserActionsForCSV()
        {
            try
            {
                if (File.Exists(dbPath))
                {
                    // Computes the same per-user counts as PopulateUserActions, but with
                    // export-friendly column names and no LIMIT, so every user comes back in one
                    // table. No BreachDesc column is added.
                    string queryStr = "select User, count([user]) as Breaches, count((select [user] where (norman != 0 or kaspersky != 0 or bitdefender != 0))) as AntiVirusBreaches, "
                            + "count((select [user] where (downloadControl != 0))) as DownloadControlBreaches, "
                            + "count((select [user] where (antiphishing != 0))) as AntiPhishingBreaches, "
                            + "count((select [user] where (webgrade != 0))) as WebgradeBreaches from access_event group by [user] order by breaches desc";

                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3");
                    SQLiteDataAdapter adapter = new SQLiteDataAdapter(queryStr, conn);

                    adapter.Fill(ds);
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (SQLiteException sqlEx)
            {
                // This shares errorCount with PopulateUserActions, so retries used by one method
                // leave fewer for the other.
                if (errorCount < 10)
                {
                    DebugHelper.LogError(sqlEx, "LANDETRO.WebMonitor.DataHandler");
                    errorCount++;
                    Thread.Sleep(100);
                    PopulateUserActionsForCSV();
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
    }
}
