using System;
using System.Diagnostics;
using System.Threading;

namespace GlobalPlayer
{
    /// <summary>
    /// plays the items of a play list and keeps the player state (PlayerDataModel);
    /// subclasses with their own player override startActualPlayer / stopActualPlayer
    /// </summary>
    public class ItemPlayerBase
    {
        private static int playerCount = 0;

        protected PlayerDataModel playerDataModel;

        // play time of the current item, without pauses
        private Stopwatch playTime = new Stopwatch();

        public ItemPlayerBase()
        {
            // must not touch GlobalPlayerControlsDataModel.Instance: runs inside its static initialisation
            playerDataModel = new PlayerDataModel(GetType().Name + "_" + Interlocked.Increment(ref playerCount));
        }

        public PlayerDataModel getPlayerDataModel()
        {
            return playerDataModel;
        }

        /// <summary>
        /// starts playing the item
        /// </summary>
        /// <returns>false if the item cannot be played</returns>
        public bool startPlaying(ICustomLivePlayer customLivePlayer, PlayableItem item)
        {
            if (item == null)
            {
                return false;
            }

            bool started = startActualPlayer(customLivePlayer, item);
            if (started)
            {
                item.IsPlaying = true;
                playTime.Reset();
                playTime.Start();

                // a player reporting its state may already have set Playing or Buffering
                if (playerDataModel.PlayingState == PlayingStateType.Idle || playerDataModel.PlayingState == PlayingStateType.PlayingError)
                {
                    playerDataModel.setPlayingState(PlayingStateType.Playing);
                }
            }
            else
            {
                playTime.Reset();
                playerDataModel.setPlayingState(PlayingStateType.PlayingError);
            }
            return started;
        }

        /// <summary>
        /// stops the current item (the caller has set its IsPlaying to false); Idle first, so that the
        /// actual player's stop notice is not taken for a track that ended (trackEnded ignores an Idle player)
        /// </summary>
        public void stopPlaying()
        {
            playTime.Reset();
            playerDataModel.setPlayingState(PlayingStateType.Idle);
            stopActualPlayer();
        }

        public virtual void pauseOrResumePlaying()
        {
            if (playerDataModel.PlayingState == PlayingStateType.Paused)
            {
                playTime.Start();
                playerDataModel.setPlayingState(PlayingStateType.Playing);
            }
            else if (playerDataModel.PlayingState == PlayingStateType.Playing)
            {
                playTime.Stop();
                playerDataModel.setPlayingState(PlayingStateType.Paused);
            }
        }

        /// <summary>
        /// called every 500 ms while an item plays: shows the time played
        /// </summary>
        public virtual void updateTimeAndPosition()
        {
            playerDataModel.setCurrentTime((int)playTime.Elapsed.TotalSeconds);
        }

        /// <summary>
        /// plays the item; without an own player only through the custom live player
        /// </summary>
        protected virtual bool startActualPlayer(ICustomLivePlayer customLivePlayer, PlayableItem item)
        {
            return customLivePlayer != null && customLivePlayer.PlayItem(item);
        }

        /// <summary>
        /// stops the own player; the base has none (a custom live player is stopped by its owner)
        /// </summary>
        protected virtual void stopActualPlayer()
        {
        }
    }
}
