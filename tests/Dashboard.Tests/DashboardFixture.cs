using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FirebirdSql.Data.FirebirdClient;
using Web.Tests;
using Tests.Shared;
using Xunit;

namespace Dashboard.Tests
{
	[CollectionDefinition("dashboard")]
	public class DashboardCollection : ICollectionFixture<DashboardFixture>
	{
	}

	/// <summary>
	/// One install laid out by scripts/install.sh (own Mono registry and Firebird lock folders, so that Firebird
	/// runs of other processes do not meet it), the history DB filled with the test's rows
	/// and served by the example DBCore host, today's day files, quarantined items and the engine helper's
	/// connections; the web root hosted in-process.
	/// </summary>
	public class DashboardFixture : IDisposable
	{
		public readonly string Root = Path.Combine(Path.GetTempPath(), "Dashboard.Tests-" + Process.GetCurrentProcess().Id);
		public readonly string Install;
		public readonly string AppData;
		public readonly string State;
		public readonly WebHost Host;
		private readonly Process _service;
		private readonly StringBuilder _serviceOutput = new StringBuilder();

		public DashboardFixture()
		{
			Directory.CreateDirectory(Path.GetTempPath());
			Install = TestSupport.LayOutInstall(Root);
			AppData = Path.Combine(Install, "interface", "App_Data");

			State = Path.Combine(Install, "wmlh-state");
			Directory.CreateDirectory(Path.Combine(State, "live"));
			Directory.CreateDirectory(Path.Combine(State, "past"));
			Directory.CreateDirectory(Path.Combine(State, "status"));
			Environment.SetEnvironmentVariable("WMLH_STATE", State);

			HistoryRows();
			DayFiles();

			_service = TestSupport.StartService(_serviceOutput);

			Host = WebHost.Create(Path.Combine(Install, "interface"));
		}

		/// <summary>Today in the history DB: alice's 1234 hits on news.test, one request of mallory's blocked by web filtering.</summary>
		private void HistoryRows()
		{
			DateTime now = DateTime.Now;
			TestSupport.Fb("INSERT INTO USERS (USERID, USERNAME) VALUES (901, 'alice')");
			TestSupport.Fb("INSERT INTO USERS (USERID, USERNAME) VALUES (902, 'mallory')");
			TestSupport.Fb("INSERT INTO SITES (SITEID, SITE, DOMAINNAME) VALUES (901, 'news.test', 'news.test')");
			TestSupport.Fb("INSERT INTO CATEGORIES (CATEGORYID, CATEGORYNAME) VALUES (901, 'News')");
			TestSupport.Fb("INSERT INTO ACCESS (USERID, SITEID, CATEGORYID, FROMIP, BYTESIN, BYTESOUT, HITS, ACCESSDATE, TIMESLOT, TIMEFROM, TIMETO, TOTALTIME, NONREFERRAL) " +
				"VALUES (901, 901, 901, '10.0.0.1', 50000, 100, 1234, @p0, 100, @p1, @p1, 60, 1)", now.Date, now.TimeOfDay);
			TestSupport.Fb("UPDATE OR INSERT INTO ENGINES (ENGINENAME) VALUES ('WebFiltering') MATCHING (ENGINENAME)");
			TestSupport.Fb("INSERT INTO BLOCKED (BLOCKEDID, SITEID, USERID, CATEGORYID, FROMIP, BLOCKACTION, DESCRIPTION, DATEBLOCKED, TIMEBLOCKED, POLICYNAME, FULLSITE) " +
				"VALUES (901, 901, 902, 901, '10.0.0.66', 'Blocked', 'Blocked by web filtering', @p0, @p1, 'No news at work', 'http://news.test/')", now.Date, now.TimeOfDay);
			TestSupport.Fb("INSERT INTO ENGINEBLOCKED (ENGINEID, BLOCKEDID) SELECT ENGINEID, 901 FROM ENGINES WHERE ENGINENAME = 'WebFiltering'");
			FbConnection.ClearAllPools();
		}

		/// <summary>Today's day files for the classic dashboard: two users' totals and one blocked request.</summary>
		private void DayFiles()
		{
			string repo = TestSupport.RepoRoot();
			string schemas = Path.Combine(repo, "LANDETRO.WebMonitor.DataHandler", "schema");
			string day = DateTime.Today.ToString("yyyyMMdd");
			using (SQLiteConnection db = Open(Path.Combine(AppData, "WMHistory" + day + ".db"), Path.Combine(schemas, "WMHistory.sql")))
			{
				TestSupport.Sqlite(db, "insert into users values ('carol', 3000, 2097152, 0, 10, zeroblob(1152), zeroblob(2304))");
				TestSupport.Sqlite(db, "insert into users values ('dave', 456, 1048576, 0, 5, zeroblob(1152), zeroblob(2304))");
			}
			using (SQLiteConnection db = Open(Path.Combine(AppData, "WMAction" + day + ".db"), Path.Combine(schemas, "WMAction.sql")))
			{
				TestSupport.Sqlite(db, "insert into access_event values (1, 'http://casino.test/', '', 'Gambling', 'erin', '10.0.0.9', 'Blocked by web filtering', '', '', 0, 0, 0, 0, 0, 1, 0, 93005)");
			}
		}

		private static SQLiteConnection Open(string path, string schema)
		{
			SQLiteConnection db = new SQLiteConnection("Data Source=" + path + ";Version=3");
			db.Open();
			TestSupport.Sqlite(db, Regex.Replace(File.ReadAllText(schema), "--[^\n]*", ""));
			return db;
		}

		/// <summary>Runs SQL on an App_Data SQLite file (configuration.db, quarantine.db) and returns the first value.</summary>
		public object Sqlite(string file, string sql, params object[] values)
		{
			return TestSupport.SqliteScalar(Path.Combine(AppData, file), sql, values);
		}

		public void Dispose()
		{
			TestSupport.EndService(_service);
			Directory.SetCurrentDirectory("/");
			try { TestSupport.Run("rm", "-rf \"" + Root + "\"", "/"); } catch { }
		}
	}
}
