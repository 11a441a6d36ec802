namespace IxroVex.TormeraSync.GenericSync
{
    /// <summary>
    /// Told when the items of a synchronized collection changed (server data, account change).
    /// Called on worker threads as well as on the thread that created the collection.
    /// </summary>
    public interface ISyncCollectionListener
    {
        void ItemListModified(ISyncCollection modifiedSyncCollection);
    }
}
