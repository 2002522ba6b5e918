/*
 * Creates the Firebird history database in the data folder when its file does not exist yet, then
 * builds the schema from an SQL script embedded in the assembly. The constructor opens a
 * temp-folder log, creates the empty file and calls CreateHistoryDB, which runs every parsed
 * statement through the shared connection inside one transaction. Failures are written to the log
 * rather than thrown.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;

using FirebirdSql.Data.Isql;
using FirebirdSql.Data.FirebirdClient;

namespace WMCfgUpgradeTool
{
    class HistoryFBDBHandler
    {
        /// <summary>
        /// Assigned only when the database file was missing, so CreateHistoryDB depends on the
        /// constructor having set it.
        /// </summary>
        FbConnection fbConn;

        StreamWriter sw;
        public HistoryFBDBHandler(string dataPath)
        {
            // Each run recreates the log, and AutoFlush keeps entries on disk even if the tool
            // stops early.
            sw = File.CreateText(Path.GetTempPath() + "upgradetoolFB.log");
            sw.AutoFlush = true;
            try
            {
                string dbFilePath = dataPath + @"\Interface\App_Data\WMONHISTORY.fdb";
                if (!File.Exists(dbFilePath))
                {
                    // ServerType=1 selects the embedded server, so no separate Firebird service is
                    // needed.
                    string fbConnStr = String.Format("User=SYSDBA; Password=masterkey; Database={0}; Dialect=3; ServerType=1;", dbFilePath);
                    //create emtpy db
                    FbConnection.CreateDatabase(fbConnStr);
                    fbConn = new FbConnection(fbConnStr);
                    CreateHistoryDB();
                }

            }
            catch (Exception e)
            {
                sw.WriteLine("Error: {0}", e.Message);
            }
        }

        public void CreateHistoryDB()
        {
            try
            {
                Stream strm = Assembly.GetExecutingAssembly().GetManifestResourceStream("WMCfgUpgradeTool.FBScript.sql");
                if (strm == null)
                {
                    throw new Exception("SQL in Resource MISSING");
                }
                StreamReader sr = new StreamReader(strm);
                FbScript script = new FbScript(sr.ReadToEnd());
                script.Parse();
                fbConn.Open();
                FbTransaction transaction = fbConn.BeginTransaction();
                foreach (FbStatement sql in script.Results)
                {

                    // A failing statement is logged and skipped; the remaining statements still
                    // run and are committed together.
                    try
                    {
                        FbCommand cmd = new FbCommand();
                        cmd.CommandText = sql.Text;
                        cmd.Connection = fbConn;
                        cmd.Transaction = transaction;
                        cmd.ExecuteNonQuery();
                    }
                    catch (FbException e)
                    {
                        sw.WriteLine("Error: {0}", e.Message);
                    }
                }
                transaction.Commit();
            }
            catch (Exception e)
            {
                sw.WriteLine("Error: {0}", e.Message);
                // Remove the incomplete database so the next run creates the schema again.
                fbConn.Close();
                // The connection is closed first so the file is not held open while being deleted.
                File.Delete(fbConn.Database);
            }
            finally
            {
                fbConn.Close();
            }
        }
    }
}
