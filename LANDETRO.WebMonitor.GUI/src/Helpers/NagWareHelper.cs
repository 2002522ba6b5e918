/*
 * Reads license and product details, namely the license key from the configuration database and
 * several values from the product's key under HKEY_LOCAL_MACHINE\SOFTWARE, and builds a purchase
 * link and an evaluation-extension link from them. Every reader catches any exception, logs it
 * through DebugHelper.LogError under the GUI source name and returns its default (true for the two
 * flags, empty text for the rest), so callers never see an exception. The link builders call these
 * readers each time, which reopens the registry key for every value they put into a link.
 */
using System;
using System.Web;
using Microsoft.Win32;

using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.DataFactory.Base;

namespace LANDETRO.WebMonitor.GUI.Helpers
{
    public class NagWareHelper
    {
        public static string GetLicenseKey(string dbPath)
        {
            string LicKey=string.Empty;
            try
            {
                // The key is read with "Config" and the option name Lic_Key; if anything fails,
                // the key stays empty and the link gets an empty key parameter.
                ConfigSettings DBConfig = new ConfigSettings(dbPath, "Config");
                DBConfig.OptionName = "Lic_Key";
                LicKey=DBConfig.GetOptionValue("Evaluation");
            }
            catch(Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
            return LicKey;
        }

        public static bool GetStatusNotificationsFlag()
        {
            bool statusNotifications = true;
            try
            {
                RegistryKey WebMonitorRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");
                if (WebMonitorRegKey != null)
                {
                    // GetValue gives null for a missing value and Convert.ToUInt64(null) is 0, so
                    // an absent StatusNotifications value turns the flag off while 1 keeps it on;
                    // a text or negative value throws, and the caught error leaves true.
                    ulong SNValue = Convert.ToUInt64(WebMonitorRegKey.GetValue("StatusNotifications"));
                    if (SNValue == 0) statusNotifications = false;
                }
                WebMonitorRegKey.Close();
            }
            catch(Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
            return statusNotifications;            
        }

        public static bool GetAdvancedRequestsFlag()
        {
            // Holds the AdvancedRequests result despite its name; the rules match the status flag:
            // 0 or an absent value gives false, any other number gives true.
            bool statusNotifications = true;
            try
            {
                RegistryKey WebMonitorRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");
                if (WebMonitorRegKey != null)
                {
                    ulong ARValue = Convert.ToUInt64(WebMonitorRegKey.GetValue("AdvancedRequests"));
                    if (ARValue == 0) 
                        statusNotifications = false;
                }
                WebMonitorRegKey.Close();
            }
            catch (Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
            return statusNotifications;  
        }

        public static string GetProductUniqueID()
        {
            string uniqueID=string.Empty;
            try
            {
                RegistryKey WebMonitorRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");
                
                // Convert.ToString of a missing value gives an empty string, so the ID comes back
                // empty rather than null.
                if (WebMonitorRegKey != null)
                    uniqueID= Convert.ToString(WebMonitorRegKey.GetValue("ID"));
                
                WebMonitorRegKey.Close();
            }
            catch(Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
            return uniqueID;
        }

        /// <summary>
        /// Supplies the base address for both links; an empty result makes them use the built-in
        /// shop address.
        /// </summary>
        public static string GetEcomRedirectorURL()
        {
            string ecomRedirectorURL=string.Empty;
            try
            {
                RegistryKey WebMonitorRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");

                if (WebMonitorRegKey != null)
                    ecomRedirectorURL = Convert.ToString(WebMonitorRegKey.GetValue("EcomRedirectorURL"));

                WebMonitorRegKey.Close();
            }
            catch (Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
            return ecomRedirectorURL;
        }

        public static string GetEcomCHURL()
        {
            string ecomCHURL = string.Empty;
            try
            {
                RegistryKey WebMonitorRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");

                if (WebMonitorRegKey != null)
                    ecomCHURL = Convert.ToString(WebMonitorRegKey.GetValue("EcomCHURL"));

                WebMonitorRegKey.Close();
            }
            catch (Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
            return ecomCHURL;
        }           
        
        /// <summary>
        /// Returns the Build value as text, or empty when the value is missing or reading fails.
        /// </summary>
        public static string GetBuild()
        {
            string Build=string.Empty;
            try
            {
                RegistryKey WebMonitorRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");
                if (WebMonitorRegKey != null)
                    Build = Convert.ToString(WebMonitorRegKey.GetValue("Build"));
                WebMonitorRegKey.Close();
            }
            catch (Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }

            return Build;
        }

         /// <summary>
         /// Returns the WMonVer value, which both link builders compare with "net" to choose the
         /// product id.
         /// </summary>
         public static string GetWMonVersion()
        {
            string version = "";
            try
            {
                RegistryKey WebMonitorRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");

                if (WebMonitorRegKey != null)
                    version = Convert.ToString(WebMonitorRegKey.GetValue("WMonVer"));
                
            }
            catch (Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
            return version;
        }

        public static string GetBuyNowLink(string dbPath, HttpRequest Request)
        {
            string link = string.Empty;
            try
            {
                string redirectorURL = GetEcomRedirectorURL();
                // A blank or whitespace-only registry value falls back to the built-in shop
                // address.
                if (redirectorURL.Trim() == string.Empty)
                    redirectorURL = @"https://shop.example/link/entry.aspx";

                string productID = "";
                // The comparison is exact and case-sensitive: only "net" gives WEBMONNET, while
                // "NET", empty or any other text gives WEBMON.
                if (GetWMonVersion().Equals("net") == true)
                    productID = "WEBMONNET";
                else
                    productID = "WEBMON";

                // Values are appended unencoded in a fixed order, e.g.
                // <redirector>?page=shop&iid=<ID>&pid=WEBMON&lid=en&vid=5&key=<key>&pfb=32; a
                // reader that failed contributes an empty value rather than stopping the link.
                link = redirectorURL;
                link += ("?page=shop");
                link += ("&iid=" + GetProductUniqueID());
                link += ("&pid=" + productID);
                link += ("&lid=en");
                link += ("&vid=5");
                link += ("&key=" + GetLicenseKey(dbPath));
                link += ("&pfb=32");
            }
            catch (Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
           
            return link;
        }

        public static string GetExtendEvaluationLink(HttpRequest Request)
        {
            string link = string.Empty;
            try
            {
                string redirectorURL = GetEcomRedirectorURL();
                if (redirectorURL.Trim() == string.Empty)
                    redirectorURL = @"https://shop.example/link/entry.aspx";

                string productID = "";
                if (GetWMonVersion().Equals("net") == true)
                    productID = "WEBMONNET";
                else
                    productID = "WEBMON";

                link = redirectorURL;
                // Same parameters as the purchase link, except page=exteval, no license key, and
                // src=1 added at the end.
                link += ("?page=exteval");
                link += ("&iid=" + GetProductUniqueID());
                link += ("&pid=" + productID);
                link += ("&lid=en");
                link += ("&vid=5");
                link += ("&pfb=32");
                link += ("&src=1");
            }
            catch (Exception err)
            {
                Common.DebugHelper.LogError(err, "LANDETRO.WebMonitor.GUI");
            }
            return link;
        }
    }
}
