/*
 * Fetches artists similar to a given artist from a web service by GET and parses the reply as
 * plain text. Each reply line holds tab-separated columns; the first column is taken as the artist
 * name and the last as a score. Network failures produce an empty reply and so an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Globalization;

using ManagedInterfaces;

namespace IxroVex.SimilarArtists
{
    /// <summary>
    /// Retrieves similar artists from the server.
    /// </summary>
    public class TormeraSimilarArtist : SimilarArtistsRetrieverInterface
    {

        /// <summary>
        /// The escaped artist name is appended directly after "artist=".
        /// </summary>
        private readonly string baseUrl = "http://similar.example/similar_artists.php?artist=";

        /// <summary>
        /// gets the response into a string
        /// </summary>
        String GetResponse(WebRequest request)
        {
            // Stays empty if any step fails, because the exception is caught and then ignored.
            String responseString = string.Empty;

            HttpWebResponse response = null;
            StreamReader reader = null;
            try
            {
                // Get the response.
                response = ((HttpWebResponse)request.GetResponse());
                // Get the stream containing content returned by the server.
                reader = new StreamReader(response.GetResponseStream());
                responseString = reader.ReadToEnd();
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            finally
            {
                // Clean up the streams.
                if (response != null)
                {
                    response.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return responseString;
        }


        private string BuildUrl(string artist)
        {
            StringBuilder builtUrl = new StringBuilder(baseUrl);
            // Escapes reserved characters, e.g. "AC/DC" becomes "AC%2FDC". A null artist appends
            // nothing, which leaves the bare base URL.
            builtUrl.Append(artist == null ? null : Uri.EscapeDataString(artist));

            return builtUrl.ToString();
        }

        /// <summary>
        /// Catches only a WebException from request creation; GetResponse already catches its own
        /// failures.
        /// </summary>
        protected string Get(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                return GetResponse(request);
            }
            catch (WebException ex)
            {
                ex.ToString();
            }

            return string.Empty;
        }

        public List<SimilarArtistInterface> Retrieve(string artist)
        {
            List<SimilarArtistInterface> items = new List<SimilarArtistInterface>();

            // build the url
            string url = BuildUrl(artist);

            // get the resulting list
            string result = Get(url);

            // parse the result and add
            string[] splits = result.Split('\n');

            foreach (string split in splits)
            {
                // E.g. "Artist B\tx\t0.87" gives name "Artist B" and score 0.87; lines with fewer
                // than two columns, such as a trailing empty line, are skipped.
                string[] columns = split.Split('\t');

                if (columns.Length > 1)
                {
                    // adds the artist
                    SimilarArtistsServer similarArtist = new SimilarArtistsServer(columns[0], Convert.ToSingle(columns[columns.Length - 1], CultureInfo.InvariantCulture));

                    items.Add(similarArtist);
                }
            }

            return items;
        }


    }
}
