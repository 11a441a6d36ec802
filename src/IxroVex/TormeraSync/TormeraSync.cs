/*
 * Keeps one process-wide set of synchronized user collections (favorites, recent items, pinned
 * categories, playlists, naming rules, devices) and routes account and server events to them. Init
 * stores the login, storage path, uuid, certificate callback and UI service. Each collection
 * property then builds its collection on first access from those stored values and adds it to a
 * shared list, so Init has to run before any property is read. Account changes, collection-changed
 * notifications from the event facade and Cleanup all act only on the collections in that list,
 * that is, on the ones accessed so far.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using IxroVex.TormeraEvents;
using ManagedInterfaces;
using System.ComponentModel;
namespace IxroVex.TormeraSync
{
    #region TormeraSync

    /// <summary>
    /// Registered with the login object in Init, so that onAccountChanged is called back when the
    /// account switches.
    /// </summary>
    public class TormeraSync : ITormeraAccountChangesListener
    {
        public delegate void AuthenticationFailedDelegate();

        /// <summary>
        /// Created by the static initializer and handed out by Instance; its constructor sets
        /// nothing, so every field stays empty until Init.
        /// </summary>
        static TormeraSync _instance = new TormeraSync();
        /// <summary>
        /// Each collection created through a property is appended here once, because a property
        /// only adds while its cached field is still null; iteration order is creation order.
        /// </summary>
        List<ISyncCollection> _collections = new List<ISyncCollection>();

        ISyncCollection<SynchronizedStation> _favoriteStations;
        ISyncCollection<FavoritePodcast> _favoritePodcasts;
        ISyncCollection<LRUStation> _LRUStation;
        ISyncCollection<LRUPodcast> _LRUPodcast;
        ISyncCollection<PinnedCategory> _pinnedRadioCategories;
        ISyncCollection<PinnedCategory> _pinnedPodcastCategories;
        ISyncCollection<PlaylistDescription> _playlists;
        ISyncCollection<PlaylistEntry> _playlistentries;
        ISyncCollection<LastPlaylistEntry> _lastplaylistentries;
        ISyncCollection<NamingRule> _namingRules;
        ISyncCollection<Device> _devices;

        ITormeraLogin _tormeraLogin;

        string _path;
        
        IxroVex.TormeraEvents.TormeraEventDelegate eventServerListener;
        
        /// <summary>
        /// Passed to each collection at construction, so a collection created before Init receives
        /// this empty value.
        /// </summary>
        string _uuid = string.Empty;
        
        CertificationValidationFailedDelegate certificationFailedCallback;
        /// <summary>
        /// Set together with _newloginAccount by onAccountChanged and read later by the background
        /// worker, which therefore sees the values of the most recent account change.
        /// </summary>
        bool _keepUserData = true;
        
        ITormeraSyncUiService _uiService;  
        
        ITormeraLoginAccount _newloginAccount;

        public static TormeraSync Instance()
        {
            return _instance;
        }

        /// <summary>
        /// Subscribes NodeListener to the facade's sync-collection-changed event; the delegate is
        /// kept in a field so Cleanup can remove the same instance.
        /// </summary>
        public void Init(string path, ITormeraLogin loginInfo, string uuid, CertificationValidationFailedDelegate certFailedCallback, ITormeraSyncUiService uiService)
        {

            using (new ScopedTraceNET("TormeraSync::Init"))
            {
                _tormeraLogin = loginInfo;
                _tormeraLogin.RegisterAccountChangesListener(this);

                _path = path;
                _uuid = uuid;
                certificationFailedCallback = certFailedCallback;
                _uiService = uiService;
                
                eventServerListener = new IxroVex.TormeraEvents.TormeraEventDelegate(NodeListener);
                IxroVex.TormeraEvents.TormeraEventsFacade.Instance.TormeraSyncCollectionChangedEvent += eventServerListener;
            }
        }

        /// <summary>
        /// Runs on a worker thread. Every collection gets the new login state before any is told to
        /// notify its listeners, so listeners of one collection never see another collection still
        /// holding the old account.
        /// </summary>
        void onUserChangedBackgroundWork(object sender, DoWorkEventArgs e)
        {
            foreach (ISyncCollection observer in _collections)
            {
                observer.OnLoginStateChange(_newloginAccount, _keepUserData);
            }

            foreach (ISyncCollection observer in _collections)
            {
                observer.NotifyListeners();
            }
        }

        void WorkerFinished(object sender, RunWorkerCompletedEventArgs e)
        {
            // The completion handler is not assumed to run on the UI thread, so closing the
            // please-wait indicator is posted to the UI dispatcher.
            UIDispatcher.BeginInvoke(
                delegate
                {
                    _uiService.ClosePleaseWait();
                });
        }

        /// <summary>
        /// Reverses Init: removes the event handler, unregisters from the login when one was given,
        /// then lets each created collection release its own resources.
        /// </summary>
        public void Cleanup()
        {
            IxroVex.TormeraEvents.TormeraEventsFacade.Instance.TormeraSyncCollectionChangedEvent -= eventServerListener;

            if (_tormeraLogin != null)
                _tormeraLogin.UnregisterAccountChangesListener(this);

            foreach (ISyncCollection observer in _collections)
            {
                observer.Cleanup();
            }
        }

        #region ITormeraAccountListener Members

        /// <summary>
        /// Returns right away; the collections are switched on a BackgroundWorker, and the
        /// please-wait indicator opened here is closed by WorkerFinished when that work completes.
        /// </summary>
        public void onAccountChanged(ITormeraLoginAccount loginAccount, bool keepSyncData)
        {

            _newloginAccount = loginAccount;
            _keepUserData = keepSyncData;

            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += onUserChangedBackgroundWork;
            worker.RunWorkerCompleted += WorkerFinished;
            worker.RunWorkerAsync();

            _uiService.ShowPleaseWait();
        }

        /// <summary>
        /// Handed to every collection as its authentication-failure callback. The login's handler
        /// is run on the UI thread, and nothing happens before Init has set a login.
        /// </summary>
        public void OnAuthenticationFailed()
        {
            if (_tormeraLogin != null)
            {
                UIDispatcher.BeginInvoke(
                delegate
                {
                    _tormeraLogin.onAuthenticationFailed();
                });
            }
         }
                
        #endregion

        /// <summary>
        /// Only the first collection in creation order whose type matches is synchronized, because
        /// of the break; a type whose collection has not been created yet is ignored.
        /// </summary>
        void OnTormeraSyncCollectionChanged(eCollection changedColectionType)
        {
            // Here the changed collection is synchronized again
            foreach (ISyncCollection observer in _collections)
            {
                if (observer.getCollectionType() == changedColectionType)
                {
                    observer.Synchronize();;
                    break;
                }
            }
        }

        #region Collections
        #region FavoriteStations

        public ISyncCollection<SynchronizedStation> FavoriteStations
        {
            get
            {
                // The first read builds the collection with the values stored by Init and
                // registers it for account changes, sync notifications and cleanup; later reads
                // return the same object.
                if (_favoriteStations == null)
                {
                    _favoriteStations = new FavoriteStationCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_favoriteStations);
                }
                return _favoriteStations;
            }
        }

        #endregion
        #region FavoritePodcasts

        public ISyncCollection<FavoritePodcast> FavoritePodcasts
        {
            get
            {
                if (_favoritePodcasts == null)
                {
                    _favoritePodcasts = new FavoritePodcastsCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_favoritePodcasts);
                }
                return _favoritePodcasts;
            }
        }

        #endregion
        #region LRUStations

        public ISyncCollection<LRUStation> LRUStations
        {
            get
            {
                if (_LRUStation == null)
                {
                    _LRUStation = new LRUStationCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_LRUStation);
                }
                return _LRUStation;
            }
        }

        #endregion
        #region LRUPodcasts

        public ISyncCollection<LRUPodcast> LRUPodcasts
        {
            get
            {
                if (_LRUPodcast == null)
                {
                    _LRUPodcast = new LRUPodcastCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_LRUPodcast);
                }
                return _LRUPodcast;
            }
        }

        #endregion
        #region PinnedRadioCategories

        public ISyncCollection<PinnedCategory> PinnedRadioCategories
        {
            get
            {
                if (_pinnedRadioCategories == null)
                {
                    _pinnedRadioCategories = new PinnedRadioCategoryCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_pinnedRadioCategories);
                }
                return _pinnedRadioCategories;
            }
        }

        #endregion
        #region PinnedPodcastCategories

        public ISyncCollection<PinnedCategory> PinnedPodcastCategories
        {
            get
            {
                if (_pinnedPodcastCategories == null)
                {
                    _pinnedPodcastCategories = new PinnedPodcastCategoryCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_pinnedPodcastCategories);
                }
                return _pinnedPodcastCategories;
            }
        }

        #endregion

        /// <summary>
        /// Reads the text of the payload's collectionid child and maps it to an eCollection member
        /// with Enum.TryParse. Empty text, or text that TryParse cannot map, is dropped without any
        /// action.
        /// </summary>
        void NodeListener(XmlElement payload)
        {
            // register only for specific tags, e.g. here for "collectionid"
            string changedColId = payload["collectionid"].InnerText;

            if (!string.IsNullOrEmpty(changedColId))
            {
                eCollection colType;
                if (Enum.TryParse(changedColId, out colType))
                {
                    OnTormeraSyncCollectionChanged(colType);
                }
            }

        }

        #region Playlists

        /// <summary>
        /// Playlists, their entries and the last played entries are three separate collections,
        /// each created, registered and synchronized on its own.
        /// </summary>
        public ISyncCollection<PlaylistDescription> Playlists
        {
            get
            {
                if (_playlists == null)
                {
                    _playlists = new PlaylistsCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_playlists);
                }
                return _playlists;
            }
        }

        public ISyncCollection<PlaylistEntry> PlaylistEntries
        {
            get
            {
                if (_playlistentries == null)
                {
                    _playlistentries = new PlaylistEntryCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_playlistentries);
                }
                return _playlistentries;
            }
        }

        public ISyncCollection<LastPlaylistEntry> LastPlaylistEntries
        {
            get
            {
                if (_lastplaylistentries == null)
                {
                    _lastplaylistentries = new LastPlaylistEntryCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_lastplaylistentries);
                }
                return _lastplaylistentries;
            }
        }

        #endregion

        #region NamingRules

        public ISyncCollection<NamingRule> NamingRules
        {
            get
            {
                if (_namingRules == null)
                {
                    _namingRules = new NamingRulesCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_namingRules);
                }
                return _namingRules;
            }
        }

        #endregion

        #region Devices

        /// <summary>
        /// Built and registered like the other collections; only after this property is first read
        /// does the devices collection receive account changes and server sync requests.
        /// </summary>
        public ISyncCollection<Device> Devices
        {
            get
            {
                if (_devices == null)
                {
                    _devices = new DevicesCollection(_tormeraLogin, _path, _uuid, OnAuthenticationFailed, certificationFailedCallback);
                    _collections.Add(_devices);
                }
                return _devices;
            }
        }

        #endregion
        #endregion

    }
    #endregion

}
