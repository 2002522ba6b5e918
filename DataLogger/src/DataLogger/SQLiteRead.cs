/*
 * Reads SQL text keyed by id from the reader section of an XML document, opens two SQLite
 * connections and loads query results into named tables of one shared DataSet. The constructor
 * must run first: it fills the statement table and creates the five empty DataSet tables that the
 * Read methods fill and the Empty methods clear. ReadDB reads users, domains, user-domain rows and
 * categories in that order through the first connection; the blocked-access read is called on its
 * own and uses the second connection. Category strings are split into one row per name, and user
 * rows are reduced to one per name.
 */
using System;
using System.Collections.Generic;
using LANDETRO.WebMonitor.Common;
using System.Collections;
using System.Data;
using System.Data.SQLite;
using System.Xml;

namespace DataLogger
{
    public class SQLiteRead
    {
        /// <summary>
        /// Connection opened from sqlPath1; every Read method except ReadBlockedAccessTable queries
        /// through it.
        /// </summary>
        private SQLiteConnection mSQLConnection1;
        /// <summary>
        /// Connection opened from sqlPath2; only ReadBlockedAccessTable queries through it, and
        /// CloseConnection closes it after the first.
        /// </summary>
        private SQLiteConnection mSQLConnection2;
        /// <summary>
        /// Shared result set that callers read after the Read methods run; it stays null if either
        /// connection fails to open, because the constructor returns before creating it.
        /// </summary>
        public DataSet mDataSet;
        /// <summary>
        /// Maps each statement's id attribute to its SQL text; every Read method looks up one fixed
        /// key here, and a missing key yields null, so the ToString call throws inside the method's
        /// try and surfaces as its wrapped exception.
        /// </summary>
        private Hashtable mHashTable = new Hashtable();

        /// <summary>
        /// sqlDoc needs a root element sqlStatements with a reader child, whose element children
        /// hold the SQL statements; each path is appended unchanged after "Data Source=" to form a
        /// connection string.
        /// </summary>
        public SQLiteRead(XmlDocument sqlDoc, string sqlPath1, string sqlPath2)
        {
            DebugHelper.LogInfo("SQLite Read class constructor...", "ReportingDebug");

            DebugHelper.LogInfo("Loading reader part of the SQL statements...", "ReportingDebug");

            // The XmlDocument indexers pick the first child element with each name, so only the
            // first reader element is loaded.
            LoadKeyValuePairs(mHashTable, sqlDoc["sqlStatements"]["reader"]);

            DebugHelper.LogInfo("Loading reader part of the SQL statements... DONE", "ReportingDebug");

            // create a new SQLite connection to miner (weightdatav2.db3)
            try
            {
                mSQLConnection1 = new SQLiteConnection("Data Source=" + sqlPath1);
                mSQLConnection1.Open();
                DebugHelper.LogInfo("Opening SQLite connection to " + sqlPath1, "ReportingDebug");
            }
            catch (Exception e)
            {
                // A failure to open is logged and construction ends without throwing, leaving the
                // second connection and mDataSet unset.
                DebugHelper.LogError(e, "ReportingDebug");
                return;
            }

            // create a new SQLite connection to storage (weightdatastoragev2.db3)
            try
            {
                mSQLConnection2 = new SQLiteConnection("Data Source=" + sqlPath2);
                mSQLConnection2.Open();
                DebugHelper.LogInfo("Opening SQLite connection to " + sqlPath2, "ReportingDebug");
            }
            catch (Exception e2)
            {
                DebugHelper.LogError(e2, "ReportingDebug");
                return;
            }

            // Tables are added without columns; the first Fill into each one creates its columns
            // from the query's result.
            try
            {
                // returning a new dataset with all tables described below
                mDataSet = new DataSet();
                
                DebugHelper.LogInfo("Creating tables in DataSet...", "ReportingDebug");
                mDataSet.Tables.Add("users");
                mDataSet.Tables.Add("domains");
                mDataSet.Tables.Add("user_domain");
                mDataSet.Tables.Add("category");
                mDataSet.Tables.Add("blocked_access");
                DebugHelper.LogInfo("Creating tables in DataSet...DONE", "ReportingDebug");
            }
            catch (Exception e3)
            {
                DebugHelper.LogError(e3,"ReportingDebug");
                throw e3;
            }
        }

