/*
 * Runs the Firebird-backed reports, search and dashboard classes against the install's history
 * database, filled once with a small known data set. The constructor fills it under a static lock:
 * xUnit creates an instance per test, but the rows go in once and every test reads the same rows.
 * Access rows feed the usage reports, while Blocked rows and their engine links feed the breach
 * reports. Most tests query D1 to D2, and the Outside and D3 rows lie beyond that, so a wrong date
 * filter shows up as an extra row or count. The expected values below are sums and orders traced
 * from these rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FirebirdSql.Data.FirebirdClient;
using LANDETRO.WebMonitor.DataFactory;
using LANDETRO.WebMonitor.DataFactory.Base;
using Xunit;

namespace Data.Tests
{
    /// <summary>
    /// The Firebird reports, search and dashboard over WMONHISTORY.fdb as the tool creates it,
    /// with rows written here: three users, three categories, three sites on two domains, on
    /// 1 and 2 March 2026, one row outside that range and a few rows of today.
    /// </summary>
    [Collection("Install")]
    public class DataFactoryTests
    {
        /// <summary>
        /// D1 and D2 bound the range most reports are asked for. Outside lies a month earlier and
        /// D3 a few days later, both beyond that range. Only the policy test queries D3.
        /// </summary>
        static readonly DateTime D1 = new DateTime(2026, 3, 1), D2 = new DateTime(2026, 3, 2), Outside = new DateTime(2026, 2, 1), D3 = new DateTime(2026, 3, 5);
        readonly InstallFixture install;
        /// <summary>
        /// Guards the one-time fill. A second fill would insert every row again and double each
        /// count the tests expect.
        /// </summary>
        static readonly object fillLock = new object();
        static bool filled;

        public DataFactoryTests(InstallFixture install)
        {
            this.install = install;
            lock (fillLock)
            {
                if (!filled)
                    Fill(install);
                filled = true;
            }
        }

        /// <summary>
        /// Inserts the lookup rows before the rows that refer to them. The Access and Blocked calls
        /// use 1, 2 and 3 for the first, second and third user, site, category and engine, which
        /// relies on ids being assigned in insert order.
        /// </summary>
        static void Fill(InstallFixture install)
        {
            using (FbConnection conn = install.History())
            {
                foreach (string u in new[] { "alice", "bob", "carol" })
                    Exec(conn, "INSERT INTO USERS (USERNAME) VALUES (@P0)", u);
                foreach (string c in new[] { "News", "Sports", "Games" })
                    Exec(conn, "INSERT INTO CATEGORIES (CATEGORYNAME) VALUES (@P0)", c);
                Exec(conn, "INSERT INTO SITES (SITE, DOMAINNAME) VALUES (@P0, @P1)", "news.a.com", "a.com");
                Exec(conn, "INSERT INTO SITES (SITE, DOMAINNAME) VALUES (@P0, @P1)", "sport.a.com", "a.com");
                Exec(conn, "INSERT INTO SITES (SITE, DOMAINNAME) VALUES (@P0, @P1)", "play.b.org", "b.org");
                foreach (string e in new[] { "Kaspersky", "BitDefender", "WebFiltering" })
                    Exec(conn, "INSERT INTO ENGINES (ENGINENAME) VALUES (@P0)", e);

                // user, site, category, bytes in, bytes out, hits, date, minutes, non-referral
                Access(conn, 1, 1, 1, 1000, 10, 5, D1, 10, 1);
                // Within D1 to D2, hits are 5+3 = 8 for site 1 (News), 20 for site 2 (Sports) and
                // 1 for site 3 (Games). Per user, they are 25, 3 and 1. Bytes in come to
                // 1000+2000+500 = 3500 for the first domain and 9000 for the second.
                Access(conn, 2, 1, 1, 2000, 20, 3, D1, 5, 0);
                Access(conn, 1, 2, 2, 500, 5, 20, D2, 30, 1);
                Access(conn, 3, 3, 3, 9000, 90, 1, D2, 60, 1);
                // Same user, site and category as the row before, but with 100 hits. If the range
                // filter let this row in, Games would top the hit sort.
                Access(conn, 3, 3, 3, 7777, 0, 100, Outside, 60, 1);
                // Today's only access row; its 4 hits and 4096 bytes in are the dashboard's totals
                // for today.
                Access(conn, 1, 1, 1, 4096, 0, 4, DateTime.Today, 3, 1);
                // Dated 29 days back, this row gives the usage trend chart its oldest day.
                Access(conn, 2, 2, 2, 300, 0, 7, DateTime.Today.AddDays(-29), 5, 1);

                // site, user, category, policy, date, time, engine
                Blocked(conn, 1, 1, 1, "AV Policy", D1, new TimeSpan(10, 0, 0), 1);
                // In range, engines 1 and 2 block on D1 and engine 3 blocks on D2. The tests treat
                // engines 1 and 2 as the AntiVirus type and engine 3 as WebFiltering. Breaches per
                // user come to 1, 2 and 1.
                Blocked(conn, 2, 2, 2, "AV Policy", D1, new TimeSpan(11, 0, 0), 2);
                Blocked(conn, 3, 2, 3, "No Games", D2, new TimeSpan(9, 0, 0), 3);
                Blocked(conn, 3, 3, 3, "No Games", D2, new TimeSpan(12, 0, 0), 3);
                Blocked(conn, 3, 3, 3, "No Games", Outside, new TimeSpan(12, 0, 0), 3);
                // Today's two breaches, one through engine 1 by user 1 and one through engine 3 in
                // category 2, feed the dashboard's blocked parts.
                Blocked(conn, 1, 1, 1, "AV Policy", DateTime.Today, new TimeSpan(0, 0, 1), 1);
                Blocked(conn, 2, 2, 2, "Sport", DateTime.Today, new TimeSpan(0, 0, 2), 3);
                // one policy that two engine types blocked
                Blocked(conn, 1, 1, 1, "AV Policy", D3, new TimeSpan(8, 0, 0), 1);
                // Same policy, user and day, one second apart, once through engine 1 and once
                // through engine 3.
                Blocked(conn, 1, 1, 1, "AV Policy", D3, new TimeSpan(8, 0, 1), 3);
            }
        }

        static void Exec(FbConnection conn, string sql, params object[] values)
        {
            using (FbCommand cmd = new FbCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@P" + i, values[i]);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The client address is built in SQL from the user id, and the time slot and times are
        /// fixed, so only the parameters differ between rows.
        /// </summary>
        static void Access(FbConnection conn, int user, int site, int cat, long bytesIn, long bytesOut, int hits, DateTime date, int minutes, int nonRef)
        {
            Exec(conn, "INSERT INTO ACCESS (USERID, SITEID, CATEGORYID, FROMIP, BYTESIN, BYTESOUT, HITS, ACCESSDATE, TIMESLOT, TIMEFROM, TIMETO, TOTALTIME, NONREFERRAL) " +
                "VALUES (@P0, @P1, @P2, '10.0.0.' || @P0, @P3, @P4, @P5, @P6, 0, '00:00:00', '00:05:00', @P7, @P8)",
                user, site, cat, bytesIn, bytesOut, hits, date, minutes, nonRef);
        }

        /// <summary>
        /// The policy name also serves as the description.
        /// </summary>
        static void Blocked(FbConnection conn, int site, int user, int cat, string policy, DateTime date, TimeSpan time, int engine)
        {
            Exec(conn, "INSERT INTO BLOCKED (SITEID, USERID, CATEGORYID, FROMIP, BLOCKACTION, DESCRIPTION, DATEBLOCKED, TIMEBLOCKED, POLICYNAME, VIRUSNAME, FULLSITE) " +
                "VALUES (@P0, @P1, @P2, '10.0.0.' || @P1, 'Blocked', @P3, @P4, @P5, @P3, 'EICAR', 'http://site' || @P0 || '/x')",
                site, user, cat, policy, date, time);
            // MAX(BLOCKEDID) picks the row just inserted, so this link must run right after its
            // BLOCKED insert, before any other BLOCKED row is added.
            Exec(conn, "INSERT INTO ENGINEBLOCKED (ENGINEID, BLOCKEDID) VALUES (@P0, (SELECT MAX(BLOCKEDID) FROM BLOCKED))", engine);
        }

        [Fact]
        public void CategoryReport_PagesSortsAndFiltersTheRange()
        {
            // Hits descending, two per page: Sports (20) and News (8) fill page 1 and Games (1)
            // sits alone on page 2, so TotalPages is ceil(3/2) = 2.
            CategoryReport page1 = new CategoryReport("", "", "", SortOn.HitsDesc, D1, D2, false, 1, 2, false);
            CategoryReport page2 = new CategoryReport("", "", "", SortOn.HitsDesc, D1, D2, false, 2, 2, false);
            Assert.Equal(2, page1.TotalPages);
            Assert.Equal(new[] { "Sports", "News" }, page1.CategoryList.Select(c => c.CategoryName));
            Assert.Equal(new[] { "Games" }, page2.CategoryList.Select(c => c.CategoryName));
            Assert.Equal(1, page2.CategoryList[0].Hits);

            // Filtered to the first domain, News sums both D1 rows: hits 5+3 = 8, bytes in
            // 1000+2000 = 3000, and users 1 and 2.
            CategoryReport news = new CategoryReport("", "", "a.com", SortOn.NameAsc, D1, D2, false, -1, 10, false);
            Category n = news.CategoryList.Single(c => c.CategoryName == "News");
            Assert.Equal(8, n.Hits);
            Assert.Equal(3000UL, n.BytesIn);
            Assert.Equal(2, n.NumberOfUsers);

            // With the non-referral flag on, user 1 keeps both categories, because both of those
            // rows carry the flag.
            CategoryReport alice = new CategoryReport("alice", "", "", SortOn.NameAsc, D1, D2, true, 1, 10, false);
            Assert.Equal(new[] { "News", "Sports" }, alice.CategoryList.Select(c => c.CategoryName));
        }

        [Fact]
        public void DomainReport_GroupsSitesByDomain()
        {
            // One domain per page: the second domain's 9000 bytes in beat the first's 3500, so it
            // fills page 1 of 2.
            DomainReport r = new DomainReport("", "", "", SortOn.DownloadDesc, D1, D2, false, 1, 1, false);
            Assert.Equal(2, r.TotalPages);
            Assert.Equal("b.org", r.DomainList.Single().DomainName);
            // The first domain holds sites 1 and 2, with hits 5+3+20 = 28.
            DomainReport a = new DomainReport("", "", "", SortOn.DomainAsc, D1, D2, false, 1, 10, false);
            Domain d = a.DomainList.First();
            Assert.Equal("a.com", d.DomainName);
            Assert.Equal(2, d.NumberOfSites);
            Assert.Equal(28, d.Hits);
        }

        [Fact]
        public void SiteReport_SortsAndFallsBackToTheSiteName()
        {
            // Surf time within D1 to D2 is 60 minutes for play.b.org, 30 for sport.a.com and 10+5
            // = 15 for news.a.com.
            SiteReport bySurfTime = new SiteReport("", "", "", SortOn.SurftimeDesc, D1, D2, false, 1, 10, false);
            Assert.Equal(new[] { "play.b.org", "sport.a.com", "news.a.com" }, bySurfTime.SiteList.Select(s => s.SiteName));
            // A sort the report has no column for falls back to the site name.
            SiteReport fallback = new SiteReport("", "", "", SortOn.NumOfSites_Asc, D1, D2, false, 2, 2, false);
            // By name, the order is news, play, sport, so page 2 of size 2 holds only sport.a.com.
            Assert.Equal(2, fallback.TotalPages);
            Assert.Equal(new[] { "sport.a.com" }, fallback.SiteList.Select(s => s.SiteName));
            // User 2's only row in range is on site 1.
            SiteReport bob = new SiteReport("bob", "", "", SortOn.NameAsc, D1, D2, false, 1, 10, false);
            Assert.Equal(new[] { "news.a.com" }, bob.SiteList.Select(s => s.SiteName));
        }

        [Fact]
        public void UserReport_PagesUsersAndFiltersNonReferrals()
        {
            // Page 2 of size 2 holds user 1 alone with 5+20 = 25 hits, so this sort is ascending,
            // with users 3 (1 hit) and 2 (3 hits) on page 1.
            UserReport r = new UserReport("", "", "", SortOn.SortByHitsCount, D1, D2, false, 2, 2, false);
            Assert.Equal(2, r.TotalPages);
            Assert.Equal("alice", r.UserList.Single().UserName);
            Assert.Equal(25, r.UserList.Single().Hits);
            // User 2's only row in range has non-referral 0, so the filter drops that user.
            UserReport nonRef = new UserReport("", "", "", SortOn.NameAsc, D1, D2, true, 1, 10, false);
            Assert.DoesNotContain("bob", nonRef.UserList.Select(u => u.UserName));
        }

        [Fact]
        public void BlockedActivityLog_ReturnsTheRequestedPage()
        {
            // Four breaches in range, two per page. Page 2 holds the two D2 breaches, the later
            // one (12:00, user 3) first.
            BlockedActivityLog page2 = new BlockedActivityLog("", "", "", "", D1, D2, 2, 2);
            Assert.Equal(2, page2.TotalPages);
            Assert.Equal(new[] { "carol", "bob" }, page2.BlockedUserList.Select(r => r.UserName));
            // The AntiVirus filter keeps the D1 breaches of engines 1 and 2, again with the later
            // one (11:00, user 2) first.
            BlockedActivityLog av = new BlockedActivityLog("", "", "", "AntiVirus", D1, D2, 1, 10);
            Assert.Equal(new[] { "bob", "alice" }, av.BlockedUserList.Select(r => r.UserName));
        }

        [Fact]
        public void BlockedReports_FoldTheAntiVirusEngines()
        {
            // Engines 1 and 2 fold into one AntiVirus row with 2 breaches; type name descending
            // puts WebFiltering first.
            BlockedPolicyTypeReport types = new BlockedPolicyTypeReport("", "", "", BlockedSortOn.PolicyTypeDescending, D1, D2, 1, 10);
            Assert.Equal(new[] { "WebFiltering", "AntiVirus" }, types.BlockedPolicyTypeList.Select(t => t.PolicyTypeName));
            Assert.Equal(2, types.BlockedPolicyTypeList[1].NumberOfBreaches);

            // Users 1 and 2 are the ones blocked by AntiVirus engines, listed by name ascending.
            BlockedUserReport users = new BlockedUserReport("", "AntiVirus", "", BlockedSortOn.UserNameAsc, D1, D2, 1, 10);
            Assert.Equal(new[] { "alice", "bob" }, users.BlockedUserList.Select(u => u.UserName));

            // The AntiVirus rows cover categories 1 and 2 from the D1 breaches, here by name
            // descending.
            BlockedCategoryReport cats = new BlockedCategoryReport("", "AntiVirus", "", BlockedSortOn.CATEGORYNAME_D, D1, D2, 1, 10);
            Assert.Equal(new[] { "Sports", "News" }, cats.BlockedCategoryList.Select(c => c.CategoryName));

            // The names are sorted before the comparison, so only which policies appear is
            // checked, not the report's order.
            BlockedPolicyReport policies = new BlockedPolicyReport("", "", "", BlockedSortOn.NoOfPoliciesAsc, D1, D2, 1, 10);
            Assert.Equal(new[] { "AV Policy", "No Games" }, policies.BlockedPolicyList.Select(p => p.PolicyName).OrderBy(p => p));
            Assert.Equal("AntiVirus", policies.BlockedPolicyList.Single(p => p.PolicyName == "AV Policy").PolicyType);
        }

        [Fact]
        public void BlockedPolicyReport_PagesEachPolicyAndType()
        {
            // On D3, one policy blocked by engines 1 and 3 gives one row per type. At one row per
            // page that makes 2 pages, and by type ascending page 2 is WebFiltering.
            BlockedPolicyReport r = new BlockedPolicyReport("", "", "", BlockedSortOn.PolicyTypeAsc, D3, D3, 2, 1);
            Assert.Equal(2, r.TotalPages);
            Assert.Equal("WebFiltering", r.BlockedPolicyList.Single().PolicyType);
        }

        [Fact]
        public void BandwidthHitsUsageTrendsChart_CountsTheOldestDay()
        {
            using (FbConnection conn = install.History())
            {
                // The chart takes the open history connection. Its first entry is the row from 29
                // days back, with 7 hits and 300 bytes in.
                BandwidthHitsChartObj oldest = new BandwidthHitsUsageTrendsChart(conn).ChartList.First();
                Assert.Equal(DateTime.Today.AddDays(-29).ToShortDateString(), oldest.Date);
                Assert.Equal(7, oldest.Hits);
                Assert.Equal(300, oldest.BandWidth);
            }
        }

        [Fact]
        public void BlockedUserReport_SortsAndPagesBreaches()
        {
            // In range, user 2 has 2 breaches and users 1 and 3 have one each, so at one per page
            // there are 3 pages and user 2 leads.
            BlockedUserReport r = new BlockedUserReport("", "", "", BlockedSortOn.NumberOfBreachesDescending, D1, D2, 1, 1);
            Assert.Equal(3, r.TotalPages);
            Assert.Equal("bob", r.BlockedUserList.Single().UserName);
            Assert.Equal(2, r.BlockedUserList.Single().NumberOfBreaches);
        }

        [Fact]
        public void Search_FindsMatchesOnlyInTheRange()
        {
            Search s = new Search();
            Assert.True(s.UserSearchResultsFound("sport", "", D1, D2, false));
            Assert.True(s.DomainSearchResultsFound("", "b.org", "", D1, D2, false));
            // No site lies on c.net, so the domain search finds nothing.
            Assert.False(s.DomainSearchResultsFound("", "c.net", "", D1, D2, false));
            // On the Outside day only user 3 has rows, so user 2 with play.b.org finds nothing,
            // even though that site has rows that day.
            Assert.False(s.CategorySearchResultsFound("bob", "play.b.org", Outside, Outside, false));
            Assert.True(s.SiteSearchResultsFound("carol", "Games", D1, D2, false));
            // The drop-down user list carries the user name in its first column.
            Assert.Contains("carol", s.GetUsersForDDL().Rows.Cast<System.Data.DataRow>().Select(r => r[0].ToString()));
        }

        [Fact]
        public void Dashboard_LoadsTheChosenPartsForToday()
        {
            Dashboard d = new Dashboard();
            // Only the listed history and action parts load; parts not asked for stay null, as
            // TodaysStats does here.
            d.GetDashboard(new List<HistoryChart> { HistoryChart.TopCategoriesByHits },
                new List<ActionChart> { ActionChart.LatestBlockedThreats, ActionChart.TopBlocked });
            // Today holds one access row, in category 1, and two breaches. The engine-1 breach by
            // user 1 comes back as the latest threat, and the engine-3 breach in category 2 as the
            // top blocked category.
            Assert.Equal("News", d.TopCategoriesByHits.TopCategoriesList.Single().NameValue);
            Assert.Equal("alice", d.LatestBlockedThreats.LastBlockedList.Single().UserName);
            Assert.Equal("Sports", d.TopBlockedCategoriesByHits.TopCategoriesList.Single().NameValue);
            Assert.Null(d.TodaysStats);

            // With no arguments it also loads today's stats: 4 hits and 4096 bytes from today's
            // single access row.
            d.GetDashboard();
            Assert.Equal(4, d.TodaysStats.StatsSums[0]);
            Assert.Equal(4096, d.TodaysStats.StatsSums[1]);
        }
    }
}
