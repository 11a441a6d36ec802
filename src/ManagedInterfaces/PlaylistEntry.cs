namespace ManagedInterfaces
{
    /// <summary>
    /// An entry of a synchronised playlist, grouped by PlaylistId (the playlist's id). Its own id is the sync id
    /// (set by the sync engine, not part of the JSON); two entries with the same id are the same entry.
    /// </summary>
    public class PlaylistEntry
    {
        private string uuid;
        private bool deleted;

        public string PlaylistId { get; set; }

        public void SetUUID(string id)
        {
            uuid = id;
        }

        public bool IsDeleted()
        {
            return deleted;
        }

        public void SetDeleted()
        {
            deleted = true;
        }

        public override bool Equals(object obj)
        {
            PlaylistEntry other = obj as PlaylistEntry;
            if (other == null)
            {
                return false;
            }
            if (uuid == null || other.uuid == null)
            {
                return ReferenceEquals(this, other);
            }
            return uuid == other.uuid;
        }

        public override int GetHashCode()
        {
            return uuid == null ? base.GetHashCode() : uuid.GetHashCode();
        }
    }
}
