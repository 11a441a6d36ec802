namespace IxroVex.TormeraSync
{
    /// <summary>
    /// The synchronized collections. The value names are wire names: the storage URL segment,
    /// the cache file name and the "collectionid" of the server push.
    /// </summary>
    public enum eCollection
    {
        favourites,
        podcasts,
        lrustations,
        lrupodcasts,
        pinnedradio,
        pinnedpodcasts,
        playlists,
        playlistentries,
        lastplaylistentries,
        namingrules,
        devices,
        anywhere
    }
}
