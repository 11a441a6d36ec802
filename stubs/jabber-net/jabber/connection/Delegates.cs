// Stands in for jabber-net's jabber.connection delegates (IqCB, ItemCB, NodeHandler).
using jabber.protocol.client;
using jabber.protocol.iq;

namespace jabber.connection
{
    /// <summary>Called with the reply (result or error) to an IQ request.</summary>
    public delegate void IqCB(object sender, IQ iq, object state);

    /// <summary>An item of a pubsub node: published by this client or notified by the service.</summary>
    public delegate void ItemCB(PubSubNode node, PubSubItem item);

    /// <summary>A pubsub node event (e.g. the node was created).</summary>
    public delegate void NodeHandler(PubSubNode node);
}
