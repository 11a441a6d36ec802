using System;

namespace IxroVex.Favorites
{
    /// <summary>
    /// Two favorites are equal when their Ids match, ignoring case. StationId, UberId and ListName
    /// are not compared separately.
    /// </summary>
    public class FavoriteStation : AutoRip.FavoriteStationInterface, IEquatable<AutoRip.FavoriteStationInterface>
    {
        /// <summary>
        /// An Id to address the FavoriteStation
        /// </summary>
        private readonly string id;
        private double modified;
        /// <summary>
        /// The id of the marked station. -1 for SyncDocuments that could not be assigned a StationId
        /// </summary>
        private readonly int stationId;
        /// <summary>
        /// The id of the marked uberstation, -1 If no uberstation is assigned
        /// </summary>
        private readonly int uberId;
        /// <summary>
        /// A reference to the list name (MyMusic, MyNews) the Document belongs to.
        /// </summary>
        private readonly string listName;
        private int index;
        private bool isNew = false;

        /// <summary>
        /// The Id joins the station id, the uberstation id and the MD5 hash of the name. For
        /// example, CreateId(12, -1, "MyMusic") gives "12--1-" followed by the hash of "MyMusic".
        /// </summary>
        public static string CreateId(long stationId, long uberId, string name)
        {
            return String.Format("{0}-{1}-{2}", stationId.ToString(), uberId.ToString(), BelsaTra.Utils.GenUtils.CalculateMD5Hash(name));
        }
        /// <summary>
        /// Creates a new, marked FavoriteStation.
        /// </summary>
        public FavoriteStation(int stationId, int uberId, string listName, int sortIndex)
        {
            // Only -1 is rejected. It is reserved for documents that could not be given a station
            // id.
            if (stationId == -1)
            {
                throw new System.ArgumentException("The station id must be a positive number!");
            }
            this.stationId = stationId;
            this.uberId = uberId;
            this.listName = listName;
            // The list name is part of the Id, so the same station in two lists gets two different
            // Ids.
            id = CreateId(stationId, uberId, listName);
            // -1 means the item was not received from the engine. IsNew stays true until Modified
            // changes.
            this.modified = -1;

            isNew = true;
            IsMarkedToDelete = false;
            // The setter only calls Modified when the index differs from 0. Modified is already -1
            // at this point, so IsNew stays true.
            this.sortIndex = sortIndex;
        }
        
        /// <summary>
        /// Creates a new FavoriteStation with a given id.
        /// </summary>
        public FavoriteStation(string id, int stationId, int uberId, string listName, int sortIndex)
        {
            this.id = id;
            this.stationId = stationId;
            this.uberId = uberId;
            this.listName = listName;
            this.modified = -1;

            isNew = true;
            // An item with both ids set to -1 is a placeholder that synchronization removes.
            IsMarkedToDelete = (stationId == -1 && uberId == -1);
            this.sortIndex = sortIndex;
        }


        /// <summary>
        /// If Modified is set to a value greater zero we assume the station was just received from engine
        /// </summary>
        public double Modified
        {
            get { return modified; }
            set
            {
                // Setting the same value again leaves IsNew untouched. Otherwise IsNew becomes
                // true only for values above 0.
                if (modified != value)
                {
                    modified = value;
                    isNew = (value > 0);
                }
            }
        }

        /// <summary>
        /// Returns the id of the marked station, or -1, if the station is only marked.
        /// </summary>
        public int StationId { get { return stationId; } }
        /// <summary>
        /// Returns the id of the uberstation, -1 If no uberstation is assigned
        /// </summary>
        public int UberId { get { return uberId; } }
        /// <summary>
        /// Checks if the marked item should be removed when synchronizing, in this case stationId and uberId have to be -1
        /// </summary>
        public bool IsMarkedToDelete { get; set; }
        /// <summary>
        /// Returns the category for this item
        /// </summary>
        public string ListName { get { return listName; } }
        /// <summary>
        /// Sorting of the element inside a list (MyLiveMusic, MyHistory, etc.)
        /// Pass -1 if you wish to place the item at the end of the list.
        /// </summary>
        public int sortIndex
        {
            set
            {
                if (index != value)
                {
                    index = value;
                    // A reorder counts as a local change. Modified drops to -1, which clears IsNew
                    // unless Modified was already -1.
                    Modified = -1;
                }
            }
            get
            {
                return index;
            }
        }
        /// <summary>
        /// returns the id of the element, this has to be unique.
        /// </summary>
        public string Id { get { return id; } }

        public bool IsNew { get { return isNew; } }

        public virtual bool Equals(AutoRip.FavoriteStationInterface obj)
        {
            if (obj == null)
                return false;

            if (String.Compare(this.Id, obj.Id, true) == 0)
                return true;

            return false;
        }
    }
}
