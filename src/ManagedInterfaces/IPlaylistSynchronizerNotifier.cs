namespace ManagedInterfaces
{
    /// <summary>
    /// The host's listener of the synchronised playlists.
    /// </summary>
    public interface IPlaylistSynchronizerNotifier
    {
        void playlistSynchronizerRefresh();
        void playlistSynchronizerAccountChanged();
    }
}
