using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    /// <summary>
    /// Represents the tormera synchronization collection of naming rules.
    /// </summary>
    internal class NamingRulesCollection : SyncCollection<NamingRule>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tormeraLogin">The TormeraLogin to use for authentication purposes.</param>
        /// <param name="storagePath">The path to store the collection at.</param>
        /// <param name="uuid">The uuid of this pc.</param>
        /// <param name="authenticationFailedCallback">The callback to call if authentification failed.</param>
        /// <param name="certificationFailedCallback">The callback to call if certification failed.</param>
        public NamingRulesCollection(ITormeraLogin tormeraLogin, string storagePath, string uuid, 
                TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.namingrules, new NamingRuleMetadata(), tormeraLogin, storagePath, uuid, authenticationFailedCallback, certificationFailedCallback, null)
        {
        }
    }
}
