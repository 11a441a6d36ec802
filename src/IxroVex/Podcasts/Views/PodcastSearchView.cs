/*
 * Builds a podcast search request from lowercased text and, on each result, rebuilds Items from
 * the returned podcasts, episode search hits and labels. Entries of any other type are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Web;

using jData;

namespace Podcast
{
    class PodcastSearchView : PodcastView
    {
        public PodcastSearchView(string text)
            : base("", text.ToLower())
        {
            // The query is URL-encoded, so spaces or ampersands in the search text stay inside the
            // single query value.
            RequestUriParams = new PodcastsRequest.UriParams("2012/podcast_view.php", string.Format("query={0}", HttpUtility.UrlEncode(Target)));
        }

        override public void Update(ResultSet result)
        {
            UpdatePrivateProperties(result);

            // Repeats are judged by PodcastItem's Equals and GetHashCode; only the first
            // occurrence keeps its place in the list.
            HashSet<PodcastItem> uniqueItems = new HashSet<PodcastItem>();

            List<object> items = new List<object>(result.Data.Count);

            foreach (Object entry in result.Data)
            {
                if (entry != null)
                {
                    if (entry is jData.Podcast || entry is PodcastEpisodeSearchResult)
                    {
                        PodcastItem item = null;
                        if (entry is jData.Podcast) item = PodcastItem.Create(entry as jData.Podcast);
                        else if (entry is PodcastEpisodeSearchResult) item = PodcastItem.Create(entry as PodcastEpisodeSearchResult);

                        if (!uniqueItems.Contains(item))
                        {
                            items.Add(item);
                            uniqueItems.Add(item);
                        }
                    }
                    else if (entry is Navigable && entry is Label)
                    {
                        // A label is added only when the entry is both Navigable and Label.
                        items.Add(new PodcastLabelItem(entry as jData.Label));
                    }
                }
            }

            // Items is assigned once the list is complete, never while it is half-built.
            Items = items;
        }
    }
}
