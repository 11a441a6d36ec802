namespace ManagedInterfaces
{
    /// <summary>
    /// The host's listener of the synchronised "last playlist".
    /// </summary>
    public interface ILastPlaylistSynchronizerNotifier
    {
        void lastplaylistSynchronizerRefresh();
        void lastplaylistSynchronizerAccountChanged();
    }
}
