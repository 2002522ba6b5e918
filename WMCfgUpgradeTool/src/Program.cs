/*
 * Reads switches of the form /name=value from the command line, takes the install folder from
 * /path or else from the product's registry entry, and then runs the setup steps in order. Unless
 * /fbdbonly is given, it runs the database upgrade with every parsed value, writes a default proxy
 * configuration XML if none exists, and makes sure the ASP.NET temporary files folder exists. The
 * Firebird history database step runs last in both cases. A console is attached first so that
 * output reaches the console that launched the tool.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Data;
using System.IO;
using WMCfgUpgradeTool;

namespace WMCfgUpgradeTool
{
    class Program
    {
        /// <summary>
        /// Passed as the process id, this value tells AttachConsole to use the parent process's
        /// console.
        /// </summary>
        const uint ATTACH_PARENT_PROCESS = 0xFFFFFFFF;

        [DllImport("Kernel32.dll")]
        static extern bool AttachConsole(uint dwProcessId);

        [DllImport("Kernel32.dll")]
        static extern bool AllocConsole();

        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                AttachConsole(ATTACH_PARENT_PROCESS);

            }
            catch
            {
                AllocConsole();
            }
            string regKey = "";
            string regServer = "";
            string regPort = "";
            string regTO = "";
            string regFrom = "";
            string regVersion = "";
            string regBuild = "";
            string regIPUser = "";
            bool regUpgrade = false;
            bool isMultiUser = false;
            string arg = "";
            string strValue = "";
            string[] split;
            bool fbdbOnly = false;
            string path = "";

            foreach (String s in args)
            {
                // Only the text between the first and second '=' is kept, so /path=C:\a=b yields
                // C:\a, and a switch with no '=' gets an empty value.
                split = s.Split('=');
                arg = split[0];
                strValue = "";
                if (split.Length > 1) strValue = split[1];
                // Switch names match without regard to case after trimming, values are taken as
                // typed, and unknown switches are ignored; a later repeat of a switch overwrites
                // the earlier value.
                switch (arg.ToLower().Trim())
                {
                    case "/key":
                        regKey = strValue;
                        break;
                    case "/server":
                        regServer = strValue;
                        break;
                    case "/port":
                        regPort = strValue;
                        break;
                    case "/to":
                        regTO = strValue;
                        break;
                    case "/from":
                        regFrom = strValue;
                        break;
                    case "/version":
                        regVersion = strValue;
                        break;
                    case "/build":
                        regBuild = strValue;
                        break;
                    case "/ipuser":
                        regIPUser = strValue;
                        break;
                    case "/mu":
                        if (strValue.Equals("1")) isMultiUser = true;
                        break;
                    case "/u":
                        // Any non-empty value turns this on, even /u=0, while a bare /u leaves it
                        // off.
                        if (strValue != "") regUpgrade = true;
                        break;
                    case "/fbdbonly":
                        if (strValue != "") fbdbOnly = true;
                        break;
                    case "/path":
                        if (strValue != "")
                        {
                            path = strValue;
                            // A trailing backslash is added, so /path=C:\App becomes C:\App\.
                            if (!path.EndsWith(@"\"))
                                path = path + @"\";
                        }
                        break;
                }
            }
            string installpath = "";
            if (path == "")
            {
                RegistryKey regk = Microsoft.Win32.Registry.LocalMachine;
                regk = regk.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor", false);
                // A missing key or Path value leaves the install folder empty, and the folders
                // later appended to it then resolve from the current drive's root.
                object regPath = regk == null ? null : regk.GetValue("Path");
                installpath = regPath == null ? "" : regPath.ToString();
            }
            else
            {
                installpath = path;
            }
            if (!fbdbOnly)
            {
                DBUpgrader dbUpg = new DBUpgrader(regKey, regServer, regPort, regTO, regFrom, regUpgrade, installpath, regVersion, regBuild, regIPUser, isMultiUser);
                XMLHandler.CreateProxySettingsXML(installpath);
                string netTempPath = System.Environment.GetEnvironmentVariable("SystemRoot");
                // With SystemRoot set to C:\Windows this gives
                // C:\Windows\Microsoft.NET\Framework\v2.0.50727\Temporary ASP.NET Files.
                netTempPath += @"\Microsoft.NET\Framework\v2.0.50727\Temporary ASP.NET Files";
                if (!Directory.Exists(netTempPath))
                    Directory.CreateDirectory(netTempPath);
            }
            // Creates the Firebird history database when it is absent, on a full run as with /fbdbonly.
            new HistoryFBDBHandler(installpath);
        }
    }
}
