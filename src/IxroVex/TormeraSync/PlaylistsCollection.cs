/*
 * Binds SyncCollection to playlist descriptions, fixing the collection type to playlists and the
 * metadata to PlaylistsMetadata; login, path, uuid and both failure callbacks pass through
 * unchanged.
 */
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    class PlaylistsCollection : SyncCollection<PlaylistDescription>
    {
        public PlaylistsCollection(ITormeraLogin tormeraLogin, string path, string uuid,
            TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback,
            CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.playlists, new PlaylistsMetadata(), tormeraLogin, path, uuid,
            authenticationFailedCallback, certificationFailedCallback)
        {
        }
    }
}
