namespace ManagedInterfaces
{
    /// <summary>
    /// The host's Music Organizer (no member is used by the library).
    /// </summary>
    public interface IMusicOrganizerManaged
    {
    }
}
