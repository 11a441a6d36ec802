/*
 * Builds a list of artists similar to a given one without blocking the caller. A BackgroundWorker
 * fetches at most 16 candidates with their similarity scores, then asks two further web services
 * for each one's hit count and image address. It scales the hit counts so the largest becomes 1.0
 * and posts the list to the user control on the UI dispatcher. Network and parse errors are
 * written to Trace and swallowed, so a failed step leaves a shorter list, or an artist with weight
 * 0 and no image, rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Xml.Linq;
using System.Globalization;
using fastJSON;
using BelsaTra.Utils;
using System.Windows.Threading;

namespace NewArtistBrowser
{
    internal class ArtistWorkerThreadData
    {
        public string artistName;
        public ArtistBrowserUserControl userControl;
        public ArtistWorkerThreadData(string artistName, ArtistBrowserUserControl userControl)
        {
            this.artistName = artistName;
            this.userControl = userControl;
        }
    }
    public class Artist2_Info_JSON_Data
    {
        public string ArtistId;
        public string Artist;
        public string NormalizedArtist;
        public string HitCount;
    }
    public class ArtistsDataProvider
    {
        
        /// <summary>
        /// Starts the work and returns true at once; the result arrives later through the control's
        /// setSimilarArtists.
        /// </summary>
        public bool getSimilarArtists(string artistName, ArtistBrowserUserControl userControl)
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerAsync(new ArtistWorkerThreadData(artistName, userControl));

            return true;
        }
        
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<SimilarArtist> results = new List<SimilarArtist>();
            ArtistWorkerThreadData workerData = e.Argument as ArtistWorkerThreadData;

            fetchSimilarArtists(workerData.artistName, results, 16);

            // Normalization example: hit counts 200, 50 and 0 give a maximum of 200 and weights
            // 1.0, 0.25 and 0. When no count was found every weight is 0, and the check below
            // skips the division by zero.
            double maxWeigth = 0.0;
            foreach (SimilarArtist similarArtist in results)
            {
                fetchArtistDetails(similarArtist);
                if (maxWeigth < similarArtist.Weight)
                {
                    maxWeigth = similarArtist.Weight;
                }
            }
            if (maxWeigth > 0.0)
            {
                foreach (SimilarArtist similarArtist in results)
                {
                    similarArtist.Weight /= maxWeigth;
                }
            }
            sendResults(results, workerData.userControl);
        }
        
        private void fetchArtistDetails(SimilarArtist artist)
        {
            Dictionary<string, object> JSonData_Dictionary = null;
            try
            {
                string artistInfoAddress = "http://203.0.113.10/2012/get_artist_info.php?query=" + Uri.EscapeDataString(artist.Name ?? string.Empty);

                HttpWebRequest req = WebRequest.Create(artistInfoAddress) as HttpWebRequest;
                req.Method = "GET";
                req.KeepAlive = false;
                HttpWebResponse response = req.GetResponse() as HttpWebResponse;
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    // Square brackets are removed so that a response wrapped in a JSON array
                    // parses as a single object dictionary.
                    string responseStr = reader.ReadToEnd().Replace("[", string.Empty).Replace("]", string.Empty);
                    JSonData_Dictionary = JSON.Instance.Parse(responseStr) as Dictionary<string, object>;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
            if (JSonData_Dictionary != null)
            {
                if (JSonData_Dictionary.ContainsKey("HitCount"))
                {
                    // The weight becomes the raw hit count here, not a value in 0..1;
                    // worker_DoWork scales it afterwards.
                    artist.Weight = double.Parse(JSonData_Dictionary["HitCount"] as string);
                }
                if (JSonData_Dictionary.ContainsKey("Artist"))
                {
                    string name = JSonData_Dictionary["Artist"] as string;
                    
                    try
                    {
                        // Looked up with the artist name returned by the info service, not the
                        // name from the similar-artist list; the whole response body is stored as
                        // the image address.
                        HttpWebRequest webreq = WebRequest.Create("http://artistcache.example/private/fetchArtist.php?artist=" + Uri.EscapeDataString(name ?? string.Empty)) as HttpWebRequest;
                        webreq.Method = "GET";
                        webreq.KeepAlive = false;

                        HttpWebResponse response = webreq.GetResponse() as HttpWebResponse;
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            artist.ImageUriString = sr.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine(ex.Message);
                    }
                }
            }
        }

        private void fetchSimilarArtists(string name, List<SimilarArtist> artistsList, int maxCount)
        {
            string requestUrl = @"http://ws.audioscrobbler.com/2.0/?method=artist.getsimilar&artist=" + Uri.EscapeDataString(name ?? string.Empty) + @"&api_key=YOUR_LASTFM_API_KEY";
            try
            {
                XDocument doc = XDocument.Load(requestUrl);
                // Each artist element yields its name and match. Match is parsed with the
                // invariant culture, and the SimilarArtist constructor replaces a value outside
                // 0..1 with 0.5.
                var artists = from XElement artist in doc.Root.Elements("similarartists").Elements("artist")
                              select (new SimilarArtist(artist.Element("name").Value, Double.Parse(artist.Element("match").Value, CultureInfo.InvariantCulture), 0.0));
                foreach (SimilarArtist similar in artists)
                {
                    artistsList.Add(similar);
                    // Items added before an exception stay in the list, so a partly read response
                    // still yields results.
                    if (artistsList.Count >= maxCount)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
            }
        }

        private void sendResults(List<SimilarArtist> results, ArtistBrowserUserControl userControl)
        {
            // Runs setSimilarArtists on the UI thread; with no control, the results are dropped.
            if (userControl != null) UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(delegate() { userControl.setSimilarArtists(results); }));
        }
         
    }
}
