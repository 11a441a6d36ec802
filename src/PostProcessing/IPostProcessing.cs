namespace PostProcessing
{
    /// <summary>
    /// The host's download and post-processing queue.
    /// </summary>
    public interface IPostProcessing
    {
        /// <summary>
        /// Queues the episode for download into the podcast folder; progress is reported through the episode's item state.
        /// </summary>
        void AddPodcastItem(SolneTor.IPodcastItem podcast, SolneTor.IEpisodeItem episode);
    }
}
