/*
 * Sync collection for playlist entries, binding the playlistentries collection kind to
 * PlaylistEntryMetadata and forwarding login, path, uuid and both failure callbacks unchanged to
 * the base.
 */
using IxroVex.TormeraSync;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    class PlaylistEntryCollection : SyncCollection<PlaylistEntry>
    {
        public PlaylistEntryCollection(ITormeraLogin tormeraLogin, string path, string uuid,
            TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback,
            CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.playlistentries, new PlaylistEntryMetadata(), tormeraLogin, path, uuid,
            authenticationFailedCallback, certificationFailedCallback)
        {
        }
    }
}
