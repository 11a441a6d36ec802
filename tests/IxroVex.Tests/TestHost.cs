using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using IxroVexHost;
using StandInServers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxroVex.Tests
{
    // The stand-in servers on a free loopback port, reached as the program's HTTP proxy, publishing through the
    // Prosody that test.sh starts (stations' tracks of the given length), and the host stand-in's settings in a
    // folder of their own.
    public sealed class TestHost : IDisposable
    {
        public TestHost(int trackSeconds = 180)
        {
            // Port 0 lets the system choose a free port.
            StandIns = new StandIns(0, "localhost", trackSeconds);
            StandIns.Server.Start();
            // Every request the program sends goes through the proxy to the StandIns server.
            WebRequest.DefaultWebProxy = new WebProxy(StandIns.Server.ProxyUrl);
            // SessionTests pings one more time than this limit to show that each ping frees its
            // connection.
            ServicePointManager.DefaultConnectionLimit = 16;
            ThreadPool.SetMinThreads(16, 16); // mono's synchronous web requests wait for pool threads
            // Accepts only the server certificate whose hash matches StandInServer.Certificate.
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                certificate != null && certificate.GetCertHashString() == StandInServer.Certificate.GetCertHashString();
            Folder = Path.Combine(Path.GetTempPath(), "ixrovex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Works on a copy so that tests can change settings without touching the file next to
            // the test binaries.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "host.settings"), Path.Combine(Folder, "host.settings"));
            Settings = new HostSettings(Path.Combine(Folder, "host.settings"));
            // the Anywhere file server gets a free port: other runs on this machine may hold the default ones
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Settings["AnywherePorts"] = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            // No view-server discovery unless a test asks for it: the last one was just now and no list is stored.
            Settings["ViewServersDiscoveryTime"] = DateTime.Now.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
        }

        // Runs the UI thread's queue until the condition holds (at most the given seconds).
        public static bool WaitFor(Func<bool> condition, int seconds = 10)
        {
            // seconds × 20 rounds of 50 ms, so the default waits about 10 s.
            for (int i = 0; i < seconds * 20 && !condition(); i++)
            {
                HostApp.RunQueue();
                Thread.Sleep(50);
            }
            // Returns the result instead of asserting; the caller decides.
            return condition();
        }

        public StandIns StandIns { get; private set; }
        public string Folder { get; private set; }
        public HostSettings Settings { get; private set; }

        public void Dispose()
        {
            // Stops the servers first so nothing answers the program while the folder is removed.
            StandIns.Stop();
            // a sync collection's delayed save may still be writing its cache file: then try again
            for (int tries = 1; ; tries++)
            {
                try
                {
                    Directory.Delete(Folder, true);
                    break;
                }
                catch (IOException) when (tries < 10)
                {
                    Thread.Sleep(200);
                }
            }
            // Leaves the library as before any start for the next test.
            ResetLibrary();
        }

        // The library's parts that start once per process (sync collections, view servers, telemetry session)
        // as before the host's first start: each host started by a test starts them anew.
        public static void ResetLibrary()
        {
            FieldInfo eventsSending = typeof(UserDataEvents).GetField("isEventsBackgourndWorkerRunning", BindingFlags.NonPublic | BindingFlags.Static);
            // Waits up to 10 s for the events worker to finish so it does not run across the
            // reset.
            for (int i = 0; i < 500 && (bool)eventsSending.GetValue(null); i++)
            {
                Thread.Sleep(20);
            }
            // The next Start initializes the view servers again.
            typeof(TormeraViewServers).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(UserDataEvents).GetProperty("SessionId").SetValue(null, string.Empty);
            typeof(TormeraSync.TormeraSync).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new TormeraSync.TormeraSync());
            typeof(Podcast.PodcastsRequest).GetField("isInitialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            typeof(Podcast.PodcastRecordedEpisodes).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }
    }

    // A test of classes that need WPF (PresentationCore): it runs where WPF is present and is skipped under mono.
    public sealed class WpfFactAttribute : FactAttribute
    {
        public WpfFactAttribute()
        {
            // GetType returns null here, without throwing, when the assembly cannot be loaded.
            if (Type.GetType("System.Windows.Media.ImageSource, PresentationCore, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35") == null)
            {
                // Setting Skip makes xUnit report the test as skipped instead of running it.
                Skip = "needs WPF, which mono does not have";
            }
        }
    }
}