        /// <summary>
        /// reads all tables from database
        /// </summary>
        public void ReadDB()
        {
            // Each read adds to the same DataSet; ReadBlockedAccessTable is not part of this
            // sequence.
            ReadUserTable();
            ReadDomainTable();
            ReadUserDomainTable();
            ReadCateogryTable();
        }

        /// <summary>
        /// read the category table
        /// </summary>
        public void ReadCateogryTable()
        {
            // Runs select_category twice: the first Fill puts the raw rows into a temporary table,
            // and the second gives the category table the query's columns, after which its rows
            // are dropped so that only split names remain.
            try
            {
                DebugHelper.LogInfo("Reading Category table...", "ReportingDebug");

                using (SQLiteCommand selectCommand = mSQLConnection1.CreateCommand())
                {
                    selectCommand.CommandText = mHashTable["select_category"].ToString();
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(selectCommand))
                    {
                        // res counts the raw rows from the first Fill, not the category names
                        // added later.
                        int res = adapter.Fill(mDataSet, "category_temp");
                        adapter.Fill(mDataSet, "category");

                        // AcceptChanges after clearing leaves the table empty with no pending row
                        // states before the split names are added.
                        mDataSet.Tables["category"].Rows.Clear();
                        mDataSet.AcceptChanges();

                        DebugHelper.LogInfo("Number of records Added: " + res, "ReportingDebug");
                        DebugHelper.LogInfo("Changes have been accepted", "ReportingDebug");

                        foreach (DataRow row in mDataSet.Tables["category_temp"].Rows)
                        {
                            // Each raw value becomes one or more names; for example "News, Sports"
                            // adds the rows "News" and "Sports".
                            string[] categories = FilterCategoryField(row["category_name"].ToString());
                            // FilterCategoryField returns null when its parsing throws, and such a
                            // row adds nothing.
                            if (categories != null)
                            {
                                foreach (string category in categories)
                                {
                                    // Rows.Add with one value fills only the table's first column,
                                    // so the query's first column must be the one meant to hold
                                    // the name.
                                    mDataSet.Tables["category"].Rows.Add(category);
                                }
                            }
                        }

                        // Dropping the temporary table lets the next call create it again from
                        // scratch instead of appending to old rows.
                        mDataSet.Tables.Remove("category_temp");
                        mDataSet.AcceptChanges();
                    }
                }

                DebugHelper.LogInfo("Reading Category table...DONE", "ReportingDebug");
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw new Exception("An error occured while trying to read SQLite database. Rollback.");
            }
        }

