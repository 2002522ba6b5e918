/*
 * Tests that point DBCore at a named reporting database, write access and blocked messages through
 * DBWriter, and then read the resulting rows straight from the fixture's database files. Each test
 * first calls Load, which picks the database, sets the password and then loads settings.
 * DBCore.DBCore.settings is static, so the most recent Load decides where later DBWriter calls go.
 * The outage test pairs fx.GoDown and fx.ComeBack around writes, checks the queue tables through
 * fx.History, and then drains them with BackTrack.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using DBCore;
using Xunit;

namespace Reporting.Tests
{
    public class DataServiceTests : IClassFixture<DataServiceFixture>
    {
        /// <summary>
        /// xUnit shares this one fixture instance across every test in the class.
        /// </summary>
        private readonly DataServiceFixture fx;

        public DataServiceTests(DataServiceFixture fx)
        {
            this.fx = fx;
            // CurrentDirectory is process-wide, so the tests depend on the assembly-level setting
            // in ReportingFixture.cs that turns off parallel test runs.
            System.Environment.CurrentDirectory = fx.Install;
        }

        /// <summary>DBCore with reporting on, its password in the store, settings loaded.</summary>
        private DBCore.DBCore Load(string database, string password = SqlServerFixture.Password, bool backTrack = false)
        {
            // The database is chosen before LoadSettings so that the schema check runs against it.
            fx.UseReportingDatabase(database);
            DBCore.DBCore core = new DBCore.DBCore();
            // The password must be set before LoadSettings; the wrong-password test depends on
            // this order to make the login fail.
            core.SetSQLServerPassword(password);
            // The tests read FailedToCreateSQLDB and OldSQLServerDBSchemaFound right after this
            // call, so this is where those flags get set.
            core.LoadSettings(backTrack);
            return core;
        }

        private static Hashtable Access(string user, string site, string category)
        {
            // The session runs from 10:00 to 10:15 today with 1000 bytes in and 200 bytes out; the
            // live test expects a totalTime of 15 and a totalBandwidth of 1200.
            DateTime now = DateTime.Now;
            return new Hashtable
            {
                { "AccessFlag", "2" }, { "Username", user }, { "Site", site }, { "Category", category },
                { "FromIP", "10.0.0.1" }, { "ServiceTypeIn", 200 }, { "ServiceTypeOut", 0 }, { "PayloadTypeIn", 1 },
                { "PayloadTypeOut", 0 }, { "BytesIn", 1000 }, { "BytesOut", 200 }, { "Hits", 3 }, { "NonRef", 0 },
                { "AccessDate", now.Date.ToString() }, { "TimeFrom", now.Date.AddHours(10).ToString() },
                { "TimeTo", now.Date.AddHours(10).AddMinutes(15).ToString() },
            };
        }

        private static Hashtable Blocked(string user, string site, string category)
        {
            // AccessFlag "0" marks a blocked message, in contrast to the "2" used by Access;
            // FullSite is built from the site name.
            return new Hashtable
            {
                { "AccessFlag", "0" }, { "Username", user }, { "Site", site }, { "FullSite", "http://" + site + "/file.exe" },
                { "Category", category }, { "FromIP", "10.0.0.2" }, { "Action", "1" }, { "AvReason", "Virus found" },
                { "MimeType", "application/x-msdownload" }, { "RealType", 3 }, { "Date", DateTime.Now.ToString() },
                { "PolicyName", "Antivirus" }, { "PolicyType", 0 }, { "VirusName", "EICAR" },
            };
        }

        private long Count(string db, string sql)
        {
            // Convert.ToInt64 turns the boxed SQLite result into a long, and a null result becomes
            // 0.
            return Convert.ToInt64(fx.Scalar(db, sql));
        }

        [Fact]
        public void SettingsCreateTheSchemaAndLiveAccessAndBlockedMessagesAreWritten()
        {
            DBCore.DBCore core = Load("Live");

            Assert.False(core.FailedToCreateSQLDB);
            Assert.False(core.OldSQLServerDBSchemaFound);
            Assert.True(DBCore.DBCore.settings.SQLServerReportingEnabled);
            // A freshly created schema is expected to hold exactly five stored procedures.
            Assert.Equal(5, Count("Live", "SELECT count(*) FROM __routines WHERE type = 'PROCEDURE'"));

            using (DBWriter w = new DBWriter(Access("Alice", "news.example", "News")))
                Assert.True(w.WritePropBagToDB());
            using (DBWriter w = new DBWriter(Blocked("carol", "bad.example", "Malware")))
                Assert.True(w.WritePropBagToDB());

            // The user was written as "Alice" but is read back in lower case.
            Assert.Equal("alice", fx.Scalar("Live", "SELECT u.[User] FROM user_domain a JOIN Users u ON u.user_id = a.user_id"));
            Assert.Equal(1200L, Count("Live", "SELECT totalBandwidth FROM user_domain"));
            Assert.Equal(15L, Count("Live", "SELECT totalTime FROM user_domain"));
            Assert.Equal("Malware", fx.Scalar("Live", "SELECT c.category_name FROM restricted_access r JOIN domain d ON d.domain_id = r.domain_id JOIN category c ON c.category_id = d.category_id"));
            Assert.Equal("EICAR", fx.Scalar("Live", "SELECT Virus_name FROM restricted_access"));

            // The settings now name another reporting database: the same user, site and category
            // are written there with that database's own ids.
            Load("LiveMoved");
            using (DBWriter w = new DBWriter(Access("Alice", "news.example", "News")))
                Assert.True(w.WritePropBagToDB());
            Assert.Equal("News", fx.Scalar("LiveMoved", "SELECT c.category_name FROM user_domain a JOIN Users u ON u.user_id = a.user_id JOIN domain d ON d.domain_id = a.domain_id JOIN category c ON c.category_id = d.category_id WHERE u.[User] = 'alice'"));
        }

        private void BackTrack(DBCore.DBCore core)
        {
            core.LoadSettings(true);
            core.StartBackTrack();
            // Polls every 100 ms for up to 600 rounds, about 60 seconds, before the assertion
            // below.
            for (int i = 0; i < 600 && core.BackTrackingInProgress; i++)
                Thread.Sleep(100);
            Assert.False(core.BackTrackingInProgress);
        }

        [Fact]
        public void RowsQueuedWhileTheServerIsDownArePushedOnceByTheBackTrack()
        {
            DBCore.DBCore core = Load("BackTrack");

            // Day-file import while the server is away: both rows are queued.
            fx.GoDown();
            // With the server down, both the access row and the blocked row in the list are
            // expected to land in the local queue tables.
            using (DBWriter w = new DBWriter())
                Assert.True(w.WritePropBagListToDB(new List<Hashtable> { Access("dave", "docs.example", "Reference"), Blocked("dave", "worm.example", "Malware") }));
            // The timeout shows on the core from Load even though the write went through a
            // separate DBWriter.
            Assert.True(core.SqlServerTimeout);
            Assert.Equal(1, Convert.ToInt32(fx.History("SELECT count(*) FROM BACKTRACKACCESS")));
            Assert.Equal(1, Convert.ToInt32(fx.History("SELECT count(*) FROM BACKTRACKBLOCKED")));
            fx.ComeBack();

            // After the backtrack the rows appear in the reporting database and both queues are
            // empty again.
            BackTrack(core);

            Assert.Equal("dave", fx.Scalar("BackTrack", "SELECT u.[User] FROM user_domain a JOIN Users u ON u.user_id = a.user_id"));
            Assert.Equal("worm.example", fx.Scalar("BackTrack", "SELECT d.domain FROM restricted_access r JOIN domain d ON d.domain_id = r.domain_id"));
            Assert.Equal(0, Convert.ToInt32(fx.History("SELECT count(*) FROM BACKTRACKACCESS")));
            Assert.Equal(0, Convert.ToInt32(fx.History("SELECT count(*) FROM BACKTRACKBLOCKED")));

            // A second backtrack with empty queues must add nothing, so each table still holds one
            // row.
            BackTrack(core);
            Assert.Equal(1L, Count("BackTrack", "SELECT count(*) FROM user_domain"));
            Assert.Equal(1L, Count("BackTrack", "SELECT count(*) FROM restricted_access"));

            // A live message of a user and a category first seen after the previous backtrack.
            fx.GoDown();
            using (DBWriter w = new DBWriter(Access("erin", "maps.example", "Travel")))
                Assert.True(w.WritePropBagToDB());
            fx.ComeBack();

            BackTrack(core);

            Assert.Equal(1L, Count("BackTrack", "SELECT count(*) FROM user_domain a JOIN Users u ON u.user_id = a.user_id JOIN domain d ON d.domain_id = a.domain_id JOIN category c ON c.category_id = d.category_id WHERE u.[User] = 'erin' AND c.category_name = 'Travel'"));
            Assert.Equal(0, Convert.ToInt32(fx.History("SELECT count(*) FROM BACKTRACKACCESS")));
        }

        [Fact]
        public void TheAnonymizationFlagIsStoredInSettings()
        {
            DBCore.DBCore core = Load("Anonymization");

            // The flag is polled by WaitFor rather than read once, since the value is checked only
            // after it shows up.
            core.ChangeReportingAnonymizationStatus(true);
            Assert.Equal("1", WaitFor("Anonymization", "SELECT [Value] FROM Settings WHERE [Name] = 'AnonymizationEnabled'", "1"));
            core.ChangeReportingAnonymizationStatus(false);
            Assert.Equal("0", WaitFor("Anonymization", "SELECT [Value] FROM Settings WHERE [Name] = 'AnonymizationEnabled'", "0"));
            // Switching the flag on and then off leaves a single Settings row, so the value is
            // updated rather than added again.
            Assert.Equal(1L, Count("Anonymization", "SELECT count(*) FROM Settings"));
        }

        private object WaitFor(string db, string sql, object expected)
        {
            object value = null;
            // Gives up after 100 tries of 100 ms each, about 10 seconds. object.Equals compares
            // strings by content, and the first check always fails because value starts as null.
            for (int i = 0; i < 100 && !Equals(value, expected); i++)
            {
                Thread.Sleep(100);
                value = fx.Scalar(db, sql);
            }
            // Returns the last value read even on timeout, so the caller's Assert.Equal shows the
            // actual value.
            return value;
        }

        [Fact]
        public void AWrongPasswordOrAnOldSchemaTurnReportingOff()
        {
            DBCore.DBCore core = Load("WrongPassword", "not-the-password");

            Assert.True(core.FailedToCreateSQLDB);
            // A refused login leaves SqlServerTimeout false, which tells it apart from a server
            // that cannot be reached.
            Assert.False(core.SqlServerTimeout);
            Assert.False(DBCore.DBCore.settings.SQLServerReportingEnabled);

            // A database holding the tables without the procedures (as the log importer makes it).
            fx.Scalar("OldSchema", "CREATE TABLE category (category_id INTEGER PRIMARY KEY AUTOINCREMENT, category_name nvarchar(50))");
            // Loading a database that has a table but no procedures sets OldSQLServerDBSchemaFound
            // and turns reporting off.
            core = Load("OldSchema");

            Assert.True(core.OldSQLServerDBSchemaFound);
            Assert.False(DBCore.DBCore.settings.SQLServerReportingEnabled);
        }
    }
}
