/*
 * Reads daily SQLite databases kept in one data folder and turns them into DataTables and sums for
 * display: hourly and 30-day hits and bandwidth, top categories, and recent blocked requests and
 * threats. The connection methods copy today's history or action file to a fixed snapshot file,
 * refresh that copy once it is more than a few seconds old, and open the copy. Callers pass that
 * connection to the query methods and release it with CloseConnection. GetDataTables instead opens
 * past days' files directly and caches their totals in PastDaysTotal.xml, so later calls reopen
 * only the days missing from the cache. Most methods log and swallow their errors, so callers get
 * null, zero or empty results instead of exceptions.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Text.RegularExpressions;
using System.Xml;
using LANDETRO.WebMonitor.Common;
using System.IO;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Holds only the data folder path, so one instance can serve any number of calls; the snapshot
    /// files it writes are shared by everything that uses the same folder.
    /// </summary>
    public class DashboardHelper
    {
        /// <summary>
        /// Trimmed folder path. GetDBPath, GetActionDBpath and the snapshot paths append file names
        /// to it with plain concatenation, so it needs a trailing directory separator for those
        /// files to land inside the folder.
        /// </summary>
        private string mDataPath;

        public string DataPath
        {
            get { return mDataPath; }
        }

        /// <summary>
        /// The Constructor
        /// </summary>
        /// <param name="DataPath">Path of the database files</param>
        public DashboardHelper(string DataPath)
        {
            // A null DataPath throws here, because Trim is called on it.
            mDataPath = DataPath.Trim();
        }

        public SQLiteConnection GetWMHistoryConnection(DateTime ConnectionDate, int isReading, DateTime SnapshotLockTime)
        {
            SQLiteConnection wmHistoryCon = null;
            try
            {
                // DBname is used only in the warning text; the file that is actually opened is the
                // snapshot path built on the next line.
                string DBname = "WMHistory" + ConnectionDate.ToString("yyyyMMdd") + ".db";
                // The snapshot is always taken from today's history file (CreateHistoryDBSnapshot
                // uses DateTime.Today), whatever ConnectionDate is. If today's file is missing,
                // the snapshot method returns an empty string, Path.Combine gives back the folder
                // itself, and the File.Exists check below fails.
                string DBPath = Path.Combine(mDataPath, CreateHistoryDBSnapshot(isReading, SnapshotLockTime));

                // File.Exists is false for a directory or a failed copy, so in those cases no
                // connection is opened and a warning is logged.
                if (File.Exists(DBPath))
                {
                    wmHistoryCon = new SQLiteConnection(Helpers.BuildSQLiteConnectionString(DBPath));
                    wmHistoryCon.Open();
                }
                else
                    DebugHelper.LogWarning(DBname + " does not exist!", "LANDETRO.WebMonitor.DataHandler");
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }

            // Null when the file is missing or opening failed; callers must check for null, and
            // the query methods below treat a null connection as "no data".
            return wmHistoryCon;
        }

        /// <summary>
        /// Creates a SQLite connection for the WMHistory database of a specific day
        /// </summary>
        /// <param name="ConnectionDate">Date of the connection</param>
        /// <returns>WMHistory database connection if it is successfully opened</returns>
        public SQLiteConnection GetWMHistoryConnection(DateTime ConnectionDate)
        {
            SQLiteConnection wmHistoryCon = null;
            try
            {
                string DBname = "WMHistory" + ConnectionDate.ToString("yyyyMMdd") + ".db";
                // Same as the overload above, but the snapshot reuse inputs come from the shared
                // DBCounter values (DbHandleCount as isReading, SnapshotLockTime as the last read
                // time), not from the caller.
                string DBPath = Path.Combine(mDataPath, CreateHistoryDBSnapshot(DBCounter.DbHandleCount,DBCounter.SnapshotLockTime));
                if (File.Exists(DBPath))
                {
                    wmHistoryCon = new SQLiteConnection(Helpers.BuildSQLiteConnectionString(DBPath));
                    wmHistoryCon.Open();
                }
                else
                    DebugHelper.LogWarning(DBname + " does not exist!", "LANDETRO.WebMonitor.DataHandler");
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }

            return wmHistoryCon;
        }

        /// <summary>
        /// Creates a SQLite connection for the WMAction database of a specific day
        /// </summary>
        /// <param name="ConnectionDate">Date of the connection</param>
        /// <returns>WMAction database connection if it is successfully opened</returns>
        public SQLiteConnection GetWMActionConnection(DateTime ConnectionDate)
        {
            SQLiteConnection wmActionCon = null;
            try
            {
                string DBname = "WMAction" + ConnectionDate.ToString("yyyyMMdd") + ".db";
                // The action snapshot also always comes from today's WMAction file, refreshed when
                // it is more than 15 seconds old; ConnectionDate only names the file in the
                // warning.
                string DBPath = Path.Combine(mDataPath, CreateActionDBSnapshot());
                

                if (File.Exists(DBPath))
                {
                    wmActionCon = new SQLiteConnection(Helpers.BuildSQLiteConnectionString(DBPath));
                    wmActionCon.Open();
                }
                else
                    DebugHelper.LogWarning(DBname + " does not exist!", "LANDETRO.WebMonitor.DataHandler");
                
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }

            return wmActionCon;
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        /// <param name="Connection">Connection which must be closed</param>
        public void CloseConnection(SQLiteConnection Connection)
        {
            try
            {
                // Close is skipped on an already closed connection, but Dispose always runs. A
                // null argument throws inside the try and is only logged.
                if (Connection.State != ConnectionState.Closed)
                {
                    Connection.Close();
                }
                Connection.Dispose();

            }
            catch ( Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Returns the total hits and total bandwidth of a certain day
        /// </summary>
        /// <param name="currentDate">Database date</param>
        /// <param name="totalHits">(out) Total hits</param>
        /// <param name="totalBandwidth">(out) Total bandwidth</param>
        private void GetTableData(DateTime currentDate, out long totalHits, out long totalBandwidth)
        {
            // Both outputs start at zero, so a missing file or any error (caught below) reports
            // zero hits and zero bandwidth for that day.
            totalHits = 0;
            totalBandwidth = 0;

            try
            {
                String todayDate = currentDate.ToString("yyyyMMdd");

                string DBname = "WMHistory" + todayDate + ".db";

                // Opens the day's own file directly, not a snapshot; GetDataTables uses this only
                // for past days.
                string DBPath = Path.Combine(mDataPath, DBname);
                DebugHelper.LogInfo("Database path: " + DBPath, "LANDETRO.WebMonitor.DataHandler");
                if (File.Exists(DBPath))
                {
                    SQLiteConnection wmHistoryCon = new SQLiteConnection(Helpers.BuildSQLiteConnectionString(DBPath));
                    wmHistoryCon.Open();

                    totalHits = GetTotalHits(wmHistoryCon);
                    totalBandwidth = GetTotalBandwidth(wmHistoryCon);


                    wmHistoryCon.Close();
                    wmHistoryCon.Dispose();
                }
                else
                {
                    DebugHelper.LogWarning(DBname + " does not exist!", "LANDETRO.WebMonitor.DataHandler");
                    totalHits = 0;
                    totalBandwidth = 0;
                }
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
        }

  

        /// <summary>
        /// Returns the Hits and Bandwidth for the last 30 days
        /// </summary>
        public DataTable[] GetDataTables(SQLiteConnection WMHistoryConnection)
        {
            // Element 0 is the hits table and element 1 the bandwidth table. If an exception
            // escapes, both stay null because they are assigned only at the end.
            DataTable[] result = new DataTable[2];
            try
            {
                DataTable HitTable = new DataTable();
                HitTable.Columns.Add("myhits",typeof(long));
                HitTable.Columns.Add("mydate");

                DataTable BandwidthTable = new DataTable();
                BandwidthTable.Columns.Add("mybandwidth",typeof(double));
                BandwidthTable.Columns.Add("mydate");

                // The window is today plus the 29 days before it. The past days come from the XML
                // cache or from the daily files, and today's row always comes last, from the
                // connection passed in.
                DateTime startRange = DateTime.Now.AddDays(-29);
                DateTime endRange = DateTime.Now;
                DateTime startedDate = DateTime.Today;
                String   todayDate;
                String DBname;
                String dayDBPath;
                String formattedDate;


                long totalHits = 0;
                long totalBW = 0;

                TimeSpan range = endRange.Subtract(startRange);

                DebugHelper.LogInfo("Date From: " + startRange.ToString(), "LANDETRO.WebMonitor.DataHandler");
                DebugHelper.LogInfo("Date To: " + endRange.ToString(), "LANDETRO.WebMonitor.DataHandler");
                DebugHelper.LogInfo("Rage of  " + range.Days.ToString() + " days.", "LANDETRO.WebMonitor.DataHandler");
                
                // PastDaysTotal.xml caches one Day element (Date, Hits, Bandwidth) per past day.
                // Dates are written with ToShortDateString and read back with Convert.ToDateTime,
                // so both depend on the current culture.
                String DBPath = Path.Combine(mDataPath, "PastDaysTotal.xml");

                //if there is an xml file,proceed normally..
                if (File.Exists(DBPath))
                {
                    XmlDocument exportedDataXml;
                    // XmlResolver is set to null on both the reader and the document, so external
                    // DTDs and entities are not fetched while loading.
                    using (XmlTextReader tmpReader = new XmlTextReader(DBPath))
                    {
                        tmpReader.XmlResolver = null;
                        exportedDataXml = new XmlDocument();
                        exportedDataXml.XmlResolver = null;
                        exportedDataXml.Load(tmpReader);
                        tmpReader.Close();
                    }

                    //start checking the XML date..
                    for (int i = 0; i < exportedDataXml.DocumentElement.ChildNodes.Count; i++)
                    {
                        // startedDate is set before the range test. After the loop it therefore
                        // holds the date of the last Day element read, even if that element was
                        // removed, and the fill-in below continues from that date.
                        startedDate = Convert.ToDateTime(exportedDataXml.DocumentElement.ChildNodes[i].Attributes["Date"].Value);
                        // Keeps only dates from startRange up to yesterday. Elements older than
                        // the window, and any element for today, are dropped from the document,
                        // which is saved later in this method.
                        if (startedDate.Date < startRange.Date || startedDate.Date >= endRange.Date)
                        {
                            exportedDataXml.DocumentElement.RemoveChild(exportedDataXml.DocumentElement.ChildNodes[i]);
                            // RemoveChild shifts the later siblings down by one, so the index is
                            // stepped back to examine the element that moved into slot i.
                            i--;
                        }
                        else
                        {
                            DataRow row1 = HitTable.NewRow();
                            row1["myhits"] = Convert.ToDouble(exportedDataXml.DocumentElement.ChildNodes[i].Attributes["Hits"].Value);
                            row1["mydate"] = exportedDataXml.DocumentElement.ChildNodes[i].Attributes["Date"].Value;
                            HitTable.Rows.Add(row1);

                            DataRow row2 = BandwidthTable.NewRow();
                            row2["mybandwidth"] = Convert.ToDouble(exportedDataXml.DocumentElement.ChildNodes[i].Attributes["Bandwidth"].Value);
                            row2["mydate"] = exportedDataXml.DocumentElement.ChildNodes[i].Attributes["Date"].Value;
                            BandwidthTable.Rows.Add(row2);
                        }
                    }

                    //if there is no record in the xml 
                    if (exportedDataXml.DocumentElement.ChildNodes.Count == 0)
                        startedDate = DateTime.Now.AddDays(-29);

                    //Get data for dates that don't exist in Xml
                    if (startedDate.Date < endRange.Date.AddDays(-1))
                    {
                        // Adds the days after startedDate up to yesterday. Example with today = D
                        // and the last cached day D-3: it adds D-2 and D-1, then steps to D, which
                        // the check below skips, and the loop ends. If the cache was empty,
                        // startedDate is D-29 and the first day added is D-28.
                        while (startedDate.Date <= endRange.Date.AddDays(-1))
                        {
                            startedDate = startedDate.AddDays(1);
                            // Today is excluded from the cache because its totals are still
                            // changing; today is appended separately from the live connection
                            // further down.
                            if (startedDate.ToShortDateString() != endRange.ToShortDateString())
                            {
                                GetTableData(startedDate, out totalHits, out totalBW);

                                XmlNode newNode = exportedDataXml.CreateNode(XmlNodeType.Element, "Day", "");

                                XmlAttribute newAttr = exportedDataXml.CreateAttribute("Date");
                                newAttr.Value = startedDate.ToShortDateString();
                                newNode.Attributes.Append(newAttr);

                                newAttr = exportedDataXml.CreateAttribute("Hits");
                                newAttr.Value = totalHits.ToString();
                                newNode.Attributes.Append(newAttr);

                                newAttr = exportedDataXml.CreateAttribute("Bandwidth");
                                newAttr.Value = totalBW.ToString();
                                newNode.Attributes.Append(newAttr);

                                exportedDataXml.DocumentElement.AppendChild(newNode);
                                
                                DataRow row1 = HitTable.NewRow();
                                row1["myhits"] = totalHits;
                                row1["mydate"] = startedDate.ToShortDateString();
                                HitTable.Rows.Add(row1);

                                DataRow row2 = BandwidthTable.NewRow();
                                row2["mybandwidth"] = totalBW;
                                row2["mydate"] = startedDate.ToShortDateString();
                                BandwidthTable.Rows.Add(row2);
                            }

                        }
                    }

                    // Writes back the pruned and extended document, so the next call needs to
                    // reopen only days that are still missing.
                    exportedDataXml.Save(DBPath);

                }
                else
                {
                    //Format the Hits table that will be used for the graph
                    for (int i = 0; i < range.Days; i++)
                    {
                        // With range.Days equal to 29 this walks D-29 through D-1, so the first
                        // build covers the full window except today.
                        startedDate = startRange.AddDays(i);
                        todayDate = startedDate.ToString("yyyyMMdd");
                        formattedDate = startedDate.ToShortDateString();

                        DBname = "WMHistory" + todayDate + ".db";

                        dayDBPath = Path.Combine(mDataPath, DBname);
                        DebugHelper.LogInfo("Database path: " + dayDBPath, "LANDETRO.WebMonitor.DataHandler");
                        if (File.Exists(dayDBPath))
                        {
                            SQLiteConnection wmHistoryCon = new SQLiteConnection(Helpers.BuildSQLiteConnectionString(dayDBPath));
                            wmHistoryCon.Open();
                            totalHits = GetTotalHits(wmHistoryCon);
                            totalBW = GetTotalBandwidth(wmHistoryCon);
                            wmHistoryCon.Close();
                            wmHistoryCon.Dispose();
                        }
                        else
                        {
                            DebugHelper.LogWarning(DBname + " does not exist!", "LANDETRO.WebMonitor.DataHandler");
                            totalHits = 0;
                            totalBW = 0;
                        }

                        DataRow row1 = HitTable.NewRow();
                        row1["myhits"] = totalHits;
                        row1["mydate"] = formattedDate;
                        HitTable.Rows.Add(row1);

                        DataRow row2 = BandwidthTable.NewRow();
                        row2["mybandwidth"] = totalBW;
                        row2["mydate"] = formattedDate;
                        BandwidthTable.Rows.Add(row2);
                    }

                    // XmlTextWriter with a null encoding writes UTF-8. The cache has the same Day
                    // layout that the branch above reads.
                    XmlTextWriter xmlout = new XmlTextWriter(DBPath,null);
                    xmlout.WriteStartDocument();
                    xmlout.WriteStartElement("DayList");

                    for (int i = 0; i < HitTable.Rows.Count; i++)
                    {
                        // Drops any row dated today, so today is never cached; the rows built just
                        // above stop at yesterday.
                        if (!HitTable.Rows[i]["mydate"].ToString().Equals(endRange.ToShortDateString()))
                        {
                            xmlout.WriteStartElement("Day");
                            xmlout.WriteAttributeString("Date", HitTable.Rows[i]["mydate"].ToString());
                            xmlout.WriteAttributeString("Hits", HitTable.Rows[i]["myhits"].ToString());
                            xmlout.WriteAttributeString("Bandwidth", BandwidthTable.Rows[i]["mybandwidth"].ToString());
                            xmlout.WriteEndElement();
                        }
                    }

                    xmlout.WriteEndElement();
                    xmlout.WriteEndDocument();
                    xmlout.Close();
                }

                // Today's totals come from the connection the caller passed, normally the snapshot
                // opened by GetWMHistoryConnection, and are added as the last row of both tables.
                totalHits = GetTotalHits(WMHistoryConnection);
                totalBW = GetTotalBandwidth(WMHistoryConnection);

                DataRow row01 = HitTable.NewRow();
                row01["myhits"] = totalHits;
                row01["mydate"] = endRange.ToShortDateString();
                HitTable.Rows.Add(row01);

                DataRow row02 = BandwidthTable.NewRow();
                row02["mybandwidth"] = totalBW;
                row02["mydate"] = endRange.ToShortDateString();
                BandwidthTable.Rows.Add(row02);

                // Both tables have the same number of rows in the same date order, so row i of
                // each refers to the same day.
                result[0] = HitTable;
                result[1] = BandwidthTable;                
                
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return result;
        }




        /// <summary>
        /// Sums sites.hits over the whole database file. An empty sites table makes SUM return
        /// NULL, so the cast below throws and the catch leaves the result at 0.
        /// </summary>
        private long GetTotalHits(SQLiteConnection DBConnection)
        {
            long result = 0;
            try
            {
                string strSQL = "select sum(hits) as myhits from sites";

                SQLiteCommand selCommand = new SQLiteCommand(strSQL, DBConnection);

                // The cast needs SQLite's integer SUM, which System.Data.SQLite returns as Int64;
                // any other result type also ends in the catch, with 0 returned.
                result = (long)selCommand.ExecuteScalar();
                selCommand.Dispose();
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }

            return result;
        }



        /// <summary>
        /// Same pattern as GetTotalHits, using sites.bytesin; an empty table or a cast failure
        /// returns 0.
        /// </summary>
        private long GetTotalBandwidth(SQLiteConnection DBConnection)
        {
            long result = 0;
            try
            {
                string strSQL = "select sum(bytesin) as mybandwidth from sites";

                SQLiteCommand selCommand = new SQLiteCommand(strSQL, DBConnection);

                result = (long)selCommand.ExecuteScalar();
                selCommand.Dispose();
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }

            return result;
        }


        /// <summary>
        /// Returns the hits and bandwidth for each hour of the day
        /// </summary>
        /// <param name="WMHistoryConnection">Connection to the WMHistory database</param>
        /// <returns>DataTable with one row per hour</returns>
        public DataTable GetTodayHitsAndBandwidth(SQLiteConnection WMHistoryConnection){            
            // The three columns are added before the null check, so a null connection still
            // returns an empty table with the expected schema.
            DataTable retVal = new DataTable();
            try
            {
                retVal.Columns.Add("hits", typeof(double));
                retVal.Columns.Add("bandwidth", typeof(double));
                retVal.Columns.Add("hour", typeof(Int32));
                
                if (WMHistoryConnection != null)
                {
                    String cmdstr = "select dailyusage, dailybandwidth from sites";

                    SQLiteCommand dailyCommand = new SQLiteCommand(cmdstr, WMHistoryConnection);

                    SQLiteDataReader reader = dailyCommand.ExecuteReader();

                    // hits1 has 24 × 12 = 288 slots, summed over every site row, and each run of
                    // 12 consecutive slots becomes one hour. hits2 holds twice as many values,
                    // read from the bandwidth blob.
                    long[] hits1 = new long[24 * 12];
                    long[] hits2 = new long[24 * 12 * 2];
                    long[] bandwidth1 = new long[24 * 12];

                    while (reader.Read())
                    {
                        // Each row's blobs must hold at least 288 UInt32 values (usage) and 576
                        // UInt32 values (bandwidth), read little-endian by BinaryReader. A shorter
                        // blob or a NULL column throws, the catch ends processing, and no hour
                        // rows are added.
                        byte[] hitData = (byte[])reader["dailyusage"];
                        byte[] bwData = (byte[])reader["dailybandwidth"];

                        Stream hitstr = new MemoryStream(hitData);
                        BinaryReader hitr = new BinaryReader(hitstr);

                        for (int i = 0; i <= 24*12 - 1; i++)
                        {
                            hits1[i] = hits1[i] + hitr.ReadUInt32();
                        }

                        Stream bwstr = new MemoryStream(bwData);
                        BinaryReader bwr = new BinaryReader(bwstr);
                        // The bandwidth blob is read as 576 values; only the even-indexed ones are
                        // used below.
                        for (int i = 0; i <= 24*12*2 - 1; i++)
                        {
                            hits2[i] = hits2[i] + bwr.ReadUInt32();
                        }

                        bwr.Close();
                        bwstr.Close();
                    }

                    reader.Close();
                    dailyCommand.Dispose();

                    int k = 0;
                    int i2 = 0;
                    // Copies values 0, 2, 4 … 574 of hits2 into bandwidth1[0..287], one per slot,
                    // so each slot uses the first value of its pair and the odd-indexed values are
                    // ignored.
                    for (i2 = 0; i2 <= 24*12*2-1; i2++)
                    {
                        if (i2 % 2 == 0)
                        {
                            bandwidth1[k] = hits2[i2];
                            k = k + 1;
                        }
                    }
                    long onlyHits = 0;

                    long onlyBandwidth = 0;
                    int index = 0;

                    // j is 1-based so that j % 12 == 0 marks the end of each hour. For example, if
                    // slots 0–11 each hold 3 hits, the row for hour 0 has 36; there are 24 rows,
                    // for hours 0 through 23.
                    for (int j = 1; j <= 24*12; j++)
                    {
                        onlyHits = onlyHits + hits1[j - 1];
                        onlyBandwidth = onlyBandwidth + bandwidth1[j - 1];
                        if (j % 12 == 0)
                        {
                            DataRow row = retVal.NewRow();
                            row["hits"] = onlyHits;
                            row["bandwidth"] = onlyBandwidth;
                            row["hour"] = index;
                            retVal.Rows.Add(row);

                            onlyHits = 0;
                            onlyBandwidth = 0;
                            index++;
                        }
                    }
                }
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return retVal;
        }

		
        /// <summary>
        /// Returns the top 5 categories by number of sites and by bandwidth
        /// </summary>
        /// <param name="WMHistoryConnection">Connection to WMHistory database</param>
        /// <returns>DataTables with the categories by hits and by bandwidth</returns>
        public DataTable[] GetTopCategories(SQLiteConnection WMHistoryConnection)
        {
            // Hits and Bandwidth are assigned even when the connection is null, so callers then
            // get two empty tables. If a query throws, both entries stay null.
            DataTable[] result = new DataTable[2];
            try
            {
                DataTable Hits = new DataTable();
                Hits.Columns.Add("hits", typeof(Int64));
                Hits.Columns.Add("category", typeof(String));
                DataTable Bandwidth = new DataTable();
                Bandwidth.Columns.Add("bandwidth", typeof(Int64));
                Bandwidth.Columns.Add("category", typeof(String));
                
                if (WMHistoryConnection != null)
                {
                    // Ranks the siteinfo values by the number of distinct site names in each and
                    // keeps the top five, largest first. The "hits" column here counts sites, not
                    // requests.
                    string SQLString = "select count(distinct sites.name) as hits, sites.siteinfo as category from sites group by sites.siteinfo order by hits desc limit 5";
                    
                    using (SQLiteCommand DataCommand = new SQLiteCommand(SQLString, WMHistoryConnection))
                    {               
                        using (SQLiteDataReader DataReader = DataCommand.ExecuteReader())
                        {
                            while (DataReader.Read())
                            {
                                DataRow row = Hits.NewRow();
                                row["category"] = DataReader["category"];
                                row["hits"] = DataReader["hits"];
                                Hits.Rows.Add(row);
                            }
                            DataReader.Close();
                        }
                        DataCommand.Dispose();
                    }
                    // Joins access to sites through siteROWID and sums bytesin per siteinfo,
                    // keeping the five largest, largest first. Sites with no access rows do not
                    // appear.
                    SQLString = "select sites.siteinfo as category, sum(access.bytesin) as bandwidth from access, sites where access.siteROWID = sites.rowid group by sites.siteinfo order by bandwidth desc limit 5";
                    
                    using (SQLiteCommand DataCommand = new SQLiteCommand(SQLString, WMHistoryConnection))
                    {
                        using (SQLiteDataReader DataReader = DataCommand.ExecuteReader())
                        {
                            while (DataReader.Read())
                            {
                                DataRow row = Bandwidth.NewRow();
                                row["category"] = DataReader["category"];
                                row["bandwidth"] = DataReader["bandwidth"];
                                Bandwidth.Rows.Add(row);
                            }
                            DataReader.Close();
                        }
                        DataCommand.Dispose();
                    }
                }
                result[0] = Hits;
                result[1] = Bandwidth;
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return result;
        }		

        
        
        /// <summary>
        /// Returns the top 5 categories that were blocked
        /// </summary>
        /// <param name="WMActionConnection">Connection to WMAction database</param>
        /// <returns>DataTable with the blocked categories</returns>
        public DataTable GetTopBlockedCategories(SQLiteConnection WMActionConnection)
        {
            // Columns are predefined so that Fill maps the query's category and catcount by name
            // and a null connection still returns the schema.
            DataTable result = new DataTable();
            try
            {
                result.Columns.Add("category",typeof(String));
                result.Columns.Add("catcount",typeof(Int64));

                if (WMActionConnection != null)
                {
                    // The inner query picks the five categories with the most access_event rows
                    // where webgrade > 0; the outer query reverses them, so the table lists those
                    // five from smallest to largest count.
                    string SQLString = "select category, catcount from (select category, count(category) as catcount from access_event where webgrade > 0 group by category order by catcount desc limit 5) order by catcount asc";

                    SQLiteDataAdapter DSDataAdapter = new SQLiteDataAdapter(SQLString, WMActionConnection);
                    DSDataAdapter.Fill(result);
                }
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return result;
        }

        /// <summary>
        /// Returns the last five blocked requests that were blocked
        /// </summary>
        /// <param name="WMActionConnection">Connection to WMAction.db</param>
        /// <returns>DataTable with info</returns>
        public DataTable[] GetLastBlockedRequestsThreats(SQLiteConnection WMActionConnection)
        {
            // Both tables are assigned only after both queries succeed, so any exception, such as
            // a NULL value in a read column, leaves both entries null.
            DataTable[] result = new DataTable[2];
            try
            {
                DataTable Blocked_Cat_Requests = new DataTable();
                Blocked_Cat_Requests.Columns.Add("User");
                Blocked_Cat_Requests.Columns.Add("IP");
                Blocked_Cat_Requests.Columns.Add("Category");
                Blocked_Cat_Requests.Columns.Add("Time");

                DataTable Blocked_Sec_Threats = new DataTable();
                Blocked_Sec_Threats.Columns.Add("User");
                Blocked_Sec_Threats.Columns.Add("IP");
                Blocked_Sec_Threats.Columns.Add("Threat/Virus");
                Blocked_Sec_Threats.Columns.Add("Time");

                if (WMActionConnection != null)
                {
                    // Picks the five latest access_event rows with webgrade > 0. timeinday is an
                    // integer time of day, so this ordering is within the single day that the
                    // database covers.
                    string cmdstr = "select user, ip, category, timeinday from access_event where webgrade > 0 order by timeinday desc limit 5";

                    SQLiteCommand selCommand = new SQLiteCommand(cmdstr, WMActionConnection);
                    SQLiteDataReader selReader = selCommand.ExecuteReader();


                    if (selReader.HasRows)
                    {
                        while (selReader.Read())
                        {
                            DataRow row = Blocked_Cat_Requests.NewRow();
                            string user = selReader.GetString(0);
                            // Entries whose user text contains a dotted IPv4 address anywhere are
                            // shown as "Unresolved"; the address itself still appears in the IP
                            // column.
                            row["User"] = IsIPAddress(user) ? "Unresolved" : user;
                            row["IP"] = selReader.GetString(1);
                            row["Category"] = selReader.GetString(2);
                            // timeinday is read as Int32 and formatted as HH:MM:SS by
                            // GetFormattedTime.
                            Int32 tm = selReader.GetInt32(3);
                            row["Time"] = GetFormattedTime(tm);

                            Blocked_Cat_Requests.Rows.Add(row);
                        }
                    }
                    else
                        DebugHelper.LogInfo("No rows returned for Last Blocked Requests ", "LANDETRO.WebMonitor.DataHandler");

                    selReader.Close();

                    // A row counts as a threat if any of the four flags (downloadcontrol,
                    // kaspersky, norman, antiphishing) is above zero; description fills the
                    // Threat/Virus column.
                    cmdstr = "select user, ip, description, timeinday from access_event where downloadcontrol > 0 or kaspersky > 0 or norman > 0 or antiphishing > 0 order by timeinday desc limit 5";

                    selCommand = new SQLiteCommand(cmdstr, WMActionConnection);
                    selReader = selCommand.ExecuteReader();

                    if (selReader.HasRows)
                    {
                        while (selReader.Read())
                        {
                            DataRow row = Blocked_Sec_Threats.NewRow();
                            string user = selReader.GetString(0);
                            row["User"] = IsIPAddress(user) ? "Unresolved" : user;
                            row["IP"] = selReader.GetString(1);
                            row["Threat/Virus"] = selReader.GetString(2);
                            Int32 tm = selReader.GetInt32(3);
                            row["Time"] = GetFormattedTime(tm);
                            Blocked_Sec_Threats.Rows.Add(row);
                        }
                    }
                    else
                        DebugHelper.LogInfo("No rows returned for Last Blocked Security Threats ", "LANDETRO.WebMonitor.DataHandler");
                    selReader.Close();

                    selCommand.Dispose();

                }
                result[0] = Blocked_Cat_Requests;
                result[1] = Blocked_Sec_Threats;

            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return result;
        }

        /// <summary>
        /// Returns the total hits and bandwidth for a selected day
        /// </summary>
        /// <param name="WMHistoryConnection">Connection to WMHistory database</param>
        /// <returns>Array with hits and bandwidth</returns>
        public long[] GetSums(SQLiteConnection WMHistoryConnection)
        {
            // sum[0] holds the total hits and sum[1] the total bytes in, both taken from the users
            // table; both stay 0 on a null connection or an error.
            long[] sum = new long[2];
            try
            {
                if (WMHistoryConnection != null)
                {
                    // An aggregate without GROUP BY always returns exactly one row, so HasRows is
                    // true even when users is empty and the loop runs once.
                    string cmdstr = "select sum(hits) as sumhits, sum(bytesin) as sumbytesin from users";

                    SQLiteCommand selCommand = new SQLiteCommand(cmdstr, WMHistoryConnection);
                    SQLiteDataReader selReader = selCommand.ExecuteReader();

                    if (selReader.HasRows)
                    {
                        while (selReader.Read())
                        {
                            sum[0] = selReader.GetInt64(0);
                            sum[1] = selReader.GetInt64(1);
                        }
                    }
                    else
                        DebugHelper.LogInfo("No rows returned for GetSums", "LANDETRO.WebMonitor.DataHandler");

                    selReader.Close();

                    selCommand.Dispose();

                }
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return sum;
        }


        /// <summary>
        /// Converts an Int32 to Time
        /// </summary>
        /// <param name="TimeValue">Time in Int32</param>
        /// <returns>Formatted string with time (HH:MM:SS)</returns>
        private String GetFormattedTime(Int32 TimeValue)
        {
            String time = String.Empty;
            try
            {
                // Left-pads with six zeros and keeps the last six characters. Example: 93015
                // becomes "00000093015", then "093015", giving "09:30:15". Values above 999999
                // lose their leading digits, so 1234567 gives "23:45:67".
                String timestamp = "000000" + TimeValue.ToString();
                timestamp = timestamp.Substring((timestamp.Length - 6), 6);

                string seconds = timestamp.Substring((timestamp.Length) - 2, 2);

                string minutes = timestamp.Substring((timestamp.Length) - 4, 2);
                // Removing the last four characters of the six-character string leaves its first
                // two, the hours.
                string hours = timestamp.Remove((timestamp.Length) - 4, 4);

                time = String.Format("{0}:{1}:{2}", hours, minutes, seconds);
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return time;
        }
  
		/// <summary>
        /// Checks if the string passed is a valid IP Address
        /// </summary>
        /// <param name="IPAddress">String to check</param>
        /// <returns>True if the string is a valid IP Address</returns>
        private bool IsIPAddress(string IPAddress)
        {
            Regex rx = new Regex(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
            // A null argument throws from Trim; this method has no catch of its own, so the
            // caller's handler deals with it.
            return rx.IsMatch(IPAddress.Trim());            
        }       
	
		
        /// <summary>
        /// Creates snapshot of WMAction database, if necessary
        /// </summary>
        /// <returns>Path to snapshot database</returns>
        private String CreateActionDBSnapshot()
        {
            String snpDB = null;
            DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.DataHandler");
            try
            {
                // Always snapshots today's action file. The result is an empty string if that file
                // does not exist, or null only if the call below throws.
                DateTime currentDate = DateTime.Today;
                snpDB = GetSnapshotActionDBPath(currentDate);
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return snpDB;
        }

       
        /// <summary>
        /// Creates snapshot of WMHistory database, if necessary
        /// </summary>
        /// <returns>Path to snapshot database</returns>
        private String CreateHistoryDBSnapshot(int isReading, DateTime SnapshotLockTime)
        {
            String snpDB = null;
            DebugHelper.LogInfo("Called at " + DateTime.Now.ToLongTimeString(), "LANDETRO.WebMonitor.DataHandler");
            try
            {
                // Always snapshots today's history file, and passes through the caller's reading
                // flag and last read time to decide whether the current copy can be reused.
                DateTime currentDate = DateTime.Today; 
                snpDB = GetSnapshotHistoryDBPath(currentDate, isReading,SnapshotLockTime);
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return snpDB;
        }
       
        /// <summary>
        /// Gets path of WMHistory database file
        /// </summary>
        public String GetDBPath(DateTime Date)
        {
            String Path = "";

            // Example: mDataPath "data/" gives "data/WMHistory" followed by the date as yyyyMMdd
            // and ".db".
            Path = mDataPath + "WMHistory" + Date.ToString("yyyyMMdd") + ".db";

            return Path;
        }

        /// <summary>
        /// Gets path of WMAction database file
        /// </summary>
        public String GetActionDBpath(DateTime Date)
        {
            String Path = "";

            // Built the same way as GetDBPath but with the "WMAction" prefix; it relies on the
            // same trailing separator in mDataPath.
            Path = mDataPath + "WMAction" + Date.ToString("yyyyMMdd") + ".db";

            return Path;
        }	
		
        /// <summary>
        /// Creates, if necessary, a snapshot of the database for selects
        /// </summary>
        /// <returns>Path of the new snapshot file</returns>
        public String GetSnapshotActionDBPath(DateTime Date)
        {
            // Stays empty when the day's action file is missing, which callers then see as a path
            // that does not exist.
            String Snapshot = String.Empty;
            DateTime startCheck = System.DateTime.Now;
            DebugHelper.LogInfo("GetSnapshotActionDBPath() called at " + startCheck.ToLongTimeString() + " p_Date = " + Date.ToUniversalTime(), "LANDETRO.WebMonitor.DataHandler");
            try
            {
                String dbPath = GetActionDBpath(Date);
                if (File.Exists(dbPath))
                {
                    // The snapshot path is set before any copy, so if a copy fails it is still
                    // returned, pointing at the older snapshot.
                    Snapshot = mDataPath + "actionSnapshot.db";
                    if (File.Exists(Snapshot))
                    {
                        DebugHelper.LogInfo("Snapshot exists.", "LANDETRO.WebMonitor.DataHandler");
                        FileInfo fi = new FileInfo(Snapshot);
                        // Recopies when the snapshot is more than 15 seconds old, or more than 15
                        // seconds in the future (for example after the clock moved back);
                        // otherwise the existing copy is reused.
                        if (fi.LastWriteTime < System.DateTime.Now.AddSeconds(-15) || fi.LastWriteTime > System.DateTime.Now.AddSeconds(15))
                        {
                            DebugHelper.LogInfo("Expired snapshot - creating new.", "LANDETRO.WebMonitor.DataHandler");
                            File.Copy(dbPath, Snapshot, true);
                            FileInfo fi2 = new FileInfo(Snapshot);
                            // The copy is stamped with the current time so the 15-second age test
                            // measures time since copying rather than the source file's own write
                            // time.
                            fi2.LastWriteTime = System.DateTime.Now;
                        }
                        else
                        {
                            DebugHelper.LogInfo("Same snapshot can be used.", "LANDETRO.WebMonitor.DataHandler");
                        }
                    }
                    else
                    {
                        DebugHelper.LogInfo("No snapshot exists - creating new.", "LANDETRO.WebMonitor.DataHandler");
                        File.Copy(dbPath, Snapshot, true);
                        FileInfo fi2 = new FileInfo(Snapshot);
                        fi2.LastWriteTime = System.DateTime.Now;
                    }
                }
                startCheck = System.DateTime.Now;
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }
            return Snapshot;
        }       

        /// <summary>
        /// Creates, if necessary, a snapshot of the database for selects
        /// </summary>
        /// <returns>Path of the new snapshot file</returns>
        public String GetSnapshotHistoryDBPath(DateTime Date, int isReading, DateTime lastReadTime)
        {
            // Stays empty when today's history file is missing; otherwise it becomes the shared
            // snapshot.db path, whether or not the copy below succeeds.
            String Snapshot = String.Empty;
            DateTime startCheck = System.DateTime.Now;
            DebugHelper.LogInfo("GetSnapshotDBPath() called at " + startCheck.ToLongTimeString() + " p_Date = " + Date.ToUniversalTime(), "LANDETRO.WebMonitor.DataHandler");
            try
            {                
                String dbPath = GetDBPath(Date);

                // All three branches below write to the same snapshot.db, which every history
                // connection on this data folder opens.
                if (File.Exists(dbPath))
                {
                    Snapshot = mDataPath + "snapshot.db";
                    if (File.Exists(Snapshot))
                    {
                        bool timeHasBeenCorrected = false;
                        FileInfo fi = new FileInfo(Snapshot);

                        // Refreshing is allowed if either the caller's last read time or the
                        // snapshot's own write time is more than five minutes old.
                        if (lastReadTime < System.DateTime.Now.AddMinutes(-5))
                            timeHasBeenCorrected = true;
                        if (!timeHasBeenCorrected)
                            if (fi.LastWriteTime < System.DateTime.Now.AddMinutes(-5))
                                timeHasBeenCorrected = true;

                        // With isReading nonzero, both times within five minutes, the existing
                        // snapshot is returned untouched, however old it is. Example: isReading 2,
                        // last read one minute ago, snapshot three minutes old, so no copy is
                        // made.
                        if (isReading == 0 || timeHasBeenCorrected)
                        {
                            DebugHelper.LogInfo("Snapshot exists.", "LANDETRO.WebMonitor.DataHandler");
                            // The allowed age is 25 seconds, or 40 seconds for snapshots over
                            // 53,000,000 bytes. Example: a 30-second-old copy is refreshed at 10
                            // MB but kept at 60 MB.
                            int sec = 25;
                            //Size is about 53 MB
                            if (fi.Length > 53000000)
                                sec = 40;
                            // As in the action version, a write time more than sec seconds in the
                            // future also forces a fresh copy.
                            if (fi.LastWriteTime < System.DateTime.Now.AddSeconds(-sec) || fi.LastWriteTime > System.DateTime.Now.AddSeconds(sec))
                            {
                                DebugHelper.LogInfo("Expired snapshot - creating new.", "LANDETRO.WebMonitor.DataHandler");

                                File.Copy(dbPath, Snapshot, true);
                                FileInfo fi2 = new FileInfo(Snapshot);
                                // The copy is stamped with the current time so both the
                                // five-minute and the sec-second age checks count from the copy,
                                // not from the live file's write time.
                                fi2.LastWriteTime = System.DateTime.Now;
                            }
                            else
                            {
                                DebugHelper.LogInfo("Same snapshot can be used.", "LANDETRO.WebMonitor.DataHandler");
                            }
                        }
                    }
                    else
                    {
                        DebugHelper.LogInfo("No snapshot exists - creating new.", "LANDETRO.WebMonitor.DataHandler");

                        // The first snapshot gets up to three copy attempts, each failure
                        // swallowed. After three failures the path is still returned, and the
                        // caller's File.Exists check decides.
                        bool snapshotGenerated = false;
                        int recCount = 0;

                        // Only this first-creation path retries; a failed refresh copy above goes
                        // straight to the outer catch, and the older snapshot stays in use.
                        while ((!snapshotGenerated) && (recCount < 3))
                        {
                            try
                            {
                                File.Copy(dbPath, Snapshot, true);

                                FileInfo fi2 = new FileInfo(Snapshot);
                                fi2.LastWriteTime = System.DateTime.Now;

                                snapshotGenerated = true;
                            }
                            catch (Exception)
                            {
                                recCount++;
                            }
                        }
                    }
                    startCheck = System.DateTime.Now;
                }
            }
            catch (Exception excp)
            {
                DebugHelper.LogError(excp, "LANDETRO.WebMonitor.DataHandler");
            }

            // Returns the snapshot path, or an empty string when today's history file is missing;
            // callers combine it with mDataPath and check that the file exists before opening it.
            return Snapshot;
        }


    }
}
