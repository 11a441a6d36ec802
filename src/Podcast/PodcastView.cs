/*
 * Models a podcast directory page and the favorites page. A view derives its Context from a
 * context and a target, builds its request parameters from it and fills Items from a ResultSet.
 * Each view also registers in a static list of weak references so FindFirst can return an equal
 * live view. PodcastFavoritesView is a singleton whose observable Items it keeps in step with a
 * local favorites list and the TormeraSync favorites store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using jData;
using TormeraSync = IxroVex.TormeraSync;

namespace Podcast
{
    internal class PodcastView : IEquatable<PodcastView>
    {
        /// <summary>
        /// A target starting with "/" replaces the context, and an empty target keeps it; otherwise
        /// the two are joined with one slash. "/news" with "daily" and "/news/" with "daily" both
        /// give "/news/daily", while an empty context with "favorites" gives "favorites".
        /// </summary>
        public PodcastView(string context, string target)
        {
            if (!string.IsNullOrEmpty(target) && target.StartsWith("/"))
            {
                Context = target;
            }
            else if (string.IsNullOrEmpty(target))
            {
                Context = context;
            }
            else
            {
                var sbContext = new System.Text.StringBuilder(context);
                if (!string.IsNullOrEmpty(context) && !context.EndsWith("/"))
                {
                    sbContext.Append("/");
                }
                Context = sbContext.Append(target).ToString();
            }

            Target = target;
            Title = string.Empty;
            IsRefreshing = false;
            Items = new List<object>();
            // The query carries the URL-encoded Context, so views with different contexts compare
            // unequal.
            RequestUriParams = new PodcastsRequest.UriParams("2012/podcast_view.php", string.Format("context={0}", HttpUtility.UrlEncode(Context)));

            // Every instance, including Empty and the favorites view, registers a weak reference
            // here, which lets FindFirst reach it while it is alive.
            lock (cache)
            {
                cache.Add(new WeakReference(this, trackResurrection: true));
            }
        }

        /// <summary>
        /// Removes this view's entry from the shared list; when no entry matches, the exception
        /// from First is swallowed.
        /// </summary>
        ~PodcastView()
        {
             lock (cache)
             {
                 try
                 {
                    cache.Remove(cache.First(item => item.Target == this));
                 }
                 catch (Exception)
                 {
                 }
            }
        }

        protected void UpdatePrivateProperties(ResultSet result)
        {
            Title = result.Title;
            TotalCount = result.TotalCount;
        }

        /// <summary>
        /// Rebuilds Items from scratch. Null entries are dropped, as is every type other than
        /// podcasts, episode search results and navigable labels. The new list replaces the old one
        /// instead of being merged into it.
        /// </summary>
        public virtual void Update(ResultSet result)
        {
            UpdatePrivateProperties(result);

            var items = new List<object>(result.Data.Count);
            foreach (object entry in result.Data)
            {
                if (entry == null)
                {
                    continue;
                }

                if (entry is jData.Podcast)
                {
                    items.Add(PodcastItem.Create(entry as jData.Podcast));
                }
                else if (entry is PodcastEpisodeSearchResult)
                {
                    items.Add(PodcastItem.Create(entry as PodcastEpisodeSearchResult));
                }
                else if (entry is Navigable && entry is Label)
                {
                    items.Add(new PodcastLabelItem(entry as Label));
                }
            }
            Items = items;
        }

        public string Target
        {
            get; private set;
        }

        public string Context
        {
            get; private set;
        }

        public virtual PodcastsRequest.UriParams RequestUriParams
        {
           get; protected set;
        }

        public override int GetHashCode()
        {
            int result = 0;
            result = (result * 397) ^ Context.GetHashCode();
            result = (result * 397) ^ RequestUriParams.Path.GetHashCode();
            result = (result * 397) ^ RequestUriParams.Query.GetHashCode();
            return result;
        }

        public virtual bool Equals(PodcastView view)
        {
            return view != null
              && Context == view.Context
              && RequestUriParams.Path == view.RequestUriParams.Path
              && RequestUriParams.Query == view.RequestUriParams.Query;
        }

        public override bool Equals(object other)
        {
            return other is PodcastView && Equals(other as PodcastView);
        }

        public string Title
        {
            get; private set;
        }

        public int TotalCount
        {
            get; private set;
        }

        public bool IsRefreshing
        {
            get; set;
        }

        public IEnumerable<object> Items
        {
            get; protected set;
        }

        /// <summary>
        /// Must stay declared before Empty: static initializers run in textual order, and Empty's
        /// constructor locks this list and adds to it.
        /// </summary>
        private static List<WeakReference> cache = new List<WeakReference>();

        public static readonly PodcastView Empty = new PodcastView(string.Empty, string.Empty);

        /// <summary>
        /// Unlike the other overload, this one throws from First when no live view matches.
        /// </summary>
        public static PodcastView FindFirst(PodcastView view)
        {
            PodcastView result;
            lock (cache)
            {
                result = cache.First(item => view.Equals(item.Target)).Target as PodcastView;
            }
            return result;
        }

        /// <summary>
        /// Any exception, including no match, yields null.
        /// </summary>
        public static PodcastView FindFirst(PodcastsRequest.UriParams requestParams)
        {
            PodcastView result;
            try
            {
                lock (cache)
                {
                    result = cache.First(item => requestParams == (item.Target as PodcastView).RequestUriParams).Target as PodcastView;
                }
            }
            catch (Exception)
            {
                result = null;
            }
            return result;
        }
    }

    /// <summary>
    /// Items holds a label at index 0, followed by favorite podcasts in favorites order.
    /// </summary>
    internal class PodcastFavoritesView : PodcastView
    {
        public static PodcastFavoritesView Instance
        {
            get; private set;
        }

        /// <summary>
        /// Seeds index 0 with a label built from a default jData.Static, which SetStaticLabelName
        /// can later replace and the other methods step over.
        /// </summary>
        static PodcastFavoritesView()
        {
            Instance = new PodcastFavoritesView();
            (Instance.Items as System.Collections.ObjectModel.ObservableCollection<object>).Add(new PodcastLabelItem(new jData.Static()));
        }

        private List<TormeraSync.FavoritePodcast> favorites = new List<TormeraSync.FavoritePodcast>();

        /// <summary>
        /// The base constructor sets Context to "favorites". The request parameters are then
        /// replaced, and Items becomes the ObservableCollection that the other members cast it to.
        /// </summary>
        private PodcastFavoritesView()
            : base("", "favorites")
        {
            RequestUriParams = new PodcastsRequest.UriParams("2012/podcast_view_from_favs.php", "");
            Items = new System.Collections.ObjectModel.ObservableCollection<object>(Items);
        }

        /// <summary>
        /// The label is named once: a non-empty name replaces it only while its current Name is
        /// empty.
        /// </summary>
        internal void SetStaticLabelName(string name)
        {
            if (!string.IsNullOrEmpty(name) && string.IsNullOrEmpty((Items.First() as PodcastLabelItem).Name))
            {
                (Items as System.Collections.ObjectModel.ObservableCollection<object>)[0] = new PodcastLabelItem(new jData.Static() { Text = name });
            }
        }

        /// <summary>
        /// Each read sets Post to the favorite ids not yet shown in Items. With favorites 5, 7 and
        /// 9 and podcast 7 shown, Post lists 5 and 9.
        /// </summary>
        public override PodcastsRequest.UriParams RequestUriParams
        {
            get
            {
                base.RequestUriParams.Post = fastJSON.JSON.Instance.ToJSON(favorites.Select(favorite => favorite.podcastId).Except(Items.OfType<PodcastItem>().Select(podcast => podcast.Id)).ToArray(), false);
                return base.RequestUriParams;
            }
        }

        /// <summary>
        /// Keeps only podcast entries and merges them into the existing collection through
        /// UpdateFavorites instead of replacing Items.
        /// </summary>
        public override void Update(ResultSet result)
        {
            UpdatePrivateProperties(result);

            var podcasts = result.Data.Where((data) => (data != null && data is jData.Podcast)).Select((data) => PodcastItem.Create(data as jData.Podcast)).ToList();
            UpdateFavorites(podcasts);
        }

        /// <summary>
        /// Reloads favorites from the sync store, with duplicates removed by Distinct. It then
        /// walks Items backward so RemoveAt leaves unvisited indices intact, dropping podcasts that
        /// are no longer favorites. The label is not a PodcastItem, so it stays.
        /// </summary>
        public void UpdateFavoriteItems()
        {
            favorites = new List<TormeraSync.FavoritePodcast>(TormeraSync.TormeraSync.Instance().FavoritePodcasts.ItemsFromList(string.Empty).Distinct());
            var favoritesPodcastIds = new HashSet<int>(favorites.Select(favorite => favorite.podcastId));
            var podcastsCollection = Items as System.Collections.ObjectModel.ObservableCollection<object>;
            for (int i = podcastsCollection.Count - 1; i >= 0; i--)
            {
                if (podcastsCollection[i] is PodcastItem && !favoritesPodcastIds.Contains((podcastsCollection[i] as PodcastItem).Id))
                {
                    podcastsCollection.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// The projection runs during ToList, so each podcast is flagged, appended to Items and
        /// added to favorites before the list reaches the store. Podcasts that are already
        /// favorites are not filtered out.
        /// </summary>
        public void Add(IEnumerable<PodcastItem> podcasts)
        {
            TormeraSync.TormeraSync.Instance().FavoritePodcasts.Add(podcasts.Select(
                (podcast) => 
                {
                    podcast.IsFavorite = true;
                    (Items as System.Collections.ObjectModel.ObservableCollection<object>).Add(podcast);
                    var favoritePodcast = new TormeraSync.FavoritePodcast() { podcastId = podcast.Id, IsAutoSubscribed = podcast.IsAutoSubscribed };
                    favorites.Add(favoritePodcast);
                    return favoritePodcast;
                }).ToList());
        }

        /// <summary>
        /// Join pairs each podcast with its favorite by id and skips podcasts that have none. The
        /// projection is lazy, so its effects happen only as the sequence handed to
        /// FavoritePodcasts.Remove is enumerated. Join buffers favorites first, so removing from
        /// favorites inside the projection is allowed.
        /// </summary>
        public void Remove(IEnumerable<PodcastItem> podcasts)
        {
            // Snapshot taken before any removal, so items removed during the join do not change
            // these checks.
            var favoritePodcasts = new HashSet<PodcastItem>(Items.OfType<PodcastItem>());

            TormeraSync.TormeraSync.Instance().FavoritePodcasts.Remove(podcasts
                .Join(favorites, (podcast) => podcast.Id, (favorite) => favorite.podcastId, (podcast, favorite) =>
                {
                    podcast.IsFavorite = false;
                    if (favoritePodcasts.Contains(podcast))
                    {
                        (Items as System.Collections.ObjectModel.ObservableCollection<object>).Remove(podcast);
                    }
                    favorite.IsAutoSubscribed = false;
                    favorites.Remove(favorite);
                    return favorite;
                }));
        }

        /// <summary>
        /// Flags every podcast as auto-subscribed. Podcasts already in favorites get their entry
        /// updated and reported through Modified; only the rest go to Add, which then records them
        /// with IsAutoSubscribed true.
        /// </summary>
        public void Subscribe(IEnumerable<PodcastItem> podcasts)
        {
            var favoritesSync = TormeraSync.TormeraSync.Instance().FavoritePodcasts;
            var favoritesDictionary = favorites.ToDictionary(favorite => favorite.podcastId, favorite => favorite);

            Add(podcasts.Where((podcast) =>
                {
                    podcast.IsAutoSubscribed = true;
                    TormeraSync.FavoritePodcast favoriteToModify = null;                    
                    if (favoritesDictionary.TryGetValue(podcast.Id, out favoriteToModify))
                    {
                        favoriteToModify.IsAutoSubscribed = true;
                        favoritesSync.Modified(favoriteToModify);
                        return false;
                    }
                    return true;
                }).ToList());
        }

        /// <summary>
        /// Clears the auto-subscribe flag on each matching podcast and its favorite entry, and
        /// reports each entry through Modified. Podcasts that are not favorites are left untouched.
        /// </summary>
        public void Unsubscribe(IEnumerable<PodcastItem> podcasts)
        {
            var favoritesSync = TormeraSync.TormeraSync.Instance().FavoritePodcasts;

            // ToList only forces the lazy join to run; its result is discarded.
            podcasts
                .Join(favorites, (podcast) => podcast.Id, (favorite) => favorite.podcastId, (podcast, favorite) =>
                {
                    favorite.IsAutoSubscribed = false;
                    favoritesSync.Modified(favorite);
                    podcast.IsAutoSubscribed = false;
                    return podcast;
                }).ToList();
        }

        /// <summary>
        /// An empty list changes nothing, and search results are skipped. Known favorites take
        /// their flags from their entry and are queued if not yet shown. Podcasts flagged as
        /// favorite but no longer in favorites are unflagged and removed from Items.
        /// </summary>
        public void UpdateFavorites(List<PodcastItem> podcasts)
        {
            if (podcasts.Count == 0)
            {
                return;
            }

            var favoriteDictionary = favorites.ToDictionary(favorite => favorite.podcastId, favorite => favorite);
            var favoritePodcastIds = new HashSet<int>(Items.OfType<PodcastItem>().Select((podcast) => podcast.Id));

            var temporaryFavoritePodcasts = new Dictionary<int, PodcastItem>();
            var podcastsCollection = Items as System.Collections.ObjectModel.ObservableCollection<object>;

            TormeraSync.FavoritePodcast favorite;
            foreach (var podcast in podcasts)
            {
                if (!podcast.IsSearchResult)
                {
                    favorite = null;
                    if (favoriteDictionary.TryGetValue(podcast.Id, out favorite))
                    {
                        podcast.IsFavorite = true;
                        podcast.IsAutoSubscribed = favorite.IsAutoSubscribed;

                        if (!favoritePodcastIds.Contains(podcast.Id))
                        {
                            temporaryFavoritePodcasts[podcast.Id] = podcast;
                        }
                    }
                    else if (podcast.IsFavorite)
                    {
                        podcast.IsFavorite = false;
                        podcastsCollection.Remove(podcast);
                    }
                }
            }

            // Queued podcasts are inserted in favorites order after the label, stepping past
            // favorites already shown. With favorites A, B and C, Items [label, B], and A and C
            // queued: A goes to index 1, B is stepped past, and C goes to index 3, giving [label,
            // A, B, C].
            if (temporaryFavoritePodcasts.Count > 0)
            {
                var index = 1;
                foreach (var favoritePodcast in favorites)
                {
                    if (temporaryFavoritePodcasts.ContainsKey(favoritePodcast.podcastId))
                    {
                        podcastsCollection.Insert(index++, temporaryFavoritePodcasts[favoritePodcast.podcastId]);
                    }
                    else if (favoritePodcastIds.Contains(favoritePodcast.podcastId))
                    {
                        index++;
                    }
                }
            }
        }

        /// <summary>
        /// Acts only when both indices hold podcasts that are favorites; otherwise nothing moves.
        /// ElementAt throws for an out-of-range index.
        /// </summary>
        public void MoveItem(int sourceIndex, int destinationIndex)
        {
            var source = Items.ElementAt(sourceIndex) as PodcastItem;
            var destination = Items.ElementAt(destinationIndex) as PodcastItem;

            if (source == null || destination == null)
            {
                return;
            }

            var favoriteSource = favorites.FirstOrDefault((favorite) => favorite.podcastId == source.Id);
            var favoriteDestination = favorites.FirstOrDefault((favorite) => favorite.podcastId == destination.Id);

            if (favoriteSource == null || favoriteDestination == null)
            {
                return;
            }

            (Items as System.Collections.ObjectModel.ObservableCollection<object>).Move(sourceIndex, destinationIndex);

            var currentFavoriteIndex = favorites.IndexOf(favoriteSource);
            var previousFavoriteIndex = favorites.IndexOf(favoriteDestination);

            // The store and the local list use positions in favorites, not Items indices. With
            // favorites A, B and C, moving A onto C removes index 0 and inserts at 2, giving B, C,
            // A.
            TormeraSync.TormeraSync.Instance().FavoritePodcasts.MoveItem(currentFavoriteIndex, previousFavoriteIndex, string.Empty);

            favorites.RemoveAt(currentFavoriteIndex);
            favorites.Insert(previousFavoriteIndex, favoriteSource);
        }
    }
}
