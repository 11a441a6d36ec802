/*
 * Coordinates the radio station views, favorites, pinned categories, recently used stations and
 * recording for the radio feature, sitting between the UI data model (RTDataModel), the rip
 * manager and a managed-side business logic object. Station lists are fetched from a remote server
 * through QueryBuilder, AutoRipRemoteData and AutoRipServerListParser, usually on a
 * BackgroundWorker, and the results are pushed into the data model on the UI thread. Ripper and
 * track-change callbacks may arrive on other threads: stop events are queued under a lock and
 * drained by a 50 ms DispatcherTimer or by OnExit, while track-change stream IDs are queued until
 * RequestServersForTrackChange fetches them in one batch. Many methods use
 * ManagedRadioBussinessLogic without a null check, so its setter must run before them.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Net;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;

using ManagedInterfaces;
using IxroVex.TormeraSync;
using IxroVex.Utils;

using jData;

using AutoRip;

namespace IxroVex.AutoRipContext
{
    /// <summary>
    /// Serves as the radio item player (through ItemPlayerBase), implements the radio business
    /// logic interface and is notified when the synced LRU station and pinned category collections
    /// change; the Guid attribute gives the class a fixed COM identifier.
    /// </summary>
    [Guid("47DC5514-702F-42ED-8FCF-FC8B5D4E29C8")]
    public class RTBusinessLogic : GlobalPlayer.ItemPlayerBase, IRadioBussinessLogic, IxroVex.TormeraSync.GenericSync.ISyncCollectionListener
    {
        /// <summary>
        /// Created with TrackInfoCompleted as its callback; UpdateTrackName asks it for cover art,
        /// which is either returned at once or delivered later through that callback.
        /// </summary>
        TrackInfoRetriever trackInfoRetriever;
        
        /// <summary>
        /// Navigation worker; NavigateTo cancels a busy instance and replaces it with a fresh one
        /// on every navigation, so only the newest worker carries the current request.
        /// </summary>
        BackgroundWorker _worker=null;
        IAutoRipConfig    _autoCfg=null;
        ICommonConfig _cmnCfg;
        ITormeraKernel  _tormeraKernel=null;
        RTDataModel _rtDataModel = null;
        RadioFavoritesBusinessLogic _rtFavBusinessLogic = null;
        AutoRipRemoteData           _dataProvider =null;
       
        /// <summary>
        /// Turns raw data from _dataProvider into RadioViewServerResponse, StreamMirrors and
        /// StationsCount objects.
        /// </summary>
        protected AutoRipServerListParser _dataParser = null;
        RTRecordingTimerBusinessLogic _recordingTimerBusinessLogic;
  
        IFeaturesValidator  _featuresValidator =null;
        
        ItemListOperationHelper _rtListOpHelper=null;
        FailedServerManager  _failedServerManager =null;
    
        RipperManager  _ripManager=null;

        IManagedRadioBussinessLogic _managedBusinessLogic=null;
        RippingLimitationBusinessLogicInterface _limitBusinessLogic;

        /// <summary>
        /// _uploadCutInfoTimer ticks hourly to upload cut statistics; _processedStoppedEvenst ticks
        /// every 50 ms only while stop events are pending, then stops itself.
        /// </summary>
        DispatcherTimer _uploadCutInfoTimer,_processedStoppedEvenst;

        /// <summary>
        /// _stoppedServersSynckLock guards _stoppedServers and _startedServersSynckLock guards
        /// _startedServers; both lists are touched by ripper callbacks from other threads.
        /// </summary>
        readonly Object _stoppedServersSynckLock = new Object();
        readonly Object _startedServersSynckLock = new Object();

        /// <summary>
        /// Pending stop events as (stream ID, stop code) pairs, added by OnRipperStopped and
        /// consumed by processedStoppedEvents_Tick or OnExit.
        /// </summary>
        List<KeyValuePair<int, int>> _stoppedServers = new List<KeyValuePair<int, int>>();
        /// <summary>
        /// Stream IDs reported by OnRipperStarted; an entry is removed once a stop event for that
        /// stream is processed, and OnExit waits until the list is empty.
        /// </summary>
        List<int> _startedServers = new List<int>();
        ManualResetEvent _eventWaitExit = new ManualResetEvent(true);
        
        QueryBuilder _queryBuilder;
        RadioStationsRestrictionsDataModel _radioStationsRestrictionsDataModel;
        
        /// <summary>
        /// Lets the unauthorized-access dialog appear only once per navigation;
        /// ViewServerWebException clears it and NavigateTo sets it again.
        /// </summary>
        bool _showViewServerErrorMessage = true;

        /// <summary>
        /// Kept in a field so the exact delegate instance added in the constructor can be removed
        /// in UnSubscribeTCEvents.
        /// </summary>
        TormeraEvents.TormeraEventDelegate   eventTrackChange;

        /// <summary>
        /// Stream IDs whose track changed, filled from the event thread and AddTrackChangeOnServers
        /// and emptied by RequestServersForTrackChange; the list object itself is the lock.
        /// </summary>
        List<int> _trackChangeOnServers = new List<int>();
        
        
        public event showSoftStopMessageDelegate showSoftStopFinnishMessageEvent;

        /// <summary>
        /// Builds the collaborators in dependency order: configuration and kernel first, then the
        /// restrictions model, the query builder that reads it, the data model, the rip manager and
        /// the limit logic that needs the rip manager; it then registers sync listeners, the
        /// track-change handler and the hourly upload timer. ManagedRadioBussinessLogic is not
        /// assigned here.
        /// </summary>
        public RTBusinessLogic(ITormeraInterfaces tormeraInterfaces)
        {
            using (new ScopedTraceNET("RTBusinessLogic ctor"))
            {
                trackInfoRetriever = new TrackInfoRetriever(this.TrackInfoCompleted);
                CriticalOperationState = false;
                _autoCfg = tormeraInterfaces.getTormeraConfig().getAutoRipConfig();
                _cmnCfg = tormeraInterfaces.getTormeraConfig().getCommonConfig();
                _tormeraKernel = tormeraInterfaces.getTormeraKernel();
                _featuresValidator = tormeraInterfaces.getFeaturesValidator();
                
                _dataProvider = new AutoRipRemoteData();
                // Every failed request from the data provider is routed to ViewServerWebException,
                // which reacts only to HTTP 401.
                _dataProvider.onServerRequestErrorEvent += ViewServerWebException;
                _dataParser = new AutoRipServerListParser();

                _radioStationsRestrictionsDataModel = new RadioStationsRestrictionsDataModel(AutoRipCfg.getRadioStationsRestrictionsCfg());

                _queryBuilder = new QueryBuilder(_radioStationsRestrictionsDataModel);
                // These are static QueryBuilder settings, so they apply to every QueryBuilder,
                // including the temporary one built in UpdateAvailableStations.
                QueryBuilder.CountryCode = _cmnCfg.getCountryCodeFromServer();
                QueryBuilder.CurrentLanguage = _cmnCfg.getLanguage();
                QueryBuilder.TormeraVersion = tormeraInterfaces.getTormeraKernel().getOwnAppVersionString();
                QueryBuilder.Latitude = _cmnCfg.getLatitudeFromServer();
                QueryBuilder.Longitude = _cmnCfg.getLongitudeFromServer();
                // The sort type is stored as an int in the configuration and cast to the enum;
                // ChangeStationsSorting writes it back the same way.
                QueryBuilder.SortType = (eStationsSortType)_autoCfg.getSortType();

                _rtDataModel = new RTDataModel(_featuresValidator, _queryBuilder);
                _rtDataModel.UserCountryCode = _cmnCfg.getCountryCodeFromServer();
                _rtDataModel.IsGemaRestrictedCountry = _autoCfg.isUserInGemaRestrictedCountry();
                
                // The rip manager receives this instance, the data model and the interfaces; it
                // must exist before RippingLimitBusinessLogic, which takes it as an argument.
                _ripManager = new RipperManager(this, _rtDataModel, tormeraInterfaces);

                _rtFavBusinessLogic = new RadioFavoritesBusinessLogic(this);
                _failedServerManager = new FailedServerManager();
                _rtListOpHelper = new ItemListOperationHelper();
       

                RTListServerItem.IsDebugShowRipCutSDK = _autoCfg.getDebugShowRipCutSDK();

                _limitBusinessLogic = new RippingLimitBusinessLogic(_featuresValidator, _autoCfg, _ripManager);

                playerDataModel.IsPositionSliderVisible = false;
                // Registers this object as the AutoRip player of the global playlist, so the
                // global player routes radio playback to startActualPlayer and stopActualPlayer.
                GlobalPlayer.PlayList.AutoRipPlayerInstance = this;

                // Both registrations lead to ItemListModified, which tells the two collections
                // apart by reference.
                IxroVex.TormeraSync.TormeraSync.Instance().LRUStations.AddListener(this);
                IxroVex.TormeraSync.TormeraSync.Instance().PinnedRadioCategories.AddListener(this);

                // Created but not started; OnRipperStopped starts it when the first stop event of
                // a batch arrives.
                _processedStoppedEvenst = new DispatcherTimer();
                _processedStoppedEvenst.Interval = new TimeSpan(0, 0, 0, 0, 50);
                _processedStoppedEvenst.Tick += new EventHandler(processedStoppedEvents_Tick);

                _uploadCutInfoTimer = new DispatcherTimer();
                // TimeSpan(1, 0, 0) is one hour; this timer starts immediately and calls
                // ManagedRadioBussinessLogic on each tick.
                _uploadCutInfoTimer.Interval = new TimeSpan(1, 0, 0);
                _uploadCutInfoTimer.Tick += new EventHandler(uploadCutInfoTimer_Tick);
                _uploadCutInfoTimer.Start();

                // Placeholder worker so NavigateTo can check IsBusy on the first navigation; it
                // has no DoWork handler and is never run.
                _worker = new BackgroundWorker();
                _worker.WorkerSupportsCancellation = true;

                eventTrackChange = new TormeraEvents.TormeraEventDelegate(TrackChangeListener);
                TormeraEvents.TormeraEventsFacade.Instance.RadioTrackChangedEvent += eventTrackChange;

                // Created last and given this instance, so all other members it may reach are
                // already in place.
                _recordingTimerBusinessLogic = new RTRecordingTimerBusinessLogic(_autoCfg, this);
            }
        }

        #region Public properties


        /// <summary>
        /// Only initialised to false here; IsCriticalOperationActive computes its answer
        /// independently of this property.
        /// </summary>
        public bool CriticalOperationState { get; set; }

        public QueryBuilder QBuilder
        {
            get { return _queryBuilder; }
        }

        public IFeaturesValidator FeaturesValidator
        {
            get { return _featuresValidator; }
        }

        public IAutoRipConfig AutoRipCfg
        {
            get { return _autoCfg; }
        }

        public IRadioDataModel DataModel
        {
            get { return _rtDataModel; }
        }

        public IRadioFavoritesBusinessLogic RadioFavBsLogic
        {
            get { return _rtFavBusinessLogic; }
        }
        
        public RippingLimitationBusinessLogicInterface LimitationBusinessLogic
        {
            get { return _limitBusinessLogic; }
        }

        public IFailedServerManager FailedSrvManager
        {
            get { return _failedServerManager; }
        }

        public ItemListOperationHelper RTOperationHelper
        {
            get { return _rtListOpHelper; }
        }

        public RipperManager RipManager
        {
            get { return _ripManager; }
        }

        /// <summary>
        /// The setter is the only place _managedBusinessLogic is assigned.
        /// </summary>
        public IManagedRadioBussinessLogic ManagedRadioBussinessLogic
        {
            get { return _managedBusinessLogic; }
            set { _managedBusinessLogic = value; }
        }

        public RTRecordingTimerBusinessLogic RecordingTimerBusinessLogic
        {
            get { return _recordingTimerBusinessLogic; }
        }

        public IRadioStationsRestrictionsDataModel StationsRestrictionsDataModel
        {
            get { return _radioStationsRestrictionsDataModel; }
        }

        #endregion
        #region Timer handlers

        private void uploadCutInfoTimer_Tick(object sender, EventArgs e)
        {
            // Runs once an hour from the constructor's timer; ManagedRadioBussinessLogic has to be
            // set by then.
            this.ManagedRadioBussinessLogic.UploadCutStatistics();
        }
        #endregion

        #region Wished Hunting and AutoRip

        /// <summary>
        /// Sets the wish-hunting flag at once and queues the view work on the UI thread.
        /// </summary>
        public void StartWishHunting()
        {
            DataModel.IsWishHuntingActive = true;
           
            UIDispatcher.BeginInvoke
            (
                        () =>
                        {
                            // Checked inside the queued action, so it sees the state at the time
                            // it runs; the first call performs the same setup as InitMainView and
                            // returns without calling UpdateSpecialNodes.
                            if (!_rtDataModel.IsMainInit)
                            {
                                _rtDataModel.IsMainInit = true;
                                BuildPinnedItems();
                                this.NavigateHome();
                                this.SelectFavoriteList(_autoCfg.getActiveFavoriteListName());
                                return;
                            }
                            _rtDataModel.UpdateSpecialNodes();
                        }
            );
        }

        public void StopWishHunting()
        {   
            // Before the main view is initialised nothing is changed, not even the wish-hunting
            // flag.
            if (!_rtDataModel.IsMainInit)
            {
                return;
            }

            DataModel.IsWishHuntingActive = false;
            _rtDataModel.UpdateSpecialNodes();
        }

        private void ViewServerWebException(HttpStatusCode statusCode)
        {
            // Only HTTP 401 shows the dialog, and clearing the flag keeps further 401 responses of
            // the same navigation from showing it again until NavigateTo resets it.
            if (_showViewServerErrorMessage && statusCode == HttpStatusCode.Unauthorized)
            {
                _showViewServerErrorMessage = false;

                _tormeraKernel.ShowUnauthorizedAccessToTormeraViewsDialog();
            }
        }

        #endregion

        #region Favorite

        public void AddSelectedStationsToFav()
        {
            // Uses only the selected stations that are not yet favorites, so already-favorite rows
            // are not added twice.
            AddFavoriteStations(_rtDataModel.RipDataContext.NonFavoritesSelectedServers);
        }

        public void DeleteSelectedStationsFromFav()
        {
            // Uses only the selected stations that are already favorites.
            DeleteFavoriteStations(_rtDataModel.RipDataContext.FavoritesSelectedServers);
        }

        /// <summary>
        /// Invoked on Add to favorite action from MiniPlayer
        /// </summary>
        /// <param name="streamIDList">List of the stations ID</param>
      
        public void AddFavoriteStationFromMiniPlay(List<int> streamIDList)
        {
            // When no favorite list is active yet, the configured one is selected first so the
            // stations land in a list.
            if (_rtDataModel.ActiveFavoriteListName == null)
            {
                SelectFavoriteList(_autoCfg.getActiveFavoriteListName());
            }

            // Stream IDs below MANUAL_MASK_STATION_ID are server stations, sent to the server as
            // (ID, -1) pairs; IDs at or above it are manually added stations looked up among local
            // items.
            List<KeyValuePair<int, int>> keys = new List<KeyValuePair<int, int>>();
            List<RTListServerItem> retList = new List<RTListServerItem>();
            // Candidates come from the visible list and the running items; the same station can
            // appear in both, and FirstOrDefault takes the first match.
            List<RTListServerItem> allServerItems = _rtDataModel.RipDataContext.TheList.OfType<RTListServerItem>()
                                                                                        .Concat(_rtDataModel.RunningItems.Values.OfType<RTListServerItem>())
                                                                                        .Where(itm => itm.Id >= RTListServerItem.MANUAL_MASK_STATION_ID)
                                                                                        .ToList();

            
            // Example: for IDs [120, MANUAL_MASK_STATION_ID + 3], 120 becomes the pair (120, -1)
            // and the second is searched in allServerItems; a manual ID found nowhere is skipped
            // without notice.
            foreach (int streamid in streamIDList)
            {
                if (streamid < RTListServerItem.MANUAL_MASK_STATION_ID)
                {
                    keys.Add(new KeyValuePair<int, int>(streamid, -1));
                }
                else
                {
                    RTListServerItem itmFound = allServerItems.FirstOrDefault(itm => itm.Id == streamid);
                    if (itmFound != null)
                    {
                        retList.Add(itmFound);
                    }
                }
            }

            List<RTListServerItem> webStations = null;
            // The server is queried only when at least one server station was requested.
            if (keys.Count > 0)
            {
                webStations = GetServerList(keys, -1, false, false);
            }

            // Server results come first in the combined list, followed by the manual stations.
            if (webStations != null || retList != null)
            {
                List<RTListServerItem> lst = new List<RTListServerItem>();
                if (webStations != null)
                {
                    lst.AddRange(webStations);
                }
                if (retList != null)
                {
                    lst.AddRange(retList);
                }


                // The bool result of AddFavoriteStations is not used here.
                AddFavoriteStations(lst);
            }
        }

        /// <summary>
        /// Remove the list of stations from the favorites ( invoked from MiniPlayer )
        /// </summary>
        /// <param name="streamIDList">List of Stations ID</param>
        public void DeleteFavoriteStationFromMiniPlay(List<int> streamIDList)
        {
            // Same preparation as in AddFavoriteStationFromMiniPlay so the deletion targets an
            // active list.
            if (_rtDataModel.ActiveFavoriteListName == null)
            {
                SelectFavoriteList(_autoCfg.getActiveFavoriteListName());
            }

            // Stations are split the same way as when adding: server IDs become (ID, -1) pairs,
            // manual IDs are looked up locally.
            List<KeyValuePair<int, int>> keys = new List<KeyValuePair<int, int>>();
            List<RTListServerItem> allServerItems = _rtDataModel.RipDataContext.TheList.OfType<RTListServerItem>()
                                                                                        .Concat(_rtDataModel.RunningItems.Values.OfType<RTListServerItem>())
                                                                                        .Where(itm => itm.Id >= RTListServerItem.MANUAL_MASK_STATION_ID)
                                                                                        .ToList();
            List<RTListServerItem> retList = new List<RTListServerItem>();

            foreach (int streamid in streamIDList)
            {
                if (streamid < RTListServerItem.MANUAL_MASK_STATION_ID)
                {
                    keys.Add(new KeyValuePair<int, int>(streamid, -1));
                }
                else
                {
                    RTListServerItem itmFound = allServerItems.FirstOrDefault(itm => itm.Id == streamid);
                    if (itmFound != null)
                    {
                        retList.Add(itmFound);
                    }
                }
            }

            List<RTListServerItem> webStations = null;
            if (keys.Count > 0)
            {
                // Server stations are resolved through a synchronous POST before they can be
                // removed.
                webStations = GetServerList(keys, -1, false, false);
            }

            if (webStations != null || retList != null)
            {
                List<RTListServerItem> lst = new List<RTListServerItem>();
                if (webStations != null)
                {
                    lst.AddRange(webStations);
                }
                if (retList != null)
                {
                    lst.AddRange(retList);
                }


                // Deletion receives server results first, then manual stations.
                DeleteFavoriteStations(lst);
            }
        }

        /// <summary>
        /// Add manual stations to favorite
        /// </summary>
        /// <param name="mn"></param>
        public void AddManualFavoriteStation(IManualAddedStation mn)
        {       
            Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.debug, string.Format("AddManualFavoriteStation, url={0}", mn.MirrorUrl));

            // The next manual ID from the favorites logic is written to both StationId and
            // StreamId, so lookups by either value match this station.
            mn.StationId = mn.StreamId = _rtFavBusinessLogic.GetLastManualStationId();

            List<RTListServerItem> lst = new List<RTListServerItem>();
            
            RTListServerItem itm = new RTListServerItem(mn);
            lst.Add(itm);
            // The station becomes an LRU entry only when the favorites logic accepted it; adding
            // to LRUStations raises ItemListModified, which refreshes LRU views on the UI thread.
            bool added = AddFavoriteStations(lst);

            if (added)
            {
                IxroVex.TormeraSync.TormeraSync.Instance().LRUStations.Add(new LRUStation() { StreamId = mn.StreamId, StationId = mn.StationId });
            }

            // On the main view the new item is inserted right after the LRU label, e.g. label at
            // index 4 gives index 5; without a label it goes to index 0.
            if (_rtDataModel.IsMainInit && _rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.main)
            {
                int index = 0;
                var lruNodeParent = _rtDataModel.RipDataContext.TheList.OfType<RTListLabelItem>().FirstOrDefault(it => it.NavType == eRadioViewNavigationType.lru);
                if (lruNodeParent != null)
                {
                    index = _rtDataModel.RipDataContext.TheList.IndexOf(lruNodeParent);

                    if (index != -1)
                    {
                        ++index;
                    }
                }
                _rtDataModel.RipDataContext.TheList.Insert(index, itm);
            }
        }
        
        /// <summary>
        /// The list of station recepts to add to favorites
        /// </summary>
        /// <param name="lst"> List of stations</param>
        /// <returns> Indicator which determines if the current operation is valid. 
        /// Eg. attempt to add manual station or station list already existing in favorites list.</returns>
        public bool AddFavoriteStations(List<RTListServerItem> lst)
        {
            // Returns false without touching the UI when the favorites logic rejects the list, for
            // example a list that already exists in favorites.
            Logger.Instance().WriteLog(BelsaTra.Utils.LogLevels.debug, "AddFavoriteStations");
            
            if (!_rtFavBusinessLogic.AddStations(lst))
            {
                return false;
            }

            // View updates are skipped before the main view is initialised; favorite marks and
            // button states below are updated in either case.
            if (_rtDataModel.IsMainInit)
            {
                // Rows are only inserted when the viewed favorite list is the active one, since
                // stations are always added to the active list.
                if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favorite 
                    && string.Compare(_rtDataModel.CurrentFavoriteList, _rtDataModel.ActiveFavoriteListName) == 0)
                {
                    // Insert new stations in the list currently viewed
                    _rtDataModel.RipDataContext.AddItems(lst, true);

                    // Update the header ( count in 'and x More')
                    _rtDataModel.RipDataContext.UpdateHeaderNodes(eRadioViewNavigationType.favorite,
                                                                  _rtDataModel.ActiveFavoriteListName,
                                                                  _rtFavBusinessLogic.GetFavoriteStationCount(_rtDataModel.ActiveFavoriteListName));
                }
                else if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favoritelist_manager)
                {
                    // In the favorites manager only the count on the active list's label changes;
                    // no station rows are shown there.
                    RTListLabelItem itemToModify = _rtDataModel.RipDataContext.TheList.OfType<RTListLabelItem>()
                                                                                   .FirstOrDefault(itm => itm.NavType == eRadioViewNavigationType.favorite && itm.IsActive);
                   
                    if (itemToModify != null)
                    {
                        itemToModify.Count = _rtFavBusinessLogic.GetFavoriteStationCount(_rtDataModel.ActiveFavoriteListName);
                    }
                }
            }

            // Guarded because ActiveFavoriteListName may not be a key of AllFavoriteStations.
            if (_rtDataModel.AllFavoriteStations.ContainsKey(_rtDataModel.ActiveFavoriteListName))
            {
                _rtDataModel.RipDataContext.MarkStationsAsFavorites(_rtDataModel.AllFavoriteStations[_rtDataModel.ActiveFavoriteListName]);
            }

            // Favorite marks change which add/delete actions apply to the selection, so button
            // states are recomputed.
            ListSelectionChanged();

            List<int> streamIDList = new List<int>();

            foreach (RTListServerItem itm in lst)
            {
                streamIDList.Add(itm.StreamId);
            }
            // The mini player is told which stream IDs are now favorites.
            ManagedRadioBussinessLogic.UpdateMiniPlayStationsFavState(streamIDList, true);
            return true;
        }

        /// <summary>
        /// The list of stations recepts to remove from favorites
        /// </summary>
        /// <param name="lst">The stations to delete</param>
        public void DeleteFavoriteStations(List<RTListServerItem> lst)
        {
            // An object copy is taken before DeleteStations because RemoveItems takes objects, and
            // it is reused later for the mini player IDs.
            var lstConverting = lst.OfType<object>().ToList();
            _rtFavBusinessLogic.DeleteStations(lst);
            // The item shown in the global display is a separate object, so its favorite flag is
            // cleared explicitly when its stream is deleted.
            if (_rtDataModel.RTGlobalItemDisplay != null)
            {
                if (lst.Find(fav => fav.StreamId == _rtDataModel.RTGlobalItemDisplay.StreamId) != null)
                {
                    _rtDataModel.RTGlobalItemDisplay.IsFavorite = false;
                }
            }
            if (_rtDataModel.IsMainInit)
            {
                // Rows are removed only when the viewed list is the active list, and the header
                // count is then refreshed from the favorites logic.
                if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favorite 
                    && string.Compare(_rtDataModel.CurrentFavoriteList, _rtDataModel.ActiveFavoriteListName) == 0)
                {
                    // Delete stations from the active favorites list that is viewed
                    _rtDataModel.RipDataContext.RemoveItems(lstConverting);

                    // Update the header ( count in 'and x More')
                    _rtDataModel.RipDataContext.UpdateHeaderNodes(eRadioViewNavigationType.favorite,
                                                                  _rtDataModel.ActiveFavoriteListName,
                                                                  _rtFavBusinessLogic.GetFavoriteStationCount(_rtDataModel.ActiveFavoriteListName));
                }
                else if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favoritelist_manager)
                {
                    // Delete stations from the active favorites list that is currently viewed
                    _rtDataModel.RipDataContext.RemoveItems(lstConverting);

                    // In the favorites manager the active list's label count is refreshed after
                    // the removal.
                    RTListLabelItem itemToModifly = _rtDataModel.RipDataContext.TheList.OfType<RTListLabelItem>()
                                                                                     .FirstOrDefault(itm => itm.NavType == eRadioViewNavigationType.favorite && itm.IsActive);
                    if (itemToModifly != null)
                    {
                        itemToModifly.Count = _rtFavBusinessLogic.GetFavoriteStationCount(_rtDataModel.ActiveFavoriteListName);
                    }
                }
            }

            // Remaining favorites of the active list are marked again in the visible list.
            if (_rtDataModel.AllFavoriteStations.ContainsKey(_rtDataModel.ActiveFavoriteListName))
            {
                _rtDataModel.RipDataContext.MarkStationsAsFavorites(_rtDataModel.AllFavoriteStations[_rtDataModel.ActiveFavoriteListName]);
            }

            ListSelectionChanged();
            List<int> streamIDList = new List<int>();
            // Walks the object copy, casting each element back to RTListServerItem to collect its
            // stream ID.
            foreach (RTListServerItem itm in lstConverting)
            {
                streamIDList.Add(itm.StreamId);
            }
            ManagedRadioBussinessLogic.UpdateMiniPlayStationsFavState(streamIDList, false);
        }

        public void MoveFavoriteStation(int index, int newIndex)
        {
            // Indexes refer to the favorite list currently viewed, which may differ from the
            // active one; the section and navigation are refreshed afterwards.
            _rtFavBusinessLogic.MoveFavoriteStation(index, newIndex, _rtDataModel.CurrentFavoriteList);
            _rtDataModel.UpdateFavoriteSection();
            _rtDataModel.RipDataContext.UpdateNavigationSection(_rtDataModel.Navigation);
        }

        /// <summary>
        /// Adds new favorite list
        /// </summary>
        /// <param name="name">favorite list name</param>
        public void AddFavoriteList(string name)
        {
            // An existing name leaves everything unchanged.
            if (_rtDataModel.AllFavoriteStations.ContainsKey(name))
            {
                return;
            }

            _rtFavBusinessLogic.AddFavoriteList(name);
        }

        /// <summary>
        /// Renames the viewed list; when it is also the active list it is reselected under the new
        /// name, which persists that name to the configuration.
        /// </summary>
        public void RenameCurrentFavoriteListName(string newName)
        {
            // Change the value in the Favorite manager view
            _rtFavBusinessLogic.RenameFavoriteListName(_rtDataModel.CurrentFavoriteList, newName);

            if (string.Compare(_rtDataModel.CurrentFavoriteList, _rtDataModel.ActiveFavoriteListName) == 0)
            {
                SelectFavoriteList(newName);
            }

           
            _rtDataModel.RipDataContext.UpdateHeaderNodes(eRadioViewNavigationType.favorite,
                                                          newName,
                                                          _rtFavBusinessLogic.GetFavoriteStationCount(newName));

            // A pin of the current favorite view is removed before the data model is renamed.
            bool isCurrentPinned = false;
            if (_rtDataModel.Navigation.CurrentNavigation.NavType == eRadioViewNavigationType.favorite)
            {
                isCurrentPinned = _rtDataModel.RipDataContext.FindPinnedItem(_rtDataModel.Navigation.CurrentNavigation) != null;
            }
            
            if (isCurrentPinned)
            {
                UnPinCurrentView();    
            }

            // The data model rename happens after the favorites logic rename and header update,
            // and the favorite section and navigation are refreshed last.
            _rtDataModel.RenameFavList(newName);
            _rtDataModel.UpdateFavoriteSection(); 
            _rtDataModel.RipDataContext.UpdateNavigationSection(_rtDataModel.Navigation);
        }

        public void DeleteFavoriteList()
        {
            // Deletes the viewed list; when it was the active one and other lists remain,
            // SelectFavoriteList picks the first remaining list because the given name is not a
            // list.
            _rtFavBusinessLogic.DeleteFavoriteList(_rtDataModel.CurrentFavoriteList);
            if (_rtDataModel.CurrentFavoriteList == _rtDataModel.ActiveFavoriteListName 
                && _rtDataModel.AllFavoriteStations.Keys.Count > 0)
            {
                SelectFavoriteList("");
            }
            // The deleted list can no longer be shown, so the view returns to the previous
            // navigation entry.
            NavigateBack();
        }
        
        public void OnSetCurrentFavoriteList()
        {
            SelectFavoriteList(_rtDataModel.CurrentFavoriteList);
        }

        /// <summary>
        /// Makes a list active: names are compared case-insensitively, so selecting "rock" while
        /// "Rock" is active returns at once; an unknown name falls back to the first list, and with
        /// no lists the active name stays as it was.
        /// </summary>
        public void SelectFavoriteList(string favoriteListName)
        {
            if (string.Compare(_rtDataModel.ActiveFavoriteListName, favoriteListName, true) == 0)
            {
                return;
            }

            if (_rtDataModel.AllFavoriteStations.ContainsKey(favoriteListName))
            {
                _rtDataModel.ActiveFavoriteListName = favoriteListName;
            }
            else if ( _rtDataModel.AllFavoriteStations.Keys.Count > 0)
            {
                _rtDataModel.ActiveFavoriteListName = _rtDataModel.AllFavoriteStations.Keys.First();
            }


            // Marks and the favorite section are only updated when the active name is set and
            // exists.
            if (!string.IsNullOrEmpty(_rtDataModel.ActiveFavoriteListName) && _rtDataModel.AllFavoriteStations.ContainsKey(_rtDataModel.ActiveFavoriteListName))
            {
                _rtDataModel.RipDataContext.MarkStationsAsFavorites(_rtDataModel.AllFavoriteStations[_rtDataModel.ActiveFavoriteListName]);
                _rtDataModel.UpdateFavoriteSection();
            }

            // The mini player state is cleared and rebuilt from the StationId of every station in
            // the active list.
            ManagedRadioBussinessLogic.ClearMiniPlayStationsFavState();
            List<int> streaIDList = new List<int>();
            if (!string.IsNullOrEmpty(_rtDataModel.ActiveFavoriteListName) && _rtDataModel.AllFavoriteStations.ContainsKey(_rtDataModel.ActiveFavoriteListName))
            {
                foreach (ManagedInterfaces.SynchronizedStation stn in _rtDataModel.AllFavoriteStations[_rtDataModel.ActiveFavoriteListName])
                {
                    streaIDList.Add(stn.StationId);
                }
            }
            ManagedRadioBussinessLogic.UpdateMiniPlayStationsFavState(streaIDList, true);

            // The resulting active name is saved so the next start selects it again.
            _autoCfg.setActiveFavoriteListName(_rtDataModel.ActiveFavoriteListName);
        }

        public void RefreshFavorites()
        {
            // Without a current navigation there is no view to refresh.
            if ( _rtDataModel.CurrentRadioNavigation == null )
            {
                return;
            }

            if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favoritelist_manager)
            {
                // The result of GetFavoriteListNames is cast directly, so it must really be a
                // List<RTListItem>, otherwise an InvalidCastException is thrown.
                LoadNavigationView((List<RTListItem>)_rtFavBusinessLogic.GetFavoriteListNames());
            }
            else if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favorite)
            {
                // If the viewed list no longer exists, the active selection moves to the first
                // remaining list when needed and the view goes back.
                if (!_rtDataModel.AllFavoriteStations.ContainsKey(_rtDataModel.CurrentFavoriteList))
                {
                    if ( string.Compare(_rtDataModel.CurrentFavoriteList, _rtDataModel.ActiveFavoriteListName) == 0 && _rtDataModel.AllFavoriteStations.Keys.Count > 0)
                    {
                        SelectFavoriteList("");
                    }
                    NavigateBack();
                }
                else
                {
                    List<RTListServerItem> srvList = _rtFavBusinessLogic.GetFavoritesServerList(_rtDataModel.CurrentFavoriteList, -1, false);
                    List<RTListItem> generalList = srvList.Cast<RTListItem>().ToList();

                    // Example: a list with 7 stations gives a header with Count 7 placed before
                    // the 7 station rows.
                    var currentFavHeader = _rtDataModel.GetHeaderNode(eRadioViewNavigationType.favorite);
                    if (currentFavHeader != null)
                    {               
                        currentFavHeader.Name = _rtDataModel.CurrentFavoriteList;
                        currentFavHeader.Count = generalList.Count;
                        generalList.Insert(0, currentFavHeader);
                    }
                    LoadNavigationView(generalList);
                }
            }
            else if (_rtDataModel.AllFavoriteStations.ContainsKey(_rtDataModel.ActiveFavoriteListName))
            {
                _rtDataModel.RipDataContext.MarkStationsAsFavorites(_rtDataModel.AllFavoriteStations[_rtDataModel.ActiveFavoriteListName]);
            }

            // Shared refresh for every view: mass ripping button, favorite section, navigation and
            // the mini player favorite state.
            _rtDataModel.UpdateStartMassRippingButtonState();
            _rtDataModel.UpdateFavoriteSection();
            _rtDataModel.RipDataContext.UpdateNavigationSection(_rtDataModel.Navigation);

            ManagedRadioBussinessLogic.ClearMiniPlayStationsFavState();
            List<int> streaIDList = new List<int>();
            if (_rtDataModel.AllFavoriteStations.ContainsKey(_rtDataModel.ActiveFavoriteListName))
            {
                foreach (ManagedInterfaces.SynchronizedStation stn in _rtDataModel.AllFavoriteStations[_rtDataModel.ActiveFavoriteListName])
                {
                    streaIDList.Add(stn.StationId);
                }
            }
            ManagedRadioBussinessLogic.UpdateMiniPlayStationsFavState(streaIDList, true);
        }
        #endregion

        #region Handling the last selection changed
        /// <summary>
        /// Build must run first so the helper reflects the current selection; every button and menu
        /// flag is then read from that helper.
        /// </summary>
        public void ListSelectionChanged()
        {
            RTOperationHelper.Build(_rtDataModel.RipDataContext.SelectedItems, _rtDataModel.RipDataContext.AllServerItems, null);
            
            _rtDataModel.IsFacebookButtonEnabled                 = RTOperationHelper.IsFacebookOperationEnabled();
            _rtDataModel.IsAddFavoritesButtonEnabled             = RTOperationHelper.IsAddFavoriteEnable();
            _rtDataModel.IsDeleteFavoritesButtonEnabled          = RTOperationHelper.IsDeleteFavoriteEnable();
            _rtDataModel.IsCreaterecordingJobMenuItemEnabled     = RTOperationHelper.IsMenuCreateRecordginJobEnable();
            _rtDataModel.IsOpenStationWebSiteEnabled             = RTOperationHelper.IsMenuItemWebSiteEnable();
            _rtDataModel.IsManualRipButtonEnabled                = RTOperationHelper.IsToggleRipButton_Enabled();
            _rtDataModel.IsContextMenuRecordAndCutEnabled        = RTOperationHelper.IsCutManualRipEnable();
            _rtDataModel.IsContextMenuRecordContinuouslyEnabled  = RTOperationHelper.IsCountinousManualRipEnabled();

            // The manual rip button shows ripActive when the helper reports an active toggle,
            // otherwise ripStopped; the menu is enabled exactly like the button.
            if (RTOperationHelper.IsToggleRipButton_RipActive())
                _rtDataModel.ManualRipButtonState = EnumManualRipButtonState.ripActive;
            else
                _rtDataModel.ManualRipButtonState = EnumManualRipButtonState.ripStopped;

            _rtDataModel.IsManualRipMenuEnabled = _rtDataModel.IsManualRipButtonEnabled;
        }
        #endregion

        #region Handling the buttons for start/stop download
        /// <summary>
        /// Stops the downloading of the list of the RTListServerItem objects
        /// </summary>
        /// <param name="listItems"></param>
        public void StopRTListItemRipping(List<IRTListServerItem> listItems)
        {
            // Stopping needs no feature check; each item is stopped by its stream ID.
            foreach (IRTListServerItem itm in listItems)
            {
                this.RipManager.StopDownloading(itm.StreamId);
            }
        }

        public void StartRTListItemRipping(List<IRTListServerItem> listItems, bool continous)
        {
            // Without the radio recording feature nothing is started.
            if(!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.IF_RADIO_RECORDING, true))
            {
                return;
            }

            // Only cut-based (non-continuous) recording runs the cut quality check; its result is
            // not used to stop the start.
            if (!continous)
            {
                CheckCutWarning(listItems);
            }

            foreach (IRTListServerItem itm in listItems)
            {
                this.RipManager.StartItemManual(itm, continous);
            }
        }

        /// <summary>
        /// Without the recording feature the job is marked failed so its caller sees the outcome;
        /// otherwise the rip manager starts it and the special nodes show the new running item.
        /// </summary>
        public void StartRecTimerJob(RecordingTimerJob recJob)
        {
            if(!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.IF_RADIO_RECORDING, true))
            {
                recJob.RecordingStatus = eRecordingTimerStatus.failed;
                return;
            }
            this.RipManager.StartRecTimerItem(recJob);
            _rtDataModel.UpdateSpecialNodes();
        }

        public void StopRecTimerJob(RecordingTimerJob recJob)
        {
            // Timer jobs are stopped by their stream ID like any other rip.
            this.RipManager.StopDownloading(recJob.StreamID);
            _rtDataModel.UpdateSpecialNodes();
        }

        /// <summary>
        /// Start ripping of all the selected items.
        /// Is used from the Play/Stop (Play All/Stop All button at the bottom of the main onsole
        /// and from the context menu Start All/ Stop All
        /// </summary>
        public void StartSelectedItems(bool continous)
        {
            // Selected server items that are already downloading are filtered out so they are not
            // started again.
            StartRTListItemRipping(_rtDataModel.RipDataContext.SelectedItems.OfType<IRTListServerItem>().Where(s => !s.IsDownloading).ToList(), continous);
        }
        #endregion

        #region Automatic record

        /// <summary>
        /// Automatic ripping needs the recording feature first and then the managed-side GEMA
        /// check; the first failing check decides.
        /// </summary>
        private bool CheckStartAutomatic()
        {
            if (!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.IF_RADIO_RECORDING, true))
            {
                return false;
            }

            if (!_managedBusinessLogic.CheckGemaAutoRip())
            {
                return false;
            }

            return true;
        }

        
        /// <summary>
        /// Generate list of server items from the current view of the list(if it is main, wish hunting or favorite) or database (LRU)
        /// </summary>
        /// <returns>List of RtListServerItem or null</returns>
        public List<RTListServerItem> GetMassRippingSource()
        {
            // Assumes a current navigation exists; the source depends on the view type.
            eRadioViewNavigationType currentNavigationType = _rtDataModel.CurrentRadioNavigation.NavType;
            string massRecordingContext = _rtDataModel.ViewServerResponse.MassRecordingContext;
            
            List<RTListServerItem> ret = null;
            switch (currentNavigationType)
            {
                case eRadioViewNavigationType.lru:
                    // Up to 100 recently used stations, requested with the mass ripping flag set.
                    ret = GetLastUsedServers(100, true);
                    break;

                case eRadioViewNavigationType.favoritelist_manager:
                    // All stations from every favorite list.
                    ret = _rtFavBusinessLogic.GetAllFavoritesServerList(-1);
                    break;

                case eRadioViewNavigationType.favorite:
                    // Stations from the viewed favorite list.
                    ret = _rtFavBusinessLogic.GetFavoritesServerList(_rtDataModel.CurrentFavoriteList, -1, true);
                    break;

                default:
                    // Other views are fetched synchronously on the calling thread, using the mass
                    // recording context of the last server response and true as the last BuildUrl
                    // argument; a null response or list leaves ret null.
                    string reqURL = _queryBuilder.BuildUrl(currentNavigationType, massRecordingContext, null, true);
                    object dataObj = _dataProvider.GetData(reqURL);
                    RadioViewServerResponse srvResp = (RadioViewServerResponse)_dataParser.Parse(dataObj);
                    if (srvResp != null && srvResp.ServerList != null)
                    {
                        ret = srvResp.ServerList.OfType<RTListServerItem>().ToList();
                    }
                        break;
            }

            // An entry equal to the item in the global display is replaced by that same instance
            // at the same index, e.g. a match at index 2 is removed and the display item inserted
            // at 2, keeping order.
            if (ret != null && ret.Count > 0 && _rtDataModel.RTGlobalItemDisplay != null)
            {
                int index = ret.IndexOf(_rtDataModel.RTGlobalItemDisplay);
                if (index != -1)
                {
                    ret.RemoveAt(index);
                    ret.Insert(index, _rtDataModel.RTGlobalItemDisplay);
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Starts automatic rip
        /// </summary>
        /// <returns>true when operation is successfull</returns>
        public bool StartAutomatic()
        {
            // Feature and GEMA checks come first; false leaves the ripping state untouched.
            if (!CheckStartAutomatic())
            {
                return false;
            }

            RipManager.StartAutomatic(GetMassRippingSource());
            // After starting, the view moves to the recording node from the cached special nodes.
            RTListLabelItem recording = _rtDataModel.CachedSpecialTopNodes.OfType<RTListLabelItem>().FirstOrDefault(itm => itm.NavType == eRadioViewNavigationType.recording);
            NavigateToListItem(recording);           

            return true;
        }

        /// <summary>
        /// Stops automatic rip
        /// </summary>
        public void StopAutomatic()
        {
            RipManager.StopAutomatic();
        }

        /// <summary>
        /// Stops all the rippings which are not automatic
        /// </summary>
        public void StopAllRipping()
        {
            RipManager.StopAll();
        }

        /// <summary>
        /// Stops all ripping
        /// </summary>
        public void StopAll()
        {
            // Order: wish hunting stops first, then all rips, then social radios, and the social
            // radio checkbox is cleared last.
            StopWishHunting();
            StopAllRipping();
            ManagedRadioBussinessLogic.StopSocialRadios();
            _rtDataModel.IsSocialRadiosChecked = false;
        }

        /// <summary>
        /// User stops ripping of the specified radio item
        /// </summary>
        /// <param name="item"></param>
        public void UserStopRTItemRipping(RTListItem item)
        {
            // A server stopped by the user is added to the failed-server manager before the
            // download stops; social items stop their track by ID and other item types are
            // ignored.
            if (item is RTListServerItem)
            {
                RTListServerItem server = item as RTListServerItem;
                FailedSrvManager.AddFailedServer(server.StreamId);
                RipManager.StopDownloading(server.StreamId);
            }
            else if (item is RTListSocialItem)
            {
                RTListSocialItem social = item as RTListSocialItem;
                _managedBusinessLogic.StopSocialRadioTrack(social.Id);
            }
        }
        #endregion

        #region Playback management
        public bool StartRTItemPlay(IRTListServerItem item)
        {
            // Only a successful start is recorded in the LRU list, which in turn raises
            // ItemListModified.
            if (RipManager.StartPlay(item))
            {
                IxroVex.TormeraSync.TormeraSync.Instance().LRUStations.Add(new LRUStation() { StreamId = item.StreamId, StationId = item.Id });
                return true;
            }
            return false;
        }
        public void StopRTItemPlay()
        {
            RipManager.StopPlay();
        }
        #endregion
        
        public void ShowSoftStopFinnishMessage(bool bForceStop)
        {
            // The event is raised without a null check, so a handler must be subscribed before
            // this is called.
            this.showSoftStopFinnishMessageEvent(bForceStop);
        }

        #region Toolsbar's main rip button management

        /// <summary>
        ///  Handling the Start/Stop button at the main form bottom.
        /// </summary>
        public void OnStartStopRippingButton()
        {
            // In rippingToggleRunning state the button starts automatic ripping, and the state
            // switches to rippingToggleStopped only on success.
            EnumRippingButtonState currentState = _rtDataModel.RippingButtonState;
            switch (currentState)
            {
                case EnumRippingButtonState.rippingToggleRunning:

                    if (StartAutomatic())
                    {
                        _rtDataModel.RippingButtonState = EnumRippingButtonState.rippingToggleStopped;
                    }
                    break;

                default:

                    // With automatic servers running the user chooses how to stop; a dialog answer
                    // other than the three handled ones does nothing.
                    int serverCount = RipManager.AutomaticRunningServers;
                    if (serverCount > 0)
                    {
                        eStopAutomaticDialogReturnCode dialogResponse = ManagedRadioBussinessLogic.ShowStopAllDialog(serverCount);

                        if (dialogResponse == eStopAutomaticDialogReturnCode.stopAtEOT)
                        {
                            RipManager.StopAutomatic();
                        }
                        else if (dialogResponse == eStopAutomaticDialogReturnCode.softStop)
                        {
                            RipManager.Start_SoftStop();
                        }
                        else if (dialogResponse == eStopAutomaticDialogReturnCode.endSoftStop)
                        {
                            RipManager.Stop_SoftStop();
                        }
                    }
                    else
                    {
                        // No automatic servers are running, so stopping needs no confirmation.
                        RipManager.StopAutomatic();
                    }
                    break;
            }
        }
        #endregion

        #region Action after user separate the file.

        /// <summary>
        /// Add the IRipObserver.StartRipping to the UI Thread pipe
        /// </summary>
        /// <param name="url"></param>
        /// <param name="streamID"></param>
        /// <param name="artistName"></param>
        /// <param name="trackTitle"></param>
        public void StartRTItemRippingFromObserver(string url, int streamID, string artistName, string trackTitle, string wisedTrack)
        {
            // Called from the observer outside the UI thread; the work is queued on the dispatcher
            // at Normal priority.
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                OnStartRTItemRippingFromObserver(url, streamID, artistName, trackTitle, wisedTrack);
            }));
        }

        private void OnStartRTItemRippingFromObserver(string url, int streamID, string art, string trck, string wisedTrack)
        {
            // The trailing {0} is filled with the reason of whichever check rejects the start, so
            // each rejection is logged with the same station details.
            string skipMsg = string.Format("Skip start wish-hunting for streamId={0}, url={1}, artist={2},track={3}", streamID, url, art, trck) + ", because: {0}";

            // Checks run in this order: feature, negative filter, server lookup, stream type,
            // unlicensed (black) station, GEMA; the first failure logs and returns.
            if (!_featuresValidator.isFeatureAllowed(EnumTormeraFeatures.IF_RADIO_RECORDING, true))
            {
                Logger.qaRadioLog.Info(string.Format(skipMsg, "FEATURE NOT Allowed"));
                return;
            }

            if (!_managedBusinessLogic.CheckNegativeFilter(art, trck))
            {
                Logger.qaRadioLog.Info(string.Format(skipMsg, "CheckNegativeFilter return false"));
                return;
            }

            // A new pickup mechanism using the shared query builder is created for each call.
            RipServerPickupMechanism rpm = new RipServerPickupMechanism(QBuilder);

            RTListServerItem observerServer = rpm.FindRemoteServerByStreamUrl(url, streamID);
            if (observerServer != null)
            {
                // HLS and MPEG-DASH streams are never used for wish hunting.
                if (observerServer.StreamType == eStreamType.hls 
                    || observerServer.StreamType == eStreamType.mpegDash)
                {
                    Logger.qaRadioLog.Info(string.Format(skipMsg, "streamTyp=" + observerServer.StreamType.ToString()));
                    return;
                }

                bool HideUnlicensedStations = _autoCfg.getHideUnlicensedStations();
                // Black-licensed stations are skipped only when the configuration hides unlicensed
                // stations.
                if (HideUnlicensedStations && observerServer.ColorLicense == eColorLicense.colorBlack)
                {
                    Logger.qaRadioLog.Info(string.Format(skipMsg, "station IS BALCK"));
                    return;
                }

                // Check Gema Condition for server found on server
                if (!_managedBusinessLogic.CheckGemaWishHunting(observerServer.ColorLicense))
                {  
                    Logger.qaRadioLog.Info(string.Format(skipMsg, "station IS GEMA restricted"));
                    return;
                }

                // All checks passed, so the rip manager records this server for the wished track.
                this.RipManager.StartItemWishHunting(observerServer, wisedTrack);
            }
            else
            {
                Logger.qaRadioLog.Info(string.Format(skipMsg, "FindRemoteServerByStreamUrl return NULL server"));
            }
        }
        #endregion

        #region check for cut warning
        private bool CheckCutWarning(List<IRTListServerItem> serverList)
        {
            // Returns true when the user turned the quality warning off; otherwise true means some
            // item falls below the cut threshold.
            if (_autoCfg.getDontBotherQualityWarning())
            {
                return true;
            }

            return !IsLimitThresholdOk(serverList);
        }

        /// <summary>
        /// True only when every item has CutInfo of at least CUT_THRESHOLD (60); an empty list
        /// gives true, and [70, 55] gives false at 55.
        /// </summary>
        private bool IsLimitThresholdOk(List<IRTListServerItem> serverList)
        {
            foreach (IRTListServerItem itm in serverList)
            {
                if (itm.CutInfo < CUT_THRESHOLD)
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
        
        public void UpdateStationCount(int rippingCount, int automaticRunningCount)
        {
            // Total shown is the given ripping count plus the managed side's count, e.g. 3 + 2 =
            // 5; the automatic count is taken as given.
            int dataModelCount = _managedBusinessLogic.GetRadioRipCount();
                _rtDataModel.StationsCounter = rippingCount + dataModelCount;
                _rtDataModel.AutomaticStationsCounter = automaticRunningCount;      
        }

        public void OnPlayStarted(int serverD)
        {
            _managedBusinessLogic.OnPlayStarted(serverD);
            // Besides notifying the managed side, the shared player model switches to Playing.
            playerDataModel.setPlayingState(GlobalPlayer.PlayingStateType.Playing);
        }

        public void OnPlayStopped(int serverD)
        {
            _managedBusinessLogic.OnPlayStopped(serverD);
            // The item display logic is told the track ended with Idle state so the global player
            // resets.
            SolneTor.ItemDisplayAndPlayerBusinessLogic.trackEnded(this, GlobalPlayer.PlayingStateType.Idle, true);
        }

        public void OnStartStopRipSelectionButton()
        {
            // The helper is rebuilt from the current selection before its toggle state is read.
            RTOperationHelper.Build(_rtDataModel.RipDataContext.SelectedItems, _rtDataModel.RipDataContext.AllServerItems, null);
            if (RTOperationHelper.IsToggleRipButton_RipActive())
            {
                // When the toggle reports ripActive, selected items not yet downloading start as
                // cut (non-continuous) rips.
                StartRTListItemRipping(_rtDataModel.RipDataContext.SelectedItems.OfType<IRTListServerItem>().Where(s => !s.IsDownloading).ToList(), false);
            }
            else
            {
                // Otherwise downloading server items are stopped and downloading social items stop
                // their track.
                StopRTListItemRipping(_rtDataModel.RipDataContext.SelectedItems.OfType<IRTListServerItem>().Where(s => s.IsDownloading).ToList());
                List<RTListSocialItem> lst = _rtDataModel.RipDataContext.SelectedItems.OfType<RTListSocialItem>().Where(s => s.IsDownloading).ToList();
                foreach (RTListSocialItem itm in lst)
                {
                    _managedBusinessLogic.StopSocialRadioTrack(itm.Id);
                }
            }
        }

        public void OnSocialRadiosToggled()
        {
            if (_rtDataModel.IsSocialRadiosChecked)
            {
                // If social radios fail to start, the checkbox is set back to unchecked.
                bool result = _managedBusinessLogic.StartSocialRadios();
                // Check the result
                if (!result)
                {
                    _rtDataModel.IsSocialRadiosChecked = result;
                }
            }
            else
            {
                _managedBusinessLogic.StopSocialRadios();
            }
        }

        #region Track name handling

        public void UpdateTrackName(int serverID, string trackName, eTracknameFlag flg)
        {
            // Parsing and model updates run on the UI thread; the track name is always updated,
            // cover lookup only when parsing succeeded.
            UIDispatcher.BeginInvoke(
                () =>
                {
                    string artist;
                    string title;
                    bool trackParseOk = _managedBusinessLogic.ParseTrackname(trackName, out artist, out title);
                    _rtDataModel.UpdateTrackName(serverID, artist, title, flg);
                    if (trackParseOk)
                    {
                        var ti = trackInfoRetriever.RetrieveTrackInfo(artist, title, serverID);
                        // A non-null result applies its cover at once; otherwise
                        // TrackInfoCompleted may apply a cover later.
                        if (ti != null)
                        {
                            _rtDataModel.UpdateAlbumOnRunnigState(serverID, ti.CoverUri);
                        }
                    }
                }
            );
        }
        #endregion

        private void OnLicenseChanged_OnUIThread()
        {
            // The limitation data model is updated before the limits are recalculated, then the
            // managed side is notified.
            LimitationBusinessLogic.LimitationDataModel.Update();
            LimitationBusinessLogic.UpdateLimits();
            ManagedRadioBussinessLogic.OnLicenseChanged();
        }

        public void OnLicenseChanged()
        {
            // License changes may be reported from any thread, so the handling is queued on the UI
            // thread.
            UIDispatcher.BeginInvoke(new Action(OnLicenseChanged_OnUIThread));
        }

        public void setArtistBrowserOpener(Wishlist.IArtistBrowserOpener artistBrowserOpener)
        {
        }

        public void SetRipManagerWrapper(IRipManagerWrapper r)
        {
            // Passed straight to the rip manager.
            RipManager.SetRipManagerWrapper(r);
        }

        /// <summary>
        /// Returns up to maxCount recently used stations in LRU order: server stations are fetched
        /// from the server, manual ones from the favorites logic, and the two results are merged.
        /// </summary>
        protected List<RTListServerItem> GetLastUsedServers(int maxCount, bool massRipping)
        {
            List<RTListServerItem> ret = new List<RTListServerItem>();
            List<KeyValuePair<int, int>> serverType = new List<KeyValuePair<int, int>>();
            List<int> manualStationsServer = new List<int>();

            List<LRUStation> allStations = IxroVex.TormeraSync.TormeraSync.Instance().LRUStations.LastModifiedItems(maxCount).ToList();

            // Divide the stations between normal servers and manual-added
            foreach (LRUStation itm in allStations)
            {
                // Server entries are kept as unique (stream ID, station ID) pairs and manual
                // entries as unique stream IDs; KeyValuePair compares by value, so a repeated pair
                // is added once.
                if (itm.StreamId < RTListServerItem.MANUAL_MASK_STATION_ID)
                {
                    KeyValuePair<int, int> key = new KeyValuePair<int, int>(itm.StreamId, itm.StationId);
                    if (-1 == serverType.IndexOf(key))
                    {
                        serverType.Add(key);
                    }
                }
                else
                {
                    if (-1 == manualStationsServer.IndexOf(itm.StreamId))
                    {
                        manualStationsServer.Add(itm.StreamId);
                    }
                }
            }

            // GetServerList is synchronous, so this method blocks the calling thread for the
            // request.
            List<RTListServerItem> serversResponse = GetServerList(serverType, -1, massRipping, false);
            List<RTListServerItem> mannualAdditionServers = _rtFavBusinessLogic.GetManualAddedStations(manualStationsServer);

            if (serversResponse != null && serversResponse.Count > 0)
            {
                ret.AddRange(serversResponse);
            }
            if (mannualAdditionServers != null && mannualAdditionServers.Count > 0)
            {
                ret.AddRange(mannualAdditionServers);
            }

            /// Sort LRU list
            if (ret.Count > 0)
            {                
                // Reorders by walking the LRU entries and keeping results whose Id and StreamId
                // match, e.g. LRU [A, M, B] with fetched [B, A] plus manual [M] yields [A, M, B];
                // results matching no entry are dropped.
                var r = allStations.SelectMany(i => ret, (i, o) => new {i, o})
                                   .Where(a => a.i.StationId == a.o.Id && a.i.StreamId == a.o.StreamId)
                                   .Select(a => a.o);
                ret = r.ToList();

            }
            return ret;
        }

        public void InitMainView()
        {
            // The flag is set before queuing so repeated calls queue the setup only once; the
            // setup runs on the UI thread.
            if (!_rtDataModel.IsMainInit)
            {
                _rtDataModel.IsMainInit = true;

                UIDispatcher.BeginInvoke(
                    () =>
                    {
                       BuildPinnedItems();
                        NavigateHome();
                        SelectFavoriteList(_autoCfg.getActiveFavoriteListName());
                    }
                );
            }
        }

        protected void LoadWishHuntingView()
        {
            List<RTListItem> lst = _rtDataModel.GetWishHuntingServersWithStaticHeader();
            LoadNavigationView(lst);
        }

        protected void LoadRecordingView()
        {
            List<RTListItem> lst = _rtDataModel.GetRecordingServersWithStaticHeader();
            LoadNavigationView(lst);
        }

        protected void LoadNavigationView(List<RTListItem> lst)
        {
            // The server list with history is refreshed before the view is loaded.
            _rtDataModel.ServerListWithHistory = ManagedRadioBussinessLogic.GetServerListWithHistory();
            _rtDataModel.LoadView(lst);
        }

        private void RetriveServer_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on a worker thread; each ID is paired with -1 and the ID count is used as the
            // maximum count.
            List<int> servers = e.Argument as List<int>;

            e.Result = GetServerList(servers.Select(id => new KeyValuePair<int, int>(id, -1)).ToList(), servers.Count, false, false);
        }

        private void RetriveServer_Done(object sender, RunWorkerCompletedEventArgs e)
        {
            // Results are ignored on error, cancellation or an unexpected result type.
            if (e.Error == null && !e.Cancelled && e.Result != null && e.Result is List<RTListServerItem>)
            {
                List<RTListServerItem> servers = e.Result as List<RTListServerItem>;
                servers.ForEach(
                        server =>
                        {
           
                            Logger.Instance().WriteLog(LogLevels.debug, string.Format("RetriveServer_Done, streamID={0}, artist={1}, title={2}, age={3}, cover={4}", 
                                                                                       server.StreamId, server.Artist, server.Title, server.Age, server.Cover));
                            // Only servers still present in the visible list get their idle
                            // artist, title, age and cover updated; others are skipped.
                            RTListServerItem item = _rtDataModel.RipDataContext.FindItem(server.StreamId) as RTListServerItem;

                            if (item != null)
                            {
                                item.SetIdleData(server.Artist, server.Title, server.Age, server.Cover);
                            }
                        }
                    );
            }
        }

        public void NavigateHome()
        {
            // Home is loaded with a history entry.
            NavigateTo(_rtDataModel.Navigation.HomeContext(), true);
        }

        private void Navigate_DoWork(object sender, DoWorkEventArgs e)
        {
            // NavigateTo packs the target label and the history flag into a KeyValuePair.
            var parameter = (KeyValuePair<RTListLabelItem, bool>)e.Argument;
            RTListLabelItem itm = parameter.Key;
            bool addToHistory = parameter.Value;

            RadioViewServerResponse response = null;

            // Recording and wish-hunting views start with an empty response; NavigateDone adds
            // their rows from the data model.
            if (itm.NavType == eRadioViewNavigationType.recording)
            {
                response = new RadioViewServerResponse();
            }
            else if (itm.NavType == eRadioViewNavigationType.wishhunting)
            {
                response = new RadioViewServerResponse();
            }
            else if (itm.NavType == eRadioViewNavigationType.favoritelist_manager)
            {
                response = new RadioViewServerResponse();
                // The favorites manager lists the favorite list names; the result must be a
                // List<RTListItem> for the cast.
                List<RTListItem> lst = (List<RTListItem>)_rtFavBusinessLogic.GetFavoriteListNames();
                response.ServerList.AddRange(lst);
            }
            else if (itm.NavType == eRadioViewNavigationType.favorite)
            {
                response = new RadioViewServerResponse();
                response.MassRecordingTitle = itm.Target;
                List<RTListServerItem> srvLst = _rtFavBusinessLogic.GetFavoritesServerList(itm.Target, -1, false);
                if (srvLst != null)
                {
                    response.ServerList.AddRange(srvLst.Cast<RTListItem>());
                }
            }
            else if (itm.NavType == eRadioViewNavigationType.main
                    || itm.NavType == eRadioViewNavigationType.artist
                    || itm.NavType == eRadioViewNavigationType.genre
                    || itm.NavType == eRadioViewNavigationType.country
                    || itm.NavType == eRadioViewNavigationType.local
                    || itm.NavType == eRadioViewNavigationType.search
                    || itm.NavType == eRadioViewNavigationType.pinned)
            {
                // Server-backed views build the URL from the label's full context and target, with
                // false as the last argument (GetMassRippingSource passes true), and fetch
                // synchronously on this worker thread.
                string reqURL = _queryBuilder.BuildUrl(itm.NavType, itm.FullContext, itm.Target, false);

                object dataObj = _dataProvider.GetData(reqURL);
                response = (RadioViewServerResponse)_dataParser.Parse(dataObj);
            }
            else if (itm.NavType == eRadioViewNavigationType.lru)
            {
                response = new RadioViewServerResponse();
                // The LRU view shows up to MAX_LRU_STATIONS_LRU_VIEW (10) stations.
                List<RTListServerItem> srvList = GetLastUsedServers(MAX_LRU_STATIONS_LRU_VIEW, false);
                response.ServerList.AddRange(srvList.Cast<RTListItem>());
            }
            BackgroundWorker wp = sender as BackgroundWorker;
            // Cancellation is checked only after the data was fetched; a superseded navigation
            // sets Cancel so NavigateDone ignores its result.
            if (wp.CancellationPending)
            {
                e.Cancel = true;
                e.Result = null;

            }
            else
            {
                // The order item, history flag, response must match the indexes read in
                // NavigateDone.
                List<object> lst = new List<object>();
                lst.Add(itm);
                lst.Add(addToHistory);
                lst.Add(response);

                e.Result = lst;
            }
        }

        private void NavigateDone(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the thread that started the worker; cancelled, failed or empty results
            // change nothing.
            if (e.Error == null && !e.Cancelled && e.Result != null)
            {
                // Cleared for every navigation; only the favorite branch sets it again.
                _rtDataModel.CurrentFavoriteList = string.Empty;

                List<object> lst = (List<object>)e.Result;
                RTListLabelItem itm = (RTListLabelItem)lst[0];
                bool addToHistory = (bool)lst[1];
                _rtDataModel.ViewServerResponse = (RadioViewServerResponse)lst[2];

                if (itm.NavType == eRadioViewNavigationType.main)
                {
                    // Only the main view response carries the total and filtered station counts.
                    _rtDataModel.RipDataContext.TotatlStations = _rtDataModel.ViewServerResponse.TotalStationsCount;
                    _rtDataModel.RipDataContext.FilteredStations = _rtDataModel.ViewServerResponse.FilterStationsCount;
                }

                List<RTListItem> generalList = new List<RTListItem>();
                generalList.AddRange(_rtDataModel.ViewServerResponse.ServerList);

                if (addToHistory)
                {
                    _rtDataModel.Navigation.AddToHistory(itm);
                }
                // Taken after the history update so it matches the navigation now shown.
                _rtDataModel.CurrentRadioNavigationType = _rtDataModel.CurrentRadioNavigation.NavType;
                if (itm.NavType == eRadioViewNavigationType.favoritelist_manager)
                {
                    LoadNavigationView(generalList);
                }
                else if (itm.NavType == eRadioViewNavigationType.favorite)
                {                    
                    _rtDataModel.CurrentFavoriteList = itm.Target;

                    var currentFavHeader = _rtDataModel.GetHeaderNode(eRadioViewNavigationType.favorite);
                    if (currentFavHeader != null)
                    {                      
                        currentFavHeader.Name = itm.Target;
                        currentFavHeader.Count = generalList.Count;
                        generalList.Insert(0, currentFavHeader);
                    }
                }
                else if (itm.NavType == eRadioViewNavigationType.lru)
                {
                    var currenLRU = _rtDataModel.GetHeaderNode(eRadioViewNavigationType.lru);
                    if (currenLRU != null)
                    {                       
                        currenLRU.Count = generalList.Count;
                        generalList.Insert(0, currenLRU);
                    }
                }
                else if (itm.NavType == eRadioViewNavigationType.recording)
                {
                    // The response is empty for this view, so the list consists of the data
                    // model's recording servers with their header.
                    generalList.AddRange(_rtDataModel.GetRecordingServersWithStaticHeader());
                }
                else if (itm.NavType == eRadioViewNavigationType.wishhunting)
                {
                    generalList.AddRange(_rtDataModel.GetWishHuntingServersWithStaticHeader());
                }
                else if (   itm.NavType == eRadioViewNavigationType.main
                            || itm.NavType == eRadioViewNavigationType.artist
                            || itm.NavType == eRadioViewNavigationType.genre
                            || itm.NavType == eRadioViewNavigationType.country
                            || itm.NavType == eRadioViewNavigationType.local
                            || itm.NavType == eRadioViewNavigationType.search)
                {
                    if (itm.NavType == eRadioViewNavigationType.main)
                    {
                        
                        // The favorites manager label from the main response gets the total
                        // favorite station count across all lists.
                        _rtDataModel.FavoriteManagerItem = generalList.OfType<RTListLabelItem>().FirstOrDefault(i => i.NavType == eRadioViewNavigationType.favoritelist_manager);
                        if (_rtDataModel.FavoriteManagerItem != null)
                        {
                            _rtDataModel.FavoriteManagerItem.Count = _rtFavBusinessLogic.GetAllFavoriteStationsCount();		
                        }

                        // The LRU label is captured before ReplaceLRUOnMainView reorders the
                        // server rows.
                        var lruNodeMain = generalList.OfType<RTListLabelItem>().FirstOrDefault(it => it.NavType == eRadioViewNavigationType.lru);
                        generalList = ReplaceLRUOnMainView(generalList);
                        if (    lruNodeMain != null
                            &&  _rtDataModel.RipDataContext.PinnedItems != null
                            &&  _rtDataModel.RipDataContext.PinnedItems.Count > 0)
                        {
                            // Pinned items go after the LRU label and all server rows, e.g. label
                            // at 2 with 3 server rows inserts at 2 + 3 + 1 = 6, assuming the
                            // server rows follow the label.
                            int posToReplace = generalList.IndexOf(lruNodeMain);
                            if (posToReplace != -1)
                            {
                                posToReplace += generalList.OfType<RTListServerItem>().ToList().Count + 1;
                                generalList.InsertRange(posToReplace, _rtDataModel.RipDataContext.PinnedItems.OfType<RTListItem>());     
                            }
                        }                           
                    }
                }

                // General list load + favorite selection
                LoadNavigationView(generalList);
                // After loading, the mass ripping button, favorite section, pin button,
                // navigation, toolbar history and special nodes are refreshed in this order.
                _rtDataModel.UpdateStartMassRippingButtonState();
                _rtDataModel.UpdateFavoriteSection();
                _rtDataModel.UpdatePinnedButton();
                
                _rtDataModel.RipDataContext.UpdateNavigationSection(_rtDataModel.Navigation);
                _rtDataModel.RipDataContext.UpdateToolbarHistory(_rtDataModel.CurrentRadioNavigation);
                _rtDataModel.UpdateSpecialNodes();
            }
        }

        public void NavigateTo(RTListLabelItem itm, bool addToHistory)
        {
            // The old view is cleared and its pin and back buttons disabled while the new one
            // loads.
            _rtDataModel.RipDataContext.UpdateToolbarHistory(null);
            _rtDataModel.RipDataContext.LoadList(null);
            _rtDataModel.RipDataContext.IsPinButtonEnabled = false;
            _rtDataModel.RipDataContext.IsBackBtnEnabled = false;

            // Each navigation may show the unauthorized dialog once again.
            _showViewServerErrorMessage = true;

            // CancelAsync only requests cancellation; the old worker still finishes its fetch and
            // its result is then dropped.
            if (_worker.IsBusy)
            {
                _worker.CancelAsync();
            }

            // A new worker with fresh handlers is used for every navigation so the old worker's
            // completion stays separate.
            _worker = new BackgroundWorker();

            _worker.WorkerSupportsCancellation = true;

            _worker.DoWork +=            new DoWorkEventHandler(Navigate_DoWork);
            _worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(NavigateDone);

            var parameter = new KeyValuePair<RTListLabelItem, bool>(itm, addToHistory);
            _worker.RunWorkerAsync(parameter);
        }

        public void NavigateBack()
        {
            // Going back does not add a history entry.
            NavigateTo(_rtDataModel.Navigation.BackContext(), false);
        }

        public void ForceNavigateFavoriteContext()
        {
            // In the favorites manager the view is reloaded; in a favorite list the view returns
            // to the last manager entry in history, or to the cached manager label; other views
            // are left alone.
            if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favoritelist_manager)
            {
                RefreshCurrentView();
                return;
            }
            else if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favorite)
            {
                RTListLabelItem item = _rtDataModel.Navigation.FindLast(eRadioViewNavigationType.favoritelist_manager);
                if (item == null)
                {
                    // we should never go in this branch, as user always see favorites from the browser, but for security make this check
                    item = _rtDataModel.FavoriteManagerItem;
                }
                NavigateTo(item, true);
             
                return;
            }
        }

        private void RefreshCurrentView()
        {
            // Reloads the current navigation without adding history.
            NavigateTo(_rtDataModel.CurrentRadioNavigation, false);
        }

        public void NavigateToHistoryToolbarItem(RTListLabelItem toolbarItem)
        {
            NavigateTo(toolbarItem, true);
        }

        public void NavigateToListItem(RTListLabelItem lbl)
        {
            // A pin bar item stands for its last element, which is navigated to directly.
            if (lbl is RTListPinbarItem)
            {
                lbl = ((RTListPinbarItem)lbl).LastElement;
                NavigateTo(lbl, true);
                return;
            }
            // The label's full path is built relative to the current navigation before loading.
            lbl.BuildFullListToMe(_rtDataModel.CurrentRadioNavigation);

            // With exactly one favorite list the manager is skipped and that list opens directly,
            // its label built under the manager label with the list's station count.
            if (lbl.NavType == eRadioViewNavigationType.favoritelist_manager && _rtDataModel.AllFavoriteStations.Keys.Count == 1)
            {
                string newFav = _rtDataModel.AllFavoriteStations.Keys.First();
                int count = _rtFavBusinessLogic.GetFavoriteStationCount(newFav);

                RTListLabelItem favItem = new RTListLabelItem(newFav, newFav, count);
                favItem.NavType = eRadioViewNavigationType.favorite;
                favItem.BuildFullListToMe(lbl);

                NavigateTo(favItem, true);
            }
            else
            {
                NavigateTo(lbl, true);
            }
        }

        public void NavigateSearch(string txt)
        {
            // A search label carries the search text as both target and name.
            RTListLabelItem itm = new RTListLabelItem();
            itm.NavType = eRadioViewNavigationType.search;
            itm.Target = txt;
            itm.Name = txt;
            NavigateTo(itm, true);
        }

        public bool IsReorederRTListAllowed()
        {
            // Reordering is allowed only in a favorite list view.
            if (_rtDataModel.CurrentRadioNavigation != null
                &&
                    _rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.favorite)
            {
                return true;
            }
            return false;
        }

        public void UpdateServerStatus(int id, int status)
        {
            // Runs on the UI thread; the item is searched in the visible list first and then among
            // running items.
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                RTListServerItem item = _rtDataModel.RipDataContext.FindItem(id) as RTListServerItem;
                if (item == null)
                {
                    RTListItem runningItem = null;
                    _rtDataModel.RunningItems.TryGetValue(id, out runningItem);
                    if (runningItem != null)
                    {
                        item = runningItem as RTListServerItem;
                    }
                }

                if (item != null)
                {
                    // Status 1 or 2 maps to busy, 3 to offline, 4 to full, 5 to failed and 0 to
                    // unknown; any other value leaves the status unchanged.
                    switch (status)
                    {
                        case 1:
                        case 2:
                            item.ServerStatus = eServerStatus.busy;
                            break;

                        case 3:
                            item.ServerStatus = eServerStatus.offline;
                            break;

                        case 4:
                            item.ServerStatus = eServerStatus.full;
                            break;
                            
                        case 5:
                            item.ServerStatus = eServerStatus.failed;
                            break;

                        case 0:
                            item.ServerStatus = eServerStatus.unknown; 
                            break;
                    }
                }
            }));
        }

        public void UpdateHistoryButton(int serverID, bool hasHistory)
        {
            // Runs on the caller's thread and updates only the first visible server row with that
            // stream ID.
            RTListServerItem itm = _rtDataModel.RipDataContext.TheList.OfType<RTListServerItem>().FirstOrDefault(it => it.StreamId == serverID);
            if (itm != null)
            {
                itm.HasSongHistory = hasHistory;
            }
        }

        #region ItemPlayer implementors
        protected override bool startActualPlayer(GlobalPlayer.ICustomLivePlayer customLivePlayer, GlobalPlayer.PlayableItem item)
        {
            // Only RTListServerItem can be played; any other item returns false, and the custom
            // live player argument is not used.
            return item is RTListServerItem && StartRTItemPlay(item as RTListServerItem);
        }

        protected override void stopActualPlayer()
        {
            StopRTItemPlay();
            
        }

        public override void pauseOrResumePlaying()
        {
            // The managed side is always notified; the player model toggles only between Playing
            // and Paused and keeps other states.
            ManagedRadioBussinessLogic.OnPlayPause();
            // toggle customLive player
            if (playerDataModel.PlayingState == GlobalPlayer.PlayingStateType.Paused)
            {
                playerDataModel.setPlayingState(GlobalPlayer.PlayingStateType.Playing);
            }
            else if (playerDataModel.PlayingState == GlobalPlayer.PlayingStateType.Playing)
            {
                playerDataModel.setPlayingState(GlobalPlayer.PlayingStateType.Paused);
            }
        }

        public override void updateTimeAndPosition()
        {
        }
        #endregion

        void TormeraSync.GenericSync.ISyncCollectionListener.ItemListModified(ISyncCollection modifiedSyncCollection)
        {
            // The collections are told apart by reference; LRU changes refresh LRU-based views on
            // the UI thread.
            if (modifiedSyncCollection == IxroVex.TormeraSync.TormeraSync.Instance().LRUStations)
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    RefreshLRUStations();
                });
            }
            else if (modifiedSyncCollection == IxroVex.TormeraSync.TormeraSync.Instance().PinnedRadioCategories)
            {
                UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
                    {
                        // Pinned categories are only rebuilt once the main view exists.
                        if (!_rtDataModel.IsMainInit)
                        {
                            return;
                        }
                        BuildPinnedItems();
                        _rtDataModel.UpdatePinnedButton();
                        // On the main view pin bar items are removed and the current pins are
                        // inserted after the last server row, or after the LRU label when no
                        // server row exists.
                        if (_rtDataModel.CurrentRadioNavigationType == eRadioViewNavigationType.main) 
                        {
                            List<RTListItem> lstToShow = _rtDataModel.RipDataContext.TheList.Cast<RTListItem>().ToList();
                            lstToShow.RemoveAll(value => value is RTListPinbarItem);
                            RTListItem lastServer = null;
                            RTListServerItem itmFromList = lstToShow.OfType<RTListServerItem>().LastOrDefault();
                            if (itmFromList == null)
                            {
                                var lruNode = lstToShow.OfType<RTListLabelItem>().FirstOrDefault(it => it.NavType == eRadioViewNavigationType.lru);
                                lastServer = lruNode;
                            }
                            else
                            {
                                lastServer = itmFromList;
                            }

                            if (lastServer != null && _rtDataModel.RipDataContext.PinnedItems != null && _rtDataModel.RipDataContext.PinnedItems.Count > 0)
                            {
                                int indexR = lstToShow.IndexOf(lastServer);
                                if (indexR != -1)
                                {
                                    // Example: anchor at index 5 puts the pinned items from index
                                    // 6 on.
                                    lstToShow.InsertRange(indexR + 1, _rtDataModel.RipDataContext.PinnedItems.OfType<RTListItem>());
                                }
                            }
                            // A new ObservableCollection replaces the list rather than editing it
                            // in place.
                            _rtDataModel.RipDataContext.TheList = new System.Collections.ObjectModel.ObservableCollection<object>(lstToShow.Cast<object>());
                        }
                    })
                );
            }
        }

        /// <summary>
        /// Merges up to MAX_LRU_STATIONS_MAIN_VIEW (3) recent stations into the main list ahead of
        /// its server rows and caps the server rows at 3; with no recent stations the list is
        /// returned unchanged.
        /// </summary>
        private List<RTListItem> ReplaceLRUOnMainView(List<RTListItem> srvLst)
        {
            List<RTListServerItem> lruServersList = GetLastUsedServers(MAX_LRU_STATIONS_MAIN_VIEW, false);
            RTListLabelItem LRUNodeMain = srvLst.OfType<RTListLabelItem>().FirstOrDefault(it => it.NavType == eRadioViewNavigationType.lru);

            if (lruServersList != null && lruServersList.Count > 0 && srvLst != null && srvLst.Count > 0)
            {
                //Find the position where to place
                int indexWhereToInsert = 0;
               
                // Server rows are placed where the first server row was; without one, after the
                // LRU label, otherwise at index 0.
                indexWhereToInsert = srvLst.FindIndex(indexWhereToInsert, value => value is RTListServerItem);
                if (indexWhereToInsert == -1 && LRUNodeMain != null)
                {
                    indexWhereToInsert = srvLst.IndexOf(LRUNodeMain) + 1;
                }

                if (indexWhereToInsert == -1)
                {
                    indexWhereToInsert = 0;
                }

                var serverInformationList = srvLst.OfType<RTListServerItem>().ToList();

                int max_stations_count = MAX_LRU_STATIONS_MAIN_VIEW;

                // Union keeps recent stations first and drops duplicates by equality, e.g. recent
                // [A, B] and main [B, C, D] give [A, B, C, D], trimmed to [A, B, C].
                serverInformationList = lruServersList.Union(serverInformationList).ToList();
                if (serverInformationList.Count > max_stations_count)
                {
                    int countToRemoveFromEnd = serverInformationList.Count - max_stations_count;
                    serverInformationList.RemoveRange(max_stations_count, countToRemoveFromEnd);
                }

                // The insert index was computed before removal and lies at or before the first
                // server row, so it stays valid after the rows are removed.
                srvLst.RemoveAll(value => value is RTListServerItem);
                srvLst.InsertRange(indexWhereToInsert, serverInformationList.Cast<RTListItem>());
            }

            return srvLst;
        }

        private void RefreshLRUStations()
        {
            // Runs on the UI thread from ItemListModified; only the LRU and main views depend on
            // the LRU list.
            if (_rtDataModel.CurrentRadioNavigation == null)
            {
                return;
            }   
            if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.lru)
            {
                // The LRU view is rebuilt with up to 10 stations and a header whose count equals
                // the number of stations.
                List<RTListServerItem> srvList = GetLastUsedServers(MAX_LRU_STATIONS_LRU_VIEW, false);
                List<RTListItem> generalList = srvList.Cast<RTListItem>().ToList();

                var currenLRU = _rtDataModel.GetHeaderNode(eRadioViewNavigationType.lru);
                if (currenLRU != null)
                {
                    currenLRU.Count = generalList.Count;
                    generalList.Insert(0, currenLRU);
                }

                LoadNavigationView(generalList);
            }
            else if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.main)
            {            
                // The main view re-merges recent stations into its current rows.
                List<RTListItem> generalList = ReplaceLRUOnMainView(_rtDataModel.RipDataContext.TheList.Cast<RTListItem>().ToList());
                LoadNavigationView(generalList);
            }
        }

        public List<RTListServerItem> GetServerList(List<KeyValuePair<int, int>> requestList, int maxCount, bool massRipping, bool useCurrentOder)
        {
            // Builds a JSON array of pairs, e.g. [(120, -1), (7, 3)] becomes "[[120,-1],[7,3]]";
            // an empty request list gives "[]".
            string jsonStations = "[";
            foreach (KeyValuePair<int, int> keyElement in requestList)
            {
                jsonStations += string.Format("[{0},{1}],", keyElement.Key, keyElement.Value);
            }

            jsonStations = jsonStations.TrimEnd(new char[] { ',' });
            jsonStations += "]";
    
            string requestUrl = _queryBuilder.BuildRequestServersUrl(maxCount, massRipping, useCurrentOder);
            // The POST is synchronous and the parsed response is used directly, so the parser must
            // return a response.
            object obj = _dataProvider.GetDataPost(requestUrl, jsonStations);
            RadioViewServerResponse response = (RadioViewServerResponse)_dataParser.Parse(obj);

            return response.ServerList.OfType<RTListServerItem>().ToList();
        }

        public void AddRunningItem(IRTListServerItem itm)
        {
            // Keyed by stream ID, so a second item with the same ID replaces the first; a
            // non-RTListServerItem argument stores null.
            _rtDataModel.RunningItems[itm.StreamId] = itm as RTListServerItem;

            // Only the wish-hunting and recording views show running items and need reloading.
            if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.wishhunting)
            {
                LoadWishHuntingView();
            }
            else if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.recording)
            {
                LoadRecordingView();
            }

            _rtDataModel.UpdateSpecialNodes();
        }
        public void RemoveRunningItem(int stremaId)
        {
            // An absent stream ID leaves the items unchanged, but the view still reloads and the
            // special nodes refresh.
            _rtDataModel.RunningItems.Remove(stremaId);
            if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.wishhunting)
            {
                LoadWishHuntingView();
            }
            else if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.recording)
            {
                LoadRecordingView();
            }

            _rtDataModel.UpdateSpecialNodes();
        }
        #region Reporter for page impressions
        public void StartReporter()
        {
            ManagedRadioBussinessLogic.StartReporter();
        }

        public void StopReporter()
        {
            ManagedRadioBussinessLogic.StopReporter();
        }
        #endregion

        #region Radio station Restricitons


        public void ApplyRadioStationsRestrictions(int totalStation, int stationsAvailableForBrowsing)
        {
            // Restrictions are reloaded from configuration first, then the observer's MP3 and AAC
            // bitrate bounds are pushed to the managed side.
            _radioStationsRestrictionsDataModel.LoadFromConfig(AutoRipCfg.getRadioStationsRestrictionsCfg());
            ManagedRadioBussinessLogic.UpdateWishObserverBitrates(StationsRestrictionsDataModel.ObserverMinMp3Bitrate,
                                                                  StationsRestrictionsDataModel.ObserverMaxMp3Bitrate,
                                                                  StationsRestrictionsDataModel.ObserverMinAacBitrate,
                                                                  StationsRestrictionsDataModel.ObserverMaxAacBitrate,
                                                                  StationsRestrictionsDataModel.ObserverIsAacEnabled);            

            // The main view gets its counts from the server response in NavigateDone, so only
            // other views take the given counts.
            if (_rtDataModel.CurrentRadioNavigationType != eRadioViewNavigationType.main)
            {
                _rtDataModel.RipDataContext.TotatlStations = totalStation;
                _rtDataModel.RipDataContext.FilteredStations = stationsAvailableForBrowsing;
            }
            // Reloading the view makes the shared query builder's restrictions model produce the
            // new query.
            RefreshCurrentView();
        }
      
        public event showRadioRestrictionsWishHuntingWarningMessage_Delegate showRadioRestrictionsWishHuntingWarningMessage;

        public bool ShowRadioRestrictionsHuntingWarningMessage(Window parent)
        {
            // Raised without a null check, so a handler must be subscribed; the handler's answer
            // is returned.
            return showRadioRestrictionsWishHuntingWarningMessage(parent);
        }
        #endregion

        #region Pinning functionality
        
        private void BuildPinnedItems()
        {
            // The pinned items are cleared and rebuilt from every synced pinned category.
            var pinnedCategories = IxroVex.TormeraSync.TormeraSync.Instance().PinnedRadioCategories.ItemsFromList(string.Empty);
            _rtDataModel.RipDataContext.PinnedItems.Clear();
            foreach(var item in pinnedCategories)
            {
                 RTListLabelItem itm = RTListLabelItem.FromSyncPinnedCategory(item);
                 _rtDataModel.RipDataContext.PinView(itm);
            }
        }

        public void PinItem(RTListLabelItem itm)
        {
            // The pin refers to the item's full path relative to the current navigation.
            itm.BuildFullListToMe(_rtDataModel.CurrentRadioNavigation);

            // If the data context refuses the pin, nothing is synced; otherwise adding to the
            // synced collection raises ItemListModified.
            if (!_rtDataModel.RipDataContext.PinView(itm))
            {
                return;
            }

            PinnedCategory cat = itm.ToSyncPinnedCategory();
            IxroVex.TormeraSync.TormeraSync.Instance().PinnedRadioCategories.Add(cat);
        }

        public void PinCurrentView()
        {
            // Same as PinItem for the current view, updating the pin button before syncing.
            if (!_rtDataModel.RipDataContext.PinView(_rtDataModel.CurrentRadioNavigation))
            {
                return;
            }
            _rtDataModel.UpdatePinnedButton();
            PinnedCategory cat = _rtDataModel.CurrentRadioNavigation.ToSyncPinnedCategory();
            IxroVex.TormeraSync.TormeraSync.Instance().PinnedRadioCategories.Add(cat);
        }

        public void UnPinItem(RTListLabelItem itm)
        {
            RTListLabelItem lastElement = null;
            // For a pin bar item the synced category comes from its last element; other labels
            // first get their full path, and the UI unpin uses the original item.
            if (itm is RTListPinbarItem)
            {
                RTListPinbarItem pinItem = itm as RTListPinbarItem;
                lastElement = pinItem.LastElement;
            }
            else
            {
                lastElement = itm;
                lastElement.BuildFullListToMe(_rtDataModel.CurrentRadioNavigation);
            }
            
            PinnedCategory cat = lastElement.ToSyncPinnedCategory();
            IxroVex.TormeraSync.TormeraSync.Instance().PinnedRadioCategories.Remove(cat);
            _rtDataModel.RipDataContext.UnPinView(itm);
        }

        public void UnPinCurrentView()
        {
            // Removes the synced category of the current view, then the UI pin, then updates the
            // pin button.
            PinnedCategory cat = _rtDataModel.CurrentRadioNavigation.ToSyncPinnedCategory();
            IxroVex.TormeraSync.TormeraSync.Instance().PinnedRadioCategories.Remove(cat);
            
            _rtDataModel.RipDataContext.UnPinView(_rtDataModel.CurrentRadioNavigation); 
            _rtDataModel.UpdatePinnedButton();
        }

        public bool GetShowPinWarningMsg()
        {
            return _cmnCfg.getShowPinCategoriesWarningMessage();
        }

        public void SetShowPinWarningMsg(bool b)
        {
            _cmnCfg.setShowPinCategoriesWarningMessage(b);
        }
        #endregion

        #region Used in the recording job dialogs
        public void UpdateSpecialNodes()
        {
            _rtDataModel.UpdateSpecialNodes();
        }
        #endregion

        public bool IsCriticalOperationActive()
        {
            bool criticalOperationState = false;

            // True when a timer job falls within the upcoming time window, wish hunting is active
            // or any server is running.
            criticalOperationState |= _recordingTimerBusinessLogic.HasJobsWithinNextTime();
            criticalOperationState |= _rtDataModel.IsWishHuntingActive || _ripManager.RunningServers > 0;                        
            
            return criticalOperationState;
        }

        public void OnExit()
        {
            // Nothing was started before the main view existed, so there is nothing to wait for.
            if (!_rtDataModel.IsMainInit)
            {
                return;
            }
            // Stop all and wait until all recordings are done
            this.StopAll();

            bool allRecordingsStoped = false;
            bool serverMapEmpty = false;

            
            // Polls every 50 ms, draining stop events itself rather than waiting for the timer,
            // until every started stream has a processed stop; the timer jobs are then saved.
            do
            {
                // The started-servers lock is taken before the stopped-servers lock here.
                lock (_startedServersSynckLock)// must be first
                {
                    lock (_stoppedServersSynckLock)
                    {
                        foreach (KeyValuePair<int, int> pair in _stoppedServers)
                        {
                            ProcessedStoppedServer(pair);
                            _startedServers.Remove(pair.Key);
                        }

                        _stoppedServers.Clear();

                        serverMapEmpty = _startedServers.Count == 0;
                        if (_startedServers.Count == 0 && _stoppedServers.Count == 0)
                        {
                            allRecordingsStoped = true;
                            break;
                        }
                    }
                }

                if (!allRecordingsStoped)
                {
                    System.Threading.Thread.Sleep(50);
                }

            } while (!allRecordingsStoped && (!serverMapEmpty));

            _recordingTimerBusinessLogic.SaveListToXML();
        }

        public void SetTrackId(int streamId, string trackId)
        {
            // Runs on the UI thread; only a running job for the stream receives the track ID,
            // otherwise it is dropped.
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                RecordingTimerJob job = RecordingTimerBusinessLogic.FindRecordingJob(streamId, eRecordingTimerStatus.running);
                if (job != null)
                {
                    job.TrackId = trackId;
                }
            }));
        }

        private void processedStoppedEvents_Tick(object sender, EventArgs e)
        {
            // Drains all queued stop events, removes each stream from the started list, clears the
            // queue and stops the timer until OnRipperStopped starts it again.
            lock (_stoppedServersSynckLock)
            {
                foreach (KeyValuePair<int, int> pair in _stoppedServers)
                {
                    ProcessedStoppedServer(pair);
                    lock (_startedServersSynckLock)
                    {
                        _startedServers.Remove(pair.Key);
                    }
                }
                _stoppedServers.Clear();
                _processedStoppedEvenst.Stop();
            }
        }

        private void ProcessedStoppedServer(KeyValuePair<int, int> stoppedServer)
        {
            // The pair holds the stream ID and the stop reason code passed to OnRipperStopped.
            int tormeraServerID = stoppedServer.Key;
            int tormeraReason = stoppedServer.Value;
            Logger.Instance().WriteLog(LogLevels.info, "ProcessedStoppedServer id=" + tormeraServerID);
            RTListItem runningItem = null;
            // A running item has its download, continuous, timer and wish-hunting flags reset; if
            // it was playing, playback stop is reported too.
            if (_rtDataModel.RunningItems.TryGetValue(tormeraServerID, out runningItem))
            {           
                RTListServerItem srvItem = runningItem as RTListServerItem;
                srvItem.IsDownloading = false;
                srvItem.IsContinous = false;
                srvItem.IsRecordingTimer = false;
                srvItem.IsWishHunting = false;
                if (srvItem.IsListening)
                {
                    srvItem.IsListening = false;
                    OnPlayStopped(tormeraServerID); // will call ManagedRadioBussinessLogic.OnPlayStopped
                }
                // Removing the running item also reloads the wish-hunting or recording view.
                RemoveRunningItem(tormeraServerID);
            }
            // The rip manager and timer logic are told about every stop, even for streams not
            // among the running items.
            _ripManager.OnRipperStopped(tormeraServerID, tormeraReason);
            _recordingTimerBusinessLogic.RipperStopped(tormeraServerID, tormeraReason);  
        }

        /// <summary>
        /// This method might be called from a different thread to accumulate all stop events in a list.
        /// Therefore, it is protected from multiple access.
        /// </summary>
        /// <param name="streamID"></param>
        /// <param name="stopCode"></param>
        
        public void OnRipperStopped(int streamID, int stopCode)
        {
            // Callers may be on any thread, so the queue is guarded and processing is left to the
            // 50 ms timer tick.
            lock (_stoppedServersSynckLock)
            {
                _stoppedServers.Add(new KeyValuePair<int, int>(streamID, stopCode));
            }
            // The timer is started only when idle, so several stops close together are handled in
            // one tick.
            if (!_processedStoppedEvenst.IsEnabled)
            {
                _processedStoppedEvenst.Start();
            }                
        }

        public List<string> GetMirrorList(int streamID)
        {
            // Fetches synchronously; an empty list is returned when nothing was received or
            // parsed.
            string requestUrl = _queryBuilder.BuildStreamMirrorsUrl(streamID);
            object obj = _dataProvider.GetData(requestUrl);
            StreamMirrors response = null;
            if (obj != null)
            {
                response = _dataParser.ParseStreamMirrors(obj) as StreamMirrors;
            }
            if (response != null)
            {
                return response.Mirrors;
            }
            return new List<string>();
        }

        public void OnRipperStarted(int streamID)
        {
            // Recorded immediately under the lock so OnExit sees the stream at once; the UI
            // updates are queued.
            lock (_startedServersSynckLock)
            {
                _startedServers.Add(streamID);
            }
            
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                _ripManager.OnRipperStarted(streamID);
                // Null clears the cover shown for the running station.
                _rtDataModel.UpdateAlbumOnRunnigState(streamID, null);
            }));
        }

        public void OnTrackDone(int streamID)
        {
            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() =>
            {
                // Track completion is handled by the rip manager on the UI thread.
                _ripManager.OnTrackDone(streamID);
            }));
        }

        public void LoadRecordingJobs()
        {
            using (new ScopedTraceNET("RTBusinessLogic.LoadRecordingJobs"))
            {
                // The job list must be loaded before station names are resolved for it.
                _recordingTimerBusinessLogic.LoadListFromXML();
                _recordingTimerBusinessLogic.LoadStationsName();
            }
        }

        private void TrackChangeListener(XmlElement payload)
        {
            // The payload text is parsed as a stream ID, and int.Parse throws on non-numeric text;
            // the ID is only queued until RequestServersForTrackChange.
            if (payload != null && !string.IsNullOrEmpty(payload.InnerText))
            {
                int streamID = int.Parse(payload.InnerText);
                Logger.Instance().WriteLog(LogLevels.debug, string.Format("TrackChangeListener, streamID={0}", streamID));

                lock (_trackChangeOnServers)
                {
                    _trackChangeOnServers.Add(streamID);
                }
            }
        }

        public void RequestServersForTrackChange()
        {
            List<int> toUpdate = null;
            lock (_trackChangeOnServers)
            {
                // A snapshot is taken and the queue cleared under the lock so new IDs collect for
                // the next call; duplicates are kept, e.g. [5, 5, 9] requests three pairs.
                toUpdate = new List<int>(_trackChangeOnServers);
                _trackChangeOnServers.Clear();
            }

            if (toUpdate.Count > 0)
            {
                // The fetch runs on a new worker and RetriveServer_Done applies the idle data.
                BackgroundWorker wp = new BackgroundWorker();
                wp.DoWork += new DoWorkEventHandler(RetriveServer_DoWork);
                wp.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RetriveServer_Done);
                wp.RunWorkerAsync(toUpdate);
            }
        }

        public void AddTrackChangeOnServers(List<int> lst)
        {
            // Adds IDs under the same lock used by the event handler.
            lock (_trackChangeOnServers)
            {
                foreach (int val in lst)
                {
                    _trackChangeOnServers.Add(val);
                }
            }
        }

        public void SubscribeServerListToTCEvent(List<int> lst)
        {
             Logger.Instance().WriteLog(LogLevels.debug, string.Format("SubscribeServerListToTCEvent, ListCount={0}", lst.Count));
             TormeraEvents.TormeraEventsFacade.Instance.SubscribeStreams(lst);
        }

        public void UnSubscribeTCEvents()
        {
            Logger.Instance().WriteLog(LogLevels.debug, "UnSubscribeTCEvents");

            // Removes the delegate stored in the constructor, then unsubscribes all radio nodes.
            TormeraEvents.TormeraEventsFacade.Instance.RadioTrackChangedEvent -= eventTrackChange;
            TormeraEvents.TormeraEventsFacade.Instance.UnsubscribeAllRadioNodes();
        }

        public void OnSocialRadioTrackStarted(ISocialRadioTrack track)
        {
            UIDispatcher.BeginInvoke(
                () =>
                {
                    // The running item is keyed by its hash code; the end and size handlers
                    // rebuild an item from the same name, artist-title and ID to find it, so the
                    // hash must depend on those values.
                    RTListSocialItem itm = new RTListSocialItem(track.Name, track.ArtistTitle, track.Id);
                    _rtDataModel.RunningItems.Add(itm.GetHashCode(), itm);
                    _rtDataModel.UpdateSpecialNodes();
                });
        }

        public void OnSocialRadioTrackEnded(ISocialRadioTrack track)
        {
            UIDispatcher.BeginInvoke(
                () =>
                {
                    // Track ends before the main view exists are ignored.
                    if (!_rtDataModel.IsMainInit)
                    {
                        return;
                    }
                    RTListSocialItem itm = new RTListSocialItem(track.Name, track.ArtistTitle, track.Id);
                    _rtDataModel.RunningItems.Remove(itm.GetHashCode());
                    if (_rtDataModel.CurrentRadioNavigation.NavType == eRadioViewNavigationType.recording)
                    {
                        LoadRecordingView();
                    }
                    _rtDataModel.UpdateSpecialNodes();
                });
        }

        public void OnSocialRadioTrackDownloadedSizeChanged(ISocialRadioTrack track)
        {
            UIDispatcher.BeginInvoke(
                () =>
                {
                    RTListSocialItem itm = new RTListSocialItem(track.Name, track.ArtistTitle, track.Id);
                    RTListItem result = null;
                    _rtDataModel.RunningItems.TryGetValue(itm.GetHashCode(), out result);
                    if (result != null)
                    {
                        RTListSocialItem sitem = result as RTListSocialItem;
                        // 1.0 forces floating-point division, and the percent is rounded up, e.g.
                        // 1,234 of 10,000 bytes gives 12.34, shown as 13.
                        sitem.DownloadedPercent = (int)Math.Ceiling(1.0 * track.DownloadedSize * 100 / track.TotalSize);
                    }
                });
        }

        private void TrackInfoCompleted(TrackInfoRetriever.TrackInfo trackInfo, IEnumerable userData)
        {
            // Results without a cover are ignored; otherwise each server ID in userData gets the
            // cover on the UI thread, and userData must hold ints.
            if (!string.IsNullOrEmpty(trackInfo.CoverUri))
            {
                UIDispatcher.BeginInvoke(
                    () =>
                    {
                        foreach (int serverID in userData)
                        {
                            _rtDataModel.UpdateAlbumOnRunnigState(serverID, trackInfo.CoverUri);
                        }
                    });
            }
        }

        public void ShowFailedRecordingJobMessage()
        {
            string message = _recordingTimerBusinessLogic.RecordingTimerDataModel.FailedJobsMessage();
            // An empty message raises nothing; the event is raised without a null check, so a
            // handler must be subscribed.
            if (!string.IsNullOrEmpty(message))
            {
                showRecordingJobFailedMessageEvent(message);
            }
        }

        public event showRecordingJobFailedMessage_Delegate showRecordingJobFailedMessageEvent;

        public void UpdateAvailableStations(RadioStationsRestrictionsDataModel dt, bool isBrowsingSettingsChanged, bool isMassRippingSettingsChanged)
        {
            // Update stations count.
            if (isBrowsingSettingsChanged || isMassRippingSettingsChanged)
            {
                QueryBuilder qb = new QueryBuilder(dt);
                string requestUrl = null;
                object obj = null;

                if (isMassRippingSettingsChanged)
                {
                    // The mass ripping count is fetched first; when both settings changed, the
                    // browsing request runs second and its total overwrites TotalStations.
                    requestUrl = qb.BuildStationsCountUrl(true);
                    obj = _dataProvider.GetData(requestUrl);
                    if (obj != null)
                    {
                        StationsCount cnt = _dataParser.ParseStationsCount(obj) as StationsCount;
                        if (cnt != null)
                        {
                            dt.TotalStations = cnt.TotalStationsCount;
                            dt.StationsAvailableForMassRecordingAndWishHunting = cnt.FilterStationsCount;
                        }
                    }
                }

                if (isBrowsingSettingsChanged)
                {
                    requestUrl = qb.BuildStationsCountUrl(false);
                    obj = _dataProvider.GetData(requestUrl);
                    if (obj != null)
                    {
                        StationsCount cnt = _dataParser.ParseStationsCount(obj) as StationsCount;
                        if (cnt != null)
                        {
                            dt.TotalStations = cnt.TotalStationsCount;
                            dt.StationsAvailableForBrowsing = cnt.FilterStationsCount;
                        }
                    }
                }
            }
        }

        #region User activity reporting

            public void ReportPlayState(int streamId, bool start)
            {
                // Forwards play start or stop to the user data events.
                UserDataEvents.RadioStationPlay(streamId, start);
            }

            public void ReportRecordState(int streamId, eRecordRipType recType, bool start)
            {
                // Maps the rip type to the event enum; a value not listed stays manual.
                UserDataEvents.eRadioRecordType radioRecType = UserDataEvents.eRadioRecordType.manual;
                switch (recType)
                {
                    case eRecordRipType.manual:
                        radioRecType = UserDataEvents.eRadioRecordType.manual;
                        break;
                    case eRecordRipType.autorip:
                        radioRecType = UserDataEvents.eRadioRecordType.autorip;
                        break;
                    case eRecordRipType.wished:
                        radioRecType = UserDataEvents.eRadioRecordType.whislist;
                        break;
                }
                UserDataEvents.RadioStationRecord(streamId, radioRecType, start);
            }

            public void ReportConnectState(int streamId, int stationId, string mirrorUrl, bool connectOk, bool useFPLib, eRecordRipType recType, bool isPlay)
            {
                // The connect attempt is always reported; play and non-manual record starts follow
                // only on success.
                UserDataEvents.RadioStationConnect(streamId, stationId, mirrorUrl, connectOk, useFPLib);
                if (connectOk)
                {
                    if (isPlay)
                    {
                        ReportPlayState(streamId, true);
                    }
                    if (recType != eRecordRipType.manual)
                    {
                        ReportRecordState(streamId, recType, true);
                    }            
                }
            }

            public void ReportDisconnectState(int streamId, eRecordRipType recType, bool isPlay, string stopCode)
            {
                // Play stop and non-manual record stop are reported before the disconnect itself.
                if (isPlay)
                {
                    ReportPlayState(streamId, false);
                }
                if (recType != eRecordRipType.manual)
                {
                    ReportRecordState(streamId, recType, false);
                }
                UserDataEvents.RadioStationDisconnect(streamId, stopCode);
            }

        public void ReportTrackEndEvent(string id, int streamId, bool fpCut, int lengthSec, string trackName, string origTrackName, bool bSuccess, int missingBeginMs, int missingEndMs, string separationQuality, int ripMode)
        {
            // Forwards every end-of-track detail unchanged.
            UserDataEvents.RadioStationEndOfTrack(id, streamId, fpCut, lengthSec, trackName, origTrackName, bSuccess, missingBeginMs, missingEndMs, separationQuality, ripMode);
        }
        #endregion

        #region open web site
        public void OpenWebSite(String url)
        {
            try
            {
                // UriBuilder adds the http scheme when the string has none; any exception is
                // logged and not rethrown.
                UriBuilder builder = new UriBuilder(url);
                System.Diagnostics.Process.Start(builder.Uri.AbsoluteUri);
            }
            catch (Exception exc)
            {
                Logger.Instance().WriteLog(LogLevels.error, String.Format("OpenWebSite exception on url={0}, exception={1}", url, exc.Message));
            }
	    }
        #endregion

        #region Radio stations sorting
        public void ChangeStationsSorting(eStationsSortType sortType)
        {
            // Nothing happens when the sort type is unchanged; otherwise it is saved and set on
            // the static QueryBuilder setting.
            if (!QueryBuilder.SortType.Equals(sortType))
            {
                _autoCfg.setSortType((int)sortType);
                QueryBuilder.SortType = sortType;

                // Favorite, favorites manager and LRU views are left as they are; other views
                // reload with the new sorting.
                if(_rtDataModel.CurrentRadioNavigationType != eRadioViewNavigationType.favorite
                && _rtDataModel.CurrentRadioNavigationType != eRadioViewNavigationType.favoritelist_manager
                && _rtDataModel.CurrentRadioNavigationType != eRadioViewNavigationType.lru)
                {
                    RefreshCurrentView();                                            
                }              
            }
        }
        #endregion

        #region Member variables
            /// <summary>
            /// Main view shows at most 3 recent stations, the LRU view at most 10, and items with
            /// CutInfo below 60 fail the cut threshold check.
            /// </summary>
            private static int MAX_LRU_STATIONS_MAIN_VIEW = 3;
            private static int MAX_LRU_STATIONS_LRU_VIEW = 10;
            private static int CUT_THRESHOLD = 60;
        #endregion
    }
}
