/*
 * Holds a list of state-change listeners and calls each one's activity or processing callback on
 * the thread that raises the notification. Adding and copying the list happen under a lock; the
 * callbacks run outside it.
 */
using System;
using System.Collections.Generic;

namespace SolneTor
{
    /// <summary>
    /// keeps the listeners of an item's activity (download / record) and processing state and notifies them
    /// </summary>
    public class ActivityNotifier
    {
        public interface IStateChangeListener
        {
            void OnActivityStateChanged();
            void OnProcessingStateChanged();
        }

        private List<IStateChangeListener> listeners = new List<IStateChangeListener>();

        public void AddListener(IStateChangeListener listener)
        {
            lock (listeners)
            {
                // Adding the same listener twice has no effect, so it is called once per
                // notification.
                if (!listeners.Contains(listener))
                {
                    listeners.Add(listener);
                }
            }
        }

        public void NotifyActivityStateChanged()
        {
            foreach (IStateChangeListener listener in getListeners())
            {
                listener.OnActivityStateChanged();
            }
        }

        public void NotifyProcessingStateChanged()
        {
            foreach (IStateChangeListener listener in getListeners())
            {
                listener.OnProcessingStateChanged();
            }
        }

        /// <summary>
        /// A copy taken under the lock, so a listener added during a notification neither breaks
        /// the loop nor is called in it.
        /// </summary>
        private IStateChangeListener[] getListeners()
        {
            lock (listeners)
            {
                return listeners.ToArray();
            }
        }
    }
}
