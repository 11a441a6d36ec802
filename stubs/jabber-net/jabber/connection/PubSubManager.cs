// Stands in for jabber-net's jabber.connection.PubSubManager: XEP-0060 pubsub over a JabberClient.
// Hands out one PubSubNode per (service, node), asks the service for this user's subscriptions and
// passes item notifications (<message><event><items node><item/>) to the node they belong to.
using System;
using System.Collections.Generic;
using System.Xml;
using bedrock;
using jabber.client;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.connection
{
    public class PubSubManager
    {
        private readonly Dictionary<string, PubSubNode> nodes = new Dictionary<string, PubSubNode>();
        private JabberClient stream;

        public event ExceptionHandler OnError;

        /// <summary>The connection the requests go over and the notifications come from.</summary>
        public JabberClient Stream
        {
            get { return stream; }
            set
            {
                if (stream != null)
                {
                    stream.OnMessage -= OnMessage;
                }
                stream = value;
                if (stream != null)
                {
                    stream.OnMessage += OnMessage;
                }
            }
        }

        /// <summary>
        /// The node object for a node of a pubsub service (the same object for the same names).
        /// The node is not asked for existing items (maxItems is not used).
        /// </summary>
        public PubSubNode GetNode(string service, string node, int maxItems)
        {
            lock (nodes)
            {
                PubSubNode pubSubNode;
                if (!nodes.TryGetValue(Key(service, node), out pubSubNode))
                {
                    pubSubNode = new PubSubNode(this, service, node);
                    nodes.Add(Key(service, node), pubSubNode);
                }
                return pubSubNode;
            }
        }

        /// <summary>
        /// Asks the service for this user's subscriptions (of one node, or all when node is null).
        /// callback gets the reply, result or error; OnError tells when the request could not be made.
        /// </summary>
        public void GetSubscriptions(IqCB callback, object state, string node, string service)
        {
            StanzaDocument doc = new StanzaDocument();
            XmlElement iq = doc.CreateIq("get", service);
            XmlElement pubsub = (XmlElement)iq.AppendChild(doc.CreateElement("pubsub", StanzaDocument.NS_PUBSUB));
            XmlElement subscriptions = (XmlElement)pubsub.AppendChild(doc.CreateElement("subscriptions", StanzaDocument.NS_PUBSUB));
            if (node != null)
            {
                subscriptions.SetAttribute("node", node);
            }
            SendIq(iq, delegate(IQ reply) { callback(this, reply, state); }, RaiseError);
        }

        internal void SendIq(XmlElement iq, Action<IQ> reply, Action<Exception> fail)
        {
            JabberClient client = stream;
            if (client == null)
            {
                fail(new InvalidOperationException("PubSubManager.Stream is not set"));
                return;
            }
            client.SendIq(iq, reply, fail);
        }

        /// <summary>The full JID of the connection (subscriptions are made for it).</summary>
        internal string Jid
        {
            get { return (stream == null) ? null : stream.FullJid; }
        }

        private void RaiseError(Exception ex)
        {
            ExceptionHandler handler = OnError;
            if (handler != null)
            {
                handler(this, ex);
            }
        }

        private void OnMessage(XmlElement message)
        {
            XmlElement pubsubEvent = message["event", StanzaDocument.NS_PUBSUB_EVENT];
            if (pubsubEvent == null)
            {
                return;
            }
            string service = message.GetAttribute("from");
            foreach (XmlNode child in pubsubEvent.ChildNodes)
            {
                XmlElement items = child as XmlElement;
                if (items == null || items.LocalName != "items" || items.NamespaceURI != StanzaDocument.NS_PUBSUB_EVENT)
                {
                    continue;
                }
                PubSubNode node;
                lock (nodes)
                {
                    nodes.TryGetValue(Key(service, items.GetAttribute("node")), out node);
                }
                if (node == null)
                {
                    continue;
                }
                foreach (XmlNode itemNode in items.ChildNodes)
                {
                    PubSubItem item = itemNode as PubSubItem;
                    if (item != null)
                    {
                        node.RaiseItemAdd(item);
                    }
                }
            }
        }

        private static string Key(string service, string node)
        {
            return service + "\n" + node;
        }
    }
}
