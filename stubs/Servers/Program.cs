// Stand-in servers program: starts every stand-in on one loopback port (given as the first argument,
// default 8089) and runs until it is killed.
using System;

namespace StandInServers
{
    public static class Program
    {
        public static StandInServer Create(int port)
        {
            var server = new StandInServer(port);
            var sessions = new SessionServer();
            server.AddHost(SessionServer.Host, sessions.Handle);
            return server;
        }

        public static void Main(string[] args)
        {
            StandInServer server = Create(args.Length > 0 ? int.Parse(args[0]) : 8089);
            server.Start();
            Console.WriteLine("stand-in servers listening on {0}", server.ProxyUrl);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
