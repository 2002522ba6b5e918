/*
 * Writes error, warning and info messages to System.Diagnostics Trace, each tagged with the
 * calling type and method taken from the stack, using the module name as the trace category.
 * Errors are always written. Warnings and info are written only when a registry debug value is
 * nonzero; that value is read once and cached in DebugEnabled.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace LANDETRO.WebMonitor.DataFactory.Base
{
    public static class DebugHelper
    {
        /// <summary>
        /// Tri-state cache: null means the registry is still unread; setting true or false from
        /// outside overrides the registry, and resetting to null forces a fresh read on the next
        /// warning or info call.
        /// </summary>
        public static bool? DebugEnabled = null;

        public static void LogError(Exception ex, string moduleName)
        {
            StackTrace stackTrace = new StackTrace();           // get call stack
            StackFrame[] stackFrames = stackTrace.GetFrames();  // get method calls (frames)

            string errMethodName = string.Empty;
            if (stackFrames != null && stackFrames.Length > 1)
            {
                // Frame 0 is LogError itself, so frame 1 is the method that called it; with a
                // single frame the name stays empty.
                errMethodName = String.Format("{0}.{1}", stackFrames[1].GetMethod().ReflectedType.FullName, stackFrames[1].GetMethod().Name);
            }


            // Written whatever the debug flag holds; only the exception's Message is logged, not
            // its stack trace or inner exceptions.
            Trace.WriteLine(String.Format("Error - {0}: {1}", errMethodName, ex.Message), moduleName);
        }

        public static void LogWarning(string message, string moduleName)
        {
            bool flag = GetDebugFlag();
            if (flag)
            {
                StackTrace stackTrace = new StackTrace();           // get call stack
                StackFrame[] stackFrames = stackTrace.GetFrames();  // get method calls (frames)

                string errMethodName = string.Empty;
                if (stackFrames != null && stackFrames.Length > 1)
                {
                    errMethodName = String.Format("{0}.{1}", stackFrames[1].GetMethod().ReflectedType.FullName, stackFrames[1].GetMethod().Name);
                }


                Trace.WriteLine(String.Format("Warning - {0}: {1}", errMethodName, message), moduleName);
            }
        }
         
        public static void LogInfo(string message, string moduleName)
        {
            bool flag = GetDebugFlag();
            if (flag)
            {
                StackTrace stackTrace = new StackTrace();           // get call stack
                StackFrame[] stackFrames = stackTrace.GetFrames();  // get method calls (frames)

                string errMethodName = string.Empty;
                if (stackFrames != null && stackFrames.Length > 1)
                {
                    errMethodName = String.Format("{0}.{1}", stackFrames[1].GetMethod().ReflectedType.FullName, stackFrames[1].GetMethod().Name);
                }


                Trace.WriteLine(String.Format("Info - {0}: {1}", errMethodName, message), moduleName);
            }
        }

        private static bool GetDebugFlag()
        {
            bool result = false;

            if (DebugEnabled == null) // haven't read the flag yet, get it and set DebugEnabled
            {
                try
                {
                    RegistryKey regKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\LANDETRO\\WebMonitor");
                    if (regKey != null)
                    {
                        // Convert.ToUInt64 turns a missing value (null) into 0; a negative or
                        // non-numeric value throws and is caught below, so any of these, or a
                        // missing key, leaves the flag false.
                        ulong flag = Convert.ToUInt64(regKey.GetValue("debug"));

                        if (flag > 0)
                        {
                            result = true;
                        }
                    }
                    regKey.Close();
                }
                catch { }

                DebugEnabled = result;

                return result;
            }
            else
            {
                if (DebugEnabled == true) // Debug is enabled
                    return true;
                else
                    return false;
            }
        }
    }
}
