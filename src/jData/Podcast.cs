/*
 * A podcast's fields: identity, descriptive text, rank, episode count, logo and its latest episode
 * as a PodcastEpisode. PodcastEpisodeSearchResult repeats most of these fields on an episode.
 */
namespace jData
{
    public class Podcast
    {
        public int podcastId;
        public string name;
        public string podcastAuthor;
        public string comment;
        public string email;
        public int language;
        public string podcastMediatype;
        public string podcastUrl;
        public int rank;
        public string server;
        public int episodeCount;
        public string Logo;
        public PodcastEpisode latestEpisode;
    }
}
