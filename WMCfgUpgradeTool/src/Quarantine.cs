/*
 * Makes sure the SQLite quarantine database exists under the install folder's Interface\App_Data,
 * creating the file and its quarantine table. The constructor owns the connection, hands it by
 * reference to the creation step and closes it in finally; every exception in both methods is
 * caught, so construction never fails. QuarantineItem is a separate holder of entry values whose
 * properties, apart from Action, just read and write their fields.
 */
using System;
using System.Data.SQLite;
using System.Security.Principal;
using System.IO;

namespace WMCfgUpgradeTool
{
    public class Quarantine
    {
        public Quarantine(String quardbPath)
        {
            try
            {
                String sqlitedbPath = quardbPath + @"\Interface\App_Data\quarantine.db";

                // Version=3 selects SQLite format 3 for this connection.
                SQLiteConnection sqlitedbconnect = new SQLiteConnection("Data Source=" + sqlitedbPath + ";Version=3");
                try
                {
                    CreateQuarantineDB(sqlitedbPath, ref sqlitedbconnect);
                }
                catch { }
                finally
                {
                    sqlitedbconnect.Close();
                }
            }
            catch { }
        }

        private void CreateQuarantineDB(String quardbPath, ref SQLiteConnection conn)
        {
            // A zero-byte file is created when none exists; SQLite opens such a file as an empty
            // database.
            if (!File.Exists(quardbPath))
            {
                FileStream sqlitedb = File.Create(quardbPath);
                sqlitedb.Close();
            }
            try
            {
                conn.Open();
                // Without IF NOT EXISTS this statement throws when the table is already there, and
                // the catch below absorbs that, so reruns leave existing rows in place.
                string createTable = "CREATE TABLE quarantine(url  TEXT, filename TEXT, ip TEXT, user TEXT, rid INTEGER, reason TEXT, ntodo INTEGER, ntadmins TEXT, ntuser TEXT, email TEXT, aemails TEXT, action INTEGER, inserted TEXT, destruct TEXT);";
                SQLiteCommand createCmd = new SQLiteCommand(createTable, conn);
                createCmd.ExecuteNonQuery();
            }
            catch { }
        }
    }
    /// <summary>
    /// Of the table's columns, ntodo, ntadmins and ntuser have no matching property here.
    /// </summary>
    public class QuarantineItem
    {
        private String url;
        private String filename;
        private String ip;
        private String user;
        private int rid;
        private String reason;
        private String email;
        private String aemails;
        private DateTime insert;
        private DateTime destruct;

        public QuarantineItem()
        {
        }

        public int Action
        {
            // Always 1; there is no setter, so every item reports the same action.
            get { return 1; }
        }

        public String Url
        {
            set { url = value; }
            get { return url; }
        }

        public String Filename
        {
            set { filename = value; }
            get { return filename; }
        }

        public String Ip
        {
            set { ip = value; }
            get { return ip; }
        }

        public String User
        {
            set { user = value; }
            get { return user; }
        }

        public int Rid
        {
            set { rid = value; }
            get { return rid; }
        }

        public String Reason
        {
            set { reason = value; }
            get { return reason; }
        }

        public String Email
        {
            set { email = value; }
            get { return email; }
        }

        public String Aemails
        {
            set { aemails = value; }
            get { return aemails; }
        }

        public DateTime Insert
        {
            set { insert = value; }
            get { return insert; }
        }

        public DateTime Destruct
        {
            set { destruct = value; }
            get { return destruct; }
        }
    }
}
