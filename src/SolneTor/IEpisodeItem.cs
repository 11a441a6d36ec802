using System;

namespace SolneTor
{
    /// <summary>
    /// a podcast episode as the post-processing reads it (IPostProcessing.AddPodcastItem)
    /// </summary>
    public interface IEpisodeItem
    {
        string Author { get; }
        string Description { get; }
        int Id { get; }
        int PodcastId { get; }
        string Title { get; set; }
        DateTime PublishDate { get; }
        bool? IsAudio { get; set; }
        bool IsHtml { get; }
        string Url { get; }
        /// <summary>
        /// The post-processing reports download progress through this state.
        /// </summary>
        ManagedItemState ItemState { get; set; }
        bool IsPlaying { get; set; }
    }
}
