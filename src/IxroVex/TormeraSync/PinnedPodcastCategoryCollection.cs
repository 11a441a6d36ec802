/*
 * Sync collection for pinned podcast categories; it fixes the collection kind and
 * PinnedCategoryMetadata and forwards login, storage path, uuid and both failure callbacks to the
 * base constructor.
 */
using IxroVex.TormeraSync;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    class PinnedPodcastCategoryCollection : SyncCollection<PinnedCategory>
    {
        public PinnedPodcastCategoryCollection(ITormeraLogin tormeraLogin,string path, string uuid,
            TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback,
            CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.pinnedpodcasts, new PinnedCategoryMetadata(), tormeraLogin, path, uuid, 
            authenticationFailedCallback, certificationFailedCallback)
        {
        }
    }
}
