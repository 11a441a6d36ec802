/*
 * Records a favorite podcast for sync. Equality and hash code depend on podcastId alone, so
 * entries differing only in IsAutoSubscribed count as the same podcast.
 */
using System;
namespace IxroVex.TormeraSync
{
    public class FavoritePodcast : IEquatable<FavoritePodcast>
    {
        public int podcastId { get; set; }
        public bool IsAutoSubscribed { get; set; }

        public virtual bool Equals(FavoritePodcast obj)
        {
            if (obj != null)
                return this.podcastId.Equals(obj.podcastId);

            return false;
        }

        public override bool Equals(object obj)
        {
            return obj is FavoritePodcast && Equals((FavoritePodcast)obj);
        }
        public override int GetHashCode()
        {
            return (this.podcastId);
        }
    }
}
