/*
 * Deletes history rows older than the retention threshold from the Firebird history database on a
 * timer. The timer fires at once and then every RetentionCheckFrequencyHours hours. Each tick runs
 * a cleanup only when more hours than the frequency have passed since LastRetentionCheck. All four
 * deletes run in one transaction, and the check time is then stored both in the shared settings
 * and in the configuration database through DBCore.UpdateOptionValue. DBCore.settings must already
 * be loaded before the constructor runs.
 */
using System;



using System.Timers;

using System.Data;
using System.Data.SQLite;
using FirebirdSql.Data.FirebirdClient;



namespace DBCore
{
    public class DataRetention
    {
#region Private Members

        /// <summary>
        /// A System.Threading.Timer, so CallbackT runs on a pool thread.
        /// </summary>
        private System.Threading.Timer timer;

        /// <summary>
        /// Replaced by a new connection with the same string after every cleanup run.
        /// </summary>
        FbConnection fbConn = new FbConnection(@"User=SYSDBA; Password=masterkey; Database=Interface\App_Data\WMONHISTORY.fdb; Dialect=3; Charset=NONE;Role=;Pooling=true; MinPoolSize=0;MaxPoolSize=50;ServerType=1;");
 
        /// <summary>
        /// Kept in a field so the catch block can roll it back.
        /// </summary>
        FbTransaction fbTrans;

#endregion Private Members

        public DataRetention()
        {

            DebugHelper.LogInfo("Starting Retention...", "DBCore");

            // A frequency of 0 becomes 24 hours and a threshold of 0 becomes 365 days, and both
            // are written back into the shared settings.
            if (DBCore.settings.RetentionCheckFrequencyHours == 0)
            {
                DBCore.settings.RetentionCheckFrequencyHours = 24;
            }

            if (DBCore.settings.RetentionDaysThreshold == 0)
            {
                DBCore.settings.RetentionDaysThreshold = 365;
            }


            //How many milleseconds per CheckFrequencyHours
            int iMillSeconds = DBCore.settings.RetentionCheckFrequencyHours * 60 * 60 * 1000;
            
            // A due time of 0 makes the first check run immediately.
            timer = new System.Threading.Timer(CallbackT, null, 0, iMillSeconds);

            DebugHelper.LogInfo("Starting Retention... DONE", "DBCore");
        }
        #region Retention

        /// <summary>
        /// The four tables are cleared in one transaction and committed only after every delete
        /// succeeds; on failure the transaction is rolled back and the error is logged.
        /// </summary>
        private void RemoveOldEntriesFromDB()    //WM SE
        {
            try
            {
                try
                {
                    fbConn.Open();

                    FbCommand command;

                    using (fbTrans = fbConn.BeginTransaction())
                    {
                        command = new FbCommand("DELETE FROM BACKTRACKACCESS WHERE BACKTRACKACCESS.ACCESSDATE < @RETENTIONDATE;", fbConn, fbTrans);
                        // With a threshold of 365, the cutoff is now minus 365 days, and rows
                        // dated before it are deleted.
                        command.Parameters.Add("@RETENTIONDATE", FbDbType.Date).Value = DateTime.Now.AddDays(-DBCore.settings.RetentionDaysThreshold);
                        DebugHelper.LogInfo("Starting Retention cleanup for BACKTRACKACCESS Table...", "DBCore");
                        command.ExecuteNonQuery();

                        // The command object is reused, so each new statement sets the one
                        // parameter again.
                        command.CommandText = "DELETE FROM BACKTRACKBLOCKED WHERE BACKTRACKBLOCKED.DATEBLOCKED < @RETENTIONDATE;";
                        command.Parameters["@RETENTIONDATE"].Value = DateTime.Now.AddDays(-DBCore.settings.RetentionDaysThreshold);
                        DebugHelper.LogInfo("Starting Retention cleanup for BACKTRACKBLOCKED Table...", "DBCore");
                        command.ExecuteNonQuery();

                        command.CommandText = "DELETE FROM ACCESS WHERE ACCESS.ACCESSDATE < @RETENTIONDATE;";
                        command.Parameters["@RETENTIONDATE"].Value = DateTime.Now.AddDays(-DBCore.settings.RetentionDaysThreshold);
                        DebugHelper.LogInfo("Starting Retention cleanup for Access Table...", "DBCore");
                        command.ExecuteNonQuery();

                        command.CommandText = "DELETE FROM BLOCKED WHERE BLOCKED.DATEBLOCKED < @RETENTIONDATE;";
                        command.Parameters["@RETENTIONDATE"].Value = DateTime.Now.AddDays(-DBCore.settings.RetentionDaysThreshold);
                        DebugHelper.LogInfo("Starting Retention cleanup for Blocked Table...", "DBCore");
                        command.ExecuteNonQuery();

                        fbTrans.Commit();
                    }

                    DebugHelper.LogInfo("Retention cleanup... DONE", "DBCore");

                }
                catch (System.Exception e)
                {
                    // The rollback has its own try because the transaction may never have started
                    // if Open or BeginTransaction threw.
                    try
                    {
                        fbTrans.Rollback();
                    }
                    catch
                    {
                        //ignore
                    }

                    DebugHelper.LogError(e, "DBCore");
                }
            }
            finally
            {
                if (fbConn.State == System.Data.ConnectionState.Open)
                {
                    fbConn.Close();
                }
                // The connection is disposed after every run and the field is given a fresh
                // connection with the same settings, so later timer runs can open it.
                string connectionString = fbConn.ConnectionString;
                fbTrans.Dispose();
                fbConn.Dispose();
                fbConn = new FbConnection(connectionString);
            }
        
        }

#endregion Retention


        private void CallbackT(object o)
        {
            try
            {
                // For example, with a frequency of 24 and a last check 30 hours ago, 30 > 24 and
                // the cleanup runs.
                if ((DateTime.Now - DBCore.settings.LastRetentionCheck).TotalHours > DBCore.settings.RetentionCheckFrequencyHours)
                {
                    RemoveOldEntriesFromDB();
                    // The in-memory time is updated before it is saved, so if UpdateOptionValue
                    // throws, no cleanup runs again in this process until another full period has
                    // passed.
                    DBCore.settings.LastRetentionCheck = DateTime.Now;
                    DBCore.UpdateOptionValue("LastDataRetentionCheck", DateTime.Now.ToString());
                }

            }
            catch (System.Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }
        }

        public void StopRetention()
        {
            try
            {
                DebugHelper.LogInfo("Stopping Retention...", "DBCore");
                // Passing -1 for both values stops further ticks; a callback that is already
                // running is not waited for.
                timer.Change(-1, -1);
                timer = null;
                DebugHelper.LogInfo("Stopping Retention... DONE", "DBCore");

            }
            catch (System.Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }

        }
    }
}
