// Part of the jabber-net replacement: the XmlDocument that builds and parses stanzas. It creates the
// element classes the callers cast to (IQ, PubSub, PubSubSubscription, PubSubItem) and parses one
// top-level element of the XMPP stream with the stream's namespaces in scope.
using System.IO;
using System.Xml;
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.protocol
{
    internal class StanzaDocument : XmlDocument
    {
        public const string NS_CLIENT = "jabber:client";
        public const string NS_STREAM = "http://etherx.jabber.org/streams";
        public const string NS_TLS = "urn:ietf:params:xml:ns:xmpp-tls";
        public const string NS_SASL = "urn:ietf:params:xml:ns:xmpp-sasl";
        public const string NS_BIND = "urn:ietf:params:xml:ns:xmpp-bind";
        public const string NS_SESSION = "urn:ietf:params:xml:ns:xmpp-session";
        public const string NS_STANZAS = "urn:ietf:params:xml:ns:xmpp-stanzas";
        public const string NS_PUBSUB = "http://jabber.org/protocol/pubsub";
        public const string NS_PUBSUB_OWNER = "http://jabber.org/protocol/pubsub#owner";
        public const string NS_PUBSUB_EVENT = "http://jabber.org/protocol/pubsub#event";

        public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            if (namespaceURI == NS_CLIENT && localName == "iq")
            {
                return new IQ(prefix, localName, namespaceURI, this);
            }
            if (namespaceURI == NS_PUBSUB && localName == "pubsub")
            {
                return new PubSub(prefix, localName, namespaceURI, this);
            }
            if (namespaceURI == NS_PUBSUB && localName == "subscription")
            {
                return new PubSubSubscription(prefix, localName, namespaceURI, this);
            }
            if ((namespaceURI == NS_PUBSUB || namespaceURI == NS_PUBSUB_EVENT) && localName == "item")
            {
                return new PubSubItem(prefix, localName, namespaceURI, this);
            }
            return base.CreateElement(prefix, localName, namespaceURI);
        }

        /// <summary>Parses one complete element taken from the stream (default namespace jabber:client).</summary>
        public XmlElement ParseElement(string xml)
        {
            XmlNamespaceManager namespaces = new XmlNamespaceManager(NameTable);
            namespaces.AddNamespace(string.Empty, NS_CLIENT);
            namespaces.AddNamespace("stream", NS_STREAM);
            XmlParserContext context = new XmlParserContext(NameTable, namespaces, null, XmlSpace.None);
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.ConformanceLevel = ConformanceLevel.Fragment;
            settings.DtdProcessing = DtdProcessing.Prohibit;
            using (XmlReader reader = XmlReader.Create(new StringReader(xml), settings, context))
            {
                reader.MoveToContent();
                return (XmlElement)ReadNode(reader);
            }
        }

        /// <summary>A new &lt;iq/&gt; to send.</summary>
        public XmlElement CreateIq(string type, string to)
        {
            XmlElement iq = CreateElement("iq", NS_CLIENT);
            iq.SetAttribute("type", type);
            if (to != null)
            {
                iq.SetAttribute("to", to);
            }
            AppendChild(iq);
            return iq;
        }

        /// <summary>Text of the first child element of the &lt;error/&gt; of an error stanza, e.g. "item-not-found".</summary>
        public static string ErrorCondition(XmlElement stanza)
        {
            XmlElement error = stanza["error", NS_CLIENT];
            if (error == null)
            {
                return "unknown-error";
            }
            foreach (XmlNode child in error.ChildNodes)
            {
                if (child is XmlElement && child.NamespaceURI == NS_STANZAS && child.LocalName != "text")
                {
                    return child.LocalName;
                }
            }
            return "unknown-error";
        }
    }
}
