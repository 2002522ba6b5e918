/*
 * Builds a SQLite connection string from a trimmed database file path, fixing format version 3.
 */
using System;
using System.Security.Cryptography;
using System.Security;

namespace LANDETRO.WebMonitor.Common
{
    public static class Helpers
    {
        public static string BuildSQLiteConnectionString(string DBPath)
        {
            return @"Data Source=" + DBPath.Trim() + ";Version=3";
        }
    }
}
