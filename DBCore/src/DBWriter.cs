/*
 * Writes web-access and blocked-request records, each carried as a Hashtable of named values, into
 * a Firebird database through stored procedures, and then hands the same records to a
 * ReportingWriter. A write opens the connection and starts one transaction that every prepared and
 * per-call command shares. It then adds derived values to the bag and resolves user, category and
 * site ids, either from static per-process caches or from insert procedures. Last it inserts the
 * access or blocked row, plus optional backtrack and engine rows. Any failure rolls back, drops
 * cached ids for the bags involved and returns false, and the connection is closed and disposed
 * when the write ends.
 */
using System;
using static DBCore.DBCore;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using LANDETRO.WebMonitor.DataFactory.Base;
using FirebirdSql.Data.FirebirdClient;

namespace DBCore
{
    /// <summary>
    /// Each instance owns its connection, prepared commands and current transaction, while the
    /// three id caches are static and shared by all instances under their own locks. The order of
    /// use is: construct, call one of the write methods, then dispose to release the prepared
    /// commands.
    /// </summary>
    public class DBWriter : IDisposable
    {
        /// <summary>
        /// Stores the bag for WritePropBagToDB, loads the user and category caches (only on the
        /// first construction in the process) and builds the prepared insert commands. Cache
        /// loading logs its own errors, but exceptions from building the commands propagate to the
        /// caller.
        /// </summary>
        public DBWriter(Hashtable propBag)
        {
            try
            {                
                fbConn = new FirebirdSql.Data.FirebirdClient.FbConnection("User=SYSDBA; Password=YOUR_PASSWORD; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
                // Only WritePropBagToDB uses this bag as given; WritePropBagListToDB overwrites it
                // with each list entry in turn.
                htPropBag = propBag;

                // Both fills open and close the connection themselves, so it is closed again
                // before any write method opens it for its transaction.
                FillUserHT();
                FillCategoryHT();
                PrepareCmds();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Leaves htPropBag null for use with WritePropBagListToDB, which assigns each bag itself;
        /// the rest matches the other constructor.
        /// </summary>
        public DBWriter()
        {
            try
            {
                fbConn = new FirebirdSql.Data.FirebirdClient.FbConnection("User=SYSDBA; Password=YOUR_PASSWORD; Database=Interface\\App_Data\\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
                
                FillUserHT();
                FillCategoryHT();
                PrepareCmds();
            }
            catch
            {
                throw;
            }
        }
        #region IDisposable Members

        /// <summary>
        /// Explicit implementation, so it is reached only through an IDisposable reference or a
        /// using block. It disposes the five prepared commands and nulls them. The connection and
        /// transaction are left alone because each write method closes and disposes them in its
        /// finally block.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (fbCommInsertSite != null)
            {
                fbCommInsertSite.Dispose();
                fbCommInsertSite = null;
            }

            if (fbCommInsertAccess != null)
            {
                fbCommInsertAccess.Dispose();
                fbCommInsertAccess = null;
            }

            if (fbCommInsertBTAccess != null)
            {
                fbCommInsertBTAccess.Dispose();
                fbCommInsertBTAccess = null;
            }

            if (fbCommInsertBlocked != null)
            {
                fbCommInsertBlocked.Dispose();
                fbCommInsertBlocked = null;
            }

            if (fbCommInsertBTBlocked != null)
            {
                fbCommInsertBTBlocked.Dispose();
                fbCommInsertBTBlocked = null;
            }
        }

        #endregion

        #region Private Internal Methods

        /// <summary>
        /// Builds the five reusable stored-procedure commands. The insert methods fill parameters
        /// by position, so the order of Parameters.Add calls here must match the indexes used
        /// there. For example, InsertAccess sets indexes 0 to 16 and reads the procedure result
        /// from index 17, the RETVAL added last.
        /// </summary>
        private void PrepareCmds()
        {
            //INSERTSITE
            fbCommInsertSite = new FbCommand("INSERTSITE", fbConn);
            fbCommInsertSite.CommandType = System.Data.CommandType.StoredProcedure;
            fbCommInsertSite.Parameters.Add("@SITE", FbDbType.VarChar);
            fbCommInsertSite.Parameters.Add("@DOMAINNAME", FbDbType.VarChar);
            
            // ReturnValue direction means nothing is sent; after ExecuteNonQuery, InsertSite reads
            // the site id from this parameter at index 2.
            FbParameter fbPInsertSiteRetVal = fbCommInsertSite.Parameters.Add("@RETVAL", FbDbType.Integer);
            fbPInsertSiteRetVal.Direction = System.Data.ParameterDirection.ReturnValue;

            //INSERTACCESS
            fbCommInsertAccess = new FbCommand("INSERTACCESS", fbConn);
            fbCommInsertAccess.CommandType = System.Data.CommandType.StoredProcedure;
            fbCommInsertAccess.Parameters.Add("@USERID", FbDbType.BigInt);
            fbCommInsertAccess.Parameters.Add("@SITEID", FbDbType.BigInt);
            fbCommInsertAccess.Parameters.Add("@CATEGORYID", FbDbType.BigInt);
            fbCommInsertAccess.Parameters.Add("@FROMIP", FbDbType.VarChar);
            fbCommInsertAccess.Parameters.Add("@SERVICETYPEIN", FbDbType.Integer);
            fbCommInsertAccess.Parameters.Add("@SERVICETYPEOUT", FbDbType.Integer);
            fbCommInsertAccess.Parameters.Add("@PAYLOADTYPEIN", FbDbType.Integer);
            fbCommInsertAccess.Parameters.Add("@PAYLOADTYPEOUT", FbDbType.Integer);
            fbCommInsertAccess.Parameters.Add("@BYTESIN", FbDbType.BigInt);
            fbCommInsertAccess.Parameters.Add("@BYTESOUT", FbDbType.BigInt);
            fbCommInsertAccess.Parameters.Add("@HITS", FbDbType.Integer);
            fbCommInsertAccess.Parameters.Add("@ACCESSDATE", FbDbType.Date);
            fbCommInsertAccess.Parameters.Add("@TIMESLOT", FbDbType.Integer);
            fbCommInsertAccess.Parameters.Add("@TIMEFROM", FbDbType.Time);
            fbCommInsertAccess.Parameters.Add("@TIMETO", FbDbType.Time);
            fbCommInsertAccess.Parameters.Add("@TOTALTIME", FbDbType.Integer);
            fbCommInsertAccess.Parameters.Add("@NONREFERRAL", FbDbType.Integer);
            
            // Index 17; InsertAccess returns its value, and WriteToFBDB stores it in the bag as
            // AccessID for InsertBackTrackAccess.
            FbParameter fbPInsertAccessRetVal = fbCommInsertAccess.Parameters.Add("@RETVAL", FbDbType.BigInt);
            fbPInsertAccessRetVal.Direction = System.Data.ParameterDirection.ReturnValue;

            //BACKTRACK ACCESS
            fbCommInsertBTAccess = new FbCommand("INSERTBACKTRACKACCESS", fbConn);
            fbCommInsertBTAccess.CommandType = System.Data.CommandType.StoredProcedure;
            // The two backtrack commands declare no result parameter; their callers only watch for
            // exceptions.
            fbCommInsertBTAccess.Parameters.Add("@ACCESSID", FbDbType.BigInt);
            fbCommInsertBTAccess.Parameters.Add("@ACCESSDATE", FbDbType.Date);

	        //INSERTBLOCKED
	        fbCommInsertBlocked = new FbCommand("INSERTBLOCKED", fbConn);
            fbCommInsertBlocked.CommandType = System.Data.CommandType.StoredProcedure;
            fbCommInsertBlocked.Parameters.Add("@SITEID", FbDbType.BigInt);
            fbCommInsertBlocked.Parameters.Add("@USERID", FbDbType.BigInt);
            fbCommInsertBlocked.Parameters.Add("@CATEGORYID", FbDbType.BigInt);
            fbCommInsertBlocked.Parameters.Add("@FROMIP", FbDbType.VarChar);
            fbCommInsertBlocked.Parameters.Add("@BLOCKACTION", FbDbType.VarChar);
            fbCommInsertBlocked.Parameters.Add("@DESCRIPTION", FbDbType.VarChar);
            fbCommInsertBlocked.Parameters.Add("@MIMETYPE", FbDbType.VarChar);
            fbCommInsertBlocked.Parameters.Add("@REALTYPE", FbDbType.Integer);
            fbCommInsertBlocked.Parameters.Add("@DATEBLOCKED", FbDbType.Date);
            fbCommInsertBlocked.Parameters.Add("@TIMEBLOCKED", FbDbType.Time);
            fbCommInsertBlocked.Parameters.Add("@POLICYNAME", FbDbType.VarChar);
            fbCommInsertBlocked.Parameters.Add("@VIRUSNAME", FbDbType.VarChar);
	        fbCommInsertBlocked.Parameters.Add("@FULLSITE", FbDbType.VarChar);

            // Index 13, read by InsertBlocked as the new BlockedID, which InsertBackTrackBlocked
            // and InsertEngineBlockedRow then use.
            FbParameter fbPInsertBlockedRetVal = fbCommInsertBlocked.Parameters.Add("@RETVAL", FbDbType.BigInt);
            fbPInsertBlockedRetVal.Direction = System.Data.ParameterDirection.ReturnValue;
                        
            //BACKTRACK BLOCKED
            fbCommInsertBTBlocked = new FbCommand("INSERTBACKTRACKBLOCKED", fbConn);
            fbCommInsertBTBlocked.CommandType = System.Data.CommandType.StoredProcedure;
            fbCommInsertBTBlocked.Parameters.Add("@BLOCKEDID", FbDbType.BigInt);
            fbCommInsertBTBlocked.Parameters.Add("@DATEBLOCKED", FbDbType.Date);
        }

        /// <summary>
        /// Must run after fbConn.Open. It starts one transaction and attaches it to all prepared
        /// commands. Commands created per call (user, category, engine and total-time queries)
        /// receive fbTrans in their constructors instead. As a result, every statement of one write
        /// sees the others' uncommitted rows, and all of them roll back together.
        /// </summary>
        private void BeginFbTransaction()
        {
            fbTrans = fbConn.BeginTransaction();
            fbCommInsertSite.Transaction = fbTrans;
            fbCommInsertAccess.Transaction = fbTrans;
            fbCommInsertBTAccess.Transaction = fbTrans;
            fbCommInsertBlocked.Transaction = fbTrans;
            fbCommInsertBTBlocked.Transaction = fbTrans;
        }

        /// <summary>
        /// Commits only; disposal of fbTrans happens in the finally blocks of the write methods.
        /// </summary>
        private void CommitFbTransaction()
        {
            fbTrans.Commit();
        }

        /// <summary>
        /// Loads USERS into the static userTable once per process using double-checked locking. The
        /// outer null test skips the lock on later constructions, and the inner one stops a thread
        /// that waited on the lock from loading again. Names are keyed by their string form and map
        /// to the id as UInt64, and the first row wins for a repeated name.
        /// </summary>
        private void FillUserHT()
        {
            if (userTable == null)
            {
                lock (userTableLock)
                {
                    if (userTable == null)
                    {
                        try
                        {
                            // The table is assigned before the query runs. If opening or reading
                            // then throws, the exception is only logged and the empty or partly
                            // filled table stays in place, so no later instance reloads it. Names
                            // missing from it fall through to INSERTUSER.
                            userTable = new Hashtable();

                            // Opened here and closed in finally, so the connection is closed again
                            // when the constructor continues.
                            fbConn.Open();

                            string query = "SELECT USERS.USERID, USERS.USERNAME FROM USERS;";
                            using (FbCommand fbComm = new FbCommand(query, fbConn))
                            {
                                using (FbDataReader fbDR = fbComm.ExecuteReader())
                                {
                                    int usernameIndex = fbDR.GetOrdinal("USERNAME");
                                    int useridIndex = fbDR.GetOrdinal("USERID");
                                    string user = "";
                                    while (fbDR.Read())
                                    {
                                        // Added Check To make Sure we don't add duplicates
                                        user = Convert.ToString(fbDR[usernameIndex]);
                                        if (!userTable.ContainsKey(user))
                                        {
                                            userTable.Add(user, Convert.ToUInt64(fbDR[useridIndex]));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugHelper.LogError(ex, "DBCore");
                        }
                        finally
                        {
                            if (fbConn.State == System.Data.ConnectionState.Open)
                                fbConn.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as FillUserHT, loading CATEGORIES into categoryTable. The site cache has no
        /// such preload: sitesTable starts empty and is filled only by InsertSite.
        /// </summary>
        private void FillCategoryHT()
        {
            if (categoryTable == null)
            {
                lock (categoryTableLock)
                {
                    if (categoryTable == null)
                    {
                        try
                        {
                            // As with userTable, a failure after this assignment leaves the table
                            // empty or partial, and InsertCategory then asks the procedure for any
                            // name it lacks.
                            categoryTable = new Hashtable();

                            fbConn.Open();

                            string query = "SELECT CATEGORIES.CATEGORYID, CATEGORIES.CATEGORYNAME FROM CATEGORIES;";
                            using (FbCommand fbComm = new FbCommand(query, fbConn))
                            {
                                using (FbDataReader fbDR = fbComm.ExecuteReader())
                                {
                                    int categoryIndex = fbDR.GetOrdinal("CATEGORYNAME");
                                    int categoryidIndex = fbDR.GetOrdinal("CATEGORYID");
                                    string category = "";
                                    while (fbDR.Read())
                                    {
                                        // Added Check To make Sure we don't add duplicates
                                        category = Convert.ToString(fbDR[categoryIndex]);
                                        if (!categoryTable.ContainsKey(category))
                                        {
                                            categoryTable.Add(category, Convert.ToUInt64(fbDR[categoryidIndex]));
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            DebugHelper.LogError(ex, "DBCore");
                        }
                        finally
                        {
                            if (fbConn.State == System.Data.ConnectionState.Open)
                                fbConn.Close();
                        }
                    }
                }
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Writes all bags in one Firebird transaction, so every bag's rows are committed or none
        /// are. On the first failing bag, or on any exception, it rolls back and returns false. It
        /// also drops cached ids for every bag in the list, including bags written before the
        /// failure, because the rollback undid their inserts too.
        /// </summary>
        public bool WritePropBagListToDB(List<Hashtable> htList)
        {
            try
            {
                fbConn.Open();

                BeginFbTransaction();

                foreach (Hashtable ht in htList)
                {
                    // The helper methods all read htPropBag, so it is pointed at each bag before
                    // WriteToFBDB; derived values and ids are added to that bag in place.
                    htPropBag = ht;
                    if (!WriteToFBDB())
                    {
                        // An Error was encountered, do not continue.
                        try { fbTrans.Rollback(); }
                        catch { }
                        ForgetIds(htList);
                        return false;
                    }
                }

                // The Firebird rows are committed before the reporting write, so a reporting
                // failure cannot undo them.
                CommitFbTransaction();

                // Writing to the SQL Server will occur outside this firebird connection
                if (!WriteListToSQLServer(htList))
                {
                    // Only when the reporting write returns false, a second transaction records a
                    // backtrack row for every bag. Each row uses the AccessID or BlockedID that
                    // the bag received during the first pass.
                    BeginFbTransaction();
                    foreach (Hashtable ht in htList)
                    {
                        htPropBag = ht;
                        WriteBackTrack();
                    }

                    CommitFbTransaction();
                }
            }
            catch (Exception ex)
            {
                // fbTrans is still null when Open or BeginTransaction threw. Rollback errors are
                // swallowed so that the original exception is the one logged.
                try { if( fbTrans != null) fbTrans.Rollback(); }
                catch { }
                ForgetIds(htList);
                DebugHelper.LogError(ex, "DBCore");
                return false;
            }
            finally
            {
                // Runs after every path, including the early return false, and closes and disposes
                // the transaction and connection. Errors during cleanup are logged rather than
                // thrown, so they do not replace the method's result.
                try 
                {
                    if (fbTrans != null)
                        fbTrans.Dispose();
                    if (fbConn != null)
                    {
                        if (fbConn.State == System.Data.ConnectionState.Open)
                            fbConn.Close();
                        fbConn.Dispose();
                    }
                }
                catch(Exception ex) 
                { 
                    DebugHelper.LogError(ex, "DBCore");
                }
            }
            // Reached only after the Firebird rows committed; a failed reporting write still ends
            // here with true, after the backtrack pass.
            return true;
        }


        /// <summary>
        /// Single-bag version of WritePropBagListToDB, working on the bag given to the constructor.
        /// Unlike the list version, the reporting write and any backtrack row happen before the
        /// commit, inside the same transaction as the main rows. This lets the total-time queries
        /// that WriteToSQLServer runs count the row just inserted.
        /// </summary>
        public bool WritePropBagToDB()
        {
            try
            {
                fbConn.Open();

                BeginFbTransaction();

                if (!WriteToFBDB())
                {
                    // An Error was encountered, do not continue.

                    try { fbTrans.Rollback(); }
                    catch { }
                    ForgetIds(new[] { htPropBag });
                    return false;
                }


                // Writing to the SQL Server will occur outside this firebird connection
                if (!WriteToSQLServer())
                {
                    // Runs inside the still-open transaction, so the backtrack row is committed
                    // together with the main rows.
                    WriteBackTrack();
                }

                CommitFbTransaction();
            }
            catch( Exception ex )
            {
                try { if( fbTrans != null) fbTrans.Rollback(); }
                catch { }
                // Wraps the single bag so ForgetIds takes the same kind of sequence as in the list
                // version; ForgetIds skips a null bag.
                ForgetIds(new[] { htPropBag });
                DebugHelper.LogError( ex, "DBCore" );
                return false;
            }
            finally
            {
                try 
                {
                    if (fbTrans != null)
                        fbTrans.Dispose();
                    if (fbConn != null)
                    {
                        if (fbConn.State == System.Data.ConnectionState.Open)
                            fbConn.Close();
                        fbConn.Dispose();
                    }
                }
                catch(Exception ex) 
                { 
                    DebugHelper.LogError(ex, "DBCore");
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true without writing when reporting is disabled or the timeout flag is set, so
        /// the caller skips the backtrack pass. Otherwise it returns the ReportingWriter's result,
        /// and any exception counts as failure. The bags go through without the SiteTotalTime and
        /// UserTotalTime keys that WriteToSQLServer adds.
        /// </summary>
        private bool WriteListToSQLServer(List<Hashtable> htList)
        {
            try
            {
                if (settings.SQLServerReportingEnabled == false || settings.SqlServerTimeout == true) 
                    return true;
                using (ReportingWriter sqlDBWriter = new ReportingWriter())
                {
                    // The timeout flag is tested again after the writer is created; if it is set
                    // by then, the method falls through to return false.
                    if (!settings.SqlServerTimeout)
                    {
                        return sqlDBWriter.WritePropBagListToDB(htList);
                    }
                }
            }
                
            catch ( Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
                return false;
            }
            return false;
        }

        /// <summary>
        /// Single-bag reporting write with the same early true for disabled reporting or a set
        /// timeout. For access records it first adds the site's and user's total minutes for the
        /// day, computed inside the open Firebird transaction; blocked records go through without
        /// them.
        /// </summary>
        private bool WriteToSQLServer()
        {
            try
            {
                if (settings.SQLServerReportingEnabled == false || settings.SqlServerTimeout == true) 
                    return true;

                if (Convert.ToInt32(htPropBag["AccessFlag"]) != 0) //not BLOCKED
                {
                    // Hashtable.Add throws when the key already exists, so a bag can pass through
                    // here only once; that exception is caught below and returns false.
                    htPropBag.Add("SiteTotalTime", GetSiteTotalTime());
                    htPropBag.Add("UserTotalTime", GetUserTotalTime());
                }

                using (ReportingWriter sqlDBWriter = new ReportingWriter(htPropBag))
                {
                    if (!settings.SqlServerTimeout)
                    {
                        return sqlDBWriter.WritePropBagToDB();
                    }
                }

            }
            catch ( Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
                return false;
            }
            return false;
        }

        private void WriteBackTrack()
        {
            try
            {
                // Uses the same AccessFlag test as WriteToFBDB, so the backtrack procedure matches
                // the kind of row written for this bag. Failures are logged and roll back fbTrans,
                // and the method reports nothing to its caller.
                if (Convert.ToInt32(htPropBag["AccessFlag"]) == 0) //BLOCKED
                {
                    if (!InsertBackTrackBlocked())
                    {
                        DebugHelper.LogWarning("Error when attempting to write BackTrackBlocked...", "DBCore");
                        fbTrans.Rollback();
                    }
                }
                else
                {
					if (!InsertBackTrackAccess())
					{
                        DebugHelper.LogWarning("Error when attempting to write BackTrackAccess...", "DBCore");
                        fbTrans.Rollback();
					}
                }
            }
            catch (Exception ex)
            {
                try { fbTrans.Rollback();}
                catch { }
                DebugHelper.LogError(ex, "DBCore");
            }
        }

        /// <summary>
        /// Writes one bag's main rows in the current transaction and returns false, after rolling
        /// back, at the first failed step. Order matters: the prepare step adds Domain (plus
        /// TimeSlot and TotalTime for access records). UserID, CategoryID and SiteID are then added
        /// before the blocked or access insert reads them, and BlockedID must exist before the
        /// engine rows. Every key is added with Hashtable.Add, so a second write of the same bag
        /// throws, which is logged and returns false.
        /// </summary>
        private bool WriteToFBDB()
        {
            try
            {
                // A missing AccessFlag converts to 0 through Convert.ToInt32(null), so it also
                // takes the blocked path.
                if (Convert.ToInt32(htPropBag["AccessFlag"]) == 0) //BLOCKED
                {
                    PrepareItemForBlocked(); 
                }
                else
                {
                    PrepareItem(); //Preprocessing...
                }
                
				bool success = true;

				// The helpers return 0 on failure, and that 0 is still added to the bag, so the
				// out flag must be tested after every call.
				htPropBag.Add("UserID", InsertUser(out success));
                if (!success) 
                { 
                    DebugHelper.LogWarning("Error when attempting to write user...", "DBCore");
                    fbTrans.Rollback(); 
                    return false; 
                }

                htPropBag.Add("CategoryID", InsertCategory(out success));
                if (!success) 
                { 
                    DebugHelper.LogWarning("Error when attempting to write category...", "DBCore");
                    fbTrans.Rollback(); 
                    return false; 
                }

                htPropBag.Add("SiteID", InsertSite(out success));
                if (!success) 
                { 
                    DebugHelper.LogWarning("Error when attempting to write site...", "DBCore");
                    fbTrans.Rollback(); 
                    return false; 
                }

                //BLOCKED
                if (Convert.ToInt32(htPropBag["AccessFlag"]) == 0)
                {
                    htPropBag.Add("BlockedID", InsertBlocked(out success));
                    if (!success) 
                    { 
                        DebugHelper.LogWarning("Error when attempting to write blocked...", "DBCore");
                        fbTrans.Rollback(); 
                        return false; 
                    }

                    //insert backtrackblocked
					if( !settings.SQLServerReportingEnabled && settings.SQLServerBackTrackEnabled && !settings.SqlServerTimeout )
					{
						if (!InsertBackTrackBlocked())
						{
							DebugHelper.LogWarning("Error when attempting to write BackTrackBlocked...", "DBCore");
							fbTrans.Rollback();
							return false;
						}
					}

					//insert engineblocked
					if (!InsertEngineBlocked())
					{
						DebugHelper.LogWarning("Error when attempting to write engineblocked...", "DBCore");
                        fbTrans.Rollback();
						return false;
					}
				}
				 //ACCESS
				else 
				{
					htPropBag.Add("AccessID", InsertAccess(out success));
                    if (!success) 
                    { 
                        DebugHelper.LogWarning("Error when attempting to write access...", "DBCore");
                        fbTrans.Rollback(); 
                        return false; 
                    }

                    //insert backtrackaccess
                    if (!settings.SQLServerReportingEnabled && settings.SQLServerBackTrackEnabled && !settings.SqlServerTimeout)
                    {
                        if (!InsertBackTrackAccess())
                        {
                            DebugHelper.LogWarning("Error when attempting to write BackTrackAccess...", "DBCore");
                            fbTrans.Rollback();
                            return false;
                        }
                    }
                }
				
				return true;
            }      
            catch( Exception ex )
            {
                DebugHelper.LogError( ex, "DBCore" );
                return false;
            }
        }

        /// <summary>
        /// Sums TOTALTIME over the ACCESS rows for this SiteID and AccessDate, inside fbTrans, so
        /// the row just inserted for this bag is counted. Returns 1 when the query fails. When no
        /// row matches, SUM yields NULL, and Convert.ToInt64 of DBNull throws InvalidCastException,
        /// which is logged and also leaves 1.
        /// </summary>
        private long GetSiteTotalTime()
        {
            long totalTime = 1;
            try
            {
                StringBuilder query = new StringBuilder();
                query.Append("SELECT SUM(TOTALTIME) as TOTALMINUTES ");
                query.Append("FROM ACCESS WHERE ACCESS.SITEID=@SITEID AND ACCESS.ACCESSDATE=@ACCESSDATE;");

                using (FbCommand fbSumTotalTime = new FbCommand(query.ToString(), fbConn, fbTrans))
                {
                    fbSumTotalTime.Parameters.Add("@ACCESSDATE", FbDbType.Date).Value = Convert.ToDateTime(htPropBag["AccessDate"]);
                    fbSumTotalTime.Parameters.Add("@SITEID", FbDbType.BigInt).Value = Convert.ToInt64(htPropBag["SiteID"]);

                    totalTime = Convert.ToInt64(fbSumTotalTime.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
            }
            return totalTime;
        }

        /// <summary>
        /// For this user and date, takes the largest TOTALTIME within each TIMESLOT and sums those
        /// maxima, so rows sharing a minute-of-day slot count once. For example, rows (slot 600,
        /// 2), (600, 5) and (605, 3) give 5 + 3 = 8. The default of 1 and the NULL case behave as
        /// in GetSiteTotalTime.
        /// </summary>
        private long GetUserTotalTime()
        {
            long totalTime = 1;
            try
            {
                StringBuilder query = new StringBuilder();
                query.Append("SELECT SUM(TOT) AS TOTALMINUTES ");
                query.Append("FROM( ");
                query.Append("SELECT MAX(ACCESS.TOTALTIME) AS TOT ");
                query.Append("FROM ACCESS WHERE ACCESS.USERID=@USERID AND ACCESS.ACCESSDATE = @ACCESSDATE ");
                query.Append("GROUP BY ACCESS.TIMESLOT, ACCESS.ACCESSDATE);");

                using (FbCommand fbSumTotalTime = new FbCommand(query.ToString(), fbConn, fbTrans))
                {
                    fbSumTotalTime.Parameters.Add("@ACCESSDATE", FbDbType.Date).Value = Convert.ToDateTime(htPropBag["AccessDate"]);
                    fbSumTotalTime.Parameters.Add("@USERID", FbDbType.BigInt).Value = Convert.ToInt64(htPropBag["UserID"]);

                    totalTime = Convert.ToInt64(fbSumTotalTime.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
            }
            return totalTime;
        }

        /// <summary>
        /// Blocked records need only Domain. A blank or whitespace Username is replaced by FromIP
        /// so that user lookup has a name, and a missing Username counts as blank because
        /// Convert.ToString(null) yields an empty string. Errors are only logged, so WriteToFBDB
        /// continues with whatever keys were added.
        /// </summary>
        private void PrepareItemForBlocked()
        {
            try
            {
                DebugHelper.LogInfo("PrepareItem for block: Preprocessing items to prepare them for blocked insertion..", "DBCore");

                if (Convert.ToString(htPropBag["Username"]).Trim() == "")
                {
                    htPropBag["Username"] = htPropBag["FromIP"];    
                }

                htPropBag.Add("Domain", GetDomain());
                DebugHelper.LogInfo("PrepareItem for block: DONE", "DBCore");
            }
            catch ( Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
            }
        }

        /// <summary>
        /// Adds the derived TotalTime, TimeSlot and Domain that InsertAccess and InsertSite read.
        /// If one step throws, the later keys are not added and the error is only logged.
        /// InsertAccess then converts a missing number to 0, and InsertSite sends an empty domain.
        /// </summary>
        private void PrepareItem()
        {
            try
            {
                DebugHelper.LogInfo("PrepareItem: Preprocessing items to prepare them for insertion..", "DBCore");
                htPropBag.Add( "TotalTime", GetTotalTime());
                htPropBag.Add("TimeSlot", GetTimeSlot());
                htPropBag.Add("Domain", GetDomain());
                DebugHelper.LogInfo("PrepareItem: DONE", "DBCore");
            }
            catch( Exception ex )
            {
                DebugHelper.LogError( ex, "DBCore" );
            }
        }

        /// <summary>
        /// Records the current bag's AccessID and AccessDate through the prepared backtrack
        /// command. Returns false on any exception, leaving rollback to its caller.
        /// </summary>
        private bool InsertBackTrackAccess()
        {
			bool success = false;
			try
			{
				DebugHelper.LogInfo("InsertBackTrackAccess: Starting...", "DBCore" );

				fbCommInsertBTAccess.Parameters[0].Value = Convert.ToInt64(htPropBag["AccessID"]);
				fbCommInsertBTAccess.Parameters[1].Value = Convert.ToDateTime(htPropBag["AccessDate"]);

				fbCommInsertBTAccess.ExecuteNonQuery();
                
				DebugHelper.LogInfo("InsertBackTrackAccess: DONE", "DBCore" );
                success = true;
			}
			catch( Exception ex )
			{
				success = false;
				DebugHelper.LogError( ex, "DBCore" );
			}

			return success;
        }

		/// <summary>
		/// Blocked counterpart of InsertBackTrackAccess, keyed by the BlockedID that InsertBlocked
		/// added to the bag. Returns false on any exception, leaving rollback to its caller.
		/// </summary>
		private bool InsertBackTrackBlocked()
		{
			bool success = false;
			try
			{
				DebugHelper.LogInfo("InsertBackTrackBlocked: Starting...", "DBCore");

				fbCommInsertBTBlocked.Parameters[0].Value = Convert.ToInt64( htPropBag[ "BlockedID" ] );
				fbCommInsertBTBlocked.Parameters[1].Value  = Convert.ToDateTime( htPropBag[ "Date" ] );  // stand in for the access date for this record type

				fbCommInsertBTBlocked.ExecuteNonQuery();

				DebugHelper.LogInfo("InsertBackTrackBlocked: DONE", "DBCore" );
				success = true;
			}
			catch( Exception ex )
			{
				success = false;
				DebugHelper.LogError( ex, "DBCore" );
			}

			return success;
        }

        /// <summary>
        /// Fills the prepared blocked command by position (see PrepareCmds) and returns the new id
        /// from RETVAL at index 13. On failure the out flag is false and 0 is returned.
        /// </summary>
        private long InsertBlocked(out bool success)
        {
			long result = 0;
			success     = true;
			
			try
			{
				DebugHelper.LogInfo("InsertBlocked: Starting...", "DBCore");

				fbCommInsertBlocked.Parameters[0].Value = Convert.ToInt64(htPropBag["SiteID"]);
				fbCommInsertBlocked.Parameters[1].Value = Convert.ToInt64(htPropBag["UserID"]);
				fbCommInsertBlocked.Parameters[2].Value = Convert.ToInt64(htPropBag["CategoryID"]);
				fbCommInsertBlocked.Parameters[3].Value = Convert.ToString(htPropBag["FromIP"]);
				fbCommInsertBlocked.Parameters[4].Value = Convert.ToString(htPropBag["Action"]);
				fbCommInsertBlocked.Parameters[5].Value = Convert.ToString(htPropBag["AvReason"]);
				fbCommInsertBlocked.Parameters[6].Value = Convert.ToString(htPropBag["MimeType"]);
				fbCommInsertBlocked.Parameters[7].Value = Convert.ToInt32(htPropBag["RealType"]);
				fbCommInsertBlocked.Parameters[8].Value = Convert.ToDateTime(htPropBag["Date"]);
				fbCommInsertBlocked.Parameters[9].Value = Convert.ToDateTime(htPropBag["Date"]);
				fbCommInsertBlocked.Parameters[10].Value = Convert.ToString(htPropBag["PolicyName"]);
				fbCommInsertBlocked.Parameters[11].Value = Convert.ToString(htPropBag["VirusName"]);
				String asFullSite = Convert.ToString(htPropBag["FullSite"]);
				// Keeps at most 2048 characters, so a 3000-character value keeps its first 2048. A
				// missing FullSite becomes an empty string through Convert.ToString.
				if (asFullSite.Length > 2048) asFullSite = asFullSite.Substring(0, 2048);
				fbCommInsertBlocked.Parameters[12].Value = asFullSite;
				fbCommInsertBlocked.ExecuteNonQuery();

				DebugHelper.LogInfo("InsertBlocked: DONE", "DBCore");
                success = true;
				// success is already true here, but if this cast throws, the catch sets it back to
				// false.
				result  = (Int64)(fbCommInsertBlocked.Parameters[13].Value);
			}
			catch( Exception ex )
			{
				success = false;
				DebugHelper.LogError( ex, "DBCore" );
			}

			return result;
		}

        /// <summary>
        /// Fills the prepared access command at positions 0 to 16 and returns the new access id
        /// from index 17. Missing keys convert to 0, or to DateTime.MinValue for the date and time
        /// values. A value that cannot convert, such as a negative BytesIn for ToUInt64, throws and
        /// gives false.
        /// </summary>
        private long InsertAccess(out bool success)
        {
			long result = 0;
			success     = true;
			
			try
			{
				DebugHelper.LogInfo("InsertAccess: Starting...", "DBCore" );

				fbCommInsertAccess.Parameters[0].Value = Convert.ToInt64(htPropBag["UserID"]);
				fbCommInsertAccess.Parameters[1].Value = Convert.ToInt64(htPropBag["SiteID"]);
				fbCommInsertAccess.Parameters[2].Value = Convert.ToInt64(htPropBag["CategoryID"]);
				fbCommInsertAccess.Parameters[3].Value = Convert.ToString(htPropBag["FromIP"]);
				fbCommInsertAccess.Parameters[4].Value = Convert.ToInt32(htPropBag["ServiceTypeIn"]);
				fbCommInsertAccess.Parameters[5].Value = Convert.ToInt32(htPropBag["ServiceTypeOut"]);
				fbCommInsertAccess.Parameters[6].Value = Convert.ToInt32(htPropBag["PayloadTypeIn"]);
				fbCommInsertAccess.Parameters[7].Value = Convert.ToInt32(htPropBag["PayloadTypeOut"]);
				fbCommInsertAccess.Parameters[8].Value = Convert.ToUInt64(htPropBag["BytesIn"]);
				fbCommInsertAccess.Parameters[9].Value = Convert.ToUInt64(htPropBag["BytesOut"]);
				fbCommInsertAccess.Parameters[10].Value = Convert.ToInt32(htPropBag["Hits"]);
				fbCommInsertAccess.Parameters[11].Value = Convert.ToDateTime(htPropBag["AccessDate"]);
				fbCommInsertAccess.Parameters[12].Value = Convert.ToInt32(htPropBag["TimeSlot"]);
				fbCommInsertAccess.Parameters[13].Value = Convert.ToDateTime(htPropBag["TimeFrom"]);
				fbCommInsertAccess.Parameters[14].Value = Convert.ToDateTime(htPropBag["TimeTo"]);
				fbCommInsertAccess.Parameters[15].Value = Convert.ToInt32(htPropBag["TotalTime"]);
				fbCommInsertAccess.Parameters[16].Value = Convert.ToInt32(htPropBag["NonRef"]);

				fbCommInsertAccess.ExecuteNonQuery();

				DebugHelper.LogInfo("InsertAccess: DONE", "DBCore" );
                success = true;
				result  = (Int64)(fbCommInsertAccess.Parameters[17].Value);
			}
			catch( Exception ex )
			{
				success = false;
				DebugHelper.LogError( ex, "DBCore" );
			}

			return result;

		}

		/// <summary>
		/// Adds one row linking engineName to the current BlockedID within fbTrans. Errors are
		/// logged and rethrown as a new Exception naming the engine, which InsertEngineBlocked
		/// catches.
		/// </summary>
		private void InsertEngineBlockedRow(string engineName)
		{
			try
			{
				DebugHelper.LogInfo("InsertEngineBlockedRow: Starting...", "DBCore");

                using (FbCommand fbCommInsertEngineBlockedRow = new FbCommand("INSERTENGINEBLOCKED", fbConn, fbTrans))
                {
                    fbCommInsertEngineBlockedRow.CommandType = System.Data.CommandType.StoredProcedure;
                    fbCommInsertEngineBlockedRow.Parameters.Add("@ENGINENAME", FbDbType.VarChar).Value = engineName;
                    fbCommInsertEngineBlockedRow.Parameters.Add("@BLOCKEDID", FbDbType.VarChar).Value = Convert.ToInt64(htPropBag["BlockedID"]);
                    fbCommInsertEngineBlockedRow.ExecuteNonQuery();
                }
				DebugHelper.LogInfo("InsertEngineBlockedRow: DONE", "DBCore");
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "DBCore");
				throw new Exception("Error inserting Engineblocked row with engine: " + engineName);
			}
		}

		/// <summary>
		/// Runs INSERTENGINE for the name in fbTrans before the link row is written. Failures are
		/// logged and rethrown with the engine name, as in InsertEngineBlockedRow.
		/// </summary>
		private void InsertEngine(string engineName)
		{
			try
			{
				DebugHelper.LogInfo("InsertEngine: Starting...", "DBCore");

                using (FbCommand fbCommInsertEngine = new FbCommand("INSERTENGINE", fbConn, fbTrans))
                {

                    fbCommInsertEngine.CommandType = System.Data.CommandType.StoredProcedure;
                    fbCommInsertEngine.Parameters.Add("@ENGINENAME", FbDbType.VarChar).Value = engineName;
                    FbParameter fbPInsertEngineRetVal = fbCommInsertEngine.Parameters.Add("@RETVAL", FbDbType.BigInt);
                    fbPInsertEngineRetVal.Direction = System.Data.ParameterDirection.ReturnValue;


                    fbCommInsertEngine.ExecuteNonQuery();
                }
				DebugHelper.LogInfo("InsertEngine: DONE", "DBCore");
			}
			catch (Exception ex)
			{
				DebugHelper.LogError(ex, "DBCore");
				throw new Exception("Error inserting engine: " + engineName);
			}
		}

		/// <summary>
		/// Picks which engine rows to write from PolicyType. Values 0 to 2 and 4 to 6 each write
		/// one fixed engine name, and 3 writes one row per positive scanner flag. A missing
		/// PolicyType converts to 0 and takes case 0. Any value outside 0 to 6 writes nothing and
		/// still returns true, and the first insert that throws stops the rest and returns false.
		/// </summary>
		private bool InsertEngineBlocked()
		{
			bool success = true;
			try
			{
                DebugHelper.LogInfo("InsertEngineBlocked: Starting...", "DBCore");

				// For virus scans, one row is written for each scanner whose flag is set, so
				// zero to three rows; the import sends all three flags, 0 for scanners that did not act.
				switch (Convert.ToInt32(htPropBag["PolicyType"]))
				{
					case 0: //antiphishing (ANTIPHISHING)
						InsertEngine("Antiphishing");
						InsertEngineBlockedRow("Antiphishing");
						break;

					case 1: //downloadcontrol (DLCHECKS)
						InsertEngine("Download Control");
						InsertEngineBlockedRow("Download Control");
						break;

					case 2: //webfiltering (CATEGORY)
						InsertEngine("WebFiltering");
						InsertEngineBlockedRow("WebFiltering");
						break;
                
					case 3: //avscan (VIRUSSCAN)
						// A flag counts only above 0, so missing or zero flags write no row for
						// that scanner, and a bag with none set still succeeds.
						if (Convert.ToInt32(htPropBag["BitDefender"]) > 0)
						{
							InsertEngine("BitDefender");
							InsertEngineBlockedRow("BitDefender");
						}

						if (Convert.ToInt32(htPropBag["Kaspersky"]) > 0)
						{
							InsertEngine("Kaspersky");
							InsertEngineBlockedRow("Kaspersky");
						}

						if (Convert.ToInt32(htPropBag["Norman"]) > 0)
						{
							InsertEngine("Norman");
							InsertEngineBlockedRow("Norman");
						}
						break;
                
					case 4: //blacklist (BLACKLIST)
						InsertEngine("Blacklist");
						InsertEngineBlockedRow("Blacklist");
						break;

					case 5: //firewall / true file(TRUEFILE)
						InsertEngine("Web Browsing");
						InsertEngineBlockedRow("Web Browsing");
						break;

					case 6: //Im Control(IMCONTROL)
						InsertEngine("IM Control");
						InsertEngineBlockedRow("IM Control");
						break;
				}

                success = true;
				DebugHelper.LogInfo("InsertEngineBlocked: DONE", "DBCore" );
			}
			catch( Exception ex )
			{
                success = false;

				DebugHelper.LogError( ex, "DBCore" );
			}

            return success;
        }

        /// <summary>
        /// Returns the cached id for the bag's Username or, on a miss, runs INSERTUSER in fbTrans
        /// and caches the id it returns. The lock is released between the lookup and the insert, so
        /// two threads may both call the procedure for the same new name. The ContainsKey check
        /// before Add stops the second thread from throwing.
        /// </summary>
        private long InsertUser(out bool successful)
        {
			successful = true;
			try
			{
                lock (userTableLock)
                {
                    //try to get from local user hashtable first
                    if (userTable.ContainsKey(htPropBag["Username"]))
                    {
                        return Convert.ToInt64(userTable[Convert.ToString(htPropBag["Username"])]);
                    }
                }

				DebugHelper.LogInfo("InsertUser: Starting...", "DBCore" );

                using (FbCommand fbCommInsertUser = new FbCommand("INSERTUSER", fbConn, fbTrans))
                {
                    fbCommInsertUser.CommandType = System.Data.CommandType.StoredProcedure;
                    // The procedure receives the lower-cased name, while the cache below is keyed
                    // on the bag's value as given.
                    fbCommInsertUser.Parameters.Add("@USERNAME", FbDbType.VarChar).Value = Convert.ToString(htPropBag["Username"]).ToLowerInvariant();

                    FbParameter fbPInsertUserRetVal = fbCommInsertUser.Parameters.Add("@RETVAL", FbDbType.BigInt);
                    // Output direction here, unlike the ReturnValue used by the prepared commands;
                    // the id is read by parameter name after execution.
                    fbPInsertUserRetVal.Direction = System.Data.ParameterDirection.Output;

                    fbCommInsertUser.ExecuteNonQuery();

                    DebugHelper.LogInfo("InsertUser: DONE", "DBCore");

                    successful = true;

                    long retval = (Int64)(fbCommInsertUser.Parameters["@RETVAL"].Value);

                    lock (userTableLock)
                    {
                        //add to the user hashtable after trying to insert. in case of violation, we don't care
                        if (!userTable.ContainsKey(htPropBag["Username"]))
                        {
                            // Cached as Int64, whereas preloaded entries are UInt64; the
                            // Convert.ToInt64 on lookup handles both.
                            userTable.Add(htPropBag["Username"], retval);
                        }
                    }
                    return retval;
                }
			}
            catch ( Exception ex )
            {
                successful = false;
                DebugHelper.LogError( ex , "DBCore");
            }
			return 0;
        }

        /// <summary>
        /// Same cache-then-procedure pattern as InsertUser for the bag's Category, except that the
        /// name is sent unchanged.
        /// </summary>
        private long InsertCategory(out bool successful)
        {
			successful = true;
			try
			{
                lock (categoryTableLock)
                {
                    //try to get from local category hashtable first
                    if (categoryTable.ContainsKey(htPropBag["Category"]))
                    {
                        return Convert.ToInt64(categoryTable[htPropBag["Category"]]);
                    }
                }

				DebugHelper.LogInfo("InsertCategory: Starting...", "DBCore" );

                using (FbCommand fbCommInsertCategory = new FbCommand("INSERTCATEGORY", fbConn, fbTrans))
                {

                    fbCommInsertCategory.CommandType = System.Data.CommandType.StoredProcedure;
                    fbCommInsertCategory.Parameters.Add("@CATEGORYNAME", FbDbType.VarChar).Value = Convert.ToString(htPropBag["Category"]);

                    FbParameter fbPInsertCategoryRetVal = fbCommInsertCategory.Parameters.Add("@RETVAL", FbDbType.BigInt);
                    fbPInsertCategoryRetVal.Direction = System.Data.ParameterDirection.Output;

                    fbCommInsertCategory.ExecuteNonQuery();

                    DebugHelper.LogInfo("InsertCategory: DONE", "DBCore");
                    
                    long retval = (Int64)(fbCommInsertCategory.Parameters["@RETVAL"].Value);

                    lock (categoryTableLock)
                    {
                        //add to the category hashtable after trying to insert. in case of violation, we don't care
                        if (!categoryTable.ContainsKey(htPropBag["Category"]))
                        {
                            categoryTable.Add(htPropBag["Category"], retval);
                        }
                    }
                    return retval;
                }
			}
            catch ( Exception ex )
            {
                successful = false;
                DebugHelper.LogError( ex , "DBCore");
            }
			return 0;
        }

        /// <summary>
        /// Same pattern, using the static sitesTable and the prepared INSERTSITE command, whose
        /// site id comes from the ReturnValue parameter at index 2.
        /// </summary>
        private long InsertSite(out bool successful)
        {
			successful = true;
			try
			{
                lock( sitesTableLock )
                {
                    if( sitesTable.ContainsKey( htPropBag["Site"] ) )
                    {
					    //try to get from local site hashtable first
					    return Convert.ToInt64(sitesTable[htPropBag["Site"]]);
                    }
                }

				DebugHelper.LogInfo("InsertSite: Starting...", "DBCore" );


				string siteName = Convert.ToString( htPropBag[ "Site" ]);
				// Site and domain are each cut to 255 characters before sending, while the cache
				// keeps the full Site value as its key.
				if( siteName.Length > 255 ) siteName = siteName.Substring( 0, 255 );
				fbCommInsertSite.Parameters[0].Value = siteName;

				string domainName = Convert.ToString( htPropBag[ "Domain" ] );
				if( domainName.Length > 255 ) domainName = domainName.Substring( 0, 255 );
				fbCommInsertSite.Parameters[1].Value = domainName;
				
				fbCommInsertSite.ExecuteNonQuery();

				DebugHelper.LogInfo("InsertSite: DONE", "DBCore");

				long retval = (Int64)(fbCommInsertSite.Parameters[2].Value);

				lock( sitesTableLock )
				{
					//add to the site hashtable after trying to insert. in case of violation, we don't care
					if( !sitesTable.ContainsKey( htPropBag[ "Site" ] ) )
					{
						sitesTable.Add( htPropBag[ "Site" ], retval );
					}
				}

				return retval;
            }
            catch ( Exception ex )
            {
				successful = false;
				DebugHelper.LogError( ex , "DBCore");
            }

			return 0;
        }

        /// <summary>
        /// Drops the ids that a rolled-back transaction may have cached for these bags' names; the
        /// procedures hand out the stored id again on the next write.
        /// </summary>
        private static void ForgetIds(IEnumerable<Hashtable> bags)
        {
            // Hashtable.Remove ignores absent keys, so names that were never cached do no harm.
            // The null checks keep missing names from raising ArgumentNullException.
            foreach (Hashtable bag in bags)
            {
                if (bag == null) continue;
                if (bag["Username"] != null) lock (userTableLock) userTable.Remove(bag["Username"]);
                if (bag["Category"] != null) lock (categoryTableLock) categoryTable.Remove(bag["Category"]);
                if (bag["Site"] != null) lock (sitesTableLock) sitesTable.Remove(bag["Site"]);
            }
        }

        /// <summary>
        /// Minutes since midnight of TimeFrom, with seconds dropped: 14:35:50 gives 14 * 60 + 35 =
        /// 875. GetUserTotalTime groups rows by this value.
        /// </summary>
        private int GetTimeSlot()
        {
            DateTime timeFrom = Convert.ToDateTime(htPropBag["TimeFrom"]);
            return (timeFrom.Hour * 60 + timeFrom.Minute);
        }

        /// <summary>
        /// Length of TimeFrom to TimeTo in whole minutes, rounded by Convert.ToInt32, which rounds
        /// halves to even: 2.5 minutes gives 2 and 3.5 gives 4. A TimeTo earlier than TimeFrom
        /// gives a negative count.
        /// </summary>
        private int GetTotalTime()
        {
			DateTime timeFrom = Convert.ToDateTime( htPropBag["TimeFrom"] );
			DateTime timeTo = Convert.ToDateTime( htPropBag["TimeTo"] );
			TimeSpan totalTime = timeTo - timeFrom;

            return Convert.ToInt32( totalTime.TotalMinutes );
        }
        
        /// <summary>
        /// Derives the Domain stored with a site. When Common.IPValid accepts the Site, everything
        /// from the last colon and then from the last slash is removed. Otherwise the last two
        /// labels are kept, or three when the second-to-last label is one of the listed generic
        /// names such as co or com. An exception is logged and returns the value trimmed so far.
        /// </summary>
        private string GetDomain()
        {
            string sDomain = Convert.ToString(htPropBag["Site"]);

            try
            {
                if (Common.IPValid(sDomain))
                {

                    // SITE FIELD INCLUDES THE PORT,
                    // this needs to be taken out before write to Domain
                    int miPos1 = sDomain.LastIndexOf(Convert.ToChar(":"));
                    if (miPos1 > -1)
                        sDomain = sDomain.Remove(miPos1);


                    // SITE FIELD INCLUDES THE PATH,
                    // this needs to be taken out before write to Domain
                    miPos1 = sDomain.LastIndexOf(Convert.ToChar("/"));
                    if (miPos1 > -1)
                        sDomain = sDomain.Remove(miPos1);

                    return sDomain;
                }
                //GET THE SECOND LEVEL DOMAIN
                int iPos = sDomain.LastIndexOf('.');

                if (iPos >= 0)
                {
                    string sTemp = sDomain.Substring(0, iPos);
                    iPos = sTemp.LastIndexOf('.');

                    if (iPos >= 0)
                    {
                        sTemp = sTemp.Substring(iPos);
                        if (!sTemp.EndsWith(".com")
                            && !sTemp.EndsWith(".co")
                            && !sTemp.EndsWith(".org")
                            && !sTemp.EndsWith(".edu")
                            && !sTemp.EndsWith(".biz")
                            && !sTemp.EndsWith(".jobs")
                            && !sTemp.EndsWith(".net"))
                        {
                            sDomain = sDomain.Substring(iPos);
                        }
                        else
                        {
                            // Reached when the second-to-last label is listed, such as co. For
                            // example.co.uk the first dot is that same dot, so the block finds the
                            // same position and .co again. Since the first dot still equals iPos,
                            // it leaves example.co.uk whole.
                            if (sDomain.IndexOf('.') == iPos)
                            {
                                try
                                {
                                    iPos = sDomain.LastIndexOf('.');
                                    if (iPos >= 0)
                                    {
                                        sTemp = sDomain.Substring(0, iPos);
                                        iPos = sTemp.LastIndexOf('.');
                                        if (iPos >= 0)
                                        {
                                            sTemp = sTemp.Substring(iPos);
                                            if (!sTemp.EndsWith(".com")
                                                && !sTemp.EndsWith(".co")
                                                && !sTemp.EndsWith(".org")
                                                && !sTemp.EndsWith(".edu")
                                                && !sTemp.EndsWith(".biz")
                                                && !sTemp.EndsWith(".jobs")
                                                && !sTemp.EndsWith(".net"))
                                            {
                                                sDomain = sDomain.Substring(iPos);
                                            }
                                            else if (sDomain.IndexOf('.') != iPos)
                                            {
                                                sTemp = sDomain.Substring(0, iPos);
                                                iPos = sTemp.LastIndexOf('.');
                                                sDomain = sDomain.Substring(iPos);
                                            }
                                        }
                                    }
                                }
                                catch
                                { }
                            }
                            else
                            {
                                // Deeper names keep three labels. For news.example.co.uk, iPos is
                                // the dot before co; sTemp news.example then gives the dot before
                                // example, so sDomain becomes .example.co.uk and then
                                // example.co.uk.
                                sTemp = sDomain.Substring(0, iPos);
                                iPos = sTemp.LastIndexOf('.');
                                sDomain = sDomain.Substring(iPos);
                            }
                        }
                    }
                    
                    // Each Substring(iPos) result starts with the dot at iPos, so that dot is
                    // removed here.
                    if (sDomain.StartsWith("."))
                    {
                        sDomain = sDomain.Remove(0, 1);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
            }
            return sDomain;

        }

        #endregion

        #region Private Internal Fields

        /// <summary>
        /// Static name-to-id caches shared by every instance, each guarded by its own lock object.
        /// The user and category caches stay null until the first constructor loads them.
        /// </summary>
        private static Hashtable userTable = null;
        private static object userTableLock = new object();

        private static Hashtable categoryTable = null;
        private static object categoryTableLock = new object();

        /// <summary>
        /// Starts empty and fills only through InsertSite.
        /// </summary>
        private static Hashtable sitesTable = new Hashtable();
        private static object sitesTableLock = new object();

        /// <summary>
        /// Opened by each write method and closed and disposed in its finally block.
        /// </summary>
        private FbConnection fbConn;
        /// <summary>
        /// The bag that the helper methods read and add derived keys and ids to.
        /// </summary>
        private Hashtable htPropBag;
        /// <summary>
        /// Current transaction, set by BeginFbTransaction and attached to every command of a write.
        /// </summary>
        private FbTransaction fbTrans;

        /// <summary>
        /// Prepared once by PrepareCmds, reused for every bag, and disposed by Dispose.
        /// </summary>
        private FbCommand fbCommInsertSite;
        private FbCommand fbCommInsertAccess;
        private FbCommand fbCommInsertBTAccess;
        private FbCommand fbCommInsertBlocked;
        private FbCommand fbCommInsertBTBlocked;

        #endregion
    }
}
