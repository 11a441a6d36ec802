/*
 * Supplies sync metadata for playlist entries. Every _GenerateId call returns a new random GUID
 * string, and deletion state is read from and set on the entry. Entries are grouped by their
 * PlaylistId string but expose no PropertyInfo, and an assigned sync ID is stored through SetUUID.
 */
using System.Reflection;
using System;
using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
  internal class PlaylistEntryMetadata : PayloadMetadata<PlaylistEntry>
  {
    protected override String _GenerateId(PlaylistEntry playlistEntry)
    {
      return Guid.NewGuid().ToString();
    }

    protected override Boolean _IsDeleted(PlaylistEntry playlistEntry)
    {
      return playlistEntry.IsDeleted();
    }

    protected override void _SetDeleted(PlaylistEntry playlistEntry)
    {
      playlistEntry.SetDeleted();
    }

    protected override String _GroupByProperty(PlaylistEntry playlistEntry)
    {
      return playlistEntry.PlaylistId;
    }
    protected override PropertyInfo _GroupByPropertyInfo(PlaylistEntry playlistEntry)
    {
      return null;
    }

    protected override void _SetSyncId(PlaylistEntry playlistEntry, String id)
    {
      playlistEntry.SetUUID(id);
    }
  }
}
