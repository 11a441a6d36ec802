using System;
using System.Collections.Generic;
using System.Threading;
using BelsaTra.Utils;

namespace IxroVex.TormeraEvents
{
    /// <summary>
    /// Subscribe work of the TormeraEventsWorkQueue: the wanted node set is set from any thread,
    /// the worker thread makes the connection's subscriptions match the latest set.
    /// </summary>
    internal class SubscribeOperation
    {
        private readonly TormeraEventsConnection eventsConnection;

        private readonly object lockObject;
        private List<string> subscribedNodes;

        public SubscribeOperation(TormeraEventsConnection eventsConnection)
        {
            this.eventsConnection = eventsConnection;
            this.lockObject = new object();
            this.subscribedNodes = new List<string>();
        }

        /// <summary>
        /// The caller's list is copied before the lock, so later changes the caller makes to it do
        /// not reach the worker. A null list throws here.
        /// </summary>
        public void SetSubscribedNodes(List<string> nodeNames)
        {
            List<string> copy = new List<string>(nodeNames);
            lock (lockObject)
            {
                this.subscribedNodes = copy;
            }
        }

        public void PerformSubscribe()
        {
            List<string> nodes;
            lock (lockObject)
            {
                // The worker gets its own copy, so SetSubscribedNodes cannot swap or change the
                // list while the connection works with it.
                nodes = new List<string>(this.subscribedNodes);
            }

            try
            {
                eventsConnection.SetSubscribedNodes(nodes);
            }
            catch (ThreadInterruptedException)
            {
                throw;      // the worker thread is being stopped
            }
            catch (Exception ex)
            {
                // Failure is only logged and not retried; a later PerformSubscribe applies the
                // latest set again.
                Logger.Instance().WriteLog(LogLevels.ERROR_LOG, String.Format("TormeraEvents.PerformSubscribe - {0} nodes failed: {1}", nodes.Count, ex));
            }
        }
    }
}
