/*
 * Turns callback-based events of the jabber client, the pub-sub manager and pub-sub nodes into
 * blocking calls. Each subclass attaches the shared error and success handlers to its source's
 * events in its constructor and detaches them in Dispose, so the listener must exist before the
 * request is sent. The caller then blocks in WaitOperation, and whichever handler fires records
 * the outcome and signals the event.
 */
using System;
using System.Threading;
using jabber;
using jabber.connection;
using jabber.protocol.client;
using jabber.protocol.iq;
using bedrock;
using jabber.client;

namespace JabberNetWrapper
{
	/// <summary>
	/// Provides synchronization between asynchronous message sending/receiving and synchronous requesting
	/// </summary>
	internal abstract class SynchronizationListener : IDisposable 
	{
		private const int WAIT_TIMEOUT_MS = 30000; // 30 seconds should be enough for any request
		
		/// <summary>
		/// Auto-reset: one Set releases one wait, and a Set that arrives before WaitOperation is
		/// kept, so a fast reply is not lost; several Sets before one wait count as one.
		/// </summary>
		private AutoResetEvent syncWaiter = new AutoResetEvent(false);		
		private Exception lastException;
		private bool wasSuccess;
		
		protected ExceptionHandler errorHandler;
		protected ObjectHandler objectHandler;
		private IqCB iqCallback;
		private IQ lastIq;

		
		public SynchronizationListener()
		{
			this.errorHandler = new ExceptionHandler(TheErrorHandler);
			this.objectHandler = new ObjectHandler(GenericObjectHandler);
			this.iqCallback = new IqCB(TheIqCallback);
		}
		

		public abstract void Dispose();
		public IqCB IqCallback { get { return iqCallback; } }
		public IQ LastIq { get { return lastIq; } }
		public bool WasSuccessful { get { return wasSuccess; } }
		public Exception LastException { get { return lastException; } }


		/// <summary>
		/// Wait for a single listener callback and return its status. Returns false on timeout
		/// </summary>
		public bool WaitOperation()
		{
			bool gotSignal = syncWaiter.WaitOne(WAIT_TIMEOUT_MS, false); // resets the state of event to non-signaled
			// A timeout returns false even if wasSuccess still holds an earlier true; after a
			// signal, the outcome recorded by the latest handler decides.
			return (gotSignal && wasSuccess);
		}

		
		private void TheErrorHandler(object sender, Exception ex)
		{
			BelsaTra.Utils.Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.Error, "TheErrorHandler - received exception: " + ex.ToString());
			lastException = ex;
			wasSuccess = false;
			syncWaiter.Set();
		}
		

		private void GenericObjectHandler(object sender)
		{
			lastException = null;
			wasSuccess = true;
			syncWaiter.Set();
		}
		
		
		/// <summary>
		/// The IQ reply is stored in LastIq and then counted as success through the success
		/// handler.
		/// </summary>
		private void TheIqCallback(object sender, IQ iq, object data)
		{
			lastIq = iq;
			objectHandler.Invoke(sender);
		}
	}


	internal class JabberClientSyncListener : SynchronizationListener
	{
		private JabberClient jc;
		
		public JabberClientSyncListener(JabberClient jc) 
		{
			this.jc = jc;
			jc.OnError += this.errorHandler;
			// Both authentication and disconnection count as success, so the same listener can
			// wait on either one.
			jc.OnAuthenticate += this.objectHandler;
			jc.OnDisconnect += this.objectHandler;
		}
		
		public override void Dispose()
		{
			jc.OnError -= this.errorHandler;
			jc.OnAuthenticate -= this.objectHandler;
			jc.OnDisconnect -= this.objectHandler;
		}
	}
	
	
	internal class PubSubManagerSyncListener : SynchronizationListener
	{
		private PubSubManager psm;
		
		public PubSubManagerSyncListener(PubSubManager psm) 
		{
			this.psm = psm;
			psm.OnError += this.errorHandler;
		}
		
		public override void Dispose()
		{
			psm.OnError -= this.errorHandler;
		}
	}
	
	
	internal class NodeSyncListener : SynchronizationListener
	{
		private PubSubNode node;
		private NodeHandler nodeHandler;
		private ItemCB itemHandler;
		
		public NodeSyncListener(PubSubNode node) 
		{
			this.node = node;
			this.nodeHandler = new NodeHandler(TheNodeHandler);
			this.itemHandler = new ItemCB(TheItemCallback);
			
			node.OnError += this.errorHandler;
			// Node creation and item publication both signal success through the shared success
			// handler.
			node.OnCreate += this.nodeHandler;
			node.OnItemPublished += this.itemHandler;
		}
		
		public override void Dispose()
		{
			node.OnError -= this.errorHandler;
			node.OnCreate -= this.nodeHandler;
			node.OnItemPublished -= this.itemHandler;
		}
		
		private void TheNodeHandler(PubSubNode node)
		{
			objectHandler.Invoke(node);
		}
		
		private void TheItemCallback(PubSubNode node, PubSubItem item)
		{
			objectHandler.Invoke(node);
		}
	}
}
