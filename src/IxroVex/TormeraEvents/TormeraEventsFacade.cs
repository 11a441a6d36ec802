using System;
using System.Collections.Generic;
using System.Xml;
using BelsaTra.Utils;
using ManagedInterfaces;

namespace IxroVex.TormeraEvents
{
    /// <summary>
    /// Owner of the XMPP push layer: keeps the events connection logged in with the current
    /// Tormera account (again after every account change), subscribes the stream nodes it is
    /// asked for and raises the event matching each incoming pubsub item.
    /// Events are raised on the XMPP reader thread; subscribers marshal themselves.
    /// </summary>
    public class TormeraEventsFacade : ITormeraAccountChangesListener
    {
        private const string StreamNodePrefix = "/stream_";
        private const string UserNodePrefix = "/user_";

        /// <summary>
        /// The instance is created by the static initializer. Only Start and Stop decide when the
        /// connection is in use.
        /// </summary>
        private static readonly TormeraEventsFacade instance = new TormeraEventsFacade();

        private readonly TormeraEventsConnection eventsConnection;
        private readonly TormeraEventsWorkQueue workQueue;

        private readonly object lockObject;
        /// <summary>
        /// This also serves as the started flag: non-null means started. Every method reads it
        /// under lockObject.
        /// </summary>
        private ITormeraLogin tormeraLogin;         // null while stopped
        private string regularXmppServer;
        private string anonXmppServer;
        private List<int> subscribedStreams;        // last requested streams, subscribed again on Start

        public event TormeraEventDelegate TormeraSyncCollectionChangedEvent;
        public event TormeraEventDelegate MusicCollectionChangedEvent;
        public event TormeraEventDelegate RadioTrackChangedEvent;

        public static TormeraEventsFacade Instance
        {
            get { return instance; }
        }

        private TormeraEventsFacade()
        {
            // The item callback is wired at construction. An item that arrives before anyone
            // subscribes is passed to Raise and dropped there.
            this.eventsConnection = new TormeraEventsConnection(OnNodeItem);
            this.workQueue = new TormeraEventsWorkQueue(eventsConnection);
            this.lockObject = new object();
            this.tormeraLogin = null;
            this.subscribedStreams = new List<int>();
        }

        /// <summary>
        /// Logs in with the current account of tormeraLogin (resource = tormeraUuid) and follows its account changes.
        /// Anonymous accounts log in on anonXmppServer, the others on regularXmppServer; pubsub service is "pubsub." + regularXmppServer.
        /// </summary>
        public void Start(ITormeraLogin tormeraLogin, string tormeraUuid, string regularXmppServer, string anonXmppServer)
        {
            lock (lockObject)
            {
                if (this.tormeraLogin != null)
                {
                    Logger.Instance().WriteLog(LogLevels.DEBUG_LOG, "TormeraEventsFacade.Start - already started");
                    return;
                }

                this.regularXmppServer = regularXmppServer;
                this.anonXmppServer = anonXmppServer;
                // The first login uses the account that is current at Start. Later accounts arrive
                // through onAccountChanged.
                workQueue.StartOperations(tormeraUuid, new LoginData(tormeraLogin.getCurrentAccount(), regularXmppServer, anonXmppServer));
                // Streams requested while stopped are sent here, so SubscribeStreams may be called
                // before Start.
                if (subscribedStreams.Count > 0)
                {
                    workQueue.TriggerSubscribeStreams(subscribedStreams);
                }
                // This is set only after the queue has been started, and inside the same lock, so
                // no trigger reaches a queue that is not running.
                this.tormeraLogin = tormeraLogin;
            }

            // Registration happens after tormeraLogin is set, so every account change from now on
            // is forwarded to the queue.
            tormeraLogin.RegisterAccountChangesListener(this);
        }

        /// <summary>Stops following account changes, ends the worker thread and logs out.</summary>
        public void Stop()
        {
            ITormeraLogin login;
            lock (lockObject)
            {
                login = this.tormeraLogin;
                if (login == null)
                {
                    return;
                }
                // This is cleared before the queue stops, so triggers from other threads, which
                // need the lock, already see the facade as stopped.
                this.tormeraLogin = null;
                workQueue.StopOperations();
            }

            // An account change that arrives between the lock and this call finds tormeraLogin
            // null and is ignored.
            login.UnregisterAccountChangesListener(this);
        }

        public void SubscribeStreams(List<int> streamIds)
        {
            lock (lockObject)
            {
                // The list is copied so that later changes by the caller do not alter what the
                // next Start sends.
                subscribedStreams = new List<int>(streamIds);
                if (tormeraLogin != null)
                {
                    workQueue.TriggerSubscribeStreams(subscribedStreams);
                }
            }
        }

        public void UnsubscribeAllRadioNodes()
        {
            lock (lockObject)
            {
                // The list is cleared as well, so a later Start does not subscribe the old streams
                // again.
                subscribedStreams = new List<int>();
                if (tormeraLogin != null)
                {
                    workQueue.TriggerUnsubscribeAll();
                }
            }
        }

        void ITormeraAccountChangesListener.onAccountChanged(ITormeraLoginAccount account, bool keepSyncData)
        {
            lock (lockObject)
            {
                if (tormeraLogin != null)
                {
                    // The server names come from the last Start. keepSyncData has no effect on the
                    // login.
                    workQueue.TriggerLogin(new LoginData(account, regularXmppServer, anonXmppServer));
                }
            }
        }

        private void OnNodeItem(string nodeName, XmlElement itemContents)
        {
            // An item without a node name or without contents is dropped without logging.
            if (nodeName == null || itemContents == null)
            {
                return;
            }

            // The order of checks matters. Stream nodes are tested first. A user-node item with a
            // collectionid element counts as a sync change even if it also has dev and changes.
            if (nodeName.StartsWith(StreamNodePrefix))
            {
                // payload text = id of the stream whose track changed
                Raise(RadioTrackChangedEvent, "RadioTrackChangedEvent", itemContents);
            }
            else if (nodeName.StartsWith(UserNodePrefix) && itemContents["collectionid"] != null)
            {
                Raise(TormeraSyncCollectionChangedEvent, "TormeraSyncCollectionChangedEvent", itemContents);
            }
            else if (nodeName.StartsWith(UserNodePrefix) && itemContents["dev"] != null && itemContents["changes"] != null)
            {
                Raise(MusicCollectionChangedEvent, "MusicCollectionChangedEvent", itemContents);
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.DEBUG_LOG, String.Format("TormeraEventsFacade - item ignored: node={0}, payload={1}", nodeName, itemContents.OuterXml));
            }
        }

        // each subscriber on its own: a failing one must not keep the item from the others
        private static void Raise(TormeraEventDelegate handlers, string eventName, XmlElement payload)
        {
            // Null when the event has no subscribers.
            if (handlers == null)
            {
                return;
            }

            // GetInvocationList returns a snapshot, so handlers added or removed during raising do
            // not affect this item.
            foreach (TormeraEventDelegate handler in handlers.GetInvocationList())
            {
                try
                {
                    handler(payload);
                }
                catch (Exception ex)
                {
                    Logger.Instance().WriteLog(LogLevels.ERROR_LOG, String.Format("TormeraEventsFacade.{0} - subscriber failed: {1}", eventName, ex));
                }
            }
        }
    }
}
