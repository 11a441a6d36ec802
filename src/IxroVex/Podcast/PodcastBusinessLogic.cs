/*
 * Drives the podcast screens. Each navigation call updates the shared PodcastDataModel, and
 * RequestPodcastView then fetches the new view on a background worker; when that fetch completes,
 * its handler fills the view's items, wires their recording and playing events and refreshes
 * favorites. Episode lists are fetched one at a time through RequestEpisodes and a queue. When
 * auto-update is not suspended, each completed episode fetch can hand the newest episodes of
 * auto-subscribed podcasts to post-processing for recording. Changes to the favorites, recently
 * used and pinned-category sync collections arrive through ItemListModified and are replayed on
 * the UI dispatcher. InitializeRootView must run before the screens are used, and Unitialize saves
 * the recorded-episode list that it loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using BelsaTra.Utils;
using ManagedInterfaces;
using System.IO;
using PostProcessing;
using Utils;
using SolneTor;
using IxroVex.TormeraSync;

namespace Podcast
{
    public class PodcastBusinessLogic : IxroVex.TormeraSync.GenericSync.ISyncCollectionListener
    {
        public delegate void PodcastsChangedEventHandler(IEnumerable<PodcastItem> podcasts);

        private ITormeraInterfaces tormeraInterfaces;
        public IPodcastConfig Config { get; private set; }
        public ICommonConfig CommonConfig { get; private set; }
        private IPostProcessing postProcessing;
        private PodcastDataModel dataModel;
        /// <summary>
        /// Episode views waiting for the single episode worker; RequestEpisodes skips a view that
        /// is already queued, and EpisodesRequestCompleted starts the next one.
        /// </summary>
        private Queue<PodcastEpisodesView> queuedEpisodeViewRequests = new Queue<PodcastEpisodesView>();

        public bool IsRootViewInitialized { get; private set; }

        /// <summary>
        /// Replaced by a fresh worker on every view request, so PodcastsRequestCompleted can
        /// compare against the newest one.
        /// </summary>
        private BackgroundWorker requestPodcasts = new BackgroundWorker();
        private BackgroundWorker requestEpisodes = new BackgroundWorker();
        /// <summary>
        /// Cleared after the first unauthorized response, so the dialog is shown at most once per
        /// instance.
        /// </summary>
        private bool showUnauthorizedAccessDialog = true;
        
        public PodcastDataModel DataModel
        {
            get
            {
                return this.dataModel;
            }
        }

        /// <summary>
        /// Reads the configs and post-processing from tormeraInterfaces, initializes the static
        /// request helper and the recorded-episode store at RecordedEpisodes.txt in the podcast
        /// folder, and listens to three sync collections; no data is loaded until
        /// InitializeRootView.
        /// </summary>
        public PodcastBusinessLogic(ITormeraInterfaces tormeraInterfaces)
        {
            this.tormeraInterfaces = tormeraInterfaces;
            if (tormeraInterfaces == null)
            {
                throw new ArgumentNullException("tormeraInterfaces");
            }

            this.IsRootViewInitialized = false;
            this.CommonConfig = tormeraInterfaces.getTormeraConfig().getCommonConfig();
            this.Config = tormeraInterfaces.getTormeraConfig().getPodcastConfig();
            postProcessing = tormeraInterfaces.getPostProcessing();

            PodcastsRequest.Initialize(tormeraInterfaces);
            dataModel = new PodcastDataModel();
            requestPodcasts.WorkerSupportsCancellation = true;

            TormeraSync.Instance().FavoritePodcasts.AddListener(this);
            TormeraSync.Instance().LRUPodcasts.AddListener(this);
            TormeraSync.Instance().PinnedPodcastCategories.AddListener(this);

            PodcastRecordedEpisodes.Initialize(Path.Combine(Config.PodcastFolder, "RecordedEpisodes.txt"));
        }

        /// <summary>
        /// Does its work only once: the flag is set before loading, so a second call returns at
        /// once. It loads recorded episodes, rebuilds the LRU, favorite and pinned items, then
        /// requests the root view, whose completion chains the LRU request.
        /// </summary>
        public void InitializeRootView()
        {
            if (!this.IsRootViewInitialized)
            {
                this.IsRootViewInitialized = true;

                PodcastRecordedEpisodes.Instance.Load();
                PodcastLRUView.Instance.UpdateLRUItems();
                PodcastFavoritesView.Instance.UpdateFavoriteItems();
                PodcastRootView.Instance.UpdatePinnedItems();

                RequestPodcastView(PodcastRootView.Instance);
            }
        }

        /// <summary>
        /// Runs one episode fetch at a time: while the worker is busy, the view is queued once and
        /// duplicates are dropped; EpisodesRequestCompleted starts it later. Each fetch gets a new
        /// worker without cancellation support.
        /// </summary>
        private void RequestEpisodes(PodcastEpisodesView view)
        {
            if (requestEpisodes.IsBusy)
            {
                if (!queuedEpisodeViewRequests.Contains(view))
                {
                    queuedEpisodeViewRequests.Enqueue(view);
                }
                return;
            }

            requestEpisodes = new BackgroundWorker();
            requestEpisodes.DoWork += new PodcastsRequest(view.RequestUriParams).DoWork;
            requestEpisodes.RunWorkerCompleted += EpisodesRequestCompleted;
            requestEpisodes.RunWorkerAsync();
        }

        /// <summary>
        /// The newest request wins: a running fetch is asked to cancel and the field moves to a new
        /// worker. The view stays flagged as refreshing until a completion clears the flag.
        /// </summary>
        private void RequestPodcastView(PodcastView view)
        {
            if (requestPodcasts.IsBusy)
            {
                requestPodcasts.CancelAsync();
            }

            requestPodcasts = new BackgroundWorker();
            requestPodcasts.WorkerSupportsCancellation = true;
            requestPodcasts.DoWork += new PodcastsRequest(view.RequestUriParams).DoWork;
            requestPodcasts.RunWorkerCompleted += PodcastsRequestCompleted;
            requestPodcasts.RunWorkerAsync();
            view.IsRefreshing = true;
            dataModel.UpdateSearching();
        }

        public void NavigateBreadcrumb(PodcastBreadcrumbItem breadcrumb)
        {
            // Cuts the breadcrumb path just before the clicked crumb and appends that crumb, e.g.
            // clicking A in Home > A > B > C gives Home > A. A crumb that is not in the path is
            // appended to the whole path.
            if (breadcrumb.View != PodcastView.Empty)
            {
                dataModel.Navigate(
                    new PodcastNavigationItem(
                        dataModel.BreadcrumbsPath.TakeWhile(item => !item.Equals(breadcrumb))
                        .Concat(new[] { breadcrumb }).ToList()));
                RequestPodcastView(dataModel.View);
            }
        }

        public void NavigatePinned(PodcastNavigationItem pinnedItem)
        {
            // We can move directly from the root (sidebar) to other pinned screens.
            if (dataModel.View is PodcastRootView)
            {
                dataModel.Navigate(pinnedItem);
                RequestPodcastView(dataModel.View);
            }
        }

        /// <summary>
        /// A real label opens the view found for the current context and the label's target.
        /// Placeholder labels lead only to the favorites or LRU view, which take the label's name
        /// as their static caption; any other placeholder is ignored. The chosen view is pushed as
        /// a new breadcrumb after the current navigation.
        /// </summary>
        public void Navigate(PodcastLabelItem label)
        {
            PodcastView view = null;
            if (!label.IsPlaceholder)
            {
                view = PodcastView.FindFirst(new PodcastView(dataModel.View.Context, label.Target));
            }
            else if (label.Target == PodcastFavoritesView.Instance.Target)
            {
                PodcastFavoritesView.Instance.SetStaticLabelName(label.Name);
                view = PodcastFavoritesView.Instance;
            }
            else if (label.Target == PodcastLRUView.Instance.Target)
            {
                PodcastLRUView.Instance.SetStaticLabelName(label.Name);
                view = PodcastLRUView.Instance;
            }
            else
            {
                return;
            }

            dataModel.Navigate(
                new PodcastNavigationItem(
                    dataModel.CurrentNavigation,
                    new PodcastBreadcrumbItem(label.Logo, label.Name, view)));
            RequestPodcastView(dataModel.View);
        }

        public void Search(string keyword)
        {
            // A search starts a fresh navigation whose only crumb is the search breadcrumb, so the
            // earlier path is dropped.
            dataModel.Navigate(new PodcastNavigationItem(new PodcastBreadcrumbSearchItem(keyword, PodcastView.FindFirst(new PodcastSearchView(keyword)) as PodcastSearchView)));
            RequestPodcastView(dataModel.View);
        }

        public void NavigateHome()
        {
            // Throws InvalidOperationException when the model does not allow home navigation, so
            // callers must check IsHomeNavigationAllowed first.
            if (!dataModel.IsHomeNavigationAllowed)
            {
                throw new InvalidOperationException("You are already HOME!");
            }

            dataModel.Navigate(new PodcastNavigationItem(new PodcastBreadcrumbHomeItem(PodcastRootView.Instance)));
            RequestPodcastView(dataModel.View);
        }

        public void NavigateBack()
        {
            // Same rule with IsBackNavigationAllowed; the model pops its history and the restored
            // view is fetched again.
            if (!dataModel.IsBackNavigationAllowed)
            {
                throw new InvalidOperationException("Can not go further! There is no more item in the history.");
            }

            dataModel.NavigateBack();
            RequestPodcastView(dataModel.View);
        }

        private void PodcastsRequestCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Background worker cancelled or we are navigation somewhere else... Do nothing!
            if (e.Result == null || !(e.Result is PodcastsRequest))
            {
                return;
            }

            PodcastsRequest request = e.Result as PodcastsRequest;
            // The kernel dialog is raised at most once, and the result is still processed
            // afterwards.
            if (request.IsUnauthorized && showUnauthorizedAccessDialog)
            {
                showUnauthorizedAccessDialog = false;
                tormeraInterfaces.getTormeraKernel().ShowUnauthorizedAccessToTormeraViewsDialog();
            }

            // The finished request is matched to its view by its parameters, so a stale worker's
            // result still updates the view it was meant for; if no view matches, the result is
            // dropped.
            PodcastView view = PodcastView.FindFirst(request.Params);

            if (view == null)
            {
                return;
            }


            // The spinner stays on only when a newer fetch is running for the view now shown. E.g.
            // when entering view A twice, the first completion finds the worker busy and A
            // current, so A keeps refreshing until the second fetch completes.
            if (!requestPodcasts.IsBusy || dataModel.View != view)
            {
                view.IsRefreshing = false;
            }


            // Cancelled or failed requests skip the update, but the view is still redrawn at the
            // end.
            if (!request.IsCancelled && request.Error == null)
            {
                if (request.ResponseData != null)
                {
                    // The removing of event handlers is VERY important!!! Otherwise a reference to the unused views remains and they will not be garbaged!!!
                    view.Items.OfType<PodcastItem>().ToList().ForEach(podcast =>
                    {
                        podcast.RecordingChangedEvent -= podcast_RecordingChangedEvent;
                        podcast.PlayingChangedEvent -= podcast_PlayingChangedEvent;
                    });

                    view.Update(request.ResponseData);

                    // Handlers are attached again after Update so that new items are wired too;
                    // items kept through Update were detached above, so no item ends up subscribed
                    // twice.
                    view.Items.OfType<PodcastItem>().ToList().ForEach(podcast =>
                    {
                        podcast.RecordingChangedEvent += podcast_RecordingChangedEvent;
                        podcast.PlayingChangedEvent += podcast_PlayingChangedEvent;
                    });
                }

                // Only while the root is shown: the root fetch chains an LRU fetch, and the LRU
                // result is then copied into the root's recent list.
                if (dataModel.View == PodcastRootView.Instance)
                {
                    if (view == dataModel.View) // Automatically request LRU podcasts after the ROOT podcasts were fetched
                    {
                        RequestPodcastView(PodcastLRUView.Instance);
                    }
                    else
                    if (view == PodcastLRUView.Instance)
                    {
                        PodcastRootView.Instance.UpdateLRUPodcasts(PodcastLRUView.Instance.Items.OfType<PodcastItem>().ToList());
                    }
                }

                // Favorite state and the episode fetches of auto-subscribed podcasts follow every
                // successful view fetch.
                UpdateFavorites(dataModel.Podcasts);
            }

            dataModel.UpdateView();
        }

        /// <summary>
        /// Favoring and unfavoring only change the favorites view and refresh the model; nothing is
        /// fetched.
        /// </summary>
        public void Favor(IEnumerable<PodcastItem> podcasts)
        {
            PodcastFavoritesView.Instance.Add(podcasts);
            dataModel.Refresh();
        }

        public void Unfavor(IEnumerable<PodcastItem> podcasts)
        {
            PodcastFavoritesView.Instance.Remove(podcasts);
            dataModel.Refresh();
        }

        /// <summary>
        /// Queues an episode fetch per podcast. Unless auto-update is suspended, it also records
        /// each podcast's latest recordable episodes right away from what is already known;
        /// EpisodesRequestCompleted repeats this with the fetched list.
        /// </summary>
        public void Subscribe(IEnumerable<PodcastItem> podcasts)
        {
            PodcastFavoritesView.Instance.Subscribe(podcasts);
            podcasts.ToList().ForEach(podcast => RequestEpisodes(podcast.EpisodesView));
            dataModel.Refresh();
            if (!dataModel.IsAutoUpdateSuspended)
            {
                podcasts.ToList().ForEach(podcast => Record(podcast, podcast.GetLatestRecordableEpisodes()));
            }
        }

        public void Unsubscribe(IEnumerable<PodcastItem> podcasts)
        {
            PodcastFavoritesView.Instance.Unsubscribe(podcasts);
            dataModel.Refresh();
        }

        public void ToggleAutoUpdate(PodcastItem podcast)
        {
            if (podcast.IsAutoSubscribed)
            {
                Unsubscribe(new[] { podcast });
            }
            else
            {
                Subscribe(new[] { podcast });
            }
        }

        /// <summary>
        /// The filter does the work: episodes not yet processing are handed to post-processing and
        /// dropped, and those already processing go to ContinueRecording. The lazy filter runs
        /// once, when ContinueRecording calls ToList, so each episode is added at most once per
        /// call.
        /// </summary>
        public void Record(PodcastItem podcast, IEnumerable<PodcastEpisodeItem> episodes)
        {
            ContinueRecording(episodes.Where(episode =>
            {
                if (!episode.IsProcessing)
                {
                    log4net.LogManager.GetLogger("QA.Podcasts").InfoFormat("Trying to record podcast {0} - {1} - episode {2} - feed {3}", podcast.Id, podcast.Name, episode.Url, podcast.Url);
                    postProcessing.AddPodcastItem(podcast, episode);
                    return false;
                }
                else
                {
                    return true;
                }
            }));
        }

        /// <summary>
        /// Records only each podcast's EssentialEpisode.
        /// </summary>
        public void Record(IEnumerable<PodcastItem> podcasts)
        {
            podcasts.ToList().ForEach(podcast => Record(podcast, new[] { podcast.EssentialEpisode }));
        }

        private void ContinueRecording(IEnumerable<PodcastEpisodeItem> episodes)
        {
            episodes.ToList().ForEach(episode => episode.ItemState.RequestAction(ManagedItemState.Action.ContinueProcess));
        }

        /// <summary>
        /// Only requests cancellation from each episode's item state; the episodes stay in place.
        /// </summary>
        public void StopRecord(IEnumerable<PodcastEpisodeItem> episodes)
        {
            episodes.ToList().ForEach(episode => episode.ItemState.RequestAction(ManagedItemState.Action.CancelDownload));
        }

        // TormeraSync Feedback - Synchronized synchronization request received!!!
        public void ItemListModified(IxroVex.TormeraSync.ISyncCollection modifiedSyncCollection)
        {
            // Each branch does its work on the UI dispatcher and fetches again only when the
            // affected view is on screen.
            if (modifiedSyncCollection == TormeraSync.Instance().FavoritePodcasts)
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    PodcastFavoritesView.Instance.UpdateFavoriteItems();
                    UpdateFavorites(dataModel.Podcasts);

                    if (dataModel.View is PodcastFavoritesView)
                    {
                        RequestPodcastView(PodcastFavoritesView.Instance);
                    }
                });
            }
            else
            if (modifiedSyncCollection == TormeraSync.Instance().LRUPodcasts)
            {
                UIDispatcher.BeginInvoke(() =>
                {
                    PodcastLRUView.Instance.UpdateLRUItems();
                    // while the root view loads, its completion requests the LRU podcasts itself
                    if (dataModel.View is PodcastLRUView || (dataModel.View is PodcastRootView && !PodcastRootView.Instance.IsRefreshing))
                    {
                        RequestPodcastView(PodcastLRUView.Instance);
                    }
                });
            }
            else
            if (modifiedSyncCollection == TormeraSync.Instance().PinnedPodcastCategories)
            {
                // Pinned changes need no fetch; the root's pinned items are rebuilt locally and
                // the view is redrawn when it is shown.
                UIDispatcher.BeginInvoke(() =>
                {
                    PodcastRootView.Instance.UpdatePinnedItems();

                    if (dataModel.View is PodcastRootView)
                    {
                        dataModel.UpdateView();
                    }
                });
            }
        }

        /// <summary>
        /// Processes cache to make it up-to-date. This should be called after any JList update.
        /// </summary>
        private void UpdateFavorites(List<PodcastItem> podcasts)
        {
            PodcastFavoritesView.Instance.UpdateFavorites(podcasts);
            // Episode fetches are queued for each auto-subscribed podcast in dataModel.Podcasts,
            // not in the podcasts argument.
            dataModel.Podcasts.ForEach(podcast =>
            {
                if (podcast.IsAutoSubscribed)
                {
                    RequestEpisodes(podcast.EpisodesView);
                }
            });
            dataModel.Refresh();
        }

        public void podcast_RecordingChangedEvent(PodcastItem podcast, PodcastEpisodeItem episode)
        {
            dataModel.Refresh();
        }

        /// <summary>
        /// Saves only when InitializeRootView ran, the one place that loads the recorded episodes.
        /// </summary>
        public void Unitialize()
        {
            if (IsRootViewInitialized)
                PodcastRecordedEpisodes.Instance.Save();
        }

        public void Refresh(PodcastItem podcast)
        {
            RequestEpisodes(podcast.EpisodesView);
        }

        /// <summary>
        /// Sets the suspension flag first, which stops Subscribe and EpisodesRequestCompleted from
        /// starting recordings, then cancels the auto-subscribed episodes in progress.
        /// </summary>
        public void StopAutoUpdate()
        {
            dataModel.IsAutoUpdateSuspended = true;
            StopRecord(PodcastItem.GetReocordingAutoSubscribedEpisodes());
        }

        /// <summary>
        /// Clears the flag, resumes the interrupted episodes, then records the latest recordable
        /// episodes of every auto-subscribed podcast in the model.
        /// </summary>
        public void ContinueAutoUpdate()
        {
            dataModel.IsAutoUpdateSuspended = false;
            ContinueRecording(PodcastItem.GetReocordingAutoSubscribedEpisodes());
            dataModel.Podcasts.ToList().ForEach(podcast =>
            {
                if (podcast.IsAutoSubscribed)
                {
                    Record(podcast, podcast.GetLatestRecordableEpisodes());
                }
            });
        }

        public void CancelSubscribedPodcastsRecording()
        {
            // Blocks the calling thread for one second between requesting cancellation and posting
            // the removal to the UI dispatcher; the same episode sequence is used for both steps.
            IEnumerable<PodcastEpisodeItem> episodes = PodcastItem.GetReocordingAutoSubscribedEpisodes();
            StopRecord(episodes);

            // While the episode is still in place the request action to abort the download will not always work...
            Thread.Sleep(1000);

            BelsaTra.Utils.UIDispatcher.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() =>
            {
                episodes.ToList().ForEach(episode => episode.ItemState.RequestAction(ManagedItemState.Action.Remove));
            }));
        }

        public void podcast_PlayingChangedEvent(PodcastItem podcast)
        {
            // Only podcasts played from outside search results enter the recently used list.
            if (!podcast.IsSearchResult && podcast.IsPlaying)
            {
                UIDispatcher.BeginInvoke(() => PodcastLRUView.Instance.Add(podcast));
            }
        }

        public void UpdateLanguageFilter()
        {
            PodcastsRequest.UpdatePodcastLanguageSettings(Config);

            // Cached views are cleared because they were fetched with the old language settings;
            // only the current view is fetched again.
            dataModel.ClearAllViews();
            RequestPodcastView(dataModel.View);
        }

        /// <summary>
        /// A null label pins the current navigation, while a label pins one level below it, so its
        /// threshold is one lower. Outside search the path needs more than 2 crumbs: Home &gt;
        /// Category &gt; Sub can be pinned but Home &gt; Category cannot, though a label inside
        /// Home &gt; Category can (2 &gt; 1). With a search root the limits are 1 and 0.
        /// </summary>
        public void Pin(PodcastLabelItem labelItem)
        {
            if (labelItem == null)
            {
                if (dataModel.BreadcrumbsPath.Count() > (dataModel.IsSearchBreadcrumbNavigationRoot ? 1 : 2))
                {
                    PodcastRootView.Instance.AddPinnedItem(dataModel.CurrentNavigation);
                }
            }
            else
            {
                if (dataModel.BreadcrumbsPath.Count() > (dataModel.IsSearchBreadcrumbNavigationRoot ? 0 : 1))
                {
                    PodcastRootView.Instance.AddPinnedItem(
                        new PodcastNavigationItem(
                            dataModel.CurrentNavigation, new PodcastBreadcrumbItem(labelItem.Logo, labelItem.Name, PodcastView.FindFirst(new PodcastView(dataModel.View.Context, labelItem.Target)))));
                }
            }

            dataModel.Refresh();
        }

        /// <summary>
        /// Mirrors Pin: null unpins the current navigation, a label builds the same navigation item
        /// that Pin would, and a navigation item is removed as given; any other object only
        /// refreshes.
        /// </summary>
        public void Unpin(object item)
        {
            if (item == null)
            {
                PodcastRootView.Instance.RemovePinnedItem(dataModel.CurrentNavigation);
            }
            else
                if (item is PodcastLabelItem)
                {
                    PodcastLabelItem label = item as PodcastLabelItem;
                    PodcastRootView.Instance.RemovePinnedItem(
                        new PodcastNavigationItem(
                            dataModel.CurrentNavigation, new PodcastBreadcrumbItem(label.Logo, label.Name, PodcastView.FindFirst(new PodcastView(dataModel.View.Context, label.Target)))));
                }
                else
                    if (item is PodcastNavigationItem)
                    {
                        PodcastRootView.Instance.RemovePinnedItem(item as PodcastNavigationItem);
                    }

            dataModel.Refresh();
        }

        public void EpisodesRequestCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Starts the next queued view before handling this result, so the queue keeps draining
            // even when this result is unusable.
            if (queuedEpisodeViewRequests.Count > 0)
            {
                RequestEpisodes(queuedEpisodeViewRequests.Dequeue());
            }

            if (e.Result != null && e.Result is PodcastsRequest)
            {
                PodcastsRequest request = e.Result as PodcastsRequest;
                // Matched by parameters like view requests; a result whose view is gone is dropped
                // after the queue step.
                PodcastEpisodesView episodesView = PodcastEpisodesView.FindFirst(request.Params);

                if (episodesView == null)
                {
                    return;
                }

                if (request.ResponseData != null)
                {
                    episodesView.Update(request.ResponseData);
                    dataModel.Refresh(); // The podcast has to be refreshed to show thumbnails in the PodcastListItemControl increased text-size when there are new episode
                }

                if (!dataModel.IsAutoUpdateSuspended)
                {
                    // Records only for the auto-subscribed podcast that owns this episodes view,
                    // and only while auto-update is not suspended.
                    PodcastItem podcast = dataModel.Podcasts.FirstOrDefault(f => f.EpisodesView == episodesView && f.IsAutoSubscribed);

                    if (podcast != null)
                    {
                        Record(podcast, podcast.GetLatestRecordableEpisodes());
                    }
                }
            }
        }

        /// <summary>
        /// Reordering is allowed only in the favorites view; MoveItem does nothing in any other
        /// view.
        /// </summary>
        public bool IsReorderAllowed(PodcastItem podcast)
        {
            return dataModel.View is PodcastFavoritesView && podcast != null;
        }

        public void MoveItem(int sourceIndex, int destinationIndex)
        {
            if (dataModel.View is PodcastFavoritesView)
            {
                PodcastFavoritesView.Instance.MoveItem(sourceIndex, destinationIndex);
            }
        }
    }
}
