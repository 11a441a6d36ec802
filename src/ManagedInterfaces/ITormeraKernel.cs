namespace ManagedInterfaces
{
    /// <summary>
    /// The application kernel; IxroVex.TormeraKernelBase derives from it, the host supplies the concrete kernel.
    /// </summary>
    public abstract class ITormeraKernel
    {
        /// <summary>Called by the host when a recording device goes away.</summary>
        public abstract void onDeviceBecameUnavailable(string deviceName);

        /// <summary>Called by the host when a recording device is back.</summary>
        public abstract void onDeviceBecameAvailable();

        public abstract ITormeraInterfaces GetTormeraInterfaces();

        public abstract string getOwnAppVersionString();

        public abstract void ShowUnauthorizedAccessToTormeraViewsDialog();
    }
}
