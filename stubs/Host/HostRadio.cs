// Native host stand-in: the host's radio tab. It creates the library's radio controller (RTBusinessLogic)
// on the main thread, hands it the host's radio engine (a plain IManagedRadioBussinessLogic that logs what it
// is told and keeps the wake-up times, the stations with a song history and the mini-player's favourites),
// answers its dialogs in the log, opens the radio view and waits for it, polls the stations whose track
// changed, presses the tab's buttons as told on its standard input and calls OnExit on shutdown. Without WPF
// (mono) the controller cannot load: the host logs which type stopped it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using AutoRip;
using BelsaTra.Utils;
using IxroVex.AutoRipContext;

namespace IxroVexHost
{
    public class HostManagedRadio : IManagedRadioBussinessLogic
    {
        private readonly HostAutoRipConfig config;

        public HostManagedRadio(HostAutoRipConfig config)
        {
            this.config = config;
            WakeupTimes = new List<DateTime>();
            StationsWithHistory = new List<int>();
            MiniPlayerFavorites = new HashSet<int>();
        }

        // the times the host wakes the computer for a recording
        public List<DateTime> WakeupTimes { get; private set; }
        // stream ids whose song history the host keeps
        public List<int> StationsWithHistory { get; private set; }
        // stream ids the mini-player shows as favourites
        public HashSet<int> MiniPlayerFavorites { get; private set; }

        private static void Log(string message)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host radio: " + message);
        }

        public void UploadCutStatistics()
        {
            Log("cut statistics uploaded");
        }

        public void UpdateMiniPlayStationsFavState(List<int> streamIds, bool isFavorite)
        {
            foreach (int streamId in streamIds)
            {
                if (isFavorite)
                {
                    MiniPlayerFavorites.Add(streamId);
                }
                else
                {
                    MiniPlayerFavorites.Remove(streamId);
                }
            }
        }

        public void ClearMiniPlayStationsFavState()
        {
            MiniPlayerFavorites.Clear();
        }

        // In a country with a content-licence restriction the host allows no automatic recording and no wish
        // hunting on stations without a licence.
        public bool CheckGemaAutoRip()
        {
            return !config.isUserInGemaRestrictedCountry();
        }

        public bool CheckGemaWishHunting(eColorLicense colorLicense)
        {
            return !config.isUserInGemaRestrictedCountry() || colorLicense != eColorLicense.NOTALLOWED;
        }

        public bool CheckNegativeFilter(string artist, string title)
        {
            return Array.FindIndex(config.getNegativeFilter(), a => string.Equals(a.Trim(), artist, StringComparison.OrdinalIgnoreCase)) < 0;
        }

        public bool StartSocialRadios()
        {
            Log("no social radios to start");
            return false;
        }

        public void StopSocialRadios()
        {
            Log("social radios stopped");
        }

        public void StopSocialRadioTrack(int id)
        {
            Log("social radio track " + id + " stopped");
        }

        public eStopAutomaticDialogReturnCode ShowStopAllDialog(int automaticRunningCount)
        {
            var answer = (eStopAutomaticDialogReturnCode)Enum.Parse(typeof(eStopAutomaticDialogReturnCode), config.getStopAllDialogAnswer());
            Log("stop-all dialog for " + automaticRunningCount + " automatic recordings: " + answer);
            return answer;
        }

        // the host records nothing beside the library's jobs and post-processes nothing
        public int GetRadioRipCount()
        {
            return 0;
        }

        public int GetNumberOfActiveAutoRipsFromPPQ()
        {
            return 0;
        }

        public void OnPlayStarted(int streamId)
        {
            Log("playing " + streamId);
        }

        public void OnPlayStopped(int streamId)
        {
            Log("stopped playing " + streamId);
        }

        public void OnPlayPause()
        {
            Log("playing paused");
        }

        public bool ParseTrackname(string trackName, out string artist, out string title)
        {
            int dash = trackName == null ? -1 : trackName.IndexOf(" - ", StringComparison.Ordinal);
            artist = dash < 0 ? string.Empty : trackName.Substring(0, dash).Trim();
            title = dash < 0 ? trackName : trackName.Substring(dash + 3).Trim();
            return artist.Length > 0 && title.Length > 0;
        }

        public void OnLicenseChanged()
        {
            Log("licence changed");
        }

