/*
 * Runs scripts/install.sh and then WMCfgUpgradeTool with switches under test. Each test checks the
 * SQLite configuration database, the Firebird history database and files under interface/App_Data.
 * Every test instance has its own install folder and a registry folder beside it.
 * MONO_REGISTRY_PATH points each started process at that registry, and Dispose removes both
 * folders. Column and Execute open a new SQLite connection per call, and Config reads exactly one
 * Config row. The tests cover a fresh install, the history stored procedures, an upgrade from an
 * older DB_Version, the bare /u switch, a major upgrade and a history-only run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Tests.Shared;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace CfgUpgrade.Tests
{
    /// <summary>
    /// Runs WMCfgUpgradeTool as the installer does: scripts/install.sh lays out an install in a
    /// temporary folder with a Mono registry of its own, then the tool runs again on it with the
    /// switches under test. Run with scripts/env.sh sourced.
    /// </summary>
    public class CfgUpgradeTests : IDisposable
    {
        /// <summary>
        /// Policy ids as stored without braces. The older-version test wraps them in braces and
        /// expects the upgrade to bring back this form.
        /// </summary>
        private const string ImPolicy = "A661C127-84AB-4b1d-9C6B-F2179BB0DA16";
        private const string WebFilteringPolicy = "092A42A5-3C93-4cda-AF05-C0445F6466A1";

        private static readonly string Root = TestSupport.RepoRoot();
        /// <summary>
        /// Unique per test, because xUnit makes a new instance of the class for each test.
        /// </summary>
        private readonly string install = Path.Combine(Path.GetTempPath(), "cfg-" + Guid.NewGuid().ToString("N"));
        private readonly string registry;

        public CfgUpgradeTests()
        {
            // Sits beside the install folder rather than inside it, so the registry is not part of
            // the install tree.
            registry = install + "-registry";
        }

        public void Dispose()
        {
            // rm -rf also succeeds when a folder was never created, so Dispose still passes after
            // a failed install.
            Run("rm", Root, "-rf", install, registry);
        }

        private void Run(string file, string workDir, params string[] args)
        {
            // Each argument is wrapped in single quotes, so paths with spaces stay one argument.
            ProcessStartInfo psi = new ProcessStartInfo(file, string.Join(" ", args.Select(a => "'" + a + "'")));
            psi.WorkingDirectory = workDir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            // Points Mono's registry at this test's folder, so registry values written by the
            // install stay out of other tests and the machine.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            using (Process p = Process.Start(psi))
            {
                // The combined output goes into the failure message when the exit code is not
                // zero.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, file + " failed: " + output);
            }
        }

        private void Install(params string[] switches)
        {
            // install.sh gets the install folder first, then the switches.
            Run("bash", Root, new[] { Path.Combine(Root, "scripts", "install.sh"), install }.Concat(switches).ToArray());
        }

        private void Tool(params string[] switches)
        {
            // The tool runs with the install folder as its working directory.
            Run("mono", install, new[] { Path.Combine(install, "interface", "bin", "WMCfgUpgradeTool.exe") }.Concat(switches).ToArray());
        }

        private string AppData(string name)
        {
            return Path.Combine(install, "interface", "App_Data", name);
        }

        private List<object> Column(string sql, params object[] values)
        {
            List<object> result = new List<object>();
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + AppData("configuration.db")))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                // Values bind in order to @p0, @p1 and so on.
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i]);
                conn.Open();
                using (SQLiteDataReader rdr = cmd.ExecuteReader())
                    while (rdr.Read())
                        result.Add(rdr[0]);
            }
            return result;
        }

        private void Execute(string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + AppData("configuration.db")))
            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }

        private string Config(string item)
        {
            // Single throws if the item is missing or appears twice, which fails the test.
            return Convert.ToString(Column("SELECT [Value] FROM [Config] WHERE [Item] = @p0", item).Single());
        }

        private List<long> ImFileTypes()
        {
            // Only file types from 44 up that are linked to the IM policy, in ascending order.
            return Column("SELECT [filetype_id] FROM [tb_DownloadControlPoliciesFileTypes] WHERE [parent_id] = @p0 AND [filetype_id] >= 44 ORDER BY 1", ImPolicy)
                .Select(Convert.ToInt64).ToList();
        }

        [Fact]
        public void FreshInstall_GivesSchemaDefaultsAndGivenValues()
        {
            Install("/key=TEST-KEY", "/server=smtp.test", "/port=2525", "/to=admin@test", "/from=wm@test",
                "/version=9.1", "/build=2013.131.0", "/ipuser=10.1.2.3;boss");

            // DB_Version comes from the schema, not from /version.
            Assert.Equal("20130131", Config("DB_Version"));
            Assert.Equal("TEST-KEY", Config("Lic_Key"));
            Assert.Equal("smtp.test", Config("Notifications_Smtp_Server"));
            Assert.Equal("2525", Config("Notifications_Smtp_Port"));
            Assert.Equal("wm@test", Config("Notifications_Email_Address"));
            Assert.Equal("9.1", Config("Version"));
            Assert.Equal("2013.131.0", Config("Version_Build"));
            Assert.Equal("1", Config("RemoteFilteringFileVersion"));
            // The /to address becomes the only row of the notification list.
            Assert.Equal(new object[] { "admin@test" }, Column("SELECT [email_address] FROM [tb_NotificationEmailList]"));
            Assert.Equal(new object[] { "127.0.0.1|ip", "10.1.2.3|ip", "boss|user" },
                Column("SELECT [name] || '|' || [item_type] FROM [tb_AdministrativeAccessControl]"));
            Assert.Single(Column("SELECT [id] FROM [tb_WebFilteringPolicies] WHERE [id] = @p0", WebFilteringPolicy));
            Assert.Equal(new object[] { "Default IM / Social Control Policy" }, Column("SELECT [name] FROM [tb_DownloadControlPolicies] WHERE [id] = @p0", ImPolicy));
            // File types 44 to 47 must exist both as types and as links to the IM policy.
            Assert.Equal(4, Column("SELECT [filetype_id] FROM [tb_FileTypes] WHERE [filetype_id] BETWEEN 44 AND 47").Count);
            Assert.Equal(new long[] { 44, 45, 46, 47 }, ImFileTypes());

            // Besides configuration.db, the install creates the quarantine database,
            // ProxyConfig.xml with port 8080, and the history database.
            Assert.True(File.Exists(AppData("quarantine.db")));
            Assert.Contains("<PortNumber>8080</PortNumber>", File.ReadAllText(AppData("ProxyConfig.xml")));
            Assert.True(File.Exists(AppData("WMONHISTORY.fdb")));
        }

        [Fact]
        public void HistoryDb_AnswersInsertUserTwiceWithTheSameId()
        {
            Install();
            // The connection string's database path is relative, so the current folder moves to
            // the install and is restored in finally.
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = install;
            try
            {
                // The data service's database path and call, as DBWriter makes them. No pooling: a
                // pooled embedded attachment detached at the test host's exit can hang it.
                using (FbConnection conn = new FbConnection("User=SYSDBA; Password=YOUR_PASSWORD; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE; Pooling=false; ServerType=1;"))
                {
                    conn.Open();
                    using (FbTransaction trans = conn.BeginTransaction())
                    {
                        // INSERTUSER hands back the user's id through an output parameter.
                        Func<string, long> insertUser = name =>
                        {
                            using (FbCommand cmd = new FbCommand("INSERTUSER", conn, trans))
                            {
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.Parameters.Add("@USERNAME", FbDbType.VarChar).Value = name;
                                cmd.Parameters.Add("@RETVAL", FbDbType.BigInt).Direction = ParameterDirection.Output;
                                cmd.ExecuteNonQuery();
                                return (Int64)cmd.Parameters["@RETVAL"].Value;
                            }
                        };
                        long first = insertUser("alice");
                        // Inserting the same name again returns the existing id, while a new name
                        // gets a different id.
                        Assert.Equal(first, insertUser("alice"));
                        Assert.NotEqual(first, insertUser("bob"));

                        using (FbCommand site = new FbCommand("INSERTSITE", conn, trans))
                        {
                            site.CommandType = CommandType.StoredProcedure;
                            site.Parameters.Add("@SITE", FbDbType.VarChar).Value = "www.example.com";
                            site.Parameters.Add("@DOMAINNAME", FbDbType.VarChar).Value = "example.com";
                            // INSERTSITE's result comes back as a return value, which is read by
                            // position as the third parameter.
                            site.Parameters.Add("@RETVAL", FbDbType.Integer).Direction = ParameterDirection.ReturnValue;
                            site.ExecuteNonQuery();
                            Assert.True((Int64)site.Parameters[2].Value > 0);
                        }
                        // Commits so that the transaction's work ends normally before the
                        // connection closes.
                        trans.Commit();
                    }
                }
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void Upgrade_FromAnOlderDbVersion_RunsTheLaterStepsAndKeepsTheLicence()
        {
            Install("/key=OLD-KEY", "/version=1.0", "/build=1.0.0");
            // Back to a 20120101 database: braced GUIDs, no social file types, no remote filtering row.
            Execute("UPDATE [Config] SET [Value] = '20120101' WHERE [Item] = 'DB_Version'");
            Execute("DELETE FROM [Config] WHERE [Item] = 'RemoteFilteringFileVersion'");
            Execute("DELETE FROM [tb_FileTypes] WHERE [filetype_id] BETWEEN 44 AND 47");
            Execute("DELETE FROM [tb_DownloadControlPoliciesFileTypes] WHERE [filetype_id] BETWEEN 44 AND 47");
            // Wraps each id in braces. The upgrade has to remove them again in both the policies
            // table and the users' parent_id.
            Execute("UPDATE [tb_WebFilteringPolicies] SET [id] = '{' || [id] || '}'");
            Execute("UPDATE [tb_WebFilteringPoliciesUsers] SET [parent_id] = '{' || [parent_id] || '}'");

            // /u=1 runs the later steps and rewrites version and build, but the given key is not
            // applied, so OLD-KEY remains.
            Tool("/u=1", "/key=NEW-KEY", "/version=2.0", "/build=2.0.1");

            Assert.Equal("20130131", Config("DB_Version"));
            Assert.Equal("1", Config("RemoteFilteringFileVersion"));
            Assert.Equal(4, Column("SELECT [filetype_id] FROM [tb_FileTypes] WHERE [filetype_id] BETWEEN 44 AND 47").Count);
            Assert.Equal(new long[] { 44, 45, 46, 47 }, ImFileTypes());
            Assert.Single(Column("SELECT [id] FROM [tb_WebFilteringPolicies] WHERE [id] = @p0", WebFilteringPolicy));
            Assert.Single(Column("SELECT [parent_id] FROM [tb_WebFilteringPoliciesUsers] WHERE [parent_id] = @p0", WebFilteringPolicy));
            Assert.Equal("2.0", Config("Version"));
            Assert.Equal("2.0.1", Config("Version_Build"));
            Assert.Equal("OLD-KEY", Config("Lic_Key"));
        }

        [Fact]
        public void BareUpgradeSwitch_TakesNoValueFromTheSwitchBeforeIt()
        {
            Install("/key=OLD-KEY");

            // "/u" without a value is off, so this is an install run that writes the given key.
            Tool("/key=NEW-KEY", "/u");

            Assert.Equal("NEW-KEY", Config("Lic_Key"));
        }

        [Fact]
        public void MajorUpgrade_ChangesOnlyLicenceVersionAndBuild()
        {
            Install("/key=OLD-KEY", "/server=smtp.old", "/to=old@test", "/version=1.0", "/build=1.0.0");

            // /mu=1 rewrites key, version and build. The /server and /to values are not applied.
            Tool("/mu=1", "/key=NEW-KEY", "/server=smtp.new", "/to=new@test", "/version=2.0", "/build=2.0.1");

            Assert.Equal("NEW-KEY", Config("Lic_Key"));
            Assert.Equal("2.0", Config("Version"));
            Assert.Equal("2.0.1", Config("Version_Build"));
            Assert.Equal("smtp.old", Config("Notifications_Smtp_Server"));
            Assert.Equal(new object[] { "old@test" }, Column("SELECT [email_address] FROM [tb_NotificationEmailList]"));
        }

        [Fact]
        public void FbDbOnly_CreatesOnlyTheMissingHistoryDb()
        {
            Install("/version=1.0");
            // Deletes both files, so any file that reappears was made by the /fbdbonly run.
            File.Delete(AppData("WMONHISTORY.fdb"));
            File.Delete(AppData("proxyconfig.xml"));

            // The /version value is not applied here: Version stays 1.0.
            Tool("/fbdbonly=1", "/version=2.0");

            Assert.True(File.Exists(AppData("WMONHISTORY.fdb")));
            Assert.False(File.Exists(AppData("proxyconfig.xml")));
            Assert.Equal("1.0", Config("Version"));
            // Opens the database by its absolute path, so the current folder need not change.
            using (FbConnection conn = new FbConnection("User=SYSDBA; Password=masterkey; Database=" + AppData("WMONHISTORY.fdb") + "; Dialect=3; Charset=NONE; Pooling=false; ServerType=1;"))
            using (FbCommand cmd = new FbCommand("SELECT COUNT(*) FROM RDB$PROCEDURES WHERE RDB$PROCEDURE_NAME STARTING WITH 'INSERT'", conn))
            {
                conn.Open();
                // The count of stored procedures whose names start with INSERT must be 9.
                Assert.Equal(9, Convert.ToInt32(cmd.ExecuteScalar()));
            }

            // A second run finds the database and leaves it alone, without an error in its log.
            Tool("/fbdbonly=1");
            // The log is read from the temp folder as upgradetoolFB.log.
            Assert.Equal("", File.ReadAllText(Path.Combine(Path.GetTempPath(), "upgradetoolFB.log")));
        }
    }
}
