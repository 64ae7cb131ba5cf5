// Stands in for the Syrarel web services (sign-in, sync and error services), which can't be had here.
// Usage: SyrarelServices.exe <port> [folder for what the error service receives]
using System;
using System.IO;
using System.Threading;

namespace SyrarelServices
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string dataDir = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "received");
            new Server(port, dataDir).Start();
            Console.WriteLine("listening on http://127.0.0.1:" + port + "/");
            // Runs until killed; stdin is not read, so a closed stdin does not end it.
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
