/*
 * Fetches search suggestions for a piece of text from a fixed suggest endpoint and returns the raw
 * response body as one string, without parsing it. GetResponse puts the escaped text into the URL
 * template, sends a request with fixed Accept, Referer, language and user-agent headers, and reads
 * the whole body. Any exception is logged as a warning and turns into an empty string, so callers
 * never see a failure directly.
 */
using System;
using BelsaTra.Utils;
using System.IO;
using System.Net;

namespace IxroVex.SearchProposal
{
    public class YouTubeRequest
    {
        private static String url = "http://suggestqueries.google.com/complete/search?ds=yt&client=youtube&hjson=t&jsonp=window.yt.www.suggest.handleResponse&q={0}";

        private String BuildUrlRequest(string text)
        {
            // EscapeDataString percent-encodes the text so characters such as spaces or & cannot
            // break the query, e.g. "a b&c" becomes "a%20b%26c" in place of {0}.
            return String.Format(url, Uri.EscapeDataString(text));
        }

        public String GetResponse(String textToSearch)
        {
            // Stays empty unless the body is fully read, so any failure below makes the method
            // return "".
            String completeResponse = String.Empty;

            HttpWebResponse response = null;
            StreamReader responseStreamReader = null;
            try
            {
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(BuildUrlRequest(textToSearch));
                request.Accept = "application/javascript, */*;q=0.8";
                request.Referer = "http://www.youtube.com/";
                request.Headers.Add("Accept-Language", "en-US");
                request.UserAgent = "Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; WOW64; Trident/5.0)";

                response = request.GetResponse() as HttpWebResponse;
                
                // ReadToEnd blocks until the whole body has arrived.
                responseStreamReader = new StreamReader(response.GetResponseStream());
                completeResponse = responseStreamReader.ReadToEnd();
            }
            catch (WebException ex)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, "YouTubeRequest WEBexception:" + ex.ToString());
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, "YouTubeRequest exception:" + ex.ToString());
            }
            finally
            {
                // Runs on success and on failure; each object is closed only if it was created
                // before the failure.
                if (response != null)
                    response.Close();
                if (responseStreamReader != null)
                    responseStreamReader.Close();
            }

            return completeResponse;
        }
    }
}
