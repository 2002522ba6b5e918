/*
 * Creates or upgrades the SQLite configuration database, and does all of that work inside the
 * constructor. The constructor opens the database and reads DB_Version from its Config table. A
 * new or pre-20090722 database gets the full schema, then is filled either from the old Access MDB
 * through OLE DB or with built-in defaults. Next comes a chain of dated upgrade steps, each
 * followed by UpdateDBVersion, and the run ends by writing either installer values or just version
 * and build. Every helper takes the one open SQLiteConnection and no state is kept in fields, so
 * the order of calls in the constructor is the only thing that ties the steps together.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.OleDb;
using System.IO;
using System.Data;
using System.Reflection;
using System.Xml;
using System.Text.RegularExpressions;
namespace WMCfgUpgradeTool
{
    /// <summary>
    /// The class holds no fields, and every helper receives the connection as an argument. That
    /// lets the public upgrade methods and UpdateDBVersion run against any open connection.
    /// Constructing an instance is what performs the whole upgrade; nothing else has to be called
    /// afterwards.
    /// </summary>
    public class DBUpgrader
    {

        /// <summary>
        /// smtpServer, smtpPort, emailTo, emailFrom and ipusers are only used on a plain install,
        /// when both isUpgrade and isMajorUpgrade are false. licKey is used there and by a major
        /// upgrade. isMajorUpgrade only picks the final step. A major upgrade of a database below
        /// 20090722 therefore still takes the MDB or defaults branch that isUpgrade selects.
        /// </summary>
        public DBUpgrader(string licKey, string smtpServer, string smtpPort, string emailTo, string emailFrom, bool isUpgrade, string path, string version, string build, string ipusers, bool isMajorUpgrade)
        {
            // The log is recreated on every run, so it holds only the last run. Path.GetTempPath
            // ends with a separator, so plain concatenation is enough.
            StreamWriter logger = File.CreateText(Path.GetTempPath() + "upgradetool.log"); 
            // File.CreateText runs before this try, so a failure to create the log file is not
            // caught here and leaves the constructor as an exception. Everything after that
            // reports through the single catch below, including opening the connection and every
            // upgrade step.
            try
            {
                string mdbPath = string.Empty;
                string wmPath = string.Empty;
                string dbPath = string.Empty;
                // All three start as the raw path argument. The branch below overwrites mdbPath
                // and dbPath. wmPath keeps the given value and is only logged and passed to
                // GetDBPath.
                wmPath = path;
                mdbPath = wmPath;
                dbPath = wmPath;
                // Write adds no line break. If the run fails, the exception message written by the
                // catch follows the path text on the same line of the log.
                logger.Write("Path to WMON is: " + wmPath);
                // An empty path switches to interactive mode. The MDB path is then read from the
                // console, and the SQLite file is placed beside it.
                if (mdbPath.Trim() != string.Empty)
                {
                    // mdbPath gets a leading backslash added, but GetDBPath appends without one,
                    // so wmPath must already end with a separator for the SQLite file to land
                    // under it.
                    mdbPath += "\\Interface\\App_Data\\avapicfg.mdb"; //comes from WMON install
                    // GetDBPath creates an empty file when none exists. File.Create throws if the
                    // App_Data folder itself is absent, and that exception ends the run in the
                    // catch below before any connection is opened.
                    dbPath = GetDBPath(wmPath);
                }
                else
                {
                    Console.WriteLine("Enter path to avapicfg.mdb:");
                    // The typed path is used as given, with no trimming and no check that the file
                    // exists. A wrong path only shows up when GetMDBDatatoDB opens it, and that
                    // happens only if isUpgrade is set.
                    mdbPath = Console.ReadLine(); //comes from WMON upgrade process
                    // If input ends without a line, ReadLine returns null, GetDirectoryName passes
                    // the null through, and Path.Combine throws ArgumentNullException, which the
                    // catch logs. A bare file name such as "avapicfg.mdb" gives an empty
                    // directory, so configuration.db is then resolved against the current
                    // directory.
                    dbPath = Path.Combine(Path.GetDirectoryName(mdbPath), "configuration.db");
                }

                //create sqlite DB if it doesn't exist
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + dbPath + ";Version=3"))
                {
                    // With only Data Source and Version=3 set, System.Data.SQLite creates the
                    // database file on Open when it does not exist. That is how interactive mode
                    // gets a new file without GetDBPath. A new or zero-length file has no Config
                    // table, so GetDBVersion returns -1 next.
                    conn.Open();

                    //get current DB version
                    int dbDate = GetDBVersion(conn);

                    // dbDate is read once and never refreshed. Each later "if (dbDate < …)"
                    // compares against the original value, so a database below 20090722 runs every
                    // later step in turn.
                    if (dbDate < 20090722)
                    {
                        // The tables must exist before the MDB copy or the default inserts,
                        // because both write into them.
                        CreateTablesInDB(dbPath, dbDate, conn);

                        // isUpgrade picks where the first data comes from. An upgrade copies the
                        // existing policies and lists from the MDB; a new install gets the fixed
                        // policies and whitelist seeded by InsertDefaults. Only InsertDefaults
                        // seeds the default IM / Social policy at order 10000. After an MDB copy,
                        // UpdateSocialControlEntries therefore only finds order-10000 policies
                        // that the MDB already held.
                        if (isUpgrade)
                        {
                            // Both the MDB copy and InsertDefaults insert DB_Version = '20100527'.
                            // The later UpdateDBVersion calls only UPDATE that row, so it has to
                            // exist by then.
                            GetMDBDatatoDB(mdbPath, conn);
                        }
                        else
                        {
                            // InsertDefaults checks for nothing and relies on CreateTablesInDB
                            // having just built the tables empty. Its whitelist and Config rows
                            // would be added a second time on a filled database. The policy
                            // inserts would throw there, because their id columns are UNIQUE.
                            InsertDefaults(conn);
                        }
                        // The new object is not stored, so its effect is whatever its constructor
                        // does. It receives path exactly as passed, which is an empty string in
                        // interactive mode rather than the MDB or SQLite path.
                        new Quarantine(path);

                        // On the MDB path this stores only Version_Build, for the reason given in
                        // InsertVersionBuild. On the defaults path both rows exist, with '5.0' and
                        // an empty build, and are overwritten whenever version and build are
                        // non-empty.
                        InsertVersionBuild(version, build, conn);
                    }
                    else
                    {
                        // This branch runs only for databases at or above 20090722. Fresh
                        // databases skip UpgradeTo20100412 because CreateTablesInDB already builds
                        // the browsing-policy tables.
                        if (dbDate < 20100412)
                        {
                            //currently using a version newer than 3.5
                            InsertVersionBuild(version, build, conn);

                            // Each step is followed by UpdateDBVersion, so a rerun after a crash
                            // starts from the last step that completed. The steps themselves
                            // swallow their own errors, so the version advances even if a step
                            // failed.
                            UpgradeTo20100412(conn);
                            UpdateDBVersion(conn, "20100412");
                        }
                    }

                    // For a database created in this run, dbDate is still below 20090722, so this
                    // step and every later one also run.
                    if (dbDate < 20110527)
                    {
                        //update DB to latest (20110527)
                        InsertVersionBuild(version, build, conn);

                        // Example: a database stamped 20100527 by either fill path runs this step
                        // and is stamped 20110527. dbDate still holds its original value, so the
                        // 20120101, 20120207, 20120803 and 20130131 blocks below also run, in that
                        // order.
                        UpgradeTo20110527(conn);
                        UpdateDBVersion(conn, "20110527");
                    }

                    if (dbDate < 20120101)
                    {
                        //update DB to latest (20120101)
                        InsertVersionBuild(version, build, conn);

                        // A database already stamped 20110527 starts at this block. One stamped
                        // 20120101 skips it and still enters the next three blocks. One stamped
                        // 20130131 skips every block and goes straight to the final choice of
                        // values.
                        UpgradeTo20120101(conn);
                        UpdateDBVersion(conn, "20120101");
                    }

                    // SanitizeDBGuids only strips braces and has no schema step of its own. Its
                    // version bump to 20120207 keeps it from running again.
                    if (dbDate < 20120207) 
                    {
                        //update DB to include changes included with build 2012.207.0 (occurrs only when upgrading from DB version <= 20120101)
                        InsertVersionBuild(version, build, conn);

                        // The brace cleanup runs before UpgradeTo20120803, whose IM / Social
                        // lookup joins tb_DownloadControlPolicies.id to parent_id by string
                        // comparison. Both columns are stripped the same way here, so a policy and
                        // its child rows either stay equal or become equal.
                        SanitizeDBGuids(conn);
                        
                        UpdateDBVersion(conn, "20120207");    
                    }

                    // Example: a database stamped 20120207 by an earlier run enters here first and
                    // then the 20130131 block; everything above is skipped because its stamp is
                    // already past those dates.
                    if (dbDate < 20120803)  
                    {
                        //update DB to latest (20120803)
                        InsertVersionBuild(version, build, conn);

                        UpgradeTo20120803(conn);
                        UpdateDBVersion(conn, "20120803");
                    }

                    if (dbDate < 20130131)
                    {
                        //update DB to latest (20130131)
                        InsertVersionBuild(version, build, conn);

                        // After this block DB_Version is 20130131, the newest stamp the
                        // constructor checks. The next run finds nothing below it and goes
                        // straight to the final values. A later step would need its own if block
                        // with a larger date, placed after this one so the stamps keep rising.
                        UpgradeTo20130131(conn);
                        UpdateDBVersion(conn, "20130131");
                    }
                    
                    #region MAJOR_UPGRADE
                    // A major upgrade only rewrites the licence, version and build. The
                    // installation values (SMTP, mail, admin IPs) are left as they are.
                    if (isMajorUpgrade)
                    {
                        // Lic_Key, Version and Version_Build are rewritten, each only when its
                        // argument is non-empty. SMTP, mail and admin-access data are left as the
                        // database already has them, whether it came from the MDB, the defaults or
                        // an earlier install.
                        UpdateForMajorUpgrade(version, build, licKey, conn);
                    }
                    #endregion
                    else
                    {

                        // On a plain upgrade only version and build change. Mail, licence and
                        // admin-access values kept from the old database are not overwritten.
                        if (isUpgrade)
                        {
                            // Version and build are written again even if a step above already did
                            // so. Repeating is harmless because InsertVersionBuild only updates
                            // Version and upserts one Version_Build row.
                            InsertVersionBuild(version, build, conn);
                        }
                        else
                        {
                            // On a fresh install this runs after all upgrade steps. The UPDATEs
                            // inside InsertInstallationValuesToDB then find the Config rows that
                            // InsertDefaults created, and they replace 'Evaluation' and the empty
                            // mail items.
                            InsertInstallationValuesToDB(licKey, smtpServer, smtpPort, emailTo, emailFrom, conn, version, build, ipusers);
                        }
                    }

                    // The log is closed on both paths. An exception ends the run with its message
                    // as the only trace, and no exception reaches the caller of the constructor.
                    conn.Close();
                }
                // Closing flushes the writer. On the success path the file holds only the path
                // line written at the start.
                logger.Close();
            }
            catch (Exception ex)
            {
                // The using block has already disposed the connection by the time this runs, so
                // nothing more reaches the database. Only the message is logged, without exception
                // type or stack trace, and the constructor returns normally.
                logger.Write(ex.Message);
                logger.Close();
            }
        }

        /// <summary>
        /// Inserts default values (whitelist, rules,etc) if this is a new installation
        /// </summary>
        /// <param name="conn"></param>
        private void InsertDefaults(SQLiteConnection conn)
        {
            //whitelist defaults
            string sqlString = "INSERT INTO [tb_AdministrativeAccessControl] ([name], [item_type]) VALUES ('127.0.0.1', 'ip')";
            SQLiteCommand insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Eight wildcard site patterns form the default permanent whitelist. The table was
            // just created and its id is AUTOINCREMENT, so these rows get ids 1 to 8 in insertion
            // order.
            sqlString = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.microsoft.com', 'site')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.vendor.example', 'site')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.security-vendor.example', 'site')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.windowsupdate.com', 'site')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.vendor-downloads.example', 'site')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.adobe.com', 'site')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.macromedia.com', 'site')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.sun.com', 'site')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            
            //virus scanning default
            sqlString = "INSERT INTO [tb_VirusScanningPolicies] ([id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 'Default Virus Scanning Policy', 'This is the Default Virus Scanning Policy', 'True', 0, 'False', 'False', 'LANDETRO WebMonitor has blocked access to download content that breaches a virus scanning policy', 'Your download has been blocked. The content breaches a LANDETRO WebMonitor virus scanning policy.')";
            // The policy row is written before its child rows, which point to it through the same
            // id string in parent_id. SQLite enforces no link between the tables here, so only
            // this order keeps every child row matched to an existing policy. The policy has order
            // 0 and no rule_schedule, so that column stays NULL.
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // The same 'allusers' / 'user' pair is attached to every default policy created here
            // and to the streaming policy that UpgradeTo20110527 adds.
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesUsers] ([parent_id], [name], [item_type]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 'allusers', 'user')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // One row per file type id from 0 to 31, 32 rows in all, matching the 32 tb_FileTypes
            // rows inserted further down. Each row carries an action number and four
            // 'True'/'False' texts: three engine switches and the download-control-window switch.
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 0, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Across the 32 rows, action 2 appears with ids 1, 8 to 22, 24 and 26; action 1 only
            // with id 2; action 0 with the rest. Any change to these numbers should keep one row
            // per id, because later steps only append ids and never repair gaps.
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 1, 2, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 2, 1, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 3, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 4, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 5, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 6, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 7, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Ids 8 to 17 and 26 set all four flags to 'True'. Ids 18 to 21 and 24 set the three
            // engine flags but not the window flag. Every other id keeps all four at 'False'.
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 8, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 9, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 10, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 11, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 12, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 13, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 14, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 15, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 16, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 17, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 18, 2, 'True', 'True', 'True', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 19, 2, 'True', 'True', 'True', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 20, 2, 'True', 'True', 'True', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 21, 2, 'True', 'True', 'True', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 22, 2, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 23, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 24, 2, 'True', 'True', 'True', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 25, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 26, 2, 'True', 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 27, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 28, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 29, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 30, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES ('0CD87F82-5975-4552-ACAB-B9A1FEAD1CD1', 31, 0, 'False', 'False', 'False', 'False')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();

            //webfiltering default
            sqlString = "INSERT INTO [tb_WebFilteringPolicies] ([id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message], [rule_schedule]) VALUES ('092A42A5-3C93-4cda-AF05-C0445F6466A1', 'Default Web Filtering Policy', 'This is the Default Policy', 'True', 0, 'False', 'False', 'LANDETRO WebMonitor has blocked access to download content that breaches a web filtering policy.', 'Your download has been blocked. The content breaches a LANDETRO WebMonitor web filtering policy.', '111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111')";
            // Of the defaults, only the web filtering policy sets rule_schedule. The download
            // control and virus scanning defaults leave that column NULL. The message texts are
            // plain literals without single quotes, which the concatenated SQL needs.
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_WebFilteringPoliciesUsers] ([parent_id], [name], [item_type]) VALUES ('092A42A5-3C93-4cda-AF05-C0445F6466A1', 'allusers', 'user')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // This row is written outside the try below, so it is already committed before the
            // embedded resource is opened. Action 0 and priority 0 match what every XML category
            // gets.
            sqlString = "INSERT INTO [tb_WebFilteringPoliciesCategories] ([parent_id], [category], [action], [priority]) VALUES ('092A42A5-3C93-4cda-AF05-C0445F6466A1', 'any', 0, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // A missing or malformed embedded SiteCategoryGroups.xml is ignored. The policy then
            // keeps only the 'any' category row.
            try
            {
                // GetManifestResourceStream returns null when no resource has exactly this name,
                // made of the default namespace and the file name. The StreamReader constructor
                // then throws ArgumentNullException, which lands in the catch.
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("WMCfgUpgradeTool.SiteCategoryGroups.xml"))
                {
                    using (StreamReader reader = new StreamReader(stream))
                    {
                        // Load throws XmlException on malformed text before the loop starts, so in
                        // that case no XML category is inserted at all.
                        XmlDocument doc = new XmlDocument();
                        doc.Load(reader);
                        // The path is relative to the document, so the root element must be
                        // SiteCategoryGrouping. Categories from every Type are flattened into one
                        // list for the default policy. A name listed under two Types is inserted
                        // twice, because nothing checks for duplicates.
                        foreach (XmlNode cat in doc.SelectNodes("SiteCategoryGrouping/CategoryTypes/Type/Categories/Category"))
                        {
                            // A Category without a Name attribute throws here, which ends the loop
                            // through the catch and keeps the rows already inserted.
                            string category = cat.Attributes["Name"].Value;
                            if (category != null)
                            {
                                // The fixed policy id is formatted into the text as a literal,
                                // while the category name goes through @Category. A name
                                // containing a quote is therefore stored exactly as written in the
                                // XML.
                                sqlString = string.Format(@"INSERT INTO [tb_WebFilteringPoliciesCategories] ([parent_id], [category], [action], [priority]) 
                                              VALUES ('{0}', @Category, 0, 0)", "092A42A5-3C93-4cda-AF05-C0445F6466A1");
                                insCommand = new SQLiteCommand(sqlString, conn);
                                insCommand.Parameters.AddWithValue("@Category", category);
                                insCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                //fallback to rc4.1 default data
            }
            
            //download control default
            sqlString = "INSERT INTO [tb_DownloadControlPolicies] ([id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 'Default Download Control Policy', 'This is the Default Policy', 'True', 0, 'False', 'False', 'LANDETRO WebMonitor has blocked access to download content that breaches a download control policy.', 'Your download has been blocked. The content breaches a LANDETRO WebMonitor download control policy.')";
            // Two download control policies are seeded: this one at order 0 and the IM / Social
            // one below at order 10000. Both get the same 32 file type rows, and only the second
            // gets ids 44 to 47.
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Order 10000 marks this as the IM / Social policy. UpdateSocialControlEntries selects
            // policies with order of at least 10000.
            sqlString = "INSERT INTO [tb_DownloadControlPolicies] ([id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 'Default IM / Social Control Policy', 'This is the Default Policy', 'True', 10000, 'False', 'False', 'A user has breached the Default IM Control Policy. LANDETRO WebMonitor blocked access to this content.', 'WebMonitor has detected that you have breached an IM Control Policy. Please contact the administrator for more information.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesUsers] ([parent_id], [name], [item_type]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 'allusers', 'user')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesUsers] ([parent_id], [name], [item_type]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 'allusers', 'user')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Each download control policy gets ids 0 to 31 with action 0. Unlike the virus
            // scanning rows, these carry no engine or window columns. The block for the IM /
            // Social policy repeats the same 32 rows under its own parent id.
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 0, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 1, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 2, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 3, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 4, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 5, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 6, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 7, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 8, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 9, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 10, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 11, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 12, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 13, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 14, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 15, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 16, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 17, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 18, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 19, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 20, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 21, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 22, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 23, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 24, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 25, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 26, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 27, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 28, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 29, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 30, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('0235DA35-DA17-4c48-A441-680FF7DFE5F6', 31, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // This is the second copy of ids 0 to 31, for the order-10000 policy. Its four extra
            // ids follow right after it.
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 0, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 1, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 2, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 3, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 4, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 5, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 6, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 7, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 8, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 9, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 10, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 11, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 12, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 13, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 14, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 15, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 16, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 17, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 18, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 19, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 20, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 21, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 22, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 23, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 24, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 25, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 26, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 27, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 28, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 29, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 30, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 31, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Ids 44–47 are seeded here for the IM / Social policy. UpdateSocialControlEntries
            // later skips the types a policy already holds.
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 44, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 45, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 46, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES ('A661C127-84AB-4b1d-9C6B-F2179BB0DA16', 47, 0)";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // tb_FileTypes.filetype_id is NVARCHAR, so these ids are stored as text, while the
            // policy tables keep filetype_id as integer. contenttype holds a space-separated list,
            // for example 'image/jpeg image/pjpeg' for id 2. Ids 9 and 14 both list
            // application/x-msdownload.
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('1', 'text/html', 'Html', 'Files which have their HTTP header Content-type text/html OR their signature recognized as that of an Html file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('2', 'image/jpeg image/pjpeg', 'Jpg image', 'Files which have their HTTP header Content-type image/jpeg image/pjpeg OR their signature recognized as that of a Jpg image file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('3', 'image/gif', 'Gif image', 'Files which have their HTTP header Content-type image/gif OR their signature recognized as that of a Gif image file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('4', 'application/x-shockwave-flash', 'Flash', 'Files which have their HTTP header Content-type application/x-shockwave-flash OR their signature recognized as that of a Flash file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('5', 'text/css', 'CSS', 'Files which have their HTTP header Content-type text/css OR their signature recognized as that of a CSS file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('6', 'text/xml', 'XML .xml .xsl', 'Files which have their HTTP header Content-type text/xml OR their signature recognized as that of a XML (.xml) (.xsl) file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('7', 'text/javascript', 'Javascript', 'Files which have their HTTP header Content-type text/javascript application/x-javascript OR their signature recognized as that of a Javascript file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('8', 'application/x-zip-compressed', 'Zip', 'Files which have their HTTP header Content-type application/x-zip-compressed OR their signature recognized as that of a Zip file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('9', 'application/x-msdownload application/x-msdos-program application/hta', 'Executable', 'Files which have their HTTP header Content-type application/x-msdownload application/x-msdos-program application/hta OR their signature recognized as that of a Executable file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('10', 'application/x-rar-compressed', 'RAR archive', 'Files which have their HTTP header Content-type application/x-rar-compressed OR their signature recognized as that of a Rar archive file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('11', 'application/msword', 'Word .doc', 'Files which have their HTTP header Content-type application/msword OR their signature recognized as that of a Word (.doc) file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('12', 'application/vnd.ms-excel', 'Excel document', 'Files which have their HTTP header Content-type application/vnd.ms-excel OR their signature recognized as that of a Excel document file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('13', 'application/vnd.ms-powerpoint', 'Powerpoint .ppt', 'Powerpoint .ppt	Files which have their HTTP header Content-type application/vnd.ms-powerpoint OR their signature recognized as that of a Powerpoint (.ppt) file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('14', 'application/x-msdownload', 'Ms-package .msi', 'Files which have their HTTP header Content-type application/x-msdownload OR their signature recognized as that of a Ms-package (.msi) file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('15', 'audio/mp3 audio/mpeg', 'Mp3 audio', 'Files which have their HTTP header Content-type audio/mp3 audio/mpeg OR their signature recognized as that of a Mp3 audio file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('16', 'application/vnd.ms-pps', 'PowerPoint Show (.pps)', 'Files which have their HTTP header Content-type application/vnd.ms-pps OR their signature recognized as that of a PowerPoint Show (.pps) file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('17', 'application/pdf', 'Pdf document', 'Files which have their HTTP header Content-type application/pdf OR their signature recognized as that of a Pdf document file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('18', 'application/java-archive application/x-jar application/x-java-archive-diff', 'Java package .jar', 'Files which have their HTTP header Content-type application/java-archive application/x-jar application/x-java-archive-diff OR their signature recognized as that of a Java package (.jar) file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Ids 19, 24 and 26 to 31 have an empty contenttype, so no header value is listed for
            // them at all.
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('19', '', 'Cab archives .cab', 'Files with a signature recognized as that of a Cab archive (.cab) file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('20', 'application/x-gzip application/x-gzip-compressed', 'Gzip archive .gz', 'Files which have their HTTP header Content-type application/x-gzip application/x-gzip-compressed OR their signature recognized as that of a Gzip archive (.gz) file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('21', 'image/x-wmf application/x-msmetafile', 'Wmf image', 'Files which have their HTTP header Content-type image/x-wmf application/x-msmetafile OR their signature recognized as that of a Wmf image file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('22', 'image/x-png', 'Png image', 'Files which have their HTTP header Content-type image/x-png OR their signature recognized as that of a Png image file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('23', 'video/mpeg', 'MPEG video', 'Files which have their HTTP header Content-type video/mpeg OR their signature recognized as that of an MPEG video file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('24', '', 'Animated Cursor .ani', 'Files with a signature recognized as that of a Animated Cursor (.ani) file.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('25', 'video/flv', 'FlashVideo', 'Video file type used by Adobe Flash format (.flv).')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('26', '', 'Unknown Attachment', 'Files which have not been identified by any other real type checking and the header contains content-disposition field (i.e. web attachments).')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('27', '', 'MSN In', 'Windows Live Messenger - incoming message')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('28', '', 'MSN Out', 'Windows Live Messenger - outgoing message')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('29', '', 'MSN File-In', 'Windows Live Messenger - incoming file')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('30', '', 'MSN File-Out', 'Windows Live Messenger - outgoing file')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('31', '', 'MSN', 'MSN/Windows Live Messenger')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Id 0 is the catch-all row. It is inserted last here, but both policy tables list it
            // first, as the row with filetype_id 0.
            sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('0', '', 'All other files', 'Matches any file that is not defined in the items above.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // A fresh database starts at 20100527, so the constructor then applies every step from
            // 20110527 onward.
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('DB_Version', '20100527')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Version starts as '5.0' and Version_Build as an empty string. Both rows have to
            // exist because InsertInstallationValuesToDB and UpdateForMajorUpgrade change them
            // with UPDATE only.
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Version', '5.0')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Version_Build', '')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // The retention, cache and temp-whitelist numbers are stored as text in Value. The MDB
            // path fills the same three items from tb_general instead.
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('General_Data_Retention_Days', '365')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('General_Download_Cache_Hours', '27')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('General_Temp_Whitelist_Hours', '52')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Antiphishing flags are stored as the words 'Enabled' / 'Disabled', the same text
            // GetStringFromBoolean produces on the MDB path, so both paths keep one format.
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Antiphishing', 'Enabled')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Antiphishing_Check_Hours', '2')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Antiphishing_Check_For_Updates', 'Enabled')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Antiphishing_Update_Success_Notifications', 'Enabled')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Antiphishing_Notify_Users', 'Disabled')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Antiphishing_Notify_Admins', 'Disabled')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Antiphishing_Admin_Notification_Message', 'LANDETRO WebMonitor blocked access to a known phishing site.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Antiphishing_User_Notification_Message', 'LANDETRO WebMonitor protected you from accessing a known phishing site.')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Lic_Key starts as 'Evaluation'. A non-empty licKey replaces it through an UPDATE of
            // this row, on a plain install or a major upgrade.
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Lic_Key', 'Evaluation')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // The three notification items start empty so that InsertInstallationValuesToDB has
            // rows to UPDATE. Notifications_Email_Address later receives emailFrom. The emailTo
            // recipient goes to tb_NotificationEmailList instead.
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Notifications_Email_Address', '')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Notifications_Smtp_Server', '')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Notifications_Smtp_Port', '')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Webgrade_Update_Success_Notifications', 'Enabled')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Webgrade_Database', 'Enabled')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // Webgrade_Online_Lookup is written only here. The MDB path writes the other four
            // Webgrade items from tb_webfiltering but not this one.
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Webgrade_Online_Lookup', 'Enabled')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Webgrade_Auto_Updates', 'Enabled')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Webgrade_Update_Check_Hours', '9')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // The table was created as tb_AntivirusEngines. SQLite compares table names without
            // regard to ASCII case, so this name reaches the same table. id is the primary key, so
            // each engine can have only one row.
            sqlString = "INSERT INTO [tb_AntiVirusEngines] ([id], [check_hours], [check_for_updates], [notify_updates_success], [enabled], [suspicious], [corrupted], [hidden]) VALUES ('kaspersky', 2, 'True', 'True', 'True', 'True', 'False', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            // The other two engines leave suspicious, corrupted and hidden NULL, as the MDB copy
            // also does for them.
            sqlString = "INSERT INTO [tb_AntiVirusEngines] ([id], [check_hours], [check_for_updates], [notify_updates_success], [enabled]) VALUES ('bitdefender', 2, 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
            sqlString = "INSERT INTO [tb_AntiVirusEngines] ([id], [check_hours], [check_for_updates], [notify_updates_success], [enabled]) VALUES ('norman', 2, 'True', 'True', 'True')";
            insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.ExecuteNonQuery();
        }

        #region SupportMethods
        /// <summary>
        /// Gets the path to the SQLite DB
        /// </summary>
        /// <param name="wmPath"></param>
        /// <returns></returns>
        private string GetDBPath(string wmPath)
        {
            // wmPath is appended directly, so it must end with a directory separator. For example
            // "C:\WM\" gives "C:\WM\Interface\App_Data\configuration.db".
            string dbPath = wmPath + "Interface\\App_Data\\configuration.db";
            // An empty file is created up front. SQLite treats a zero-length file as a new
            // database, and GetDBVersion then reports -1 because Config is missing.
            if (!File.Exists(dbPath))
            {
                // File.Create returns an open stream, which is closed at once so the file is not
                // held open when SQLite opens it moments later.
                FileStream fs = File.Create(dbPath);
                fs.Close();
            }
            return dbPath;
        }

        /// <summary>
        /// Verifies if scrule_allowed and scrule_denied tables exist
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private bool CheckForSCTables(SQLiteConnection conn)
        {
            // The table's existence is probed by querying it. Any failure, not only a missing
            // table, counts as "absent".
            bool retVal = false;
            try
            { 
                // COUNT(*) also succeeds on an empty table, so an existing but empty
                // scrule_allowed counts as present.
                string sqlString = "SELECT COUNT(*) FROM [scrule_allowed]";
                SQLiteCommand condCommand = new SQLiteCommand(sqlString, conn);
                // The count itself is discarded; getting past this call without an exception is
                // the whole test. Only scrule_allowed is probed, and scrule_denied is created or
                // skipped together with it.
                Convert.ToInt32(condCommand.ExecuteScalar());
                retVal = true;
            }
            catch
            {
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Returns the DB Version
        /// </summary>
        /// <param name="conn"></param>
        /// <returns></returns>
        private int GetDBVersion(SQLiteConnection conn)
        {
            // There are three outcomes. The stored number is returned when DB_Version exists. The
            // result is 0 when Config exists but has no DB_Version row, because ExecuteScalar
            // gives null and Convert.ToInt32(null) is 0. It is -1 when the query or the conversion
            // throws, for example with no Config table or a non-numeric Value.
            int dbDateVersion = 0;
            try
            {
                string sqlString = "SELECT [Value] FROM [Config] WHERE [Item]='DB_Version'";
                SQLiteCommand condCommand = new SQLiteCommand(sqlString, conn);
                dbDateVersion = Convert.ToInt32(condCommand.ExecuteScalar());
            }
            catch
            {
                //database for 3.5 or older no DB_Version
                dbDateVersion = -1;
            }
            return dbDateVersion;
        }

        /// <summary>
        /// Creates the new tables in the SQLite DB
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="dbDate"></param>
        /// <param name="conn"></param>
        private void CreateTablesInDB(string dbPath, int dbDate, SQLiteConnection conn)
        {
            // The statements are collected into one string and executed once. System.Data.SQLite
            // runs each semicolon-terminated statement in turn, so the order in this string is the
            // order of creation.
            string sqlString = "";
            // Creating scrule_allowed/scrule_denied again would fail the whole batch, so they are
            // added only when the probe fails.
            if (!CheckForSCTables(conn))
            { 
                // scrule_allowed and scrule_denied use the ruleID/url layout, which
                // SanitizeDBGuids later finds through its 'ruleid' text filter.
                sqlString += "CREATE TABLE [scrule_allowed] ([ruleID] TEXT  NULL,[url] TEXT  NULL);";
                sqlString += "CREATE TABLE [scrule_denied] ([ruleID] TEXT  NULL, [url] TEXT  NULL);";
            }
            // Config is created only for 3.5-or-older databases (-1). A database that has Config
            // but is below 20090722 reuses the existing table.
            if (dbDate == -1)
            {
                //DB coming from 3.5 or older - creates the config table wasn't created in those versions.
                sqlString += "CREATE TABLE [Config] ([Item] [Text], [Value] [Text]);";
            }

            //admin access
            sqlString += "CREATE TABLE [tb_AdministrativeAccessControl] ([name] NVARCHAR(100)  NULL, [item_type] NVARCHAR(50)  NULL);";
            //antiphishing notifications
            sqlString += "CREATE TABLE [tb_AntiphishingNotifications] ([parent_id] NVARCHAR(50)  NULL, [email_address] NVARCHAR(100)  NULL);";
            //antivirus engines
            sqlString += "CREATE TABLE [tb_AntivirusEngines] ([id] NVARCHAR(50)  NULL PRIMARY KEY, [check_hours] INTEGER  NULL, [check_for_updates] NVARCHAR(20)  NULL, [notify_updates_success] NVARCHAR(20)  NULL, [enabled] NVARCHAR(20)  NULL, [suspicious] NVARCHAR(20)  NULL, [corrupted] NVARCHAR(20)  NULL, [hidden] NVARCHAR(20)  NULL);";
            //blacklist items
            sqlString += "CREATE TABLE [tb_BlacklistItems] ([id] INTEGER  PRIMARY KEY AUTOINCREMENT NOT NULL, [name] NVARCHAR(255)  NULL, [item_type] NVARCHAR(50) NULL);";
            //download control policies
            sqlString += "CREATE TABLE [tb_DownloadControlPolicies] ([id] NVARCHAR(50)  UNIQUE NOT NULL, [name] NVARCHAR(50)  NULL, [description] NVARCHAR(255)  NULL, [enabled] NVARCHAR(10)  NULL, [order] INTEGER  NULL, [notify_users] NVARCHAR(10)  NULL, [notify_admins] NVARCHAR(10)  NULL, [admin_notification_message] TEXT  NULL, [user_notification_message] TEXT  NULL,[rule_schedule] NVARCHAR(168)  NULL);";
            // Content-type rules for download control are only filled by the MDB copy;
            // InsertDefaults leaves this table empty, and the same holds for the virus scanning
            // content-type table.
            sqlString += "CREATE TABLE [tb_DownloadControlPoliciesContentTypes] ([parent_id] nvarchar(50)  NULL, [contenttype] NVARCHAR(255)  NULL, [description] text  NULL, [action] integer  NULL);";
            sqlString += "CREATE TABLE tb_DownloadControlPoliciesFileTypes(parent_id nvarchar(50), filetype_id integer, action integer);";
            sqlString += "CREATE TABLE tb_DownloadControlPoliciesNotifications(parent_id nvarchar(50), email_address nvarchar(100));";
            sqlString += "CREATE TABLE [tb_DownloadControlPoliciesUsers] ([parent_id] NVARCHAR(50)  NULL, [name] NVARCHAR(50)  NULL, [item_type] NVARCHAR(50)  NULL);";   
            //file types
            sqlString += "CREATE TABLE [tb_FileTypes] ([filetype_id] NVARCHAR(50)  NULL, [contenttype] NVARCHAR(255) NULL, [name] NVARCHAR(255)  NULL, [description] TEXT  NULL);";
            //email alerting
            sqlString += "CREATE TABLE [tb_NotificationEmailList] ([email_address] NVARCHAR(100)  NULL);";
            sqlString += "CREATE TABLE [tb_NotificationEmailSettings] ([sender] NVARCHAR(100)  NULL, [smtpserver] NVARCHAR(100)  NULL, [smtpport] INTEGER  NULL);";
            //virus scanning policies
            sqlString += "CREATE TABLE [tb_VirusScanningPolicies] ([id] NVARCHAR(50)  UNIQUE NOT NULL, [name] NVARCHAR(50)  NULL, [description] NVARCHAR(255)  NULL, [enabled] NVARCHAR(10)  NULL, [order] INTEGER  NULL, [notify_users] NVARCHAR(10)  NULL, [notify_admins] NVARCHAR(10)  NULL, [admin_notification_message] TEXT  NULL, [user_notification_message] TEXT  NULL, [rule_schedule] NVARCHAR(168)  NULL);";
            // The four extra columns hold the same engine and window texts as the file-type table
            // below. The MDB copy fills them from the old av_* and dcwindow columns.
            sqlString += "CREATE TABLE [tb_VirusScanningPoliciesContentTypes] ([parent_id] nvarchar(50)  NULL, [contenttype] NVARCHAR(255)  NULL, [description] text  NULL, [action] integer  NULL, use_bitdefender nvarchar(20), use_kaspersky nvarchar(20), use_norman nvarchar(20), show_downloadcontrolwindow nvarchar(20));";
            sqlString += "CREATE TABLE tb_VirusScanningPoliciesFileTypes (parent_id nvarchar(50), filetype_id integer, action integer, use_bitdefender nvarchar(20), use_kaspersky nvarchar(20), use_norman nvarchar(20), show_downloadcontrolwindow nvarchar(20) );";
            sqlString += "CREATE TABLE tb_VirusScanningPoliciesNotifications( parent_id nvarchar(50), email_address nvarchar(100));";
            sqlString += "CREATE TABLE [tb_VirusScanningPoliciesUsers] ([parent_id] NVARCHAR(50)  NULL, [name] NVARCHAR(50)  NULL, [item_type] NVARCHAR(50)  NULL );";               
            //web filtering policies
            sqlString += "CREATE TABLE [tb_WebFilteringPolicies] ([id] NVARCHAR(50)  UNIQUE NOT NULL, [name] NVARCHAR(50)  NULL, [description] NVARCHAR(255)  NULL, [enabled] NVARCHAR(10)  NULL, [order] INTEGER  NULL, [notify_users] NVARCHAR(10)  NULL, [notify_admins] NVARCHAR(10)  NULL, [admin_notification_message] TEXT  NULL, [user_notification_message] TEXT  NULL, [rule_schedule] NVARCHAR(168)  NULL);";
            // Category rows hold category text, action and priority per policy. InsertDefaults
            // adds 'any' plus the embedded list, and the MDB copy takes the rows from
            // tb_scrule_categories.
            sqlString += "CREATE TABLE tb_WebFilteringPoliciesCategories(parent_id nvarchar(50),category text, action integer, priority integer);";
            sqlString += "CREATE TABLE tb_WebFilteringPoliciesNotifications(parent_id nvarchar(50), email_address nvarchar(100));";
            sqlString += "CREATE TABLE [tb_WebFilteringPoliciesUsers] ([parent_id] NVARCHAR(50)  NULL, [name] NVARCHAR(50)  NULL, [item_type] NVARCHAR(50)  NULL);";  
            //permanent whitelist
            sqlString += "CREATE TABLE [tb_WhitelistPermItems] ([id] INTEGER  PRIMARY KEY AUTOINCREMENT NOT NULL, [name] NVARCHAR(255)  NULL, [item_type] NVARCHAR(50) NULL);";
            //temporary whitelist
            sqlString += "CREATE TABLE [tb_WhitelistTempItems] ([id] INTEGER  PRIMARY KEY AUTOINCREMENT NOT NULL, [grant_name] NVARCHAR(255)  NULL, [grant_type] NVARCHAR(50) DEFAULT '''0''' NULL, [access] NVARCHAR(255)  NULL, [ttl] NVARCHAR(255) NULL);";

            #region 20100412 ADDITIONS
            //browsing policies
            sqlString += "CREATE TABLE [tb_BrowsingPolicies] ([id] NVARCHAR(50)  UNIQUE NOT NULL, [name] NVARCHAR(50)  NULL, [description] NVARCHAR(255)  NULL, [enabled] NVARCHAR(10)  NULL, [order] INTEGER  NULL, [notify_users] NVARCHAR(10)  NULL, [notify_admins] NVARCHAR(10)  NULL, [admin_notification_message] TEXT  NULL, [user_notification_message] TEXT  NULL, [bw_threshold] integer, [time_threshold] integer, [period] nvarchar(20));";
            // These statements match UpgradeTo20100412's batch text for text. A new database and
            // an upgraded one therefore end up with the same browsing-policy schema.
            sqlString += "CREATE TABLE [tb_BrowsingPoliciesCategories]([parent_id] nvarchar(50), [type] nvarchar(50), [cat_url] nvarchar(255));";
            sqlString += "CREATE TABLE [tb_BrowsingPoliciesExcludedSites]([parent_id] nvarchar(50), [url] nvarchar(255));";
            sqlString += "CREATE TABLE [tb_BrowsingPoliciesNotifications]([parent_id] nvarchar(50), [email_address] nvarchar(100));";
            sqlString += "CREATE TABLE [tb_BrowsingPoliciesUsers] ([parent_id] NVARCHAR(50)  NULL, [name] NVARCHAR(50)  NULL, [item_type] NVARCHAR(50)  NULL );";
            #endregion
                        
            // All CREATE statements run as one batch. If any table already exists, the batch stops
            // with an exception at that point, and the constructor's catch ends the run.
            SQLiteCommand condCommand = new SQLiteCommand(sqlString, conn);
            condCommand.ExecuteNonQuery();

        }

        /// <summary>
        /// Calculates type and value in case of a MDB upgrade
        /// </summary>
        /// <param name="oldType"></param>
        /// <returns></returns>
        private string GetNewType(string oldType)
        {
            // The input is the ToString of the MDB column, so a numeric code 3 arrives as "3". A
            // DBNull arrives as "" and falls through to the empty result.
            string newType = "";

            // Old MDB type codes map to the new names: 1 user, 2 group, 3 ip, 4 email, 5 iprange,
            // 6 site. Any other code becomes an empty string, which is stored as the item_type.
            switch (oldType)
            { 
                case("1"):
                    newType = "user";
                    break;
                case("2"):
                    newType = "group";
                    break;
                case("3"):
                    newType = "ip";
                    break;
                case("4"):
                    newType = "email";
                    break;
                case("5"):
                    newType = "iprange";
                    break;
                case("6"):
                    newType = "site";
                    break;
            }

            return newType;
        }

        /// <summary>
        /// Copies the data from the MDB to the SQLite DB
        /// </summary>
        /// <param name="mdbPath">path of the MDB</param>
        /// <param name="conn"></param>
        private void GetMDBDatatoDB(string mdbPath, SQLiteConnection conn)
        {
            // Tables are copied one after another in a fixed order. Each gets its own SELECT on
            // the MDB and one INSERT per row on SQLite. Neither side uses a transaction, so an
            // exception stops the copy with earlier rows kept and reaches the constructor's catch.
            string colNames = "";
            string sqlString = "";
           
            // This uses the Jet 4.0 OLE DB provider, which only exists for 32-bit processes, so
            // this copy needs the tool to run as 32-bit.
            using (OleDbConnection dbConn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + mdbPath + ";"))
            {
                // Open throws if the provider is not registered or the file cannot be opened. By
                // then CreateTablesInDB has built the empty schema and no DB_Version row exists. A
                // rerun then reads 0 and goes back into CreateTablesInDB.
                dbConn.Open();
                // Every SELECT names its table and columns explicitly. A missing table or column
                // in the MDB throws and ends the copy at that point.
                colNames = "SELECT [item_value], [item_type] FROM [tb_accesspermission]";
                OleDbCommand condCommand = new OleDbCommand(colNames, dbConn);
                // Readers are replaced but not closed before the next query. The connection stays
                // usable only because OLE DB opens further commands as needed.
                OleDbDataReader dbReader = condCommand.ExecuteReader();
                SQLiteCommand insCommand;
                string itemType = "";
                while (dbReader.Read())
                {
                    itemType = GetNewType(dbReader["item_type"].ToString());
                    // itemType can only be one of GetNewType's fixed strings, so concatenating it
                    // does not break the SQL quoting.
                    sqlString = "INSERT INTO [tb_AdministrativeAccessControl] ([name], [item_type]) VALUES ( @Value, '" + itemType + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    SQLiteParameter param1 = new SQLiteParameter("Value");
                    // item_value goes through a parameter, so names with quotes or brackets are
                    // copied unchanged.
                    param1.Value = dbReader["item_value"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();

                }

                // The migrated database is stamped 20100527, the same as InsertDefaults. The
                // constructor then runs every step from 20110527 onward.
                sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('DB_Version', '20100527')";
                // This row is written early. If the copy throws after this point, DB_Version is
                // already 20100527, so a rerun skips table creation and the copy and goes straight
                // to the 20110527 step.
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.ExecuteNonQuery();

                // Unlike InsertDefaults, this path creates the three notification items only if
                // the MDB has an alerting row. With none, those items are absent rather than
                // empty.
                colNames = "SELECT [sender], [smtpserver], [smtpport] FROM [tb_alerting]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                // Each row in tb_alerting adds its own set of three Config rows. More than one row
                // leaves duplicate Items that later UPDATEs change all at once.
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Notifications_Email_Address', @Sender)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    SQLiteParameter param1 = new SQLiteParameter("Sender");
                    param1.Value = dbReader["sender"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Notifications_Smtp_Server', @Server)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    param1 = new SQLiteParameter("Server");
                    param1.Value = dbReader["smtpserver"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Notifications_Smtp_Port', @Port)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    // The port is stored through ToString, so a numeric MDB port such as 25
                    // becomes the text "25" in Value, the same form the installer's smtpPort
                    // string takes.
                    insCommand.Parameters.AddWithValue("@Port", dbReader["smtpport"].ToString());
                    insCommand.ExecuteNonQuery();
                }

                // Recipient addresses go one per row into tb_NotificationEmailList, the same table
                // InsertInstallationValuesToDB adds emailTo to on a plain install.
                colNames = "SELECT [email_address] FROM [tb_alerting_emails]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_NotificationEmailList] ([email_address]) VALUES (@Email)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    SQLiteParameter param1 = new SQLiteParameter("Email");
                    param1.Value = dbReader["email_address"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [check_hours], [check_for_updates], [notify_updates_successful], [enabled], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message] FROM [tb_antiphishing]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                string newValue;
                while (dbReader.Read())
                {
                    // Convert.ToBoolean accepts only "True"/"False" (any case) here. Any other
                    // stored text, including an empty string from DBNull, throws and ends the
                    // copy.
                    newValue = GetStringFromBoolean(Convert.ToBoolean(dbReader["check_for_updates"].ToString()));
                    // newValue can only be 'Enabled' or 'Disabled', so pasting it between quotes
                    // keeps the SQL valid.
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Antiphishing_Check_For_Updates', '" + newValue + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.ExecuteNonQuery();

                    newValue = GetStringFromBoolean(Convert.ToBoolean(dbReader["enabled"].ToString()));
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Antiphishing', '" + newValue + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.ExecuteNonQuery();

                    newValue = GetStringFromBoolean(Convert.ToBoolean(dbReader["notify_updates_successful"].ToString()));
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Antiphishing_Update_Success_Notifications', '" + newValue + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.ExecuteNonQuery();

                    newValue = GetStringFromBoolean(Convert.ToBoolean(dbReader["notify_users"].ToString()));
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Antiphishing_Notify_Users', '" + newValue + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.ExecuteNonQuery();

                    newValue = GetStringFromBoolean(Convert.ToBoolean(dbReader["notify_admins"].ToString()));
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Antiphishing_Notify_Admins', '" + newValue + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.ExecuteNonQuery();

                    // check_hours is copied as text without conversion. Unlike the flags, an empty
                    // or DBNull value is stored as an empty string instead of throwing.
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Antiphishing_Check_Hours', @Hours)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Hours", dbReader["check_hours"].ToString());
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Antiphishing_Admin_Notification_Message', @AdminMsg)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    SQLiteParameter param1 = new SQLiteParameter("AdminMsg");
                    param1.Value = dbReader["admin_notification_message"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Antiphishing_User_Notification_Message', @UserMsg)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    param1 = new SQLiteParameter("UserMsg");
                    param1.Value = dbReader["user_notification_message"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [email_address] FROM [tb_antiphishing_notifications]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    // Only email_address is copied; parent_id stays NULL for these rows.
                    sqlString = "INSERT INTO [tb_AntiphishingNotifications] ([email_address]) VALUES (@Email)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    SQLiteParameter param1 = new SQLiteParameter("Email");
                    param1.Value = dbReader["email_address"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                #region ANTIVIRUS
                // Each engine table is read separately and stamped with a fixed id. The flag
                // columns are copied with ToString, so a value read as a .NET Boolean arrives as
                // "True" or "False", the same text InsertDefaults uses.
                colNames = "SELECT [check_hours], [check_for_updates], [notify_updates_successful], [enabled] FROM [tb_av_bitdefender]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    // id is the primary key, so a second row in the same engine table throws a
                    // constraint error on this INSERT and ends the copy there.
                    sqlString = "INSERT INTO [tb_AntivirusEngines] ([id], [check_hours], [check_for_updates], [notify_updates_success], [enabled] ) VALUES ('bitdefender', @Hours, @Check, @Notify, @Enabled)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Hours", dbReader["check_hours"].ToString());
                    insCommand.Parameters.AddWithValue("@Check", dbReader["check_for_updates"].ToString());
                    insCommand.Parameters.AddWithValue("@Notify", dbReader["notify_updates_successful"].ToString());
                    insCommand.Parameters.AddWithValue("@Enabled", dbReader["enabled"].ToString());
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [check_hours], [check_for_updates], [notify_updates_successful], [enabled], [suspicious], [corrupted], [hidden] FROM [tb_av_kaspersky]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    // This engine is the only one of the three that also carries the suspicious,
                    // corrupted and hidden columns, matching the one default row that sets them.
                    sqlString = "INSERT INTO [tb_AntivirusEngines] ([id], [check_hours], [check_for_updates], [notify_updates_success], [enabled], [suspicious], [corrupted], [hidden]) VALUES ('kaspersky', @Hours, @Check, @Notify, @Enabled, @Suspicious, @Corrupted, @Hidden)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Hours", dbReader["check_hours"].ToString());
                    insCommand.Parameters.AddWithValue("@Check", dbReader["check_for_updates"].ToString());
                    insCommand.Parameters.AddWithValue("@Notify", dbReader["notify_updates_successful"].ToString());
                    insCommand.Parameters.AddWithValue("@Enabled", dbReader["enabled"].ToString());
                    insCommand.Parameters.AddWithValue("@Suspicious", dbReader["suspicious"].ToString());
                    insCommand.Parameters.AddWithValue("@Corrupted", dbReader["corrupted"].ToString());
                    insCommand.Parameters.AddWithValue("@Hidden", dbReader["hidden"].ToString());
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [check_hours], [check_for_updates], [notify_updates_successful], [enabled] FROM [tb_av_norman]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_AntivirusEngines] ([id], [check_hours], [check_for_updates], [notify_updates_success], [enabled] ) VALUES ('norman', @Hours, @Check, @Notify, @Enabled)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Hours", dbReader["check_hours"].ToString());
                    insCommand.Parameters.AddWithValue("@Check", dbReader["check_for_updates"].ToString());
                    insCommand.Parameters.AddWithValue("@Notify", dbReader["notify_updates_successful"].ToString());
                    insCommand.Parameters.AddWithValue("@Enabled", dbReader["enabled"].ToString());
                    insCommand.ExecuteNonQuery();
                }
                #endregion ANTIVIRUS

                // Blacklist, permanent whitelist and temporary whitelist rows all map their type
                // code through GetNewType. An unknown code is therefore stored with an empty
                // item_type instead of failing.
                colNames = "SELECT [id], [item_value], [item_type] FROM [tb_blacklistitem]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    itemType = GetNewType(dbReader["item_type"].ToString());
                    sqlString = "INSERT INTO [tb_BlacklistItems] ([id], [name], [item_type]) VALUES (@Id, @Name, '" + itemType + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    // Old ids are kept so the AUTOINCREMENT key carries over. New rows later
                    // continue above the largest copied id.
                    insCommand.Parameters.AddWithValue("@Id", dbReader["id"]);
                    SQLiteParameter param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["item_value"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [id], [item_value], [item_type] FROM [tb_whitelistpermitem]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    itemType = GetNewType(dbReader["item_type"].ToString());
                    sqlString = "INSERT INTO [tb_WhitelistPermItems] ([id], [name], [item_type]) VALUES (@Id, @Name, '" + itemType + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Id", dbReader["id"]);
                    SQLiteParameter param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["item_value"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                // Temporary grants map grant_value to grant_name and grant_type through
                // GetNewType. access and ttl are copied as text with no conversion.
                colNames = "SELECT [id], [grant_value], [grant_type], [access], [ttl] FROM [tb_whitelisttempitem]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    itemType = GetNewType(dbReader["grant_type"].ToString());
                    sqlString = "INSERT INTO [tb_WhitelistTempItems] ([id], [grant_name], [grant_type], [access], [ttl]) VALUES (@Id, @Name, '" + itemType + "', @Access, @Ttl)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Id", dbReader["id"]);
                    insCommand.Parameters.AddWithValue("@Ttl", dbReader["ttl"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["grant_value"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("Access");
                    param1.Value = dbReader["access"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                // Download control and virus scanning rules are copied without rule_schedule,
                // because it is not selected from the old tables, so that column stays NULL for
                // them. The web filtering rules below do copy it.
                colNames = "SELECT [id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message] FROM [tb_dcrules]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    // id is UNIQUE NOT NULL in the new table, so a repeated id in tb_dcrules
                    // throws. A DBNull id becomes "" through ToString and is accepted once.
                    sqlString = "INSERT INTO [tb_DownloadControlPolicies] ([id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message]) VALUES (@Id, @Name, @Description, @Enabled, @Order, @NotifyUsers, @NotifyAdmins, @AdminMsg, @UserMsg)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Id", dbReader["id"].ToString());
                    insCommand.Parameters.AddWithValue("@Enabled", dbReader["enabled"].ToString());
                    // The order values are passed as raw objects so the numeric type reaches
                    // SQLite.
                    insCommand.Parameters.AddWithValue("@Order", dbReader["order"]);
                    insCommand.Parameters.AddWithValue("@NotifyUsers", dbReader["notify_users"].ToString());
                    insCommand.Parameters.AddWithValue("@NotifyAdmins", dbReader["notify_admins"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["name"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("Description");
                    param1.Value = dbReader["description"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("AdminMsg");
                    param1.Value = dbReader["admin_notification_message"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("UserMsg");
                    param1.Value = dbReader["user_notification_message"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message] FROM [tb_vsrules]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_VirusScanningPolicies] ([id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message]) VALUES (@Id, @Name, @Description, @Enabled, @Order, @NotifyUsers, @NotifyAdmins, @AdminMsg, @UserMsg)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Id", dbReader["id"].ToString());
                    insCommand.Parameters.AddWithValue("@Enabled", dbReader["enabled"].ToString());
                    insCommand.Parameters.AddWithValue("@Order", dbReader["order"]);
                    insCommand.Parameters.AddWithValue("@NotifyUsers", dbReader["notify_users"].ToString());
                    insCommand.Parameters.AddWithValue("@NotifyAdmins", dbReader["notify_admins"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["name"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("Description");
                    param1.Value = dbReader["description"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("AdminMsg");
                    param1.Value = dbReader["admin_notification_message"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("UserMsg");
                    param1.Value = dbReader["user_notification_message"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message], [rule_schedule] FROM [tb_scrules]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_WebFilteringPolicies] ([id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message], [rule_schedule]) VALUES (@Id, @Name, @Description, @Enabled, @Order, @NotifyUsers, @NotifyAdmins, @AdminMsg, @UserMsg, @Schedule)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Id", dbReader["id"].ToString());
                    insCommand.Parameters.AddWithValue("@Enabled", dbReader["enabled"].ToString());
                    insCommand.Parameters.AddWithValue("@Order", dbReader["order"]);
                    insCommand.Parameters.AddWithValue("@NotifyUsers", dbReader["notify_users"].ToString());
                    insCommand.Parameters.AddWithValue("@NotifyAdmins", dbReader["notify_admins"].ToString());
                    // rule_schedule is stored as text. SQLite does not enforce the NVARCHAR(168)
                    // length, so a longer value is kept whole.
                    insCommand.Parameters.AddWithValue("@Schedule", dbReader["rule_schedule"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["name"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("Description");
                    param1.Value = dbReader["description"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("AdminMsg");
                    param1.Value = dbReader["admin_notification_message"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("UserMsg");
                    param1.Value = dbReader["user_notification_message"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                // The old content_type column maps to contenttype. Parent ids are copied as text
                // so they match the policy ids copied above.
                colNames = "SELECT [parent_id], [content_type], [description], [action] FROM [tb_dcrule_contenttypes]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_DownloadControlPoliciesContentTypes] ([parent_id], [contenttype], [description], [action]) VALUES (@ParentId, @ContentType, @Description, @Action)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    insCommand.Parameters.AddWithValue("@Action", dbReader["action"]);
                    SQLiteParameter param1 = new SQLiteParameter("ContentType");
                    param1.Value = dbReader["content_type"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("Description");
                    param1.Value = dbReader["description"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                // av_bitdefender, av_kaspersky, av_norman and dcwindow are renamed to the use_*
                // and show_downloadcontrolwindow columns that InsertDefaults also writes.
                colNames = "SELECT [parent_id], [content_type], [description], [action], [av_bitdefender], [av_kaspersky], [av_norman], [dcwindow] FROM [tb_vsrule_contenttypes]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_VirusScanningPoliciesContentTypes] ([parent_id], [contenttype], [description], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES (@ParentId, @ContentType, @Description, @Action, @Bitdefender, @Kaspersky, @Norman, @DCWindow)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    insCommand.Parameters.AddWithValue("@Action", dbReader["action"]);
                    insCommand.Parameters.AddWithValue("@Bitdefender", dbReader["av_bitdefender"].ToString());
                    insCommand.Parameters.AddWithValue("@Kaspersky", dbReader["av_kaspersky"].ToString());
                    insCommand.Parameters.AddWithValue("@Norman", dbReader["av_norman"].ToString());
                    insCommand.Parameters.AddWithValue("@DCWindow", dbReader["dcwindow"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("ContentType");
                    param1.Value = dbReader["content_type"].ToString();
                    insCommand.Parameters.Add(param1);
                    param1 = new SQLiteParameter("Description");
                    param1.Value = dbReader["description"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                // file_type_id keeps its raw type, so copied rows refer to tb_FileTypes by the ids
                // the MDB used. Nothing checks that each id has a tb_FileTypes row.
                colNames = "SELECT [parent_id], [file_type_id], [action] FROM [tb_dcrule_filetypes]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES (@ParentId, @FileTypeId, @Action)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    insCommand.Parameters.AddWithValue("@FileTypeId", dbReader["file_type_id"]);
                    insCommand.Parameters.AddWithValue("@Action", dbReader["action"]);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [parent_id], [file_type_id], [action], [av_bitdefender], [av_kaspersky], [av_norman], [dcwindow] FROM [tb_vsrule_filetypes]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES (@ParentId, @FileTypeId, @Action, @Bitdefender, @Kaspersky, @Norman, @DCWindow)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    insCommand.Parameters.AddWithValue("@FileTypeId", dbReader["file_type_id"]);
                    insCommand.Parameters.AddWithValue("@Action", dbReader["action"]);
                    insCommand.Parameters.AddWithValue("@Bitdefender", dbReader["av_bitdefender"].ToString());
                    insCommand.Parameters.AddWithValue("@Kaspersky", dbReader["av_kaspersky"].ToString());
                    insCommand.Parameters.AddWithValue("@Norman", dbReader["av_norman"].ToString());
                    insCommand.Parameters.AddWithValue("@DCWindow", dbReader["dcwindow"].ToString());
                    insCommand.ExecuteNonQuery();
                }

                // The three notification tables are copied the same way: parent_id as text and the
                // address through a named parameter.
                colNames = "SELECT [parent_id], [email_address] FROM [tb_dcrule_notifications]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_DownloadControlPoliciesNotifications] ([parent_id], [email_address]) VALUES (@ParentId, @Email)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Email");
                    param1.Value = dbReader["email_address"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [parent_id], [email_address] FROM [tb_scrule_notifications]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_WebFilteringPoliciesNotifications] ([parent_id], [email_address]) VALUES (@ParentId, @Email)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Email");
                    param1.Value = dbReader["email_address"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [parent_id], [email_address] FROM [tb_vsrule_notifications]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_VirusScanningPoliciesNotifications] ([parent_id], [email_address]) VALUES (@ParentId, @Email)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Email");
                    param1.Value = dbReader["email_address"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                // The three user tables map item_type through GetNewType. For example, an MDB row
                // with code 1 becomes 'user' and code 2 becomes 'group'.
                colNames = "SELECT [parent_id], [item_value], [item_type] FROM [tb_dcrule_users]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    itemType = GetNewType(dbReader["item_type"].ToString());
                    sqlString = "INSERT INTO [tb_DownloadControlPoliciesUsers] ([parent_id], [name], [item_type]) VALUES (@ParentId, @Name, '" + itemType + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["item_value"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [parent_id], [item_value], [item_type] FROM [tb_scrule_users]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    itemType = GetNewType(dbReader["item_type"].ToString());
                    sqlString = "INSERT INTO [tb_WebFilteringPoliciesUsers] ([parent_id], [name], [item_type]) VALUES (@ParentId, @Name, '" + itemType + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["item_value"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                colNames = "SELECT [parent_id], [item_value], [item_type] FROM [tb_vsrule_users]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    itemType = GetNewType(dbReader["item_type"].ToString());
                    sqlString = "INSERT INTO [tb_VirusScanningPoliciesUsers] ([parent_id], [name], [item_type]) VALUES (@ParentId, @Name, '" + itemType + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    SQLiteParameter param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["item_value"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                // On this path the file type list comes entirely from the MDB. file_type is stored
                // as text like the ids InsertDefaults writes, and later steps append ids 32 to 47
                // to it.
                colNames = "SELECT [file_type], [content_type], [name], [description] FROM [tb_filetypes]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES (@FileType, @ContentType, @Name, @Description)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@FileType", dbReader["file_type"].ToString());
                    insCommand.Parameters.AddWithValue("@ContentType", dbReader["content_type"].ToString());
                    insCommand.Parameters.AddWithValue("@Name", dbReader["name"].ToString());
                    insCommand.Parameters.AddWithValue("@Description", dbReader["description"].ToString());
                    insCommand.ExecuteNonQuery();
                }

                // Only the first tb_general row matters in practice. Each row adds a full set of
                // four Config items.
                colNames = "SELECT [serial], [temp_rules_ttl], [cache_hours], [retain_days] FROM [tb_general]";
                // serial becomes Lic_Key, so the upgraded install keeps its stored key. A plain
                // upgrade later leaves it untouched, and a major upgrade replaces it only when
                // licKey is non-empty.
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Lic_Key', @Value)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Value", dbReader["serial"].ToString());
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('General_Temp_Whitelist_Hours', @Value)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Value", dbReader["temp_rules_ttl"].ToString());
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('General_Download_Cache_Hours', @Value)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Value", dbReader["cache_hours"].ToString());
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('General_Data_Retention_Days', @Value)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Value", dbReader["retain_days"].ToString());
                    insCommand.ExecuteNonQuery();
                }

                // Only the enabled flag, SQL address, database name and user are carried into
                // Config.
                colNames = "SELECT [enabled], [sqladdress], [dbname], [sqlusername] FROM [tb_reportpack]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    // The enabled value goes through Convert.ToBoolean like the antiphishing
                    // flags. Any non-boolean text here ends the copy in the same way.
                    newValue = GetStringFromBoolean(Convert.ToBoolean(dbReader["enabled"].ToString()));
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Reporting', '" + newValue + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Reporting_Sql_Server', @Address)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    SQLiteParameter param1 = new SQLiteParameter("Address");
                    param1.Value = dbReader["sqladdress"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Reporting_Sql_Database', @DBName)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    param1 = new SQLiteParameter("DBName");
                    param1.Value = dbReader["dbname"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Reporting_Sql_User', @Name)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    param1 = new SQLiteParameter("Name");
                    param1.Value = dbReader["sqlusername"].ToString();
                    insCommand.Parameters.Add(param1);
                    insCommand.ExecuteNonQuery();
                }

                // Each row's categories text goes unchanged into the single category column.
                // Action and priority are passed as raw reader values.
                colNames = "SELECT [parent_id], [categories], [action], [priority] FROM [tb_scrule_categories]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    sqlString = "INSERT INTO [tb_WebFilteringPoliciesCategories] ([parent_id], [category], [action], [priority]) VALUES (@ParentId, @Category, @Action, @Priority)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@ParentId", dbReader["parent_id"].ToString());
                    insCommand.Parameters.AddWithValue("@Category", dbReader["categories"].ToString());
                    insCommand.Parameters.AddWithValue("@Action", dbReader["action"]);
                    insCommand.Parameters.AddWithValue("@Priority", dbReader["priority"]);
                    insCommand.ExecuteNonQuery();
                }

                // These four Webgrade items mirror the defaults; only Webgrade_Online_Lookup has
                // no counterpart on this path.
                colNames = "SELECT [check_hours], [check_for_updates], [notify_updates_successful], [enabled] FROM [tb_webfiltering]";
                condCommand = new OleDbCommand(colNames, dbConn);
                dbReader = condCommand.ExecuteReader();
                while (dbReader.Read())
                {
                    newValue = GetStringFromBoolean(Convert.ToBoolean(dbReader["enabled"].ToString()));
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Webgrade_Database', '" + newValue + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.ExecuteNonQuery();

                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Webgrade_Update_Check_Hours', @Hours)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Hours", dbReader["check_hours"].ToString());
                    insCommand.ExecuteNonQuery();

                    newValue = GetStringFromBoolean(Convert.ToBoolean(dbReader["notify_updates_successful"].ToString()));
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Webgrade_Update_Success_Notifications', '" + newValue + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.ExecuteNonQuery();

                    newValue = GetStringFromBoolean(Convert.ToBoolean(dbReader["check_for_updates"].ToString()));
                    sqlString = "INSERT INTO [Config] ([Item], [Value]) VALUES ('Webgrade_Auto_Updates', '" + newValue + "')";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.ExecuteNonQuery();
                }
                // Closing here only ends the OLE DB side early, since the using block would close
                // it anyway. The SQLite connection stays open for the upgrade steps that follow in
                // the constructor.
                dbConn.Close();
            }
        }

        /// <summary>
        /// Inserts the installation values into the DB
        /// </summary>
        /// <param name="licKey"></param>
        /// <param name="smtpServer"></param>
        /// <param name="smtpPort"></param>
        /// <param name="emailTo"></param>
        /// <param name="emailFrom"></param>
        /// <param name="conn"></param>
        private void InsertInstallationValuesToDB(string licKey, string smtpServer, string smtpPort, string emailTo, string emailFrom, SQLiteConnection conn, string version, string build, string ipusers)
        {
            // Applies the installer's values on a plain install, skipping any value that is an
            // empty string. Every value goes through a parameter, so a key or address containing
            // quotes is stored as typed.
            string sqlString = "";
            SQLiteCommand insCommand;

            // An empty value means "keep the default". The UPDATE changes only rows that exist, so
            // a missing Item is never created here.
            if (licKey != "")
            {
                sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Lic_Key'";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.Parameters.AddWithValue("@Value", licKey);
                insCommand.ExecuteNonQuery();
            }
            if (smtpServer != "")
            {
                sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Notifications_Smtp_Server'";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.Parameters.AddWithValue("@Value", smtpServer);
                insCommand.ExecuteNonQuery();
            }
            if (smtpPort != "")
            {
                sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Notifications_Smtp_Port'";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.Parameters.AddWithValue("@Value", smtpPort);
                insCommand.ExecuteNonQuery();
            }
            if (emailFrom != "")
            {
                // emailFrom becomes Notifications_Email_Address, the item the MDB path fills from
                // the sender column.
                sqlString = "UPDATE [config] SET [Value]=@Email WHERE [Item]='Notifications_Email_Address'";
                insCommand = new SQLiteCommand(sqlString, conn);
                SQLiteParameter param1 = new SQLiteParameter("Email");
                param1.Value = emailFrom;
                insCommand.Parameters.Add(param1);
                insCommand.ExecuteNonQuery();
            }
            // The recipient is added only if not already listed, so rerunning the install does not
            // duplicate it.
            if (emailTo != "" && CheckIfValueExists(conn, "tb_NotificationEmailList", emailTo, "email_address") == 0)
            {
                sqlString = "INSERT INTO [tb_NotificationEmailList] ([email_address]) VALUES (@Email)";
                insCommand = new SQLiteCommand(sqlString, conn);
                SQLiteParameter param1 = new SQLiteParameter("Email");
                param1.Value = emailTo;
                insCommand.Parameters.Add(param1);
                insCommand.ExecuteNonQuery();
            }
            #region VERSION_BUILD
            // Version and Version_Build are only updated here, never inserted. On a fresh install
            // both rows exist from InsertDefaults, and InsertVersionBuild has already written them
            // in every upgrade step that ran.
            if (version != "")
            {
                sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Version'";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.Parameters.AddWithValue("@Value", version);
                insCommand.ExecuteNonQuery();
            }
            if (build != "")
            {
                sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Version_Build'";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.Parameters.AddWithValue("@Value", build);
                insCommand.ExecuteNonQuery();
            }
            #endregion VERSION_BUILD

            if (ipusers != "")
            {
                string itemType = "ip";
                foreach (string item in ipusers.Split(';'))
                {
                    if (!item.Equals("127.0.0.1"))
                    {
                        // A trailing or doubled semicolon yields empty or blank pieces, which this
                        // test drops.
                        if (!item.Trim().Equals(""))
                        {
                            // The lookup ignores item_type, so a name already listed as a user is
                            // not added again as an ip, and the reverse.
                            if (CheckIfValueExists(conn, "tb_AdministrativeAccessControl", item, "name") == 0)
                            {
                                // IPValid decides the item_type: a dotted IPv4 address becomes
                                // 'ip', and any other text becomes 'user'.
                                if (IPValid(item))
                                {
                                    itemType = "ip";
                                }
                                else
                                {
                                    itemType = "user";
                                }

                                // itemType is one of two fixed words, so pasting it between quotes
                                // keeps the SQL valid; the name itself goes through @Name.
                                sqlString = "INSERT INTO [tb_AdministrativeAccessControl] ([name], [item_type]) VALUES (@Name, '" + itemType + "')";
                                insCommand = new SQLiteCommand(sqlString, conn);
                                SQLiteParameter param1 = new SQLiteParameter("Name");
                                param1.Value = item;
                                insCommand.Parameters.Add(param1);
                                insCommand.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks if a value exists in a table
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="tableName"></param>
        /// <param name="value"></param>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private int CheckIfValueExists(SQLiteConnection conn, string tableName, string value, string columnName)
        {
            // Table and column names are concatenated, so callers must pass fixed identifiers.
            // Only the value is parameterised.
            string sqlString = "SELECT COUNT(" + columnName + ") FROM " + tableName + " WHERE " + columnName + " = @Value;";
            SQLiteCommand condCommand = new SQLiteCommand(sqlString, conn);
            condCommand.Parameters.AddWithValue("@Value", value);
            // COUNT comes back as a 64-bit integer and is narrowed with Convert.ToInt32. Every
            // caller only tests the result for 0.
            return Convert.ToInt32(condCommand.ExecuteScalar());
        }

        /// <summary>
        /// Get string value from a boolean
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string GetStringFromBoolean(bool value)
        {
            // Produces the Config wording for flags: true gives "Enabled" and false gives
            // "Disabled", matching the words InsertDefaults writes.
            string retVal = "";
            if (value) { retVal = "Enabled"; }
            else { retVal = "Disabled"; }
            return retVal;
        }

        #region MAJOR_UPGRADE
        /// <summary>
        ///Updates the DB for a major upgrade, which means Version and Version_Build must be updated 
        /// </summary>
        /// <param name="version"></param>
        /// <param name="build"></param>
        /// <param name="conn"></param>
        private void UpdateForMajorUpgrade(string version, string build, string licKey, SQLiteConnection conn)
        {
            // Each of the three items is touched only when its argument is non-empty, so passing
            // "" for licKey keeps the stored key.
            string sqlString = "";
            SQLiteCommand insCommand;

            if (licKey != "")
            {
                sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Lic_Key'";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.Parameters.AddWithValue("@Value", licKey);
                insCommand.ExecuteNonQuery();
            }
            if (version != "")
            {
                sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Version'";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.Parameters.AddWithValue("@Value", version);
                insCommand.ExecuteNonQuery();
            }
            if (build != "")
            {
                // Unlike InsertVersionBuild, this only updates Version_Build. A database without
                // that row gets no build recorded here, unless an upgrade step above already
                // inserted it.
                sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Version_Build'";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.Parameters.AddWithValue("@Value", build);
                insCommand.ExecuteNonQuery();
            }
        }
        #endregion MAJOR_UPGRADE

        #region VERSION_BUILD
        /// <summary>
        /// Inserts/updates the version and build in the DB - for an upgrade
        /// </summary>
        /// <param name="version"></param>
        /// <param name="build"></param>
        /// <param name="conn"></param>
        private void InsertVersionBuild(string version, string build, SQLiteConnection conn)
        {
            // Runs once per upgrade step that runs and again at the end of a plain upgrade, so it
            // must give the same result however often it runs. Updating Version and upserting
            // Version_Build both do.
            string sqlString = "";
            SQLiteCommand insCommand;
            if (version != "")
            {
                // Version is updated but never inserted. An MDB-filled database has no Version
                // row, so the version is not stored there.
                sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Version'";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.Parameters.AddWithValue("@Value", version);
                insCommand.ExecuteNonQuery();
            }
            if (build != "")
            {
                // Example: on a database with no Version_Build row, the first call counts 0 and
                // inserts it. Every later call in the same run counts 1 and updates it.
                sqlString = "SELECT COUNT(*) FROM [config] WHERE [Item] = 'Version_Build'";
                insCommand = new SQLiteCommand(sqlString, conn);
                // COUNT(*) comes back from SQLite as Int64, which the cast requires.
                Int64 count = (Int64)insCommand.ExecuteScalar();
                // Version_Build is upserted because databases from before it existed have no row.
                // Version is only updated, so it must already exist.
                if (count > 0)
                {
                    sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='Version_Build'";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Value", build);
                    insCommand.ExecuteNonQuery();
                }
                else
                {
                    sqlString = "INSERT INTO [config] ([Item], [Value]) VALUES ('Version_Build', @Value)";
                    insCommand = new SQLiteCommand(sqlString, conn);
                    insCommand.Parameters.AddWithValue("@Value", build);
                    insCommand.ExecuteNonQuery();
                }
            }
        }
        #endregion VERSION_BUILD

        /// <summary>
        /// Public and static, so it needs no instance. InsertInstallationValuesToDB uses it to
        /// choose between 'ip' and 'user' for each admin entry.
        /// </summary>
        public static bool IPValid(string p_sIPAddress)
        {
            // 
            // Test for IPV4 ("DottedQuad") type addresses 
            // This does not verify "pingability" or that it is assigned to anything in particular.
            Regex testRegEx = new Regex(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
            return testRegEx.IsMatch(p_sIPAddress.Trim());
        }

        /// <summary>
        /// Updates the DB Version
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="dbVersion"></param>
        public void UpdateDBVersion(SQLiteConnection conn, string dbVersion)
        { 
            // Only an existing DB_Version row is updated. With no such row the version stays unset
            // and GetDBVersion keeps returning 0.
            string sqlString = "UPDATE [config] SET [Value]=@Value WHERE [Item]='DB_Version'";
            SQLiteCommand insCommand = new SQLiteCommand(sqlString, conn);
            insCommand.Parameters.AddWithValue("@Value", dbVersion);
            // The value is stored as text, for example "20120803". GetDBVersion parses it back
            // with Convert.ToInt32 on the next run.
            insCommand.ExecuteNonQuery();
        }
        #endregion SupportMethods

        /// <summary>
        /// Upgrades DB to version 2012 01 01
        /// </summary>
        /// <param name="conn"></param>
        public void UpgradeTo20120101(SQLiteConnection conn)
        {
            //permanent whitelist
            try
            {
                // Twelve wildcard site patterns are appended to the permanent whitelist. name has
                // no UNIQUE constraint and id is AUTOINCREMENT, so these inserts do not fail on a
                // repeat. Only the DB_Version bump to 20120101 keeps this step from running twice.
                string insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.teamviewer.com', 'site')";
                SQLiteCommand command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.dyngate.com', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.remote-agent-uk.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.remote-agent-us.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.remote-agent-ie.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.remote-agent-fr.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.remote-agent-au.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.rmm-uk.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.rmm-us.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.rmm-eu.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.rmm.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
                insCommand = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.mav.rmm.example', 'site')";
                command = new SQLiteCommand(insCommand, conn);
                command.ExecuteNonQuery();
            }
            catch
            {
                //already there
            }
        }

        /// <summary>
        /// Upgrades DB to version 20110527
        /// </summary>
        /// <param name="conn"></param>
        public void UpgradeTo20110527(SQLiteConnection conn)
        {
            // One try covers the whole step. A failure partway through leaves the rows already
            // written, and the rest of the step is skipped. A second run fails at the first
            // duplicate-prone statement or the first CREATE TABLE.
            try
            {
                //************************************
                //*************POLICIES***************
                //************************************

                //read all policies ids from download control and virus scanning policies
                string sql = "SELECT id FROM tb_DownloadControlPolicies";
                // All download control policy ids are read first, so the new file types reach
                // every policy present, whether it came from InsertDefaults or the MDB copy.
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                SQLiteDataReader rd = cmd.ExecuteReader();
                string insFT, DCId;
                SQLiteCommand ins;
                int x;

                // Example on a fresh database: the two default download control policies each get
                // ids 32 to 43, 24 rows in all, and the single virus scanning policy below gets 12
                // more.
                while (rd.Read())
                {
                    DCId = rd["id"].ToString();
                    // File types 32–43 (12 ids) are added to every existing policy with action 0,
                    // matching the tb_FileTypes rows inserted below.
                    for (int i = 32; i < 44; i++)
                    {
                        // i is an int pasted into the text, so the SQL holds a literal number;
                        // only the parent id is parameterised.
                        insFT = "INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) VALUES (@ParentId, " + i + ", 0)";
                        ins = new SQLiteCommand(insFT, conn);
                        ins.Parameters.AddWithValue("@ParentId", DCId);
                        ins.ExecuteNonQuery();
                    }
                }
                // The reader must be closed before the next ExecuteReader reuses rd and cmd.
                rd.Close();

                sql = "SELECT id FROM tb_VirusScanningPolicies";
                cmd = new SQLiteCommand(sql, conn);
                rd = cmd.ExecuteReader();
                string VSId;

                while (rd.Read())
                {
                    VSId = rd["id"].ToString();
                    for (int i = 32; i < 44; i++)
                    {
                        // New virus scanning rows start with action 0 and all four flags 'False',
                        // the same off state InsertDefaults uses for most ids.
                        insFT = "INSERT INTO [tb_VirusScanningPoliciesFileTypes] ([parent_id], [filetype_id], [action], [use_bitdefender], [use_kaspersky], [use_norman], [show_downloadcontrolwindow]) VALUES (@ParentId, " + i + ", 0, 'False', 'False', 'False', 'False')";
                        ins = new SQLiteCommand(insFT, conn);
                        ins.Parameters.AddWithValue("@ParentId", VSId);
                        ins.ExecuteNonQuery();
                    }
                }
                rd.Close();

                //************************************
                //**************FILE TYPES************
                //************************************

                //Silverlight
                sql = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('32', '', 'Silverlight', 'Silverlight')";
                // Ids 32 to 36 are inserted as quoted text and 37 to 43 below as bare numbers.
                // tb_FileTypes.filetype_id has text affinity, so all of them end up stored as
                // text.
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                //Yahoo! Messenger
                sql = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('33', '', 'Yahoo', 'Yahoo! Messenger')";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                //Google Talk
                sql = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('34', '', 'Gmail', 'Gmail Chat/GTalk')";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                //Facebook Chat
                sql = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('35', '', 'Facebook', 'Facebook Chat')";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                //Online Protals
                sql = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description]) VALUES ('36', '', 'Portals', 'Online Portals')";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                //Streaming Media add-on types
                string[] NAMES = { "Streaming Media", "Image and Video Search", "iTunes", "QuickTime", "Winamp", "Windows Media Player", "Generic Stream" };
                // NAMES and DESC are parallel arrays read with the same index. Both must keep
                // seven entries so that ids 37 to 43 line up with the right name and description.
                string[] DESC = { "Streaming Media", "Image and Video Search", "iTunes", "QuickTime", "Winamp", "Windows Media Player", "Generic Site Streams (YouTube, Vimeo, MetaCafe, etc.)" };
                // Ids run from 37 to 43: 37 + index for the seven names.
                x = 37;
                for(int i=0; i<NAMES.Length; i++)
                {
                    // Names and descriptions are pasted into quotes, so none of them may contain a
                    // single quote.
                    sql = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description])  VALUES ("+(i+x)+", '', '"+NAMES[i]+"', '"+DESC[i]+"')";
                    cmd = new SQLiteCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }

                //************************************
                //************STREAMING MEDIA*************
                //************************************
                //tb_StreamingMediaPolicies
                sql = "CREATE TABLE [tb_StreamingMediaPolicies] ([id] NVARCHAR(50)  UNIQUE NOT NULL, [name] NVARCHAR(50)  NULL, [description] NVARCHAR(255) NULL, [enabled] NVARCHAR(10)  NULL, [order] INTEGER  NULL, [notify_users] NVARCHAR(10)  NULL, [notify_admins] NVARCHAR(10)  NULL, [admin_notification_message] TEXT  NULL, [user_notification_message] TEXT  NULL, [rule_schedule] NVARCHAR(168)  NULL)";
                // The streaming media tables follow the same layout as the other policy families:
                // a policy table, users and notifications, Actions in place of FileTypes, and
                // separate Included and Excluded URL tables.
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                // The default streaming policy has order 0 and a fixed id, which the Actions and
                // Users rows below reuse as parent_id.
                sql = "INSERT INTO [tb_StreamingMediaPolicies] ([id], [name], [description], [enabled], [order], [notify_users], [notify_admins], [admin_notification_message], [user_notification_message], [rule_schedule]) VALUES ('825D2867-1816-4D73-9CBE-B88D1FB9A1BD', 'Default Streaming Media Policy', 'This is the Default Streaming Media Policy', 'True', 0, 'False', 'False', 'LANDETRO WebMonitor has blocked access to download streaming media related content', 'Your download has been blocked. The content breaches a LANDETRO WebMonitor streaming media policy.', '111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111111')";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                //tb_StreamingMediaPoliciesActions
                sql = "CREATE TABLE [tb_StreamingMediaPoliciesActions] ([parent_id] nvarchar(50),[mediatype_id] integer,[action] integer,[stream_classification] INTEGER)";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                // Media types 37–38 get classification 1, 39–42 get 2, and 43 (Generic Stream)
                // gets 3.
                for (int i = 37; i < 44; i++)
                {
                    // Example: i = 40 builds VALUES ( '…', 40, 0, 2); the classification digit is
                    // appended before the closing parenthesis.
                    sql = "INSERT INTO [tb_StreamingMediaPoliciesActions] ([parent_id], [mediatype_id], [action], [stream_classification])  VALUES ( '825D2867-1816-4D73-9CBE-B88D1FB9A1BD', "+i+", 0, ";
                    if (i >= 37 && i <= 38)
                    {
                        sql += "1";
                    }
                    else if (i >= 39 && i <= 42)
                    {
                        sql += "2";
                    }
                    else
                    {
                        sql += "3";
                    }
                    sql += ")";
                    cmd = new SQLiteCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }

                //tb_StreamingMediaPoliciesExcluded
                sql = "CREATE TABLE [tb_StreamingMediaPoliciesExcluded] ([ruleID] TEXT NULL, [url] TEXT NULL)";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                //tb_StreamingMediaPoliciesIncluded
                sql = "CREATE TABLE [tb_StreamingMediaPoliciesIncluded] ([ruleID] TEXT NULL, [url] TEXT NULL)";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                //tb_StreamingMediaPoliciesNotifications
                sql = "CREATE TABLE [tb_StreamingMediaPoliciesNotifications] (parent_id nvarchar(50), email_address nvarchar(100))";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                //tb_StreamingMediaPoliciesUsers
                sql = "CREATE TABLE [tb_StreamingMediaPoliciesUsers] ([parent_id] NVARCHAR(50) NULL, [name] NVARCHAR(50) NULL, [item_type] NVARCHAR(50)  NULL)";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                sql = "INSERT INTO [tb_StreamingMediaPoliciesUsers] ([parent_id], [name], [item_type]) VALUES ('825D2867-1816-4D73-9CBE-B88D1FB9A1BD', 'allusers', 'user')";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();
                
                //tb_Config - Streaming Media / Instant Messaging
                string[] STREAMING = new string[] { "StreamingMedia_Check_For_Updates","StreamingMedia_Check_Hours","StreamingMedia_Update_Success_Notifications","InstantMessaging_Check_For_Updates","InstantMessaging_Check_Hours","InstantMessaging_Update_Success_Notifications"};
                // STREAMING and VALS pair by index. Both Check_Hours items get "24" and the other
                // four get "Enabled".
                string[] VALS = new string[] { "Enabled", "24", "Enabled", "Enabled", "24", "Enabled" };
                for (int i = 0; i < STREAMING.Length; i++)
                {
                    sql = "INSERT INTO [Config] ([Item], [Value]) "+
                        " VALUES ('"+STREAMING[i]+"', '" +VALS[i]+"')";
                    cmd = new SQLiteCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }

                //tb_Config - ThreatTrack
                string[] THREATTRACK = new string[] { 
                    "ThreatTrack",
                    "ThreatTrack_Check_For_Updates",
                    "ThreatTrack_Check_Hours",
                    "ThreatTrack_Update_Success_Notifications",
                    "ThreatTrack_Notify_Users",
                    "ThreatTrack_Notify_Admins",
                    "ThreatTrack_Admin_Notification_Message",
                    "ThreatTrack_User_Notification_Message" };
                // The eight item names and eight values pair by index. Check_Hours is "1", the two
                // notify items are "Disabled", and the two messages contain no single quote, which
                // the concatenated SQL needs.
                string[] THREATTRACKVALS = new string[] { 
                    "Enabled",
                    "Enabled",
                    "1",
                    "Enabled",
                    "Disabled",
                    "Disabled",
                    "LANDETRO WebMonitor blocked access to a known ThreatTrack site.",
                    "LANDETRO WebMonitor protected you from accessing a known ThreatTrack site." };
                for (int i = 0; i < THREATTRACK.Length; i++)
                {
                    sql = "INSERT INTO [Config] ([Item], [Value]) " +
                        " VALUES ('" + THREATTRACK[i] + "', '" + THREATTRACKVALS[i] + "')";
                    cmd = new SQLiteCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }

                //tb_ThreatTrackNotifications
                sql = "CREATE TABLE [tb_ThreatTrackNotifications] ([parent_id] NVARCHAR(50)  NULL, [email_address] NVARCHAR(100) NULL)";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                //Web Categorization new fields
                sql = "ALTER TABLE [tb_WebFilteringPolicies] ADD COLUMN [reputation_enabled] NVARCHAR(10) DEFAULT False";
                // The default is the bare word False. SQLite takes it as a string literal because
                // no column of that name exists in the context of the default.
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

                // ADD COLUMN gives every existing policy row the default, so current web filtering
                // policies get reputation_index 40 without an UPDATE. The ALTER throws if the
                // column already exists.
                sql = "ALTER TABLE [tb_WebFilteringPolicies] ADD COLUMN [reputation_index] INTEGER DEFAULT 40";
                cmd = new SQLiteCommand(sql, conn);
                cmd.ExecuteNonQuery();

            }
            catch
            {
                //database already upgraded - no changes were made
            }
        }

        /// <summary>
        /// Upgrades the DB to Version 20100412
        /// </summary>
        /// <param name="conn"></param>
        public void UpgradeTo20100412(SQLiteConnection conn)
        { 
            // The two parts have separate try blocks, so an existing browsing-policy table does
            // not stop the whitelist insert.
            string sqlString;
            SQLiteCommand insCommand;

            //tb_BrowsingPolicies
            try
            {
                // The five tables are created as one batch. If the first already exists, none of
                // the following ones are attempted.
                sqlString = "CREATE TABLE [tb_BrowsingPolicies] ([id] NVARCHAR(50)  UNIQUE NOT NULL, [name] NVARCHAR(50)  NULL, [description] NVARCHAR(255)  NULL, [enabled] NVARCHAR(10)  NULL, [order] INTEGER  NULL, [notify_users] NVARCHAR(10)  NULL, [notify_admins] NVARCHAR(10)  NULL, [admin_notification_message] TEXT  NULL, [user_notification_message] TEXT  NULL, [bw_threshold] integer, [time_threshold] integer, [period] nvarchar(20));";
                sqlString += "CREATE TABLE [tb_BrowsingPoliciesCategories]([parent_id] nvarchar(50), [type] nvarchar(50), [cat_url] nvarchar(255));";
                sqlString += "CREATE TABLE [tb_BrowsingPoliciesExcludedSites]([parent_id] nvarchar(50), [url] nvarchar(255));";
                sqlString += "CREATE TABLE [tb_BrowsingPoliciesNotifications]([parent_id] nvarchar(50), [email_address] nvarchar(100));";
                sqlString += "CREATE TABLE [tb_BrowsingPoliciesUsers] ([parent_id] NVARCHAR(50)  NULL, [name] NVARCHAR(50)  NULL, [item_type] NVARCHAR(50)  NULL );";

                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.ExecuteNonQuery();

            }
            catch
            {
                //already exists
            }

            //new whitelist item
            try
            {
                // Nothing checks for an existing row, and name is not unique. The pattern is added
                // whenever this runs, and the catch only matters for other failures, such as a
                // missing table.
                sqlString = "INSERT INTO [tb_WhitelistPermItems] ([name], [item_type]) VALUES ('*.security-vendor.example', 'site')";
                insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.ExecuteNonQuery();
            }
            catch
            {
                //already exists
            }
        }        

        /// <summary>
        /// Upgrade DB to version 2012 08 03
        /// </summary>
        /// <param name="conn"></param>
        public void UpgradeTo20120803(SQLiteConnection conn)
        {
            // One try covers the file type inserts, the social-control pass and the rename. Any
            // failure skips what follows it and is swallowed here.
            try
            {
                string insFT;
                // NAMES and DESC pair by index. Four entries give ids 44 to 47, computed as 44
                // plus the index.
                string[] NAMES = { "Facebook Apps", "Google Plus", "Twitter", "Social Other"};
                string[] DESC = { "Facebook Apps", "Google Plus", "Twitter", "Social Other (LinkedIn, etc.)"};
                int x = 44;
                for (int i = 0; i < NAMES.Length; i++)
                {
                    // Ids 44–47 are created here. UpdateSocialControlEntries then attaches them
                    // only to policies that lack them.
                    insFT = "INSERT INTO [tb_FileTypes] ([filetype_id], [contenttype], [name], [description])  VALUES (" + (i + x) + ", '', '" + NAMES[i] + "', '" + DESC[i] + "')";
                    // On a fresh database the IM / Social policy already holds rows for ids 44 to
                    // 47 from InsertDefaults, but tb_FileTypes only gets its 44 to 47 rows here.
                    SQLiteCommand cmd = new SQLiteCommand(insFT, conn);
                    cmd.ExecuteNonQuery();
                }

                // This must run after the file types exist, and before the rename, which the try
                // block would skip if this throws.
                UpdateSocialControlEntries(conn);

                // The rename writes the same name InsertDefaults uses, so a fresh database sees no
                // change. On an MDB-filled database no policy has this id unless the MDB held it,
                // and the UPDATE then affects no row.
                string id = "A661C127-84AB-4b1d-9C6B-F2179BB0DA16";
                string name = "Default IM / Social Control Policy";

                // The id and name are fixed literals without quotes, so concatenation keeps the
                // SQL valid.
                string sqlString = "UPDATE [tb_DownloadControlPolicies] SET [name]='" + name + "' WHERE [id]='" + id + "'";
                SQLiteCommand insCommand = new SQLiteCommand(sqlString, conn);
                insCommand.ExecuteNonQuery();
            }
            catch {
            }
        }

        /// <summary>
        /// Adds the RemoteFilteringFileVersion Config item with value '1'. The using block disposes
        /// the command even when the insert throws, and the catch hides the error.
        /// </summary>
        public void UpgradeTo20130131(SQLiteConnection conn)
        {
            try
            {
                // Inserted without a duplicate check, so running this step twice leaves two
                // RemoteFilteringFileVersion rows.
                string insert = "INSERT INTO [Config] ([Item], [Value]) VALUES ('RemoteFilteringFileVersion', '1')";
                using (SQLiteCommand dbCommand = new SQLiteCommand(insert, conn))
                {
                    dbCommand.ExecuteNonQuery();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Public, and called from UpgradeTo20120803 once ids 44 to 47 exist in tb_FileTypes. It
        /// adds those ids with action 0 to each qualifying download control policy that lacks them.
        /// </summary>
        public void UpdateSocialControlEntries(SQLiteConnection connection)
        {
            // All inserts run in one transaction and commit only after every policy is handled. An
            // exception before Commit leaves none of the rows in place, and the caller's catch
            // swallows it.
            using (SQLiteTransaction transaction = connection.BeginTransaction())
            {
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // Picks Download Control policies with an order of 10000 or more (the default
                    // IM / Social policy is seeded with 10000) that hold at least one file type
                    // outside 44–47. GROUP BY parent_id yields one row per policy, so each gets
                    // the four new types only once.
                    string sql = @"SELECT parent_id, filetype_id, action FROM [tb_DownloadControlPoliciesFileTypes] INNER JOIN[tb_DownloadControlPolicies] ON tb_DownloadControlPolicies.id =  tb_DownloadControlPoliciesFileTypes.parent_id WHERE [filetype_id]!= 44 AND [filetype_id] != 45 AND [filetype_id] != 46 AND [filetype_id] != 47 AND [order] >= 10000 GROUP BY parent_id";

                    command.CommandText = sql;
                    command.Transaction = transaction;

                    // The reader stays open while inserts run on the same connection inside the
                    // same transaction, which SQLite allows.
                    SQLiteDataReader reader = command.ExecuteReader();

                    // With no rows, no order-10000 policy qualifies, and the transaction commits
                    // with nothing written.
                    if (reader.HasRows)
                    {
                        while (reader.Read())
                        {
                            // filetype and action are read but not used; only the parent id drives
                            // the inserts.
                            string parent = reader.GetString(0);
                            // Under GROUP BY parent_id, SQLite takes filetype_id and action from
                            // one arbitrary row of each group.
                            int filetype = reader.GetInt32(1);
                            int action = reader.GetInt32(2);
                            #region modifying download policy with custom file types
                            // Example: the default IM / Social policy already has ids 44 to 47, so
                            // all four inserts are skipped. An order-10000 policy copied from the
                            // MDB with only ids 0 to 31 gains four rows.
                            List<int> newTypes = new List<int>() { 44, 45, 46, 47 };
                    
                            foreach (int i in newTypes)
                            {
                                using (SQLiteCommand insertCommand = connection.CreateCommand())
                                {
                                    // INSERT with SELECT and WHERE NOT EXISTS inserts zero or one
                                    // row, so running this method again adds nothing for a policy
                                    // that already has the id.
                                    insertCommand.CommandText = @"INSERT INTO [tb_DownloadControlPoliciesFileTypes] ([parent_id], [filetype_id], [action]) SELECT @ParentId, @FileTypeId, 0 WHERE NOT EXISTS (SELECT 1 FROM [tb_DownloadControlPoliciesFileTypes] WHERE [parent_id] = @ParentId AND [filetype_id] = @FileTypeId)";
                                    insertCommand.Parameters.AddWithValue("@ParentId", parent);
                                    insertCommand.Parameters.AddWithValue("@FileTypeId", i);
                                    insertCommand.Transaction = transaction;
                                    insertCommand.ExecuteNonQuery();
                                }    
                            }
                            #endregion                        
                        }
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Strips surrounding braces from id, parent_id and ruleid values. The tables are found
        /// through sqlite_master by their CREATE text instead of a fixed list, so tables added by
        /// earlier steps are included. It runs once, in the 20120207 block.
        /// </summary>
        private void SanitizeDBGuids(SQLiteConnection connection)
        {
            // Example for the first pass: tb_DownloadControlPolicies qualifies because its text
            // contains [id] and none of the excluded names. tb_FileTypes does not qualify, because
            // its text contains filetype_id.
            try
            {
                // The three passes share one transaction. A failure outside the per-table catches
                // abandons the whole transaction, and the outer catch hides it.
                using (SQLiteTransaction transaction = connection.BeginTransaction())
                {

                    // The doubled braces are escapes for string.Format, so the SQL gets '{}' and
                    // '{%}'. Trimming turns "{ABC}" into "ABC", and only values that start with
                    // "{" and end with "}" are touched.
                    this.UpdateValues(connection, transaction, @"SELECT name FROM sqlite_master WHERE type='table' AND sql like '%id%' AND not sql like '%parent_id%' AND not sql like '%ruleid%' AND not sql like '%filetype_id%'", @"UPDATE {0} SET id = trim(id, '{{}}') WHERE id like '{{%}}'");
                    // The LIKE filter on sqlite_master is case-insensitive for ASCII, so this
                    // matches both "parent_id" and "[parent_id]" in the stored CREATE text.
                    this.UpdateValues(connection, transaction, @"SELECT name FROM sqlite_master WHERE type='table' AND sql like '%parent_id%'", @"UPDATE {0} SET parent_id = trim(parent_id, '{{}}') WHERE parent_id like '{{%}}'");
                    // "ruleid" also matches "ruleID" columns such as scrule_allowed and
                    // tb_StreamingMediaPoliciesExcluded.
                    this.UpdateValues(connection, transaction, @"SELECT name FROM sqlite_master WHERE type='table' AND sql like '%ruleid%'", @"UPDATE {0} SET ruleid = trim(ruleid, '{{}}') WHERE ruleid like '{{%}}'");

                    // Commit is reached even when single tables failed, because UpdateValues
                    // swallows those errors. Only a failure of BeginTransaction or Commit itself
                    // reaches the outer catch.
                    transaction.Commit();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs the retrieve query inside the given transaction. For each table name it returns,
        /// the name is formatted into the update text and executed. Per-table errors and errors of
        /// the query itself are both swallowed, so the caller cannot tell whether anything changed.
        /// </summary>
        private void UpdateValues(SQLiteConnection connection, SQLiteTransaction transaction, string retreiveCommandText, string updateCommandText)
        {
            try
            {
                using (SQLiteCommand retreiveCommand = connection.CreateCommand())
                {
                    retreiveCommand.CommandText = retreiveCommandText;
                    retreiveCommand.Transaction = transaction;

                    // The reader over sqlite_master stays open while the UPDATEs run on the same
                    // connection. The updates change rows, not schema, so the list being read
                    // stays the same.
                    SQLiteDataReader reader = retreiveCommand.ExecuteReader();

                    while (reader.Read())
                    {
                        // A failing table is skipped so the remaining tables are still processed
                        // within the same transaction.
                        try
                        {
                            // Column 0 is the table name, the only column each retrieve query
                            // selects.
                            string tableName = reader[0].ToString();

                            using (SQLiteCommand updateCommand = connection.CreateCommand())
                            {
                                // The table name comes from sqlite_master and is pasted in
                                // unquoted. It must not need quoting, and {0} is the only format
                                // slot.
                                updateCommand.CommandText = string.Format(updateCommandText, tableName);
                                updateCommand.Transaction = transaction;
                                updateCommand.ExecuteNonQuery();
                            }
                        }
                        catch
                        {
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
