using System;
using System.IO;
using System.Diagnostics;

namespace DataLogger
{
    /// <summary>
    /// Trace listener that writes the import log into a file of the given folder
    /// (DataLogger.log), appending to what earlier runs wrote.
    /// </summary>
    public class DirectoryListener : TraceListener
    {
        private StreamWriter mWriter;

        public DirectoryListener(string dir)
        {
            Directory.CreateDirectory(dir);
            mWriter = new StreamWriter(Path.Combine(dir, "DataLogger.log"), true);
        }

        public override void Write(string message)
        {
            if (mWriter != null)
                mWriter.Write(message);
        }

        public override void WriteLine(string message)
        {
            if (mWriter != null)
                mWriter.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message);
        }

        public override void Flush()
        {
            if (mWriter != null)
                mWriter.Flush();
        }

        public override void Close()
        {
            if (mWriter != null)
            {
                mWriter.Close();
                mWriter = null;
            }
        }
    }
}
