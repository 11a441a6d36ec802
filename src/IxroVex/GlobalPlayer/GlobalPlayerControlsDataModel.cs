/*
 * Holds the application-wide player state in one bindable instance made by the static constructor:
 * the current playlist, its player data model and playing item, volume and mute pushed to
 * registered listeners, shuffle, and how video is shown. A DispatcherTimer ticking every 500 ms
 * asks the current playlist's item player to refresh time and position while the current item
 * plays. One video host element moves between four placeholder controls keyed by VideoHostState.
 * Until initVideoPlayerGUI fills that dictionary, show and hide requests do nothing.
 * updateVideoPlayerLocation hides the old holder and shows the new one; around item-display-only
 * mode it also swaps the main window's minimum size and position. Size and full-screen changes
 * raise OnAdjustVideoWindow for whoever positions the detached window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ManagedInterfaces;
using BelsaTra.Utils;
using System.Windows.Threading;
using System.Windows;

namespace GlobalPlayer
{
    public class GlobalPlayerControlsDataModel : BindableObject
    {

        /// <summary>
        /// DispatcherTimer attaches to the dispatcher of the thread that constructs it, so
        /// whichever thread first touches this type hosts the polling timer, which this class never
        /// stops.
        /// </summary>
        static GlobalPlayerControlsDataModel()
        {
            Instance = new GlobalPlayerControlsDataModel();
        }

        public static GlobalPlayerControlsDataModel Instance { get; private set; }

        /// <summary>
        /// Every instance starts its own timer at once, before any playlist other than the empty
        /// default exists.
        /// </summary>
        protected GlobalPlayerControlsDataModel()
        {
            updateTimer = new System.Windows.Threading.DispatcherTimer();
            updateTimer.Interval = TimeSpan.FromMilliseconds(500);
            updateTimer.Tick += new EventHandler(updateTimer_Tick);
            updateTimer.Start();
        }

        /// <summary>
        /// A counter, not a flag: each true increments and each false decrements, so overlapping
        /// play commands keep the property true until all have finished. Example: true, true, false
        /// leaves 1 and still reads true. The value is not clamped, so every true needs exactly one
        /// matching false.
        /// </summary>
        private int isPlayCommandInProgress;
        public bool IsPlayCommandInProgress 
        { 
            get
            {
                return isPlayCommandInProgress > 0;
            }
            set
            {
                if (value)
                {
                    isPlayCommandInProgress++;
                }
                else
                {
                    isPlayCommandInProgress--;
                }
                Logger.Instance().WriteLog(LogLevels.lvDEBUGVIP, "GLOBAL PLAYER set IsPlayCommandInProgress to " + value + ", remains " + isPlayCommandInProgress);

            } 
        }

        DispatcherTimer updateTimer;

        /// <summary>
        /// Polls only while the current item reports IsPlaying, and asks the current playlist's
        /// item player, not the item itself, to refresh time and position.
        /// </summary>
        private void updateTimer_Tick(object sender, EventArgs e)
        {
            if (CurrentPlayingItem.IsPlaying)
            {
                CurrentPlayList.getItemPlayer().updateTimeAndPosition();
            }
        }



        /// <summary>
        /// Never null: the setter maps null to PlayableItem.DummyItem, so the timer and the setter
        /// can read IsPlaying without a null check.
        /// </summary>
        protected PlayableItem currentPlayingItem = PlayableItem.DummyItem;
        private PlayList currentPlayList = new PlayList();

        /// <summary>
        /// Placeholder until a playlist is assigned; the CurrentPlayList setter replaces it with
        /// that playlist's player data model.
        /// </summary>
        private PlayerDataModel currentPlayerDataModel = new PlayerDataModel("DummyPlayerDataModel");

        /// <summary>
        /// Listeners get every mute and volume change in registration order; duplicates are allowed
        /// and each copy is called.
        /// </summary>
        private List<IVolumeControlListener> volumeControlsListeners = new List<IVolumeControlListener>();

        private bool isMuted;
        /// <summary>
        /// Starting volume, pushed to each listener on registration; the setters store any int as
        /// given.
        /// </summary>
        private int volume = 50;


        private bool isShuffleOn;
        private bool isPlayingVideo;

        private bool isVideoFullScreen;
        private Size detachedVideoSize = new Size(0, 0);

        private bool isVideoSizeBound = true;
        /// <summary>
        /// Multiplier for the bound video size; setVideoMode sets it to 1 or 2, but the setter
        /// accepts any value.
        /// </summary>
        private int videoSizeFactor = 1;

        private string playingVideoName = "";
        private int playingVideoState = -1;

        public Rect rectVideoWindow = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Where the shared video host lives; initVideoPlayerGUI puts the host into this state's
        /// holder, and afterwards only updateVideoPlayerLocation changes it.
        /// </summary>
        private VideoHostState currentVideoHostState = VideoHostState.Miniplayer;
        private Dictionary<VideoHostState, IVideoPlayerUserControl> videoPlaceHolders = new Dictionary<VideoHostState, IVideoPlayerUserControl>();

        /// <summary>
        /// If item-display-only mode was entered through setItemDisplayOnlyMode rather than the
        /// toggle, this keeps its older value, initially ItemDisplayOnlyMode itself; toggling back
        /// then changes nothing unless full screen is on.
        /// </summary>
        private VideoHostState videoHostStateBeforeItemDisplayOnly = VideoHostState.ItemDisplayOnlyMode;

        public virtual PlayableItem CurrentPlayingItem
        {
            get { return currentPlayingItem; }
            // The inequality test runs before null is mapped to DummyItem, so assigning null while
            // DummyItem is current still logs and notifies again.
            set
            {
                if (currentPlayingItem != value)
                {
                    if (currentPlayingItem.IsPlaying)
                    {
                        // get the current player and set it's source to null
                        CurrentPlayList.stopCurrentItem();
                    }
                    currentPlayingItem = value == null ? PlayableItem.DummyItem : value;
                    Logger.Instance().WriteLog(LogLevels.lvDEBUGVIP, "GLOBAL PLAYER new CurrentPlayingItem is " + currentPlayingItem.Id4Logging);
                    Notify("CurrentPlayingItem");
                }
            }
        }

        public PlayList CurrentPlayList
        {
            get { return currentPlayList; }
            // value must not be null, since its item player is read before anything changes. The
            // old list stops without touching CurrentPlayingItem, and CurrentPlayerDataModel
            // switches before currentPlayList, so handlers for that change still see the old list.
            // Next/previous button state is then recomputed on the new list.
            set
            {
                if (currentPlayList != value)
                {
                    if (currentPlayList != null)
                    {
                        currentPlayList.stopCurrentItem_dontchangecurrentplayingitem();
                    }
                    CurrentPlayerDataModel = value.getItemPlayer().getPlayerDataModel();
                    currentPlayList = value;
                    currentPlayList.updateNextAndPrevButtonsState();
                    Notify("CurrentPlayList");
                }
            }
        }

        public PlayerDataModel CurrentPlayerDataModel
        {
            get { return currentPlayerDataModel; }
            set
            {
                if (currentPlayerDataModel != value)
                {
                    currentPlayerDataModel = value;
                    Notify("CurrentPlayerDataModel");
                }
            }
        }

        /// <summary>
        /// Pushes mute, then volume, to the new listener at once so it starts in sync; registering
        /// the same listener twice doubles every later call.
        /// </summary>
        public void addVolumeControlListener(IVolumeControlListener listener)
        {
            volumeControlsListeners.Add(listener);

            // initialize Listener with current values
            listener.setMuted(isMuted);
            listener.setVolume(volume);
        }

        public void removeVolumeControlListener(IVolumeControlListener listener)
        {
            // List.Remove drops only the first matching registration and ignores a listener that
            // was never added.
            volumeControlsListeners.Remove(listener);
        }

        public bool IsMuted
        {
            get
            {
                return isMuted;
            }

            // Only a real change notifies bindings and listeners, so repeated assignments cost
            // nothing.
            set
            {
                if (isMuted != value)
                {
                    isMuted = value;
                    Notify("IsMuted");

                    foreach (IVolumeControlListener listener in volumeControlsListeners)
                    {
                        listener.setMuted(isMuted);
                    }

                }
            }
        }

        public int Volume
        {
            get 
            { 
                return volume; 
            }
            // Any change also unmutes. Example: muted at 50, setting 60 stores 60, calls
            // setVolume(60) on each listener, then the IsMuted setter sends setMuted(false) and
            // raises IsMuted; if not muted, that last step does nothing.
            set 
            { 
                if (volume != value) 
                {
                    volume = value;
                    Notify("Volume");

                    foreach (IVolumeControlListener listener in volumeControlsListeners)
                    {
                        listener.setVolume(volume);
                    }
                    IsMuted = false;
                }
            }
        }

        /// <summary>
        /// Writes both fields directly, so no property change is raised and a new volume does not
        /// unmute; listeners still receive both values, even if unchanged.
        /// </summary>
        public void InitializeVolume(int volumePercent, bool muted)
        {
            volume = volumePercent;
            isMuted = muted;

            foreach (IVolumeControlListener listener in volumeControlsListeners)
            {
                listener.setMuted(isMuted);
                listener.setVolume(volume);
            }
        }

        public bool IsShuffleOn
        {
            get
            {
                return isShuffleOn;
            }
            // Next/previous availability depends on shuffle, so the current list recomputes it on
            // each change.
            set
            {
                if (isShuffleOn != value)
                {
                    isShuffleOn = value;
                    Notify("IsShuffleOn");
                    CurrentPlayList.updateNextAndPrevButtonsState();
                }
            }
        }

        public bool IsPlayingVideo
        {
            get { return isPlayingVideo; }
            // The show or hide is queued on the UI dispatcher. value is captured now, but
            // currentVideoHostState is read when the queued call runs, so a location change in
            // between sends it to the new holder.
            set
            {
                if (isPlayingVideo != value)
                {
                    isPlayingVideo = value;
                    Notify("IsPlayingVideo");
                    UIDispatcher.BeginInvoke(new Action(() => showOrHideVideoInHolder(currentVideoHostState, value)));
                }
            }
        }

        /// <summary>
        /// Derived only; updateVideoPlayerLocation raises its change notification, since there is
        /// no setter.
        /// </summary>
        public bool IsVideoDetached
        {
            get
            {
                return currentVideoHostState == VideoHostState.Detached;
            }
        }

        public bool IsItemDisplayOnlyMode
        {
            get
            {
                return currentVideoHostState == VideoHostState.ItemDisplayOnlyMode;
            }
        }

        public bool IsVideoFullScreen
        {
            get
            {
                return isVideoFullScreen;
            }
            // Raises the adjust event only for a detached host with video playing; otherwise only
            // bindings are notified.
            set
            {
                if (isVideoFullScreen != value)
                {
                    isVideoFullScreen = value;
                    Notify("IsVideoFullScreen");

                    if (IsVideoDetached && isPlayingVideo)
                    {
                        raiseAdjustVideoWindowEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Ignored unless video is playing. X1 and X2 leave full screen, bind the size and set the
        /// factor; because IsVideoSizeBound is set first, the factor assignment raises the adjust
        /// event. FullScreen keeps the current factor and binding; other mode values do nothing.
        /// </summary>
        public void setVideoMode(VideoDialogModeType mode)
        {
            if (IsPlayingVideo)
            {
                switch (mode)
                {
                    case VideoDialogModeType.X1:
                        IsVideoFullScreen = false;
                        IsVideoSizeBound = true;
                        VideoSizeFactor = 1;
                        break;

                    case VideoDialogModeType.X2:
                        IsVideoFullScreen = false;
                        IsVideoSizeBound = true;
                        VideoSizeFactor = 2;
                        break;

                    case VideoDialogModeType.FullScreen:
                        IsVideoFullScreen = true;
                        break;
                }
            }
        }

        public Size DetachedVideoSize
        {
            get { return detachedVideoSize; }
            // No change notification; the adjust event fires only while the size is bound and full
            // screen is off.
            set
            {
                if (detachedVideoSize != value)
                {
                    detachedVideoSize = value;

                    if (isVideoSizeBound && !isVideoFullScreen)
                    {
                        raiseAdjustVideoWindowEvent();
                    }
                }
            }
        }

        public bool IsVideoSizeBound
        {
            get
            {
                return isVideoSizeBound;
            }
            // Stores the flag without notification or event; the next DetachedVideoSize or
            // VideoSizeFactor change acts on it.
            set
            {
                if (isVideoSizeBound != value)
                {
                    isVideoSizeBound = value;
                }
            }
        }


        public int VideoSizeFactor
        {
            get
            {
                return videoSizeFactor;
            }
            // No equality check: assigning the current factor again still raises the adjust event
            // when the size is bound.
            set
            {
                videoSizeFactor = value;

                if (isVideoSizeBound)
                {
                    raiseAdjustVideoWindowEvent();
                }
            }
        }


        public string PlayingVideoName
        {
            get
            {
                return playingVideoName;
            }
            set
            {
                if (value != playingVideoName)
                {
                    playingVideoName = value;
                    Notify("PlayingVideoName");
                }
            }
        }

        public int PlayingVideoState
        {
            get
            {
                return playingVideoState;
            }
            set
            {
                if (value != playingVideoState)
                {
                    playingVideoState = value;
                    Notify("PlayingVideoState");
                }
            }
        }


        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        private void raiseAdjustVideoWindowEvent()
        {
            if (AdjustVideoWindowEvent != null)
            {
                AdjustVideoWindowEvent(this, new System.EventArgs());
            }
        }

        private event System.EventHandler AdjustVideoWindowEvent;
        /// <summary>
        /// The first handler is stored as a new delegate; later ones are combined under a lock on
        /// the delegate then current. Removal is skipped while nothing is subscribed, and
        /// Delegate.Remove returns null once the last handler goes, so the next add takes the first
        /// branch again.
        /// </summary>
        public event System.EventHandler OnAdjustVideoWindow
        {
            add
            {
                if (AdjustVideoWindowEvent != null)
                {
                    lock (AdjustVideoWindowEvent)
                    {
                        AdjustVideoWindowEvent = (System.EventHandler)System.Delegate.Combine(AdjustVideoWindowEvent, value);
                    }

                }
                else
                {
                    AdjustVideoWindowEvent = new System.EventHandler(value);
                }
            }
            remove
            {
                if (AdjustVideoWindowEvent != null)
                {
                    lock (AdjustVideoWindowEvent)
                    {
                        AdjustVideoWindowEvent = (System.EventHandler)System.Delegate.Remove(AdjustVideoWindowEvent, value);
                    }

                }

            }
        }


        /// <summary>
        /// The host is added to the current state's holder straight away, whether or not video is
        /// playing.
        /// </summary>
        public void initVideoPlayerGUI(UIElement videoHost, IVideoPlayerUserControl videoPlaceholderMain, 
            IVideoPlayerUserControl videoPlaceholderMP, 
            IVideoPlayerUserControl videoPlaceholder_ItemDisplayOnlyMode, 
            IVideoPlayerUserControl videoPlaceHolderDetached)
        {
            this.videoHost = videoHost;

            // Create a dictionary of VideoPlayerPlaceHolders
            videoPlaceHolders[VideoHostState.MainTab] = videoPlaceholderMain;
            videoPlaceHolders[VideoHostState.Miniplayer] = videoPlaceholderMP;
            videoPlaceHolders[VideoHostState.ItemDisplayOnlyMode] = videoPlaceholder_ItemDisplayOnlyMode;
            videoPlaceHolders[VideoHostState.Detached] = videoPlaceHolderDetached;

            videoPlaceHolders[currentVideoHostState].VideoPlaceHolder.Children.Add(videoHost);
        }

        private UIElement videoHost;
        /// <summary>
        /// Remembers the fold state so setEmbeddedMode picks MainTab when true and Miniplayer when
        /// false.
        /// </summary>
        private bool tormeraMainWindowShowsTabsOnly = false;
        /// <summary>
        /// Main window minimum size divided by appZoom, saved on entering item-display-only mode
        /// and multiplied back on leaving it.
        /// </summary>
        private Size minSize_Tormera;

        /// <summary>
        /// Moves video only between the two embedded holders; when detached or in item-display-only
        /// mode the flag is just stored for a later setEmbeddedMode.
        /// </summary>
        public void onMainWndFoldingStateChanged(bool showVideoInTabsOnly)
        {
            tormeraMainWindowShowsTabsOnly = showVideoInTabsOnly;

            if (currentVideoHostState == VideoHostState.MainTab || VideoHostState.Miniplayer == currentVideoHostState)
            {
                VideoHostState newVideoHostState = (showVideoInTabsOnly) ? VideoHostState.MainTab : VideoHostState.Miniplayer;

                if (newVideoHostState != currentVideoHostState)
                {
                    updateVideoPlayerLocation(newVideoHostState);
                }
            }
        }

        /// <summary>
        /// A state without a holder is ignored. Showing adds the host only to an empty holder, so
        /// repeated shows do not add it twice; hiding clears every child of the holder. Both
        /// directions raise the adjust event for the detached holder.
        /// </summary>
        private void showOrHideVideoInHolder(VideoHostState videoHostState, bool show)
        {
            if (videoPlaceHolders.ContainsKey(videoHostState))
            {
                IVideoPlayerUserControl videoPlaceHolder = videoPlaceHolders[videoHostState];

                if (show)
                {
                    if (videoPlaceHolder.VideoPlaceHolder.Children.Count == 0)
                    {
                        videoPlaceHolder.VideoPlaceHolder.Children.Add(videoHost);
                    }
                    videoPlaceHolder.setVisible(show);

                    if (videoHostState == VideoHostState.Detached)
                    {
                        raiseAdjustVideoWindowEvent();
                    }
                }
                else
                {
                    if (videoPlaceHolder.VideoPlaceHolder.Children.Count > 0)
                    {
                        videoPlaceHolder.VideoPlaceHolder.Children.Clear();
                    }
                    videoPlaceHolder.setVisible(false);

                    if (videoHostState == VideoHostState.Detached)
                    {
                        raiseAdjustVideoWindowEvent();
                    }
                }

            }

        }

        public void setDetachedMode()
        {
            updateVideoPlayerLocation(VideoHostState.Detached);
        }

        public void setEmbeddedMode()
        {
            updateVideoPlayerLocation((tormeraMainWindowShowsTabsOnly) ? VideoHostState.MainTab : VideoHostState.Miniplayer);
        }

        public void setItemDisplayOnlyMode()
        {
            updateVideoPlayerLocation(VideoHostState.ItemDisplayOnlyMode);
        }

        /// <summary>
        /// Entering saves the current state first; leaving returns to the saved state.
        /// </summary>
        public void toggleItemDisplayOnlyMode()
        {
            if (IsItemDisplayOnlyMode)
            {
                updateVideoPlayerLocation(videoHostStateBeforeItemDisplayOnly);
            }
            else
            {
                videoHostStateBeforeItemDisplayOnly = currentVideoHostState;
                setItemDisplayOnlyMode();
            }
        }


        private void updateVideoPlayerLocation(VideoHostState newVideoHostState)
        {
            // Also runs when the state is unchanged but full screen is on, so asking for the
            // current location leaves full screen. The old holder is emptied before the new one is
            // filled because a WPF element can have only one parent panel.
            if (currentVideoHostState != newVideoHostState || IsVideoFullScreen)
            {
                // Hide video display on old host
                showOrHideVideoInHolder(currentVideoHostState, false);

                // in case the video is updated from fullscreen to normal window
                IsVideoFullScreen = false;

                // currentVideoHostState still holds the old state, so the full-screen reset above
                // raises the adjust event only when leaving a detached host. Without video
                // playing, the new holder stays empty until IsPlayingVideo becomes true.
                if (IsPlayingVideo)
                {
                    // Show Video on new host
                    showOrHideVideoInHolder(newVideoHostState, true);
                }

                // Defaults to 1 when the application has no appZoom resource; a present resource
                // must be a double for the cast to succeed.
                double appZoom = 1;
                if (System.Windows.Application.Current.Resources.Contains("appZoom"))
                {
                    appZoom = (double)System.Windows.Application.Current.Resources["appZoom"];
                }

                bool isLocationAboutToChange = false;
                if (newVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                {
                    // "antizipate" the type of event. upon exiting ItemDisplayOnlyMode we are overwriting the "minsize" , but at the time of creating the "ItemDisplayOnlyMode" window
                    // this value is not yet loaded from rc file and has a default value. In order to save and restore the correct last saved value, we have to restore it in the 
                    // first place
                    isLocationAboutToChange = true;
                    // Example: MinWidth 780 with appZoom 1.5 is saved as 520 and later restored as
                    // 520 × 1.5 = 780.
                    minSize_Tormera.Width = System.Windows.Application.Current.MainWindow.MinWidth / appZoom;
                    minSize_Tormera.Height = System.Windows.Application.Current.MainWindow.MinHeight / appZoom;
                }
                else if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                {
                    isLocationAboutToChange = true;
                }

                // The field changes before the notifications so bindings read the new state.
                currentVideoHostState = newVideoHostState;
                Notify("IsVideoDetached");
                Notify("IsItemDisplayOnlyMode");

                if (isLocationAboutToChange)
                {
                    // minSize_Tormera is always filled before it is read below, since the only way
                    // into ItemDisplayOnlyMode is the branch above that saves it.
                    ChromeCorrectionHelper correctionHelper = new ChromeCorrectionHelper(System.Windows.Application.Current.MainWindow);

                    // restore old size settings
                    Rect rect;
                    if (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode)
                    {
                        // Entering uses the saved item-display-only rectangle scaled by appZoom,
                        // plus a fixed minimum size.
                        rect = GenUtils.ZoomRect(IxroVex.MainWndStatus.Instance.MainWndItemDisplayOnlyRect, appZoom);

                        System.Windows.Application.Current.MainWindow.MinWidth = 390;
                        System.Windows.Application.Current.MainWindow.MinHeight = 140;
                    }
                    else
                    {
                        // Leaving restores the normal rectangle and the saved minimum size, both
                        // scaled by appZoom.
                        rect = GenUtils.ZoomRect(IxroVex.MainWndStatus.Instance.MainWndRect, appZoom);
                        System.Windows.Application.Current.MainWindow.MinWidth = minSize_Tormera.Width * appZoom;
                        System.Windows.Application.Current.MainWindow.MinHeight = minSize_Tormera.Height * appZoom;
                    }
                    // The scaled rectangle is rounded to whole numbers for PosWindow.
                    correctionHelper.PosWindow((int)Math.Round(rect.Left), (int)Math.Round(rect.Top), (int)Math.Round(rect.Width), (int)Math.Round(rect.Height));
                }
            }
        }


        /// <summary>
        /// Takes a snapshot: the three conditions exclude each other, so at most one flag is true,
        /// and none raises a change notification or follows later moves.
        /// </summary>
        public void initStatesForFullScreen()
        {
            IsVideoBeforeFullScreenInMain = (currentVideoHostState == VideoHostState.MainTab || currentVideoHostState == VideoHostState.Miniplayer);
            IsVideoBeforeFullScreenDetached = (currentVideoHostState == VideoHostState.Detached);
            IsVideoBeforeFullScreenItemDisplayOnly = (currentVideoHostState == VideoHostState.ItemDisplayOnlyMode);
        }

        public bool IsVideoBeforeFullScreenInMain 
        { 
            get; 
            private set; 
        }
        
        public bool IsVideoBeforeFullScreenDetached 
        { 
            get; 
            private set; 
        }

        public bool IsVideoBeforeFullScreenItemDisplayOnly 
        { 
            get; 
            private set; 
        }



    }
}