        /// <summary>
        /// Fills user_domain, then sets siteDailyTotalTime on each row, so the query must return
        /// the columns servicetypein, payloadtypein, userRowID, siteRowID and siteDailyTotalTime,
        /// or the row indexer throws.
        /// </summary>
        public void ReadUserDomainTable()
        {
            try
            {
                SQLiteCommand urlSCCommand;
                SQLiteParameter urlSCParameter;

                DebugHelper.LogInfo("Reading User Domain table...", "ReportingDebug");
                using (SQLiteCommand selectCommand = mSQLConnection1.CreateCommand())
                {
                    selectCommand.CommandText = mHashTable["select_user_domain"].ToString();
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(selectCommand))
                    {
                        int res = adapter.Fill(mDataSet, "user_domain");
                        DebugHelper.LogInfo("Number of records Added: " + res, "ReportingDebug");
                        mDataSet.AcceptChanges();
                        foreach (DataRow urlSCRow in mDataSet.Tables["user_domain"].Rows)
                        {

                            // we want to fill the sitedailytottime column of "user_domain"

                            if (urlSCRow["servicetypein"].ToString().Equals("200")
                                && urlSCRow["payloadtypein"].ToString().Equals("1"))
                            {
                                // A new command per matching row carries that row's two parameter
                                // values and is disposed in the finally block even when the query
                                // fails.
                                urlSCCommand = mSQLConnection1.CreateCommand();
                                try
                                {
                                    urlSCCommand.CommandText = mHashTable["selectUserTimeOnSite"].ToString();
                                    // Both ids are bound as strings taken from the row.
                                    urlSCParameter = new SQLiteParameter("@userRowID", urlSCRow["userRowID"].ToString());
                                    urlSCCommand.Parameters.Add(urlSCParameter);
                                    urlSCParameter = new SQLiteParameter("@siteRowID", urlSCRow["siteRowID"].ToString());
                                    urlSCCommand.Parameters.Add(urlSCParameter);
                                    // ExecuteScalar returns the first column of the first result
                                    // row of selectUserTimeOnSite.
                                    urlSCRow["siteDailyTotalTime"] = urlSCCommand.ExecuteScalar();
                                }
                                finally
                                {
                                    if (urlSCCommand != null)
                                    {
                                        urlSCCommand.Dispose();
                                    }
                                }
                            }
                            else
                            {
                                // Every other row gets zero instead of a database lookup.
                                urlSCRow["siteDailyTotalTime"] = 0;
                            }

                        }
                        DebugHelper.LogInfo("Changes have been accepted.", "ReportingDebug");
                    }
                }

                DebugHelper.LogInfo("Reading User Domain table...DONE", "ReportingDebug");
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw new Exception("An error occured while trying to read SQLite database. Rollback.");
            }
        }

        /// <summary>
        /// Fill appends to any rows already in domains, so EmptyDomains is needed before reading
        /// again if the old rows must not stay.
        /// </summary>
        public void ReadDomainTable()
        {
            try
            {
                DebugHelper.LogInfo("Reading Domain table...", "ReportingDebug");

                using (SQLiteCommand selectCommand = mSQLConnection1.CreateCommand())
                {
                    selectCommand.CommandText = mHashTable["select_domain"].ToString();
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(selectCommand))
                    {
                        int res = adapter.Fill(mDataSet, "domains");
                        DebugHelper.LogInfo("Number of records Added: " + res, "ReportingDebug");
                        mDataSet.AcceptChanges();
                        DebugHelper.LogInfo("Changes have been accepted.", "ReportingDebug");
                    }
                }

                DebugHelper.LogInfo("Reading Domain table...DONE", "ReportingDebug");
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw new Exception("An error occured while trying to read SQLite database. Rollback.");
            }
        }

        /// <summary>
        /// Loads select_users and then keeps one row per name, taking the first row met with each
        /// name; for example names ann, bob, ann end up as ann, bob.
        /// </summary>
        public void ReadUserTable()
        {
            try
            {
                DebugHelper.LogInfo("Reading User table...", "ReportingDebug");

                using (SQLiteCommand selectCommand = mSQLConnection1.CreateCommand())
                {
                    selectCommand.CommandText = mHashTable["select_users"].ToString();
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(selectCommand))
                    {
                        int res = adapter.Fill(mDataSet, "users");
                        DebugHelper.LogInfo("Number of records Added: " + res, "ReportingDebug");
                        mDataSet.AcceptChanges();
                        DebugHelper.LogInfo("Changes have been accepted.", "ReportingDebug");
                        // the above execution could return duplicated user name
                        DataTable NewUserTable = new DataTable();
                        // The scratch table has only a name column, which is its primary key, so
                        // Rows.Contains is a key lookup and ImportRow copies only the name value
                        // from each kept row.
                        NewUserTable.Columns.Add(new DataColumn("name"));
                        NewUserTable.PrimaryKey = new DataColumn[] { NewUserTable.Columns["name"] };
                        foreach (DataRow user in mDataSet.Tables["users"].Rows)
                        {
                            if (!NewUserTable.Rows.Contains(user["name"].ToString()))
                            {
                                NewUserTable.ImportRow(user);
                            }
                        }
                        // After Clear and Merge, users holds the deduplicated rows; columns other
                        // than name are not in the scratch table, so they come back empty.
                        mDataSet.Tables["users"].Clear();
                        mDataSet.Tables["users"].Merge(NewUserTable);
                        // Marks the merged rows as unchanged.
                        mDataSet.AcceptChanges();
                    }
                }

                DebugHelper.LogInfo("Reading User table...DONE", "ReportingDebug");
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw new Exception("An error occured while trying to read SQLite database. Rollback.");
            }
        }

        /// <summary>
        /// Reads select_blockedaccess through the second connection into blocked_access; like the
        /// other reads, it appends to rows already present.
        /// </summary>
        public void ReadBlockedAccessTable()
        {
            try
            {
                DebugHelper.LogInfo("Reading Blocked Access table...", "ReportingDebug");

                using (SQLiteCommand selectCommand = mSQLConnection2.CreateCommand())
                {
                    selectCommand.CommandText = mHashTable["select_blockedaccess"].ToString();
                    using (SQLiteDataAdapter adapter = new SQLiteDataAdapter(selectCommand))
                    {
                        int res = adapter.Fill(mDataSet, "blocked_access");
                        DebugHelper.LogInfo("Number of records Added: " + res, "ReportingDebug");
                        mDataSet.AcceptChanges();
                        DebugHelper.LogInfo("Changes have been accepted.", "ReportingDebug");
                        
                    }
                }

                DebugHelper.LogInfo("Reading Blocked Access table...DONE", "ReportingDebug");
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw new Exception("An error occured while trying to read SQLite database. Rollback.");
            }
        }
        
        /// <summary>
        /// Adds one entry per element child, keyed by its id attribute with its inner text as
        /// value; comments and text nodes are skipped, and a repeated id makes Hashtable.Add throw,
        /// which is logged and rethrown as a general load error.
        /// </summary>
        public static void LoadKeyValuePairs(Hashtable hashTable, XmlElement xmlElement)
        {
            DebugHelper.LogInfo("Loading key pair values... loading sql statements for element" + xmlElement, "ReportingDebug");
            try
            {
                foreach (XmlNode node in xmlElement)
                {
                    XmlElement element = node as XmlElement;
                    if (element == null)
                    {
                        continue;
                    }
                    // load the key to value pair
                    hashTable.Add(element.GetAttribute("id"), element.InnerText);
                }
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw new Exception("Unable to load XML file. Failing....");
            }
        }

        /// <summary>
        /// discard all '<' ... '>' and '[' ... ']' text
        /// if the resulting value is empty then return a single value "Unknown" in the array
        /// if the first character is a coma (,) remove it and filter the string further, and if the last character is
        /// a coma remove it and filter the string further
        /// return the string as split by the coma character, trimed by whites spaces
        /// </summary>
        public static string[] FilterCategoryField(string category)
        {
            // Worked case: "<x>News, Sports" becomes ",News, Sports", loses its leading comma and
            // splits into "News" and "Sports". Only the first '<' and first '>' are found, and
            // Replace then swaps every copy of that exact span for a comma.
            int startIndex;
            int stopIndex;
            string tagToRemove;
            int sqStartIndex;
            int sqStopIndex;
            string sqTagToRemove;
            string[] categories;
            int idx;
            string[] resCategories;

            try
            {

                // The placeholder values "-" and "--" skip all parsing and map to the single name
                // "---".
                switch (category)
                {
                    case "-":
                    case "--":
                        resCategories = new string[] { "---" };
                        return resCategories;
                    default:
                        // do nothing here just continue with the parsing
                        break;
                }
                startIndex = category.IndexOf('<');
                if (startIndex != -1)
                {
                    // The span is taken from the first '<' to the first '>'; if '>' comes first,
                    // the length is negative, Substring throws, and the catch returns null.
                    stopIndex = category.IndexOf('>');
                    if (stopIndex != -1)
                    {
                        tagToRemove = category.Substring(startIndex, stopIndex - startIndex + 1);
                        category = category.Replace(tagToRemove, ",");
                    }
                }
                sqStartIndex = category.IndexOf('[');
                if (sqStartIndex != -1)
                {
                    sqStopIndex = category.IndexOf(']');
                    if (sqStopIndex != -1)
                    {
                        // Square brackets are handled the same way, once, after the angle-bracket
                        // pass.
                        sqTagToRemove = category.Substring(sqStartIndex, sqStopIndex - sqStartIndex + 1);
                        category = category.Replace(sqTagToRemove, ",");
                    }
                }

                // Trimming here removes spaces around the commas inserted by the replacements
                // before the empty and lone-comma checks; for example "[x]" becomes "," and maps
                // to "Unknown".
                category = category.Trim();
                if (category == "")
                {
                    resCategories = new string[] { "Unknown" };
                    return resCategories;
                }
                if (category.Equals(","))
                {
                    resCategories = new string[] { "Unknown" };
                    return resCategories;
                }

                // At most one leading and one trailing comma are removed; ",," is trimmed to ","
                // and then to an empty string, which splits into one empty name.
                if (category[0].Equals(','))
                {
                    category = category.Remove(0, 1);
                }

                if (category[category.Length - 1].Equals(','))
                {
                    category = category.Remove(category.Length - 1, 1);
                }

                // Empty pieces are kept, so "a,,b" gives "a", an empty string and "b".
                categories = category.Split(',');

                for (idx = 0; idx < categories.Length; idx++)
                {
                    categories[idx] = categories[idx].Trim();
                }

                return categories;
            }
            catch (Exception e)
            {
                // Any exception, including a null input reaching IndexOf, is logged and turns into
                // a null return that callers must check.
                DebugHelper.LogError(e, "ReportingDebug");
                return null;
            }
        }

        /// <summary>
        /// Each connection is closed only if it is not already closed; if the first Close throws,
        /// the second connection is left open and the error is rethrown.
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                DebugHelper.LogInfo("Closing connections...", "ReportingDebug");
                if (mSQLConnection1.State != System.Data.ConnectionState.Closed) { mSQLConnection1.Close(); }
                if (mSQLConnection2.State != System.Data.ConnectionState.Closed) { mSQLConnection2.Close(); }
                DebugHelper.LogInfo("Connections closed.", "ReportingDebug");
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e,"ReportingDebug");
                throw e;
            }
        }

        /// <summary>
        /// clear users
        /// </summary>
        public void EmptyUsers()
        {
            // Clear removes the rows outright, so a following Fill starts from an empty table
            // instead of appending to old users.
            try
            {
                DebugHelper.LogInfo("Clear users...", "ReportingDebug");
                mDataSet.Tables["users"].Clear();
                mDataSet.AcceptChanges();
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw e;
            }
        }

        /// <summary>
        /// clear category
        /// </summary>
        public void EmptyCategory()
        {
            try
            {
                DebugHelper.LogInfo("Clear category...", "ReportingDebug");
                // No AcceptChanges follows here, unlike EmptyUsers; Clear already removes the rows
                // rather than marking them deleted.
                mDataSet.Tables["category"].Clear();
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw e;
            }
        }

        /// <summary>
        /// clear domains
        /// </summary>
        public void EmptyDomains()
        {
            try
            {
                DebugHelper.LogInfo("Clear domains...", "ReportingDebug");
                // Clearing before ReadDomainTable keeps rows from a previous read out of the new
                // result.
                mDataSet.Tables["domains"].Clear();
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw e;
            }
        }

        /// <summary>
        /// clear user_domain
        /// </summary>
        public void EmptyUserDomain()
        {
            try
            {
                DebugHelper.LogInfo("Clear user_domain...", "ReportingDebug");
                // Clearing before ReadUserDomainTable keeps rows from a previous read out of the
                // new result.
                mDataSet.Tables["user_domain"].Clear();
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw e;
            }
        }

        /// <summary>
        /// clear blocked_access
        /// </summary>
        public void EmptyBlockedAccess()
        {
            try
            {
                DebugHelper.LogInfo("Clear blocked_access...", "ReportingDebug");
                // Clearing before ReadBlockedAccessTable keeps rows from a previous read out of
                // the new result.
                mDataSet.Tables["blocked_access"].Clear();
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "ReportingDebug");
                throw e;
            }
        }
    }
}
