/*
 * Controls anonymized reporting. It caches the on/off status in application state, backed by the
 * configuration database, and pushes changes to the data service over IPC. It converts user names
 * and IP addresses to and from their hashes through AnonymizationHandler, and stores and checks a
 * pair of passwords as SHA-1 hashes in Base64. The status cache is shared by every request of the
 * application, so the status must be changed through UpdateAnonymizationStatus or the cached value
 * no longer matches the database.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Caching;
using LANDETRO.WebMonitor.DataFactory.Base;
using LANDETRO.WebMonitor.DataHandler;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Cryptography;
using System.Text;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public class AnonymizationHelper
    {
        /// <summary>
        /// The first call reads the database and caches the result; later calls return the cached
        /// bool without touching the database.
        /// </summary>
        public static bool AnonymizationEnabled(HttpContext context)
        {
            if (context.Application["AnonymizationStatus"] == null)
            {
                //Query db for status                
                ConfigSettings conf = new ConfigSettings(DBHelper.GetConfigurationDBPath(context.Request), "Config");
                conf.OptionName = "AnonymizationStatus";
                string status = conf.GetOptionValue("disabled");

                // Only the exact text "enabled" turns anonymization on; a missing option reads as
                // "disabled".
                if (status.Equals("enabled"))
                {
                    context.Application["AnonymizationStatus"] = true;
                    return true;
                }
                else
                {
                    context.Application["AnonymizationStatus"] = false;
                    return false;
                }
            }
            else
            {
                return (bool)context.Application["AnonymizationStatus"];
            }
        }

        public static void UpdateAnonymizationStatus(HttpContext context, bool enabled)
        {
            //Update cached status
            context.Application["AnonymizationStatus"] = enabled;

            //Update database
            ConfigSettings conf = new ConfigSettings(DBHelper.GetConfigurationDBPath(context.Request), "Config");
            conf.OptionName = "AnonymizationStatus";
            if (enabled)
            {
                conf.UpdateOptionValue("enabled");
            }
            else
            {
                conf.UpdateOptionValue("disabled");
            }

            // The data service is told about the change over an IPC channel. Failures here are
            // swallowed, so the cache and the database are updated even when the service cannot be
            // reached.
            IpcClientChannel conn = new IpcClientChannel();
            try
            {
                ChannelHelper.RegisterChannel(conn);
                IDBCore dbCore = (IDBCore)Activator.GetObject(typeof(IDBCore), @"ipc://WMonDataService/DBCore");
                dbCore.ChangeReportingAnonymizationStatus(enabled);                
            }
            catch (Exception )
            {                
            }
            finally
            {
                // The channel is unregistered whether or not the call succeeded.
                ChannelHelper.UnregisterChannel(conn);
            }
        }


        /// <summary>
        /// Null or empty input is returned unchanged.
        /// </summary>
        public static string HashUser(string userName)
        {
            if (string.IsNullOrEmpty(userName))
                return userName;

            Regex regex = new Regex(@"\b(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\.(25[0-5]|2[0-4][0-9]|[01]?[0-9][0-9]?)\b");
            if (regex.Match(userName).Success)
                return AnonymizationHandler.GetInstance().GetIpHash(userName);
            else
                return AnonymizationHandler.GetInstance().GetUserHash(userName);
        }

        public static string HashIP(string ipAddress)
        {
            if (string.IsNullOrEmpty(ipAddress))
                return ipAddress;

            return AnonymizationHandler.GetInstance().GetIpHash(ipAddress);
        }

        public static string UnHashUser(string userHash)
        {
            if (string.IsNullOrEmpty(userHash))
                return userHash;

            // A hash that contains the text "User" is resolved as a user, and any other hash as an
            // IP address.
            if (userHash.IndexOf("User") == -1)
            {
                return AnonymizationHandler.GetInstance().GetIpFromHash(userHash);
            }
            else
            {
                return AnonymizationHandler.GetInstance().GetUserFromHash(userHash);
            }
        }

        public static string UnHashIP(string ipHash)
        {
            if (string.IsNullOrEmpty(ipHash))
                return ipHash;

            return AnonymizationHandler.GetInstance().GetIpFromHash(ipHash);
        }

        /// <summary>
        /// Save all passwords
        /// </summary>
        public static void SavePasswords(HttpRequest request, string password1, string password2)
        {
            // Password1 is written before Password2, so if the second write throws, the first is
            // already stored.
            SavePassword1(request, password1);
            SavePassword2(request, password2);
        }

        /// <summary>
        /// Save Password1
        /// </summary>
        public static void SavePassword1(HttpRequest request, string password1)
        {
            ConfigSettings conf = new ConfigSettings(DBHelper.GetConfigurationDBPath(request), "Config");
            conf.OptionName = "Password1";            
            string currentPass = conf.GetOptionValue(string.Empty);
            conf.UpdateOptionValue(EncodePassword(password1));
        }

        /// <summary>
        /// Save Password2
        /// </summary>
        public static void SavePassword2(HttpRequest request, string password2)
        {
            ConfigSettings conf = new ConfigSettings(DBHelper.GetConfigurationDBPath(request), "Config");
            conf.OptionName = "Password2";
            string currentPass = conf.GetOptionValue(string.Empty);
            conf.UpdateOptionValue(EncodePassword(password2));            
        }

        
        /// <summary>
        /// Validates if passwords match
        /// </summary>
        public static bool ValidatePasswords(HttpRequest request, string password1, string password2)
        {
            //Check Passwords
            ConfigSettings conf = new ConfigSettings(DBHelper.GetConfigurationDBPath(request), "Config");
            conf.OptionName = "Password1";
            string currentPass1 = conf.GetOptionValue(string.Empty);

            conf.OptionName = "Password2";
            string currentPass2 = conf.GetOptionValue(string.Empty);

            string inputPass1 = EncodePassword(password1);
            string inputPass2 = EncodePassword(password2);

            // Both passwords must match their stored hashes. A missing stored value reads as
            // empty, which never equals a 28-character Base64 digest, so validation fails until
            // the passwords have been saved.
            if (inputPass1.Equals(currentPass1) && inputPass2.Equals(currentPass2))
                return true;
            
            return false;
        }

        /// <summary>
        /// Gets the hash for the password
        /// </summary>
        private static string EncodePassword(string password)
        {
            // Hashes the password's ASCII bytes with SHA-1 and returns the 20-byte digest as 28
            // Base64 characters; equal inputs always give equal strings, which ValidatePasswords
            // relies on.
            SHA1CryptoServiceProvider sha1 = new SHA1CryptoServiceProvider();
            ASCIIEncoding encoder = new ASCIIEncoding();
            byte[] combined = sha1.ComputeHash(encoder.GetBytes(password));
            return Convert.ToBase64String(combined);
        }
    }
}
