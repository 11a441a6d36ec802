/*
 * Adds XMPP publish-subscribe operations to an XmppConnection: checking, creating and publishing
 * to nodes, reading subscriptions and managing item listeners. Each node call fetches the node
 * object from a PubSubManager bound to the client stream, starts the operation and waits on a sync
 * listener for the server's result. Subscriptions and listeners are handled by helper managers
 * that logout shuts down before the base logout runs.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using BelsaTra.Utils;

using jabber;
using jabber.client;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace JabberNetWrapper
{
    public class PubSubXmppConnection : XmppConnection
    {
        public PubSubXmppConnection(String serverHost, int serverPort, String pubSubSvc) : base(serverHost, serverPort)
        {
            // Without an explicit service the host gets a "pubsub." prefix, e.g. "chat.example"
            // becomes "pubsub.chat.example".
            pubSubService = (pubSubSvc == null) ? ("pubsub." + serverHost) : (pubSubSvc);
            pubSubMgr = new PubSubManager();
            // Binds the manager to the client stream, so that node requests go over this
            // connection.
            pubSubMgr.Stream = jClient;
            listenersManager = new PubSubListenersManager();
            subscriptionsManager = new SubscriptionsManager(pubSubService, pubSubMgr, this);
        }

        public PubSubXmppConnection(String serverHost, int serverPort) : this(serverHost, serverPort, null)
        {
        }

        /// <summary>
        /// Pending subscription operations are awaited before listeners are removed and the base
        /// logs out, so that they can finish on a live connection.
        /// </summary>
        public override void Logout()
        {
            // wait for pending subscriptions operations
            subscriptionsManager.WaitOperations();

            // remove all listeners
            listenersManager.RemoveAll();

            base.Logout();
        }
        /// <summary>
        /// A configure request is used as an existence probe: a successful result is read as "node
        /// exists".
        /// </summary>
        public bool HasNode(String nodeName)
        {
            PubSubNode node = pubSubMgr.GetNode(pubSubService, nodeName, 10);
            using (NodeSyncListener listener = new NodeSyncListener(node))
            {
                node.Configure(listener.IqCallback, null);
                return listener.WaitOperation();
            }
        }
        /// <summary>
        /// Returns true right away if the node already exists; otherwise it reports whether
        /// creation succeeded.
        /// </summary>
        public bool CreateNode(String nodeName)
        {
            if (HasNode(nodeName))
            {
                return true;
            }
            PubSubNode node = pubSubMgr.GetNode(pubSubService, nodeName, 10);
            using (NodeSyncListener listener = new NodeSyncListener(node))
            {
                node.Create();
                return listener.WaitOperation();
            }
        }
        
        /// <summary>
        /// The payload is built in the client's XmlDocument so that it can go into outgoing
        /// stanzas. A null payload publishes nothing, and the item id is null.
        /// </summary>
        public bool PublishToNode(String nodeName, PayloadBuilder payloadBuilder, params object[] args)
        {
            XmlElement payload = payloadBuilder.BuildPayload(jClient.Document, args);
            if (payload == null)
            {
                return false;
            }

            PubSubNode node = pubSubMgr.GetNode(pubSubService, nodeName, 10);
            using (NodeSyncListener listener = new NodeSyncListener(node))
            {
                node.PublishItem(null, payload);
                return listener.WaitOperation();
            }
        }
        
        public SubscriptionsManager Subscriber { get { return subscriptionsManager; } }

        /// <summary>
        /// Returns null when the wait fails or the reply lacks the pubsub or subscriptions element,
        /// and an empty list when nothing matches. A null nodeName keeps subscriptions on all
        /// nodes.
        /// </summary>
        public List<Subscription> GetNodeSubscriptions(String nodeName)
        {
            // GetSubscriptions for a node downloaded subscriptions for all nodes too!!!
            // need to filter, just for the specified node

            using (PubSubManagerSyncListener pubSubManagerListsner = new PubSubManagerSyncListener(pubSubMgr))
            {
                // call get subscriptions
                pubSubMgr.GetSubscriptions(pubSubManagerListsner.IqCallback, null, nodeName, pubSubService);

                // wait for the result
                bool waitResult = pubSubManagerListsner.WaitOperation();
                if (!waitResult)
                {
                    return null;
                }

                // check result
                if (pubSubManagerListsner.LastIq == null)
                {
                    return null;
                }
                PubSub retValue = pubSubManagerListsner.LastIq.Query as PubSub;
                if (retValue == null)
                {
                    return null;
                }

                // retrieve subscriptions element
                XmlElement subscriptionsElem = retValue["subscriptions"];
                if (subscriptionsElem == null)
                {
                    return null;
                }

                List<Subscription> subscriptionsList = new List<Subscription>();
                foreach (XmlNode subElemNode in subscriptionsElem.ChildNodes)
                {
                    // retrieve elemnt for subscription
                    if (subElemNode == null || !(subElemNode is XmlElement))
                    {
                        continue;
                    }
                    XmlElement subscriptionElem = subElemNode as XmlElement;

                    // filter by subscribed state
                    String subscriptonState = subscriptionElem.GetAttribute("subscription");
                    Subscription sub = Subscription.FromSubscriptionElement(subscriptionElem);

                    // Only the "subscribed" state is kept; a missing attribute reads as an empty
                    // string and is skipped.
                    if (sub == null || subscriptonState == null || subscriptonState.CompareTo("subscribed") != 0)
                    {
                        continue;
                    }

                    // filter by node, add in array
                    if (nodeName != null && sub.NodeName != nodeName)
                    {
                        continue;
                    }
                    subscriptionsList.Add(sub);
                }
                // return
                return subscriptionsList;
            }
        }


        /// <summary>
        /// Delegates with a null node name, which turns off the node filter.
        /// </summary>
        public List<Subscription> GetAllSubscriptions()
        {
            return GetNodeSubscriptions(null);
        }


        /// <summary>
        /// Listeners are registered per node object fetched from the manager for this service.
        /// </summary>
        public void AddListener(String nodeName, NodeItemListener listener)
        {
            PubSubNode node = pubSubMgr.GetNode(pubSubService, nodeName, 10);
            listenersManager.AddListener(node, listener);
        }
        public void RemoveListener(String nodeName, NodeItemListener listener)
        {
            PubSubNode node = pubSubMgr.GetNode(pubSubService, nodeName, 10);
            listenersManager.RemoveListener(node, listener);
        }
        public void RemoveAllListeners()
        {
            listenersManager.RemoveAll();
        }

        private readonly String pubSubService;
        private readonly PubSubManager pubSubMgr;
        private readonly PubSubListenersManager listenersManager;
        private readonly SubscriptionsManager subscriptionsManager;
    }
}
