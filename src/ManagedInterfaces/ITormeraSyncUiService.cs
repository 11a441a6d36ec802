namespace ManagedInterfaces
{
    /// <summary>
    /// The host's "please wait" window shown while an account switch syncs.
    /// </summary>
    public interface ITormeraSyncUiService
    {
        /// <summary>
        /// Pair each ShowPleaseWait with a ClosePleaseWait, or the window stays open.
        /// </summary>
        void ShowPleaseWait();
        void ClosePleaseWait();
    }
}
