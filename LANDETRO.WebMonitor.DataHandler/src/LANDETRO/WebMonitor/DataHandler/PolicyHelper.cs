/*
 * Reads and writes policy records in an SQLite database file, with one table per PolicyHelper
 * instance, both given to the constructor. Each method opens its own connection from DatabasePath,
 * runs one statement or one batch, and closes it, so no connection or transaction lasts beyond a
 * call. The read methods return a DataTable or a Hashtable and let exceptions reach the caller.
 * The write methods return true or false and retry on SQLiteException through a recursive call
 * limited by the shared errorCount. Child rows keyed by parent_id are replaced by calling the
 * matching Delete method before the Save method, because the Save methods only insert.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;


using LANDETRO.WebMonitor.Common;
using System.Data;
using System.Threading;
using System.Collections;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Each instance is tied to one database file and one table for its whole life, and holds no
    /// connection between calls. Instances made for different tables of one file keep separate
    /// retry counters, so a run of errors in one table's helper does not stop retries in another.
    /// </summary>
    public class PolicyHelper
    {
        /// <summary>
        /// Retry counter shared by all writing methods of this instance. Each SQLiteException they
        /// catch raises it by one, up to 10, and none of the shown methods lowers it.
        /// </summary>
        private int errorCount;
        /// <summary>
        /// Backing field for DatabasePath. Only the constructor trims the value. A later assignment
        /// through the property is stored as given, spaces included, and goes into the next
        /// connection string that way.
        /// </summary>
        private string dbPath = string.Empty;
        /// <summary>
        /// Most statements read this field directly, while the insert statements go through
        /// TableName. Both give the same text because the property adds no logic of its own.
        /// </summary>
        private string tableName = string.Empty;

        /// <summary>
        /// The connection string is rebuilt from this value on every call, so changing it affects
        /// the next operation.
        /// </summary>
        public string DatabasePath
        {
            get { return dbPath; }
            set { dbPath = value; }
        }

        /// <summary>
        /// The name is placed directly between square brackets in every statement, and is not bound
        /// as a parameter.
        /// </summary>
        public string TableName
        {
            get { return tableName; }
            set { tableName = value; }
        }

        /// <summary>
        /// Both values are trimmed. A null argument throws here, before any database access. Every
        /// query in this class targets the one table named here, so a separate instance is needed
        /// for each table.
        /// </summary>
        public PolicyHelper(string dbPath, string tableName)
        {
            // Apart from trimming, the path is stored as given. Nothing checks here whether a file
            // exists, so a wrong path first shows up when a method opens its connection.
            this.DatabasePath = dbPath.Trim();
            // Trimming turns a name such as ' Policies ' into [Policies] inside the statements,
            // not a bracketed name that keeps its spaces.
            this.TableName = tableName.Trim();
        }

        /// <summary>
        /// Tests only for a file at DatabasePath. File.Exists returns false instead of throwing for
        /// an empty or invalid path. It says nothing about whether the file is an SQLite database
        /// or holds this table.
        /// </summary>
        private bool CheckDBExists()
        {
            return File.Exists(this.DatabasePath);
        }

        /// <summary>
        /// Gets the policy list
        /// </summary>
        /// <returns>data table containing the records</returns>
        public DataTable GetPolicyList()
        {
            // The table starts with no columns. Fill creates id, name, description, enabled and
            // order from the result, and when no rows match, only the columns are added.
            DataTable dt = new DataTable();
            // There is no WHERE or ORDER BY, so all rows come back in the order SQLite returns
            // them, and a caller that lists policies by [order] has to sort them. The name order
            // is bracketed because it is an SQL keyword.
            string select = "SELECT [id], " +
                "[name], [description], [enabled], [order] FROM [" + tableName + "]";

            // A new connection is opened per call. The using block closes it even if Fill throws.
            using (SQLiteConnection sqlConn = new SQLiteConnection(
               "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                //open the connection
                sqlConn.Open();

                //create a new DB Data adapter
                SQLiteDataAdapter dbAdapter =
                    new SQLiteDataAdapter(select, sqlConn);

                //Fill the table
                dbAdapter.Fill(dt);

                //close the connection
                sqlConn.Close();
            }

            // Nothing in this read is caught, so a failed Open or Fill throws to the caller. The
            // read methods do not touch errorCount and are not retried.
            return dt;
        }

        /// <summary>
        /// Gets the policy users / AD security groups
        /// </summary>
        /// <param name="policyID">associated policy</param>
        /// <returns>Data table containing the records</returns>
        public DataTable GetPolicyUsers(string policyID)
        {
            // Holds one row per user or group attached to the policy, or no rows if policyID has
            // no members.
            DataTable dt = new DataTable();
            // The alias item_value is the column SavePolicyUsers reads from each row, so a table
            // from here can be passed back to that method without renaming.
            string sQuery = "SELECT [parent_id], [name] as item_value, [item_type] FROM [" + tableName + 
                "] WHERE [parent_id] = @Pid";

            using (SQLiteConnection sqlConn = new SQLiteConnection(
               "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                SQLiteDataAdapter dbAdapter =
                    new SQLiteDataAdapter(sQuery, sqlConn);

                // The parameter is named without the @ that appears in the SQL text. Every
                // parameter in this class follows that convention, so new parameters should match
                // it.
                SQLiteParameter param = new SQLiteParameter("Pid");
                param.Value = policyID;
                dbAdapter.SelectCommand.Parameters.Add(param);

                // Fill adds the columns parent_id, item_value and item_type and loads the rows in
                // the same pass.
                dbAdapter.Fill(dt);

                sqlConn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Updated the status and order of a policy
        /// </summary>
        /// <returns>true / false</returns>
        public bool UpdatePolicy(string policyID, bool enabled, int order)
        {
            // result becomes true only after the using block ends without an exception. Any
            // failure leaves it false unless a nested retry returns true.
            bool result = false;

            try
            {
                string insert = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    // Only the id is bound as a parameter. The flag is written as the text of
                    // bool.ToString and the order as a bare number. For example, enabled true and
                    // order 3 give [enabled]='True', [order]=3.
                    insert = "UPDATE [" + tableName + "] SET [enabled]='" + enabled + "', [order]=" +
                        order + " WHERE [id]=@Id";

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(insert, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Id");
                    p.Value = policyID;
                    sqlCmd.Parameters.Add(p);

                    // The number of affected rows is not checked, so an id that matches nothing
                    // still leads to true.
                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                // On a SQLiteException this waits 100 ms and calls the same method again with the
                // same arguments. It stops retrying once errorCount reaches 10, and from then on
                // it logs the error and returns false. The count is kept per instance and is
                // shared by every writing method of this helper, so retries spent in one method
                // also use up the allowance of the others.
                if (errorCount < 10)
                {
                    // The counter rises before the retry. If every attempt fails, attempts run
                    // with counts 0 through 9, and the eleventh, finding 10, logs and returns
                    // false: eleven tries and about one second of sleeping in all. After that,
                    // later errors in any writing method of this instance are logged at once.
                    errorCount++;
                    // The pause blocks the calling thread for 100 ms before the statement is tried
                    // again on a new connection.
                    Thread.Sleep(100);
                    // The retry is a nested call, so each attempt adds one stack frame and the
                    // inner call's bool becomes this call's result. Exceptions inside it are
                    // handled by its own catch blocks.
                    result = UpdatePolicy(policyID, enabled, order);
                }
                else
                {
                    // By this point ten retries have been spent. The exception goes to
                    // DebugHelper.LogError and the caller receives only false.
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                // Errors that are not SQLiteException, such as a NullReferenceException, are
                // logged once and never retried, and they leave errorCount as it was.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes a policy
        /// </summary>
        /// <param name="policyID">id of policy that has to be deleted</param>
        /// <returns>true / false</returns>
        public bool DeletePolicy(string policyID)
        {
            // Removes only the row with this id. Rows in other tables whose parent_id refers to it
            // stay until the matching Delete method is called on a helper for that table.
            bool result = false;

            try
            {
                string delete = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    // An id with no row deletes nothing and the method still returns true, because
                    // only an exception sets false.
                    delete = "DELETE FROM [" + tableName + "] WHERE [id]=@Id";

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(delete, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Id");
                    p.Value = policyID;
                    sqlCmd.Parameters.Add(p);

                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                // The retry rules are the same as in UpdatePolicy. Repeating a DELETE does no
                // harm, because a row removed by an earlier attempt simply matches nothing the
                // next time.
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    result = DeletePolicy(policyID);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Gets the policy general info from an associated policy
        /// </summary>
        /// <returns>Hashtable containing the properties</returns>
        public Hashtable GetPolicyGeneralInfo(string policyID)
        {
            // Keys appear only if a row is read, so callers should check Count or ContainsKey
            // first. Indexing a Hashtable with an absent key yields null rather than throwing.
            Hashtable result = new Hashtable();

            // This read includes the schedule and notification columns but not enabled or order,
            // which GetPolicyList supplies.
            string select = "SELECT [id], [name], [description], [rule_schedule], " +
                "[admin_notification_message], [user_notification_message], [notify_admins], [notify_users] " +
                "FROM [" + tableName +
                "] WHERE [id] =@Id";

            using (SQLiteConnection sqlConn = new SQLiteConnection(
                "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                // Unlike the table reads, this uses a command and reader directly, so the values
                // go into the Hashtable one column at a time.
                SQLiteCommand cmd = new SQLiteCommand(select, sqlConn);

                SQLiteParameter param = new SQLiteParameter("Id");
                param.Value = policyID;
                cmd.Parameters.Add(param);

                // The property keys are the column names, so callers look values up by "id",
                // "name", "rule_schedule" and so on.
                SQLiteDataReader reader = cmd.ExecuteReader();

                // If no row matches the id, the Hashtable comes back empty. If more than one row
                // matched, the second Add would throw ArgumentException for the duplicate key.
                while (reader.Read())
                {
                    // Each value is stored as the object the reader returns. A NULL column gives
                    // DBNull.Value, so the key is present but its value is not null.
                    result.Add("id", reader["id"]);
                    result.Add("name", reader["name"]);
                    result.Add("description", reader["description"]);
                    result.Add("rule_schedule", reader["rule_schedule"]);
                    result.Add("admin_notification_message", reader["admin_notification_message"]);
                    result.Add("user_notification_message", reader["user_notification_message"]);
                    // The insert and update methods of this class write these two columns as the
                    // text of bool.ToString.
                    result.Add("notify_admins", reader["notify_admins"]);
                    result.Add("notify_users", reader["notify_users"]);
                }

                sqlConn.Close();
            }

            return result;
        }

        /// <summary>
        /// Gets the policy general info from an associated policy
        /// </summary>
        /// <returns>Hashtable containing the properties</returns>
        public Hashtable GetPolicyGeneralInfoBrowsing(string policyID)
        {
            // Same shape as GetPolicyGeneralInfo, but for the browsing variant: the threshold
            // columns and period take the place of rule_schedule.
            Hashtable result = new Hashtable();

            string select = "SELECT [id], [name], [description], " +
                "[admin_notification_message], [user_notification_message], [notify_admins], [notify_users], [bw_threshold], [time_threshold], [period] " +
                "FROM [" + tableName +
                "] WHERE [id] =@Id";

            using (SQLiteConnection sqlConn = new SQLiteConnection(
                "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                SQLiteCommand cmd = new SQLiteCommand(select, sqlConn);

                SQLiteParameter param = new SQLiteParameter("Id");
                param.Value = policyID;
                cmd.Parameters.Add(param);

                SQLiteDataReader reader = cmd.ExecuteReader();

                // Same rules as the general info read: no matching row gives an empty Hashtable,
                // and a second matching row would throw on the duplicate key.
                while (reader.Read())
                {
                    result.Add("id", reader["id"]);
                    result.Add("name", reader["name"]);
                    result.Add("description", reader["description"]);
                    result.Add("admin_notification_message", reader["admin_notification_message"]);
                    result.Add("user_notification_message", reader["user_notification_message"]);
                    result.Add("notify_admins", reader["notify_admins"]);
                    result.Add("notify_users", reader["notify_users"]);
                    // The browsing insert and update methods bind the three threshold values as
                    // strings. Here they come back as whatever objects the reader returns for the
                    // stored values.
                    result.Add("bw_threshold", reader["bw_threshold"]);
                    result.Add("time_threshold", reader["time_threshold"]);
                    result.Add("period", reader["period"]);
                }

                sqlConn.Close();
            }

            return result;
        }

        /// <summary>
        /// Gets the policy browsing info from an associated policy
        /// </summary>
        /// <returns>DataTable containing the categories</returns>
        public DataTable GetPolicyCategoryInfo(string policyID)
        {
            // The columns category, action and priority match the fields SavePolicyCategories
            // reads from each row, so this result can be passed back to it unchanged.
            DataTable dt = new DataTable();

            string select = "SELECT [category], [action], [priority]  FROM [" + tableName +
                "] WHERE [parent_id] =@Pid";

            using (SQLiteConnection sqlConn = new SQLiteConnection(
                "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                SQLiteDataAdapter dbAdapter = new SQLiteDataAdapter(select, sqlConn);

                SQLiteParameter param = new SQLiteParameter("Pid");
                param.Value = policyID;
                dbAdapter.SelectCommand.Parameters.Add(param);

                dbAdapter.Fill(dt);

                sqlConn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Gets the policy download control file types from an associated policy
        /// </summary>
        /// <returns>data table containing the file types and their associated actions</returns>
        public DataTable GetPolicyFileTypeInfo(string policyID, bool isAV)
        {
            DataTable dt = new DataTable();

            string select = "";

            // isAV only widens the column list. Both queries filter on the same parent_id, so the
            // row count is the same either way.
            if (isAV)
                select = "SELECT [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow] FROM [" + tableName +
                    "] WHERE [parent_id] =@Pid";
            else
                select = "SELECT [filetype_id], [action] FROM [" + tableName +
                    "] WHERE [parent_id] =@Pid";


            using (SQLiteConnection sqlConn = new SQLiteConnection(
                "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                SQLiteDataAdapter dbAdapter = new SQLiteDataAdapter(select, sqlConn);

                SQLiteParameter param = new SQLiteParameter("Pid");
                param.Value = policyID;
                dbAdapter.SelectCommand.Parameters.Add(param);

                // With isAV false the table has only filetype_id and action. That is enough for
                // SavePolicyFileTypes with its own isAv false, but saving with isAv true needs the
                // four extra columns as well.
                dbAdapter.Fill(dt);

                sqlConn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Gets the policy content types from an associated policy
        /// </summary>
        /// <returns>Data table containing the records</returns>
        public DataTable GetPolicyContentTypeInfo(string policyID, bool isAv)
        {
            DataTable dt = new DataTable();

            string select = "";

            // The column names match those SavePolicyContentTypes reads, description included.
            // Read and save with the same isAv value so the save finds every column it expects.
            if(isAv)
                select = "SELECT [contenttype], [action], [description], " +
                    "[use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]  FROM [" + tableName +
                    "] WHERE [parent_id] =@Pid";
            else
                select = "SELECT [contenttype], [action], [description]  FROM [" + tableName +
                    "] WHERE [parent_id] =@Pid";


            using (SQLiteConnection sqlConn = new SQLiteConnection(
                "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                SQLiteDataAdapter dbAdapter = new SQLiteDataAdapter(select, sqlConn);

                SQLiteParameter param = new SQLiteParameter("Pid");
                param.Value = policyID;
                dbAdapter.SelectCommand.Parameters.Add(param);

                dbAdapter.Fill(dt);

                sqlConn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Gets the policy notifications for Email Control from an associated policy
        /// </summary>
        /// <returns>Data table containing the records</returns>
        public DataTable GetPolicyNotifications(string policyID)
        {
            DataTable dt = new DataTable();

            // Returns a single email_address column. SavePolicyNotifications takes a List<string>,
            // so the rows have to be turned into strings before they can be saved back.
            string select = "SELECT [email_address] FROM [" + tableName +
                "] WHERE [parent_id] =@Pid";
            
            using (SQLiteConnection sqlConn = new SQLiteConnection(
                "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                SQLiteDataAdapter dbAdapter = new SQLiteDataAdapter(select, sqlConn);

                SQLiteParameter param = new SQLiteParameter("Pid");
                param.Value = policyID;
                dbAdapter.SelectCommand.Parameters.Add(param);

                dbAdapter.Fill(dt);

                sqlConn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Creates a new policy for Web Monitoring
        /// </summary>
        /// <param name="id">policy id</param>
        /// <param name="name">policy name</param>
        /// <param name="description">policy description</param>
        /// <param name="enabled">is the policy enabled</param>
        /// <param name="order">order index</param>
        /// <param name="rule_schedule">rule / policy scheduling</param>
        /// <returns>true / false</returns>
        public bool InsertNewPolicy(string id, string name, string description, bool enabled, int order, 
            bool notify_users, bool notify_admins, string admin_notification_message, string user_notification_message, 
            string rule_schedule)
        {
            // Returns true only after ExecuteNonQuery and Close finish without an exception.
            bool result = false;

            try
            {
                string insert = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(insert, sqlConn);

                    // The three flags are stored as quoted text from bool.ToString, so true is
                    // written as 'True' and false as 'False'. The order is inlined as a number.
                    // All string values are bound as named parameters.
                    insert = "INSERT INTO [" + TableName + "] ([id], [name], [description], [enabled], [order], " +
                        "[notify_users], [notify_admins], [admin_notification_message], [user_notification_message], [rule_schedule]) " +
                        " VALUES (@Id," +
                        "@Name, @Description, '" + enabled.ToString() + "', " + order + ", '" +
                        notify_users.ToString() + "', '" + notify_admins.ToString() + "', @AdminMsg, @UserMsg, @Schedule)";

                    // The statement text is complete at this point. This is the command whose
                    // parameters are filled and which runs.
                    sqlCmd = new SQLiteCommand(insert, sqlConn);

                    // Binding is by name, so the order in which the six parameters are added need
                    // not follow the VALUES list.
                    SQLiteParameter p = new SQLiteParameter("Id");
                    p.Value = id;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Name");
                    p.Value = name;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Description");
                    p.Value = description;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("AdminMsg");
                    p.Value = admin_notification_message;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("UserMsg");
                    p.Value = user_notification_message;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Schedule");
                    p.Value = rule_schedule;
                    sqlCmd.Parameters.Add(p);

                    // A constraint failure, such as a duplicate id where the table enforces one,
                    // is also a SQLiteException. It is therefore retried like any other SQLite
                    // error and uses up the shared allowance.
                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // All ten arguments are passed unchanged, so the retry runs the same statement
                    // text with the same values.
                    result = InsertNewPolicy(id, name, description, enabled, order, notify_users,
                        notify_admins, admin_notification_message, user_notification_message, rule_schedule);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Creates a new policy for Web Monitoring
        /// </summary>
        /// <param name="id">policy id</param>
        /// <param name="name">policy name</param>
        /// <param name="description">policy description</param>
        /// <param name="enabled">is the policy enabled</param>
        /// <param name="order">order index</param>
        /// <param name="hours">time threshold</param>
        /// <param name="bw">bandwidth threshold</param>
        /// <param name="period">threshold period</param>
        /// <returns>true / false</returns>
        public bool InsertNewPolicy(string id, string name, string description, bool enabled, int order,
            bool notify_users, bool notify_admins, string admin_notification_message, string user_notification_message,
            string hours, string bw, string period)
        {
            // This overload serves the browsing table. It writes bw_threshold, time_threshold and
            // period and leaves rule_schedule out of the INSERT.
            bool result = false;

            try
            {
                string insert = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(insert, sqlConn);

                    // The parameters are bound by name, so @Bw fills bw_threshold and @Hours fills
                    // time_threshold, even though the method takes hours before bw. This overload
                    // writes the threshold columns instead of rule_schedule.
                    insert = "INSERT INTO [" + TableName + "] ([id], [name], [description], [enabled], [order], " +
                        "[notify_users], [notify_admins], [admin_notification_message], [user_notification_message], [bw_threshold], [time_threshold], [period]) " +
                        " VALUES (@Id," +
                        "@Name, @Description, '" + enabled.ToString() + "', " + order + ", '" +
                        notify_users.ToString() + "', '" + notify_admins.ToString() + "', @AdminMsg, @UserMsg, @Bw, @Hours, @Period)";

                    sqlCmd = new SQLiteCommand(insert, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Id");
                    p.Value = id;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Name");
                    p.Value = name;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Description");
                    p.Value = description;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("AdminMsg");
                    p.Value = admin_notification_message;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("UserMsg");
                    p.Value = user_notification_message;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Bw");
                    p.Value = bw;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Hours");
                    p.Value = hours;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Period");
                    p.Value = period;
                    sqlCmd.Parameters.Add(p);

                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // Twelve arguments are passed, so overload resolution selects this overload
                    // again rather than the ten-argument one.
                    result = InsertNewPolicy(id, name, description, enabled, order, notify_users,
                        notify_admins, admin_notification_message, user_notification_message, hours, bw, period);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Updates the policy general info
        /// </summary>
        public bool UpdatePolicy(string policyID, string name, string description, bool notify_users,
            bool notify_admins, string admin_notification_message, string user_notification_message, string rule_schedule)
        {
            // Overwrites the general fields of one policy by id and returns true unless an
            // exception occurs. An unknown id changes nothing and still returns true.
            bool result = false;

            try
            {
                string update = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    // notify_users and notify_admins are inlined as 'True' or 'False' text. This
                    // overload leaves enabled and order unchanged; the other UpdatePolicy overload
                    // sets those.
                    update = "UPDATE [" + tableName + "] SET [name]=@Name, [description]=@Description, [notify_users]='" + 
                        notify_users.ToString() + "', [notify_admins]='" + notify_admins.ToString() + "', " +
                        "[admin_notification_message]=@AdminMsg, [user_notification_message]=@UserMsg, " +
                        "[rule_schedule]=@Schedule WHERE [id]=@Id";

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(update, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Name");
                    p.Value = name;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Description");
                    p.Value = description;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("AdminMsg");
                    p.Value = admin_notification_message;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("UserMsg");
                    p.Value = user_notification_message;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Schedule");
                    p.Value = rule_schedule;
                    sqlCmd.Parameters.Add(p);

                    // Id is bound last, but parameters are matched by name, so its position has no
                    // effect on the WHERE clause.
                    p = new SQLiteParameter("Id");
                    p.Value = policyID;
                    sqlCmd.Parameters.Add(p);

                    // Every listed column is overwritten, because there is no partial update.
                    // Passing an empty string for a message replaces the stored text with an empty
                    // one.
                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // Passing the same eight arguments selects this overload again on retry.
                    result = UpdatePolicy(policyID, name, description, notify_users, notify_admins,
                        admin_notification_message, user_notification_message, rule_schedule);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Updates the Browsing Policy 
        /// </summary>
        /// <param name="bw">bandwidth threshold</param>
        /// <param name="hours">time threshold</param>
        /// <param name="period">threshold period</param>
        public bool UpdatePolicy(string policyID, string name, string description, bool notify_users,
            bool notify_admins, string admin_notification_message, string user_notification_message, string bw, string hours, string period)
        {
            // Overwrites the general and threshold fields of a browsing policy by id.
            // rule_schedule is not part of this update.
            bool result = false;

            try
            {
                string update = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    // @Bw goes to bw_threshold and @Hours to time_threshold. Here the method takes
                    // bw before hours, which is the reverse of the browsing InsertNewPolicy
                    // overload, so callers must watch the argument order.
                    update = "UPDATE [" + tableName + "] SET [name]=@Name, [description]=@Description, [notify_users]='" +
                        notify_users.ToString() + "', [notify_admins]='" + notify_admins.ToString() + "', " +
                        "[admin_notification_message]=@AdminMsg, [user_notification_message]=@UserMsg, [bw_threshold]=@Bw" +
                        ", [time_threshold]=@Hours, [period]=@Period   WHERE [id]=@Id";

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(update, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Name");
                    p.Value = name;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Description");
                    p.Value = description;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("AdminMsg");
                    p.Value = admin_notification_message;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("UserMsg");
                    p.Value = user_notification_message;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Bw");
                    p.Value = bw;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Hours");
                    p.Value = hours;
                    sqlCmd.Parameters.Add(p);

                    p = new SQLiteParameter("Period");
                    p.Value = period;
                    sqlCmd.Parameters.Add(p);

                    // The id is bound last here as well, and matching is by name.
                    p = new SQLiteParameter("Id");
                    p.Value = policyID;
                    sqlCmd.Parameters.Add(p);

                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // bw and hours are passed back in this overload's own order, bw first, so the
                    // retry binds them the same way the first try did.
                    result = UpdatePolicy(policyID, name, description, notify_users, notify_admins,
                        admin_notification_message, user_notification_message, bw, hours, period);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes the download control file types for a certain policy
        /// </summary>
        public bool DeletePolicyFileTypes(string policyID)
        {
            // Removes every row whose parent_id matches, which clears the file types of the policy
            // before SavePolicyFileTypes writes the new set. Without this step, the save adds rows
            // next to the old ones.
            bool result = false;

            try
            {
                string delete = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    // DeletePolicyContentTypes, DeletePolicyCategories, DeletePolicyUsers and
                    // DeletePolicyNotifications use the same statement text. Only the table chosen
                    // for the instance tells them apart.
                    delete = "DELETE FROM [" + tableName +
                        "] WHERE [parent_id]=@Pid";

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(delete, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Pid");
                    p.Value = policyID;
                    sqlCmd.Parameters.Add(p);

                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // A repeated delete by parent_id does no harm, because rows removed in an
                    // earlier attempt no longer match.
                    result = DeletePolicyFileTypes(policyID);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes the policy content types
        /// </summary>
        public bool DeletePolicyContentTypes(string policyID)
        {
            // Clears the content type rows of a policy so that SavePolicyContentTypes can write a
            // fresh set. A policy with no rows still gives true.
            bool result = false;

            try
            {
                string delete = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    delete = "DELETE FROM [" + tableName +
                        "] WHERE [parent_id]=@Pid";

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(delete, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Pid");
                    p.Value = policyID;
                    sqlCmd.Parameters.Add(p);

                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    result = DeletePolicyContentTypes(policyID);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes the policy categories
        /// </summary>
        public bool DeletePolicyCategories(string policyID)
        {
            // Clears the category rows of a policy ahead of SavePolicyCategories or
            // SaveBrowsingPolicyCategories, which only insert.
            bool result = false;

            try
            {
                string delete = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    delete = "DELETE FROM [" + tableName +
                        "] WHERE [parent_id]=@Pid";

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(delete, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Pid");
                    p.Value = policyID;
                    sqlCmd.Parameters.Add(p);

                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    result = DeletePolicyCategories(policyID);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Save Policy Categories for browsing policy
        /// </summary>
        public bool SaveBrowsingPolicyCategories(string policyID, DataTable dtCats)
        {
            // Inserts one row per DataRow and turns the display labels into stored keys. It only
            // inserts, so existing rows for the policy stay unless DeletePolicyCategories ran
            // first.
            bool result = false;

            try
            {

                // The statement text is built once outside the loop and reused for the new command
                // made for each row.
                string insert = "INSERT INTO [" + TableName + "] ([parent_id], [cat_url], [type]) VALUES (@Pid, @CatUrl, @Type);";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {

                    sqlConn.Open();

                    // All inserts share one transaction. If any row fails, the using block
                    // disposes the transaction without committing, so none of the rows are kept. A
                    // DataTable with no rows commits an empty transaction and returns true.
                    using (SQLiteTransaction myTransaction = sqlConn.BeginTransaction())
                    {
                        SQLiteCommand sqlCmd;
                        SQLiteParameter param;

                        // Each row needs Value and ItemType columns. A missing column makes the
                        // indexer throw ArgumentException, which is not a SQLiteException, so it
                        // is logged and returns false without a retry.
                        foreach (DataRow item in dtCats.Rows)
                        {
                            // Each row gets its own command built on the shared statement text and
                            // transaction, so no parameter carries over from the previous row.
                            sqlCmd = new SQLiteCommand(insert, sqlConn, myTransaction);

                            param = new SQLiteParameter("Pid");
                            param.Value = policyID;
                            sqlCmd.Parameters.Add(param);

                            param = new SQLiteParameter("CatUrl");
                            // Display labels are mapped to stored keys, ignoring case. For example
                            // "All Categories" is stored as "any" and "Uncategorized Sites" as
                            // "unknown". Every other value is stored exactly as given.
                            if (item["Value"].ToString().ToLower().Equals("all categories"))
                            {
                                param.Value = "any";
                            }
                            else if (item["Value"].ToString().ToLower().Equals("uncategorized sites"))
                            {
                                param.Value = "unknown";
                            }
                            else
                            {
                                // Only exact matches after lowering case are mapped. 'All
                                // Categories ' with a trailing space does not match and is stored
                                // as given.
                                param.Value = item["Value"].ToString();
                            }
                            sqlCmd.Parameters.Add(param);

                            param = new SQLiteParameter("Type");
                            // ToString turns a DBNull type into an empty string, and that empty
                            // string is what gets stored.
                            param.Value = item["ItemType"].ToString();
                            sqlCmd.Parameters.Add(param);

                            sqlCmd.ExecuteNonQuery();
                        }

                        myTransaction.Commit();
                    }

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // The whole batch is replayed on retry. The failed attempt never committed, so
                    // its rows do not appear twice.
                    result = SaveBrowsingPolicyCategories(policyID, dtCats);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Saves the policy categories
        /// </summary>
        public bool SavePolicyCategories(string policyID, DataTable dtCats)
        {
            // Writes the category, action and priority of each DataRow for the policy. Like the
            // other Save methods it only inserts, so DeletePolicyCategories normally runs first.
            bool result = false;

            try
            {

                string insert = "INSERT INTO [" + TableName + "] ([parent_id], [category], [action], [priority]) VALUES (@Pid, @Category, @Action, @Priority);";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {

                    sqlConn.Open();

                    using (SQLiteTransaction myTransaction = sqlConn.BeginTransaction())
                    {
                        SQLiteCommand sqlCmd;
                        SQLiteParameter param;

                        foreach (DataRow item in dtCats.Rows)
                        {
                            // A new command is built for each row, bound to the shared
                            // transaction. Category is stored as text, while action and priority
                            // are passed through as is.
                            sqlCmd = new SQLiteCommand(insert, sqlConn, myTransaction);

                            param = new SQLiteParameter("Pid");
                            param.Value = policyID;
                            sqlCmd.Parameters.Add(param);

                            param = new SQLiteParameter("Category");
                            // category goes through ToString, so DBNull is stored as an empty
                            // string. action and priority keep the types they have in the DataRow.
                            param.Value = item["category"].ToString();
                            sqlCmd.Parameters.Add(param);

                            param = new SQLiteParameter("Action");
                            param.Value = item["action"];
                            sqlCmd.Parameters.Add(param);

                            param = new SQLiteParameter("Priority");
                            param.Value = item["priority"];
                            sqlCmd.Parameters.Add(param);

                            sqlCmd.ExecuteNonQuery();
                        }

                        // Nothing is kept unless every category row is inserted, because the
                        // commit comes last.
                        myTransaction.Commit();
                    }

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // The same DataTable is passed to the retry, so its rows are read again from
                    // the start.
                    result = SavePolicyCategories(policyID, dtCats);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Saves the policy content types
        /// </summary>
        public bool SavePolicyContentTypes(string policyID, DataTable dtContentTypes, bool isAv)
        {
            // isAv chooses between the four-column and the eight-column insert. The DataTable must
            // carry the columns that choice reads.
            bool result = false;

            try
            {
                using (SQLiteConnection sqlConn = new SQLiteConnection(
                 "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    string sql = "";

                    sqlConn.Open();

                    using (SQLiteTransaction myTransaction = sqlConn.BeginTransaction())
                    {
                        SQLiteCommand sqlCmd;
                        SQLiteParameter param;
                        // Both branches insert one row per DataRow, inside a single transaction.
                        // When isAv is true, the four extra columns are read from the row as well:
                        // use_bitdefender, use_kaspersky, use_norman and
                        // show_downloadcontrolwindow. The source table must have those columns or
                        // the indexer throws before anything is committed.
                        if (isAv)
                        {
                            // sql starts empty and each branch adds exactly one INSERT, so the
                            // command text holds a single statement.
                            sql += "INSERT INTO [" + TableName + "] ([parent_id], [contenttype], [description], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow] ) " +
                               "VALUES (@Pid, @Contenttype, @Description, @Action, @BitD,@Kasp,@Norman,@DownWin);";

                            sqlCmd = new SQLiteCommand(sql, sqlConn, myTransaction);

                            foreach (DataRow item in dtContentTypes.Rows)
                            {
                                param = new SQLiteParameter("Contenttype");
                                // Values go in as the row's own objects, without ToString.
                                // SavePolicyFileTypes, by contrast, converts its flag values to
                                // text.
                                param.Value = item["contenttype"];
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("DownWin");
                                param.Value = item["show_downloadcontrolwindow"];
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Norman");
                                param.Value = item["use_norman"];
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Kasp");
                                param.Value = item["use_kaspersky"];
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("BitD");
                                param.Value = item["use_bitdefender"];
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Action");
                                param.Value = item["action"];
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Pid");
                                param.Value = policyID;
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Description");
                                param.Value = item["description"];
                                sqlCmd.Parameters.Add(param);

                                sqlCmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // Without isAv, only contenttype, description and action are read from
                            // each row, so the source table may lack the flag columns.
                            sql += "INSERT INTO [" + TableName + "] ([parent_id], [contenttype], [description], [action]) " +
                               "VALUES (@Pid, @Contenttype, @Description, @Action);";

                            sqlCmd = new SQLiteCommand(sql, sqlConn, myTransaction);

                            foreach (DataRow item in dtContentTypes.Rows)
                            {
                                param = new SQLiteParameter("Contenttype");
                                param.Value = item["contenttype"];
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Pid");
                                param.Value = policyID;
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Action");
                                param.Value = item["action"];
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Description");
                                param.Value = item["description"];
                                sqlCmd.Parameters.Add(param);

                                sqlCmd.ExecuteNonQuery();
                            }
                        }
                        // The transaction covers every content type row, so a failure rolls back
                        // the whole set.
                        myTransaction.Commit();
                    }
                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // isAv is passed through, so the retry takes the same branch and column list.
                    result = SavePolicyContentTypes(policyID, dtContentTypes, isAv);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Saves the policy filet ypes for download control
        /// </summary>
        public bool SavePolicyFileTypes(string policyID, DataTable dtFileTypes, bool isAv)
        {
            // Follows the same pattern as SavePolicyContentTypes, but keyed by filetype_id and
            // with a new command for each row in both branches.
            bool result = false;

            try
            {

                string insert = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {

                    sqlConn.Open();

                    using (SQLiteTransaction myTransaction = sqlConn.BeginTransaction())
                    {
                        SQLiteCommand sqlCmd;
                        SQLiteParameter param;

                        // Each row gets its own command inside the one transaction. The file type
                        // and antivirus flags are stored as strings, while action is passed
                        // through as is.
                        if (isAv)
                        {
                            insert = "INSERT INTO [" + TableName + "] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) " +
                                "VALUES (@Pid, @FileType, @Action, @BitD, @Kasp, @Norman, @DownWin);";

                            foreach (DataRow item in dtFileTypes.Rows)
                            {
                                sqlCmd = new SQLiteCommand(insert, sqlConn, myTransaction);

                                param = new SQLiteParameter("Pid");
                                param.Value = policyID;
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("FileType");
                                // filetype_id and the four flags go through ToString. A bool true
                                // in the DataTable is stored as 'True', and a DBNull as an empty
                                // string.
                                param.Value = item["filetype_id"].ToString();
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Action");
                                // action is passed as the row's own object in both branches.
                                param.Value = item["action"];
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("BitD");
                                param.Value = item["use_bitdefender"].ToString();
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Kasp");
                                param.Value = item["use_kaspersky"].ToString();
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Norman");
                                param.Value = item["use_norman"].ToString();
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("DownWin");
                                param.Value = item["show_downloadcontrolwindow"].ToString();
                                sqlCmd.Parameters.Add(param);

                                sqlCmd.ExecuteNonQuery();
                            }
                        }
                        else
                        {
                            // The short branch reads only filetype_id and action from each row.
                            insert = "INSERT INTO [" + TableName + "] ([parent_id], [filetype_id], [action]) " +
                                "VALUES (@Pid, @FileType, @Action);";

                            foreach (DataRow item in dtFileTypes.Rows)
                            {
                                sqlCmd = new SQLiteCommand(insert, sqlConn, myTransaction);

                                param = new SQLiteParameter("Pid");
                                param.Value = policyID;
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("FileType");
                                param.Value = item["filetype_id"].ToString();
                                sqlCmd.Parameters.Add(param);

                                param = new SQLiteParameter("Action");
                                param.Value = item["action"];
                                sqlCmd.Parameters.Add(param);

                                sqlCmd.ExecuteNonQuery();
                            }
                        }

                        // The commit happens only after every row has been inserted. An exception
                        // before this point rolls back the whole batch when the transaction is
                        // disposed.
                        myTransaction.Commit();
                    }

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    result = SavePolicyFileTypes(policyID, dtFileTypes, isAv);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes policy users
        /// </summary>
        /// <param name="policyID">the ID of the associated policy</param>
        /// <returns>true / false</returns>
        public bool DeletePolicyUsers(string policyID)
        {
            // Clears the users and groups of a policy so SavePolicyUsers can write a new list. The
            // delete matches on parent_id only.
            bool result = false;

            try
            {
                string delete = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    delete = "DELETE FROM [" + tableName +
                        "] WHERE [parent_id]=@Pid";

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(delete, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Pid");
                    p.Value = policyID;
                    sqlCmd.Parameters.Add(p);

                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    result = DeletePolicyUsers(policyID);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Saves the policy users / groups
        /// </summary>
        /// <param name="policyID">the ID of the associated policy</param>
        /// <param name="dtUsers">Data Table containing the users / groups</param>
        /// <returns>true / false</returns>
        public bool SavePolicyUsers(string policyID, DataTable dtUsers)
        {
            // Inserts one row per DataRow for the policy without checking for names already
            // present. Duplicates in the DataTable, or a list saved twice without
            // DeletePolicyUsers in between, give repeated rows.
            bool result = false;

            try
            {

                string insert = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {

                    sqlConn.Open();

                    SQLiteCommand sqlCmd;
                    SQLiteParameter param;
                    // All rows are inserted in one transaction. If a row fails, none of the rows
                    // are kept. An empty DataTable
                    // inserts nothing and returns true.
                    SQLiteTransaction myTransaction = sqlConn.BeginTransaction();
                    // Rows are read through the item_value and item_type columns, which is the
                    // shape GetPolicyUsers returns.
                    foreach (DataRow item in dtUsers.Rows)
                    {
                        insert = "INSERT INTO [" + TableName + "] ([parent_id], [name], [item_type]) VALUES (" +
                            "@Pid, @Name, @ItemType)";

                        sqlCmd = new SQLiteCommand(insert, sqlConn, myTransaction);

                        param = new SQLiteParameter("Pid");
                        param.Value = policyID;
                        sqlCmd.Parameters.Add(param);

                        param = new SQLiteParameter("Name");
                        // item_value is bound as the row's own object, while item_type goes
                        // through ToString, so a DBNull type is stored as an empty string.
                        param.Value = item["item_value"];
                        sqlCmd.Parameters.Add(param);

                        param = new SQLiteParameter("ItemType");
                        param.Value = item["item_type"].ToString();
                        sqlCmd.Parameters.Add(param);

                        sqlCmd.ExecuteNonQuery();
                    }
                    // Commit is reached only if every insert succeeded. The transaction has no
                    // using block, so on an exception it is left uncommitted when the connection
                    // is disposed, and SQLite discards uncommitted changes when a connection
                    // closes.
                    myTransaction.Commit();


                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // The failed pass never committed, so replaying all rows on retry does not
                    // duplicate any of them.
                    result = SavePolicyUsers(policyID, dtUsers);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Saves the web sites that can be visited by users / groups
        /// </summary>
        /// <param name="policyID">the ID of the parent policy</param>
        /// <param name="dtSites">the Data Table that contains the sites</param>
        public bool SavePolicyExceptions(string policyID, DataTable dtSites)
        {
            // Inserts one url row per DataRow and reads each value from a column named site.
            bool result = false;

            try
            {

                string insert = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {

                    sqlConn.Open();

                    SQLiteCommand sqlCmd;
                    SQLiteParameter param;
                    // All sites are inserted in one transaction, so a failure keeps none of
                    // them. The value comes from the "site" column of the
                    // DataRow.
                    SQLiteTransaction myTransaction = sqlConn.BeginTransaction();
                    foreach (DataRow item in dtSites.Rows)
                    {
                        insert = "INSERT INTO [" + TableName + "] ([parent_id], [url]) VALUES (" +
                            "@Pid, @Name)";

                        sqlCmd = new SQLiteCommand(insert, sqlConn, myTransaction);

                        param = new SQLiteParameter("Pid");
                        param.Value = policyID;
                        sqlCmd.Parameters.Add(param);

                        param = new SQLiteParameter("Name");
                        // The value from site goes into url. GetPolicyExcludedSites returns that
                        // column as url, so its result needs a site column before it can be saved
                        // through this method.
                        param.Value = item["site"];
                        sqlCmd.Parameters.Add(param);

                        sqlCmd.ExecuteNonQuery();
                    }
                    myTransaction.Commit();


                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    result = SavePolicyExceptions(policyID, dtSites);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Deletes notifications for a certain policy
        /// </summary>
        public bool DeletePolicyNotifications(string policyID)
        {
            // Clears the e-mail rows of a policy before SavePolicyNotifications adds the new list.
            bool result = false;

            try
            {
                string delete = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {
                    sqlConn.Open();

                    delete = "DELETE FROM [" + tableName +
                        "] WHERE [parent_id]=@Pid";

                    SQLiteCommand sqlCmd =
                        new SQLiteCommand(delete, sqlConn);

                    SQLiteParameter p = new SQLiteParameter("Pid");
                    p.Value = policyID;
                    sqlCmd.Parameters.Add(p);

                    sqlCmd.ExecuteNonQuery();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    result = DeletePolicyNotifications(policyID);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Saves notifications for a certain policy
        /// </summary>
        /// <param name="lstNotifications">List of e-mail addresses</param>
        public bool SavePolicyNotifications(string policyID, List<string> lstNotifications)
        {
            // Stores each address as given, with no format check or trimming.
            bool result = false;

            try
            {

                string insert = "";

                using (SQLiteConnection sqlConn = new SQLiteConnection(
                  "Data Source=" + this.DatabasePath + ";Version=3"))
                {

                    sqlConn.Open();

                    SQLiteCommand sqlCmd;
                    SQLiteParameter param;
                    // One row is inserted per address, all in one transaction. An
                    // empty list writes nothing and returns true.
                    SQLiteTransaction myTransaction = sqlConn.BeginTransaction();
                    // Entries are written in list order and duplicates are kept, so an address
                    // listed twice gets two rows. A null list makes foreach throw
                    // NullReferenceException, which is logged and returns false without a retry.
                    foreach (string item in lstNotifications)
                    {
                        insert = "INSERT INTO [" + TableName + "] ([parent_id], [email_address]) VALUES (" +
                            "@Pid, @Email)";

                        sqlCmd = new SQLiteCommand(insert, sqlConn, myTransaction);

                        param = new SQLiteParameter("Pid");
                        param.Value = policyID;
                        sqlCmd.Parameters.Add(param);

                        param = new SQLiteParameter("Email");
                        param.Value = item;
                        sqlCmd.Parameters.Add(param);

                        sqlCmd.ExecuteNonQuery();
                    }
                    myTransaction.Commit();

                    sqlConn.Close();
                }

                result = true;
            }
            catch (SQLiteException ex)
            {
                if (errorCount < 10)
                {
                    errorCount++;
                    Thread.Sleep(100);
                    // The whole list is written again on retry, since the failed attempt committed
                    // nothing.
                    result = SavePolicyNotifications(policyID, lstNotifications);
                }
                else
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Checks to see if any users is in policies
        /// </summary>
        /// <returns>number of matching entries in other policies</returns>
        public int CheckIfUserInPolicy(string policyID, string userName, string itemType)
        {
            // Returns 0 when the user or group belongs only to policyID or to no policy at all.
            int result = 0;

            // Counts matches in policies other than policyID, because of the != on parent_id. For
            // example, if user "a" of type "user" is assigned to policies 1 and 2, a call with
            // policyID 1 returns 1. Both name and item_type must match exactly.
            string select = "SELECT COUNT([name]) FROM [" + tableName +
                "] WHERE [parent_id] !=@Pid AND [name]=@Name AND [item_type]=@ItemType";


            using (SQLiteConnection sqlConn = new SQLiteConnection(
                "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                // A plain command is used here because the query yields one scalar value rather
                // than a table.
                SQLiteCommand cmd = new SQLiteCommand(select, sqlConn);

                SQLiteParameter param = new SQLiteParameter("Pid");
                param.Value = policyID;
                cmd.Parameters.Add(param);

                param = new SQLiteParameter("Name");
                param.Value = userName;
                cmd.Parameters.Add(param);

                param = new SQLiteParameter("ItemType");
                param.Value = itemType;
                cmd.Parameters.Add(param);

                // COUNT always yields one row, so a name with no matches gives 0 rather than null.
                result = Convert.ToInt32(cmd.ExecuteScalar());

                sqlConn.Close();
            }

            // Unlike the writing methods, this method has no try block, so an SQLite error reaches
            // the caller instead of producing a 0 result.
            return result;
        }

        /// <summary>
        /// Gets the available file types for download control feature
        /// </summary>
        /// <returns>the data table containing the file types</returns>
        public DataTable GetFileTypes()
        {
            DataTable dt = new DataTable();
            // Reads the whole table without a filter, so every file type entry is returned.
            // filetype_id is also the column name the policy file type queries use.
            string select = "SELECT [filetype_id], [contenttype], [name], [description] FROM [" + tableName + "]";

            using (SQLiteConnection sqlConn = new SQLiteConnection(
               "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                //open the connection
                sqlConn.Open();

                //create a new DB Data adapter
                SQLiteDataAdapter dbAdapter =
                    new SQLiteDataAdapter(select, sqlConn);

                //Fill the table
                dbAdapter.Fill(dt);

                //close the connection
                sqlConn.Close();
            }

            return dt;
        }

        /// <summary>
        /// Gets the policy excluded sites / urls
        /// </summary>
        /// <param name="policyID">the parent policy id</param>
        /// <returns>DataTable containing the list of URLs</returns>
        public DataTable GetPolicyExcludedSites(string policyID)
        {
            DataTable dt = new DataTable();
            // Returns a single url column, with one row per site stored for the policy.
            string sQuery = "SELECT [url] FROM [" + tableName + "] WHERE [parent_id] = @Pid;";

            using (SQLiteConnection sqlConn = new SQLiteConnection(
               "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                SQLiteDataAdapter dbAdapter =
                    new SQLiteDataAdapter(sQuery, sqlConn);

                SQLiteParameter param = new SQLiteParameter("Pid");
                param.Value = policyID;
                dbAdapter.SelectCommand.Parameters.Add(param);

                dbAdapter.Fill(dt);

                sqlConn.Close();
            }

            return dt;
        }

        /// <summary>
        /// gets the policy categories
        /// </summary>
        public DataTable GetPolicyCategories(string policyID)
        {
            DataTable dt = new DataTable();
            // Returns type and cat_url, the columns SaveBrowsingPolicyCategories writes. cat_url
            // holds the stored keys, so an entry saved from the label 'All Categories' reads back
            // as 'any'. The save method reads Value and ItemType instead, so rows from here need
            // renaming before they can be saved.
            string sQuery = "SELECT [type], [cat_url] FROM [" + tableName + "] WHERE [parent_id] = @Pid;";

            using (SQLiteConnection sqlConn = new SQLiteConnection(
               "Data Source=" + this.DatabasePath + ";Version=3"))
            {
                sqlConn.Open();

                SQLiteDataAdapter dbAdapter =
                    new SQLiteDataAdapter(sQuery, sqlConn);

                SQLiteParameter param = new SQLiteParameter("Pid");
                param.Value = policyID;
                dbAdapter.SelectCommand.Parameters.Add(param);

                dbAdapter.Fill(dt);

                sqlConn.Close();
            }

            return dt;
        }

    }
}
