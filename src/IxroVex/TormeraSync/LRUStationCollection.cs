using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    /// <summary>
    /// Represents the tormera synchronization collection of lru stations.
    /// </summary>
    internal class LRUStationCollection : SyncCollection<LRUStation>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tormeraLogin">The TormeraLogin to use for authentication purposes.</param>
        /// <param name="path">The path to store the collection at.</param>
        /// <param name="uuid">The uuid of this pc.</param>
        /// <param name="authenticationFailedCallback">The callback to call if authentification failed.</param>
        /// <param name="certificationFailedCallback">The callback to call if certification failed.</param>
        public LRUStationCollection(ITormeraLogin tormeraLogin, string path, string uuid, 
                TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.lrustations, new LRUStationMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback, null)
        {
        }
    }
}
