/*
 * Drives the fixture's dashboard, connection and quarantine pages over HTTP and checks what they
 * render. Visit acts as the browser: it fetches a page, keeps any session cookie the host issues,
 * and posts the kept page back with fields or a clicked button. Each test first sets up state
 * through cookies, files under the fixture's State folder or rows in its databases. It then checks
 * the page body with small regex helpers: Span reads a labelled value, InOrder checks order and
 * RowCheckBox finds a row's check box.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using Web.Tests;
using Xunit;

namespace Dashboard.Tests
{
	/// <summary>The dashboards, the connection lists and the quarantine pages on the fixture's install.</summary>
	[Collection("dashboard")]
	public class DashboardTests
	{
		/// <summary>
		/// The shared install. Host serves the pages, State is the folder whose files the
		/// connection and status pages read, and Sqlite runs statements against its databases.
		/// </summary>
		private readonly DashboardFixture _web;

		public DashboardTests(DashboardFixture web)
		{
			_web = web;
		}

		/// <summary>A page visit keeping its session, as a browser does.</summary>
		private class Visit
		{
			private readonly WebHost _host;
			/// <summary>
			/// The Cookie header sent with every request. It starts as the caller's cookies and
			/// grows when the host issues a session id, so later posts land in the same session.
			/// </summary>
			private string _cookie;
			public string Url;
			/// <summary>
			/// The last response. Post sends it back as the form being submitted, so each Post or
			/// Click moves the visit on to the page that came back.
			/// </summary>
			public WebResult Page;

			/// <summary>
			/// Fetches the page at once and fails the test unless it answers 200, so every Visit
			/// starts on a rendered page.
			/// </summary>
			public Visit(WebHost host, string url, string cookie = null)
			{
				_host = host;
				_cookie = cookie;
				Url = url;
				Page = Keep(_host.Get(url, _cookie));
				Assert.Equal(200, Page.Status);
			}

			public WebResult Post(IDictionary<string, string> fields, string target = null, string argument = null)
			{
				// A null fields set is sent as an empty one. target and argument carry a control
				// event instead of a button, as the grid sort posts below do.
				Page = Keep(_host.PostBack(Url, Page, fields ?? new Dictionary<string, string>(), target, argument, _cookie));
				Assert.Equal(200, Page.Status);
				return Page;
			}

			public WebResult Click(string button, IDictionary<string, string> fields = null)
			{
				// Copies the fields so the caller's dictionary stays unchanged, then adds the
				// button with its own name as value, the pair a browser sends for a clicked submit
				// button.
				Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
				all[button] = button;
				return Post(all);
			}

			/// <summary>
			/// Appends a newly issued session id after the cookies already held, joined by "; ". A
			/// response without a session cookie leaves the header as it was.
			/// </summary>
			private WebResult Keep(WebResult result)
			{
				string id;
				if (result.Cookies.TryGetValue("ASP.NET_SessionId", out id))
					_cookie = (_cookie == null ? "" : _cookie + "; ") + "ASP.NET_SessionId=" + id;
				return result;
			}
		}

		/// <summary>
		/// Checks the first ordinal occurrence of each text against the one before it. last starts
		/// at -1, so a missing text (IndexOf gives -1) also fails. For body "ab", the texts "a","b"
		/// pass at 0 and 1, while "b","a" fails on 0 &gt; 1.
		/// </summary>
		private static void InOrder(string body, params string[] texts)
		{
			int last = -1;
			foreach (string text in texts)
			{
				int at = body.IndexOf(text, StringComparison.Ordinal);
				Assert.True(at > last, text + " is not after the text before it");
				last = at;
			}
		}

		/// <summary>
		/// Returns the decoded text of the first element whose id attribute matches, read up to the
		/// next tag. id is a regex fragment, so callers pass a pattern such as
		/// [^"]*lblProcessedRequests to match an id under any prefix. Text with a child tag is cut
		/// at that tag.
		/// </summary>
		private static string Span(string body, string id)
		{
			Match m = Regex.Match(body, "id=\"" + id + "\"[^>]*>([^<]*)<");
			Assert.True(m.Success, "no element " + id);
			return HttpUtility.HtmlDecode(m.Groups[1].Value);
		}

		/// <summary>
		/// Builds one dock's state as JSON for the DynamicDBDockStates cookie, with Index carrying
		/// its position. The test joins several states with "|".
		/// </summary>
		private static string Dock(string title, string tag, int index)
		{
			return "{\"UniqueName\":\"" + title + "\",\"DockZoneID\":\"RadDockZone1\",\"Width\":\"450px\",\"Height\":\"250px\",\"Closed\":\"False\",\"Collapsed\":\"False\",\"Pinned\":\"False\",\"Title\":\"" + title + "\",\"Text\":\"\",\"Tag\":\"" + tag + "\",\"Index\":\"" + index + "\"}";
		}

		[Fact]
		public void IDashboardShowsTheChosenWidgetsFromTheDataServiceAndKeepsTheLayout()
		{
			string layout = Dock("Last Blocked Requests", "LastestBlocked", 0) + "|" + Dock("Today\\u0027s Statistics", "TodaysStats", 1);
			// The layout goes in as the dock-state cookie. The page must render the two docks from
			// it and write the cookie back in its response.
			Visit dashboard = new Visit(_web.Host, "iDashboard.aspx", "DynamicDBDockStates=" + layout);
			string body = dashboard.Page.Body;
			Assert.DoesNotContain("Attendant Service is running", body);
			Assert.Contains(">mallory<", body);
			Assert.Contains("WebFiltering: (No news at work)", body);
			Assert.Equal("1,234", Span(body, "[^\"]*lblProcessedRequests"));
			// The widget check boxes follow the layout: the chosen latest-blocked widget is
			// checked, and a widget not in the layout is not.
			Assert.Contains("checked=\"checked\"", Regex.Match(body, "<input[^>]*chkBtnLatestBlockedUsers[^>]*>").Value);
			Assert.DoesNotContain("checked", Regex.Match(body, "<input[^>]*chkBtnHitsOverTime[^>]*>").Value);
			string saved = HttpUtility.UrlDecode(dashboard.Page.Cookies["DynamicDBDockStates"]);
			// The cookie comes back URL-encoded, and decoded it keeps the two docks in order. The
			// second title is matched in two pieces so the test doesn't depend on how its
			// apostrophe is written back.
			InOrder(saved, "Last Blocked Requests", "Today", "Statistics");
		}

		[Fact]
		public void ABadRefreshCookieIsResetByTheDashboardThatReadsIt()
		{
			// Both the dashboard and the widget loader read the refresh cookie, so each one is
			// checked on its own.
			foreach (string page in new[] { "iDashboard.aspx", "DashboardWidgetLoader.aspx?control=TodaysStats.ascx&controlHeight=400&controlWidth=600&divName=MaxWindowDiv" })
			{
				// The cookie's first part isn't a number. Each page must answer with an emptied
				// cookie and must not set the similarly named WebMonDashboardRefresh cookie.
				Visit visit = new Visit(_web.Host, page, "WebMonIDashboardRefresh=maybe,30");
				Assert.Equal("", visit.Page.Cookies["WebMonIDashboardRefresh"]);
				Assert.False(visit.Page.Cookies.ContainsKey("WebMonDashboardRefresh"), page);
			}
			// With no cookie, the loader renders the requested control. setDiv receives the title
			// (escaped for script), then height 400, width 600 and the div name, all taken from
			// the query string.
			Visit loader = new Visit(_web.Host, "DashboardWidgetLoader.aspx?control=TodaysStats.ascx&controlHeight=400&controlWidth=600&divName=MaxWindowDiv");
			Assert.Equal("1,234", Span(loader.Page.Body, "[^\"]*lblProcessedRequests"));
			Assert.Contains("setDiv('Today\\u0026\\u002339\\u003bs Statistics','400','600','MaxWindowDiv');", loader.Page.Body);
		}
		[Fact]
		public void ClassicDashboardCountsTodaysDayFilesAndRefreshesInMilliseconds()
		{
			// Writes a status file holding 3; the download-control count on the page then shows
			// the same 3.
			File.WriteAllText(Path.Combine(_web.State, "status", "12"), "3");
			Visit dashboard = new Visit(_web.Host, "Dashboard.aspx");
			string body = dashboard.Page.Body;
			Assert.Equal("3,456", Span(body, "lblProcessedRequests"));
			Assert.Equal("3 MB", Span(body, "lblTotalBandwidthConsumed"));
			Assert.Equal("3", Span(body, "lblDownloadControlBlocked"));
			Assert.Contains(">erin<", body);
			Assert.Equal("Unlicensed ", Span(body, "txtWebFilterStatus"));
			// no refresh cookie: 30 seconds, kept in milliseconds for the page's timer
			Assert.Equal("30000", dashboard.Page.Hidden("hiddenTime"));
			// A postback keeps the interval: the timer script after the click still uses 30000.
			dashboard.Click("Button1");
			Assert.Contains("setTimeout('RefreshPage()', 30000)", dashboard.Page.Body);
		}

		/// <summary>
		/// Writes one connection as name.xml in State/folder. The tests use "live" for the active
		/// list and "past" for the past list. end is the end time, left empty for a live
		/// connection.
		/// </summary>
		private void Connection(string folder, string name, string user, string ip, long received, string url, string killId, string killPass, string end = "")
		{
			Directory.CreateDirectory(Path.Combine(_web.State, folder));
			File.WriteAllText(Path.Combine(_web.State, folder, name + ".xml"),
				"<conn><tuser>" + user + "</tuser><tcomp>" + ip + "</tcomp><tcat>News</tcat><trcv>" + received + "</trcv><tsnd>0</tsnd>" +
				"<tstat>Downloading</tstat><turl>" + url + "</turl><tkid>" + killId + "</tkid><tkpas>" + killPass + "</tkpas><tend>" + end + "</tend></conn>");
		}

		[Fact]
		public void ConnectionsAreListedSortedAndKilled()
		{
			// Two live connections, the first with a kill id and password and the second with an
			// empty password, plus one past connection with an end time.
			Connection("live", "a", "alice", "10.0.0.1", 5000, "http://news.test/?a=1&b=2", "7", "4242");
			Connection("live", "b", "bob", "10.0.0.2", 90000, "http://video.test/", "8", "");
			Connection("past", "c", "carol", "10.0.0.3", 100, "http://old.test/", "9", "", "12:00:01");

			Visit live = new Visit(_web.Host, "ActiveConnections.aspx");
			InOrder(live.Page.Body, ">alice<", ">bob<");
			Assert.Contains("http://news.test/?a=1&b=2", live.Page.Body);
			// only a connection with a kill password can be stopped
			Assert.Contains("KillConnection.aspx?killid=7&amp;killpass=4242", live.Page.Body);
			// The second connection's kill id doesn't appear, because its password is empty.
			Assert.DoesNotContain("killid=8", live.Page.Body);

			// Sort postbacks go to the grid with a Sort$column argument. After each one, the
			// asserted order is the reverse of the first listing, first for users and then for
			// addresses.
			live.Post(null, "RadGrid$MTV", "Sort$User");
			InOrder(live.Page.Body, ">bob<", ">alice<");
			live.Post(null, "RadGrid$MTV", "Sort$IP");
			InOrder(live.Page.Body, ">10.0.0.2<", ">10.0.0.1<");

			Visit past = new Visit(_web.Host, "PastConnections.aspx");
			Assert.Contains(">carol<", past.Page.Body);
			Assert.Contains(">12:00:01<", past.Page.Body);

			// Fetching the kill link directly, with a raw "&", answers with a redirect to the
			// active list. It removes only that connection's file, so the other live file stays
			// and the killed user drops off the list.
			WebResult kill = _web.Host.Get("KillConnection.aspx?killid=7&killpass=4242");
			Assert.Equal(302, kill.Status);
			Assert.EndsWith("activeconnections.aspx", kill.Location);
			Assert.False(File.Exists(Path.Combine(_web.State, "live", "a.xml")));
			Assert.True(File.Exists(Path.Combine(_web.State, "live", "b.xml")));
			Visit after = new Visit(_web.Host, "ActiveConnections.aspx");
			Assert.DoesNotContain(">alice<", after.Page.Body);
		}

		/// <summary>
		/// Adds one quarantined executable for a user and rid, with inserted in the sortable "s"
		/// format and destruct a week ahead.
		/// </summary>
		private void Quarantined(string url, string user, int rid, DateTime inserted)
		{
			_web.Sqlite("quarantine.db", "INSERT INTO quarantine (url, filename, ip, user, rid, reason, inserted, destruct) VALUES (@p0, 'f', '10.0.0.5', @p1, @p2, 'Executable', @p3, @p4)",
				url, user, rid, inserted.ToString("s"), DateTime.Now.AddDays(7).ToString("s"));
		}

		private static string RowCheckBox(string body, string url)
		{
			// Finds the first table row that contains url. The tempered (?!</tr>). pieces keep the
			// match inside one row, and Singleline lets it cross line breaks. Inside that row it
			// takes the name ending in chkRow from a check box input, with type before or after
			// name, and returns whichever of the two groups matched.
			Match row = Regex.Match(body, "<tr[^>]*>(?:(?!</tr>).)*" + Regex.Escape(url) + "(?:(?!</tr>).)*</tr>", RegexOptions.Singleline);
			Assert.True(row.Success, "no row for " + url);
			Match box = Regex.Match(row.Value, "<input[^>]*type=\"checkbox\"[^>]*name=\"([^\"]*chkRow)\"|<input[^>]*name=\"([^\"]*chkRow)\"[^>]*type=\"checkbox\"");
			Assert.True(box.Success, "no check box in the row of " + url);
			return box.Groups[1].Success ? box.Groups[1].Value : box.Groups[2].Value;
		}

		[Fact]
		public void QuarantineTotalsApproveAndDelete()
		{
			// Deletes the option before inserting it, so the temporary whitelist period is 5 hours
			// whatever the install held, with a single item row.
			_web.Sqlite("configuration.db", "DELETE FROM [Config] WHERE [Item]='General_Temp_Whitelist_Hours'");
			_web.Sqlite("configuration.db", "INSERT INTO [Config] ([Item], [Value]) VALUES ('General_Temp_Whitelist_Hours', '5')");
			// Two items from the last two minutes count as today and one from yesterday noon as
			// yesterday, which gives totals of 2, 1 and 3.
			Quarantined("http://files-a.test/a.exe", "alice", 110, DateTime.Now.AddMinutes(-2));
			Quarantined("http://files-b.test/b.exe", "bob", 110, DateTime.Now.AddMinutes(-1));
			Quarantined("http://files-c.test/c.exe", "carol", 111, DateTime.Today.AddDays(-1).AddHours(12));

			Visit totals = new Visit(_web.Host, "Quarantine.aspx");
			Assert.Equal("2", Span(totals.Page.Body, "lblTodayCount"));
			Assert.Equal("1", Span(totals.Page.Body, "lblYesterdayCount"));
			Assert.Equal("3", Span(totals.Page.Body, "lblAllItemsCount"));
			Assert.Contains("QuarantineItems.aspx?ID=yesterday", totals.Page.Body);

			Visit items = new Visit(_web.Host, "QuarantineItems.aspx?ID=today");
			Assert.Equal("Today", Span(items.Page.Body, "lblTitle"));
			// Today's list shows the newest item first: b.exe, inserted a minute ago, comes before
			// a.exe, and yesterday's item is absent.
			InOrder(items.Page.Body, "files-b.test/b.exe", "files-a.test/a.exe");
			Assert.DoesNotContain("c.exe", items.Page.Body);

			// Approving the checked a.exe row removes it from the list. It also adds a temporary
			// whitelist item giving its user access to its host, and logs LiveRules in
			// configchanged.log.
			items.Click("btnApprove", new Dictionary<string, string> { { RowCheckBox(items.Page.Body, "a.exe"), "on" } });
			Assert.DoesNotContain("a.exe", items.Page.Body);
			Assert.Contains("b.exe", items.Page.Body);
			Assert.Equal("files-a.test", _web.Sqlite("configuration.db", "SELECT [access] FROM [tb_WhitelistTempItems] WHERE [grant_name]='alice' AND [grant_type]='user'"));
			DateTime until = DateTime.Parse((string)_web.Sqlite("configuration.db", "SELECT [ttl] FROM [tb_WhitelistTempItems] WHERE [grant_name]='alice'"));
			// The ttl must fall within the two minutes before now plus the configured 5 hours.
			Assert.InRange(until, DateTime.Now.AddHours(5).AddMinutes(-2), DateTime.Now.AddHours(5));
			Assert.Contains("LiveRules", File.ReadAllText(Path.Combine(_web.State, "configchanged.log")));

			// Deleting the b.exe row removes it without whitelisting its user, and today's count
			// drops to 0.
			items.Click("btnDelete", new Dictionary<string, string> { { RowCheckBox(items.Page.Body, "b.exe"), "on" } });
			Assert.DoesNotContain("b.exe", items.Page.Body);
			Assert.Equal(0L, _web.Sqlite("configuration.db", "SELECT COUNT(*) FROM [tb_WhitelistTempItems] WHERE [grant_name]='bob'"));
			Assert.Equal("0", Span(new Visit(_web.Host, "Quarantine.aspx").Page.Body, "lblTodayCount"));
		}
	}
}
