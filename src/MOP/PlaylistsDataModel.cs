using ManagedInterfaces;

namespace MOP
{
    /// <summary>
    /// view model of the playlists of the mini player (bound by the host's XAML)
    /// </summary>
    public class PlaylistsDataModel : BindableObject
    {
    }
}
