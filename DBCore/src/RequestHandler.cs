/*
 * Groups incoming request property bags in memory and writes each group to the database once it
 * goes quiet or grows old. RecieveRequest builds a key from the bag and either merges into the
 * matching Request or adds a new one. A timer moves due groups out of requestList and hands them
 * to a pool thread that writes them one by one. StopCalled halts the timer and writes whatever
 * remains on the calling thread. Every change to requestList is made while holding its lock.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Threading;

namespace DBCore
{
    class RequestHandler
    {
        SortedList<String, Request> requestList = null;
        Timer timer;
        public RequestHandler()
        {
            requestList = new SortedList<string, Request>();
            // The first tick fires at once, then every 60 000 ms until ProcessList or StopCalled
            // changes the schedule.
            timer = new Timer(CallbackT, null, 0, 60000);
        }

        public void StopCalled()
        {
            DebugHelper.LogInfo("Stopping Request handler and writing all values in memory to the DB.", "DBCore");
            
            Request req = null;
            timer.Change(-1, -1);
            int i = 0;
            // The increment step i--,i++ nets to zero, so i stays 0 and each pass writes and
            // removes the first entry until Count reaches 0.
            for (i = 0; i < requestList.Keys.Count; i--,i++)
            {
                req = requestList.Values[i];
                lock (requestList)
                {
                    // Written here, not on a pool thread, so the host can end once this returns.
                    WriteRequestGroupToDB(req);
                    requestList.RemoveAt(i);
                }
            }
            DebugHelper.LogInfo("Stopping Request handler and writing all values in memory to the DB... DONE", "DBCore");
        }

        private void CallbackT(Object o)
        {
            List<Request> list = new List<Request>();
            Request request = null;
            TimeSpan tsObj;
            TimeSpan span;
            int i = 0;
            lock (requestList)
            {
                // An entry is due when untouched for over 120 seconds or when its TimeFrom is over
                // 30 minutes old, so a group that keeps receiving traffic still gets written: one
                // starting at 10:00 goes out on the first tick after 10:30.
                for (i = 0; i < requestList.Keys.Count; i++)
                {
                    request = requestList.Values[i];
                    tsObj = DateTime.Now - request.LastUpdate;
                    span = DateTime.Now - (request.TimeFrom);
                    if (tsObj.TotalSeconds > 120 || span.TotalMinutes > 30)//2 mins
                    {
                        list.Add(request);
                        requestList.RemoveAt(i);
                        // RemoveAt shifts later entries down, so the index steps back to recheck
                        // slot i.
                        i--;
                    }
                }
            }

            // The list is queued even when empty; writing happens outside the lock so
            // RecieveRequest is not held up by database calls.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessList), list);
        }

        private void ProcessList(Object reqList)
        {
            // Pausing the timer here and restarting it after the loop spaces the next tick 60
            // seconds after this batch finishes.
            timer.Change(-1, -1);
            List<Request> list = reqList as List<Request>;
            
            for (int i = 0; i < list.Count; i++)
            {
                WriteRequestGroupToDB(list[i]);
            }
            
            timer.Change(60000, 60000);
        }

        /// <summary>
        /// Copies the group into a property bag for DBWriter, with AccessFlag always 1. A false
        /// result is logged as a warning and exceptions are logged, not rethrown; the group is not
        /// put back into requestList.
        /// </summary>
        private void WriteRequestGroupToDB(Object obj)
        {
            Request request = (Request)obj;

            try
            {
                Hashtable htProps = new Hashtable();
                htProps.Add("BytesIn", request.BytesIn);
                htProps.Add("BytesOut", request.BytesOut);
                htProps.Add("Category", request.CategoryName);
                htProps.Add("FromIP", request.FromIP);
                htProps.Add("Hits", request.Hits);
                htProps.Add("NonRef", request.NonReferral);
                htProps.Add("PayloadTypeIn", request.PayloadTypeIn);
                htProps.Add("PayloadTypeOut", request.PayloadTypeOut);
                htProps.Add("ServiceTypeIn", request.ServiceTypeIn);
                htProps.Add("ServiceTypeOut", request.ServiceTypeOut);
                htProps.Add("Site", request.SiteName);
                
                htProps.Add("AccessDate", request.AccessDate);
                htProps.Add("TimeFrom",request.TimeFrom);
                htProps.Add("TimeTo", request.TimeTo);
                htProps.Add("Username", request.UserName);
                htProps.Add("AccessFlag", 1);

                using (DBWriter dbWriter = new DBWriter(htProps))
                {
                    if (dbWriter.WritePropBagToDB() == false)
                    {
                        DebugHelper.LogWarning("Error writing request group to the DB. This may cause inconsistency in reports.", "DBCore");
                    }
                }
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }
        }

        public bool RecieveRequest(Hashtable htProps)
        {
            try
            {
                // The key joins, with no separator, the user name (or FromIP when the name is
                // blank or missing), Site, the two service types, the two payload types, NonRef
                // and the short date of Date, e.g. bob + s1 + 1 + 2 + 3 + 4 + 0 + the date text.
                StringBuilder sbKey = new StringBuilder();
                String userName = Convert.ToString(htProps["Username"]);
                if (userName.Trim().Equals(""))
                {
                    userName = Convert.ToString(htProps["FromIP"]);
                }
                sbKey.Append(userName);
                sbKey.Append(Convert.ToString(htProps["Site"]));
                sbKey.Append(Convert.ToString(htProps["ServiceTypeIn"]));
                sbKey.Append(Convert.ToString(htProps["ServiceTypeOut"]));
                sbKey.Append(Convert.ToString(htProps["PayloadTypeIn"]));
                sbKey.Append(Convert.ToString(htProps["PayloadTypeOut"]));
                sbKey.Append(Convert.ToString(htProps["NonRef"]));
                DateTime date = Convert.ToDateTime(htProps["Date"]);
                sbKey.Append(date.ToShortDateString());
                
                lock (requestList)
                {
                    Request obj = null;
                    if (requestList.TryGetValue(sbKey.ToString(), out obj))
                    {
                        // Merging sums the byte counts, counts one more hit and widens TimeFrom
                        // and TimeTo to cover both windows.
                        obj.BytesIn += Convert.ToUInt64(htProps["BytesIn"]);
                        obj.BytesOut += Convert.ToUInt64(htProps["BytesOut"]);
                        obj.Hits += 1;
                        DateTime timeFrom = Convert.ToDateTime(htProps["TimeFrom"]);
                        DateTime timeTo = Convert.ToDateTime(htProps["TimeTo"]);
                        
                        if (timeFrom < obj.TimeFrom)
                        {
                            obj.TimeFrom = timeFrom;
                        }
                        if (timeTo > obj.TimeTo)
                        {
                            obj.TimeTo = timeTo;
                        }
                        if (Convert.ToInt32(htProps["NonRef"]) == 1)
                            obj.NonReferral = 1;

                        // Refreshing LastUpdate postpones the idle flush, but the 30-minute age
                        // rule on TimeFrom still applies.
                        obj.LastUpdate = DateTime.Now;

                    }
                    else
                    {
                        obj = new Request(userName, Convert.ToString(htProps["Site"]), Convert.ToString(htProps["Category"]),
                            Convert.ToString(htProps["FromIP"]), Convert.ToInt64(htProps["Hits"]), Convert.ToUInt64(htProps["BytesIn"]),
                            Convert.ToUInt64(htProps["BytesOut"]), Convert.ToDateTime(htProps["TimeFrom"]), Convert.ToDateTime(htProps["TimeTo"]), 
                            date, Convert.ToInt32(htProps["ServiceTypeIn"]),
                            Convert.ToInt32(htProps["ServiceTypeOut"]),Convert.ToInt32(htProps["PayloadTypeIn"]),
                            Convert.ToInt32(htProps["PayloadTypeOut"]), Convert.ToInt32(htProps["NonRef"]));
                        requestList.Add(sbKey.ToString(), obj);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
                // Any conversion failure, such as an unparsable date or a negative byte count, is
                // logged and reported as false.
                return false;
            }
        }
    }
}
