// Stand-in for the proxy engine's end of the named pipe "webmon_webbasedusers" (the web-browsing
// quota service) that DataHandler.WebBrowsingSearch talks to. It answers each request (the fixed
// layout of WBUsersRequest) with one WBUsersResponse, from a plain text file of users' counts,
// one line per rule and user, tab-separated:
//     rule <TAB> user <TAB> BW|TIME <TAB> threshold <TAB> current count
// REQUEST_FIND answers "OK" with the line's values or "NOT FOUND"; REQUEST_SET stores imNewCount
// as the current count in the file and answers "OK". A malformed file answers "ERROR".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using LANDETRO.WebMonitor.DataHandler;

namespace WBUsersPipe
{
    public class WBUsersPipeServer
    {
        public const string PIPE_NAME = "webmon_webbasedusers";

        private readonly string countsFile;
        private readonly string pipeName;
        private volatile bool stopping;
        private Thread thread;

        public WBUsersPipeServer(string countsFile, string pipeName = PIPE_NAME)
        {
            this.countsFile = countsFile;
            this.pipeName = pipeName;
        }

        public void Start()
        {
            thread = new Thread(Run) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            stopping = true;
            // Wakes a WaitForConnection that is still waiting.
            try
            {
                using (var c = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
                    c.Connect(500);
            }
            catch (Exception)
            {
            }
            if (thread != null)
                thread.Join(2000);
        }

        /// <summary>
        /// The next instance is made before the answered one is disposed: the pipe's listening
        /// socket then stays open, and a client that connects in between is answered, not dropped.
        /// </summary>
        public void Run()
        {
            var server = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2);
            while (!stopping)
            {
                server.WaitForConnection();
                if (stopping)
                    break;
                var next = new NamedPipeServerStream(pipeName, PipeDirection.InOut, 2);
                try
                {
                    byte[] req = new byte[Marshal.SizeOf(typeof(WBUsersRequest))];
                    int read = 0;
                    while (read < req.Length)
                    {
                        int n = server.Read(req, read, req.Length - read);
                        if (n <= 0)
                            break;
                        read += n;
                    }
                    if (read < req.Length)
                        continue;

                    WBUsersResponse resp = Answer(Client<WBUsersRequest, WBUsersResponse>.FromBytes<WBUsersRequest>(req));
                    byte[] answer = Client<WBUsersRequest, WBUsersResponse>.ToBytes(resp);
                    server.Write(answer, 0, answer.Length);
                    server.Flush();
                }
                catch (IOException ex)
                {
                    Console.Error.WriteLine("WBUsersPipe: " + ex.Message);
                }
                finally
                {
                    server.Dispose();
                    server = next;
                }
            }
            server.Dispose();
        }

        public WBUsersResponse Answer(WBUsersRequest request)
        {
            WBUsersResponse resp = new WBUsersResponse();
            resp.dwVersion = request.dwVersion;
            resp.szRule = request.szRule;
            resp.szUser = request.szUser;
            resp.szStatus = "NOT FOUND";

            List<string[]> lines = new List<string[]>();
            try
            {
                if (File.Exists(countsFile))
                {
                    foreach (string line in File.ReadAllLines(countsFile))
                    {
                        if (line.Trim().Length == 0)
                            continue;
                        string[] f = line.Split('\t');
                        if (f.Length != 5)
                            throw new FormatException("bad line: " + line);
                        long.Parse(f[3]);
                        long.Parse(f[4]);
                        lines.Add(f);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("WBUsersPipe: " + ex.Message);
                resp.szStatus = "ERROR";
                return resp;
            }

            foreach (string[] f in lines)
            {
                if (f[0] != request.szRule || f[1] != request.szUser)
                    continue;

                if (request.eRequestType == WBUsersRequest.REQUEST_TYPE.REQUEST_SET)
                {
                    f[4] = request.imNewCount.ToString();
                    List<string> text = new List<string>();
                    foreach (string[] g in lines)
                        text.Add(string.Join("\t", g));
                    File.WriteAllLines(countsFile, text.ToArray());
                }

                resp.szStatus = "OK";
                resp.eRuleType = f[2] == "TIME" ? WBUsersResponse.RULE_TYPE.RULE_TIME : WBUsersResponse.RULE_TYPE.RULE_BW;
                resp.imThreshold = long.Parse(f[3]);
                resp.imCurrentCount = long.Parse(f[4]);
                break;
            }
            return resp;
        }
    }
}
