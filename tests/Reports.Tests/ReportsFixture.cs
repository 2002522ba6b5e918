using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using Web.Tests;
using Tests.Shared;
using Xunit;

namespace Reports.Tests
{
	[CollectionDefinition("reports")]
	public class ReportsCollection : ICollectionFixture<ReportsFixture>
	{
	}

	/// <summary>
	/// One install laid out by scripts/install.sh (own Mono registry and Firebird lock folders), two records a
	/// report page (Stats_Results_Per_Page), the history DB filled with the rows below and served by the example
	/// DBCore host, the engine helper's categories; the web root hosted in-process.
	/// </summary>
	public class ReportsFixture : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "Reports.Tests-" + Process.GetCurrentProcess().Id);
		public readonly string Install;
		public readonly string AppData;
		public readonly WebHost Host;
		private readonly Process _service;
		private readonly StringBuilder _serviceOutput = new StringBuilder();

		public ReportsFixture()
		{
			Install = TestSupport.LayOutInstall(Root);
			AppData = Path.Combine(Install, "interface", "App_Data");

			string state = Path.Combine(Install, "wmlh-state");
			Directory.CreateDirectory(state);
			File.WriteAllText(Path.Combine(state, "categories.txt"), "Shopping\nNews\nRTG_SHADOW\nGames\n");
			Environment.SetEnvironmentVariable("WMLH_STATE", state);

			using (SQLiteConnection db = new SQLiteConnection("Data Source=" + Path.Combine(AppData, "configuration.db") + ";Version=3"))
			{
				db.Open();
				TestSupport.Sqlite(db, "DELETE FROM [Config] WHERE [Item] = 'Stats_Results_Per_Page'");
				TestSupport.Sqlite(db, "INSERT INTO [Config] ([Item], [Value]) VALUES ('Stats_Results_Per_Page', '2')");
			}
			HistoryRows();

			_service = TestSupport.StartService(_serviceOutput);

			Host = WebHost.Create(Path.Combine(Install, "interface"));
		}

		/// <summary>
		/// Today: alice on www.news.test (News, 10 hits) and shop.test (Shopping, 7), bob on img.news.test (News, 5),
		/// carol on play.games.test (Games, 3); three days ago: erin on trip.test (Travel, 4).
		/// Blocked today: bob twice by web filtering (Gambling, "No gambling"), carol once by download control
		/// (Software, "No programs"), dave twice by Kaspersky (Malware, "Virus scan"); three days ago erin once by web filtering
		/// (Gambling, "No gambling"); ten days ago alice and bob by web filtering (Games, "No games") and carol's download
		/// by Kaspersky and BitDefender (Malware, "Virus scan").
		/// </summary>
		private void HistoryRows()
		{
			DateTime today = DateTime.Today;
			TimeSpan time = DateTime.Now.TimeOfDay;
			string[] users = { "alice", "bob", "carol", "dave", "erin" };
			for (int i = 0; i < users.Length; i++)
				TestSupport.Fb("INSERT INTO USERS (USERID, USERNAME) VALUES (@p0, @p1)", 1001 + i, users[i]);
			string[,] sites = { { "www.news.test", "news.test" }, { "img.news.test", "news.test" }, { "shop.test", "shop.test" }, { "play.games.test", "games.test" },
				{ "trip.test", "trip.test" }, { "casino.test", "casino.test" }, { "poker.test", "poker.test" }, { "files.test", "files.test" }, { "virus.test", "virus.test" } };
			for (int i = 0; i < sites.GetLength(0); i++)
				TestSupport.Fb("INSERT INTO SITES (SITEID, SITE, DOMAINNAME) VALUES (@p0, @p1, @p2)", 1001 + i, sites[i, 0], sites[i, 1]);
			string[] categories = { "News", "Shopping", "Games", "Travel", "Gambling", "Software", "Malware" };
			for (int i = 0; i < categories.Length; i++)
				TestSupport.Fb("INSERT INTO CATEGORIES (CATEGORYID, CATEGORYNAME) VALUES (@p0, @p1)", 1001 + i, categories[i]);
			Access(1001, 1001, 1001, 10, 10000, today, time);
			Access(1001, 1003, 1002, 7, 7000, today, time);
			Access(1002, 1002, 1001, 5, 5000, today, time);
			Access(1003, 1004, 1003, 3, 3000, today, time);
			Access(1005, 1005, 1004, 4, 4000, today.AddDays(-3), time);
			foreach (string engine in new[] { "WebFiltering", "DownloadControl", "Kaspersky", "BitDefender" })
				TestSupport.Fb("UPDATE OR INSERT INTO ENGINES (ENGINENAME) VALUES (@p0) MATCHING (ENGINENAME)", engine);
			Blocked(1001, 1002, 1006, 1005, "No gambling", "WebFiltering", today, time);
			Blocked(1002, 1002, 1007, 1005, "No gambling", "WebFiltering", today, time);
			Blocked(1003, 1003, 1008, 1006, "No programs", "DownloadControl", today, time);
			Blocked(1004, 1004, 1009, 1007, "Virus scan", "Kaspersky", today, time);
			Blocked(1006, 1004, 1009, 1007, "Virus scan", "Kaspersky", today, time);
			Blocked(1005, 1005, 1006, 1005, "No gambling", "WebFiltering", today.AddDays(-3), time);
			Blocked(1007, 1001, 1004, 1003, "No games", "WebFiltering", today.AddDays(-10), time);
			Blocked(1008, 1002, 1004, 1003, "No games", "WebFiltering", today.AddDays(-10), time);
			Blocked(1009, 1003, 1009, 1007, "Virus scan", "Kaspersky", today.AddDays(-10), time);
			TestSupport.Fb("INSERT INTO ENGINEBLOCKED (ENGINEID, BLOCKEDID) SELECT ENGINEID, 1009 FROM ENGINES WHERE ENGINENAME = 'BitDefender'");
		}

		private static void Access(int user, int site, int category, int hits, long bytesIn, DateTime day, TimeSpan time)
		{
			TestSupport.Fb("INSERT INTO ACCESS (USERID, SITEID, CATEGORYID, FROMIP, BYTESIN, BYTESOUT, HITS, ACCESSDATE, TIMESLOT, TIMEFROM, TIMETO, TOTALTIME, NONREFERRAL) " +
				"VALUES (@p0, @p1, @p2, '10.0.0.1', @p3, 100, @p4, @p5, 100, @p6, @p6, 60, 1)", user, site, category, bytesIn, hits, day, time);
		}

		private static void Blocked(int id, int user, int site, int category, string policy, string engine, DateTime day, TimeSpan time)
		{
			TestSupport.Fb("INSERT INTO BLOCKED (BLOCKEDID, SITEID, USERID, CATEGORYID, FROMIP, BLOCKACTION, DESCRIPTION, DATEBLOCKED, TIMEBLOCKED, POLICYNAME, FULLSITE) " +
				"VALUES (@p0, @p1, @p2, @p3, '10.0.0.66', 'Blocked', @p4, @p5, @p6, @p7, @p8)", id, site, user, category, "Blocked by " + policy, day, time, policy, "http://" + id + ".test/");
			TestSupport.Fb("INSERT INTO ENGINEBLOCKED (ENGINEID, BLOCKEDID) SELECT ENGINEID, @p0 FROM ENGINES WHERE ENGINENAME = @p1", id, engine);
		}

		public void Dispose()
		{
			TestSupport.EndService(_service);
			Directory.SetCurrentDirectory("/");
			try { TestSupport.Run("rm", "-rf \"" + Root + "\"", "/"); } catch { }
		}
	}
}
