using System.Collections.Generic;
using System.Data;
using Web.Tests;
using Xunit;

namespace Policies.Tests
{
	[CollectionDefinition("Policies web")]
	public class PoliciesCollection : ICollectionFixture<PoliciesFixture>
	{
	}

	[Collection("Policies web")]
	public class EditorTests
	{
		private readonly PoliciesFixture _web;

		public EditorTests(PoliciesFixture web)
		{
			_web = web;
		}

		/// <summary>
		/// Creates a policy through its editor as a user would: name and description, one user on the Users
		/// tab, Save. Returns the saved policy's row (id, description) in its table.
		/// </summary>
		internal static DataRow SaveNewPolicy(PoliciesFixture web, string page, string usersTab, string table, string name)
		{
			Browser browser = new Browser(web.Host);
			Assert.Equal(200, browser.Open(page).Status);
			Dictionary<string, string> general = new Dictionary<string, string> { { "txtName", name }, { "txtDescription", "from the test" } };
			if (page == "WebBrowsingRule.aspx")
			{
				// a quota policy also needs its threshold and a site it counts
				browser.Post(general, "tabMain", "1");
				general = new Dictionary<string, string> { { "Quota", "rdbtnByTime" }, { "txtHours", "2" } };
				WebResult site = browser.Post(new Dictionary<string, string>(general) { { "txtSite", "www.example.com" }, { "btnBrowsingAdd", "Add" } });
				Assert.Contains(">www.example.com<", site.Body);
			}
			browser.Post(general, "tabMain", usersTab);
			WebResult added = browser.Post(new Dictionary<string, string> { { "cboUsersUser", "alice" }, { "btnUsersAdd", "Add" } });
			Assert.Contains(">alice<", added.Body);

			browser.Post(new Dictionary<string, string> { { "btnSave", "Save" } });

			DataTable rows = web.Query("select id, description from [" + table + "] where name = @p0", name);
			Assert.Equal(1, rows.Rows.Count);
			return rows.Rows[0];
		}

		[Theory]
		[InlineData("DownloadControlRule.aspx", "2", "tb_DownloadControlPolicies")]
		[InlineData("VirusScanningRule.aspx", "2", "tb_VirusScanningPolicies")]
		[InlineData("IMControlRule.aspx", "2", "tb_DownloadControlPolicies")] // as the IM list links it
		[InlineData("SiteCategoryAccessRule.aspx", "3", "tb_WebFilteringPolicies")]
		[InlineData("WebBrowsingRule.aspx", "3", "tb_BrowsingPolicies")]
		public void EditorSavesANewPolicyAndOpensItAgain(string page, string usersTab, string table)
		{
			string name = "Policy of " + page;
			int changes = _web.Log("configchanged.log").Length;

			DataRow saved = SaveNewPolicy(_web, page, usersTab, table, name);

			Assert.Equal("from the test", saved["description"]);
			Assert.True(_web.Log("configchanged.log").Length > changes);
			WebResult opened = new Browser(_web.Host).Open(page + "?ID=" + saved["id"] + "&Edit=true");
			Assert.Contains("value=\"" + name + "\"", opened.Body);
		}

		// The default download control policy has no rows for the file types that only the IM policy holds:
		// saving it keeps its stored file types.
		[Fact]
		public void PolicyWithoutRowsForSomeFileTypesIsSavedWithItsFileTypes()
		{
			const string id = "0235DA35-DA17-4c48-A441-680FF7DFE5F6";
			string count = "select count(*) from tb_DownloadControlPoliciesFileTypes where parent_id = @p0";
			Browser browser = new Browser(_web.Host);
			Assert.Equal(200, browser.Open("DownloadControlRule.aspx?ID=" + id + "&Edit=true").Status);

			WebResult saved = browser.Post(new Dictionary<string, string> { { "btnSave", "Save" } });

			Assert.DoesNotContain("Error updating configuration", saved.Body);
			Assert.True(System.Convert.ToInt32(_web.Query(count, id).Rows[0][0]) > 0);
		}
	}
}
