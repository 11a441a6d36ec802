namespace ManagedInterfaces
{
    /// <summary>
    /// A radio favourite as synchronised with the cloud ("favourites" collection).
    /// Property names are the JSON names of the payload. Identity: stream, station and favourite list.
    /// </summary>
    public class SynchronizedStation
    {
        /// <summary>Station id.</summary>
        public int UberId { get; set; }
        /// <summary>Stream id.</summary>
        public int StationId { get; set; }
        /// <summary>Name of the favourite list holding the station.</summary>
        public string FavouriteList { get; set; }

        // kept for manually added stations
        public string Name { get; set; }
        public string Url { get; set; }
        /// <summary>Bitrate in kbps, as text.</summary>
        public string Bitrate { get; set; }
        /// <summary>Stream type number, as text.</summary>
        public string StreamType { get; set; }
        public string Country { get; set; }

        public override bool Equals(object obj)
        {
            SynchronizedStation other = obj as SynchronizedStation;
            if (other == null)
            {
                return false;
            }
            return StationId == other.StationId && UberId == other.UberId && FavouriteList == other.FavouriteList;
        }

        public override int GetHashCode()
        {
            int hash = StationId * 31 + UberId;
            return FavouriteList == null ? hash : hash * 31 + FavouriteList.GetHashCode();
        }
    }
}
