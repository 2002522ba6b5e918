/*
 * Moves one day's data from a pair of SQLite files into SQL Server through SQLiteRead and
 * SqlServerWriter, both built from SqlStatements.xml. The constructor checks the two file names,
 * parses a day, month and year from each, builds the reader and the writer, and asks the writer
 * whether that day is already imported. StartDataTransfer then either just closes both
 * connections, or copies five tables in a fixed order. Each table is read into the reader's shared
 * data set, written, and then emptied before the next one. On failure it rolls back the writer's
 * transaction and returns false.
 */
using System;
using System.Linq;

using System.Xml;

using System.Data.SQLite;

using LANDETRO.WebMonitor.Common;
using System.Data.SqlClient;

namespace DataLogger
{
    public class DataLogger : IDisposable
    {
        private SqlServerWriter mSqlServerWriter;
        private SQLiteRead mSqlLiteRead;
        /// <summary>
        /// Result of the writer's CheckDB in the constructor; when true, StartDataTransfer skips
        /// all reads and writes.
        /// </summary>
        private bool mAlreadyImported;

        public DataLogger(string sqlServer, string sqlServerUser, string sqlServerPass, string dbName,
            string sqlitePath1,//wmhistoryyyyymmdd.db
            string sqlitePath2//wmactionyyyymmdd.db
            )
        {
            DebugHelper.LogInfo("DataLogger constructor called", Common.REPORTING_DEBUG);
            try
            {
                XmlDocument doc = new XmlDocument();
                // A relative path, so the file is looked up in the process's current directory; a
                // missing or malformed file throws and is rethrown below.
                doc.Load("SqlStatements.xml");

                //get the date from the wmhistory database and use it on retrieving values from Sql lite and put them in the user table
                string filename = System.IO.Path.GetFileName(sqlitePath1);//ex. wmhistory20080406.db
                // Only the word is checked; Substring(9, 8) below assumes the name starts with the
                // 9-character 'wmhistory', and a name that is too short throws.
                if (!filename.ToLower().Contains("history"))
                    throw new Exception("Invalid WMHistory.db path");

                string tempsubstr = filename.Substring(9, 8);//ex. 20080406
                string tempyears = tempsubstr.Substring(0, 4);
                string tempmonths = tempsubstr.Substring(4, 2);
                string tempdays = tempsubstr.Substring(6, 2);
                
                // int.Parse throws on non-digits; for a date part ending in 0406, month and day
                // parse to 4 and 6.
                int day = int.Parse(tempdays);
                int month = int.Parse(tempmonths);
                int year = int.Parse(tempyears);

                //get the date from the wmaction database and use it on retrieving values from Sql lite and put them in the access table
                filename = System.IO.Path.GetFileName(sqlitePath2);//ex. wmaction20080406.db
                if (!filename.ToLower().Contains("action"))
                    throw new Exception("Invalid WMAction.db path");

                // Offset 8 instead of 9 because 'wmaction' is one character shorter than
                // 'wmhistory'.
                tempsubstr=filename.Substring(8,8);//ex. 20080406
                tempyears = tempsubstr.Substring(0, 4);
                tempmonths = tempsubstr.Substring(4, 2);
                tempdays = tempsubstr.Substring(6, 2);
                
                int day1 = int.Parse(tempdays);
                int month1 = int.Parse(tempmonths);
                int year1 = int.Parse(tempyears);

                DebugHelper.LogInfo("Creating SqlLite Reader", Common.REPORTING_DEBUG);
                mSqlLiteRead = new SQLiteRead(doc, sqlitePath1, sqlitePath2);

                DebugHelper.LogInfo("Creating SqlLite Writer", Common.REPORTING_DEBUG);
                // The writer gets the history date first, then the action date; when called from
                // BatchUpdate the two are equal, since both file names are built from one date
                // string.
                mSqlServerWriter = new SqlServerWriter(doc, sqlServer, dbName, sqlServerUser, sqlServerPass, day, month, year, day1, month1, year1);

                mAlreadyImported = mSqlServerWriter.CheckDB();
                DebugHelper.LogInfo("DataLogger: already imported = " + mAlreadyImported, Common.REPORTING_DEBUG);
            }
            catch (Exception ex) 
            {
                DebugHelper.LogWarning("DataLogger: Error while loading SqlStaments.xml and creating read and writer", Common.REPORTING_DEBUG);
                DebugHelper.LogError(ex, Common.REPORTING_DEBUG);
                throw ex;
            }
        }

