using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Security.Authentication;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    [Serializable()]
    public class ProxyConfiguration
    {
        public String ExternalInterface;
        public String ProxyInterface;
        public Int32 PortNumber;
        public String AuthenticationType;
        public String DomainName;
        public String NetMask;
        public Boolean UseWPADService;
        public Boolean UseProxyAsIP;
        public String ChainedProxyName;
        public Int32 ChainedProxyPort;
        public String ChainedProxyUserName;	//the username required if the chained proxy requires authentication
        //i know there's something kind of a security hole (plain text has to be viewed to be deciphered) here, but we have to ;)
        public String ChainedProxyEncryptedPassword;
        //Settings used for cache
        public Boolean IsCacheActive = true;
        /// <summary>
        /// The constructor overwrites these initializers; new objects get IsCacheActive false.
        /// </summary>
        public Int32 MaxCacheSizeKb = 512000;

        public List<String> IPsThatWillNotBeAuthenticated;

        public FilterByUserType FilterUserType;

        public String ProxyCachePath;

        /// <summary>
        /// Constructor for the ProxyConfiguration object,
        /// with default parameters
        /// </summary>
        public ProxyConfiguration()
        {
            AuthenticationType = "None";
            PortNumber = 8080;
            ProxyInterface = "0.0.0.0";
            ExternalInterface = "0.0.0.0";
            NetMask = "255.255.255.0";
            UseWPADService = true;
            ChainedProxyPort = 0;
            UseProxyAsIP = true;
            UsersList = new List<string>();
            IpsList = new List<string>();
            IPsThatWillNotBeAuthenticated = new List<string>();

            //cache related
            IsCacheActive = false;
            MaxCacheSizeKb = 512000;

            //HTTPS Inspection related
            EnableHTTPSInspection = false;
            BlockExpiredCertificates = false;
            ExpiredCertExtendedValidityDays = 0;
            BlockNotYetValidCertificates = false;
            CheckForCertificateRevocation = false;
            //exceptions
            DomainsExceptedFromHTTPSInspection = new List<string>();
            UsersExceptedFromHTTPSInspection = new List<string>();
            UserIPsExceptedFromHTTPSInspection = new List<string>();
            //remote server SSL Protocol handling
            SslProtocolForRemoteServers = SslProtocols.Default;

            //HTTPS cache white list
            CacheWhiteList = new List<string>();
        }

        #region Filter by User Settings

        /// <summary>
        /// The read/write property for the list of users in the filter
        /// </summary>
        public String UsersInFilter
        {
            // Only this string form is written to XML, since UsersList is marked XmlIgnore;
            // deserializing it runs the setter, which rebuilds UsersList.
            get
            {
                return UsersToString();
            }
            set
            {
                ExtractUsers(value);
            }
        }

        /// <summary>
        /// The read/write property for the list of ips in the filter
        /// </summary>
        public String IPsInFilter
        {
            // Same round trip as UsersInFilter: IpsList is XmlIgnore and travels through this
            // string.
            get
            {
                return IpsToString();
            }
            set
            {
                ExtractIps(value);
            }
        }

        /// <summary>
        /// In memory list of user which have to or not be authenticated
        /// </summary>
        [XmlIgnore]
        public List<String> UsersList;

        /// <summary>
        /// In memory list of ips: These are internal Ip's which are accessing the proxy
        /// </summary>
        [XmlIgnore]
        public List<String> IpsList;
        #endregion

        #region HTTPS Filtering

        public Boolean EnableHTTPSInspection;
        public Boolean BlockExpiredCertificates;
        public Int32 ExpiredCertExtendedValidityDays;
        public Boolean BlockNotYetValidCertificates;
        public Boolean CheckForCertificateRevocation;

        public List<String> DomainsExceptedFromHTTPSInspection;

        public List<String> UsersExceptedFromHTTPSInspection;

        public List<String> UserIPsExceptedFromHTTPSInspection;

        public Byte[] RawCACertificate;

        public SslProtocols SslProtocolForRemoteServers;
        #endregion

        #region Cache Filtering
        //the white list
        public List<String> CacheWhiteList;
        #endregion

        #region Helper

        /// <summary>
        /// Creates a string from user list
        /// elements separated with ';'
        /// </summary>
        /// <returns>the string</returns>
        protected String UsersToString()
        {
            if (UsersList != null && UsersList.Count > 0)
            {
                StringBuilder buff = new StringBuilder();
                foreach (String user in UsersList)
                {
                    buff.AppendFormat("{0};", user);
                }
                // Drops the trailing ';', so ["a","b"] becomes "a;b". This is reached only with at
                // least one item, so the length is at least 1.
                buff.Remove(buff.Length - 1, 1);
                return buff.ToString();
            }
            return "";
        }

        /// <summary>
        /// Extracts user names to a collection from a string
        /// parses the string for (,;&amp;space) and extracts users
        /// </summary>
        /// <param name="strUsersList">the string</param>
        protected void ExtractUsers(String strUsersList)
        {
            if (UsersList == null)
            {
                UsersList = new List<string>();
            }
            else
            {
                // The list is replaced rather than appended to, so setting the property twice does
                // not accumulate entries.
                UsersList.Clear();
            }

            // Space, comma, semicolon and '&' all separate entries, and empty pieces from repeated
            // separators are skipped: "a, b;;c" gives a, b, c. A null input throws.
            String[] userNames = strUsersList.Split(new Char[] { ' ', ',', ';', '&' });
            foreach (String user in userNames)
            {
                if (user.Length > 0)
                {
                    UsersList.Add(user);
                }
            }
        }

        /// <summary>
        /// Creates a string from ip list
        /// elements separated with ';'
        /// </summary>
        /// <returns>the string</returns>
        protected String IpsToString()
        {
            if (IpsList != null && IpsList.Count > 0)
            {
                StringBuilder buff = new StringBuilder();
                foreach (String user in IpsList)
                {
                    buff.AppendFormat("{0};", user);
                }
                buff.Remove(buff.Length - 1, 1);
                return buff.ToString();
            }
            return "";
        }

        /// <summary>
        /// Extracts ip addresses to a collection
        /// parses the string for (,;&amp;space) and extracts ips
        /// </summary>
        /// <param name="strIpsList">the input string</param>
        protected void ExtractIps(String strIpsList)
        {
            if (IpsList == null)
            {
                IpsList = new List<string>();
            }
            else
            {
                IpsList.Clear();
            }

            String[] ips = strIpsList.Split(new Char[] { ' ', ',', ';', '&' });
            foreach (String ip in ips)
            {
                if (ip.Length > 0)
                {
                    IpsList.Add(ip);
                }
            }
        }

        /// <summary>
        /// Serialize a ProxyConfiguration object into a file, located at targetPath
        /// </summary>
        /// <param name="targetPath">The path of the destination file</param>
        /// <param name="config">The ProxyConfiguration object to write</param>
        /// <returns>true on success, false otherwise</returns>
        public static bool SerializeConfiguration(String targetPath, ProxyConfiguration config)
        {
            if (config == null)
            {
                return false;
            }
            try
            {
                // FileMode.Create truncates an existing file, so a failed serialize can leave it
                // partly written. Any failure is reported only as false.
                using (FileStream fstream = new FileStream(targetPath, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    XmlSerializer writer = new XmlSerializer(typeof(ProxyConfiguration));
                    writer.Serialize(fstream, config);
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deserialized a ProxyConfiguration object from the file, located at sourcePath
        /// </summary>
        /// <param name="sourcePath">The path of the source file</param>
        /// <returns>The ProxyConfiguration object on success, null otherwise</returns>
        public static ProxyConfiguration DeserializeConfiguration(String sourcePath)
        {
            try
            {
                if (System.IO.File.Exists(sourcePath))
                {
                    using (System.IO.FileStream fstream = new System.IO.FileStream(sourcePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
                    {
                        XmlSerializer reader = new XmlSerializer(typeof(ProxyConfiguration));
                        ProxyConfiguration config = (ProxyConfiguration)reader.Deserialize(fstream);
                        return config;
                    }
                }
            }
            catch
            {
            }
            return null;
        }
        /// <summary>
        /// Check if client's credentials are accepted by the configuration filter
        /// </summary>
        public Boolean IsUserAcceptedByConfig(String userName, String domainName)
        {
            //if there's no filtering done => allow the user
            if (FilterUserType == FilterByUserType.NoFilter)
            {
                return true;
            }

            // Matching ignores case and accepts either the bare name or "domain\name"; for
            // example, "CORP\Bob" in the list matches user "bob" in domain "corp". A null userName
            // or domainName throws here.
            string _userName = userName.ToLower();
            string _userDomainAndName = string.Format("{0}\\{1}", domainName.ToLower(), _userName);

            //if there's nothing in the list, and the user is allowed => no user will be accepted 
            //if the user is not allowed => every user will be accepted
            if (UsersList == null || UsersList.Count == 0)
            {
                // An empty list lets everyone through under ExcludeOnly and blocks everyone under
                // any other non-NoFilter type.
                return FilterUserType == FilterByUserType.ExcludeOnly;
            }

            Boolean match = false;
            String tmpString;
            //search List for a match (lowercase)
            foreach (String cuserName in UsersList)
            {
                tmpString = cuserName.ToLower();
                if (tmpString.Equals(_userName) || tmpString.Equals(_userDomainAndName))
                {
                    match = true;
                    break;
                }
            }
            
            //the user is accepted if (we are in a exclude only filter and there's no match) 
            //            or	  (we are in a include only filter and there's a match)
            return !((FilterUserType == FilterByUserType.ExcludeOnly) == match);
        }

        /// <summary>
        /// Check if the given IP address is allowed throught the proxy by the
        /// current configuration
        /// </summary>
        public Boolean IsIPAccepted(string ip)
        {
            //are ip's already accepted?
            if (IPsThatWillNotBeAuthenticated.Contains(ip))
            {
                return true;
            }

            //if there's no filtering done => allow the user
            if (FilterUserType == FilterByUserType.NoFilter)
            {
                return true;
            }

            //if there's nothing in the list, and the user is allowed => no user will be accepted 
            //if the user is not allowed => every user will be accepted
            if (IpsList == null || IpsList.Count == 0)
            {
                return FilterUserType == FilterByUserType.ExcludeOnly;
            }

            Boolean match = false;
            
            //search List for a match
            foreach (String cIp in IpsList)
            {
                if (cIp.Equals(ip))
                {
                    match = true;
                    break;
                }
            }

            //the user is accepted if (we are in a exclude only filter and there's no match) 
            //            or	  (we are in a include only filter and there's a match)
            return !((FilterUserType == FilterByUserType.ExcludeOnly) == match);
        }
        #endregion
    }
}
