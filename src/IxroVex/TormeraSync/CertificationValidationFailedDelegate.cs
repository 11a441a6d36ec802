namespace IxroVex.TormeraSync
{
    /// <summary>
    /// Called on the UI thread when the TLS certificate of the storage server fails validation.
    /// </summary>
    public delegate void CertificationValidationFailedDelegate();
}
