// Stands in for jabber-net's jabber.protocol.iq.PubSubItem: a XEP-0060 <item id>PAYLOAD</item>.
using System.Xml;

namespace jabber.protocol.iq
{
    public class PubSubItem : XmlElement
    {
        internal PubSubItem(string prefix, string localName, string namespaceURI, XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }

        /// <summary>The payload: the first child element of the item, or null.</summary>
        public XmlElement Contents
        {
            get
            {
                foreach (XmlNode child in ChildNodes)
                {
                    if (child is XmlElement)
                    {
                        return (XmlElement)child;
                    }
                }
                return null;
            }
        }
    }
}
