// Stands in for jabber-net's jabber.protocol.client.PresenceType: the kind of a <presence/> stanza.
namespace jabber.protocol.client
{
    public enum PresenceType
    {
        available
    }
}
