using ManagedInterfaces;

namespace IxroVex
{
    /// <summary>
    /// One registered action (e.g. a running recording) of a tab. Its owner list recomputes
    /// the tab's LED whenever the action starts, stops or is unregistered.
    /// </summary>
    public class TormeraAction : ITormeraAction
    {
        private readonly SynchronisedActionsList owner;

        // set from ripper threads, read by the owner under its lock
        private volatile bool running;

        public TormeraAction(SynchronisedActionsList owner)
        {
            this.owner = owner;
        }

        public bool isRunning()
        {
            return running;
        }

        public void setActionStatus(bool running)
        {
            // The flag is written before the owner is notified, so the recomputed LED sees the new
            // state.
            this.running = running;
            owner.onActionStatusChanged();
        }

        public void unregisterAction()
        {
            // Removed first, so the recomputation no longer counts this action.
            owner.RemoveAction(this);
            owner.onActionStatusChanged();
        }
    }
}
