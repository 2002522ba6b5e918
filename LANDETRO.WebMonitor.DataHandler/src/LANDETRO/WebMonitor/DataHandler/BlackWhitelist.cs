/*
 * Reads and rewrites one SQLite table, chosen by name at construction. The table holds either
 * permanent list items (name, item_type) or temporary grants (grant_name, grant_type, access,
 * ttl). The table name is put straight into the SQL inside square brackets, while row values go in
 * as parameters. The save methods replace the whole table with the rows of a DataTable, the delete
 * methods remove rows by name or by id, and the two getters return every row and column. All
 * writing methods catch SQLite errors and retry by calling themselves after 100 ms, sharing one
 * counter that is never reset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using LANDETRO.WebMonitor.Common;
using System.Data;
using System.Threading;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class BlackWhitelist
    {
        private string dbPath = String.Empty;
        private string tableName = String.Empty;

        /// <summary>
        /// Shared by all four writing methods and never reset, so one instance gets at most ten
        /// SQLite retries in total. After that, each SQLite error is logged and the method returns
        /// false at once.
        /// </summary>
        int errorCount = 0;
 
        /// <summary>
        /// Can be set after construction, and later calls use the new path as given, without
        /// trimming.
        /// </summary>
        public string DatabasePath
        {
            get { return dbPath; }
            set { dbPath = value; }
        }

        /// <summary>
        /// Also settable, and the value goes inside the SQL brackets exactly as given.
        /// </summary>
        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public BlackWhitelist(string dbPath, string tableName)
        {
            // Trim throws on a null path or table name.
            this.DatabasePath = dbPath.Trim();
            this.TableName = tableName.Trim();
        }

        private bool CheckDBExists()
        {
            bool retValue = false;
            if (File.Exists(this.DatabasePath))
            {
                retValue = true;
            }
            
            return retValue;
        }

        /// <summary>
        /// Method to save black/whitelist items to DB
        /// </summary>
        /// <param name="dtNewItems">Data table with new items</param>
        /// <returns>Returns true if SQlite connection and SQL transaction goes through</returns>
        public bool SavePermListItems(DataTable dtNewItems)
        {
            // Set to true only after the using block finishes without an exception.
            bool retValue = false;

            try
            {
                string sql = "";
                using (SQLiteConnection con = new SQLiteConnection("Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    con.Open();
                    // The delete and all inserts share this transaction, so the full replacement
                    // takes effect only at Commit.
                    SQLiteTransaction tx = con.BeginTransaction();

                    // Empties the table first because the DataTable is the complete new content,
                    // so an empty DataTable leaves an empty table.
                    sql = "DELETE FROM [" + tableName + "]";

                    SQLiteCommand cmd = new SQLiteCommand(sql, con);
                    cmd.ExecuteNonQuery();

                    // The input table must have Value and ItemType columns. Otherwise indexing the
                    // row throws, the uncommitted delete is rolled back, and the catch below
                    // returns false.
                    foreach (DataRow dr in dtNewItems.Rows)
                    {
                        SQLiteParameter parVal = new SQLiteParameter("Value");
                        parVal.Value = dr["Value"];

                        // The parameters bind @Value and @ItemType. ItemType is stored as its
                        // string form, and Value as the row's raw object.
                        sql = "INSERT INTO [" + TableName + "] ([name], [item_type]) VALUES (@Value,@ItemType)";
                        
                        cmd = new SQLiteCommand(sql, con);
                        cmd.Parameters.Add(parVal);

                        SQLiteParameter parType = new SQLiteParameter("ItemType");
                        parType.Value = dr["ItemType"].ToString();
                        cmd.Parameters.Add(parType);

                        cmd.ExecuteNonQuery();
                    }

                    tx.Commit();
                    con.Close();
                }
                retValue = true;
            }
            catch (SQLiteException SqlEx)
            {
                // A retry starts over with a new connection and a new delete, so a rolled-back
                // attempt leaves nothing behind. SQLite errors are logged only once the retries
                // are used up.
                if (errorCount < 10)
                {
                    //Retry saving list items every 100ms for 10 times
                    errorCount++;
                    Thread.Sleep(100);
                    retValue = SavePermListItems(dtNewItems);
                }
                else
                {
                    DebugHelper.LogError(SqlEx, "LANDETRO.WebMonitor.DataHandler");
                    retValue = false;
                }
            }
            catch (Exception Ex)
            {
                // Any non-SQLite error is logged and returns false with no retry.
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.DataHandler");
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Method to save black/whitelist items to DB
        /// </summary>
        /// <param name="dtNewItems">Data table with new items</param>
        /// <returns>Returns true if SQlite connection and SQL transaction goes through</returns>
        public bool SaveTempListItems(DataTable dtNewItems)
        {
            bool retValue = false;

            try
            {
                string sql = "";
                using (SQLiteConnection con = new SQLiteConnection("Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    con.Open();

                    // There is no transaction here, so each statement commits on its own. If
                    // something fails after the delete, the table holds only the rows inserted
                    // before the failure until a retry runs the delete and all inserts again.
                    sql = "DELETE FROM [" + tableName + "]";

                    SQLiteCommand cmd = new SQLiteCommand(sql, con);
                    cmd.ExecuteNonQuery();

                    foreach (DataRow dr in dtNewItems.Rows)
                    {
                        // The input rows need GrantToName, GrantType, AccessTo and TTL columns.
                        // GrantType and TTL are written as strings, and the other two as their raw
                        // values.
                        sql = "INSERT INTO [" + TableName + "] ([grant_name], [grant_type], [access], [ttl]) VALUES (@GrantToName,@GrantType,@AccessTo,@TTL)";
                        
                        cmd = new SQLiteCommand(sql, con);
                        
                        SQLiteParameter parVal = new SQLiteParameter("GrantToName");
                        parVal.Value = dr["GrantToName"];
                        cmd.Parameters.Add(parVal);

                        parVal = new SQLiteParameter("GrantType");
                        parVal.Value = dr["GrantType"].ToString();
                        cmd.Parameters.Add(parVal);

                        parVal = new SQLiteParameter("AccessTo");
                        parVal.Value = dr["AccessTo"];
                        cmd.Parameters.Add(parVal);

                        parVal = new SQLiteParameter("TTL");
                        parVal.Value = dr["TTL"].ToString();
                        cmd.Parameters.Add(parVal);

                        cmd.ExecuteNonQuery();
                    }
                    
                    con.Close();
                }
                retValue = true;
            }
            catch (SQLiteException SqlEx)
            {
                if (errorCount < 10)
                {
                    //Retry saving list items every 100ms for 10 times
                    errorCount++;
                    Thread.Sleep(100);
                    retValue = SaveTempListItems(dtNewItems);
                }
                else
                {
                    // After the tenth retry, the SQLite error is logged and false is returned.
                    // Earlier failures are not logged.
                    DebugHelper.LogError(SqlEx, "LANDETRO.WebMonitor.DataHandler");
                    retValue = false;
                }
            }
            catch (Exception Ex)
            {
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.DataHandler");
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Method to get the Permanent black/whitelisted items from DB
        /// </summary>
        /// <returns>Returns a data table</returns>
        public DataTable GetPermList()
        {
            DataTable dt = new DataTable();
            // Loads every row and column of the table. No errors are caught here, so SQLite and
            // other exceptions reach the caller.
            string sql = "SELECT * FROM [" + tableName + "]";

            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + this.DatabasePath + ";Version=3"))
            {
                con.Open();
                SQLiteDataAdapter adapt = new SQLiteDataAdapter(sql, con);
                adapt.Fill(dt);
                con.Close();
            }

            return dt;
        }

        /// <summary>
        /// Method to get the Temporary black/whitelisted items from DB
        /// </summary>
        /// <returns>Returns a data table</returns>
        public DataTable GetTempList()
        {
            DataTable dt = new DataTable();
            // Same query as GetPermList. Which list comes back depends only on the table name
            // given at construction.
            string sql = "SELECT * FROM [" + tableName + "]";

            using (SQLiteConnection con = new SQLiteConnection("Data Source=" + this.DatabasePath + ";Version=3"))
            {
                con.Open();
                SQLiteDataAdapter adapt = new SQLiteDataAdapter(sql, con);
                adapt.Fill(dt);
                con.Close();
            }

            return dt;
        }

        /// <summary>
        /// Method to delete an item from the Permanent Black/Whitelist DB
        /// </summary>
        /// <param name="valueList">The names of the items to be deleted</param>
        /// <returns>Returns true if deleted succesfully</returns>
        public bool DeletePermItem(List<string> valueList)
        {
            bool retValue = false;
            try
            {
                string sql = "";
                using (SQLiteConnection con = new SQLiteConnection("Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    con.Open();

                    // Runs one DELETE per name on the same connection, each committing on its own.
                    // A name with no matching row deletes nothing, and an empty list still returns
                    // true.
                    foreach (string value in valueList)
                    {
                        SQLiteParameter parVal = new SQLiteParameter("Value");
                        parVal.Value = value;

                        sql = "DELETE FROM [" + tableName + "] WHERE [name] = @Value";
                    
                        SQLiteCommand cmd = new SQLiteCommand(sql, con);
                        cmd.Parameters.Add(parVal);
                        cmd.ExecuteNonQuery();   
                    }

                    con.Close();
                }

                retValue = true;
            }
            catch (SQLiteException SqlEx)
            {
                if (errorCount < 10)
                {
                    //Retry deleting list items every 100ms for 10 times
                    errorCount++;
                    Thread.Sleep(100);
                    // A retry runs the deletes again for every name, including ones already
                    // removed, which then match nothing.
                    retValue = DeletePermItem(valueList);
                }
                else
                {
                    DebugHelper.LogError(SqlEx, "LANDETRO.WebMonitor.DataHandler");
                    retValue = false;
                }
            }
            catch (Exception Ex)
            {
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.DataHandler");
                retValue = false;
            }

            return retValue;
        }

        /// <summary>
        /// Method to delete an item from the Temporary Black/Whitelist DB
        /// </summary>
        /// <param name="valueList">The ids of the items to be deleted</param>
        /// <returns>Returns true if deleted succesfully</returns>
        public bool DeleteTempItem(List<string> valueList)
        {
            bool retValue = false;

            try
            {
                string sql = "";
                using (SQLiteConnection con = new SQLiteConnection("Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    con.Open();

                    foreach(string value in valueList)
                    {
                        // Rows are matched by id. Each string is passed as the parameter value,
                        // and a null entry becomes an empty string.
                        sql = "DELETE FROM [" + tableName + "] WHERE [id] = @Id";

                        SQLiteCommand cmd = new SQLiteCommand(sql, con);

                        SQLiteParameter parVal = new SQLiteParameter("Id");
                        parVal.Value = value ?? String.Empty;
                        cmd.Parameters.Add(parVal);

                        cmd.ExecuteNonQuery();
                    }

                    con.Close();
                }

                retValue = true;
            }
            catch (SQLiteException SqlEx)
            {
                if (errorCount < 10)
                {
                    //Retry deleting list items every 100ms for 10 times
                    errorCount++;
                    Thread.Sleep(100);
                    // Whatever the nested call returns is returned from here, so the caller sees
                    // only the final outcome.
                    retValue = DeleteTempItem(valueList);
                }
                else
                {
                    DebugHelper.LogError(SqlEx, "LANDETRO.WebMonitor.DataHandler");
                    retValue = false;
                }
            }
            catch (Exception Ex)
            {
                DebugHelper.LogError(Ex, "LANDETRO.WebMonitor.DataHandler");
                retValue = false;
            }

            return retValue;
        }
    }
}
