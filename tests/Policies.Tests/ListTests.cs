/*
 * Checks the policy list pages and the helpers behind them against the one hosted console shared
 * by the "Policies web" collection. Pages that check the licence are only checked for their
 * redirect. The operations behind those lists (deleting, disabling, reordering, list saves, engine
 * settings) are driven by calling the data-handler helpers directly, mostly on a policy first
 * created through EditorTests.SaveNewPolicy. Whitelist and access control are driven through a
 * Browser session that carries page state from post to post. Results are read back from
 * configuration.db through the fixture and from the growth of configchanged.log in its state
 * folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.GUI;
using Web.Tests;
using WBUsersPipe;
using Xunit;

namespace Policies.Tests
{
	/// <summary>
	/// Joining the collection gives this class the same PoliciesFixture instance, and so the same
	/// database, as EditorTests; xUnit runs the classes of one collection one after another, not in
	/// parallel.
	/// </summary>
	[Collection("Policies web")]
	public class ListTests
	{
		private readonly PoliciesFixture _web;

		public ListTests(PoliciesFixture web)
		{
			_web = web;
		}

		// The engine helper stand-in refuses the licence: the list and engine pages that check it send the
		// browser to Unlicensed.htm (the lists' operations are tested below through the calls they make).
		[Theory]
		[InlineData("DownloadControlRules.aspx")]
		[InlineData("ImControlRules.aspx")]
		[InlineData("imControlRules.aspx")]
		[InlineData("SiteCategoryAccessRules.aspx")]
		[InlineData("VirusScanningRules.aspx")]
		[InlineData("WebBrowsingRules.aspx")]
		[InlineData("WebBrowsingSearch.aspx")]
		[InlineData("Blacklist.aspx")]
		[InlineData("AntiVirus.aspx")]
		[InlineData("BitDefender.aspx")]
		[InlineData("Kaspersky.aspx")]
		[InlineData("Norman.aspx")]
		[InlineData("AntiPhishingRule.aspx")]
		[InlineData("WebFilteringDBs.aspx")]
		public void GatedPageSendsTheUnlicensedToUnlicensedHtm(string page)
		{
			// The raw response is asserted, so the 302 and its Location are what is checked, not
			// the page they point to.
			WebResult result = _web.Host.Get(page);

			Assert.Equal(302, result.Status);
			Assert.EndsWith("/Unlicensed.htm", result.Location);
		}

		private int Count(string table, string parent)
		{
			// The table name cannot be a parameter, so it is spliced in brackets; the parent id is
			// bound as @p0.
			return _web.Query("select * from [" + table + "] where parent_id = @p0", parent).Rows.Count;
		}

		// DownloadControlRules' Save for a removed policy
		[Fact]
		public void RemovedDownloadControlPolicyLeavesNoRows()
		{
			string id = EditorTests.SaveNewPolicy(_web, "DownloadControlRule.aspx", "2", "tb_DownloadControlPolicies", "Removed DC policy")["id"].ToString();
			// A non-zero start makes the zero counts at the end prove a deletion, not a policy
			// that never had file types.
			Assert.True(Count("tb_DownloadControlPoliciesFileTypes", id) > 0);

			// TableName is reassigned before each Delete call so that each call is aimed at its
			// own child table; the policy row itself goes first, through the table the helper was
			// built with.
			PolicyHelper helper = new PolicyHelper(_web.ConfigDB, "tb_DownloadControlPolicies");
			helper.DeletePolicy(id);
			helper.TableName = "tb_DownloadControlPoliciesUsers";
			helper.DeletePolicyUsers(id);
			helper.TableName = "tb_DownloadControlPoliciesContentTypes";
			helper.DeletePolicyContentTypes(id);
			helper.TableName = "tb_DownloadControlPoliciesFileTypes";
			helper.DeletePolicyFileTypes(id);
			helper.TableName = "tb_DownloadControlPoliciesNotifications";
			helper.DeletePolicyNotifications(id);

			Assert.Equal(0, _web.Query("select * from tb_DownloadControlPolicies where id = @p0", id).Rows.Count);
			Assert.Equal(0, Count("tb_DownloadControlPoliciesUsers", id));
			Assert.Equal(0, Count("tb_DownloadControlPoliciesFileTypes", id));
		}

		// IMControlRules' Save for a removed policy: the file types imControlRule wrote go with it
		[Fact]
		public void RemovedIMPolicyLeavesNoFileTypes()
		{
			// The IM editor stores its policy in tb_DownloadControlPolicies, so the same child
			// tables are checked; this sequence clears no content types and does not check the
			// policy row.
			string id = EditorTests.SaveNewPolicy(_web, "imControlRule.aspx", "2", "tb_DownloadControlPolicies", "Removed IM policy")["id"].ToString();
			Assert.True(Count("tb_DownloadControlPoliciesFileTypes", id) > 0);

			PolicyHelper helper = new PolicyHelper(_web.ConfigDB, "tb_DownloadControlPolicies");
			helper.DeletePolicy(id);
			helper.TableName = "tb_DownloadControlPoliciesUsers";
			helper.DeletePolicyUsers(id);
			helper.TableName = "tb_DownloadControlPoliciesFileTypes";
			helper.DeletePolicyFileTypes(id);
			helper.TableName = "tb_DownloadControlPoliciesNotifications";
			helper.DeletePolicyNotifications(id);

			Assert.Equal(0, Count("tb_DownloadControlPoliciesUsers", id));
			Assert.Equal(0, Count("tb_DownloadControlPoliciesFileTypes", id));
		}

		// the lists' Save of a disabled or moved policy
		[Fact]
		public void DisabledAndMovedPolicyIsListedSo()
		{
			string id = EditorTests.SaveNewPolicy(_web, "VirusScanningRule.aspx", "2", "tb_VirusScanningPolicies", "Moved VS policy")["id"].ToString();

			// Disables the policy and gives it order 7; the list is then read through a new
			// helper, so the check goes through the database.
			new PolicyHelper(_web.ConfigDB, "tb_VirusScanningPolicies").UpdatePolicy(id, false, 7);

			// DataTable.Select filters the returned list in memory; the id is quoted as a string
			// literal in the filter expression.
			DataRow[] listed = new PolicyHelper(_web.ConfigDB, "tb_VirusScanningPolicies").GetPolicyList().Select("id = '" + id + "'");
			Assert.Single(listed);
			Assert.False(Convert.ToBoolean(listed[0]["enabled"]));
			Assert.Equal(7, Convert.ToInt32(listed[0]["order"]));
		}

		// Blacklist's Save (the whole list is written again)
		[Fact]
		public void BlacklistSavesAddedAndRemovedItems()
		{
			// SavePermListItems takes the page grid's shape: Icon, Value, ItemType and Delete
			// columns; the stored rows come back with Value as name and ItemType as item_type.
			BlackWhitelist helper = new BlackWhitelist(_web.ConfigDB, "tb_BlacklistItems");
			DataTable list = new DataTable("table");
			list.Columns.Add("Icon");
			list.Columns.Add("Value");
			list.Columns.Add("ItemType");
			list.Columns.Add("Delete");
			list.Rows.Add("images/site16.gif", "bad.example", "site", "");
			list.Rows.Add("images/singleip16.gif", "10.0.0.9", "ip", "");
			Assert.True(helper.SavePermListItems(list));
			// The count of 2 relies on tb_BlacklistItems being empty at the start; no other test
			// in this fixture writes it.
			Assert.Equal(2, helper.GetPermList().Rows.Count);

			// After the first row is removed and the list saved again, only the IP is left, which
			// shows the save replaces the stored list instead of adding to it.
			list.Rows.RemoveAt(0);
			Assert.True(helper.SavePermListItems(list));

			DataTable saved = helper.GetPermList();
			Assert.Single(saved.Rows);
			Assert.Equal("10.0.0.9", saved.Rows[0]["name"]);
			Assert.Equal("ip", saved.Rows[0]["item_type"]);
		}

		private static string DeleteButton(WebResult page, string value)
		{
			// the row's delete image button: grdList$ctlNN$btnDelete, in the row showing the value
			Match row = Regex.Match(page.Body, Regex.Escape(value) + "</td><td>\\s*<input type=\"image\" name=\"([^\"]+)\"");
			Assert.True(row.Success, "no delete button for " + value);
			return row.Groups[1].Value;
		}

		[Fact]
		public void WhitelistAddsAndDeletesASite()
		{
			Browser browser = new Browser(_web.Host);
			browser.Open("Whitelist.aspx");
			WebResult added = browser.Post(new Dictionary<string, string> { { "txtUsersSite", "good.example" }, { "btnUsersAdd", "Add" } });
			Assert.Contains(">good.example<", added.Body);
			// Read after the Add and before Save, so the log growth checked below comes from Save
			// alone.
			int changes = _web.Log("configchanged.log").Length;
			browser.Post(new Dictionary<string, string> { { "btnSave", "Save" } });
			Assert.Equal(1, _web.Query("select * from tb_WhitelistPermItems where name = 'good.example' and item_type = 'site'").Rows.Count);
			Assert.True(_web.Log("configchanged.log").Length > changes);

			string delete = DeleteButton(browser.Page, "good.example");
			// An image button's click is posted as its name with .x and .y coordinates; sending
			// both makes the page handle it as that row's delete.
			browser.Post(new Dictionary<string, string> { { delete + ".x", "1" }, { delete + ".y", "1" } });
			// As with the add, Save is posted before the database is checked.
			browser.Post(new Dictionary<string, string> { { "btnSave", "Save" } });

			Assert.Equal(0, _web.Query("select * from tb_WhitelistPermItems where name = 'good.example'").Rows.Count);
		}

		[Fact]
		public void AccessControlSavesWhoMayOpenTheConsole()
		{
			Browser browser = new Browser(_web.Host);
			browser.Open("AccessControl.aspx");
			WebResult added = browser.Post(new Dictionary<string, string> { { "txtIP", "127.0.0.1" }, { "btnAdd", "Add" } });
			Assert.Contains(">127.0.0.1<", added.Body);
			int changes = _web.Log("configchanged.log").Length;

			browser.Post(new Dictionary<string, string> { { "btnSave", "Save" } });

			Assert.Equal(1, _web.Query("select * from tb_AdministrativeAccessControl where name = '127.0.0.1' and item_type = 'ip'").Rows.Count);
			Assert.True(_web.Log("configchanged.log").Length > changes);
			// A fresh Browser has no posted state, so the IP it sees is the one read back from the
			// database.
			Assert.Contains(">127.0.0.1<", new Browser(_web.Host).Open("AccessControl.aspx").Body);
		}

		// BitDefender's Save and Update Now: the settings through VSHelper, the engine told through the page's own calls
		[Fact]
		public void EngineSettingsAreSavedAndItsUpdateStarted()
		{
			// check_hours goes in as an int and comes back compared as the string "6";
			// check_for_updates goes in as the string "False" and is read back through
			// Convert.ToBoolean.
			Hashtable settings = new Hashtable();
			settings["check_hours"] = 6;
			settings["check_for_updates"] = "False";
			settings["notify_updates_success"] = "True";
			settings["suspicious"] = "";
			settings["corrupted"] = "";
			settings["hidden"] = "";
			Assert.True(new VSHelper(_web.ConfigDB, "tb_AntivirusEngines").UpdateAVEngine("bitdefender", settings));
			// The page's own static calls are made directly; each must return 0, and
			// StartAction(1) must leave a line reading exactly "1" in actions.log, as the last
			// assertion looks for.
			Assert.Equal(0, BitDefender.ConfigChanged(""));
			Assert.Equal(0, BitDefender.StartAction(1));

			Hashtable saved = new VSHelper(_web.ConfigDB, "tb_AntivirusEngines").GetAVEngineInfo("bitdefender");
			Assert.Equal("6", saved["check_hours"].ToString());
			Assert.False(Convert.ToBoolean(saved["check_for_updates"]));
			Assert.Contains("1", _web.Log("actions.log").Split('\n'));
		}
			// WebBrowsingSearch's Search and its row's reset, against the engine's quota pipe (its stand-in)
		[Fact]
		public void QuotaSearchFindsAndResetsAUsersCount()
		{
			string counts = Path.Combine(_web.Install, "wbusers.txt");
			// One tab-separated line for one user of one policy; the reset is checked by that
			// line's last field turning to 0.
			File.WriteAllText(counts, "Quota policy\talice\tTIME\t120\t45\n");
			WBUsersPipeServer engine = new WBUsersPipeServer(counts);
			engine.Start();
			// try/finally stops the pipe server even when an assertion fails, so it does not keep
			// serving after the test.
			try
			{
				LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch search = new LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch(_web.ConfigDB);
				search.FindUsers("Quota policy", "alice");
				Assert.Single(search.ResponseList);
				Assert.Equal("alice", search.ResponseList[0].SzUser);
				// Kept so the count found after the reset can be compared with it.
				string before = search.ResponseList[0].CurrentCount;

				// the stand-in answers one connection at a time and then opens the pipe again
				System.Threading.Thread.Sleep(500);
				new LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch().SetUserCount("Quota policy", "alice");
				// The second pause gives the server time to rewrite the file before it is read.
				System.Threading.Thread.Sleep(500);

				// Trim drops the trailing newline so that EndsWith sees the last field.
				Assert.EndsWith("\t0", File.ReadAllText(counts).Trim());
				LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch again = new LANDETRO.WebMonitor.DataHandler.WebBrowsingSearch(_web.ConfigDB);
				again.FindUsers("Quota policy", "alice");
				// A count that differs from the one found before shows the new search read the
				// reset value.
				Assert.NotEqual(before, again.ResponseList[0].CurrentCount);
			}
			finally
			{
				engine.Stop();
			}
		}
	}
}
