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
			CopyWebRoot(Path.Combine(root, "014_LANDETROWebMonitorGUI", "src"), WebRoot);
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

	/// <summary>One browser: keeps the session cookie and the last page for its post-backs.</summary>
	public class Browser
	{
		private readonly WebHost _host;
		private string _cookie;
		public WebResult Page;
		public string Url;

		public Browser(WebHost host)
		{
			_host = host;
		}

		public WebResult Open(string url)
		{
			Url = url;
			return Keep(_host.Get(url, _cookie));
		}

		/// <summary>Posts back the last page with the given fields (a button: its name and text).</summary>
		public WebResult Post(IDictionary<string, string> fields, string target = null, string argument = null)
		{
			return Keep(_host.PostBack(Url, Page, fields ?? new Dictionary<string, string>(), target, argument, _cookie));
		}

		private WebResult Keep(WebResult result)
		{
			string session;
			if (result.Cookies.TryGetValue("ASP.NET_SessionId", out session))
				_cookie = "ASP.NET_SessionId=" + session;
			if (result.Status == 200)
				Page = result;
			return result;
		}
	}
}
