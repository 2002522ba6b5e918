/*
 * Copies one day of logged web-usage data from a DataSet into a SQL Server database, and creates
 * any missing tables on the way in. The DataSet holds users, domains, category, user_domain and
 * blocked_access tables. The constructor loads named SQL statements from an XML document, opens a
 * single connection and begins a single transaction, and the commands and bulk copies here run
 * inside it. Nothing is committed until CommitTransaction or CloseConnection runs, and
 * RollbackTransaction discards the work. Lookup tables are filled one row at a time with a
 * count-then-insert pair. The per-day tables user_domain and restricted_access are built in
 * memory, with names resolved to database ids through hashtables, and then sent with SqlBulkCopy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Data.SqlClient;
using System.Data;

namespace DataLogger
{
    /// <summary>
    /// One instance owns one open connection and one transaction for its whole life. Callers
    /// construct it, optionally call CheckDB, call the Write methods, and finish with
    /// CloseConnection (which commits) or with RollbackTransaction. WriteUserDomain already calls
    /// WriteUsers, and it calls WriteDomains, which calls WriteCategory, so that the ids it
    /// resolves exist in the same transaction.
    /// </summary>
    public class SqlServerWriter
    {
        #region Member variables
        /// <summary>
        /// Opened in the constructor and used by every command built here. Only CloseConnection
        /// closes it.
        /// </summary>
        private SqlConnection mSQLServerConnection;
        /// <summary>
        /// The single local transaction begun right after Open. While it is pending, SqlClient
        /// refuses to run a command on this connection unless the command's Transaction is set to
        /// it, so each command and SqlBulkCopy below is handed this object.
        /// </summary>
        private SqlTransaction mSQLTransaction;
        /// <summary>
        /// Maps statement keys from the writer section of the XML, such as selectUser, insertUser,
        /// insert_domain and select_User_Domain11, to their SQL text. A missing key makes the
        /// indexer return null, so the following ToString call throws.
        /// </summary>
        private Hashtable mHashTable = new Hashtable();
        /// <summary>
        /// The H date (day, month, year) is written on user_domain rows and is the date that
        /// CheckDB searches for in both per-day tables.
        /// </summary>
        private int mDayH;
        private int mMonthH;
        private int mYearH;
        /// <summary>
        /// The A date (day, month, year) is written on each restricted_access row built by
        /// WriteBlockedAccess.
        /// </summary>
        private int mDayA;
        private int mMonthA;
        private int mYearA;
        #endregion

        /// <summary>
        /// Constructor class for the SqlServerWriter class.
        /// </summary>
        /// <param name="sqlXMLDoc"></param>
        /// <param name="serverAddress"></param>
        /// <param name="database"></param>
        /// <param name="myUsername"></param>
        /// <param name="myPassword"></param>
        /// <param name="dayH"></param>
        /// <param name="monthH"></param>
        /// <param name="yearH"></param>
        /// <param name="dayA"></param>
        /// <param name="monthA"></param>
        /// <param name="yearA"></param>
        public SqlServerWriter(XmlDocument sqlXMLDoc, String serverAddress, String database, String myUsername, String myPassword, int dayH, int monthH, int yearH, int dayA, int monthA, int yearA)
        {
            // Any failure here is logged under ReportingDebug and replaced by a plain Exception
            // that carries only a fixed message. The original exception and its details survive
            // only in the log.
            try
            {
                // Reading xml for selecting, inserting etc
                // Reading the sqlStatements section
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Loading SQL statement writer part...", "ReportingDebug");
                // The writer statements must be loaded before any Write method runs, because those
                // methods read all their SQL from mHashTable. The XmlNode indexers select the
                // first child element with each name.
                SQLiteRead.LoadKeyValuePairs(mHashTable, sqlXMLDoc["sqlStatements"]["writer"]);
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Loading SQL statement writer part...DONE", "ReportingDebug");

                // Setting global variables
                this.mDayA = dayA;
                this.mMonthA = monthA;
                this.mYearA = yearA;
                this.mDayH = dayH;
                this.mMonthH = monthH;
                this.mYearH = yearH;

                // Setting the connection string
                String connectionString = "Data Source=\""
                    + serverAddress + "\";"
                    + "Initial Catalog=\""//sql srevar
                    + database + "\";"
                    + "User Id=\""//user name in 
                    + myUsername + "\";"
                    + "Password=\"" //pass
                    + myPassword + "\";"
                    + "Connection Timeout=0";
                // Logs the same connection details as the real string, except that the password is
                // replaced by asterisks.
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Connection String: Data Source=\"" 
                    + serverAddress + "\";"
                    + "Initial Catalog=\""
                    + database + "\";"
                    + "User Id=\""
                    + myUsername + "\";"
                    + "Password=***;Connection Timeout=0", "ReportingDebug");
                // Creating and setting the connection
                this.mSQLServerConnection = new SqlConnection(connectionString);
                // Open has to succeed before BeginTransaction can be called. Because the string
                // sets Connection Timeout=0, SqlClient waits for the connection without a time
                // limit.
                this.mSQLServerConnection.Open();
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("SQL Server connection opened.", "ReportingDebug");

                // Start a transaction
                this.mSQLTransaction = mSQLServerConnection.BeginTransaction();

                // Checks if the database schema is in pace
                CheckCreateDatabaseSchema(sqlXMLDoc);
            }
            catch (Exception ex)
            
            {
                // The connection may already be open and the transaction begun when this catch
                // runs, for example when the schema check fails.
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                throw new Exception("An error occured while trying to write in SQL Server database. Rollback.");
            }
        }

        #region Write procedures
        /// <summary>
        /// Method used to write the Users table
        /// </summary>
        /// <param name="sqliteDataSet">PassIn Collection for Use</param>
        /// <param name="CommandTimeOut">Time out for SQL Database Connection</param>
        public void WriteUsers(DataSet sqliteDataSet, int CommandTimeOut)
        {
            // For each source user row, runs selectUser with the name as stored in the row. When
            // the count it returns is zero, the name is inserted in lower case. A row whose name
            // already exists is left untouched.
            try
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing Users....", "ReportingDebug");
                // Looping all users
                foreach (DataRow row in sqliteDataSet.Tables["users"].Rows)
                {

                    // A fresh command is built for every row, and each one is enlisted in the
                    // shared transaction.
                    using (SqlCommand command = new SqlCommand())
                    {
                        command.CommandTimeout = CommandTimeOut;
                        int result;
                        // The (int) cast below needs the statement's single value to be a SQL int,
                        // such as the result of COUNT(*).
                        command.CommandText = this.mHashTable["selectUser"].ToString();
                        command.Connection = this.mSQLServerConnection;
                        command.Transaction = this.mSQLTransaction;
                        SqlParameter parameter = new SqlParameter();
                        parameter.SqlDbType = SqlDbType.VarChar;
                        parameter.Size = 50;
                        parameter.ParameterName = "userName";
                        parameter.Value = row["name"];
                        command.Parameters.Add(parameter);

                        // A result of zero means the user is not yet in the database. Any other
                        // count skips the insert.
                        result = (int)command.ExecuteScalar();

                        // If the user does not exist in the sql server, insert a new one.
                        if (result == 0)
                        {
                            using (SqlCommand command1 = new SqlCommand())
                            {
                                // Here insertUser is run as a non-query. WriteBlockedAccess runs
                                // the same statement with ExecuteScalar and parses the result as
                                // the new user id.
                                string sql = this.mHashTable["insertUser"].ToString();
                                command1.CommandTimeout = CommandTimeOut;
                                command1.Connection = this.mSQLServerConnection;
                                command1.CommandText = sql;

                                SqlParameter parameter2 = new SqlParameter();
                                parameter2.SqlDbType = SqlDbType.VarChar;
                                parameter2.Size = 50;
                                parameter2.ParameterName = "userName";
                                // Names are stored in lower case. WriteUserDomain later matches
                                // them case-insensitively through ToUpperInvariant keys, and
                                // WriteBlockedAccess matches them through ToLower keys.
                                parameter2.Value = row["name"].ToString().ToLower();
                                command1.Parameters.Add(parameter2);

                                try
                                {
                                    command1.Transaction = this.mSQLTransaction;
                                    // The transaction is assigned just before execution. Without
                                    // it SqlClient would reject the command, because the
                                    // connection has a pending transaction.
                                    command1.ExecuteNonQuery();
                                }
                                catch (SqlException sqlEx)
                                {
                                    LANDETRO.WebMonitor.Common.DebugHelper.LogError(sqlEx, "ReportingDebug");
                                    // The rethrow reaches the outer catch, which logs the error a
                                    // second time and replaces it with the generic rollback
                                    // message.
                                    throw sqlEx;
                                }
                            }
                        }
                    }
                }
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing Users...DONE", "ReportingDebug");
            }
            catch (Exception ex)
            {
                // Every failure in this method, including a wrong cast on the count, ends up as
                // the same plain Exception message.
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                throw new Exception("An error occured while trying to write in SQL Server database. Rollback.");
            }
        }

        /// <summary>
        /// Receives the sqlite dataSet and writes the user_domain table of the SQL Server
        /// </summary>
        /// <param name="sqliteDataSet"></param>
        public void WriteUserDomain(DataSet sqliteDataSet, int CommandTimeOut)
        {
            // Users, categories and domains are written first, in the same transaction. The two
            // select statements further down can then see every name that this run is about to
            // reference.
            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Calling WriteUsers...", "ReportingDebug");
            WriteUsers(sqliteDataSet, CommandTimeOut);

            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Calling WriteDomains...", "ReportingDebug");
            WriteDomains(sqliteDataSet, CommandTimeOut);

            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing User Domain...", "ReportingDebug");
            try
            {
                // Declared outside the inner try so that the separate bulk-copy block below can
                // send the table after it has been built.
                DataTable userDomainDataTable;
                try
                {
                    // This hashtable will hold the userName/userId hash pairs in order to minimize 
                    // the queries against the database tables
                    Hashtable userHashTable = new Hashtable();

                    //This hashTable will hold the domain name/domain ids hash pairs in order to minimize 
                    //the queries against the database tables.Domain name will be the key and
                    //an arrayList of domain ids will be the value.
                    Hashtable domainHashTable = new Hashtable();

                    // This is where the magic happens.
                    // That is where the bulk copy will insert the data into the database.

                    // First create the table that the DataTable class will accept.
                    // This table will have the following columns day, month, year, userID, domainID, totalBandwidth, count and the time totals.
                    // The primary key of the user domain table will be auto incremented.
                    userDomainDataTable = new DataTable("user_domain");
                    {
                        // The schema of the table
                        userDomainDataTable.Columns.Add("user_domain_id");

                        // SqlBulkCopy has no column mappings here, so columns are matched by
                        // position. The order of these columns must therefore follow the
                        // destination user_domain table. The first column, user_domain_id, is
                        // never filled, and under the default options the server assigns identity
                        // values itself.
                        userDomainDataTable.Columns.Add("day", System.Type.GetType("System.Byte"));
                        userDomainDataTable.Columns.Add("month", System.Type.GetType("System.Byte"));
                        // Day and month are Byte (0–255) and year is Int16. The Convert calls
                        // below throw an OverflowException for values outside those ranges, for
                        // example a day of 300, and the outer catch wraps that exception.
                        userDomainDataTable.Columns.Add("year", System.Type.GetType("System.Int16"));
                        userDomainDataTable.Columns.Add("userID", System.Type.GetType("System.Int64"));
                        userDomainDataTable.Columns.Add("domainID", System.Type.GetType("System.Int64"));
                        userDomainDataTable.Columns.Add("totalBandwidth", System.Type.GetType("System.Single"));
                        userDomainDataTable.Columns.Add("count", System.Type.GetType("System.Int32"));
                        userDomainDataTable.Columns.Add("totalTime", System.Type.GetType("System.Int32"));
                        userDomainDataTable.Columns.Add("userDailyTotalTime", System.Type.GetType("System.Int32"));
                        userDomainDataTable.Columns.Add("siteDailyTotalTime", System.Type.GetType("System.Int32"));

                        // The H date is the one stamped on every user_domain row written in this
                        // call.
                        int day = this.mDayH;
                        int month = this.mMonthH;
                        int year = this.mYearH;

                        // Create an empty row where the user_domain data our going to be read into
                        DataRow row;
                        // newRow is only a template that holds the values shared by one source
                        // record. It is never added to the table itself; instead its values are
                        // copied into a fresh row for each domain id.
                        DataRow newRow = userDomainDataTable.NewRow();

                        // Create the domainIDList which will hold the primary keys of the domains for 
                        // the collection row.
                        List<long> domainIDList = new List<long>();

                        // Set the constant values of the added row. Those values remain constant in each
                        // day.
                        newRow["day"] = System.Convert.ToByte(day);
                        // The date fields are set once on the template, because they are the same
                        // for every row written in this call.
                        newRow["month"] = System.Convert.ToByte(month);
                        newRow["year"] = System.Convert.ToInt16(year);

                        LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("User domain datatable schema created...", "ReportingDebug");

                        // We need to gather the users that are already stored in the database. In order to do this 
                        // we query the users table.
                        string userName;

                        // select_User_Domain11 must return the user name in column 0 as a string
                        // and the id in column 1 as bigint, because GetInt64 reads a bigint.
                        using (SqlCommand command = new SqlCommand())
                        {
                            command.CommandTimeout = CommandTimeOut;
                            command.Connection = this.mSQLServerConnection;
                            command.CommandText = this.mHashTable["select_User_Domain11"].ToString();
                            command.Transaction = this.mSQLTransaction;

                            // Using a datareader to retriece the users
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    // Check if it isnt already inserted because of different induvidual identifiers
                                    if (!userHashTable.ContainsKey(dataReader.GetString(0).ToUpperInvariant()))
                                    {
                                        // Keys are upper-cased so that lookups ignore case. If two
                                        // stored names differ only in case, for example "user1"
                                        // and "USER1", only the id of the first one read is kept,
                                        // under the key "USER1".
                                        userHashTable.Add(dataReader.GetString(0).ToUpperInvariant(), dataReader.GetInt64(1));
                                    }
                                }
                            }

                        }
                        LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing user hashtable for User Domain...DONE", "ReportingDebug");
                        // We need to gather the domains that are already stored in the database. In order to do this 
                        // we query the 'domains' table.
                        using (SqlCommand command = new SqlCommand())
                        {
                            command.CommandTimeout = CommandTimeOut;
                            command.Connection = this.mSQLServerConnection;
                            // select_User_Domain12 must return the domain id in column 0 as bigint
                            // and the domain name in column 1. Unlike the user keys, the names are
                            // used exactly as stored, so matching is case-sensitive.
                            command.CommandText = this.mHashTable["select_User_Domain12"].ToString();
                            command.Transaction = this.mSQLTransaction;

                            // Using a datareader to retriece the users
                            using (SqlDataReader dataReader = command.ExecuteReader())
                            {
                                while (dataReader.Read())
                                {
                                    // Check if it isnt already inserted because of different induvidual identifiers
                                    if (!domainHashTable.ContainsKey(dataReader.GetString(1)))
                                    {
                                        // The first time a name appears it gets a new list. Later
                                        // rows with the same name add their ids to that list, so
                                        // rows (4, "a.com") and (9, "a.com") give "a.com" → [4,
                                        // 9].
                                        domainIDList = new List<long>();
                                        domainIDList.Add(dataReader.GetInt64(0));

                                        domainHashTable.Add(dataReader.GetString(1), domainIDList);
                                    }
                                    else
                                    {
                                        domainIDList = (List<long>)domainHashTable[dataReader.GetString(1)];
                                        domainIDList.Add(dataReader.GetInt64(0));

                                        domainHashTable[dataReader.GetString(1)] = domainIDList;
                                    }
                                }
                            }

                        }
                        // At this point both hashtables reflect the database state inside the
                        // current transaction, including rows inserted earlier in this call.
                        LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing domain hashtable for User Domain...DONE", "ReportingDebug");

                        // Each source record can produce zero, one or several user_domain rows,
                        // one for each stored domain id that carries the record's domain name.
                        foreach (DataRow sqliteDataRow in sqliteDataSet.Tables["user_domain"].Rows)
                        {

                            // A missing column or a wrong value type is logged and the record is
                            // skipped, so no stale values are written for it.
                            try
                            {
                                newRow["totalBandwidth"] = sqliteDataRow["totalBandwidth"];
                                // The user id is looked up by the upper-cased source name, so it
                                // matches the case-insensitive keys built above.
                                newRow["userID"] = userHashTable[sqliteDataRow["userName"].ToString().ToUpperInvariant()];
                                newRow["totalTime"] = sqliteDataRow["totalTime"];
                                newRow["count"] = sqliteDataRow["count"];
                                newRow["userDailyTotalTime"] = sqliteDataRow["userDailyTotalTime"];
                                newRow["siteDailyTotalTime"] = sqliteDataRow["siteDailyTotalTime"];
                            }
                            catch (Exception)
                            {
                                // A record that fails here is logged by its user name and skipped
                                // entirely. The template then keeps the previous record's values
                                // until the next successful assignment overwrites them.
                                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("user name not written is  is: " + sqliteDataRow["userName"].ToString(), "ReportingDebug");
                                continue;
                            }

                            try
                            {
                                // The variable called userName actually holds the domain name. It
                                // is cut to its first 50 characters before the lookup, matching
                                // the 50-character VarChar parameters used when domains are
                                // written.
                                userName = sqliteDataRow["domain"].ToString();
                                if (userName.Length > 50)
                                {
                                    userName = userName.Substring(0, 50);
                                }
                                // Fans the record out across every domain id stored under that
                                // name. For example, with "a.com" → [4, 9], two rows are added
                                // that are identical except for domainID. A name with no entry
                                // casts to a null list, the foreach then throws, and the catch
                                // below logs the domain and moves on.
                                foreach (long domain in (List<long>)domainHashTable[userName])
                                {
                                    // Create a new row and copy all the values from the newly created one
                                    row = userDomainDataTable.NewRow();

                                    // Copy the row values
                                    row["day"] = newRow["day"];
                                    row["month"] = newRow["month"];
                                    row["year"] = newRow["year"];
                                    row["totalBandwidth"] = newRow["totalBandwidth"];
                                    row["userID"] = newRow["userID"];
                                    row["count"] = newRow["count"];
                                    row["totalTime"] = newRow["totalTime"];
                                    row["userDailyTotalTime"] = newRow["userDailyTotalTime"];
                                    row["siteDailyTotalTime"] = newRow["siteDailyTotalTime"];
                                    // The only value that differs between the rows created for one
                                    // source record.
                                    row["domainID"] = domain;

                                    userDomainDataTable.Rows.Add(row);
                                }
                            }
                            catch (Exception)
                            {
                                // The failure is logged with the source domain value, not the
                                // truncated name that was looked up.
                                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("domain name not written is  is: " + sqliteDataRow["domain"].ToString(), "ReportingDebug");
                            }
                        }
                        LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing User Domain Data Table...DONE", "ReportingDebug");

                    }
                }
                catch (Exception ex)
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                    // Any failure while building the table stops the method before the bulk copy,
                    // with this message in place of the original error.
                    throw new Exception("An error occured while trying to create user_domain dataset");
                }
                {

                    try
                    {
                        // The bulk copy joins the shared transaction, so its rows become permanent
                        // only when that transaction commits and disappear if it rolls back.
                        using (SqlBulkCopy copy = new SqlBulkCopy(this.mSQLServerConnection, SqlBulkCopyOptions.Default, this.mSQLTransaction))
                        {
                            // Writing the data to the database                        
                            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing User Domain using Bulk Copy...", "ReportingDebug");
                            // Setting the batch size for the bulk copy
                            copy.BatchSize = 5000;
                            // The timeout is in seconds, and 0 lets the copy run without a time
                            // limit. With a BatchSize of 5000, 12,000 rows are sent as batches of
                            // 5000, 5000 and 2000.
                            copy.BulkCopyTimeout = CommandTimeOut;
                            copy.DestinationTableName = "user_domain";
                            // An empty table sends no rows and still completes normally.
                            copy.WriteToServer(userDomainDataTable);

                            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing User Domain...DONE", "ReportingDebug");
                        }
                    }
                    catch (Exception ex)
                    {
                        LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                        throw new Exception("An error occured while perfroming bulk copy to the user_domain table");
                    }

                }
            }
            catch (Exception ex)
            {
                // The outer catch wraps whatever the inner blocks threw, so callers see only this
                // message. The more specific messages above survive only in the log.
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                throw new Exception("An error occured during the write user_domain process");
            }
        }

        /// <summary>
        /// Methood to write Domains to the relevant table
        /// </summary>
        /// <param name="sqliteDataSet">Collection used for processing</param>
        /// <param name="CommandTimeOut">TimeOut limit for the MS SQL command</param>
        public void WriteDomains(DataSet sqliteDataSet, int CommandTimeOut)
        {
            // Categories are written first. Then each source domain is split into category names
            // through FilterCategoryField, each name is resolved to a category id, and a domain
            // row for each (category id, name) pair is inserted unless selectDomain1 already
            // counts one.
            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing Domains...", "ReportingDebug");
            try
            {
                // First write the category of the site
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Calling WriteCategory...", "ReportingDebug");
                // Must run first, because selectDomain2 below resolves category names only against
                // rows that are already in the category table.
                WriteCategory(sqliteDataSet, CommandTimeOut);
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Calling WriteCategory...DONE", "ReportingDebug");
                //Setup Sql Commands and parameters
                using (SqlCommand command = new SqlCommand())
                {

                    // This command and its two parameters are built once and reused. Only the
                    // parameter values change on each pass through the loops.
                    string sql = this.mHashTable["selectDomain1"].ToString(); // Select the category id for the currend category
                    SqlParameter parameter1 = new SqlParameter();
                    parameter1.ParameterName = "@Category_ID";
                    parameter1.SqlDbType = SqlDbType.Int;
                    SqlParameter parameter2 = new SqlParameter();
                    parameter2.ParameterName = "@Domain";
                    parameter2.SqlDbType = SqlDbType.VarChar;
                    parameter2.Size = 50;

                    command.CommandTimeout = CommandTimeOut;
                    command.Connection = this.mSQLServerConnection;
                    command.Transaction = this.mSQLTransaction;
                    command.CommandText = sql;
                    command.Parameters.Add(parameter1);
                    command.Parameters.Add(parameter2);

                    // command2 maps a category name to its id. Its Transaction is assigned inside
                    // the loop, before it first runs.
                    using (SqlCommand command2 = new SqlCommand())
                    {
                        command2.CommandTimeout = CommandTimeOut;
                        command2.Connection = this.mSQLServerConnection;

                        command2.CommandText = this.mHashTable["selectDomain2"].ToString();

                        SqlParameter parameter3 = new SqlParameter();
                        parameter3.ParameterName = "@category_name";
                        parameter3.SqlDbType = SqlDbType.VarChar;
                        parameter3.Size = 50;
                        command2.Parameters.Add(parameter3);


                        // Loopign all domains
                        foreach (DataRow row in sqliteDataSet.Tables["domains"].Rows)
                        {

                            // The domain name is passed as stored in the source row. Unlike
                            // WriteUserDomain and WriteBlockedAccess, this method does not
                            // truncate it to 50 characters first.
                            parameter2.Value = row["name"];

                            command2.Transaction = this.mSQLTransaction;

                            // Get the original category name from the sqlite db
                            String[] categoryArr = SQLiteRead.FilterCategoryField(row["siteinfo"].ToString());

                            // A null result skips the domain row. An empty array also writes
                            // nothing, because the inner loop never runs.
                            if (categoryArr != null)
                            {
                                foreach (string category in categoryArr)
                                {

                                    // Each category name parsed from siteinfo produces its own
                                    // lookup and, if needed, its own domain row.
                                    parameter3.Value = category;

                                    // Set the category id parameter
                                    using (SqlDataReader dataReader = command2.ExecuteReader())
                                    {
                                        // Only the first row returned is used. Its column 0 must
                                        // be a bigint category id.
                                        if (dataReader.Read())
                                        {
                                            // The id is stored as text and converted to the
                                            // parameter's SqlDbType.Int when the command runs.
                                            parameter1.Value = (dataReader.GetInt64(0)).ToString();

                                            // We are executing backwords here because in the mean time we press the data we go 
                                            // one row on each iteration. Because of that the dataReader would not be able to read
                                            // the proper perameter1.Value parameter. So we execute the second statement to the same row
                                            // and then execute the next select statement
                                            dataReader.Close();

                                            // The reader was closed just before this call because
                                            // SqlClient will not run a second command on a
                                            // connection while a data reader is still open on it.
                                            // A count of zero means this domain is not yet stored
                                            // under this category.
                                            int rowsAffected = (int)command.ExecuteScalar();


                                            // If the sql server domain.Category_ID field value does not exist, insert a new one.
                                            if (rowsAffected == 0)
                                            {
                                                // Builds a separate insert command with its own
                                                // parameter objects. The values are copied from the
                                                // current lookup parameters and the source row.
                                                using (SqlCommand command1 = new SqlCommand())
                                                {
                                                    command1.CommandTimeout = CommandTimeOut;
                                                    command1.Connection = this.mSQLServerConnection;
                                                    command1.Transaction = this.mSQLTransaction;

                                                    string sql2 = this.mHashTable["insert_domain"].ToString();

                                                    command1.CommandText = sql2;

                                                    SqlParameter parameter1_1 = new SqlParameter();
                                                    parameter1_1.ParameterName = "@Category_ID";
                                                    parameter1_1.SqlDbType = SqlDbType.Int;
                                                    // Reuses the category id resolved by the reader
                                                    // above.
                                                    parameter1_1.Value = parameter1.Value;

                                                    SqlParameter parameter1_2 = new SqlParameter();
                                                    parameter1_2.ParameterName = "@Domain";
                                                    parameter1_2.SqlDbType = SqlDbType.VarChar;
                                                    parameter1_2.Size = 50;
                                                    parameter1_2.Value = row["name"];

                                                    command1.Parameters.Add(parameter1_1);
                                                    command1.Parameters.Add(parameter1_2);

                                                    try
                                                    {
                                                        command1.ExecuteNonQuery();
                                                    }
                                                    catch (SqlException sqlEx)
                                                    {
                                                        LANDETRO.WebMonitor.Common.DebugHelper.LogError(sqlEx, "ReportingDebug");
                                                        // The rethrow is caught by the method's outer catch,
                                                        // which logs it again and replaces it with the
                                                        // generic message.
                                                        throw sqlEx;
                                                    }
                                                }
                                            }
                                        }

                                        else
                                        {
                                            // The log shows the whole siteinfo value rather than
                                            // the single category name that failed. The domain is
                                            // then simply not written for that category.
                                            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("WritesDomain: Cannot find categoryID for category_name = " + row["siteinfo"], "ReportingDebug");

                                            // Closed in this branch as well, so that the next
                                            // category's ExecuteReader on the same connection can
                                            // start.
                                            dataReader.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing Domains...DONE", "ReportingDebug");
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                // Every error, including those from WriteCategory, reaches the caller as this one
                // plain Exception.
                throw new Exception("An error occured while trying to write in SQL Server database. Rollback.");
            }
        }

        /// <summary>
        /// Writes the Categories in the category table
        /// </summary>
        /// <param name="sqliteDataSet">Collection used for processing</param>
        /// <param name="CommandTimeOut">Time out limit for the database</param>
        public void WriteCategory(DataSet sqliteDataSet, int CommandTimeOut)
        {
            // For each source category row, counts existing rows with select_category and inserts
            // the name with insert_category when the count is zero. Names are passed unchanged,
            // with no case conversion or truncation.
            try
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing Category...", "ReportingDebug");
                // Looping all categories
                foreach (DataRow row in sqliteDataSet.Tables["category"].Rows)
                {

                    using (SqlCommand command = new SqlCommand())
                    {
                        command.CommandTimeout = CommandTimeOut;
                        command.Connection = this.mSQLServerConnection;
                        command.Transaction = this.mSQLTransaction;

                        // As in WriteUsers, the count must come back as a SQL int for the (int)
                        // cast to succeed.
                        command.CommandText = this.mHashTable["select_category"].ToString();
                        SqlParameter parameter = new SqlParameter();
                        parameter.ParameterName = "category_name";
                        parameter.SqlDbType = SqlDbType.VarChar;
                        parameter.Size = 50;

                        command.Parameters.Add(parameter);
                        // Setting the value after Add is fine, because parameter values are read
                        // only when the command executes.
                        parameter.Value = row["category_name"];
                        // Retrieve the number of rows this value exists in the database
                        int rowsAffected = (int)command.ExecuteScalar();

                        // If the sql server category.category_name field value does not exist, insert a new one.
                        if (rowsAffected == 0)
                        {
                            using (SqlCommand command1 = new SqlCommand())
                            {
                                // The insert is run as a non-query here, while WriteBlockedAccess
                                // runs insert_category with ExecuteScalar and parses the result as
                                // the new id.
                                string sql2 = this.mHashTable["insert_category"].ToString();
                                SqlParameter parameter2 = new SqlParameter();
                                parameter2.SqlDbType = SqlDbType.VarChar;
                                parameter2.Size = 50;
                                parameter2.ParameterName = "@Category";

                                command1.CommandTimeout = CommandTimeOut;
                                command1.Connection = this.mSQLServerConnection;
                                command1.CommandText = sql2;
                                command1.Parameters.Add(parameter2);
                                parameter2.Value = row["category_name"];

                                try
                                {
                                    command1.Transaction = this.mSQLTransaction;
                                    // Enlisted in the shared transaction like every other command
                                    // on this connection.
                                    command1.ExecuteNonQuery();
                                }
                                catch (SqlException sqlEx)
                                {
                                    LANDETRO.WebMonitor.Common.DebugHelper.LogError(sqlEx, "ReportingDebug");
                                    throw sqlEx;
                                }
                            }
                        }
                    }
                }
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing Category...DONE", "ReportingDebug");
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                // As in the other write methods, the original error survives only in the
                // ReportingDebug log.
                throw new Exception("An error occured while trying to write in SQL Server database. Rollback.");
            }
        }

        /// <summary>
        /// Method to write to the BlockedAccess Table
        /// </summary>
        /// <param name="sqliteDataSet">Collection used for processing</param>
        /// <param name="CommandTimeOut">Time out limit for the database</param>
        public void WriteBlockedAccess(DataSet sqliteDataSet, int CommandTimeOut)
        {
            // Declared outside the first try so that the bulk-copy block after it can read the
            // finished table.
            DataTable blockedAccessDataTable;
            try
            {
                // First loads every stored user, category and domain id into lower-case
                // hashtables. Then, for each blocked_access source row, it resolves or inserts the
                // user, category and domain, builds a restricted_access row stamped with the A
                // date, and finally bulk-copies all of those rows.
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing BlockedAccess...", "ReportingDebug");
                #region Retrieving all users from database
                // These caches grow during the loop whenever a new user, category or domain is
                // inserted. Later source rows that use the same name therefore reuse the new id
                // instead of inserting it again.
                Hashtable hashUsers = new Hashtable();
                Hashtable hashCategories = new Hashtable();
                Hashtable hashDomains = new Hashtable();
                string domain;

                using (SqlCommand command = new SqlCommand())
                {
                    command.CommandTimeout = CommandTimeOut;
                    command.Connection = this.mSQLServerConnection;
                    // Uses the same statement as WriteUserDomain, but keys are lower-cased with
                    // ToLower instead of ToUpperInvariant. The first id read for a given
                    // lower-case name is the one kept.
                    command.CommandText = this.mHashTable["select_User_Domain11"].ToString();
                    command.Transaction = this.mSQLTransaction;

                    // Using a datareader to retriece the users
                    using (SqlDataReader dataReader = command.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Check if it isnt already inserted because of different induvidual identifiers
                            if (!hashUsers.ContainsKey(dataReader.GetString(0).ToLower()))
                            {
                                hashUsers.Add(dataReader.GetString(0).ToLower(), dataReader.GetInt64(1));
                            }
                        }
                    }

                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing user hashtable for restricted access...DONE", "ReportingDebug");
                    #endregion

                    #region Retrieving all categories from database
                    using (SqlCommand command2 = new SqlCommand())
                    {
                        command2.CommandTimeout = CommandTimeOut;
                        command2.Connection = this.mSQLServerConnection;
                        // select_all_categories must return the id in column 0 as bigint and the
                        // name in column 1.
                        command2.CommandText = this.mHashTable["select_all_categories"].ToString();
                        command2.Transaction = this.mSQLTransaction;

                        // Using a datareader to retriece the categories
                        using (SqlDataReader dataReader = command2.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                // Check if it isnt already inserted because of different induvidual identifiers
                                if (!hashCategories.ContainsKey(dataReader.GetString(1).ToLower()))
                                {
                                    hashCategories.Add(dataReader.GetString(1).ToLower(), dataReader.GetInt64(0));
                                }
                            }
                        }
                    }
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing category hashtable for restricted access...DONE", "ReportingDebug");
                    #endregion

                    #region Retrieving all domains from database
                    using (SqlCommand command3 = new SqlCommand())
                    {
                        command3.CommandTimeout = CommandTimeOut;
                        command3.Connection = this.mSQLServerConnection;
                        // select_all_domaincats must return the domain id in column 0, the
                        // category id in column 1 and the name in column 2. The key joins the
                        // lower-case name with the category id's digits, so "a.com" in category 7
                        // becomes "a.com7".
                        command3.CommandText = this.mHashTable["select_all_domaincats"].ToString();
                        command3.Transaction = this.mSQLTransaction;

                        // Using a datareader to retriece the categories
                        using (SqlDataReader dataReader = command3.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                domain = dataReader.GetString(2).ToLower() + dataReader.GetInt64(1);
                                // Check if it isnt already inserted because of different induvidual identifiers
                                if (!hashDomains.ContainsKey(domain))
                                {
                                    hashDomains.Add(domain, dataReader.GetInt64(0));
                                }
                            }
                        }
                    }
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing domain hashtable for restricted access...DONE", "ReportingDebug");
                    #endregion
                }

                #region Preparing DataTable for bulkcopy
                //First create the table that the DataTable class will accept.
                // This table will have the following columns day, month, year, 
                blockedAccessDataTable = new DataTable("restricted_access");
                {
                    DataRow newRow;
                    //The schema of the table
                    blockedAccessDataTable.Columns.Add("restricted_access_id");
                    // SqlBulkCopy maps these columns by position with no mappings, so their order
                    // must follow the restricted_access table. restricted_access_id is left empty
                    // for the server to fill.
                    blockedAccessDataTable.Columns.Add("domain_id", typeof(System.Int32));
                    blockedAccessDataTable.Columns.Add("user_id", typeof(System.Int32));
                    blockedAccessDataTable.Columns.Add("day", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("month", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("year", typeof(System.Int32));
                    blockedAccessDataTable.Columns.Add("URL", typeof(System.String));
                    blockedAccessDataTable.Columns.Add("Description", typeof(System.String));
                    blockedAccessDataTable.Columns.Add("Virus_name", typeof(System.String));
                    blockedAccessDataTable.Columns.Add("mimeType", typeof(System.String));
                    blockedAccessDataTable.Columns.Add("realType", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("action", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("Norman", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("BitDefender", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("Kaspersky", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("downloadControl", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("webgrade", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("phisingBlock", typeof(System.Byte));
                    blockedAccessDataTable.Columns.Add("ip", typeof(System.String));

                    // Ids are held as long here, then stored into the Int32 columns when the row
                    // is filled.
                    long userId, domainId;
                    // Looping all blocked data rows
                    foreach (DataRow blockedDataRow in sqliteDataSet.Tables["blocked_access"].Rows)
                    {
                        // Reset for every source row, so no id carries over from the previous row.
                        userId = 0;
                        domainId = 0;
                        // Is the user already inserted in the sql server database ?
                        if (hashUsers.ContainsKey(blockedDataRow["user"].ToString().ToLower()))
                        {
                            // The user is already known, either from the initial load or from an
                            // insert made earlier in this loop.
                            userId = (long)hashUsers[blockedDataRow["user"].ToString().ToLower()];
                        }
                        else // The user cannot be found in the sql server database. Discreted user.
                        {
                            // Inserts the lower-cased name and caches the new id, so a second row
                            // for the same user does not insert it again.
                            using (SqlCommand command = new SqlCommand())
                            {
                                //Insert the user and get his id
                                string sql = this.mHashTable["insertUser"].ToString();
                                command.CommandTimeout = CommandTimeOut;
                                command.CommandText = sql;
                                command.Connection = this.mSQLServerConnection;
                                command.Transaction = this.mSQLTransaction;

                                SqlParameter parameter = new SqlParameter();
                                parameter.ParameterName = "userName";
                                parameter.SqlDbType = SqlDbType.VarChar;
                                parameter.Size = 50;
                                parameter.Value = blockedDataRow["user"].ToString().ToLower();
                                command.Parameters.Add(parameter);

                                // insertUser is expected to return the new user's id as its scalar
                                // result, which is parsed from its string form.
                                userId = long.Parse(command.ExecuteScalar().ToString());
                                hashUsers.Add(blockedDataRow["user"].ToString().ToLower(), userId);

                            }
                        }

                        // A null array or an empty array from FilterCategoryField means there is
                        // no usable category, so that record is skipped.
                        String[] categoryArr = SQLiteRead.FilterCategoryField(blockedDataRow["category"].ToString());
                        if (categoryArr == null || categoryArr.Length == 0)
                        {
                            continue;
                        }
                        long categoryId = 0;
                        // Only the first category name returned by FilterCategoryField is used for
                        // a blocked row, even if there are several.
                        if (hashCategories.ContainsKey(categoryArr[0].ToLower()))
                        {
                            categoryId = (long)hashCategories[categoryArr[0].ToLower()];
                        }
                        else
                        {
                            using (SqlCommand command = new SqlCommand())
                            {
                                command.CommandTimeout = CommandTimeOut;
                                command.CommandText = this.mHashTable["insert_category"].ToString();
                                command.Connection = this.mSQLServerConnection;
                                command.Transaction = this.mSQLTransaction;
                                
                                SqlParameter parameter2 = new SqlParameter();
                                parameter2.ParameterName = "Category";
                                parameter2.SqlDbType = SqlDbType.VarChar;
                                parameter2.Size = 50;
                                parameter2.Value = categoryArr[0];
                                
                                command.Parameters.Add(parameter2);

                                // insert_category is expected to return the new category id as its
                                // scalar result. The id is cached under the lower-case name.
                                categoryId = long.Parse(command.ExecuteScalar().ToString());
                                hashCategories.Add(categoryArr[0].ToLower(), categoryId);
                            }
                        }
                        // The name is cut to its first 50 characters before it is used in the
                        // cache key. The else branch leaves the full value unchanged.
                        domain = blockedDataRow["domain"].ToString();
                        if (domain.Length > 50)
                        {
                            domain = domain.Substring(0, 50);
                        }
                        else
                        {
                            domain = blockedDataRow["domain"].ToString();
                        }
                        // Builds the same name-plus-category-id key as the initial load. For
                        // example, "A.com" with category 7 becomes "a.com7".
                        domain = domain.ToLower() + categoryId;
                        if (hashDomains.ContainsKey(domain))
                        {
                            domainId = (long)hashDomains[domain];
                        }
                        else
                        {
                            // Inserts the domain under the resolved category id and caches the
                            // returned id under the composite key. The Domain parameter takes the
                            // source value unchanged, not the truncated or lower-cased one.
                            using (SqlCommand command = new SqlCommand())
                            {
                                command.CommandTimeout = CommandTimeOut;
                                command.CommandText = this.mHashTable["insert_domain"].ToString();
                                command.Connection = this.mSQLServerConnection;
                                command.Transaction = this.mSQLTransaction;

                                SqlParameter parameter3 = new SqlParameter();
                                parameter3.ParameterName = "Category_ID";
                                parameter3.SqlDbType = SqlDbType.Int;
                                parameter3.Value = categoryId.ToString();

                                command.Parameters.Add(parameter3);

                                SqlParameter parameter4 = new SqlParameter();
                                parameter4.SqlDbType = SqlDbType.VarChar;
                                parameter4.Size = 50;
                                parameter4.ParameterName = "Domain";
                                parameter4.Value = blockedDataRow["domain"];

                                command.Parameters.Add(parameter4);

                                // insert_domain is expected to return the new domain id as its
                                // scalar result.
                                domainId = long.Parse(command.ExecuteScalar().ToString());
                                hashDomains.Add(domain, domainId);

                            }
                        }

                        // Creating a new row to hold the bulkcopy data
                        newRow = blockedAccessDataTable.NewRow();
                       
                        // Columns that remain constant throughout the method
                        newRow["day"] = this.mDayA;
                        // The A date is used here, not the H date that user_domain and CheckDB
                        // use.
                        newRow["month"] = this.mMonthA;
                        newRow["year"] = this.mYearA;

                        // Both ids were resolved above, either from a cache or from a fresh
                        // insert.
                        newRow["domain_id"] = domainId;
                        newRow["user_id"] = userId;
                        //Limiting the sizes of big columns
                        if (blockedDataRow["url"].ToString().Length > 50)
                        {
                            // Long values are shortened by writing the cut value back into the
                            // source DataSet row. The caller's blocked_access data is therefore
                            // changed by this method.
                            blockedDataRow["url"] = blockedDataRow["url"].ToString().Substring(0, 50);
                        }
                        newRow["URL"] = blockedDataRow["url"];

                        if (blockedDataRow["description"].ToString().Length > 500)
                        {
                            // Description allows up to 500 characters. The other text fields in
                            // this row are limited to 50.
                            blockedDataRow["description"] = blockedDataRow["description"].ToString().Substring(0, 500);
                        }
                        newRow["Description"] = blockedDataRow["description"];

                        if (blockedDataRow["descriptionshort"].ToString().Length > 50)
                        {
                            blockedDataRow["descriptionshort"] = blockedDataRow["descriptionshort"].ToString().Substring(0, 50);
                        }
                        // The source column descriptionshort fills the Virus_name column.
                        newRow["Virus_name"] = blockedDataRow["descriptionshort"];

                        if (blockedDataRow["mimeType"].ToString().Length > 50)
                        {
                            blockedDataRow["mimeType"] = blockedDataRow["mimeType"].ToString().Substring(0, 50);

                        }
                        newRow["mimeType"] = blockedDataRow["mimeType"];
                        // These flag fields are copied unchanged into Byte columns, so the
                        // DataTable must be able to convert each value to a Byte.
                        newRow["realType"] = blockedDataRow["realType"];
                        newRow["action"] = blockedDataRow["action"];
                        newRow["Norman"] = blockedDataRow["norman"];
                        newRow["BitDefender"] = blockedDataRow["bitdefender"];
                        newRow["Kaspersky"] = blockedDataRow["kaspersky"];
                        newRow["downloadControl"] = blockedDataRow["downloadControl"];
                        newRow["webgrade"] = blockedDataRow["webgrade"];
                        // The source column antiphishing fills the phisingBlock column.
                        newRow["phisingBlock"] = blockedDataRow["antiphishing"];
                        if (blockedDataRow["ip"].ToString().Length > 50)
                        {
                            // The IP text is shortened in the source row in the same way as the
                            // other long fields.
                            blockedDataRow["ip"] = blockedDataRow["ip"].ToString().Substring(0, 50);
                        }
                        newRow["ip"] = blockedDataRow["ip"];




                        // One restricted_access row is added per source row that has a usable
                        // category. Rows skipped by the category check add nothing.
                        blockedAccessDataTable.Rows.Add(newRow);

                    }
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing BlockedAccess Datatable...DONE", "ReportingDebug");
                }
                #endregion
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                // Reaching this catch means no bulk copy happens. Any users, categories or domains
                // inserted so far stay in the open transaction until the caller commits or rolls
                // back.
                throw new Exception("An error occured while trying to create restricted access data table. Rollback.");
            }
            #region Inserting to Database
            {

                try
                {
                    // Joins the shared transaction like the user_domain copy, so the rows are kept
                    // or discarded together with everything else written in this run.
                    using (SqlBulkCopy copy = new SqlBulkCopy(this.mSQLServerConnection, SqlBulkCopyOptions.Default, this.mSQLTransaction))
                    {
                        // Writing the data to the database                        
                        LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing restricted_access using Bulk Copy...", "ReportingDebug");
                        // Setting the batch size for the bulk copy
                        copy.BatchSize = 5000;
                        // The timeout is in seconds, with 0 meaning no limit. Rows are sent in
                        // batches of 5000.
                        copy.BulkCopyTimeout = CommandTimeOut;
                        copy.DestinationTableName = "restricted_access";
                        copy.WriteToServer(blockedAccessDataTable);
                        LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Writing restricted_access...DONE", "ReportingDebug");
                    }
                }
                catch (Exception ex)
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                    // The caller receives only this message. The SqlBulkCopy error itself is in
                    // the log.
                    throw new Exception("An error occured while trying to write in SQL Server database using BulkCopy. Rollback.");
                }
            }
            #endregion
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Method used to create the tables of the SQL Server database
        /// </summary>
        /// <param name="sqlDocument"></param>
        private void CheckCreateDatabaseSchema(XmlDocument sqlDocument)
        {
            // Reads the creator statements, creates each of the five tables that checkTable
            // reports missing, then drops the csvtbl function and runs create_csvtbl again.
            // Everything runs inside the transaction opened by the constructor.
            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Checking database schema...", "ReportingDebug");
            Hashtable hashCreateCommands = new Hashtable();
            // The creator section must provide checkTable, the five create_* table statements and
            // create_csvtbl.
            SQLiteRead.LoadKeyValuePairs(hashCreateCommands, sqlDocument["sqlStatements"]["creator"]);
            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Loading creator part from xml...SUCCEEDED", "ReportingDebug");

            // Get the SQL Server command timeout value from the registry
            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Getting MSSQLCommandTimeout from registry...", "ReportingDebug");
            // This timeout is applied to CreateTable and CheckForFunction. CheckTable sets none,
            // so it runs with SqlCommand's default of 30 seconds.
            int MSSQLCommandTimeout = Common.GetMSSQLCommandTimeout();
            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Command TimeOut in seconds: " + MSSQLCommandTimeout.ToString(), "ReportingDebug");
            try
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Checking tables...", "ReportingDebug");
                // Check if the users table exists
                if (!CheckTable("Users", hashCreateCommands["checkTable"].ToString()))
                {
                    // Create it
                    CreateTable(hashCreateCommands["create_users"].ToString(), MSSQLCommandTimeout);
                }

                // Check if the category table exists
                if (!CheckTable("category", hashCreateCommands["checkTable"].ToString()))
                {
                    // Create it
                    CreateTable(hashCreateCommands["create_category"].ToString(), MSSQLCommandTimeout);
                }

                // Check if the domain table exists
                if (!CheckTable("domain", hashCreateCommands["checkTable"].ToString()))
                {
                    // Create it
                    CreateTable(hashCreateCommands["create_domain"].ToString(), MSSQLCommandTimeout);
                }

                // Check if the user-domain table exists
                if (!CheckTable("user_domain", hashCreateCommands["checkTable"].ToString()))
                {
                    // Create it
                    CreateTable(hashCreateCommands["create_user_domain"].ToString(), MSSQLCommandTimeout);
                }

                // Check if the restricted access table exists
                if (!CheckTable("restricted_access", hashCreateCommands["checkTable"].ToString()))
                {
                    // Create it
                    CreateTable(hashCreateCommands["create_restricted_access"].ToString(), MSSQLCommandTimeout);
                }
                // Drop the function if it exists and create it again
                if (CheckForFunction(MSSQLCommandTimeout))
                {
                    // Runs whenever CheckForFunction returns true. CreateTable executes any SQL
                    // text it is given, not only CREATE TABLE.
                    CreateTable(hashCreateCommands["create_csvtbl"].ToString(), MSSQLCommandTimeout);
                }
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Checking tables...DONE", "ReportingDebug");
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Checking database schema...DONE", "ReportingDebug");
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                // Logged here and rethrown, and the constructor's catch then replaces the error
                // with its own generic message.
                throw ex;
            }
        }

        /// <summary>
        /// Method to drop the csvtbl function if it exists
        /// </summary>
        /// <param name="CommandTimeOut">Timelimit for the MS SQL command</param>
        /// <returns>True if the drop statement was executed</returns>
        private bool CheckForFunction(int CommandTimeOut)
        {
            // Tries the catalog query that uses sys.objects first. On any exception it repeats the
            // check against sysobjects, and it returns false only when both attempts fail.
            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Executing CheckForFunction...", "ReportingDebug");
            int rowsAffected = 0;
            try
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.CommandTimeout = CommandTimeOut;
                    // The type list (FN, IF, TF, FS, FT) covers scalar, inline, table-valued and
                    // CLR functions, so any function named dbo.csvtbl is dropped.
                    command.CommandText = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[csvtbl]') AND type in (N'FN', N'IF', N'TF', N'FS', N'FT'))DROP FUNCTION [dbo].[csvtbl] ";
                    command.Connection = this.mSQLServerConnection;
                    command.Transaction = this.mSQLTransaction;
                    // ExecuteNonQuery returns -1 for statements that report no affected rows, such
                    // as this DDL, so after a successful run rowsAffected is nonzero whether or
                    // not a function was actually dropped.
                    rowsAffected = command.ExecuteNonQuery();
                }
            }
            catch
            {
                // Any failure of the first form, whatever its cause, leads to this second attempt
                // using the older sysobjects view.
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Using SQL Server 2000 query.", "ReportingDebug");
                try
                {
                    using(SqlCommand command2 = new SqlCommand())
                    {
                        command2.CommandTimeout = CommandTimeOut;
                        command2.CommandText = "IF EXISTS (SELECT * FROM sysobjects WHERE id = OBJECT_ID(N'[dbo].[csvtbl]') AND type in (N'FN', N'IF', N'TF', N'FS', N'FT'))DROP FUNCTION [dbo].[csvtbl] ";
                        command2.Connection = this.mSQLServerConnection;
                        command2.Transaction = this.mSQLTransaction;
                        rowsAffected = command2.ExecuteNonQuery();
                    }
                }
                catch (Exception ex2)
                {
                    LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex2, "ReportingDebug");
                    // Both forms failed. Returning false makes the schema check skip
                    // create_csvtbl.
                    rowsAffected = 0;
                }
            }
            LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Executing CheckForFunction...DONE", "ReportingDebug");
            return rowsAffected != 0;
        }

        /// <summary>
        /// Method to help create a table
        /// </summary>
        /// <param name="SQL">The SQL sattement to create the table</param>
        /// <param name="CommandTimeOut">Timelimit for the MS SQL command</param>
        private void CreateTable(String SQL, int CommandTimeOut)
        {
            // Runs one statement from the creator section on the shared connection and
            // transaction. It is used for the five tables and for the csvtbl function.
            try
            {
                using (SqlCommand command = new SqlCommand())
                {
                    command.CommandTimeout = CommandTimeOut;
                    command.CommandText = SQL;
                    command.Connection = this.mSQLServerConnection;
                    command.Transaction = this.mSQLTransaction;
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception sqlEx)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(sqlEx, "ReportingDebug");
                // Logged and rethrown, so CheckCreateDatabaseSchema stops at the first statement
                // that fails.
                throw sqlEx;
            }
        }

        /// <summary>
        /// Method to check for a table
        /// </summary>
        /// <param name="tableName">Name of the table to verify exists</param>
        /// <param name="SQL">Sql statement to use for the verification</param>
        /// <returns>true: if table exists</returns>
        private bool CheckTable(String tableName, String SQL)
        {
            try
            {

                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Checking table " + tableName, "ReportingDebug");
                // The name of the connection's current database is used to build a
                // database-qualified table name.
                String dataBase = this.mSQLServerConnection.Database;
                // Check if the table exists
                using (SqlCommand command = new SqlCommand())
                {
                    command.CommandText = SQL;
                    command.Connection = this.mSQLServerConnection;
                    command.Transaction = this.mSQLTransaction;
                    SqlParameter parameter = new SqlParameter();
                    // The database and table are joined with "..", which omits the schema. For a
                    // database named Logs and the table Users, the value is "Logs..Users".
                    parameter.Value = dataBase + ".." + tableName;
                    parameter.ParameterName = "tableName";
                    command.Parameters.Add(parameter);

                    // checkTable must return an int count. Zero means the table is missing, and
                    // any other value means it exists.
                    int rows = (int)command.ExecuteScalar();
                    if (rows == 0)
                    {
                        LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Returning false", "ReportingDebug");
                        return false;
                    }
                }
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Returning true", "ReportingDebug");
                return true;
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                throw ex;
            }
        }

        /// <summary>
        /// Method to check if the database is written already
        /// </summary>
        /// <returns>true: if the data is already written in the databse</returns>
        public bool CheckDB()
        {
            // Counts restricted_access rows for the H date first and returns true as soon as any
            // are found. Otherwise it does the same for user_domain, and returns false only when
            // both counts are zero.
            try
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Executing CheckDB...", "ReportingDebug");
                using (SqlCommand command = new SqlCommand())
                { // Check in the restricted_access table first. This is the most likely scenario
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Executing CheckDB... Blocked Table", "ReportingDebug");
                    // Reads the timeout again for each of the two commands instead of taking it
                    // from the caller.
                    command.CommandTimeout = Common.GetMSSQLCommandTimeout();
                    SqlParameter parameter1 = new SqlParameter();
                    parameter1.ParameterName = "day";
                    parameter1.SqlDbType = SqlDbType.Int;
                    // Values are passed as strings and converted to SqlDbType.Int when the command
                    // runs.
                    parameter1.Value = this.mDayH.ToString();
                    command.Parameters.Add(parameter1);

                    SqlParameter parameter2 = new SqlParameter();
                    parameter2.ParameterName = "month";
                    parameter2.SqlDbType = SqlDbType.Int;
                    parameter2.Value = this.mMonthH.ToString();
                    command.Parameters.Add(parameter2);

                    SqlParameter parameter3 = new SqlParameter();
                    parameter3.ParameterName = "year";
                    parameter3.SqlDbType = SqlDbType.Int;
                    parameter3.Value = this.mYearH.ToString();
                    command.Parameters.Add(parameter3);

                    command.Transaction = this.mSQLTransaction;
                    command.Connection = this.mSQLServerConnection;
                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Checking blocked table for day: " + parameter1.ToString() + ", month: " + parameter2.ToString() + ", year: " + parameter3.ToString(), "ReportingDebug");
                    command.CommandText = @"
                                                SELECT count(*) as no_of_rows
                                                FROM [restricted_access]
                                                    WHERE
	                                                    ([day] = @day) 
                                                    AND
	                                                    ([month] = @month) 
                                                    AND
	                                                    ([year] = @year)";
                    // COUNT(*) returns an int, which matches the cast.
                    int rowsfound = (int)command.ExecuteScalar();

                    // In the execute scalar method if we have a count of 0 no rows or method found
                    // that means we havent found any row s in the database
                    if (rowsfound > 0)
                    {
                        LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Blocked Database has already been written to the DB", "ReportingDebug");
                        // Found rows in restricted_access are enough for a true result, so
                        // user_domain is not checked.
                        return true;
                    }
                }
                using (SqlCommand command = new SqlCommand())
                {

                    LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Executing CheckDB... UserDomain Table", "ReportingDebug");
                    command.CommandTimeout = Common.GetMSSQLCommandTimeout();
                    command.Connection = this.mSQLServerConnection;
                    command.Transaction = this.mSQLTransaction;
                    // The same date test as above, applied to user_domain. It uses the H date
                    // again.
                    command.CommandText = @"
                                                    SELECT count(*) as no_of_rows
                                                        FROM [user_domain]
                                                    WHERE
	                                                    ([day] = @day) 
                                                    AND
	                                                    ([month] = @month) 
                                                    AND
	                                                    ([year] = @year)";

                    SqlParameter parameter1 = new SqlParameter();
                    parameter1.ParameterName = "day";
                    parameter1.SqlDbType = SqlDbType.Int;
                    parameter1.Value = this.mDayH.ToString();
                    command.Parameters.Add(parameter1);

                    SqlParameter parameter2 = new SqlParameter();
                    parameter2.ParameterName = "month";
                    parameter2.SqlDbType = SqlDbType.Int;
                    parameter2.Value = this.mMonthH.ToString();
                    command.Parameters.Add(parameter2);

                    SqlParameter parameter3 = new SqlParameter();
                    parameter3.ParameterName = "year";
                    parameter3.SqlDbType = SqlDbType.Int;
                    parameter3.Value = this.mYearH.ToString();
                    command.Parameters.Add(parameter3);

                    // A count above zero means user_domain already holds data for that date.
                    int rowsfound = (int)command.ExecuteScalar();
                    if (rowsfound > 0)
                    {
                        LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Access datbase has already been writen to SQL server", "ReportingDebug");
                        return true;
                    }

                }
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Access datbase has NOT already been writen to SQL server", "ReportingDebug");
                // Neither table has rows for the H date.
                return false;
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                throw ex;
            }
        }

        /// <summary>
        /// Method to commit a transaction
        /// </summary>
        public void CommitTransaction()
        {
            // Commits every statement and bulk copy run on the shared transaction since the
            // constructor. No new transaction is begun afterwards.
            try
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Commiting......", "ReportingDebug");
                // Once committed, the SqlTransaction cannot be committed or rolled back again.
                this.mSQLTransaction.Commit();
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Commiting......DONE", "ReportingDebug");
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                throw ex;
            }
        }

        /// <summary>
        /// Method to rollback transaction
        /// </summary>
        public void RollbackTransaction()
        {

            try
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Rolling back......", "ReportingDebug");
                // Discards everything written since the constructor, including tables created by
                // the schema check.
                this.mSQLTransaction.Rollback();
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Rolling back......DONE", "ReportingDebug");
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                throw ex;
            }
        }

        /// <summary>
        /// Method to close the connection
        /// </summary>
        public void CloseConnection()
        {
            try
            {
                // The transaction is committed before the close. If the commit throws, Close is
                // not reached and the error is logged and rethrown.
                CommitTransaction();
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Closing SQL Server Conncetion...", "ReportingDebug");
                // Closing returns the connection. After this no Write method on this instance can
                // run.
                this.mSQLServerConnection.Close();
                LANDETRO.WebMonitor.Common.DebugHelper.LogInfo("Closing SQL Server Conncetion...DONE", "ReportingDebug");
            }
            catch (Exception ex)
            {
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, "ReportingDebug");
                throw ex;
            }
        }
        #endregion
    }
}
