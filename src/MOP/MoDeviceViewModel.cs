using ManagedInterfaces;

namespace MOP
{
    /// <summary>
    /// view model of a device pane of the Music Organizer (bound by the host's XAML)
    /// </summary>
    public class MoDeviceViewModel : BindableObject
    {
    }
}
