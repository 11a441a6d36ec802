/*
 * Keeps an in-memory copy of one collection's payload items, grouped by list name, and mirrors it
 * to a per-user local file and to a remote store through TormeraCloudComunicator. Data comes in
 * three ways: the constructor loads the file and then fetches remote changes newer than the saved
 * timestamp; the public edit methods change the grouped map under threadLock and push the touched
 * items on a background delegate; and SynchronizeProc pulls remote changes and pushes every item
 * flagged as modified. An item is flagged as modified when SyncInfo.Modified is -1, and counts as
 * deleted when its SortIndex is negative or its payload is flagged. Placeholder items with
 * SortIndex -2 keep otherwise empty lists visible. Failed uploads raise a counter that delays
 * later uploads through a single timer, which then calls Synchronize again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using IxroVex.TormeraSync.Engine;
using fastJSON;
using ManagedInterfaces;
using BelsaTra.BaseServices.DebugUtils;
using BelsaTra.Utils;
using IxroVex.TormeraSync.GenericSync;
using System.Runtime.Remoting.Messaging;
using System.Reflection;

namespace IxroVex.TormeraSync
{
    /// <summary>
    /// TPayload needs a parameterless constructor because RenameList and CreateDummyItem build
    /// fresh payloads with new TPayload() and then fill their properties through reflection.
    /// </summary>
    public class SyncCollection<TPayload> : ISyncCollection<TPayload>, ISyncCollection where TPayload : new()
    {
        /// <summary>
        /// These delegate types exist so SynchronizeProc and UploadItems can be started with
        /// BeginInvoke on a thread-pool thread. The matching static callbacks finish each call with
        /// EndInvoke.
        /// </summary>
        private delegate void SynchronizeDelegate();
        private delegate void UploadItemsDelegate(List<WboSyncItem<TPayload>> wboList, bool checkDelayExecution);
        /// <summary>
        /// Backoff bounds in milliseconds, used by ShouldDelayExecution: a computed delay is never
        /// shorter than 1 second or longer than 30 seconds.
        /// </summary>
        private const double delayTimerMin = 1000;
        private const double delayTimerMax = 30 * 1000;


        /// <summary>
        /// Created once in the constructor and bound to SynchronizeProc. Synchronize starts it
        /// asynchronously.
        /// </summary>
        private SynchronizeDelegate synchorinizationDelegate;

        private List<ISyncCollectionListener> _syncCollectionListeners = new List<ISyncCollectionListener>();
        /// <summary>
        /// The key is the value GroupByProperty returns for a payload (the list name). Each value
        /// holds every sync item of that list, including deleted entries and the dummy placeholder,
        /// so readers filter with IsDeleted.
        /// </summary>
        private Dictionary<string, SyncItemsSortedCollection<TPayload>> _GroupedPayloadToWboSyncItem = new Dictionary<string, SyncItemsSortedCollection<TPayload>>();
        private eCollection _collection;
        private TormeraCloudComunicator _collectionCloud;
        private PayloadMetadata<TPayload> _payloadMetadata;

        /// <summary>
        /// Synchronize sets this to true before starting the background run, SynchronizeProc sets
        /// it again, and SynchronizeProc clears it under the lock when it finishes. While it is
        /// true, further Synchronize calls only arm the delay timer.
        /// </summary>
        private volatile bool synchronizationInProgress = false;
        /// <summary>
        /// Guards the grouped map, the retry counters and the timer state. Monitor locks are
        /// re-entrant, so paths that already hold it can call Synchronize, ItemsFromList or
        /// SynchronizeProc, which take it again, without deadlocking.
        /// </summary>
        private object threadLock = new Object();

        /// <summary>
        /// Counts consecutive failed uploads. SaveExecutionInfo resets it to 0 on the first
        /// success, and ShouldDelayExecution multiplies the minimum delay by it.
        /// </summary>
        private int uploadFailed = 0;
        /// <summary>
        /// Time of the last upload attempt in milliseconds, taken from DateTime.Now ticks, used to
        /// work out how much of the backoff delay has already passed.
        /// </summary>
        private double lastRetryTimeStamp = 0;
        /// <summary>
        /// The highest Modified value seen on any merged item, sent as the "newer than" filter for
        /// remote fetches. It is written as the first line of the local file, and a value of 0
        /// fetches everything.
        /// </summary>
        private double lastSyncTimeStamp = 0;
        /// <summary>
        /// A single-shot timer (AutoReset is set to false in the constructor). It serves both as
        /// the follow-up sync trigger and as the upload backoff delay, so whichever path sets
        /// Interval last decides the next wait.
        /// </summary>
        private Timer delayedSyncTimer = new Timer(delayTimerMin);

        private string _basePath;
        /// <summary>
        /// Built by InitFilePath from the base path, the current username and the collection. It
        /// has to be rebuilt whenever _currentLogin changes.
        /// </summary>
        private string _localStorageFilePath;

        public MergeCollectionOnUserChangeDelegate MergeCollectionOnUserChangeCallback = null;
        /// <summary>
        /// Invoked at the end of the keepSyncData branch of OnLoginStateChange, while threadLock is
        /// still held.
        /// </summary>
        public MergeCollectionFinishedDelegate MergeCollectionFinishedCallback = null;


        private string _uuid = string.Empty;

        private TormeraSync.AuthenticationFailedDelegate _authenticationFailedDelegate;
        private CertificationValidationFailedDelegate _certFailedCallback;
        private ITormeraLoginAccount _currentLogin;
        /// <summary>
        /// Set by LoadLocalData once the file opens. The constructor uses it to decide whether an
        /// anonymous user gets seeded with global anonymous data.
        /// </summary>
        private bool _foundLocalStorage = false;
        /// <summary>
        /// Both constructors overwrite this default. The longer overload first takes fastJSON's
        /// global setting and then replaces it with its argument.
        /// </summary>
        private bool _serializeNullValues = true;
        /// <summary>
        /// Cleared for the duration of OnLoginStateChange so the intermediate merges and reloads do
        /// not call listeners. It is restored just before the final Synchronize.
        /// </summary>
        bool _listChangedNotificationEnabled = true;

        /// <summary>
        /// May be null. It is passed to each new sorted list collection, which decides how entries
        /// are ordered.
        /// </summary>
        PayloadComparer<TPayload> _payloadComparer;

        /// <summary>
        /// Chains to the other constructor, which already builds the communicator, loads the file
        /// and fetches remote data using fastJSON's global null-value setting. Only conversions
        /// that run after the assignment below use the serializeNullValues argument.
        /// </summary>
        public SyncCollection(eCollection collection, PayloadMetadata<TPayload> payloadMetadata, ITormeraLogin tormeraLogin, string path, string uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedDelegate, CertificationValidationFailedDelegate certFailedCallback, bool serializeNullValues, PayloadComparer<TPayload> payloadComparer = null)
            : this(collection, payloadMetadata, tormeraLogin, path, uuid, authenticationFailedDelegate, certFailedCallback, payloadComparer)
        {
            _serializeNullValues = serializeNullValues;
        }

        /// <summary>
        /// Does blocking I/O on the calling thread: it reads the local file and then fetches remote
        /// items before returning. Listeners cannot be registered yet, so notifications raised
        /// during construction reach nobody.
        /// </summary>
        public SyncCollection(eCollection collection, PayloadMetadata<TPayload> payloadMetadata, ITormeraLogin tormeraLogin, string path, string uuid, TormeraSync.AuthenticationFailedDelegate authenticationFailedDelegate, CertificationValidationFailedDelegate certFailedCallback, PayloadComparer<TPayload> payloadComparer = null)
        {
            _serializeNullValues = fastJSON.JSON.Instance.SerializeNullValues;
            _collection = collection;
            _payloadMetadata = payloadMetadata;
            _uuid = uuid;
            // A snapshot of the account at construction. OnLoginStateChange replaces it together
            // with the communicator and the file path.
            _currentLogin = tormeraLogin.getCurrentAccount();
            _certFailedCallback = certFailedCallback;

            _basePath = path;
            
            _collectionCloud = new TormeraCloudComunicator(_currentLogin, collection, uuid, authenticationFailedDelegate, _certFailedCallback, _serializeNullValues);
            _authenticationFailedDelegate = authenticationFailedDelegate;
            _payloadComparer = payloadComparer;

            // init delegate
            synchorinizationDelegate = new SynchronizeDelegate (SynchronizeProc);

            // init timer
            delayedSyncTimer.AutoReset = false;
            // Fires on a thread-pool thread and calls back into Synchronize under the lock.
            delayedSyncTimer.Elapsed += new ElapsedEventHandler(OnDelayedSyncTimerCallback);

            // Must run before LoadLocalData, which opens _localStorageFilePath.
            InitFilePath();
            
            // If the file exists, this sets lastSyncTimeStamp from its first line, so the fetch
            // below only asks for changes made after the last saved sync. If the file is missing,
            // the timestamp stays 0 and the fetch returns everything.
            LoadLocalData();

            List<WeaveBasicObject> wboList = GetRemoteWboList(lastSyncTimeStamp);
            List<WboSyncItem<TPayload>> newItems = ParseWboList(wboList);
            // The return value is ignored here because no listener can be attached yet.
            AddOrUpdateItems(newItems);

            // Only an anonymous account that has no local file and no remote items gets seeded.
            // Global anonymous items are copied, flagged as modified, uploaded to this account,
            // and then a background sync starts.
            if (_currentLogin.IsAnonymous && !_foundLocalStorage && wboList.Count == 0)
            {
                GetGlobalAnonymousData(tormeraLogin.getGlobalAnonymousAccount());
                Synchronize();
            }

        }

        #region ISyncCollection

        /// <summary>
        /// Does nothing; all setup happens in the constructor.
        /// </summary>
        public void Init()
        {
            
        }

        /// <summary>
        /// Writes the local file under the lock, so no concurrent edit changes the map while it is
        /// being serialized.
        /// </summary>
        public void Cleanup()
        {
            lock (threadLock)
            {
                SaveLocalData();
            }
        }

        /// <summary>
        /// Switches to another account. The steps are: finish a sync and save for the old account,
        /// wipe the old account's server data if it was anonymous, rebuild the communicator and
        /// file path, then either merge the current items into the new account or replace them with
        /// the new account's file, and start a sync.
        /// </summary>
        public void OnLoginStateChange(ITormeraLoginAccount loginInfo, bool keepSyncData)
        {
            using (ScopedTraceNET stSyncCollectionOnLoginStateChange = new ScopedTraceNET(string.Format("--MEASURE_LOGIN-- SyncCollection::OnLoginStateChange [{0}]", _collection)))
            {
                lock (threadLock)
                {
                    // Listeners are silenced until the switch completes, so they see one final
                    // update instead of several intermediate states.
                    _listChangedNotificationEnabled = false;
                    // save current local and remote data to file
                    SynchronizeProc();
                    // Runs before InitFilePath, so the file written is still the old account's
                    // file.
                    SaveLocalData();

                    //if anonymous, delete it also form network

                    if (_currentLogin.IsAnonymous)
                    {
                        // Runs after SaveLocalData, so the anonymous data is kept locally before
                        // it is removed from the server.
                        DeleteAllServerData();
                    }

                    // Reset so the next fetch for the new account returns all of its items.
                    lastSyncTimeStamp = 0;

                    // The new account has to be in place before InitFilePath below, which reads
                    // its Username.
                    _currentLogin = loginInfo;
                    _collectionCloud = new TormeraCloudComunicator(loginInfo, _collection, _uuid, _authenticationFailedDelegate, _certFailedCallback, _serializeNullValues);

                    // From here on, SaveLocalData and LoadLocalData use the new account's file.
                    InitFilePath();
                    

                    // When data is kept, every existing entry, including deleted and dummy ones,
                    // is flagged as modified so it gets pushed to the new account. That same flag
                    // makes AddOrUpdateItems keep the local copy over any remote copy with the
                    // same Id.
                    if (keepSyncData)
                    {
                        // get all remote items that are not deleted (remove deleted once) merge with local items, sync and notify item list
                        foreach (string nameOfCollection in _GroupedPayloadToWboSyncItem.Keys)
                        {
                            var syncItemCollection = _GroupedPayloadToWboSyncItem[nameOfCollection];
                            foreach (var item in syncItemCollection.Items())
                            {
                                SetModified(item);
                            }
                        }


                        
                        // lastSyncTimeStamp is 0 here, so all of the new account's items are
                        // fetched. Remote items unknown locally are added; matching ones do not
                        // replace local data because every local entry is now flagged as modified.
                        List<WeaveBasicObject> wboList = GetRemoteWboList(lastSyncTimeStamp);
                        List<WboSyncItem<TPayload>> newItems = ParseWboList(wboList);
                        AddOrUpdateItems(newItems);

                        if (MergeCollectionFinishedCallback != null)
                        {
                            MergeCollectionFinishedCallback();
                        }
                    }
                    else
                    {
                        // delete all in memory metadata and load new data from file and start normal sync
                        _GroupedPayloadToWboSyncItem.Clear();
                        // Loads the new account's file. If it is missing, the map stays empty and
                        // lastSyncTimeStamp stays 0, so the following sync fetches everything.
                        LoadLocalData();
                    }
                    _listChangedNotificationEnabled = true;
                    // SynchronizeProc cleared the in-progress flag earlier, so this starts a
                    // background run that uploads the flagged items and notifies listeners if
                    // anything changed.
                    Synchronize(); // after this call: notify item list
                }
            }
        }

        /// <summary>
        /// Calls listeners immediately, even while nothing has changed, unless notifications are
        /// suspended by an ongoing login switch.
        /// </summary>
        public void NotifyListeners()
        {
            NotifyItemListModified();
        }

        /// <summary>
        /// The listener list is not protected by threadLock. Adding or removing while a
        /// notification loop runs can invalidate that loop's enumerator.
        /// </summary>
        public void AddListener(ISyncCollectionListener listener)
        {
            _syncCollectionListeners.Add(listener);
        }

        public void RemoveListener(ISyncCollectionListener listener)
        {
            _syncCollectionListeners.Remove(listener);
        }

        /// <summary>
        /// Static, so it gets the delegate back from the AsyncResult. EndInvoke completes the
        /// asynchronous call and rethrows any exception SynchronizeProc raised.
        /// </summary>
        private static void SynchronizeCallback(IAsyncResult ar)
        {
            var result = (AsyncResult) ar;
            var synchorinizationDelegateOnCurrentThread = (SynchronizeDelegate)result.AsyncDelegate;
            synchorinizationDelegateOnCurrentThread.EndInvoke(result);
        }

        /// <summary>
        /// Starts at most one background sync at a time. Calls made while one runs arm the single
        /// timer once, so three calls during a running sync produce one follow-up sync when the
        /// timer fires.
        /// </summary>
        public void Synchronize()
        {
            lock (threadLock)
            {
                if (!synchronizationInProgress)
                {
                    synchronizationInProgress = true;
                    synchorinizationDelegate.BeginInvoke(new AsyncCallback(SynchronizeCallback), null);
                }
                else if(!delayedSyncTimer.Enabled)
                {
                    // The interval is whatever was set last: 1000 ms after a successful upload, or
                    // a backoff value from ShouldDelayExecution.
                    delayedSyncTimer.Enabled = true;
                    delayedSyncTimer.Start();
                }
            }
        }

        public eCollection getCollectionType()
        {
            return _collection;
        }

        #endregion

        #region Data Handling
        
        /// <summary>
        /// This method will get all the items for this collection(list of collections).
        /// </summary>
        /// <returns>Return all the items for this collection (list of collections)</returns>
        public Dictionary<string, IEnumerable<TPayload>> Items()
        {
            // Lists with at least one visible item are returned with those items. A list with no
            // visible items appears as an empty list only when its first entry is the dummy
            // placeholder; otherwise it is left out.
            lock (threadLock)
            {
                Dictionary<string, IEnumerable<TPayload>> itemsToReturn = new Dictionary<string, IEnumerable<TPayload>>();
                foreach (string listName in _GroupedPayloadToWboSyncItem.Keys)
                {
                    IEnumerable<TPayload> ItemsInList = ItemsFromList(listName);
                    if (ItemsInList.Count() > 0)
                    {
                        itemsToReturn.Add(listName, ItemsInList);
                    }
                    else
                    {
                        IEnumerable<WboSyncItem<TPayload>> currentCollection = _GroupedPayloadToWboSyncItem[listName].Items();

                        // Only the first entry is checked. A list emptied by DeleteList has every
                        // entry at SortIndex -1, dummy included, so it drops out of the result.
                        if (currentCollection.Count() > 0 && IsDummyItem(currentCollection.First()))
                        {
                            itemsToReturn.Add(listName, new System.Collections.Generic.List<TPayload>());
                        }
                    }
                }

                return itemsToReturn;
            }
        }

        /// <summary>
        /// This method will get all the items for a particular list in a collection
        /// </summary>
        /// <param name="name">The name of the list to retrieve</param>
        /// <returns>Will return all the items for the specified list</returns>
        public IEnumerable<TPayload> ItemsFromList(string name)
        {
            // The result is a new list built under the lock, but the payload objects in it are the
            // ones held in the map.
            List<TPayload> itemsToReturn = new List<TPayload>();

            lock (threadLock)
            {
                if (_GroupedPayloadToWboSyncItem.ContainsKey(name))
                {
                    foreach (WboSyncItem<TPayload> item in _GroupedPayloadToWboSyncItem[name].Items())
                    {
                        // IsDeleted also filters out the dummy placeholder, because its SortIndex
                        // of -2 is negative.
                        if (!IsDeleted(item))
                        {
                            itemsToReturn.Add(item.Payload);
                        }
                    }
                }
            }
            // An unknown list name gives an empty list, not null.
            return itemsToReturn;
        }

        /// <summary>
        /// An iterator, so the remote call runs only when the caller starts enumerating. It reads
        /// straight from the server and never touches the map or threadLock.
        /// </summary>
        public IEnumerable<TPayload> LastModifiedItems(int itemsCount)
        {
            var items = new List<WboSyncItem<TPayload>>();
            var wboList = _collectionCloud.GetLastModifiedItems(itemsCount);
            if (wboList.Count > 0)
            {
                items = ParseWboList(wboList);
                foreach (var item in items)
                {
                    if (IsDeleted(item))
                    {
                        continue;
                    }
                    yield return item.Payload;
                }
            }
        }

        /// <summary>
        /// Each payload that matches a non-deleted entry in its group, compared with Equals,
        /// replaces that entry's payload and flags it as modified. Any other payload becomes a new
        /// entry with a generated Id and sort index 0. All touched entries are uploaded after the
        /// lock is released.
        /// </summary>
        public void Add(IEnumerable<TPayload> items)
        {
            List<WboSyncItem<TPayload>> contentToUpload = new List<WboSyncItem<TPayload>>();
            lock (threadLock)
            {
                foreach (TPayload item in items)
                {
                    bool newItem = true;
                    SyncInfo metadata = null;
                    WboSyncItem<TPayload> existentItem = null;

                    // A match that is already deleted counts as not found, so the payload is added
                    // again as a new entry with a fresh Id next to the deleted one.
                    if (ContainsItem(item, ref existentItem) && !IsDeleted(existentItem))
                    {
                        metadata = existentItem.SyncInfo;
                        existentItem.Payload = item;
                        SetModified(existentItem);
                        // The group is looked up from the payload just assigned. If the new
                        // payload's group differs from the one the entry sits in, this call is
                        // made on the other group's collection.
                        _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(existentItem.Payload)].updateItemData(existentItem);
                        newItem = false;
                    }
                    else
                    {
                        // The third argument is the sort index; the dummy uses -2, and IsDummyItem
                        // checks SortIndex -2. The -1 is the same value SetModified writes.
                        metadata = new SyncInfo(_payloadMetadata.GenerateId(item), -1, 0);
                    }

                    // For an existing entry this is a separate wrapper that shares the entry's
                    // SyncInfo. It is uploaded but never stored in the map.
                    WboSyncItem<TPayload> wboItem = new WboSyncItem<TPayload>();
                    wboItem.SyncInfo = metadata;
                    wboItem.Payload = item;


                    if (newItem)
                    {
                        var groupByName = _payloadMetadata.GroupByProperty(item);
                        if (!_GroupedPayloadToWboSyncItem.ContainsKey(groupByName))
                        {
                            _GroupedPayloadToWboSyncItem[groupByName] = SyncInternalCollectionCreator.CreateCollection<TPayload>(_payloadComparer);
                        }

                        // The sync Id is written into the payload before the entry enters the
                        // collection, so the payload carries the same Id the server will see.
                        _payloadMetadata.SetSyncId(wboItem.Payload, wboItem.SyncInfo.Id);
                        _GroupedPayloadToWboSyncItem[groupByName].Add(wboItem);
                    }

                    contentToUpload.Add(wboItem);
                }
            }

            // Runs after the lock is released. The background upload takes threadLock itself when
            // it records the result.
            UploadItemsOnThread(contentToUpload);
        }

        /// <summary>
        /// Same add-or-update rule as the batch overload, for one payload, uploaded as a
        /// one-element list.
        /// </summary>
        public void Add(TPayload item)
        {
            WboSyncItem<TPayload> newItem = new WboSyncItem<TPayload>();

            lock (threadLock)
            {
                bool isNewItem = true;
                SyncInfo metadata = null;
                WboSyncItem<TPayload> existentItem = null;

                if (ContainsItem(item, ref existentItem) && !IsDeleted(existentItem))
                {
                    metadata = existentItem.SyncInfo;
                    existentItem.Payload = item;
                    SetModified(existentItem);
                    _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(existentItem.Payload)].updateItemData(existentItem);
                    isNewItem = false;
                }
                else
                {
                    metadata = new SyncInfo(_payloadMetadata.GenerateId(item), -1, 0);
                }

                newItem.SyncInfo = metadata;
                newItem.Payload = item;

                if (isNewItem)
                {
                    var groupByName = _payloadMetadata.GroupByProperty(item);
                    if (!_GroupedPayloadToWboSyncItem.ContainsKey(groupByName))
                    {
                        _GroupedPayloadToWboSyncItem[groupByName] = SyncInternalCollectionCreator.CreateCollection<TPayload>(_payloadComparer);
                    }

                    _payloadMetadata.SetSyncId(newItem.Payload, newItem.SyncInfo.Id);
                    _GroupedPayloadToWboSyncItem[groupByName].Add(newItem);
                }
            }

            List<WboSyncItem<TPayload>> wboList = new List<WboSyncItem<TPayload>>();
            wboList.Add(newItem);
            UploadItemsOnThread(wboList);
        }

        /// <summary>
        /// Batches of more than 100 payloads go through InsertItemsWithReserve, smaller ones
        /// through InsertItems. An empty sequence returns at once. For example, 150 payloads take
        /// the reserve path and 100 do not.
        /// </summary>
        public void Insert(IEnumerable<TPayload> items, int index)
        {
            int chunks = 100;
            int itemsCount = items.Count();
            if (itemsCount == 0)
            {
                return;
            }
            if (itemsCount > chunks)
            {
                InsertItemsWithReserve(items, index);
                return;
            }
            InsertItems(items, index);
        }

        /// <summary>
        /// Every payload is placed in the list of the first payload's group, whatever group the
        /// others carry. The index counts only entries with a non-negative sort index.
        /// </summary>
        public void InsertItemsWithReserve(IEnumerable<TPayload> items, int index)
        {
            if (items.Count() == 0)
            {
                return;
            }

            List<WboSyncItem<TPayload>> contentToUpload = new List<WboSyncItem<TPayload>>();

            lock (threadLock)
            {
                var groupByName = _payloadMetadata.GroupByProperty(items.First());
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(groupByName))
                { 					
                    _GroupedPayloadToWboSyncItem[groupByName] = SyncInternalCollectionCreator.CreateCollection<TPayload>(_payloadComparer);
                }
                SyncItemsSortedCollection<TPayload> itemCollection = _GroupedPayloadToWboSyncItem[groupByName];
                // This starting value is always overwritten by one of the branches below.
                int sortIndexOfItemOnPrevIndex = 1;

                // Leading entries with a negative sort index are skipped when the first entry is
                // negative. For example, with sort indexes [-2, -1, 100, 200] and index 1, the
                // offset is 2, the index becomes 3, and the insertion starts from sort index 200.
                if (index < itemCollection.Count())
                {
                    if (itemCollection.Items().First().SyncInfo.SortIndex < 0)
                    {
                        // this is only the case when we look at the completed list
                        // it's just a security measure to provide index insertion on completed list
                        // normally you will not interact with the completed list
                        int offset = 0;
                        foreach (var currentItem in itemCollection.Items())
                        {
                            if (currentItem.SyncInfo.SortIndex >= 0)
                            {
                                break;
                            }
                            offset++;
                        }
                        index += offset;

                    }

                    // If the shifted index runs past the end, the starting sort index falls back
                    // to 0.
                    sortIndexOfItemOnPrevIndex = index < itemCollection.Items().Count ? itemCollection.Items()[index].SyncInfo.SortIndex : 0;
                }
                else
                {
                    // An index at or beyond the count also starts from sort index 0.
                    sortIndexOfItemOnPrevIndex = 0;
                }
                // The collection receives the item count and the starting sort index, and may
                // append entries it changed to contentToUpload.
                itemCollection.Reserve(items.Count(), sortIndexOfItemOnPrevIndex, ref contentToUpload);

                foreach (TPayload item in items)
                {
                    WboSyncItem<TPayload> newItem = new WboSyncItem<TPayload>();
                    newItem.SyncInfo = new SyncInfo(_payloadMetadata.GenerateId(item), -1, sortIndexOfItemOnPrevIndex);
                    newItem.Payload = item;
                    _payloadMetadata.SetSyncId(newItem.Payload, newItem.SyncInfo.Id);

                    // Add can change other entries' sort indexes. It returns them, and
                    // MergeModifications keeps one copy per Id.
                    List<WboSyncItem<TPayload>> possibleModifications = itemCollection.Add(newItem);
                    MergeModifications(ref contentToUpload, possibleModifications);

                    // Each following payload asks for 100 above the sort index the previous one
                    // has after Add. So if the first ends at 200, the next one requests 300.
                    sortIndexOfItemOnPrevIndex = newItem.SyncInfo.SortIndex + 100;
                }

            }

            UploadItemsOnThread(contentToUpload);
        }

        /// <summary>
        /// Same index handling as InsertItemsWithReserve, without Reserve. The payloads are
        /// processed last to first, and each one requests the sort index that the previously added
        /// one ended with.
        /// </summary>
        public void InsertItems(IEnumerable<TPayload> items, int index)
        {
            if (items.Count() == 0)
            {
                return;
            }

            List<WboSyncItem<TPayload>> contentToUpload = new List<WboSyncItem<TPayload>>();

            lock (threadLock)
            {
                var groupByName = _payloadMetadata.GroupByProperty(items.First());
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(groupByName))
                {
                    _GroupedPayloadToWboSyncItem[groupByName] = SyncInternalCollectionCreator.CreateCollection<TPayload>(_payloadComparer);
                }
                SyncItemsSortedCollection<TPayload> itemCollection = _GroupedPayloadToWboSyncItem[groupByName];
                int sortIndexOfItemOnPrevIndex = 1;

                if (index < itemCollection.Count())
                {
                    if (itemCollection.Items().First().SyncInfo.SortIndex < 0)
                    {
                        // this is only the case when we look at the completed list
                        // it's just a security measure to provide index insertion on completed list
                        // normally you will not interact with the completed list
                        int offset = 0;
                        foreach (var currentItem in itemCollection.Items())
                        {
                            if (currentItem.SyncInfo.SortIndex >= 0)
                            {
                                break;
                            }
                            offset++;
                        }
                        index += offset;

                    }

                    sortIndexOfItemOnPrevIndex = index < itemCollection.Items().Count ? itemCollection.Items()[index].SyncInfo.SortIndex : 0;
                }
                else
                {
                    sortIndexOfItemOnPrevIndex = 0;
                }
                foreach (TPayload item in items.Reverse())
                {
                    WboSyncItem<TPayload> newItem = new WboSyncItem<TPayload>();
                    newItem.SyncInfo = new SyncInfo(_payloadMetadata.GenerateId(item), -1, sortIndexOfItemOnPrevIndex);
                    newItem.Payload = item;
                    _payloadMetadata.SetSyncId(newItem.Payload, newItem.SyncInfo.Id);

                    List<WboSyncItem<TPayload>> possibleModifications = itemCollection.Add(newItem);
                    MergeModifications(ref contentToUpload, possibleModifications);

                    sortIndexOfItemOnPrevIndex = newItem.SyncInfo.SortIndex;
                }

            }

            UploadItemsOnThread(contentToUpload);
        }

        /// <summary>
        /// Removes entries from the pending list whose Id also appears in the latest list, then
        /// appends the latest list. For example, pending [A(1), B(2)] merged with latest [B'(2),
        /// C(3)] gives [A(1), B'(2), C(3)].
        /// </summary>
        private void MergeModifications(ref List<WboSyncItem<TPayload>> uncomitedModifications, List<WboSyncItem<TPayload>> latestModifications)
        {
            WboSyncItem<TPayload> current;
            foreach(var item in latestModifications)
            {
                current = uncomitedModifications.Find(itm => itm.SyncInfo.Id == item.SyncInfo.Id);
                if (current != null)
                {
                    uncomitedModifications.Remove(current);
                }
            }

            uncomitedModifications.AddRange(latestModifications);
        }

        /// <summary>
        /// Inserts one payload at a visible index, using the same offset rules as InsertItems. Only
        /// the list returned by the collection's Add is uploaded, so the collection decides what
        /// goes to the server.
        /// </summary>
        public void Insert(TPayload item, int index)
        {
            List<WboSyncItem<TPayload>> contentToUpload = null;

            lock (threadLock)
            {
                var groupByName = _payloadMetadata.GroupByProperty(item);
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(groupByName))
                {
                    _GroupedPayloadToWboSyncItem[groupByName] = SyncInternalCollectionCreator.CreateCollection<TPayload>(_payloadComparer);
                }
                SyncItemsSortedCollection<TPayload> itemCollection = _GroupedPayloadToWboSyncItem[groupByName];
                int sortIndexOfItemOnPrevIndex = 1;

                if (index < itemCollection.Count())
                {
                    if (itemCollection.Items().First().SyncInfo.SortIndex < 0)
                    {
                        // this is only the case when we look at the completed list
                        // it's just a security measure to provide index insertion on completed list
                        // normally you will not interact with the completed list
                        int offset = 0;
                        foreach (var currentItem in itemCollection.Items())
                        {
                            if(currentItem.SyncInfo.SortIndex >= 0)
                            {
                                break;
                            }
                            offset++;
                        }
                        index += offset;

                    }

                    sortIndexOfItemOnPrevIndex = index < itemCollection.Items().Count ? itemCollection.Items()[index].SyncInfo.SortIndex : 0;
                }
                else
                {
                    sortIndexOfItemOnPrevIndex = 0;
                }
                WboSyncItem<TPayload> newItem = new WboSyncItem<TPayload>();
                newItem.SyncInfo = new SyncInfo(_payloadMetadata.GenerateId(item), -1, sortIndexOfItemOnPrevIndex);
                newItem.Payload = item;
                _payloadMetadata.SetSyncId(newItem.Payload, newItem.SyncInfo.Id);

                contentToUpload = itemCollection.Add(newItem);
            }

            UploadItemsOnThread(contentToUpload);
        }

        /// <summary>
        /// Each payload found by Equals in its group is flagged as modified and moved to the
        /// deleted position. Payloads that are not found are skipped silently. An entry is removed
        /// from the map only after an upload that the server reports as successful.
        /// </summary>
        public void Remove(IEnumerable<TPayload> items)
        {
            List<WboSyncItem<TPayload>> contentToUpload = new List<WboSyncItem<TPayload>>();

            lock (threadLock)
            {
                foreach (TPayload item in items)
                {
                        WboSyncItem<TPayload> foundItem = null;

                        if (ContainsItem(item, ref foundItem))
                        {
                            SetModified(foundItem);
                            SetDeleted(foundItem);
                            contentToUpload.Add(foundItem);
                        }
                }
            }

            UploadItemsOnThread(contentToUpload);
        }

        /// <summary>
        /// If nothing matches, an empty list is passed on and UploadItems returns without
        /// contacting the server.
        /// </summary>
        public void Remove(TPayload item)
        {
            WboSyncItem<TPayload> foundItem = null;
            List<WboSyncItem<TPayload>> contentToUpload = null;
            lock (threadLock)
            {
                if (ContainsItem(item, ref foundItem))
                {
                    SetModified(foundItem);
                    SetDeleted(foundItem);
                }
            }

            contentToUpload = new List<WboSyncItem<TPayload>>();
            if (foundItem != null) contentToUpload.Add(foundItem);
            UploadItemsOnThread(contentToUpload);
        }

        /// <summary>
        /// Replaces the payload of the entry found by Equals and flags it for upload. An unmatched
        /// payload is ignored.
        /// </summary>
        public void Modified(TPayload item)
        {
            WboSyncItem<TPayload> foundItem = null;
            List<WboSyncItem<TPayload>> contentToUpload = null;
            lock (threadLock)
            {
                if (ContainsItem(item, ref foundItem))
                {
                    foundItem.Payload = item;
                    SetModified(foundItem);
                }
            }

            contentToUpload = new List<WboSyncItem<TPayload>>();
            if (foundItem != null) contentToUpload.Add(foundItem);
            UploadItemsOnThread(contentToUpload);
        }

        /// <summary>
        /// Batch form of Modified. Only matched payloads are uploaded.
        /// </summary>
        public void Modified(IEnumerable<TPayload> items)
        {
            List<WboSyncItem<TPayload>> contentToUpload = new List<WboSyncItem<TPayload>>();

            lock (threadLock)
            {
                foreach (TPayload item in items)
                {
                        WboSyncItem<TPayload> foundItem = null;

                        if (ContainsItem(item, ref foundItem))
                        {
                            foundItem.Payload = item;
                            SetModified(foundItem);
                            contentToUpload.Add(foundItem);
                        }
                }
            }

            UploadItemsOnThread(contentToUpload);
        }

        /// <summary>
        /// A rename is done as copy plus delete. Each visible entry is cloned into newName with a
        /// new Id and the same sort index. Every entry of the old list, including deleted and dummy
        /// entries, is then marked deleted, and everything is uploaded together.
        /// </summary>
        public void RenameList(string originalName, string newName)
        {
            List<WboSyncItem<TPayload>> contentToUpload = null;
            lock (threadLock)
            {
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(originalName)) return;
                contentToUpload = new List<WboSyncItem<TPayload>>();
                

                //Creating just a new List with the name the user wants
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(newName))
                {
                    _GroupedPayloadToWboSyncItem.Add(newName, SyncInternalCollectionCreator.CreateCollection<TPayload>(_payloadComparer));
                    // The new list's placeholder is created and uploaded separately, only when
                    // newName did not exist yet.
                    CreateDummyItem(newName);
                }

                //Looping all the values from the old Dictionary, and putting them all in the new one
                foreach (WboSyncItem<TPayload> item in _GroupedPayloadToWboSyncItem[originalName].Items())
                {
                    if (!IsDeleted(item))
                    {
                        WboSyncItem<TPayload> newWboItem = new WboSyncItem<TPayload>();

                        // The clone copies every public property through reflection. A property
                        // without a setter makes SetValue throw ArgumentException.
                        TPayload newPayload = new TPayload();

                        Type itemType = item.Payload.GetType();
                        PropertyInfo[] properties = itemType.GetProperties();

                        foreach (PropertyInfo property in properties)
                        {

                            if (property.Equals(_payloadMetadata.GroupByPropertyInfo(item.Payload)))
                            {
                                // The group property is set from a string, so this works only when
                                // that property accepts a string.
                                property.SetValue(newPayload, newName, null);
                            }
                            else
                            {
                                property.SetValue(newPayload, property.GetValue(item.Payload, null), null);
                            }
                        }

                        // The Id is generated from the renamed payload, and the original sort
                        // index is kept, so the copy takes the same position in the new list.
                        SyncInfo newMetadata = new SyncInfo(_payloadMetadata.GenerateId(newPayload), -1, item.SyncInfo.SortIndex);
                        _payloadMetadata.SetSyncId(newPayload, newMetadata.Id);
                        newWboItem.SyncInfo = newMetadata;
                        newWboItem.Payload = newPayload;
                        _GroupedPayloadToWboSyncItem[newName].Add(newWboItem);

                        contentToUpload.Add(newWboItem);
                    }
                }

                //Setting the delete flag for all the elements within the old collection
                foreach (WboSyncItem<TPayload> item in _GroupedPayloadToWboSyncItem[originalName].Items())
                {
                    _payloadMetadata.SetDeleted(item.Payload);
                    // Setting -1 also overwrites the old dummy's -2. After the upload succeeds,
                    // UploadItems removes all of these entries, and the old key remains with an
                    // empty collection.
                    item.SyncInfo.SortIndex = -1;
                    SetModified(item);
                    contentToUpload.Add(item);
                }
                // Called while threadLock is held. BeginInvoke returns immediately, and the
                // background upload waits for the lock before recording results.
                UploadItemsOnThread(contentToUpload);
            }
        }

        /// <summary>
        /// Indexes are positions among visible entries. They are shifted past leading negative
        /// entries and passed to the collection, and whatever entries the collection changed are
        /// uploaded. If the list exists but has no entries, First() throws
        /// InvalidOperationException.
        /// </summary>
        public void MoveItem(int originalIndex, int finalIndex, string listName)
        {
            lock (threadLock)
            {
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(listName))
                {
                    return;
                }

                int offset = 0;
                if (_GroupedPayloadToWboSyncItem[listName].Items().First().SyncInfo.SortIndex < 0)
                {
                    // this is only the case when we look at the completed list
                    // it's just a security measure to provide index insertion on completed list
                    // normally you will not intereact with the completed list
                    foreach (var currentItem in _GroupedPayloadToWboSyncItem[listName].Items())
                    {
                        if (currentItem.SyncInfo.SortIndex >= 0)
                        {
                            break;
                        }
                        offset++;
                    }
                    originalIndex += offset;
                    finalIndex += offset;

                }
                List<WboSyncItem<TPayload>> contentToUpload = _GroupedPayloadToWboSyncItem[listName].MoveItem(originalIndex, finalIndex);
                UploadItemsOnThread(contentToUpload);
            }
        }

        /// <summary>
        /// Marks every entry of the list as deleted, dummy included, and uploads them. Because the
        /// dummy's sort index becomes -1, Items() stops returning this list right away, before the
        /// upload finishes.
        /// </summary>
        public void DeleteList(string listName)
        {
            List<WboSyncItem<TPayload>> contentToUpload = null;
            lock (threadLock)
            {
                if (!_GroupedPayloadToWboSyncItem.ContainsKey(listName)) return;
                contentToUpload = new List<WboSyncItem<TPayload>>();
                foreach (WboSyncItem<TPayload> item in _GroupedPayloadToWboSyncItem[listName].Items())
                {

                    _payloadMetadata.SetDeleted(item.Payload);
                    item.SyncInfo.SortIndex = -1;
                    SetModified(item);
                    contentToUpload.Add(item);

                }
                UploadItemsOnThread(contentToUpload);
            }
        }

        /// <summary>
        /// Does nothing if the list already starts with a dummy. Otherwise it creates the list if
        /// needed and adds a placeholder, so an empty list survives syncing and shows up in
        /// Items().
        /// </summary>
        public void CreateList(string listName)
        {
            lock (threadLock)
            {
                if (_GroupedPayloadToWboSyncItem.ContainsKey(listName))
                {
                    if (_GroupedPayloadToWboSyncItem[listName].Items().Count > 0 && IsDummyItem(_GroupedPayloadToWboSyncItem[listName].Items().First()))
                    {
                        return;
                    }
                }
                else
                {
                    _GroupedPayloadToWboSyncItem.Add(listName, SyncInternalCollectionCreator.CreateCollection<TPayload>(_payloadComparer));
                }

                CreateDummyItem(listName);
            }
        }

        public int CountItemsInList(string listName)
        {
            int itemCount;

            lock (threadLock)
            {
                // Returns the collection's own Count(), which is not filtered by IsDeleted the way
                // ItemsFromList is.
                itemCount = _GroupedPayloadToWboSyncItem.ContainsKey(listName) ? _GroupedPayloadToWboSyncItem[listName].Count() : 0;
            }

            return itemCount;
        }


        
        /// <summary>
        /// Sets the callback delegate that is used when the user connects or disconnects
        /// </summary>
        public void SetMergeCollectionOnUserChangeDelegate(MergeCollectionOnUserChangeDelegate deleg)
        {
            // Stored without taking threadLock.
            MergeCollectionOnUserChangeCallback = deleg;
        }

        public void SetMergeCollectionFinishedDelegate(MergeCollectionFinishedDelegate deleg)
        {
            MergeCollectionFinishedCallback = deleg;
        }



        #endregion

        #region Item State

        /// <summary>
        /// True for locally deleted entries (sort index -1), for dummies (-2), and for payloads the
        /// metadata marks as deleted.
        /// </summary>
        private bool IsDeleted(WboSyncItem<TPayload> item)
        {
            return (item.SyncInfo.SortIndex < 0 || _payloadMetadata.IsDeleted(item.Payload));
        }

        /// <summary>
        /// The entry is taken out and re-added so the sorted collection places it according to its
        /// new sort index of -1. The group key is looked up twice but is the same both times.
        /// </summary>
        private void SetDeleted(WboSyncItem<TPayload> removedItem)
        {
            _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(removedItem.Payload)].Remove(removedItem);
            _payloadMetadata.SetDeleted(removedItem.Payload);
            removedItem.SyncInfo.SortIndex = -1;
            _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(removedItem.Payload)].Add(removedItem);
        }
        
        /// <summary>
        /// -1 means "changed locally and not yet confirmed by the server". A successful upload
        /// replaces it with the server's modification time.
        /// </summary>
        private bool IsModified(WboSyncItem<TPayload> item)
        {
            return item.SyncInfo.Modified == -1;
        }

        private void SetModified(WboSyncItem<TPayload> item)
        {
            item.SyncInfo.Modified = -1;
        }

        #endregion

        #region Data control

        /// <summary>
        /// Reads every item of the global anonymous account through a separate communicator, flags
        /// them all as modified, merges them, and uploads them right away with no backoff check.
        /// This runs on the constructor's thread.
        /// </summary>
        private void GetGlobalAnonymousData(ITormeraLoginAccount globalAnonymous)
        {
            TormeraCloudComunicator globalCloudCommunicator = new TormeraCloudComunicator(globalAnonymous, _collection);

            List<WeaveBasicObject> wboList = globalCloudCommunicator.GetWBOList(0);
            List<WboSyncItem<TPayload>> newItems = ParseWboList(wboList);
            foreach (WboSyncItem<TPayload> newItem in newItems)
            {
                SetModified(newItem);
            }
            AddOrUpdateItems(newItems);
            UploadItems(newItems, false);
        }

        /// <summary>
        /// The remote fetch runs outside the lock so edits are not blocked during that request.
        /// Merging, collecting flagged entries and uploading run under the lock. Listeners are
        /// called only after the lock is released.
        /// </summary>
        private void SynchronizeProc()
        {
            bool notifyItemListChanged = false;

            using (ScopedTraceNET stSynchronizeProc = new ScopedTraceNET(string.Format("--MEASURE_LOGIN-- SyncCollection::SynchronizeProc [{0}]", _collection)))
            {
                lock (threadLock)
                {
                    // Set here too because OnLoginStateChange calls this method directly, without
                    // going through Synchronize.
                    synchronizationInProgress = true;
                }
                List<WeaveBasicObject> wboList = GetRemoteWboList(lastSyncTimeStamp);
                List<WboSyncItem<TPayload>> newItems = ParseWboList(wboList);

                lock (threadLock)
                {
                    if (newItems.Count != 0)
                    {
                        // The return value of AddOrUpdateItems decides whether listeners are
                        // called at the end.
                        notifyItemListChanged = AddOrUpdateItems(newItems);
                    }

                    // check if we have items here that need to be uploaded
                    List<WboSyncItem<TPayload>> syncItemUploadList = new List<WboSyncItem<TPayload>>();
                    foreach (string nameOfCollection in _GroupedPayloadToWboSyncItem.Keys)
                    {
                        var syncItemCollection = _GroupedPayloadToWboSyncItem[nameOfCollection];
                        foreach (WboSyncItem<TPayload> item in syncItemCollection.Items())
                        {
                            if (IsModified(item))
                            {
                                syncItemUploadList.Add(item);
                            }
                        }
                    }

                    if (syncItemUploadList.Count != 0)
                    {
                        // false skips the backoff check, and the upload's network round trip
                        // happens while threadLock is held, so other locked calls wait for it.
                        UploadItems(syncItemUploadList, false);
                    }
                    // Cleared before the lock is released, so a Synchronize call that arrives
                    // afterwards can start a new run.
                    synchronizationInProgress = false;
                }
            }

            if (notifyItemListChanged)
            {
                NotifyItemListModified();
            }
        }

        /// <summary>
        /// Merges fetched items into the map and returns true if the map changed. Matching is by Id
        /// within the incoming payload's group, so an item whose group changed remotely is not
        /// matched against its old entry. A pending local change always wins over remote data.
        /// </summary>
        private bool AddOrUpdateItems(List<WboSyncItem<TPayload>> newItems)
        {
            bool notifyItemListChanged = false;
            foreach (WboSyncItem<TPayload> item in newItems)
            {
                // lastSyncTimeStamp only moves forward. Locally flagged items merged from file
                // carry -1 and leave it unchanged.
                if (item.SyncInfo.Modified > lastSyncTimeStamp)
                {
                    lastSyncTimeStamp = item.SyncInfo.Modified;
                }

                WboSyncItem<TPayload> currentItem = null;
                if (ContainsItem(item, ref currentItem))
                {
                    // A remote deletion removes the local entry only if that entry has no pending
                    // change. A locally edited entry is kept and will be pushed back up.
                    if (IsDeleted(item) && !IsDummyItem(item))
                    {
                        // Remote object was deleted
                        if (!IsModified(currentItem))
                        {
                            // Item not modified local
                            _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(currentItem.Payload)].Remove(currentItem);
                            notifyItemListChanged = true;
                        }
                    }
                    else
                    {
                        // For example, local Modified 5.0 and remote Modified 7.5 with no local
                        // flag means the remote copy replaces the local one. A local -1 blocks the
                        // replacement whatever the remote time is.
                        if (item.SyncInfo.Modified > currentItem.SyncInfo.Modified && !IsModified(currentItem))
                        {
                            // Remote modified is newer and item not modified local
                            currentItem.SyncInfo = item.SyncInfo;
                            currentItem.Payload = item.Payload;
                            _payloadMetadata.SetSyncId(currentItem.Payload, currentItem.SyncInfo.Id);
                            _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(currentItem.Payload)].updateItemData(currentItem);
                            notifyItemListChanged = true;
                        }
                    }
                }
                else
                {
                    // Unknown items are added unless they are deleted. Deleted items are still
                    // added when they are placeholders or flagged as modified, as with seeded
                    // anonymous data or pending deletions read from the local file.
                    if (!IsDeleted(item) || IsDummyItem(item) || IsModified(item))
                    {
                        if (!_GroupedPayloadToWboSyncItem.ContainsKey(_payloadMetadata.GroupByProperty(item.Payload)))
                        {
                            _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(item.Payload)] = SyncInternalCollectionCreator.CreateCollection<TPayload>(_payloadComparer);
                        }

                        _payloadMetadata.SetSyncId(item.Payload, item.SyncInfo.Id);
                        _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(item.Payload)].Add(item);

                        notifyItemListChanged = true;
                    }
                }
            }

            return notifyItemListChanged;
        }

        /// <summary>
        /// Calls every listener with this collection. Callers run it both outside the lock
        /// (SynchronizeProc) and inside it (LoadLocalData, NotifyListeners from any thread).
        /// </summary>
        private void NotifyItemListModified()
        {
            if (_listChangedNotificationEnabled)
            {
                foreach (ISyncCollectionListener listener in _syncCollectionListeners)
                {
                    listener.ItemListModified(this);
                }
            }
        }

        /// <summary>
        /// Overwrites the file. The first line is lastSyncTimeStamp in invariant culture, and the
        /// rest is one JSON document holding every entry, including deleted, dummy and
        /// still-modified ones, so pending changes survive a restart.
        /// </summary>
        private void SaveLocalData()
        {
            FileInfo file = new FileInfo(_localStorageFilePath);
            using (StreamWriter swriter = file.CreateText())
            {
                List<WeaveBasicObject> wboList = new List<WeaveBasicObject>();
	            swriter.WriteLine(lastSyncTimeStamp.ToString(CultureInfo.InvariantCulture));
                foreach (var syncItemCollection in _GroupedPayloadToWboSyncItem.Values)
                {
                    foreach (WboSyncItem<TPayload> item in syncItemCollection.Items())
                    {
                        WeaveBasicObject wbo = WboSyncItemConverter<TPayload>.ConvertBack(item, _serializeNullValues);
                        wboList.Add(wbo);
                    }
                }
                WBOToJSONConverter converter = new WBOToJSONConverter(_serializeNullValues);
                swriter.Write(converter.Convert(wboList));
            }
        }

        /// <summary>
        /// Reads the format written by SaveLocalData. If the file is missing, FileNotFoundException
        /// is swallowed: _foundLocalStorage stays false and the map and timestamp are left
        /// unchanged.
        /// </summary>
        private void LoadLocalData()
        {
            FileInfo file = new FileInfo(_localStorageFilePath);
            try
            {
                using (StreamReader sreader = file.OpenText())
                {
                    string lastTimeStamp = sreader.ReadLine();
                    // If parsing fails, TryParse writes 0 into lastSyncTimeStamp, which leads to a
                    // full remote fetch.
                    double.TryParse(lastTimeStamp, NumberStyles.Any, CultureInfo.InvariantCulture, out lastSyncTimeStamp);
                    string jsonData = sreader.ReadToEnd();

                    // Set as soon as the file opens, before its JSON content is converted.
                    _foundLocalStorage = true;
	                WBOToJSONConverter converter = new WBOToJSONConverter(_serializeNullValues);
                    List<WeaveBasicObject> wboList = converter.ConvertBack(jsonData);
                    var items = ParseWboList(wboList);
                    if (AddOrUpdateItems(items))
                    {
                        NotifyItemListModified();
                    }
                }
            }
            catch (FileNotFoundException) { }
        }

        private void DeleteAllLocalData()
        {
            // File.Delete does not throw if the file does not exist.
            File.Delete(_localStorageFilePath);
        }

        private void DeleteAllServerData()
        {
            _collectionCloud.DeleteDataFromCollection();
        }

        
        /// <summary>
        /// Checks if the collection contains a payload object, and if so, 
        /// it returns the Wbo object corresponding to that payload object
        /// </summary>
        /// <param name="item">The payload object</param>
        /// <param name="foundItem">Will return the corresponding Wbo Object</param>
        private bool ContainsItem(TPayload item, ref WboSyncItem<TPayload> foundItem)
        {
            var containsItem = false;

            var groupName = _payloadMetadata.GroupByProperty(item);
            if (_GroupedPayloadToWboSyncItem.ContainsKey(groupName))
            {
                var currentCollection = _GroupedPayloadToWboSyncItem[groupName].Items();
                foreach (WboSyncItem<TPayload> current in currentCollection)
                {
                    if (current.Payload.Equals(item))
                    {
                        foundItem = current;
                        containsItem = true;
                        break;
                    }
                }
            }
            return containsItem;
        }

        /// <summary>
        /// Like the payload overload, but it matches on SyncInfo.Id instead of payload equality.
        /// </summary>
        private bool ContainsItem(WboSyncItem<TPayload> item, ref WboSyncItem<TPayload> foundItem)
        {
            var containsItem = false;

            var list = _payloadMetadata.GroupByProperty(item.Payload);
            if (_GroupedPayloadToWboSyncItem.ContainsKey(list))
            {
                var currentCollection = _GroupedPayloadToWboSyncItem[list].Items();
                foreach (WboSyncItem<TPayload> current in currentCollection)
                {
                    if (current.SyncInfo.Id == item.SyncInfo.Id)
                    {
                        foundItem = current;
                        containsItem = true;
                        break;
                    }
                }
            }
            return containsItem;
        }

        /// <summary>
        /// Fire-and-forget: the upload runs on a pool thread with the backoff check on, and this
        /// method returns at once. The list holds the live entries, so edits made before the upload
        /// serializes them are sent too.
        /// </summary>
        private void UploadItemsOnThread(List<WboSyncItem<TPayload>> wboList)
        {
            UploadItemsDelegate uploadDelegate = (w, checkDelayExecution) => UploadItems(w, checkDelayExecution); 
            uploadDelegate.BeginInvoke(wboList, true, new AsyncCallback(UploadItemsCallback), null);
        }

        /// <summary>
        /// Gets the upload delegate back and calls EndInvoke, which rethrows any exception
        /// UploadItems raised.
        /// </summary>
        private static void UploadItemsCallback(IAsyncResult ar)
        {
            var result = (AsyncResult)ar;
            var uploadDelegateOnCurrentThread = (UploadItemsDelegate)result.AsyncDelegate;
            uploadDelegateOnCurrentThread.EndInvoke(result);
        }


        /// <summary>
        /// With no failures it returns false and the upload goes ahead. After failures it arms the
        /// timer and returns true, and the caller skips the upload. Skipped entries are picked up
        /// by the timer's Synchronize only if they are flagged as modified.
        /// </summary>
        private bool ShouldDelayExecution()
        {
            lock (threadLock)
            {
                if (uploadFailed > 0)
                {
                    if (delayedSyncTimer.Enabled)
                    {
                        return true;
                    }
                    // Integer tick division gives whole milliseconds, on the same scale as
                    // lastRetryTimeStamp.
                    double elapsed = ((DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond) - lastRetryTimeStamp);
                    // For example, 3 failures and 1200 ms elapsed give 3000 − 1200 = 1800 ms. 40
                    // failures give 40000, capped to 30000. Once the elapsed time exceeds failures
                    // × 1000, the delay falls back to 1000.
                    double timerTimeout = (delayTimerMin * uploadFailed - elapsed);
                    if (timerTimeout <= 0)
                    {
                        timerTimeout = delayTimerMin;
                    }
                    else if (timerTimeout > delayTimerMax)
                    {
                        timerTimeout = delayTimerMax;
                    }

                    delayedSyncTimer.Interval = timerTimeout;
                    delayedSyncTimer.Enabled = true;
                    delayedSyncTimer.Start();
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Records the attempt time. A failure increments the counter; a success clears it and
        /// resets the timer interval to the minimum.
        /// </summary>
        private void SaveExecutionInfo(bool failed)
        {
            lock (threadLock)
            {
                lastRetryTimeStamp = (DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond);
                if (failed)
                {
                    ++uploadFailed;
                }
                else
                {
                    uploadFailed = 0;
                    delayedSyncTimer.Interval = delayTimerMin;
                }
            }
        }

        /// <summary>
        /// Converts the entries to server objects and sends them in one request, then records the
        /// result under the lock. An empty list returns immediately.
        /// </summary>
        private void UploadItems(List<WboSyncItem<TPayload>> localCollection, bool checkDelayExecution)
        {
            if (localCollection.Count > 0)
            {
                if (checkDelayExecution && ShouldDelayExecution())
                {
                    return;
                }

                List<WeaveBasicObject> wboList = new List<WeaveBasicObject>();
                foreach (WboSyncItem<TPayload> item in localCollection)
                {
                    WeaveBasicObject wbo = WboSyncItemConverter<TPayload>.ConvertBack(item, _serializeNullValues);
                    wboList.Add(wbo);
                }

                TormeraCloudResponse response = _collectionCloud.UpdateWBO(wboList);
                lock (threadLock)
                {
                    // Only response.Error decides whether this attempt counts as a failure for the
                    // backoff.
                    SaveExecutionInfo(response.Error);
                    foreach (WboSyncItem<TPayload> item in localCollection)
                    {
                        // An entry listed in Success is confirmed. Any other entry, even one that
                        // was not flagged before, is flagged as modified so the next sync retries
                        // it.
                        if (response.Success.Contains(item.SyncInfo.Id))
                        {
                            // When the response carries no time (NaN), a flag of -1 stays in
                            // place, so the entry is uploaded again at the next sync.
                            if (!double.IsNaN(response.Modified))
                            {
                                item.SyncInfo.Modified = response.Modified;
                            }

                            // item was deleted in remote
                            if (IsDeleted(item) && !IsDummyItem(item) && _GroupedPayloadToWboSyncItem.ContainsKey(_payloadMetadata.GroupByProperty(item.Payload)))
                            {
                                // A confirmed deletion is dropped from the map. Placeholders stay,
                                // because they carry list existence.
                                _GroupedPayloadToWboSyncItem[_payloadMetadata.GroupByProperty(item.Payload)].Remove(item);
                            }
                        }
                        else
                        {
                            SetModified(item);
                        }
                    }
                }
            }
        }

        private List<WeaveBasicObject> GetAllRemoteWboList()
        {
            // 0 as the "newer than" filter asks for every item.
            return _collectionCloud.GetWBOList(0);
        }
        
        private List<WeaveBasicObject> GetRemoteWboList(double newerThan)
        {
            return _collectionCloud.GetWBOList(newerThan);
        }

        /// <summary>
        /// Converts each server object into a sync item, keeping the order in which the server
        /// returned them.
        /// </summary>
        private List<WboSyncItem<TPayload>> ParseWboList(List<WeaveBasicObject> wboList)
        {
            List<WboSyncItem<TPayload>> syncItems = new List<WboSyncItem<TPayload>>();
            foreach (var wboItem in wboList)
            {
                var syncItem = WboSyncItemConverter<TPayload>.Convert(wboItem);
                syncItems.Add(syncItem);
            }
            return syncItems;
        }

        private bool IsDummyItem(WboSyncItem<TPayload> item)
        {
            // Both conditions are required: sort index -2 and an Id that contains "DUMMY".
            return item.SyncInfo.SortIndex == -2 && item.SyncInfo.Id.Contains("DUMMY");
        }

        /// <summary>
        /// Builds a payload that carries only the list name and is flagged as deleted, gives it a
        /// placeholder Id, and lets the collection store it. If the group property cannot be found,
        /// nothing happens. The listName key must already exist in the map.
        /// </summary>
        private void CreateDummyItem(string listName)
        {
            WboSyncItem<TPayload> commandObject = new WboSyncItem<TPayload>();
            TPayload payloadData = new TPayload();
            PropertyInfo property = _payloadMetadata.GroupByPropertyInfo(payloadData);
            if (property != null)
            {
                property.SetValue(payloadData, listName, null);

                _payloadMetadata.SetDeleted(payloadData);

                string id = _payloadMetadata.GenerateId(payloadData);
                string dummyId = string.Empty;
                int index = id.LastIndexOf('-');
                if (index != -1)
                {
                    // The suffix starts at the last '-'. For example, an Id of "abc-123" gives
                    // "DUMMY-123", and an Id with no '-' such as "xyz" gives "DUMMY-xyz".
                    dummyId = string.Format("DUMMY{0}", id.Remove(0, index));
                }
                else
                {
                    dummyId = string.Format("DUMMY-{0}", id);
                }
                SyncInfo metadata = new SyncInfo(dummyId, -1, -2);
                commandObject.SyncInfo = metadata;
                commandObject.Payload = payloadData;
                // Whatever the collection returns from storing the placeholder is uploaded in the
                // background.
                var commandObjects = _GroupedPayloadToWboSyncItem[listName].updateItemData(commandObject);
                UploadItemsOnThread(commandObjects);
            }
        }

        private void OnDelayedSyncTimerCallback(object obj, ElapsedEventArgs e)
        {
            lock (threadLock)
            {
                // The timer is disabled first, so the Synchronize call below sees it as idle and
                // may arm it again if a sync is still running.
                delayedSyncTimer.Enabled = false;
                Synchronize();
            }
        }

        private void InitFilePath()
        {
            // The file is named "<username>_<collection>.txt". For example, username "u1" and
            // collection value C1 give "u1_C1.txt".
            var fileName = string.Format("{0}_{1}{2}", _currentLogin.Username, _collection, ".txt");
            GenUtils.FileNameMakeSystemCompliant(ref fileName);
            // The base path is prefixed with no separator added, so it must already end with one.
            // Only the file name passes through FileNameMakeSystemCompliant.
            _localStorageFilePath = string.Format("{0}{1}", _basePath, fileName);
        }

        #endregion
    }
}
