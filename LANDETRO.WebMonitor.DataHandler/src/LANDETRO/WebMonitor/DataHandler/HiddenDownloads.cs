/*
 * Reads the hiddendownloads table of an SQLite file and loads the result into a fresh DataSet,
 * either as one summary row per group value or as the single rows of one group. Both public
 * methods build SQL text and hand it to Fill, which binds the date, user, IP and group parameters
 * and runs the query. Set DayRange before calling them, because Fill reads it to compute the start
 * date. Callers then read the rows from Tables[0] of HiddenDownloadDataSet.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    /// <summary>
    /// Lists the downloads the engine recorded in Proc.db (table hiddendownloads, see
    /// ProcDB.sql) over the last DayRange days, grouped by URL, client IP or user agent.
    /// Afterwards Tables[0] of HiddenDownloadDataSet holds the rows.
    /// </summary>
    public class HiddenDownloads
    {
        private string dbPath = String.Empty;
        /// <summary>
        /// Fill replaces this object on every call, so a DataSet obtained earlier from
        /// HiddenDownloadDataSet keeps the older results.
        /// </summary>
        private DataSet ds = new DataSet();
        private int dayRange = 0;

        /// <summary>
        /// Number of days before today to include; 0 is today only.
        /// </summary>
        public int DayRange
        {
            get { return dayRange; }
            set { dayRange = value; }
        }

        public DataSet HiddenDownloadDataSet
        {
            get { return ds; }
        }

        /// <param name="p_sDatabasePath">Path to Proc.db</param>
        public HiddenDownloads(string p_sDatabasePath)
        {
            // A null path throws here, because Trim is called on it.
            dbPath = p_sDatabasePath.Trim();
        }

        /// <summary>
        /// One row per group value. groupby is "url", "user" (client IP) or "useragent"; the group
        /// value is always in column URL. filter "Packages" keeps only package downloads, "All"
        /// keeps everything. Empty user and IP filters select all.
        /// </summary>
        public void PopulateHiddenDownloads(string groupby, string filter, HiddenDownloadSort.SortOn sortField, string userFilter, string ipFilter)
        {
            try
            {
                string groupColumn = GetGroupColumn(groupby);
                // Each max() is taken on its own column, so UserAgent, MainIP, FileType and
                // ContentType in one group row need not come from the same stored row.
                string sql = "select " + groupColumn + " as URL, max(useragent) as UserAgent, max(ip) as MainIP, "
                    + "max(lasttime) as LastTime, sum(count) as Count, max(filetype) as FileType, max(contenttype) as ContentType "
                    + "from hiddendownloads where lasttime >= @from ";
                // Any filter value other than "Packages", null included, adds no package
                // condition.
                if (filter == "Packages")
                    sql += "and package = 1 ";
                // These conditions must match the ones in Fill, so each placeholder in the SQL
                // gets a bound parameter. A whitespace-only filter counts as empty.
                if (userFilter != null && userFilter.Trim().Length > 0)
                    sql += "and user = @user ";
                if (ipFilter != null && ipFilter.Trim().Length > 0)
                    sql += "and ip = @ip ";
                // GetOrderBy returns names of the select aliases (URL, MainIP, Count and so on),
                // not of table columns. Only these fixed strings reach the SQL text, while user
                // and IP values are passed as parameters.
                sql += "group by " + groupColumn + " order by " + GetOrderBy(sortField);

                Fill(sql, userFilter, ipFilter, null);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller sees whatever DataSet Fill had
                // built before the failure.
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
            }
        }

        /// <summary>
        /// The single downloads of one group value, newest first.
        /// </summary>
        public void PopulateURLDetails(string groupValue, string groupby, string ipFilter, string userFilter)
        {
            try
            {
                // Here URL is the real url column, whatever the grouping, and @group is compared
                // against the grouping column.
                string sql = "select url as URL, useragent as UserAgent, user, ip, lasttime as LastTime, count as Count, "
                    + "filetype as FileType, contenttype as ContentType "
                    + "from hiddendownloads where lasttime >= @from and " + GetGroupColumn(groupby) + " = @group ";
                if (userFilter != null && userFilter.Trim().Length > 0)
                    sql += "and user = @user ";
                if (ipFilter != null && ipFilter.Trim().Length > 0)
                    sql += "and ip = @ip ";
                sql += "order by lasttime desc";

                Fill(sql, userFilter, ipFilter, groupValue);
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
            }
        }

        private void Fill(string sql, string userFilter, string ipFilter, string groupValue)
        {
            // The table is created before the file check, so a missing file still leaves an empty
            // Tables[0] rather than none.
            ds = new DataSet();
            ds.Tables.Add("HiddenDownloads");
            if (!File.Exists(dbPath))
            {
                DebugHelper.LogWarning(dbPath + " does not exist!", Constants.LANDETRO_WEBMONITOR_DATAHANDLER);
                return;
            }

            using (SQLiteConnection conn = new SQLiteConnection(Helpers.BuildSQLiteConnectionString(dbPath)))
            {
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // The start is today's midnight minus dayRange days. For example, dayRange 2 gives
                // midnight two days before today, passed as a "yyyy-MM-dd HH:mm:ss" string.
                cmd.Parameters.AddWithValue("@from", DateTime.Today.AddDays(-dayRange).ToString("yyyy-MM-dd HH:mm:ss"));
                if (userFilter != null && userFilter.Trim().Length > 0)
                    cmd.Parameters.AddWithValue("@user", userFilter.Trim());
                if (ipFilter != null && ipFilter.Trim().Length > 0)
                    cmd.Parameters.AddWithValue("@ip", ipFilter.Trim());
                // Only PopulateURLDetails passes a group value. PopulateHiddenDownloads passes
                // null and has no @group in its SQL.
                if (groupValue != null)
                    cmd.Parameters.AddWithValue("@group", groupValue);

                SQLiteDataAdapter adapt = new SQLiteDataAdapter(cmd);
                adapt.Fill(ds.Tables[0]);
            }
        }

        /// <summary>
        /// "user" groups by client IP. Null and any other value fall back to url.
        /// </summary>
        private static string GetGroupColumn(string groupby)
        {
            switch (groupby)
            {
                case "user":
                    return "ip";
                case "useragent":
                    return "useragent";
                default:
                    return "url";
            }
        }

        /// <summary>
        /// LastTime_Desc and any value without a case fall to the default, newest first. Page
        /// aliases such as Hits_DESC share values with these members and map the same way.
        /// </summary>
        private static string GetOrderBy(HiddenDownloadSort.SortOn sortField)
        {
            switch (sortField)
            {
                case HiddenDownloadSort.SortOn.LastTime_Asc: return "LastTime asc";
                case HiddenDownloadSort.SortOn.Count_Asc: return "Count asc";
                case HiddenDownloadSort.SortOn.Count_Desc: return "Count desc";
                case HiddenDownloadSort.SortOn.Filetype_Asc: return "FileType asc";
                case HiddenDownloadSort.SortOn.Filetype_Desc: return "FileType desc";
                case HiddenDownloadSort.SortOn.Contenttype_Asc: return "ContentType asc";
                case HiddenDownloadSort.SortOn.Contenttype_Desc: return "ContentType desc";
                case HiddenDownloadSort.SortOn.URL_Asc: return "URL asc";
                case HiddenDownloadSort.SortOn.URL_Desc: return "URL desc";
                case HiddenDownloadSort.SortOn.IP_Asc: return "MainIP asc";
                case HiddenDownloadSort.SortOn.IP_Desc: return "MainIP desc";
                default: return "LastTime desc";
            }
        }
    }
}
