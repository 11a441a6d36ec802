/*
 * Supplies the sync metadata of favorite podcasts: the podcast id doubles as the sync id, a zero
 * id counts as deleted, and all favorites form one ungrouped list.
 */
using System.Reflection;

namespace IxroVex.TormeraSync
{
    internal class FavoritePodcastMetadata : PayloadMetadata<FavoritePodcast>
    {
        protected override string _GenerateId(FavoritePodcast favoritePodcast)
        {
            // Podcast 42 yields the sync id "42", so each podcast maps to exactly one entry.
            return favoritePodcast.podcastId.ToString();
        }

        protected override bool _IsDeleted(FavoritePodcast favoritePodcast)
        {
            // A podcast id of 0 is the only deleted state.
            return favoritePodcast.podcastId == 0;
        }

        protected override void _SetDeleted(FavoritePodcast favoritePodcast)
        {
        }

        protected override string _GroupByProperty(FavoritePodcast favoritePodcast)
        {
            return string.Empty;
        }

        protected override PropertyInfo _GroupByPropertyInfo(FavoritePodcast favoritePodcast)
        {
            return null;
        }

        protected override void _SetSyncId(FavoritePodcast favoritePodcast, string id)
        {
        }
    }
}
