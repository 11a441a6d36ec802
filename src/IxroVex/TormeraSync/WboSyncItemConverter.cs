/*
 * Maps between the sync engine's WeaveBasicObject envelope and a typed WboSyncItem<T>; id,
 * modified time and sort index travel as SyncInfo, while the payload is JSON text handled by the
 * shared fastJSON instance.
 */
using IxroVex.TormeraSync.Engine;
using fastJSON;

namespace IxroVex.TormeraSync
{
    class WboSyncItemConverter<T>
    {
        public static WboSyncItem<T> Convert(WeaveBasicObject wbo)
        {
            return new WboSyncItem<T>
            {
                SyncInfo = new SyncInfo(wbo.id, wbo.modified, wbo.sortindex),
                Payload = JSON.Instance.ToObject<T>(wbo.payload)
            };
        }

        /// <summary>
        /// Reverse of Convert; the instance's own GUID and dataset-schema settings are reused, and
        /// only the writing of null values is chosen by the caller.
        /// </summary>
        public static WeaveBasicObject ConvertBack(WboSyncItem<T> syncItem, bool serializeNullValues)
        {
            return new WeaveBasicObject
            {
                id = syncItem.SyncInfo.Id,
                modified = syncItem.SyncInfo.Modified,
                sortindex = syncItem.SyncInfo.SortIndex,
                payload = JSON.Instance.ToJSON(syncItem.Payload, false,
                                               JSON.Instance.UseFastGuid, 
                                               JSON.Instance.UseOptimizedDatasetSchema,
                                               serializeNullValues)
            };
        }
    }
}
