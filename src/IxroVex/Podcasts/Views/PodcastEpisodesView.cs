using System;
using System.Collections.Generic;
using System.Linq;


using Utils;
using jData;


namespace Podcast
{
    /// <summary>
    /// Views are kept per podcast ID in a static weak cache, so all callers asking for the same
    /// podcast share one instance while anyone still holds it.
    /// </summary>
    class PodcastEpisodesView : ManagedInterfaces.BindableObject, IEquatable<PodcastEpisodesView>
    {
        // Static cache to very quickly recall episode views based on their IDs.
        static Dictionary<int, WeakReference> cache = new Dictionary<int, WeakReference>();
        // Member Data
        public event PodcastEpisodeItem.EpisodeChangedEventHandler PlayingChangedEvent;
        public event PodcastEpisodeItem.EpisodeChangedEventHandler RecordingChangedEvent;
        public bool IsUpdatedAtLeastOnce { get; private set; }
        public int PodcastId { get; private set; }
        public DateTime LastRecordedEpisodeTime { get; private set; }
        public PodcastEpisodeItem LatestEpisode { get; private set; }

        private bool? IsAudioPodcast;
        private string PodcastName = null;

        // Notification event raised when the view has been updated.
        public delegate void EpisodeViewChangedEventHandler(PodcastEpisodesView view);
        public event EpisodeViewChangedEventHandler EpisodeViewChangedEvent; // Downstream notification that the view has been updated.

        // List of episodes currently available in the view.
        public List<PodcastEpisodeItem> Episodes { get; private set; }

        // Json request object
        public PodcastsRequest.UriParams RequestUriParams { get; private set; }

        /// <summary>
        /// Factory for podcast episode views. This method uses the cache to return known episode views or creates a new one otherwise.
        /// </summary>
        /// <param name="podcast">The podcast item for which episodes are required.</param>
        /// <returns>A cached or new PodcastEpisodesView.</returns>
        static public PodcastEpisodesView Create(PodcastItem podcast)
        {
            PodcastEpisodesView view;

            lock (cache)
            {
                if (cache.ContainsKey(podcast.Id))
                {
                    // The weak target can already be collected even though its key is still
                    // present, so a null here falls through to creating a fresh view.
                    view = cache[podcast.Id].Target as PodcastEpisodesView;
                    if (view != null)
                    {
                        // A reused view is refreshed from the episode cache, but its
                        // IsAudioPodcast and PodcastName stay as first set.
                        view.UpdateEpisodes();
                        return view;
                    }
                }
            }

            // The constructor registers the new view in the cache, and the initializer values are
            // assigned only after it returns.
            return new PodcastEpisodesView(podcast.Id) { IsAudioPodcast = podcast.IsAudio, PodcastName = podcast.Name };
        }

        /// <summary>
        /// Private constructor so this can only be managed via the cache (@see static Create()).
        /// </summary>
        /// <param name="podcastId">The podcast ID for which episodes are required.</param>
        private PodcastEpisodesView(int podcastId)
        {
            PodcastId = podcastId;
            IsUpdatedAtLeastOnce = false;

            RequestUriParams = new PodcastsRequest.UriParams("2012/podcast_episode_view.php", String.Format("podcastId={0}", PodcastId));

            // Get the episodes for this podcast.
            UpdateEpisodes();

            // Add this to the cache.
            lock (cache)
            {
                // GetHashCode returns PodcastId, so this key matches the podcast.Id lookup in
                // Create. The indexer overwrites a dead entry for the same podcast.
                cache[this.GetHashCode()] = new WeakReference(this);
            }
        }

        /// <summary>
        /// Called to update the episode member list and event wiring.
        /// </summary>
        private void UpdateEpisodes()
        {
            // Newest first, so the FirstOrDefault calls below yield the latest episode and the
            // most recently published recorded one.
            Episodes = new List<PodcastEpisodeItem>(PodcastEpisodeItem.GetEpisodesFromCache(PodcastId).OrderByDescending(episode =>
            {
                return episode.PublishDate;
            }));
            InitializeEpisodeEvents();
            
            LatestEpisode = Episodes.FirstOrDefault();
            PodcastEpisodeItem lastRecordedEpisode = Episodes.FirstOrDefault(episode => 
            { 
                return episode.IsRecorded;
            });
            // With no recorded episodes (or no episodes at all) this is DateTime.MinValue, and
            // LatestEpisode is null.
            LastRecordedEpisodeTime = (lastRecordedEpisode == null) ? DateTime.MinValue : lastRecordedEpisode.PublishDate;
        }

