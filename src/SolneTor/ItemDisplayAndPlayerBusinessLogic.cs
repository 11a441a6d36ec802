/*
 * Ties the displayed item and list (GlobalItemDisplayDataModel) to the playing item and list
 * (GlobalPlayerControlsDataModel). When nothing is playing, the playing item follows the displayed
 * one. isConnectedMode reports whether the two currently match. Track-end notifications are
 * filtered, then queued on the UI dispatcher. There they change state only for the player of the
 * current playlist, and any other player is set to Idle. A shared NoSelectionItem stands in
 * whenever the display item is null, so CurrentDisplayItem is never null.
 */
using System;
using GlobalPlayer;
using System.Windows.Threading;
using BelsaTra.Utils;
using AutoRip;
using ManagedInterfaces;

namespace SolneTor
{
    public class ItemDisplayAndPlayerBusinessLogic
    {
        /// <summary>
        /// Runs on first use of this class. The chained assignment gives both models the same new
        /// PlayList; the CurrentPlayList setter stops the previous default list and adopts the new
        /// list's player data model. The playing item then starts as the current display item, the
        /// no-selection item at that point.
        /// </summary>
        static ItemDisplayAndPlayerBusinessLogic()
        {
            GlobalPlayerControlsDataModel.Instance.CurrentPlayList = GlobalItemDisplayDataModel.Instance.CurrentDisplayList = new PlayList();
            GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem;
        }

        public static bool isCurrentDisplayList(PlayList pl)
        {
            return pl == GlobalItemDisplayDataModel.Instance.CurrentDisplayList;
        }

        public static bool isConnectedMode()
        {
            // True when the displayed item's playable item is the one the player holds.
            return GlobalItemDisplayDataModel.Instance.CurrentDisplayItem.getPlayableItem() == GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem;
        }

        /// <summary>
        /// Acts only when nothing plays. A null playable item becomes DummyItem in the
        /// CurrentPlayingItem setter, and switching to the display list stops the previous list's
        /// current item.
        /// </summary>
        public static void resetCurrentPlayingItemToDisplayItemIfNotPlaying()
        {
            if (!GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.IsPlaying)
            {
                PlayableItem playableItem = null;
                ItemDisplayData idd = GlobalItemDisplayDataModel.Instance.CurrentDisplayItem;
                if (idd != null)
                {
                    playableItem = idd.getPlayableItem();
                }
                setCurrentPlayingItem(GlobalItemDisplayDataModel.Instance.CurrentDisplayList, playableItem);
            }
        }

        public static void setCurrentDisplayItem(PlayList playList, ItemDisplayData displayItem)
        {
            GlobalItemDisplayDataModel.Instance.CurrentDisplayList = playList;
            GlobalItemDisplayDataModel.Instance.CurrentDisplayItem = displayItem;

            // required only, if we currently play something, and within the currently played station, a different song is selected, and "browse while playing" is off,
            // in this case, we have to restore playing item to the one that is played
            resetCurrentPlayingItemToDisplayItemIfNotPlaying();
        }

        /// <summary>
        /// The list is assigned before the item, so the item setter's stop call for a still-playing
        /// item goes to the list just assigned.
        /// </summary>
        public static void setCurrentPlayingItem(PlayList pl, PlayableItem item)
        {
            GlobalPlayerControlsDataModel.Instance.CurrentPlayList = pl;
            GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem = item;
        }

        /// <summary>
        /// Returns both values as they are at the moment of the call.
        /// </summary>
        public static void getCurrentPlayingItem(out PlayList pl, out PlayableItem item)
        {
            pl = GlobalPlayerControlsDataModel.Instance.CurrentPlayList;
            item = GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem;
        }

        /// <summary>
        /// The Idle and IsPlayCommandInProgress checks run on the caller's thread before queuing
        /// and are not repeated when onTrackEnded runs.
        /// </summary>
        public static void trackEnded(ItemPlayerBase player, PlayingStateType state, bool trackFinished)
        {
            Logger.Instance().WriteLog(LogLevels.lvDEBUGVIP, "GLOBAL PLAYER received trackEnded notification (" + state + "," + trackFinished + "), state is " + player.getPlayerDataModel().PlayingState);

            if (player.getPlayerDataModel().PlayingState == PlayingStateType.Idle)
            {
                Logger.Instance().WriteLog(LogLevels.lvDEBUGVIP, "GLOBAL PLAYER ignore trackEnded notification because player is already Idle");
                return;
            }

            if (GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress)
            {
                Logger.Instance().WriteLog(LogLevels.lvDEBUGVIP, "GLOBAL PLAYER ignore trackEnded notification because IsPlayCommandInProgress");
                return;
            }

            UIDispatcher.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action(() => { onTrackEnded(player, state, trackFinished); }
                ));
        }
        
