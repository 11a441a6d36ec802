namespace jData
{
    /// <summary>
    /// Answer of the geo-IP service.
    /// </summary>
    public class Location
    {
        public string country_name;
        public string country_code;
        /// <summary>
        /// Latitude and longitude are kept as strings, not numbers, and must be parsed before use.
        /// </summary>
        public string latitude;
        public string longitude;
    }
}
