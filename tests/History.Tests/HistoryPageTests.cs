/*
 * Drives the history pages of the shared HistoryFixture host as a browser would and checks them
 * against the fixture's known day files. Visit holds one session: it keeps the last page and URL
 * so Post, Click and Sort can post that page back, and it carries the ASP.NET session cookie
 * forward so later pages see state set by earlier ones. InOrder, Link and Csv are assertion
 * helpers, and the chart tests reuse Visit and Link. Most tests read today's rows, re-sort or
 * follow links, then press btnPrevious and expect yesterday's rows alone.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Web;
using Web.Tests;
using Xunit;

namespace History.Tests
{
	/// <summary>The day-history, action-log and hidden-downloads pages on the fixture's day files.</summary>
	[Collection("history")]
	public class HistoryPageTests
	{
		private readonly HistoryFixture _web;

		public HistoryPageTests(HistoryFixture web)
		{
			_web = web;
		}

		/// <summary>A page visit keeping its session, as a browser does.</summary>
		internal class Visit
		{
			private readonly WebHost _host;
			private string _cookie;
			public string Url;
			public WebResult Page;

			/// <summary>
			/// The constructor already loads the start page, so Post has a page to post back right
			/// away.
			/// </summary>
			public Visit(WebHost host, string url)
			{
				_host = host;
				Get(url);
			}

			public WebResult Get(string url)
			{
				Url = url;
				// Replaces Url and Page, so the next Post goes back to this page and not the one
				// before.
				Page = Keep(_host.Get(url, _cookie));
				Assert.Equal(200, Page.Status);
				return Page;
			}

			public WebResult Fetch(string url)
			{
				// Leaves Url and Page alone, so charts can be loaded between postbacks without
				// losing the form.
				return Keep(_host.Get(url, _cookie));
			}

			public WebResult Post(IDictionary<string, string> fields, string target = null, string argument = null)
			{
				// The last page is handed back along with the fields; a null field map is sent as
				// empty.
				Page = Keep(_host.PostBack(Url, Page, fields ?? new Dictionary<string, string>(), target, argument, _cookie));
				Assert.Equal(200, Page.Status);
				return Page;
			}

			public WebResult Click(string button, IDictionary<string, string> fields = null)
			{
				Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
				// A submit button posts its own name as a field, so a value equal to its name
				// stands for a press.
				all[button] = button;
				return Post(all);
			}

			public WebResult Sort(string grid, string expression, IDictionary<string, string> fields = null)
			{
				// A grid sort is a postback to the grid's "$MTV" target with "Sort$" plus the
				// column as argument; sorting the same column twice flips the order, as the tests
				// show.
				return Post(fields, grid + "$MTV", "Sort$" + expression);
			}

			private WebResult Keep(WebResult result)
			{
				string id;
				// Any response that sets a session id replaces the stored cookie; one that sets
				// none leaves the old cookie in use.
				if (result.Cookies.TryGetValue("ASP.NET_SessionId", out id))
					_cookie = "ASP.NET_SessionId=" + id;
				return result;
			}
		}

		internal static void InOrder(string body, params string[] texts)
		{
			// Starting at -1 makes a missing text fail too, since IndexOf then returns -1, which
			// is not greater than -1; a text repeated in the list also fails, as the search finds
			// its first place again.
			int last = -1;
			foreach (string text in texts)
			{
				int at = body.IndexOf(text, StringComparison.Ordinal);
				Assert.True(at > last, text + " is not after the text before it");
				last = at;
			}
		}

		internal static string Link(string body, string pattern)
		{
			// The pattern is a regex, so callers escape '?' or use Regex.Escape; the captured href
			// is HTML-decoded so "&amp;" in a query turns back into "&".
			Match m = Regex.Match(body, "href=[\"'](" + pattern + "[^\"']*)[\"']");
			Assert.True(m.Success, "no link " + pattern);
			return HttpUtility.HtmlDecode(m.Groups[1].Value);
		}

		/// <summary>
		/// The exported file: the response holds it alone (the export suppresses what the page writes after it).
		/// </summary>
		internal static string Csv(WebResult result)
		{
			// Any '<' would mean page markup was written along with the exported data.
			Assert.DoesNotContain("<", result.Body);
			return result.Body;
		}

		[Fact]
		public void SitesRankTodayResortAndStepBackADay()
		{
			Visit sites = new Visit(_web.Host, "URLHistory.aspx?ID=3");
			Assert.Contains("Top Hits Count", sites.Page.Body);
			Assert.DoesNotContain("Surf Time", sites.Page.Body);

			// the top sites come first
			InOrder(sites.Page.Body, ">www.example.com<", ">shop.test.org<", ">img.example.com<");
			// Today's sites start in hit order, 300, 120, 50 for www, shop, img; the hits sort
			// lists them ascending, and the name sort happens to give the same order
			// alphabetically.
			sites.Sort("RadGrid", "hits");
			InOrder(sites.Page.Body, ">img.example.com<", ">shop.test.org<", ">www.example.com<");
			sites.Sort("RadGrid", "name");
			InOrder(sites.Page.Body, ">img.example.com<", ">shop.test.org<", ">www.example.com<");

			sites.Click("btnPrevious");
			Assert.Contains(">old.yesterday.net<", sites.Page.Body);
			Assert.DoesNotContain("www.example.com", sites.Page.Body);
			// The date box must now hold yesterday in yyyy-MM-dd form.
			Assert.Contains("value=\"" + HistoryFixture.Yesterday.ToString("yyyy-MM-dd") + "\"", sites.Page.Body);
		}

		[Fact]
		public void TopSitesGroupDomainsHideReferralsAndSortBothWays()
		{
			Visit top = new Visit(_web.Host, "TopBWConsumptionSite.aspx?ID=1");
			// grouped by domain, referrals hidden: img.example.com (a referral) is not counted
			Assert.Contains(">*.example.com<", top.Page.Body);
			// 87.89 KB is img.example.com's 90000 bytes in (90000 / 1024 = 87.89), so its absence
			// shows the referral was left out.
			Assert.DoesNotContain("87.89 KB", top.Page.Body);
			// the domain's row (the second: bandwidth ranks first) opens on its sites
			string expand = Regex.Match(top.Page.Body, "__doPostBack\\(&#39;(RadGrid2\\$MTV\\$R1\\$[^&]*)&#39;").Groups[1].Value;
			// With img hidden, *.example.com has 5000 bytes in against shop.test.org's 20000, so
			// the domain is row R1, the second; the checkbox states go with the expand so the grid
			// keeps grouping and hiding referrals.
			top.Post(new Dictionary<string, string> { { "chkbxNonRef", "on" }, { "chkGroupDomains", "on" } }, expand);
			Assert.Contains("href=\"URLDetails.aspx?Site=www.example.com\">www.example.com</a>", top.Page.Body);

			Dictionary<string, string> ungrouped = new Dictionary<string, string> { { "chkbxNonRef", "on" } };
			top.Post(ungrouped, "chkGroupDomains");
			Assert.Contains(">www.example.com<", top.Page.Body);
			Assert.DoesNotContain(">img.example.com<", top.Page.Body);

			top.Sort("RadGrid", "sitebytesin", ungrouped);
			InOrder(top.Page.Body, ">www.example.com<", ">shop.test.org<");
			top.Sort("RadGrid", "sitebytesin", ungrouped);
			InOrder(top.Page.Body, ">shop.test.org<", ">www.example.com<");
			top.Sort("RadGrid", "hits", ungrouped);
			InOrder(top.Page.Body, ">shop.test.org<", ">www.example.com<");

			string csv = Csv(top.Click("btnExportCSV", ungrouped));
			Assert.Contains("www.example.com", csv);
			Assert.Contains("shop.test.org", csv);
		}

		[Fact]
		public void UsersRankByBandwidthAndOpenTheirSites()
		{
			Visit users = new Visit(_web.Host, "UsersHistory.aspx?ID=2");
			// alice's 95000 bytes in rank her above bob's 20000.
			InOrder(users.Page.Body, ">alice<", ">bob<");

			users.Sort("RadGrid", "userbytesin");
			InOrder(users.Page.Body, ">bob<", ">alice<");
			users.Sort("RadGrid", "userbytesin");
			InOrder(users.Page.Body, ">alice<", ">bob<");

			users.Get(Link(users.Page.Body, "UserDetails.aspx\\?user=alice"));
			Assert.Contains("User History Details - alice", users.Page.Body);
			// alice's access rows name sites 1 and 2 only, so shop.test.org must not appear.
			Assert.Contains(">www.example.com</a>", users.Page.Body);
			Assert.Contains(">img.example.com</a>", users.Page.Body);
			Assert.DoesNotContain("shop.test.org", users.Page.Body);

			users.Click("btnPrevious");
			// Yesterday's file holds only carol.
			Assert.Contains("User alice is not found on " + HistoryFixture.Yesterday.ToShortDateString(), users.Page.Body);
		}

		[Fact]
		public void UserSitesLeadToTheSiteAndItsUsers()
		{
			Visit visit = new Visit(_web.Host, "UsersHistory.aspx?ID=1");
			visit.Get("UserDetails.aspx?user=bob");
			Assert.Contains("src=\"WebUsageChart.ashx\"", visit.Page.Body);
			Assert.Contains("src=\"UserDownloadsChart.ashx\"", visit.Page.Body);

			// the data handler's site link (lower case, as it writes it) opens the site's details
			visit.Get(Link(visit.Page.Body, "urldetails.aspx\\?site=shop"));
			// shop.test.org has only bob's access rows, so alice is not listed.
			Assert.Contains("Site Access History for: shop.test.org", visit.Page.Body);
			Assert.Contains(">bob</a>", visit.Page.Body);
			Assert.DoesNotContain(">alice</a>", visit.Page.Body);

			visit.Get(Link(visit.Page.Body, "userdetails.aspx\\?user=bob"));
			Assert.Contains("User History Details - bob", visit.Page.Body);
		}

		[Fact]
		public void SiteDetailsOpenOnTheSitesDayAndGroupADomain()
		{
			Visit visit = new Visit(_web.Host, "URLHistory.aspx?ID=1");
			visit.Get("URLDetails.aspx?Site=www.example.com");
			Assert.Contains("Site Access History for: www.example.com", visit.Page.Body);
			Assert.Contains(">alice</a>", visit.Page.Body);

			// Several sites joined by '|' make one grouped detail page, titled with the Name
			// value.
			visit.Get("URLDetails.aspx?Site=" + HttpUtility.UrlEncode("www.example.com|img.example.com") + "&Name=" + HttpUtility.UrlEncode("*.example.com"));
			Assert.Contains("Site Access History for: *.example.com", visit.Page.Body);
			Assert.Contains(">img.example.com<", visit.Page.Body);
			Assert.Contains(">www.example.com<", visit.Page.Body);

			visit.Click("btnPrevious");
			// Neither site exists in yesterday's file.
			Assert.Contains("is not found on " + HistoryFixture.Yesterday.ToShortDateString(), visit.Page.Body);
		}

		[Fact]
		public void CategoriesOpenTheirSitesAndUsers()
		{
			Visit visit = new Visit(_web.Host, "categoryHistory.aspx?ID=1");
			Assert.Contains(">News</a>", visit.Page.Body);
			Assert.Contains(">Shopping</a>", visit.Page.Body);

			visit.Get(Link(visit.Page.Body, "categoryDetails.aspx\\?Category=News"));
			Assert.Contains(">www.example.com</a>", visit.Page.Body);
			Assert.Contains(">img.example.com</a>", visit.Page.Body);
			Assert.DoesNotContain("shop.test.org", visit.Page.Body);

			// the user of a category opens on the sites of that category only
			visit.Get(Link(visit.Page.Body, "UserDetails.aspx\\?user=alice"));
			Assert.Contains(">www.example.com</a>", visit.Page.Body);

			visit.Get("categoryHistory.aspx?ID=1");
			visit.Click("btnPrevious");
			// Yesterday's only site is in Travel.
			Assert.Contains(">Travel</a>", visit.Page.Body);
			Assert.DoesNotContain(">News</a>", visit.Page.Body);
		}

		[Fact]
		public void PolicyBreakersListTheirActionsAndExport()
		{
			Visit visit = new Visit(_web.Host, "UsersActionHistory.aspx");
			// bob has two events today and alice one.
			InOrder(visit.Page.Body, ">bob<", ">alice<");
			Assert.Contains("Gambling", visit.Page.Body);

			string csv = Csv(visit.Click("btnExportCSV"));
			Assert.Contains("bob", csv);
			Assert.Contains("alice", csv);

			visit.Get("UsersActionHistory.aspx");
			visit.Get(Link(visit.Page.Body, "userActionDetails.aspx\\?user=bob"));
			// bob's actions run newest first, 110000 as 11:00:00 above 93005 as 09:30:05, and
			// alice's virus event stays off his page.
			InOrder(visit.Page.Body, "11:00:00", "09:30:05");
			Assert.Contains("Blocked by web filtering - Gambling", visit.Page.Body);
			Assert.DoesNotContain("virus.test", visit.Page.Body);

			visit.Get("UsersActionHistory.aspx");
			visit.Click("btnPrevious");
			Assert.Contains(">dave<", visit.Page.Body);
			Assert.DoesNotContain(">bob<", visit.Page.Body);
		}

		[Fact]
		public void ActivityLogShowsTheDayNewestFirst()
		{
			Visit visit = new Visit(_web.Host, "WebMonitorActivity.aspx");
			// All of today's events, newest first, including alice's 101500 as 10:15:00.
			InOrder(visit.Page.Body, "11:00:00", "10:15:00", "09:30:05");

			visit.Click("btnPrevious");
			// Yesterday's only event, dave's 80000.
			Assert.Contains("08:00:00", visit.Page.Body);
			Assert.DoesNotContain("casino.test", visit.Page.Body);
		}

		[Fact]
		public void HiddenDownloadsStayBehindTheLicence()
		{
			WebResult page = _web.Host.Get("hiddenDownloads.aspx");

			// Without a licence the page redirects instead of rendering.
			Assert.Equal(302, page.Status);
			Assert.Contains("hiddenUnlicensed.htm", page.Location);
		}

		[Fact]
		public void HiddenDownloadsGroupFilterAndDetail()
		{
			// what the page asks of the data layer behind the licence gate
			LANDETRO.WebMonitor.DataHandler.HiddenDownloads downloads = new LANDETRO.WebMonitor.DataHandler.HiddenDownloads(System.IO.Path.Combine(_web.Install, "Proc", "Proc.db"));
			downloads.PopulateHiddenDownloads("url", "Packages", HiddenDownloadSort.SortOn.Hits_DESC, "", "");
			System.Data.DataTable rows = downloads.HiddenDownloadDataSet.Tables[0];
			// Only the two .msi rows are packages; a.msi comes first with 3 hits to b.msi's 1.
			Assert.Equal(2, rows.Rows.Count);
			Assert.Equal("http://updates.test/pkg/a.msi", rows.Rows[0]["URL"]);

			downloads.PopulateHiddenDownloads("useragent", "All", HiddenDownloadSort.SortOn.Hits_DESC, "", "");
			rows = downloads.HiddenDownloadDataSet.Tables[0];
			// Grouped by user agent, Player/2.0 leads with 9 and Updater/1.0 follows with 3 + 1 =
			// 4; the grouped value comes back in the URL column.
			Assert.Equal("Player/2.0", rows.Rows[0]["URL"]);
			Assert.Equal(4L, Convert.ToInt64(rows.Rows[1]["Count"]));

			// One agent's details narrowed to bob leave his single b.msi row.
			downloads.PopulateURLDetails("Updater/1.0", "useragent", "", "bob");
			rows = downloads.HiddenDownloadDataSet.Tables[0];
			Assert.Equal(1, rows.Rows.Count);
			Assert.Equal("http://updates.test/pkg/b.msi", rows.Rows[0]["URL"]);
		}
	}
}
