/*
 * Synchronized collection of favorite stations, bound to the favourites collection with
 * favorite-station metadata.
 */
namespace IxroVex.TormeraSync
{
    class FavoriteStationCollection : SyncCollection<ManagedInterfaces.SynchronizedStation>
    {
        /// <summary>
        /// Passes false and null for the base's last two options.
        /// </summary>
        public FavoriteStationCollection(ManagedInterfaces.ITormeraLogin tormeraLogin, string path, string uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback) : base(eCollection.favourites, new FavoriteStationMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback, false, null) { }
    }
}
