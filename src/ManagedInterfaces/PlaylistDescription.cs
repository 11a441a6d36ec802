namespace ManagedInterfaces
{
    /// <summary>
    /// A playlist as synchronised with the cloud. Its id is the sync id (set by the sync engine, not part of the JSON);
    /// two descriptions with the same id are the same playlist.
    /// </summary>
    public class PlaylistDescription
    {
        private string uuid;
        private bool deleted;

        public string Name { get; set; }

        public string GetUUID()
        {
            return uuid;
        }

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
            PlaylistDescription other = obj as PlaylistDescription;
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
