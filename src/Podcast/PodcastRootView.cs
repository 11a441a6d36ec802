/*
 * Keeps the single root podcast view. Its Items list mixes server-supplied podcasts and labels
 * with two locally kept groups: up to three recently used podcasts, and pinned navigation items.
 * Update rebuilds the list from a result set and slots each group after its label, or at the start
 * or end when that label is absent. The later methods edit the live ObservableCollection in place,
 * using the labels found by the last Update. Pinned items are mirrored into the sync store's
 * PinnedPodcastCategories, from which UpdatePinnedItems reloads them.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows;
using IxroVex.TormeraSync;

namespace Podcast
{
    class PodcastRootView : PodcastView
    {
        public static PodcastRootView Instance { get; private set; } = new PodcastRootView();

        private PodcastRootView() : base("/", "")
        {
            Items = new ObservableCollection<object>();
        }

        private List<object> LRUPodcasts = new List<object>();

        private PodcastLabelItem labelLRU;
        private PodcastLabelItem labelFavorites;

        private List<PodcastNavigationItem> pinnedItems = new List<PodcastNavigationItem>();

        public override void Update(jData.ResultSet result)
        {
            // Labels are reset so that a result lacking them makes later inserts fall back to the
            // start or end positions.
            labelLRU = null;
            labelFavorites = null;

            this.UpdatePrivateProperties(result);
            List<object> items = new List<object>(result.Data.Count);

            PodcastLabelItem item;

            foreach (object entry in result.Data)
            {
                if (entry != null)
                    if (entry is jData.Podcast)
                    {
                        items.Add(PodcastItem.Create(entry as jData.Podcast));
                    }
                    else if (entry is jData.Navigable && entry is jData.Label)
                    {
                        item = new PodcastLabelItem(entry as jData.Label);
                        items.Add(item);

                        // Target matching is case-sensitive; each cached group follows directly
                        // after its label.
                        if (item.Target.Equals("LRU"))
                        {
                            labelLRU = item;
                            items.AddRange(LRUPodcasts);
                        }
                        else if (item.Target.Equals("favorites"))
                        {
                            labelFavorites = item;
                            items.AddRange(pinnedItems.Cast<object>().ToList());
                        }
                    }
            }

            if (labelLRU == null)
                items.InsertRange(0, LRUPodcasts);

            if(labelFavorites == null)
                items.InsertRange(items.Count, pinnedItems.Cast<object>().ToList());

            Items = new ObservableCollection<object>(items);
        }

        public void UpdateLRUPodcasts(IEnumerable<PodcastItem> podcasts)
        {
            ObservableCollection<object> items = Items as ObservableCollection<object>;
            // Old recent entries are removed before the new ones are inserted, so none appears
            // twice.
            LRUPodcasts.ForEach(item => items.Remove(item));
            LRUPodcasts = podcasts.Take(3).Cast<object>().ToList();

            // With the LRU label at index 4, three podcasts land at indexes 5, 6 and 7.
            int index = labelLRU != null ? items.IndexOf(labelLRU) + 1 : 0;

            foreach( var item in LRUPodcasts)
            {
                items.Insert(index++, item);
            }
        }

        private static PinnedCategory CreatePinnedCategoryFromPodcastNavigationItem(PodcastNavigationItem pinnedItem)
        {
            return new PinnedCategory()
            {
                content = pinnedItem.BreadcrumbsPath.Select((PodcastBreadcrumbItem breadcrumb, int indx) =>
                {
                    BreadcrumbItem bi = new BreadcrumbItem();
                    // TypeNumber is 0 for the root view, 1 for a search view and 3 for any other
                    // view; UpdatePinnedItems reads 1 back as a search view.
                    bi.TypeNumber = breadcrumb.View is PodcastRootView ? 0 : breadcrumb.View is PodcastSearchView ? 1 : 3;
                    bi.text = breadcrumb.Text;
                    bi.context = breadcrumb.View.Context;
                    bi.Logo = string.IsNullOrEmpty(breadcrumb.Icon.Uri) ? "" : new Uri(breadcrumb.Icon.Uri).AbsolutePath.TrimStart(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
                    // Records each breadcrumb's position, so the path order can be restored later
                    // by sorting.
                    bi.index = indx;

                    return bi;
                }).ToList()
            };
        }

        public void AddPinnedItem(PodcastNavigationItem pinnedItem)
        {
            if (pinnedItems.Contains(pinnedItem))
                return;

            TormeraSync.Instance().PinnedPodcastCategories.Add(CreatePinnedCategoryFromPodcastNavigationItem(pinnedItem));

            ObservableCollection<object> items = Items as ObservableCollection<object>;
            // New pins go after the existing ones: with the favorites label at 2 and three pins
            // already present, the new pin goes to index 6. With no label, the pin is appended.
            int index = labelFavorites != null ? items.IndexOf(labelFavorites) + pinnedItems.Count + 1 : items.Count;
            items.Insert(index, pinnedItem);
            pinnedItems.Add(pinnedItem);
        }

        public void RemovePinnedItem(PodcastNavigationItem pinnedItem)
        {
            if (!pinnedItems.Contains(pinnedItem))
                return;

            (Items as ObservableCollection<object>).Remove(pinnedItem);
            pinnedItems.Remove(pinnedItem);
            TormeraSync.Instance().PinnedPodcastCategories.Remove(CreatePinnedCategoryFromPodcastNavigationItem(pinnedItem));
        }

        public void UpdatePinnedItems()
        {
            // Rebuilds every pinned item from the stored categories, sorting breadcrumbs by their
            // saved index and recreating a search view for TypeNumber 1 or a plain view otherwise.
            pinnedItems = TormeraSync.Instance().PinnedPodcastCategories.ItemsFromList(string.Empty).Select(category => new PodcastNavigationItem(
                category.content.OrderBy(breadcrumb => breadcrumb.index).ToList().Select(item => PodcastBreadcrumbItem.Create(new PodcastLabelItem(item.context, item.text, item.Logo).Logo, item.text, PodcastView.FindFirst(item.TypeNumber == 1 ? new PodcastSearchView(item.context) : new PodcastView(item.context, "")))).ToList())).ToList();
            // All navigation items are stripped and the fresh pins reinserted after the favorites
            // label. Items is then replaced with a new collection rather than edited in place.
            var items = Items.Where(item => !(item is PodcastNavigationItem)).ToList();
            int index = labelFavorites != null ? items.IndexOf(labelFavorites) + 1 : items.Count;
            pinnedItems.ForEach(pinnedItem => items.Insert(index++, pinnedItem));
            Items = new ObservableCollection<object>(items);
        }
    }
}