        public bool StartDataTransfer(string dateOnly)
        {
            DebugHelper.LogInfo("Checking whether databases has already been imported", Common.REPORTING_DEBUG);
            // An already imported day still returns true, so BatchUpdate logs it as successful and
            // moves on.
            if (mAlreadyImported)
            {
                DebugHelper.LogInfo("Closing connections", Common.REPORTING_DEBUG);
                mSqlServerWriter.CloseConnection();
                mSqlLiteRead.CloseConnection();

                DebugHelper.LogInfo("Returning true.", Common.REPORTING_DEBUG);
                return true;
            }

            try
            {
                DebugHelper.LogInfo("Getting MSSQLCommandTimeout from registry...", Common.REPORTING_DEBUG);
                int mssqlCommandTimeoutInSeconds = Common.GetMSSQLCommandTimeout();
                DebugHelper.LogInfo("Command TimeOut in seconds: " + mssqlCommandTimeoutInSeconds, Common.REPORTING_DEBUG);


                DebugHelper.LogInfo("ReadUserTable...", Common.REPORTING_DEBUG);
                // Each Read call fills mDataSet, the matching Write consumes it and the Empty call
                // clears it, so every table must be emptied before the next is read; the order is
                // users, category, domains, user_domain, then blocked access.
                mSqlLiteRead.ReadUserTable();
                DebugHelper.LogInfo("ReadUserTable done...", Common.REPORTING_DEBUG);

                mSqlServerWriter.WriteUsers(mSqlLiteRead.mDataSet, mssqlCommandTimeoutInSeconds);
                mSqlLiteRead.EmptyUsers();

                DebugHelper.LogInfo("ReadCateogryTable...", Common.REPORTING_DEBUG);
                mSqlLiteRead.ReadCateogryTable();
                DebugHelper.LogInfo("ReadCateogryTable done...", Common.REPORTING_DEBUG);

                mSqlServerWriter.WriteCategory(mSqlLiteRead.mDataSet, mssqlCommandTimeoutInSeconds);
                mSqlLiteRead.EmptyCategory();


                DebugHelper.LogInfo("ReadDomainTable...", Common.REPORTING_DEBUG);
                mSqlLiteRead.ReadDomainTable();
                DebugHelper.LogInfo("ReadDomainTable done...", Common.REPORTING_DEBUG);

                mSqlServerWriter.WriteDomains(mSqlLiteRead.mDataSet, mssqlCommandTimeoutInSeconds);
                mSqlLiteRead.EmptyDomains();

                DebugHelper.LogInfo("ReadUserDomainTable...", Common.REPORTING_DEBUG);
                mSqlLiteRead.ReadUserDomainTable();
                DebugHelper.LogInfo("ReadUserDomainTable done...", Common.REPORTING_DEBUG);

                mSqlServerWriter.WriteUserDomain(mSqlLiteRead.mDataSet, mssqlCommandTimeoutInSeconds);
                mSqlLiteRead.EmptyUserDomain();

                DebugHelper.LogInfo("ReadBlockedAccessTable...", Common.REPORTING_DEBUG);
                mSqlLiteRead.ReadBlockedAccessTable();
                DebugHelper.LogInfo("ReadBlockedAccessTable done...", Common.REPORTING_DEBUG);

                mSqlServerWriter.WriteBlockedAccess(mSqlLiteRead.mDataSet, mssqlCommandTimeoutInSeconds);
                mSqlLiteRead.EmptyBlockedAccess();

                DebugHelper.LogInfo("Closing read and write connections...", Common.REPORTING_DEBUG);
                // Both connections are closed only after all five tables have been written.
                mSqlServerWriter.CloseConnection();
                mSqlLiteRead.CloseConnection();

                return true;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Common.REPORTING_DEBUG);
                DebugHelper.LogInfo("Rolling back...", Common.REPORTING_DEBUG);
                // Any exception from a read or a write lands here; the writer's transaction is
                // rolled back, and false makes BatchUpdate abort the batch.
                mSqlServerWriter.RollbackTransaction();
                return false;
            }
        }

        public void Dispose() { }
    }
}
