/*
 * Checks the settings pages backed by configuration.db: each test opens a page in a Browser, posts
 * a form and reads the stored values through the fixture's Option. Saves that should reach the
 * engine are checked by the config-changed log growing past a length taken before the post. A
 * second Browser, with no session, reopens the page to show the values came back from storage. All
 * classes in the Settings collection share one fixture and so one database, which is why the
 * refusal test compares against the value it read first.
 */
using System.Collections.Generic;
using Web.Tests;
using Xunit;

namespace Settings.Tests
{
    /// <summary>The settings pages on configuration.db: a save, the engine told, the page opened again.</summary>
    [Collection("Settings")]
    public class GeneralTests
    {
        private readonly SettingsFixture _web;

        public GeneralTests(SettingsFixture web)
        {
            _web = web;
        }

        /// <summary>
        /// Builds the General Settings save with fixed values, varying only results per page, so
        /// the accepted and refused saves differ in that one field.
        /// </summary>
        private static Dictionary<string, string> General(string resultsPerPage)
        {
            return new Dictionary<string, string>
            {
                { "txtDataRetention", "90" }, { "txtDownloadCache", "12" }, { "txtTTL", "5" }, { "txtResultsPerPage", resultsPerPage },
                { "txtProxyArray", "" }, { "cmbDownloadWindowLanguage", "German" }, { "btnSave", "Save" },
            };
        }

        [Fact]
        public void GeneralSettingsSaveAndReload()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("GeneralSettings.aspx");
            // The baseline is taken after opening the page, so the later greater-than check counts
            // only growth from this save; a missing log reads as an empty string, length 0.
            int changes = _web.ConfigChangedLog().Length;

            WebResult saved = browser.Post(General("200"));

            Assert.Contains("DisplayMB('Settings Saved')", saved.Body);
            Assert.Equal("90", _web.Option("General_Data_Retention_Days"));
            Assert.Equal("12", _web.Option("General_Download_Cache_Hours"));
            Assert.Equal("5", _web.Option("General_Temp_Whitelist_Hours"));
            Assert.Equal("German", _web.Option("Download_Status_Window_Language"));
            Assert.True(_web.ConfigChangedLog().Length > changes);
            // A new Browser carries no session, so what it shows was read back from
            // configuration.db.
            WebResult opened = new Browser(_web.Host).Open("GeneralSettings.aspx");
            Assert.Contains("value=\"90\"", opened.Body);
            Assert.Contains("<option selected=\"selected\" value=\"German\">", opened.Body);
        }

        [Fact]
        public void GeneralSettingsRefuseResultsPerPageOutOfRange()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("GeneralSettings.aspx");
            // Read before posting because the stored value is whatever the install or an earlier
            // test left, possibly null; the refused save must leave exactly that.
            string before = _web.Option("Stats_Results_Per_Page");

            // 200 is accepted in the test above and 50 is refused here; the exact range edges are
            // not pinned by these tests.
            WebResult refused = browser.Post(General("50"));

