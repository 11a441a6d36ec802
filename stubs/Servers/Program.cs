// Stand-in servers program: starts every stand-in on one loopback port (given as the first argument,
// default 8089) and runs until it is killed.
// It writes the https stand-ins' certificate to the file given as the second argument (default stand-in.cer beside it).
// The third argument is the XMPP server the stand-ins publish through ("host" or "host:port", default localhost),
// the fourth the length of every station's tracks in seconds (default 180).
using System;

namespace StandInServers
{
    public class StandIns
    {
        private readonly XmppPublisher xmpp;
        private readonly StationStreamServer streams;

        public StandIns(int port, string xmppServer = "localhost", int trackSeconds = 180)
        {
            Server = new StandInServer(port);
            xmpp = new XmppPublisher(xmppServer);
            Sessions = new SessionServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "accounts.txt"));
            Server.AddHost(SessionServer.Host, Sessions.Handle);
            var musicTelevision = new MusicTelevisionServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "mtv-channels.txt"));
            Server.AddHost(MusicTelevisionServer.Host, musicTelevision.Handle);
            Server.AddHost(MusicTelevisionServer.CdnHost, musicTelevision.HandleCdn);
            Server.AddHost(MusicTelevisionServer.StreamHost, musicTelevision.HandleStream);
            new ArtistServers(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")).Register(Server);
            Storage = new StorageServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "accounts.txt"), xmpp);
            Server.AddHost(StorageServer.Host, Storage.Handle);
            ViewServers = new ViewServers(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "view_servers.txt"));
            foreach (string host in ViewServers.Hosts)
            {
                Server.AddHost(host, ViewServers.Handle);
            }
            Podcasts = new PodcastViewServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "podcasts.txt"), System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "images"));
            ViewServers.Parts.Add(Podcasts.Handle);
            UsageEvents = new UsageEventsServer();
            Server.AddHost(UsageEventsServer.Host, UsageEvents.Handle);
            GeoIp = new GeoIpServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "geoip.txt"));
            Server.AddHost(GeoIpServer.Host, GeoIp.Handle);
            Facebook = new FacebookServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "facebook_users.txt"));
            Server.AddHost(FacebookServer.DialogHost, Facebook.HandleDialog);
            Server.AddHost(FacebookServer.GraphHost, Facebook.HandleGraph);
            FbMapper = new FbMapperServer(Facebook);
            Server.AddHost(FbMapperServer.Host, FbMapper.Handle);
            TrackInfo = new TrackInfoServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "radio_tracks.txt"), System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "images"));
            Server.AddHost(TrackInfoServer.Host, TrackInfo.Handle);
            Radio = new RadioViewServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "radio_stations.txt"), System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "images"), trackSeconds);
            ViewServers.Parts.Add(Radio.Handle);
            streams = new StationStreamServer(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "radio_stations.txt"), trackSeconds, xmpp);
            streams.Register(Server);
        }

        public void Stop()
        {
            Server.Stop();
            streams.Stop();
            xmpp.Stop();
        }

        public StandInServer Server { get; private set; }
        public SessionServer Sessions { get; private set; }
        public StorageServer Storage { get; private set; }
        public PodcastViewServer Podcasts { get; private set; }
        public ViewServers ViewServers { get; private set; }
        public UsageEventsServer UsageEvents { get; private set; }
        public GeoIpServer GeoIp { get; private set; }
        public FacebookServer Facebook { get; private set; }
        public FbMapperServer FbMapper { get; private set; }
        public TrackInfoServer TrackInfo { get; private set; }
        public RadioViewServer Radio { get; private set; }
    }

    public static class Program
    {
        public static void Main(string[] args)
        {
            var standIns = new StandIns(args.Length > 0 ? int.Parse(args[0]) : 8089, args.Length > 2 ? args[2] : "localhost", args.Length > 3 ? int.Parse(args[3]) : 180);
            standIns.Server.Start();
            System.IO.File.WriteAllBytes(args.Length > 1 ? args[1] : System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stand-in.cer"),
                StandInServer.Certificate.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert));
            Console.WriteLine("stand-in servers listening on {0}", standIns.Server.ProxyUrl);
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
