/*
 * Tracks pub-sub node subscriptions and starts subscribe and unsubscribe operations without
 * blocking, reconciling the outcome when their callbacks arrive. The lock on nodeSubscriptions
 * guards the map together with the three tracking sets. A subscribe marks its node busy and starts
 * a NodeSubscriber; onSubscribeFinished then records the subscription, or unsubscribes it at once
 * if an unsubscribe was requested in the meantime. An unsubscribe by name removes the recorded
 * subscription and starts a NodeUnsubscriber, or defers itself while a subscribe is still pending.
 * WaitOperations polls the busy sets until they are empty or 10 seconds pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using jabber.connection;
using jabber.protocol.client;
using BelsaTra.Utils;

namespace JabberNetWrapper
{
    public class SubscriptionsManager
    {
        /// <summary>
        /// The upper bound, 10,000 ms, for WaitOperations.
        /// </summary>
        private const int WAIT_TIMEOUT_MS = 10 * 1000;

        // Currently subscribed nodes, and described Subscriptions
        private readonly Dictionary<string, Subscription> nodeSubscriptions = new Dictionary<string, Subscription>();

        /* Keep track of nodes/subscriptions which are currently being (un)subscribed.
         * Prevents double operations triggering when a PubSub event is received from multiple client.. */
        private readonly HashSet<string> busySubscribing = new HashSet<string>();
        /// <summary>
        /// Nodes whose unsubscribe was requested while their subscribe was still in flight.
        /// onSubscribeFinished consumes these entries, and a new TriggerSubscribe clears them.
        /// </summary>
        private readonly HashSet<string> subNodesToUnsubscribe = new HashSet<string>();
        /// <summary>
        /// Keyed by subscription rather than node name, because an old subscription and its
        /// replacement for the same node can both be torn down.
        /// </summary>
        private readonly HashSet<Subscription> busyUnsubscribing = new HashSet<Subscription>();

        private readonly string pubSubService;
        private readonly PubSubManager pubSubMgr;
        private readonly XmppConnection xmppConnection;

        public SubscriptionsManager(string pubSubService, PubSubManager pubSubMgr, XmppConnection xmppConnection)
        {
            this.pubSubService = pubSubService;
            this.pubSubMgr = pubSubMgr;

            this.xmppConnection = xmppConnection;
        }


        /// <summary>
        /// Subscribe to a collection of nodes, in a non-blocking fashion.
        /// </summary>
        public void Subscribe(ICollection<string> nodeNames)
        {
            // Each node is handled on its own; while the connection is logged out, each request is
            // only logged and dropped.
            foreach (var nodeName in nodeNames)
                TriggerSubscribe(nodeName);
        }

        public void Subscribe(params string[] nodeNames)
        {
            foreach (var nodeName in nodeNames)
                TriggerSubscribe(nodeName);
        }


        /// <summary>
        /// Unsubscribe from a collection of nodes, in a non-blocking fashion.
        /// </summary>
        public void Unsubscribe(ICollection<string> nodeNames)
        {
            foreach (var nodeName in nodeNames)
                TriggerUnsubscribe(nodeName);
        }

        public void Unsubscribe(params string[] nodeNames)
        {
            foreach (var nodeName in nodeNames)
                TriggerUnsubscribe(nodeName);
        }

        /// <summary>
        /// Unsubscribes these objects directly and leaves the nodeSubscriptions map untouched, so
        /// any map entries for them remain.
        /// </summary>
        public void Unsubscribe(ICollection<Subscription> subscriptions)
        {
            foreach (var sub in subscriptions)
                TriggerUnsubscribe(sub);
        }

        /// <summary>
        /// Counts only completed subscriptions; a subscribe still in flight reports false.
        /// </summary>
        public bool IsNodeSubscribed(string nodeName)
        {
            lock (nodeSubscriptions)
                return nodeSubscriptions.ContainsKey(nodeName);
        }


        public HashSet<string> GetSubscribedNodes()
        {
            // Returns a copy, so the caller can iterate it without holding the lock.
            lock (nodeSubscriptions)
                return new HashSet<string>(nodeSubscriptions.Keys);
        }


        /// <summary>
        /// Wait until all on-gong subscribe and unsubscribe operations are finished, or a wait timeout is triggered.
        /// </summary>
        public void WaitOperations()
        {
            // The elapsed time comes from subtracting tick counts, which stays correct across a
            // TickCount wrap.
            int startTick = Environment.TickCount;

            while (Environment.TickCount - startTick < WAIT_TIMEOUT_MS)
            {
                int numSubscribing, numUnsubscribing;
                lock (nodeSubscriptions)
                {
                    numSubscribing = busySubscribing.Count;
                    numUnsubscribing = busyUnsubscribing.Count;
                }

                // Deferred unsubscribes are covered by this check, because their node stays in
                // busySubscribing until its subscribe finishes.
                if (numSubscribing == 0 && numUnsubscribing == 0)
                {
                    Logger.Instance().WriteLog(LogLevels.DEBUG, string.Format("WaitOperations() finished, duration = {0} ms.", System.Environment.TickCount - startTick));
                    return;
                }

                // The lock is not held while sleeping, so callbacks can drain the sets between
                // polls.
                Thread.Sleep(10);
            }

            Logger.Instance().WriteLog(LogLevels.VERBOSE, "WaitOperations() timed out !");
        }


        //////////////////////////////////////////////////////////////////////////////////////////


        private void TriggerSubscribe(string nodeName)
        {
            // The request is not queued; a caller must call again after logging in.
            if (!xmppConnection.IsLoggedIn)
            {
                Logger.Instance().WriteLog(LogLevels.VERBOSE, string.Format("TriggerSubscribe - node={0} => XMPP connection is DISCONNECTED!", nodeName));
                return;
            }

            bool isSubscribed = false, isBusySubscribing = false, okToSubscribe = false;

            lock (nodeSubscriptions)
            {
                // A fresh subscribe cancels a deferred unsubscribe, so the result of an in-flight
                // subscribe is kept.
                subNodesToUnsubscribe.Remove(nodeName);             // Cancel unsub

                isSubscribed = nodeSubscriptions.ContainsKey(nodeName);
                isBusySubscribing = busySubscribing.Contains(nodeName);
                // A repeated call while a subscribe is pending, or once the node is subscribed,
                // does nothing.
                okToSubscribe = (!isSubscribed && !isBusySubscribing);
                if (okToSubscribe)
                    busySubscribing.Add(nodeName);
            }

            Logger.Instance().WriteLog(LogLevels.TRACE, string.Format("TriggerSubscribe - node={0}, subscribed={1}, busySub={2} => okToSub={3}", nodeName, isSubscribed, isBusySubscribing, okToSubscribe));

            // Trigger subscribing
            if (okToSubscribe)
            {
                var pubSubNode = pubSubMgr.GetNode(pubSubService, nodeName, 10);

                var callback = new NodeOperationFinished(onSubscribeFinished);
                var subscriber = new NodeSubscriber(pubSubNode, callback);
                // Returns immediately; onSubscribeFinished is invoked later with the outcome.
                subscriber.TriggerOperation();              // Non-blocking
            }
        }

        private void TriggerUnsubscribe(string nodeName)
        {
            if (!xmppConnection.IsLoggedIn)
            {
                Logger.Instance().WriteLog(LogLevels.VERBOSE, string.Format("TriggerUnsubscribe - node={0} => XMPP connection is DISCONNECTED!", nodeName));
                return;
            }

            bool isSubscribed = false, isBusySubscribing = false;
            Subscription sub = null;

            lock (nodeSubscriptions)
            {
                isSubscribed = nodeSubscriptions.ContainsKey(nodeName);
                if (isSubscribed)
                {
                    sub = nodeSubscriptions[nodeName];
                    // Removing the entry first makes IsNodeSubscribed return false before the
                    // server confirms the unsubscribe.
                    nodeSubscriptions.Remove(nodeName);
                }

                isBusySubscribing = busySubscribing.Contains(nodeName);
                // While a subscribe is pending there is no subscription to remove yet, so the
                // request is recorded for onSubscribeFinished.
                if (isBusySubscribing)
                    subNodesToUnsubscribe.Add(nodeName);                        // To be processed after sub finishes
                else
                    subNodesToUnsubscribe.Remove(nodeName);                     // Doesn't hurt to be defensive..

            }
            Logger.Instance().WriteLog(LogLevels.TRACE, string.Format("TriggerUnsubscribe - node={0}, subscribed={1}, busySub={2} => sub={3}", nodeName, isSubscribed, isBusySubscribing, sub));

            // Called outside the lock; the overload takes the lock itself only to record the busy
            // entry.
            if (sub != null)
                TriggerUnsubscribe(sub);
        }

        private void TriggerUnsubscribe(Subscription sub)
        {
            if (sub == null)
            {
                Logger.Instance().WriteLog(LogLevels.ERROR, "TriggerUnsubscribe - subscription is NULL!");
                return;
            }

            if (!xmppConnection.IsLoggedIn)
            {
                Logger.Instance().WriteLog(LogLevels.VERBOSE, string.Format("TriggerUnsubscribe - sub={0} => XMPP connection is DISCONNECTED!", sub.ToString()));
                return;
            }

            Logger.Instance().WriteLog(LogLevels.TRACE, string.Format("TriggerUnsubscribe - sub={0}", sub.ToString()));

            var pubSubNode = pubSubMgr.GetNode(pubSubService, sub.NodeName, 10);
            var callback = new NodeOperationFinished(onUnsubscribeFinished);
            var unsubscriber = new NodeUnsubscriber(pubSubNode, sub, callback);

            lock (nodeSubscriptions)
            {
                // Added before the operation starts, so a fast callback cannot remove the entry
                // before it exists.
                busyUnsubscribing.Add(sub);       // Keep track to be able to WaitOperations()
            }

            unsubscriber.TriggerOperation();    // Non-blocking
        }


        private void onSubscribeFinished(string nodeName, bool wasSuccessful, Subscription sub)
        {
            lock (nodeSubscriptions)
            {
                // Cleared before branching so that later subscribes of this node are accepted
                // again.
                busySubscribing.Remove(nodeName);                          // Allow future (un)subscribes of this node

                if (wasSuccessful && (sub != null))
                {
                    if (subNodesToUnsubscribe.Contains(nodeName))           // Scheduled for unsub while pending ?
                    {
                        Logger.Instance().WriteLog(LogLevels.TRACE, string.Format("onSubscribeFinished - successful, but must unsubscribe: node={0}, sub={1}", nodeName, sub.ToString()));
                        subNodesToUnsubscribe.Remove(nodeName);
                        // This runs while the lock is held. The nested lock in TriggerUnsubscribe
                        // succeeds because Monitor locks are reentrant on the same thread.
                        TriggerUnsubscribe(sub);
                    }
                    else if (nodeSubscriptions.ContainsKey(nodeName))       // Already have a sub ?
                    {
                        var existingSub = nodeSubscriptions[nodeName];
                        // The newer subscription is kept and the older one is torn down.
                        nodeSubscriptions[nodeName] = sub;
                        Logger.Instance().WriteLog(LogLevels.ERROR, string.Format("onSubscribeFinished - successful, but old sub already exists: node={0}, old={1}, new={2}", nodeName, existingSub.ToString(), sub.ToString()));
                        TriggerUnsubscribe(existingSub);
                    }
                    else
                    {
                        nodeSubscriptions[nodeName] = sub;
                        Logger.Instance().WriteLog(LogLevels.TRACE, string.Format("onSubscribeFinished - subscribe successful: node={0}, sub={1}", nodeName, sub.ToString()));
                    }
                }
                else
                    Logger.Instance().WriteLog(LogLevels.WARNING, string.Format("onSubscribeFinished - subscription failed for node={0}", nodeName));
            }
        }

        private void onUnsubscribeFinished(string nodeName, bool wasSuccessful, Subscription sub)
        {
            lock (nodeSubscriptions)
            {
                // Removed whether or not the operation succeeded; a failed unsubscribe is only
                // logged and never retried.
                busyUnsubscribing.Remove(sub);
            }

            if (wasSuccessful)
                Logger.Instance().WriteLog(LogLevels.TRACE, string.Format("onUnsubscribeFinished - unsubscribe successful: node={0}, sub={1}", nodeName, sub));
            else
                Logger.Instance().WriteLog(LogLevels.ERROR, string.Format("onUnsubscribeFinished - FAILED to unsubscribe: node={0}, sub={1}", nodeName, sub));
        }
    }
}
