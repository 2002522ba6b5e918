using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using Tests.Shared;
using Xunit;

// DBCore opens the history DB relative to the working directory and keeps its settings in a
// static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DBCore.Tests
{
    /// <summary>
    /// An install laid out by scripts/install.sh (WMCfgUpgradeTool: configuration.db, the Firebird
    /// history DB from FBScript.sql) in a folder of its own, with its own Mono registry and Firebird
    /// lock folder (the temporary folder, where the IPC channel's socket goes, is set for the test
    /// process in the project). The working directory is the install folder, as the host sets it.
    /// </summary>
    public class InstallFixture : IDisposable
    {
        public readonly string Root;
        public readonly string Install;
        public readonly string AppData;
        public readonly string Queues;

        public InstallFixture()
        {
            string repo = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(repo, "scripts", "install.sh")))
                repo = Path.GetDirectoryName(repo.TrimEnd('/'));
            // In the run folder of the checkout; the previous run's folder goes first (the test
            // process may still hold the history DB open when it ends, so it is left there).
            Root = Path.Combine(repo, "run", "tests", "dbcore");
            TestSupport.Run("rm", "-rf \"" + Root + "\"", repo);
            Install = Path.Combine(Root, "install");
            AppData = Path.Combine(Install, "interface", "App_Data");
            Queues = Path.Combine(Install, "MiddleQueue");
            foreach (string dir in new[] { "registry", "fblock" })
                Directory.CreateDirectory(Path.Combine(Root, dir));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            Environment.SetEnvironmentVariable("FIREBIRD_LOCK", Path.Combine(Root, "fblock"));

            TestSupport.Run("bash", "scripts/install.sh \"" + Install + "\"", repo);
            Directory.SetCurrentDirectory(Install);
            // DBCore's info and warning traces (the host's output is shown for a failed test).
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LANDETRO\WebMonitor"))
                key.SetValue("debug", 1);
        }

        /// <summary>Rows of a query on the history DB (no pooling, so nothing stays attached).</summary>
        public List<object[]> Fb(string sql, params object[] args)
        {
            using (FbConnection conn = new FbConnection(TestSupport.HistoryDB))
            using (FbCommand cmd = new FbCommand(sql, conn))
            {
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i]);
                conn.Open();
                List<object[]> rows = new List<object[]>();
                using (FbDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
                return rows;
            }
        }

        /// <summary>Runs SQL on a SQLite file of the install (configuration.db or a day file).</summary>
        public object Sqlite(string file, string sql, params object[] args)
        {
            return TestSupport.SqliteScalar(Path.Combine(AppData, file), sql, args);
        }

        public void SetOption(string item, string value)
        {
            Sqlite("configuration.db", "DELETE FROM [Config] WHERE [Item]=@p0", item);
            if (value != null)
                Sqlite("configuration.db", "INSERT INTO [Config] ([Item], [Value]) VALUES (@p0, @p1)", item, value);
        }

        /// <summary>
        /// Queues a message the way the engine does in the MiddleMan stand-in's format (README): one
        /// "Name TAB TypeCode TAB Value" line a property, written as .tmp and renamed to .msg.
        /// </summary>
        public string Queue(string queue, string name, IDictionary<string, object> props)
        {
            string dir = Directory.CreateDirectory(Path.Combine(Queues, queue)).FullName;
            string lines = string.Concat(props.Select(p => p.Key + "\t" + Type.GetTypeCode(p.Value.GetType()) + "\t" +
                Convert.ToString(p.Value, CultureInfo.InvariantCulture) + "\n"));
            File.WriteAllText(Path.Combine(dir, name + ".tmp"), lines);
            File.Move(Path.Combine(dir, name + ".tmp"), Path.Combine(dir, name + ".msg"));
            return Path.Combine(dir, name + ".msg");
        }

        public static void WaitFor(Func<bool> condition, int seconds, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory("/");
        }
    }
}
