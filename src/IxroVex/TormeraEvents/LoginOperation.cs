using System;
using System.Threading;
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents
{
    /// <summary>
    /// Login work of the TormeraEventsWorkQueue: the login data is set from any thread,
    /// the login itself is performed by the worker thread with the latest data.
    /// </summary>
    internal class LoginOperation
    {
        private readonly TormeraEventsConnection eventsConnection;
        private readonly string tormeraUuid;

        private readonly object lockObject;
        private LoginData loginData;

        public LoginOperation(TormeraEventsConnection eventsConnection, string tormeraUuid)
        {
            this.eventsConnection = eventsConnection;
            this.tormeraUuid = tormeraUuid;
            this.lockObject = new object();
            this.loginData = null;
        }

        /// <summary>
        /// Only the latest data is kept. A second call before the worker runs replaces the first,
        /// so an account set in between is never logged in.
        /// </summary>
        public void SetLoginData(LoginData loginData)
        {
            lock (lockObject)
            {
                this.loginData = loginData;
            }
        }

        public void PerformLogin()
        {
            LoginData data;
            // The reference is copied under the lock and the login runs outside it, so
            // SetLoginData callers never wait for the network.
            lock (lockObject)
            {
                data = this.loginData;
            }

            // Nothing to do until SetLoginData has been given non-null data.
            if (data == null)
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG_LOG, "TormeraEvents.PerformLogin - no login data");
                return;
            }

            try
            {
                // every login opens a new xmpp connection: close the current one first
                if (eventsConnection.IsLoggedIn())
                {
                    eventsConnection.Logout();
                }

                eventsConnection.Login(data, tormeraUuid);
            }
            catch (ThreadInterruptedException)
            {
                throw;      // the worker thread is being stopped
            }
            catch (Exception ex)
            {
                // Any other failure is only logged and not retried here; a new attempt needs
                // another PerformLogin call.
                Logger.Instance().WriteLog(LogLevels.ERROR_LOG, String.Format("TormeraEvents.PerformLogin - {0} failed: {1}", data, ex));
            }
        }
    }
}
