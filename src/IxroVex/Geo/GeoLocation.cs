using System;
using System.Net;
using System.IO;
using System.Web;
using fastJSON;
using jData;

namespace IxroVex.Utils
{
    /// <summary>
    /// Properties stay empty strings until Initialize receives a parseable response.
    /// </summary>
    public class GeoLocation
    {
        #region fields

        private static string DEFAULT_LANG = "en";
        private static string URL = "http://geoip.example/?v=0&format=json&response=city&lang=";
        #endregion fields

        #region Properties

        public String CountryName { get; set; }
        public String CountryCode { get; set; }
        public String Latitude { get; set; }
        public String Longitude { get; set; }

        #endregion

        public GeoLocation()
        {
            CountryName = String.Empty;
            CountryCode = String.Empty;
            Latitude = String.Empty;
            Longitude = String.Empty;
        }

        /// <summary>
        /// Requests the location data of the user from the geo IP service.
        /// </summary>
        /// <param name="lang">Current language the user uses</param>
        /// <returns>data of the country the users resides in</returns>
        private String GetLocationData(String lang)
        {
            String result = null;
            HttpWebResponse response = null;
            StreamReader reader = null;
            // Every failure is swallowed and yields null, and the caller treats that as "no
            // location".
            try
            {
                // prepare url

                if (String.IsNullOrEmpty(lang))
                {
                    // A null or empty language falls back to "en".
                    lang = DEFAULT_LANG;
                }

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(URL + lang);
                response = request.GetResponse() as HttpWebResponse;
                reader = new StreamReader(response.GetResponseStream());
                result = reader.ReadToEnd();
            }
            catch (Exception)
            {
            }
            finally
            {
                // Both are closed even when reading threw partway.
                if (response != null)
                {
                    response.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Parses the location data returned by the geo IP service.
        /// </summary>
        /// <param name="locationData"></param>
        /// <returns>A Location object</returns>
        private Location ParseLocatioData(String locationData)
        {
            if (String.IsNullOrEmpty(locationData))
            {
                return null;
            }

            // Trim strips only leading and trailing brackets, e.g. "[{...}]" becomes "{...}".
            try
            {
                // we still get an array from the service, but at most we want one element
                locationData = locationData.Trim('[');
                locationData = locationData.Trim(']');

                return (Location)JSON.Instance.ToObject(locationData, typeof(Location));
            }
            catch (Exception )
            {
            }

            // An empty input or a parse failure returns null rather than throwing.
            return null;
        }

        public void Initialize(String lang)
        {
            if (!String.IsNullOrEmpty(lang))
            {
                // The language code is lowercased before it is appended to the query string.
                lang = lang.ToLower();
            }

            var loc = ParseLocatioData(GetLocationData(lang));

            // On failure the previous values are kept unchanged.
            if (loc != null)
            {
                CountryName = loc.country_name;
                CountryCode = loc.country_code;
                Latitude = loc.latitude;
                Longitude = loc.longitude;
            }
        }
    }
}
