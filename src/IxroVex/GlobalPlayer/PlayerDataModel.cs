/*
 * Holds one player's playback state for UI binding. setPlayingState moves the state and recomputes
 * the derived flags (buffering, error, stop and pause allowed), resets positions on Idle or error,
 * and switches sleep prevention for this player id. Time, seek and buffer setters raise change
 * notifications only when the value really changes. Computed properties such as DisplayTime,
 * CanChangePosition and IsPositionSliderVisible have no setter of their own, so they are
 * re-notified by name. Several getters also read
 * GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem, so television items hide the time and
 * cannot pause.
 */
using System;
using IxroVex;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace GlobalPlayer
{
	/// <summary>
	/// Model used by the UI to update progress bar
	/// </summary>
	public class PlayerDataModel : BindableObject
	{
		/// <summary>
		/// Included in state-change log lines and passed to the sleep-prevention call, so each
		/// player registers its own request.
		/// </summary>
		private string playerId;

		public PlayerDataModel(string id)
		{
			playerId = id;
		}


		#region State
		private PlayingStateType playingState = PlayingStateType.Idle;
		public PlayingStateType PlayingState
		{
			get { return playingState; }
		}

		public void setPlayingState(PlayingStateType state)
		{
			// Calling again with the current state does nothing: no log, no reset and no
			// notifications.
			if (playingState != state)
			{
				Logger.Instance().WriteLog(LogLevels.Critical, "GLOBAL PLAYER player " + playerId + " state changed from " + playingState + " to " + state);
				
				// Assigned before the flags below because IsStopAllowed, IsPauseAllowed, the
				// screen state and the notified getters all read the new value of this field.
				playingState = state;
				// Idle and error clear the seek position, buffered position and current time;
				// setCurrentTime(0) only notifies DisplayTime if the time was not already zero.
				if(state == PlayingStateType.Idle || PlayingStateType.PlayingError == state)
				{
					this.SeekPosition = 0;
					this.BufferedPosition = 0;
					this.setCurrentTime(0);
				}

				IsPlaying_Buffering = state == PlayingStateType.Buffering;
				IsPlaying_Error = state == PlayingStateType.PlayingError;
				IsPlaying_PlayingOrPaused = state == PlayingStateType.Playing || state == PlayingStateType.Paused;
				IsStopAllowed = playingState != PlayingStateType.Idle;
				IsPauseAllowed = playingState == PlayingStateType.Playing || playingState == PlayingStateType.Paused;

				// Sleep is prevented only while Playing or Buffering; Paused, Idle and error
				// release it for this player id.
				bool desiredScreenState = playingState == PlayingStateType.Playing || playingState == PlayingStateType.Buffering;
				PowerManagement.Instance.preventSleep(desiredScreenState, playerId);

				// These getters derive from playingState and have no setter that raises their own
				// notification, so they are named here.
				Notify("CanChangePosition");
				Notify("DisplayTime");
				Notify("IsPositionSliderVisible");
				Notify("PlayingState");
			}
		}
		#endregion

		#region UserControls

		private bool isStopAllowed = false;
		public bool IsStopAllowed
		{
			get { return isStopAllowed; }
			set
			{
				SetAndNotify(ref isStopAllowed, value, "IsStopAllowed");
			}
		}

		
		private bool isPauseAllowed = false;
		public bool IsPauseAllowed
		{
			get
			{
				// Television items always report false here, whatever flag setPlayingState stored.
				if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is MusicTelevision.TelevisionGenericItem)
					return false;
				else
					return isPauseAllowed;
			}
			set
			{
				SetAndNotify(ref isPauseAllowed, value, "IsPauseAllowed");
			}
		}

		private bool isPositionSliderVisible = true;// => playingState != Idle, !IsBuffering

		public bool IsPositionSliderVisible
		{
			get
			{
				// Idle, error and buffering force the slider hidden; only in other states does the
				// value given to the setter take effect.
				if (playingState == PlayingStateType.Idle || PlayingStateType.PlayingError == playingState)
					return false;
				//if current track displays buffering
				else if (IsPlaying_Buffering)
					return false;

				return isPositionSliderVisible;
			}

			set 
			{ 
				if(isPositionSliderVisible != value)
				{
					isPositionSliderVisible = value;
					Notify("IsPositionSliderVisible"); 
				}
			}
		}
		
		private bool isCurrentPlayingItemSeekable = false;
		/// <summary>
		/// CanChangePosition needs this flag plus Playing, Paused or PlayingError, so a seekable
		/// item that is Buffering still cannot be moved.
		/// </summary>
		public void setCurrentItemIsSeekable(bool isEnabled)
		{
			isCurrentPlayingItemSeekable = isEnabled;
			Notify("CanChangePosition");
		}

		public bool CanChangePosition
		{
			get
			{
				if (isCurrentPlayingItemSeekable && 
					(playingState == PlayingStateType.Playing ||
					playingState == PlayingStateType.Paused ||
					playingState == PlayingStateType.PlayingError))
					return true;

				return false;
			}
		}


		private int seekPosition = 33;//default value, number > 1
		public int SeekPosition
		{
			get { return seekPosition; }
			set
			{
				if (seekPosition != value)
				{
					seekPosition = value;
					Notify("SeekPosition");
				}
			}
		}

		private bool isPlaying_PlayingOrPaused = false;
		public bool IsPlaying_PlayingOrPaused
		{
			get { return isPlaying_PlayingOrPaused; }
			private set
			{
				if (isPlaying_PlayingOrPaused != value)
				{
					isPlaying_PlayingOrPaused = value;
					Notify("IsPlaying_PlayingOrPaused");
				}
			}
		}

		private bool isPlaying_Buffering = false;
		public bool IsPlaying_Buffering
		{
			get { return isPlaying_Buffering; }
			private set
			{
				if (isPlaying_Buffering != value)
				{
					isPlaying_Buffering = value;
					Notify("IsPlaying_Buffering");
					// The slider's visibility depends on buffering, so it is re-notified here.
					Notify("IsPositionSliderVisible");
				}
			}
		}

		private bool isPlaying_Error = false;
		public bool IsPlaying_Error
		{
			get { return isPlaying_Error; }
			private set
			{
				if (isPlaying_Error != value)
				{
					isPlaying_Error = value;
					Notify("IsPlaying_Error");
					// The current item is marked only on the false-to-true change; clearing the
					// error leaves that mark set.
					if (value)
					{
						GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem.PlaybackErrorOccured = true;
					}
				}
			}
		}


		private bool hasBufferedPosition = true;//default value
		public bool HasBufferedPosition
		{
			get { return hasBufferedPosition; }
			set
			{
				if (hasBufferedPosition != value)
				{
					hasBufferedPosition = value;
					Notify("HasBufferedPosition");
				}
			}
		}

		private int bufferedPosition = 66; //default value
		public int BufferedPosition
		{
			get { return bufferedPosition;}
			set
			{
				if (bufferedPosition != value)
				{
					// For example, 120 sets HasBufferedPosition to false and 80 sets it back to
					// true.
					bufferedPosition = value;
					//buffering position is an offset of playing position
					//if the offset goes beyond 100, buffering is not shown
					if (value > 100)
						HasBufferedPosition = false;
					else
						HasBufferedPosition = true;

					Notify("BufferedPosition");
				}
			}
		}

		private int currentTime = 0;
		private int totalTime = 0;

		public void setCurrentTime(int seconds)
		{
			// Negative input is stored as 0, so -5 shows the same as the start of a track.
			if (seconds < 0) seconds = 0;
			if (seconds != currentTime)
			{
				currentTime = seconds;
				Notify("DisplayTime");
			}
		}
		public void setTotalTime(int seconds)
		{
			if (seconds < 0) seconds = 0;
			if(seconds != totalTime)
			{
				totalTime = seconds;
				Notify("DisplayTime");
			}
		}

		public string DisplayTime
		{
			get
			{
				if (GlobalPlayerControlsDataModel.Instance.CurrentPlayingItem is MusicTelevision.TelevisionGenericItem)
					return string.Empty;

				if (playingState == PlayingStateType.Playing || playingState == PlayingStateType.Paused)
				{
					// Example: current 75 and total 200 give "1:15 / 3:20"; with total 0, or
					// current 250 past a total of 200, only "4:10" is shown; current 0 with no
					// total gives an empty string.
					if (totalTime > 0 && totalTime >= currentTime)
						return String.Format(@"{0}:{1:d2} / {2}:{3:d2}", currentTime / 60, currentTime % 60, totalTime / 60, totalTime % 60);
					else if (currentTime > 0)
						return String.Format(@"{0}:{1:d2}", currentTime / 60, currentTime % 60);
				}

				return string.Empty;
			}
		}       
		#endregion
	}
}
