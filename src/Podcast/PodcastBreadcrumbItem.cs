using System;
using IxroVex.Utils;

namespace Podcast
{
    /// <summary>
    /// Defines a breadcrumb item. particularly points to the corresponding view. However, we should think not use the
    /// real corrresponding view instance, otherwise several breadcrumb items may refer to the same view instance and then
    /// get confused...
    /// </summary>
    public class PodcastBreadcrumbItem : IEquatable<PodcastBreadcrumbItem>
    {
        protected PodcastBreadcrumbItem(string icon, string text)
        {
            Icon = new CachedImage(icon);
            Text = text == null ? String.Empty : text;
            // Every item built by this constructor shares PodcastView.Empty, so all such items are
            // equal to each other.
            View = PodcastView.Empty;
        }

        /// <summary>
        /// Create a generic item
        /// </summary>
        internal PodcastBreadcrumbItem(CachedImage icon, string text, PodcastView view)
        {
            // we could show a default icon or none at all
            if(view == null)
            {
                // A view is required because equality and hashing depend only on View.
                throw new ArgumentNullException("view");
            }

            // A missing icon becomes an empty CachedImage and a missing text becomes an empty
            // string, so Icon and Text are never null.
            Icon = (icon == null) ? new CachedImage("") : icon;
            Text = (text == null) ? String.Empty : text;
            View = view;
        }

        public CachedImage Icon { get; private set; }
        public string Text { get; private set; }
        internal PodcastView View { get; private set; }

        public override int GetHashCode()
        {
            int result = 0;
            // (0 * 397) ^ h equals h, so the hash is the view's hash. This matches Equals, which
            // also looks only at View.
            result = (result*397) ^ View.GetHashCode();

            return result;
        }

        public bool Equals(PodcastBreadcrumbItem other)
        {
            // Icon and text are ignored, so two items pointing at equal views are the same
            // breadcrumb.
            return other != null &&
                   View.Equals(other.View);
        }

        public override bool Equals(Object other)
        {
            return other != null &&
                   other is PodcastBreadcrumbItem &&
                   Equals(other as PodcastBreadcrumbItem);
        }

        internal static PodcastBreadcrumbItem Create(CachedImage icon, string text, PodcastView view)
        {
            // A root view always yields a home item, which drops the given icon and text. A search
            // view keeps the text but not the icon.
            if(view is PodcastRootView)
            {
                return new PodcastBreadcrumbHomeItem(view as PodcastRootView);
            }
            else if(view is PodcastSearchView)
            {
                return new PodcastBreadcrumbSearchItem(text, view as PodcastSearchView);
            }

            return new PodcastBreadcrumbItem(icon, text, view);
        }
    }

    /// <summary>
    /// A specific item representing the home folder.
    /// </summary>
    public class PodcastBreadcrumbHomeItem : PodcastBreadcrumbItem
    {
        internal PodcastBreadcrumbHomeItem(Podcast.PodcastRootView view) : base(new CachedImage(""), "", view)
        {
        }
    }

    /// <summary>
    /// A specific item representing an active search query.
    /// </summary>
    public class PodcastBreadcrumbSearchItem : PodcastBreadcrumbItem
    {
        internal PodcastBreadcrumbSearchItem(string text, Podcast.PodcastSearchView view)
            : base(new CachedImage(""), text, view)
        {
        }
    }
}
