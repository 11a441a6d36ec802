/*
 * Holds a naming rule's XML together with a sync id. Equals and GetHashCode use only the sync id,
 * so two rules with the same id but different Xml count as equal.
 */
using System;

namespace IxroVex.TormeraSync
{
    public class NamingRule
    {
        public void setSyncID(String syncID)
        {
            this.syncID = syncID;
        }
        public String getSyncID()
        {
            return this.syncID;
        }

        public String Xml { get; set; }

        /// <summary>
        /// Starts empty, so new rules compare equal to each other; setting it to null makes Equals
        /// and GetHashCode throw.
        /// </summary>
        private String syncID = String.Empty;

        public override bool Equals(object obj)
        {
            NamingRule other = obj as NamingRule;

            if (other != null)
                return this.syncID.Equals(other.syncID);

            return false;
        }

        public override int GetHashCode()
        {
            return syncID.GetHashCode();
        }

    }

}
