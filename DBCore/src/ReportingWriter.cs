/*
 * Writes web access and blocked-request records from hashtable property bags into a SQL Server
 * reporting database through five stored procedures that each instance prepares once. Each write
 * call opens the connection and starts one transaction that every prepared command takes part in.
 * It then passes each bag through WriteToDB, which derives date and flag fields, resolves the
 * user, category and site ids, and inserts either an access row or a blocked row. User, category
 * and site ids are cached in static hashtables shared by all instances, each guarded by its own
 * lock object. The user and category caches are preloaded in the constructor, while the site cache
 * grows only through inserts. Ids added during a transaction are recorded per instance and removed
 * from the shared caches again unless that transaction commits, and the connection is closed and
 * disposed at the end of every write call.
 */
using System;
using static DBCore.DBCore;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Data.SqlClient;
using System.Data;

namespace DBCore
{
    /// <summary>
    /// Each instance owns one connection and one set of prepared commands. The write methods
    /// dispose the connection when they finish, so a further write needs a new instance. Dispose
    /// releases the commands.
    /// </summary>
    public class ReportingWriter:IDisposable
    {
        #region Member-Variables

        /// has to be public because of the active monitoring addin
        public Hashtable htPropBag;
        
        /// <summary>
        /// This single connection serves both the preload queries in the constructor and the five
        /// prepared commands. It is open only while one of those operations runs.
        /// </summary>
        private SqlConnection sqlConn;
        /// <summary>
        /// BeginTransaction sets this and assigns it to every prepared command, so all inserts of
        /// one write call commit or roll back together.
        /// </summary>
        private SqlTransaction sqlTrans;

        /// prepared stored procedure commands
        private SqlCommand sqlCommInsertUser;
        /// <summary>
        /// Like the other prepared commands, its parameters are filled by position in the insert
        /// methods, so their order has to match the order of the Add calls in PrepareCmds.
        /// </summary>
        private SqlCommand sqlCommInsertCategory;
        private SqlCommand sqlCommInsertSite;
        private SqlCommand sqlCommInsertAccess;
        private SqlCommand sqlCommInsertBlocked;

        /// static Hashtable for faster user and category lookups
        private static Hashtable userTable = null;
        /// <summary>
        /// ForgetOtherDatabaseIds takes all three lock objects in the order user, category, site.
        /// Any code that needs more than one of them avoids a deadlock with it only by taking them
        /// in that same order.
        /// </summary>
        private static object userTableLock = new object();
        
        /// <summary>
        /// Maps category names to ids. FillCategoryHT fills it from the category table and
        /// InsertCategory extends it. Null means it is not yet loaded for the current database.
        /// </summary>
        private static Hashtable categoryTable = null;
        private static object categoryTableLock = new object();

        /// <summary>
        /// Maps site names to ids. Unlike the other two caches it is never preloaded, so it starts
        /// empty and grows only as InsertSite resolves sites through the stored procedure.
        /// </summary>
        private static Hashtable sitesTable = new Hashtable();
        private static object sitesTableLock = new object();

        /// server and database whose ids the static tables hold
        private static string cachedDatabase = null;
		
		// report writing of categories/users/sites may fail for unknown reason, but ends in SUCCESS... retry one time!
		private int retryCategory = 0;
    	/// <summary>
    	/// Like retryCategory, each counter allows one repeat of the matching insert after an
    	/// exception. Nothing in this class sets them back to zero, so an instance retries each
    	/// kind of insert at most once in its lifetime.
    	/// </summary>
    	private int retryUser = 0;
    	private int retrySite = 0;

        // cache keys added by this instance during the open transaction
        private List<object> addedUsers = new List<object>();
        /// <summary>
        /// Together with addedUsers and addedSites, this lists keys this instance put into the
        /// shared caches since the last commit. CommitTransaction empties the lists, and
        /// DropUncommittedCacheEntries removes the listed keys from the caches.
        /// </summary>
        private List<object> addedCategories = new List<object>();
        private List<object> addedSites = new List<object>();
    	
        #endregion

        #region Constructors

        /// <summary>
        /// this constructor is to use report writing in the active monitoring client add-in
        /// </summary>
        /// <param name="ht">propbag</param>
        public ReportingWriter(Hashtable ht)
        {
        	// Stores the caller's bag so WritePropBagToDB can write it directly.
        	// WritePropBagListToDB replaces it bag by bag.
        	htPropBag = ht;
            // Only the connection object is built here. The fill methods and the write methods
            // open it when they need it.
            sqlConn = new SqlConnection(GetSQLServerConnectionString());
            
            // The commands are bound to sqlConn, so the connection object has to exist before this
            // call.
            PrepareCmds();

            // Runs before the fills so that, if the configured server or database changed, the
            // caches are nulled and reloaded from the new database instead of keeping the old ids.
            ForgetOtherDatabaseIds();

            /// getting user list from DB for faster lookup
            FillUserHT();

            /// getting category list from DB for faster lookup.
            FillCategoryHT();
            
            // Logs the target server, database and login with the password replaced by asterisks.
            DebugHelper.LogInfo("Connection String: Data Source=\"" +
                                        settings.SQLServerName + "\";Initial Catalog=\"" +
                                        settings.SQLDatabase + "\";User Id=\"" +
                                        settings.SQLServerUsername + "\";Password=***;Connection Timeout=0", "DBCore");

        }

        /// <summary>
        /// this constructor is to use report writing in the log importer
        /// </summary>
        public ReportingWriter()
        {
          // Same sequence as the property-bag constructor, except that htPropBag stays null until
          // WritePropBagListToDB assigns each bag in turn.
          sqlConn = new SqlConnection(GetSQLServerConnectionString());
            
            PrepareCmds();

            ForgetOtherDatabaseIds();

            /// getting user list from DB for faster lookup
            FillUserHT();

            /// getting category list from DB for faster lookup.
            FillCategoryHT();
            
            DebugHelper.LogInfo("Connection String: Data Source=\"" +
                                settings.SQLServerName + "\";Initial Catalog=\"" +
                                settings.SQLDatabase + "\";User Id=\"" +
                                settings.SQLServerUsername + "\";Password=***;Connection Timeout=0", "DBCore");
        }

        #endregion

        #region Exposed

