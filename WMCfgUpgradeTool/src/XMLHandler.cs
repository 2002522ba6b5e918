/*
 * Writes a default proxy configuration to Interface\App_Data\proxyconfig.xml under the given
 * folder only when that file is missing, so existing settings survive reruns; failures are
 * ignored.
 */
using System;
using System.IO;

namespace WMCfgUpgradeTool
{
    public class XMLHandler
    {
        public XMLHandler()
        {
        }

        public static void CreateProxySettingsXML(String xmlPath)
        {
            try
            {
                xmlPath += @"\Interface\App_Data\proxyconfig.xml";
                if (!File.Exists(xmlPath))
                {
                    ProxyConfiguration proxyConfiguration = new ProxyConfiguration();
                    ProxyConfiguration.SerializeConfiguration(xmlPath, proxyConfiguration);
                }
            }
            catch (Exception) { }
        }
    }
}
