/*
 * Unsubscribes from a pubsub node as an asynchronous node operation: startOperation sends the
 * request, and parseIqResponse judges the reply.
 */
using jabber;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.client;
using ManagedInterfaces;

namespace JabberNetWrapper
{
    internal class NodeUnsubscriber : AsyncNodeOperation
    {
        public NodeUnsubscriber(PubSubNode pubSubNode, Subscription subscription, 
                                NodeOperationFinished unsubFinishedCallback)
            : base("unsubscribe", pubSubNode, unsubFinishedCallback, subscription)
        {
        }

        protected override bool startOperation()
        {
            // Without a subscription there is no id to unsubscribe, so the operation is logged and
            // reported as not started.
            if (subscription == null)
            {
                BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.LOG_ERROR, "TriggerUnsubscribe - subscription is NULL!");
                return false;
            }
            pubSubNode.Unsubscribe(subscription.SubscriptionId, iqCallback, null/*cbo*/);
            return true;
        }

        protected override bool parseIqResponse(IQ iq)
        {
            // Any non-null response counts as success; the IQ's type is not examined.
            return (iq != null);
        }

    }
}
