/*
 * Turns an XML subscription element's node, jid and subid attributes into a Subscription record;
 * FromSubscriptionElement returns null rather than throwing when the element is null or lacks a
 * node or jid.
 */
using System;
using System.Xml;


namespace JabberNetWrapper
{
    public class Subscription {
        private string nodeName;
        public string NodeName {
            get { return nodeName; }
            set { nodeName = value; }
        }
        private string jid;
        public string Jid {
            get { return jid; }
        }
        private string subscriptionId;
        public string SubscriptionId {
            get { return subscriptionId; }
        }
        public Subscription(string nodeName, string jid, string subscriptionId)
        {
            this.nodeName = nodeName;
            this.jid = jid;
            this.subscriptionId = subscriptionId;
        }

        public override string ToString()
        {
            return String.Format("Subscription[node=<{0}>, jid=<{1}>, subId=<{2}>]", nodeName, jid, subscriptionId);
        }

        public static Subscription FromSubscriptionElement(XmlElement subElem)
        {
            if (subElem == null) return null;
            string nodeName = subElem.GetAttribute("node");
            string jid = subElem.GetAttribute("jid");
            string subId = subElem.GetAttribute("subid");
            // GetAttribute returns an empty string, not null, for a missing attribute, so these
            // length checks cover absence; a missing subid yields an empty SubscriptionId.
            if (nodeName.Length == 0 || jid.Length == 0) return null; // subid is optional
            return new Subscription(nodeName, jid, subId);
        }
    }
}
