namespace ManagedInterfaces
{
    /// <summary>
    /// The host's collector of the interfaces a component offers (no member is used by the library).
    /// </summary>
    public class InterfacesCollector
    {
    }
}
