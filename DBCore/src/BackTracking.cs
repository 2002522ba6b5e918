/*
 * Moves queued rows from a Firebird history database into a reporting database, then removes them
 * from the queue tables BACKTRACKACCESS and BACKTRACKBLOCKED. StartBackTrack sets the static
 * InProgress flag and runs GetAccessTrackBackValues on a new thread. That method builds commands
 * on a second connection, reloads the shared user and category name tables, and turns each queued
 * access row into a Hashtable property bag that carries per-day user and site total times. Bags go
 * to ReportingWriter in batches, and a batch's IDs leave the queue only after its write succeeds.
 * The blocked queue is drained next in the same way unless StopCalled was set, and
 * GetBackTrackValues reports queue size and earliest date.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;
using System.ComponentModel;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using System.Collections.Generic;
using LANDETRO.WebMonitor.DataFactory;

namespace DBCore
{
    /// <summary>
    /// Each instance owns one set of prepared commands and one second connection (fbConn2), created
    /// by PrepareCmds and disposed at the end of GetAccessTrackBackValues. The name tables and
    /// InProgress are static and shared by every instance.
    /// </summary>
    public class BackTracking : IDisposable
    {
        #region Members
        /// <summary>
        /// Static, so it reflects a run started by any instance. It is set before the worker thread
        /// starts and cleared in the finally of GetAccessTrackBackValues, after the blocked stage.
        /// </summary>
        private static bool inProgress = false;

        /// <summary>
        /// Shared by all instances and rebuilt at the start of each backtrack run. Keys are user IDs as ulong, and
        /// values are user names.
        /// </summary>
        static Hashtable userTable = null;
        /// <summary>
        /// Guards assignment of userTable. FillUserHT, the reset at the start of a run and the name
        /// lookup in the access loop all lock on it.
        /// </summary>
        static object userTableLock = new object();

        /// <summary>
        /// Shared by all instances and rebuilt at the start of each backtrack run. Keys are category IDs as ulong, and
        /// values are category names.
        /// </summary>
        static Hashtable categoryTable = null;
        /// <summary>
        /// Guards resetting and filling categoryTable in GetAccessTrackBackValues and
        /// FillCategoryHT.
        /// </summary>
        static object categoryTableLock = new object();

        // Cache Common Commands
        FbCommand fbCommandUserTotalTime;
        /// <summary>
        /// Along with the user-total command above, these are built once per pass by PrepareCmds
        /// and bound to fbConn2. They are reused for every row by changing only parameter values,
        /// and Dispose releases them.
        /// </summary>
        FbCommand fbCommandSiteTotalTime;
        FbCommand fbCommandGetAVEngines;
        FbCommand fbCommandDeleteBTAccess;
        FbCommand fbCommandDeleteBTBlocked;
        /// <summary>
        /// Read once per row in both read loops. When true, the loop breaks, the leftover partial
        /// batch is neither written nor deleted, and the blocked stage is skipped, so unprocessed
        /// rows stay queued for a later run.
        /// </summary>
        bool stopCalled;
        /// <summary>
        /// Created but not opened in PrepareCmds. GetAccessTrackBackValues opens it before its read
        /// loop and closes and disposes it in its finally. The total-time lookups, engine lookups
        /// and both delete commands all run on it.
        /// </summary>
        FbConnection fbConn2;

        /// <summary>
        /// Cache mapping a user ID to that user's total minutes on the date of the current row,
        /// filled by GetUserTotalTime. Both caches are cleared whenever the access date differs
        /// from the previous row's.
        /// </summary>
        Dictionary<long, int> dUsersTime = new Dictionary<long, int>();
        /// <summary>
        /// The same kind of cache, mapping a site ID to total minutes on the current row's date,
        /// filled by GetSiteTotalTime.
        /// </summary>
        Dictionary<long, int> dSitesTime = new Dictionary<long, int>();
        #endregion

        #region Properties
        /// <summary>
        /// Static wrapper over inProgress, so a caller can check for an active run without holding
        /// an instance.
        /// </summary>
        public static bool InProgress
        {
            get { return inProgress; }
            set { inProgress = value; }
        }

        /// <summary>
        /// Setting this to true during a run ends both read loops at their next row. Nothing in
        /// this class sets it back to false, so a stopped instance also skips the blocked stage and
        /// the leftover writes on any later pass.
        /// </summary>
        public bool StopCalled
        {
            get { return stopCalled; }
            set { stopCalled = value; }
        }

        
        #endregion

        /// <summary>
        /// Double-checked locking: the outer null test avoids taking the lock once the table
        /// exists. The table is assigned before it is filled. If the query fails partway, the
        /// partial table stays until the next backtrack run reloads it.
        /// </summary>
        private void FillUserHT(FbConnection fbConn)
        {
            if (userTable == null)
            {
                lock (userTableLock)
                {
                    if (userTable == null)
                    {
                        try
                        {
                            userTable = new Hashtable();
                            string sQuery = "SELECT USERS.USERID, USERS.USERNAME FROM USERS;";
                            using (FbCommand fbCommand = new FbCommand(sQuery, fbConn))
                            {
                                using (FbDataReader fbReader = fbCommand.ExecuteReader())
                                {
                                    // Ordinals are looked up once before the loop, so each row is
                                    // read by index instead of by column name.
                                    int iUserNameOrdinal = fbReader.GetOrdinal("USERNAME");
                                    int iUserIDOrdinal = fbReader.GetOrdinal("USERID");

                                    string userName = "";

                                    while (fbReader.Read())
                                    {
                                        userName = Convert.ToString(fbReader[iUserNameOrdinal]);
                                        if (!userTable.ContainsKey(userName))
                                        {
                                            userTable.Add(Convert.ToUInt64(fbReader[iUserIDOrdinal]), userName);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors are logged and swallowed, so the caller continues with
                            // whatever rows were already added. Later lookups for IDs that were
                            // never added simply miss.
                            DebugHelper.LogError(e, "DBCore");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads CATEGORIES into the shared categoryTable, keyed by category ID as ulong, using the
        /// same double-checked pattern and partial-fill behaviour as FillUserHT. It needs a
        /// connection that is already open.
        /// </summary>
        private void FillCategoryHT(FbConnection fbConn)
        {
            if (categoryTable == null)
            {
                lock (categoryTableLock)
                {
                    if (categoryTable == null)
                    {
                        try
                        {
                            categoryTable = new Hashtable();

                            string sQuery = "SELECT CATEGORIES.CATEGORYID, CATEGORIES.CATEGORYNAME FROM CATEGORIES;";
                            using (FbCommand fbCommand = new FbCommand(sQuery, fbConn))
                            {
                                using (FbDataReader fbReader = fbCommand.ExecuteReader())
                                {
                                    int iCategoryNameOrdinal = fbReader.GetOrdinal("CATEGORYNAME");
                                    int iCategoryIDOrdinal = fbReader.GetOrdinal("CATEGORYID");

                                    string CategoryName = "";

                                    while (fbReader.Read())
                                    {
                                        CategoryName = Convert.ToString(fbReader[iCategoryNameOrdinal]);
                                        if (!categoryTable.ContainsKey(CategoryName))
                                        {
                                            categoryTable.Add(Convert.ToUInt64(fbReader[iCategoryIDOrdinal]), CategoryName);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            DebugHelper.LogError(e, "DBCore");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds fbConn2 and the five reusable commands. It must run before
        /// GetBlockedTrackBackValues, GetAVEngines, the total-time helpers or either delete helper,
        /// because they all use these fields. Each parameter is later set by index, so the order of
        /// the Parameters.Add calls fixes which value goes to which name.
        /// </summary>
        private void PrepareCmds()
        {
            fbConn2 = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
            StringBuilder sb = new StringBuilder();

            sb.Append("SELECT SUM(TOTALTIME) as TOTALMINUTES ");
            sb.Append("FROM ACCESS WHERE ACCESS.SITEID=@SITEID AND ACCESS.ACCESSDATE=@ACCESSDATE;");
            // Plain sum of TOTALTIME over every access row for the site on that date.
            fbCommandSiteTotalTime = new FbCommand(sb.ToString(), fbConn2);
            fbCommandSiteTotalTime.Parameters.Add("@ACCESSDATE", FbDbType.TimeStamp);
            fbCommandSiteTotalTime.Parameters.Add("@SITEID", FbDbType.BigInt);

            sb = new StringBuilder();

            // The per-user total counts each time slot once: rows of the same slot and date are
            // reduced to their largest TOTALTIME, then summed. Example: slot A has rows of 5 and 3
            // minutes and slot B one row of 4, giving 5 + 4 = 9 rather than 12.
            sb.Append("SELECT SUM(TOT) AS TOTALMINUTES ");
            sb.Append("FROM( ");
            sb.Append("SELECT MAX(ACCESS.TOTALTIME) AS TOT ");
            sb.Append("FROM ACCESS WHERE ACCESS.USERID=@USERID AND ACCESS.ACCESSDATE = @ACCESSDATE ");
            sb.Append("GROUP BY ACCESS.TIMESLOT, ACCESS.ACCESSDATE);");            

            fbCommandUserTotalTime = new FbCommand(sb.ToString(), fbConn2);
            fbCommandUserTotalTime.Parameters.Add("@ACCESSDATE", FbDbType.TimeStamp);
            fbCommandUserTotalTime.Parameters.Add("@USERID", FbDbType.BigInt);

            sb = new StringBuilder();

            // Lists every engine name linked to one blocked entry. GetAVEngines turns those names
            // into per-engine flags.
            sb.Append("SELECT ENGINES.ENGINENAME FROM ENGINES, ENGINEBLOCKED ");
            sb.Append("WHERE ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID ");
            sb.Append("AND ENGINEBLOCKED.BLOCKEDID=@BLOCKEDID;");
            fbCommandGetAVEngines = new FbCommand(sb.ToString(), fbConn2);
            fbCommandGetAVEngines.Parameters.Add("@BLOCKEDID", FbDbType.BigInt);

            // Deletes a whole range, every queued access ID up to and including the given one.
            // This depends on batches being read in ascending ACCESSID order.
            fbCommandDeleteBTAccess = new FbCommand("DELETE FROM BACKTRACKACCESS WHERE BACKTRACKACCESS.ACCESSID<=@ACCESSID", fbConn2);
            fbCommandDeleteBTAccess.Parameters.Add("@ACCESSID", FbDbType.BigInt);

            // Deletes a single queued blocked ID per execution. DeleteBlockedRecord runs it once
            // per ID inside one transaction.
            fbCommandDeleteBTBlocked = new FbCommand("DELETE FROM BACKTRACKBLOCKED WHERE BACKTRACKBLOCKED.BLOCKEDID=@BLOCKEDID", fbConn2);
            fbCommandDeleteBTBlocked.Parameters.Add("@BLOCKEDID", FbDbType.BigInt);

        }

        /// <summary>
        /// Returns at once while the pass continues on a new thread. InProgress is set before the
        /// thread starts, so a caller polling it right after this returns already sees true. This
        /// method does not itself check InProgress before starting.
        /// </summary>
        public void StartBackTrack()
        {
            InProgress = true;
            Thread BTThread = new Thread(new ThreadStart(this.GetAccessTrackBackValues));
            BTThread.Start();
        }

        /// <summary>
        /// recordCount is the number of queued access rows with a positive ID plus all queued
        /// blocked rows. minDate is the earliest date across both queues. With both queues empty,
        /// minDate stays at the current time.
        /// </summary>
        public static void GetBackTrackValues(out Int64 recordCount, out DateTime minDate)
        {
            recordCount = 0;
            minDate = DateTime.Now;

            using (FbConnection fbConn = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;"))
            {
                try
                {
                    string sQuery = "SELECT COUNT(BACKTRACKACCESS.ACCESSID) AS BTCOUNT FROM BACKTRACKACCESS WHERE BACKTRACKACCESS.ACCESSID > 0;";

                    fbConn.Open();

                    using (FbCommand fbCommand = new FbCommand(sQuery, fbConn))
                    {
                        recordCount = Convert.ToInt64(fbCommand.ExecuteScalar());
                    }
                    // MIN over an empty table yields NULL, which Convert.ToDateTime cannot turn
                    // into a date, so the earliest date is read only when rows exist. Unlike the
                    // count, this MIN query has no ACCESSID filter.
                    if (recordCount > 0)
                    {
                        sQuery = "SELECT MIN(BACKTRACKACCESS.ACCESSDATE) AS MINDATE FROM BACKTRACKACCESS";
                        using (FbCommand fbCommand2 = new FbCommand(sQuery, fbConn))
                        {
                            minDate = Convert.ToDateTime(fbCommand2.ExecuteScalar());
                        }
                    }

                    sQuery = "SELECT COUNT(BACKTRACKBLOCKED.BLOCKEDID) AS BTCOUNT, MIN(BACKTRACKBLOCKED.DATEBLOCKED) AS MINDATE FROM BACKTRACKBLOCKED;";

                    long recordCountBlocked = 0;
                    // Starts at the current time, which is never earlier than the minDate set at
                    // the top, so with no blocked rows the comparison below leaves minDate
                    // unchanged.
                    DateTime minDateBlocked = DateTime.Now;

                    try
                    {
                        using (FbCommand fbCommand3 = new FbCommand(sQuery, fbConn))
                        {
                            using (FbDataReader fbReader = fbCommand3.ExecuteReader())
                            {
                                while (fbReader.Read())
                                {
                                    recordCountBlocked = Convert.ToInt64(fbReader["BTCOUNT"]);
                                    // The same NULL guard as above, applied to the single row in
                                    // which COUNT and MIN come back together.
                                    if (recordCountBlocked > 0)
                                    {
                                        minDateBlocked = Convert.ToDateTime(fbReader["MINDATE"]);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure on the blocked side is logged, and the access count and date
                        // are still returned.
                        DebugHelper.LogError(e, "DBCore");
                    }
                    recordCount = recordCount + recordCountBlocked;
                    if(minDateBlocked < minDate){minDate = minDateBlocked;}
                }
                catch (Exception e)
                {
                    // A failure before the blocked query keeps whatever was already assigned. For
                    // example, if the count succeeds and the MIN query throws, recordCount holds
                    // the access count and minDate the current time.
                    DebugHelper.LogError(e, "DBCore");
                }
                finally
                {
                    if (fbConn.State == System.Data.ConnectionState.Open)
                    {
                        fbConn.Close();
                    }

                    fbConn.Dispose();
                }
            }
        }

        /// <summary>
        /// Runs one full pass: the access queue first, then the blocked queue through
        /// GetBlockedTrackBackValues unless stopped, and finally clears InProgress. Called directly
        /// instead of through StartBackTrack, it blocks the caller for the whole pass.
        /// </summary>
        public void GetAccessTrackBackValues()
        {
            //Get All full cached users and categories here for backtracking
            PrepareCmds();
            

            // Inner joins with SITES and ACCESS mean queued IDs with no ACCESS row, or whose site
            // is missing, are not returned. Ascending ACCESSID order is what lets
            // DeleteAccessRecord delete by range up to a batch's last ID.
            string sQuery = "SELECT ACCESS.USERID, ACCESS.SITEID, SITES.SITE, ACCESS.CATEGORYID, " +
                    "ACCESS.ACCESSDATE, ACCESS.BYTESIN, ACCESS.BYTESOUT, ACCESS.HITS, ACCESS.TOTALTIME, " +
                    "BACKTRACKACCESS.ACCESSID FROM SITES, BACKTRACKACCESS, ACCESS WHERE " +
                    "ACCESS.ACCESSID=BACKTRACKACCESS.ACCESSID AND ACCESS.SITEID=SITES.SITEID " +
                    "AND BACKTRACKACCESS.ACCESSID > 0 " +
                    "ORDER BY ACCESS.ACCESSID ASC;";

            // idList and hashtableList grow in step, one entry per row, so a batch's IDs always
            // match the bags written with it.
            List<Int64> idList = new List<Int64>();
            List<Hashtable> hashtableList = new List<Hashtable>();

            // Holds the result of the latest batch write. The finally reuses it for the leftover
            // batch.
            bool result = true;
            // This is DateTime.MinValue, so the first row always differs from it and starts with
            // empty caches.
            DateTime todayDate = new DateTime();
            using (FbConnection idFbConn = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;"))
            {
                try
                {
                    // Opened inside the try, so that a history DB that cannot be opened still
                    // reaches the finally below, which clears InProgress.
                    idFbConn.Open();
                    // Reloaded on every run: users and categories that appeared since an earlier run
                    // would otherwise have no name, and their rows would fail the whole batch.
                    lock (userTableLock) { userTable = null; }
                    lock (categoryTableLock) { categoryTable = null; }
                    // Both fills need idFbConn already open, which is why they come after Open.
                    FillUserHT(idFbConn);
                    FillCategoryHT(idFbConn);

                    using (FbCommand fbCommand = new FbCommand(sQuery, idFbConn))
                    {
                        using (FbDataReader fbReader = fbCommand.ExecuteReader())
                        {
                            try
                            {
                                // The lookup and delete commands prepared on fbConn2 run on this
                                // connection while the reader still holds idFbConn. If opening
                                // fails, the catch below ends the stage before any row is
                                // processed.
                                fbConn2.Open();

                                Hashtable htProps = new Hashtable();

                                int iSiteIDOrdinal = fbReader.GetOrdinal("SITEID");
                                int iUserIDOrdinal = fbReader.GetOrdinal("USERID");
                                int iSiteOrdinal = fbReader.GetOrdinal("SITE");
                                int iCategoryIDOrdinal = fbReader.GetOrdinal("CATEGORYID");
                                int iAccessDateOrdinal = fbReader.GetOrdinal("ACCESSDATE");
                                int iHitsOrdinal = fbReader.GetOrdinal("HITS");
                                int iTotalTimeOrdinal = fbReader.GetOrdinal("TOTALTIME");
                                int iBytesInOrdinal = fbReader.GetOrdinal("BYTESIN");
                                int iBytesOutOrdinal = fbReader.GetOrdinal("BYTESOUT");
                                int iAccessIDOrdinal = fbReader.GetOrdinal("ACCESSID");

                                while (fbReader.Read())
                                {
                                    if (stopCalled)
                                    {
                                        break;
                                    }

                                    htProps = new Hashtable();

                                    // AccessFlag "2" marks an access bag.
                                    // GetBlockedTrackBackValues builds its bags with "0".
                                    htProps.Add("AccessFlag", "2");
                                    htProps.Add("SiteID", fbReader[iSiteIDOrdinal]);
                                    htProps.Add("UserID", fbReader[iUserIDOrdinal]);
                                    // If the user ID is not in the name table, the Username key is
                                    // left out of the bag rather than added with a null value. The
                                    // category lookup below behaves the same way for Category.
                                    lock (userTableLock)
                                    {
                                        if (userTable.ContainsKey(Convert.ToUInt64(htProps["UserID"])))
                                        {
                                            htProps.Add("Username", userTable[Convert.ToUInt64(htProps["UserID"])]);
                                        }
                                    }
                                    htProps.Add("Site", fbReader[iSiteOrdinal]);
                                    htProps.Add("CategoryID", fbReader[iCategoryIDOrdinal]);
                                    lock (categoryTable)
                                    {
                                        if (categoryTable.ContainsKey(Convert.ToUInt64(htProps["CategoryID"])))
                                        {
                                            htProps.Add("Category", categoryTable[Convert.ToUInt64(htProps["CategoryID"])]);
                                        }
                                    }
                                    htProps.Add("AccessDate", fbReader[iAccessDateOrdinal]);
                                    htProps.Add("Hits", fbReader[iHitsOrdinal]);
                                    htProps.Add("TotalTime", fbReader[iTotalTimeOrdinal]);
                                    htProps.Add("BytesIn", fbReader[iBytesInOrdinal]);
                                    htProps.Add("BytesOut", fbReader[iBytesOutOrdinal]);

                                    DateTime accessDate = Convert.ToDateTime(htProps["AccessDate"]);

                                    // The caches hold totals for one date only, so they are
                                    // emptied each time the date differs from the previous row's.
                                    // Rows are ordered by ACCESSID, not by date, so dates can
                                    // alternate. Example: the dates D1, D1, D2, D1 clear the
                                    // caches at the first row, at D2, and again at the second D1.
                                    if(accessDate != todayDate)
                                    {
                                        dUsersTime.Clear();
                                        dSitesTime.Clear();
                                        todayDate = accessDate;
                                    }

                                    // Each total is queried once per ID per cached date and then
                                    // served from dSitesTime or dUsersTime for later rows.
                                    htProps.Add("SiteTotalTime", GetSiteTotalTime(accessDate, Convert.ToInt64(htProps["SiteID"])));
                                    htProps.Add("UserTotalTime", GetUserTotalTime(accessDate, Convert.ToInt64(htProps["UserID"])));

                                    idList.Add(Convert.ToInt64(fbReader[iAccessIDOrdinal]));
                                    hashtableList.Add(htProps);

                                    //Do 2000 cycles and then write the data to the reporting db
                                    //This is done to avoid memory out-of-allocation exceptions
                                    if (hashtableList.Count >= 2000)
                                    {
                                        using (ReportingWriter repWriter = new ReportingWriter())
                                        {

                                            // While the reporting SQL Server is flagged as timing
                                            // out, nothing is written and the batch counts as
                                            // failed, so its queue rows are kept.
                                            if (!DBCore.settings.SqlServerTimeout)
                                            {
                                                result = repWriter.WritePropBagListToDB(hashtableList);
                                            }
                                            else
                                            {
                                                result = false;//keep the backtrack tables unchanged
                                            }
                                        }
                                        // On success the queue is trimmed up to this batch's last
                                        // ID and the ID list restarts. The bags are cleared after
                                        // this if.
                                        if (result)
                                        {
                                            DeleteAccessRecord(idList);
                                            idList.Clear();
                                        }
                                        else
                                        {
                                            // The delete removes every ID up to a batch's last one, so
                                            // a later batch would also drop these unwritten entries:
                                            // stop here and leave them queued for the next run.
                                            idList.Clear();
                                            hashtableList.Clear();
                                            break;
                                        }
                                        hashtableList.Clear();
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // An error while reading or writing ends the loop. The rows
                                // gathered since the last full batch are still written, and their
                                // IDs deleted, by the finally unless the run was stopped.
                                DebugHelper.LogError(e, "DBCore");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugHelper.LogError(e, "DBCore");
                }
                finally
                {
                    if (idFbConn != null && idFbConn.State == System.Data.ConnectionState.Open)
                    {
                        idFbConn.Close();
                    }
                    // When stopped, the leftover batch is not written, its IDs stay queued, and
                    // the blocked stage is skipped. Otherwise any rows short of a full batch are
                    // written here, and the blocked stage runs even if the access stage failed.
                    if (!stopCalled)
                    {
                        if (hashtableList.Count > 0)
                        {
                            using (ReportingWriter repWriter = new ReportingWriter())
                            {
                                if (!DBCore.settings.SqlServerTimeout)
                                {
                                    result = repWriter.WritePropBagListToDB(hashtableList);
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                            if (result)
                            {
                                if (idList.Count > 0)
                                {
                                    DeleteAccessRecord(idList);
                                }
                                idList.Clear();
                            }
                        }
                        // Runs while fbConn2 is still open, since GetAVEngines and
                        // DeleteBlockedRecord use its commands. fbConn2 is closed only after this
                        // returns.
                        GetBlockedTrackBackValues();
                    }

                    // The commands from PrepareCmds stay bound to this disposed connection. Each
                    // new pass must therefore call PrepareCmds again, as this method does on
                    // entry.
                    if (fbConn2 != null)
                    {
                        if (fbConn2.State == System.Data.ConnectionState.Open)
                        {
                            fbConn2.Close();
                        }

                        fbConn2.Dispose();
                    }

                    // Cleared last, after both stages, so InProgress covers the whole pass,
                    // including paths that ended in an exception.
                    InProgress = false;
                }

            }

        }

        /// <summary>
        /// Drains BACKTRACKBLOCKED like the access stage, but in batches of 200, and it deletes the
        /// exact IDs written rather than a range. It uses fbCommandGetAVEngines and the blocked
        /// delete command on fbConn2, so fbConn2 must be open, as it is when
        /// GetAccessTrackBackValues calls this.
        /// </summary>
        public void GetBlockedTrackBackValues()
        {

            // DISTINCT applies to the whole selected row, not just BLOCKEDID, and the IIF maps the
            // three named virus engines to 'AntiVirus'. So an entry found by two virus engines
            // gives one row, while an entry linked to WebFiltering and a virus engine gives two
            // rows with the same BLOCKEDID. Entries without a matching site, user or category are
            // not read and stay queued.
            string sQuery = "SELECT DISTINCT(BLOCKED.BLOCKEDID) AS BLOCKEDID, SITES.SITE, USERS.USERNAME, CATEGORIES.CATEGORYNAME, " +
                    "BLOCKED.FROMIP, IIF(ENGINES.ENGINENAME='Norman' OR ENGINES.ENGINENAME='Kaspersky' OR " +
                    "ENGINES.ENGINENAME='BitDefender', 'AntiVirus', ENGINES.ENGINENAME) AS ENGINENAME, " +
                    "BLOCKED.BLOCKACTION, BLOCKED.DESCRIPTION, " +
                    "BLOCKED.MIMETYPE, BLOCKED.REALTYPE, BLOCKED.DATEBLOCKED " +
                    "FROM BLOCKED, SITES, USERS, CATEGORIES, ENGINES, ENGINEBLOCKED, BACKTRACKBLOCKED WHERE " +
                    "SITES.SITEID=BLOCKED.SITEID AND USERS.USERID=BLOCKED.USERID AND " +
                    "CATEGORIES.CATEGORYID=BLOCKED.CATEGORYID AND ENGINES.ENGINEID=ENGINEBLOCKED.ENGINEID " +
                    "AND BLOCKED.BLOCKEDID=ENGINEBLOCKED.BLOCKEDID " +
                    "AND BLOCKED.BLOCKEDID=BACKTRACKBLOCKED.BLOCKEDID";

            List<Int64> idList = new List<Int64>();
            List<Hashtable> hashtableList = new List<Hashtable>();

            bool result = true;

            using (FbConnection idFbConn = new FbConnection("User=SYSDBA; Password=<password>; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;"))
            {
                try
                {
                    

                    using (FbCommand FBCommand = new FbCommand(sQuery, idFbConn))
                    {
                        idFbConn.Open();
                        using (FbDataReader fbReader = FBCommand.ExecuteReader())
                        {
                            try
                            {
                                Hashtable htProps = new Hashtable();
                                
                                int iSiteOrdinal = fbReader.GetOrdinal("SITE");
                                int iUserNameOrdinal = fbReader.GetOrdinal("USERNAME");
                                int iCategoryNameOrdinal = fbReader.GetOrdinal("CATEGORYNAME");
                                int iFromIpOrdinal = fbReader.GetOrdinal("FROMIP");
                                int iBlockActionOrdinal = fbReader.GetOrdinal("BLOCKACTION");
                                int iAVReasonOrdinal = fbReader.GetOrdinal("DESCRIPTION");
                                int iMimeTypeOrdinal = fbReader.GetOrdinal("MIMETYPE");
                                int iRealTypeOrdinal = fbReader.GetOrdinal("REALTYPE");
                                int iDateBlockedOrdinal = fbReader.GetOrdinal("DATEBLOCKED");
                                int iEngineNameOrdinal = fbReader.GetOrdinal("ENGINENAME");
                                int iBlockedIDOrdinal = fbReader.GetOrdinal("BLOCKEDID");

                                while (fbReader.Read())
                                {
                                    if (stopCalled)
                                    {
                                        break;
                                    }

                                    htProps = new Hashtable();

                                    // AccessFlag "0" marks a blocked bag, as opposed to "2" for
                                    // access bags.
                                    htProps.Add("AccessFlag", "0");
                                    htProps.Add("Site", fbReader[iSiteOrdinal]);
                                    htProps.Add("Username", fbReader[iUserNameOrdinal]);
                                    htProps.Add("Category", fbReader[iCategoryNameOrdinal]);
                                    htProps.Add("FromIP", fbReader[iFromIpOrdinal]);
                                    htProps.Add("Action", fbReader[iBlockActionOrdinal]);
                                    htProps.Add("AvReason", fbReader[iAVReasonOrdinal]);
                                    htProps.Add("MimeType", fbReader[iMimeTypeOrdinal]);
                                    htProps.Add("RealType", fbReader[iRealTypeOrdinal]);
                                    htProps.Add("Date", fbReader[iDateBlockedOrdinal]);

                                    // PolicyType stays 0 for Antiphishing and for any engine name
                                    // not listed below. Such unlisted names also get no engine
                                    // flag keys.
                                    int policyOption = 0;

                                    // Each non-virus case adds all three per-engine flags as 0, so
                                    // those bags carry the same keys. The AntiVirus case sets the
                                    // flags from the ENGINEBLOCKED rows instead.
                                    switch (Convert.ToString(fbReader[iEngineNameOrdinal]))
                                    {
                                        case "Antiphishing":
                                            policyOption = 0;
                                            htProps.Add("BitDefender", 0);
                                            htProps.Add("Norman", 0);
                                            htProps.Add("Kaspersky", 0);
                                            break;
                                        case "Download Control":
                                            policyOption = 1;
                                            htProps.Add("BitDefender", 0);
                                            htProps.Add("Norman", 0);
                                            htProps.Add("Kaspersky", 0);
                                            break;
                                        case "WebFiltering":
                                            policyOption = 2;
                                            htProps.Add("BitDefender", 0);
                                            htProps.Add("Norman", 0);
                                            htProps.Add("Kaspersky", 0);
                                            break;
                                        // GetAVEngines logs its own errors, so this catch only
                                        // sees a failure reading or converting BLOCKEDID. In that
                                        // case policyOption stays 0 and no engine flags are added.
                                        case "AntiVirus":
                                            try
                                            {
                                                GetAVEngines(htProps, Convert.ToInt64(fbReader[fbReader.GetOrdinal("BLOCKEDID")]));
                                                policyOption = 3;
                                            }
                                            catch
                                            {
                                            }
                                            break;
                                        case "Blacklist":
                                            policyOption = 1;
                                            htProps.Add("BitDefender", 0);
                                            htProps.Add("Norman", 0);
                                            htProps.Add("Kaspersky", 0);
                                            break;
                                        case "Web Browsing":
                                            policyOption = 1;
                                            htProps.Add("BitDefender", 0);
                                            htProps.Add("Norman", 0);
                                            htProps.Add("Kaspersky", 0);
                                            break;
                                        case "IM Control":
                                            policyOption = 1;
                                            htProps.Add("BitDefender", 0);
                                            htProps.Add("Norman", 0);
                                            htProps.Add("Kaspersky", 0);
                                            break;
                                    }

                                    htProps.Add("PolicyType", policyOption);


                                    // A BLOCKEDID that comes back on two rows is listed twice.
                                    // Deleting it a second time removes nothing.
                                    idList.Add(Convert.ToInt64(fbReader[iBlockedIDOrdinal]));
                                    hashtableList.Add(htProps);

                                    //Do 200 cycles and then write the data to the reporting db
                                    //This is done to avoid memory out-of-allocation exceptions
                                    if (hashtableList.Count >= 200)
                                    {
                                        using (ReportingWriter repWriter = new ReportingWriter())
                                        {

                                            if (!DBCore.settings.SqlServerTimeout)
                                            {
                                                result = repWriter.WritePropBagListToDB(hashtableList);
                                            }
                                            else
                                            {
                                                result = false;
                                            }
                                        }
                                        // The delete removes exactly the listed IDs; the IDs of a
                                        // batch that failed are dropped from the list, so they
                                        // stay queued instead of being deleted with the next batch.
                                        if (result)
                                        {
                                            DeleteBlockedRecord(idList);
                                        }
                                        idList.Clear();
                                        hashtableList.Clear();
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // As in the access stage, an error ends the loop. The finally
                                // still writes and deletes the rows gathered so far unless the run
                                // was stopped.
                                DebugHelper.LogError(e, "DBCore");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugHelper.LogError(e, "DBCore");
                }
                finally
                {
                    if (idFbConn.State == System.Data.ConnectionState.Open)
                    {
                        idFbConn.Close();
                    }

                    // Leftover rows are written only when not stopped. If that write fails, their
                    // IDs stay queued.
                    if (!stopCalled)
                    {
                        if (hashtableList.Count > 0)
                        {
                            using (ReportingWriter repWriter = new ReportingWriter())
                            {
                                if (!DBCore.settings.SqlServerTimeout)
                                {
                                    result = repWriter.WritePropBagListToDB(hashtableList);
                                }
                                else
                                {
                                    result = false;
                                }
                            }
                            if (result)
                            {
                                if (idList.Count > 0)
                                {
                                    DeleteBlockedRecord(idList);
                                }
                                idList.Clear();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a single bag through DBWriter and logs any error instead of throwing it.
        /// </summary>
        private void BackTrackValues(Hashtable htProps)
        {
            try
            {
                using (DBWriter dbWriter = new DBWriter(htProps))
                {
                    dbWriter.WritePropBagToDB();
                }
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }
        }

        /// <summary>
        /// Adds a flag of 1 for each virus engine linked to the blocked ID, then a flag of 0 for
        /// each of the three that was not found. Example: rows naming two of the engines give 1, 1
        /// and a 0 for the third. Errors are logged, not thrown, and any flags added before the
        /// error remain.
        /// </summary>
        private void GetAVEngines(Hashtable htProps, Int64 blockedID)
        {
            try
            {
                // Parameter 0 is @BLOCKEDID, the only parameter added for this command in
                // PrepareCmds.
                fbCommandGetAVEngines.Parameters[0].Value = blockedID;

                bool norman = false;
                bool bitDefender = false;
                bool kaspersky = false;
                using (FbDataReader fbReader = fbCommandGetAVEngines.ExecuteReader())
                {
                    String tmpStr = "";
                    while (fbReader.Read())
                    {
                        tmpStr = Convert.ToString(fbReader[fbReader.GetOrdinal("ENGINENAME")]);
                        switch (tmpStr)
                        {
                            case "Norman":

                                norman = true;
                                htProps.Add("Norman", 1);                               
                                break;
                            case "Kaspersky":

                                kaspersky = true;
                                htProps.Add("Kaspersky", 1);
                                break;
                            case "BitDefender":

                                bitDefender = true;                                
                                htProps.Add("BitDefender", 1);                              
                                break;

                        }
                    }
                }

                if (!bitDefender)
                {
                    htProps.Add("BitDefender", 0);
                }
                if (!norman)
                {
                    htProps.Add("Norman", 0);
                }
                if (!kaspersky)
                {
                    htProps.Add("Kaspersky", 0);
                }
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }
        }

        /// <summary>
        /// Returns the cached total when the site already has one for the current date, otherwise
        /// queries it and caches it. TryGetValue sets totalTime to 0 on a miss. If the query
        /// throws, the method returns 0, caches nothing, and the next row for that site queries
        /// again.
        /// </summary>
        private Int32 GetSiteTotalTime(DateTime accessDate, Int64 siteID)
        {
            //create dictionary that stores user total times and sites total times. The dictionaries are erased when a new day starts
            Int32 totalTime = 1;

            if (dSitesTime.TryGetValue(siteID, out totalTime))
            {
                return totalTime;
            }
            else
            {
                try
                {
                    // Index 0 is @ACCESSDATE and index 1 is @SITEID, matching the order of
                    // Parameters.Add in PrepareCmds.
                    fbCommandSiteTotalTime.Parameters[0].Value = accessDate;
                    fbCommandSiteTotalTime.Parameters[1].Value = siteID;
                    totalTime = Convert.ToInt32(fbCommandSiteTotalTime.ExecuteScalar());
                    dSitesTime.Add(siteID, totalTime);
                }
                catch (Exception e)
                {
                    DebugHelper.LogError(e, "DBCore");
                }
            }
            return totalTime;

        }

        /// <summary>
        /// Uses the same cache-then-query pattern as GetSiteTotalTime, with the per-slot maximum
        /// query. A failed query yields 0 and is retried on the user's next row.
        /// </summary>
        private Int32 GetUserTotalTime(DateTime accessDate, Int64 userID)
        {
            //create dictionary that stores user total times and sites total times. The dictionaries are erased when a new day starts
            Int32 totalTime = 1;

            if (dUsersTime.TryGetValue(userID, out totalTime))
            {
                return totalTime;
            }
            else
            {
                try
                {
                    fbCommandUserTotalTime.Parameters[0].Value = accessDate;
                    fbCommandUserTotalTime.Parameters[1].Value = userID;
                    totalTime = Convert.ToInt32(fbCommandUserTotalTime.ExecuteScalar());
                    dUsersTime.Add(userID, totalTime);
                }
                catch (Exception e)
                {
                    DebugHelper.LogError(e, "DBCore");
                }
            }
            return totalTime;

        }

        /// <summary>
        /// Deletes, in one transaction, every queued access row whose ID is up to the last one in
        /// the list. Example: a batch with IDs 5, 9 and 12 removes every queued ID at or below 12,
        /// including any the read skipped. An empty list does nothing. On failure the transaction
        /// rolls back and the error is logged, so the already written rows stay queued and are
        /// written again by the next run.
        /// </summary>
        private void DeleteAccessRecord(List<Int64> idList)
        {

            if (idList.Count > 0)
            {
                FbTransaction transaction = null;
                try
                {
                    transaction = fbConn2.BeginTransaction();
                    fbCommandDeleteBTAccess.Transaction = transaction;
                                      
                    // Only the last ID is used. It is the largest because rows are read in
                    // ascending order.
                    fbCommandDeleteBTAccess.Parameters[0].Value = idList[idList.Count-1];
                    fbCommandDeleteBTAccess.ExecuteNonQuery();
                    transaction.Commit();
                }
                catch (Exception e)
                {
                    if (transaction != null)
                    {
                        transaction.Rollback();
                        transaction.Dispose();
                    }
                    DebugHelper.LogError(e, "DBCore");
                }
                finally
                {
                    if (transaction != null)
                    {
                        transaction.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes each listed blocked ID inside one transaction, so either all of a batch's IDs
        /// leave the queue or, on error, none do. An empty list still opens and commits an empty
        /// transaction.
        /// </summary>
        private void DeleteBlockedRecord(List<Int64> idList)
        {
            FbTransaction transaction = null;
            try
            {
                transaction = fbConn2.BeginTransaction();
                fbCommandDeleteBTBlocked.Transaction = transaction;                              
                     
                foreach (Int64 ID in idList)
                {

                    fbCommandDeleteBTBlocked.Parameters[0].Value = ID;
                    fbCommandDeleteBTBlocked.ExecuteNonQuery();
                   
                }
                transaction.Commit();
            }
            catch (Exception e)
            {
                if (transaction != null)
                {
                    transaction.Rollback();
                    transaction.Dispose();
                }
                DebugHelper.LogError(e, "DBCore");
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }
            }
        }

        /// <summary>
        /// Dispose Resources
        /// </summary>
        public void Dispose()
        {

            // Releases the five prepared commands. fbConn2 is closed and disposed by
            // GetAccessTrackBackValues instead. Setting each field to null makes a second Dispose
            // call do nothing.
            if (fbCommandGetAVEngines != null)
            {
                fbCommandGetAVEngines.Dispose();
                fbCommandGetAVEngines = null;
            }

            if (fbCommandSiteTotalTime != null)
            {
                fbCommandSiteTotalTime.Dispose();
                fbCommandSiteTotalTime = null;
            }

            if (fbCommandUserTotalTime != null)
            {
                fbCommandUserTotalTime.Dispose();
                fbCommandUserTotalTime = null;
            }

            if (fbCommandDeleteBTAccess != null)
            {
                fbCommandDeleteBTAccess.Dispose();
                fbCommandDeleteBTAccess = null;
            }

            if (fbCommandDeleteBTBlocked != null)
            {
                fbCommandDeleteBTBlocked.Dispose();
                fbCommandDeleteBTBlocked = null;
            }
        }
    }
}
