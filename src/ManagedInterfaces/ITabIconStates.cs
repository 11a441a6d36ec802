namespace ManagedInterfaces
{
    /// <summary>
    /// The activity state shown on a tab's icon.
    /// </summary>
    public interface ITabIconStates
    {
        ELedState LedState { get; set; }
    }
}
