/*
 * Gives the sync layer its rules for favourite stations. A station's identity comes from its
 * station id, its uber id and an MD5 hash of its favourite list. It counts as deleted when both
 * ids are -1, and it is grouped by its FavouriteList property.
 */
using System;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex.TormeraSync
{
    class FavoriteStationMetadata : PayloadMetadata<SynchronizedStation>
    {
        protected override string _GenerateId(SynchronizedStation station)
        {
            // For example, station 5 with UberId 7 gives "5-7-<hash of FavouriteList>", so the
            // same station in two favourite lists gets two distinct ids.
            return String.Format("{0}-{1}-{2}",
                                    station.StationId.ToString(),
                                    station.UberId.ToString(),
                                    GenUtils.CalculateMD5Hash(station.FavouriteList));
        }

        protected override bool _IsDeleted(SynchronizedStation station)
        {
            // Only the pair counts: a station with just one id set to -1 is not treated as
            // deleted.
            return (station.UberId == -1) && (station.StationId == -1);
        }

        protected override void _SetDeleted(SynchronizedStation station)
        {
            station.UberId = -1;
            station.StationId = -1;
        }

        protected override string _GroupByProperty(SynchronizedStation station)
        {
            return station.FavouriteList;
        }

        protected override System.Reflection.PropertyInfo _GroupByPropertyInfo(SynchronizedStation station)
        {
            return station.GetType().GetProperty("FavouriteList");
        }

        protected override void _SetSyncId(SynchronizedStation payload, string id)
        {
        }
    }
}
