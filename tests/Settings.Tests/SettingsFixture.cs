// Test helper: one install laid out by scripts/install.sh in a temporary folder (with a registry of its own),
// the engine helper stand-in's state folder, the web root hosted in-process (Web.Tests/WebHost.cs), and a
// browser that keeps its session and last page for post-backs.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Tests.Shared;
using Web.Tests;
using Xunit;

namespace Settings.Tests
{
    [CollectionDefinition("Settings")]
    public class SettingsCollection : ICollectionFixture<SettingsFixture>
    {
    }

    public class SettingsFixture
    {
        public readonly string Root;
        public readonly string Install;
        public readonly string WebRoot;
        public readonly string Registry;
        public readonly string WmlhState;
        public readonly WebHost Host;
        public readonly string FreshProxyConfig;

        public SettingsFixture()
        {
            Root = TestSupport.RepoRoot();
            // one layout, replaced by the next run (install.sh removes an earlier layout)
            Install = Path.Combine(Path.GetTempPath(), "Settings.Tests-install");
            Registry = Install + "-registry";
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Registry);
            ProcessStartInfo start = new ProcessStartInfo("bash", "scripts/install.sh " + Install)
            {
                WorkingDirectory = Root,
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (Process install = Process.Start(start))
            {
                install.StandardOutput.ReadToEnd();
                install.WaitForExit();
                Assert.Equal(0, install.ExitCode);
            }
            WebRoot = Path.Combine(Install, "interface");
            FreshProxyConfig = File.ReadAllText(ProxyConfigXml);
            WmlhState = Path.Combine(Install, "wmlh-state");
            Directory.CreateDirectory(WmlhState);
            Environment.SetEnvironmentVariable("WMLH_STATE", WmlhState);
            Host = WebHost.Create(WebRoot);
        }

        public string ConfigChangedLog()
        {
            string log = Path.Combine(WmlhState, "configchanged.log");
            return File.Exists(log) ? File.ReadAllText(log) : string.Empty;
        }

        public string ProxyConfigXml
        {
            get { return Path.Combine(WebRoot, "App_Data", "proxyconfig.xml"); }
        }

        /// <summary>A Config option of configuration.db (null when missing).</summary>
        public string Option(string item)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + Path.Combine(WebRoot, "App_Data", "configuration.db") + ";Version=3"))
            using (SQLiteCommand cmd = new SQLiteCommand("select [Value] from [Config] where [Item] = @item", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@item", item);
                object value = cmd.ExecuteScalar();
                return value == null || value is DBNull ? null : value.ToString();
            }
        }
    }
}
