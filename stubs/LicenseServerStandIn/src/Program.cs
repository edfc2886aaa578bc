// Entry point of the local licence / analytics server stand-in: LicenseServerStandIn.exe [port] (default 8765).
using System;
using System.Threading;

namespace LicenseServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8765;

            StandInServer server = new StandInServer(port);
            server.Start();
            Console.WriteLine("Licence / analytics stand-in listening on " + server.Url + "/ (Ctrl+C stops it)");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();

            server.Stop();
        }
    }
}
