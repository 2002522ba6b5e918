/*
 * Loads the service's configuration from a SQLite configuration database and decides whether SQL
 * Server reporting can be used. It then starts background work and hands out report and search
 * objects to remoting clients. Init starts StartLoad on a new thread. StartLoad runs LoadSettings,
 * then the message consumer, then DataRetention, whose constructor reads the static settings that
 * LoadSettings has just filled. The static settings object is the state shared by this class,
 * DataRetention and the SQL Server write of the anonymization status. The install path for every
 * configuration database access is read from the same registry key under HKEY_LOCAL_MACHINE.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Permissions;
using System.Threading;
using ML.Remoting;
using Microsoft.Win32;
using LANDETRO.WebMonitor.DataFactory;
using LANDETRO.WebMonitor.DataFactory.Base;








namespace DBCore
{
    /// <summary>
    /// Remoting clients reach this object through a proxy, and InitializeLifetimeService keeps it
    /// alive for the life of the host.
    /// </summary>
    public class DBCore : MarshalByRefObject, IRemotingComponent, IDBCore
    {

        /// <summary>
        /// Set by LoadSettings when SQL Server has the old table but not the stored procedure;
        /// reporting is then turned off for that load.
        /// </summary>
        public bool oldSQLServerDBSchemaFound = false;
        /// <summary>
        /// Set when LoadSettings had to create the SQL Server database and CreateSQLDatabase
        /// returned false.
        /// </summary>
        public bool failedToCreateSQLDB = false;
        /// <summary>
        /// Stays null until StartLoad's thread reaches it; UnInit stops it.
        /// </summary>
        public MMConsumer mmConsumer;
        /// <summary>
        /// Created last in StartLoad, and its constructor already starts the retention timer.
        /// </summary>
        private DataRetention dateRetention;
        /// <summary>
        /// Static, so every DBCore instance and DataRetention read the same object; each
        /// LoadSettings call replaces it with a new instance.
        /// </summary>
        public static DBCoreSettings settings;
        /// <summary>
        /// Never reset, so LoadSettings gets at most 10 retries over the whole life of the object,
        /// not 10 per call.
        /// </summary>
        private int retryCount = 0;
        /// <summary>
        /// Created by the first UpdateSqliteDb call; later calls only report its status.
        /// </summary>
        private SQLiteUpgrader sqliteUpgrader = null;
        /// <summary>
        /// Set by StartBackTrack and disposed in UnInit.
        /// </summary>
        private BackTracking bt;


        public bool OldSQLServerDBSchemaFound
        {
            get
            {
                return oldSQLServerDBSchemaFound;
            }

            set
            {
                oldSQLServerDBSchemaFound = value;
            }
        }

        /// <summary>
        /// Reads the flag from the shared settings. LoadSettings clears it before its SQL Server
        /// checks and skips the schema steps when it is set afterwards.
        /// </summary>
        public bool SqlServerTimeout
        {
            get
            {
                return DBCore.settings.SqlServerTimeout;
            }
        }

        public bool FailedToCreateSQLDB
        {
            get
            {
                return failedToCreateSQLDB;
            }

            set
            {
                failedToCreateSQLDB = value;
            }
        }


        #region IRemotingComponent Members

        /// <summary>
        /// Returns true at once and does not wait for the loading thread, so a true result does not
        /// mean that the settings are loaded yet.
        /// </summary>
        public bool Init(string ConfigDir)
        {

            try
            {
                DebugHelper.LogInfo("Init called", "DBCore");

                Thread THSettings = new Thread(new ThreadStart(this.StartLoad));
                THSettings.Start();

            }
            catch (System.Exception x)
            {


                DebugHelper.LogError(x, "DBCore");

            }
            return true;
        }

        /// <summary>
        /// The order matters: DataRetention's constructor reads DBCore.settings, so LoadSettings
        /// must finish before it is created.
        /// </summary>
        public void StartLoad()
        {
            LoadSettings(false);
            mmConsumer = new MMConsumer();
            mmConsumer.Start();
            dateRetention = new DataRetention();
        }

        /// <summary>
        /// A single try covers every step, so an exception in one step skips the steps after it;
        /// the error is only logged.
        /// </summary>
        public void UnInit()
        {
            try
            {
                DebugHelper.LogInfo("UnInit called", "DBCore");
                mmConsumer.Stop();
                if (bt != null)
                {
                    // The stop flag is set before Dispose is called.
                    bt.StopCalled = true;
                    bt.Dispose();
                    bt = null;
                }
                dateRetention.StopRetention();


            }
            catch (System.Exception x)
            {

                DebugHelper.LogError(x, "DBCore");
            }
        }

        #endregion

        /// <summary>
        /// Queues the SQL Server write on a pool thread and returns without waiting.
        /// BackTrackCalled is false here, so the write happens only when reporting is enabled in
        /// the settings.
        /// </summary>
        public void ChangeReportingAnonymizationStatus(bool anonymizationEnabled)
        {
            ThreadPool.QueueUserWorkItem(SaveReportingAnonymizationStatusToSqlDB, new ReportingAnonymizationStatus(anonymizationEnabled, false));
        }

        /// <summary>
        /// Runs the configuration upgrade tool with the Firebird-only argument when the history
        /// database file is missing under the install path. It waits for the tool to exit, so the
        /// file exists before the rest of LoadSettings runs if the tool succeeds. Errors are
        /// logged, not thrown.
        /// </summary>
        private void CheckForFDB(string path)
        {
            try
            {
                string sFileName = Path.Combine(path, @"interface\App_Data\WMONHISTORY.fdb");
                if (!File.Exists(sFileName))
                {
                    Process proc = new Process();

                    proc.StartInfo.Arguments = @"/fbdbonly=1";
                    // Joined with the system separator: Mono takes the tool's folder, where its
                    // libraries are, from this name.
                    proc.StartInfo.FileName = Path.Combine(path, "interface", "bin", "WMCfgUpgradeTool.exe");
                    proc.StartInfo.CreateNoWindow = true;

                    proc.Start();
                    proc.WaitForExit();
                }
            }
            catch (System.Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
            }
        }

        /// <summary>
        /// Fills a fresh settings object from the configuration database. Then, when reporting is
        /// enabled or backtracking asked for it, it checks the SQL Server schema and creates it if
        /// needed. Any exception closes the connection and calls the method again, up to the shared
        /// limit of 10 retries. If the registry key is missing, nothing is read and no retry
        /// happens.
        /// </summary>
        public void LoadSettings(bool backTrackCalled)
        {
            // Starts as an unopened connection so the finally block can test its State without a
            // null check.
            SQLiteConnection sqlConn = new SQLiteConnection();
            bool bRetryLoad = false;
            try
            {
                // Replaced before any value is read, so other threads see default fields until
                // this load fills them in.
                settings = new DBCoreSettings();

                // Grab our install path
                RegistryKey installKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");

                if (installKey != null)
                {
                    // The stored path is joined by plain concatenation below, so it must end with
                    // a directory separator.
                    string path = Convert.ToString(installKey.GetValue("Path"));
                    CheckForFDB(path);
                    path += @"interface\App_Data\configuration.db";

                    sqlConn = new SQLiteConnection("Data Source=" + path + ";Version=3");
                    sqlConn.Open();

                    // Convert.ToInt32 throws on a non-numeric value, and that leads to a retry; a
                    // value of 0 is replaced by 365 in DataRetention.
                    settings.RetentionDaysThreshold = Convert.ToInt32(GetOptionValue("General_Data_Retention_Days", "365", sqlConn));


                    settings.SQLServerName = GetOptionValue("Reporting_Sql_Server", "", sqlConn);
                    settings.SQLDatabase = GetOptionValue("Reporting_Sql_Database", "", sqlConn);
                    settings.SQLServerUsername = GetOptionValue("Reporting_Sql_User", "", sqlConn);


                    // The default of five years ago makes the first retention tick run a cleanup.
                    // The value is parsed with the current culture, which matches the
                    // DateTime.Now.ToString() that DataRetention stores.
                    settings.LastRetentionCheck = Convert.ToDateTime(GetOptionValue("LastDataRetentionCheck", DateTime.Now.AddYears(-5).ToString(), sqlConn));


                    bool bSQLServerReportingEnabled = false;
                    string sSQLServerReportingEnabled = GetOptionValue("Reporting", "Disabled", sqlConn);


                    // The comparison ignores case, so "Enabled" or "ENABLED" turns reporting on;
                    // any other text, including the "Disabled" default, leaves it off.
                    if (String.Compare(sSQLServerReportingEnabled, "enabled", true) == 0)
                    {
                        bSQLServerReportingEnabled = true;
                    }
                    else
                    {
                        bSQLServerReportingEnabled = false;
                    }

                    bool bDbSchemaFound = false;
                    bool oldDBSchemaExists = false;

                    // We don't care about the encryption or user name here, we just want the password

                    settings.SQLServerPW = SQLDbHandler.RetrieveSQLServerPassword("WebMonitorStore.txt");

                    // For example, p"w becomes 'p"w'; GetSQLServerConnectionString strips the
                    // added quotes again.
                    if (settings.SQLServerPW.Contains("\""))
                    {
                        settings.SQLServerPW = String.Format("'{0}'", settings.SQLServerPW);
                    }

                    // A backtracking request runs the schema checks even when reporting is
                    // disabled in the configuration.
                    if (bSQLServerReportingEnabled || backTrackCalled)
                    {
                        SQLDbHandler sqldbh = new SQLDbHandler();
                        settings.SqlServerTimeout = false;
                        //used to be single SP only, found this case where table missing SP not missing.
                        bDbSchemaFound = sqldbh.CheckSQLDatabaseForSP();
                        oldDBSchemaExists = sqldbh.CheckSQLDatabaseForTable();
                        
                        // When a check timed out, the schema steps are skipped and the reporting
                        // flag keeps the value read from the configuration.
                        if (!settings.SqlServerTimeout)
                        {
                            // The settings table script runs on every successful check, before the
                            // three schema cases are decided.
                            sqldbh.RunSettingsTableCreationScript();

                            oldSQLServerDBSchemaFound = false;
                            //If WM or WMSE
                            if (!bDbSchemaFound && !oldDBSchemaExists)
                            {
                                if (!sqldbh.CreateSQLDatabase())
                                {
                                    // A failed creation disables reporting only for this load; the
                                    // configuration value is not changed.
                                    bSQLServerReportingEnabled = false;
                                    failedToCreateSQLDB = true;
                                }
                            }
                            else if (!bDbSchemaFound && oldDBSchemaExists != false)
                            {
                                bSQLServerReportingEnabled = false;
                                oldSQLServerDBSchemaFound = true;
                            }
                            else
                            {
                                failedToCreateSQLDB = false;
                            }
                        }

                    }
                    else
                    {
                        // With reporting off and no backtracking request, the earlier schema flags
                        // are cleared so that stale results are not reported.
                        failedToCreateSQLDB = false;
                        oldSQLServerDBSchemaFound = false;
                        bSQLServerReportingEnabled = false;
                    }

                    // This is the value SaveReportingAnonymizationStatusToSqlDB checks before it
                    // writes to SQL Server.
                    settings.SQLServerReportingEnabled = bSQLServerReportingEnabled;
                }
            }
            catch (System.Exception x)
            {



                // Once the counter reaches 10, errors are only logged and the partly filled
                // settings stay in place.
                if (retryCount < 10) { bRetryLoad = true; retryCount++; }

                DebugHelper.LogError(x, "DBCore");

            }
            finally
            {
                if (sqlConn.State == System.Data.ConnectionState.Open)
                {
                    sqlConn.Close();
                }

            }

            // The retry runs after the finally block has closed this call's connection, so only
            // one connection is open at a time.
            if (bRetryLoad)
            {
                LoadSettings(backTrackCalled);
            }

            return;
        }


        /// <summary>
        /// The first call creates the upgrader, starts it with dtStart and returns its status.
        /// Later calls ignore dtStart and return the status of that same upgrade without starting
        /// another.
        /// </summary>
        public int UpdateSqliteDb(DateTime dtStart)
        {
            if (sqliteUpgrader == null)
            {
                sqliteUpgrader = new SQLiteUpgrader();
                sqliteUpgrader.StartWait(dtStart);
                return sqliteUpgrader.Status;
            }
            else
            {
                return sqliteUpgrader.Status;
            }
        }

        /// <summary>
        /// Returns 0 before any upgrade has started; statusString is always empty.
        /// </summary>
        public int GetSQLiteUpgradeStatus(out string statusString)
        {
            statusString = "";
            if (sqliteUpgrader == null)
            {
                return 0;
            }
            else
            {
                return sqliteUpgrader.Status;
            }
        }

        /// <summary>
        /// Reads the static flag on BackTracking, not the bt instance, so it reflects backtracking
        /// started from anywhere in the process.
        /// </summary>
        public bool BackTrackingInProgress
        {
            get
            {
                return BackTracking.InProgress;
            }
        }



        /// <summary>
        /// Writes one row of the Config table, adding it when missing. Failures are logged and
        /// rethrown as a generic exception.
        /// </summary>
        public static void UpdateOptionValue(string optionName, string optionValue)
        {
            // When the registry key is missing, the method returns without writing and without an
            // error.
            RegistryKey installKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");

            if (installKey != null)
            {
                string path = Convert.ToString(installKey.GetValue("Path"));

                path += @"interface\App_Data\configuration.db";

                System.Data.SQLite.SQLiteConnection sqlConn = new System.Data.SQLite.SQLiteConnection("Data Source=" + path + ";Version=3");

                try
                {
                    string sSql = "UPDATE [Config] SET [Value]=@Value WHERE [ITEM]=@Name";
                    using (SQLiteCommand command = new SQLiteCommand(sSql, sqlConn))
                    {
                        SQLiteParameter parameter = new SQLiteParameter("Value");
                        parameter.Value = optionValue;
                        command.Parameters.Add(parameter);

                        parameter = new SQLiteParameter("Name");
                        parameter.Value = optionName;
                        command.Parameters.Add(parameter);

                        sqlConn.Open();
                        // When the UPDATE touched no row, the same command is reused for the
                        // INSERT, so the parameters already bound carry over.
                        if (command.ExecuteNonQuery() == 0)
                        {
                            // A row the installer never wrote (LastDataRetentionCheck) is added.
                            command.CommandText = "INSERT INTO [Config] ([Item], [Value]) VALUES (@Name, @Value)";
                            command.ExecuteNonQuery();
                        }
                    }
                }
                catch (System.Exception x)
                {
                    DebugHelper.LogError(x, "DBCore");
                    // Callers receive only this generic message; the original exception is in the
                    // log.
                    throw new Exception("Failed to change option value");
                }
                finally
                {
                    // Errors from Close are swallowed so they cannot replace the exception being
                    // rethrown above.
                    try
                    {
                        sqlConn.Close();
                    }
                    catch
                    {
                        // ignore.
                    }
                }
            }
        }

        /// <summary>
        /// Uses the caller's open connection and does not close it. On any exception it logs the
        /// failure and returns defaultValue.
        /// </summary>
        private string GetOptionValue(string optionName, string defaultValue, System.Data.SQLite.SQLiteConnection conn)
        {
            string retVal = defaultValue;

            try
            {
                string sSql = "SELECT [Value] FROM [Config] WHERE [Item]=@Item";

                System.Data.SQLite.SQLiteCommand sqlComm = new System.Data.SQLite.SQLiteCommand(sSql, conn);
                sqlComm.Parameters.AddWithValue("@Item", optionName);
                retVal = (string)sqlComm.ExecuteScalar();


            }
            catch (System.Exception x)
            {

                DebugHelper.LogWarning("Failed to get value from configuration DB: " + optionName, "DBCore");

                DebugHelper.LogError(x, "DBCore");
            }

            return retVal;
        }



        /// <summary>
        /// Starts a new backtracking run and then pushes the configured anonymization status to SQL
        /// Server. BackTrackCalled is true, so that write happens even when reporting is disabled.
        /// </summary>
        public void StartBackTrack()
        {

            bt = new BackTracking();

            bt.StartBackTrack();


            ReportingAnonymizationStatus reportingAnonymizationStatus;
            bool? anonymizationEnabled = LoadReportingAnonymizationStatusFromConfigurationDB();
            // Null means that every one of the 10 read attempts failed, so nothing is sent and
            // only a warning is logged.
            if (anonymizationEnabled.HasValue)
            {
                reportingAnonymizationStatus = new ReportingAnonymizationStatus(anonymizationEnabled.Value, true);
                ThreadPool.QueueUserWorkItem(SaveReportingAnonymizationStatusToSqlDB, reportingAnonymizationStatus);
            }
            else
            {
                DebugHelper.LogWarning("Failed to get value from configuration DB for reporting anonymization status", "DBCore");
            }
        }

        public void GetBackTrackValues(out long recordCount, out System.DateTime minDate)
        {
            BackTracking.GetBackTrackValues(out recordCount, out minDate);
        }

        public string RetrieveSQLServerPassword()
        {
            return SQLDbHandler.RetrieveSQLServerPassword("WebMonitorStore.txt");
        }

        public void SetSQLServerPassword(string pw)
        {
            SQLDbHandler.StoreSQLServerPassword(pw, "WebMonitorStore.txt");
        }


        #region "New Data Methods"

        public ICategoryReport GetCategoryReport(string userFilter, string siteFilter, string domainFilter, SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            return new CategoryReport(userFilter, siteFilter, domainFilter, sortField, dtFrom, dtTo, nonRefOnly, pageNumber, recordsPerPage, isSearch);
        }

        /// <summary>
        /// Each shorter overload passes empty strings for all three filters and otherwise matches
        /// the longer overload.
        /// </summary>
        public ICategoryReport GetCategoryReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            return new CategoryReport("", "", "", sortField, dtFrom, dtTo, nonRefOnly, pageNumber, recordsPerPage, isSearch);
        }

        public IDomainReport GetDomainReport(string userFilter, string siteFilter, string categoryFilter, SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            return new DomainReport(userFilter, siteFilter, categoryFilter, sortField, dtFrom, dtTo, nonRefOnly, pageNumber, recordsPerPage, isSearch);
        }

        public IDomainReport GetDomainReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            return new DomainReport("", "", "", sortField, dtFrom, dtTo, nonRefOnly, pageNumber, recordsPerPage, isSearch);
        }

        public ISiteReport GetSiteReport(string userFilter, string domainFilter, string categoryFilter, SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            return new SiteReport(userFilter, domainFilter, categoryFilter, sortField, dtFrom, dtTo, nonRefOnly, pageNumber, recordsPerPage, isSearch);
        }

        public ISiteReport GetSiteReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            return new SiteReport("", "", "", sortField, dtFrom, dtTo, nonRefOnly, pageNumber, recordsPerPage, isSearch);
        }

        /// <summary>
        /// Unlike the other reports, the user report takes its filters in the order site, category,
        /// domain.
        /// </summary>
        public IUserReport GetUserReport(string siteFilter, string categoryFilter, string domainFilter, SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            return new UserReport(siteFilter, categoryFilter, domainFilter, sortField, dtFrom, dtTo, nonRefOnly, pageNumber, recordsPerPage, isSearch);
        }

        public IUserReport GetUserReport(SortOn sortField, DateTime dtFrom, DateTime dtTo, bool nonRefOnly, int pageNumber, int recordsPerPage, bool isSearch)
        {
            return new UserReport("", "", "", sortField, dtFrom, dtTo, nonRefOnly, pageNumber, recordsPerPage, isSearch);
        }

        public IBlockedActivityLog GetActivityReport(string userFilter, string categoryFilter, string policyFilter, string policyTypeFilter, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedActivityLog(userFilter, categoryFilter, policyFilter, policyTypeFilter, dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        /// <summary>
        /// Passes empty strings for the user, category, policy and policy type filters.
        /// </summary>
        public IBlockedActivityLog GetActivityReport(DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedActivityLog("", "", "", "", dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        public IBlockedCategoryReport GetBlockedCategoryReport(string policyFilter, string policyTypeFilter, string userFilter, BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedCategoryReport(policyFilter, policyTypeFilter, userFilter, sortField, dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        public IBlockedCategoryReport GetBlockedCategoryReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedCategoryReport("", "", "", sortField, dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        public IBlockedPolicyReport GetBlockedPolicyReport(string userFilter, string policyTypeFilter, string categoryFilter, BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedPolicyReport(userFilter, policyTypeFilter, categoryFilter, sortField, dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        public IBlockedPolicyReport GetBlockedPolicyReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedPolicyReport("", "", "", sortField, dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        public IBlockedPolicyTypeReport GetBlockedPolicyTypeReport(string userFilter, string policyFilter, string categoryFilter, BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedPolicyTypeReport(userFilter, policyFilter, categoryFilter, sortField, dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        public IBlockedPolicyTypeReport GetBlockedPolicyTypeReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedPolicyTypeReport("", "", "", sortField, dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        public IBlockedUserReport GetBlockedUserReport(string policyFilter, string policyTypeFilter, string categoryFilter, BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedUserReport(policyFilter, policyTypeFilter, categoryFilter, sortField, dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        public IBlockedUserReport GetBlockedUserReport(BlockedSortOn sortField, DateTime dtFrom, DateTime dtTo, int pageNumber, int recordsPerPage)
        {
            return new BlockedUserReport("", "", "", sortField, dtFrom, dtTo, pageNumber, recordsPerPage);
        }

        public bool UserSearchResultsFound(string siteFilter, string categoryFilter, DateTime dtFrom, DateTime dtTo)
        {
            // Each search call creates its own Search object and passes false as the last
            // argument.
            Search s = new Search();
            return s.UserSearchResultsFound(siteFilter, categoryFilter, dtFrom, dtTo, false);
        }

        public bool SiteSearchResultsFound(string userFilter, string categoryFilter, DateTime dtFrom, DateTime dtTo)
        {
            Search s = new Search();
            return s.SiteSearchResultsFound(userFilter, categoryFilter, dtFrom, dtTo, false);
        }

        public bool DomainSearchResultsFound(string userFilter, string siteFilter, string categoryFilter, DateTime dtFrom, DateTime dtTo)
        {
            Search s = new Search();
            return s.DomainSearchResultsFound(userFilter, siteFilter, categoryFilter, dtFrom, dtTo, false);
        }

        public bool CategorySearchResultsFound(string userFilter, string siteFilter, DateTime dtFrom, DateTime dtTo)
        {
            Search s = new Search();
            return s.CategorySearchResultsFound(userFilter, siteFilter, dtFrom, dtTo, false);
        }

        public DataTable GetUsersForDDL()
        {
            Search s = new Search();
            return s.GetUsersForDDL();
        }

        public IDashboard GetDashboard()
        {
            IDashboard dashBoard = new Dashboard();
            dashBoard.GetDashboard(); // Already in a pool thread.
            return dashBoard;
        }

        public bool CheckService()
        {
            // All we got to do, since we're running, is return true.
            return true;
        }

    #endregion

        /// <summary>
        /// A null lease means the remoting infrastructure never disconnects this object; the
        /// attribute limits callers to infrastructure code.
        /// </summary>
        [SecurityPermission(SecurityAction.LinkDemand, Infrastructure = true)]
        public override object InitializeLifetimeService()
        {
            // Never expire
            return null;
        }

        #region IDBCore Members

        /// <summary>
        /// Both IDBCore members throw NotSupportedException for any caller that reaches them
        /// through the interface.
        /// </summary>
        void IDBCore.ChangeReportingEnabled(bool state)
        {
            throw new NotSupportedException();
        }

        bool IDBCore.GetReportingStatus()
        {
            throw new NotSupportedException();
        }

        #endregion

        /// <summary>
        /// Reads the AnonymizationStatus option, trying up to 10 times in a row with no delay.
        /// GetOptionValue catches its own errors and returns "disabled", so a failed read gives
        /// false, not null. Null comes back only when the registry key is missing or every attempt
        /// to open the database throws.
        /// </summary>
        internal bool? LoadReportingAnonymizationStatusFromConfigurationDB()
        {
            bool? anonymizationEnabled = null;
            SQLiteConnection sqlConn = null;
            for(int i=0; i < 10; i++)
            {
                sqlConn = new SQLiteConnection();
                try
                {
                    // Grab our install path
                    RegistryKey installKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");

                    if (installKey != null)
                    {
                        string path = Convert.ToString(installKey.GetValue("Path"));

                        path += @"interface\App_Data\configuration.db";

                        sqlConn = new SQLiteConnection("Data Source=" + path + ";Version=3");
                        sqlConn.Open();

                        string sAnonEnabled = GetOptionValue("AnonymizationStatus", "disabled", sqlConn);

                        // Any stored value other than "enabled", compared without regard to case,
                        // means false.
                        anonymizationEnabled = String.Compare(sAnonEnabled, "enabled", true) == 0;



                    }
                }
                catch (System.Exception x)
                {
                    DebugHelper.LogError(x, "DBCore");
                }
                finally
                {
                    if (sqlConn != null)
                    {
                        sqlConn.Dispose();
                    }
                }

                // A value was read, so the remaining attempts are skipped.
                if (anonymizationEnabled != null)
                {
                    break;
                }
            }

            return anonymizationEnabled;
        }

        /// <summary>
        /// The reporting database's connection string from the settings, with a 150-second
        /// connect timeout.
        /// </summary>
        internal static string GetSQLServerConnectionString()
        {
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder();
            // Settings fields that were never loaded are null and become empty strings here.
            csb.DataSource = settings.SQLServerName ?? "";
            csb.InitialCatalog = settings.SQLDatabase ?? "";
            csb.UserID = settings.SQLServerUsername ?? "";
            string pw = settings.SQLServerPW ?? "";
            // LoadSettings wraps a password containing a double quote in single quotes;
            // the builder does its own quoting, so the raw value is passed.
            if (pw.Contains("\"") && pw.Length >= 2 && pw.StartsWith("'") && pw.EndsWith("'"))
            {
                pw = pw.Substring(1, pw.Length - 2);
            }
            csb.Password = pw;
            csb.ConnectTimeout = 150;
            return csb.ConnectionString;
        }

        /// <summary>
        /// The parameter is an object so the method can be queued on the thread pool directly. It
        /// inserts or updates the AnonymizationEnabled row of the SQL Server Settings table.
        /// Nothing is written when the last SQL Server check timed out, or when reporting is off
        /// and the request did not come from backtracking. Errors are only logged.
        /// </summary>
        internal void SaveReportingAnonymizationStatusToSqlDB(object reportingAnonymizationStatus)
        {
            ReportingAnonymizationStatus status = (ReportingAnonymizationStatus)reportingAnonymizationStatus;

            if (!settings.SqlServerTimeout)
            {
                if (settings.SQLServerReportingEnabled || status.BackTrackCalled)
                {
                    SqlConnection sqlConn = null;
                    SqlCommand command = null;
                    try
                    {
                        sqlConn = new SqlConnection(GetSQLServerConnectionString());

                        command = new SqlCommand(
                            string.Format(
                                "IF (NOT EXISTS(SELECT [Value] FROM Settings WHERE [Name] = 'AnonymizationEnabled' )) INSERT INTO Settings([Name],[Value]) VALUES ('AnonymizationEnabled', '{0}') ELSE UPDATE Settings SET [Value] = '{0}' WHERE [Name] = 'AnonymizationEnabled'",
                                status.AnonymizationEnabled ? 1 : 0
                                ), sqlConn);

                        sqlConn.Open();
                        command.ExecuteNonQuery();
                    }
                    catch (System.Exception x)
                    {
                        DebugHelper.LogError(x, "DBCore");
                    }
                    finally
                    {
                        if (sqlConn != null)
                        {
                            sqlConn.Dispose();
                        }
                        if (command != null)
                        {
                            command.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Carries both flags to the pool thread as the single state object that QueueUserWorkItem
        /// allows.
        /// </summary>
        internal class ReportingAnonymizationStatus
        {
            public bool AnonymizationEnabled { get; set; }
            public bool BackTrackCalled { get; set; }

            public ReportingAnonymizationStatus() { }
            public ReportingAnonymizationStatus(bool anonymizationEnabled, bool backTrackCalled)
            {
                AnonymizationEnabled = anonymizationEnabled;
                BackTrackCalled = backTrackCalled;
            }
        }
    }
}
