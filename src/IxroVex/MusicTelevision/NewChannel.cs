using System.Xml.Serialization;

namespace MusicTelevision
{  
    /// <summary>
    /// Represents the remote raw data of a music television station
    /// </summary>
    public class NewChannel
    {        
        /// <summary>
        /// Name
        /// </summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Url
        /// </summary>
        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Genre
        /// </summary>
        public string Genre
        {
            get { return genre; }
            set { genre = value; }
        }

        /// <summary>
        /// Code of the country which this channel originates from
        /// </summary>
        public string CountryCode
        {
            // The code stored here is not checked for format or case.
            get { return countryCode; }
            set { countryCode = value; }
        }

        // private members
        private string name = string.Empty;
        /// <summary>
        /// Fields start as empty strings, so an unset property reads as empty rather than null. The
        /// setters still accept null and store it unchanged.
        /// </summary>
        private string url = string.Empty;
        private string genre = string.Empty;
        private string countryCode = string.Empty;
    } // class NewChannel
} // namespace MusicTelevision
