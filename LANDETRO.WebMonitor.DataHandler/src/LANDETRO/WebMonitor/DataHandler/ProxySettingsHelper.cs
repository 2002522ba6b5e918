using System;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Win32;
using LANDETRO.WebMonitor.Common;

namespace LANDETRO.WebMonitor.DataHandler
{
    public class ProxySettingsHelper
    {
        /// <summary>
        /// Saves the settings to an xml file
        /// </summary>
        /// <param name="xmlPath">the path of the xml file</param>
        /// <returns>a flag indicating the success of the operation</returns>
        public bool SaveSettings(string xmlPath, ProxyConfiguration pconfig, string encPath, bool doEncrypt, out string newPass)
        {
            bool isSaved = false;
            newPass = "";
            try
            {
                // When the file does not exist nothing is written, yet the method still reports
                // success.
                if (System.IO.File.Exists(xmlPath))
                {
                    if (pconfig.ChainedProxyEncryptedPassword != null && !pconfig.ChainedProxyEncryptedPassword.Trim().Equals(""))
                    {
                        // With doEncrypt false the password is saved exactly as given, so the
                        // caller must pass an already-encrypted value.
                        if (doEncrypt)
                        {
                            //encrypt the password before saving
                            encPath += "\\EncryptionModule.dll";
                            // The encrypter is loaded by reflection from encPath, and the type and
                            // method names must match the ones below exactly. Any load or invoke
                            // failure ends up in the catch block and the method returns false.
                            Assembly module = Assembly.LoadFrom(encPath);
                            Object[] arp = new Object[1];
                            arp[0] = pconfig.ChainedProxyEncryptedPassword;
                            pconfig.ChainedProxyEncryptedPassword = module.GetType("EncryptionModule.Encrypter").GetMethod("Encrypt").
                                Invoke(null, arp).ToString();
                        }
                    }
                    // Lets the caller keep the stored form of the password, encrypted or not, in
                    // step with what is written.
                    newPass = pconfig.ChainedProxyEncryptedPassword;
                    //then write them to the xml file
                    XmlSerializer writer = new XmlSerializer(typeof(ProxyConfiguration));
                    // Truncate empties the existing file before writing; if serialization then
                    // fails, the settings file is left empty or partial.
                    FileStream file = new FileStream(xmlPath, System.IO.FileMode.Truncate, System.IO.FileAccess.ReadWrite, System.IO.FileShare.Read);
                    writer.Serialize(file, pconfig);
                    file.Close();
                }
                isSaved = true;
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                isSaved = false;
            }
            return isSaved;
        }

        /// <summary>
        /// Loads the settings from the xml file
        /// In case of not finding the xml file, a new file is created
        /// with default values and returned
        /// </summary>
        /// <param name="xmlPath">the path of the xml file</param>
        /// <returns>Fully loaded ProxyConfiguration object</returns>
        public ProxyConfiguration LoadSettings(string xmlPath)
        {
            ProxyConfiguration pconfig = null;
            //load the XML file
            try
            {
                if (System.IO.File.Exists(xmlPath))
                {
                    XmlSerializer reader = new XmlSerializer(typeof(ProxyConfiguration));
                    FileStream file = new FileStream(xmlPath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                    pconfig = (ProxyConfiguration)reader.Deserialize(file);
                    file.Close();
                }
                else
                {
                    //create another file with the default values
                    CreateXML(xmlPath);
                    // Reads back the file just written; this returns null rather than throwing if
                    // the read fails.
                    pconfig = ProxyConfiguration.DeserializeConfiguration(xmlPath);
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
                // "throw ex" resets the stack trace to this line; the original is kept only in the
                // log entry.
                throw ex;
            }
            return pconfig;
        }

        public bool CheckIsForceGuest()
        {
            bool bRet = false;
            try
            {
                RegistryKey isForceGuest = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Lsa");
                // A missing key or missing value throws inside the try, and so does a value that
                // is not a DWORD; all of these end up as false.
                int value = (int)isForceGuest.GetValue("ForceGuest");
                if (value == 1)
                {
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.DataHandler");
            }
            return bRet;
        }

        /// <summary>
        /// Creates a file with the default values
        /// </summary>
        /// <param name="xmlPath">the path of the xml file</param>
        private void CreateXML(string xmlPath)
        {
            try
            {
                ProxyConfiguration pconfig = new ProxyConfiguration();
                //then write them to the xml file
                XmlSerializer writer = new XmlSerializer(typeof(ProxyConfiguration));
                FileStream file = new FileStream(xmlPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.Read);
                writer.Serialize(file, pconfig);
                file.Close();
            }
            catch (Exception ex)
            {
                DebugHelper.LogWarning("Error occured during creating XML file: " + ex, "LANDETRO.WebMonitor.DataHandler");
                throw ex;
            }
        }
    }
}
