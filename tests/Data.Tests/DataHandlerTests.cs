/*
 * Runs the SQLite-backed DataHandler classes on files private to each test. The constructor copies
 * the install's configuration and quarantine databases into a new temporary folder, and names
 * today's history and action day files and a Proc.db there. Tests that need those files build them
 * from the shipped schema scripts and fill them through the small insert helpers. xUnit creates a
 * new instance per test, so each test starts from unmodified copies, and Dispose removes the
 * folder. Two tests run the engine query over a pipe, one with a server answering from a counts
 * file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using LANDETRO.WebMonitor.DataHandler;
using WBUsersPipe;
using Xunit;

namespace Data.Tests
{
    /// <summary>
    /// The DataHandler jobs the pages use: day files made from 013's shipped schema
    /// (LANDETRO.WebMonitor.DataHandler/schema) with rows written here, and copies of the configuration.db and
    /// quarantine.db the tool created for the install.
    /// </summary>
    [Collection("Install")]
    public class DataHandlerTests : IDisposable
    {
        private readonly InstallFixture install;
        /// <summary>
        /// A folder unique to this instance, so no test sees another's files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dh-" + Guid.NewGuid().ToString("N"));
        private readonly string config, quarantine, history, action, proc;

        public DataHandlerTests(InstallFixture install)
        {
            this.install = install;
            Directory.CreateDirectory(dir);
            config = Path.Combine(dir, "configuration.db");
            quarantine = Path.Combine(dir, "quarantine.db");
            File.Copy(install.AppData("configuration.db"), config);
            File.Copy(install.AppData("quarantine.db"), quarantine);
            // The day files are named for today, and DashboardHelper finds them in dir from the
            // date it is given, so the yyyyMMdd pattern must match.
            history = Path.Combine(dir, "WMHistory" + DateTime.Today.ToString("yyyyMMdd") + ".db");
            action = Path.Combine(dir, "WMAction" + DateTime.Today.ToString("yyyyMMdd") + ".db");
            proc = Path.Combine(dir, "Proc.db");
        }

        public void Dispose()
        {
            // Pooled connections can keep the database files open, which would make deleting the
            // folder fail.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        static void Exec(string db, string sql, params object[] values)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                {
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@P" + i, values[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Returns the first column of the first row as SQLite hands it back, so COUNT(*) arrives
        /// as a long, compared against 1L.
        /// </summary>
        static object Scalar(string db, string sql)
        {
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Reads a schema script from the source tree beneath InstallFixture.Root.
        /// </summary>
        static string Schema(string name)
        {
            return File.ReadAllText(Path.Combine(InstallFixture.Root, "LANDETRO.WebMonitor.DataHandler", "schema", name));
        }

        /// <summary>
        /// Packs count copies of value as 4-byte integers in the machine's byte order, so
        /// Slots(288, 2) is 1152 bytes. URLHistory hands this blob back as a uint array, whose last
        /// element, 287, is 2.
        /// </summary>
        static byte[] Slots(int count, uint value)
        {
            byte[] b = new byte[count * 4];
            for (int i = 0; i < count; i++)
                BitConverter.GetBytes(value).CopyTo(b, i * 4);
            return b;
        }

        /// <summary>
        /// The user and site totals equal the sums of the access rows. Hits are 25, 3 and 1 per
        /// user and 8, 20 and 1 per site. Bytes in are 1500, 2000 and 9000 per user and 3000, 500
        /// and 9000 per site. Access refers to users and sites by row id, 1 for the first inserted.
        /// </summary>
        void MakeHistory()
        {
            Exec(history, Schema("WMHistory.sql"));
            // name, hits, bytes in, bytes out, minutes (category, non-referral for sites)
            User("alice", 25, 1500, 15, 40);
            User("bob", 3, 2000, 20, 5);
            User("carol", 1, 9000, 90, 60);
            Site("news.a.com", 8, 3000, 30, 15, "News", 1);
            Site("sport.a.com", 20, 500, 5, 30, "Sports", 1);
            Site("play.b.org", 1, 9000, 90, 60, "Games", 0);
            // user, site, hits, bytes in, payload type
            Access(1, 1, 5, 1000, 27);
            Access(2, 1, 3, 2000, 28);
            Access(1, 2, 20, 500, 27);
            Access(3, 3, 1, 9000, 0);
        }

        void User(string name, int hits, long bytesIn, long bytesOut, int minutes)
        {
            // Fills all seven columns by position: the totals, then a 288-slot blob of 1s and a
            // 576-slot blob of 100s.
            Exec(history, "INSERT INTO users VALUES (@P0, @P1, @P2, @P3, @P4, @P5, @P6)", name, hits, bytesIn, bytesOut, minutes, Slots(288, 1), Slots(576, 100));
        }

        void Site(string name, int hits, long bytesIn, long bytesOut, int minutes, string category, int nonRef)
        {
            // Ten columns: the totals, category and non-referral flag, an empty text column, then
            // a 288-slot blob of 2s and a 576-slot blob of 200s.
            Exec(history, "INSERT INTO sites VALUES (@P0, @P1, @P2, @P3, @P4, @P5, @P6, '', @P7, @P8)", name, hits, bytesIn, bytesOut, minutes, category, nonRef, Slots(288, 2), Slots(576, 200));
        }

        void Access(int user, int site, int hits, long bytesIn, int payload)
        {
            // Positional insert: user and site ids, two fixed 1s, the payload type twice, hits,
            // bytes in, then a fixed 0, 100 and 1.
            Exec(history, "INSERT INTO access VALUES (@P0, @P1, 1, 1, @P4, @P4, @P2, @P3, 0, 100, 1)", user, site, hits, bytesIn, payload);
        }

        /// <summary>
        /// Three blocked events. The first two are by user 1 with the web-grade flag set, and the
        /// third is by user 2 with the other flag set.
        /// </summary>
        void MakeActions()
        {
            Exec(action, Schema("WMAction.sql"));
            // user, url, category, web grade, kaspersky, time
            Event("alice", "http://news.a.com/x", "News", 1, 0, 93005);
            Event("alice", "http://play.b.org/", "Games", 1, 0, 101500);
            Event("bob", "http://sport.a.com/v.exe", "Sports", 0, 1, 111111);
        }

        void Event(string user, string url, string category, int webgrade, int kaspersky, int time)
        {
            // time is an integer read as hhmmss: the tests expect 93005 back as 09:30:05 and
            // 111111 as 11:11:11. The description is "blocked " plus the category, built in SQL.
            Exec(action, "INSERT INTO access_event VALUES (1, @P1, '', @P2, @P0, '10.0.0.1', 'blocked ' || @P2, '', '', 0, 0, @P4, 0, 0, @P3, 0, @P5)",
                user, url, category, webgrade, kaspersky, time);
        }

        void SetPageSize(int size)
        {
            // The option is created with its default on first read; only then can it be changed.
            ConfigSettings c = new ConfigSettings(config, "Config", "Stats_Results_Per_Page");
            // 500 is stored only if the option is missing. The update then sets the page size that
            // the paged history classes read from the copied configuration.db.
            c.GetOptionValue("500");
            c.UpdateOptionValue(size.ToString());
        }

        [Fact]
        public void URLHistory_PagesSitesByHitsWithTheirCharts()
        {
            MakeHistory();
            SetPageSize(2);
            // Hits descending, two per page: sport.a.com (20) and news.a.com (8) fill page 1 of 2.
            URLHistory h = new URLHistory(history, URLHistorySort.SortOn.Hits_Desc, 1, true, false, config);
            h.PopulateURLHistory();
            Assert.Equal(2, h.TotalPages);
            DataTable t = h.URLHistoryDataSet.Tables[0];
            Assert.Equal(new[] { "sport.a.com", "news.a.com" }, t.Rows.Cast<DataRow>().Select(r => r["name"].ToString()));
            // Charts are keyed by the row's rowid as text, and the site blobs hold 2 in every
            // slot.
            Assert.Equal(2u, ((uint[])h.ChartValuesList[t.Rows[0]["rowid"].ToString()])[287]);

            // play.b.org is the one site with non-referral 0, so the non-referral list leaves it
            // out.
            URLHistory nonRef = new URLHistory(history, URLHistorySort.SortOn.Site_Asc, 1, false, true, config);
            nonRef.NewPopulateURLHistoryNonRef();
            Assert.DoesNotContain("play.b.org", nonRef.URLHistoryDataSet.Tables[0].Rows.Cast<DataRow>().Select(r => r[1].ToString()));
        }

        [Fact]
        public void UsersHistory_SortsUsersByUsage()
        {
            MakeHistory();
            // Bytes in descending: 9000, 2000, 1500.
            UsersHistory h = new UsersHistory(history, UsersHistorySort.SortOn.BytesInDesc, 1, true, config);
            h.PopulateUserHistory();
            Assert.Equal(new[] { "carol", "bob", "alice" }, h.UserHistoryDataSet.Tables[0].Rows.Cast<DataRow>().Select(r => r["name"].ToString()));
        }

        [Fact]
        public void UserAndURLDetails_ListTheOtherSide()
        {
            MakeHistory();
            // User 1's two access rows come back hits descending, site 2 (20 hits) before site 1
            // (5), each site name wrapped in a link.
            UserDetails u = new UserDetails { DatabasePath = history, UserName = "alice", Date = new DateTime(2026, 3, 1), SortField = UserDetailsSort.SortOn.HitsDown };
            u.PopulateUserDetails();
            Assert.Equal(2, u.UserDetailsDataTable.Rows.Count);
            Assert.Contains(">sport.a.com</a>", u.UserDetailsDataTable.Rows[0]["SiteName"].ToString());

            // Site 1's users: user 1 with 5 hits comes before user 2 with 3, each name wrapped in
            // a link.
            URLDetails d = new URLDetails { DatabasePath = history, SiteName = "news.a.com", Date = new DateTime(2026, 3, 1), SortField = URLDetailsSort.SortOn.UserHits };
            d.PopulateURLDetails();
            Assert.Equal(2, d.URLDetailsDataTable.Rows.Count);
            Assert.Contains(">alice</a>", d.URLDetailsDataTable.Rows[0]["UserName"].ToString());
        }

        [Fact]
        public void CategoryHistoryAndDetails_GroupBySiteCategory()
        {
            MakeHistory();
            // Rows are grouped by the sites' category and sorted by bytes in descending: Games
            // 9000, News 3000, Sports 500. The category is in the siteinfo column.
            CategoryHistory h = new CategoryHistory(history, CategorySort.SortOn.BANDWIDTH_DSC_SITES_DSC);
            h.PopulateCategoryHistory();
            Assert.Equal(new[] { "Games", "News", "Sports" }, h.URLHistoryDataSet.Tables[0].Rows.Cast<DataRow>().Select(r => r["siteinfo"].ToString()));

            // News has one site, with access rows from two users, and two rows come back.
            CategoryDetails d = new CategoryDetails(history, "News", CatDetailsSort.SortOn.USER_ASC_BANDWIDTH_DSC);
            d.PopulateCategoryDetails();
            Assert.Equal(2, d.CategoryDetailsDataSet.Tables[0].Rows.Count);
        }

        [Fact]
        public void DashboardHelper_ReadsSnapshotsOfTodaysFiles()
        {
            MakeHistory();
            MakeActions();
            // The helper gets the folder with a trailing separator and finds today's day files in
            // it.
            DashboardHelper h = new DashboardHelper(dir + Path.DirectorySeparatorChar);
            // Opening the history connection leaves a snapshot.db in the folder, which the first
            // assert checks.
            SQLiteConnection hc = h.GetWMHistoryConnection(DateTime.Now, DBCounter.DbHandleCount, DBCounter.SnapshotLockTime);
            SQLiteConnection ac = h.GetWMActionConnection(DateTime.Now);
            try
            {
                Assert.True(File.Exists(Path.Combine(dir, "snapshot.db")));
                // Hits 25+3+1 = 29 and bytes in 1500+2000+9000 = 12500; the site totals give the
                // same sums.
                Assert.Equal(new long[] { 29, 12500 }, h.GetSums(hc));
                // The second table's top row is Games, the category with the most bytes in (9000);
                // by hits, Sports would lead.
                Assert.Equal("Games", h.GetTopCategories(hc)[1].Rows[0]["category"]);
                DataTable[] last = h.GetLastBlockedRequestsThreats(ac);
                // The first table holds user 1's web-grade events, newest first. The second holds
                // user 2's event, the only one with the other flag set.
                Assert.Equal(new[] { "10:15:00", "09:30:05" }, last[0].Rows.Cast<DataRow>().Select(r => r["Time"].ToString()));
                Assert.Equal("bob", last[1].Rows.Cast<DataRow>().Single()["User"]);
            }
            finally
            {
                // Both connections are closed even when an assert fails, before Dispose deletes
                // the folder.
                h.CloseConnection(hc);
                h.CloseConnection(ac);
            }
        }

        [Fact]
        public void Search_FindsSitesUsersAndCategoriesOfTheDay()
        {
            MakeHistory();
            // Both sites of the first domain match. The result is sorted because its order is not
            // checked.
            Assert.Equal(new[] { "news.a.com", "sport.a.com" }, new Search("http://a.com", "", "", history).SearchURLHistory().OrderBy(x => x));
            Assert.True(new Search("", "bob", "", history).SearchUserHistory());
            Assert.False(new Search("", "dave", "", history).SearchUserHistory());
            // "port" matches part of Sports.
            Assert.True(new Search("", "", "port", history).SearchCategoryHistory());
            // The combined searches return each matching site name followed by "|".
            Assert.Equal("sport.a.com|", new Search("sport", "alice", "", history).SearchURLUserHistory());
            Assert.Equal("play.b.org|", new Search("", "carol", "Games", history).SearchCategoryUserHistory());
        }

        [Fact]
        public void ActionLogs_ListBreachesPerUser()
        {
            MakeActions();
            // Page 1 lists the events newest first: 11:11:11 first and 09:30:05 third.
            ActivityLog log = new ActivityLog(action, 1);
            log.PopulateActivityLog();
            DataTable t = log.ActivityLogDataSet.Tables[0];
            Assert.Equal("11:11:11", t.Rows[0]["time"]);
            Assert.Equal("09:30:05", t.Rows[2]["time"]);

            // User 1, whose events include the day's earliest (09:30:05), comes first under the
            // date-and-time sort.
            UsersAction users = new UsersAction(action, UsersActionSort.SortOn.DateAndTime, 1, config);
            users.PopulateUserActions();
            Assert.Equal("alice", users.UserHistoryDataSet.Tables[0].Rows[0]["user"].ToString());

            // User 1 has two events, hence two detail rows.
            UserActionDetails details = new UserActionDetails(action, "alice");
            details.PopulateUserActionDetails();
            Assert.Equal(2, details.UserHistoryDataSet.Tables[0].Rows.Count);
        }

        [Fact]
        public void Quarantine_ListsApprovesAndDeletes()
        {
            // Both times are in the sortable "s" format. inserted is now, so both items fall under
            // today's filter.
            string future = DateTime.Now.AddDays(1).ToString("s"), now = DateTime.Now.ToString("s");
            foreach (string url in new[] { "http://a.com/1.exe", "http://b.org/2.zip" })
                Exec(quarantine, "INSERT INTO quarantine (url, filename, ip, user, rid, reason, action, inserted, destruct) VALUES (@P0, 'f', '10.0.0.9', '', 7, 'AV', 0, @P1, @P2)", url, now, future);
            Quarantine q = new Quarantine();
            int pages;
            // For the two items, pages comes back as 2. With no user set, IPUser shows the
            // address.
            DataTable t = q.GetItemsByFilter("today_7", 1, quarantine, 1, out pages);
            Assert.Equal(2, pages);
            Assert.Equal("10.0.0.9", t.Rows[0]["IPUser"]);
            Assert.Equal(2, q.getQuarTotals(quarantine, "today_7"));

            // The last argument chooses the action: item 1 is approved and item 2 deleted, and
            // both leave today's total.
            q.ApproveDeleteItem(1, quarantine, config, true);
            q.ApproveDeleteItem(2, quarantine, config, false);
            Assert.Equal(0, q.getQuarTotals(quarantine, "today_7"));
            // Only the approval adds a whitelist item, of type ip for the address, since the
            // item's user is empty.
            Assert.Equal(1L, Scalar(config, "SELECT COUNT(*) FROM tb_WhitelistTempItems WHERE grant_name = '10.0.0.9' AND grant_type = 'ip'"));
        }

        [Fact]
        public void PolicyHelper_AddsReordersAndDeletes()
        {
            PolicyHelper p = new PolicyHelper(config, "tb_WebFilteringPolicies");
            // Inserts policy P-1, then disables it and moves it to order 0. The list read back
            // shows both changes, with enabled as the text False.
            Assert.True(p.InsertNewPolicy("P-1", "Lunch", "no games", true, 1, false, false, "", "", new string('1', 168)));
            Assert.True(p.UpdatePolicy("P-1", false, 0));
            DataRow row = p.GetPolicyList().Rows.Cast<DataRow>().Single(r => r["id"].ToString() == "P-1");
            Assert.Equal("False", row["enabled"].ToString());
            Assert.Equal(0L, Convert.ToInt64(row["order"]));
            Assert.True(p.DeletePolicy("P-1"));
            Assert.DoesNotContain("P-1", p.GetPolicyList().Rows.Cast<DataRow>().Select(r => r["id"].ToString()));
        }

        [Fact]
        public void BlackWhitelist_ReplacesAndDeletesItems()
        {
            // Right after saving, the list holds exactly the two rows given. Deleting by value
            // leaves the other row, whose value reads back in the name column.
            BlackWhitelist b = new BlackWhitelist(config, "tb_WhitelistPermItems");
            DataTable items = new DataTable();
            items.Columns.Add("Value");
            items.Columns.Add("ItemType");
            items.Rows.Add("a.com", "site");
            items.Rows.Add("10.0.0.1", "ip");
            Assert.True(b.SavePermListItems(items));
            Assert.Equal(2, b.GetPermList().Rows.Count);
            Assert.True(b.DeletePermItem(new List<string> { "a.com" }));
            Assert.Equal(new[] { "10.0.0.1" }, b.GetPermList().Rows.Cast<DataRow>().Select(r => r["name"].ToString()));
        }

        [Fact]
        public void ConfigSettings_CreatesReadsAndUpdatesOptions()
        {
            ConfigSettings c = new ConfigSettings(config, "Config", "Test_Option");
            // A missing option is created with the given default, so the first read returns 7.
            Assert.Equal("7", c.GetOptionValue("7"));
            c.UpdateOptionValue("Disabled");
            bool changed;
            // "Disabled" reads as not enabled; the out flag goes unchecked here.
            Assert.False(c.CheckOptionEnabled(true, out changed));
            // A new instance reads the stored text, so the update reached configuration.db.
            Assert.Equal("Disabled", new ConfigSettings(config, "Config", "Test_Option").GetOptionValue("7"));
        }

        [Fact]
        public void VSHelper_SwitchesEnginesOnAndOff()
        {
            VSHelper v = new VSHelper(config, "tb_AntivirusEngines");
            // The list maps engine names to the text True or False. One engine is switched off,
            // written back and read back as off, while another reads on.
            SortedList engines = v.GetVSEnginesEnabled();
            engines["norman"] = "False";
            Assert.True(v.UpdateAVEnabled(engines));
            Assert.Equal("False", v.GetVSEnginesEnabled()["norman"].ToString());
            Assert.Equal("True", v.GetAVEngineInfo("kaspersky")["enabled"].ToString());
        }

        [Fact]
        public void HiddenDownloads_GroupsFiltersAndDetails()
        {
            Exec(proc, Schema("Proc.sql"));
            string today = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), old = DateTime.Today.AddDays(-10).ToString("yyyy-MM-dd HH:mm:ss");
            // Four rows: one exe URL fetched by two users with counts 3 and 1, a png with 0 in the
            // last column, and an msi ten days old.
            Exec(proc, "INSERT INTO hiddendownloads VALUES ('http://a.com/s.exe', 'alice', '10.0.0.1', 'Agent/1', 'exe', 'application/octet-stream', @P0, 3, 1)", today);
            Exec(proc, "INSERT INTO hiddendownloads VALUES ('http://a.com/s.exe', 'bob', '10.0.0.2', 'Agent/2', 'exe', 'application/octet-stream', @P0, 1, 1)", today);
            Exec(proc, "INSERT INTO hiddendownloads VALUES ('http://b.org/p.png', 'bob', '10.0.0.2', 'Agent/2', 'png', 'image/png', @P0, 9, 0)", today);
            Exec(proc, "INSERT INTO hiddendownloads VALUES ('http://c.net/o.msi', 'bob', '10.0.0.2', 'Agent/2', 'msi', 'application/x-msi', @P0, 1, 1)", old);

            HiddenDownloads h = new HiddenDownloads(proc);
            // Grouped by URL under Packages, only the exe remains, with counts summed to 3+1 = 4.
            // The png has 0 in the last column, and the ten-day-old msi is left out by the default
            // day range.
            h.PopulateHiddenDownloads("url", "Packages", HiddenDownloadSort.SortOn.Hits_DESC, "", "");
            DataRow r = h.HiddenDownloadDataSet.Tables[0].Rows.Cast<DataRow>().Single();
            Assert.Equal("http://a.com/s.exe", r["URL"]);
            Assert.Equal(4L, Convert.ToInt64(r["Count"]));

            // Widens the window to 30 days. Grouped by user, filtered to user 2 under All, the
            // single row carries the address in its URL column.
            h.DayRange = 30;
            h.PopulateHiddenDownloads("user", "All", HiddenDownloadSort.SortOn.IP, "bob", "");
            Assert.Equal(new[] { "10.0.0.2" }, h.HiddenDownloadDataSet.Tables[0].Rows.Cast<DataRow>().Select(x => x["URL"].ToString()));

            // The URL details list each user who fetched the exe.
            h.PopulateURLDetails("http://a.com/s.exe", "url", "", "");
            Assert.Equal(new[] { "alice", "bob" }, h.HiddenDownloadDataSet.Tables[0].Rows.Cast<DataRow>().Select(x => x["user"].ToString()).OrderBy(x => x));
        }

        [Fact]
        public void WebBrowsingSearch_AsksTheEngineOverThePipe()
        {
            string counts = Path.Combine(dir, "counts.txt");
            // Tab-separated lines give list, user, kind, threshold and current count. The first
            // user's 1048576-byte threshold and 2048-byte count show as 1 MB and 2 KB. The second
            // user's TIME count of 65 gets reset.
            File.WriteAllText(counts, "Quota\talice\tBW\t1048576\t2048\nQuota\tbob\tTIME\t120\t65\n");
            // The server answers the pipe from the counts file and is stopped in finally, so a
            // failed assert doesn't leave it running.
            WBUsersPipeServer server = new WBUsersPipeServer(counts);
            server.Start();
            try
            {
                WebBrowsingSearch w = new WebBrowsingSearch(config);
                w.FindUsers("Quota", "alice");
                // A user not in the file adds no response, so the list holds only the first user.
                w.FindUsers("Quota", "nobody");
                WBUsersResponseObj alice = w.ResponseList.Single();
                Assert.Equal("2 KB", alice.CurrentCount);
                Assert.Equal("1 MB", alice.ImThreshold);

                // Resetting appends the second user's response, shown as 0 mins, and rewrites that
                // user's line in the file with 0.
                w.SetUserCount("Quota", "bob");
                Assert.Equal("0 mins", w.ResponseList[1].CurrentCount);
                Assert.Contains("Quota\tbob\tTIME\t120\t0", File.ReadAllText(counts));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void WebBrowsingSearch_WithoutTheEngineReturnsNothing()
        {
            // No pipe server runs, so the search adds nothing and the list stays empty rather than
            // throwing.
            WebBrowsingSearch w = new WebBrowsingSearch(config);
            w.FindUsers("Quota", "alice");
            Assert.Empty(w.ResponseList);
        }
    }
}
