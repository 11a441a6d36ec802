/*
 * Manages the user's favorite station lists on top of the synchronized station collection taken
 * from the TormeraSync singleton. Every change goes to the sync collection first, then GetItems
 * copies its dictionary of list name to stations into the RT data model, which most read methods
 * use as a cached snapshot. Change reports from the sync collection are handled on the UI
 * dispatcher. Stations with ids at or above MANUAL_MASK_STATION_ID are manual ones stored with
 * full details; lower ids are resolved through the radio logic's server list.
 */
using IxroVex.TormeraSync;
using IxroVex.TormeraSync.GenericSync;
using ManagedInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaTra.Utils;

namespace IxroVex.AutoRipContext
{
    public class RadioFavoritesBusinessLogic : ISyncCollectionListener, AutoRip.IRadioFavoritesBusinessLogic
    {
        /// <summary>
        /// Upper bound on stations per favorite list, checked by AddStations against the active
        /// list only.
        /// </summary>
        private static int MAX_FAV_COUNT = 1000;

        #region members

        private RTBusinessLogic _radioBusinessLogic;
        private ISyncCollection<SynchronizedStation> _favoriteSync;
        private TormeraSync.TormeraSync _tormeraSyncInstance;

        #endregion

        #region constructor

        public RadioFavoritesBusinessLogic(RTBusinessLogic radioBusinessLogic)
        {
            _radioBusinessLogic = radioBusinessLogic;
            _tormeraSyncInstance = TormeraSync.TormeraSync.Instance();
            _favoriteSync = _tormeraSyncInstance.FavoriteStations;
            // Registers for change callbacks, then loads the first snapshot so the data model is
            // filled as soon as the object exists.
            _favoriteSync.AddListener(this);//Add Listeners
            GetItems();
        }

        #endregion

        private void GetItems()
        {
            _radioBusinessLogic.DataModel.AllFavoriteStations = _favoriteSync.Items();
        }

        public void ItemListModified(ISyncCollection modifiedSyncCollection)
        {
            // Queued to the UI dispatcher, so the snapshot swap and the favorites refresh run
            // there after this method returns.
            UIDispatcher.BeginInvoke(new Action(() =>
            {
                this.GetItems();
                _radioBusinessLogic.RefreshFavorites();
            }));
        }

        #region Inserts/Updates/Deletes


        public event AutoRip.showFavWarningMessage_1Delegate showFavWarningMessage_1MessageEvent;
        public event AutoRip.showFavWarningMessage_2Delegate showFavWarningMessage_2MessageEvent;

        public void AddFavoriteList(string name)
        {
            _favoriteSync.CreateList(name);
            this.GetItems();
        }

        /// <summary>
        /// Merges the stations of all lists, sorts them by StationId and looks at the highest. If
        /// it is MANUAL_MASK_STATION_ID + 4 the result is the mask + 5; with no stations, or a
        /// highest id below the mask, the mask itself is returned.
        /// </summary>
        public int GetLastManualStationId()
        {
            Dictionary<string, IEnumerable<SynchronizedStation>> curFavStations = this._favoriteSync.Items();
            List<IEnumerable<SynchronizedStation>> curItems = curFavStations.Values.ToList();

            List<SynchronizedStation> list = new List<SynchronizedStation>();

            foreach (IEnumerable<SynchronizedStation> item in curItems)
            {
                list.AddRange(item);
            }

            list = list.OrderBy(itm => itm.StationId).ToList();

            if (list.Count > 0)
            {
                SynchronizedStation lastItem = list[list.Count - 1];

                if (lastItem.StationId >= RTListServerItem.MANUAL_MASK_STATION_ID)
                {
                    return lastItem.StationId + 1;
                }
            }

            return RTListServerItem.MANUAL_MASK_STATION_ID;
        }

        public void RenameFavoriteListName(string oldName, string newName)
        {
            _favoriteSync.RenameList(oldName, newName);
            this.GetItems();
        }
       

        public void DeleteFavoriteList(string name)
        {
            _favoriteSync.DeleteList(name);
            this.GetItems();
        }

        public void ForceGetItems()
        {
            this.GetItems();
        }

