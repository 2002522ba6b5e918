/*
 * Tests the import of day files into a SQL Server database: each test writes SQLite history and
 * action day files into its own folder and then constructs BatchUpdate, which imports them in its
 * constructor. The tests check the imported totals, that a second run over the same days adds
 * nothing, that a bad login creates no database, and how category labels are split. Each test
 * switches the working directory for its duration and restores it afterwards.
 */
using System;
using System.Data.SQLite;
using System.IO;
using DataLogger;
using Xunit;

namespace Reporting.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own GUID-named day folder,
    /// while the one SqlServerFixture is shared by the whole class.
    /// </summary>
    public class DataLoggerTests : IClassFixture<SqlServerFixture>, IDisposable
    {
        private readonly SqlServerFixture sql;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "days-" + Guid.NewGuid().ToString("N"));
        private readonly string oldDirectory = Environment.CurrentDirectory;

        public DataLoggerTests(SqlServerFixture sql)
        {
            this.sql = sql;
            Directory.CreateDirectory(folder);
            // SqlStatements.xml is read from the working directory; the build copies it here.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldDirectory;
            Directory.Delete(folder, true);
        }

        /// <summary>A history day file (users, sites, access) and its action day file.</summary>
        private void WriteDay(string day)
        {
            // Access rows refer to users and sites by their rowid: user 1 is Alice and site 1 is
            // news.example. For example, the first row's bytesin 1000 plus bytesout 100 gives the
            // 1100 that the import test expects for that user and site on the first day.
            Exec(Path.Combine(folder, "wmhistory" + day + ".db"),
                "CREATE TABLE users (name TEXT, surftime INTEGER);" +
                "CREATE TABLE sites (name TEXT, siteinfo TEXT, surftime INTEGER, nonreferral INTEGER);" +
                "CREATE TABLE access (userROWID INTEGER, siteROWID INTEGER, timeslot INTEGER, servicetypein INTEGER, servicetypeout INTEGER, payloadtypein INTEGER, payloadtypeout INTEGER, count INTEGER, bytesin INTEGER, bytesout INTEGER, lifetime INTEGER);" +
                "INSERT INTO users VALUES ('Alice', 30); INSERT INTO users VALUES ('bob', 10);" +
                "INSERT INTO sites VALUES ('news.example', '<1>News, Sports', 20, 0); INSERT INTO sites VALUES ('shop.example', 'Shopping', 10, 0);" +
                "INSERT INTO access VALUES (1, 1, 100, 200, 0, 1, 0, 5, 1000, 100, 2);" +
                "INSERT INTO access VALUES (1, 2, 101, 200, 0, 2, 0, 3, 500, 50, 1);" +
                "INSERT INTO access VALUES (2, 2, 102, 200, 0, 1, 0, 1, 200, 20, 1);");
            Exec(Path.Combine(folder, "wmaction" + day + ".db"),
                "CREATE TABLE access_event (action INTEGER NOT NULL, url TEXT, domain TEXT, category TEXT, user TEXT, ip TEXT, description TEXT, descriptionshort TEXT, mimetype TEXT, realtype INTEGER NOT NULL, downloadControl INTEGER NOT NULL, kaspersky INTEGER NOT NULL, bitdefender INTEGER NOT NULL, norman INTEGER NOT NULL, webgrade INTEGER NOT NULL, antiphishing INTEGER NOT NULL, timeinday INTEGER NOT NULL);" +
                "INSERT INTO access_event VALUES (1, 'http://bad.example/x', 'bad.example', 'Malware', 'Carol', '10.0.0.5', 'Virus found', 'EICAR', 'application/x-msdownload', 3, 0, 1, 0, 0, 0, 0, 3600);");
        }

        /// <summary>
        /// The connection creates the file if it is missing, and one ExecuteNonQuery runs every
        /// statement in the script.
        /// </summary>
        private static void Exec(string file, string sql)
        {
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + file))
            {
                c.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, c))
                    cmd.ExecuteNonQuery();
            }
        }

        private long Count(string db, string sql)
        {
            return Convert.ToInt64(this.sql.Scalar(db, sql));
        }

        [Fact]
        public void ImportsTwoDaysAndASecondRunSkipsThem()
        {
            WriteDay("20240105");
            WriteDay("20240106");

            new BatchUpdate(sql.Address, SqlServerFixture.User, SqlServerFixture.Password, "DayImport", folder);

            // Two days with the same names give 3 users: Alice and bob from the history files and
            // Carol from the action files, each counted once.
            Assert.Equal(3, Count("DayImport", "SELECT count(*) FROM Users"));
            // "news.example" is listed under News and Sports, so it has a domain row for each.
            Assert.Equal(4, Count("DayImport", "SELECT count(*) FROM domain"));
            Assert.Equal(2, Count("DayImport", "SELECT count(DISTINCT day) FROM user_domain"));
            long accessRows = Count("DayImport", "SELECT count(*) FROM user_domain");
            // Each day has 3 access rows, but the news.example row counts once for each of its two
            // categories, so each day gives 4 rows and the two days give 8.
            Assert.Equal(8, accessRows);
            Assert.Equal(1100L, Count("DayImport", "SELECT sum(totalBandwidth) FROM user_domain WHERE day = 5 AND domain_id = 1"));
            // The user name is stored in lower case: 'Carol' in the action file is read back as
            // "carol".
            Assert.Equal("carol", sql.Scalar("DayImport", "SELECT u.[User] FROM restricted_access r JOIN Users u ON u.user_id = r.user_id WHERE r.day = 6"));

            new BatchUpdate(sql.Address, SqlServerFixture.User, SqlServerFixture.Password, "DayImport", folder);

            // The same counts after a second run over the same folder show that days already
            // imported are skipped; restricted_access stays at one event per day.
            Assert.Equal(accessRows, Count("DayImport", "SELECT count(*) FROM user_domain"));
            Assert.Equal(2, Count("DayImport", "SELECT count(*) FROM restricted_access"));
        }

        [Fact]
        public void AWrongPasswordFailsTheImportAndWritesNothing()
        {
            WriteDay("20240107");

            // The bad login must surface as an exception from the constructor, and the absence of
            // WrongLogin.db in the fixture's data folder shows no database was created.
            Assert.ThrowsAny<Exception>(() => new BatchUpdate(sql.Address, SqlServerFixture.User, "wrong", "WrongLogin", folder));
            Assert.False(File.Exists(Path.Combine(sql.DataDir, "WrongLogin.db")));
        }

        [Fact]
        public void CategoryLabelsAreSplitAndCleaned()
        {
            // A leading <n> or [x] tag is dropped, the rest is split at commas with spaces trimmed
            // and empty pieces removed, and a label that leaves nothing becomes Unknown.
            Assert.Equal(new[] { "News", "Sports" }, SQLiteRead.FilterCategoryField("<12>News, Sports"));
            Assert.Equal(new[] { "Games" }, SQLiteRead.FilterCategoryField("[x] Games,"));
            Assert.Equal(new[] { "---" }, SQLiteRead.FilterCategoryField("--"));
            Assert.Equal(new[] { "Unknown" }, SQLiteRead.FilterCategoryField("<1>"));
            Assert.Equal(new[] { "Unknown" }, SQLiteRead.FilterCategoryField("  "));
        }
    }
}
