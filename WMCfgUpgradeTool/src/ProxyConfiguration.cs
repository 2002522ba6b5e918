/*
 * Holds the proxy settings that are stored as XML, with defaults set in the constructor, and
 * decides whether a user or client IP passes the filter. XmlSerializer does not write the user and
 * IP lists directly: they are marked to be ignored and instead travel through the UsersInFilter
 * and IPsInFilter string properties, whose getters join the list with ';' and whose setters split
 * the text back into the list. The static save and load methods catch every exception and report
 * failure only as false or null. Both acceptance checks share one FilterUserType, so the user list
 * and the IP list are filtered in the same mode.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Security.Authentication;

namespace WMCfgUpgradeTool
{
    public enum FilterByUserType
    {
        None,
        ExcludeOnly,
        AllowOnly
    }

    [Serializable]
    public class ProxyConfiguration
    {
        public string ExternalInterface;
        public string ProxyInterface;
        public int PortNumber;
        public string AuthenticationType;
        public string DomainName;
        public string NetMask;
        public bool UseWPADService;
        public bool UseProxyAsIP;
        public string ChainedProxyName;
        public int ChainedProxyPort;
        public string ChainedProxyUserName;
        public string ChainedProxyEncryptedPassword;

        public List<string> IPsThatWillNotBeAuthenticated;

        // Filtering options
        public FilterByUserType FilterUserType;

        // Cache options
        public string ProxyCachePath;
        /// <summary>
        /// The constructor later sets this to false, so new and deserialized instances start with
        /// the cache off unless the XML says otherwise.
        /// </summary>
        public Boolean IsCacheActive = true;
        public int MaxCacheSizeKb = 512000;     // 500 Mbytes by default

        // HTTPS Inspection related
        public bool EnableHTTPSInspection;
        public bool BlockExpiredCertificates;
        public int ExpiredCertExtendedValidityDays;
        public bool BlockNotYetValidCertificates;
        public bool CheckForCertificateRevocation;
        public List<string> DomainsExceptedFromHTTPSInspection;
        public List<string> UsersExceptedFromHTTPSInspection;
        public List<string> UserIPsExceptedFromHTTPSInspection;
        /// <summary>
        /// XmlSerializer writes this byte array as base64 text.
        /// </summary>
        public byte[] RawCACertificate;

        // Protocols used for outgoing SSL connections
        public System.Security.Authentication.SslProtocols SslProtocolForRemoteServers;

        public List<string> CacheWhiteList;

        //Users to filter
        [XmlIgnore]
        public List<string> UsersList;
        /// <summary>
        /// Round-trip example: setting "alice, bob;;carol" fills UsersList with alice, bob and
        /// carol, and reading it back returns "alice;bob;carol".
        /// </summary>
        public string UsersInFilter
        {
            get
            {
                return this.UsersToString();
            }
            set
            {
                this.ExtractUsers(value);
            }
        }

        //Ips to filter
        [XmlIgnore]
        public List<string> IpsList;
        public string IPsInFilter
        {
            get
            {
                return this.IpsToString();
            }
            set
            {
                this.ExtractIps(value);
            }
        }

        /// <summary>
        /// XmlSerializer runs this constructor before filling fields, so any element absent from
        /// the XML keeps the value set here, such as port 8080 and authentication None.
        /// </summary>
        public ProxyConfiguration()
        {
            this.AuthenticationType = "None";
            this.PortNumber = 8080;
            this.ProxyInterface = "0.0.0.0";
            this.ExternalInterface = "0.0.0.0";
            this.NetMask = "255.255.255.0";
            this.UseWPADService = true;
            this.ChainedProxyPort = 0;
            this.UseProxyAsIP = true;
            this.UsersList = new List<string>();
            this.IpsList = new List<string>();
            this.IPsThatWillNotBeAuthenticated = new List<string>();
            this.IsCacheActive = false;
            this.MaxCacheSizeKb = 512000;
            this.EnableHTTPSInspection = false;
            this.BlockExpiredCertificates = false;
            this.ExpiredCertExtendedValidityDays = 0;
            this.BlockNotYetValidCertificates = false;
            this.CheckForCertificateRevocation = false;
            this.DomainsExceptedFromHTTPSInspection = new List<string>();
            this.UsersExceptedFromHTTPSInspection = new List<string>();
            this.UserIPsExceptedFromHTTPSInspection = new List<string>();
            this.SslProtocolForRemoteServers = SslProtocols.Default;
            this.CacheWhiteList = new List<string>();
        }

        protected string UsersToString()
        {
            if (this.UsersList != null && this.UsersList.Count > 0)
            {
                StringBuilder builder = new StringBuilder();

                foreach (string user in this.UsersList)
                {
                    builder.AppendFormat("{0};", user);
                }

                // Drops the trailing ';'; the Count check above guarantees at least one was
                // appended, so Length - 1 is never negative.
                builder.Remove(builder.Length - 1, 1);
                return builder.ToString();
            }

            return ("");
        }

        /// <summary>
        /// Clears the list first so each assignment replaces rather than appends. Splitting on
        /// space, comma, semicolon and ampersand means a name containing a space becomes two
        /// entries, and empty pieces from adjacent separators are skipped.
        /// </summary>
        protected void ExtractUsers(string strUsersList)
        {
            if (this.UsersList == null)
            {
                this.UsersList = new List<string>();
            }
            else
            {
                this.UsersList.Clear();
            }

            string[] users;
            users = strUsersList.Split(new Char[] { ' ', ',', ';', '&' });
            foreach (string user in users)
            {
                if (user.Length > 0)
                {
                    this.UsersList.Add(user);
                }
            }
        }

        protected string IpsToString()
        {
            if (this.IpsList != null && this.IpsList.Count > 0)
            {
                StringBuilder builder = new StringBuilder();

                foreach (string ip in this.IpsList)
                {
                    builder.AppendFormat("{0};", ip);
                }

                builder.Remove(builder.Length - 1, 1);
                return builder.ToString();
            }

            return ("");
        }

        /// <summary>
        /// Replaces IpsList with the non-empty pieces of the text, split on the same four
        /// separators as user names.
        /// </summary>
        protected void ExtractIps(string strIpsList)
        {
            if (this.IpsList == null)
            {
                this.IpsList = new List<string>();
            }
            else
            {
                this.IpsList.Clear();
            }

            string[] ips;
            ips = strIpsList.Split(new Char[] { ' ', ',', ';', '&' });
            foreach (string ip in ips)
            {
                if (ip.Length > 0)
                {
                    this.IpsList.Add(ip);
                }
            }
        }

        /// <summary>
        /// Returns false for a null config or when opening or writing the file throws.
        /// FileMode.Create truncates an existing file, and FileShare.Read lets other readers open
        /// it while it is written.
        /// </summary>
        static public bool SerializeConfiguration(string targetPath, ProxyConfiguration config)
        {
            if (config == null)
            {
                return (false);
            }

            try
            {
                using (FileStream fileStream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ProxyConfiguration));
                    serializer.Serialize(fileStream, config);
                }
            }
            catch
            {
                return (false);
            }

            return (true);
        }

        /// <summary>
        /// Returns null both when the file is absent and when reading or parsing fails, so callers
        /// cannot tell the two apart.
        /// </summary>
        static public ProxyConfiguration DeserializeConfiguration(string sourcePath)
        {
            try
            {

                if (File.Exists(sourcePath) == false)
                {
                    return (null);
                }

                using (FileStream fileStream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(ProxyConfiguration));
                    ProxyConfiguration config = (ProxyConfiguration)serializer.Deserialize(fileStream);

                    return (config);
                }
            }
            catch
            {
            }

            return (null);
        }

        public bool IsUserAcceptedByConfig(string userName, string domainName)
        {
            if (this.FilterUserType == FilterByUserType.None)
            {
                return (true);
            }

            string lowerUser = userName.ToLower();
            // Example: user Alice in domain CORP gives corp\alice, which matches a list entry
            // written as CORP\Alice.
            string lowerUserCompleted = String.Format("{0}\\{1}", domainName.ToLower(), lowerUser);
            if (this.UsersList == null || this.UsersList.Count == 0)
            {
                return (this.FilterUserType == FilterByUserType.ExcludeOnly);
            }

            bool foundResult = false;
            foreach (string userItem in this.UsersList)
            {
                string lowerUserItem = userItem.ToLower();
                if (lowerUserItem.Equals(lowerUser) || lowerUserItem.Equals(lowerUserCompleted))
                {
                    foundResult = true;
                    break;
                }
            }

            // Under ExcludeOnly a found entry makes this true and the method returns false; under
            // AllowOnly a found entry makes it false and the method returns true.
            bool isUserAccepted = ((this.FilterUserType == FilterByUserType.ExcludeOnly) == foundResult);
            return (!isUserAccepted);
        }

        public bool IsIPAccepted(string ip)
        {
            // Listed IPs pass before the filter mode is looked at, so they are accepted even under
            // AllowOnly when absent from IpsList.
            if (this.IPsThatWillNotBeAuthenticated.Contains(ip))
            {
                return (true);
            }

            if (this.FilterUserType == FilterByUserType.None)
            {
                return (true);
            }

            if (this.IpsList == null || this.IpsList.Count == 0)
            {
                return (this.FilterUserType == FilterByUserType.ExcludeOnly);
            }

            bool foundResult = false;
            foreach (string ipItem in this.IpsList)
            {
                if (ipItem.Equals(ip))
                {
                    foundResult = true;
                    break;
                }
            }

            bool isUserAccepted = ((this.FilterUserType == FilterByUserType.ExcludeOnly) == foundResult);
            return (!isUserAccepted);
        }
    }
}
