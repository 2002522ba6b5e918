/*
 * Writes error, warning and info lines to System.Diagnostics.Trace, each prefixed with the
 * severity and the full type and method name of the calling method, and tagged with the given
 * module name as trace category. Errors are always written; warnings and info are written only
 * when GetDebugFlag returns true. That flag is read once from the local machine registry value
 * "debug" and cached in DebugEnabled, which callers may also set beforehand to bypass the
 * registry.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Diagnostics;

namespace LANDETRO.WebMonitor.Common
{
    public static class DebugHelper
    {
        /// <summary>
        /// Trace category of the web console (the same text as its Constants.LANDETRO_WEBMONITOR_GUI).
        /// </summary>
        public const string CATEGORY_WEBMONITORGUI = "LANDETRO.WebMonitor.GUI";

        /// <summary>
        /// Null means the flag is not yet resolved; after the first GetDebugFlag call it holds the
        /// cached result, so later registry changes take effect only if this is reset to null.
        /// </summary>
        public static bool? DebugEnabled = null;
        
        public static void LogError(Exception ex, string moduleName)
        {
            StackTrace stackTrace = new StackTrace();
            // Frame 1 is the method that called LogError, so the line names that caller, e.g.
            // "Error - Some.Type.Method: message", not DebugHelper itself.
            StackFrame stackFrame = stackTrace.GetFrame(1);
            string stacktrace = string.Format("{0}.{1}", stackFrame.GetMethod().ReflectedType.FullName, stackFrame.GetMethod().Name);
            Trace.WriteLine(string.Format("Error - {0}: {1}", stacktrace, ex.Message), moduleName);
        }

        public static void LogWarning(string message, string moduleName)
        {
            if (GetDebugFlag() == true)
            {
                StackTrace stackTrace = new StackTrace();
                StackFrame stackFrame = stackTrace.GetFrame(1);
                string stacktrace = string.Format("{0}.{1}", stackFrame.GetMethod().ReflectedType.FullName, stackFrame.GetMethod().Name);
                Trace.WriteLine(string.Format("Warning - {0}: {1}", stacktrace, message), moduleName);
            }
        }

        public static void LogInfo(string message, string moduleName)
        {
            if (GetDebugFlag() == true)            
            {
                StackTrace stackTrace = new StackTrace();
                StackFrame stackFrame = stackTrace.GetFrame(1);
                string stacktrace = string.Format("{0}.{1}", stackFrame.GetMethod().ReflectedType.FullName, stackFrame.GetMethod().Name);
                Trace.WriteLine(string.Format("Info - {0}: {1}", stacktrace, message), moduleName);
            }
        }
        
        static bool GetDebugFlag()
        {
            bool flag = false;
            if (!DebugEnabled.HasValue)
            {
                try
                {
                    RegistryKey subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");

                    if (subKey != null)
                    {
                        // Convert.ToUInt64 turns a missing value (null) into 0, so only a present
                        // nonzero value enables debugging; a value that cannot be converted throws
                        // and leaves flag false.
                        if (Convert.ToUInt64(subKey.GetValue("debug")) > 0)
                            flag = true;
                    }
                    subKey.Close();
                }
                catch
                {
                }

                // An absent key or any read failure inside the try still caches false here, so the
                // registry is not queried again.
                DebugEnabled = flag;
                return flag;
            }
            if (DebugEnabled.GetValueOrDefault() != true)
            {
                return false;
            }
            if (!DebugEnabled.HasValue)
            {
                return false;
            }
            return true;
        }
    }
}
