/*
 * Holds the navigation state of the podcast browser as a stack of navigation entries and exposes
 * the top entry's view to data binding. The stack starts with a home entry built on the root view
 * singleton. Navigate and NavigateBack push and pop entries, then raise change notifications for
 * the breadcrumb path, search state, title and items. Every notification for another property also
 * re-raises "Self", so bindings to the whole object refresh together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Podcast
{
    public class PodcastDataModel : ManagedInterfaces.BindableObject
    {
        public PodcastDataModel Self { get { return this; } }

        /// <summary>
        /// Re-raises "Self" after any other property notification; skipping "Self" itself keeps
        /// this from recursing.
        /// </summary>
        protected override void AfterPropertyChanged(string propertyName)
        {
            if (!propertyName.Equals("Self"))
            {
                Notify("Self");
            }
        }

        internal void Refresh()
        {
            Notify("Self");
        }

        /// <summary>
        /// The top of this stack is the current navigation; the bottom is the home entry pushed by
        /// the constructor.
        /// </summary>
        private Stack<PodcastNavigationItem> NavigationHistory { get; set; }

        public PodcastDataModel()
        {
            NavigationHistory = new Stack<PodcastNavigationItem>();

            NavigationHistory.Push(new PodcastNavigationItem(new PodcastBreadcrumbHomeItem(PodcastRootView.Instance)));

            IsAutoUpdateSuspended = false;
        }

        internal PodcastNavigationItem CurrentNavigation { get { return NavigationHistory.Peek(); } }

        internal PodcastView View { get { return CurrentNavigation.View; } }

        public IEnumerable<PodcastBreadcrumbItem> BreadcrumbsPath { get { return CurrentNavigation.BreadcrumbsPath; } }

        /// <summary>
        /// True when the current breadcrumb path begins at a search item instead of home.
        /// </summary>
        public bool IsSearchBreadcrumbNavigationRoot { get { return BreadcrumbsPath.First() is PodcastBreadcrumbSearchItem; } }

        /// <summary>
        /// Back is allowed only while something sits above the home entry.
        /// </summary>
        public bool IsBackNavigationAllowed { get { return NavigationHistory.Count > 1; } }

        public bool IsHomeNavigationAllowed { get { return !(View is PodcastRootView); } }

        public bool IsSearching
        {
            get
            {
                // Searching means a search view is still refreshing and has not produced any item
                // yet; once the first result arrives this turns false.
                return View is PodcastSearchView && View.IsRefreshing && !View.Items.Any();
            }
        }

        public IEnumerable<Object> Items { get { return View.Items; } }

        /// <summary>
        /// Returns a new filtered list of the current view's items on each read.
        /// </summary>
        public List<PodcastItem> Podcasts { get { return View.Items.OfType<PodcastItem>().ToList(); } }

        /// <summary>
        /// Read from the root view singleton, not from the current view, so pins are available on
        /// every page.
        /// </summary>
        public IEnumerable<PodcastNavigationItem> PinnedItems { get { return PodcastRootView.Instance.Items.OfType<PodcastNavigationItem>().ToList(); } }

        public string Title { get { return View.Title; } }

        public bool IsAutoUpdateSuspended { get; set; }

        /// <summary>
        /// Hands a freshly constructed ResultSet to every distinct view on the stack. Distinct
        /// makes a view shared by several entries update only once. UpdateView then tells bindings
        /// to re-read.
        /// </summary>
        internal void ClearAllViews()
        {
            var result = new jData.ResultSet();

            NavigationHistory.Select(navigation => navigation.View).Distinct().ToList().ForEach(view => { view.Update(result); });

            UpdateView();
        }

        /// <summary>
        /// Pushes the new entry and refreshes all navigation-dependent bindings.
        /// </summary>
        internal void Navigate(PodcastNavigationItem navigation)
        {
            // If the current view is a search view a search is ongoing, so we need to
            // remove the current item to avoid to show an empty result when back
            // navigation happens.
            if (View is PodcastSearchView && navigation.View is PodcastSearchView)
            {
                NavigationHistory.Pop();
            }

            NavigationHistory.Push(navigation);
            NavigationChanged();
        }

        /// <summary>
        /// Expects IsBackNavigationAllowed to be true first; popping the home entry would empty the
        /// stack, and every property built on Peek would then throw.
        /// </summary>
        internal void NavigateBack()
        {
            NavigationHistory.Pop();
            NavigationChanged();
        }

        private void NavigationChanged()
        {
            Notify("BreadcrumbsPath");

            UpdateView();
        }

        internal void UpdateView()
        {
            UpdateSearching();

            Notify("Title");

            Notify("Items");
        }

        internal void UpdateSearching()
        {
            Notify("IsSearching");
        }
    }
}
