namespace ManagedInterfaces
{
    public interface ITormeraAccountChangesListener
    {
        /// <summary>
        /// The user switched to another account; keepSyncData tells whether the local data goes along.
        /// </summary>
        void onAccountChanged(ITormeraLoginAccount account, bool keepSyncData);
    }
}
