/*
 * Builds one installed site for the "history" test collection: runs scripts/install.sh into a
 * per-process temporary folder, writes SQLite day files for today and yesterday plus Proc.db with
 * known rows, and only then starts the in-process WebHost so its first request sees the data.
 * Sites, users and access rows are inserted in a fixed order, so their rowids (1, 2, 3) are what
 * the Access calls and the chart tests refer to. Every row goes in through TestSupport.Sqlite with
 * positional @p parameters.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Tests.Shared;
using Web.Tests;
using Xunit;

namespace History.Tests
{
	/// <summary>
	/// xUnit creates one HistoryFixture for all classes marked [Collection("history")] and passes
	/// it to their constructors, so the install is built once per run.
	/// </summary>
	[CollectionDefinition("history")]
	public class HistoryCollection : ICollectionFixture<HistoryFixture>
	{
	}

	/// <summary>
	/// One install laid out by scripts/install.sh, with day files for today and yesterday (history and
	/// actions, made from 013's schema files) and Proc.db, hosted in-process.
	/// </summary>
	public class HistoryFixture : IDisposable
	{
		/// <summary>
		/// Captured once when the class is first used, so a run crossing midnight keeps the same
		/// dates for file names and for expected text.
		/// </summary>
		public static readonly DateTime Today = DateTime.Today;
		public static readonly DateTime Yesterday = DateTime.Today.AddDays(-1);
		public readonly string Root;
		public readonly string Install;
		public readonly string AppData;
		public readonly WebHost Host;

		public HistoryFixture()
		{
			Root = TestSupport.RepoRoot();
			// The process id keeps concurrent runs in separate folders.
			Install = Path.Combine(Path.GetTempPath(), "History.Tests-" + Process.GetCurrentProcess().Id);
			ProcessStartInfo start = new ProcessStartInfo("bash", "scripts/install.sh " + Install)
			{
				WorkingDirectory = Root,
				UseShellExecute = false,
				RedirectStandardOutput = true,
			};
			// a lock folder of its own, so that Firebird runs of other processes on this machine do not hold the upgrade tool
			start.EnvironmentVariables["FIREBIRD_LOCK"] = Install + "-fblock";
			Directory.CreateDirectory(Install + "-fblock");
			using (Process install = Process.Start(start))
			{
				// Output is drained before WaitForExit so a full pipe cannot stall the script.
				install.StandardOutput.ReadToEnd();
				install.WaitForExit();
				Assert.Equal(0, install.ExitCode);
			}
			string state = Path.Combine(Install, "wmlh-state");
			Directory.CreateDirectory(state);
			// Set in this process's environment before the host is created below, so the
			// in-process site inherits it.
			Environment.SetEnvironmentVariable("WMLH_STATE", state);
			AppData = Path.Combine(Install, "interface", "App_Data");

			// today: two users on three sites (two of one domain), bob also sends IM messages
			using (SQLiteConnection db = History(Today))
			{
				// Site arguments are name, hits, bytes in, bytes out, surf time, category,
				// non-referral flag and the slot holding all hits and bytes; img.example.com gets
				// 0 for the flag, which is why the top-sites page hides it as a referral.
				Site(db, "www.example.com", 300, 5000, 100, 30, "News", 1, 100);
				Site(db, "img.example.com", 50, 90000, 0, 5, "News", 0, 101);
				Site(db, "shop.test.org", 120, 20000, 0, 60, "Shopping", 1, 200);
				User(db, "alice", 350, 95000, 100, 35, 100);
				User(db, "bob", 140, 20000, 0, 60, 200);
				Access(db, 1, 1, 1, 300, 5000, 100, 100);
				Access(db, 1, 2, 2, 50, 90000, 0, 101);
				Access(db, 2, 3, 1, 100, 20000, 0, 200);
				Access(db, 2, 3, 27, 15, 0, 0, 210);
				Access(db, 2, 3, 28, 5, 0, 0, 211);
				// a late hit whose lifetime runs past the day's last slot
				Access(db, 1, 1, 1, 0, 0, 0, 287, 3);
			}
			using (SQLiteConnection db = History(Yesterday))
			{
				// Yesterday holds a single site, user and access row, so stepping back a day shows
				// a wholly different list.
				Site(db, "old.yesterday.net", 7, 700, 0, 1, "Travel", 1, 50);
				User(db, "carol", 7, 700, 0, 1, 50);
				Access(db, 1, 1, 1, 7, 700, 0, 50);
			}
			using (SQLiteConnection db = Actions(Today))
			{
				// Times are hhmmss numbers: 93005 shows as 09:30:05 and 110000 as 11:00:00 on the
				// action pages.
				Event(db, "bob", "http://casino.test/", "Gambling", "Blocked by web filtering", 93005, webgrade: 1);
				Event(db, "bob", "http://files.test/setup.exe", "", "Blocked by download control", 110000, downloadControl: 1);
				Event(db, "alice", "http://virus.test/x.zip", "", "Virus found", 101500, kaspersky: 1);
			}
			using (SQLiteConnection db = Actions(Yesterday))
			{
				Event(db, "dave", "http://old.test/", "Travel", "Blocked by web filtering", 80000, webgrade: 1);
			}
			using (SQLiteConnection db = Open(Path.Combine(Install, "Proc", "Proc.db"), "Proc.sql"))
			{
				string now = Today.AddHours(9).ToString("yyyy-MM-dd HH:mm:ss");
				// The counts 3 and 1 under the Updater/1.0 agent add up to the 4 the
				// hidden-downloads grouping expects; the last argument is 1 for the two .msi rows
				// that the "Packages" filter returns.
				Hidden(db, "http://updates.test/pkg/a.msi", "alice", "10.0.0.1", "Updater/1.0", "msi", now, 3, 1);
				Hidden(db, "http://updates.test/pkg/b.msi", "bob", "10.0.0.2", "Updater/1.0", "msi", now, 1, 1);
				Hidden(db, "http://cdn.test/movie.mp4", "bob", "10.0.0.2", "Player/2.0", "mp4", now, 9, 0);
			}
			Host = WebHost.Create(Path.Combine(Install, "interface"));
		}

		private SQLiteConnection History(DateTime day)
		{
			// One file per day, named from the date as yyyyMMdd, so btnPrevious on the pages
			// reaches yesterday's file.
			return Open(Path.Combine(AppData, "WMHistory" + day.ToString("yyyyMMdd") + ".db"), "WMHistory.sql");
		}

		private SQLiteConnection Actions(DateTime day)
		{
			return Open(Path.Combine(AppData, "WMAction" + day.ToString("yyyyMMdd") + ".db"), "WMAction.sql");
		}

		private SQLiteConnection Open(string path, string schema)
		{
			SQLiteConnection db = new SQLiteConnection("Data Source=" + path + ";Version=3");
			db.Open();
			// Text from each "--" to the end of its line is removed before the script is handed to
			// TestSupport.Sqlite.
			string sql = Regex.Replace(File.ReadAllText(Path.Combine(Root, "LANDETRO.WebMonitor.DataHandler", "schema", schema)), "--[^\n]*", "");
			TestSupport.Sqlite(db, sql);
			return db;
		}

		/// <summary>288 five-minute hit counts (576 values for bandwidth, two per slot) with one busy slot.</summary>
		private static byte[] Slots(int count, int slot, uint value)
		{
			byte[] blob = new byte[count * 4];
			// Bandwidth blobs hold two 4-byte values per slot and the value goes in the first: for
			// slot 100 a 288-count blob gets bytes 400 to 403, a 576-count blob bytes 800 to 803,
			// in the machine's byte order.
			int index = count == 576 ? slot * 2 : slot;
			BitConverter.GetBytes(value).CopyTo(blob, index * 4);
			return blob;
		}

		private static void Site(SQLiteConnection db, string name, int hits, long bytesIn, long bytesOut, int surfTime, string category, int nonReferral, int slot)
		{
			TestSupport.Sqlite(db, "insert into sites values (@p0, @p1, @p2, @p3, @p4, @p5, @p6, '', @p7, @p8)",
				name, hits, bytesIn, bytesOut, surfTime, category, nonReferral, Slots(288, slot, (uint)hits), Slots(576, slot, (uint)bytesIn));
		}

		private static void User(SQLiteConnection db, string name, int hits, long bytesIn, long bytesOut, int surfTime, int slot)
		{
			TestSupport.Sqlite(db, "insert into users values (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
				name, hits, bytesIn, bytesOut, surfTime, Slots(288, slot, (uint)hits), Slots(576, slot, (uint)bytesIn));
		}

		private static void Access(SQLiteConnection db, int user, int site, int payloadType, int count, long bytesIn, long bytesOut, int slot, int lifetime = 1)
		{
			TestSupport.Sqlite(db, "insert into access values (@p0, @p1, 0, 0, @p2, @p2, @p3, @p4, @p5, @p6, @p7)",
				user, site, payloadType, count, bytesIn, bytesOut, slot, lifetime);
		}

		private static void Event(SQLiteConnection db, string user, string url, string category, string description, int time,
			int webgrade = 0, int downloadControl = 0, int kaspersky = 0)
		{
			// Each event sets only the flag of its own kind, so the three kinds land in separate
			// columns.
			TestSupport.Sqlite(db, "insert into access_event values (1, @p0, '', @p1, @p2, '10.0.0.9', @p3, @p3, '', 0, @p4, @p5, 0, 0, @p6, 0, @p7)",
				url, category, user, description, downloadControl, kaspersky, webgrade, time);
		}

		private static void Hidden(SQLiteConnection db, string url, string user, string ip, string agent, string fileType, string time, int count, int package)
		{
			TestSupport.Sqlite(db, "insert into hiddendownloads values (@p0, @p1, @p2, @p3, @p4, 'application/octet-stream', @p5, @p6, @p7)",
				url, user, ip, agent, fileType, time, count, package);
		}

		public void Dispose()
		{
		}
	}
}
