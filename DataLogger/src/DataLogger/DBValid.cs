/*
 * Checks whether the reporting database's user_domain table can be queried for a totaltime column,
 * using the SQL Server settings given to the constructor. BatchUpdate treats a false result as the
 * signal to drop the reporting tables.
 */
using System;
using System.Linq;
using System.Data.SqlClient;

using LANDETRO.WebMonitor.Common;

namespace DataLogger
{
    public class DBValid
    {
        private string mSQLServer;
        private string mSQLServerUser;
        private string mSQLServerPass;
        private string mDBName;

        public DBValid(string sqlServer, string sqlServerUser, string sqlServerPass, string dbName)
        {
            mSQLServer = sqlServer;
            mSQLServerUser = sqlServerUser;
            mSQLServerPass = sqlServerPass;
            mDBName = dbName;
        }

        public bool IsDBValid()
        {
            bool dbValid = false;
            
            // Returns exactly the probe result; no other check takes part.
            if (CheckUser_Domain() == true)
            {
                 dbValid = true;
            }
            else 
            {
                 dbValid = false;
            }
            return dbValid;
        }

        private bool CheckUser_Domain()
        {
            bool ret = false;
            // An empty connection is assigned first, so the finally block has an object to close
            // even when an exception occurs before the real connection is built; closing a
            // connection that was never opened does nothing.
            SqlConnection dataConnection = new SqlConnection();
            try
            {
                DebugHelper.LogInfo("Getting MSSQLCommandTimeout from registry...", Common.REPORTING_DEBUG);
                int mssqlCommandTimeoutInSeconds = Common.GetMSSQLCommandTimeout();
                DebugHelper.LogInfo("Command TimeOut in seconds: " + mssqlCommandTimeoutInSeconds, Common.REPORTING_DEBUG);


                string connectionString = "Data Source=\"" + mSQLServer + "\";Initial Catalog=\"" + mDBName + "\";User Id=\"" + mSQLServerUser + "\";Password=\"" + mSQLServerPass + "\";Connection Timeout=0";

                string query = "select top 1 totaltime from user_domain";
                dataConnection = new SqlConnection(connectionString);

                    
                SqlCommand sqlcmd = new SqlCommand(query, dataConnection);
                sqlcmd.CommandTimeout = mssqlCommandTimeoutInSeconds;

                dataConnection.Open();
                // The query runs only to see whether it fails when the table or the totaltime
                // column is missing; no rows are read.
                sqlcmd.ExecuteNonQuery();

                ret = true;
            }
            catch (SqlException sqlex)
            {
                ret = false;
                DebugHelper.LogWarning("CheckUser_Domain expected error (see below)", Common.REPORTING_DEBUG);
                DebugHelper.LogError(sqlex, Common.REPORTING_DEBUG);
            }
            catch (Exception ex)
            {
                ret = false;
                DebugHelper.LogError(ex, Common.REPORTING_DEBUG);
            }
            finally
            {
                dataConnection.Close();
            }

            return ret;
        }
    }
}
