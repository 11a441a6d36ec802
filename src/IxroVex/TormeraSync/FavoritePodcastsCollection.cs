/*
 * Sets up the generic sync collection for FavoritePodcast items. It passes the podcasts collection
 * id, a new FavoritePodcastMetadata, and the caller's login, storage path, uuid and callbacks to
 * the base, with null last.
 */
using jData;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    internal class FavoritePodcastsCollection : SyncCollection<FavoritePodcast>
    {
        public FavoritePodcastsCollection(ITormeraLogin tormeraLogin, string storagePath, string uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.podcasts, new FavoritePodcastMetadata(), tormeraLogin, storagePath, uuid, authenticationFailedCallback, certificationFailedCallback, null)
        {
        }
    }
}
