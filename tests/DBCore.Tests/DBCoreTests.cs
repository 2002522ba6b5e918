/*
 * Exercises DBCore in this process against the one install that InstallFixture lays out, checking
 * the results in Firebird and SQLite through the fixture. The tests cover settings loading,
 * password storage, backtracking, rebuilding the history DB, data retention and day-file import.
 * They share the install, the working directory and DBCore's static settings. A test therefore
 * sets the options it relies on before calling LoadSettings, and puts back any moved file or
 * changed working directory in a finally block. Rows are written through DBWriter from the
 * property bags that Access and Blocked build.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace DBCore.Tests
{
    /// <summary>
    /// Every class marked [Collection("install")] gets this one InstallFixture instance, so the
    /// install script runs once for all of them.
    /// </summary>
    [CollectionDefinition("install")]
    public class InstallCollection : ICollectionFixture<InstallFixture> { }

    /// <summary>DBCore's jobs in this process, as the host joins it (Init, the IDBCore calls).</summary>
    [Collection("install")]
    public class DBCoreTests
    {
        private readonly InstallFixture install;

        public DBCoreTests(InstallFixture install)
        {
            this.install = install;
        }

        [Fact]
        public void LoadSettingsReadsConfigurationDbWithReportingOff()
        {
            // This is set before LoadSettings so that the static settings pick it up; asserting 90
            // shows the value came from configuration.db.
            install.SetOption("General_Data_Retention_Days", "90");
            DBCore core = new DBCore();
            // The password goes in before LoadSettings, which builds SQLServerPW from it.
            core.SetSQLServerPassword("pa\"ss");

            core.LoadSettings(false);

            Assert.Equal(90, DBCore.settings.RetentionDaysThreshold);
            Assert.False(DBCore.settings.SQLServerReportingEnabled);
            Assert.False(core.FailedToCreateSQLDB);
            Assert.False(core.OldSQLServerDBSchemaFound);
            // A password holding a double quote goes into the connection string single-quoted.
            Assert.Equal("'pa\"ss'", DBCore.settings.SQLServerPW);
        }

        [Fact]
        public void SqlServerPasswordIsStoredAndReadBack()
        {
            DBCore core = new DBCore();
            core.SetSQLServerPassword("first-password");
            // A second call replaces the stored password instead of adding to it, so the read-back
            // gives "second".
            core.SetSQLServerPassword("second");

            Assert.Equal("second", core.RetrieveSQLServerPassword());
        }

        [Fact]
        public void BackTrackEndsWhenTheHistoryDbCannotBeOpened()
        {
            // A working folder without the history DB, and no pooled attachment to reuse.
            string empty = Path.Combine(install.Root, "no-history");
            Directory.CreateDirectory(empty);
            FirebirdSql.Data.FirebirdClient.FbConnection.ClearAllPools();
            // DBCore opens the history DB relative to the working directory, so from this folder
            // the open fails.
            Directory.SetCurrentDirectory(empty);
            try
            {
                new BackTracking().StartBackTrack();
                // The test passes only if InProgress turns false within 60 seconds; otherwise the
                // assertion inside WaitFor fails it.
                InstallFixture.WaitFor(() => !BackTracking.InProgress, 60, "the backtrack to end");
            }
            finally
            {
                // Later tests and the fixture expect the install folder as the working directory.
                Directory.SetCurrentDirectory(install.Install);
            }
        }

        [Fact]
        public void MissingHistoryDbIsCreatedByTheUpgradeTool()
        {
            // Attachments still open keep the moved file; the tool's new one takes the name.
            string fdb = Path.Combine(install.AppData, "WMONHISTORY.fdb");
            File.Move(fdb, fdb + ".kept");
            try
            {
                // LoadSettings is expected to notice the missing file and have the upgrade tool
                // build a new one.
                new DBCore().LoadSettings(false);

                Assert.True(File.Exists(fdb));
                // The procedure's presence shows that the schema script ran, not just that a file
                // was created.
                Assert.Single(install.Fb("SELECT 1 FROM RDB$PROCEDURES WHERE RDB$PROCEDURE_NAME = 'INSERTACCESS'"));
            }
            finally
            {
                // The tool's file is removed and the original moved back, so later tests still see
                // their earlier rows.
                File.Delete(fdb);
                File.Move(fdb + ".kept", fdb);
            }
        }

        [Fact]
        public void RetentionRemovesRowsOlderThanTheThresholdAndRecordsTheCheck()
        {
            install.SetOption("General_Data_Retention_Days", "30");
            // Clearing the option lets the wait below notice when the check is recorded; with a
            // value left over, it would pass at once.
            install.SetOption("LastDataRetentionCheck", null);
            new DBCore().LoadSettings(false);
            // With a 30-day threshold, the rows from 40 days ago should be removed and those from
            // 5 days ago kept.
            foreach (int daysAgo in new[] { 40, 5 })
            {
                DateTime day = DateTime.Today.AddDays(-daysAgo);
                Assert.True(Write(Access("ret-user", "old-or-new.example.com", day.AddHours(9), day.AddHours(10), 1000)));
                Assert.True(Write(Blocked("ret-user", "blocked.example.com", day.AddHours(11), 2)));
            }

            DBCore core = new DBCore();
            // Init starts DBCore's background work, which runs the retention check.
            core.Init(install.Install);
            try
            {
                InstallFixture.WaitFor(() => install.Sqlite("configuration.db", "SELECT [Value] FROM [Config] WHERE [Item]='LastDataRetentionCheck'") != null, 60, "the retention check to be recorded");
            }
            finally
            {
                // UnInit sits in finally so the background work stops even when the wait times
                // out.
                core.UnInit();
            }

            DateTime kept = DateTime.Today.AddDays(-5);
            // Today-40 is older than Today-30 and is removed; Today-5 is the one date left.
            Assert.Equal(new[] { kept }, install.Fb("SELECT ACCESSDATE FROM ACCESS JOIN USERS ON USERS.USERID = ACCESS.USERID WHERE USERNAME = 'ret-user'").Select(r => (DateTime)r[0]));
            Assert.Equal(new[] { kept }, install.Fb("SELECT DATEBLOCKED FROM BLOCKED JOIN USERS ON USERS.USERID = BLOCKED.USERID WHERE USERNAME = 'ret-user'").Select(r => (DateTime)r[0]));
            Assert.Empty(install.Fb("SELECT 1 FROM BACKTRACKACCESS WHERE ACCESSDATE < @p0", DateTime.Today.AddDays(-30)));
            DateTime recorded = Convert.ToDateTime(install.Sqlite("configuration.db", "SELECT [Value] FROM [Config] WHERE [Item]='LastDataRetentionCheck'"));
            // A time within five minutes shows this run wrote the value, not an earlier one.
            Assert.True(DateTime.Now - recorded < TimeSpan.FromMinutes(5));
        }

        [Fact]
        public void DayFilesAreImportedIntoFirebirdAndMovedToBackup()
        {
            new DBCore().LoadSettings(false);
            DateTime day = DateTime.Today.AddDays(-3);
            string history = "WMHistory" + day.ToString("yyyyMMdd") + ".db";
            string action = "WMAction" + day.ToString("yyyyMMdd") + ".db";
            DayFile(history, "WMHistory.sql",
                "INSERT INTO users (name, surftime) VALUES ('day-user', 12)",
                "INSERT INTO sites (name, siteinfo, surftime, nonreferral) VALUES ('day.example.net', 'Education', 7, 1)",
                // Two five-minute slots from 08:00 (slot 96); payload type 3 in, 4 out.
                "INSERT INTO access (userROWID, siteROWID, servicetypein, servicetypeout, payloadtypein, payloadtypeout, count, bytesin, bytesout, timeslot, lifetime) VALUES (1, 1, 1, 2, 3, 4, 6, 5000, 700, 96, 2)");
            DayFile(action, "WMAction.sql",
                Event("virus.example.net", "Malware", 0, 0, 1, 0, 0, 93005),
                Event("graded.example.net", "Gambling", 0, 0, 0, 0, 1, 101500),
                // None of the four filters: the row still goes in, and so does the rest of its batch.
                Event("plain.example.net", "", 0, 0, 0, 0, 0, 111500));

            DBCore core = new DBCore();
            string status;
            // The status starts at 0, and the test waits for 3 after UpdateSqliteDb starts the
            // import.
            Assert.Equal(0, core.GetSQLiteUpgradeStatus(out status));
            core.UpdateSqliteDb(DateTime.Now);
            InstallFixture.WaitFor(() => core.GetSQLiteUpgradeStatus(out status) == 3, 120, "the day files to be imported");

            object[] access = install.Fb("SELECT ACCESSDATE, TIMEFROM, TIMETO, PAYLOADTYPEIN, PAYLOADTYPEOUT, BYTESIN, HITS, NONREFERRAL, CATEGORYNAME FROM ACCESS " +
                "JOIN USERS ON USERS.USERID = ACCESS.USERID JOIN CATEGORIES ON CATEGORIES.CATEGORYID = ACCESS.CATEGORYID WHERE USERNAME = 'day-user'").Single();
            // Slot 96 times five minutes is 08:00, and a lifetime of 2 slots ends at 08:10; count
            // 6 becomes HITS.
            Assert.Equal(new object[] { day, new TimeSpan(8, 0, 0), new TimeSpan(8, 10, 0), 3, 4, 5000L, 6, 1, "Education" }, access);

            List<object[]> blocked = install.Fb("SELECT SITE, FULLSITE, TIMEBLOCKED, CATEGORYNAME, (SELECT LIST(ENGINENAME) FROM ENGINEBLOCKED JOIN ENGINES ON ENGINES.ENGINEID = ENGINEBLOCKED.ENGINEID WHERE ENGINEBLOCKED.BLOCKEDID = BLOCKED.BLOCKEDID) " +
                "FROM BLOCKED JOIN USERS ON USERS.USERID = BLOCKED.USERID JOIN CATEGORIES ON CATEGORIES.CATEGORYID = BLOCKED.CATEGORYID JOIN SITES ON SITES.SITEID = BLOCKED.SITEID WHERE USERNAME = 'day-user' ORDER BY TIMEBLOCKED");
            // The site is the event's domain, as for history rows; the full url is kept beside it.
            Assert.Equal(new[] { "virus.example.net|http://virus.example.net/get|09:30:05|Malware|Kaspersky", "graded.example.net|http://graded.example.net/get|10:15:00|Gambling|WebFiltering", "plain.example.net|http://plain.example.net/get|11:15:00|Unknown|" },
                blocked.Select(r => string.Join("|", r[0], r[1], ((TimeSpan)r[2]).ToString(), r[3], r[4])));

            // A successful import moves both day files from App_Data into Backup.
            Assert.True(File.Exists(Path.Combine(install.AppData, "Backup", history)));
            Assert.True(File.Exists(Path.Combine(install.AppData, "Backup", action)));
            Assert.False(File.Exists(Path.Combine(install.AppData, history)));
            Assert.False(File.Exists(Path.Combine(install.AppData, action)));
        }

        private static string Event(string url, string category, int downloadControl, int bitdefender, int kaspersky, int antiphishing, int webgrade, int timeInDay)
        {
            return string.Format("INSERT INTO access_event (action, url, domain, category, user, ip, description, descriptionshort, mimetype, realtype, downloadControl, kaspersky, bitdefender, norman, webgrade, antiphishing, timeinday) " +
                "VALUES (1, 'http://{0}/get', '{0}', '{1}', 'day-user', '10.1.1.1', 'reason', 'r', 'text/html', 0, {2}, {4}, {3}, 0, {6}, {5}, {7})",
                url, category, downloadControl, bitdefender, kaspersky, antiphishing, webgrade, timeInDay);
        }

        /// <summary>A day file from 013's schema (LANDETRO.WebMonitor.DataHandler/schema) with the given rows.</summary>
        private void DayFile(string name, string schema, params string[] inserts)
        {
            // Walks up from the test binary folder until it finds the DataHandler schema folder.
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(repo, "LANDETRO.WebMonitor.DataHandler", "schema")))
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            string sql = File.ReadAllText(Path.Combine(repo, "LANDETRO.WebMonitor.DataHandler", "schema", schema));
            // The schema and the inserts run as one semicolon-joined batch, which creates the file
            // if it is absent.
            install.Sqlite(name, sql + ";" + string.Join(";", inserts));
        }

        internal static Hashtable Access(string user, string site, DateTime from, DateTime to, long bytesIn)
        {
            // AccessFlag 1 makes this an access bag; AccessDate is the date part of the start
            // time, and BytesOut is fixed at 10.
            return new Hashtable { { "AccessFlag", 1 }, { "Username", user }, { "FromIP", "10.0.0.9" }, { "Site", site }, { "Category", "News" },
                { "ServiceTypeIn", 1 }, { "ServiceTypeOut", 1 }, { "PayloadTypeIn", 1 }, { "PayloadTypeOut", 1 }, { "NonRef", 0 },
                { "BytesIn", bytesIn }, { "BytesOut", 10L }, { "Hits", 1 }, { "AccessDate", from.Date }, { "TimeFrom", from }, { "TimeTo", to } };
        }

        internal static Hashtable Blocked(string user, string site, DateTime date, int policyType)
        {
            // AccessFlag 0 makes this a blocked bag; the single Date value carries both the day
            // and the time.
            return new Hashtable { { "AccessFlag", 0 }, { "Username", user }, { "FromIP", "10.0.0.9" }, { "Site", site }, { "FullSite", "http://" + site + "/" },
                { "Category", "Gambling" }, { "Action", "1" }, { "AvReason", "" }, { "MimeType", "text/html" }, { "RealType", 0 }, { "Date", date },
                { "PolicyName", "No gambling" }, { "PolicyType", policyType }, { "VirusName", "" } };
        }

        private static bool Write(Hashtable props)
        {
            // The writer is disposed after the write; the result is returned so that callers can
            // assert the write succeeded.
            using (DBWriter writer = new DBWriter(props))
                return writer.WritePropBagToDB();
        }
    }
}
