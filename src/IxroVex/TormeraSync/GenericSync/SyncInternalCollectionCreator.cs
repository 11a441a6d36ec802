/*
 * Picks the sorted collection behind a sync collection: the property-sorted variant when a payload
 * comparer is given, and the default sorted one when it is null.
 */
namespace IxroVex.TormeraSync.GenericSync
{
    internal class SyncInternalCollectionCreator
    {
        public static SyncItemsSortedCollection<T> CreateCollection<T>(PayloadComparer<T> comparer)
        {
            if (comparer != null)
            {
                return new SyncItemsSortedByPropertyCollection<T>(comparer);
            }
            else
            {
                return new SyncItemsSortedCollection<T>();
            }
        }
    }
}
