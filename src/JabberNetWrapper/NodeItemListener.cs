using System.Xml;

namespace JabberNetWrapper
{
    /// <summary>
    /// Receives the items published on a pubsub node: nodeName is the node, itemContents the item's payload.
    /// Called on the XMPP reader thread.
    /// </summary>
    public delegate void NodeItemListener(string nodeName, XmlElement itemContents);
}
