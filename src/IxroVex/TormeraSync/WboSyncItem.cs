/*
 * Pairs one item's sync metadata with its typed payload object.
 */
namespace IxroVex.TormeraSync
{
    internal class WboSyncItem<TPayload>
    {
		public SyncInfo SyncInfo { get; set; }
		public TPayload Payload { get; set; }
    }
}
