/*
 * Reads the statistics page size from a configuration database once and caches it in a static
 * field, and talks to a DBCore object in another process over IPC to reload plugin settings or to
 * set or read a SQL Server password. Each IPC method creates a fresh IpcClientChannel, registers
 * it through ChannelHelper, gets a remote proxy at the fixed ipc URL, and makes its calls. Any
 * exception is logged and swallowed, and the channel is unregistered in finally, so a failed call
 * does not leave it registered.
 */
using LANDETRO.WebMonitor.DataFactory.Base;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using LANDETRO.WebMonitor.Common;
using System;
using System.IO;
using LANDETRO.WebMonitor.DataHandler;
using DebugHelper = LANDETRO.WebMonitor.Common.DebugHelper;

namespace LANDETRO.WebMonitor.GUI
{
    public static class ConfigurationHelper
    {
        /// <summary>
        /// Cached page size shared by every caller of this static class; 0 means "not read yet",
        /// and once it is nonzero this class never reads the database again.
        /// </summary>
        public static int recordsPerPage = 0;

        /// <summary>
        /// Unregisters the given channel.
        /// </summary>
        /// <param name="p_Channel">The channel to unregister.</param>
        public static void UnregisterChannel(IChannel p_Channel)
        {
            ChannelServices.UnregisterChannel(p_Channel);
        }

        /// <summary>
        /// Gets the number of records per page for the statistics page
        /// </summary>
        /// <param name="dbPath">Path to configuration.db</param>
        /// <returns></returns>
        public static int GetRecordsPerPage(string dbPath)
        {
            // A stored value of "0" converts to 0 and looks unread, so every call then goes back
            // to the database.
            if (recordsPerPage != 0)
                return recordsPerPage;

            // Any failure here, such as a missing database, a missing option or non-numeric text,
            // fixes the cached size at 500.
            try
            {
                ConfigSettings settings = new ConfigSettings(dbPath, "Config");
                settings.OptionName = "Stats_Results_Per_Page";
                recordsPerPage = Convert.ToInt32(settings.GetOptionValue("500"));
            }
            catch { recordsPerPage = 500; }
            return recordsPerPage;
        }

        /// <summary>
        /// Updates plugin setting through IPC
        /// </summary>
        public static void UpdatePluginConfig()
        {
               IpcClientChannel channel = new IpcClientChannel();
                ChannelHelper.RegisterChannel(channel);

                try
                {
                    // Activator.GetObject only builds a proxy; an unreachable service shows up at
                    // the first method call and lands in the catch below.
                    IDBCore objDb = (IDBCore)Activator.
                        GetObject(typeof(IDBCore), "ipc" + "://WMonDataService/DBCore");
                    // Passes false where the other overload forwards backTrackCalled.
                    objDb.LoadSettings(false);
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                }
                finally
                {
                    ChannelHelper.UnregisterChannel(channel);
                }
            
        }

        /// <summary>
        /// Updates plugin setting through IPC
        /// </summary>
        /// <param name="backTrackCalled">True if user clicked on "Backtrack", otherwise False</param>
        public static void UpdatePluginConfig(string pwd, bool backTrackCalled)
        {
                IpcClientChannel channel = new IpcClientChannel();
                ChannelHelper.RegisterChannel(channel);

                try
                {
                    IDBCore objDb = (IDBCore)Activator.
                        GetObject(typeof(IDBCore), "ipc" + "://WMonDataService/DBCore");
                    // The password is sent before LoadSettings, so the reload runs after the
                    // server already has it.
                    objDb.SetSQLServerPassword(pwd);
                    objDb.LoadSettings(backTrackCalled);
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                }
                finally
                {
                    ChannelHelper.UnregisterChannel(channel);
                }
        }

        public static string GetSQLServerPassword()
        {
            // Stays empty if the remote call fails, so callers cannot tell a failure from an empty
            // stored password.
            string sPassword = "";
                IpcClientChannel channel = new IpcClientChannel();
                ChannelHelper.RegisterChannel(channel);

                try
                {
                    IDBCore objDb = (IDBCore)Activator.
                        GetObject(typeof(IDBCore), "ipc" + "://WMonDataService/DBCore");
                    sPassword = objDb.RetrieveSQLServerPassword();                    
                }
                catch (Exception ex)
                {
                    DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                }
                finally
                {
                    ChannelHelper.UnregisterChannel(channel);
                }

            return sPassword;
        }
    }
}
