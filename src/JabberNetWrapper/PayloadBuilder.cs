using System.Xml;

namespace JabberNetWrapper
{
    /// <summary>
    /// Builds the payload element of an item to publish (PubSubXmppConnection.PublishToNode);
    /// the element must be created by doc. Returns null when there is nothing to publish.
    /// </summary>
    public abstract class PayloadBuilder
    {
        /// <summary>
        /// args are the extra arguments given to PublishToNode, passed through unchanged.
        /// </summary>
        public abstract XmlElement BuildPayload(XmlDocument doc, params object[] args);
    }
}