        /// <summary>
        /// Adds stations to the active list, capped at MAX_FAV_COUNT. With 990 stored and 20
        /// offered, 1010 exceeds 1000: the list is not full, so the second warning event decides,
        /// and if it returns true only the first 10 are added. With exactly 1000 stored the first
        /// warning fires and nothing is added. Returns false only on these refusals.
        /// </summary>
        public bool AddStations(List<RTListServerItem> srvList)
        {
            string curName = _radioBusinessLogic.DataModel.ActiveFavoriteListName;
            var curFavStations = this._favoriteSync.ItemsFromList(curName);
            int curFavCount = curFavStations.ToList().Count;
            int addableFavCount = srvList.Count;

            if (addableFavCount + curFavCount > MAX_FAV_COUNT)
            {
                if (MAX_FAV_COUNT == curFavCount)
                {
                    showFavWarningMessage_1MessageEvent(curFavCount, addableFavCount, MAX_FAV_COUNT);
                    return false;
                }

                if (showFavWarningMessage_2MessageEvent(curFavCount, addableFavCount, MAX_FAV_COUNT) == false)
                    return false;

                addableFavCount = MAX_FAV_COUNT - curFavCount;
            }

            var addList = new List<SynchronizedStation>();

            foreach (RTListServerItem srv in srvList.Take(addableFavCount))
            {
                var station = new SynchronizedStation();
                station.UberId = srv.Id;
                station.StationId = srv.StreamId;

                station.FavouriteList = curName;

                // Manual stations are later rebuilt from these stored fields rather than from the
                // server list, so their details are copied; other stations keep only the two ids.
                if (srv.Id >= RTListServerItem.MANUAL_MASK_STATION_ID)
                {
                    station.Name = srv.Name;
                    station.Url = srv.StreamUrl;
                    station.Bitrate = srv.getBitrateKbps().ToString();
                    station.StreamType = ((int)srv.StreamType).ToString();
                    station.Country = srv.Country;
                }
                addList.Add(station);
            }

            if (addList.Count > 0)
            {
                _favoriteSync.Add(addList);
   
                // The same Take marks exactly the items that were sent, so items cut by the limit
                // stay unmarked.
                foreach (RTListServerItem srv in srvList.Take(addableFavCount))
                {
                    srv.IsFavorite = true;
                }
            }
           
            this.GetItems();
            return true;
        }

        public void MoveFavoriteStation(int originalIndex, int newIndex, string listName)
        {
            _favoriteSync.MoveItem(originalIndex, newIndex, listName);
            GetItems();
        }

        /// <summary>
        /// Removes from the active list each stored station whose UberId equals the Id of a given
        /// item; given items not in the list are ignored. The loop walks the cached snapshot, which
        /// is refreshed only afterwards.
        /// </summary>
        public void DeleteStations(List<RTListServerItem> srvList)
        {
            string curName = _radioBusinessLogic.DataModel.ActiveFavoriteListName;

            if (_favoriteSync.Items().ContainsKey(curName))
            {
                RTListServerItem srvItem;
                foreach (var station in _radioBusinessLogic.DataModel.AllFavoriteStations[curName])
                {
                    srvItem = srvList.FirstOrDefault(srv => srv.Id == station.UberId);

                    if (srvItem != null)
                    {
                        _favoriteSync.Remove(station);
                    }
                }
            }

            this.GetItems();
        }

        #endregion

        #region Reads

        public int GetFavoriteStationCount(string favName)
        {
            return _favoriteSync.CountItemsInList(favName);
        }


        /// <summary>
        /// Counts from the cached snapshot over all lists; a station stored in two lists counts
        /// twice.
        /// </summary>
        public int GetAllFavoriteStationsCount()
        {
            int count = 0;
            foreach (string key in _radioBusinessLogic.DataModel.AllFavoriteStations.Keys)
            {
                count += _radioBusinessLogic.DataModel.AllFavoriteStations[key].Count<SynchronizedStation>();
            }
            return count;
        }

        /// <summary>
        /// Manual stations are rebuilt locally and kept once per UberId; all other stations go to a
        /// single GetServerList call limited by count, and its results are appended after the
        /// manual ones.
        /// </summary>
        public List<RTListServerItem> GetAllFavoritesServerList( int count)
        {
            List<RTListServerItem> rtListItems = new List<RTListServerItem>();
            List<KeyValuePair<int, int>> keyValuePairList = new List<KeyValuePair<int, int>>();
            foreach (string key in _radioBusinessLogic.DataModel.AllFavoriteStations.Keys)
            {
                foreach (SynchronizedStation station in _radioBusinessLogic.DataModel.AllFavoriteStations[key])
                {
                    if (station.StationId < RTListServerItem.MANUAL_MASK_STATION_ID)
                        keyValuePairList.Add(new KeyValuePair<int, int>(station.StationId, station.UberId));
                    else if (rtListItems.FindAll(itm => itm.Id == station.UberId).Count == 0)
                        rtListItems.Add(new RTListServerItem(station));
                }
            }

            List<RTListServerItem> list = this._radioBusinessLogic.GetServerList(keyValuePairList, count, true, false);
            if (list != null && list.Count > 0)
                rtListItems.AddRange(list);

            return rtListItems;
        }

