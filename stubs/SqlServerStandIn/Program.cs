// Stand-in for SQL Server (see TdsServer.cs): serves on 127.0.0.1 at the port of its App.config, or the
// one on its command line. Usage: mono SqlServerStandIn.exe [port]
using System;
using System.Configuration;
using System.Threading;

namespace SqlServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (TdsServer server = new TdsServer(int.Parse(args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["Port"])))
            {
                Console.WriteLine("SQL Server stand-in on 127.0.0.1:" + server.Port);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
