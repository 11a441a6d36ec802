using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    /// <summary>
    /// The type independent part of a synchronized collection, as TormeraSync drives it
    /// (account changes, server push, shutdown) and as listeners see it.
    /// </summary>
    public interface ISyncCollection
    {
        void OnLoginStateChange(ITormeraLoginAccount loginInfo, bool keepSyncData);

        void NotifyListeners();

        void AddListener(GenericSync.ISyncCollectionListener listener);

        void Cleanup();

        void Synchronize();

        eCollection getCollectionType();
    }
}
