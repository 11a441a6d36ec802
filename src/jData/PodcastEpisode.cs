/*
 * One episode of a podcast, tied to it by podcastId; PubDate is kept as a string, not parsed.
 */
namespace jData
{
    public class PodcastEpisode
    {
        public int podcastId;
        public int episodeId;
        public string Title;
        public string Author;
        public string Description;
        public string PubDate;
        public string Url;
        public string Mediatype;
    }
}
