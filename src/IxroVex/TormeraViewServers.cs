/*
 * Picks the fastest view server and stores it in the configuration. Initialize runs once. If the
 * last discovery is over 24 hours old, it downloads a fresh server list from every known server in
 * parallel, and the first successful download overwrites the local list file. Otherwise it reuses
 * the stored list. ChooseBest then times a request to each listed server on background workers.
 * The server with the lowest response time multiplied by its weighting becomes BestServer. The
 * choice is saved once every measurement has completed. The lock on serversPath guards the
 * counters and flags that the worker callbacks share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Text;
using ManagedInterfaces;
using BelsaTra.BaseServicesNet;
using BelsaTra.Utils;

namespace IxroVex
{
    public class TormeraViewServers
    {
        private string serversPath;
        private bool isDiscovering;
        private int discoveriesCount;
        private int serversCount;
        private bool isBestServerFound;
        private double bestServerResponseTime;

        private TormeraViewServers(string path)
        {
            serversPath = path;
        }

        /// <summary>
        /// Throws if config is null or if called a second time. BestServer starts as the configured
        /// default so a value is available before any measurement finishes.
        /// </summary>
        public static void Initialize(ICommonConfig config)
        {
            if (config == null)
                throw new System.ArgumentNullException("config");

            lock (initialization)
            {
                if (isInitialized)
                    throw new System.InvalidOperationException("TormeraViewServers has been already initialized! Does not allow to call method Initialize more than once!");

                isInitialized = true;

                TormeraViewServers.config = config;
            }

            BestServer = config.getDefaultTormeraViewServer();

            TormeraViewServers discovery = new TormeraViewServers(config.getTormeraViewServersPath());

            Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("TormeraViewServers: Last discovery time {0}", config.getTormeraViewServersDiscoveryTime()));

            // Example: a last discovery 30 hours ago exceeds the 24-hour interval and triggers a
            // new download and a new timestamp; 10 hours ago skips straight to choosing from the
            // stored list.
            if ((DateTime.Now - config.getTormeraViewServersDiscoveryTime()).TotalHours > DiscoveryIntervalHours)
            {
                discovery.Discover();

                config.setTormeraViewServersDiscoveryTime(DateTime.Now);
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "TormeraViewServers: Servers discovery is skipped");

                UsageStatistics.Report("ViewServerDiscovery", "skipped");

                discovery.ChooseBest();
            }
        }

        /// <summary>
        /// Guarded by the initialization lock, so reads and writes from worker callbacks do not
        /// interleave with Initialize.
        /// </summary>
        public static string BestServer
        {
            get
            {
                lock (initialization)
                {
                    return bestServerUri;
                }
            }

            private set
            {
                lock (initialization)
                {
                    bestServerUri = value;
                }
            }
        }

        internal class Server
        {
            public string Url;
            /// <summary>
            /// Relative weight for this server; a lower product of weight and response time ranks
            /// the server higher.
            /// </summary>
            public double WieghtingFactor;
            public double ResponseTime;

            /// <summary>
            /// Example: weighting 0.5 at 200 ms gives 100, which beats weighting 1.0 at 150 ms
            /// giving 150.
            /// </summary>
            public double SpeedFactor { get { return WieghtingFactor * ResponseTime; } }
        }

        /// <summary>
        /// Reads the list file one line per server, splitting at the first space or tab into URL
        /// and weighting parsed with the invariant culture. A line without a second field or with
        /// an unparsable weighting is skipped. A missing or unreadable file yields an empty list.
        /// </summary>
        private List<Server> LoadServers()
        {
            List<Server> servers = new List<Server>();

            try
            {
                string line;
                lock (serversPath)
                {
                    using (StreamReader sr = new StreamReader(serversPath))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            string[] parts = line.Split(new char[] { ' ', '\t' }, 2);
                            try
                            {
                                servers.Add(new Server()
                                {
                                    Url = parts[0],
										WieghtingFactor = double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture)
                                });
                            }
                            catch (Exception) { }
                        }
                    }
                }
            }
            catch (Exception) { }

            return servers;
        }

        private void Discover()
        {
            List<Server> servers = LoadServers();

            Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("TormeraViewServers: Try {0} servers to discover the available servers", servers.Count));

            // With no stored list, the current BestServer is asked for the list instead.
            if (servers.Count == 0)
                servers.Add(new Server() { Url = BestServer, WieghtingFactor = 1.0 });
            // discoveriesCount counts the outstanding downloads; isDiscovering lets only the first
            // successful one write the file.
            discoveriesCount = servers.Count;
            isDiscovering = true;

            foreach (var server in servers)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += DoServersDiscovery;
                worker.RunWorkerCompleted += ServersDiscoveryCompleted;
                worker.RunWorkerAsync(server.Url);
            }
        }

        private void ChooseBest()
        {
            List<Server> servers = LoadServers();

            serversCount = servers.Count;

            Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("TormeraViewServers: Try to choose the best from {0} servers", serversCount));

            foreach (var server in servers)
            {
                BackgroundWorker worker = new BackgroundWorker();
                worker.DoWork += DoMeasureServerResponseTime;
                worker.RunWorkerCompleted += MeasureServerResponseTimeCompleted;
                worker.RunWorkerAsync(server);
            }
        }

        /// <summary>
        /// Downloads the server list from the given base URL. Any download failure throws before
        /// the file is touched.
        /// </summary>
        private void DoServersDiscovery(object sender, DoWorkEventArgs e)
        {
            var baseUri = new UriBuilder(e.Argument as string) { Path = "/2012/tormera_view_servers.txt" };
            var url = baseUri.Uri;

            var request = WebRequest.Create(url) as HttpWebRequest;

            request.Headers = new Utils.TormeraViewsSignature(url.AbsoluteUri, null, null).GetAuthentificationHeader();
            request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

            string data = string.Empty;

            using (WebResponse response = request.GetResponse())
            {
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    data = sr.ReadToEnd();
                }
            }

            lock (serversPath)
            {
                // A later successful download finds the flag cleared and throws, so its result is
                // reported as an error and the first list is kept.
                if (!isDiscovering)
                    throw new Exception("Server discovery done!");

                isDiscovering = false;
                e.Result = e.Argument;

                using (var sw = new StreamWriter(serversPath))
                {
                    sw.Write(data);
                }
            }
        }

        /// <summary>
        /// The first success, or the last failure when every download failed, starts ChooseBest.
        /// Success short-circuits the decrement. Resetting the count to 0 makes later failures
        /// decrement it to -1, -2 and so on, never back to 0, so ChooseBest runs only once. After a
        /// total failure the previously stored list is measured.
        /// </summary>
        private void ServersDiscoveryCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (serversPath)
            {
                if (e.Error == null || --discoveriesCount == 0)
                {
                    Logger.Instance().WriteLog(LogLevels.logINFO, "TormeraViewServers: Servers discovery completed");

                    UsageStatistics.Report("ViewServerDiscovery", e.Error != null ? "error" : (e.Result as string));

                    discoveriesCount = 0;

                    ChooseBest();
                }
            }
        }

        /// <summary>
        /// Times a full request and read of the server's radio view page. A failure is rethrown
        /// with the server URL, and the completion handler logs it.
        /// </summary>
        private void DoMeasureServerResponseTime(object sender, DoWorkEventArgs e)
        {
            Server server = e.Argument as Server;
            e.Result = server;

            Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("TormeraViewServers->Try to measure response time for server {0}", server.Url));

            Uri url = new UriBuilder(server.Url) { Path = "/2012/radio_view.php" }.Uri;

            try
            {
                var request = WebRequest.Create(url) as HttpWebRequest;
                request.Headers = new Utils.TormeraViewsSignature(url.AbsoluteUri, null, null).GetAuthentificationHeader();
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                var watch = System.Diagnostics.Stopwatch.StartNew();
                using (WebResponse response = request.GetResponse())
                {
                    using (StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        sr.ReadToEnd();
                    }
                }
                watch.Stop();

                server.ResponseTime = watch.ElapsedMilliseconds;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("TormeraViewServers: Request to server {0} failed!", server.Url), ex);
            }
        }

        /// <summary>
        /// Runs once for each measured server. Failures are only logged. Successes compete on
        /// SpeedFactor against minSpeedFactor, which starts at double.MaxValue, so the first
        /// success always becomes BestServer.
        /// </summary>
        private void MeasureServerResponseTimeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                StringBuilder sb = new StringBuilder(e.Error.Message);
                if (e.Error.InnerException != null && !string.IsNullOrEmpty(e.Error.InnerException.Message))
                {
                    sb.Append(Environment.NewLine);
                    sb.Append(e.Error.InnerException.Message);
                }

                Logger.Instance().WriteLog(LogLevels.logERR, sb.ToString());
            }
            else if (e.Result != null && e.Result is Server)
            {
                Server current = e.Result as Server;
                Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("TormeraViewServers: Server {0} respond in {1} ms", current.Url, current.ResponseTime));

                lock (serversPath)
                {
                    isBestServerFound = true;

                    // We look for server which has minimal value of speed factor
                    if (current.SpeedFactor < minSpeedFactor)
                    {
                        BestServer = current.Url;
                        Logger.Instance().WriteLog(LogLevels.logINFO, string.Format("TormeraViewServers: New best server found: {0}", BestServer));
                        minSpeedFactor = current.SpeedFactor;
                        bestServerResponseTime = current.ResponseTime;
                    }
                }
            }

            lock (serversPath)
            {
                // When the last measurement finishes, the winner is saved as the configured
                // default together with its response time; if none succeeded, only an error is
                // reported. An empty list starts no workers, so nothing is reported.
                if (--serversCount == 0)
                {
                    if (isBestServerFound)
                    {
                        config.setDefaultTormeraViewServer(BestServer);
                        UsageStatistics.Report("ViewServerBestServerResult", BestServer);
                        UsageStatistics.Report("ViewServerBestServerMS", Convert.ToInt32(bestServerResponseTime));
                    }
                    else // All attempts to measure servers response time failed
                    {
                        UsageStatistics.Report("ViewServerBestServerResult", "error");
                    }
                }
            }
        }

        static ICommonConfig config = null;
        static string bestServerUri = string.Empty;
        double minSpeedFactor = double.MaxValue;

        static bool isInitialized = false;
        static object initialization = new object();

        static readonly double DiscoveryIntervalHours = 24;
    }
}
