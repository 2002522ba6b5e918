/*
 * Unit tests for the GUI's helpers, each building its own input: a temporary SQLite file for the
 * notification list, a DataTable for the validators, a freshly generated CA certificate, and a
 * one-shot loopback TCP server for the upstream proxy check. No test shares state with another, so
 * none needs a fixture and they can run in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using CheckProxySettings;
using LandeTroCertificateManager;
using LANDETRO.WebMonitor.DataHandler;
using LANDETRO.WebMonitor.GUI;
using Xunit;

namespace GUI.Tests
{
    public class NotificationListTests
    {
        [Fact]
        public void SavedListReplacesTheStoredOne()
        {
            // A GUID-named file per run, so a repeated or parallel run never opens an old list.
            string db = Path.Combine(Path.GetTempPath(), "gui-notify-" + Guid.NewGuid() + ".db");
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + db + ";Version=3"))
            {
                conn.Open();
                // Seeds one address so the test can show that the later update replaces the stored
                // list rather than adding to it.
                new SQLiteCommand("CREATE TABLE [tb_NotificationEmailList] ([email_address] NVARCHAR(100)  NULL);" +
                    "INSERT INTO [tb_NotificationEmailList] VALUES ('old@example.com')", conn).ExecuteNonQuery();
            }
            NotificationHelper helper = new NotificationHelper(db, "tb_NotificationEmailList");
            Assert.Equal(new[] { "old@example.com" }, helper.GetEmailAddresses());

            // After this call the old address must be gone: only the two new ones are read back,
            // in the order given.
            helper.UpdateNotifications(new List<string> { "a@example.com", "b@example.com" });

            Assert.Equal(new[] { "a@example.com", "b@example.com" }, helper.GetEmailAddresses());
            File.Delete(db);
        }
    }

    public class ValidatorTests
    {
        [Fact]
        public void DuplicateCheckIgnoresCaseAndIsScopedToTheItemType()
        {
            DataTable list = new DataTable();
            list.Columns.Add("Value");
            list.Columns.Add("ItemType");
            list.Rows.Add("DOMAIN\\Jo", "user");

            // The match ignores case, so "DOMAIN\\Jo" is found as "domain\\jo"; with a type given,
            // only rows of that ItemType count, so "group" misses the "user" row; the value is not
            // trimmed, so a leading space misses.
            Assert.True(ValidatorMethods.IsValueInList(list, "domain\\jo"));
            Assert.True(ValidatorMethods.IsValueInList(list, "domain\\jo", "user"));
            Assert.False(ValidatorMethods.IsValueInList(list, "domain\\jo", "group"));
            Assert.False(ValidatorMethods.IsValueInList(list, " domain\\jo"));
        }

        [Theory]
        [InlineData("admin@example.com", true)]
        [InlineData("admin@example", false)]
        [InlineData("admin example.com", false)]
        [InlineData("", false)]
        public void EmailNeedsNameAtDomain(string address, bool valid)
        {
            // A name, an "@" and a domain with a dot are expected: "admin@example" lacks the dot,
            // the space splits the other address, and an empty string fails.
            Assert.Equal(valid, ValidatorMethods.EmailValid(address));
        }
    }

    public class CertificateTests
    {
        [Fact]
        public void CreatedCaCertificateExportsAndImportsWithItsKey()
        {
            DateTime to = DateTime.Now.AddYears(2);
            // The CN value is quoted here, yet the issuer read back below is expected without
            // quotes; the start one day back puts the certificate in force at once.
            byte[] stored = CertificateManager.CreateCACertificate("CN=\"Proxy CA\"", DateTime.Now.AddDays(-1), to);

            // ProxySettings reads the stored bytes without a password and shows the issuer after "CN=".
            X509Certificate2 cert = new X509Certificate2(stored);
            Assert.True(cert.HasPrivateKey);
            Assert.Equal("Proxy CA", cert.IssuerName.Name.Substring(3));
            // Only the date is compared, since the stored NotAfter may differ from 'to' in time of
            // day or precision.
            Assert.Equal(to.Date, cert.NotAfter.Date);
            X509BasicConstraintsExtension ca = (X509BasicConstraintsExtension)cert.Extensions["2.5.29.19"];
            Assert.True(ca.CertificateAuthority);

            // Exporting as Cert must drop the private key yet keep the same certificate, checked
            // by thumbprint.
            X509Certificate2 publicOnly = new X509Certificate2(CertificateManager.ExportCACertificate(stored, X509ContentType.Cert));
            Assert.False(publicOnly.HasPrivateKey);
            Assert.Equal(cert.Thumbprint, publicOnly.Thumbprint);

            string pfx = Path.Combine(Path.GetTempPath(), "gui-cert-" + Guid.NewGuid() + ".pfx");
            File.WriteAllBytes(pfx, CertificateManager.ExportCACertificate(stored, X509ContentType.Pfx));
            // The test expects the exported PFX to import with a null password and to keep both
            // its key and its thumbprint.
            X509Certificate2 imported = new X509Certificate2(CertificateManager.ImportCACertificate(pfx, null));
            File.Delete(pfx);
            Assert.True(imported.HasPrivateKey);
            Assert.Equal(cert.Thumbprint, imported.Thumbprint);
        }
    }

    public class UpstreamProxyTests
    {
        /// <summary>
        /// Listens on loopback port 0 so the system picks a free port, answers exactly one
        /// connection with the given reply, and returns that port for the code under test to dial.
        /// </summary>
        private static int ServeOnce(string reply)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // Reads the first line of the request before replying so the reply comes after
                    // the client has sent; the rest of the request is ignored.
                    new StreamReader(stream).ReadLine();
                    byte[] bytes = Encoding.ASCII.GetBytes(reply);
                    stream.Write(bytes, 0, bytes.Length);
                }
                listener.Stop();
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        [Theory]
        [InlineData("HTTP/1.1 200 OK\r\nContent-Length: 0\r\n\r\n", true)]
        [InlineData("HTTP/1.1 407 Proxy Authentication Required\r\n\r\n", false)]
        [InlineData("SSH-2.0-OpenSSH\r\n", false)]
        public void ProxyWorksOnlyWhenItPassesTheRequest(string reply, bool ok)
        {
            // Only the 200 reply counts as a working proxy: a 407 demands credentials, and the SSH
            // banner is not HTTP at all.
            Assert.Equal(ok, CheckProxy.UpstreamProxyTesting("127.0.0.1", ServeOnce(reply)));
        }

        [Fact]
        public void NoListenerMeansFailure()
        {
            // Binds a free port and releases it at once, so the check dials a port with nothing
            // listening and must return false rather than throw.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Assert.False(CheckProxy.UpstreamProxyTesting("127.0.0.1", port));
        }
    }
}
