/*
 * Sync collection for last playlist entries that hands the base class a payload comparer; the
 * comparer returns true only when the first entry's CreationTime is strictly earlier than the
 * second's, so equal times give false.
 */
using IxroVex.TormeraSync;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    class LastPlaylistEntryCollection : SyncCollection<LastPlaylistEntry>
    {
        private static PayloadComparer<LastPlaylistEntry> OnlyNewerTimeInsertAllowed =
            (entry1, entry2) => { return entry1.CreationTime < entry2.CreationTime; };

        public LastPlaylistEntryCollection(ITormeraLogin tormeraLogin, string path, string uuid,
            TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback,
            CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.lastplaylistentries, new LastPlaylistEntryMetadata(), tormeraLogin, path, uuid, 
            authenticationFailedCallback, certificationFailedCallback, false, OnlyNewerTimeInsertAllowed)
        {
        }
    }
}
