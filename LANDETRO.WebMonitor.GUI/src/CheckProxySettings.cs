// Network checks of the proxy settings page: other WPAD servers on the network, whether TCP port 80
// is free for the WPAD server, and whether an upstream (chained) proxy answers.
namespace CheckProxySettings
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;
    using System.Text;
    using LANDETRO.WebMonitor.Common;

    public static class CheckWPADServices
    {
        private const string CATEGORY = "LANDETRO.WebMonitor.GUI";

        /// <summary>
        /// Looks up the WPAD names (wpad, wpad.domain) in DNS and asks each address found for
        /// /wpad.dat. Returns one "Host: name (address)" line per server that serves the file,
        /// or an empty text when none does.
        /// </summary>
        public static string GetWPADService()
        {
            StringBuilder found = new StringBuilder();
            List<string> names = new List<string> { "wpad" };
            string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            if (!string.IsNullOrEmpty(domain))
                names.Add("wpad." + domain);

            List<IPAddress> seen = new List<IPAddress>();
            foreach (string name in names)
            {
                IPAddress[] addresses;
                try
                {
                    addresses = Dns.GetHostAddresses(name);
                }
                catch (SocketException)
                {
                    continue;
                }
                foreach (IPAddress address in addresses)
                {
                    if (seen.Contains(address))
                        continue;
                    seen.Add(address);
                    if (ServesWpad(address))
                        found.Append("Host: " + name + " (" + address + ")\n");
                }
            }
            return found.ToString();
        }

        private static bool ServesWpad(IPAddress address)
        {
            try
            {
                string host = address.AddressFamily == AddressFamily.InterNetworkV6 ? "[" + address + "]" : address.ToString();
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://" + host + "/wpad.dat");
                request.Proxy = null;
                request.Timeout = 3000;
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogInfo("No WPAD file at " + address + ": " + ex.Message, CATEGORY);
                return false;
            }
        }

        /// <summary>
        /// True when nothing on this machine listens on TCP port 80, so the WPAD server can use it.
        /// </summary>
        public static bool CheckPort80()
        {
            foreach (IPEndPoint listener in IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners())
            {
                if (listener.Port == 80)
                    return false;
            }
            return true;
        }
    }

    public static class CheckProxy
    {
        /// <summary>
        /// The page fetched through the upstream proxy by UpstreamProxyTesting.
        /// </summary>
        public static string TestUrl = "http://www.example.com/";

        /// <summary>
        /// Sends a GET for TestUrl to the proxy at host:port and returns true when it answers with
        /// a 2xx or 3xx status within 10 seconds.
        /// </summary>
        public static bool UpstreamProxyTesting(string host, int port)
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    IAsyncResult connecting = client.BeginConnect(host.Trim(), port, null, null);
                    if (!connecting.AsyncWaitHandle.WaitOne(10000))
                        return false;
                    client.EndConnect(connecting);
                    client.ReceiveTimeout = 10000;
                    client.SendTimeout = 10000;

                    NetworkStream stream = client.GetStream();
                    byte[] request = Encoding.ASCII.GetBytes("GET " + TestUrl + " HTTP/1.0\r\nHost: " + new Uri(TestUrl).Authority + "\r\n\r\n");
                    stream.Write(request, 0, request.Length);
                    string statusLine = new StreamReader(stream, Encoding.ASCII).ReadLine();

                    // "HTTP/1.x 200 OK": the status code is the second field.
                    string[] fields = statusLine == null ? new string[0] : statusLine.Split(' ');
                    return fields.Length > 1 && fields[0].StartsWith("HTTP/") && (fields[1].StartsWith("2") || fields[1].StartsWith("3"));
                }
            }
            catch (Exception ex)
            {
                DebugHelper.LogError(ex, "LANDETRO.WebMonitor.GUI");
                return false;
            }
        }
    }
}
