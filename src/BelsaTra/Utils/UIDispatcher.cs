using System;
using System.Windows.Threading;

namespace BelsaTra.Utils
{
    /// <summary>
    /// The Dispatcher of the main (UI) thread. The host hands it in once, from the main thread,
    /// before any component starts; worker threads use it to run code on the UI thread.
    /// </summary>
    public static class UIDispatcher
    {
        private static Dispatcher dispatcher;

        /// <summary>
        /// Sets the main thread's Dispatcher (called by the host at start-up).
        /// </summary>
        public static void Init(Dispatcher uiDispatcher)
        {
            if (uiDispatcher == null)
            {
                throw new ArgumentNullException("uiDispatcher");
            }
            dispatcher = uiDispatcher;
        }

        public static Dispatcher Dispatcher
        {
            get
            {
                Dispatcher uiDispatcher = dispatcher;
                if (uiDispatcher == null)
                {
                    throw new InvalidOperationException("UIDispatcher.Init has not been called: the UI thread's Dispatcher is unknown");
                }
                return uiDispatcher;
            }
        }

        /// <summary>
        /// Queues the action on the UI thread and returns at once.
        /// </summary>
        public static void BeginInvoke(Action action)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
