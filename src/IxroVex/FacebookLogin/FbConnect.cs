/*
 * Builds a Facebook OAuth dialog URL for the token flow, pulls the access token out of the
 * redirect URI, and fetches the user's profile from the Graph API "me" endpoint. The token and the
 * parsed profile are cached in fields. GetFbId and GetFbUserName fetch the profile with the stored
 * token only while that cache is empty. Errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Net;
using System.Web;

using BelsaTra.Utils;

namespace FbLogin
{
    public class FbConnect
    {
        string fbAppId = "YOUR_FACEBOOK_APP_ID";
        string AccessToken = string.Empty;
        string ResponseFbInfoJson = string.Empty;
        Dictionary<string, object> fbUserInfo = new Dictionary<string, object>();

        # region Properties

        public string FbLoginUrl { get; private set; }

        #endregion


        public FbConnect()
        {
            FbLoginUrl = string.Format(
                           "https://www.facebook.com/dialog/oauth?client_id={0}&redirect_uri=https://www.facebook.com/connect/login_success.html&response_type=token&scope=email,publish_actions&display=popup", fbAppId);
        }

        /// <summary>
        /// Takes the text after "access_token=" up to the next '&amp;' or the end of the string.
        /// Example: "...#access_token=abc&amp;expires_in=60" gives "abc". The token is stored in a
        /// field for later calls and also returned through the ref parameter. When the key is
        /// absent, false is returned and the ref value is left untouched.
        /// </summary>
        public bool ContainsAccessToken(string AbsoluteUri, ref string accessToken)
        {
            string tokenKey = "access_token=";
            int start = AbsoluteUri.IndexOf(tokenKey);
            if (start != -1)
            {
                start += tokenKey.Length;
                int end = AbsoluteUri.IndexOf("&", start);
                if (end == -1)
                    end = AbsoluteUri.Length;
                accessToken = AbsoluteUri.Substring(start, end - start);
                AccessToken = accessToken;
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty or null token returns a new empty dictionary and leaves the cache untouched.
        /// Otherwise the response text goes into ResponseFbInfoJson and is parsed into fbUserInfo,
        /// which replaces the cached dictionary. The method returns that cached dictionary itself,
        /// so callers share it.
        /// </summary>
        public Dictionary<string, object> GetInfoForAccessToken(string accessToken)
        {
            if ( string.IsNullOrEmpty(accessToken) )
                return new Dictionary<string, object>();

            string url = string.Format("https://graph.facebook.com/me?access_token={0}", accessToken);

            WebRequest wr = System.Net.WebRequest.Create(url);

            wr.Method = "GET";

            HttpWebResponse response = null;
            StreamReader myStreamReader = null;
            try
            {
                response = wr.GetResponse() as HttpWebResponse;

                myStreamReader = new System.IO.StreamReader(response.GetResponseStream());

                ResponseFbInfoJson = myStreamReader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, string.Format("FbConnect.GetInfoForAccessToken - {0}", ex.Message));
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (myStreamReader != null)
                    myStreamReader.Close();
            }

            try
            {
                // The cache is cleared before parsing, so a parse failure leaves it empty rather
                // than holding the previous user's fields.
                fbUserInfo.Clear();
                fbUserInfo = (Dictionary<string,object>)fastJSON.JSON.Instance.Parse(ResponseFbInfoJson);
            }
            catch (Exception)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "GetInfoForAccessToken - cannot parse json received from facebook");
            }

            return fbUserInfo;
        }

        /// <summary>
        /// Returns an empty string when the profile has no "id" field, which includes the case
        /// where the fetch or the parse failed.
        /// </summary>
        public string GetFbId()
        {
            string fbId = string.Empty; 
            if (fbUserInfo.Count == 0)
            {
                GetInfoForAccessToken(AccessToken);
            }

            if (fbUserInfo.ContainsKey("id"))
            {
                fbId = fbUserInfo["id"].ToString();
            }
            return fbId;
            
        }

        /// <summary>
        /// Works like GetFbId but reads the "name" field.
        /// </summary>
        public string GetFbUserName()
        {
            string fbName = string.Empty;
            if (fbUserInfo.Count == 0)
            {
                GetInfoForAccessToken(AccessToken);
            }

            if (fbUserInfo.ContainsKey("name"))
            {
                fbName = fbUserInfo["name"].ToString();
            }
            return fbName;
        }
    }
}
