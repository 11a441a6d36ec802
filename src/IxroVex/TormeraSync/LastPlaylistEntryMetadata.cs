using ManagedInterfaces;
using System;
using System.Reflection;

namespace IxroVex.TormeraSync
{
    /// <summary>
    /// The last playlist is one list (no grouping); a removed entry is marked deleted by its sort index.
    /// </summary>
    class LastPlaylistEntryMetadata : PayloadMetadata<LastPlaylistEntry>
    {
        /// <summary>
        /// Each call yields a new GUID, so entries only match existing items by their stored sync
        /// id or by payload Equals.
        /// </summary>
        protected override string _GenerateId(LastPlaylistEntry entry)
        {
            return Guid.NewGuid().ToString();
        }

        protected override bool _IsDeleted(LastPlaylistEntry entry)
        {
            // Never deleted by payload state. Only a negative sort index marks an entry deleted.
            return false;
        }

        protected override void _SetDeleted(LastPlaylistEntry entry)
        {
        }

        protected override string _GroupByProperty(LastPlaylistEntry entry)
        {
            // Every entry falls in the single list keyed by the empty string.
            return string.Empty;
        }

        protected override PropertyInfo _GroupByPropertyInfo(LastPlaylistEntry entry)
        {
            return null;
        }

        protected override void _SetSyncId(LastPlaylistEntry entry, string id)
        {
        }
    }
}
