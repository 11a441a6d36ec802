/*
 * Forwards music-collection change notices from the event facade to a notifier. Initialize stores
 * the notifier and subscribes NodeListener, which passes a notice on only when its dev and changes
 * texts are both non-empty; the notifier is then called on the UI dispatcher.
 */
using IxroVex.TormeraEvents;
using BelsaTra.Utils;

namespace MOP
{
    /// <summary>
    /// Handles info about an MBS
    /// </summary>    
    public class MBSInfo
    {
        ManagedInterfaces.IMBSInfoChangedNotifier MBSInfoChangedNotifier;
        static MBSInfo _instance = new MBSInfo();

        TormeraEventDelegate eventServerListener;

        public void Initialize(ManagedInterfaces.IMBSInfoChangedNotifier notifier)
        {
            this.MBSInfoChangedNotifier = notifier;
            eventServerListener = new TormeraEventDelegate(NodeListener);
            IxroVex.TormeraEvents.TormeraEventsFacade.Instance.MusicCollectionChangedEvent += eventServerListener;
        }

        public void Uninitialize()
        {
            IxroVex.TormeraEvents.TormeraEventsFacade.Instance.MusicCollectionChangedEvent -= eventServerListener;
        }

        void NodeListener(System.Xml.XmlElement payload)
        {
            // register only for specific tags, e.g. here for "dev"
            string devId = payload["dev"].InnerText;
            string changes = payload["changes"].InnerText;
            // The sender is taken from the publisher_resource attribute and passed through as it
            // is; it plays no part in the check below.
            string senderUUID = payload.GetAttribute("publisher_resource");
            
            if (!string.IsNullOrEmpty(devId) &&
                 !string.IsNullOrEmpty(changes))
            {
                OnMBSInfoChanged(devId, changes, senderUUID);
            }

        }

        void OnMBSInfoChanged(string devId, string changes, string senderUUID)
        {
            // Posted rather than called directly, so the notifier always runs on the UI thread,
            // after NodeListener has returned.
            UIDispatcher.BeginInvoke(
                    delegate 
                    {
                        RefreshMBSInfo(devId, changes, senderUUID);
                    });
        }

        void RefreshMBSInfo(string devId, string changes, string senderUUID)
        {
            MBSInfoChangedNotifier.mbsInfoChanged(devId, changes, senderUUID);
        }

    }
}
