/*
 * Supplies the sync payload base class with per-item operations for playlist descriptions:
 * identity, soft deletion and no grouping.
 */
using ManagedInterfaces;
using System;
using System.Reflection;

namespace IxroVex.TormeraSync
{
    class PlaylistsMetadata : PayloadMetadata<PlaylistDescription>
    {
        protected override string _GenerateId(PlaylistDescription playlist)
        {
            // A fresh random GUID on every call, so the id never depends on the playlist's
            // content.
            return Guid.NewGuid().ToString();
        }

        protected override bool _IsDeleted(PlaylistDescription playlist)
        {
            return playlist.IsDeleted();
        }

        protected override void _SetDeleted(PlaylistDescription playlist)
        {
            playlist.SetDeleted();
        }

        protected override string _GroupByProperty(PlaylistDescription playlist)
        {
            // Playlists are not grouped: an empty key here and a null property info below.
            return string.Empty;
        }

        protected override PropertyInfo _GroupByPropertyInfo(PlaylistDescription playlist)
        {
            return null;
        }

        protected override void _SetSyncId(PlaylistDescription playlist, string id)
        {
            playlist.SetUUID(id);
        }
    }
}
