using System;
using System.Collections;
using System.Data.SQLite;
using System.Data;
using System.Threading;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Our SQLite Data Access Layer for the quarantine DB
    /// </summary>
    public class Quarantine
    {
        /// <summary>
        /// Shared by every method of this instance and never reset, so the ten retries below are
        /// one budget for the whole object, not ten per call.
        /// </summary>
        int errorCount = 0;

        public Quarantine() { }

        /// <summary>
        /// Takes a filter to get the required data from the quarantine DB. The select uses paging internally as well.
        /// </summary>
        /// <param name="filter">Current filter type. The filter should always look like this: section_filter where section is today, yesteraday, thisweek, etc and filter is the rid for the thread</param>
        /// <param name="pageNumber">Page number that is last if we're browsing pages</param>
        /// <param name="dbPath">Path to the quarantine DB</param>
        /// <param name="itemsPerPage">Number of items to be shown per page</param>
        /// <param name="noOfPages">The number of pages the dataset has</param>
        /// <returns>The corresponding datatable</returns>
        public DataTable GetItemsByFilter(string filter, int pageNumber, string dbPath, int itemsPerPage, out int noOfPages)
        {
            noOfPages = 1;

            // Where in the whole dataset we currently are, ie filterparts[0] = section and filterparts[1] = rid for the current test thread
            string[] filterParts = filter.Split('_');
            DataTable dtQuarantine = new DataTable();
            try
            {
                // Build select command first
                string sSQL = "SELECT [rowid] as ID, [url] as URL, [ip], [user], [reason] as Reason, [inserted] as Time FROM [quarantine] WHERE [destruct] > '" + DateTime.Now.ToString("s") + "' AND rid = @Rid ";
                string rid = filterParts[1];
                // A section other than today, yesterday or thisweek adds no time condition, so
                // every unexpired row for the rid is returned.
                switch (filterParts[0])
                {
                    case "today":
                        // Dates are written with the sortable "s" format (yyyy-MM-ddTHH:mm:ss), so
                        // comparing them as text gives the same order as comparing times.
                        sSQL += "AND [inserted] > '" + DateTime.Today.ToString("s") + "'";
                        break;
                    case "yesterday":
                        // Yesterday runs from midnight a day ago up to, but not including, today's
                        // midnight.
                        sSQL += "AND [inserted] > '" + DateTime.Today.AddDays(-1).ToString("s") + "' AND [inserted] < '" + DateTime.Today.ToString("s") + "'";
                        break;
                    case "thisweek":
                        sSQL += "AND [inserted] > '" + DateTime.Today.AddDays(-7).ToString("s") + "'";
                        break;
                }

                // Pages are 1-based; page 3 with 20 items per page skips 40 rows, and pageNumber 0
                // would give a negative offset.
                sSQL += " ORDER BY inserted DESC limit " + itemsPerPage + " OFFSET " + (itemsPerPage * (pageNumber - 1));

                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    conn.Open();

                    SQLiteDataAdapter da = new SQLiteDataAdapter(sSQL, conn);
                    SQLiteParameter param = new SQLiteParameter("Rid");
                    param.Value = rid;
                    da.SelectCommand.Parameters.Add(param);
                    da.Fill(dtQuarantine);

                    // The count runs on the same open connection and uses the same section and rid
                    // rules as the select above.
                    noOfPages = GetNoOfPages(conn, filterParts, itemsPerPage);
                    // if the filter was preselected by selecting a page in the grid
                    if (noOfPages == 0)
                        noOfPages = 1;
                    // End of conn using
                    conn.Close();
                }

                // Add column to the datatable that shows users or IPs if no user is there: IPUser
                DataColumn dcIPUser = new DataColumn("IPUser");
                dtQuarantine.Columns.Add(dcIPUser);
                foreach (DataRow dRow in dtQuarantine.Rows)
                {
                    // The display column falls back to the IP when the user is empty, the same
                    // choice the approve methods use for access type.
                    if (dRow["user"].ToString().Equals(""))
                        dRow["IPUser"] = dRow["ip"];
                    else
                        dRow["IPUser"] = dRow["user"];

                    // Time is rewritten as text in the current culture's short date and time, so
                    // the column no longer holds the sortable form.
                    DateTime dtInserted = Convert.ToDateTime(dRow["Time"].ToString());
                    dRow["Time"] = dtInserted.ToShortDateString() + " " + dtInserted.ToShortTimeString();
                }
            }
            catch (SQLiteException ex)
            {
                // On a database error this waits 100 ms and calls itself again while the shared
                // budget of ten lasts, then only logs.
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    dtQuarantine = GetItemsByFilter(filter, pageNumber, dbPath, itemsPerPage, out noOfPages);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }

            return dtQuarantine;
        }

        /// <summary>
        /// Returns the number of items as per the current filter
        /// </summary>
        /// <param name="dbPath">Path to the quarantine DB</param>
        /// <param name="filter">Current filter. This should always have this form: section_threadFindingRID,
        /// that is filterpart[0] = section and filterpart[1] = rid</param>
        /// <returns>Int value for the number of items based on the current section and thread rid</returns>
        public int getQuarTotals(string dbPath, string filter)
        {
            int itemsCount = 0;
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    conn.Open();
                    // Where in the whole dataset we currently are, ie filterparts[0] = section and filterparts[1] = rid for the current test thread
                    string[] filterParts = filter.Split('_');
                    itemsCount = GetNoOfItemsByFilter(conn, filterParts);
                    conn.Close();
                }
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    itemsCount = getQuarTotals(dbPath, filter);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }

            return itemsCount;
        }

        /// <summary>
        /// Returns the number of all the items per the currently applied filter. This is used by the GetNoOfPages
        /// method to calculate the total number of pages
        /// </summary>
        /// <param name="conn">The already open SQLite connection</param>
        /// <param name="filterParts">Current filter. This should always have this form: section_threadFindingRID, 
        /// that is filterpart[0] = section and filterpart[1] = rid</param>
        /// <returns>Int value for the number of items based on the current section and thread rid</returns>
        private int GetNoOfItemsByFilter(SQLiteConnection conn, string[] filterParts)
        {
            // Stays 1 if the count query throws.
            int noOfItems = 1;
            try
            {
                // The time conditions appended below must match those in GetItemsByFilter, or the
                // page count will not agree with the rows paged.
                string sSQLCount = "SELECT Count([URL]) FROM quarantine WHERE rid = @Rid AND [destruct] > '" + DateTime.Now.ToString("s") + "'";
                string rid = filterParts[1];
                switch (filterParts[0])
                {
                    case "today":
                        sSQLCount += "AND [inserted] > '" + DateTime.Today.ToString("s") + "'";
                        break;
                    case "yesterday":
                        sSQLCount += "AND [inserted] > '" + DateTime.Today.AddDays(-1).ToString("s") + "' AND [inserted] < '" + DateTime.Today.ToString("s") + "'";
                        break;
                    case "thisweek":
                        sSQLCount += "AND [inserted] > '" + DateTime.Today.AddDays(-7).ToString("s") + "'";
                        break;
                }

                SQLiteCommand cmd = new SQLiteCommand(sSQLCount, conn);
                SQLiteParameter param = new SQLiteParameter("Rid");
                param.Value = rid;
                cmd.Parameters.Add(param);
                noOfItems = Convert.ToInt32(cmd.ExecuteScalar());
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    noOfItems = GetNoOfItemsByFilter(conn, filterParts);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }

            return noOfItems;
        }

        /// <summary>
        /// Returns the number of pages based on the total number of items and required items per page
        /// </summary>
        /// <param name="conn">The already open SQLite connection</param>
        /// <param name="filterParts">Current filter. This should always have this form: section_threadFindingRID, 
        /// that is filterpart[0] = section and filterpart[1] = rid</param>
        /// <param name="itemsPerPage">Current number of items per page requested</param>
        /// <returns>Number of pages for the given data and page items</returns>
        public int GetNoOfPages(SQLiteConnection conn, string[] filterParts, int itemsPerPage)
        {
            int noOfPages = 1;
            try
            {
                long totalNoOfItems = GetNoOfItemsByFilter(conn, filterParts);

                // Multiplying by 1.0 forces floating-point division; 45 items at 20 per page gives
                // 2.25, rounded up to 3 pages. Zero items gives 0.
                double fNoOfPages = totalNoOfItems * 1.0 / itemsPerPage;

                noOfPages = (int)Math.Ceiling(fNoOfPages);
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    noOfPages = GetNoOfPages(conn, filterParts, itemsPerPage);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }

            return noOfPages;
        }

        /// <summary>
        /// Approves or deletes a given item and depending on the approval specified by the
        /// flag adds it to the approved list
        /// </summary>
        /// <param name="itemId">The rid of the item to remove</param>
        /// <param name="quarDbPath">Path to the quarantine DB</param>
        /// <param name="dbPath">Path to the configuration DB</param>
        /// <param name="approveItem">Flag to specify if the item will be approved or not</param>
        public void ApproveDeleteItem(int itemId, string quarDbPath, string dbPath, bool approveItem)
        {
            try
            {
                // update the destruct date for this item so it will be removed form teh listview
                string sSQL = "UPDATE [quarantine] SET [destruct]='" + DateTime.Now.AddSeconds(-10).ToString("s") + "' WHERE [rowid] = " + itemId;
                using (SQLiteConnection connQuar = new SQLiteConnection("Data Source=" + quarDbPath + ";Version=3"))
                {
                    connQuar.Open();
                    SQLiteCommand cmdQuar = new SQLiteCommand(sSQL, connQuar);
                    cmdQuar.ExecuteNonQuery();

                    // Take item out of the quarantine, there wont be any thread associated with this item:
                    // we just need the url,user/IP and the reason why the item was blocked.
                    if (approveItem)
                    {
                        string strUser = "";
                        string strURL = "";
                        bool isIP = false;
                        // This select does not filter on destruct, so it still finds the row just
                        // expired above.
                        sSQL = "SELECT [url], [user], [ip] FROM [quarantine] WHERE [rowid]=" + itemId;
                        cmdQuar = new SQLiteCommand(sSQL, connQuar);
                        SQLiteDataReader dr = cmdQuar.ExecuteReader();
                        // rowid matches at most one row; if none matches, user and URL stay empty
                        // and an empty grant is still inserted.
                        while (dr.Read())
                        {                            
                            strURL = dr["url"].ToString();
                            // A user that is blank after trimming counts as no user, and the IP
                            // becomes the grant name.
                            if (dr["user"].ToString().Trim().Equals(""))
                            {
                                strUser = dr["ip"].ToString();
                                isIP = true;
                            }
                            else
                            strUser = dr["user"].ToString();
                        }
                        dr.Close();

                        // enter item into the approved list as per its type, no time restrictions
                        ApproveItem(dbPath, itemId, strUser, strURL, isIP);
                    }

                    connQuar.Close();
                }
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    ApproveDeleteItem(itemId, quarDbPath, dbPath, approveItem);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }
        }

        /// <summary>
        /// Approves a given item by taking it out of quarantine and putting it in the approved items list
        /// </summary>
        /// <param name="dbPath">Path to the ocnfiguration DB</param>
        /// <param name="itemID">Item rid</param>
        /// <param name="userIP">User or IP connected with the item, from the quarantine</param>
        /// <param name="url">URL for the item, from the quarantine</param>
        /// <param name="isIP">Flag to specify wether the item was sent for approval using an IP or not</param>
        private void ApproveItem(string dbPath, int itemID, string userIP, string url, bool isIP)
        {
            try
            {
                // Access type depends on whether the item in question got here by user or IP connection
                string accessType = "user";
                // grant_type is "ip" or "user"; it is built into the SQL text while the name and
                // domain go in as parameters.
                if (isIP)
                    accessType = "ip";

                #region Extract just domain from URL. Same is done in c++

                // remove 'http' bit from url, if given
                int nBegin = url.IndexOf("://");
                // With no "://" or ":\\" separator, nBegin becomes -3 so that nBegin + 3 starts
                // the host at index 0.
                if (nBegin == -1)
                {
                    nBegin = url.IndexOf(":\\\\");//UNC
                    if (nBegin == -1)
                        nBegin = -3;
                }

                // remove stuff after the dot's
                int nEnd = url.IndexOf('/', nBegin + 3);
                if (nEnd == -1)
                {
                    nEnd = url.IndexOf('\\', nBegin + 3);
                    if (nEnd == -1)
                        nEnd = url.Length;
                }

                // look for ':' but ignore 'http(s)' and '\\'
                int index = url.IndexOf(':', nBegin + 3,
                            nEnd - (nBegin + 3));
                if (index != -1)
                    nEnd = index;

                // get domain
                url = url.Substring(nBegin + 3, nEnd - (nBegin + 3));
                #endregion

                // approve item by putting it in the approved list
                string sSQL = "";
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    conn.Open();

                    // get the time limit:
                    double ttl = GetTempTTL(conn);

                    sSQL = "INSERT INTO [tb_WhitelistTempItems] ([grant_name], [grant_type], [access], [ttl]) " +
                                                    "VALUES (@User, '" + accessType + "', @URL, '" + DateTime.Now.AddHours(ttl).ToString("s") + "')";
                    SQLiteCommand cmd = new SQLiteCommand(sSQL, conn);
                    SQLiteParameter param = new SQLiteParameter("User");
                    param.Value = userIP;
                    cmd.Parameters.Add(param);

                    param = new SQLiteParameter("URL");
                    param.Value = url;
                    cmd.Parameters.Add(param);

                    cmd.ExecuteNonQuery();

                    conn.Close();
                }
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    ApproveItem(dbPath, itemID, userIP, url, isIP);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }
        }

        /// <summary>
        /// Returns hours to live for a item in the temp whitelist. The table has a 'ttl' field but the
        /// local version specifies total hours instead of a datetime to add hours too
        /// </summary>
        /// <param name="conn">An already open connection to the configuration DB</param>
        /// <returns>Double value specifying the hours the item will live for in the temp whitelist</returns>
        private double GetTempTTL(SQLiteConnection conn)
        {
            double hoursLeft = 52;
            try
            {
                string sSQL = "SELECT [Value] FROM [Config] WHERE [Item]='General_Temp_Whitelist_Hours'";
                SQLiteCommand cmd = new SQLiteCommand(sSQL, conn);
                hoursLeft = Convert.ToDouble(cmd.ExecuteScalar());
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    hoursLeft = GetTempTTL(conn);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }

            return hoursLeft;
        }

        /// <summary>
        /// Approves or deletes all the items in the given filter on the current page.
        /// </summary>
        /// <param name="dbPath">Path to the quarantine DB</param>
        /// <param name="configDbPath">Path to the configuration DB</param>
        /// <param name="filterID">The rid of the test thread in which the item will be removed</param>
        /// <param name="timeFilter">Time frame applied as time filter on the quarantine dataset</param>
        /// <param name="isApproveAll">If this is true then it'll also send the urls to the temp whitelist,
        /// whereas if it is false it'll just delete all the items that match the filter given</param>
        public void ApproveDeleteAllItems(string dbPath, string configDbPath, string filterID, string timeFilter, bool isApproveAll)
        {
            try
            {
                // Build select to get the items first
                string sSQL = "SELECT [rowid] as ID, [url] as URL, [ip], [user], [reason] as Reason, [inserted] as Time FROM [quarantine] WHERE [destruct] > '" + DateTime.Now.ToString("s") + "' AND rid = @Rid ";
                // Takes the section on its own, not a section_rid string; the conditions must
                // match GetItemsByFilter so the same rows are acted on.
                switch (timeFilter)
                {
                    case "today":
                        sSQL += "AND [inserted] > '" + DateTime.Today.ToString("s") + "'";
                        break;
                    case "yesterday":
                        sSQL += "AND [inserted] > '" + DateTime.Today.AddDays(-1).ToString("s") + "' AND [inserted] < '" + DateTime.Today.ToString("s") + "'";
                        break;
                    case "thisweek":
                        sSQL += "AND [inserted] > '" + DateTime.Today.AddDays(-7).ToString("s") + "'";
                        break;
                }

                // The rows are read into a table first so their URLs and users are still at hand
                // after they are expired.
                DataTable dtItems = new DataTable();
                using (SQLiteConnection connQuar = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    connQuar.Open();
                    SQLiteDataAdapter da = new SQLiteDataAdapter(sSQL, connQuar);
                    SQLiteParameter param = new SQLiteParameter("Rid");
                    param.Value = filterID;
                    da.SelectCommand.Parameters.Add(param);
                    da.Fill(dtItems);

                    // update the destruct date for all theses items so they will be removed form the listview
                    foreach(DataRow dRow in dtItems.Rows)
                    {
                        sSQL = "UPDATE [quarantine] SET [destruct]='" + DateTime.Now.AddSeconds(-10).ToString("s") + "' WHERE [rowid] = " + dRow["ID"];
                        SQLiteCommand cmdQuar = new SQLiteCommand(sSQL, connQuar);
                        cmdQuar.ExecuteNonQuery();
                    }

                    // Take items out of the quarantine, there wont be any thread associated with these items:
                    // we just need the urls,users/IPs and the reason why the items were blocked.
                    if (isApproveAll)
                    {
                        // Runs while the quarantine connection is still open and uses its own
                        // connection to the configuration database.
                        ApproveAll(dtItems, configDbPath);
                    }
                    connQuar.Close();
                }
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    ApproveDeleteAllItems(dbPath, configDbPath, filterID, timeFilter, isApproveAll);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }
        }

        /// <summary>
        /// Approves all items in the given datatable by getting the urls from it and sending
        /// them to the approved list
        /// </summary>
        /// <param name="dtItems">DataTable with all the required urls, users/IPs and reasons</param>
        /// <param name="dbPath">Path to thee configuration db</param>
        private void ApproveAll(DataTable dtItems, string dbPath)
        {
            try
            {
                string url = "";
                string sSQL = "";
                string accessType = "user";
                string userIP = "";

                // again remove stuff we don't need from url
                #region Extract just domain from URL. Same is done in c++
                int nBegin = 0;
                int nEnd = 0;
                int index = 0;
                #endregion

                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    conn.Open();

                    // get the time limit:
                    double ttl = GetTempTTL(conn);

                    // Columns used here are URL, user and ip, as aliased by the select in
                    // ApproveDeleteAllItems.
                    foreach (DataRow dRow in dtItems.Rows)
                    {
                        // extract domain from the url of this item
                        url = dRow["URL"].ToString();
                        #region Actual extract
                        // remove 'http' bit from url, if given
                        nBegin = url.IndexOf("://");
                        if (nBegin == -1)
                        {
                            nBegin = url.IndexOf(":\\\\");//UNC
                            if (nBegin == -1)
                                nBegin = -3;
                        }
                        

                        // remove stuff after the dot's
                        nEnd = url.IndexOf('/', nBegin + 3);
                        if (nEnd == -1)
                        {
                            nEnd = url.IndexOf('\\', nBegin + 3);
                            if (nEnd == -1)
                                nEnd = url.Length;
                        }

                        // look for ':' but ignore 'http(s)'  and '\\'
                        index = url.IndexOf(':', nBegin + 3,
                                    nEnd - (nBegin + 3));
                        if (index != -1)
                            nEnd = index;

                        // get domain
                        url= url.Substring(nBegin + 3, nEnd - (nBegin + 3));
                        #endregion


                        // determine accesstype
                        if (dRow["user"].ToString().Trim().Equals(""))
                        {
                            accessType = "ip";
                            userIP = dRow["ip"].ToString();
                        }
                        else
                        {
                            accessType = "user";
                            userIP = dRow["user"].ToString();
                        }

                        // add the item to the temp whitelist
                        sSQL = "INSERT INTO [tb_WhitelistTempItems] ([grant_name], [grant_type], [access], [ttl]) " +
                                                    "VALUES (@User, '" + accessType + "', @URL, '" + DateTime.Now.AddHours(ttl).ToString("s") + "')";

                        SQLiteCommand cmd = new SQLiteCommand(sSQL, conn);
                        SQLiteParameter param = new SQLiteParameter("User");
                        param.Value = userIP;
                        cmd.Parameters.Add(param);

                        param = new SQLiteParameter("URL");
                        param.Value = url;
                        cmd.Parameters.Add(param);

                        cmd.ExecuteNonQuery();
                    }

                    conn.Close();
                }
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    ApproveAll(dtItems, dbPath);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }
        }

        /// <summary>
        /// Get an item based on its given ID
        /// </summary>
        /// <param name="dbPath">Path to the quarantine DB</param>
        /// <param name="itemID">The item rid specified by the user</param>
        /// <returns>A hashtable with the values for the url, ip,
        /// user and reason of the blocking plus inserted date</returns>
        public Hashtable GetItemByID(string dbPath, int itemID)
        {
            Hashtable htValues = new Hashtable();
            try
            {
                // build sql to get all the data for the given ID
                string sSQL = "SELECT [rowid], [url], [ip], [user], [reason], [inserted] FROM [quarantine] WHERE [rowid]=" + itemID;

                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    conn.Open();

                    SQLiteCommand cmd = new SQLiteCommand(sSQL, conn);
                    SQLiteDataReader dr = cmd.ExecuteReader();

                    // The first row is read without checking that it exists; a missing rowid makes
                    // the field reads throw.
                    dr.Read();
                    htValues.Add("url", dr["url"].ToString());
                    htValues.Add("ip", dr["ip"].ToString());
                    htValues.Add("user", dr["user"].ToString());
                    htValues.Add("reason", dr["reason"].ToString());
                    htValues.Add("inserted", dr["inserted"].ToString());

                    dr.Close();
                    conn.Close();
                }


            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    htValues = GetItemByID(dbPath, itemID);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                }
            }


            return htValues; 
        }

    }//end of class
}
