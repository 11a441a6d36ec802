namespace ManagedInterfaces
{
    /// <summary>
    /// Layout of the main window.
    /// </summary>
    public enum EGuiState
    {
        GuiStateNormal = 0,
        GuiStateItemDisplay,
        GuiStateTabs
    }
}