        /// <summary>
        /// Example: trackFinished true and no next item clears IsPlaying, so the reset goes ahead
        /// and makes the display item playing, and video stops. If trackFinished is false, the
        /// state is applied and video also stops. A list that does not handle notifications applies
        /// only PlayingError, and a player not of the current list is set to Idle whatever state
        /// was reported.
        /// </summary>
        private static void onTrackEnded(ItemPlayerBase player, PlayingStateType state, bool trackFinished)
        {
            Logger.Instance().WriteLog(LogLevels.lvDEBUGVIP, "GLOBAL PLAYER onTrackEnded ENTER");
            PlayList currentlyPlayingPlayList = GlobalPlayerControlsDataModel.Instance.CurrentPlayList;

            if (currentlyPlayingPlayList.getItemPlayer() == player)
            {
                if (currentlyPlayingPlayList.HandleTrackEndedNotification)
                {
                    player.getPlayerDataModel().setPlayingState(state);
                    bool autoPlayedNextItem = false;
                    if (trackFinished)
                    {
                        GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.IsPlaying = false;
                        if (currentlyPlayingPlayList.AutoPlayNextItem())
                        {
                            autoPlayedNextItem = true;
                        }
                        else
                        {
                            resetCurrentPlayingItemToDisplayItemIfNotPlaying();
                        }
                    }

                    if (!autoPlayedNextItem)
                    {
                        // stop playing video, if we stopped playing music and there is no further item to play
                        GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = false;
                    } 
                }
                else if (state == PlayingStateType.PlayingError)
                {
                    player.getPlayerDataModel().setPlayingState(state);
                }
            }
            else
            {
                player.getPlayerDataModel().setPlayingState(PlayingStateType.Idle);
            }

            Logger.Instance().WriteLog(LogLevels.lvDEBUGVIP, "GLOBAL PLAYER onTrackEnded EXIT");
        }


    }


    /// <summary>
    /// represents "no selection" (e.g. in case of multiple selections, or when the treeview is empty etc.
    /// it also acts as a dummy item for the treeview itself, when there is no "Your catalog" node
    /// </summary>
    class NoSelectionItem : ItemDisplayData
    {
        /// <summary>
        /// Never a valid selection and never playable.
        /// </summary>
        public NoSelectionItem()
        {
            id4Logging = "NO SELECTION ITEM";
            isValidSelection = false;
            IsPlayable = false;
        }
    }


    public class GlobalItemDisplayDataModel : BindableObject
    {
        static GlobalItemDisplayDataModel()
        {
            Instance = new GlobalItemDisplayDataModel();
        }
        public static GlobalItemDisplayDataModel Instance { get; private set; }

        /// <summary>
        /// Static field initializers run before the static constructor body, so this item exists
        /// when Instance is built and its currentDisplayItem field is set to it.
        /// </summary>
        private static ItemDisplayData noSelectionItem = new NoSelectionItem();
        /// <summary>
        /// No change notification; stays null until ItemDisplayAndPlayerBusinessLogic's static
        /// constructor assigns the shared list.
        /// </summary>
        public PlayList CurrentDisplayList { get; set; }
        private ItemDisplayData currentDisplayItem = noSelectionItem;

        /// <summary>
        /// the currently "displayed" station or cut
        /// may be the same as the "playing" item
        /// </summary>
        public ItemDisplayData CurrentDisplayItem
        {
            get { return currentDisplayItem; }
            // null is replaced by the shared no-selection item before comparing, so assigning null
            // twice notifies only once.
            set
            {
                if (value == null)
                {
                    value = noSelectionItem;
                }
                if (currentDisplayItem != value)
                {
                    currentDisplayItem = value;
                    Logger.Instance().WriteLog(LogLevels.lvDEBUGVIP, "GLOBAL PLAYER set new CurrentDisplayItem to " + value.Id4Logging);
                    Notify("CurrentDisplayItem");
                }
            }
        }

        private bool isEditMode;
        public bool IsEditMode
        {
            get
            {
                return isEditMode;
            }
            // Notifies only on a real change.
            set
            {
                if (isEditMode != value)
                {
                    isEditMode = value;
                    Notify("IsEditMode");
                }
            }
        }

        private bool isAnyTagModified;
        public bool IsAnyTagModified
        {
            get
            {
                return isAnyTagModified;
            }
            // Notifies only on a real change.
            set
            {
                if (isAnyTagModified != value)
                {
                    isAnyTagModified = value;
                    Notify("IsAnyTagModified");
                }
            }
        }

    }
}
