/*
 * Runs a pub-sub node operation asynchronously, with retries, and reports the outcome through a
 * NodeOperationFinished callback. AsyncNodeOperation holds the shared flow. TriggerOperation hooks
 * the error handler to the node's OnError and calls the subclass's startOperation. The IQ reply
 * comes back to TheIqCallback, which asks the subclass to parse it. A failed parse or a node error
 * leads to RetryOnFailure, and success or final failure reaches OnFinished, which invokes the
 * callback and unhooks the error handler.
 */
using System;
using jabber.protocol.client;
using BelsaTra.Utils;
using bedrock;
using jabber.connection;
using jabber.protocol;
using jabber.protocol.iq;
namespace JabberNetWrapper
{
    /// <summary>
    /// Receives the node name, whether the operation succeeded, and the subscription the operation
    /// ended with, which may be null.
    /// </summary>
    delegate void NodeOperationFinished(string nodeName, bool wasSuccessful, Subscription subscription);

    abstract class AsyncNodeOperation
    {
        private readonly string operationType;
        protected readonly PubSubNode pubSubNode;
        protected readonly NodeOperationFinished opFinishedCallback;
        protected readonly IqCB iqCallback;
        protected readonly ExceptionHandler errorHandler;
        /// <summary>
        /// Starts at 3 and is decremented on each failure before a retry: 3 to 2 retries, 2 to 1
        /// retries, 1 to 0 gives up. That makes three attempts in all, counting the first.
        /// </summary>
        private int retryCounter;
        protected Subscription subscription;

        public AsyncNodeOperation(string operationType, PubSubNode pubSubNode,
            NodeOperationFinished opFinishedCallback, Subscription subscription)
        {
            this.operationType = operationType;
            this.pubSubNode = pubSubNode;
            this.opFinishedCallback = opFinishedCallback;
            // Both delegates are created once, so the same handler instance is added to OnError
            // and later removed from it.
            this.iqCallback = new IqCB(this.TheIqCallback);
            this.errorHandler = new ExceptionHandler(this.TheErrorHandler);
            this.retryCounter = 3;
            this.subscription = subscription;
        }

        public void TriggerOperation()
        {
            // With no node, only a log entry is written and the callback is not invoked.
            if (null == pubSubNode)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, string.Format(
                    "TriggerOperation({0}) - pubsub node is NULL!", operationType));
                return;
            }

            pubSubNode.OnError += errorHandler;
            bool operationStarted = startOperation();
            if (false == operationStarted)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, string.Format(
                    "TriggerOperation({0}) - failed to start the operation!", operationType));
                OnFinished(false);
            }
        }

        protected abstract bool startOperation();

        private void TheErrorHandler(object sender, Exception ex)
        {
            Logger.Instance().WriteLog(LogLevels.logERROR, string.Format(
                "Exception during {0}: {1}", operationType, ex.ToString()));
            RetryOnFailure();
        }

        private void TheIqCallback(object sender, IQ iq, object data)
        {
            bool success = parseIqResponse(iq);
            if (true == success)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, string.Format(
                    "Sub/Unsub SUCCESS: [{0}] operation succeeded, node=[{1}]", operationType, pubSubNode.Node));
                OnFinished(true);
            }
            else
            {
                RetryOnFailure();
            }
        }

        protected abstract bool parseIqResponse(IQ iq);

        /// <summary>
        /// If a retry fails to start, the operation finishes as a failure at once, without using
        /// the remaining retries.
        /// </summary>
        private void RetryOnFailure()
        {
            retryCounter--;
            if (retryCounter <= 0)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, string.Format(
                    "{0} failed, no more retries", operationType));
                OnFinished(false);
            }
            else
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, string.Format(
                    "{0} failed, retrying - retryCounter={1}", operationType, retryCounter));
                bool operationStarted = startOperation();
                if (false == operationStarted)
                {
                    Logger.Instance().WriteLog(LogLevels.logINFO, string.Format(
                        "Retry({0}) - failed to start the operation!", operationType));
                    OnFinished(false);
                }
            }
        }

        /// <summary>
        /// A null callback is skipped, but the error handler is unhooked in every case.
        /// </summary>
        private void OnFinished(bool wasSuccessful)
        {
            string nodeName = pubSubNode.Node;
            if (null != opFinishedCallback)
            {
                opFinishedCallback(nodeName, wasSuccessful, subscription);
            }
            pubSubNode.OnError -= errorHandler;
        }
    }

    /// <summary>
    /// Subscribes to a node. It starts with a null subscription, which a successful reply replaces.
    /// </summary>
    class NodeSubscriber : AsyncNodeOperation
    {
        public NodeSubscriber(PubSubNode pubSubNode, NodeOperationFinished subFinishedCallback) :
            base("subscribe", pubSubNode, subFinishedCallback, null)
        {
        }

        protected override bool startOperation()
        {
            // Replies go to iqCallback. This always reports true, so failure can only show up
            // through the reply or OnError.
            pubSubNode.Subscribe(iqCallback, null);
            return true;
        }

        /// <summary>
        /// Success needs a non-null IQ of type result whose query is a pubsub element holding a
        /// subscription element. Subscription.FromSubscriptionElement must also build a non-null
        /// value from it. That value is stored and passed to the finished callback.
        /// </summary>
        protected override bool parseIqResponse(IQ iq)
        {
            if (null == iq || null == iq.Query)
                return false;
            if (IQType.result != iq.Type)
                return false;
            PubSub pubsub = iq.Query as PubSub;
            PubSubSubscription pubsubSub = pubsub["subscription", "http://jabber.org/protocol/pubsub"] as PubSubSubscription;
            subscription = Subscription.FromSubscriptionElement(pubsubSub);
            return (null != subscription);
        }
    }
}
