namespace ManagedInterfaces
{
    /// <summary>
    /// The host's mini player list (no member is used by the library).
    /// </summary>
    public interface IMiniPlayerGUIList
    {
    }
}
