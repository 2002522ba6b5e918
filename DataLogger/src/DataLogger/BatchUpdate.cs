/*
 * Imports each finished day's pair of local SQLite logs into a SQL Server reporting database, all
 * from the BatchUpdate constructor. It first reads registry values that decide whether trace
 * output goes to a DirectoryListener. It then lets UpdateDBSchema drop the reporting tables when
 * DBValid finds user_domain unusable. Next it scans the folder for wmhistoryYYYYMMDD.db files
 * other than today's, creates an empty wmaction file for that date if none exists, and hands each
 * history/action pair to a DataLogger. A failed transfer ends the scan with an exception, and the
 * listener, if one was made, is flushed and closed however the constructor ends.
 */
using System;
using System.Data.SQLite;
using Microsoft.Win32;
using LANDETRO.WebMonitor.Common;
using LANDETRO.Common;
using System.Diagnostics;
using System.Data.SqlClient;

namespace DataLogger
{
    public class BatchUpdate
    {
        /// <summary>
        /// Set to true when the registry debug value is 1 or more; it is static and never reset
        /// here, so it stays true for later instances in the same process.
        /// </summary>
        private static bool mLog = false;

        public BatchUpdate(string sqlServer, string sqlServerUser, string sqlServerPass, string dbName, string folderPath)
        {
            DirectoryListener listener1 = null;
            try
            {
                // Registry.GetValue needs the full key name, so the root and subkey constants are
                // joined; it returns null when the value is absent. A value that does not parse is
                // swallowed by the empty catch, and logging stays off.
                object val = Microsoft.Win32.Registry.GetValue(Common.REG_USER_ROOT + Common.REG_SUB_KEY, Common.REG_KEY_NAME, null);
                if (val != null)
                {
                    double mValue = Double.Parse(val.ToString());
                    if (mValue >= 1)
                        mLog = true;
                }
            }
            catch
            {
            }
            try
            {
                object repath = Microsoft.Win32.Registry.GetValue(Common.REG_USER_ROOT + Common.REG_SUB_KEY, Common.REG_KEY_NAME_PATH, null);
                if (repath != null)
                {
                    // The listener is created whenever a log directory is configured, even with
                    // logging off, so the closing code in the catch and finally blocks runs on it
                    // either way.
                    listener1 = new DirectoryListener(repath.ToString());
                    if (mLog)
                    {
                        System.Diagnostics.Trace.Listeners.Add(listener1);

                        System.Diagnostics.Trace.AutoFlush = true;
                        System.Diagnostics.Trace.IndentSize = 0;
                    }
                }
            }
            catch
            {
            }
            // Runs before the folder scan, so any table drop happens before a DataLogger writes;
            // UpdateDBSchema catches its own errors, so a failed check never stops the import.
            UpdateDBSchema(sqlServer, sqlServerUser, sqlServerPass, dbName);

            try
            {

                DebugHelper.LogInfo("Parameter folder path: " + folderPath, Common.REPORTING_DEBUG);

                //get the date of today
                int todayday = DateTime.Now.Day;
                int todaymonth = DateTime.Now.Month;
                int todayyear = DateTime.Now.Year;
                // Builds yyyymmdd with a two-digit month and day: month 4 and day 6 give the
                // four-digit year followed by 0406, the same form as the date in the log file
                // names.
                String nowString = todayyear + string.Format("{0:00}", todaymonth) + string.Format("{0:00}", todayday);
                DebugHelper.LogInfo("Today's date is: day = " + nowString, Common.REPORTING_DEBUG);
                
                // The folder is listed once; the same array is scanned again below to find the
                // action file that belongs to each history file.
                string[] wmHistoryFiles = System.IO.Directory.GetFiles(folderPath);
                for (int i = 0; i < wmHistoryFiles.Length; i++) //check the filenames
                {
                    string filename = System.IO.Path.GetFileName(wmHistoryFiles[i]);
                    // 17 is 'wmhistory' (9 characters) plus an 8-digit date, the shortest length
                    // for which Substring(9, 8) below stays in range; names containing today's
                    // date are left alone.
                    if (filename.Length >= 17 && filename.ToLower().Contains("wmhistory") && !filename.ToLower().Contains(nowString)) //match wmhistory and do not match with today's file
                    {
                        // Takes the 8 characters after 'wmhistory'; the exact, case-insensitive
                        // name test below then rejects names with any extra characters or another
                        // extension.
                        string tempsubstr = filename.Substring(9, 8);
                        if (filename.ToLower() == "wmhistory" + tempsubstr + ".db") //check the file name to be equal to wmhistoryYYYYMMDD.db
                        {
                            //create a maching wmaction if wmaction does not exist
                            try
                            {
                                // The action file for the same date is looked up by exact name;
                                // when none exists, one is created holding an empty access_event
                                // table so that the day can still be imported.
                                if (System.IO.Directory.GetFiles(folderPath, "wmaction" + tempsubstr + ".db") == null || System.IO.Directory.GetFiles(folderPath, "wmaction" + tempsubstr + ".db").Length == 0)
                                {
                                    using (SQLiteConnection newwmactiondb = new SQLiteConnection())
                                    {
                                        newwmactiondb.ConnectionString = "Version=3;Data Source=" + folderPath + "\\WMAction" + tempsubstr + ".db;New=False;Compress=False;";
                                        newwmactiondb.Open();
                                        using (SQLiteCommand createnewwmactiondb = newwmactiondb.CreateCommand())
                                        {
                                            createnewwmactiondb.CommandText = "create table access_event ( action INTEGER NOT NULL,url TEXT,domain TEXT,category TEXT,user TEXT,ip TEXT,description TEXT,descriptionshort TEXT,mimetype TEXT,realtype INTEGER NOT NULL,downloadControl INTEGER NOT NULL,kaspersky INTEGER NOT NULL,bitdefender INTEGER NOT NULL,norman INTEGER NOT NULL,webgrade INTEGER NOT NULL,antiphishing INTEGER NOT NULL,timeinday INTEGER NOT NULL);";
                                            createnewwmactiondb.ExecuteNonQuery();
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure to create the action file is only logged; the scan
                                // goes on to the matching step below.
                                DebugHelper.LogError(ex, Common.REPORTING_DEBUG);
                            }
                            for (int j = 0; j < wmHistoryFiles.Length; j++) //seek for wmaction and only do a transfer for the corresponding wmhistory (wmhistory yyyymmdd.db and wmaction yyyymmdd.db) (no matter which one comes first, it is possible to exist wmaction yyyymmdd.db but not wmhistory yyyymmdd.db)
                            {
                                string filename1 = System.IO.Path.GetFileName(wmHistoryFiles[j]);
                                if (filename1.ToLower() == "wmaction" + tempsubstr + ".db" && !filename1.ToLower().Contains(nowString)) 
                                {
                                    DebugHelper.LogInfo(filename1 + " has been matched", Common.REPORTING_DEBUG);
                                    bool transferred = false;
                                    // Full paths are passed, and DataLogger parses the dates again
                                    // from the file names; its constructor throws on a bad name or
                                    // setup error, and that exception reaches the outer catch.
                                    using (DataLogger dataLog = new DataLogger(sqlServer, sqlServerUser, sqlServerPass, dbName, (wmHistoryFiles[i]), (wmHistoryFiles[j])))
                                    {
                                        transferred = dataLog.StartDataTransfer(tempsubstr);
                                    }
                                    DebugHelper.LogInfo("Result from data logger is: " + transferred, Common.REPORTING_DEBUG);
                                    if (transferred == true)
                                    {
                                        DebugHelper.LogInfo("Transfer for " + filename + " " + filename1 + " was successful.", Common.REPORTING_DEBUG);
                                        // After a successful transfer the inner search stops and
                                        // the outer loop moves to the next history file.
                                        break; 
                                    }
                                    else
                                    {
                                        // A false result aborts the whole batch: the outer catch
                                        // logs and rethrows, so history files later in the listing
                                        // are not processed in this run.
                                        throw new Exception("Batch Transfer failed...while trying to transfer" + filename + " " + filename1);
                                    }
                                }
                            }
                        }
                    }
                }//end for look through all databases in the folder

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Common.REPORTING_DEBUG);
                // The listener is detached from Trace before closing, so later Trace writes, such
                // as the warning below, no longer go to it.
                if (listener1 != null)
                {
                    System.Diagnostics.Trace.Listeners.Remove(listener1);
                    listener1.Flush();
                    listener1.Close();
                }
                DebugHelper.LogWarning("Throwing exception...", Common.REPORTING_DEBUG);
                throw ex;
            }
            finally
            {
                if (listener1 != null)
                {
                    listener1.Flush();
                    listener1.Close();
                }
            }
        }

        /// <summary>
        /// Returns the affected-row count, or -1 after logging any exception. SQL Server also
        /// reports -1 for statements such as DROP TABLE, so the logged value does not tell success
        /// from failure; only the error log entry does.
        /// </summary>
        private static int TryExecuteNonQuery(SqlCommand command)
        {
            try
            {
                return command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Common.REPORTING_DEBUG);
                return -1;
            }
        }

        /// <summary>
        /// When the user_domain check fails, drops five reporting tables; if one drop fails, the
        /// error is logged and the remaining drops still run.
        /// </summary>
        private void UpdateDBSchema(string sqlServer, string sqlServerUser,string sqlServerPass, string dbName) 
        {
            try
            {
                DBValid dbValidator = new DBValid(sqlServer, sqlServerUser, sqlServerPass, dbName);
                // IsDBValid is false whenever the probe query on user_domain fails, including when
                // the server cannot be reached; in that case the Open below fails too, and the
                // catch at the end logs it.
                if (!dbValidator.IsDBValid())
                {
                    // Connection Timeout=0 makes SqlClient wait without limit when connecting;
                    // each command instead uses the registry timeout from Common.
                    string connectionString = "Data Source=\"" + sqlServer + "\";Initial Catalog=\"" + dbName + "\";User Id=\"" 
                        + sqlServerUser + "\";Password=\"" + sqlServerPass + "\";Connection Timeout=0";
                    
                    DebugHelper.LogInfo("Getting MSSQLCommandTimeout from registry...", Common.REPORTING_DEBUG);
                    int mssqlCommandTimeoutInSeconds = Common.GetMSSQLCommandTimeout();
                    DebugHelper.LogInfo("Command TimeOut in seconds: " + mssqlCommandTimeoutInSeconds, Common.REPORTING_DEBUG);

                    SqlConnection con = new SqlConnection(connectionString);
                    con.Open();

                    string cmd;
                    SqlCommand command;
                    int ret;

                    DebugHelper.LogInfo("drop table user_domain...", Common.REPORTING_DEBUG);
                    // The drop order is fixed; a failed drop is logged and the next one still
                    // runs.
                    cmd = "drop table user_domain";
                    command = new SqlCommand(cmd, con);
                    command.CommandTimeout = mssqlCommandTimeoutInSeconds;

                    ret = TryExecuteNonQuery(command);
                    DebugHelper.LogInfo("ret: " + ret, Common.REPORTING_DEBUG);

                    DebugHelper.LogInfo("drop table restricted_access...", Common.REPORTING_DEBUG);
                    cmd = "drop table restricted_access";
                    command = new SqlCommand(cmd, con);
                    command.CommandTimeout = mssqlCommandTimeoutInSeconds;

                    ret = TryExecuteNonQuery(command);
                    DebugHelper.LogInfo("ret: " + ret, Common.REPORTING_DEBUG);

                    DebugHelper.LogInfo("drop table domain...", Common.REPORTING_DEBUG);
                    cmd = "drop table domain";
                    command = new SqlCommand(cmd, con);
                    command.CommandTimeout = mssqlCommandTimeoutInSeconds;

                    ret = TryExecuteNonQuery(command);
                    DebugHelper.LogInfo("ret: " + ret, Common.REPORTING_DEBUG);

                    DebugHelper.LogInfo("drop table category...", Common.REPORTING_DEBUG);
                    cmd = "drop table category";
                    command = new SqlCommand(cmd, con);
                    command.CommandTimeout = mssqlCommandTimeoutInSeconds;

                    ret = TryExecuteNonQuery(command);
                    DebugHelper.LogInfo("ret: " + ret, Common.REPORTING_DEBUG);

                    DebugHelper.LogInfo("drop table users...", Common.REPORTING_DEBUG);
                    cmd = "drop table users";
                    command = new SqlCommand(cmd, con);
                    command.CommandTimeout = mssqlCommandTimeoutInSeconds;

                    ret = TryExecuteNonQuery(command);
                    DebugHelper.LogInfo("ret: " + ret, Common.REPORTING_DEBUG);

                    con.Close();
                }
            }
            catch (Exception ex) 
            {
                // Errors are only logged, so the batch import in the constructor carries on
                // against whatever schema remains.
                DebugHelper.LogError(ex, Common.REPORTING_DEBUG);
            }
        }
    }
}
