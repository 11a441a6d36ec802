namespace ManagedInterfaces
{
    /// <summary>
    /// Notifications the kernel sends to the components (no value is named in the library).
    /// </summary>
    public enum ETormeraNotifications
    {
    }
}
