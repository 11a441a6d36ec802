/*
 * Gathers everything the mini player binds to into one object. The device, progress and
 * copy-progress view models are handed in through their setter methods. The playlist models,
 * synchronizers and info objects are created with the instance, and their getters return those
 * same objects. Each settable property stores a new value and raises a notification only when it
 * differs. Setting the new-tracks text also shows or hides the bracket decoration.
 */
using System;
using System.Windows;
using IxroVex.TormeraSync;
using jabber.connection;
using MOP;
using ManagedInterfaces;
using BelsaTra.Utils;

namespace MOP
{
	public class MiniPlayerDataModel : BindableObject
	{
		/// <summary>
		/// Stays null until setDevicesViewModels is called, so SecondDevice returns null before
		/// then; no notification is raised when it is set.
		/// </summary>
		protected MoDeviceViewModel secondDeviceViewModel;

		public MoDeviceViewModel SecondDevice
		{
            get { return secondDeviceViewModel; }
		}

		public void setDevicesViewModels(MoDeviceViewModel secondDeviceViewModel)
		{
			this.secondDeviceViewModel = secondDeviceViewModel;
		}

		/// <summary>
		/// Null until setProgressViewModel is called; bindings to Progress are not notified of the
		/// change.
		/// </summary>
		protected MoProgressViewModel progressViewModel;

		public MoProgressViewModel Progress
		{
			get { return progressViewModel; }
		}
		public void setProgressViewModel(MoProgressViewModel progressViewModel)
		{
			this.progressViewModel = progressViewModel;
		}

		/// <summary>
		/// Null until setCopyProgressViewModel is called; CopyProgress is not notified either.
		/// </summary>
		protected MoCopyProgressViewModel copyProgressViewModel;

		public MoCopyProgressViewModel CopyProgress
		{
			get { return copyProgressViewModel; }
		}
		public void setCopyProgressViewModel(MoCopyProgressViewModel copyProgressViewModel)
		{
			this.copyProgressViewModel = copyProgressViewModel;
		}																							

		protected PlaylistsDataModel playlistsDataModel = new PlaylistsDataModel();
		public PlaylistsDataModel Playlists
		{
			get { return playlistsDataModel; }
		}
		/// <summary>
		/// The tab playlist and the mini player playlist are two separate CurrentPlaylistDataModel
		/// instances, so changes to one do not appear in the other.
		/// </summary>
		protected CurrentPlaylistDataModel tabPlaylistDataModel = new CurrentPlaylistDataModel();
		public CurrentPlaylistDataModel TabPlaylist
		{
			get { return tabPlaylistDataModel; }
		}

		protected CurrentPlaylistDataModel miniplayerPlaylistDataModel = new CurrentPlaylistDataModel();
		public CurrentPlaylistDataModel MiniplayerPlaylist
		{
			get { return miniplayerPlaylistDataModel; }
		}

		protected PlaylistsSynchronizer playlistsSynchronizer = new PlaylistsSynchronizer();
		public PlaylistsSynchronizer PlaylistsSync
		{
			get { return playlistsSynchronizer; }
		}

		protected LastPlaylistSynchronizer lastplaylistSynchronizer = new LastPlaylistSynchronizer();
		public LastPlaylistSynchronizer LastPlaylistSync
		{
			get { return lastplaylistSynchronizer; }
		}

		protected MBSInfo mbsInfo = new MBSInfo();
		public MBSInfo MBSInfoObj
		{
			get { return mbsInfo; }
		}

		protected AnywhereInfo anywhereInfo = new AnywhereInfo();
		public AnywhereInfo AnywhereInfoObj
		{
			get { return anywhereInfo; }
		}

		private string statusText;
		public string StatusText
		{
			get { return statusText; }
			set
			{
				// String != compares by value, so assigning an equal string raises no
				// notification.
				if (statusText != value)
				{
					statusText = value;
					Notify("StatusText");
				}
			}
		}
		
		private bool existDeviceSelOrConfigured;
		
		/// <summary>
		/// Virtual, so a derived model can replace how this flag is stored or notified.
		/// </summary>
		public virtual bool ExistDeviceSelOrConfigured
		{
			get { return existDeviceSelOrConfigured; }
			set
			{
				if (existDeviceSelOrConfigured != value)
				{
					existDeviceSelOrConfigured = value;
					Notify("ExistDeviceSelOrConfigured");
				}
			}
		}
        
        private bool secondDeviceSelected;
        
        /// <summary>
        /// Virtual like ExistDeviceSelOrConfigured; it is notified under its own name only.
        /// </summary>
        public virtual bool SecondDeviceSelected
		{
			get { return secondDeviceSelected; }
			set
			{
				if (secondDeviceSelected != value)
				{
					secondDeviceSelected = value;
					Notify("SecondDeviceSelected");
				}
			}
		}

		/// <summary>
		/// Starts false; set to true to enable export.
		/// </summary>
		private bool isExportEnabled = false;
		public bool IsExportEnabled
		{
			get { return isExportEnabled; }
			set
			{
				if (isExportEnabled != value)
				{
                    isExportEnabled = value;
                    Notify("IsExportEnabled");
                }
            }
        }

        private string exportToSecondDeviceText;
		public string ExportToSecondDeviceText
		{
			get { return exportToSecondDeviceText; }
			set
			{
				if (exportToSecondDeviceText != value)
				{
                    exportToSecondDeviceText = value;
                    Notify("ExportToSecondDeviceText");
                }
            }
        }

        private string exportButtonTooltip;
		public string ExportButtonTooltip
		{
			get { return exportButtonTooltip; }
			set
			{
				if (exportButtonTooltip != value)
				{
                    exportButtonTooltip = value;
                    Notify("ExportButtonTooltip");
                }
            }
        }

        private string selectedForExport;
		public string SelectedForExport
		{
			get { return selectedForExport; }
			set
			{
				if (selectedForExport != value)
				{
                    selectedForExport = value;
                    Notify("SelectedForExport");
                }
            }
        }

        private string playlistViewCtrl_NewTracksText;
		public string PlaylistViewCtrl_NewTracksText
		{
			get { return playlistViewCtrl_NewTracksText; }
			set
			{
				if (playlistViewCtrl_NewTracksText != value)
				{
                    playlistViewCtrl_NewTracksText = value;
                    Notify("PlaylistViewCtrl_NewTracksText");
                    // Only the exact empty string hides the brackets. A null text is not equal to
                    // "", so setting null makes them Visible.
                    ShowNewTrackBrackets = playlistViewCtrl_NewTracksText == "" ? Visibility.Hidden : Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Starts Hidden and is recomputed only when PlaylistViewCtrl_NewTracksText changes.
        /// </summary>
        private Visibility showNewTrackBrackets = Visibility.Hidden;
		public Visibility ShowNewTrackBrackets
		{
			get { return showNewTrackBrackets; }
			set
			{
				if (showNewTrackBrackets != value)
				{
                    showNewTrackBrackets = value;
                    Notify("ShowNewTrackBrackets");
                }
            }
        }
	}
}
