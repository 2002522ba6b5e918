/*
 * Keeps one process-wide IDashboard fetched over .NET Remoting IPC and refreshes it on a timer
 * while callers stay active. RegisterDashboard and ChangeRefreshTime lower the shared polling
 * interval to the smallest value requested, raise an idle limit, and start the timer. Each tick
 * refetches while lastRead is within the idle limit; otherwise it clears the cached dashboard,
 * timer and intervals, so the next registration starts over. GetDashboard and getOneTimeDB hand
 * out the cached reference, refetching it when it is older than a minute or missing.
 */
using System;
using System.Threading;
using System.Runtime.Remoting;

using LANDETRO.WebMonitor.DataFactory.Base;
using DebugHelper = LANDETRO.WebMonitor.DataFactory.Base.DebugHelper;
using LANDETRO.WebMonitor.Common;
using System.Runtime.Remoting.Channels.Ipc;

namespace LANDETRO.WebMonitor.DataHandler
{
    public static class DashboardHandler
    {
        private static IDashboard dboard = null;

        /// <summary>
        /// Polling interval in ms, where 0 means nothing is registered; it only decreases until the
        /// idle teardown resets it.
        /// </summary>
        private static int refreshTime = 0;
        /// <summary>
        /// Idle limit in ms: ticks keep refetching only while no more than this has passed since
        /// lastRead.
        /// </summary>
        private static int largestRefreshTime = 0;
        private static Timer t = null;

        /// <summary>
        /// Time of the last registration or fetch, compared with largestRefreshTime on every tick.
        /// </summary>
        private static DateTime lastRead;

        private static string historyConnStr;
        private static string actionConnStr;
        private static string appDataPathStr;

        private static ReaderWriterLock rwLock = new ReaderWriterLock();

        /// <summary>
        /// Example: registering 10000 and then 3000 sets refreshTime to 3000 and restarts a running
        /// timer at once. largestRefreshTime becomes 15000 on the first call and stays there, since
        /// 3000 is not larger. A newly created timer first fires after 15 s.
        /// </summary>
        public static void RegisterDashboard(int rTime, string appDataPath)
        {
            appDataPathStr = appDataPath;

            lastRead = DateTime.Now;

            if (refreshTime == 0)
            {
                refreshTime = rTime;
            }
            else
            {
                if (refreshTime > rTime)
                {
                    refreshTime = rTime;

                    if (t != null)
                        t.Change(0, rTime);
                }
            }

            if (largestRefreshTime == 0)
                largestRefreshTime = rTime + 5000;
            else
            {
                // The new value is compared with the stored limit, which already includes its 5000
                // ms margin.
                if (rTime > largestRefreshTime)
                    largestRefreshTime = rTime + 5000;
            }

            if (dboard == null)
            {
                IDashboard dBoard2 = RetrieveDashboard();
                lastRead = DateTime.Now;

                rwLock.AcquireWriterLock(5000);
                    dboard = dBoard2;
                rwLock.ReleaseWriterLock();
            }

            if (t == null)
            {
                t = new Timer(CallbackT, null, 15000, refreshTime);
            }
        }

        private static void CallbackT(object o)
        {
            try
            {
                // Stops the timer so a slow fetch cannot overlap the next tick; a fresh timer is
                // created after the fetch.
                t.Change(-1, -1);

                // lastRead is not advanced here, so polling ends once largestRefreshTime passes
                // without a registration or a stale-read refetch.
                if (DateTime.Now <= lastRead.AddMilliseconds(largestRefreshTime))
                {
                    IDashboard dBoard = RetrieveDashboard();

                    rwLock.AcquireWriterLock(5000);
                        dboard = dBoard;
                    rwLock.ReleaseWriterLock();

                    t = null;

                    t = new Timer(CallbackT, null, refreshTime, refreshTime);
                }
                else
                {
                    // Idle: clear the state so that the next RegisterDashboard or
                    // ChangeRefreshTime fetches and starts a timer again.
                    t.Change(-1, -1);

                    t = null;

                    dboard = null;
                    appDataPathStr = string.Empty;
                    actionConnStr = string.Empty;
                    historyConnStr = string.Empty;

                    refreshTime = 0;
                    largestRefreshTime = 0;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
            }
        }

        /// <summary>
        /// Same interval rules as RegisterDashboard, but with a 60000 ms idle margin, no fetch and
        /// no update of lastRead; a timer created here fires immediately.
        /// </summary>
        public static void ChangeRefreshTime (int rTime)
        {
            if (refreshTime == 0)
            {
                refreshTime = rTime;
            }
            else
            {
                if (refreshTime > rTime)
                {
                    refreshTime = rTime;

                    if (t != null)
                        t.Change(0, rTime);
                }
            }

            if (largestRefreshTime == 0)
                largestRefreshTime = rTime + 60000;
            else
            {
                if (rTime > largestRefreshTime)
                    largestRefreshTime = rTime + 60000;
            }

            if (t == null)
            {
                t = new Timer(CallbackT, null, 0, refreshTime);
            }
        }

        /// <summary>
        /// Fetches only when nothing is cached, then resets lastRead; otherwise it returns the
        /// cached reference without taking the lock.
        /// </summary>
        public static IDashboard getOneTimeDB(string appDataPath)
        {
            if (dboard == null)
            {
                IDashboard dBoard = RetrieveDashboard();

                rwLock.AcquireWriterLock(5000);
                    dboard = dBoard;
                rwLock.ReleaseWriterLock();

                lastRead = DateTime.Now;
            }

            return dboard;
        }

        /// <summary>
        /// Returns the cached dashboard, refetching it first when more than one minute has passed
        /// since lastRead; the fetched result is returned even if it is null.
        /// </summary>
        public static IDashboard GetDashboard()
        {
            TimeSpan ts = DateTime.Now - lastRead;

            if (ts.TotalMinutes > 1)
            {
                IDashboard dBoard = RetrieveDashboard();

                rwLock.AcquireReaderLock(5000);
                dboard = dBoard;
                rwLock.ReleaseReaderLock();

                lastRead = DateTime.Now;

                return dBoard;
            }
            else
            {
                rwLock.AcquireReaderLock(5000);
                    IDashboard dBoard = dboard;
                rwLock.ReleaseReaderLock();

                return dBoard;
            }
        }

        /// <summary>
        /// Makes one remote call: it registers a temporary IPC client channel, gets a DBCore proxy
        /// at the fixed ipc URL, asks it for the dashboard, and unregisters the channel in finally.
        /// Any failure is logged and null is returned, so callers may cache null.
        /// </summary>
        public static IDashboard RetrieveDashboard()
        {
            IpcClientChannel client = new IpcClientChannel();
            ChannelHelper.RegisterChannel(client);

            IDashboard dboard = null;

            try
            {
                IDBCore service = (IDBCore)Activator.GetObject(typeof(IDBCore),
                    "ipc://WMonDataService/DBCore");

                dboard = service.GetDashboard();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
            }
            finally
            {
                ChannelHelper.UnregisterChannel(client);
            }
            return dboard;
        }
    }
}
