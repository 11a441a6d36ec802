/*
 * Defines sync metadata and collection types for recently used stations, recently used podcasts
 * and pinned radio categories. Each metadata class tells the generic sync layer how to build an
 * item's id, when an item counts as deleted and how to group it. The collection classes bind an
 * eCollection kind to a metadata instance and pass the login, storage path, uuid and failure
 * callbacks to SyncCollection.
 */
using System;
using System.Reflection;
using log4net;

using ManagedInterfaces;

namespace IxroVex.TormeraSync
{
    internal class LRUStationMetadata : PayloadMetadata<LRUStation>
    {
        protected override string _GenerateId(LRUStation lruStation)
        {
            // The id joins stream and station, e.g. StreamId 12 and StationId 7 give "12-7".
            return String.Format("{0}-{1}", lruStation.StreamId, lruStation.StationId);
        }

        protected override bool _IsDeleted(LRUStation lruStation)
        {
            // An entry is deleted only when both ids are -1; a single -1 still counts as a live
            // entry.
            return lruStation.StreamId == -1 && lruStation.StationId == -1;
        }

        /// <summary>
        /// Leaves the station unchanged, as _SetSyncId below does.
        /// </summary>
        protected override void _SetDeleted(LRUStation station)
        {
        }

        /// <summary>
        /// Every station gets the same empty group key and no grouping property.
        /// </summary>
        protected override string _GroupByProperty(LRUStation station)
        {
            return string.Empty;
        }

        protected override PropertyInfo _GroupByPropertyInfo(LRUStation station)
        {
            return null;
        }

        protected override void _SetSyncId(LRUStation station, string id)
        {
        }
    }

    internal class PinnedRadioCategoryCollection : SyncCollection<PinnedCategory>
    {
        /// <summary>
        /// Uses PinnedCategoryMetadata and passes null as the last base argument.
        /// </summary>
        public PinnedRadioCategoryCollection(ITormeraLogin tormeraLogin, string path, string uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.pinnedradio, new PinnedCategoryMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback, null)
        {
        }
    }

    internal class LRUPodcastMetadata : PayloadMetadata<LRUPodcast>
    {
        protected override string _GenerateId(LRUPodcast lruPodcast)
        {
            // The id is the podcast id as text, e.g. 42 gives "42".
            return lruPodcast.podcastId.ToString();
        }

        protected override bool _IsDeleted(LRUPodcast lruPodcast)
        {
            // A podcastId of 0 marks the entry as deleted.
            return lruPodcast.podcastId == 0;
        }

        protected override void _SetDeleted(LRUPodcast lruPodcast)
        {
        }

        protected override string _GroupByProperty(LRUPodcast lruPodcast)
        {
            return string.Empty;
        }

        protected override PropertyInfo _GroupByPropertyInfo(LRUPodcast lruPodcast)
        {
            return null;
        }

        protected override void _SetSyncId(LRUPodcast lruPodcast, string id)
        {
        }
    }
    
    internal class LRUPodcastCollection : SyncCollection<LRUPodcast>
    {
        /// <summary>
        /// Binds the lrupodcasts kind to LRUPodcastMetadata.
        /// </summary>
        public LRUPodcastCollection(ITormeraLogin tormeraLogin, string path, string uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedCallback, CertificationValidationFailedDelegate certificationFailedCallback)
            : base(eCollection.lrupodcasts, new LRUPodcastMetadata(), tormeraLogin, path, uuid, authenticationFailedCallback, certificationFailedCallback, null)
        {
        }
    }
}