        public List<int> GetServerListWithHistory()
        {
            return StationsWithHistory;
        }

        public void StartReporter()
        {
            Log("page impressions reporter started");
        }

        public void StopReporter()
        {
            Log("page impressions reporter stopped");
        }

        public void UpdateWishObserverBitrates(int minMp3, int maxMp3, int minAac, int maxAac, bool aacEnabled)
        {
            Log(string.Format("wish observer bitrates mp3 {0}-{1}, aac {2}-{3} ({4})", minMp3, maxMp3, minAac, maxAac, aacEnabled ? "on" : "off"));
        }

        public void AddWakeupTime(DateTime time)
        {
            WakeupTimes.Add(time);
            Log("wake-up time " + time + " added");
        }

        public void RemoveWakeupTime(DateTime time)
        {
            WakeupTimes.Remove(time);
            Log("wake-up time " + time + " removed");
        }
    }

    public class HostRadio
    {
        private readonly HostInterfaces interfaces;
        private DispatcherTimer trackChangeTimer;

        public HostRadio(HostInterfaces interfaces)
        {
            this.interfaces = interfaces;
            Engine = new HostManagedRadio(interfaces.Config.AutoRip);
        }

        public HostManagedRadio Engine { get; private set; }
        // the library's radio controller; null where it cannot load
        public RTBusinessLogic Radio { get; private set; }

        // Called on the main thread once the sync, the view servers and the events have started.
        public void Start()
        {
            try
            {
                Radio = Create();
            }
            catch (TypeLoadException ex)
            {
                Logger.Instance().WriteLog(LogLevels.logERROR, "Host: the radio tab cannot start here, " + ex.TypeName + " does not load: " + ex.Message);
                return;
            }
            Join();
        }

        public void Stop()
        {
            if (Radio != null)
            {
                trackChangeTimer.Stop();
                Radio.StopRTItemPlay();     // the host's player stops: OnExit waits for every stream to end
                Radio.OnExit();
            }
        }

        // Kept apart from the rest of the start, which is compiled only once the controller exists.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private RTBusinessLogic Create()
        {
            return new RTBusinessLogic(interfaces);
        }

        private void Join()
        {
            Radio.ManagedRadioBussinessLogic = Engine;
            new HostRipper(interfaces.Settings.GetPath("RadioRecordingFolder")).Attach(Radio);
            Radio.showSoftStopFinnishMessageEvent += forceStop => Warn("the soft stop has ended (forced: " + forceStop + ")", true);
            Radio.showRecordingJobFailedMessageEvent += message => Warn("recording jobs failed: " + message, true);
            Radio.showRadioRestrictionsWishHuntingWarningMessage += parent => Warn("the station restrictions leave nothing to wish-hunt", false);
            var favorites = (RadioFavoritesBusinessLogic)Radio.RadioFavBsLogic;
            if (Radio.DataModel.AllFavoriteStations.Count == 0)
            {
                // the radio tab needs an active favourites list: a new account gets the one the settings name
                IxroVex.TormeraSync.TormeraSync.Instance().FavoriteStations.CreateList(interfaces.Config.AutoRip.getActiveFavoriteListName());
                favorites.ForceGetItems();
            }
            favorites.showFavWarningMessage_1MessageEvent += (count, toAdd, max) => Warn(string.Format("the favourites list is full ({0} + {1} > {2})", count, toAdd, max), false);
            favorites.showFavWarningMessage_2MessageEvent += (count, toAdd, max) => Warn(string.Format("only {0} of {1} stations fit into the favourites list", max - count, toAdd), true);
            Radio.LoadRecordingJobs();
            Radio.ShowFailedRecordingJobMessage();      // the jobs missed while the program was not running
            Radio.InitMainView();
            // the tab's first view comes before anything else reaches the tab, which reads it (10 s at most)
            for (int i = 0; i < 200 && ((RTDataModel)Radio.DataModel).CurrentRadioNavigation == null; i++)
            {
                HostApp.RunQueue();
                System.Threading.Thread.Sleep(50);
            }
            if (interfaces.Settings["RadioWishHunting"] == "true")
            {
                new HostWishObserver(interfaces.Settings, Radio).Start();
            }
            trackChangeTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            trackChangeTimer.Tick += (sender, e) => Radio.RequestServersForTrackChange();
            trackChangeTimer.Start();
            SubscribeLoadedViews();
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: radio tab started");
        }

        // As the tab's view does: each view loaded (a new list of rows) subscribes the track changes of its stations.
        private void SubscribeLoadedViews()
        {
            RTListDataContext rows = ((RTDataModel)Radio.DataModel).RipDataContext;
            object subscribed = null;
            System.ComponentModel.PropertyChangedEventHandler loaded = (sender, e) =>
            {
                if (e.PropertyName == "TheList" && rows.TheList != subscribed && rows.TheList.OfType<RTListServerItem>().Any())
                {
                    subscribed = rows.TheList;
                    Radio.SubscribeServerListToTCEvent(rows.TheList.OfType<RTListServerItem>().Select(item => item.StreamId).ToList());
                }
            };
            rows.PropertyChanged += loaded;
            loaded(rows, new System.ComponentModel.PropertyChangedEventArgs("TheList"));    // the first view is loaded already
        }

        // The radio tab's buttons, pressed by a line of the host's standard input (the tab's view is not in the
        // library): "home", "open <label>" (a label of the list by name or target, e.g. favorites, LRU),
        // "listen <stream id>" (no id: stop listening), "record <stream id> ..." (the manual recording button
        // for these stations), "stop <stream id>" (a row's stop button), "favourite <stream id> ...", "mass"
        // (the mass recording button) and "timer <stream id> <start> <end>" (a recording-timer job, local times).
        public void Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (Radio == null || words.Length == 0)
            {
                return;
            }
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: radio tab command \"" + line + "\"");
            var list = ((RTDataModel)Radio.DataModel).RipDataContext;
            List<RTListServerItem> stations = words.Skip(1).Select(word => int.TryParse(word, out int streamId) ? Station(streamId) : null).Where(station => station != null).ToList();
            switch (words[0])
            {
                case "home":
                    Radio.NavigateHome();
                    break;
                case "open":
                    string name = line.Substring(line.IndexOf(words[1], StringComparison.Ordinal));
                    RTListLabelItem label = list.TheList.OfType<RTListLabelItem>().FirstOrDefault(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase) || string.Equals(item.Target, name, StringComparison.OrdinalIgnoreCase));
                    if (label != null)
                    {
                        Radio.NavigateToListItem(label);
                    }
                    break;
                case "listen":
                    if (stations.Count == 0)
                    {
                        Radio.StopRTItemPlay();
                    }
                    else
                    {
                        Radio.StartRTItemPlay(stations[0]);
                    }
                    break;
                case "record":
                    list.SelectedItems = stations.Cast<object>().ToList();
                    Radio.ListSelectionChanged();
                    Radio.OnStartStopRipSelectionButton();
                    break;
                case "stop":
                    stations.ForEach(Radio.UserStopRTItemRipping);
                    break;
                case "favourite":
                    Radio.AddFavoriteStations(stations);
                    break;
                case "mass":
                    if (((RTDataModel)Radio.DataModel).IsRippingButtonEnabled)
                    {
                        Radio.OnStartStopRippingButton();
                    }
                    break;
                case "timer":
                    Radio.RecordingTimerBusinessLogic.AddRecordingJob(new RecordingTimerJob { StreamID = stations[0].StreamId, ServerItm = stations[0], StartDate = DateTime.Parse(words[2]), EndDate = DateTime.Parse(words[3]), RecordingStatus = eRecordingTimerStatus.scheduled });
                    break;
            }
        }

        // A station that plays or records, else one of the list, or else the view server's.
        private RTListServerItem Station(int streamId)
        {
            var model = (RTDataModel)Radio.DataModel;
            return (model.RunningItems.TryGetValue(streamId, out RTListItem running) ? running as RTListServerItem : null)
                ?? model.RipDataContext.FindItem(streamId) as RTListServerItem
                ?? Radio.GetServerList(new List<KeyValuePair<int, int>> { new KeyValuePair<int, int>(streamId, -1) }, 1, false, false).FirstOrDefault();
        }

        // A message box of the radio tab, answered with the given button.
        private static bool Warn(string message, bool answer)
        {
            Logger.Instance().WriteLog(LogLevels.logINFO, "Host: radio message \"" + message + "\" answered " + (answer ? "OK" : "No"));
            return answer;
        }
    }
}
