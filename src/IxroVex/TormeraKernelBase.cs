/*
 * Shared kernel base that reacts to device availability and runs the startup and shutdown of
 * sessions. Subclasses provide the unmanaged initialization and the stop-all behavior.
 */
using ManagedInterfaces;

namespace IxroVex
{
    public abstract class TormeraKernelBase : ManagedInterfaces.ITormeraKernel
    {
        public abstract void StopAllComponents(bool isWeakStopAll);

        /// <summary>
        /// Stores the missing device's name and blocks recording; components are stopped (non-weak
        /// stop) only when the stop-all action is currently enabled.
        /// </summary>
        public override void onDeviceBecameUnavailable(string deviceName)
        {
            MainWndStatus.Instance.UnavailableDeviceName = deviceName;
            MainWndStatus.Instance.CannotRecordAnything = true;

            if (AllActionsActivityStatesHandler.Instance.IsStopAllEnabled)
            {
                StopAllComponents(false);
            }
        }

        /// <summary>
        /// Clears only the recording block; the stored device name is left as it was.
        /// </summary>
        public override void onDeviceBecameAvailable()
        {
            MainWndStatus.Instance.CannotRecordAnything = false;
        }

        protected abstract void initializeUnmanagedComponentsAndInterfaces();

        /// <summary>
        /// Runs the subclass's unmanaged initialization first, then starts sessions with the login
        /// interface.
        /// </summary>
        public void initializeComponentsAndInterfaces()
        {
            initializeUnmanagedComponentsAndInterfaces();

            IxroVex.TormeraSessions.TormeraSession.Instance.InitTormeraSessions(this.GetTormeraInterfaces().getTormeraLogin()); // trigger login
        }

        public void uninitializeComponents()
        {
            IxroVex.TormeraSessions.TormeraSession.Instance.CloseTormeraSessions();
        }
    }
}
