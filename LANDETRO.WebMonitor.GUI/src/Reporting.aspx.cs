/*
 * Edits the reporting settings: an enable flag plus SQL server, user and database, read and
 * written through ConfigSettings in section "Config" and category "Reporting". The SQL password is
 * read through ConfigurationHelper and can be changed only by a client whose address is 127.0.0.1.
 * LoadConfiguration fills the controls and then calls GetTrackBackandDBStatus. That method asks a
 * remote IDBCore object over an IPC remoting channel for back-track and database status. Save and
 * Back Track both go through SaveConfiguration, which writes the options, passes the password on,
 * and checks the status again. Results reach the browser as scripts queued on RadAjaxManager.
 */
using System;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using Telerik.Web.UI;
using LANDETRO.WebMonitor.Common;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.DataHandler;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public partial class Reporting : SuperPage
    {
        /// <summary>
        /// Setup runs only on the first GET. On postbacks the controls keep their posted values,
        /// and Page_Load runs before click handlers, so reloading here would overwrite the user's
        /// edits before btnSave_Click reads them.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                if (!Page.IsPostBack)
                {
                    //Reconfigure form if not running from localhost - Local Administrator
                    if (Request.UserHostAddress.Trim() != "127.0.0.1")
                    {
                        // Remote clients can neither edit the password nor list databases, because
                        // listing databases connects with the password typed in the box.
                        txtPassword.Enabled = false;
                        btnGetDBs.Enabled = false;
                    }

                    //First load the configuration
                    LoadConfiguration();

                    //confirm on browse away when values are changed
                    chkEnable.Attributes.Add("onclick", "DisplayAB('This page has unsaved settings');");
                    txtUser.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    txtPassword.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    cboDatabase.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                    cboSQLServer.Attributes.Add("onchange", "DisplayAB('This page has unsaved settings');");
                }
            }
            catch( Exception ex )
            {
                // Errors are only logged, so the page still renders with whatever controls were
                // filled before the exception.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        #region Notifications

        /// <summary>
        /// JavaScriptStringEncode keeps quotes and line breaks in exception text from breaking the
        /// single-quoted literal in the emitted script.
        /// </summary>
        private void ShowErrorNote(string p_sErrorMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayWB('" + HttpUtility.JavaScriptStringEncode(p_sErrorMessage) + "');");
        }

        /// <summary>
        /// Each Show or Hide helper queues a script on RadAjaxManager, and that script runs in the
        /// browser when the response arrives.
        /// </summary>
        private void HideErrorNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideWB();");
        }

        private void ShowSaveSuccessfulNote(string p_sMessage)
        {
            // The message goes into the script literal as is, so callers pass fixed text without
            // quotes or backslashes.
            RadAjaxManager.ResponseScripts.Add("DisplayMB('" + p_sMessage + "');");
        }

        private void HideSaveSuccessfulNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideMB();");
        }

        private void ShowAttentionNote(string p_sMessage)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('" + p_sMessage + "');");
        }

        private void HideAttentionNote()
        {
            RadAjaxManager.ResponseScripts.Add("HideAB();");
        }

        #endregion Notifications

        #region Buttons

        /// <summary>
        /// SaveConfiguration reports its own outcome through notes, so its return value is not used
        /// here.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            //Check if the form is valid
            if (IsFormValid())
            {
                //Save the configuration
                SaveConfiguration(false);
            }
            else
            {
                //Show an error message
                ShowErrorNote("This page has illegal values!");
            }
        }

        /// <summary>
        /// Test the validity of the form
        /// </summary>
        private bool IsFormValid()
        {
            bool bValid = true;
            return bValid;
        }

        /// <summary>
        /// Cancel drops the edits by reading the stored values back into the controls, which also
        /// hides an error note and refreshes the back-track status.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            LoadConfiguration();
        }

        #endregion Buttons

        #region Database

        /// <summary>
        /// Loads the configuration from the repository database
        /// </summary>
        private void LoadConfiguration()
        {
            try
            {
                // Clears an earlier error note first; any failure later in this method shows a new
                // one.
                HideErrorNote();
                bool useDefault = false;

                // CheckOptionEnabled is called before OptionName is assigned, so it reads whatever
                // option the constructor selects. SaveConfiguration writes the Enabled/Disabled
                // text the same way.
                ConfigSettings options = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "Reporting");
                //get the enabled
                chkEnable.Checked = options.CheckOptionEnabled(false, out useDefault);

                //configure the connection string values
                options.OptionName = "Reporting_Sql_Server";
                // One ConfigSettings object is reused, and each read uses the OptionName set at
                // that moment, so the name must be assigned before every GetOptionValue call.
                cboSQLServer.Text = options.GetOptionValue("");
                options.OptionName = "Reporting_Sql_User";
                txtUser.Text = options.GetOptionValue("");
                options.OptionName = "Reporting_Sql_Database";
                cboDatabase.Text = options.GetOptionValue("");

                //Configure password correctly
                if (Request.UserHostAddress.Trim() == "127.0.0.1")
                {
                    // Only a loopback client gets the stored password. A password-mode TextBox
                    // does not render its Text, so the value attribute is set as well. Without it
                    // the box would post back empty and SaveConfiguration would store an empty
                    // password.
                    txtPassword.TextMode = TextBoxMode.Password;

                    //Set the password
                    string dbPassword = ConfigurationHelper.GetSQLServerPassword();
                    txtPassword.Text = dbPassword;
                    txtPassword.Attributes.Add("value", dbPassword);
                }
                else
                {
                    // Remote clients see a notice in a plain text box. SaveConfiguration never
                    // reads this box for them, so the notice is not stored as the password.
                    txtPassword.TextMode = TextBoxMode.SingleLine;
                    txtPassword.Text = "Due to security reasons setting of password is available only from localhost.";
                }

                // Refreshes the back-track label and button after the fields are filled; the
                // boolean result is not needed on load.
                GetTrackBackandDBStatus(true);
            }
            catch (Exception ex)
            {
                //Show congfiguration error note
                ShowErrorNote("Error loading configuration! " + ex.Message);

                //start disabling fancy controls
                this.chkEnable.Enabled = false;
                // After any load failure, every editable input is disabled so the user cannot edit
                // a half-filled form.
                this.txtUser.Enabled = false;
                this.txtPassword.Enabled = false;
                this.cboSQLServer.Enabled = false;
                this.cboDatabase.Enabled = false;

                this.chkEnable.CssClass = "checkbox checkbox_highlight";
                this.txtUser.CssClass = "editbox editbox_disabled";
                this.txtPassword.CssClass = "editbox editbox_disabled";

                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Checks the SQL DB status
        /// </summary>
        ///  <returns>false if problem occurred</returns>
        private bool GetTrackBackandDBStatus(bool onloadCall)
        {
            // Returns false after a database error flag or an IPC failure, and true otherwise,
            // including while a back track is in progress. SaveConfiguration shows Settings Saved
            // only on true.
            bool Retry = true;
            // These defaults stay in place when no values are fetched. With onloadCall false,
            // iBTrecNo stays 0, so the result falls to the up-to-date branch unless an error flag
            // is set.
            long iBTrecNo = 0;
            DateTime dBTdate = DateTime.Now;

            //query the attendant to see if DB is up to date
            System.Runtime.Remoting.Channels.Ipc.IpcClientChannel clientChn = new System.Runtime.Remoting.Channels.Ipc.IpcClientChannel();
            // A new client channel is registered for each call and unregistered in the finally
            // block, so requests do not leave channels registered.
            ChannelHelper.RegisterChannel(clientChn);

            try
            {
                // Activator.GetObject returns a remoting proxy without contacting the service. The
                // first member read below is the call that fails when the service is unreachable,
                // and that failure lands in the catch.
                IDBCore DBC = (IDBCore)System.Activator.GetObject(typeof(IDBCore), "ipc://WMonDataService/DBCore");
                // While a back track runs, no values are fetched and the button stays disabled, so
                // this page cannot start a second one.
                if (!DBC.BackTrackingInProgress)
                {
                    //give it some time to check the back track status
                    if (onloadCall)
                        DBC.GetBackTrackValues(out iBTrecNo, out dBTdate);

                    //check if SQLDB error occurred
                    bool oldSQLServerDBSchemaFound = DBC.OldSQLServerDBSchemaFound;
                    // The flags are checked in order: failed creation, then old schema, then
                    // timeout. Only the first one that is set is shown, and each disables Back
                    // Track and returns false.
                    bool failedToCreateSQLDB = DBC.FailedToCreateSQLDB;
                    bool sqlServerTimeout = DBC.SqlServerTimeout;

                    //Show related messages
                    if (failedToCreateSQLDB)
                    {
                        this.btnTrackBack.Enabled = false;
                        ShowErrorNote("The database settings you currently have configured are invalid, please check and ensure that all settings are correct. NOTE: No Data is currently being lost but it will not be available to LANDETRO WebMonitor Report Pack until a Back Track is performed.");
                        Retry = false;
                    }
                    else if (oldSQLServerDBSchemaFound)
                    {
                        this.btnTrackBack.Enabled = false;
                        ShowErrorNote("The database you currently have configured is from LANDETRO WebMonitor 2009 or earlier. Please create a new database inside Microsoft SQL Server. NOTE: No Data is currently being lost but it will not be available to LANDETRO WebMonitor Report Pack until a Back Track is performed.");
                        Retry = false;
                    }
                    else if (sqlServerTimeout)
                    {
                        this.btnTrackBack.Enabled = false;
                        ShowErrorNote("LANDETRO WebMonitor is unable to connect to the specified database below, please ensure that it is running and click on the Save Settings button to try again. NOTE: No Data is currently being lost but it will not be available to LANDETRO WebMonitor Report Pack until a Back Track is performed.");
                        Retry = false;
                    }
                    else if (iBTrecNo > 0)
                    {
                        // Example: with iBTrecNo 1500, the label reads "1500 records are available
                        // starting from" followed by the date in short date format, and Back Track
                        // is enabled.
                        lblTBStatus.Text = String.Format("{0} records are available starting from {1}", iBTrecNo, dBTdate.ToShortDateString());
                        this.btnTrackBack.Enabled = true;
                    }
                    else
                    {
                        // Reached when the count is zero, or when it was not fetched because
                        // onloadCall was false.
                        lblTBStatus.Text = "Microsoft SQL Server is up to date!";
                        this.btnTrackBack.Enabled = false;
                    }
                }
                else
                {
                    lblTBStatus.Text = "Updating...";
                    this.btnTrackBack.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                //Show configuration error note
                lblTBStatus.Text = "Error retrieving status!";
                // Any remote failure, including the service not running, disables Back Track and
                // makes the method return false.
                btnTrackBack.Enabled = false;

                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                ShowErrorNote("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");     
                Retry = false;
            }
            finally
            {
                ChannelHelper.UnregisterChannel(clientChn);
            }

            return Retry;
        }

        /// <summary>
        /// SAves the configuration to the repository database
        /// </summary>
        private bool SaveConfiguration(bool backTrackCalled)
        {
            // Returns false when writing throws or when the status check after saving reports a
            // problem.
            bool Retry = true;
            try
            {
                // Clears an earlier error so that only this save's outcome is shown.
                HideErrorNote();

                //Check if the configuration can be saved
                if (FileHelper.CheckForLiveRules(Request))
                {
                    //Live rules are opened, save operation cannot be performed
                    ShowErrorNote("Configuration is locked, please try again later. If the problem persists please restart the LANDETRO WebMonitor service");
                }
                else
                {
                    //base on the checkbox
                    string optionValue = string.Empty;
                    // The enable flag is stored as the text Enabled or Disabled.
                    if (chkEnable.Checked)
                        optionValue = "Enabled";
                    else
                        optionValue = "Disabled";

                    // Uses the same section and category as LoadConfiguration. The first
                    // UpdateOptionValue runs before any OptionName is assigned, matching the
                    // CheckOptionEnabled read on load.
                    ConfigSettings configOpt = new ConfigSettings(DBHelper.GetConfigurationDBPath(Request), "Config", "Reporting");
                    //save the control value of chkEnable
                    configOpt.UpdateOptionValue(optionValue);

                    //configure the connection string values
                    configOpt.OptionName = "Reporting_Sql_Server";
                    // Each value is trimmed before it is stored, so surrounding spaces typed in
                    // the boxes are not saved.
                    configOpt.UpdateOptionValue(cboSQLServer.Text.Trim());
                    configOpt.OptionName = "Reporting_Sql_User";
                    configOpt.UpdateOptionValue(txtUser.Text.Trim());
                    configOpt.OptionName = "Reporting_Sql_Database";
                    configOpt.UpdateOptionValue(cboDatabase.Text.Trim());

                    //keep the entered password in the field; the password is only taken from localhost
                    string dbPassword;
                    // Only a loopback client's typed password is used. For anyone else the stored
                    // password is read and passed on unchanged, so the notice text in their box is
                    // ignored.
                    if (Request.UserHostAddress.Trim() == "127.0.0.1")
                    {
                        dbPassword = txtPassword.Text.Trim();
                        // Setting the value attribute again keeps the password-mode box filled in
                        // the response.
                        txtPassword.Attributes.Add("value", dbPassword);
                    }
                    else
                    {
                        dbPassword = ConfigurationHelper.GetSQLServerPassword();
                    }

                    // Passes the password and the backTrackCalled flag on; the flag is true only
                    // when called from btnTrackBack_Click.
                    ConfigurationHelper.UpdatePluginConfig(dbPassword, backTrackCalled);

                    //The configuration has been saved now get the new track back value
                    if (GetTrackBackandDBStatus(true))
                    {
                        //inform the user
                        ShowSaveSuccessfulNote("Settings Saved");
                    }
                    else
                    {
                        // The status check has already shown its own error note, so no success
                        // note is added.
                        Retry = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures from ConfigSettings, the password helpers and
                // UpdatePluginConfig; the message text is shown encoded in the error note.
                Retry = false;
                //Show configuration error note
                ShowErrorNote("Error updating configuration! " + ex.Message);
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }

            return Retry;
        }

        /// <summary>
        /// Populates the list of available SQL servers
        /// </summary>
        private void PopulateSQLServerList()
        {
            try
            {
                System.Collections.ArrayList sqlServer_list = new System.Collections.ArrayList();

                // The enumeration runs only when the combo box asks for items, not on page load.
                SqlDataSourceEnumerator instance = SqlDataSourceEnumerator.Instance;
                DataTable dataTable = instance.GetDataSources();
                foreach (DataRow row in dataTable.Rows)
                {
                    // Column 0 holds the server name and column 1 the instance name. Server HOST
                    // with instance SQLEXPRESS becomes HOST\SQLEXPRESS, and a default instance
                    // with an empty name stays HOST.
                    if (row[1].ToString().Trim() != string.Empty)
                        sqlServer_list.Add(row[0] + "\\" + row[1]);
                    else
                        sqlServer_list.Add(row[0]);
                }

                cboSQLServer.DataSource = sqlServer_list;
                cboSQLServer.DataBind();
            }
            catch (Exception ex)
            {
                // On failure the server list is simply left unbound and the error is logged.
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// Raised when the RadComboBox requests its items from the server; the list is filled on
        /// demand.
        /// </summary>
        protected void cboSQLServer_ItemsRequested(object o, RadComboBoxItemsRequestedEventArgs e)
        {
            PopulateSQLServerList();
        }

        /// <summary>
        /// Populates the databases found on the specified SQL Server using the specified credentials
        /// </summary>
        private void PopulateSQLDatabaseList()
        {
            try
            {
                System.Collections.ArrayList db_list = new System.Collections.ArrayList();

                //find the sqlserver credentials
                SqlConnectionStringBuilder connectionBuilder = new SqlConnectionStringBuilder();
                // Connects with SQL Server authentication using the current unsaved form values,
                // so databases can be listed before saving.
                connectionBuilder.DataSource = cboSQLServer.Text.Trim();
                connectionBuilder.UserID = txtUser.Text.Trim();
                connectionBuilder.Password = txtPassword.Text.Trim();
                string connectionString = connectionBuilder.ConnectionString;

                SqlConnection sqlConn = new SqlConnection(connectionString);
                // A failure to connect or read the schema is swallowed, and db_list then binds
                // empty, which leaves the combo with no items.
                using (sqlConn)
                {
                    try
                    {
                        //open a connection and take the information about the databases
                        sqlConn.Open();

                        // The Databases schema collection returns one row per database, with the
                        // name in column 0.
                        DataTable sqlDBNamesTable = sqlConn.GetSchema("Databases");

                        foreach (DataRow row in sqlDBNamesTable.Rows)
                        {
                            db_list.Add(row[0]);
                        }
                    }
                    catch (Exception)
                    {
                        //ignore exceptions
                    }
                }

                // The names are sorted with the default comparer before binding.
                db_list.Sort();

                cboDatabase.DataSource = db_list;
                cboDatabase.DataBind();
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
            }
        }

        /// <summary>
        /// The loopback check is repeated here instead of relying only on Page_Load having disabled
        /// the button.
        /// </summary>
        protected void btnGetDBs_Click(object sender, EventArgs e)
        {
            //listing databases is available only from localhost
            if (Request.UserHostAddress.Trim() != "127.0.0.1")
                return;

            PopulateSQLDatabaseList();
        }

        #endregion Database
        
        /// <summary>
        /// Saves with backTrackCalled true and starts the remote back track only when
        /// SaveConfiguration returns true. The status is then read with onloadCall false, so record
        /// counts are not fetched. If the service reports a back track in progress, the label shows
        /// Updating....
        /// </summary>
        protected void btnTrackBack_Click(object sender, EventArgs e)
        {
            if(SaveConfiguration(true ))
            {
                //ask LANDETRO WebMonitor Attendant Service to start the track back operation
                System.Runtime.Remoting.Channels.Ipc.IpcClientChannel clientChn = new System.Runtime.Remoting.Channels.Ipc.IpcClientChannel();
                // Uses the same register-then-unregister-in-finally pattern as
                // GetTrackBackandDBStatus, with its own channel.
                ChannelHelper.RegisterChannel(clientChn);

                try
                {
                    IDBCore DBC = (IDBCore)System.Activator.GetObject(typeof(IDBCore), "ipc://WMonDataService/DBCore");
                    DBC.StartBackTrack();
                }
                catch (Exception ex)
                {
                    //Show configuration error note
                    btnTrackBack.Enabled = false;
                    // On failure the button is disabled and the error shown, and the status
                    // refresh below still runs.
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                    ShowErrorNote("Error loading data... Please ensure that the LANDETRO WebMonitor Attendant Service is running.");
                }
                finally
                {
                    ChannelHelper.UnregisterChannel(clientChn);
                }

                //The configuration has been saved now get the new track back value
                GetTrackBackandDBStatus(false);
            }
        }

        /// <summary>
        /// Shows the same unsaved-settings bar as the client attributes added in Page_Load, this
        /// time from a server-side change event.
        /// </summary>
        protected void cboDatabase_TextChanged(object sender, EventArgs e)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('This page has unsaved settings')");
        }

        protected void cboSQLServer_TextChanged(object sender, EventArgs e)
        {
            RadAjaxManager.ResponseScripts.Add("DisplayAB('This page has unsaved settings')");
        }
    }
}
