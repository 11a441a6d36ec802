// Stands in for jabber-net's jabber.protocol.client.IQ and IQType: an <iq/> stanza (RFC 6120 8.2.3).
using System.Xml;

namespace jabber.protocol.client
{
    public enum IQType
    {
        get,
        set,
        result,
        error
    }

    public class IQ : XmlElement
    {
        internal IQ(string prefix, string localName, string namespaceURI, XmlDocument doc)
            : base(prefix, localName, namespaceURI, doc)
        {
        }

        public IQType Type
        {
            get
            {
                switch (GetAttribute("type"))
                {
                    case "get": return IQType.get;
                    case "set": return IQType.set;
                    case "result": return IQType.result;
                    default: return IQType.error;
                }
            }
        }

        /// <summary>The first child element (the payload of the request or reply), or null.</summary>
        public XmlElement Query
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
