/*
 * Holds the state behind a station list view: the visible list of server, label and static
 * entries, the pinned views, the breadcrumb trail, the toolbar button states and the station
 * counters. LoadList rebuilds the list from a result set and reuses live instances from the data
 * model for running or globally displayed streams, while the pin and favorite flags are synced
 * from the pin bar and the active favorite list. Changes raise Notify so bindings refresh. The
 * dispatcher of the constructing thread is captured so that some add and remove calls can marshal
 * list edits onto it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows.Threading;
using ManagedInterfaces;
using System.Windows;
using AutoRip;

namespace IxroVex.AutoRipContext
{
    public class RTListDataContext : BindableObject
    {

        protected List<RTListPinbarItem> _pinnedItems;
        protected List<RTListLabelItem> _breadcrumbItems;
        protected ObservableCollection<object> _serverList;
        /// <summary>
        /// Taken from the thread that runs the constructor; the single-item AddItem and the Remove
        /// methods Invoke onto it synchronously, so the context must be created on the thread that
        /// owns the bound list.
        /// </summary>
        protected Dispatcher _mainDispatcher;
        protected List<object> _selectedItems;
        protected bool _isHomeBtnEnabled;
        protected bool _isBackBtnEnabled;
        protected RTDataModel _dataModel;
        protected bool _isPinButtonEnabled;
        protected ePinButtonState _pinButtonState;
        protected int _totalStations;
        protected int _filteredStations;

        public RTListDataContext(RTDataModel dtModel)
		{
            _serverList = new ObservableCollection<object>();
            _mainDispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            _dataModel = dtModel;
            _breadcrumbItems = new List<RTListLabelItem>();
            _pinnedItems = new List<RTListPinbarItem>();
		}

        #region InfoBar
        /// <summary>
        /// A value of -1 on this or FilteredStations hides the info bar, so each setter also raises
        /// IsInfoBarVisible.
        /// </summary>
        public int TotatlStations
        {
            get { return _totalStations; }
            set
            {
                if (value != _totalStations)
                {
                    _totalStations = value;
                    Notify("TotatlStations");
                    Notify("IsInfoBarVisible");
                }
            }
        }

        public int FilteredStations
        {
            get { return _filteredStations; }
            set
            {
                if (value != _filteredStations)
                {
                    _filteredStations = value;
                    Notify("FilteredStations");
                    Notify("IsInfoBarVisible");
                }
            }
        }
        #endregion
        #region Nav history

        /// <summary>
        /// History of elements
        /// </summary>
        public List<RTListLabelItem> BreadcrumbItems
        {
            get { return _breadcrumbItems; }
        }

        /// <summary>
        /// Pinned place list
        /// </summary>
        public List<RTListPinbarItem> PinnedItems
        {
            get { return _pinnedItems; }
        }

        /// <summary>
        /// Pin the view
        /// </summary>
        /// <param name="lbl"></param>
        /// <returns>True if success</returns>
        public bool PinView(RTListLabelItem lbl)
        {
            //if already exist return
            if (FindPinnedItem(lbl) != null)
                return false;

            //always activate the flag (we might have some unexpected action)
            lbl.IsPinned = true;

            //add item and notify
            RTListPinbarItem pinbar = new RTListPinbarItem();
            // The label itself becomes the pin's target, so FindPinnedItem later matches the pin
            // against other labels through this element.
            pinbar.LastElement = lbl;
            _pinnedItems.Add(pinbar);
            Notify("PinnedItems");
            return true;
        }

        /// <summary>
        /// Linear scan that returns the first pin whose element IsNavigationEqual to the given
        /// label, or null; LoadList, PinView and UnPinView all rely on it.
        /// </summary>
        public RTListPinbarItem FindPinnedItem(RTListLabelItem lblItm)
        {
            foreach (RTListPinbarItem pin in PinnedItems) 
            {
                 if (pin.LastElement.IsNavigationEqual(lblItm))
                     return pin;   
            }
            return null;//not found
        }

        /// <summary>
        /// Remove the view pinning
        /// </summary>
        /// <param name="lblItm"></param>
        public void UnPinView(RTListLabelItem lblItm)
        {
            RTListPinbarItem pbItm = null;

            // A pin bar entry can be passed in directly, and its flag lives on the wrapped label;
            // a plain label is instead cleared and looked up among the pins.
            if (lblItm is RTListPinbarItem )
            {
                pbItm = (lblItm as RTListPinbarItem);
                pbItm.LastElement.IsPinned = false;
            }
            else
            {
                lblItm.IsPinned = false;
                pbItm = FindPinnedItem(lblItm);
            }

            //if found, remove
            if (pbItm != null)
                _pinnedItems.Remove(pbItm);

            // The pin entry is also taken out of TheList via the dispatcher, since pin entries can
            // appear there as items.
            RemoveItem(pbItm);
            Notify("PinnedItems");
        }

        #endregion

        #region Main lists

        public bool IsInfoBarVisible
        {
            // Example: TotatlStations 120 with FilteredStations -1 gives false; 120 and 35 give
            // true. Both start at 0, so the bar shows until a counter is set to -1.
            get { return (TotatlStations != -1 && FilteredStations != -1); }
        }

        public bool IsHomeBtnEnabled
        {
            get { return _isHomeBtnEnabled; }
            set 
            {
				if (value != _isHomeBtnEnabled) 
                {
					_isHomeBtnEnabled = value;
					Notify("IsHomeBtnEnabled");
				}
            }
        }

        public bool IsBackBtnEnabled
        {
            get { return _isBackBtnEnabled; }
            set
            {
                if (value != _isBackBtnEnabled)
                {
                    _isBackBtnEnabled = value;
                    Notify("IsBackBtnEnabled");
                }
            }
        }

        public bool IsPinButtonEnabled
        {
            get { return _isPinButtonEnabled; }
            set 
            {
                if (value != _isPinButtonEnabled)
                {
                    _isPinButtonEnabled = value;
                    Notify("IsPinButtonEnabled");
                }
            }
        }

        public ePinButtonState PinButtonState
        {
            get { return _pinButtonState; }
            set
            {
                if (value != _pinButtonState)
                {
                    _pinButtonState = value;
                    Notify("PinButtonState");
                }
            }
        }

        /// <summary>
        /// Update pin button for specified label
        /// </summary>
        /// <param name="lbl"></param>
        public void UpdatePinButton(RTListLabelItem lbl)
        {
            // The button is enabled from IsPinnable, and its shown state follows the label's
            // current IsPinned flag, which PinView, UnPinView and LoadList keep in step with the
            // pin list.
            IsPinButtonEnabled = lbl.IsPinnable;
            PinButtonState = (lbl.IsPinned) ? ePinButtonState.pinned : ePinButtonState.not_pinned ;
        }

        public ObservableCollection<object> TheList
        {
            get { return _serverList; }
            set 
            { 
                // Replacing the collection notifies the whole list, while edits through the
                // methods below change this instance in place.
                _serverList = value;
                Notify("TheList");
            }
        }

        public IRTListServerItem FindItem(int streamID)
        {
            // Only concrete RTListServerItem entries are searched; returns null when no stream
            // matches.
            return _serverList.OfType<RTListServerItem>().FirstOrDefault(itm => itm.StreamId == streamID);
        }

        public void AddItem(object itm, bool bCheckDuplicate)
        {
            // New entries go to the top of the list. With the check on, an entry already present
            // by Equals is skipped. This overload runs on the caller's thread, unlike the
            // dispatched overloads below.
            if ( (bCheckDuplicate && _serverList.IndexOf(itm) == -1 )  || !bCheckDuplicate)
                _serverList.Insert(0, itm);
            Notify("TheList");
        }

        public void AddItems(List<RTListServerItem> lstItm, bool chekcDuplicate)
        {
            // Appends in the given order at the end, each checked for duplicates only when asked.
            foreach (RTListServerItem itm in lstItm)
            {
                if ((chekcDuplicate && _serverList.IndexOf(itm) == -1) || !chekcDuplicate)
                    _serverList.Add(itm);
            }
            Notify("TheList");
        }

        public void AddItem(IRTListServerItem itm)
        {
            // The duplicate check and the insert both run on the UI thread, while Notify is raised
            // afterwards on the calling thread.
            _mainDispatcher.Invoke(DispatcherPriority.Normal, new Action( () =>
            {
                if (_serverList.IndexOf(itm) == -1)
                    _serverList.Insert(0, itm);
            }));
            Notify("TheList");
        }

        public void RemoveItem(object itm)
        {  
            _mainDispatcher.Invoke(DispatcherPriority.Normal, new Action( () =>
            {
                _serverList.Remove(itm);
            }));
            Notify("TheList");
        }

        public void RemoveItems(List<object> itms)
        {
            _mainDispatcher.Invoke(DispatcherPriority.Normal, new Action( () =>
            {
                foreach (object itm in itms)
                    _serverList.Remove(itm);
            }));
            Notify("TheList");
        }

        public void LoadList(object resultList)
        {
            List<RTListItem> lstServers = resultList as List<RTListItem>;
            // The field is replaced directly instead of through TheList, so bindings only learn of
            // the new collection from the Notify at the end; a result that is not a List of
            // RTListItem yields an empty list.
            _serverList = new ObservableCollection<object>();
            if (lstServers != null)
            {
                foreach (RTListItem listItem in lstServers)
                {
                    if (listItem is RTListServerItem)
                    {
                        RTListServerItem svrItm = listItem as RTListServerItem;
                        // Color and license are applied from the user's country settings before
                        // the running and global item checks decide which instance goes in the
                        // list.
                        svrItm.SetColorLicense(svrItm.Color, _dataModel.IsGemaRestrictedCountry, _dataModel.UserCountryCode);
                        RTListItem runitm = null;
                        // A stream that is already running keeps its live instance, so state held
                        // on it survives the reload; only its history flag is refreshed.
                        if (_dataModel.RunningItems.TryGetValue(svrItm.StreamId, out runitm))
                        {//replace
                            svrItm = null;//dispose
                            RTListServerItem runSv = runitm as RTListServerItem;
                            runSv.HasSongHistory = _dataModel.ServerListWithHistory.Contains(runSv.StreamId);
                            _serverList.Add(runSv);
                        }
                        else if (_dataModel.RTGlobalItemDisplay != null && _dataModel.RTGlobalItemDisplay.StreamId == svrItm.StreamId)
                        {//found item !!
                            // The item on global display is substituted for the fresh one, and its
                            // artist and title are copied into the list fields.
                            svrItm = _dataModel.RTGlobalItemDisplay;
                            svrItm.SetColorLicense(svrItm.Color, _dataModel.IsGemaRestrictedCountry, _dataModel.UserCountryCode);
                            svrItm.HasSongHistory = _dataModel.ServerListWithHistory.Contains(svrItm.StreamId);
                            //get name
                            svrItm.ArtistName = _dataModel.RTGlobalItemDisplay.Artist;
                            svrItm.TitleName = _dataModel.RTGlobalItemDisplay.Title;
                            _serverList.Add(svrItm);
                        }
                        else
                        {
                            svrItm.HasSongHistory = _dataModel.ServerListWithHistory.Contains(svrItm.StreamId);
                            _serverList.Add(svrItm);
                        }
                    }
                    else if (listItem is RTListLabelItem)
                        _serverList.Add(listItem);
                    else if (listItem is RTListStaticItem)
                        _serverList.Add(listItem);
                    else
                        _serverList.Add(listItem);

                    // Labels get their pin flag from the pin bar on each load, since the loaded
                    // label objects are new instances.
                    if (listItem is RTListLabelItem)
                    {
                        RTListLabelItem label = listItem as RTListLabelItem;
                        label.IsPinned = (FindPinnedItem(label) != null);                    
                    }
                }
            }

            //if favorites the following list ...
            {
                string currentActiveFavoriteList = _dataModel.ActiveFavoriteListName;
                // Favorites are marked only when an active list name exists and has an entry in
                // AllFavoriteStations; otherwise every server item keeps the flag it arrived with.
                if (!String.IsNullOrEmpty(currentActiveFavoriteList) && _dataModel.AllFavoriteStations.ContainsKey(currentActiveFavoriteList))
                    MarkStationsAsFavorites(_dataModel.AllFavoriteStations[currentActiveFavoriteList]);

                Notify("TheList");
            }

        }

        /// <summary>
        /// Currently selected item
        /// </summary>
        public List<object> SelectedItems
        {
            // The setter raises no notification, so bindings are not told of a new selection.
            get { return _selectedItems; }
            set
            {
                if (_selectedItems != value)
                    _selectedItems = value;
            }
        }

        public RTListServerItem FirstSelectedServerItem
        {
            get 
            {
                // Yields null both when nothing is selected and when the selection holds no server
                // item.
                return (SelectedItems != null && SelectedItems.Count > 0) ? SelectedItems.OfType<RTListServerItem>().FirstOrDefault() : null;
            }
        }

        public List<IRTListServerItem> AllServerItems
        {
            get
            {
                return TheList.OfType<IRTListServerItem>().ToList();
            }
        }

        public List<RTListServerItem> FavoritesSelectedServers
        {
            get
            {
                // Null means no selection at all, whereas an empty list means a selection with no
                // favorites; the same holds for the non-favorite list below.
                return (SelectedItems != null) ? SelectedItems.OfType<RTListServerItem>().Where(s => s.IsFavorite).ToList() : null;
            }
        }

        public List<RTListServerItem> NonFavoritesSelectedServers
        {
            get
            {
                return (SelectedItems != null)? SelectedItems.OfType<RTListServerItem>().Where(s => !s.IsFavorite).ToList(): null;
            }
        }

        /// <summary>
        /// Update toolbar history buttons
        /// </summary>
        /// <param name="currentNav"></param>
        public void UpdateToolbarHistory(RTListLabelItem currentNav)
        {
            // A new list instance is built each time. For currentNav C whose FullListToMe is
            // [main, A, B], the result is [C, A, B]: A and B get a right arrow, and the first
            // entry, C, has its arrow cleared. A null or main currentNav leaves the trail empty.
            _breadcrumbItems = new List<RTListLabelItem>();
            if (currentNav != null && currentNav.NavType != eRadioViewNavigationType.main)
            {
                _breadcrumbItems.Add(currentNav);

                if (currentNav.FullListToMe != null)
                {
                    foreach (RTListLabelItem item in currentNav.FullListToMe)
                    {
                        if (item.NavType != eRadioViewNavigationType.main)
                        {
                            item.HasRightArrow = true;
                            _breadcrumbItems.Add(item);
                        }
                    }
                }

                if (_breadcrumbItems.Count > 0)
                    _breadcrumbItems[0].HasRightArrow = false;
            }
            Notify("BreadcrumbItems");
        }

        public void UpdateNavigationSection(RadioViewNavigation navigation)
        {
            //update navigation buttons
            IsHomeBtnEnabled = navigation.IsHomeAvailable;
            IsBackBtnEnabled = navigation.HasHistory;
        }

        #endregion

        #region ListManipulator
        public void MoveItem(int oldIndex, int newIndex)
        {
            // Indices refer to the full list, labels and static entries included.
            _serverList.Move(oldIndex, newIndex);
        }

        /// <summary>
        /// If station is Deleted from favorites, we must take action within the list
        /// </summary>
        /// <param name="station"></param>
        public void MarkStationAsNonFavorite(SynchronizedStation station)
        {
            // Matches on Id against the station's UberId alone, so every list entry for that id is
            // cleared whatever its stream.
            TheList.OfType<RTListServerItem>().Where(itm => itm.Id == station.UberId).ToList().ForEach(srv => { srv.IsFavorite = false; });
        }

        /// <summary>
        /// When a favorite list is activated, we must mark stations within the current list 
        /// </summary>
        /// <param name="stations"></param>
        public void MarkStationsAsFavorites(IEnumerable<SynchronizedStation> stations)
        {
            // The query is lazy over TheList, so each pass below re-reads the current list.
            IEnumerable<RTListServerItem> lst = TheList.OfType<RTListServerItem>();

            //no favorite
            IEnumerable<RTListServerItem> nonFavs = lst.Where(itm => itm.IsFavorite == true);
            // Clears every current favorite first, so stations no longer in the given set lose the
            // flag.
            foreach (RTListServerItem itm in nonFavs)
                itm.IsFavorite = false;

            //any item with UberID = station.UberId and StreamId = station.StationId
            nonFavs = lst.Where(itm => stations.Select(st => st.UberId).Contains(itm.Id) && stations.Select(st => st.StationId).Contains(itm.StreamId));
            foreach (RTListServerItem itm in nonFavs)
                itm.IsFavorite = true;

            //subset for uber id only
            lst = lst.Except(nonFavs);
            nonFavs = lst.Where(itm => stations.Select(st => st.UberId).Contains(itm.Id));
            foreach (RTListServerItem itm in nonFavs)
                itm.IsFavorite = true;
        }

        public void UpdateHeaderNodes(eRadioViewNavigationType tpe, string name, int count)
        {
            // Only the first static entry of the given navigation type is updated; if there is
            // none, nothing happens.
            RTListStaticItem sta = TheList.OfType<RTListStaticItem>().FirstOrDefault(itm => itm.Type == tpe);
            if ( sta != null )
            {
                sta.Count = count;
                sta.Name = name;
            }
        }
        #endregion

    }

}
