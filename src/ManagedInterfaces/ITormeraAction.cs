namespace ManagedInterfaces
{
    /// <summary>
    /// A registered action of a tab.
    /// </summary>
    public interface ITormeraAction
    {
        void unregisterAction();
        void setActionStatus(bool running);
    }
}
