namespace DBCore
{
    #region using

    using System;
    using System.IO;
    using System.Xml.Serialization;

    #endregion

    /// <summary>
    /// Serializable DB core settings.
    /// </summary>
    [Serializable]
    public class DBCoreSettings
    {
        #region Methods

        /// <summary>
        /// Serializes the settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        /// <param name="targetPath">The target path.</param>
        /// <returns>True if the operation went smoothly, False otherwise</returns>
        public static bool SerializeSettings(DBCoreSettings settings, string targetPath)
        {
            try
            {
                // A null settings object is refused before any file is touched, so the target file
                // stays as it was.
                if (settings == null)
                {
                    return false;
                }

                try
                {
                    // FileMode.Create truncates an existing file, so a failed write can leave the
                    // previous settings file partly overwritten.
                    using (var fs = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                    {
                        var serializer = new XmlSerializer(typeof(DBCoreSettings));
                        serializer.Serialize(fs, settings);
                    }
                }
                catch
                {
                    // Write and serialization failures return false here without logging; only
                    // failures outside this inner block reach the logger below.
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "DBCore");
            }

            return false;
        }

        /// <summary>
        /// De serializes the settings.
        /// </summary>
        /// <param name="sourcePath">The source path.</param>
        /// <returns>The deserialized settings, or default settings if they could not be read</returns>
        public static DBCoreSettings DeSerializeSettings(string sourcePath)
        {
            try
            {
                // A missing file is not an error: callers get fresh defaults, with both retention
                // values at zero, the SQL strings null and back tracking on.
                if (!File.Exists(sourcePath))
                {
                    return new DBCoreSettings();
                }

                using (var fs = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var serializer = new XmlSerializer(typeof(DBCoreSettings));
                    return (DBCoreSettings)serializer.Deserialize(fs);
                }
            }
            catch (Exception ex)
            {
                // Unreadable or malformed XML is logged and then replaced by defaults, so a
                // corrupt file silently resets every setting.
                DebugHelper.LogError(ex, "DBCore");
            }

            return new DBCoreSettings();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the retention check frequency hours.
        /// </summary>
        /// <value>The retention check frequency hours.</value>
        public int RetentionCheckFrequencyHours { get; set; }

        /// <summary>
        /// Gets or sets the retention days threshold.
        /// </summary>
        /// <value>The retention days threshold.</value>
        public int RetentionDaysThreshold { get; set; }

        /// <summary>
        /// Gets or sets the last retention check.
        /// </summary>
        /// <value>The last retention check.</value>
        public DateTime LastRetentionCheck { get; set; }

        /// <summary>
        /// Gets or sets the name of the SQL server.
        /// </summary>
        /// <value>The name of the SQL server.</value>
        public string SQLServerName { get; set; }

        /// <summary>
        /// Gets or sets the name of the SQL database.
        /// </summary>
        /// <value>The name of the SQL database.</value>
        public string SQLDatabase { get; set; }

        /// <summary>
        /// Gets or sets the SQL server username.
        /// </summary>
        /// <value>The SQL server username.</value>
        public string SQLServerUsername { get; set; }

        /// <summary>
        /// True if back tracking is enabled on SQL Server, False otherwise.
        /// </summary>
        private bool sqlServerBackTrackEnabled = true;
        /// <summary>
        /// Gets or sets a value indicating whether [SQL server back track enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [SQL server back track enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool SQLServerBackTrackEnabled
        {
            // The backing field starts as true, so a freshly built instance and any XML that omits
            // this element both leave back tracking enabled.
            get
            {
                return sqlServerBackTrackEnabled;
            }

            set
            {
                sqlServerBackTrackEnabled = value;
            }
        }

        /// <summary>
        /// True if bandwidth reporting is enabled on SQL Server, False otherwise.
        /// </summary>
        private bool sqlServerReportingEnabled = false;
        /// <summary>
        /// Gets or sets a value indicating whether [SQL server reporting enabled].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [SQL server reporting enabled]; otherwise, <c>false</c>.
        /// </value>
        public bool SQLServerReportingEnabled
        {
            // Reporting defaults to off when the element is absent from the XML.
            get
            {
                return sqlServerReportingEnabled;
            }

            set
            {
                sqlServerReportingEnabled = value;
            }
        }

        /// <summary>
        /// If statements fail in SQL Server due to timeout, this will change to true
        /// </summary>
        private volatile bool sqlServerTimeout = false;
        /// <summary>
        /// Gets or sets a value indicating whether [SQL server timeout].
        /// </summary>
        /// <value>
        ///   <c>true</c> if [SQL server timeout]; otherwise, <c>false</c>.
        /// </value>
        public bool SqlServerTimeout
        {
            // The volatile field lets one thread see a timeout flag set by another without extra
            // locking.
            get
            {
                return sqlServerTimeout;
            }
            set
            {
                sqlServerTimeout = value;
            }
        }

        /// <summary>
        /// Gets or sets the SQL server PW.
        /// </summary>
        /// <value>The SQL server PW.</value>
        public string SQLServerPW { get; set; }

        #endregion
    }
}
