// Stand-in for the application server: `mono KNmRcgraServer.exe PORT [DATABASE]` serves the
// contract on net.tcp://localhost:PORT/ until it is stopped.
using System;
using System.ServiceModel;
using System.Threading;

namespace KNmRcgraServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            ServiceHost host = KNmRcgraService.Start(int.Parse(args[0]), args.Length > 1 ? args[1] : null);
            Console.WriteLine("KNmRcgraServer listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
