/*
 * A sync collection of devices, tied to the devices collection kind and to device metadata.
 */
using IxroVex.TormeraSync;

namespace IxroVex.TormeraSync
{
    internal class DevicesCollection : SyncCollection<Device>
    {
        /// <summary>
        /// Passes the caller's login, storage path, uuid and both failure callbacks to the base
        /// unchanged, with null as the last base argument.
        /// </summary>
        public DevicesCollection(ManagedInterfaces.ITormeraLogin tormeraLogin,
            string storagePath, string uuid, 
            TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.devices, new DeviceMetadata(), tormeraLogin,
             storagePath, uuid, 
             authenticationFailedCallback, certificationFailedCallback, null)
        {
        }       
    }
}