        /// <summary>
        /// Returns one list's stations in stored order, or null for an unknown name. Slots start as
        /// one null per station, manual stations are inserted at their position, and server results
        /// then fill the null slots in turn.
        /// </summary>
        public List<RTListServerItem> GetFavoritesServerList( string favName, int count, bool massRipping)
        {
            RTListServerItem rtListServerItem = null;
            List<RTListServerItem> rtListItems = null;
            List<KeyValuePair<int, int>> keyValuePairList = new List<KeyValuePair<int, int>>();
            if (_radioBusinessLogic.DataModel.AllFavoriteStations.ContainsKey(favName))
            {
                IEnumerable<SynchronizedStation> favStationItems = _radioBusinessLogic.DataModel.AllFavoriteStations[favName];
                rtListItems = Enumerable.Repeat<RTListServerItem>(rtListServerItem, favStationItems.Count()).ToList();
                int position = 0;
                foreach (SynchronizedStation station in favStationItems)
                {
                    if (station.StationId < RTListServerItem.MANUAL_MASK_STATION_ID)
                        keyValuePairList.Add(new KeyValuePair<int, int>(station.StationId, station.UberId));
                    else
                        rtListItems.Insert(position, new RTListServerItem(station));
                    ++position;
                }
            }
            List<RTListServerItem> srvList = this._radioBusinessLogic.GetServerList(keyValuePairList, count, massRipping, false);

            // For server A, manual M, server B: the slots [null, null, null] become [null, M,
            // null, null], A and B fill index 0 and 2, and the trailing null is removed, giving A,
            // M, B.
            if (srvList != null && rtListItems != null)
            {
                int startIndex = 0;
                foreach (RTListServerItem serverItem in srvList)
                {
                    for (int index = startIndex; index < rtListItems.Count; ++index)
                    {
                        if (rtListItems[index] == null)
                        {
                            rtListItems[index] = serverItem;
                            startIndex = index;
                            break;
                        }
                    }
                }
            }

            // Drops slots left empty by the inserts or by server results cut short by count.
            if (rtListItems != null && rtListItems.Count > 0)
                rtListItems.RemoveAll(item => item == null);

            return rtListItems;
        }

        /// <summary>
        /// Builds one label per list with its station count, in dictionary order, except the active
        /// list's label, which goes to the front followed by a preview of its stations sized by the
        /// configured preview count.
        /// </summary>
        public object GetFavoriteListNames()
        {
            List<RTListItem> rtListItemList = new List<RTListItem>();
            foreach (string key in _radioBusinessLogic.DataModel.AllFavoriteStations.Keys)
            {
                int favoriteStationCount = this.GetFavoriteStationCount(key);
                RTListLabelItem rtListLabelItem = new RTListLabelItem(key, key, favoriteStationCount);
                rtListLabelItem.NavType = eRadioViewNavigationType.favorite;
                if (string.Compare(key, this._radioBusinessLogic.DataModel.ActiveFavoriteListName) == 0)
                {
                    rtListLabelItem.IsActive = true;
                    rtListItemList.Insert(0, rtListLabelItem);
                    List<RTListServerItem> favoritesServerList = this.GetFavoritesServerList(
                        key,
                        _radioBusinessLogic.AutoRipCfg.getPreviewFavoriteServers(), false);

                    if (favoritesServerList != null && favoritesServerList.Count > 0)
                        rtListItemList.InsertRange(1, favoritesServerList.Cast<RTListItem>());
                }
                else
                    rtListItemList.Add(rtListLabelItem);
            }

            return rtListItemList;
        }

        /// <summary>
        /// Reads the live sync collection, not the snapshot. With ids null it returns every manual
        /// station; otherwise it returns stations whose StationId is in ids, manual or not. A
        /// station in several lists appears once per list.
        /// </summary>
        public List<RTListServerItem> GetManualAddedStations(List<int> ids)
        {
            Dictionary<string, IEnumerable<SynchronizedStation>> curFavStations = this._favoriteSync.Items();
            List<IEnumerable<SynchronizedStation>> curItems = curFavStations.Values.ToList();

            List<SynchronizedStation> list = new List<SynchronizedStation>();


            foreach (IEnumerable<SynchronizedStation> item in curItems)
            {
                if (ids != null)
                {
                    list.AddRange(item.Where(itm => ids.Contains(itm.StationId)));
                }
                else
                {
                    list.AddRange(item.Where(itm => itm.StationId >= RTListServerItem.MANUAL_MASK_STATION_ID));
                }
            }

            return list.Select(p => new RTListServerItem(p)).ToList();
        }

        #endregion
    }
}
