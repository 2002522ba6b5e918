using System;
using LANDETRO.WebMonitor.DataHandler;
using System.IO;
using System.Web;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.GUI
{
    public static class DBHelper
    {
        /// <summary>
        /// Computes DB Path based on the request path
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        /// <returns>The path to the db</returns>
        public static string GetDBPath(HttpRequest Request)
        {
            string sDBPath = "";
            DateTime dt;

            // Uses the local date of today, giving a file name of the form WMHistoryyyyyMMdd.db.
            // Today is read more than once here, so a call at midnight can mix two days.
            DateTime Now = DateTime.Today;
            dt = new DateTime(Now.Year, DateTime.Today.Month, DateTime.Today.Day);
            // TrimEnd avoids a doubled backslash whether or not the application path ends with
            // one.
            sDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\WMHistory" + dt.ToString("yyyyMMdd") + ".db";
            return sDBPath;
        }
        /// <summary>
        /// Computes DB Path for a specific date, based on the request path
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        /// <param name="Date">Date</param>
        /// <returns>The path to the db</returns>
        public static string GetDBPath(HttpRequest Request, DateTime Date)
        {
            string sDBPath = "";
            sDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\WMHistory" + Date.ToString("yyyyMMdd") + ".db";

            return sDBPath;
        }
        /// <summary>
        /// Computes Action DB Path, based on the request path
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        /// <param name="Date">Date</param>
        /// <returns>The path to the db</returns>
        public static string GetActionDBpath(HttpRequest Request, DateTime Date)
        {
            string sDBPath = "";

            sDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\WMAction" + Date.ToString("yyyyMMdd") + ".db";

            return sDBPath;
        }

        /// <summary>
        /// Computes Proc DB Path, based on the request path
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        /// <returns>The path to the db</returns>
        public static string GetProcDBpath(HttpRequest Request)
        {
            string sDBPath = "";

            // PhysicalApplicationPath ends with a backslash, so GetParent returns the application
            // folder itself. .Parent is therefore the folder above it. For example, X\Web\ gives
            // X, and the result is X\Proc\Proc.db.
            sDBPath = Directory.GetParent(Request.PhysicalApplicationPath).Parent.FullName + "\\Proc\\Proc.db";

            return sDBPath;
        }

        /// <summary>
        /// Computes path for LANDETRO WebMonitor, based on the request path
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        /// <returns>The path to LANDETRO WebMonitor</returns>
        public static string GetRootPath(HttpRequest Request)
        {
            string sDBPath = "";

            // Same rule as GetProcDBpath: the folder one level above the application folder.
            sDBPath = Directory.GetParent(Request.PhysicalApplicationPath).Parent.FullName;

            return sDBPath;
        }

        /// <summary>
        /// Computes Quarantine DB Path, based on the request path
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        /// <returns>The path to the db</returns>
        public static string GetQuarDBPath(HttpRequest Request)
        {
            string sDBPath = "";

            sDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\quarantine.db";

            return sDBPath;
        }

        /// <summary>
        /// Returns the app_data folder path
        /// </summary>
        /// <param name="Request"></param>
        /// <returns></returns>
        public static string GetDBRootPath(HttpRequest Request)
        {
            return Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\";
        }

        /// <summary>
        /// Makes a copy of the action database
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        /// <param name="Date">Date</param>
        /// <param name="SnapshotDT">DateTime (out) </param>
        /// <returns>The path to the db</returns>
        public static string GetSnapshotActionDBPath(HttpRequest Request, DateTime Date, out DateTime SnapshotDT)
        {
            // Returns an empty string if no action database exists for the date, so callers must
            // handle an empty path.
            string sSnapshotDBPath = string.Empty;

            DateTime dt = DateTime.Now;

            DebugHelper.LogInfo("GetSnapshotActionDBPath() called at " + dt.ToLongTimeString() + " p_Date = " + Date.ToUniversalTime(), "LANDETRO.WebMonitor.GUI");

            try
            {

                string sActionDBPath = GetActionDBpath(Request, Date);

                if (File.Exists(sActionDBPath))
                {
                    sSnapshotDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\actionSnapshot.db";

                    // checks if a snapshot db already exists.
                    if (File.Exists(sSnapshotDBPath))
                    {
                        DebugHelper.LogInfo("Snapshot exists.", "LANDETRO.WebMonitor.GUI");

                        FileInfo fiSnap = new FileInfo(sSnapshotDBPath);

                        // if last copied time is between 10 seconds ago and now = no need to copy.
                        if (fiSnap.LastWriteTime >= DateTime.Now.AddSeconds(-10) &&
                            fiSnap.LastWriteTime <= DateTime.Now.AddSeconds(10))
                        {
                            DebugHelper.LogInfo("Same snapshot can be used.", "LANDETRO.WebMonitor.GUI");
                        }
                        else
                        {
                            // new copy will be needed.
                            DebugHelper.LogInfo("Expired snapshot - creating new.", "LANDETRO.WebMonitor.GUI");
                            File.Copy(sActionDBPath, sSnapshotDBPath, true);
                            FileInfo _fiSnap = new FileInfo(sSnapshotDBPath);
                            // File.Copy keeps the source's last write time, so it is reset to now.
                            // Otherwise the freshness check would see the age of the source file.
                            _fiSnap.LastWriteTime = DateTime.Now;
                        }
                    }
                    else
                    {
                        DebugHelper.LogInfo("No snapshot exists - creating new.", "LANDETRO.WebMonitor.GUI");
                        File.Copy(sActionDBPath, sSnapshotDBPath, true);
                        FileInfo fiSnap = new FileInfo(sSnapshotDBPath);
                        fiSnap.LastWriteTime = DateTime.Now;
                    }
                }

                // SnapshotDT is the time after the copy, or the time of the call if an exception
                // occurred.
                dt = DateTime.Now;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            SnapshotDT = dt;

            return sSnapshotDBPath;

        }

        /// <summary>
        /// Makes or reuses snapshot.db from the history database for Date. isReading is nonzero
        /// while another page uses the snapshot. isRefresh forces a new copy. timedOutLock reports
        /// whether the in-use state was ignored because it was stale. The path is returned even
        /// when no copy was made, and it is empty only when the history database is missing.
        /// </summary>
        public static string GetSnapshotDBPath(HttpRequest Request, DateTime Date, out string SnapshotDT, int isReading, string lastSnapshot, bool isRefresh, DateTime lastReadTime, out bool timedOutLock)
        {
            timedOutLock = false;
            string sSnapshotDBPath = string.Empty;

            DateTime dt = DateTime.Now;
            // SnapshotDT stays at lastSnapshot unless the snapshot is reused or a new copy
            // succeeds.
            SnapshotDT = lastSnapshot;
            DebugHelper.LogInfo("GetSnapshotDBPath() called at " + dt.ToLongTimeString() + " p_Date = " + Date.ToUniversalTime(), "LANDETRO.WebMonitor.GUI");

            try
            {

                string sDBPath = GetDBPath(Request, Date);

                if (File.Exists(sDBPath))
                {
                    sSnapshotDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\snapshot.db";

                    //checks if a snapshot db already exists.
                    if (File.Exists(sSnapshotDBPath))
                    {
                        DebugHelper.LogInfo("Snapshot exists.", "LANDETRO.WebMonitor.GUI");

                        FileInfo fiSnap = new FileInfo(sSnapshotDBPath);

                        // if last read is older than 5 mins, we reset the lock (timed out working)
                        if (lastReadTime < DateTime.Now.AddMinutes(-5))
                        {
                            timedOutLock = true;
                        }

                        if (!timedOutLock)
                        {
                            if (fiSnap.LastWriteTime < DateTime.Now.AddMinutes(-5))
                            {
                                timedOutLock = true;
                            }
                        }

                        // When the snapshot is in use and not stale, nothing is copied and
                        // SnapshotDT keeps lastSnapshot.
                        if ((isReading == 0) || (timedOutLock))
                        {
                            // snapshot will be opened only when it is not being used by another page or database copy.

                            // if last copied time is within the rewrite time of now = no need to copy.
                            int minutes = 60;

                            if (fiSnap.Length > 53000000L)
                            {
                                minutes = 300;
                            }
                            DebugHelper.LogInfo("Rewrite time is " + minutes, "LANDETRO.WebMonitor.GUI");
                            DebugHelper.LogInfo("Time is " + DateTime.Now.ToShortTimeString(), "LANDETRO.WebMonitor.GUI");
                            DebugHelper.LogInfo("Last copied time is " + fiSnap.LastWriteTime, "LANDETRO.WebMonitor.GUI");
                            DebugHelper.LogInfo("Least time is " + DateTime.Now.AddSeconds(-minutes), "LANDETRO.WebMonitor.GUI");
                            DebugHelper.LogInfo("Most time is " + DateTime.Now.AddSeconds(minutes), "LANDETRO.WebMonitor.GUI");

                            // The window covers both sides of now, so a write time slightly in the
                            // future still counts as fresh.
                            if (fiSnap.LastWriteTime >= DateTime.Now.AddSeconds(-minutes) &&
                                fiSnap.LastWriteTime <= DateTime.Now.AddSeconds(minutes) &&
                                !isRefresh)
                            {
                                // no new copy will be needed.
                                SnapshotDT = fiSnap.LastWriteTime.ToLongTimeString();
                                DebugHelper.LogInfo("Same snapshot can be used.", "LANDETRO.WebMonitor.GUI");
                            }
                            else
                            {

                                // new copy will be needed.
                                if (DBCounter.CopyCount == 0)
                                {
                                    DebugHelper.LogInfo("Expired snapshot - creating new.", "LANDETRO.WebMonitor.GUI");
                                    try
                                    {
                                        DebugHelper.LogInfo("Copy state is " + DBCounter.CopyCount, "LANDETRO.WebMonitor.GUI");
                                        DBCounter.CopyCount = 1;
                                        DebugHelper.LogInfo("Copy state is 1", "LANDETRO.WebMonitor.GUI");

                                        File.Copy(sDBPath, sSnapshotDBPath, true);
                                        FileInfo _fiSnap = new FileInfo(sSnapshotDBPath);
                                        _fiSnap.LastWriteTime = DateTime.Now;
                                        SnapshotDT = dt.ToLongTimeString();
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                                    }
                                    finally
                                    {
                                        // It is reset in finally so that a failed copy does not
                                        // block every later copy.
                                        DBCounter.CopyCount = 0;
                                        DebugHelper.LogInfo("Copy state is 0", "LANDETRO.WebMonitor.GUI");
                                    }
                                }
                            }

                        }
                    }
                    else
                    {
                        // This branch has no catch. After finally resets CopyCount, the error goes
                        // to the outer catch.
                        if (DBCounter.CopyCount == 0)
                        {
                            DebugHelper.LogInfo("No snapshot exists - creating new.", "LANDETRO.WebMonitor.GUI");
                            try
                            {
                                DBCounter.CopyCount = 1;
                                DebugHelper.LogInfo("Copy state is 1", "LANDETRO.WebMonitor.GUI");
                                File.Copy(sDBPath, sSnapshotDBPath, true);
                                FileInfo fiSnap = new FileInfo(sSnapshotDBPath);
                                fiSnap.LastWriteTime = DateTime.Now;
                                SnapshotDT = dt.ToLongTimeString();
                            }
                            finally
                            {
                                DBCounter.CopyCount = 0;
                                DebugHelper.LogInfo("Copy state is 0", "LANDETRO.WebMonitor.GUI");
                            }
                        }
                    }

                }

                // dt is not used after this point, so SnapshotDT reflects the times set above.
                dt = DateTime.Now;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return sSnapshotDBPath;
        }

        /// <summary>
        /// Computes DB Path for the Configuration DB, based on the request path
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        /// <returns>The path to the db</returns>
        public static string GetConfigurationDBPath(HttpRequest Request)
        {
            string sDBPath = "";

            sDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\configuration.db";

            return sDBPath;
        }

        /// <summary>
        /// Computes DB Path for the Temp Configuration DB, based on the request path
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        /// <returns>The path to the db</returns>
        public static string GetTempConfigurationDBPath(HttpRequest Request)
        {
            string sDBPath = "";

            sDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\configuration.temp.db";

            return sDBPath;
        }

        /// <summary>
        /// Copies the configuration.db to configuration.temp.db
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        public static void CopyConfigurationDB(HttpRequest Request)
        {
            try
            {

                string sConfigurationDBPath = GetConfigurationDBPath(Request);

                // This is the same path GetTempConfigurationDBPath returns. Keep the two in step.
                string sTempConfigurationDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\configuration.temp.db";

                if (File.Exists(sConfigurationDBPath))
                {
                    // Overwrites any earlier temp copy. Nothing is done if configuration.db is
                    // missing.
                    File.Copy(sConfigurationDBPath, sTempConfigurationDBPath, true);
                    FileInfo fiSnap = new FileInfo(sTempConfigurationDBPath);
                    // The write time is reset to now because File.Copy keeps the source timestamp.
                    fiSnap.LastWriteTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Copies the configuration.temp.db to configuration.db
        /// </summary>
        /// <param name="Request">HttpRequest</param>
        public static void OverwriteConfigurationDB(HttpRequest Request)
        {
            try
            {

                string sConfigurationDBPath = GetConfigurationDBPath(Request);

                string sTempConfigurationDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\configuration.temp.db";

                // Restores only when both files exist, so a missing configuration.db is never
                // created from the temp copy.
                if (File.Exists(sTempConfigurationDBPath)
                    && File.Exists(sConfigurationDBPath))
                {
                    File.Copy(sTempConfigurationDBPath, sConfigurationDBPath, true);
                    FileInfo fiSnap = new FileInfo(sConfigurationDBPath);
                    fiSnap.LastWriteTime = DateTime.Now;
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Removes configuration.temp.db. A missing file is not an error, and any other failure is
        /// only logged.
        /// </summary>
        public static void DeleteTempConfigurationDB(HttpRequest Request)
        {
            try
            {
                // Must match the path built by GetTempConfigurationDBPath.
                string sTempConfigurationDBPath = Request.PhysicalApplicationPath.TrimEnd('\\') + "\\App_Data\\configuration.temp.db";

                if (File.Exists(sTempConfigurationDBPath))
                {
                    File.Delete(sTempConfigurationDBPath);
                }

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }
    }
}
