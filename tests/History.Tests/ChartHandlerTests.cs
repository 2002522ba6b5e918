/*
 * Fetches the history site's .ashx chart handlers from the shared HistoryFixture host and decodes
 * each answer as a PNG. Most tests first open a page with HistoryPageTests.Visit, so the chart
 * request carries the session that page set, then compare two charts or count painted pixels in
 * one column to show the image follows the data. Png checks status and signature before decoding,
 * and Drawn does the pixel count.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using Web.Tests;
using Xunit;

namespace History.Tests
{
	/// <summary>The .ashx chart handlers: each answers a PNG drawn from the day's data.</summary>
	[Collection("history")]
	public class ChartHandlerTests
	{
		private readonly HistoryFixture _web;

		public ChartHandlerTests(HistoryFixture web)
		{
			_web = web;
		}

		private static Bitmap Png(WebResult result)
		{
			Assert.Equal(200, result.Status);
			// The first two signature bytes, 0x89 and 'P', are enough to tell a PNG from an HTML
			// error page sent with status 200.
			Assert.True(result.Bytes.Length > 8 && result.Bytes[0] == 0x89 && result.Bytes[1] == (byte)'P', "not a PNG");
			return new Bitmap(new MemoryStream(result.Bytes));
		}

		/// <summary>How many pixels of column x are not the background.</summary>
		private static int Drawn(Bitmap image, int x, Color background)
		{
			int count = 0;
			for (int y = 0; y < image.Height; y++)
			{
				// ARGB values are compared because a Color read from a bitmap is not equal to a
				// named Color such as WhiteSmoke even when the values match.
				if (image.GetPixel(x, y).ToArgb() != background.ToArgb())
					count++;
			}
			return count;
		}

		[Fact]
		public void InlineChartDrawsEachSitesDayInItsRow()
		{
			HistoryPageTests.Visit sites = new HistoryPageTests.Visit(_web.Host, "URLHistory.aspx?ID=1");
			// The inline chart column appears only once the checkbox is posted on.
			sites.Post(new Dictionary<string, string> { { "chkShowCharts", "on" } }, "chkShowCharts");
			// rowid 1 is www.example.com (busy at slot 100), rowid 2 img.example.com (slot 101)
			Assert.Contains("InlineChart.ashx?ID=1", sites.Page.Body);
			// the chart column's header holds the legend of its header template
			Assert.Matches("<th[^>]*><img src=\"SmallChartLegend.ashx\"", sites.Page.Body);

			using (Bitmap www = Png(sites.Fetch("InlineChart.ashx?ID=1")))
			using (Bitmap img = Png(sites.Fetch("InlineChart.ashx?ID=2")))
			{
				// 288 pixels wide, one per five-minute slot of the fixture's day, and 15 high.
				Assert.Equal(new Size(288, 15), www.Size);
				Assert.Equal(15, Drawn(www, 100, Color.WhiteSmoke));
				Assert.Equal(0, Drawn(www, 101, Color.WhiteSmoke));
				Assert.Equal(0, Drawn(img, 100, Color.WhiteSmoke));
				Assert.InRange(Drawn(img, 101, Color.WhiteSmoke), 1, 14);
			}
		}

		[Theory]
		[InlineData("WebUsageChart.ashx")]
		[InlineData("UserDownloadsChart.ashx")]
		public void UsersDayChartsFollowTheUserShown(string chart)
		{
			HistoryPageTests.Visit visit = new HistoryPageTests.Visit(_web.Host, "UsersHistory.aspx?ID=1");
			visit.Get("UserDetails.aspx?user=alice");
			// The chart URL names no user, so the handler has to take the user from the session
			// the UserDetails page set; different bytes for alice and bob show that it does.
			WebResult alice = visit.Fetch(chart);
			visit.Get("UserDetails.aspx?user=bob");
			WebResult bob = visit.Fetch(chart);

			Png(alice).Dispose();
			Png(bob).Dispose();
			Assert.NotEqual(alice.Bytes, bob.Bytes);
		}

		[Fact]
		public void IMChartDrawsTheUsersMessages()
		{
			Dictionary<string, string> im = new Dictionary<string, string> { { "chkIMhitsOverTimeChart", "on" } };
			HistoryPageTests.Visit visit = new HistoryPageTests.Visit(_web.Host, "UsersHistory.aspx?ID=1");
			visit.Get("UserDetails.aspx?user=alice");
			visit.Post(im, "chkIMhitsOverTimeChart");
			Assert.Contains("src=\"UserIMHitsChart.ashx\"", visit.Page.Body);
			// alice has no IM messages in the fixture, so her chart is the empty one compared
			// against bob's.
			WebResult none = visit.Fetch("UserIMHitsChart.ashx");
			visit.Get("UserDetails.aspx?user=bob");
			visit.Post(im, "chkIMhitsOverTimeChart");
			WebResult bob = visit.Fetch("UserIMHitsChart.ashx");

			Png(none).Dispose();
			Png(bob).Dispose();
			Assert.NotEqual(none.Bytes, bob.Bytes);
		}

		/// <summary>The floating charts behind the hits, bandwidth and file-type links of the detail grids.</summary>
		[Theory]
		[InlineData("UsersHistory.aspx?ID=1", "UserDetails.aspx?user=alice", "SiteHitsFloatingChart.ashx", "user=alice", "user=bob")]
		[InlineData("UsersHistory.aspx?ID=1", "UserDetails.aspx?user=alice", "SiteUsageFloatingChart.ashx", "user=alice", "user=bob")]
		[InlineData("UsersHistory.aspx?ID=1", "UserDetails.aspx?user=alice", "SiteFTypeFloatingChart.ashx", "user=alice", "user=bob")]
		[InlineData("URLHistory.aspx?ID=1", "URLDetails.aspx?Site=www.example.com", "UserHitsFloatingChart.ashx", "site=www.example.com", "site=shop.test.org")]
		[InlineData("URLHistory.aspx?ID=1", "URLDetails.aspx?Site=www.example.com", "UserUsageFloatingChart.ashx", "site=www.example.com", "site=shop.test.org")]
		[InlineData("URLHistory.aspx?ID=1", "URLDetails.aspx?Site=www.example.com", "UserFTypeFloatingChart.ashx", "site=www.example.com", "site=shop.test.org")]
		public void FloatingChartsDrawTheLinkedRow(string start, string page, string chart, string shown, string other)
		{
			HistoryPageTests.Visit visit = new HistoryPageTests.Visit(_web.Host, start);
			visit.Get(page);
			// The link is read from the detail grid rather than built, so its query is the one the
			// page writes.
			string link = HistoryPageTests.Link(visit.Page.Body, Regex.Escape(chart));
			Assert.Contains(shown, link);

			WebResult drawn = visit.Fetch(link);
			// Swapping in another user or site must give a different image, showing the handler
			// draws the row named in its query.
			WebResult empty = visit.Fetch(link.Replace(shown, other));

			Png(drawn).Dispose();
			Png(empty).Dispose();
			Assert.NotEqual(drawn.Bytes, empty.Bytes);
		}

		[Theory]
		[InlineData("SmallChartLegend.ashx")]
		[InlineData("WebUsageChartLegend.ashx")]
		public void LegendsArePngBars(string legend)
		{
			// Legends are fetched straight from the host with no session and must come back at a
			// fixed 290 by 25.
			using (Bitmap image = Png(_web.Host.Get(legend)))
			{
				Assert.Equal(new Size(290, 25), image.Size);
			}
		}
	}
}
