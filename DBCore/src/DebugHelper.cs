/*
 * Writes error, warning and info messages to the System.Diagnostics Trace under a category given
 * by the caller. Each message is prefixed with the calling method's type and name, read from the
 * stack. Errors are always written. Warnings and info are written only when GetDebugFlag finds a
 * nonzero "debug" registry value, which it reads once and caches in DebugEnabled.
 */
using System;
using DBCore;
using System.Diagnostics;
using Microsoft.Win32;

namespace DBCore
{
    public static class DebugHelper
    {
        public const string MODULE_NAME = "DBCore";
        

        /// <summary>
        /// Null means the flag has not been read yet. GetDebugFlag sets it to true or false on its
        /// first call, and a caller can preset it to skip the registry read.
        /// </summary>
        public static bool? DebugEnabled = null;

        public static void LogError(Exception ex, string moduleName)
        {
            StackTrace StackTrce = new StackTrace();
            // Frame 0 is this method and frame 1 is its caller, so a call from method Y of type
            // N.X logs "Error - N.X.Y: message".
            StackFrame StackFrme = StackTrce.GetFrame(1);

            string str = string.Format("{0}.{1}", StackFrme.GetMethod().ReflectedType.FullName, StackFrme.GetMethod().Name);
            Trace.WriteLine(string.Format("Error - {0}: {1}", str, ex.Message), moduleName);
        }

        public static void LogWarning(string message, string moduleName)
        {
            if (GetDebugFlag())
            {
                StackTrace StackTrce = new StackTrace();
                StackFrame StackFrme = StackTrce.GetFrame(1);

                string str = string.Format("{0}.{1}", StackFrme.GetMethod().ReflectedType.FullName, StackFrme.GetMethod().Name);
                Trace.WriteLine(string.Format("Warning - {0}: {1}", str, message), moduleName);
            }
        }

        //write info if debug is enabled
        public static void LogInfo(string message, string moduleName)
        {
            if (GetDebugFlag())
            {
                StackTrace StackTrce = new StackTrace();
                StackFrame StackFrme = StackTrce.GetFrame(1);

                string str = string.Format("{0}.{1}", StackFrme.GetMethod().ReflectedType.FullName, StackFrme.GetMethod().Name);
                Trace.WriteLine(string.Format("Info - {0}: {1}", str, message), moduleName);
            }
        }

        //private functions
        //read debug flag from the registry
        private static bool GetDebugFlag()
        {
            bool blnDebugEnabled = false;

            // read debug flag only once per session
            if (DebugEnabled == null)
            {
                try
                {
                    RegistryKey rkWMKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");

                    if (rkWMKey != null)
                    {
                        // A missing value converts to 0, which leaves debug off. A non-numeric or
                        // negative value throws, and the catch below swallows it.
                        ulong ulDebugFlag = System.Convert.ToUInt64(rkWMKey.GetValue("debug"));

                        if (ulDebugFlag > 0)
                        {
                            blnDebugEnabled = true;
                        }
                    }

                    rkWMKey.Close();
                }
                catch
                {
                    //if unable to read the value 
                }

                // Any failure still caches false, so the registry is not read again for the rest
                // of the process.
                DebugEnabled = blnDebugEnabled;

                return blnDebugEnabled;
            }

            if (DebugEnabled == true)
            {
                return true;
            }

            return false;
        }
    }
}
