/*
 * Fetches podcast data from the best available view server as JSON, each request running as a
 * BackgroundWorker's DoWork handler. Initialize must run once before any request is built; it
 * fills static query parameters shared by all requests, and UpdatePodcastLanguageSettings
 * refreshes podcast_lang and the cached query string. Each instance fixes its URI at construction,
 * so later setting changes miss requests already created. Response, cancellation, error and a 401
 * flag are left on the instance.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using BelsaTra.BaseServicesNet;
using fastJSON;
using jData;

namespace Podcast
{
    internal class PodcastsRequest
    {
        /// <summary>
        /// Path replaces the server URL's path, Query is appended after the common query, and a
        /// non-empty Post turns the request into a POST with that body.
        /// </summary>
        public class UriParams
        {
            public string Path { get; private set; }
            public string Query { get; private set; }
            public string Post { get; set; }

            public UriParams(string path, string query)
            {
                Path = path;
                Query = query;
                Post = string.Empty;
            }
        }

        public UriParams Params { get; private set; }
        public ResultSet ResponseData { get; private set; }
        public bool IsCancelled { get; private set; }
        public Exception Error { get; private set; }
        public bool IsUnauthorized { get; private set; }

        string Uri = string.Empty;
        /// <summary>
        /// Copied from Params.Post in the constructor; changing Params.Post later does not change
        /// what is sent.
        /// </summary>
        string Post;

        static bool isInitialized = false;
        static NameValueCollection commonParameters = HttpUtility.ParseQueryString(string.Empty);
        static string CommonQuery = string.Empty;

        /// <summary>
        /// Throws on a second call. The flag is raised before the parameters are filled because
        /// UpdatePodcastLanguageSettings throws while it is false.
        /// </summary>
        public static void Initialize(ManagedInterfaces.ITormeraInterfaces tormeraInterfaces)
        {
            if (isInitialized)
                throw new System.InvalidOperationException("PodcastsRequest has been already initialized! Does not allow to call method Initialize more than once!");

            isInitialized = true;

            commonParameters["lang"] = tormeraInterfaces.getTormeraConfig().getCommonConfig().getLanguage();
            commonParameters["country"] = tormeraInterfaces.getTormeraConfig().getCommonConfig().getCountryCodeFromServer();
            commonParameters["tormera_kind"] = "PC";
            commonParameters["tormera_version"] = tormeraInterfaces.getTormeraKernel().getOwnAppVersionString();

            UpdatePodcastLanguageSettings(tormeraInterfaces.getTormeraConfig().getPodcastConfig());
        }

        /// <summary>
        /// Example: primary de with an active secondary en gives podcast_lang de,en; if the
        /// secondary is inactive or equals the primary, only de is sent.
        /// </summary>
        public static void UpdatePodcastLanguageSettings(ManagedInterfaces.IPodcastConfig config)
        {
            if (!isInitialized)
                throw new System.InvalidOperationException("PodcastsRequest is not initialized yet!");

            if (config.IsSecondaryLanguageActive && config.PrimaryLanguage != config.SecondaryLanguage)
            {
                commonParameters["podcast_lang"] = string.Format("{0},{1}", config.PrimaryLanguage, config.SecondaryLanguage);
            }
            else
            {
                commonParameters["podcast_lang"] = config.PrimaryLanguage;
            }

            CommonQuery = commonParameters.ToString();
        }

        public PodcastsRequest(UriParams requestParams)
        {
            if (!isInitialized)
                throw new System.InvalidOperationException("PodcastsRequest is not initialized yet!");

            Params = requestParams;
            Post = Params.Post;
            ResponseData = new jData.ResultSet();
            IsCancelled = false;
            Error = null;
            IsUnauthorized = false;
            InitializeUri();
        }

        private void InitializeUri()
        {
            // With no extra query the common one stands alone; otherwise the result looks like
            // lang=de&...&id=5.
            UriBuilder builder = new UriBuilder(IxroVex.TormeraViewServers.BestServer);
            builder.Path = Params.Path;

            if (string.IsNullOrEmpty(Params.Query))
                builder.Query = CommonQuery;
            else
                builder.Query = string.Format("{0}&{1}", CommonQuery, Params.Query);

            Uri = builder.Uri.AbsoluteUri;
        }

        /// <summary>
        /// Sets e.Result to this instance first, so the completion handler always receives it.
        /// Cancellation is checked only after the whole reply is read, and timing is reported only
        /// when a reply is parsed.
        /// </summary>
        public void DoWork(object sender, DoWorkEventArgs e)
        {
            e.Result = this;

            try
            {
                Stopwatch jsonTime = Stopwatch.StartNew();

                HttpWebRequest request = WebRequest.Create(Uri) as HttpWebRequest;
                request.Headers = new IxroVex.Utils.TormeraViewsSignature(Uri, null, null).GetAuthentificationHeader();
                request.Headers.Add("Cache-Control", "no-cache");
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                if (!string.IsNullOrEmpty(Post))
                {
                    // A request without Post is sent as a plain GET.
                    request.ProtocolVersion = new Version("1.0");
                    request.Method = "POST";

                    using (Stream s = request.GetRequestStream())
                    using (StreamWriter sw = new StreamWriter(s, new UTF8Encoding(false)))
                        sw.Write(Post);
                }

                using (WebResponse response = request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    string jsonString = sr.ReadToEnd();

                    if ((sender as BackgroundWorker).CancellationPending)
                    {
                        IsCancelled = true;
                        return;
                    }

                    // Becomes null when the JSON does not deserialize to a ResultSet, replacing
                    // the constructor's empty set.
                    ResponseData = JSON.Instance.ToObject(jsonString) as ResultSet;
                }

                UsageStatistics.ReportAggregateValue("ViewServerPodcastRequestTimesMS", (int)jsonTime.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
                // Failures are stored, not thrown; a 401 reply also sets IsUnauthorized, and any
                // attached error response is closed.
                Error = ex;

                if (ex is WebException)
                {
                    var we = ex as WebException;
                    if (we.Status == WebExceptionStatus.ProtocolError && we.Response != null 
                        && (we.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        IsUnauthorized = true;
                    }
                    if (we.Response != null)
                    {
                        we.Response.Close();
                    }
                }
            }
        }
    } // class PodcastsRequest
} // namespace Podcast
