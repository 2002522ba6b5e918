/*
 * Sets up and probes the SQL Server database behind DBCore. The constructor builds one connection
 * from the shared settings. Each instance method opens that connection, runs a query or an
 * embedded .sql resource, closes it, and reports success as a bool, logging errors instead of
 * throwing. The check methods test for a table and a stored procedure by name, and
 * CreateSQLDatabase runs the schema and procedure scripts in one transaction. Two static helpers
 * keep a password in per-user isolated storage.
 */
using System;
using static DBCore.DBCore;
using System.Data.SqlClient;
using System.Data.Sql;
using System.IO;
using System.Reflection;
using System.IO.IsolatedStorage;

namespace DBCore
{
    public class SQLDbHandler
    {
        String sqlConnectionString = null;

        SqlConnection conn = null;
        SqlTransaction trans = null;
        
       
        public SQLDbHandler()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            // Missing settings become empty strings; ConnectTimeout is in seconds, so a connect
            // attempt can wait up to 150 s before failing.
            builder.DataSource = settings.SQLServerName ?? String.Empty;
            builder.InitialCatalog = settings.SQLDatabase ?? String.Empty;
            builder.UserID = settings.SQLServerUsername ?? String.Empty;
            builder.Password = settings.SQLServerPW ?? String.Empty;
            builder.ConnectTimeout = 150;
            sqlConnectionString = builder.ConnectionString;
            conn = new SqlConnection(sqlConnectionString);
        }

        public bool CheckSQLDatabaseForTable()
        {
            bool retVal = false;
            try
            {
                conn.Open();
                // ExecuteScalar returns the first column of the first row, here TABLE_CATALOG, or
                // null when no table named category exists, so any match yields true.
                string sql = "SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'category';";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    string tblName = (string)cmd.ExecuteScalar();
                    if (tblName == null)
                        retVal = false;
                    else
                        retVal = true;
                }
            }
            catch (SqlException e)
            {
                // For error numbers 2 and 233 the code treats the server as unreachable and raises
                // settings.SqlServerTimeout, then logs the error as for any other SqlException.
                if (e.Number == 2 || e.Number == 233)
                {
                    settings.SqlServerTimeout = true;
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                }
                DebugHelper.LogError(e, "DBCore");
                retVal = false;
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
                retVal = false;
            }
            finally
            {
                if (conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
                conn.Close();
            }
            return retVal;
        }

        public bool CheckSQLDatabaseForSP()
        {
            bool retVal = false;
            try
            {
                conn.Open();
                // Same probe as CheckSQLDatabaseForTable, checking for a routine named INSERTUSER;
                // the first column of ROUTINES, SPECIFIC_CATALOG, is non-null for any match.
                string sql = "SELECT * FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_NAME='INSERTUSER';";
                using (SqlCommand cmd = new SqlCommand(sql, conn))
                {
                    string tblName = (string)cmd.ExecuteScalar();
                    if (tblName == null)   
                        retVal = false;
                    else
                        retVal = true;
                }
            }
            catch (SqlException e)
            {
                if (e.Number == 2 || e.Number == 233)
                {
                    settings.SqlServerTimeout = true;
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                }
                DebugHelper.LogError(e, "DBCore");
                retVal = false;
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
                retVal = false;
            }
            finally
            {
                if (conn.State == System.Data.ConnectionState.Open)
                    conn.Close();
                conn.Close();
            }
            return retVal;
        }

