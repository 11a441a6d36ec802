/*
 * Identifies a recently used station by its stream and station ids; equality and hashing use
 * exactly these two values.
 */
using System;

namespace IxroVex.TormeraSync
{
    public class LRUStation : IEquatable<LRUStation>
    {
        public int StreamId { set; get; }
        public int StationId { set; get; }

        public virtual bool Equals(LRUStation obj)
        {
            if (obj != null)
                return this.StreamId.Equals(obj.StreamId) && this.StationId.Equals(obj.StationId);
            return false;
        }

        public override bool Equals(object obj)
        {
            return (obj is LRUStation) && Equals(obj as LRUStation);
        }

        public override int GetHashCode()
        {
            // Stream 1 and station 2 hash to 397 ^ 2 = 399; equal entries always hash alike.
            return (this.StreamId * 397) ^ this.StationId;
        }
    }
}
