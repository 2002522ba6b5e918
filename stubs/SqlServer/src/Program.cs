// Stand-in for Microsoft SQL Server (the reporting database of 001 DataLogger and 002 DBCore).
// A small TDS 7.4 server for Mono's System.Data.SqlClient: it listens on 127.0.0.1 only, takes
// SQL logins, and hands the T-SQL the project sends to SQLite (one file per database in the data
// folder). Start: mono SqlServer.exe PORT DATADIR [USER:PASSWORD ...]
// With logins given, only those are accepted; with none, any SQL login is accepted.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SqlServer.exe PORT DATADIR [USER:PASSWORD ...]");
                return 2;
            }
            int port = int.Parse(args[0]);
            string dataDir = Path.GetFullPath(args[1]);
            Directory.CreateDirectory(dataDir);
            Dictionary<string, string> logins = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            for (int i = 2; i < args.Length; i++)
            {
                int c = args[i].IndexOf(':');
                if (c > 0)
                    logins[args[i].Substring(0, c)] = args[i].Substring(c + 1);
            }
            TcpListener listener = Start(port, dataDir, logins);
            Console.WriteLine("SqlServer stand-in listening on 127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port + " data " + dataDir);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>Listens on 127.0.0.1 (port 0: any free port) and serves each client on its own thread.</summary>
        public static TcpListener Start(int port, string dataDir, Dictionary<string, string> logins)
        {
            return new Server(port, dataDir, logins).Listener;
        }
    }

    /// <summary>A running stand-in; Dispose stops listening and drops every client connection.</summary>
    public class Server : IDisposable
    {
        public readonly TcpListener Listener;
        private readonly List<TcpClient> clients = new List<TcpClient>();
        private readonly Thread accept;
        private volatile bool stopped;

        public Server(int port, string dataDir, Dictionary<string, string> logins)
        {
            Listener = new TcpListener(IPAddress.Loopback, port);
            Listener.Start();
            // Polls instead of blocking in Accept, so that Dispose really frees the port for reuse.
            accept = new Thread(() =>
            {
                while (!stopped)
                {
                    if (!Listener.Pending())
                    {
                        Thread.Sleep(10);
                        continue;
                    }
                    TcpClient client = Listener.AcceptTcpClient();
                    lock (clients) clients.Add(client);
                    TdsSession session = new TdsSession(client, dataDir, logins);
                    Thread t = new Thread(session.Run);
                    t.IsBackground = true;
                    t.Start();
                }
            });
            accept.IsBackground = true;
            accept.Start();
        }

        public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

        public void Dispose()
        {
            stopped = true;
            accept.Join();
            Listener.Stop();
            lock (clients)
            {
                foreach (TcpClient c in clients)
                    c.Close();
                clients.Clear();
            }
        }
    }
}
