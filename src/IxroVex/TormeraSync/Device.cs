/*
 * Identifies a sync device by its sync ID, which starts as an empty string. Two devices are equal
 * and hash alike exactly when their IDs match, whatever their Xml contents.
 */
using System;
using System.Xml.Serialization;

namespace IxroVex.TormeraSync
{
    public class Device
    {
        private string syncID = String.Empty;

        public void setSyncID(String syncID)
        {
            this.syncID = syncID;
        }

        public String getSyncID()
        {
            return syncID;
        }

        public string Xml { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as Device;
            return other != null && syncID.Equals(other.syncID);
        }

        public override int GetHashCode()
        {
            return syncID.GetHashCode();
        }
    }
}
