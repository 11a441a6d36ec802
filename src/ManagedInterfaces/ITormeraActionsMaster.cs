namespace ManagedInterfaces
{
    /// <summary>
    /// Registry of the actions running per tab (drives the tab LEDs and "Stop all").
    /// </summary>
    public interface ITormeraActionsMaster
    {
        ITormeraAction registerActiveAction(ETabButtonsSelection actionType, string loggableName);
        ITormeraAction registerPassiveAction(ETabButtonsSelection actionType, string loggableName);
    }
}
