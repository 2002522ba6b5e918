using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Text;
using LANDETRO.WebMonitor.DataFactory.Base;
using Xunit;
using Xunit.Abstractions;

namespace DBCore.Tests
{
    /// <summary>
    /// DBCore in the example host's process: the engine's queued messages go into Firebird, and a
    /// client in this process reads reports, search, users and dashboard over ipc://WMonDataService.
    /// </summary>
    [Collection("install")]
    public class HostTests
    {
        private readonly InstallFixture install;
        private readonly ITestOutputHelper log;

        public HostTests(InstallFixture install, ITestOutputHelper log)
        {
            this.install = install;
            this.log = log;
        }

        [Fact]
        public void QueuedMessagesReachFirebirdAndReportsAreServedOverIpc()
        {
            DateTime now = DateTime.Now;
            // Left in the recovery queue by an earlier run: drained when the host starts.
            string recovered = install.Queue("GFIWMonMidQueueRecovery", "0001", Message(DBCoreTests.Blocked("rec-user", "eicar.example.com", now, 3), "Kaspersky"));

            StringBuilder output = new StringBuilder();
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DBCoreHost.exe") + "\"")
            { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process host = Process.Start(psi))
            {
                host.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                host.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
                host.BeginOutputReadLine();
                host.BeginErrorReadLine();
                try
                {
                    InstallFixture.WaitFor(() => { lock (output) return output.ToString().Contains("published"); }, 60, "the host to publish DBCore");

                    string blocked = install.Queue("GFIWMonMidQueue0", "0001", Message(DBCoreTests.Blocked("blk-user", "casino.example.com", now, 2)));
                    // Half an hour old: written at the request handler's next minute tick.
                    install.Queue("GFIWMonMidQueue1", "0002", Message(DBCoreTests.Access("old-user", "news.example.org", now.AddMinutes(-40), now.AddMinutes(-39), 100)));
                    // Recent and of one group: merged in memory and written when the host stops.
                    install.Queue("GFIWMonMidQueue2", "0003", Message(DBCoreTests.Access("new-user", "mail.example.org", now.AddSeconds(-170), now.AddSeconds(-110), 300)));
                    install.Queue("GFIWMonMidQueue2", "0004", Message(DBCoreTests.Access("new-user", "mail.example.org", now.AddSeconds(-100), now.AddSeconds(-20), 200)));
                    // Its policy type is no number, so the write fails: aborted into the recovery queue.
                    Dictionary<string, object> bad = Message(DBCoreTests.Blocked("bad-user", "bad.example.com", now, 0));
                    bad["PolicyType"] = "none";
                    install.Queue("GFIWMonMidQueue3", "0005", bad);
                    // A burst for a new user, site and category, one message a queue: their writes run at once.
                    Burst(now);

                    InstallFixture.WaitFor(() => Directory.GetFiles(Path.Combine(install.Queues, "GFIWMonMidQueueRecovery")).Select(Path.GetFileName).SequenceEqual(new[] { "0005.msg" })
                        && Users("BLOCKED").Contains("rec-user") && Users("BLOCKED").Contains("blk-user") && BurstRows() == 5, 60, "the blocked messages");
                    // The same burst for the user now stored.
                    Burst(now);
                    InstallFixture.WaitFor(() => BurstRows() == 10, 60, "the burst of a stored user");
                    Assert.Single(Directory.GetFiles(Path.Combine(install.Queues, "GFIWMonMidQueueRecovery")));
                    Assert.False(File.Exists(blocked));
                    Assert.False(File.Exists(recovered));
                    Assert.DoesNotContain("bad-user", Users("BLOCKED"));
                    // The rolled-back write left no id of its new user behind: the user's next block is stored under it.
                    install.Queue("GFIWMonMidQueue3", "0006", Message(DBCoreTests.Blocked("bad-user", "bad.example.com", now, 1)));
                    InstallFixture.WaitFor(() => Users("BLOCKED").Contains("bad-user"), 60, "the next block of the failed message's user");
                    Assert.Equal(new object[] { "Kaspersky" }, install.Fb("SELECT ENGINENAME FROM ENGINES JOIN ENGINEBLOCKED ON ENGINEBLOCKED.ENGINEID = ENGINES.ENGINEID " +
                        "JOIN BLOCKED ON BLOCKED.BLOCKEDID = ENGINEBLOCKED.BLOCKEDID JOIN USERS ON USERS.USERID = BLOCKED.USERID WHERE USERNAME = 'rec-user'").Select(r => r[0]));

                    InstallFixture.WaitFor(() => Users("ACCESS").Contains("old-user"), 150, "the old access group to be written");
                    Assert.DoesNotContain("new-user", Users("ACCESS"));

                    IpcClientChannel channel = new IpcClientChannel();
                    ChannelServices.RegisterChannel(channel, false);
                    try
                    {
                        IDBCore core = (IDBCore)Activator.GetObject(typeof(IDBCore), "ipc://WMonDataService/DBCore");
                        DateTime from = now.Date.AddDays(-1), to = now.Date.AddDays(1);
                        Assert.True(core.CheckService());
                        Assert.Contains("old-user", core.GetUserReport(SortOn.Name_Asc, from, to, false, 1, 50, false).UserList.Select(u => u.UserName));
                        Assert.Contains("news.example.org", core.GetSiteReport(SortOn.Name_Asc, from, to, false, 1, 50, false).SiteList.Select(s => s.SiteName));
                        Assert.Contains("blk-user", core.GetBlockedUserReport(BlockedSortOn.Name_Asc, from, to, 1, 50).BlockedUserList.Select(u => u.UserName));
                        Assert.Contains("WebFiltering", core.GetBlockedPolicyTypeReport(BlockedSortOn.Name_Asc, from, to, 1, 50).BlockedPolicyTypeList.Select(p => p.PolicyTypeName));
                        Assert.True(core.UserSearchResultsFound("news.example.org", "", from, to));
                        Assert.False(core.UserSearchResultsFound("nowhere.example.org", "", from, to));
                        Assert.Contains("old-user", core.GetUsersForDDL().Rows.Cast<DataRow>().Select(r => Convert.ToString(r[0])));
                        Assert.Contains("blk-user", core.GetDashboard().LatestBlockedRequests.LastBlockedList.Select(u => u.UserName));
                    }
                    finally
                    {
                        ChannelServices.UnregisterChannel(channel);
                    }

                    host.StandardInput.Close();
                    InstallFixture.WaitFor(() => { lock (output) return output.ToString().Contains("DBCore stopped"); }, 60, "the host to stop");
                }
                finally
                {
                    lock (output) log.WriteLine(output.ToString());
                    if (!host.HasExited)
                    {
                        host.StandardInput.Close();
                        // Detaching from embedded Firebird was seen to hang now and then after
                        // "DBCore stopped"; the lock folder is this test's own, so ending the process
                        // touches no one else.
                        if (!host.WaitForExit(30000))
                            host.Kill();
                    }
                }
            }

