// Stand-in for the product's reporting server and the Enterprise Vault download page: console host of Server.
using System;
using System.Threading;

namespace ReporterServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage: ReporterServer.exe <apiUrl, e.g. http://127.0.0.1:18080/api> <dataFolder>");
                return 1;
            }

            var server = new Server(args[0], args[1]);
            server.Start();
            Console.WriteLine("ReporterServer: API at " + args[0] + ", data in " + server.DataFolder);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
