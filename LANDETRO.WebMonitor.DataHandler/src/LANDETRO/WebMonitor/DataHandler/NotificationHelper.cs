using System.Collections.Generic;
using System.Data.SQLite;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Reads and replaces the global notification e-mail list (tb_NotificationEmailList in
    /// configuration.db, one [email_address] per row).
    /// </summary>
    public class NotificationHelper
    {
        private string dbPath = string.Empty;
        private string tableName = string.Empty;

        public NotificationHelper(string dbPath, string tableName)
        {
            this.dbPath = dbPath.Trim();
            this.tableName = tableName.Trim();
        }

        /// <summary>
        /// Gets the stored e-mail addresses, in table order.
        /// </summary>
        public List<string> GetEmailAddresses()
        {
            List<string> addresses = new List<string>();

            using (SQLiteConnection sqlConn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
            {
                sqlConn.Open();
                SQLiteCommand cmd = new SQLiteCommand("SELECT [email_address] FROM [" + tableName + "]", sqlConn);
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (!reader.IsDBNull(0))
                            addresses.Add(reader.GetString(0));
                    }
                }
            }

            return addresses;
        }

        /// <summary>
        /// Replaces the stored list with the given addresses in one transaction; a failure throws
        /// and leaves the old list.
        /// </summary>
        public void UpdateNotifications(List<string> addresses)
        {
            using (SQLiteConnection sqlConn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
            {
                sqlConn.Open();
                using (SQLiteTransaction trans = sqlConn.BeginTransaction())
                {
                    new SQLiteCommand("DELETE FROM [" + tableName + "]", sqlConn, trans).ExecuteNonQuery();
                    foreach (string address in addresses)
                    {
                        SQLiteCommand cmd = new SQLiteCommand("INSERT INTO [" + tableName + "] ([email_address]) VALUES (@Email)", sqlConn, trans);
                        cmd.Parameters.Add(new SQLiteParameter("Email", address));
                        cmd.ExecuteNonQuery();
                    }
                    trans.Commit();
                }
            }
        }
    }
}
