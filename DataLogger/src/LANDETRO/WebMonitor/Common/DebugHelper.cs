/*
 * Writes error, warning and info lines to System.Diagnostics.Trace under a given category, each
 * prefixed with the calling method's type and name.
 */
using System;
using System.Diagnostics;

namespace LANDETRO.WebMonitor.Common
{
    public static class DebugHelper
    {
        // helper for error messages
        public static void LogError(Exception ex, string moduleName)
        {
            StackTrace st = new StackTrace();
            // Frame 0 is this helper, so frame 1 is the method that called it; a call from the
            // BatchUpdate constructor yields 'Info - DataLogger.BatchUpdate..ctor: message'.
            StackFrame sf = st.GetFrame(1);
            string from = string.Format("{0}.{1}", sf.GetMethod().ReflectedType.FullName, sf.GetMethod().Name);
            // Only the exception message is written, not its type or stack trace; Trace.WriteLine
            // with a category writes the category before the text.
            Trace.WriteLine(string.Format("Error - {0}: {1}", from, ex.Message), moduleName);
        }

        // helper for warning messages
        public static void LogWarning(string message, string moduleName)
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);
            string from = string.Format("{0}.{1}", sf.GetMethod().ReflectedType.FullName, sf.GetMethod().Name);
            Trace.WriteLine(string.Format("Warning - {0}: {1}", from, message), moduleName);
        }

        // helper for info messages
        public static void LogInfo(string message, string moduleName)
        {
            StackTrace st = new StackTrace();
            StackFrame sf = st.GetFrame(1);
            string from = string.Format("{0}.{1}", sf.GetMethod().ReflectedType.FullName, sf.GetMethod().Name);
            Trace.WriteLine(string.Format("Info - {0}: {1}", from, message), moduleName);
        }
    }
}