            Assert.Contains("DisplayWB('This page has illegal values!')", refused.Body);
            Assert.Equal(before, _web.Option("Stats_Results_Per_Page"));
        }

        [Fact]
        public void NotificationsSaveSenderServerAndRecipients()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("Notifications.aspx");
            // Add updates the recipient list on the page before any save; the log baseline is
            // taken only after both Add posts, so only the Save counts.
            WebResult added = browser.Post(new Dictionary<string, string> { { "cboEmail", "admin@example.com" }, { "btnAdd", "Add" } });
            Assert.Contains(">admin@example.com<", added.Body);
            WebResult invalid = browser.Post(new Dictionary<string, string> { { "cboEmail", "not-an-address" }, { "btnAdd", "Add" } });
            Assert.Contains("Invalid Email Address!", invalid.Body);
            int changes = _web.ConfigChangedLog().Length;

            WebResult saved = browser.Post(new Dictionary<string, string>
            {
                { "txtFrom", "webmonitor@example.com" }, { "txtSMTPServer", "mail.example.com" }, { "txtSMTPPort", "2525" }, { "btnSave", "Save" },
            });

            Assert.Contains("DisplayMB('Settings Saved');", saved.Body);
            Assert.Equal("webmonitor@example.com", _web.Option("Notifications_Email_Address"));
            Assert.Equal("2525", _web.Option("Notifications_Smtp_Port"));
            Assert.True(_web.ConfigChangedLog().Length > changes);
            WebResult opened = new Browser(_web.Host).Open("Notifications.aspx");
            Assert.Contains("value=\"mail.example.com\"", opened.Body);
            Assert.Contains(">admin@example.com<", opened.Body);
        }

        [Fact]
        public void NotificationsSaveAfterTheSessionExpiredKeepsTheRecipients()
        {
            Dictionary<string, string> save = new Dictionary<string, string>
            {
                { "txtFrom", "webmonitor@example.com" }, { "txtSMTPServer", "mail.example.com" }, { "txtSMTPPort", "25" }, { "btnSave", "Save" },
            };
            Browser browser = new Browser(_web.Host);
            browser.Open("Notifications.aspx");
            browser.Post(new Dictionary<string, string> { { "cboEmail", "kept@example.com" }, { "btnAdd", "Add" } });
            browser.Post(save);

            // With the cookie gone, the second save arrives without the session that held the
            // recipient list, yet the recipient stored by the first save must still be listed
            // afterwards.
            browser.Cookie = null;
            WebResult saved = browser.Post(save);

            Assert.Contains("DisplayMB('Settings Saved');", saved.Body);
            Assert.Contains(">kept@example.com<", new Browser(_web.Host).Open("Notifications.aspx").Body);
        }

        [Fact]
        public void SafeSearchSaveAndReload()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("SafeSearch.aspx");
            int changes = _web.ConfigChangedLog().Length;

            WebResult saved = browser.Post(new Dictionary<string, string> { { "safeSearchEnabled", "on" }, { "btnSave", "Save" } });

            Assert.Contains("DisplayMB('Settings Saved');", saved.Body);
            Assert.Equal("Enabled", _web.Option("Enforce_Safe_Search"));
            Assert.True(_web.ConfigChangedLog().Length > changes);
            // The pattern accepts any attributes between the id and checked inside one input tag,
            // so it holds whatever else the tag carries, as long as the id comes before checked.
            Assert.Matches("<input[^>]*id=\"safeSearchEnabled\"[^>]*checked", new Browser(_web.Host).Open("SafeSearch.aspx").Body);
        }

        [Fact]
        public void ImConfigurationIsBehindTheLicence()
        {
            WebResult page = new Browser(_web.Host).Open("imConfiguration.aspx");

            // Without a licence the page is not rendered; it answers 302 with Unlicensed.htm as
            // the target.
            Assert.Equal(302, page.Status);
            Assert.EndsWith("Unlicensed.htm", page.Location);
        }

        /// <summary>
        /// Turning anonymization on needs two passwords each matching its confirmation; turning it off needs both
        /// passwords validated first.
        /// </summary>
        [Fact]
        public void AnonymizationOnWithTwoPasswordsAndOffWithBoth()
        {
            Browser browser = new Browser(_web.Host);
            browser.Open("Anonymization.aspx");
            Dictionary<string, string> on = new Dictionary<string, string>
            {
                { "anonEnabled", "on" }, { "Password1", "first-1" }, { "Password1Confirm", "first-2" },
                { "Password2", "second-1" }, { "Password2Confirm", "second-1" }, { "btnSave", "Save" },
            };

            // Only person 1's confirmation differs, so the refusal names person 1 and the status
            // must not read enabled.
            WebResult mismatch = browser.Post(on);
            Assert.Contains("DisplayWB('Responsible Person 1 passwords do not match');", mismatch.Body);
            Assert.NotEqual("enabled", _web.Option("AnonymizationStatus"));

            on["Password1Confirm"] = "first-1";
            WebResult enabled = browser.Post(on);
            Assert.Contains("DisplayMB('Settings Saved');", enabled.Body);
            Assert.Equal("enabled", _web.Option("AnonymizationStatus"));

            // Once anonymization is on, a new session sees the locked page: the validate form,
            // without the anonEnabled checkbox.
            Browser other = new Browser(_web.Host);
            WebResult locked = other.Open("Anonymization.aspx");
            Assert.Contains("validateButton", locked.Body);
            Assert.DoesNotContain("id=\"anonEnabled\"", locked.Body);
            // The first password in both boxes is refused; the checkbox comes back only after each
            // box gets its own password.
            WebResult wrong = other.Post(new Dictionary<string, string> { { "DisablePassword1", "first-1" }, { "DisablePassword2", "first-1" }, { "validateButton", "Validate" } });
            Assert.Contains("DisplayWB('Invalid passwords');", wrong.Body);
            WebResult validated = other.Post(new Dictionary<string, string> { { "DisablePassword1", "first-1" }, { "DisablePassword2", "second-1" }, { "validateButton", "Validate" } });
            Assert.Contains("id=\"anonEnabled\"", validated.Body);

            // After validation the off-save sends dummypassword in all four boxes and no
            // anonEnabled field, so the unchecked box sets the status to disabled.
            WebResult off = other.Post(new Dictionary<string, string>
            {
                { "Password1", "dummypassword" }, { "Password1Confirm", "dummypassword" }, { "Password2", "dummypassword" }, { "Password2Confirm", "dummypassword" }, { "btnSave", "Save" },
            });

            Assert.Contains("DisplayMB('Settings Saved');", off.Body);
            Assert.Equal("disabled", _web.Option("AnonymizationStatus"));
        }
    }
}
