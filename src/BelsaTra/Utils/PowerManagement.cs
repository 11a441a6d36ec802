using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace BelsaTra.Utils
{
    /// <summary>
    /// Keeps the computer from going to sleep while any requester (a player, running recordings, ...)
    /// asks for it. On Windows the system idle timer is reset periodically through
    /// SetThreadExecutionState; other systems have no such call, the requester set is kept all the same.
    /// </summary>
    public class PowerManagement
    {
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;

        // well below the shortest sleep timeout Windows offers (1 minute)
        private static readonly TimeSpan KeepAwakeInterval = TimeSpan.FromSeconds(30);

        private static readonly PowerManagement instance = new PowerManagement();

        private readonly HashSet<string> requesters = new HashSet<string>();
        private readonly bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        private Timer keepAwakeTimer;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        private PowerManagement()
        {
        }

        public static PowerManagement Instance
        {
            get { return instance; }
        }

        public void preventSleep(bool prevent, string requesterId)
        {
            lock (requesters)
            {
                bool changed = prevent ? requesters.Add(requesterId) : requesters.Remove(requesterId);
                if (!changed)
                {
                    return;
                }

                Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format("PowerManagement: {0} {1} sleep prevention ({2} requester(s))",
                    requesterId, prevent ? "requests" : "releases", requesters.Count));

                if (requesters.Count > 0 && keepAwakeTimer == null && isWindows)
                {
                    keepAwakeTimer = new Timer(KeepAwake, null, TimeSpan.Zero, KeepAwakeInterval);
                }
                else if (requesters.Count == 0 && keepAwakeTimer != null)
                {
                    keepAwakeTimer.Dispose();
                    keepAwakeTimer = null;
                }
            }
        }

        private void KeepAwake(object state)
        {
            try
            {
                // resets the system idle timer once (no ES_CONTINUOUS: that would bind the state to this pool thread)
                SetThreadExecutionState(ES_SYSTEM_REQUIRED);
            }
            catch (Exception ex)
            {
                Logger.Instance().WriteLog(LogLevels.WARNING, "PowerManagement: SetThreadExecutionState failed: " + ex.Message);
            }
        }
    }
}
