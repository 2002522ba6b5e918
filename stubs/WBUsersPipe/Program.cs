// Runs the stand-in of the engine's quota pipe (see WBUsersPipeServer.cs) until Ctrl+C:
//     mono WBUsersPipe.exe COUNTS_FILE
using System;
using System.Threading;

namespace WBUsersPipe
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: WBUsersPipe.exe COUNTS_FILE");
                return 2;
            }
            WBUsersPipeServer server = new WBUsersPipeServer(args[0]);
            Console.WriteLine("Serving pipe " + WBUsersPipeServer.PIPE_NAME + " from " + args[0]);
            server.Run();
            return 0;
        }
    }
}
