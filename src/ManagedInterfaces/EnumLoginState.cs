namespace ManagedInterfaces
{
    /// <summary>
    /// Login state reported by the host (no value is named in the library).
    /// </summary>
    public enum EnumLoginState
    {
    }
}
