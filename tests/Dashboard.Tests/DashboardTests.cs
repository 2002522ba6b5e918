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
		private readonly DashboardFixture _web;

		public DashboardTests(DashboardFixture web)
		{
			_web = web;
		}

		/// <summary>A page visit keeping its session, as a browser does.</summary>
		private class Visit
		{
			private readonly WebHost _host;
			private string _cookie;
			public string Url;
			public WebResult Page;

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
				Page = Keep(_host.PostBack(Url, Page, fields ?? new Dictionary<string, string>(), target, argument, _cookie));
				Assert.Equal(200, Page.Status);
				return Page;
			}

			public WebResult Click(string button, IDictionary<string, string> fields = null)
			{
				Dictionary<string, string> all = new Dictionary<string, string>(fields ?? new Dictionary<string, string>());
				all[button] = button;
				return Post(all);
			}

			private WebResult Keep(WebResult result)
			{
				string id;
				if (result.Cookies.TryGetValue("ASP.NET_SessionId", out id))
					_cookie = (_cookie == null ? "" : _cookie + "; ") + "ASP.NET_SessionId=" + id;
				return result;
			}
		}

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

		private static string Span(string body, string id)
		{
			Match m = Regex.Match(body, "id=\"" + id + "\"[^>]*>([^<]*)<");
			Assert.True(m.Success, "no element " + id);
			return HttpUtility.HtmlDecode(m.Groups[1].Value);
		}

		private static string Dock(string title, string tag, int index)
		{
			return "{\"UniqueName\":\"" + title + "\",\"DockZoneID\":\"RadDockZone1\",\"Width\":\"450px\",\"Height\":\"250px\",\"Closed\":\"False\",\"Collapsed\":\"False\",\"Pinned\":\"False\",\"Title\":\"" + title + "\",\"Text\":\"\",\"Tag\":\"" + tag + "\",\"Index\":\"" + index + "\"}";
		}

		[Fact]
		public void IDashboardShowsTheChosenWidgetsFromTheDataServiceAndKeepsTheLayout()
		{
			string layout = Dock("Last Blocked Requests", "LastestBlocked", 0) + "|" + Dock("Today\\u0027s Statistics", "TodaysStats", 1);
			Visit dashboard = new Visit(_web.Host, "iDashboard.aspx", "DynamicDBDockStates=" + layout);
			string body = dashboard.Page.Body;
			Assert.DoesNotContain("Attendant Service is running", body);
			Assert.Contains(">mallory<", body);
			Assert.Contains("WebFiltering: (No news at work)", body);
			Assert.Equal("1,234", Span(body, "[^\"]*lblProcessedRequests"));
			Assert.Contains("checked=\"checked\"", Regex.Match(body, "<input[^>]*chkBtnLatestBlockedUsers[^>]*>").Value);
			Assert.DoesNotContain("checked", Regex.Match(body, "<input[^>]*chkBtnHitsOverTime[^>]*>").Value);
			string saved = HttpUtility.UrlDecode(dashboard.Page.Cookies["DynamicDBDockStates"]);
			InOrder(saved, "Last Blocked Requests", "Today", "Statistics");
		}
	}
}
