/*
 * Keeps one shared session with a session server and uses it for Facebook like and share calls.
 * InitTormeraSessions opens a session for the current login account and subscribes to account
 * changes, and each change closes the session and opens a new one. A successful init stores the
 * server's session id and starts a 200-second ping timer. A ping that reports the user as
 * unauthorized with error 1 restarts the session with the last account. Facebook requests embed
 * the session id in their URL and map server status and error numbers to a result.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Timers;

using log4net;

using BelsaTra.Utils;

using fastJSON;

using IxroVex.AutoRipContext;
using IxroVex.Utils;

using ManagedInterfaces;
using Podcast;
using BelsaTra.BaseServices.DebugUtils;
namespace IxroVex.TormeraSessions
{
    public class TormeraSession : ITormeraAccountChangesListener
    {
        #region Singleton variables & methods
        /// <summary>
        /// Created once in the static constructor, so every caller shares the same session state.
        /// </summary>
        public static TormeraSession Instance { get; private set; }
        static TormeraSession()
        {
            Instance = new TormeraSession();
        }
        #endregion

        #region Constructor
        private TormeraSession()
        {
            SessionId = String.Empty;
        }
        #endregion

        #region Public properties
        /// <summary>
        /// Empty means no session; every request except Init is refused while it is empty.
        /// </summary>
        public String SessionId { get; private set; }
        #endregion
        
        #region Private variables
        private const string baseUrl = "https://session-server.example/1.0/";

        /// <summary>
        /// Milliseconds, since System.Timers.Timer.Interval uses milliseconds.
        /// </summary>
        const int pingingInterval = 200000;  // 200 seconds
        private ITormeraLogin tormeraLogin;
        /// <summary>
        /// Kept so that a ping can re-create the session with the same credentials, and cleared
        /// when an init gets no OK response.
        /// </summary>
        private ITormeraLoginAccount lastUsedTormeraAccount;  // may be null
        private Timer pingingTimer;
        #endregion

        #region Public  methods
        /// <summary>
        /// Opens the session first and then registers for account changes; a null login does
        /// neither.
        /// </summary>
        public void InitTormeraSessions(ITormeraLogin tormeraLogin)
        {
            this.tormeraLogin = tormeraLogin;
            if (tormeraLogin != null)
            {
                InitSession(tormeraLogin.getCurrentAccount());
                tormeraLogin.RegisterAccountChangesListener(this);
            }
        }
        /// <summary>
        /// Unregisters first, so that no account change can start a new session while this one is
        /// being deleted.
        /// </summary>
        public void CloseTormeraSessions()
        {
            if (tormeraLogin != null)
            {
                tormeraLogin.UnregisterAccountChangesListener(this);
                InvalidateSession();
            }
        }
        #endregion

        #region Session  methods
        //----------------
        // SESSION
        //----------------

        private HttpWebRequest createSessionRequest(SessionRequestTypes requestType, ITormeraLoginAccount account)
        {
            // Invalidate and Ping need an existing session id in the URL, so they yield null
            // without one.
            if (requestType != SessionRequestTypes.Init && String.IsNullOrEmpty(SessionId))
            {
                return null;
            }

            // default request content
            String requestContent = String.Empty;
            
            // default http method and request url
            string httpMethod, requestUrl;
            // E.g. a Ping with session id "s1" targets baseUrl + "s1/session/ping" by GET, and any
            // unknown request type yields null.
            switch (requestType)
            {
                case SessionRequestTypes.Init:
                    requestUrl = baseUrl + "session/new";
                    httpMethod = "POST";
                    break;
                case SessionRequestTypes.Invalidate:
                    requestUrl = baseUrl + SessionId + "/session/delete";
                    httpMethod = "POST";
                    break;
                case SessionRequestTypes.Ping:
                    requestUrl = baseUrl + SessionId + "/session/ping";
                    httpMethod = "GET";
                    break;
                default:
                    return null;
                
            }

            // init session: request contains tormera account + tormera info
            if (requestType == SessionRequestTypes.Init)
            {
                // session request content
                SessionRequestData sessionRequest = new SessionRequestData();
                if (account != null)
                {
                    sessionRequest.username = account.Username;
                    sessionRequest.password = account.Password;
                }
                // Only Init sends a body: optional credentials plus client kind, version,
                // language, client id and jid, as JSON.
                sessionRequest.tormera_kind = "PC";
                sessionRequest.tormera_version = TormeraInfo.Instance.AppVersion;
                sessionRequest.language = TormeraInfo.Instance.Language;
                sessionRequest.clientuuid = TormeraInfo.Instance.AnonymousLoginUsername;
                sessionRequest.jid = TormeraInfo.Instance.JabberId;
            
                // retrieve request as a string
                requestContent = JSON.Instance.ToJSON(sessionRequest, false);
            }

            // try to build session request object
            HttpWebRequest httpWebRequest = null;
            try
            {
                httpWebRequest = WebRequest.Create(requestUrl) as HttpWebRequest;

                //set the http method and the connection not alive
                httpWebRequest.Method = httpMethod;
                httpWebRequest.KeepAlive = false;
                // Replaces all request headers with a signature header computed from the request
                // URL, so this must run before any other header is set.
                httpWebRequest.Headers = new TormeraViewsSignature(requestUrl).GetAuthentificationHeader();
            
                //write the session request content
                if (!String.IsNullOrEmpty(requestContent))
                {
                    using (Stream requestStream = httpWebRequest.GetRequestStream())
                    {
                        // UTF8Encoding(false) writes no byte-order mark, so the body starts
                        // directly with the JSON.
                        using (StreamWriter streamWriter = new StreamWriter(requestStream, new UTF8Encoding(false)))
                        {
                            streamWriter.Write(requestContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, String.Format("Cannot create session data request {0}; reason: {1}", requestType.ToString(), ex.Message));
                // Callers treat null as "no request", so a failure here reads the same as a
                // missing session id.
                httpWebRequest = null;
            }

            return httpWebRequest;
        }

        /// <summary>
        /// Returns null when no request could be built or no response arrived. Error statuses come
        /// back as a response, taken from the WebException, so callers can inspect the status code.
        /// </summary>
        private HttpWebResponse sendSessionRequest(SessionRequestTypes requestType, ITormeraLoginAccount account)
        {
            // try to create the request
            HttpWebRequest request = createSessionRequest(requestType, account);
            HttpWebResponse response = null;

            if (request != null)
            {
                try
                {
                    // retrieve the response
                    response = request.GetResponse() as HttpWebResponse;
                }
                catch (Exception ex)
                {
                    if (ex is WebException)
                    {
                        response = (ex as WebException).Response as HttpWebResponse;
                    }
                    if (response == null)
                    {
                        Logger.Instance().WriteLog(LogLevels.logERROR, String.Format("Cannot obtain response from the session server for {0}; reason: {1}", requestType.ToString(), ex.Message));
                    }
                }
            }
            return response;
        }

        public bool InitSession(ITormeraLoginAccount account)
        {
            using (new ScopedTraceNET("TormeraSession.InitSession"))
            {
                HttpWebResponse response = sendSessionRequest(SessionRequestTypes.Init, account);
                // Anything other than 200 clears both the session id and the stored account, so
                // later pings and re-inits do nothing.
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    if (response != null)
                    {
                        response.Close();
                    }
                    lastUsedTormeraAccount = null;
                    SessionId = String.Empty;
                    return false;
                }

                NewSessionResponseData sessionResponse = null;
                String responseContent = "<<< NONE >>>";
                try
                {
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                    {
                        responseContent = streamReader.ReadToEnd();
                        sessionResponse = JSON.Instance.ToObject<NewSessionResponseData>(responseContent);
                    }

                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, String.Format("Cannot get session id from session server; reason: {0}\nResponse content: {1}", ex.Message, responseContent));
                }

                // When the body cannot be parsed, this returns false and leaves the earlier
                // session id and account in place.
                if (sessionResponse == null)
                {
                    return false;
                }

                lastUsedTormeraAccount = account;
                // The session id must be set before pinging starts, because each ping builds its
                // URL from it.
                SessionId = sessionResponse.session_id;

                // create pinging mechanism
                startPinging();

                return true;
            }
        }

        private void startPinging()
        {
            // The timer and its handler are created only once, so restarting the timer never adds
            // a second Elapsed handler.
            if (pingingTimer == null)
            {
                // setting timer
                pingingTimer = new Timer();
                pingingTimer.Interval = pingingInterval;
                pingingTimer.Elapsed += new ElapsedEventHandler(pingingTimer_Elapsed);
            }
            pingingTimer.Start();
        }

        private void stopPinging()
        {
            if (pingingTimer != null)
            {
                pingingTimer.Stop();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so pings run apart from the
        /// caller's thread.
        /// </summary>
        void pingingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            PingSession();
        }

        /// <summary>
        /// Pinging stops before the delete is sent, and the delete uses the current id before it is
        /// cleared. Without a session id no request is sent, but the id is still cleared.
        /// </summary>
        public void InvalidateSession()
        {
            stopPinging();

            HttpWebResponse response = sendSessionRequest(SessionRequestTypes.Invalidate, null);
            if (response != null)
            {
                response.Close();
            }
            SessionId = String.Empty;
        }

        public void PingSession()
        {
            HttpWebResponse response = sendSessionRequest(SessionRequestTypes.Ping, null);
                
            // Only a 401 whose JSON errorno is 1 triggers a restart; other failures leave the
            // session and the timer as they are.
            if (response != null && response.StatusCode == HttpStatusCode.Unauthorized && 1 == getFacebookErrorResponseNumber(response))
            {
                // user not logged in; maybe password changed; need to reinitialize session

                // stop pinging and invalidate session
                stopPinging();
                InvalidateSession();

                // retry init session if possible
                if (lastUsedTormeraAccount != null)
                {
                    // Success restarts the timer through startPinging; failure leaves the session
                    // id empty.
                    InitSession(lastUsedTormeraAccount);
                }
            }
            if (response != null)
            {
                response.Close();
            }
        }
        #endregion

        #region ITormeraAccountChangesListener  methods
        /// <summary>
        /// The old session is deleted before a new one is opened for the new account; a null
        /// account still sends an init with no credentials.
        /// </summary>
        void ITormeraAccountChangesListener.onAccountChanged(ITormeraLoginAccount newAccount, bool keepSyncData)
        {
            InvalidateSession();
            InitSession(newAccount);
        }
        #endregion

        #region Facebook methods
        //----------------
        // FACEBOOK
        //----------------
        private HttpWebRequest createFacebookRequest(FacebookRequestTypes requestType, string requestUriPostfix, string stationName, string message)
        {
            if (String.IsNullOrEmpty(SessionId))
            {
                return null;
            }

            // default request content
            String requestContent = String.Empty;

            // http method
            string httpMethod;

            // request url
            string requestUrl = baseUrl + SessionId + "/facebook/" + requestUriPostfix;

            switch (requestType)
            {
                case FacebookRequestTypes.Like:
                    requestUrl += "/like";
                    httpMethod = "GET";
                    break;
                case FacebookRequestTypes.Unlike:
                    return null;
                case FacebookRequestTypes.Share:
                    requestUrl += "/share";
                    httpMethod = "POST";

                    // create message content
                    FacebookMessageData message4Facebook = new FacebookMessageData();
                    message4Facebook.message = message;
                    // Share sends a JSON body with the message and a station name normalized for
                    // direct links.
                    message4Facebook.station_name = GenUtils.normalizeStationName4DirectLinks(stationName);
                    requestContent = JSON.Instance.ToJSON(message4Facebook, false);
                    break;
                default:
                    return null;
            }

            // try to build session request object
            HttpWebRequest httpWebRequest = null;
            try
            {
                httpWebRequest = WebRequest.Create(requestUrl) as HttpWebRequest;

                // set the http method and the connection not alive
                httpWebRequest.Method = httpMethod;
                httpWebRequest.KeepAlive = false;
                httpWebRequest.Headers = new TormeraViewsSignature(requestUrl).GetAuthentificationHeader();

                // write the request content
                if (!String.IsNullOrEmpty(requestContent))
                {
                    using (Stream requestStream = httpWebRequest.GetRequestStream())
                    {
                        using (StreamWriter streamWriter = new StreamWriter(requestStream, new UTF8Encoding(false)))
                        {
                            streamWriter.Write(requestContent);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, String.Format("Cannot create facebook request {0}; reason: {1}", requestType.ToString(), ex.Message));
                httpWebRequest = null;
            }

            return httpWebRequest;
        }

        /// <summary>
        /// Reads the response body as JSON and returns its errorno; a body that is unreadable or
        /// not JSON yields -1. This consumes the response stream, so the body cannot be read again
        /// afterwards.
        /// </summary>
        private int getFacebookErrorResponseNumber(HttpWebResponse response)
        {
            string responseContent = "<<NONE>>";
            FacebookErrorResponseData errorResponse = null;
            try
            {
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    responseContent = streamReader.ReadToEnd();
                    errorResponse = JSON.Instance.ToObject<FacebookErrorResponseData>(responseContent);
                    return errorResponse.errorno;
                }

            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, String.Format("Cannot parse error response from session server; reason: {0}\nResponse content: {1}", ex.Message, responseContent));
            }

            return -1;
        }

        /// <summary>
        /// Success means HTTP 200, and MustReconnect2Fb means the server error indicates that the
        /// user must link Facebook again. Other covers every remaining case, including requests
        /// that could not be built.
        /// </summary>
        public enum FacebookRequestResponseType { Success, MustReconnect2Fb, Other };
        public FacebookRequestResponseType sendFacebookRequest(FacebookRequestTypes requestType, RTListServerItem radioItem, string message)
        {
            // Radio items are addressed by stream id, e.g. StreamId 42 gives "radio/42".
            HttpWebRequest request = createFacebookRequest(requestType, "radio/" + radioItem.StreamId.ToString(), radioItem.Name, message);
            return sendFacebookRequest(request, requestType);
        }
        public FacebookRequestResponseType sendFacebookRequest(FacebookRequestTypes requestType, PodcastItem podcastItem, string message)
        {
            HttpWebRequest request = createFacebookRequest(requestType, "podcast/" + podcastItem.Id.ToString(), podcastItem.Name, message);
            return sendFacebookRequest(request, requestType);
        }
        /// <summary>
        /// A null request, such as one made without a session or for Unlike, falls through to
        /// Other.
        /// </summary>
        private FacebookRequestResponseType sendFacebookRequest(HttpWebRequest request, FacebookRequestTypes requestType)
        {
            HttpWebResponse response = null;

            if (request != null)
            {
                try
                {
                    // retrieve the response
                    response = request.GetResponse() as HttpWebResponse;
                }
                catch (Exception ex)
                {
                    if (ex is WebException)
                    {
                        response = (ex as WebException).Response as HttpWebResponse;
                    }
                    if (response == null)
                    {
                        Logger.Instance().WriteLog(LogLevels.logERROR, String.Format("Cannot obtain response from the facebook server for {0}; reason: {1}", requestType.ToString(), ex.Message));
                    }
                }
            }

            // check response
            if (response != null)
            {
                // check responses that need a Fb reconnect, decide for user oauth token refresh
                bool mustReconnect = false;
                // Reconnection is requested only for these pairs: 400 with errorno 14, 401 with
                // errorno 18 and 404 with errorno 1. All other statuses are logged and give Other.
                switch (response.StatusCode)
                {
                    case HttpStatusCode.OK:
                        response.Close();
                        return FacebookRequestResponseType.Success;
                    case HttpStatusCode.BadRequest:
                        mustReconnect = (14 == getFacebookErrorResponseNumber(response));
                        break;
                    case HttpStatusCode.Unauthorized:
                        mustReconnect = (18 == getFacebookErrorResponseNumber(response));
                        break;
                    case HttpStatusCode.NotFound:
                        mustReconnect = (1 == getFacebookErrorResponseNumber(response));
                        break;
                    case HttpStatusCode.PaymentRequired:
                    case HttpStatusCode.Forbidden:
                        break;
                }
                Logger.Instance().WriteLog(LogLevels.logERROR, String.Format("Cannot like radio/podcast station on facebook; response={0}, requestNewToken={1}", response.StatusCode, mustReconnect.ToString()));
                response.Close();

                if (mustReconnect)
                {
                    return FacebookRequestResponseType.MustReconnect2Fb;
                }
            }
            return FacebookRequestResponseType.Other;
        }
        #endregion
    }
}
