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
            RequestUriParams = new PodcastsRequest.UriParams("2012/podcast_view.php", string.Format("query={0}", HttpUtility.UrlEncode(Target)));
        }

        override public void Update(ResultSet result)
        {
            UpdatePrivateProperties(result);

            HashSet<PodcastItem> uniqueItems = new HashSet<PodcastItem>();

            List<object> items = new List<object>(result.Data.Count);

            foreach (Object obj in result.Data)
            {
                if (obj != null)
                {
                    if (obj is jData.Podcast || obj is PodcastEpisodeSearchResult)
                    {
                        PodcastItem item = null;
                        if (obj is jData.Podcast) item = PodcastItem.Create(obj as jData.Podcast);
                        else if (obj is PodcastEpisodeSearchResult) item = PodcastItem.Create(obj as PodcastEpisodeSearchResult);

                        if (!uniqueItems.Contains(item))
                        {
                            items.Add(item);
                            uniqueItems.Add(item);
                        }
                    }
                    else if (obj is Navigable && obj is Label)
                    {
                        items.Add(new PodcastLabelItem(obj as jData.Label));
                    }
                }
            }

            Items = items;
        }
    }
}
