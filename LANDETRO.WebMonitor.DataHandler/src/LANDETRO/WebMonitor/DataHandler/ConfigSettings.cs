/*
 * Keeps string options and an access list in a SQLite database file whose path is given at
 * construction, and each public method opens its own connection with a "Data
 * Source=<path>;Version=3" string. The option methods read and write a two-column Config table
 * (Item, Value), creating the table and a default row when either is missing; CheckOptionEnabled
 * stores booleans as "Enabled" or "Disabled". The access list methods read or wholly rewrite the
 * table named by TableName. ChangeDownloadWindowLanguage does not touch the database and switches
 * three HTML pages by copying language variants over fixed file names.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Data.SQLite;

using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class ConfigSettings
    {
        /// <summary>
        /// Path to the SQLite file, trimmed by both constructors and put directly into every
        /// connection string.
        /// </summary>
        private string dbPath = string.Empty;
        /// <summary>
        /// Table whose existence the option methods check, and which the access list methods read
        /// or replace.
        /// </summary>
        private string tableName = string.Empty;
        /// <summary>
        /// Item key used by every option read, insert and update; it stays empty when the
        /// two-argument constructor is used.
        /// </summary>
        private string optionName = string.Empty;

        /// <summary>
        /// Counts SQLiteException retries in UpdateAccessControlList. It is never reset, so the ten
        /// allowed retries are shared by all calls on one instance.
        /// </summary>
        private int errorCount = 0;

        public string DatabasePath
        {
            get { return dbPath; }
            set { dbPath = value; }
        }

        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        public string OptionName
        {
            get { return optionName; }
            set { optionName = value; }
        }

        /// <summary>
        /// Trims each argument; a null argument makes Trim throw partway through construction.
        /// </summary>
        public ConfigSettings(string dbPath, string tableName, string optionName)
        {
            DatabasePath = dbPath.Trim();
            TableName = tableName.Trim();
            OptionName = optionName.Trim();
        }

        /// <summary>
        /// Leaves OptionName empty, so option methods called on such an instance would use an empty
        /// Item key.
        /// </summary>
        public ConfigSettings(string dbPath, string tableName)
        {
            DatabasePath = dbPath.Trim();
            TableName = tableName.Trim();
        }

        /// <summary>
        /// Only tests that the file is present; it does not open or validate it.
        /// </summary>
        private bool CheckDBExists()
        {
            return File.Exists(DatabasePath);
        }

        /// <summary>
        /// Filters the connection's "Tables" schema collection on Table_Name; one or more matching
        /// rows means the table exists.
        /// </summary>
        private bool CheckTableExists(SQLiteConnection conn)
        {
            DataRow[] r = conn.GetSchema("Tables").Select("Table_Name = '" + TableName + "'");
            return r.Length > 0;
        }

        /// <summary>
        /// Returns the stored value for OptionName, adding defaultValue when none is found. It
        /// checks for TableName but reads and inserts into [Config], so the two agree only when
        /// TableName is Config. Errors inside the try are logged, not thrown, and res is returned
        /// as it stands: string.Empty if the query failed, or null if the query found nothing and
        /// the default insert then failed.
        /// </summary>
        public string GetOptionValue(string defaultValue)
        {
            string res = string.Empty;
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3");
            conn.Open();
            if (CheckTableExists(conn))
            {
                try
                {
                    string stmt = "SELECT [Value] FROM [Config] WHERE [Item]=@Name";
                    SQLiteCommand cmd = new SQLiteCommand(stmt, conn);

                    SQLiteParameter param = new SQLiteParameter("Name");
                    param.Value = OptionName;
                    cmd.Parameters.Add(param);

                    res = (string)cmd.ExecuteScalar();

                    // ExecuteScalar gives null when no row matches, so the default is stored and
                    // later reads find it.
                    if (res == null)
                    {
                        CreateOption(conn, defaultValue);

                        res = defaultValue;
                    }
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
                }
                finally
                {
                    conn.Close();
                }
            }
            else
            {
                // These steps sit outside the try, so their errors reach the caller instead of
                // being logged.
                CreateConfigTable(conn);
                CreateOption(conn, defaultValue);

                res = defaultValue;
            }

            return res;
        }

        /// <summary>
        /// Connection-sharing form for CheckOptionEnabled: same query, but it never inserts and
        /// turns a missing row into "", so the caller's Equals checks need no null test.
        /// </summary>
        private string GetOptionValue(SQLiteConnection conn)
        {
            string res = string.Empty;

            string stmt = "SELECT [Value] FROM [Config] WHERE [Item]=@Name";
            SQLiteCommand cmd = new SQLiteCommand(stmt, conn);

            SQLiteParameter param = new SQLiteParameter("Name");
            param.Value = OptionName;
            cmd.Parameters.Add(param);

            res = (string)cmd.ExecuteScalar();

            if (res == null)
                res = "";

            return res;
        }

        /// <summary>
        /// Always inserts; Config has no key, so each call adds a row even when the Item already
        /// exists.
        /// </summary>
        private void CreateOption(SQLiteConnection conn, string defaultValue)
        {
            string stmt = "INSERT INTO [Config]([Item], [Value]) VALUES (@Name, @Value)";
            SQLiteCommand cmd = new SQLiteCommand(stmt, conn);

            SQLiteParameter param = new SQLiteParameter("Name");
            param.Value = OptionName;
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("Value");
            param.Value = defaultValue;
            cmd.Parameters.Add(param);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Boolean form used by CheckOptionEnabled: true is stored as "Enabled" and false as
        /// "Disabled", the only two strings that method recognises on read.
        /// </summary>
        private void CreateOption(SQLiteConnection conn, bool defaultValue)
        {
            string val = string.Empty;

            if (defaultValue)
                val = "Enabled";
            else
                val = "Disabled";

            string stmt = "INSERT INTO [Config]([Item], [Value]) VALUES (@Name, @Value)";
            SQLiteCommand cmd = new SQLiteCommand(stmt, conn);

            SQLiteParameter param = new SQLiteParameter("Name");
            param.Value = OptionName;
            cmd.Parameters.Add(param);

            param = new SQLiteParameter("Value");
            param.Value = val;
            cmd.Parameters.Add(param);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Creates Config with two text columns and no key; running it when the table exists makes
        /// ExecuteNonQuery throw.
        /// </summary>
        private void CreateConfigTable(SQLiteConnection conn)
        {
            string stmt =
                "CREATE TABLE [Config] " +
                    "([Item] [Text], [Value] [Text])";

            SQLiteCommand cmd = new SQLiteCommand(stmt, conn);

            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Sets Value on the Config rows whose Item equals OptionName. A missing row is not an
        /// error, because the update simply affects no rows, so the row has to be created first by
        /// GetOptionValue or CheckOptionEnabled. Failures are logged and replaced by a generic
        /// exception that does not carry the original as its inner exception.
        /// </summary>
        public void UpdateOptionValue(string optionValue)
        {
            SQLiteConnection conn02 = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3");

            try
            {
                string stmt = "UPDATE [Config] SET [Value]=@Value WHERE [ITEM]=@Name";

                SQLiteCommand cmd = new SQLiteCommand(stmt, conn02);

                SQLiteParameter param = new SQLiteParameter("Value");

                param.Value = optionValue;
                cmd.Parameters.Add(param);

                param = new SQLiteParameter("Name");
                param.Value = optionName;

                cmd.Parameters.Add(param);

                conn02.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
                throw new Exception("Failed to change option value");
            }
            finally
            {
                // Close is wrapped so that an error there cannot replace the exception thrown from
                // the catch.
                try
                {
                    conn02.Close();
                }
                catch
                {
                    // suppress errors produced by closing the connection
                }
            }
        }

        /// <summary>
        /// Reads OptionName as a flag: "Enabled" gives true and "Disabled" gives false, compared
        /// case-sensitively. Any other value, including a missing row read as "", inserts
        /// defaultValue and sets dbChanged. For example, a stored "enabled" does not match, so with
        /// defaultValue true a new "Enabled" row is added and true is returned. dbChanged is true
        /// only when this call wrote to the database.
        /// </summary>
        public bool CheckOptionEnabled(bool defaultValue, out bool dbChanged)
        {
            dbChanged = false;
            SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3");

            try
            {
                conn.Open();

                // When this check fails, a warning is logged and control falls through to the
                // final return of defaultValue, with dbChanged still false.
                if (CheckDBExists())
                {
                    if (CheckTableExists(conn))
                    {
                        string val = GetOptionValue(conn);
                        if (val.Equals("Enabled"))
                            return true;
                        else if (val.Equals("Disabled"))
                            return false;
                        else
                        {
                            CreateOption(conn, defaultValue);
                            dbChanged = true;
                            return defaultValue;
                        }
                    }
                    else
                    {
                        CreateConfigTable(conn);
                        CreateOption(conn, defaultValue);
                        dbChanged = true;
                        return defaultValue;
                    }
                }
                else
                {
                    DebugHelper.LogWarning("Configuration Database not found!", Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
                }
            }
            catch (Exception ex)
            {
                // Database errors are logged and rethrown as a generic exception, so a failure
                // never yields defaultValue.
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
                throw new Exception("Failed to obtain Option Enabled");
            }
            finally
            {
                conn.Close();
            }

            return defaultValue;
        }

        /// <summary>
        /// Loads every (name, item_type) row of TableName into a SortedList keyed by name, so
        /// entries come back ordered by name. SortedList.Add throws on a repeated name, which ends
        /// the read. Values are taken with ToString, so a NULL column becomes "".
        /// </summary>
        public SortedList GetAccessControlList()
        {
            SortedList accessList = new SortedList();

            string stmt = "SELECT [name], [item_type] FROM [" + tableName + "]";

            using (SQLiteConnection dbConn = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3"))
            {
                dbConn.Open();
                SQLiteCommand cmd = new SQLiteCommand(stmt, dbConn);

                SQLiteDataReader dr = cmd.ExecuteReader();

                while (dr.Read())
                {
                    accessList.Add(dr["name"].ToString(), dr["item_type"].ToString());
                }

                dbConn.Close();
            }
            return accessList;
        }

        /// <summary>
        /// Replaces the whole contents of TableName with accessList: it deletes all rows, then
        /// inserts one row per entry using ToString of each key and value. The steps run without a
        /// transaction. On SQLiteException it waits 100 ms and calls itself again, which restarts
        /// from the delete. Once errorCount has reached 10, the error is logged and false is
        /// returned. Other exceptions are logged and also return false.
        /// </summary>
        public bool UpdateAccessControlList(SortedList accessList)
        {
            bool success = false;

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + DatabasePath + ";Version=3"))
                {
                    conn.Open();

                    string stmt = "DELETE FROM [" + tableName + "]";
                    SQLiteCommand cmd = new SQLiteCommand(stmt, conn);
                    cmd.ExecuteNonQuery();

                    // Entries come in the SortedList's key order, and a new command is built for
                    // each one.
                    foreach (DictionaryEntry item in accessList)
                    {
                        stmt = "INSERT INTO [" + TableName + "] ([name], [item_type]) VALUES (@Name, @Type)";
                        cmd = new SQLiteCommand(stmt, conn);

                        SQLiteParameter param = new SQLiteParameter("Name");
                        param.Value = item.Key.ToString();
                        cmd.Parameters.Add(param);

                        param = new SQLiteParameter("Type");
                        param.Value = item.Value.ToString();
                        cmd.Parameters.Add(param);

                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();

                    success = true;
                }

                return success;
            }
            catch(SQLiteException ex)
            {
                // Example: on a fresh instance, the first ten SQLite errors each sleep 100 ms and
                // retry; the eleventh, whether in this call or a later one, is logged and returns
                // false.
                if (errorCount < 10)
                {
                    errorCount++;
                    System.Threading.Thread.Sleep(100);
                    success = UpdateAccessControlList(accessList);
                    
                }
                else
                {
                    DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
                    return false;
                }
                

            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
                return false;
            }

            return success;
        }

        /// <summary>
        /// Activates one language's pages by copying its variants over DownloadingPage.html in
        /// rootPath and over HTTPSWarning.html and BlockingMSG.html in intPath, overwriting them.
        /// The language is matched after ToLower, so "French" selects the -FR files, and an
        /// unlisted language copies nothing. Only the DownloadingPage variant is checked for
        /// existence; a missing HTTPSWarning or BlockingMSG variant makes File.Copy throw, which is
        /// logged and rethrown after any earlier copy has already happened.
        /// </summary>
        public void ChangeDownloadWindowLanguage(string rootPath, string intPath, string language)
        {
            try
            {


                // The English and Italian download pages use an underscore suffix (_Eng, _IT),
                // while every other variant file uses a hyphen.
                if (language.ToLower().Equals("english"))
                {
                    if (File.Exists(rootPath + "\\DownloadingPage_Eng.html"))
                    {
                        File.Copy(rootPath + "\\DownloadingPage_Eng.html", rootPath + "\\DownloadingPage.html", true);
                        File.Copy(intPath + "\\HTTPSWarning-EN.html", intPath + "\\HTTPSWarning.html", true);
                        File.Copy(intPath + "\\BlockingMSG-EN.html", intPath + "\\BlockingMSG.html", true);
                    }
                }
                else if (language.ToLower().Equals("simplified chinese"))
                {
                    if (File.Exists(rootPath + "\\DownloadingPage-CN.html"))
                    {
                        File.Copy(rootPath + "\\DownloadingPage-CN.html", rootPath + "\\DownloadingPage.html", true);
                        File.Copy(intPath + "\\HTTPSWarning-CN.html", intPath + "\\HTTPSWarning.html", true);
                        File.Copy(intPath + "\\BlockingMSG-CN.html", intPath + "\\BlockingMSG.html", true);
                    }
                }
                else if (language.ToLower().Equals("traditional chinese"))
                {
                    if (File.Exists(rootPath + "\\DownloadingPage-TW.html"))
                    {
                        File.Copy(rootPath + "\\DownloadingPage-TW.html", rootPath + "\\DownloadingPage.html", true);
                        File.Copy(intPath + "\\HTTPSWarning-TW.html", intPath + "\\HTTPSWarning.html", true);
                        File.Copy(intPath + "\\BlockingMSG-TW.html", intPath + "\\BlockingMSG.html", true);
                    }
                }
                else if (language.ToLower().Equals("french"))
                {
                    if (File.Exists(rootPath + "\\DownloadingPage-FR.html"))
                    {
                        File.Copy(rootPath + "\\DownloadingPage-FR.html", rootPath + "\\DownloadingPage.html", true);
                        File.Copy(intPath + "\\HTTPSWarning-FR.html", intPath + "\\HTTPSWarning.html", true);
                        File.Copy(intPath + "\\BlockingMSG-FR.html", intPath + "\\BlockingMSG.html", true);
                    }
                }
                else if (language.ToLower().Equals("german"))
                {
                    if (File.Exists(rootPath + "\\DownloadingPage-DE.html"))
                    {
                        File.Copy(rootPath + "\\DownloadingPage-DE.html", rootPath + "\\DownloadingPage.html", true);
                        File.Copy(intPath + "\\HTTPSWarning-DE.html", intPath + "\\HTTPSWarning.html", true);
                        File.Copy(intPath + "\\BlockingMSG-DE.html", intPath + "\\BlockingMSG.html", true);
                    }
                }
                else if (language.ToLower().Equals("italian"))
                {
                    if (File.Exists(rootPath + "\\DownloadingPage_IT.html"))
                    {
                        File.Copy(rootPath + "\\DownloadingPage_IT.html", rootPath + "\\DownloadingPage.html", true);
                        File.Copy(intPath + "\\HTTPSWarning-IT.html", intPath + "\\HTTPSWarning.html", true);
                        File.Copy(intPath + "\\BlockingMSG-IT.html", intPath + "\\BlockingMSG.html", true);
                    }
                }
                else if (language.ToLower().Equals("russian"))
                {
                    if (File.Exists(rootPath + "\\DownloadingPage-RU.html"))
                    {
                        File.Copy(rootPath + "\\DownloadingPage-RU.html", rootPath + "\\DownloadingPage.html", true);
                        File.Copy(intPath + "\\HTTPSWarning-RU.html", intPath + "\\HTTPSWarning.html", true);
                        File.Copy(intPath + "\\BlockingMSG-RU.html", intPath + "\\BlockingMSG.html", true);
                    } 
                }
                else if (language.ToLower().Equals("spanish"))
                {
                    if (File.Exists(rootPath + "\\DownloadingPage-ES.html"))
                    {
                        File.Copy(rootPath + "\\DownloadingPage-ES.html", rootPath + "\\DownloadingPage.html", true);
                        File.Copy(intPath + "\\HTTPSWarning-ES.html", intPath + "\\HTTPSWarning.html", true);
                        File.Copy(intPath + "\\BlockingMSG-ES.html", intPath + "\\BlockingMSG.html", true);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
                throw ex;
            }
        }
    }
}
