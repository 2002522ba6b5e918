/*
 * Drives the Search page through a Browser on the shared reports fixture's host. Each test opens
 * Search.aspx and posts the form. A match answers with a redirect whose Location() leads to the
 * user or site report, whose listed keys are then checked. A search that finds nothing stays on
 * the page and shows a warning instead.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Reports.Tests
{
	/// <summary>Search: the engine's categories offered, a found search opening its report, a search finding nothing.</summary>
	[Collection("reports")]
	public class SearchTests
	{
		private readonly ReportsFixture _fixture;

		public SearchTests(ReportsFixture fixture)
		{
			_fixture = fixture;
		}

		[Fact]
		public void UsersOfASiteOpenTheUserReport()
		{
			Browser b = new Browser(_fixture.Host);
			b.Get("Search.aspx");
			// sorted, without the engine's RTG_SHADOW
			Assert.Contains("<option selected=\"selected\" value=\"All Categories\">All Categories</option>\n\t<option value=\"Games\">Games</option>\n\t<option value=\"News\">News</option>\n\t<option value=\"Shopping\">Shopping</option>", b.Page.Body.Replace("\r\n", "\n"));
			Assert.Contains("ShowForUser()", b.Page.Body);

			b.Post(new Dictionary<string, string> { { "txtSite", "http://news" }, { "btnSearch", "Search" } });
			string link = b.Location();
			// The link only has to start with this prefix, so DateFrom's value and anything after
			// it go unchecked. The page body becomes the failure message if the assert fails.
			Assert.True(link != null && link.StartsWith("UserReport.aspx?IsSearch=true&FromPage=Sites&Site=news&DateFrom="), b.Page.Body);
			b.Get(link);
			Assert.Equal(new[] { "alice", "bob" }, b.Keys());
		}

		[Fact]
		public void SitesOfAUserOpenTheSiteReport()
		{
			Browser b = new Browser(_fixture.Host);
			b.Get("Search.aspx");
			// Switching the radio to search by user removes the site box, so the next post fills
			// txtUserIp instead of txtSite.
			b.Post(new Dictionary<string, string> { { "SearchFor", "rdbtnSearchForSite" } }, "rdbtnSearchForSite");
			Assert.DoesNotContain("id=\"txtSite\"", b.Page.Body);
			b.Post(new Dictionary<string, string> { { "txtUserIp", "Bob" }, { "btnSearch", "Search" } });
			string link = b.Location();
			Assert.True(link != null && link.StartsWith("SiteReport.aspx?IsSearch=true&FromPage=Users&User=Bob&DateFrom="), b.Page.Body);
			b.Get(link);
			Assert.Equal(new[] { "img.news.test" }, b.Keys());
		}

		[Fact]
		public void NothingFoundSaysSo()
		{
			Browser b = new Browser(_fixture.Host);
			b.Get("Search.aspx");
			b.Post(new Dictionary<string, string> { { "txtSite", "nowhere.test" }, { "ddlCategories", "News" }, { "btnSearch", "Search" } });
			// A null Location() means the page answered without redirecting to a report.
			Assert.Null(b.Location());
			Assert.Contains("DisplayWB('No results found matching the criteria specified.')", b.Page.Body);
		}
	}
}
