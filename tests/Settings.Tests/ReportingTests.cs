/*
 * Runs the Reporting page against a SqlServerStandIn.Server whose data folder sits under the
 * install, with the DBCoreHost program started under mono for each test. The constructor blocks
 * until the host prints its "DBCore published" line, so no test posts before the data service is
 * up. Dispose stops the host first and then the server. Results are read from configuration.db
 * through the fixture and from Reports.db in the server's data folder, which is polled because the
 * data service writes it on its own.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using Web.Tests;
using Xunit;

namespace Settings.Tests
{
    /// <summary>
    /// Reporting against the SQL Server stand-in (in this process) with the data service running in its host
    /// program (stubs/DBCoreHost) on the install, as the service would.
    /// </summary>
    [Collection("Settings")]
    public class ReportingTests : IDisposable
    {
        private const string Password = "Reporting1";
        private readonly SettingsFixture _web;
        private readonly string _dataDir;
        private readonly SqlServerStandIn.Server _sqlServer;
        private readonly Process _dataService;

        public ReportingTests(SettingsFixture web)
        {
            _web = web;
            _dataDir = Path.Combine(_web.Install, "sqlserver");
            Directory.CreateDirectory(_dataDir);
            // The sa account gets the Password constant that Form posts; Form reads the port the
            // server actually listens on from its Listener.
            _sqlServer = new SqlServerStandIn.Server(0, _dataDir, new Dictionary<string, string> { { "sa", Password } });
            ProcessStartInfo start = new ProcessStartInfo("mono", Path.Combine(_web.Root, "stubs", "DBCoreHost", "bin", "Debug", "DBCoreHost.exe"))
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            _dataService = Process.Start(start);
            string line;
            // Reads output until the publish line; null means the host ended its output first,
            // which fails the assert below.
            while ((line = _dataService.StandardOutput.ReadLine()) != null && !line.StartsWith("DBCore published"))
            {
            }
            Assert.NotNull(line);
            // The rest of the output is drained on a background thread so the host never blocks on
            // a full stdout pipe, and the thread cannot keep the test run alive.
            new Thread(() => _dataService.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            // the host stops on a line; it may stay up while a console connection is still open
            _dataService.StandardInput.WriteLine();
            // Allows five seconds for a clean exit after the line and kills the host otherwise,
            // before the server is disposed.
            if (!_dataService.WaitForExit(5000))
                _dataService.Kill();
            _sqlServer.Dispose();
        }

        private object Reports(string sql)
        {
            // Opens Reports.db in the server's data folder anew for each query and returns the
            // first column of the first row, or null when there is none.
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + Path.Combine(_dataDir, "Reports.db")))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, c))
            {
                c.Open();
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>Reporting on, to the stand-in's database "Reports".</summary>
        private Dictionary<string, string> Form()
        {
            return new Dictionary<string, string>
            {
                { "chkEnable", "on" }, { "cboSQLServer", "127.0.0.1," + ((System.Net.IPEndPoint)_sqlServer.Listener.LocalEndpoint).Port },
                { "txtUser", "sa" }, { "txtPassword", Password }, { "cboDatabase", "Reports" },
            };
        }

        private string WaitForAnonymizationFlag(string expected)
        {
            object flag = null;
            // Polls every 100 ms up to 300 times, about 30 seconds, until the value reads as
            // expected. SQLiteException is swallowed so a missing table or locked file just means
            // another try. The last value read is returned, so the caller's assert shows what was
            // there on a timeout.
            for (int i = 0; i < 300 && Convert.ToString(flag) != expected; i++)
            {
                Thread.Sleep(100);
                try { flag = Reports("SELECT [Value] FROM Settings WHERE [Name] = 'AnonymizationEnabled'"); }
                catch (SQLiteException) { }
            }
            return Convert.ToString(flag);
        }

        private void QueueForBackTrack()
        {
            // Inserts one BACKTRACKACCESS row dated today into the embedded history database
            // (ServerType=1), which the Reporting page then reports as pending.
            string history = Path.Combine(_web.WebRoot, "App_Data", "WMONHISTORY.fdb");
            using (FbConnection c = new FbConnection("User=SYSDBA; Password=<password>; Database=" + history + "; Dialect=3; Charset=NONE; ServerType=1;"))
            using (FbCommand cmd = new FbCommand("INSERT INTO BACKTRACKACCESS (ACCESSID, ACCESSDATE) VALUES (1, CURRENT_DATE)", c))
            {
                c.Open();
                cmd.ExecuteNonQuery();
            }
        }

        [Fact]
        public void ReportingSavesTheServerListsItsDatabasesAndStartsABackTrack()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("Reporting.aspx");
            Dictionary<string, string> form = Form();

            // Each post copies the shared form and adds one button name, so it names exactly one
            // action.
            WebResult saved = browser.Post(new Dictionary<string, string>(form) { { "btnSave", "Save" } });

            Assert.Contains("DisplayMB('Settings Saved');", saved.Body);
            Assert.Equal("Enabled", _web.Option("Reporting"));
            Assert.Equal("Reports", _web.Option("Reporting_Sql_Database"));
            // the data service reloaded its settings and made the reporting database on the server
            Assert.Equal(5L, Convert.ToInt64(Reports("SELECT count(*) FROM __routines WHERE type = 'PROCEDURE'")));
            Assert.Contains("Microsoft SQL Server is up to date!", saved.Body);

            WebResult databases = browser.Post(new Dictionary<string, string>(form) { { "btnGetDBs", "Get Databases" } });
            Assert.Contains("<option value=\"Reports\">", databases.Body);

            QueueForBackTrack();
            WebResult pending = browser.Open("Reporting.aspx");
            // The single queued row appears with today's date in the current culture's short date
            // format.
            Assert.Contains("1 records are available starting from " + DateTime.Today.ToShortDateString(), pending.Body);

            WebResult started = browser.Post(new Dictionary<string, string>(form) { { "btnTrackBack", "Back Track" } });

            Assert.DoesNotContain("DisplayWB(", started.Body);
            // the back track also hands the anonymization flag to the reporting database
            Assert.Equal("0", WaitForAnonymizationFlag("0"));
        }

        [Fact]
        public void AnonymizationTellsTheDataService()
        {
            Browser reporting = new Browser(_web.Host);
            reporting.Open("Reporting.aspx");
            // Reporting is saved first so the data service has a reporting database to write the
            // flag into.
            Assert.Contains("DisplayMB('Settings Saved');", reporting.Post(new Dictionary<string, string>(Form()) { { "btnSave", "Save" } }).Body);
            Browser browser = new Browser(_web.Host);
            browser.Open("Anonymization.aspx");

            browser.Post(new Dictionary<string, string>
            {
                { "anonEnabled", "on" }, { "Password1", "p-1" }, { "Password1Confirm", "p-1" }, { "Password2", "p-2" }, { "Password2Confirm", "p-2" }, { "btnSave", "Save" },
            });

            Assert.Equal("1", WaitForAnonymizationFlag("1"));
            browser.Open("Anonymization.aspx");
            // Reopening the page in the same session shows the locked view; validating both
            // passwords unlocks the form before the off-save.
            browser.Post(new Dictionary<string, string> { { "DisablePassword1", "p-1" }, { "DisablePassword2", "p-2" }, { "validateButton", "Validate" } });
            browser.Post(new Dictionary<string, string>
            {
                { "Password1", "dummypassword" }, { "Password1Confirm", "dummypassword" }, { "Password2", "dummypassword" }, { "Password2Confirm", "dummypassword" }, { "btnSave", "Save" },
            });
            Assert.Equal("0", WaitForAnonymizationFlag("0"));
        }
    }
}
