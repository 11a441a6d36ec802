/*
 * Base class for a playlist whose playback runs through shared state:
 * GlobalPlayerControlsDataModel.Instance holds the current playlist and playing item, and
 * SolneTor.ItemDisplayAndPlayerBusinessLogic records which item is displayed and which is playing.
 * playDisplayItem hands an item to this list's ItemPlayerBase; if the item cannot start,
 * AutoPlayNextItem steps forward through playNextItem until an item plays or the walk returns to
 * where it began. Selection, next and previous lookup, and emptiness are virtual hooks that return
 * null or false here, so subclasses supply the real list logic. Stop and pause act only when this
 * instance is the current playlist.
 */
using System;
using ManagedInterfaces;

namespace GlobalPlayer
{
    public class PlayList : BindableObject
    {
        public PlayList()
        {
            // Starts true; nothing in this class reads it.
            HandleTrackEndedNotification = true;
        }

        public bool HandleTrackEndedNotification
        {
            get;
            set;
        }

        /// <summary>
        /// Optional callback, run with the newly displayed item after
        /// applyNewSelectionToItemDisplay changes the selection.
        /// </summary>
        public Action<object> onDisplayItemSelected;

        public void applyNewSelectionToItemDisplay(SolneTor.ItemDisplayData selectedItem)
        {
            // A null selection, or one already on display, does nothing, so the callback and the
            // button update run only on a real change.
            if ((selectedItem != null) && (SolneTor.GlobalItemDisplayDataModel.Instance.CurrentDisplayItem != selectedItem))
            {
                SolneTor.ItemDisplayAndPlayerBusinessLogic.setCurrentDisplayItem(this, selectedItem);
                if (this.onDisplayItemSelected != null)
                {
                    this.onDisplayItemSelected(selectedItem);
                }

                this.updateNextAndPrevButtonsState();
            }
        }

        public void applyNewSelectionToItemDisplay()
        {
            // Relies on the subclass's getSelectedObject; the base version returns null, so this
            // call does nothing unless that method is overridden.
            this.applyNewSelectionToItemDisplay(getSelectedObject());
        }

        /// <summary>
        /// Passed to startPlaying with every item; stays null unless a subclass assigns it.
        /// </summary>
        protected ICustomLivePlayer customLivePlayer = null;

        protected ItemPlayerBase itemPlayer = new ItemPlayerBase();

        /// <summary>
        /// Write-only switch; while it is false, AutoPlayNextItem never advances.
        /// </summary>
        private bool hasAutoPlayNextFeature = false;
        public bool HasAutoPlayNextFeature
        {
            set { this.hasAutoPlayNextFeature = value; }
        }

        protected bool canPlayPrevious = false;
        public virtual bool CanPlayPrevious
        {
            get
            {
                return this.canPlayPrevious;
            }
            set
            {
                if (this.canPlayPrevious != value)
                {
                    this.canPlayPrevious = value;
                    Notify("CanPlayPrevious");
                }
            }
        }

        protected bool canPlayNext = false;
        public virtual bool CanPlayNext
        {
            get
            {
                return this.canPlayNext;
            }
            set
            {
                if (this.canPlayNext != value)
                {
                    this.canPlayNext = value;
                    Notify("CanPlayNext");
                }
            }
        }

        /// <summary>
        /// get the display item, that corresponds to the currently slected item.
        /// 
        /// null means: there is no selected item
        /// </summary>
        /// <returns>the selected display item. null means, that there is no display item selected</returns>
        protected virtual SolneTor.ItemDisplayData getSelectedObject()
        {
            return null;
        }

        public virtual SolneTor.ItemDisplayData getPlayingItem()
        {
            PlayList playListOfPlayingItem = null;
            PlayableItem playableItemOfDisplayItem = null;

            SolneTor.ItemDisplayAndPlayerBusinessLogic.getCurrentPlayingItem(out playListOfPlayingItem, out playableItemOfDisplayItem);

            // An item playing from another playlist is reported as null, so each list answers only
            // for its own playback.
            if (playListOfPlayingItem != this)
            {
                return null;
            }

            return playableItemOfDisplayItem.getDisplayItem();
        }

        public virtual void playDisplayItem(SolneTor.ItemDisplayData displayItem)
        {
            if (displayItem != null)
            {
                bool playing = false;

                PlayableItem playableItem = displayItem.getPlayableItem();
                if (playableItem != null)
                {
                    // The flag stays up while the item is registered and started, so a
                    // stopCurrentItem call in that window leaves the current playing item and
                    // IsPlayingVideo alone.
                    GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress = true;

                    SolneTor.ItemDisplayAndPlayerBusinessLogic.setCurrentDisplayItem(this, displayItem);
                    SolneTor.ItemDisplayAndPlayerBusinessLogic.setCurrentPlayingItem(this, playableItem);

                    playing = playPlayableItem(playableItem);

                    GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress = false;
                }
                // A display item with no playable item, or one that fails to start, also goes to
                // AutoPlayNextItem, which can call back into this method for the next item.
                if (!playing)
                {
                    // item cannot play, play next item (which will use the function below)
                    AutoPlayNextItem();
                }
            }
        }

        protected bool playPlayableItem(PlayableItem item)
        {
            return this.getItemPlayer().startPlaying(this.customLivePlayer, item);
        }

        private PlayableItem firstAutoPlayItem = null;