        /// <summary>
        /// The static tables hold ids of one reporting database; when the settings name another
        /// server or database, they are emptied so that its own ids are loaded and used.
        /// </summary>
        private static void ForgetOtherDatabaseIds()
        {
            // The key joins the server and database names, so server SRV1 with database Reports
            // gives SRV1|Reports. A change in either part counts as a different database.
            string database = settings.SQLServerName + "|" + settings.SQLDatabase;
            // All three locks are held at once so that no fill or lookup sees one cache already
            // reset while another still holds ids of the previous database.
            lock (userTableLock) lock (categoryTableLock) lock (sitesTableLock)
            {
                // When the database is the same, nothing is reset and the loaded caches are
                // reused.
                if (cachedDatabase != database)
                {
                    userTable = null;
                    categoryTable = null;
                    // Sites get a fresh empty table rather than null, because nothing preloads
                    // them and InsertSite looks them up without a null check.
                    sitesTable = new Hashtable();
                    cachedDatabase = database;
                }
            }
        }
        
        /// <summary>
        /// Loads every user name and id from the Users table into the shared cache, once per
        /// database. Later instances find the table non-null and skip the query.
        /// </summary>
        private void FillUserHT()
        {
            // The unlocked first check keeps the usual already-loaded case from taking the lock at
            // all.
            if(userTable == null)
            {
                lock(userTableLock)
                {
                   // lock threaded access to the table and check for a possible filling thread already before that
                   if(userTable == null)
                   {
                    try
                    {
                        // The table is assigned before the query runs. If the query fails, the
                        // table stays empty but non-null and is not reloaded, so each unknown user
                        // then goes through the stored procedure.
                        userTable = new Hashtable();
                        // Opens the shared connection only for this query. The finally block
                        // closes it again, because the write methods open it themselves.
                        sqlConn.Open();
                        string strSQL = "SELECT [user_id], [User] FROM [Users];";
                            
                        using (SqlCommand sqlComm = new SqlCommand(strSQL, sqlConn))
                        {
                            // creating a sql reader...
                            using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                            {
                                // The ordinals are resolved once before the loop instead of by
                                // column name for every row.
                                int usernameOrdinal = sqlReader.GetOrdinal("User");
                                int userIDOrdinal = sqlReader.GetOrdinal("user_id");
                                string userTemp;

                                // run trough the reader and set the info for the hashtable.
                                while (sqlReader.Read())
                                {
                                    userTemp = Convert.ToString(sqlReader[usernameOrdinal]);

                                    // When the table holds the same name twice, the first row read
                                    // keeps its id and later rows are skipped, instead of Add
                                    // throwing on the duplicate key.
                                    if (!userTable.ContainsKey(userTemp))
                                        userTable.Add(userTemp, Convert.ToUInt64(sqlReader[userIDOrdinal]));
                                }
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        // Error numbers 2 and 233 are the cases this code reports as the server
                        // not found. It raises the shared SqlServerTimeout flag in settings and
                        // then logs the exception like any other SQL failure.
                        if (sqlEx.Number == 2 || sqlEx.Number == 233)
                        {
                            settings.SqlServerTimeout = true;
                            DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                        }

                        DebugHelper.LogError(sqlEx, "DBCore");
                    }
                    catch (Exception ex)
                    {
                        DebugHelper.LogError(ex, "DBCore");
                    }
                    finally
                    {
                        // The connection is closed only when it is open, so this also runs cleanly
                        // when Open itself threw.
                        if (sqlConn != null)
                            if (sqlConn.State == ConnectionState.Open)
                            {
                                sqlConn.Close();
                            }
                    }
                   }
                }
            }
        }

        /// <summary>
        /// Works like FillUserHT, but for the category table: the same double-checked locking, the
        /// same first-row-wins handling of duplicate names, and the same empty but non-null table
        /// when loading fails.
        /// </summary>
        private void FillCategoryHT()
        {
            if(categoryTable == null)
            {
                lock(categoryTableLock)
                {
                   // lock threaded access to the table and check for a possible filling thread already before that
                   if(categoryTable == null)
                   {
                    try
                    {
                        // Assigned before the query, so a failed load is not repeated for this
                        // database.
                        categoryTable = new Hashtable();
                        sqlConn.Open();
                        string strSQL = "SELECT [category_id], [category_name] FROM category;";
                        using (SqlCommand sqlComm = new SqlCommand(strSQL, sqlConn))
                        {
                            // creating a sql reader...
                            using (SqlDataReader sqlReader = sqlComm.ExecuteReader())
                            {
                                int categotyNameOrdinal = sqlReader.GetOrdinal("category_name");
                                int categotyIDOrdinal = sqlReader.GetOrdinal("category_id");
                                string categortTemp;

                                // run trough the reader and set the info for the hashtable.
                                while (sqlReader.Read())
                                {
                                    categortTemp = Convert.ToString(sqlReader[categotyNameOrdinal]);

                                    if (!categoryTable.ContainsKey(categortTemp))
                                        categoryTable.Add(categortTemp, Convert.ToUInt64(sqlReader[categotyIDOrdinal]));
                                }
                            }
                        }
                    }
                    catch (SqlException sqlEx)
                    {
                        // Handles error numbers 2 and 233 the same way as FillUserHT.
                        if (sqlEx.Number == 2 || sqlEx.Number == 233)
                        {
                            DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                            settings.SqlServerTimeout = true;
                        }

                        DebugHelper.LogError(sqlEx, "DBCore");

                    }
                    catch (Exception ex)
                    {
                        DebugHelper.LogError(ex, "DBCore");
                    }
                    finally
                    {
                        if (sqlConn != null)
                            if (sqlConn.State == ConnectionState.Open)
                            {
                                sqlConn.Close();
                            }
                    }
                   }
                }
            }
        }
        #endregion

        #region private funcs
        /// <summary>
        /// Builds the five stored procedure commands, each bound to sqlConn. The insert methods
        /// later set values by index, so the order of the Add calls here fixes the index of every
        /// parameter.
        /// </summary>
        private void PrepareCmds()
        {
            /// preparing the stored procedure for inserting a user
            sqlCommInsertUser = new SqlCommand("INSERTUSER", sqlConn);
            sqlCommInsertUser.CommandType = CommandType.StoredProcedure;

            sqlCommInsertUser.Parameters.Add("@Username", SqlDbType.NVarChar);
            // The new or existing user id comes back through this output parameter, which
            // InsertUser reads as Parameters[1] after ExecuteNonQuery.
            SqlParameter param = sqlCommInsertUser.Parameters.Add("@userid", SqlDbType.BigInt);
            param.Direction = ParameterDirection.Output;

            /// preparing the stored procedure for inserting a category
            sqlCommInsertCategory = new SqlCommand("INSERTCATEGORY", sqlConn);
            sqlCommInsertCategory.CommandType = CommandType.StoredProcedure;

            sqlCommInsertCategory.Parameters.Add("@categoryname", SqlDbType.NVarChar);
            // The category id returns at index 1, after the name.
            param = sqlCommInsertCategory.Parameters.Add("@catid", SqlDbType.BigInt);
            param.Direction = ParameterDirection.Output;

            /// preparing the stored procedure for inserting a site
            sqlCommInsertSite = new SqlCommand("INSERTDOMAIN", sqlConn);
            sqlCommInsertSite.CommandType = CommandType.StoredProcedure;

            // The site procedure also takes a category id as input, so a category has to be
            // resolved before a site can be inserted.
            sqlCommInsertSite.Parameters.Add("@domainname", SqlDbType.VarChar);
            sqlCommInsertSite.Parameters.Add("@catid", SqlDbType.BigInt);
            // The site id returns at index 2, after the name and the category id.
            param = sqlCommInsertSite.Parameters.Add("@domainid", SqlDbType.BigInt);
            param.Direction = ParameterDirection.Output;

            /// preparing the stored procedure for inserting an access entry
            sqlCommInsertAccess = new SqlCommand("INSERTUSERDOMAIN", sqlConn);
            sqlCommInsertAccess.CommandType = CommandType.StoredProcedure;

            // Ten inputs that InsertAccess fills in this order: the three date parts, the user and
            // site ids, bandwidth, hit count and three time totals.
            sqlCommInsertAccess.Parameters.Add("@day", SqlDbType.TinyInt);
            sqlCommInsertAccess.Parameters.Add("@month", SqlDbType.TinyInt);
            sqlCommInsertAccess.Parameters.Add("@year", SqlDbType.SmallInt);
            sqlCommInsertAccess.Parameters.Add("@userid", SqlDbType.BigInt);
            sqlCommInsertAccess.Parameters.Add("@domainid", SqlDbType.BigInt);
            sqlCommInsertAccess.Parameters.Add("@totalbw", SqlDbType.Real);
            sqlCommInsertAccess.Parameters.Add("@count", SqlDbType.Int);
            sqlCommInsertAccess.Parameters.Add("@totaltime", SqlDbType.Int);
            sqlCommInsertAccess.Parameters.Add("@userdailytime ", SqlDbType.Int);
            sqlCommInsertAccess.Parameters.Add("@sitedailytotaltime", SqlDbType.Int);

            /// preparing the stored procedure for inserting a blocked entry
            sqlCommInsertBlocked = new SqlCommand("INSERTRESTRICTEDACCESS", sqlConn);
            sqlCommInsertBlocked.CommandType = CommandType.StoredProcedure;

            // Eighteen inputs that InsertBlocked fills by index 0 to 17. The ids come first here,
            // unlike the access command, where the date parts lead.
            sqlCommInsertBlocked.Parameters.Add("@domainid", SqlDbType.BigInt);
            sqlCommInsertBlocked.Parameters.Add("@userid", SqlDbType.BigInt);
            sqlCommInsertBlocked.Parameters.Add("@day", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@month", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@year", SqlDbType.SmallInt);
            sqlCommInsertBlocked.Parameters.Add("@url", SqlDbType.NVarChar);
            sqlCommInsertBlocked.Parameters.Add("@description", SqlDbType.NVarChar);
            sqlCommInsertBlocked.Parameters.Add("@virusname", SqlDbType.NVarChar);
            sqlCommInsertBlocked.Parameters.Add("@mimetype", SqlDbType.NVarChar);
            sqlCommInsertBlocked.Parameters.Add("@realtype", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@action", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@norman", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@kaspersky", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@bitdefender", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@downloadcontrol", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@webgrade", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@phishingblock", SqlDbType.TinyInt);
            sqlCommInsertBlocked.Parameters.Add("@ip", SqlDbType.VarChar);
        }

        /// <summary>
        /// Requires an open connection. Every prepared command is given the new transaction,
        /// because SqlClient refuses to run a command on a connection with a pending transaction
        /// unless the command carries that transaction.
        /// </summary>
        private void BeginTransaction()
        {
            sqlTrans = sqlConn.BeginTransaction();

            sqlCommInsertAccess.Transaction = sqlTrans;
            sqlCommInsertBlocked.Transaction = sqlTrans;
            sqlCommInsertCategory.Transaction = sqlTrans;
            sqlCommInsertSite.Transaction = sqlTrans;
            sqlCommInsertUser.Transaction = sqlTrans;
        }

        /// <summary>
        /// Clearing the added lists after the commit keeps the new cached ids. The
        /// DropUncommittedCacheEntries call in the write methods' finally blocks then removes
        /// nothing for this transaction.
        /// </summary>
        private void CommitTransaction()
        {
            sqlTrans.Commit();
            addedUsers.Clear();
            addedCategories.Clear();
            addedSites.Clear();
        }

        /// <summary>
        /// Removes cache entries added during a transaction that was not committed.
        /// </summary>
        private void DropUncommittedCacheEntries()
        {
            // Keys come only from this instance's lists, so cache entries added by other instances
            // are left alone. Each cache is cleaned under its own lock, one after another, so the
            // locks are never held together here.
            lock (userTableLock)
            {
                foreach (object key in addedUsers)
                    userTable.Remove(key);
            }
            lock (categoryTableLock)
            {
                foreach (object key in addedCategories)
                    categoryTable.Remove(key);
            }
            lock (sitesTableLock)
            {
                foreach (object key in addedSites)
                    sitesTable.Remove(key);
            }
            // Clearing afterwards means a repeated call, or a call after a commit, has nothing to
            // remove.
            addedUsers.Clear();
            addedCategories.Clear();
            addedSites.Clear();
        }
        #endregion

        #region public funcs

        /// <summary>
        /// write the hashtable information as entries to the reporting DB
        /// Do a transaction around the whole thing
        /// </summary>
        /// <param name="htList">list of property bags that has to contain all necessary entries and is being "validated" before</param>
        /// <returns>Success/Failure</returns>
        public bool WritePropBagListToDB(List<Hashtable> htList)
        {
            // One open connection and one transaction cover the whole list, so a failure on any
            // bag leaves none of the list's rows committed.
            try
            {
                sqlConn.Open();
                BeginTransaction();
               
                // Each bag becomes htPropBag in turn because WriteToDB and the insert methods read
                // only that field. An empty list commits an empty transaction and returns true.
                foreach(Hashtable ht in htList)
                {
                    htPropBag = ht;
                    if(!WriteToDB())
                    {
                        // Returning here skips the commit. The finally block then closes the
                        // connection and disposes the transaction, so the rows of earlier bags in
                        // the list are not committed either, and their cached ids are dropped.
                        return false;
                    }
                }

                CommitTransaction();
            }
            catch (SqlException sqlEx)
            {
                // SQL errors reach this branch from steps such as Open or Commit, because the
                // insert methods catch their own. No Rollback is called here; the cleanup in
                // finally ends the transaction.
                if (sqlEx.Number == 2 || sqlEx.Number == 233)
                {
                    settings.SqlServerTimeout = true;
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                }

                DebugHelper.LogError(sqlEx, "DBCore");
                return false;
            }
            catch (Exception ex)
            {
                //try to rollback the transaction
                try
                {
                    // Rollback can itself throw, for example when sqlTrans is still null because
                    // Open failed, or when the transaction has already ended. The empty catch
                    // keeps that from hiding the original exception, which is logged below.
                    sqlTrans.Rollback();
                }
                catch
                {
                    //do not delete (Firebird issue)
                }

                DebugHelper.LogError(ex, "DBCore");
                return false;
            }
            finally
            {
                // This cleanup runs on success and on every failure path, including the early
                // return of false.
                if (sqlConn != null)
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }

                // Disposing an uncommitted transaction rolls it back. After a commit it only
                // releases the object.
                if (sqlTrans != null)
                {
                    sqlTrans.Dispose();
                }
                // Runs unconditionally. After a commit the lists are empty; otherwise it takes out
                // ids whose rows were not committed, so the shared caches do not keep them.
                DropUncommittedCacheEntries();
                // After this the connection cannot be reopened, so a further write needs a new
                // ReportingWriter.
                sqlConn.Dispose();
            }
            
            return true;
        }

        /// <summary>
        /// write the hashtable information as entries to the reporting DB
        /// </summary>
        /// <returns>Success/Failure</returns>
        public bool WritePropBagToDB()
        {
            // Uses the same transaction and cleanup pattern as WritePropBagListToDB, applied to
            // the single bag held in htPropBag, which the property-bag constructor sets.
            try
            {
                sqlConn.Open();
                BeginTransaction();

                if (!WriteToDB())
                {
                    // Returning false skips the commit. Closing the connection and disposing the
                    // transaction in finally then discard any rows this bag already inserted.
                    return false;
                }

                CommitTransaction();
            }
            catch (SqlException sqlEx)
            {
                if (sqlEx.Number == 2 || sqlEx.Number == 233)
                {
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                    settings.SqlServerTimeout = true;
                }

                DebugHelper.LogError(sqlEx, "DBCore");
                return false;
            }
            catch (Exception ex)
            {
                //try to rollback the transaction
                try
                {
                    sqlTrans.Rollback();
                }
                catch
                {
                    //do not delete (Firebird issue)
                }

                DebugHelper.LogError(ex, "DBCore");
                return false;
            }
            finally
            {
                if (sqlConn != null)
                {
                    if (sqlConn.State == ConnectionState.Open)
                    {
                        sqlConn.Close();
                    }
                    sqlConn.Dispose();
                }

                if (sqlTrans != null)
                {
                    sqlTrans.Dispose();
                }

                // Removes cached ids added during a failed attempt. After a successful commit it
                // does nothing.
                DropUncommittedCacheEntries();
            }

            return true;
        }

        /// <summary>
        /// writes the content of htPropBag to the report database
        /// </summary>
        private bool WriteToDB()
        {
            // The order matters. The bag is prepared first, then the user, category and site ids
            // are resolved and stored back into it. InsertSite reads CategoryID, and the final
            // insert reads UserID and SiteID from the bag.
            try
            {
                // An AccessFlag of 0 selects the blocked-request path. A missing key converts from
                // null to 0 and also goes there, while any other value, such as 1, takes the
                // access path.
                if(Convert.ToInt32(htPropBag["AccessFlag"]) == 0)
                {
                    PrepareItemForBlocked();
                }
                else
                {
                    PrepareItem();
                }
                
                // These zeros are overwritten through the out parameters. A failed resolve returns
                // before its value is stored in the bag.
                long userID = 0;
                long categoryID = 0;
                long siteID = 0;
                
                // A false from any resolve step ends this bag with false without a rollback here.
                // The caller then skips the commit.
                if (InsertUser(out userID))
                {
                    htPropBag["UserID"] = userID;
                }
                else
                {
                    DebugHelper.LogWarning("Error when attempting to write user to reporting...", "DBCore");
                    return false;
                }

                if (InsertCategory(out categoryID))
                {
                    htPropBag["CategoryID"] = categoryID;
                }
                else
                {
                    DebugHelper.LogWarning("Error when attempting to write category to reporting...", "DBCore");
                    return false;
                }

                if(InsertSite(out siteID))
                {
                    htPropBag["SiteID"] = siteID;
                }
                else
                {
                    DebugHelper.LogWarning("Error when attempting to write site to reporting...", "DBCore");
                    return false;
                }
                
                // AccessFlag is read again rather than stored. The same branch as the preparation
                // step is taken as long as nothing changes the bag in between.
                if (Convert.ToInt32(htPropBag["AccessFlag"]) == 0)
                {
                    if(!InsertBlocked())
                    {
                        DebugHelper.LogWarning("Error when attempting to write blocked to reporting...", "DBCore");
                        return false;
                    }
                }
                else
                {
                    if(!InsertAccess())
                    {
                        DebugHelper.LogWarning("Error when attempting to write access to reporting...", "DBCore");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                //try to rollback the transaction
                try
                {
                    // Exceptions reaching here come from the preparation steps, for example a
                    // duplicate Day key or a date that cannot be converted, since the insert
                    // methods catch their own.
                    sqlTrans.Rollback();
                }
                catch
                {
                    //do not delete (Firebird issue)
                }

                DebugHelper.LogError(ex, "DBCore");
                return false;
            }

            return true;
        }

        /// <summary>
        /// preparing htPropBag for normal entry
        /// </summary>
        private void PrepareItem()
        {
            DebugHelper.LogInfo("PrepareItem: Preprocessing items to prepare them for insertion for reports...", "DBCore");
            
            // Access rows take their date from AccessDate. Blocked rows use Date instead.
            DateTime access = Convert.ToDateTime(htPropBag["AccessDate"]);
            
            // Add throws if the bag already has Day, Month or Year, for example when the same bag
            // is prepared a second time. WriteToDB catches that, and the write fails.
            htPropBag.Add("Day", access.Day);
            htPropBag.Add("Month", access.Month);
            htPropBag.Add("Year", access.Year);

            // Adds BytesIn and BytesOut, so 1500 and 500 give 2000, and a missing key counts as 0.
            // The sum stays unsigned 64-bit here and is converted to single precision when
            // InsertAccess sets @totalbw.
            ulong Total = Convert.ToUInt64(htPropBag["BytesIn"]) + Convert.ToUInt64(htPropBag["BytesOut"]);

            htPropBag.Add("TotalBW", Total);
            
            DebugHelper.LogInfo("PrepareItem: Preprocessing items to prepare them for insertion for reports... DONE", "DBCore");
        }

        /// <summary>
        /// preparing htPropBag for blocked entry
        /// </summary>
        private void PrepareItemForBlocked()
        {
            DebugHelper.LogInfo("PrepareItem: Preprocessing items to prepare them for insertion for reports...", "DBCore");

            // Blocked rows take their date from Date, not AccessDate. Day, Month and Year are
            // added with Add, as in PrepareItem, and throw if already present.
            DateTime access = Convert.ToDateTime(htPropBag["Date"]);

            htPropBag.Add("Day", access.Day);
            htPropBag.Add("Month", access.Month);
            htPropBag.Add("Year", access.Year);

            // AvReason becomes the description of the blocked row. When it is missing, empty or
            // only spaces, the policy name is used instead, so a bag with AvReason set to spaces
            // and PolicyName P stores P.
            if(!htPropBag.ContainsKey("AvReason"))
            {
                htPropBag.Add("AvReason", htPropBag["PolicyName"]);
            }
            else if (htPropBag["AvReason"].ToString().Trim() == "")
            {
                htPropBag["AvReason"] = htPropBag["PolicyName"];
            }
            
            // PolicyType decides which engine and filter flags are 1. Each key a case sets is
            // overwritten if the bag already has it and added if not, so caller values for those
            // keys are replaced. A missing PolicyType converts to 0 and is handled as type 0.
            switch (Convert.ToInt32(htPropBag["PolicyType"]))
            {
                // Type 0 sets Phishing to 1 and sets DowloadControl, Webgrade, BitDefender, Norman
                // and Kaspersky to 0.
                case 0:
                    // ANTIVIRUS
                    if(htPropBag.ContainsKey("DowloadControl"))
                    {
                        htPropBag["DowloadControl"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("DowloadControl", 0);
                    }

                    if( htPropBag.ContainsKey("Webgrade"))
                    {
                        htPropBag["Webgrade"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Webgrade", 0);
                    }

                    if(htPropBag.ContainsKey("Phishing"))
                    {
                        htPropBag["Phishing"] = 1;
                    }
                    else
                    {
                        htPropBag.Add("Phishing", 1);
                    }

                    if(htPropBag.ContainsKey("BitDefender"))
                    {
                        htPropBag["BitDefender"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("BitDefender", 0);
                    }

                    if(htPropBag.ContainsKey("Norman"))
                    {
                        htPropBag["Norman"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Norman", 0);
                    }

                    if(htPropBag.ContainsKey("Kaspersky"))
                    {
                        htPropBag["Kaspersky"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Kaspersky", 0);
                    }
                break;
                // Type 1 sets DowloadControl to 1 and the other five flags to 0. Types 4, 5 and 6
                // below set exactly the same values.
                case 1:
                    // CONTENT
                    if (htPropBag.ContainsKey("DowloadControl"))
                    {
                        htPropBag["DowloadControl"] = 1;
                    }
                    else
                    {
                        htPropBag.Add("DowloadControl", 1);
                    }

                    if (htPropBag.ContainsKey("Webgrade"))
                    {
                        htPropBag["Webgrade"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Webgrade", 0);
                    }

                    if (htPropBag.ContainsKey("Phishing"))
                    {
                        htPropBag["Phishing"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Phishing", 0);
                    }

                    if (htPropBag.ContainsKey("BitDefender"))
                    {
                        htPropBag["BitDefender"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("BitDefender", 0);
                    }

                    if (htPropBag.ContainsKey("Norman"))
                    {
                        htPropBag["Norman"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Norman", 0);
                    }

                    if (htPropBag.ContainsKey("Kaspersky"))
                    {
                        htPropBag["Kaspersky"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Kaspersky", 0);
                    }
                break;
                // Type 2 sets Webgrade to 1 and the other five flags to 0.
                case 2:
                    // WEBGRADE
                    if (htPropBag.ContainsKey("DowloadControl"))
                    {
                        htPropBag["DowloadControl"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("DowloadControl", 0);
                    }

                    if (htPropBag.ContainsKey("Webgrade"))
                    {
                        htPropBag["Webgrade"] = 1;
                    }
                    else
                    {
                        htPropBag.Add("Webgrade", 1);
                    }

                    if (htPropBag.ContainsKey("Phishing"))
                    {
                        htPropBag["Phishing"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Phishing", 0);
                    }

                    if (htPropBag.ContainsKey("BitDefender"))
                    {
                        htPropBag["BitDefender"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("BitDefender", 0);
                    }

                    if (htPropBag.ContainsKey("Norman"))
                    {
                        htPropBag["Norman"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Norman", 0);
                    }

                    if (htPropBag.ContainsKey("Kaspersky"))
                    {
                        htPropBag["Kaspersky"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Kaspersky", 0);
                    }
                break;
                // Type 3 sets only DowloadControl, Webgrade and Phishing, all to 0. BitDefender,
                // Norman and Kaspersky keep whatever the bag holds; if they are absent, the null
                // lookup becomes 0 through Convert.ToByte in InsertBlocked.
                case 3:
                    // Web-Reputation
                    if (htPropBag.ContainsKey("DowloadControl"))
                    {
                        htPropBag["DowloadControl"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("DowloadControl", 0);
                    }

                    if (htPropBag.ContainsKey("Webgrade"))
                    {
                        htPropBag["Webgrade"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Webgrade", 0);
                    }

                    if (htPropBag.ContainsKey("Phishing"))
                    {
                        htPropBag["Phishing"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Phishing", 0);
                    }
                    break;
                // Sets the same flag values as type 1.
                case 4:
                    // DW
                    if (htPropBag.ContainsKey("DowloadControl"))
                    {
                        htPropBag["DowloadControl"] = 1;
                    }
                    else
                    {
                        htPropBag.Add("DowloadControl", 1);
                    }

                    if (htPropBag.ContainsKey("Webgrade"))
                    {
                        htPropBag["Webgrade"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Webgrade", 0);
                    }

                    if (htPropBag.ContainsKey("Phishing"))
                    {
                        htPropBag["Phishing"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Phishing", 0);
                    }

                    if (htPropBag.ContainsKey("BitDefender"))
                    {
                        htPropBag["BitDefender"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("BitDefender", 0);
                    }

                    if (htPropBag.ContainsKey("Norman"))
                    {
                        htPropBag["Norman"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Norman", 0);
                    }

                    if (htPropBag.ContainsKey("Kaspersky"))
                    {
                        htPropBag["Kaspersky"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Kaspersky", 0);
                    }
                    break;
                // Sets the same flag values as type 1.
                case 5:
                    // FILETYPE
                    if (htPropBag.ContainsKey("DowloadControl"))
                    {
                        htPropBag["DowloadControl"] = 1;
                    }
                    else
                    {
                        htPropBag.Add("DowloadControl", 1);
                    }

                    if (htPropBag.ContainsKey("Webgrade"))
                    {
                        htPropBag["Webgrade"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Webgrade", 0);
                    }

                    if (htPropBag.ContainsKey("Phishing"))
                    {
                        htPropBag["Phishing"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Phishing", 0);
                    }

                    if (htPropBag.ContainsKey("BitDefender"))
                    {
                        htPropBag["BitDefender"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("BitDefender", 0);
                    }

                    if (htPropBag.ContainsKey("Norman"))
                    {
                        htPropBag["Norman"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Norman", 0);
                    }

                    if (htPropBag.ContainsKey("Kaspersky"))
                    {
                        htPropBag["Kaspersky"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Kaspersky", 0);
                    }
                    break;
                // Sets the same flag values as type 1.
                case 6:
                    // Size
                    if (htPropBag.ContainsKey("DowloadControl"))
                    {
                        htPropBag["DowloadControl"] = 1;
                    }
                    else
                    {
                        htPropBag.Add("DowloadControl", 1);
                    }

                    if (htPropBag.ContainsKey("Webgrade"))
                    {
                        htPropBag["Webgrade"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Webgrade", 0);
                    }

                    if (htPropBag.ContainsKey("Phishing"))
                    {
                        htPropBag["Phishing"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Phishing", 0);
                    }

                    if (htPropBag.ContainsKey("BitDefender"))
                    {
                        htPropBag["BitDefender"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("BitDefender", 0);
                    }

                    if (htPropBag.ContainsKey("Norman"))
                    {
                        htPropBag["Norman"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Norman", 0);
                    }

                    if (htPropBag.ContainsKey("Kaspersky"))
                    {
                        htPropBag["Kaspersky"] = 0;
                    }
                    else
                    {
                        htPropBag.Add("Kaspersky", 0);
                    }
                    // There is no default case. A PolicyType outside 0 to 6 changes no flags, so
                    // InsertBlocked sends whatever the bag holds, and 0 for any flag that is
                    // missing.
                    break;

            }
            
            DebugHelper.LogInfo("PrepareItem: Preprocessing items to prepare them for insertion for reports... DONE", "DBCore");
        }

        /// <summary>
        /// inserts user into DB if the user id is not existen and returns the user ID
        /// </summary>
        private bool InsertUser(out long userID)
        {
            // Resolves the user name to an id, first from the shared cache and otherwise through
            // INSERTUSER, whose output parameter supplies the id. It returns false only when the
            // procedure fails and any allowed retry fails too.
            userID = 0;
            bool bRet = true;

            try
            {
                lock (userTableLock)
                {
                    // The cache is checked under the lock, but the lock is released before the
                    // procedure runs. Two instances can therefore both call it for the same new
                    // name, and only the first to re-lock adds the key below.
                    if (userTable.ContainsKey(htPropBag["Username"]))
                    {
                        // Cached values are ulong when they come from the preload and long when
                        // they come from an insert. Convert.ToInt64 reads either.
                        userID = Convert.ToInt64(userTable[Convert.ToString(htPropBag["Username"])]);
                        return true;
                    }
                }

                DebugHelper.LogInfo("InsertUser: Starting...", "DBCore");

                // The procedure receives the name in lower case, while the cache below is keyed by
                // the name exactly as it appears in the bag.
                sqlCommInsertUser.Parameters[0].Value = Convert.ToString(htPropBag["Username"]).ToLowerInvariant();

                // Runs inside the caller's transaction; if that transaction is not committed
                // the cached id is removed again by the write method.
                sqlCommInsertUser.ExecuteNonQuery();

                DebugHelper.LogInfo("InsertUser: DONE", "DBCore");
                
                // The cast requires the output parameter to hold a bigint value. Anything else,
                // such as DBNull, throws and goes to the general catch with its retry.
                userID = (long)sqlCommInsertUser.Parameters[1].Value;

                /// addinga user to the hashtable if id doesnt exist
                lock (userTableLock)
                {
                    // Checked again because another instance may have added the name since the
                    // first lookup. The key goes into addedUsers only when this instance adds it,
                    // so dropping uncommitted entries removes only its own.
                    if (!userTable.ContainsKey(htPropBag["Username"]))
                    {
                        userTable.Add(htPropBag["Username"], userID);
                        addedUsers.Add(htPropBag["Username"]);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // handle SQL Server down case
                if (sqlEx.Number == 2 || sqlEx.Number == 233)
                {
                    // An unreachable server is not retried. The shared timeout flag is set and
                    // false is returned.
                    settings.SqlServerTimeout = true;
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                    bRet = false;
                }
                else if (retryUser == 0)
                {
                    // The counter is raised before the recursive call, so a failure in the retry
                    // falls to the else branch instead of recursing again. The retry repeats the
                    // cache lookup and the procedure inside the same transaction.
                    retryUser++;
                    bRet = InsertUser(out userID);
                }
                else
                {
                    // handle all other errors
                    bRet = false;
                    DebugHelper.LogError(sqlEx, "DBCore");
                }
            }
            catch (Exception ex)
            {
                // Non-SQL exceptions, such as a failed conversion or cast, get the same single
                // retry.
                if (retryUser == 0)
                {
                    retryUser++;
                    bRet = InsertUser(out userID);
                }
                else
                {
                    bRet = false;
                    DebugHelper.LogError(ex, "DBCore");
                } 
            }
            return bRet;
        }

        /// <summary>
        /// inserts category if it doesnt exist and returns its category id
        /// </summary>
        private bool InsertCategory(out long categoryID)
        {
            // Follows the same cache-then-procedure pattern as InsertUser for the Category key,
            // but the name is passed as given, without lowering its case.
            categoryID = 0;
            bool bRet = true;

            try
            {
                
                lock (categoryTableLock)
                {
                    /// first let's see if the category already exists
                    if (categoryTable.ContainsKey(htPropBag["Category"]))
                    {
                        categoryID = Convert.ToInt64(categoryTable[htPropBag["Category"]]);
                        return true;
                    }
                }
                // we need the SQL here because it doesnt exist
                DebugHelper.LogInfo("InsertCategory: Starting...", "DBCore");

                sqlCommInsertCategory.Parameters[0].Value = Convert.ToString(htPropBag["Category"]);
                sqlCommInsertCategory.ExecuteNonQuery();

                DebugHelper.LogInfo("InsertCategory: DONE", "DBCore");

                categoryID = (long)sqlCommInsertCategory.Parameters[1].Value;

                // Rechecked under the lock as in InsertUser. Only keys this instance adds are
                // listed in addedCategories.
                lock (categoryTableLock)
                {
                    if (!categoryTable.ContainsKey(htPropBag["Category"]))
                    {
                        categoryTable.Add(htPropBag["Category"], categoryID);
                        addedCategories.Add(htPropBag["Category"]);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // handle SQL Server down case
                if (sqlEx.Number == 2 || sqlEx.Number == 233)
                {
                    settings.SqlServerTimeout = true;
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                    bRet = false;
                }
                else if (retryCategory == 0)
                {
                    // Allows one retry per instance, guarded by retryCategory in the same way as
                    // the user insert.
                    retryCategory++;
                    bRet = InsertCategory(out categoryID);
                }
                else
                {
                    // handle all other errors
                    bRet = false;
                    DebugHelper.LogError(sqlEx, "DBCore");
                }
            }
            catch (Exception ex)
            {
                if (retryCategory == 0)
                {
                    retryCategory++;
                    bRet = InsertCategory(out categoryID);
                }
                else
                {
                    bRet = false;
                    DebugHelper.LogError(ex, "DBCore");
                }
            }
            return bRet;
        }

        /// <summary>
        /// insert site if it doesnt exist already and returns its id
        /// </summary>
        private bool InsertSite(out long siteID)
        {
            // Resolves the Site key through the shared sites cache or INSERTDOMAIN. It has to run
            // after InsertCategory, because the procedure also takes the CategoryID that WriteToDB
            // stored in the bag.
            siteID = 0;
            bool bRet = true;

            try
            {
                DebugHelper.LogInfo("InsertSite: Starting...", "DBCore");

                lock (sitesTableLock)
                {
                    // A site found in the cache keeps the id it was first given, even when the
                    // current bag carries a different category.
                    if (sitesTable.ContainsKey(htPropBag["Site"]))
                    {
                        siteID = Convert.ToInt64(sitesTable[htPropBag["Site"]]);
                        return true;
                    }
                }

                sqlCommInsertSite.Parameters[0].Value = Convert.ToString(htPropBag["Site"]);
                // CategoryID goes in as its string form. SqlClient converts it for the bigint
                // parameter when the command runs, so "42" is sent as 42.
                sqlCommInsertSite.Parameters[1].Value = Convert.ToString(htPropBag["CategoryID"]);

                sqlCommInsertSite.ExecuteNonQuery();

                DebugHelper.LogInfo("InsertSite: DONE", "DBCore");

                // The site id is read from the third parameter, @domainid.
                siteID = (long)sqlCommInsertSite.Parameters[2].Value;

                /// adding site to the hashtable
                lock (sitesTableLock)
                {
                    // Rechecked under the lock. Only this instance's additions go into addedSites,
                    // so a rollback removes just those.
                    if (!sitesTable.ContainsKey(htPropBag["Site"]))
                    {
                        sitesTable.Add(htPropBag["Site"], siteID);
                        addedSites.Add(htPropBag["Site"]);
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                // handle SQL Server down case
                if (sqlEx.Number == 2 || sqlEx.Number == 233)
                {
                    settings.SqlServerTimeout = true;
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                    bRet = false;
                }
                else if (retrySite == 0)
                {
                    // Allows a single retry, guarded by retrySite as for users and categories.
                    retrySite++;
                    bRet = InsertSite(out siteID);
                }
                else
                {
                    // handle all other errors
                    bRet = false;
                    DebugHelper.LogError(sqlEx, "DBCore");
                }
            }
            catch (Exception ex)
            {
                if (retrySite == 0)
                {
                    retrySite++;
                    bRet = InsertSite(out siteID);
                }
                else
                {
                    bRet = false;
                    DebugHelper.LogError(ex, "DBCore");
                }
            }

            return bRet;
        }

        /// <summary>
        /// insert into blocked traffic table
        /// </summary>
        private bool InsertBlocked()
        {
            // Copies eighteen bag values into INSERTRESTRICTEDACCESS by parameter index and runs
            // it once, with no retry. It needs UserID and SiteID from WriteToDB, and Day, Month,
            // Year and the flag keys from PrepareItemForBlocked.
            bool bRet = true;
            try
            {
                DebugHelper.LogInfo("InsertBlocked: Starting...", "DBCore");
                
                /// filling the prepared statement
                sqlCommInsertBlocked.Parameters[0].Value = Convert.ToInt64(htPropBag["SiteID"]);
                sqlCommInsertBlocked.Parameters[1].Value = Convert.ToInt64(htPropBag["UserID"]);
                // Day and Month fit in a byte and Year in a 16-bit integer, matching the tinyint
                // and smallint parameters.
                sqlCommInsertBlocked.Parameters[2].Value = Convert.ToByte(htPropBag["Day"]);
                sqlCommInsertBlocked.Parameters[3].Value = Convert.ToByte(htPropBag["Month"]);
                sqlCommInsertBlocked.Parameters[4].Value = Convert.ToInt16(htPropBag["Year"]);
                sqlCommInsertBlocked.Parameters[5].Value = Convert.ToString(htPropBag["Site"]);
                sqlCommInsertBlocked.Parameters[6].Value = Convert.ToString(htPropBag["AvReason"]);
                sqlCommInsertBlocked.Parameters[7].Value = Convert.ToString(htPropBag["VirusName"]);
                sqlCommInsertBlocked.Parameters[8].Value = Convert.ToString(htPropBag["MimeType"]);
                // A missing key reads as null: Convert.ToByte turns it into 0 and Convert.ToString
                // into an empty string. A numeric value above 255 throws in Convert.ToByte, and
                // the insert returns false.
                sqlCommInsertBlocked.Parameters[9].Value = Convert.ToByte(htPropBag["RealType"]);
                sqlCommInsertBlocked.Parameters[10].Value = Convert.ToByte(htPropBag["Action"]);
                sqlCommInsertBlocked.Parameters[11].Value = Convert.ToByte(htPropBag["Norman"]);
                sqlCommInsertBlocked.Parameters[12].Value = Convert.ToByte(htPropBag["Kaspersky"]);
                sqlCommInsertBlocked.Parameters[13].Value = Convert.ToByte(htPropBag["BitDefender"]);
                sqlCommInsertBlocked.Parameters[14].Value = Convert.ToByte(htPropBag["DowloadControl"]);
                sqlCommInsertBlocked.Parameters[15].Value = Convert.ToByte(htPropBag["Webgrade"]);
                sqlCommInsertBlocked.Parameters[16].Value = Convert.ToByte(htPropBag["Phishing"]);
                // The address is read from the FromIP key, not from a key named after the
                // parameter.
                sqlCommInsertBlocked.Parameters[17].Value = Convert.ToString(htPropBag["FromIP"]);

                /// executing the statement
                sqlCommInsertBlocked.ExecuteNonQuery();

                DebugHelper.LogInfo("InsertBlocked: DONE", "DBCore");
                bRet = true;
            }
            catch (SqlException sqlEx)
            {
                // handle SQL Server down case
                if (sqlEx.Number == 2 || sqlEx.Number == 233)
                {
                    // The server-down case only raises the flag and logs the warning. Like every
                    // other failure here, it returns false.
                    settings.SqlServerTimeout = true;
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                }

                DebugHelper.LogError(sqlEx, "DBCore");
                bRet = false;
            }
            catch (Exception ex)
            {
                bRet = false;
                DebugHelper.LogError(ex, "DBCore");
            }

            return bRet;
        }

        /// <summary>
        /// insert into access table
        /// </summary>
        private bool InsertAccess()
        {
            // Fills INSERTUSERDOMAIN from the bag by index and runs it once, with no retry. Day,
            // Month, Year and TotalBW come from PrepareItem, UserID and SiteID from WriteToDB, and
            // the counts and times from the caller's bag.
            bool bRet = true;

            try
            {
                DebugHelper.LogInfo("InsertAccess: Starting...", "DBCore");
                
                /// filling the prepared statement
                sqlCommInsertAccess.Parameters[0].Value = Convert.ToByte(htPropBag["Day"]);
                sqlCommInsertAccess.Parameters[1].Value = Convert.ToByte(htPropBag["Month"]);
                sqlCommInsertAccess.Parameters[2].Value = Convert.ToInt16(htPropBag["Year"]);
                sqlCommInsertAccess.Parameters[3].Value = Convert.ToInt64(htPropBag["UserID"]);
                sqlCommInsertAccess.Parameters[4].Value = Convert.ToInt64(htPropBag["SiteID"]);
                // The unsigned sum is converted to single precision, which holds about seven
                // significant digits. A total of 123456789 bytes is therefore sent as 123456792.
                sqlCommInsertAccess.Parameters[5].Value = Convert.ToSingle(htPropBag["TotalBW"]);
                // The @count parameter takes the bag's Hits value. The three time fields go in as
                // 32-bit integers, and a missing key becomes 0.
                sqlCommInsertAccess.Parameters[6].Value = Convert.ToInt32(htPropBag["Hits"]);
                sqlCommInsertAccess.Parameters[7].Value = Convert.ToInt32(htPropBag["TotalTime"]);
                sqlCommInsertAccess.Parameters[8].Value = Convert.ToInt32(htPropBag["UserTotalTime"]);
                sqlCommInsertAccess.Parameters[9].Value = Convert.ToInt32(htPropBag["SiteTotalTime"]);

                /// executing the statement
                sqlCommInsertAccess.ExecuteNonQuery();

                DebugHelper.LogInfo("InsertAccess: DONE", "DBCore");

                bRet = true;
            }
            catch (SqlException sqlEx)
            {
                // handle SQL Server down case
                if (sqlEx.Number == 2 || sqlEx.Number == 233)
                {
                    settings.SqlServerTimeout = true;
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                }

                DebugHelper.LogError(sqlEx, "DBCore");
                bRet = false;
            }
            catch (Exception ex)
            {
                bRet = false;
                DebugHelper.LogError(ex, "DBCore");
            }

            return bRet;
        }
        #endregion
        #region IDisposable Members

        /// <summary>
        /// Releases the five prepared commands and nulls each field, so a second call finds them
        /// null and does nothing. The write methods dispose the connection and transaction, not
        /// this method.
        /// </summary>
        public void Dispose()
        {
            if (sqlCommInsertAccess != null)
            {
                sqlCommInsertAccess.Dispose();
                sqlCommInsertAccess = null;
            }
            if (sqlCommInsertBlocked != null)
            {
                sqlCommInsertBlocked.Dispose();
                sqlCommInsertBlocked = null;
            }
            if (sqlCommInsertCategory != null)
            {
                sqlCommInsertCategory.Dispose();
                sqlCommInsertCategory = null;
            }
            if (sqlCommInsertSite != null)
            {
                sqlCommInsertSite.Dispose();
                sqlCommInsertSite = null;
            }
            if (sqlCommInsertUser != null)
            {
                sqlCommInsertUser.Dispose();
                sqlCommInsertUser = null;
            }
        }

        #endregion
    }
}
