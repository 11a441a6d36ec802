// Stand-in servers program: starts every stand-in on one loopback port (given as the first argument,
// default 8089) and runs until it is killed.
using System;

namespace StandInServers
{
    public class StandIns
    {
        public StandIns(int port)
        {
            Server = new StandInServer(port);
            Sessions = new SessionServer();
            Server.AddHost(SessionServer.Host, Sessions.Handle);
            Storage = new StorageServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "accounts.txt"));
            Server.AddHost(StorageServer.Host, Storage.Handle);
            Podcasts = new PodcastViewServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "podcasts.txt"));
            foreach (string host in new[] { "view1.example", "view2.example", "view3.example" })
            {
                Server.AddHost(host, Podcasts.Handle);
            }
        }

        public StandInServer Server { get; private set; }
        public SessionServer Sessions { get; private set; }
        public StorageServer Storage { get; private set; }
        public PodcastViewServer Podcasts { get; private set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var standIns = new StandIns(args.Length > 0 ? int.Parse(args[0]) : 8089);
            standIns.Server.Start();
            Console.WriteLine("stand-in servers listening on {0}", standIns.Server.ProxyUrl);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
