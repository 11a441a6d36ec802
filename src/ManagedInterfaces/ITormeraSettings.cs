namespace ManagedInterfaces
{
    /// <summary>
    /// The host's settings handed to a component at initialisation (no member is used by the library).
    /// </summary>
    public interface ITormeraSettings
    {
    }
}
