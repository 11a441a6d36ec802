using System.Xml;

namespace IxroVex.TormeraEvents
{
    /// <summary>
    /// Handler of a TormeraEventsFacade event; payload is the contents of the pubsub item that caused it.
    /// Raised on the XMPP reader thread.
    /// </summary>
    public delegate void TormeraEventDelegate(XmlElement payload);
}
