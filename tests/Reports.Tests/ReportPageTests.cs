using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Reports.Tests
{
	/// <summary>
	/// The report pages over the data service: today's rows, the last 7 days (ddlRange), the second page, a sort over
	/// the whole range (the CSV export lists it in the same order), the context menu's drill-down link followed.
	/// </summary>
	[Collection("reports")]
	public class ReportPageTests
	{
		private readonly ReportsFixture _fixture;

		public ReportPageTests(ReportsFixture fixture)
		{
			_fixture = fixture;
		}

		/// <summary>Opens the report (today), switches to the last 7 days and goes to the second page.</summary>
		private Browser Open(string page, string[] today, string[] weekSecondPage)
		{
			Browser b = new Browser(_fixture.Host);
			b.Get(page + ".aspx");
			Assert.Equal(today, b.Keys());
			b.Post(new Dictionary<string, string> { { "ddlRange", "1" } }, "ddlRange");
			Assert.True(int.Parse(b.Page.Hidden("hTotalPages")) >= 2);
			b.Post(null, "btnNext_DC");
			Assert.Equal(weekSecondPage, b.Keys());
			return b;
		}

		/// <summary>Sorts on the field's header (clicks times), staying on the second page; the export then lists the whole range in the new order, of which the page shows its slice.</summary>
		private void Sort(Browser b, string field, int clicks, string[] sortedAll)
		{
			for (int i = 0; i < clicks; i++)
			{
				string argument;
				string target = b.SortTarget(field, out argument);
				b.Post(null, target, argument);
			}
			Assert.Equal(sortedAll.Skip(2).Take(2).ToArray(), b.Keys());
			Assert.Equal(sortedAll, Csv(b).Skip(1).Select(line => line.Split(',')[0]).ToArray());
		}

		/// <summary>The CSV export's lines: the download holds the file alone, no page markup after it.</summary>
		private static string[] Csv(Browser b)
		{
			string body = b.Download("btnExportCSV");
			Assert.DoesNotContain("<!DOCTYPE", body);
			return body.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>Clicks the menu item on the first row of the page; returns the address it sends the browser to.</summary>
		private static string Menu(Browser b, int item)
		{
			b.Post(new Dictionary<string, string> { { "radGridClickedRowIndex", "0" } }, "RadMenu1", item.ToString());
			return b.Location();
		}

		private static Browser Follow(Browser b, string location)
		{
			b.Get(location);
			return b;
		}

		[Fact]
		public void CategoryReport()
		{
			Browser b = Open("CategoryReport", new[] { "Games", "News" }, new[] { "Shopping", "Travel" });
			Sort(b, "Hits", 1, new[] { "News", "Shopping", "Travel", "Games" });
			Assert.StartsWith("Category, Hits,", Csv(b)[0]);
			string link = Menu(b, 0);
			Assert.True(link.StartsWith("SiteReport.aspx?FromPage=Categories&Category=Travel&IsNonRef=True&DateFrom="), link);
			Assert.Equal(new[] { "trip.test" }, Follow(b, link).Keys());
		}

		/// <summary>Opens the report on a custom range (ddlRange) of the one day, applied from the two date pickers.</summary>
		private Browser OpenDay(string page, DateTime day)
		{
			Browser b = new Browser(_fixture.Host);
			b.Get(page + ".aspx");
			b.Post(new Dictionary<string, string> { { "ddlRange", "3" } }, "ddlRange");
			string date = day.ToString("yyyy-MM-dd");
			b.Post(new Dictionary<string, string> { { "dtDateFrom", date }, { "dtDateTo", date }, { "btnApplyDate", "Apply" } });
			return b;
		}

		/// <summary>A custom range between the two date pickers; a From after the To is refused.</summary>
		[Fact]
		public void CustomRange()
		{
			Browser b = OpenDay("CategoryReport", DateTime.Today.AddDays(-3));
			Assert.Equal(new[] { "Travel" }, b.Keys());
			b.Post(new Dictionary<string, string> { { "dtDateFrom", DateTime.Today.ToString("yyyy-MM-dd") }, { "btnApplyDate", "Apply" } });
			Assert.Contains("'From' date cannot be after the 'To' date.", b.Page.Body);
		}

		[Fact]
		public void DomainReport()
		{
			Browser b = Open("DomainReport", new[] { "shop.test", "news.test" }, new[] { "news.test", "games.test" });
			Sort(b, "Hits", 1, new[] { "games.test", "trip.test", "shop.test", "news.test" });
			// to the categories of the domain: the filter title names it (FromPage "Domains")
			string link = Menu(b, 2);
			Assert.True(link.StartsWith("CategoryReport.aspx?FromPage=Domains&Domain=shop.test&IsNonRef=True&DateFrom="), link);
			Follow(b, link);
			Assert.Equal(new[] { "Shopping" }, b.Keys());
			Assert.Contains("Domain: shop.test", b.Page.Body);
			// back to the page the link came from
			Assert.Equal("/DomainReport.aspx", b.Click("btnBack", 302).Location);
		}

		[Fact]
		public void SiteReport()
		{
			Browser b = Open("SiteReport", new[] { "img.news.test", "play.games.test" }, new[] { "shop.test", "trip.test" });
			Sort(b, "Hits", 1, new[] { "www.news.test", "shop.test", "img.news.test", "trip.test", "play.games.test" });
			string link = Menu(b, 0);
			Assert.True(link.StartsWith("UserReport.aspx?FromPage=Sites&Site=img.news.test&IsNonRef=True&DateFrom="), link);
			Assert.Equal(new[] { "bob" }, Follow(b, link).Keys());
		}

		[Fact]
		public void UserReport()
		{
			Browser b = Open("UserReport", new[] { "alice", "bob" }, new[] { "carol", "erin" });
			Sort(b, "Hits", 1, new[] { "alice", "bob", "erin", "carol" });
			string link = Menu(b, 0);
			Assert.True(link.StartsWith("SiteReport.aspx?FromPage=Users&User=erin&IsNonRef=True&DateFrom="), link);
			Assert.Equal(new[] { "trip.test" }, Follow(b, link).Keys());
		}

		[Fact]
		public void BlockedCategoryReport()
		{
			Browser b = Open("BlockedCategoryReport", new[] { "Software", "Malware" }, new[] { "Gambling" });
			Sort(b, "NumberOfBreaches", 2, new[] { "Gambling", "Malware", "Software" });
			string link = Menu(b, 0);
			Assert.True(link.StartsWith("BlockedUserReport.aspx?FromPage=Categories&CategoryName=Software&DateFrom="), link);
			Assert.Equal(new[] { "carol" }, Follow(b, link).Keys());
		}

		/// <summary>Ten days ago two categories of three users, and two policy types of three engines (two antivirus ones folded): one page each.</summary>
		[Fact]
		public void BlockedReportsCountThePagesOfTheirRows()
		{
			foreach (KeyValuePair<string, string[]> report in new Dictionary<string, string[]> {
				{ "BlockedCategoryReport", new[] { "Malware", "Games" } }, { "BlockedPolicyTypeReport", new[] { "AntiVirus", "WebFiltering" } } })
			{
				Browser b = OpenDay(report.Key, DateTime.Today.AddDays(-10));
				Assert.Equal(report.Value, b.Keys());
				Assert.Equal("1", b.Page.Hidden("hTotalPages"));
			}
		}

		[Fact]
		public void BlockedPolicyReport()
		{
			Browser b = Open("BlockedPolicyReport", new[] { "WebFiltering", "DownloadControl" }, new[] { "AntiVirus" });
			Sort(b, "NumberOfBreaches", 1, new[] { "WebFiltering", "AntiVirus", "DownloadControl" });
			// the policy name is the row's second cell
			string link = Menu(b, 1);
			Assert.True(link.StartsWith("BlockedCategoryReport.aspx?FromPage=Policies&PolicyName=No+programs&DateFrom="), link);
			Assert.Equal(new[] { "Software" }, Follow(b, link).Keys());
		}

		[Fact]
		public void BlockedPolicyTypeReport()
		{
			Browser b = Open("BlockedPolicyTypeReport", new[] { "AntiVirus", "DownloadControl" }, new[] { "WebFiltering" });
			Sort(b, "NumberOfBreaches", 1, new[] { "WebFiltering", "AntiVirus", "DownloadControl" });
			string link = Menu(b, 3);
			Assert.True(link.StartsWith("BlockedActivityLog.aspx?FromPage=PolicyTypes&PolicyType=DownloadControl&DateFrom="), link);
			Assert.Equal(new[] { "carol" }, Follow(b, link).Keys());
		}

		[Fact]
		public void BlockedUserReport()
		{
			Browser b = Open("BlockedUserReport", new[] { "bob", "carol" }, new[] { "dave", "erin" });
			Sort(b, "UserName", 1, new[] { "erin", "dave", "carol", "bob" });
			string link = Menu(b, 2);
			Assert.True(link.StartsWith("BlockedCategoryReport.aspx?FromPage=Users&UserName=carol&DateFrom="), link);
			Assert.Equal(new[] { "Software" }, Follow(b, link).Keys());
		}

		/// <summary>The log sorts the page's rows; its export lists the whole range, not the page shown.</summary>
		[Fact]
		public void BlockedActivityLog()
		{
			Browser b = Open("BlockedActivityLog", new[] { "bob", "bob" }, new[] { "bob", "carol" });
			string argument, target = b.SortTarget("Site", out argument);
			b.Post(null, target, argument);
			b.Post(null, b.SortTarget("Site", out argument), argument);
			Assert.Equal(new[] { "carol", "bob" }, b.Keys());
			Assert.Equal(new[] { "erin", "bob", "bob", "carol", "dave", "dave" }, Csv(b).Skip(1).Select(line => line.Split(',')[0]).ToArray());
		}
	}
}
