/*
 * Reads and updates antivirus-engine settings stored in one table of a SQLite database, whose path
 * and table name are set at construction. Every statement bracket-quotes the table name with ]
 * doubled, while ids and values are passed as parameters. Each method opens its own connection
 * inside a using block. The two read methods let exceptions propagate. The two update methods
 * catch them, retry SQLite errors after 100 ms by recursion against one shared ten-retry budget,
 * and report the outcome as a bool.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class VSHelper
    {
        private string dbPath = string.Empty;
        private string tableName = string.Empty;

        /// <summary>
        /// Shared by UpdateAVEnabled and UpdateAVEngine and never reset, so the instance allows ten
        /// SQLite retries in total over its life.
        /// </summary>
        int errorCount = 0;

        /// <summary>
        /// Path to the Virus Scanner database.
        /// </summary>
        public string DatabasePath 
        {
            get { return dbPath; }
            // Unlike the constructor, the setter does not trim the value.
            set { dbPath = value; }
        }

        /// <summary>
        /// Name of Table
        /// </summary>
        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        /// <summary>
        /// Table name with closing brackets escaped for use inside [ ]
        /// </summary>
        private string EscapedTableName
        {
            // Doubling ] keeps the name inside the [ ] quoting. Example: a name a]b becomes
            // [a]]b].
            get { return (tableName ?? string.Empty).Replace("]", "]]"); }
        }

        /// <param name="dbPath"></param>
        /// <param name="tableName"></param>
        public VSHelper(string dbPath, string tableName)
        {
            // Both arguments are trimmed, so a null for either one throws NullReferenceException.
            DatabasePath = dbPath.Trim();
            TableName =  tableName.Trim();     
        }

        /// <summary>
        /// Get Enabled AV Engines
        /// </summary>
        /// <returns>Sorted list of engine id and enabled state</returns>
        public System.Collections.SortedList GetVSEnginesEnabled()
        {
            System.Collections.SortedList avEnginesEnabled = new SortedList();
            string queryStr = "SELECT [id], [enabled] FROM [" + EscapedTableName + "]";

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3"))
            {
                conn.Open();

                SQLiteCommand cmdGetVSEnabled = new SQLiteCommand(queryStr, conn);
                SQLiteDataReader dbReader = cmdGetVSEnabled.ExecuteReader();

                while (dbReader.Read())
                {
                    // Ids become string keys. A duplicate id makes Add throw ArgumentException,
                    // and Convert.ToBoolean throws on a value it cannot convert; both propagate to
                    // the caller.
                    avEnginesEnabled.Add(dbReader["id"].ToString(), Convert.ToBoolean(dbReader["enabled"]));
                }

                conn.Close();
            }

            return avEnginesEnabled;
        }

        /// <summary>
        /// Get AVDB Listing
        /// </summary>
        /// <returns>Datatable</returns>
        public DataTable GetAVList()
        {
            // Nothing is caught here, so open or query errors reach the caller. A table with no
            // rows yields an empty DataTable.
            DataTable avList = new DataTable();
            string queryStr = "SELECT [id], [check_hours], [check_for_updates], [notify_updates_success], [enabled], [suspicious],[corrupted],[hidden] FROM [" + EscapedTableName + "]";
            
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3"))
            {
                conn.Open();

                SQLiteDataAdapter cmdGetAVList = new SQLiteDataAdapter(queryStr, conn);
                cmdGetAVList.Fill(avList); 

                conn.Close();
            }

            return avList;
        }

        /// <summary>
        /// Saves the enabled list 
        /// </summary>
        /// <param name="avList">List of AVEngines</param>
        /// <returns>True/False - True if saved successfully</returns>
        public bool UpdateAVEnabled(System.Collections.SortedList avList)
        {
            bool bSuccess = false;

            try
            {
                string queryStr = "";

                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3"))
                {
                    conn.Open();

                    // Runs one UPDATE per entry with no transaction. If a later entry fails, the
                    // earlier ones stay written, and the retry writes all of them again.
                    foreach (DictionaryEntry kvp in avList)
                    {
                        queryStr = "UPDATE [" + EscapedTableName + "]"
                                  + " SET [enabled]=@Enabled"
                                  + " WHERE [id]=@Id";

                        SQLiteCommand cmdUpdateVSEnabled = new SQLiteCommand(queryStr, conn);
                        // Values are stored as their ToString text, which for a bool is "True" or
                        // "False".
                        cmdUpdateVSEnabled.Parameters.AddWithValue("@Enabled", kvp.Value.ToString());
                        cmdUpdateVSEnabled.Parameters.AddWithValue("@Id", kvp.Key.ToString());
                        cmdUpdateVSEnabled.ExecuteNonQuery();
                    }

                    conn.Close();
                }

                bSuccess = true;
            }
            catch (SQLiteException sqlEx) 
            {
                // Earlier failures retry silently after 100 ms, and only the final failure, once
                // the budget is exhausted, is logged. The retry's result becomes the return value.
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    bSuccess = UpdateAVEnabled(avList);
                }
                else
                {
                    DebugHelper.LogError(sqlEx, "LANDETRO.WebMonitor.DataHandler");
                    bSuccess = false;
                }
            }
            catch (Exception ex) 
            {
                // Non-SQLite errors, such as a null avList, are logged, and the method returns
                // false.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                bSuccess = false;
            }

            return bSuccess;
        }

        /// <summary>
        /// Gets the AVEngine information
        /// </summary>
        /// <param name="engineID">AVEngine ID</param>
        /// <returns>HashTable of keys</returns>
        public Hashtable GetAVEngineInfo(string engineID)
        {
            Hashtable htAVInfo = new Hashtable();

            string queryStr = "SELECT [id], [check_hours], [check_for_updates], [notify_updates_success], [enabled], [suspicious],[corrupted],[hidden] FROM [" + EscapedTableName
                              + "] WHERE [id] =@Id";

            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3"))
            {
                conn.Open();   
                SQLiteCommand cmdGetAVList = new SQLiteCommand(queryStr, conn);
                cmdGetAVList.Parameters.AddWithValue("@Id", engineID ?? string.Empty);
                SQLiteDataReader dbReader = cmdGetAVList.ExecuteReader();

                // With no matching id the table comes back empty. Two rows with the same id make
                // the second round of Add throw ArgumentException, which propagates to the caller.
                while (dbReader.Read())
                {
                    htAVInfo.Add("id", dbReader["id"]);
                    htAVInfo.Add("check_hours", dbReader["check_hours"]);
                    htAVInfo.Add("check_for_updates", dbReader["check_for_updates"]);
                    htAVInfo.Add("notify_updates_success", dbReader["notify_updates_success"]);
                    htAVInfo.Add("enabled", dbReader["enabled"]);
                    htAVInfo.Add("suspicious", dbReader["suspicious"]);
                    htAVInfo.Add("corrupted", dbReader["corrupted"]);
                    htAVInfo.Add("hidden", dbReader["hidden"]);
                }

                conn.Close();
            }

            return htAVInfo;
        }

        /// <summary>
        /// Saves the AV Engine Settings
        /// </summary>
        /// <param name="engineID">AVEngine ID</param>
        /// <param name="htEngineInfo">Values to update</param>
        /// <returns>True/False - True if save successful</returns>
        public bool UpdateAVEngine(string engineID, Hashtable htEngineInfo)
        {
            bool bSuccess = false;

            try
            {
                string queryStr = "";

                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3"))
                {
                    conn.Open();

                    // Updates every setting except enabled, which only UpdateAVEnabled writes.
                    queryStr = "UPDATE [" + EscapedTableName + "]"
                              + " SET [check_hours] =@CheckHours"
                              + ", [check_for_updates] = @CheckForUpdates"
                              + ", [notify_updates_success] = @NotifyUpdatesSuccess"
                              + ", [suspicious] = @Suspicious"
                              + ", [corrupted]=@Corrupted"
                              + ", [hidden]=@Hidden"
                              + " WHERE [id]=@Id";

                    SQLiteCommand cmdUpdateAV = new SQLiteCommand(queryStr, conn);
                    // check_hours is passed exactly as it is stored in the table. The others go
                    // through Convert.ToString, which turns a missing key's null into an empty
                    // string.
                    cmdUpdateAV.Parameters.AddWithValue("@CheckHours", htEngineInfo["check_hours"]);
                    cmdUpdateAV.Parameters.AddWithValue("@CheckForUpdates", Convert.ToString(htEngineInfo["check_for_updates"]));
                    cmdUpdateAV.Parameters.AddWithValue("@NotifyUpdatesSuccess", Convert.ToString(htEngineInfo["notify_updates_success"]));
                    cmdUpdateAV.Parameters.AddWithValue("@Suspicious", Convert.ToString(htEngineInfo["suspicious"]));
                    cmdUpdateAV.Parameters.AddWithValue("@Corrupted", Convert.ToString(htEngineInfo["corrupted"]));
                    cmdUpdateAV.Parameters.AddWithValue("@Hidden", Convert.ToString(htEngineInfo["hidden"]));
                    cmdUpdateAV.Parameters.AddWithValue("@Id", engineID ?? string.Empty);
                    cmdUpdateAV.ExecuteNonQuery();

                    conn.Close();
                }

                bSuccess = true;
            }
            catch (SQLiteException sqlEx) 
            {
                // Uses the same shared retry budget and silent retries as UpdateAVEnabled.
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    bSuccess = UpdateAVEngine(engineID, htEngineInfo);
                }
                else
                {
                    DebugHelper.LogError(sqlEx, "LANDETRO.WebMonitor.DataHandler");
                    bSuccess = false;
                }
            }
            catch (Exception ex) 
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                bSuccess = false;
            }

            return bSuccess;
        }
    }
}
