/*
 * Wraps a podcast record, taken either from a podcast listing or from an episode search result,
 * into a display item, and keeps one live instance per identity in a static cache of weak
 * references keyed by (search-result flag, hash code). The static Create methods look in that
 * cache first; otherwise a private constructor copies the fields, derives artwork locations,
 * builds an episodes view, fills the display properties and registers the instance. Playing,
 * recording and episode-list changes arrive from the episodes view through three handlers, which
 * update IsPlaying, a static map of recording episodes and the essential episode, then raise
 * events and notifications. The favorite and auto-subscribe flags keep each other consistent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;

using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;

using GlobalPlayer;
using SolneTor;
using IxroVex;
using IxroVex.Utils;

namespace Podcast {
  public class PodcastItem : ItemDisplayData, IPodcastItem, IEquatable<PodcastItem> {
    public delegate void EpisodeChangedEventHandler(PodcastItem podcast, PodcastEpisodeItem episode);
    public delegate void PodcastChangedEventHandler(PodcastItem podcast);

    public event EpisodeChangedEventHandler RecordingChangedEvent;
    public event PodcastChangedEventHandler PlayingChangedEvent;

    /// <summary>
    /// Any property change other than "Self" is followed by a "Self" notification, so bindings to
    /// the whole item through Self refresh; a change named "Self" adds nothing more.
    /// </summary>
    protected override void AfterPropertyChanged(string propertyName) {
      if (!propertyName.Equals("Self")) {
        Notify("Self");
      }
    }

    /// <summary>
    /// Sets neutral defaults and turns artwork loading off; unlike the two private constructors it
    /// does not register the instance in the cache.
    /// </summary>
    protected PodcastItem() {
      IsSearchResult = false;
      Author = String.Empty;
      Comment = String.Empty;
      Email = String.Empty;
      Language = 0;
      Name = String.Empty;
      Id = 0;
      Rank = 0;
      Server = String.Empty;
      Url = String.Empty;
      IsAudio = null;
      IsPlayable = false;
      Genre = "Podcast";
      isArtworkLoadingAllowed = false;
    }

    /// <summary>
    /// Drops this item's cache entry only when its weak reference is no longer alive; any
    /// exception, such as a missing key, is swallowed.
    /// </summary>
    ~PodcastItem() {
      lock (cache) {
        try {
          var key = Tuple.Create(IsSearchResult, GetHashCode());
          if (!cache[key].IsAlive) {
            cache.Remove(key);
          }
        } catch (Exception) {
        }
      }
    }

    /// <summary>
    /// An entry whose target has been collected gives null, exactly like a missing key.
    /// </summary>
    private static PodcastItem TryToGetFromCache(Tuple<bool, int> key) {
      lock (cache) {
        if (cache.ContainsKey(key)) {
          PodcastItem cachedItem = cache[key].Target as PodcastItem;
          if (cachedItem != null) {
            return cachedItem;
          }
        }
        return null;
      }
    }

    /// <summary>
    /// The key (false, podcastId) matches GetHashCode of a listing item, which returns Id; for
    /// example podcastId 42 looks up (false, 42).
    /// </summary>
    internal static PodcastItem Create(jData.Podcast jPodcast) {
      PodcastItem cachedItem = TryToGetFromCache(Tuple.Create(false, jPodcast.podcastId));
      if (cachedItem == null) {
        cachedItem = new PodcastItem(jPodcast);
      }
      return cachedItem;
    }

    /// <summary>
    /// The key matches GetHashCode of a search-result item, which delegates to its essential
    /// episode, so an episode is built here only to obtain that hash.
    /// </summary>
    internal static PodcastItem Create(jData.PodcastEpisodeSearchResult searchResult) {
      int hashCode = PodcastEpisodeItem.Create(searchResult).GetHashCode();
      PodcastItem cachedItem = TryToGetFromCache(Tuple.Create(true, hashCode));
      if (cachedItem == null) {
        cachedItem = new PodcastItem(searchResult);
      }
      return cachedItem;
    }

    /// <summary>
    /// Overwrites any entry with the same key, so the newest instance wins; it reads GetHashCode,
    /// so IsSearchResult and Id or the essential episode must already be set, which is why both
    /// constructors call this last.
    /// </summary>
    private static void PutIntoCache(PodcastItem podcast) {
      lock (cache) {
        cache[Tuple.Create(podcast.IsSearchResult, podcast.GetHashCode())] = new WeakReference(podcast);
      }
    }

    /// <summary>
    /// Order matters: the essential episode and the episodes view must exist before
    /// InitializeItemDisplayData, which reads EssentialEpisode and Episodes; the artwork loading
    /// flag keeps its field initializer value of true unless InitializeArtwork clears it.
    /// </summary>
    private PodcastItem(jData.Podcast podcast) {
      IsSearchResult = false;
      Comment = TrimNotNullOrEmpty(podcast.comment);
      Email = podcast.email;
      Language = podcast.language;
      InitializeMediaType(podcast.podcastMediatype);
      Name = TrimNotNullOrEmpty(podcast.name);
      Author = TrimNotNullOrEmpty(podcast.podcastAuthor);
      Id = podcast.podcastId;
      Url = podcast.podcastUrl;
      Rank = podcast.rank;
      Server = podcast.server;
      episodesCount = podcast.episodeCount;
      this.essentialEpisode = PodcastEpisodeItem.Create(podcast.latestEpisode);
      InitializeArtwork(podcast.Logo);
      InitializeEpisodesView();
      InitializeItemDisplayData();
      PutIntoCache(this);
    }

    /// <summary>
    /// Here the essential episode is built from the search result itself, and it supplies both the
    /// hash used as cache key and the initial playing state.
    /// </summary>
    private PodcastItem(jData.PodcastEpisodeSearchResult searchResult) {
      IsSearchResult = true;
      Id = searchResult.podcastId;
      Name = TrimNotNullOrEmpty(searchResult.name);
      Url = searchResult.podcastUrl;
      Server = searchResult.server;
      Comment = TrimNotNullOrEmpty(searchResult.comment);
      Author = TrimNotNullOrEmpty(searchResult.podcastAuthor);
      Language = searchResult.language;
      Email = searchResult.email;
      InitializeMediaType(searchResult.podcastMediatype);
      Rank = searchResult.rank;
      this.episodesCount = searchResult.episodeCount;
      this.essentialEpisode = PodcastEpisodeItem.Create(searchResult);
      InitializeArtwork(searchResult.Logo);
      InitializeEpisodesView();
      InitializeItemDisplayData();
      PutIntoCache(this);
    }

    /// <summary>
    /// Null or empty gives an empty string; anything else is trimmed, so "  Show " becomes "Show".
    /// </summary>
    private string TrimNotNullOrEmpty(string text) {
      if (String.IsNullOrEmpty(text)) {
        return String.Empty;
      }
      return text.Trim();
    }

    /// <summary>
    /// Any value other than "audio" or "video", including null, leaves IsAudio unchanged.
    /// </summary>
    private void InitializeMediaType(String mediaType) {
      if (mediaType == "audio") {
        IsAudio = true;
      } else if (mediaType == "video") {
        IsAudio = false;
        hasVideoContent = true;
      }
    }

    /// <summary>
    /// An empty logo disables loading. Otherwise the logo must resolve inside the image cache
    /// folder; the local path and a download URI under "podcast_logo" on the best server are
    /// derived from it. Any failure, including that rejection, clears both and disables loading.
    /// </summary>
    private void InitializeArtwork(String logo) {
      if (String.IsNullOrEmpty(logo)) {
        isArtworkLoadingAllowed = false;
        return;
      }
      try {
        if (!IsInsideFolder(CachedImage.CacheFolder, logo)) {
          throw new ArgumentException("Logo name leads outside the cache folder.", "logo");
        }
        ArtworkPath = Path.Combine(CachedImage.CacheFolder, logo);
        var uriBuilder = new UriBuilder(TormeraViewServers.BestServer);
        // The whole combined path, separator included, goes through UrlEncode.
        uriBuilder.Path = HttpUtility.UrlEncode(Path.Combine("podcast_logo", logo));
        artworkUri = uriBuilder.Uri.AbsoluteUri;
      } catch (Exception) {
        ArtworkPath = String.Empty;
        artworkUri = String.Empty;
        isArtworkLoadingAllowed = false;
      }
    }

    /// <summary>
    /// Both paths are made absolute and the combined one must start with the folder plus a trailing
    /// separator, ignoring case. With folder C:\cache, "a.png" gives C:\cache\a.png and passes,
    /// "..\a.png" gives C:\a.png and fails; the trailing separator keeps a sibling such as
    /// C:\cache2 from matching. An empty folder means the current directory.
    /// </summary>
    private static bool IsInsideFolder(string folder, string name) {
      string baseFull = Path.GetFullPath(String.IsNullOrEmpty(folder) ? "." : folder);
      string combined = Path.GetFullPath(Path.Combine(baseFull, name));
      string prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFull : baseFull + Path.DirectorySeparatorChar;
      return combined.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Writes base.IsPlaying directly, so the override does not start or stop any episode. A search
    /// result takes its playing state from its single episode; a listing is playing when any loaded
    /// episode is.
    /// </summary>
    private void InitializeItemDisplayData() {
      Genre = "Podcast";
      Headline = Name;
      Artist = Author;
      Title = Name;
      Lyrics = Comment;
      IsPlayable = EssentialEpisode != null || Episodes.Count > 0;
      if (IsSearchResult) {
        base.IsPlaying = EssentialEpisode.IsPlaying;
      } else {
        base.IsPlaying = Episodes.Any((PodcastEpisodeItem episode) => episode.IsPlaying);
      }
      PlayerDisplayName = Headline;
    }

    /// <summary>
    /// The three subscriptions are the only route by which episode changes reach this item's
    /// handlers.
    /// </summary>
    private void InitializeEpisodesView() {
      EpisodesView = PodcastEpisodesView.Create(this);
      EpisodesView.PlayingChangedEvent += new PodcastEpisodeItem.EpisodeChangedEventHandler(episode_PlayingChangedEvent);
      EpisodesView.RecordingChangedEvent += new PodcastEpisodeItem.EpisodeChangedEventHandler(episode_RecordingChangedEvent);
      EpisodesView.EpisodeViewChangedEvent += new PodcastEpisodesView.EpisodeViewChangedEventHandler(podcast_EpisodesViewChangedEvent);
    }


    public bool IsSearchResult { get; private set; }
    public string Author { get; private set; }
    public string Comment { get; private set; }
    public string Email { get; private set; }
    public int Language { get; private set; }
    public bool? IsAudio { get; private set; }
    public string Name { get; private set; }
    public Int32 Id { get; private set; }
    public Int32 Rank { get; private set; }
    public String Server { get; private set; }
    public String Url { get; private set; }
    public String ArtworkPath { get; private set; }

    public PodcastEpisodeItem EssentialEpisode {
      get {
        return essentialEpisode;
      }
      private set {
        if (essentialEpisode != value) {
          essentialEpisode = value;
          Notify("EssentialEpisode");
        }
      }
    }

    /// <summary>
    /// A search result always counts 1; a listing reports the larger of the count given at creation
    /// and the loaded list, so 120 reported with 20 loaded gives 120.
    /// </summary>
    public int EpisodesCount {
      get {
        return IsSearchResult ? 1 : Math.Max(episodesCount, Episodes.Count);
      }
    }

    /// <summary>
    /// Listings ask the shared recorded-episodes store; a search result gives 1 or 0 from its
    /// single episode.
    /// </summary>
    public int RecordedEpisodesCount {
      get {
        if (!IsSearchResult) {
          return PodcastRecordedEpisodes.Instance.Count(this);
        } else {
          return EssentialEpisode.IsRecorded ? 1 : 0;
        }
      }
    }

    public List<PodcastEpisodeItem> Episodes {
      get {
        return EpisodesView.Episodes;
      }
    }

    /// <summary>
    /// Clearing the favorite also clears auto-subscription, so an auto-subscribed podcast is always
    /// a favorite.
    /// </summary>
    public bool IsFavorite {
      get {
        return isFavorite;
      }
      set {
        if (isFavorite != value) {
          isFavorite = value;
          if (!isFavorite) {
            IsAutoSubscribed = false;
          }
          Notify("IsFavorite");
        }
      }
    }

    /// <summary>
    /// Enabling auto-subscription also marks it favorite. No loop arises: with both false, setting
    /// this true sets IsFavorite true, whose setter only touches IsAutoSubscribed when becoming
    /// false.
    /// </summary>
    public bool IsAutoSubscribed {
      get {
        return isAutoSubscribed;
      }
      set {
        if (isAutoSubscribed != value) {
          isAutoSubscribed = value;
          if (isAutoSubscribed) {
            IsFavorite = true;
          }
          Notify("IsAutoSubscribed");
        }
      }
    }

    public override bool AllowFacebookActions {
      get {
        return true;
      }
    }

    /// <summary>
    /// While loading is allowed, each read queues a background-priority dispatcher job and returns
    /// the current picture at once; the job clears the flag and asks the loader, whose result or
    /// later ArtworkLoaded callback replaces the picture.
    /// </summary>
    public override ImageSource PrimaryPicture {
      get {
        if (isArtworkLoadingAllowed) {
          Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, (Action)(() => {
            isArtworkLoadingAllowed = false;
            base.PrimaryPicture = CachedImageLoader.TryLoad(ArtworkPath, artworkUri, ArtworkLoaded);
          }));
        }
        return base.PrimaryPicture;
      }
    }

    private void ArtworkLoaded(BitmapImage bitmapImage) {
      base.PrimaryPicture = bitmapImage;
    }

    /// <summary>
    /// Setting true starts the essential episode; setting false stops the first loaded episode that
    /// is playing, and the exception First throws when none is playing is swallowed. The base value
    /// is set first so the change check holds on re-entry.
    /// </summary>
    public override bool IsPlaying {
      get {
        return base.IsPlaying;
      }
      set {
        if (base.IsPlaying != value) {
          base.IsPlaying = value;
          if (base.IsPlaying) {
            if (EssentialEpisode != null) {
              EssentialEpisode.IsPlaying = true;
            }
          } else {
            try {
              Episodes.First((PodcastEpisodeItem episode) => episode.IsPlaying).IsPlaying = false;
            } catch (Exception) { }
          }
          Notify("IsPlaying");
        }
      }
    }

    /// <summary>
    /// A search result reports its single episode; a listing reports whether any loaded episode is
    /// processing.
    /// </summary>
    public bool IsProcessing {
      get {
        return IsSearchResult ? EssentialEpisode.IsProcessing : Episodes.Any((PodcastEpisodeItem episode) => episode.IsProcessing);
      }
    }

    /// <summary>
    /// These values also form the cache keys in Create and PutIntoCache, so changing them means
    /// changing those keys too.
    /// </summary>
    public override int GetHashCode() {
      return IsSearchResult ? EssentialEpisode.GetHashCode() : Id;
    }

    #region IEquatable<PodcastItem> Members

    /// <summary>
    /// A search result equals only another search result with an equal essential episode, and a
    /// listing only another listing with the same Id, so a listing and a search result are never
    /// equal.
    /// </summary>
    public bool Equals(PodcastItem podcast) {
      if (podcast != null) {
        if (IsSearchResult) {
          return podcast.IsSearchResult ? EssentialEpisode.Equals(podcast.EssentialEpisode) : false;
        } 
        return podcast.IsSearchResult ? false : Id.Equals(podcast.Id);
      }
      return false;
    }
    #endregion

    public override bool Equals(object other) {
      return other is PodcastItem && this.Equals(other as PodcastItem);
    }

    /// <summary>
    /// Recomputes playing state from all loaded episodes through base, bypassing the override so no
    /// episode is started or stopped, then notifies and forwards.
    /// </summary>
    private void episode_PlayingChangedEvent(PodcastEpisodeItem episode) {
      base.IsPlaying = Episodes.Any((PodcastEpisodeItem item) => item.IsPlaying);
      Notify("IsPlaying");
      if (PlayingChangedEvent != null) {
        PlayingChangedEvent(this);
      }
    }

    /// <summary>
    /// The static map holds episodes currently processing: one that stops is removed; one that is
    /// processing is added with the current auto-subscribed flag, and an existing entry is
    /// overwritten only while auto-subscribed, so a true entry stays true until the episode stops
    /// processing.
    /// </summary>
    private void episode_RecordingChangedEvent(PodcastEpisodeItem episode) {
      if (!episode.IsProcessing) {
        recordingEpisodes.Remove(episode);
      } else if (!recordingEpisodes.ContainsKey(episode) || IsAutoSubscribed) {
        recordingEpisodes[episode] = IsAutoSubscribed;
      }
      if (RecordingChangedEvent != null) {
        RecordingChangedEvent(this, episode);
      }
      Notify("Self");
    }

    /// <summary>
    /// For listings the view's latest episode becomes essential only when strictly newer by publish
    /// date.
    /// </summary>
    private void podcast_EpisodesViewChangedEvent(PodcastEpisodesView view) {
      Notify("Episodes");
      if (!IsSearchResult && EpisodesView.LatestEpisode != null && EpisodesView.LatestEpisode.PublishDate > EssentialEpisode.PublishDate) {
        this.EssentialEpisode = EpisodesView.LatestEpisode;
      }
    }

    /// <summary>
    /// A search result yields its episode when neither recorded nor processing. A listing yields
    /// nothing until the view has updated once; then, with a last recorded time T known, every
    /// non-processing loaded episode published after T (one published exactly at T is excluded),
    /// evaluated lazily on enumeration, else the essential episode if not processing.
    /// </summary>
    public IEnumerable<PodcastEpisodeItem> GetLatestRecordableEpisodes() {
      if (IsSearchResult) {
        if (!EssentialEpisode.IsRecorded && !EssentialEpisode.IsProcessing) {
          return new[] { EssentialEpisode };
        }
      } else if (EpisodesView.IsUpdatedAtLeastOnce) {
        if (EpisodesView.LastRecordedEpisodeTime > DateTime.MinValue) {
          return Episodes.Where((PodcastEpisodeItem episode) => {
            return !episode.IsProcessing && episode.PublishDate > EpisodesView.LastRecordedEpisodeTime;
          });
        }
        if (!EssentialEpisode.IsProcessing) {
          return new[] { EssentialEpisode };
        }
      }
      return new PodcastEpisodeItem[0];
    }

    /// <summary>
    /// Returns an array snapshot, across all podcasts, of processing episodes whose entry was
    /// marked while auto-subscribed.
    /// </summary>
    public static IEnumerable<PodcastEpisodeItem> GetReocordingAutoSubscribedEpisodes() {
      return recordingEpisodes.Where((KeyValuePair<PodcastEpisodeItem, bool> episode) => episode.Value).Select((KeyValuePair<PodcastEpisodeItem, bool> episode) => episode.Key).ToArray();
    }

    internal PodcastEpisodesView EpisodesView { get; private set; }
    public PodcastItem Self { get { return this; } }

    private String artworkUri = String.Empty;
    private DateTime lastRecordedEpisodeTime = DateTime.MinValue;
    private bool isArtworkLoadingAllowed = true;

    /// <summary>
    /// Weak references let cached items be collected; every access goes through a lock on this
    /// dictionary.
    /// </summary>
    private static Dictionary<Tuple<bool, int>, WeakReference> cache = new Dictionary<Tuple<bool, int>, WeakReference>();
    /// <summary>
    /// Static and shared by all podcasts; the value tells whether the episode was marked while its
    /// podcast was auto-subscribed.
    /// </summary>
    private static Dictionary<PodcastEpisodeItem, bool> recordingEpisodes = new Dictionary<PodcastEpisodeItem, bool>();
    private bool isFavorite = false;
    private bool isAutoSubscribed = false;
    private int episodesCount = 0;
    private PodcastEpisodeItem essentialEpisode;
  }
}
