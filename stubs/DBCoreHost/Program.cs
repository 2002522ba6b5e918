// Stand-in for the product's service host (ML.Remoting), doing the host's part for DBCore and no
// more: it runs in the install folder (the Firebird path is relative), traces to the console,
// opens the IPC channel "WMonDataService", initialises DBCore and publishes it as "DBCore"
// (ipc://WMonDataService/DBCore) until a line or the end of its standard input, then calls UnInit.
// (Embedded Firebird takes over SIGINT and SIGTERM, so the host does not stop on those.)
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Microsoft.Win32;

namespace DBCoreHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            RegistryKey installKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\LANDETRO\WebMonitor");
            if (installKey == null)
            {
                Console.Error.WriteLine(@"HKLM\SOFTWARE\LANDETRO\WebMonitor is missing: lay out an install first.");
                return 1;
            }
            string installPath = Convert.ToString(installKey.GetValue("Path"));
            Directory.SetCurrentDirectory(installPath);

            Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
            Trace.AutoFlush = true;

            IpcServerChannel channel = new IpcServerChannel("WMonDataService");
            ChannelServices.RegisterChannel(channel, false);

            DBCore.DBCore core = new DBCore.DBCore();
            core.Init(installPath);
            RemotingServices.Marshal(core, "DBCore");
            Console.WriteLine("DBCore published on ipc://WMonDataService/DBCore; Enter or end of input stops it");

            Console.In.ReadLine();

            RemotingServices.Disconnect(core);
            core.UnInit();
            ChannelServices.UnregisterChannel(channel);
            Console.WriteLine("DBCore stopped");
            // FirebirdClient's own clean-up at process exit runs over its pools in parallel, which
            // Mono's shutdown no longer serves (the process was seen to hang there): the pools are
            // cleared while the runtime still runs.
            FirebirdSql.Data.FirebirdClient.FbConnection.ClearAllPools();
            return 0;
        }
    }
}
