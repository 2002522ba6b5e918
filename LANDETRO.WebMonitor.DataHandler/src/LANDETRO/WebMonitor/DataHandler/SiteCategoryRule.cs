/*
 * Reads and rewrites the url lists stored for one rule in a SQLite file: the Blacklist methods use
 * the scrule_allowed table and the Whitelist methods use scrule_denied, with rows keyed by ruleid.
 * Every method first checks that the file at dbPath exists; if it does not, the method logs a
 * warning and does nothing, or returns null. The DataTable save overloads open one connection and
 * start a transaction, delete the rule's rows, then reinsert each url through the
 * connection-taking overloads, which rethrow errors so the whole save fails. The other single-item
 * methods use their own connection per call and only log errors.
 */
using System;
using System.Data;
using System.Data.SQLite;

using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory.Base;
using DebugHelper = LANDETRO.WebMonitor.DataFactory.Base.DebugHelper;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// dbPath and ruleID are set once in the constructor and have no setters, so an instance always
    /// works on one file and one rule id.
    /// </summary>
    public class SiteCategoryRule
    {
        /// <summary>
        /// The trimmed path is checked with File.Exists before every operation and is also placed
        /// in each connection string as the Data Source.
        /// </summary>
        private string dbPath = String.Empty;
        private string ruleID = String.Empty;

        public string DatabasePath
        {
            get { return dbPath; }
        }

        public string RuleID
        {
            get { return ruleID; }
        }

        /// <summary>
        /// Both arguments are trimmed, so surrounding spaces never reach the database; a null
        /// argument throws NullReferenceException here, before any file check happens.
        /// </summary>
        public SiteCategoryRule(string DatabasePath, string RuleID)
        {
            this.dbPath = DatabasePath.Trim();
            this.ruleID = RuleID.Trim();
        }

        /// <summary>
        /// Returns an icon/url table of the scrule_allowed urls for this rule, each given the same
        /// icon path. It returns null when the file is missing. If the query fails, the error is
        /// logged and the table built so far is returned, which may be empty but is not null.
        /// </summary>
        public DataTable GetBlacklist()
        {
            DataTable dtBlacklist = null;

            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    dtBlacklist = new DataTable();

                    // The icon column is created before Fill so it already exists for the loop
                    // below. Fill matches the selected url column by name onto the url column
                    // added next.
                    DataColumn col = new DataColumn("icon", typeof(string));
                    dtBlacklist.Columns.Add(col);
                    col = new DataColumn("url", typeof(string));
                    dtBlacklist.Columns.Add(col);

                    String SQL = "select url from scrule_allowed where ruleid = @RuleID";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteDataAdapter da = new SQLiteDataAdapter(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    da.SelectCommand.Parameters.Add(parRule);
                    // The data adapter opens the closed connection for the query and closes it
                    // again afterwards, so no explicit Open is needed here.
                    da.Fill(dtBlacklist);

                    foreach (DataRow dr in dtBlacklist.Rows)
                    {
                        // DataTable column lookup by name is case-insensitive when there is no
                        // exact match, so "Icon" resolves to the icon column created above.
                        dr["Icon"] = "images/site16.gif";
                    }

                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }

            return dtBlacklist;
        }

        /// <summary>
        /// Inserts one url for this rule on its own short-lived connection. No existing-row check
        /// is made, so whether a repeated url is rejected depends on the table's own constraints.
        /// Failures are logged and swallowed, so the caller cannot tell whether the row was
        /// written.
        /// </summary>
        public void AddBlacklistItem(string URL)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "insert into scrule_allowed (ruleid, url) values (@RuleID, @URL)";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);
                    SQLiteParameter par = new SQLiteParameter("URL");
                    par.Value = URL;
                    cmd.Parameters.Add(par);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Batch variant that runs the insert on a connection the caller has already opened, which
        /// is how it joins that connection's transaction in SaveAllBlacklistItems(DataTable). The
        /// file check still uses dbPath, not the connection's own data source.
        /// </summary>
        public void AddBlacklistItem(string URL, SQLiteConnection conn)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "insert into scrule_allowed (ruleid, url) values (@RuleID, @URL)";
                    // The command is not handed the transaction object; a SQLite transaction
                    // belongs to the connection, so the insert still runs inside the caller's open
                    // transaction.
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);
                    SQLiteParameter par = new SQLiteParameter("URL");
                    par.Value = URL;
                    cmd.Parameters.Add(par);

                    // Errors are logged and rethrown, so that the batch caller rolls back its
                    // save instead of carrying on without this row.
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
                throw;
            }
        }

        /// <summary>
        /// Deletes only rows where both ruleid and url match exactly. When nothing matches, zero
        /// rows are affected and no error is raised.
        /// </summary>
        public void DeleteBlacklistItem(string URL)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "delete from scrule_allowed where ruleid = @RuleID and url = @URL";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);

                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);
                    SQLiteParameter par = new SQLiteParameter("URL");
                    par.Value = URL;
                    cmd.Parameters.Add(par); 
                                       
                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }
                
        /// <summary>
        /// In one update, gives this rule's id to every scrule_allowed row whose ruleid is the
        /// empty string. Rows that already carry any other id are not touched. Errors are logged
        /// and not rethrown.
        /// </summary>
        public void SaveAllBlacklistItems()
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "update scrule_allowed set ruleid = @RuleID where ruleid = ''";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Replaces the whole stored list for this rule with the url column of dtBlacklist. The
        /// table must have a url column: a DBNull cell becomes an empty string through ToString,
        /// and an empty table leaves the rule with no rows once committed. Errors are logged here
        /// and then rethrown to the caller.
        /// </summary>
        public void SaveAllBlacklistItems(DataTable dtBlacklist)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    // The connection is opened here because the helpers it is passed to never open
                    // or close it themselves.
                    conn.Open();

                    // The delete must come before the inserts, or rows that are kept would be
                    // stored twice. Both run in one transaction: if an insert fails, the delete is
                    // rolled back with it and the error goes on to the caller.
                    using (SQLiteTransaction tx = conn.BeginTransaction())
                    {
                        // DeleteBlacklistItems(conn) logs its own errors without rethrowing, so a
                        // failed delete does not stop the inserts that follow.
                        DeleteBlacklistItems(conn);

                        foreach (DataRow dr in dtBlacklist.Rows)
                        {
                            AddBlacklistItem(dr["url"].ToString(), conn);
                        }
                        // Reached only after every insert has returned. If an exception leaves the
                        // using block first, the uncommitted transaction is disposed, which rolls
                        // the delete back. A null dtBlacklist fails this way too, after the delete
                        // has run.
                        tx.Commit();
                    }

                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
                throw;
            }
        }

        /// <summary>
        /// Deletes every scrule_allowed row for this rule on the caller's open connection, inside
        /// whatever transaction that connection holds.
        /// </summary>
        public void DeleteBlacklistItems(SQLiteConnection conn)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "delete from scrule_allowed where ruleid = @RuleID";
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);

                    cmd.ExecuteNonQuery();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Runs the same delete as the overload above but on its own connection, so the delete
        /// commits at once and a later failure elsewhere cannot undo it.
        /// </summary>
        public void DeleteBlacklistItems()
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "delete from scrule_allowed where ruleid = @RuleID";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Builds the same icon/url table as GetBlacklist from the scrule_denied rows for this
        /// rule. It returns null when the file is missing, and an empty or partial table after a
        /// logged query error.
        /// </summary>
        public DataTable GetWhitelist()
        {
            DataTable dtWhitelist = null;

            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    dtWhitelist = new DataTable();

                    DataColumn col = new DataColumn("icon", typeof(string));
                    dtWhitelist.Columns.Add(col);
                    col = new DataColumn("url", typeof(string));
                    dtWhitelist.Columns.Add(col);

                    String SQL = "select url from scrule_denied where ruleid = @RuleID";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteDataAdapter da = new SQLiteDataAdapter(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    da.SelectCommand.Parameters.Add(parRule);
                    da.Fill(dtWhitelist);

                    foreach (DataRow dr in dtWhitelist.Rows)
                    {
                        dr["Icon"] = "images/site16.gif";
                    }

                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }

            return dtWhitelist;
        }

        /// <summary>
        /// Mirrors SaveAllBlacklistItems(DataTable): it deletes everything for the rule and then
        /// reinserts each url on one shared connection, in one transaction.
        /// </summary>
        public void SaveAllWhitelistItems(DataTable dtWhitelist)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    // Opened explicitly because DeleteWhitelistItems(conn) and
                    // AddWhitelistItem(URL, conn) expect a connection that is already open.
                    conn.Open();

                    using (SQLiteTransaction tx = conn.BeginTransaction())
                    {
                        // The delete runs first, inside the transaction, so that after commit the
                        // reinserted rows are the only ones left for this rule.
                        DeleteWhitelistItems(conn);

                        foreach (DataRow dr in dtWhitelist.Rows)
                        {
                            // Each row needs a url column; a DBNull cell becomes an empty string
                            // and is inserted as one.
                            AddWhitelistItem(dr["url"].ToString(), conn);
                        }
                        // Skipped whenever an insert throws, in which case disposing the
                        // transaction rolls back the delete and every insert made so far.
                        tx.Commit();
                    }

                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
                throw;
            }
        }

        /// <summary>
        /// Inserts into scrule_denied on a connection the caller opened. Errors are logged and
        /// rethrown, so that the caller's save is rolled back.
        /// </summary>
        public void AddWhitelistItem(string URL, SQLiteConnection conn)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "insert into scrule_denied (ruleid, url) values (@RuleID, @URL)";
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);
                    SQLiteParameter par = new SQLiteParameter("URL");
                    par.Value = URL;
                    cmd.Parameters.Add(par);

                    // The connection must already be open; this method never opens or closes it,
                    // so the caller controls both its lifetime and its transaction.
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
                throw;
            }
        }
        
        /// <summary>
        /// Single insert into scrule_denied on its own connection. Errors are logged and swallowed
        /// here, while the connection-taking overload rethrows them.
        /// </summary>
        public void AddWhitelistItem(string URL)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "insert into scrule_denied (ruleid, url) values (@RuleID, @URL)";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);

                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);
                    SQLiteParameter par = new SQLiteParameter("URL");
                    par.Value = URL;
                    cmd.Parameters.Add(par);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Removes the scrule_denied rows that match this rule and the exact url; zero matches is
        /// not an error.
        /// </summary>
        public void DeleteWhitelistItem(string URL)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "delete from scrule_denied where ruleid = @RuleID and url = @URL";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);
                    SQLiteParameter par = new SQLiteParameter("URL");
                    par.Value = URL;
                    cmd.Parameters.Add(par);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Gives this rule's id to every scrule_denied row whose ruleid is the empty string, the
        /// same update that the parameterless SaveAllBlacklistItems runs on scrule_allowed.
        /// </summary>
        public void SaveAllWhitelistItems()
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "update scrule_denied set ruleid = @RuleID where ruleid = ''";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Deletes all scrule_denied rows for this rule on the caller's open connection. Errors are
        /// logged and not rethrown, so SaveAllWhitelistItems(DataTable) carries on with its
        /// inserts.
        /// </summary>
        public void DeleteWhitelistItems(SQLiteConnection conn)
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "delete from scrule_denied where ruleid = @RuleID";
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);

                    cmd.ExecuteNonQuery();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }

        /// <summary>
        /// Runs the same delete on its own connection, so it commits at once instead of as part of
        /// a larger save.
        /// </summary>
        public void DeleteWhitelistItems()
        {
            try
            {
                if (System.IO.File.Exists(this.dbPath))
                {
                    String SQL = "delete from scrule_denied where ruleid = @RuleID";
                    SQLiteConnection conn = new SQLiteConnection("Data Source=" + this.dbPath + ";Version=3");
                    SQLiteCommand cmd = new SQLiteCommand(SQL, conn);
                    SQLiteParameter parRule = new SQLiteParameter("RuleID");
                    parRule.Value = this.ruleID;
                    cmd.Parameters.Add(parRule);

                    conn.Open();
                    cmd.ExecuteNonQuery();
                    conn.Close();
                }
                else
                {
                    DebugHelper.LogWarning("Database not found!", "LANDETRO.WebMonitor.DataHandler");
                }
            }
            catch (Exception exc)
            {
                DebugHelper.LogError(exc, "LANDETRO.WebMonitor.DataHandler");
            }
        }
    }
}
