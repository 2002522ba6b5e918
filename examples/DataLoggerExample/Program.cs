using System;
using System.IO;

namespace DataLoggerExample
{
    /// <summary>
    /// Example start of 001 DataLogger: imports the day files of a folder into the reporting
    /// database. Arguments: SERVER USER PASSWORD DATABASE FOLDER (SERVER as "127.0.0.1,PORT").
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 5)
            {
                Console.Error.WriteLine("usage: DataLoggerExample.exe SERVER USER PASSWORD DATABASE FOLDER");
                return 2;
            }
            string folder = Path.GetFullPath(args[4]);
            // DataLogger reads SqlStatements.xml from the working directory, which is this folder.
            Environment.CurrentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            try
            {
                new DataLogger.BatchUpdate(args[0], args[1], args[2], args[3], folder);
                Console.WriteLine("Import done.");
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Import failed: " + ex.Message);
                return 1;
            }
        }
    }
}
