using System;

namespace ManagedInterfaces
{
    /// <summary>
    /// An entry of the synchronised "last playlist", kept in creation order.
    /// </summary>
    public class LastPlaylistEntry
    {
        public LastPlaylistEntry()
        {
            CreationTime = DateTime.UtcNow;
        }

        /// <summary>When the entry was made (UTC).</summary>
        public DateTime CreationTime { get; set; }
    }
}
