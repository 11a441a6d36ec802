// Native host stand-in: its Music Organizer part. It creates the mini player's data model as the host does,
// sets its sub-models (second device, library-build progress, copy progress) and hands the model's playlist
// synchronizers and change listeners the host's notifiers, which log what they receive. Under mono (no WPF)
// the data model cannot load: the host logs that and starts the model's four parts on their own.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using BelsaTra.Utils;
using IxroVex.TormeraSync;
using ManagedInterfaces;
using MOP;

namespace IxroVexHost
{
    public class HostMusicOrganizer : IPlaylistSynchronizerNotifier, ILastPlaylistSynchronizerNotifier, IMBSInfoChangedNotifier, IAnywhereInfoChangedNotifier
    {
        private readonly List<string> notices = new List<string>();
        private MBSInfo mbsInfo;
        private AnywhereInfo anywhereInfo;

        public PlaylistsSynchronizer PlaylistsSync { get; private set; }
        public LastPlaylistSynchronizer LastPlaylistSync { get; private set; }

        // What the notifiers received, in order.
        public string[] Notices
        {
            get { lock (notices) { return notices.ToArray(); } }
        }

        // Called on the UI thread, after TormeraSync and the TormeraEvents facade have started.
        public void Start()
        {
            try
            {
                CreateDataModel();
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
            {
                Logger.Instance().WriteLog(LogLevels.logINFO, "Host: the mini player's data model needs WPF, not created (" + ex.Message
                    + "); its playlist synchronizers and change listeners start on their own");
                PlaylistsSync = new PlaylistsSynchronizer();
                LastPlaylistSync = new LastPlaylistSynchronizer();
                mbsInfo = new MBSInfo();
                anywhereInfo = new AnywhereInfo();
            }
            PlaylistsSync.Initialize(this);
            LastPlaylistSync.Initialize(this);
            mbsInfo.Initialize(this);
            anywhereInfo.Initialize(this);
        }

        // A method of its own: the WPF types load when it is compiled, so a missing WPF fails the call to it.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateDataModel()
        {
            var model = new MiniPlayerDataModel();
            model.setDevicesViewModels(new MoDeviceViewModel());
            model.setProgressViewModel(new MoProgressViewModel());
            model.setCopyProgressViewModel(new MoCopyProgressViewModel());
            PlaylistsSync = model.PlaylistsSync;
            LastPlaylistSync = model.LastPlaylistSync;
            mbsInfo = model.MBSInfoObj;
            anywhereInfo = model.AnywhereInfoObj;
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: mini player data model created");
        }

        public void Stop()
        {
            mbsInfo.Uninitialize();
            anywhereInfo.Uninitialize();
        }

        private void Received(string notice)
        {
            lock (notices)
            {
                notices.Add(notice);
            }
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: " + notice);
        }

        public void playlistSynchronizerRefresh()
        {
            Received("playlists refreshed: " + PlaylistsSync.CountLists() + " playlists");
        }

        public void playlistSynchronizerAccountChanged()
        {
            Received("playlists of the new account: " + PlaylistsSync.CountLists() + " playlists");
        }

        public void lastplaylistSynchronizerRefresh()
        {
            Received("last playlist refreshed: " + LastPlaylistSync.Refresh().Count() + " entries");
        }

        public void lastplaylistSynchronizerAccountChanged()
        {
            Received("last playlist of the new account: " + LastPlaylistSync.Refresh().Count() + " entries");
        }

        public void mbsInfoChanged(string devId, string changes, string senderUUID)
        {
            Received("music collection of device " + devId + " changed: " + changes + " (from " + senderUUID + ")");
        }

        public void anywhereInfoChanged()
        {
            Received("Anywhere information changed");
        }
    }
}
