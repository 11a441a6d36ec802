/*
 * Listens for sync collection change events and, when the collection id is "anywhere", tells the
 * registered notifier on the UI thread. Initialize must run first so that the notifier and the
 * stored handler exist; Uninitialize detaches that same handler.
 */
using System;
using BelsaTra.Utils;
using ManagedInterfaces;
using IxroVex.TormeraEvents;
using System.Xml;

namespace MOP
{
	public class AnywhereInfo
	{
		private IAnywhereInfoChangedNotifier AnywhereInfoChangedNotifier;

		public void Initialize(IAnywhereInfoChangedNotifier notifier)
		{
			this.AnywhereInfoChangedNotifier = notifier;
			// The delegate is kept in a field because unsubscribing with -= needs the same
			// instance that was added.
			this.eventServerListener = new IxroVex.TormeraEvents.TormeraEventDelegate(this.NodeListener);
			TormeraEventsFacade.Instance.TormeraSyncCollectionChangedEvent += eventServerListener;
		}

		public void Uninitialize()
		{
			TormeraEventsFacade.Instance.TormeraSyncCollectionChangedEvent -= eventServerListener;
		}

		private IxroVex.TormeraEvents.TormeraEventDelegate eventServerListener;

		private void NodeListener(XmlElement payload)
		{
			string groupId = payload["collectionid"].InnerText;
			if (!String.IsNullOrEmpty(groupId) && groupId == "anywhere")
			{
				this.OnAnywhereInfoChanged();
			}
		}

		private void OnAnywhereInfoChanged()
		{
			// The refresh is queued with BeginInvoke, so the notifier always runs on the UI thread
			// and not on the event thread.
			UIDispatcher.BeginInvoke(new System.Action(() => { RefreshAnywhereInfo(); }));
		}

		private void RefreshAnywhereInfo()
		{
			this.AnywhereInfoChangedNotifier.anywhereInfoChanged();
		}

		private static AnywhereInfo _instance = new AnywhereInfo();
	}
}
