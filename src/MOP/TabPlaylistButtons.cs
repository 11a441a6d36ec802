using System;

namespace MOP
{
    /// <summary>
    /// Actions for Buttons in the Action-Panel of the Nested Playlist-Tab
    /// </summary>
    public enum TabPlaylistButtons : int
    {
        /// <summary>
        /// Delete is 0, so an unset TabPlaylistButtons value means Delete.
        /// </summary>
        Delete,
        RemoveFromPlaylist,
        NewPlaylist,
        CreatePlaylist,
        ClonePlaylist,
        FilterByArtist,
        AppendToMPPlaylist,
    }
}
