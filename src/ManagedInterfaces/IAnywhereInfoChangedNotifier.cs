namespace ManagedInterfaces
{
    /// <summary>
    /// The host's listener of changed "Anywhere" information.
    /// </summary>
    public interface IAnywhereInfoChangedNotifier
    {
        void anywhereInfoChanged();
    }
}
