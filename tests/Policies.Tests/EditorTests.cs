using System.Collections.Generic;
using System.Data;
using Web.Tests;
using Xunit;

namespace Policies.Tests
{
	public class EditorTests : IClassFixture<PoliciesFixture>
	{
		private readonly PoliciesFixture _web;

		public EditorTests(PoliciesFixture web)
		{
			_web = web;
		}

		/// <summary>A new policy: name, one user, save; opened again for edit it shows what was saved.</summary>
		[Theory]
		[InlineData("DownloadControlRule.aspx", "2", "tb_DownloadControlPolicies")]
		[InlineData("VirusScanningRule.aspx", "2", "tb_VirusScanningPolicies")]
		[InlineData("imControlRule.aspx", "2", "tb_DownloadControlPolicies")]
		[InlineData("SiteCategoryAccessRule.aspx", "3", "tb_WebFilteringPolicies")]
		[InlineData("WebBrowsingRule.aspx", "3", "tb_BrowsingPolicies")]
		public void EditorSavesANewPolicyAndOpensItAgain(string page, string usersTab, string table)
		{
			string name = "Policy of " + page;
			Browser browser = new Browser(_web.Host);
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
			int changes = _web.Log("configchanged.log").Length;

			WebResult saved = browser.Post(new Dictionary<string, string> { { "btnSave", "Save" } });

			DataTable rows = _web.Query("select id, description from [" + table + "] where name = @p0", name);
			Assert.Equal(1, rows.Rows.Count);
			Assert.Equal("from the test", rows.Rows[0]["description"]);
			Assert.True(_web.Log("configchanged.log").Length > changes);

			string id = rows.Rows[0]["id"].ToString();
			WebResult opened = new Browser(_web.Host).Open(page + "?ID=" + id + "&Edit=true");
			Assert.Contains("value=\"" + name + "\"", opened.Body);
		}
	}
}
