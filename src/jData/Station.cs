namespace jData
{
    /// <summary>
    /// A radio stream of the view server.
    /// </summary>
    public class Station
    {
        public string Name;
        public int StationId;
        public int StreamId;
        /// <summary>
        /// This value is in kbit/s, while ItemDisplayData.bitrate_bps holds bits per second: 128
        /// kbit/s is 128000 bps.
        /// </summary>
        public int Bitrate; // kbit/s
        public string StreamUrl;
        public string Country;
        public int StreamType;
        public int CutQuality;
        public int Ranking;
        public string Logo;
        public string Artist;
        public string Title;
        public int Age; // seconds since the current track started
        public int Tags; // not 0: the stream carries track names
        public string Cover;
        public int Color;
        public string WebSite;
    }
}
