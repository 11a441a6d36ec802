namespace jData
{
    /// <summary>
    /// An episode found by a search, with the data of its podcast.
    /// </summary>
    public class PodcastEpisodeSearchResult : PodcastEpisode
    {
        /// <summary>
        /// These fields repeat Podcast's by name, but this class is not a Podcast and cannot be
        /// passed as one.
        /// </summary>
        public string name;
        public string podcastUrl;
        public string server;
        public string comment;
        public string podcastAuthor;
        public int language;
        public string email;
        public string podcastMediatype;
        public int rank;
        public int episodeCount;
        public string Logo;
    }
}
