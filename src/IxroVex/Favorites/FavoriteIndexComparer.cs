/*
 * Orders favorite stations by ascending sortIndex; the same reference, including two nulls,
 * compares equal before any field is read.
 */
using System;
using System.Collections.Generic;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace IxroVex.Favorites
{
    public class FavoriteIndexComparer : IComparer<AutoRip.FavoriteStationInterface>
    {
        // sort comparator by sortIndex
        public int Compare(AutoRip.FavoriteStationInterface x, AutoRip.FavoriteStationInterface y)
        {
            if (x == y)
            {
                return 0;
            }
            return x.sortIndex.CompareTo(y.sortIndex);
        }
    }
}
