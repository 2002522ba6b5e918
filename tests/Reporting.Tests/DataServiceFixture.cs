/*
 * Builds an install by running the repository's install script into a temporary folder, then
 * points the registry's Path and the working directory at it. It extends SqlServerFixture, so
 * Address, User and DataDir come from there. Its helpers write Config options into the install's
 * configuration.db and run scalar queries on the Firebird history database. The previous registry
 * value and working directory are captured in field initializers, before the constructor changes
 * them, and Dispose restores both.
 */
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Tests.Shared;
using FirebirdSql.Data.FirebirdClient;
using Microsoft.Win32;

namespace Reporting.Tests
{
    /// <summary>
    /// An install laid out by scripts/install.sh (configuration.db, WMONHISTORY.fdb) in a temporary
    /// folder, registered as the product's Path in this process's registry and used as the working
    /// directory (DBCore opens the history DB relative to it), plus the SQL Server stand-in that
    /// configuration.db's reporting options point at.
    /// </summary>
    public class DataServiceFixture : SqlServerFixture
    {
        public readonly string Install = Path.Combine(Path.GetTempPath(), "reporting-" + Guid.NewGuid().ToString("N"));
        private readonly string oldDirectory = Environment.CurrentDirectory;
        /// <summary>
        /// Null when no Path value exists; Dispose then deletes the value instead of writing it
        /// back.
        /// </summary>
        private readonly object oldPath = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\LANDETRO\WebMonitor", "Path", null);

        public DataServiceFixture()
        {
            string root = TestSupport.RepoRoot();
            ProcessStartInfo psi = new ProcessStartInfo("bash", "'" + Path.Combine(root, "scripts", "install.sh") + "' '" + Install + "'");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            // The script's child process is given its own registry folder next to the install, and
            // Dispose deletes that folder too.
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Install + "-registry";
            using (Process p = Process.Start(psi))
            {
                // Both streams are read in full before waiting, and together they form the message
                // if the script fails.
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception("install.sh failed: " + output);
            }
            // Written with a trailing slash, as the install is also passed to DBUpgrader in the
            // policies fixture.
            Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LANDETRO\WebMonitor").SetValue("Path", Install + "/");
            Environment.CurrentDirectory = Install;
        }

        /// <summary>Sets a Config option of configuration.db, as the web console does.</summary>
        public void SetOption(string item, string value)
        {
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + Path.Combine(Install, "interface", "App_Data", "configuration.db")))
            {
                c.Open();
                // Delete-then-insert sets the option whether or not it already exists; both
                // statements share the same two parameters.
                using (SQLiteCommand cmd = new SQLiteCommand("DELETE FROM [Config] WHERE [Item] = @Item; INSERT INTO [Config] ([Item], [Value]) VALUES (@Item, @Value);", c))
                {
                    cmd.Parameters.AddWithValue("@Item", item);
                    cmd.Parameters.AddWithValue("@Value", value);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>Reporting on, pointed at the stand-in's database of the given name.</summary>
        public void UseReportingDatabase(string database)
        {
            // Only server, database and user are set; no password option is written here.
            SetOption("Reporting", "Enabled");
            SetOption("Reporting_Sql_Server", Address);
            SetOption("Reporting_Sql_Database", database);
            SetOption("Reporting_Sql_User", User);
        }

        public object History(string sql)
        {
            // ServerType=1 opens the history file with embedded Firebird, so no database server
            // process is needed.
            using (FbConnection c = new FbConnection("User=SYSDBA; Password=<password>; Database=" + Path.Combine(Install, "interface", "App_Data", "WMONHISTORY.fdb") + "; Dialect=3; Charset=NONE; ServerType=1;"))
            {
                c.Open();
                using (FbCommand cmd = new FbCommand(sql, c))
                    return cmd.ExecuteScalar();
            }
        }

        public override void Dispose()
        {
            // The base fixture is torn down first; then the registry and working directory are
            // restored, and any failure to delete the folders is ignored.
            base.Dispose();
            RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\LANDETRO\WebMonitor");
            if (oldPath != null) key.SetValue("Path", oldPath); else key.DeleteValue("Path", false);
            Environment.CurrentDirectory = oldDirectory;
            try { Directory.Delete(Install, true); Directory.Delete(Install + "-registry", true); } catch { }
        }
    }
}
