/*
 * Reports client usage events to a remote HTTP service as JSON POSTs scoped to a server-issued
 * session. StartSession builds the base URL and queues a start request, and the first reply with
 * status ok and a session_id appends that id to the base URL and starts a five-minute ping timer.
 * Event methods turn a relative command path plus parameters into an EventRequest and hand it to
 * QueueRequest, which accepts requests only while a session is active and keeps at most one
 * BackgroundWorker draining the queue. Session end, suspend, resume and shutdown notices skip the
 * queue and post synchronously on the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI.WebControls;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using jabber;
using jabber.connection;
using jabber.client;
using jabber.protocol.client;

using System.Windows.Threading;
using System.Windows;
using System.Windows.Media.Animation;


namespace IxroVex
{
    public static class UserDataEvents
    {
        /// <summary>
        /// Sent by member name as the "method" parameter of SaveVideo_ItemNew, e.g. "hooking".
        /// </summary>
        public enum SaveVideoCaptureMethod
        {
            radiorip, // captured from the radio rip
            hooking, // captured via hooking
            screen // captured from the screen box
        }

        /// <summary>
        /// Sent by member name as the "result" parameter of SaveVideo_ItemStop, e.g.
        /// "stoppedManually".
        /// </summary>
        public enum SaveVideoResult
        {
            finished, // finished successfully
            stoppedManually, // stopped manually
            error // error
        }

        /// <summary>
        /// Picked from the isAuto flag and inserted by name into the command path, e.g.
        /// savevideo/screenCapture/manual/start.
        /// </summary>
        public enum ScreenCaptureMode
        {
            auto, // first capture (automatic)
            manual // capturing after user clicks on "detect screen"
        }

        /// <summary>
        /// Member names become a path segment of search commands, e.g. search/7/artistSearch/start,
        /// so renaming a member changes the URL sent.
        /// </summary>
        public enum SearchType
        {
            keywordSearch,
            artistSearch,
            trackSearch,
            compilationSearch,
            autoloadSearch
        }

        /// <summary>
        /// Member name becomes a path segment in RadioStationRecord, e.g.
        /// radio/3/record/autorip/start.
        /// </summary>
        public enum eRadioRecordType
        {
            manual,
            autorip,
            whislist
        }

        /// <summary>
        /// Member name is appended to musictelevision/station/, e.g.
        /// musictelevision/station/addnew.
        /// </summary>
        public enum mtvStationOperations
        {
            fav,
            unfav,
            play,
            stop,
            addnew
        }

        /// <summary>
        /// Optional metadata for SaveVideo_ItemNew; empty strings and a Year of zero or less are
        /// left out of the request.
        /// </summary>
        public class SaveVideoItemTags
        {
            public string Artist { get; set; }
            public string Title { get; set; }
            public string Album { get; set; }
            public string Genre { get; set; }
            public int Year { get; set; }
        }

        /// <summary>
        /// One call to the service: Command is a path relative to BaseUrl, Parameters become the
        /// JSON body, and a Timeout of zero keeps the HttpWebRequest default.
        /// </summary>
        class EventRequest
        {
            public EventRequest(string command)
            {
                Command = command;
                Parameters = new Dictionary<string, object>();
                Timeout = 0;
            }

            public string Command { get; private set; }
            public Dictionary<string, object> Parameters { get; private set; }
            public int Timeout { get; set; }

            /// <summary>
            /// Adds the process's virtual memory size under "virtKb"; Dictionary.Add throws if this
            /// runs twice on the same request.
            /// </summary>
            public void AddVirtualMemoryParam()
            {
                BelsaTra.BaseServices.ProcessInfoNET processInfo = new BelsaTra.BaseServices.ProcessInfoNET();
                Parameters.Add("virtKb", processInfo.GetVirtualMemoryKB());
            }
        }

        /// <summary>
        /// Default host, replaced by a non-empty serverName passed to StartSession.
        /// </summary>
        private static string ServerName = "https://dataevents.example";
        private static readonly string ApiVersion = "1.0";
        /// <summary>
        /// Empty until StartSession sets it to {server}/ude/{ApiVersion}/, then extended once with
        /// the session id. The trailing slash makes relative commands append to the path instead of
        /// replacing its last segment.
        /// </summary>
        private static string BaseUrl = string.Empty;
        /// <summary>
        /// Holds pending requests and is also the lock for the running flag, the active flag,
        /// SessionId and BaseUrl updates.
        /// </summary>
        private static Queue<EventRequest> requestsQueue = new Queue<EventRequest>();
        /// <summary>
        /// True while a BackgroundWorker owns the queue; set in QueueRequest and cleared in
        /// RunWorkerCompleted, both under the lock, so at most one worker posts at a time.
        /// </summary>
        private static bool isEventsBackgourndWorkerRunning = false;
        /// <summary>
        /// Set by StartSession; cleared by StopSession, or by PostRequest when a request finishes
        /// and still no session id has been obtained.
        /// </summary>
        private static bool isSessionActive = false;

        public static string SessionId { get; private set; }

        private static DispatcherTimer PingTimer = null;

        static UserDataEvents()
        {
            SessionId = string.Empty;

            // Created disabled and ticking on the dispatcher of the thread that first touches this
            // class; it is started only once PostRequest receives a session id.
            PingTimer = new DispatcherTimer(); PingTimer.IsEnabled = false;
            PingTimer.Interval = new TimeSpan(0, 5, 0);
            PingTimer.Tick += new EventHandler(Ping);
        }

        /// <summary>
        /// Drops the request when no session is active. Otherwise enqueues it and starts a worker
        /// only if none is running; the flag is raised inside the lock and the worker is launched
        /// after leaving it.
        /// </summary>
        private static void QueueRequest(EventRequest eventRequest)
        {
            lock (requestsQueue)
            {
                if (isSessionActive)
                {
                    requestsQueue.Enqueue(eventRequest);

                    if (isEventsBackgourndWorkerRunning)
                        return;

                    isEventsBackgourndWorkerRunning = true;
                }
                else
                    return;
            }

            StartBackgroundWorker();
        }

        private static void StartBackgroundWorker()
        {
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);

            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Posts requests one at a time in queue order. Dequeue throws InvalidOperationException
        /// once the queue is empty, which ends this handler; the worker captures the exception and
        /// RunWorkerCompleted runs. A request taken while the session is inactive is discarded
        /// without posting.
        /// </summary>
        private static void DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                EventRequest request = null;

                lock (requestsQueue)
                {
                    request = requestsQueue.Dequeue();

                    if (!isSessionActive)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                }

                // Posting happens outside the lock, so other threads can keep queuing while a
                // request is in flight.
                PostRequest(request);
            }
        }

        /// <summary>
        /// Runs after DoWork ends. Requests queued between DoWork's last Dequeue and this check
        /// found the running flag still set, so QueueRequest started no worker for them; one is
        /// started here instead.
        /// </summary>
        private static void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            lock (requestsQueue)
            {
                if (requestsQueue.Count == 0)
                {
                    isEventsBackgourndWorkerRunning = false;
                    return;
                }
            }

            StartBackgroundWorker();
        }

        /// <summary>
        /// Resolves the command against BaseUrl, POSTs the parameters as JSON and reads the reply
        /// only to pick up a session id. Any exception, including one from an empty or invalid
        /// BaseUrl, is logged with the command name and not rethrown.
        /// </summary>
        private static void PostRequest(EventRequest eventRequest)
        {
            try
            {
                try
                {
                    Uri requestUri = new Uri(new Uri(BaseUrl), new Uri(eventRequest.Command, UriKind.Relative));

                    HttpWebRequest webRequest = WebRequest.Create(requestUri.AbsoluteUri) as HttpWebRequest;
                    // Replaces the whole header collection with the one built for this absolute
                    // URI, so any header set before this line would be lost.
                    webRequest.Headers = new Utils.TormeraViewsSignature(requestUri.AbsoluteUri, null, null).GetAuthentificationHeader();
                    webRequest.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                    webRequest.ProtocolVersion = new Version("1.1");
                    webRequest.Method = "POST";
                    webRequest.KeepAlive = true;

                    // Only session end (10000 ms), suspend, resume and shutdown (5000 ms) set a
                    // timeout; queued events use the default.
                    if (eventRequest.Timeout > 0)
                        webRequest.Timeout = eventRequest.Timeout;

                    // With no parameters the POST carries no body; the JSON is written without a
                    // byte order mark.
                    if (eventRequest.Parameters.Count > 0)
                    {
                        using (Stream requestStream = webRequest.GetRequestStream())
                        using (StreamWriter writer = new StreamWriter(requestStream, new UTF8Encoding(false)))
                        {
                            writer.Write(fastJSON.JSON.Instance.ToJSON(eventRequest.Parameters, false));
                        }
                    }

                    using (WebResponse response = webRequest.GetResponse())
                    using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                    {
                        string responseStr = reader.ReadToEnd();

                        // A reply such as {"status":"ok","session_id":"abc"} starts the session;
                        // any other reply, empty or not, is read and ignored.
                        if (!string.IsNullOrEmpty(responseStr))
                        {
                            Dictionary<string, object> responseData = fastJSON.JSON.Instance.Parse(responseStr) as Dictionary<string, object>;

                            if (responseData != null && responseData.ContainsKey("status") && responseData["status"].ToString() == "ok" &&
                                responseData.ContainsKey("session_id"))
                            {
                                lock (requestsQueue)
                                {
                                    // Only the first id is kept; later replies carrying session_id
                                    // leave SessionId and BaseUrl unchanged.
                                    if (string.IsNullOrEmpty(SessionId))
                                    {
                                        SessionId = responseData["session_id"].ToString();
                                        BaseUrl = VirtualPathUtility.AppendTrailingSlash(new Uri(new Uri(BaseUrl), new Uri(SessionId, UriKind.Relative)).AbsoluteUri);
                                        PingTimer.Start();
                                        // The id is also stored under "SessionId" in the shared
                                        // key-value store.
                                        BelsaTra.BaseServicesNet.KeyValueStore.Instance.SetValue("SessionId", SessionId);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_LEVEL_ERROR,
                        string.Format("UserDataEvents: {0} failed with exception {1}", eventRequest.Command, exception.Message));
                }
            }
            finally
            {
                // Runs after success or failure: if a session was started but SessionId is still
                // empty, the session is marked inactive, so a failed start makes later
                // QueueRequest calls drop their events.
                lock (requestsQueue)
                {
                    if (isSessionActive && string.IsNullOrEmpty(SessionId))
                        isSessionActive = false;
                }
            }
        }

        /// <summary>
        /// Does nothing while a session is active. Builds BaseUrl, marks the session active and
        /// queues the start request whose reply supplies the session id. The queue lock is held
        /// throughout, and QueueRequest re-enters it on the same thread.
        /// </summary>
        public static void StartSession(string serverName, string tormeraVersion, string tormeraUUID, string anonymousUserName, int maxRegistrationType, int viewType)
        {
            lock (requestsQueue)
            {
                if (!isSessionActive)
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(serverName))
                            ServerName = serverName;

                        BaseUrl = VirtualPathUtility.AppendTrailingSlash(
                            new UriBuilder(ServerName) { Path = string.Format("ude/{0}", ApiVersion) }.Uri.AbsoluteUri);

                        isSessionActive = true;

                        EventRequest request = new EventRequest("new_session/session/start");

                        request.Parameters.Add("tormera_kind", "PC");
                        request.Parameters.Add("tormera_version", tormeraVersion);
                        // Hyphens are removed, e.g. a UUID 12ab-34cd is sent as 12ab34cd.
                        request.Parameters.Add("machine_id", tormeraUUID.Replace("-", ""));

                        request.Parameters.Add("uid", anonymousUserName);
                        request.Parameters.Add("regtype", maxRegistrationType.ToString());
                        request.Parameters.Add("product", viewType.ToString());

                        request.AddVirtualMemoryParam();

                        QueueRequest(request);
                    }
                    catch (UriFormatException)
                    {
                        // Reached when ServerName can't be parsed; isSessionActive is still false,
                        // so later events are dropped.
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Ignored when no session is active. Marks the session inactive and empties the queue
        /// under the lock, so a running worker finds nothing left, then stops pinging and posts
        /// session/end on the caller's thread, waiting up to ten seconds.
        /// </summary>
        public static void StopSession()
        {
            lock (requestsQueue)
            {
                if (!isSessionActive)
                    return;

                isSessionActive = false;
                requestsQueue.Clear();
            }

            PingTimer.Stop();

            PostRequest(new EventRequest("session/end") { Timeout = 10000 }); // Push directly to improve chances to succeed before process termination
            // Cleared only after session/end has been sent through the session-scoped BaseUrl,
            // which keeps the id until the next StartSession rebuilds it.
            SessionId = string.Empty;
        }

        /// <summary>
        /// Posts on the caller's thread with a five-second timeout and does not check whether a
        /// session is active; a failure, including one from an empty BaseUrl, is only logged.
        /// </summary>
        public static void ShutdownInProgress(string id)
        {
            PostRequest(new EventRequest(string.Format("session/shutting_down/{0}", id)) { Timeout = 5000 }); // Push directly because we might have no time to put into queue
        }

        /// <summary>
        /// Timer tick handler; queues a ping carrying virtKb, which QueueRequest drops once the
        /// session has ended.
        /// </summary>
        static void Ping(object sender, EventArgs e)
        {
            EventRequest request = new EventRequest("session/ping");
            request.AddVirtualMemoryParam();
            QueueRequest(request);
        }

        /// <summary>
        /// Checks the session under the lock, then posts outside it and blocks the caller up to
        /// five seconds. Neither this nor ResumeSession changes isSessionActive or the ping timer.
        /// </summary>
        public static void SuspendSession()
        {
            lock (requestsQueue)
            {
                if (!isSessionActive)
                    return;
            }

            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_LEVEL_INFO, "UserDataEvents: try to send session/suspend request");

            // Push directly to improve chances to succeed before process termination
            PostRequest(new EventRequest("session/suspend") { Timeout = 5000 });
        }

        /// <summary>
        /// Mirrors SuspendSession: checked under the lock, then posted synchronously with a
        /// five-second timeout.
        /// </summary>
        public static void ResumeSession()
        {
            lock (requestsQueue)
            {
                if (!isSessionActive)
                    return;
            }

            BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_LEVEL_INFO, "UserDataEvents: try to send session/resume request");

            PostRequest(new EventRequest("session/resume") { Timeout = 5000 });
        }

        /// <summary>
        /// The collection initializer calls Add on the dictionary the constructor created, since
        /// Parameters has no public setter; result is "ok" or "err" and fp is "1" or "0".
        /// </summary>
        public static void RadioStationConnect(int streamId, int stationId, string mirrorUrl, bool connectOk, bool useFPLib)
        {
            QueueRequest(new EventRequest(string.Format("radio/{0}/connect", streamId)) {
                Parameters = { 
                    { "stationId", stationId },
                    { "mirrorUrl", mirrorUrl },
                    { "result", connectOk ? "ok" : "err" },
                    { "fp", useFPLib ? "1" : "0" }
                }
            });
        }

        public static void RadioStationDisconnect(int streamId, string stopCode)
        {
            QueueRequest(new EventRequest(string.Format("radio/{0}/disconnect", streamId)) {
                Parameters = { { "stopCode", stopCode } }
            });
        }

        public static void RadioStationPlay(int streamId, bool bStart)
        {
            QueueRequest(new EventRequest(string.Format("radio/{0}/play/{1}", streamId, bStart ? "start" : "stop")));
        }

        public static void RadioStationRecord(int streamId, eRadioRecordType recordType, bool bStart)
        {
            QueueRequest(new EventRequest(string.Format("radio/{0}/record/{1}/{2}", streamId, recordType.ToString(), bStart ? "start" : "stop")));
        }

        /// <summary>
        /// fp is sent as the text "1" or "0", while success is the integer 1 or 0.
        /// </summary>
        public static void RadioStationEndOfTrack(string id, int streamId, bool useFPLib, int lengthSec, string trackName,
            string trackNameOriginal, bool isSuccess, int missingBeginMs, int missingEndMs, string separationQuality, int ripMode)
        {
            QueueRequest(new EventRequest(string.Format("radio/{0}/endOfTrack", streamId)) {
                Parameters = {
                    { "accGUID", id },
                    { "fp", useFPLib ? "1" : "0" },
                    { "lengthSec", lengthSec },
                    { "trackName", trackName },
                    { "trackNameOriginal", trackNameOriginal },
                    { "success", isSuccess ? 1 : 0 },
                    { "missingBeginMs", missingBeginMs },
                    { "missingEndMs", missingEndMs },
                    { "separationQuality", separationQuality },
                    { "rippingMode", ripMode }
                }
            });
        }

        public static void PodcastEpisodePlay(int episodeId, int podcastId, string url)
        {
            QueueRequest(new EventRequest(string.Format("podcast/{0}/play", episodeId)) {
                Parameters = {                     
                    { "podcastId", podcastId },
                    { "url", url }
                }
            });
        }

        public static void PodcastEpisodeRecord(int episodeId, int podcastId, string url, bool isOk)
        {
            QueueRequest(new EventRequest(string.Format("podcast/{0}/record", episodeId)) {
                Parameters = { 
                    { "podcastId", podcastId },
                    { "url", url },
                    { "result", isOk ? "ok" : "err" }
                }
            });
        }

        public static void AccountLogin(string tormeraUser)
        {
            QueueRequest(new EventRequest("account/login") {
                Parameters = { { "tormeraUser", tormeraUser } }
            });
        }

        /// <summary>
        /// The path embeds the plugin id and search type, e.g. search/7/keywordSearch/start; result
        /// is "ok" or "err".
        /// </summary>
        public static void SearchStart(uint pluginId, SearchType searchType, string text, string pluginName, bool isOk)
        {
            QueueRequest(new EventRequest(string.Format("search/{0}/{1}/start", pluginId, searchType.ToString())) {
                Parameters = { 
                    { "term", text },
                    { "pluginName", pluginName },
                    { "result", isOk ? "ok" : "err" }
                }
            });
        }

        /// <summary>
        /// reason is sent only when non-empty.
        /// </summary>
        public static void SearchStop(uint pluginId, SearchType searchType, string text, int resultsCount, string reason)
        {
            EventRequest request = new EventRequest(string.Format("search/{0}/{1}/stop", pluginId, searchType.ToString()));

            request.Parameters.Add("term", text);
            request.Parameters.Add("count", resultsCount);

            if (!string.IsNullOrEmpty(reason))
                request.Parameters.Add("reason", reason);

            QueueRequest(request);
        }

        public static void SearchPlay(uint pluginId, string itemUid)
        {
            EventRequest request = new EventRequest(string.Format("search/{0}/play/{1}", pluginId, itemUid));
            QueueRequest(request);
        }

        /// <summary>
        /// The path reads search/{plugin}/record/manual/{uid} or
        /// search/{plugin}/record/autoload/{uid}; reason goes along only when the result is "err"
        /// and reason is non-empty.
        /// </summary>
        public static void SearchRecord(uint pluginId, bool isManual, string itemUid, bool isOk, string reason)
        {
            EventRequest request = new EventRequest(string.Format("search/{0}/record/{1}/{2}", pluginId, (isManual ? "manual" : "autoload"), itemUid));

            request.Parameters.Add("result", isOk ? "ok" : "err");

            if (!isOk && !string.IsNullOrEmpty(reason))
                request.Parameters.Add("reason", reason);

            QueueRequest(request);
        }

        public static void SaveVideo_PickVideoStart()
        {
            EventRequest request = new EventRequest(string.Format("savevideo/pickVideo/start"));
            QueueRequest(request);
        }

        public static void SaveVideo_PickVideoStop()
        {
            EventRequest request = new EventRequest(string.Format("savevideo/pickVideo/stop"));
            QueueRequest(request);
        }

        public static void SaveVideo_SaveAllStart()
        {
            EventRequest request = new EventRequest(string.Format("savevideo/saveAll/start"));
            QueueRequest(request);
        }

        public static void SaveVideo_SaveAllStop()
        {
            EventRequest request = new EventRequest(string.Format("savevideo/saveAll/stop"));
            QueueRequest(request);
        }

        public static void SaveVideo_ScreenCaptureStart(bool isAuto)
        {
            ScreenCaptureMode mode = isAuto ? ScreenCaptureMode.auto : ScreenCaptureMode.manual;
            EventRequest request = new EventRequest(string.Format("savevideo/screenCapture/{0}/start", mode.ToString()));
            QueueRequest(request);
        }

        public static void SaveVideo_ScreenCaptureStop(bool isAuto)
        {
            ScreenCaptureMode mode = isAuto ? ScreenCaptureMode.auto : ScreenCaptureMode.manual;
            EventRequest request = new EventRequest(string.Format("savevideo/screenCapture/{0}/stop", mode.ToString()));
            QueueRequest(request);
        }

        /// <summary>
        /// Coordinates are sent only on success; a failed detection sends status "err" alone.
        /// </summary>
        public static void SaveVideo_ScreenCaptureDetect(bool isSuccessfull, int x, int y, int w, int h)
        {
            EventRequest request = new EventRequest(string.Format("savevideo/screenCapture/detect"));
            request.Parameters.Add("status", isSuccessfull ? "ok" : "err");

            if (isSuccessfull)
            {
                request.Parameters.Add("x", x);
                request.Parameters.Add("y", y);
                request.Parameters.Add("w", w);
                request.Parameters.Add("h", h);
            }

            QueueRequest(request);
        }

        /// <summary>
        /// Optional fields are skipped when empty or not positive. frameSize is sent if either
        /// dimension is positive, so 640 by 0 gives "640x0"; processId and tag_year go as strings.
        /// </summary>
        public static void SaveVideo_ItemNew(int itemId, SaveVideoCaptureMethod method, int videoWidth, int videoHeight,
            string domain, string url, uint processId, string processName, string windowTitle, SaveVideoItemTags tags)
        {
            EventRequest request = new EventRequest(string.Format("savevideo/{0}/new", itemId));

            request.Parameters.Add("method", method.ToString());

            if (videoWidth > 0 || videoHeight > 0)
                request.Parameters.Add("frameSize", string.Format("{0}x{1}", videoWidth, videoHeight));

            if(!string.IsNullOrEmpty(domain))
                request.Parameters.Add("domain", domain);

            if (!string.IsNullOrEmpty(url))
                request.Parameters.Add("url", url);

            if (processId > 0)
                request.Parameters.Add("processId", processId.ToString());

            if (!string.IsNullOrEmpty(processName))
                request.Parameters.Add("processName", processName);

            if (!string.IsNullOrEmpty(windowTitle))
                request.Parameters.Add("windowTitle", windowTitle);

            if (tags != null)
            {
                if (!string.IsNullOrEmpty(tags.Artist))
                    request.Parameters.Add("tag_artist", tags.Artist);

                if (!string.IsNullOrEmpty(tags.Title))
                    request.Parameters.Add("tag_title", tags.Title);

                if (!string.IsNullOrEmpty(tags.Album))
                    request.Parameters.Add("tag_album", tags.Album);

                if (!string.IsNullOrEmpty(tags.Genre))
                    request.Parameters.Add("tag_genre", tags.Genre);

                if (tags.Year > 0)
                    request.Parameters.Add("tag_year", tags.Year.ToString());
            }

            QueueRequest(request);
        }

        public static void SaveVideo_ItemRecord(int itemId)
        {
            EventRequest request = new EventRequest(string.Format("savevideo/{0}/record", itemId));
            QueueRequest(request);
        }

        public static void SaveVideo_ItemStop(int itemId, SaveVideoResult result)
        {
            QueueRequest(new EventRequest(string.Format("savevideo/{0}/stop", itemId)) {
                Parameters = { { "result", result.ToString() } }
            }); 
        }

        /// <summary>
        /// Sends one parameter whose name and value come from the caller as given, under the path
        /// stats/{domain}.
        /// </summary>
        public static void StatsRequest(string domain, string key, object value)
        {
            QueueRequest(new EventRequest(string.Format("stats/{0}", domain)) {
                Parameters = { { key, value } }
            });
        }

        /// <summary>
        /// origCutQuality goes out as separationQuality and cutQuality as separationQualityFP; the
        /// three booleans are sent as 1 or 0.
        /// </summary>
        public static void PpqCutJobRequest(string strGUID, string itemId, int streamId, bool isJingle, bool isContinuousRip,
                string origCutQuality, string cutQuality, int beginMissingMiliSec, int endMissingMiliSec, int movedBeginMs, int movedEndMs, bool couldFPCut)
        {
            QueueRequest(new EventRequest(string.Format("radio/{0}/cutResult", streamId)) {
                Parameters = { 
                    { "accGUID", strGUID },
                    { "tormeraGUID", itemId },
                    { "jingle", isJingle ? 1 : 0 },
                    { "continuous", isContinuousRip ? 1 : 0 },
                    { "separationQuality", origCutQuality },
                    { "separationQualityFP", cutQuality },
                    { "missingBeginMs", beginMissingMiliSec },
                    { "missingEndMs", endMissingMiliSec },
                    { "moveBeginMs", movedBeginMs },
                    { "moveEndMs", movedEndMs },
                    { "FpCutSuccess", couldFPCut ? 1 : 0 }
                }
            });
        }

        public static void PingThreadMonitorStats(int PingWarnings, int PingTimeouts, long TotalMillisNotResponsive, long TotalMillis, int RequestIntervalMillis, int ResponseWarningMillis, int ResponseTimeoutMillis)
        {
            QueueRequest(new EventRequest(string.Format("threadpingstats")) {
                Parameters = { 
                    { "PingWarnings", PingWarnings },
                    { "PingTimeouts", PingTimeouts },
                    { "TotalMillisNotResponsive", TotalMillisNotResponsive },
                    { "TotalMillis", TotalMillis },
                    { "RequestIntervalMillis", RequestIntervalMillis },
                    { "ResponseWarningMillis", ResponseWarningMillis },
                    { "ResponseTimeoutMillis", ResponseTimeoutMillis },
                }
            });
        }

        /// <summary>
        /// activate chooses between musictelevision/tab/enter and musictelevision/tab/leave; no
        /// parameters are sent.
        /// </summary>
        public static void MusicTelevisionTabActivation(bool activate)
        {
            EventRequest request = new EventRequest(activate ? "musictelevision/tab/enter" : "musictelevision/tab/leave");
            QueueRequest(request);
        }

        /// <summary>
        /// url and name are always sent; secondsplayed is added only for the stop operation and is
        /// 0 when the caller omits it.
        /// </summary>
        public static void MusicTelevisionStationOp(mtvStationOperations op, string url, string name, int secondsplayed = 0)
        {
            EventRequest request = new EventRequest("musictelevision/station/" + op.ToString());

            request.Parameters.Add("url", url);
            request.Parameters.Add("name", name);
            if (op == mtvStationOperations.stop)
            {
                request.Parameters.Add("secondsplayed", secondsplayed);
            }


            QueueRequest(request);
        }
    }
}