        public bool CreateSQLDatabase()
        {
            bool retVal = false;

            try
            {
                Stream sqlScriptFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("DBCore.SQLServerScript.sql");
                if (sqlScriptFile == null)
                    throw new Exception("SQL Script is missing");
                StreamReader reader = new StreamReader(sqlScriptFile);
                string sqlStmt = reader.ReadToEnd();


                conn.Open();

                // Both scripts share one transaction and are committed only after the last command
                // succeeds.
                trans = conn.BeginTransaction();

                using (SqlCommand script = new SqlCommand(sqlStmt, conn, trans))
                {
                    
                    script.ExecuteNonQuery();

                    //Stored procedure
                    sqlScriptFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("DBCore.SQLServerSPScript.sql");
                    if (sqlScriptFile == null)
                        throw new Exception("SQL Script is missing");
                    reader = new StreamReader(sqlScriptFile);
                    sqlStmt = reader.ReadToEnd();

                    // The procedure script is split on '~' and each piece is sent as its own
                    // command, so '~' marks where one batch ends and the next begins.
                    String[] queries = sqlStmt.Split('~');
                    SqlCommand runScript = new SqlCommand();
                    for (int i = 0; i < queries.Length; i++)
                    {
                        using (runScript = new SqlCommand(queries[i], conn, trans))
                        {
                            runScript.ExecuteNonQuery();
                        }
                    }
                    trans.Commit();
                }
                retVal = true;
            }
            catch (Exception e)
            {
                try
                {
                    // trans is still null if the failure came before BeginTransaction, as with a
                    // missing resource; errors from Rollback itself are ignored so the original
                    // exception is the one logged.
                    if (trans != null)
                        trans.Rollback();
                }
                catch{ }
                DebugHelper.LogError(e, "DBCore");
                retVal = false;
            }
            finally
            {
                if (trans != null)
                    trans.Dispose();
                if (conn != null)
                {
                    if (conn.State == System.Data.ConnectionState.Open)
                        conn.Close();
                    // Unlike the other methods, this disposes conn, so no other method should use
                    // this instance afterwards.
                    conn.Dispose();
                }
            }
            return retVal;
        }


        /// <summary>
        /// Writes pwd as one line to a file named elementid in the store for the current user and
        /// assembly; failures are only logged. OpenOrCreate does not truncate, so writing abc over
        /// an older abcdefgh leaves abc, a line break, then fgh; RetrieveSQLServerPassword still
        /// returns abc because it reads only the first line.
        /// </summary>
        public static void StoreSQLServerPassword(String pwd, String elementid)
        {
            try
            {
                IsolatedStorageFile isoFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User |
                                                    IsolatedStorageScope.Assembly, null, null);
                StreamWriter writer = new StreamWriter(new IsolatedStorageFileStream(elementid, FileMode.OpenOrCreate, isoFile));
                writer.WriteLine(pwd);
                writer.Close();
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }
        }

        /// <summary>
        /// Returns the first line of the file named elementid, String.Empty if it cannot be read
        /// (for example FileMode.Open on a missing file), or null if the file is empty.
        /// </summary>
        internal static String RetrieveSQLServerPassword(String elementid)
        {
            String retPwd = String.Empty;
            try
            {

                IsolatedStorageFile isoFile = IsolatedStorageFile.GetStore(IsolatedStorageScope.User |
                                                    IsolatedStorageScope.Assembly, null, null);

                StreamReader reader = new StreamReader(new IsolatedStorageFileStream(elementid, FileMode.Open, isoFile));
                retPwd = reader.ReadLine();
                reader.Close();
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
            }
            return retPwd;
        }


        /// <summary>
        /// Runs the embedded settings-table script as one command with no transaction; conn is
        /// closed but not disposed, so the instance stays usable.
        /// </summary>
        internal bool RunSettingsTableCreationScript()
        {
            bool rVal = false;
            try
            {
                Stream sqlScriptFile = Assembly.GetExecutingAssembly().GetManifestResourceStream("DBCore.SQLServerSettingsTableScript.sql");
                if (sqlScriptFile == null)
                    throw new Exception("SQL Script (SQLServerSettingsTableScript) is missing");
                StreamReader reader = new StreamReader(sqlScriptFile);
                string sqlStmt = reader.ReadToEnd();
                conn.Open();

                using (SqlCommand script = new SqlCommand(sqlStmt, conn))
                {
                    script.ExecuteNonQuery();
                }
                rVal = true;
            }
            catch (SqlException e)
            {
                if (e.Number == 2 || e.Number == 233)
                {
                    settings.SqlServerTimeout = true;
                    DebugHelper.LogWarning("SQL Server not found!", "DBCore");
                }
                DebugHelper.LogError(e, "DBCore");
                rVal = false;
            }
            catch (Exception e)
            {
                DebugHelper.LogError(e, "DBCore");
                rVal = false;
            }
            finally
            {
                if (conn != null)
                    conn.Close();
            }
            return rVal;
        }
    }
}