            // One row for the group: hits counted per message, bytes summed, the window widened.
            object[] group = install.Fb("SELECT HITS, BYTESIN, TIMEFROM, TIMETO FROM ACCESS JOIN USERS ON USERS.USERID = ACCESS.USERID WHERE USERNAME = 'new-user'").Single();
            Assert.Equal(new object[] { 2, 500L, Seconds(now.AddSeconds(-170)), Seconds(now.AddSeconds(-20)) },
                new object[] { group[0], group[1], (int)((TimeSpan)group[2]).TotalSeconds, (int)((TimeSpan)group[3]).TotalSeconds });
        }

        private static int Seconds(DateTime time)
        {
            return (int)time.TimeOfDay.TotalSeconds;
        }

        private void Burst(DateTime now)
        {
            for (int i = 0; i < 5; i++)
            {
                Dictionary<string, object> message = Message(DBCoreTests.Blocked("burst-user", "burst.example.com", now, 2));
                message["Category"] = "Burst";
                install.Queue("GFIWMonMidQueue" + i, "burst" + i, message);
            }
        }

        private int BurstRows()
        {
            return Convert.ToInt32(install.Fb("SELECT COUNT(*) FROM BLOCKED JOIN USERS ON USERS.USERID = BLOCKED.USERID WHERE USERNAME = 'burst-user'").Single()[0]);
        }

        private List<string> Users(string table)
        {
            return install.Fb("SELECT DISTINCT USERNAME FROM " + table + " JOIN USERS ON USERS.USERID = " + table + ".USERID").Select(r => (string)r[0]).ToList();
        }

        /// <summary>The properties of a bag as the engine queues them; a virus block names its scanners.</summary>
        private static Dictionary<string, object> Message(System.Collections.Hashtable props, params string[] scanners)
        {
            Dictionary<string, object> message = props.Cast<System.Collections.DictionaryEntry>().ToDictionary(e => (string)e.Key, e => e.Value);
            if (message.ContainsKey("AccessDate"))
            {
                message["Date"] = message["AccessDate"];
                message.Remove("AccessDate");
            }
            foreach (string scanner in scanners)
                message[scanner] = 1;
            return message;
        }
    }
}
