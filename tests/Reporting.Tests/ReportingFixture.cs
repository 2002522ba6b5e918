using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

// The tests change the working directory (DataLogger reads SqlStatements.xml from it, DBCore opens
// the history DB relative to it), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Reporting.Tests
{
    /// <summary>
    /// The SQL Server stand-in on a free 127.0.0.1 port with its databases in a temporary folder;
    /// one SQL login, sa / Reporting1.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        public const string User = "sa";
        public const string Password = "Reporting1";
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "sqlserver-" + Guid.NewGuid().ToString("N"));
        public SqlServerStandIn.Server Server;

        public SqlServerFixture()
        {
            Directory.CreateDirectory(DataDir);
            Start(0);
        }

        public string Address { get { return "127.0.0.1," + Server.Port; } }

        public void Start(int port)
        {
            Server = new SqlServerStandIn.Server(port, DataDir, new Dictionary<string, string> { { User, Password } });
        }

        public void Stop()
        {
            Server.Dispose();
            System.Data.SqlClient.SqlConnection.ClearAllPools();
        }

        private System.Net.Sockets.TcpListener dropper;
        private System.Threading.Thread dropping;
        private volatile bool back;

        /// <summary>
        /// The server goes away: its port now drops every connection at once, which SqlClient
        /// reports as error 2 (server not found). A closed port would instead make it retry for
        /// the whole connect timeout.
        /// </summary>
        public void GoDown()
        {
            int port = Server.Port;
            Stop();
            back = false;
            dropper = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, port);
            dropper.Start();
            dropping = new System.Threading.Thread(() =>
            {
                while (!back)
                {
                    if (dropper.Pending()) dropper.AcceptTcpClient().Close();
                    else System.Threading.Thread.Sleep(10);
                }
            });
            dropping.Start();
        }

        public void ComeBack()
        {
            int port = ((System.Net.IPEndPoint)dropper.LocalEndpoint).Port;
            back = true;
            dropping.Join();
            dropper.Stop();
            Start(port);
            // After failed opens SqlClient's pool keeps failing fast for a blocking period; the
            // test does not wait it out.
            System.Data.SqlClient.SqlConnection.ClearAllPools();
        }

        /// <summary>Reads the stand-in's SQLite file of a database directly.</summary>
        public object Scalar(string database, string sql)
        {
            using (SQLiteConnection c = new SQLiteConnection("Data Source=" + Path.Combine(DataDir, database + ".db")))
            {
                c.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(sql, c))
                    return cmd.ExecuteScalar();
            }
        }

        public virtual void Dispose()
        {
            Stop();
            try { Directory.Delete(DataDir, true); } catch { }
        }
    }
}
