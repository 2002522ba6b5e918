// Test helper: a web root laid out from the web console's build as scripts/install.sh lays it out
// (markup, web.config, script, images, bin/), a fresh configuration.db made by WMCfgUpgradeTool's
// DBUpgrader (the Firebird history database is not needed here), the engine helper stand-in's state
// folder, and the pages hosted in-process (Web.Tests/WebHost.cs).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using Tests.Shared;
using Web.Tests;

namespace Policies.Tests
{
	public class PoliciesFixture : IDisposable
	{
		public readonly string Install;
		public readonly string WebRoot;
		public readonly string WmlhState;
		public readonly WebHost Host;

		public PoliciesFixture()
		{
			string root = TestSupport.RepoRoot();
			Install = Path.Combine(Path.GetTempPath(), "Policies.Tests-" + Process.GetCurrentProcess().Id);
			if (Directory.Exists(Install))
				Directory.Delete(Install, true);
			// named as DBUpgrader writes it ("<Path>Interface\App_Data\configuration.db")
			WebRoot = Path.Combine(Install, "Interface");
			CopyWebRoot(Path.Combine(root, "LANDETRO.WebMonitor.GUI", "src"), WebRoot);
			Directory.CreateDirectory(Path.Combine(WebRoot, "App_Data"));
			new WMCfgUpgradeTool.DBUpgrader("", "", "", "", "", false, Install + "/", "", "", "", false);
			WmlhState = Path.Combine(Install, "wmlh-state");
			Directory.CreateDirectory(WmlhState);
			Environment.SetEnvironmentVariable("WMLH_STATE", WmlhState);
			Host = WebHost.Create(WebRoot);
		}

		public void Dispose()
		{
			try
			{
				Directory.Delete(Install, true);
			}
			catch (Exception)
			{
				// the hosted application may still hold a file; the folder is a temporary one
			}
		}

		// as scripts/install.sh copies it: links (other spellings of pages and folders) stay links
		private static void CopyWebRoot(string from, string to)
		{
			Directory.CreateDirectory(to);
			ProcessStartInfo start = new ProcessStartInfo("bash", "-c \"tar -C '" + from + "' --exclude='*.cs' --exclude=./obj -cf - . | tar -C '" + to + "' -xf -\"")
			{
				UseShellExecute = false,
			};
			using (Process copy = Process.Start(start))
			{
				copy.WaitForExit();
				if (copy.ExitCode != 0)
					throw new IOException("copying the web root failed");
			}
		}

		public string ConfigDB
		{
			get { return Path.Combine(WebRoot, "App_Data", "configuration.db"); }
		}

		public string Log(string name)
		{
			string log = Path.Combine(WmlhState, name);
			return File.Exists(log) ? File.ReadAllText(log) : string.Empty;
		}

		public DataTable Query(string sql, params object[] values)
		{
			using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + ConfigDB + ";Version=3"))
			using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
			{
				for (int i = 0; i < values.Length; i++)
					cmd.Parameters.AddWithValue("@p" + i, values[i]);
				DataTable table = new DataTable();
				new SQLiteDataAdapter(cmd).Fill(table);
				return table;
			}
		}
	}
}
