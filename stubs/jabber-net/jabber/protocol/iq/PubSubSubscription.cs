// Stands in for jabber-net's jabber.protocol.iq.PubSubSubscription: a XEP-0060 <subscription node jid subid subscription/>.
using System.Xml;

namespace jabber.protocol.iq
{
    public class PubSubSubscription : XmlElement
    {
        internal PubSubSubscription(string prefix, string localName, string namespaceURI, XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }
    }
}