        public bool AutoPlayNextItem()
        {
            // During a critical operation there is no automatic advance, and false is returned.
            if (IxroVex.TormeraStatus.Instance.IsCriticalOperationInProgress)
            {
                return false;
            }

            if (this.hasAutoPlayNextFeature)
            {
                // firstAutoPlayItem marks where the walk began; reaching that item again ends the
                // walk and clears the marker. If nothing is playing and no marker is set, both
                // sides are null, so false is returned at once.
                if (this.firstAutoPlayItem == GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem)
                {
                    // we got back to the first item again, give up playing
                    this.firstAutoPlayItem = null;
                    return false;
                }

                // Only the first call of a walk records the start; later calls keep it until the
                // walk ends or a stop clears it.
                if (this.firstAutoPlayItem == null)
                {
                    this.firstAutoPlayItem = GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem;
                }

                return this.playNextItem(GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem);
            }

            return false;
        }

        public bool playNextItem(PlayableItem currentItem)
        {
            // In connected mode, selectNextPlayableItem picks the next item and it is played here;
            // otherwise startPlayNext is left to start it. With the base hooks both return null,
            // so the result is false.
            if (SolneTor.ItemDisplayAndPlayerBusinessLogic.isConnectedMode())
            {
                // for in-place-playlists: in connected mode we don't want to work on our own playlist
                SolneTor.ItemDisplayData newItemToPlay = this.selectNextPlayableItem(currentItem);
                if (newItemToPlay != null)
                {
                    this.playDisplayItem(newItemToPlay);
                    return true;
                }
            }
            else
            {
                return (null != this.startPlayNext(currentItem));
            }
            return false;
        }

        public void playPreviousItem(PlayableItem currentItem)
        {
            // Same split as playNextItem, but whether anything started is not reported.
            if (SolneTor.ItemDisplayAndPlayerBusinessLogic.isConnectedMode())
            {
                // for in-place-playlists: in connected mode we don't want to work on our own playlist
                SolneTor.ItemDisplayData newItemToPlay = this.selectPreviousPlayableItem(currentItem);
                if (newItemToPlay != null)
                {
                    this.playDisplayItem(newItemToPlay);
                    return;
                }
            }
            else
            {
                this.startPlayPrev(currentItem);
            }
        }

        public void stopCurrentItem()
        {
            // The playing item is reset to the display item, and IsPlayingVideo cleared, only when
            // something was actually stopped and no play command is under way.
            if (this.stopCurrentItem_dontchangecurrentplayingitem() && !GlobalPlayerControlsDataModel.Instance.IsPlayCommandInProgress)
            {
                SolneTor.ItemDisplayAndPlayerBusinessLogic.resetCurrentPlayingItemToDisplayItemIfNotPlaying();
                GlobalPlayerControlsDataModel.Instance.IsPlayingVideo = false;
            }
        }

        public bool stopCurrentItem_dontchangecurrentplayingitem()
        {
            // Acts only when this list owns playback and its item is playing. Stopping also ends
            // any auto-play walk by clearing firstAutoPlayItem, and the return value tells whether
            // a stop happened.
            if (GlobalPlayerControlsDataModel.Instance.CurrentPlayList == this)
            {
                if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.IsPlaying)
                {
                    this.firstAutoPlayItem = null;
                    GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.IsPlaying = false;

                    this.getItemPlayer().stopPlaying();
                    return true;
                }
            }

            return false;
        }

        public virtual void togglePause()
        {
            // Ignored unless this list owns playback and its item is playing; the player itself
            // chooses between pausing and resuming.
            if (GlobalPlayerControlsDataModel.Instance.CurrentPlayList == this)
            {
                if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.IsPlaying)
                {
                    this.getItemPlayer().pauseOrResumePlaying();
                }
            }
        }

        /// <summary>
        /// Empty in the base class.
        /// </summary>
        public virtual void selectCurrentDisplayItem(PlayableItem item)
        {
        }

        public virtual SolneTor.ItemDisplayData selectPreviousPlayableItem(PlayableItem currentItem)
        {
            return null;
        }

        /// <summary>
        /// The base lookup and start hooks return null, which playNextItem and playPreviousItem
        /// treat as nothing to play.
        /// </summary>
        public virtual SolneTor.ItemDisplayData selectNextPlayableItem(PlayableItem currentItem)
        {
            return null;
        }

        protected virtual SolneTor.ItemDisplayData startPlayPrev(PlayableItem currentItem)
        {
            return null;
        }

        protected virtual SolneTor.ItemDisplayData startPlayNext(PlayableItem currentItem)
        {
            return null;
        }

        protected bool canShuffle = false;
        public bool CanShuffle
        {
            get
            {
                return this.canShuffle;
            }
            set
            {
                if (this.canShuffle != value)
                {
                    this.canShuffle = value;
                    Notify("CanShuffle");
                }
            }
        }
        public virtual void updateNextAndPrevButtonsState()
        {
            // The base class has no neighbours to move to, so both buttons are disabled; overrides
            // decide from their own list.
            CanPlayPrevious = false;
            CanPlayNext = false;
        }

        public virtual bool isEmpty()
        {
            return false;
        }

        /// <summary>
        /// for those new applications that do not have live and autorip players...
        /// </summary>
        public ItemPlayerBase getItemPlayer()
        {
            // Returns the player created with this object, so each playlist has its own; the
            // static LivePlayerInstance and AutoRipPlayerInstance below are separate from it.
            return this.itemPlayer;
        }
        public static ItemPlayerBase LivePlayerInstance { get; set; }
        public static ItemPlayerBase AutoRipPlayerInstance { get; set; }
    }
}
