/*
 * Reads two kinds of SQLite log files and hands their rows to DBWriter as Hashtables keyed by the
 * column names the writer expects. ProcessHistoryDB runs a grouped query over the access, sites
 * and users tables, retrying without nonreferral when the first query fails, and ReadHistoryDB
 * maps each result row through CreateHtPropsForAccess. ProcessActionDB reads access_event rows and
 * maps each through CreateHtPropsForBlocked. Both paths write their list whenever it reaches its
 * batch size, close the SQLite connection, then write whatever is left. Errors are logged through
 * DebugHelper rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SQLite;

namespace DBCore
{
    /// <summary>
    /// Holds no state between calls: each Process method owns its connection and batch list, so one
    /// instance can process several files in turn.
    /// </summary>
    public class SqliteReader
    {
        /// <summary>
        /// Batch size for history rows: once the list holds this many mapped rows it is written and
        /// cleared, which keeps memory bounded for large files.
        /// </summary>
        private const int HIST_MAX_COUNT = 200;
        /// <summary>
        /// The same batch limit for blocked-event rows in ProcessActionDB.
        /// </summary>
        private const int BLOCK_MAX_COUNT = 200;

        /// <summary>
        /// dbDate supplies the calendar day for every row, because the file stores only time slots;
        /// it becomes AccessDate in each mapped row.
        /// </summary>
        public void ProcessHistoryDB(string dbPath, DateTime dbDate)
        {

            // Created before the try so the finally block can close and dispose it whatever fails,
            // including Open itself.
            SQLiteConnection myconn = new SQLiteConnection();
            // Shared with ReadHistoryDB, which writes and clears it in batches; whatever is left
            // after reading is written at the end of this method.
            List<Hashtable> htList1 = new List<Hashtable>();
            try
            {
                DebugHelper.LogInfo("Processing history : " + dbPath, "DBCore"); 
                myconn.ConnectionString = "Data Source=" + dbPath + ";Version=3";

                myconn.Open();
                try
                {
                    // Each result row is one site, user and five-minute timeslot: counts and bytes
                    // are summed over the group and lifetime takes the largest value. For example,
                    // two access rows for one user and site in slot 100 with counts 3 and 4 give
                    // hits 7.
                    string query2 = "SELECT users.name as username, sites.name as sitename, sites.siteinfo as siteinfo, sites.surftime as sst, users.surftime as ust, sites.nonreferral as nonreferral, access.timeslot as timeslot, access.servicetypein as servicetypein, access.servicetypeout as servicetypeout, access.payloadtypein as payloadtypein, access.payloadtypeout as payloadtypeout, sum(access.[count]) as hits, sum(access.bytesin) as bytesin, sum(access.bytesout) as bytesout, max(access.lifetime) as lifetime " +
                             "FROM access, sites, users " +
                             "WHERE access.userROWID = users.rowid AND sites.rowid = access.siteROWID " +
                             "GROUP BY access.siteROWID, access.userROWID, access.timeslot; ";

                    using (SQLiteCommand dbCmd2 = new SQLiteCommand(query2, myconn))
                    {
                        using (SQLiteDataReader reader = dbCmd2.ExecuteReader())
                        {
                            // true tells the reader that the nonreferral column is present.
                            ReadHistoryDB(reader, true, htList1, dbDate); 
                        }
                    }
                }
                catch (SQLiteException)
                {
                   
                    // version 4 history does not have the nonreferral column
                    string query2 = "SELECT users.name as username, sites.name as sitename, sites.siteinfo as siteinfo, sites.surftime as sst, users.surftime as ust, access.timeslot as timeslot, access.servicetypein as servicetypein, access.servicetypeout as servicetypeout, access.payloadtypein as payloadtypein, access.payloadtypeout as payloadtypeout, sum(access.[count]) as hits, sum(access.bytesin) as bytesin, sum(access.bytesout) as bytesout, max(access.lifetime) as lifetime " +
                             "FROM access, sites, users " +
                             "WHERE access.userROWID = users.rowid AND sites.rowid = access.siteROWID " +
                             "GROUP BY access.siteROWID, access.userROWID, access.timeslot; ";
                    // Any SQLiteException from the first attempt lands here, not only a missing
                    // column. This query yields the same columns minus nonreferral, and false
                    // makes the reader store 1 in its place.
                    using (SQLiteCommand dbCmd2 = new SQLiteCommand(query2, myconn))
                    {
                        using (SQLiteDataReader reader = dbCmd2.ExecuteReader())
                        {
                            ReadHistoryDB(reader, false, htList1, dbDate);
                        }
                    }

                }
                DebugHelper.LogInfo("Processing history : " + dbPath + " DONE", "DBCore"); 
            }
            catch (Exception ex)
            {
                // Failures in opening the file or running either query are logged and swallowed;
                // rows gathered before the failure are still written below.
                DebugHelper.LogError(ex, "DBCore"); 
            }
            finally
            {
                // Close only when the connection is open, since Open may have thrown; Dispose runs
                // either way.
                if (myconn.State == System.Data.ConnectionState.Open)
                {
                    myconn.Close();
                }
                myconn.Dispose();
            }

            // The remainder is written only after the connection is closed. An empty list skips
            // the writer entirely.
            if (htList1.Count > 0)
            {
                try
                {
                    // The using covers only the write. Clear runs after the writer is disposed and
                    // is skipped if the write or the disposal throws.
                    using (DBWriter conn = new DBWriter()) 
                    conn.WritePropBagListToDB(htList1);
                    htList1.Clear();
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "DBCore"); 
                }
            }
        }

        /// <summary>
        /// Column ordinals are resolved once before the loop, so a missing column throws out of
        /// this method to the caller instead of failing row by row. htList is appended to in place
        /// and may be written and cleared several times during the loop.
        /// </summary>
        private void ReadHistoryDB(SQLiteDataReader dr, bool isWMon5, List<Hashtable> htList, DateTime dbDate)
        {
            Hashtable htProps;
            int uOrdinal = dr.GetOrdinal("username");
            int sOrdinal = dr.GetOrdinal("sitename");
            int xOrdinal = dr.GetOrdinal("siteinfo");
            // Stays 0 and is never read when isWMon5 is false, because the fallback query has no
            // nonreferral column.
            int x2Ordinal = 0;
            if (isWMon5)
            {
                x2Ordinal = dr.GetOrdinal("nonreferral");
            }
            int tiOrdinal = dr.GetOrdinal("timeslot");
            int stiOrdinal = dr.GetOrdinal("servicetypein");
            int stoOrdinal = dr.GetOrdinal("servicetypeout");
            int ptiOrdinal = dr.GetOrdinal("payloadtypein");
            int ptoOrdinal = dr.GetOrdinal("payloadtypeout");
            int hitsOrdinal = dr.GetOrdinal("hits");
            int biOrdinal = dr.GetOrdinal("bytesin");
            int boOrdinal = dr.GetOrdinal("bytesout");
            int lOrdinal = dr.GetOrdinal("lifetime");
            int sstOrdinal = dr.GetOrdinal("sst");
            int ustOrdinal = dr.GetOrdinal("ust");

            while (dr.Read())
            {
                // Per-row try: a row that fails to map or convert is logged and skipped, and
                // reading carries on with the next row.
                try
                {
                    htProps = new Hashtable();
                    htProps.Add("username", dr[uOrdinal]);
                    htProps.Add("sitename", dr[sOrdinal]);
                    htProps.Add("siteinfo", dr[xOrdinal]);
                    if (isWMon5)
                    {
                        htProps.Add("nonreferral", dr[x2Ordinal]);
                    }
                    else
                    {
                        // Older files have no nonreferral data, so each of their rows is stored
                        // with 1.
                        htProps.Add("nonreferral", 1);
                    }
                    htProps.Add("timeslot", dr[tiOrdinal]);
                    htProps.Add("servicetypein", dr[stiOrdinal]);
                    htProps.Add("servicetypeout", dr[stoOrdinal]);
                    htProps.Add("payloadtypein", dr[ptiOrdinal]);
                    htProps.Add("payloadtypeout", dr[ptoOrdinal]);
                    htProps.Add("hits", dr[hitsOrdinal]);
                    htProps.Add("bytesin", dr[biOrdinal]);
                    htProps.Add("bytesout", dr[boOrdinal]);
                    htProps.Add("lifetime", dr[lOrdinal]);
                    htProps.Add("sst", dr[sstOrdinal]);
                    htProps.Add("ust", dr[ustOrdinal]);

                    if (htProps != null)
                    {
                        // Only the mapped access row is kept; the raw htProps is dropped.
                        htList.Add(CreateHtPropsForAccess(htProps, dbDate));
                        // With a limit of 200, the 200th row triggers a write of all 200 rows and
                        // the list starts empty again. If the write throws, the list is not
                        // cleared, so each following row makes another attempt with the larger
                        // list.
                        if (htList.Count >= HIST_MAX_COUNT)
                        {
                            try
                            {
                                using (DBWriter conn = new DBWriter())
                                conn.WritePropBagListToDB(htList);
                                htList.Clear();
                            }
                            catch (Exception ex)
                            {
                                DebugHelper.LogError(ex, "DBCore"); 
                            }
                        }                        
                    }
                   
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "DBCore"); 
                }
            } 
        }


        /// <summary>
        /// Maps one grouped history row to the writer's access columns. timeslot counts five-minute
        /// steps from midnight and lifetime counts five-minute steps after that. Both times are
        /// rendered as text on the default DateTime's date, not on dt.
        /// </summary>
        public Hashtable CreateHtPropsForAccess(Hashtable htProps, DateTime dt)
        {
            // Convert.ToInt32 throws on a DBNull value, and ReadHistoryDB catches that as a failed
            // row.
            int timeSlot = Convert.ToInt32(htProps["timeslot"]);
            DateTime timeFromDateTime = new System.DateTime();
            // Example: timeslot 100 is 500 minutes, which is 08:20. Slot 288 or higher rolls past
            // midnight into the next day of year 1.
            timeFromDateTime = timeFromDateTime.AddMinutes(timeSlot * 5);
            // ToString uses the current culture and includes the year-1 date, so the stored text
            // depends on the machine's regional settings.
            object timeFrom = timeFromDateTime.ToString();
            int lifetime = Convert.ToInt32(htProps["lifetime"]);
            // Example: lifetime 3 adds 15 minutes, so the row above ends at 08:35.
            lifetime *= 5;
            timeFromDateTime =  timeFromDateTime.AddMinutes(lifetime);
            object timeTo = timeFromDateTime.ToString();

            Hashtable htPropsForAccess = new Hashtable();
            // History rows carry flag "2" and an empty FromIP; blocked-event rows built below use
            // "0".
            htPropsForAccess.Add("AccessFlag", "2");
            htPropsForAccess.Add("Username", htProps["username"]);
            htPropsForAccess.Add("FromIP", "");
            htPropsForAccess.Add("Site", htProps["sitename"]);
            htPropsForAccess.Add("NonRef", htProps["nonreferral"]);
            htPropsForAccess.Add("ServiceTypeIn", htProps["servicetypein"]);
            htPropsForAccess.Add("ServiceTypeOut", htProps["servicetypeout"]);
            htPropsForAccess.Add("PayloadTypeIn", htProps["payloadtypein"]);
            htPropsForAccess.Add("PayloadTypeOut", htProps["payloadtypeout"]);
            htPropsForAccess.Add("Category", htProps["siteinfo"]);
            // The day comes only from dt, formatted with the current culture's short date pattern.
            htPropsForAccess.Add("AccessDate", dt.ToShortDateString());
            htPropsForAccess.Add("BytesIn", htProps["bytesin"]);
            htPropsForAccess.Add("BytesOut", htProps["bytesout"]);
            htPropsForAccess.Add("SiteTotalTime", htProps["sst"]);
            htPropsForAccess.Add("UserTotalTime", htProps["ust"]);
            htPropsForAccess.Add("Hits", htProps["hits"]);
            htPropsForAccess.Add("TimeFrom", timeFrom);
            htPropsForAccess.Add("TimeTo", timeTo);

            return htPropsForAccess;
        }


        /// <summary>
        /// Follows the same steps as ProcessHistoryDB but over the access_event table and with no
        /// fallback query. If any listed column is missing, the query throws, the error is logged
        /// at the outer catch and nothing is written.
        /// </summary>
        public void ProcessActionDB(string dbPath, DateTime dbDate)
        {
            DebugHelper.LogInfo("Processing history : " + dbPath, "DBCore"); 

            List<Hashtable> htList2 = new List<Hashtable>();

            SQLiteConnection myconn = new SQLiteConnection();

            try
            {
                myconn.ConnectionString = "Data Source=" + dbPath + ";Version=3";
                Hashtable htProps;

                string query = "SELECT action, url, domain, category, user, ip, description, descriptionshort, mimetype, realtype, downloadControl, kaspersky, bitdefender, norman, webgrade, antiphishing, timeinday FROM access_event;";
      
                myconn.Open();
                using (SQLiteCommand dbCmd = new SQLiteCommand(query, myconn))
                using (SQLiteDataReader dr = dbCmd.ExecuteReader())
                {
                    // This try wraps the whole loop, so unlike the history path a failure on one
                    // row stops reading the rest of the file. Rows already queued are still
                    // written after the connection closes.
                    try
                    {
                        int action = dr.GetOrdinal("action");
                        int url = dr.GetOrdinal("url");
                        int domain = dr.GetOrdinal("domain");
                        int category = dr.GetOrdinal("category");
                        int user = dr.GetOrdinal("user");
                        int ip = dr.GetOrdinal("ip");
                        int description = dr.GetOrdinal("description");
                        int descriptionshort = dr.GetOrdinal("descriptionshort");
                        int mimetype = dr.GetOrdinal("mimetype");
                        int realtype = dr.GetOrdinal("realtype");
                        int downloadContol = dr.GetOrdinal("downloadControl");
                        int kaspersky = dr.GetOrdinal("kaspersky");
                        int bitdefender = dr.GetOrdinal("bitdefender");
                        int norman = dr.GetOrdinal("norman");
                        int webGrade = dr.GetOrdinal("webgrade");
                        int antiphishing = dr.GetOrdinal("antiphishing");
                        int timeinday = dr.GetOrdinal("timeinday");
                        
                        while (dr.Read())
                        {
                            htProps = new Hashtable();
                            htProps.Add("action", dr[action]);
                            htProps.Add("url", dr[url]);
                            htProps.Add("domain", dr[domain]); 
                            htProps.Add("category", dr[category]);
                            htProps.Add("user", dr[user]);
                            htProps.Add("ip", dr[ip]);
                            htProps.Add("description", dr[description]);
                            htProps.Add("descriptionshort", dr[descriptionshort]);
                            htProps.Add("mimetype", dr[mimetype]);
                            htProps.Add("realtype", dr[realtype]);
                            htProps.Add("downloadControl", dr[downloadContol]);
                            htProps.Add("kaspersky", dr[kaspersky]);
                            htProps.Add("bitdefender", dr[bitdefender]);
                            htProps.Add("norman", dr[norman]);
                            htProps.Add("webgrade", dr[webGrade]);
                            htProps.Add("antiphishing", dr[antiphishing]);
                            htProps.Add("timeinday", dr[timeinday]);

                            if (htProps != null)
                            {
                                
                                htList2.Add(CreateHtPropsForBlocked(htProps, dbDate));
                                // Written every 200 rows, as in ReadHistoryDB; a failed write
                                // leaves the list uncleared, and the write is attempted again on
                                // each later row.
                                if (htList2.Count >= BLOCK_MAX_COUNT)
                                {
                                    try
                                    {
                                        using (DBWriter conn = new DBWriter())
                                        conn.WritePropBagListToDB(htList2);
                                        htList2.Clear();
                                    }
                                    catch (Exception ex)
                                    {
                                        DebugHelper.LogError(ex, "DBCore"); 
                                    }
                                }      
                            }                    
                            
                        }
                    }
                    catch (Exception ex)
                    {
                        DebugHelper.LogError(ex, "DBCore"); 
                    }
                }
                DebugHelper.LogInfo("Processing history : " + dbPath + " DONE", "DBCore"); 
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore"); 
            }
            finally
            {
                if (myconn.State == System.Data.ConnectionState.Open)
                {
                    myconn.Close();
                }
                myconn.Dispose();
            }

            // The remainder is written after the connection is closed; it holds fewer than 200
            // rows when every batch write succeeded.
            if (htList2.Count > 0) 
            {
                try
                {
                    using (DBWriter conn = new DBWriter())
                    conn.WritePropBagListToDB(htList2);
                    htList2.Clear();
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "DBCore"); 
                }
            }
        }


        /// <summary>
        /// Maps one access_event row to the writer's blocked-event columns, choosing a single
        /// policy type from the filter flags.
        /// </summary>
        public Hashtable CreateHtPropsForBlocked(Hashtable htProps, DateTime dt)
        {

            Hashtable htPropsForBlocked = new Hashtable();

            // defaults
            object accessFlag = "0";
            object username = htProps["user"];
            object ip = htProps["ip"];
            object url = htProps["url"];
            object category = "Unknown";
            // DBNull.ToString() returns an empty string, so a null or blank category becomes
            // "Unknown".
            if (!htProps["category"].ToString().Trim().Equals(""))
            {
                category = htProps["category"];
            }
            object action = htProps["action"];
            object mimeType = htProps["mimetype"];
            object realType = htProps["realtype"];
            // timeinday holds the time as HHMMSS digits without leading zeros: 93005 pads to
            // "093005" and gives 09:30:05 on dt's date. A DBNull value pads to "000000", which is
            // midnight. An out-of-range part such as hour 25 makes the DateTime constructor throw.
            string timeInDay = htProps["timeinday"].ToString();
            timeInDay = timeInDay.PadLeft(6, '0');
            object date = new DateTime(dt.Year, dt.Month, dt.Day, Convert.ToInt32(timeInDay.Substring(0, 2)), Convert.ToInt32(timeInDay.Substring(2, 2)), Convert.ToInt32(timeInDay.Substring(4, 2)));
            // A row flagged by none of the four filters gets a type no engine maps to, so it is
            // stored without an engine row instead of failing its whole batch.
            object policyType = -1;
            object policyName = "";
            object avReason =  "";
            object bitDefender = 0;
            object norman = 0;
            object kaspersky = 0;
            
            // The first flag above zero wins, checked in this order: antiphishing, webgrade,
            // downloadControl, then any antivirus engine. Example: webgrade 2 with kaspersky 1
            // gives WebGrade, and the kaspersky value is not copied because the antivirus branch
            // never runs.
            if (Convert.ToInt32(htProps["antiphishing"])>0)
            {
                policyName = htProps["description"];
                policyType = (int)PolicyType.AntiPhishing;
            }
            else if (Convert.ToInt32(htProps["webgrade"]) > 0)
            {
                policyName = htProps["description"];
                policyType = (int)PolicyType.WebGrade;
            }
            else if (Convert.ToInt32(htProps["downloadControl"]) > 0)
            {
                policyName = htProps["description"];
                policyType = (int)PolicyType.DownloadControl;
            }
            else if ((Convert.ToInt32(htProps["kaspersky"]) > 0) || (Convert.ToInt32(htProps["norman"]) > 0) || (Convert.ToInt32(htProps["bitdefender"]) > 0) )
            {
                // Only engines with a positive value are copied; the others keep 0. In this branch
                // the description goes to AvReason, and PolicyName gets a fixed text.
                policyName = "AntiVirus Policy";
                avReason = htProps["description"];
                policyType = (int)PolicyType.AntiVirus;
                if (Convert.ToInt32(htProps["kaspersky"]) > 0)
                {
                    kaspersky = htProps["kaspersky"];
                }
                if (Convert.ToInt32(htProps["norman"]) > 0)
                {
                    norman = htProps["norman"];
                }
                if (Convert.ToInt32(htProps["bitdefender"]) > 0)
                {
                    bitDefender = htProps["bitdefender"];
                }

            }
            
            
            htPropsForBlocked.Add("AccessFlag", accessFlag);
            htPropsForBlocked.Add("Username", username);
            htPropsForBlocked.Add("FromIP", ip);
            // Site takes the event's domain, as history rows take their site name; FullSite keeps
            // the full url.
            htPropsForBlocked.Add("Site", htProps["domain"]);
            htPropsForBlocked.Add("FullSite", url);
            htPropsForBlocked.Add("Category", category);
            htPropsForBlocked.Add("Action", action);
            htPropsForBlocked.Add("AvReason", avReason);
            htPropsForBlocked.Add("MimeType", mimeType);
            htPropsForBlocked.Add("RealType", realType);
            // Date is stored as a DateTime object, whereas history rows pass their times as
            // strings.
            htPropsForBlocked.Add("Date", date);
            htPropsForBlocked.Add("PolicyName", policyName);
            htPropsForBlocked.Add("PolicyType", policyType);
            htPropsForBlocked.Add("Norman", norman);
            htPropsForBlocked.Add("Kaspersky", kaspersky);
            htPropsForBlocked.Add("BitDefender", bitDefender);

            
            return htPropsForBlocked;
        }
    }
}
