// Start of the web server stand-in (see WebServer.cs): DsaWebServer.exe <port> <data folder>
using System;
using System.Threading;

namespace DsaWebServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("Usage: DsaWebServer.exe <port> <data folder>");
                return 1;
            }

            using (var server = new WebServer(port, args[1]))
            {
                Console.WriteLine($"Serving {args[1]} on {server.Prefix}");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
