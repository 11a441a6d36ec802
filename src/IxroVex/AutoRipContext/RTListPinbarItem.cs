using System;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;


using ManagedInterfaces;


using GlobalPlayer;




namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Pinbar entry that keeps a reference to a label item and reports itself as navigable and
    /// visible no matter what the base class would say.
    /// </summary>
    public class RTListPinbarItem : RTListLabelItem
    {
        protected RTListLabelItem _lastElement;

        public RTListPinbarItem() : base() { }
        public RTListLabelItem LastElement
        {
            get { return _lastElement; }
            set
            {
                // Notifies only on a real change, so assigning the same item again raises no
                // "LastElement" event.
                if (_lastElement != value)
                {
                    _lastElement = value;
                    Notify("LastElement");
                }
            }
        }
        public override bool IsNavigable { get { return true; } }
        public override bool IsVisible { get { return true; } }
    }

    /// <summary>
    ///  remembers the server that failed to connect last time to help eleminate troubled server
    /// </summary>
    public class FailedServerManager : AutoRip.IFailedServerManager
    {
        // server goes away from this list in 5 minutes
        protected static TimeSpan TIMEOUT = new TimeSpan(0, 5, 0);

        protected class FailedServer
        {
            public int serverID;
            public DateTime failedTime; // time at which the server failed to connect

            public FailedServer(int id)
            {
                serverID = id;
                failedTime = DateTime.Now;
            }
        }

        protected List<FailedServer> serverList;

        public FailedServerManager()
            : base()
        {
            serverList = new List<FailedServer>();
        }

        // If the server already exists, only its fail time is set to the current time
        public void AddFailedServer(int serverID)
        {
            // Locks so that the lookup and the add happen as one step; otherwise two threads could
            // both miss the same ID and add it twice.
            lock (serverList)
            {
                FailedServer foundSvr = serverList.FirstOrDefault(item => item.serverID == serverID);
                if (foundSvr == null)
                    serverList.Add(new FailedServer(serverID));
                else
                    foundSvr.failedTime = DateTime.Now;
            }
        }

        // this one clears the list
        public void ClearFaliedServerList()
        {
            lock (serverList)
            {
                serverList.Clear();
            }
        }

        // returns true if server failed before and the fail time is still in valid in 5 minutes
        // and removes the server from the list if the fail time has expired
        public bool IsServerFailed(int serverID)
        {
            lock (serverList)
            {
                FailedServer foundSvr = serverList.FirstOrDefault(item => item.serverID == serverID);
                if (foundSvr == null)
                    return false;  // not found

                // Expiry is checked only here and is strictly greater than; at exactly 300 seconds
                // the server still counts as failed, and expired entries stay in the list until
                // they are queried.
                TimeSpan dif = (DateTime.Now - foundSvr.failedTime);
                if (dif.TotalSeconds > TIMEOUT.TotalSeconds)
                {
                    serverList.Remove(foundSvr); // the server is not troubled any more, remove it from list and return false
                    return false;
                }

                return true;
            }
        }
    }
}
