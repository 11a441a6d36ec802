using System;
using System.IO;
using System.Net;
using System.Reflection;
using IxroVexHost;
using StandInServers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxroVex.Tests
{
    // The stand-in servers on a free loopback port, reached as the program's HTTP proxy, and the host
    // stand-in's settings in a folder of their own.
    public sealed class TestHost : IDisposable
    {
        public TestHost()
        {
            StandIns = new StandIns(0);
            StandIns.Server.Start();
            WebRequest.DefaultWebProxy = new WebProxy(StandIns.Server.ProxyUrl);
            Folder = Path.Combine(Path.GetTempPath(), "ixrovex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host.settings"), Path.Combine(Folder, "host.settings"));
            Settings = new HostSettings(Path.Combine(Folder, "host.settings"));
        }

        public StandIns StandIns { get; private set; }
        public string Folder { get; private set; }
        public HostSettings Settings { get; private set; }

        public void Dispose()
        {
            StandIns.Server.Stop();
            Directory.Delete(Folder, true);
            ResetSync();
        }

        // TormeraSync as before the host's first start: its collections belong to one run of the host.
        public static void ResetSync()
        {
            typeof(TormeraSync.TormeraSync).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new TormeraSync.TormeraSync());
            ResetPodcasts();
        }

        // The podcasts component's request parameters and recorded-episodes store, which it sets once per process.
        public static void ResetPodcasts()
        {
            typeof(Podcast.PodcastsRequest).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(Podcast.PodcastRecordedEpisodes).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }
}
