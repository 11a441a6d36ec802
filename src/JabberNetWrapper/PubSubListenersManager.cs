using System.Collections.Generic;
using System.Xml;
using jabber.connection;
using jabber.protocol.iq;

namespace JabberNetWrapper
{
    /// <summary>
    /// Subclass of Jabber-Net (node, item) tuple dispatcher.
    /// 
    /// Provides a key/value wrapper, which guarantees that we can both add and remove listeners,
    /// and this can upon removal determine whether we need to keep the Jabber-Net notification handler
    /// attached to the node..
    ///
    /// !!! IMPORTANT !!! 
    /// We must not allow multiple notification handlers to exist for the same node, and we
    /// must not leave the notification handler attached to the node if no more event handlers exist -
    /// otherwise, the handler could be invoked an infinite number of times without the application's knowledge,
    /// and the memory leak would be quite severe..
    /// </summary>
    internal class NodeListenersWrapper
    {
        private PubSubNode node;
        private ItemCB notificationHandler;
        private bool isAttached;

        public event NodeItemListener nodeEvent;


        public NodeListenersWrapper(PubSubNode node)
        {
            this.node = node;

            // NOTE: We store a reference for this non-anonymous delgate, which we can use to remove the handler from node.	
            this.notificationHandler = new ItemCB(ItemAddedCallback);
            this.isAttached = false;
        }


        public void AttachToNode()
        {
            // The flag keeps the handler from being added twice; a second += would deliver every
            // item to the listeners twice.
            if (!isAttached)
            {
                node.OnItemAdd += notificationHandler;

                isAttached = true;
            }
        }

        public void DetachFromNode(bool bForce)
        {
            if (isAttached)
            {
                // Without force, the handler is detached only once the last listener is gone.
                // Force detaches it even while listeners remain.
                if (bForce || (nodeEvent == null))
                {
                    node.OnItemAdd -= notificationHandler;

                    isAttached = false;
                }
            }
        }


        private void ItemAddedCallback(PubSubNode node, PubSubItem item)
        {
            if (node != null)
            {
                string nodeName = node.Node;
                // A null item still reaches listeners, with null contents. A null node dispatches
                // nothing.
                XmlElement xmlItemContents = (item == null) ? null : item.Contents;

                // Dispatch the event to all listeners
                if (nodeEvent != null)
                    nodeEvent(nodeName, xmlItemContents);
            }
        }

    }



    internal class PubSubListenersManager
    {
        public void AddListener(PubSubNode node, NodeItemListener listener)
        {
            var wrapper = GetWrapper(node);
            // The listener is added before attaching, so the first item delivered after attaching
            // already reaches it.
            wrapper.nodeEvent += listener;

            wrapper.AttachToNode();
        }

        /// <summary>
        /// Each PubSubListenersManager wrapper detaches itself, when no more events remain to be processed
        /// </summary>
        public void RemoveListener(PubSubNode node, NodeItemListener listener)
        {
            var wrapper = GetWrapper(node);

            wrapper.nodeEvent -= listener;
            wrapper.DetachFromNode(false);
        }

        public void RemoveAll()
        {
            // Forced, because the wrappers are discarded next and any listeners still on them go
            // with them.
            foreach (var wrapper in nodeWrappers.Values)
                wrapper.DetachFromNode(true);

            nodeWrappers.Clear();
        }

        private NodeListenersWrapper GetWrapper(PubSubNode node)
        {
            // Wrappers are keyed by node name, so a second PubSubNode object with the same name
            // shares the wrapper, and the handler stays on the first object.
            var nodeName = node.Node;

            NodeListenersWrapper wrapper;
            try
            {
                wrapper = nodeWrappers[nodeName];
            }
            catch (KeyNotFoundException)
            {
                wrapper = new NodeListenersWrapper(node);
                nodeWrappers.Add(nodeName, wrapper);
            }

            return wrapper;
        }


        ////////////////////////////////////////////////////////////////

        private Dictionary<string, NodeListenersWrapper> nodeWrappers = new Dictionary<string, NodeListenersWrapper>();

    }
}
