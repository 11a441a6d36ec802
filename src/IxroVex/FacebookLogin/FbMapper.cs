/*
 * Sends HTTP requests to a JSON web service that links Facebook user ids to login accounts, and
 * turns the replies into the small DTO classes declared here. Each public method of FbMapper
 * builds its URL from baseUrl, sets the verb and headers, then goes through GetResponse (no body)
 * or WriteRequest (with a body). Neither helper lets a WebException escape: each reports the
 * outcome through an FbMapperError out parameter, and on failure GetError reads the error body,
 * parseErrorCode pulls out the numeric "errorno" and a switch maps it to an FbMapperError. The
 * mapper keeps no state between calls; each call creates its own request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Net;
using BelsaTra.Utils;
using System.IO;
using fastJSON;

namespace FbLogin
{
    /// <summary>
    /// Login account data read from the replies of GetTormeraLogin and CreateTemporaryAccount; the
    /// lower-case property names are the names fastJSON uses for the JSON fields.
    /// </summary>
    public class ServerAl
    {
        public ServerAl(){ }

        public ServerAl(string TormeraLogin,
            string Permanent,
            string UserId,
            string Password)
        {
            this.tormeralogin = TormeraLogin;
            this.permanent = Permanent;
            this.userid = UserId;
            this.password = Password;
        }

        public string tormeralogin { get; set; }
        public string permanent { get; set; }
        public string userid { get; set; }
        public string password { get; set; }
    }

    /// <summary>
    /// Request body for CreateTemporaryAccount and UpdateFbMapp, written with JSON.Instance.ToJSON.
    /// </summary>
    public class ServerFb
    {
        public ServerFb() { }

        /// <summary>
        /// The first argument becomes "device"; both callers pass their tormeraUuid here.
        /// </summary>
        public ServerFb(string Device,
            string FbId,
            string AccessToken)
        {
            this.device = Device;
            this.facebookuid = FbId;
            this.access_token = AccessToken;
        }

        public string device { get; set; }
        public string facebookuid { get; set; }
        public string access_token { get; set; }
    }

    /// <summary>
    /// Reply of GetFbLogin. All four fields start as empty strings rather than null.
    /// </summary>
    public class ClientFb
    {
        public ClientFb()
        {
            deviceid = String.Empty;
            facebookuid = String.Empty;
            access_token = String.Empty;
            facebookname = String.Empty;
        }

        public string deviceid { get; set; }
        public string facebookuid { get; set; }
        public string access_token { get; set; }
        public string facebookname { get; set; }
    }

    public class FbMapper
    {
        /// <summary>
        /// Every endpoint is this base followed by a path such as "/user/{name}/facebook".
        /// </summary>
        private string baseUrl = "https://fbm.mapping.example/fbm/1.0";

        public FbMapper()
        {
        }

        /// <summary>
        /// GET {base}/facebook/{fbUid} with no authentication header. fbUid is appended as given,
        /// so it must already be valid in a URL path. On failure, login keeps whatever the caller
        /// passed in.
        /// </summary>
        public FbMapperError GetTormeraLogin(string fbUid, ref ServerAl login)
        {
            StringBuilder sb = new StringBuilder(baseUrl);
            sb.Append("/facebook/");
            sb.Append(fbUid);

            string url = sb.ToString();
            WebRequest request = WebRequest.Create(url);
            request.Method = "GET";

            FbMapperError error;
            // GetResponse returns an empty string on failure, so the body is only deserialized
            // when error is NoError.
            string responseMessage = GetResponse(request, out error);
            if (error == FbMapperError.NoError)
            {
                login = (ServerAl)JSON.Instance.ToObject(responseMessage, typeof(ServerAl));
            }

            return error;
        }

        /// <summary>
        /// GET {base}/user/{Base32(userName)}/facebook. authenticationHeader must be one complete
        /// "Name: value" line, which is the form WebHeaderCollection.Add(string) expects.
        /// </summary>
        public FbMapperError GetFbLogin(string userName, string authenticationHeader, ref ClientFb serverFb)
        {
			string base32Username = IxroVex.Utils.Base32.Encode(userName);
			StringBuilder sb = new StringBuilder(baseUrl);
			sb.Append("/user/");
			sb.Append(base32Username);
			sb.Append("/facebook");

			string url = sb.ToString();
			WebRequest request = WebRequest.Create(url);
			request.Headers.Add(authenticationHeader);
			request.Method = "GET";

            FbMapperError error;
			string responseMessage = GetResponse(request, out error);
            if (error == FbMapperError.NoError)
            {
                serverFb = (ClientFb)JSON.Instance.ToObject(responseMessage, typeof(ClientFb));
                // A successful reply whose facebookuid is "0" means no Facebook account is linked,
                // so it is reported as NotFound; serverFb has still been replaced by the parsed
                // reply.
                if (serverFb.facebookuid.Equals("0"))
                {
                    error = FbMapperError.NotFound;
                }
            }
			return error;
        }

        /// <summary>
        /// PUT {base}/user with a ServerFb body (device = tormeraUuid). On success the reply is
        /// returned in serverAl.
        /// </summary>
        public FbMapperError CreateTemporaryAccount(string fbUid, 
            string fbAccessToken,
            string tormeraUuid,
            ref ServerAl serverAl)
        {
            ServerFb serverFb = new ServerFb(tormeraUuid, fbUid, fbAccessToken);
            StringBuilder sb = new StringBuilder(baseUrl);
            sb.Append("/user");

            string url = sb.ToString();

            WebRequest request = WebRequest.Create(url);
            ((HttpWebRequest)request).ServicePoint.Expect100Continue=false;
            request.Method = "PUT";
            string requestMessage = JSON.Instance.ToJSON(serverFb, false);

            FbMapperError error;
            string responseMessage = WriteRequest(request, requestMessage, out error);
            if (error == FbMapperError.NoError)
            {
                serverAl = (ServerAl)JSON.Instance.ToObject(responseMessage, typeof(ServerAl));
            }
            return error;
        }

        /// <summary>
        /// POST {base}/user/{Base32(username)} with the new login name and password. The reply body
        /// is thrown away and only the error is returned.
        /// </summary>
        public FbMapperError MakeTempAccountPermanent(string username, 
            string authenticationHeader, 
            string newUserName, 
            string newPassword)
        {
            StringBuilder sb = new StringBuilder(baseUrl);
            sb.Append("/user/");
            sb.Append(IxroVex.Utils.Base32.Encode(username));
            string url = sb.ToString();
            WebRequest request = WebRequest.Create(url);
            ((HttpWebRequest)request).ServicePoint.Expect100Continue = false;
            request.Headers.Add(authenticationHeader);
            request.Method = "POST";
            // JavaScriptStringEncode escapes quotes and backslashes, so a name like a"b is written
            // as "a\"b" and stays inside its JSON string. The braces are added afterwards because
            // inside a format string they would have to be doubled.
            StringBuilder requestBody = new StringBuilder(string.Format("\"tormeralogin\": \"{0}\", \"password\": \"{1}\"", HttpUtility.JavaScriptStringEncode(newUserName), HttpUtility.JavaScriptStringEncode(newPassword)));
            requestBody.Insert(0, "{");
            requestBody.Append("}");
            FbMapperError error;
            WriteRequest(request, requestBody.ToString(), out error);
            return error;
        }

        /// <summary>
        /// POST {base}/user/{Base32(tormeraUsername)}/facebook with a ServerFb body. The extra
        /// X-Force-Tormera-Remap header goes with it, and only the error is returned.
        /// </summary>
        public FbMapperError UpdateFbMapp(string tormeraUsername, 
            string authenticationHeader, 
            string tormeraUuid, 
            string fbUid,
            string fbAccessToken)
        {
			string base32Username = IxroVex.Utils.Base32.Encode(tormeraUsername);
			StringBuilder sb = new StringBuilder(baseUrl);
			sb.Append("/user/");
			sb.Append(base32Username);
			sb.Append("/facebook");

			string url = sb.ToString();
			WebRequest request = WebRequest.Create(url);
            ((HttpWebRequest)request).ServicePoint.Expect100Continue = false;
			request.Method = "POST";
            request.Headers.Add(authenticationHeader);
            request.Headers.Add("X-Force-Tormera-Remap: True");

			ServerFb serverFb = new ServerFb(tormeraUuid, fbUid, fbAccessToken);
			string requestMessage = JSON.Instance.ToJSON(serverFb, false);

            FbMapperError error;
            WriteRequest(request, requestMessage, out error);
            return error;
        }

        /// <summary>
        /// DELETE {base}/user/{Base32(username)}. The result is dropped, so a failure shows up only
        /// in the log written by GetResponse.
        /// </summary>
        public void DeleteMapping(string username, 
            string authenticationHeader)
        {
			string base32Username = IxroVex.Utils.Base32.Encode(username);
			StringBuilder sb = new StringBuilder(baseUrl);
			sb.Append("/user/");
			sb.Append(base32Username);

			string url = sb.ToString();
			WebRequest request = WebRequest.Create(url);
			request.Headers.Add(authenticationHeader);
			request.Method = "DELETE";

            FbMapperError error;
            GetResponse(request, out error);
        }

        /// <summary>
        /// Writes the body and then reads the reply through GetResponse. The catch here only sees
        /// WebExceptions raised while the request stream is opened or written.
        /// </summary>
        private string WriteRequest(WebRequest request, string requestMessage, out FbMapperError error)
        {
            try
            {
                using (Stream postStream = request.GetRequestStream())
                {
                    StreamWriter sw = new StreamWriter(postStream);
                    sw.Write(requestMessage);
                    // Flush before postStream is disposed; otherwise text still buffered in the
                    // writer would never reach the request.
                    sw.Flush();
                }
                error = FbMapperError.NoError;
                return GetResponse(request, out error);
            }
            catch (WebException webException)
            {
                Logger.Instance().WriteLog(LogLevels.LogLevelExceptions, string.Format("FbMapper.WriteRequest: {0}", webException.Message));
                error = GetError(webException.Response);
            }
            // Reached only when writing the body failed; error was already set from the error
            // response.
            return String.Empty;
        }

        /// <summary>
        /// Reads the whole reply body as a string. A WebException is logged and turned into an
        /// error code, while other exceptions pass on to the caller. The response and reader are
        /// closed in every case.
        /// </summary>
        private string GetResponse(WebRequest request, out FbMapperError error)
        {
            string responseMessage = string.Empty;
            HttpWebResponse response = null;
            StreamReader sr = null;
            try
            {
                response = request.GetResponse() as HttpWebResponse;
                sr = new StreamReader(response.GetResponseStream());
                responseMessage = sr.ReadToEnd();
                error = FbMapperError.NoError;
            }
            catch (WebException webException)
            {
                Logger.Instance().WriteLog(LogLevels.LogLevelExceptions, string.Format("FbMapper.GetResponse: {0}", webException.Message));
                error = GetError(webException.Response);
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
                if (sr != null)
                {
                    sr.Close();
                }
            }
            return responseMessage;
        }

        /// <summary>
        /// WebException.Response is null when no reply arrived. In that case errorCode stays -1,
        /// and -1 ends up in the default branch below.
        /// </summary>
        private FbMapperError GetError(WebResponse errorResponse)
        {
            FbMapperError error = FbMapperError.ConnectionErr;
            int errorCode = -1;

            if (errorResponse != null)
            {
                Stream input = errorResponse.GetResponseStream();
                if (input != null)
                {
                    StreamReader reader = new StreamReader(input);
                    string contents = reader.ReadToEnd();
                    // A body without the "errorno" marker gives 0, which also ends up in the
                    // default branch.
                    errorCode = parseErrorCode(contents);
                }
                errorResponse.Close();
            }

            // Several server codes map to the same value: 1 and 4 give NotFound, 6, 12 and 13 give
            // MappingMissmatch, and 995 to 999 give ServerError. Any code not listed gives
            // UnknownError.
            switch (errorCode)
            {
                case 1:
                    error = FbMapperError.NotFound;
                    break;
                case 2:
                    error = FbMapperError.InternalError;
                    break;
                case 3:
                    error = FbMapperError.FacebookTokenInvalid;
                    break;
                case 4:
                    error = FbMapperError.NotFound;
                    break;
                case 5:
                    error = FbMapperError.InternalError;
                    break;
                case 6:
                    error = FbMapperError.MappingMissmatch;
                    break;
                case 7:
                    error = FbMapperError.AuthenticationFailed;
                    break;
                case 8:
                    error = FbMapperError.InternalError;
                    break;
                case 9:
                    error = FbMapperError.InternalError;
                    break;
                case 10:
                    error = FbMapperError.InternalError;
                    break;
                case 11:
                    error = FbMapperError.TormeraLoginAlreadyExist;
                    break;
                case 12:
                    error = FbMapperError.MappingMissmatch;
                    break;
                case 13:
                    error = FbMapperError.MappingMissmatch;
                    break;
                case 14:
                    error = FbMapperError.FacebookTokenInvalid;
                    break;
                case 15:
                    error = FbMapperError.EmailAlreadyExist;
                    break;
                case 995:
                    error = FbMapperError.ServerError;
                    break;
                case 996:
                    error = FbMapperError.ServerError;
                    break;
                case 997:
                    error = FbMapperError.ServerError;
                    break;
                case 998:
                    error = FbMapperError.ServerError;
                    break;
                case 999:
                    error = FbMapperError.ServerError;
                    break;
                default:
                    error = FbMapperError.UnknownError;
                    break;
            }

            return error;
        }

        /// <summary>
        /// Returns the number that follows the text errorno": (with one space after the colon), or
        /// 0 if the marker is missing or no digits follow it. At most three characters are read, so
        /// only codes of up to three digits come out whole.
        /// </summary>
        private int parseErrorCode(string responseText)
        {
            string needle = "errorno\": ";
            int ret = 0;

            int startPos = responseText.IndexOf(needle);
            if (-1 != startPos)
            {
                // PadRight makes sure three characters exist even when the number ends the text.
                // For example ...errorno": 5 becomes "5  ", and int.TryParse accepts it because
                // trailing whitespace is allowed.
                string nextDigit = responseText.PadRight(startPos + needle.Length + 3).Substring(startPos + needle.Length, 3);
                if (!int.TryParse(nextDigit, out ret))
                {
                    // For "12}" the three-character parse fails, and this retry on "12" gives 12.
                    // For "7, " the retry on "7," fails too, and the last step reads "7".
                    nextDigit = nextDigit.Remove(2);
                    if (!int.TryParse(nextDigit, out ret))
                    {
                        nextDigit = nextDigit.Remove(1);
                        int.TryParse(nextDigit, out ret);
                    }
                }
            }
            return ret;
        }
    }
}
