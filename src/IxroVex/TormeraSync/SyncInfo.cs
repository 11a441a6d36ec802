/*
 * Holds one stored item's sync metadata. Id is fixed at construction; the modification time and
 * sort index can be changed.
 */
namespace IxroVex.TormeraSync
{
    internal class SyncInfo
    {
		public string Id { get; private set; }
		public double Modified { get; set; }
		public int SortIndex { get; set; }

        public SyncInfo(string id, double modified, int sortIndex)
        {
            this.Id = id;
            this.Modified = modified;
            this.SortIndex = sortIndex;
        }
    }
}
