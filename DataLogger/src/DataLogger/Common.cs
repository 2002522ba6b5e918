/*
 * Holds the registry names and the trace category shared by the logger classes, and reads the SQL
 * command timeout from the registry with a 30-second fallback.
 */
using System;
using Microsoft.Win32;

namespace DataLogger
{
    public class Common
    {
        public const string REG_USER_ROOT = "HKEY_LOCAL_MACHINE";
        public const string REG_SUB_KEY = @"\Software\LANDETRO\WebMonitor\";
        public const string REG_KEY_NAME = "debug";
        public const string REG_KEY_NAME_PATH = "logdir";
        public const string REPORTING_DEBUG = "ReportingDebug";

        public static int GetMSSQLCommandTimeout()
        {
            int mssqlCommandTimeoutInSeconds = 30;

            try
            {
                RegistryKey reg = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDETRO\\WebMonitor");
                if (reg != null)
                {
                    // A missing value gives null, which Convert.ToInt32 turns into 0, meaning no
                    // time limit for a SqlCommand; a non-numeric value throws, and the catch
                    // restores 30.
                    mssqlCommandTimeoutInSeconds = System.Convert.ToInt32(reg.GetValue("MSSQLCommandTimeout"));
                    reg.Close();
                }
            }
            catch (Exception ex)
            {
                mssqlCommandTimeoutInSeconds = 30;
                LANDETRO.WebMonitor.Common.DebugHelper.LogError(ex, Common.REPORTING_DEBUG);
            }

            return mssqlCommandTimeoutInSeconds;
        }
    }
}
