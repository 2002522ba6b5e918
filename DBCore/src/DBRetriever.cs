namespace DBCore
{
    using System;
    using System.IO;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Database retriever.
    /// </summary>
    public class DBRetriever
    {
        /// <summary>
        /// The DB path.
        /// </summary>
        private string dbPath;
        /// <summary>
        /// The backup path.
        /// </summary>
        private string backupPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="DBRetriever"/> class.
        /// </summary>
        /// <param name="dbPath">The DB path.</param>
        public DBRetriever(string dbPath)
        {
            this.dbPath = dbPath;
            // The backup folder name is appended directly, so dbPath must end with a separator to
            // get a subfolder; "C:\db\" gives "C:\db\Backup".
            this.backupPath = dbPath + "Backup";

            if (!Directory.Exists(this.backupPath))
            {
                Directory.CreateDirectory(this.backupPath);
            }
        }

        /// <summary>
        /// send file for transfer.
        /// </summary>
        /// <param name="file">The file.</param>
        public void SendFileForTransfer(string file)
        {
            try
            {
                DebugHelper.LogInfo("Checking file: " + file, "DBCore");
                string dbName = Path.GetFileName(file);
                if (dbName.ToLower().Contains("wmhistory") && dbName.ToLower().EndsWith(".db"))
                {
                    // Assumes nine characters before an eight-digit yyyyMMdd stamp;
                    // "wmhistory20240115.db" gives "20240115". A shorter name throws and is only
                    // logged.
                    string logDate = dbName.Substring(9, 8);

                    // The full path is built from dbPath plus the bare name, so the file is
                    // expected directly in dbPath.
                    object[] params1 = new object[] { logDate, this.dbPath + dbName, dbName };
                    this.ProcessDB(params1);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
            }
        }

        /// <summary>
        /// Processes the file.
        /// </summary>
        /// <param name="dbInformation">The DB information.</param>
        private void ProcessDB(object dbInformation)
        {
            try
            {
                object[] allParams = (object[])dbInformation;

                // Parses the yyyyMMdd string; non-digits or an invalid date throw and skip both
                // processing and backup.
                DateTime logDate = new DateTime(
                    Convert.ToInt32(((string)allParams[0]).Substring(0, 4)), 
                    Convert.ToInt32(((string)allParams[0]).Substring(4, 2)), 
                    Convert.ToInt32(((string)allParams[0]).Substring(6, 2)));
                string dbAbsolutePath = (string)allParams[1];

                DebugHelper.LogInfo("Processing file: " + dbAbsolutePath, "DBCore");

                // create a new instance of the maindb reader
                SqliteReader sqlReader = new SqliteReader();
                sqlReader.ProcessHistoryDB((string)dbAbsolutePath, logDate);

                // The history file is moved only after it has been processed, so a failed run
                // leaves it in place for another attempt.
                this.BackUpFile((string)allParams[2]);

                // check wmaction 
                // Named as the engine names it (WMActionyyyyMMdd.db); a lower-cased path misses
                // the file where names are case-sensitive.
                string actionDBName = Regex.Replace(dbAbsolutePath, "wmhistory", "WMAction", RegexOptions.IgnoreCase);

                if (File.Exists(actionDBName))
                {
                    DebugHelper.LogInfo("Matching action db found: " + actionDBName, "DBCore");
                    sqlReader.ProcessActionDB(actionDBName, logDate);

                    this.BackUpFile(Regex.Replace((string)allParams[2], "wmhistory", "WMAction", RegexOptions.IgnoreCase));
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
            }
        }

        /// <summary>
        /// Backups up the file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        private void BackUpFile(string fileName)
        {
            try
            {
                // Locking on the name string only serializes callers that pass the same string
                // instance, such as interned literals.
                lock (fileName)
                {
                    // File.Move throws if a file of the same name already exists in the backup
                    // folder; the error is logged and the file stays put.
                    File.Move(this.dbPath + fileName, this.backupPath + @"\" + fileName);
                    DebugHelper.LogInfo(
                        "Backed up file: " + this.backupPath, 
                        "DBCore");
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
            }
        }
    }
}
