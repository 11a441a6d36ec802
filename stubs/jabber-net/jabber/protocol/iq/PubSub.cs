// Stands in for jabber-net's jabber.protocol.iq.PubSub: the <pubsub xmlns='http://jabber.org/protocol/pubsub'/>
// element of XEP-0060 requests and replies (children are read with the XmlElement indexers).
using System.Xml;

namespace jabber.protocol.iq
{
    public class PubSub : XmlElement
    {
        internal PubSub(string prefix, string localName, string namespaceURI, XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }
    }
}
