/*
 * Keeps the recently played podcasts view in the order of the synchronised LRU list, most recent
 * first, behind a label row at index 0. UpdateLRUItems and Add set the local id order,
 * RequestUriParams asks the server only for ids without a row, and Update feeds the returned
 * podcasts in. Every path ends in ArrangeItems, which removes, inserts and moves rows in place so
 * the collection matches that order.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using jData;
using TormeraSync = IxroVex.TormeraSync;

namespace Podcast
{
    /// <summary>
    /// The recently played podcasts, most recent first. The order is kept in the LRU sync collection,
    /// where the most recently played podcast is the last item.
    /// </summary>
    internal class PodcastLRUView : PodcastView
    {
        public static PodcastLRUView Instance
        {
            get; private set;
        }

        /// <summary>
        /// Runs once; the label row added here at index 0 is what SetStaticLabelName replaces and
        /// what ArrangeItems keeps in front.
        /// </summary>
        static PodcastLRUView()
        {
            Instance = new PodcastLRUView();
            (Instance.Items as ObservableCollection<object>).Add(new PodcastLabelItem(new jData.Static()));
        }

        private List<int> lruPodcastIds = new List<int>();

        private PodcastLRUView()
            : base("", "LRU")
        {
            RequestUriParams = new PodcastsRequest.UriParams("2012/podcast_view_from_favs.php", "");
            // Rewraps the base items in an ObservableCollection, which every cast to
            // ObservableCollection<object> in this class relies on.
            Items = new ObservableCollection<object>(Items);
        }

        internal void SetStaticLabelName(string name)
        {
            // Sets the label text only once: a non-empty name replaces the row only while the
            // current label's name is still empty.
            if (!string.IsNullOrEmpty(name) && string.IsNullOrEmpty((Items.First() as PodcastLabelItem).Name))
            {
                (Items as ObservableCollection<object>)[0] = new PodcastLabelItem(new jData.Static() { Text = name });
            }
        }

        public override PodcastsRequest.UriParams RequestUriParams
        {
            get
            {
                // Posts only the LRU ids without a loaded row, e.g. ids 7, 3, 9 with only 3 shown
                // send a JSON array of 7 and 9.
                base.RequestUriParams.Post = fastJSON.JSON.Instance.ToJSON(lruPodcastIds.Except(Items.OfType<PodcastItem>().Select(podcast => podcast.Id)).ToArray(), false);
                return base.RequestUriParams;
            }
        }

        public override void Update(ResultSet result)
        {
            UpdatePrivateProperties(result);

            var podcasts = result.Data.Where((data) => (data != null && data is jData.Podcast)).Select((data) => PodcastItem.Create(data as jData.Podcast));
            ArrangeItems(podcasts);
        }

        public void UpdateLRUItems()
        {
            // The sync list holds the most recent last, so it is reversed, and Distinct keeps a
            // repeated id's most recent place: sync 5, 8, 2, 8 gives 8, 2, 5.
            lruPodcastIds = TormeraSync.TormeraSync.Instance().LRUPodcasts.ItemsFromList(string.Empty).Select(lruPodcast => lruPodcast.podcastId).Reverse().Distinct().ToList();
            ArrangeItems(Enumerable.Empty<PodcastItem>());
        }

        public void Add(PodcastItem podcast)
        {
            var lruSync = TormeraSync.TormeraSync.Instance().LRUPodcasts;
            var syncedIds = lruSync.ItemsFromList(string.Empty).Select(lruPodcast => lruPodcast.podcastId).ToList();
            var syncIndex = syncedIds.IndexOf(podcast.Id);

            if (syncIndex == -1)
            {
                // a new item is appended, so it is the most recent one
                lruSync.Add(new TormeraSync.LRUPodcast() { podcastId = podcast.Id });
            }
            else
            {
                // An already synced id is moved to the end instead of added again, making it the
                // most recent without a duplicate.
                lruSync.MoveItem(syncIndex, syncedIds.Count - 1, string.Empty);
            }

            lruPodcastIds.Remove(podcast.Id);
            lruPodcastIds.Insert(0, podcast.Id);
            // Passing the podcast shows it even when it had no row yet.
            ArrangeItems(new[] { podcast });
        }

        /// <summary>
        /// Shows the known podcasts of the LRU list in its order, after the label.
        /// </summary>
        private void ArrangeItems(IEnumerable<PodcastItem> podcasts)
        {
            var podcastsCollection = Items as ObservableCollection<object>;
            var knownPodcasts = new Dictionary<int, PodcastItem>();
            // Shown rows come first in the concatenation, so for a repeated id the existing row
            // wins over a passed one.
            foreach (var podcast in podcastsCollection.OfType<PodcastItem>().Concat(podcasts))
            {
                if (!knownPodcasts.ContainsKey(podcast.Id))
                {
                    knownPodcasts[podcast.Id] = podcast;
                }
            }

            var orderedPodcasts = lruPodcastIds.Where(id => knownPodcasts.ContainsKey(id)).Select(id => knownPodcasts[id]).ToList();

            // Walks backwards so removals don't shift indices still to visit; the label and other
            // non-podcast rows stay.
            for (int i = podcastsCollection.Count - 1; i >= 0; i--)
            {
                if (podcastsCollection[i] is PodcastItem && !orderedPodcasts.Contains(podcastsCollection[i] as PodcastItem))
                {
                    podcastsCollection.RemoveAt(i);
                }
            }

            // Targets i + 1 to stay after the label; e.g. [label, B, A] with order A, B, C becomes
            // [label, A, B] by one move, then C is inserted at index 3.
            for (int i = 0; i < orderedPodcasts.Count; i++)
            {
                var index = podcastsCollection.IndexOf(orderedPodcasts[i]);
                if (index == -1)
                {
                    podcastsCollection.Insert(i + 1, orderedPodcasts[i]);
                }
                else if (index != i + 1)
                {
                    podcastsCollection.Move(index, i + 1);
                }
            }
        }
    }
}
