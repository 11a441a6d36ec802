/*
 * Wraps podcast episode data from a feed or a search result into a displayable, playable item. A
 * static cache of weak references, keyed by podcast id and then episode id, lets the two Create
 * methods return the same live instance for the same episode. New instances register themselves,
 * and the finalizer prunes their dead entries. The item listens to its ManagedItemState to report
 * recording results and to add finished recordings to the recorded episodes, and a static field
 * tracks the episode that most recently started playing.
 */
using IxroVex;
using SolneTor;
using GlobalPlayer;
using jData;
using log4net;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace Podcast
{
    public class PodcastEpisodeItem : ItemDisplayData, IEpisodeItem, IEquatable<PodcastEpisodeItem>,ActivityNotifier.IStateChangeListener
    {
        public delegate void EpisodeChangedEventHandler(PodcastEpisodeItem episode);

        public event EpisodeChangedEventHandler PlayingChangedEvent;
       
        public event EpisodeChangedEventHandler RecordingChangedEvent;

        /// <summary>
        /// Outer key is the podcast id, inner key the episode id. Weak references let the garbage
        /// collector reclaim items nobody else holds.
        /// </summary>
        private static Dictionary<int, Dictionary<int, WeakReference>> cache = new Dictionary<int, Dictionary<int, WeakReference>>();

        private static PodcastEpisodeItem playingEpisode = null;

        public static PodcastEpisodeItem PlayingEpisode
        {
            get { return playingEpisode; }
        }

        private string title = string.Empty;

        private DateTime publishDate = DateTime.MinValue;

        private ManagedItemState itemState = new ManagedItemState();

        protected PodcastEpisodeItem()
        {
            Id = 0;
            PodcastId = 0;
            Author = string.Empty;
            Description = string.Empty;
            Url = string.Empty;
            genre = "Podcast";
            IsPlayable = false;
        }
 
        /// <summary>
        /// By the time the finalizer runs, the weak reference to this object is dead, so its entry
        /// is removed, along with the podcast's dictionary once that is empty. An entry that a
        /// newer instance has replaced is still alive and is kept. Missing keys throw
        /// KeyNotFoundException, which is caught and ignored.
        /// </summary>
        ~PodcastEpisodeItem()
        {
            lock (cache)
            {
                try
                {
                    if (!cache[PodcastId][Id].IsAlive)
                    {
                        cache[PodcastId].Remove(Id);
                    }
                    if (cache[PodcastId].Count == 0)
                    {
                        cache.Remove(PodcastId);
                    }
                }
                catch (Exception e)
                {
                    e.ToString();
                }
            }
        }

        /// <summary>
        /// Returns null both when no entry exists and when the referenced item has been collected;
        /// dead entries are not removed here.
        /// </summary>
        private static PodcastEpisodeItem TryToGetFromCache(int podcastId, int episodeId)
        {
            lock (cache)
            {
                if (cache.ContainsKey(podcastId) && cache[podcastId].ContainsKey(episodeId))
                {
                    PodcastEpisodeItem nonNullEpisode;
                    if ((nonNullEpisode = (cache[podcastId][episodeId].Target as PodcastEpisodeItem)) != null)
                    {
                        return nonNullEpisode;
                    }
                }

                return null;
            }

        }

        private static void PutIntoCache(PodcastEpisodeItem episode)
        {
            lock (cache)
            {
                if (!cache.ContainsKey(episode.PodcastId))
                {
                    cache[episode.PodcastId] = new Dictionary<int, WeakReference>();
                }
                // Overwrites any existing entry for the same ids, so the latest instance
                // constructed is the one the cache returns.
                cache[episode.PodcastId][episode.Id] = new WeakReference(episode);
            }
        }

        /// <summary>
        /// Returns the cached live instance when there is one, so the new feed data is not applied
        /// to it; otherwise the constructor builds an item and caches it.
        /// </summary>
        public static PodcastEpisodeItem Create(PodcastEpisode episode)
        {
            PodcastEpisodeItem cachedEpisode;
            if ((cachedEpisode = PodcastEpisodeItem.TryToGetFromCache(episode.podcastId, episode.episodeId)) != null)
            {
                return cachedEpisode;
            }
                
            return new PodcastEpisodeItem(episode);
        }

        public static PodcastEpisodeItem Create(PodcastEpisodeSearchResult searchResult)
        {
            PodcastEpisodeItem cachedItem;
            if ((cachedItem = TryToGetFromCache(searchResult.podcastId, searchResult.episodeId)) != null)
            {
                return cachedItem;
            }
            return new PodcastEpisodeItem(searchResult);
        }
           
        private PodcastEpisodeItem(PodcastEpisode episode)
        {
            Author = episode.Author;
            Description = TrimNotNullOrEmpty(episode.Description);
            Id = episode.episodeId;
            PodcastId = episode.podcastId;

            // When parsing fails, TryParse sets publishDate to DateTime.MinValue, so Year later
            // shows 1.
            DateTime.TryParse(episode.PubDate, out publishDate);
            title = TrimNotNullOrEmpty(episode.Title);
            Url = episode.Url;
        
            // Must come after Url is set, because the html check reads Url.
            InitializeMediaType(episode.Mediatype);

            InitializeItemDisplayData();
            
            InitializeItemState();
            
            PutIntoCache(this);
        }
        /// <summary>
        /// Registers this item for activity callbacks. An episode listed as recorded is shown as
        /// recordedAndPrepared, unless its state already shows some processing.
        /// </summary>
        private void InitializeItemState()
        {
            ItemState.AddActivityChangeListener(this);
            if (PodcastRecordedEpisodes.Instance.IsRecorded(this) && ItemState.ProcessingState == ProcessingStateType.notProcessing)
            {
                ItemState.ProcessingState = ProcessingStateType.recordedAndPrepared;
            }
        }

        private PodcastEpisodeItem(PodcastEpisodeSearchResult searchResult)
        {
            PodcastId = searchResult.podcastId;
            Id = searchResult.episodeId;
            title = TrimNotNullOrEmpty(searchResult.Title);
            Author = searchResult.Author;
            Description = TrimNotNullOrEmpty(searchResult.Description);
            Url = searchResult.Url;
            DateTime.TryParse(searchResult.PubDate, out publishDate);
            
            InitializeMediaType(searchResult.Mediatype);
            
            InitializeItemDisplayData();
            
            InitializeItemState();
            
            PutIntoCache(this);
        }

        private string TrimNotNullOrEmpty(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }
            return text.Trim();
        }

        /// <summary>
        /// "audio" and "video" set IsAudio, which also derives IsVideo. "html", or "undefined" with
        /// a URL such as "show.htm", sets IsHtml. Any other value leaves IsAudio null and IsHtml
        /// false.
        /// </summary>
        private void InitializeMediaType(string mediaType)
        {
            if (mediaType == "audio")
            {
                IsAudio = true;
            }
            else if (mediaType == "video")
            {
                IsAudio = false;
            }
            // workaround because mediaTypes are not always specified correctly in the podcasts themselves.
            else if (mediaType == "html" || IsHtmlWorkaround(mediaType))
            {
                IsHtml = true;
            }
        }

        private bool IsHtmlWorkaround(string mediaType)
        {
            if (mediaType == "undefined"
                && Regex.IsMatch(Url, ".*\\.htm(l)?"))
            {
                LogManager.GetLogger(GetType()).WarnFormat("assuming podcastEpisode {0} has mediatype html", Url);
                return true;
            }
            return false;
        }

        private void InitializeItemDisplayData()
        {
            genre = "Podcast";
            Headline = Title;
            Artist = Author;
            base.Title = Title;
            PlayerDisplayName = Title;
            Year = PublishDate.Year;
            Lyrics = Description;
            // An item with no URL cannot be played.
            IsPlayable = !string.IsNullOrEmpty(Url);
        }

        #region IEpisodeItem Members

        public string Author { get; private set; }

        public string Description { get; private set; }

        public int Id { get; private set; }

        public int PodcastId { get; private set; }

        /// <summary>
        /// Assignments through this type are ignored; the base class Title is set separately in
        /// InitializeItemDisplayData.
        /// </summary>
        public string Title { get { return title; } set { } }

        public DateTime PublishDate { get { return publishDate; } }

        public bool? IsAudio 
        { 
            get 
            {
                return isAudio;
            }
            set
            {
                if (isAudio != value)
                {
                    isAudio = value;
                    // Null means the type is unknown, so IsVideo is false then as well.
                    IsVideo = isAudio.HasValue ? !isAudio.Value : false;
                }
            }
        }

        /// <summary>
        /// HTML can be mixed with audio or video. HTML should be displayed without
        /// image, title nor description. HTML should be displayed in a html control.
        /// </summary>
        public bool IsHtml { get; private set; }
        
        public string Url { get; private set; }

        /// <summary>
        /// Two items are equal when both episode id and podcast id match, whatever their other
        /// data.
        /// </summary>
        public virtual bool Equals(PodcastEpisodeItem episode)
        {
            return episode != null && Id.Equals(episode.Id) && PodcastId.Equals(episode.PodcastId);
        }

        public ManagedItemState ItemState 
        {
            get { return itemState; }
            set
            {
                itemState = value;
            }
        }

        public override bool IsPlaying
        {
            get
            {
                return base.IsPlaying;
            }
            // Acts only on a real change. Starting play makes this the static PlayingEpisode and
            // reports a play event; stopping clears PlayingEpisode. Property-change notification
            // and PlayingChangedEvent follow in both cases.
            set
            {
                if (base.IsPlaying != value)
                {
                    base.IsPlaying = value;

                    playingEpisode = IsPlaying ? this : null;
                    if (base.IsPlaying)
                    {
                        UserDataEvents.PodcastEpisodePlay(Id, PodcastId, Url);
                    }
                    Notify("IsPlaying");
                    if (PlayingChangedEvent != null)
                    {
                        PlayingChangedEvent(this);
                    }
                }
            }
        }
        #endregion

        #region Equals and hashcode

        public override bool Equals(object other)
        {
            return other is PodcastEpisodeItem && Equals(other as PodcastEpisodeItem);
        }

        public override int GetHashCode()
        {
            // Multiplication binds tighter than XOR: Id 2 and PodcastId 5 give 794 ^ 5 = 799.
            return Id * 397 ^ PodcastId;
        }


        #endregion

        #region StateChangeListener Members
        /// <summary>
        /// While processing, only a failure is reported, as a failed recording. Once processing has
        /// ended and the item is in MO, a successful recording is reported and the episode is added
        /// to the recorded episodes. RecordingChangedEvent is raised on every call.
        /// </summary>
        public void OnActivityStateChanged()
        {
            if (IsProcessing)
            {
                if (ItemState.IsFailed)
                {
                    UserDataEvents.PodcastEpisodeRecord(Id, PodcastId, Url, false);
                }
            }
            else
            {
                if (IsRecorded)
                {
                    UserDataEvents.PodcastEpisodeRecord(Id, PodcastId, Url, true);
                    PodcastRecordedEpisodes.Instance.Add(this);
                }
            }
            if (RecordingChangedEvent != null)
            {
                RecordingChangedEvent(this);
            }
        }
  
        public void OnProcessingStateChanged()
        {
        }
        #endregion

        /// <summary>
        /// Recording is possible only while the item is neither in MO nor running.
        /// </summary>
        public bool CanRecord { get { return !ItemState.IsInMO && !ItemState.isRunning(); } }
        public bool IsRecorded { get { return ItemState.IsInMO; } }
        public bool IsRecording { get { return ItemState.isRunning(); } }
        public bool IsProcessing { get { return ItemState.IsProcessing; } }
        private bool? isAudio = null;

        /// <summary>
        /// Returns a snapshot of the podcast's episodes that are still alive, built inside the
        /// lock, so later cache changes do not affect it; an unknown podcast gives an empty list.
        /// </summary>
        public static IEnumerable<PodcastEpisodeItem> GetEpisodesFromCache(int podcastId)
        {
            lock (cache)
            {
                if (cache.ContainsKey(podcastId))
                {
                    return 
                        cache[podcastId].Values
                        .Select(item => new {weakRef = item, episode = item.Target as PodcastEpisodeItem})
                        .Where(a => a.episode != null)
                        .Select(a => a.episode)
                        .ToList();
                }
                return new List<PodcastEpisodeItem>();            
            }

        }
    }
}