        /// <summary>
        /// Destructor so the cache can be cleaned up.
        /// </summary>
        ~PodcastEpisodesView()
        {
            // Remove this from the cache
            lock (cache)
            {
                try
                {
                    // A newer live view for the same podcast may already occupy this key, so only
                    // a dead entry is removed. A missing key throws, and the catch ignores it.
                    if (!cache[this.GetHashCode()].IsAlive)
                    {
                        cache.Remove(this.GetHashCode());
                    }
                }
                catch (System.Exception)
                {
                }

            }
        }

        /// <summary>
        /// Updates this view with new json result data.
        /// </summary>
        /// <param name="result"></param>
        public void Update(jData.ResultSet result)
        {
            // Make sure the updated flag is true.
            IsUpdatedAtLeastOnce = true;

            // Create the new episodes and put them into the list.
            Episodes = result.Data.OfType<PodcastEpisode>().Select(jEpisode =>
            {
                // Populate the is audio property from this podcast.
                PodcastEpisodeItem item = PodcastEpisodeItem.Create(jEpisode);
                // Episode-level values win; the podcast's audio flag and name only fill gaps.
                if (!item.IsAudio.HasValue && IsAudioPodcast.HasValue) item.IsAudio = IsAudioPodcast;

                if (String.IsNullOrEmpty(item.Artist) && !String.IsNullOrEmpty(PodcastName)) item.Artist = PodcastName;

                return item;
            }).ToList();

            // Update this episodes view after getting fresh data.
            UpdateEpisodes();

            // Notify user that this has changed.
            if (EpisodeViewChangedEvent != null) EpisodeViewChangedEvent(this);
        }

        /// <summary>
        /// Wire the recording/playing events of each episode
        /// to the episode_PlayingChangedEvent and episode_RecordingChangedEvent methods.
        /// </summary>
        private void InitializeEpisodeEvents()
        {
            foreach (var episode in Episodes)
            {
                // Removing first keeps each handler attached once when the same item is seen again
                // on a later refresh; removing an absent handler does nothing.
                episode.PlayingChangedEvent -= episode_PlayingChangedEvent; 
                episode.PlayingChangedEvent += episode_PlayingChangedEvent; 
                episode.RecordingChangedEvent -= episode_RecordingChangedEvent;
                episode.RecordingChangedEvent += episode_RecordingChangedEvent;
            }
        }

        /// <summary>
        /// Downstream notification for playing that one of the member episodes has changed.
        /// </summary>
        public void episode_PlayingChangedEvent(PodcastEpisodeItem episode)
        {
            if (PlayingChangedEvent != null) PlayingChangedEvent(episode);
        }

        /// <summary>
        /// Downstream notification for recording that one of the member episodes has changed.
        /// </summary>
        public void episode_RecordingChangedEvent(PodcastEpisodeItem episode)
        {
            // Only moves forward: a recording published on 3 May raises a 1 May value, while
            // un-recording an episode never lowers it.
            if ((episode.IsRecorded) && (episode.PublishDate > LastRecordedEpisodeTime))
            {
                LastRecordedEpisodeTime = episode.PublishDate;
            }
            if (RecordingChangedEvent != null) RecordingChangedEvent(episode);
        }

        // Our custom hash function
        public override int GetHashCode()
        {
            return PodcastId;
        }

        // Our type equality comparison.
        public virtual bool Equals(PodcastEpisodesView view)
        {
            // Identity is the podcast ID alone, matching GetHashCode.
            return (view != null) && PodcastId == view.PodcastId;
        }
        public override bool Equals(Object other)
        {
            return ((other is PodcastEpisodesView) && Equals(other as PodcastEpisodesView));
        }

        /// <summary>
        /// Finds the first applicable episode view with the specified request URI params
        /// </summary>
        /// <param name="requestParams">Request params to match in the view.</param>
        /// <returns></returns>
        static internal PodcastEpisodesView FindFirst(PodcastsRequest.UriParams requestParams)
        {
            try
            {
                lock (cache)
                {
                    var views = from entry in cache let view = entry.Value.Target as PodcastEpisodesView where view != null && requestParams == view.RequestUriParams select view;
                    // First throws when nothing matches, and the catch turns that into a null
                    // result.
                    return views.First();
                }
            }
            catch (Exception) { return null; }
        }
    }
}
