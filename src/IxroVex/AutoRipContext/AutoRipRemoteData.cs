using System;
using System.Diagnostics;
using System.Net;
using System.IO;
using IxroVex.Utils;
using BelsaTra.BaseServicesNet;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// AutoRipRemoteData class is a helper class that is used as a proxy when requesting
    /// remote data from TormeraViews servers.
    /// </summary>
    public class AutoRipRemoteData
    {
        /// <summary>
        /// Delegate for server return field type.
        /// </summary>
        public delegate void OnServerRequestErrorDelegate(System.Net.HttpStatusCode statusCode);
        public event OnServerRequestErrorDelegate onServerRequestErrorEvent;

        /// <summary>
        /// Handler for TormeraViews server request error.
        /// </summary>
        /// <param name="wx">WebExeption that is thrown due to TormeraViews server return error.</param>
        private void HandleWebException(WebException wx)
        {
            // Only HTTP error replies (ProtocolError) carry a response with a status code. Other
            // WebException statuses, such as timeouts, are neither logged nor reported, and the
            // caller just gets null.
            if (WebExceptionStatus.ProtocolError == wx.Status && null != onServerRequestErrorEvent)
            {
                // Handlers run on the UI thread through the dispatcher, not on the thread that
                // made the request.
                UIDispatcher.BeginInvoke(() => onServerRequestErrorEvent((wx.Response as HttpWebResponse).StatusCode));
            }
        }
        /// <summary>
        /// Property defining if we should use old style authentication.
        /// Default is true.
        /// </summary>
        protected bool UseAuthentification { get; set; }

        /// <summary>
        /// AutoRipRemoteData constructor.
        /// </summary>
        public AutoRipRemoteData()
        {
            // The parameterless constructor signs every request.
            UseAuthentification = true;
        }
        /// <summary>
        /// AutoRipRemoteData constructor.
        /// </summary>
        /// <param name="useAuthentification">Defines should we use old style authentification or not.</param>
        public AutoRipRemoteData( bool useAuthentification )
        {
            UseAuthentification = useAuthentification;
        }
        /// <summary>
        /// GetData method assembles get url and returns get response returned by TormeraViews server.
        /// </summary>
        /// <param name="url">Get url for TormeraViews server.</param>
        /// <returns>Returns request response.</returns>
        public object GetData(String url)
        {
            // Stays null on any failure, so callers get null instead of an exception and must
            // check before parsing.
            String data = null;
            HttpWebResponse resp = null;
            StreamReader sr = null;

            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                // With authentication off, the request goes out unsigned and carries only the
                // cache and compression settings.
                if (UseAuthentification)
                {
                    TormeraViewsSignature ViewsSignature = new TormeraViewsSignature(url, null, null);
                    WebHeaderCollection AuthHeaders = ViewsSignature.GetAuthentificationHeader();

                    // Every header produced by the signature is copied onto the request. Keys and
                    // values are paired by index.
                    for (int i = 0; i < AuthHeaders.AllKeys.Length; ++i)
                    {
                        req.Headers.Add(AuthHeaders.AllKeys[i], AuthHeaders[AuthHeaders.Keys[i]]);
                    }
                }

                // Asks caches along the way to pass the request on instead of answering it
                // themselves.
                req.Headers.Add("Cache-Control", "no-cache");
                req.KeepAlive = true;
                // Compressed replies are unpacked before ReadToEnd, so the returned text is plain.
                req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
                Stopwatch sw = Stopwatch.StartNew();
                resp = req.GetResponse() as HttpWebResponse;

                sr = new StreamReader(resp.GetResponseStream());
                data = sr.ReadToEnd();
                // The timing covers both the request and the full read, in whole milliseconds. A
                // failed request reports no time.
                UsageStatistics.ReportAggregateValue("ViewServerRadioRequestTimesMS", (int)sw.ElapsedMilliseconds);
            }
            catch (WebException wx)
            {
                HandleWebException(wx);
            }
            catch (System.Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, String.Format("View server request {0} failed: {1}", url, ex.Message));
            }
            finally
            {
                if (resp != null)
                    resp.Close();
                if (sr != null)
                    sr.Close();
            }

            return data;
        }
        /// <summary>
        /// GetDataPost method assembles post url and returns post response returned
        /// by TormeraViews server.
        /// </summary>
        /// <param name="url">Post url for TormeraViews server.</param>
        /// <param name="data">Post data for TormeraViews server.</param>
        /// <returns>Returns request response.</returns>
        public object GetDataPost(String url, String data)
        {
            // The trace scope covers the whole call, failures included.
            using (var scopedTrace = new ScopedTraceNET("AutoRipRemoteData.GetDataPost"))
            {
                String responseData = null;

                HttpWebResponse response = null;
                StreamReader responseStream = null;
                try
                {
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                    if (UseAuthentification)
                    {
                        TormeraViewsSignature ViewsSignature = new TormeraViewsSignature(url, null, null);
                        WebHeaderCollection AuthHeaders = ViewsSignature.GetAuthentificationHeader();

                        for (int i = 0; i < AuthHeaders.AllKeys.Length; ++i)
                        {
                            req.Headers.Add(AuthHeaders.AllKeys[i], AuthHeaders[AuthHeaders.Keys[i]]);
                        }
                    }

                    req.Headers.Add("Cache-Control", "no-cache");
                    // The POST goes out as HTTP/1.0. Unlike GetData, KeepAlive is left at its
                    // default here.
                    req.ProtocolVersion = new Version("1.0");
                    req.Method = "POST";
                    req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                    Stopwatch sw = Stopwatch.StartNew();

                    // StreamWriter writes the body as UTF-8 by default. The body must be complete
                    // before GetResponse is called.
                    Stream requestStream = req.GetRequestStream();
                    using (StreamWriter streamWriter = new StreamWriter(requestStream))
                    {
                        streamWriter.Write(data);
                        streamWriter.Flush();
                    }
                    requestStream.Close();

                    response = req.GetResponse() as HttpWebResponse;
                    responseStream = new StreamReader(response.GetResponseStream());
                    responseData = responseStream.ReadToEnd();
                    // Same statistic name as GetData, so GET and POST timings are aggregated
                    // together.
                    UsageStatistics.ReportAggregateValue("ViewServerRadioRequestTimesMS", (int)sw.ElapsedMilliseconds);
                }
                catch (WebException wx)
                {
                    HandleWebException(wx);
                }
                catch (System.Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.logERROR, String.Format("View server post {0} failed: {1}", url, ex.Message));
                }
                finally
                {
                    if (response != null)
                        response.Close();
                    if (responseStream != null)
                        responseStream.Close();
                }
                return responseData;
            }
        }
    }
}
