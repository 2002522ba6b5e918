using System;
using System.Diagnostics;
using System.IO;
using Tests.Shared;
using FirebirdSql.Data.FirebirdClient;
using Xunit;

namespace Data.Tests
{
    /// <summary>
    /// One install laid out by scripts/install.sh (WMCfgUpgradeTool makes configuration.db,
    /// quarantine.db and WMONHISTORY.fdb from its FBScript.sql) in a temporary folder, which
    /// becomes the working directory: the reports open "Interface\App_Data\WMONHISTORY.fdb"
    /// relative to it, as under the service host.
    /// </summary>
    public class InstallFixture : IDisposable
    {
        public static readonly string Root = TestSupport.RepoRoot();
        public readonly string Install = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));
        public readonly string Registry;
        private readonly string oldDirectory = Environment.CurrentDirectory;
        // Held open for the whole run: when the last attachment of a database in this process
        // detaches (the pool cleaner does it on a pool thread) while another attaches, embedded
        // Firebird 3 can loop forever in the detach. With this one open, the count never drops to 0.
        private FbConnection pinned;

        public InstallFixture()
        {
            Registry = Install + "-registry";
            // A Firebird lock folder of its own, so an embedded Firebird of another run cannot
            // block this one (set before this process first loads the client).
            Directory.CreateDirectory(Install + "-lock");
            Environment.SetEnvironmentVariable("FIREBIRD_LOCK", Install + "-lock");
            Run("bash", Root, Path.Combine(Root, "scripts", "install.sh"), Install);
            Environment.CurrentDirectory = Install;
            pinned = History();
        }

        public string AppData(string name)
        {
            return Path.Combine(Install, "interface", "App_Data", name);
        }

        public FbConnection History()
        {
            FbConnection conn = new FbConnection("User=SYSDBA; Password=<password>; Database=" + AppData("WMONHISTORY.fdb") + "; Dialect=3; Charset=NONE; ServerType=1; Pooling=false;");
            conn.Open();
            return conn;
        }

        public void Dispose()
        {
            FbConnection.ClearAllPools();
            pinned.Dispose();
            Environment.CurrentDirectory = oldDirectory;
            Run("rm", Root, "-rf", Install, Registry, Install + "-lock");
        }

        private void Run(string file, string workDir, params string[] args)
        {
            ProcessStartInfo psi = new ProcessStartInfo(file, "'" + string.Join("' '", args) + "'");
            psi.WorkingDirectory = workDir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Registry;
            using (Process p = Process.Start(psi))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception(file + " failed: " + output);
            }
        }
    }

    [CollectionDefinition("Install")]
    public class InstallCollection : ICollectionFixture<InstallFixture>
    {
    }
}
