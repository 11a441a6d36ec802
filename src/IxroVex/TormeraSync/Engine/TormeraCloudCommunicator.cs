/*
 * Reads and writes the items of one storage collection of the logged-in account over HTTP. Every
 * request goes to BaseUrl + Username + "/storage/" + collection + "/", and carries the account's
 * authentication header. Reads fetch JSON and turn it into WeaveBasicObject lists through
 * WBOToJSONConverter. Writes serialize objects and POST a list or PUT a single item by id. Errors
 * raised inside GetResponse and WriteRequest are caught and logged, and the call returns an empty
 * string. A "401" in the message runs the authentication callback. A certificate
 * AuthenticationException queues the certificate callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using BelsaTra.Utils;
using System.Diagnostics;
using BelsaTra.BaseServicesNet;
using System.Globalization;
using BelsaTra.BaseServices.DebugUtils;
using ManagedInterfaces;
using System.Net.Sockets;

namespace IxroVex.TormeraSync.Engine
{
    public class TormeraCloudComunicator
    {
        private ITormeraLoginAccount userAccount;
        public ITormeraLoginAccount UserAccount
        {
            get { return userAccount; }
        }
        private eCollection collection;
		private string uuid = string.Empty;
		private TormeraSync.AuthenticationFailedDelegate authenticationFailed;
		private CertificationValidationFailedDelegate certificationFailedCallback;
        /// <summary>
        /// Starts from the fastJSON global setting. Only the longer constructor replaces it.
        /// </summary>
        private bool serializeNullValues = fastJSON.JSON.Instance.SerializeNullValues;

        public TormeraCloudComunicator(ITormeraLoginAccount userAccount, eCollection col, string id, TormeraSync.AuthenticationFailedDelegate deleg,CertificationValidationFailedDelegate certFailedCallback, bool serializeNullValues)
        {
            this.userAccount = userAccount;
            collection = col;
			this.authenticationFailed = deleg;
			this.certificationFailedCallback = certFailedCallback;
			uuid = id;
            this.serializeNullValues = serializeNullValues;
        }

        /// <summary>
        /// This constructor sets no uuid and no callbacks. Failures are then only logged, and
        /// writes carry no event-resource header.
        /// </summary>
        public TormeraCloudComunicator(ITormeraLoginAccount userAccount, eCollection col)
        {
            this.userAccount = userAccount;
            collection = col;
        }

        enum eMethod
        {
            GET,
            PUT,
            POST,
            DELETE
        }

        private WebRequest CreateRequest(string url, eMethod method)
        {
            WebRequest request = HttpWebRequest.Create(url);
            request.Headers.Add(userAccount.AuthenticationHeader);
			// The event-resource header is added only to POST and PUT requests, and only when a
			// uuid was given.
			if (string.IsNullOrEmpty(uuid) == false)
			{
				if (method == eMethod.POST || method == eMethod.PUT)
					request.Headers.Add(string.Format("X-TORMERA-EVENT-RESOURCE: {0}", uuid));
			}
            // The enum member names are the HTTP verb names, so ToString() gives the method
            // string.
            request.Method = method.ToString();
            return request;
        }

        private string BuildUrl()
        {
            StringBuilder builder = new StringBuilder(userAccount.BaseUrl);
            builder.Append(userAccount.Username);
            builder.Append("/storage/");
            // The collection is written into the path by its enum name.
            builder.Append(collection.ToString());
            builder.Append("/");
            return builder.ToString();
        }


        /// <summary>
        /// Writes the body, closes the request stream, and then reads the reply through
        /// GetResponse, which handles its own errors. This catch therefore covers failures while
        /// opening or writing the request stream. In that case the result is an empty string.
        /// </summary>
        private string WriteRequest(WebRequest request, string requestMessage)
        {
            try
            {
                Stream post = request.GetRequestStream();
                StreamWriter writer = new StreamWriter(post);
                writer.Write(requestMessage);
                writer.Flush();
                post.Close();
                return GetResponse(request);
            }
            catch (Exception ex)
            {
				BelsaTra.Utils.Logger.Instance().WriteLog(LogLevels.DEBUG_1, ex.Message);
				// An authentication failure is recognised by "401" appearing in the exception
				// message text, not by a status code.
				if (authenticationFailed != null && ex.Message.Contains("401"))
				{
					authenticationFailed.Invoke();
				}
            }
			return string.Empty;
        }

        protected string Get(string url)
        {
            using (ScopedTraceNET traceX = new ScopedTraceNET("--MEASURE_LOGIN-- TormeraCloudCommunicator::GetTormeraCloudCommunicator::Get(" + url + ")"))
            {
                using (ScopedTraceNET trace = new ScopedTraceNET("TormeraCloudCommunicator::GetTormeraCloudCommunicator::Get"))
                {
                    WebRequest request = CreateRequest(url, eMethod.GET);
                    return GetResponse(request);
                }
            }
        }

        protected string Put(string url, string wbo)
        {
            using (ScopedTraceNET traceX = new ScopedTraceNET("--MEASURE_LOGIN-- TormeraCloudCommunicator::Put(" + url + ", " + wbo.Length + " byte)"))
            {
                WebRequest request = CreateRequest(url, eMethod.PUT);
                ((HttpWebRequest)request).ServicePoint.Expect100Continue = false;
                return WriteRequest(request, wbo);
            }
        }

        protected string Post(string url, string wbo)
        {
            using (ScopedTraceNET traceX = new ScopedTraceNET("--MEASURE_LOGIN-- TormeraCloudCommunicator::Post(" + url + ", " + wbo.Length + " byte)"))
            {
                WebRequest request = CreateRequest(url, eMethod.POST);
                ((HttpWebRequest)request).ServicePoint.Expect100Continue = false;
                return WriteRequest(request, wbo);
            }
        }

        /// <summary>
        /// Times the round trip and returns the whole response body as text. On any exception it
        /// returns an empty string. The response and the reader are closed after the try in both
        /// cases.
        /// </summary>
        private string GetResponse(WebRequest request)
        {
            string response = string.Empty;
            HttpWebResponse httpResponse = null;
            StreamReader objReader = null;
            try
            {
                Stopwatch sw = Stopwatch.StartNew();
                httpResponse = request.GetResponse() as HttpWebResponse;
                objReader = new StreamReader(httpResponse.GetResponseStream());
                response = objReader.ReadToEnd();
                // The timing is reported only when the body was read successfully.
                UsageStatistics.ReportAggregateValue("SyncServerTimesMS", (int)sw.ElapsedMilliseconds);
            }
            catch (Exception ex)
            {
				BelsaTra.Utils.Logger.Instance().WriteLog(LogLevels.DEBUG_1, ex.Message);
				if (authenticationFailed != null && ex.Message.Contains("401"))
				{
					authenticationFailed.Invoke();
				}
				// dissect the original exception, do we get the authentication exception related to the certificate?
				System.Security.Authentication.AuthenticationException authEx = ex.InnerException as System.Security.Authentication.AuthenticationException;
				// The certificate callback is queued through UIDispatcher.BeginInvoke instead of
				// being called on the thread that made the request.
				if (authEx != null && certificationFailedCallback != null)
				{
					BelsaTra.Utils.Logger.Instance().WriteLog(LogLevels.DEBUG_1, "AuthenticationException caught - Tormera will exit");
					UIDispatcher.BeginInvoke(new Action(() => certificationFailedCallback()));
					
				}
            }
            if (httpResponse != null)
            {
                httpResponse.Close();
            }
            if (objReader != null)
            {
                objReader.Close();
            }
            return response;
        }

        public List<WeaveBasicObject> GetWBOList(double newerThan)
        {
            // get all changed wbo in the collection since timestamp
            // full=true : response should be the complete wbo (id, payload, modified, sortindex), not just a list of ids
            // sort=index : sort by sortindex (descending)
            // newer=123 : only return newer than timestamp newerThan (1234567.89)
            string url = this.BuildUrl() + "?full=true&sort=index&newer=" + newerThan.ToString(CultureInfo.InvariantCulture);
            // If the request failed, json is an empty string, and that is still passed to
            // ConvertBack.
            string json = this.Get(url);
			WBOToJSONConverter converter = new WBOToJSONConverter(this.serializeNullValues);
            return converter.ConvertBack(json);
        }

        public List<WeaveBasicObject> GetLastModifiedItems(int itemCount)
        {
            // get last items in the collection
            // full=true : response should be the complete wbo (id, payload, modified, sortindex), not just a list of ids
            // sort=newest : sort by last modified date (newest first)
            // limit : count of items to be fetched
            string url = this.BuildUrl() + "?full=true&sort=newest&limit=" + itemCount.ToString(CultureInfo.InvariantCulture);
            string json = this.Get(url);
			WBOToJSONConverter converter = new WBOToJSONConverter(this.serializeNullValues);
            return converter.ConvertBack(json);
        }

        /// <summary>
        /// The whole list is sent in one POST to the collection URL. An empty response from a
        /// failed write is still wrapped in a TormeraCloudResponse.
        /// </summary>
        public TormeraCloudResponse UpdateWBO(List<WeaveBasicObject> wboList)
        {
			WBOToJSONConverter converter = new WBOToJSONConverter(this.serializeNullValues);
            string json = converter.Convert(wboList);
            string url = this.BuildUrl();
            string response = this.Post(url, json);
            return new TormeraCloudResponse(response);
        }

        public TormeraCloudResponse UpdateWBO(WeaveBasicObject wbo)
        {
			WBOToJSONConverter converter = new WBOToJSONConverter(this.serializeNullValues);
            string json = converter.Convert(wbo);
            // The item's id is appended to the collection URL without escaping.
            string url = this.BuildUrl() + wbo.id;
            string response = this.Put(url, json);
            return new TormeraCloudResponse(response);
        }

        /// <summary>
        /// Deletes the whole collection. The result is true only when the body is exactly "true",
        /// so a failed request, which returns an empty string, gives false.
        /// </summary>
        public bool DeleteDataFromCollection()
        {
            string url = this.BuildUrl();
            WebRequest request = CreateRequest(url, eMethod.DELETE);
            string response = GetResponse(request);
            if (response.Equals("true"))
                return true;
            else
                return false;
        }
    }
}
