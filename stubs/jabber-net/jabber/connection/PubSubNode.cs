// Stands in for jabber-net's jabber.connection.PubSubNode: one node of a XEP-0060 pubsub service.
// Requests with a callback give it every reply (result or error); Create and PublishItem report
// through OnCreate / OnItemPublished / OnError. OnItemAdd gets the items the service notifies.
using System;
using System.Xml;
using bedrock;
using jabber.protocol;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.connection
{
    /// <summary>
    /// Each request is an IQ addressed to the service and sent through the manager's SendIq. When a
    /// request cannot be sent, RaiseError reports it on this node's OnError.
    /// </summary>
    public class PubSubNode
    {
        private readonly PubSubManager manager;
        private readonly string service;
        private readonly string node;

        public event ItemCB OnItemAdd;
        public event ItemCB OnItemPublished;
        public event ExceptionHandler OnError;
        public event NodeHandler OnCreate;

        internal PubSubNode(PubSubManager manager, string service, string node)
        {
            this.manager = manager;
            this.service = service;
            this.node = node;
        }

        public string Node
        {
            get { return node; }
        }

        /// <summary>Creates the node; OnCreate on success, OnError otherwise.</summary>
        public void Create()
        {
            StanzaDocument doc = new StanzaDocument();
            XmlElement iq = doc.CreateIq("set", service);
            XmlElement pubsub = (XmlElement)iq.AppendChild(doc.CreateElement("pubsub", StanzaDocument.NS_PUBSUB));
            ((XmlElement)pubsub.AppendChild(doc.CreateElement("create", StanzaDocument.NS_PUBSUB))).SetAttribute("node", node);
            manager.SendIq(iq, delegate(IQ reply)
            {
                if (reply.Type != IQType.result)
                {
                    RaiseError(new Exception("Creating pubsub node " + node + " failed: " + StanzaDocument.ErrorCondition(reply)));
                    return;
                }
                NodeHandler handler = OnCreate;
                if (handler != null)
                {
                    handler(this);
                }
            }, RaiseError);
        }

        /// <summary>Publishes payload as an item (id null: the service chooses); OnItemPublished on success, OnError otherwise.</summary>
        public void PublishItem(string id, XmlElement payload)
        {
            StanzaDocument doc = new StanzaDocument();
            XmlElement iq = doc.CreateIq("set", service);
            XmlElement pubsub = (XmlElement)iq.AppendChild(doc.CreateElement("pubsub", StanzaDocument.NS_PUBSUB));
            XmlElement publish = (XmlElement)pubsub.AppendChild(doc.CreateElement("publish", StanzaDocument.NS_PUBSUB));
            publish.SetAttribute("node", node);
            PubSubItem item = (PubSubItem)publish.AppendChild(doc.CreateElement("item", StanzaDocument.NS_PUBSUB));
            if (id != null)
            {
                item.SetAttribute("id", id);
            }
            if (payload != null)
            {
                item.AppendChild(doc.ImportNode(payload, true));
            }
            manager.SendIq(iq, delegate(IQ reply)
            {
                if (reply.Type != IQType.result)
                {
                    RaiseError(new Exception("Publishing to pubsub node " + node + " failed: " + StanzaDocument.ErrorCondition(reply)));
                    return;
                }
                XmlElement replyPubsub = reply["pubsub", StanzaDocument.NS_PUBSUB];
                XmlElement replyPublish = (replyPubsub == null) ? null : replyPubsub["publish", StanzaDocument.NS_PUBSUB];
                XmlElement replyItem = (replyPublish == null) ? null : replyPublish["item", StanzaDocument.NS_PUBSUB];
                if (replyItem != null && replyItem.HasAttribute("id"))
                {
                    // The item handed to OnItemPublished is the element that was sent. When the
                    // service's reply carries pubsub/publish/item with an id, that id replaces the
                    // one set here, so an item published with a null id gets the id the service
                    // chose.
                    item.SetAttribute("id", replyItem.GetAttribute("id"));
                }
                ItemCB handler = OnItemPublished;
                if (handler != null)
                {
                    handler(this, item);
                }
            }, RaiseError);
        }

        /// <summary>Asks for the node configuration (owner request); callback gets the reply, result or error.</summary>
        public void Configure(IqCB callback, object state)
        {
            StanzaDocument doc = new StanzaDocument();
            XmlElement iq = doc.CreateIq("get", service);
            XmlElement pubsub = (XmlElement)iq.AppendChild(doc.CreateElement("pubsub", StanzaDocument.NS_PUBSUB_OWNER));
            ((XmlElement)pubsub.AppendChild(doc.CreateElement("configure", StanzaDocument.NS_PUBSUB_OWNER))).SetAttribute("node", node);
            Request(iq, callback, state);
        }

        /// <summary>Subscribes this connection's full JID; callback gets the reply, result or error.</summary>
        public void Subscribe(IqCB callback, object state)
        {
            StanzaDocument doc = new StanzaDocument();
            XmlElement iq = doc.CreateIq("set", service);
            XmlElement pubsub = (XmlElement)iq.AppendChild(doc.CreateElement("pubsub", StanzaDocument.NS_PUBSUB));
            XmlElement subscribe = (XmlElement)pubsub.AppendChild(doc.CreateElement("subscribe", StanzaDocument.NS_PUBSUB));
            subscribe.SetAttribute("node", node);
            subscribe.SetAttribute("jid", manager.Jid);
            Request(iq, callback, state);
        }

        /// <summary>Unsubscribes this connection's full JID (subId when not empty); callback gets the reply.</summary>
        public void Unsubscribe(string subId, IqCB callback, object state)
        {
            StanzaDocument doc = new StanzaDocument();
            XmlElement iq = doc.CreateIq("set", service);
            XmlElement pubsub = (XmlElement)iq.AppendChild(doc.CreateElement("pubsub", StanzaDocument.NS_PUBSUB));
            XmlElement unsubscribe = (XmlElement)pubsub.AppendChild(doc.CreateElement("unsubscribe", StanzaDocument.NS_PUBSUB));
            unsubscribe.SetAttribute("node", node);
            unsubscribe.SetAttribute("jid", manager.Jid);
            if (!string.IsNullOrEmpty(subId))
            {
                unsubscribe.SetAttribute("subid", subId);
            }
            Request(iq, callback, state);
        }

        /// <summary>
        /// Called by the manager for each item of a notification whose service and node match this
        /// object.
        /// </summary>
        internal void RaiseItemAdd(PubSubItem item)
        {
            ItemCB handler = OnItemAdd;
            if (handler != null)
            {
                handler(this, item);
            }
        }

        private void Request(XmlElement iq, IqCB callback, object state)
        {
            manager.SendIq(iq, delegate(IQ reply) { callback(this, reply, state); }, RaiseError);
        }

        private void RaiseError(Exception ex)
        {
            ExceptionHandler handler = OnError;
            if (handler != null)
            {
                handler(this, ex);
            }
        }
    }
}
