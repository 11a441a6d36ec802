/*
 * Wraps a podcast id; equality and the hash code both depend only on podcastId, so two instances
 * with the same id match in lists and hashed sets.
 */
using System;

namespace IxroVex.TormeraSync
{
    public class LRUPodcast : IEquatable<LRUPodcast>
    {
        public int podcastId { set; get; }

        public virtual bool Equals(LRUPodcast obj)
        {
            if (obj != null)
                return this.podcastId.Equals(obj.podcastId);
            return false;
        }

        public override bool Equals(object obj)
        {
            return (obj is LRUPodcast) && Equals(obj as LRUPodcast);
        }

        public override int GetHashCode()
        {
            return this.podcastId;
        }
    }
}
