/*
 * Exercises radio recording through a started host's radio tab. The tab is driven with text
 * commands such as record, listen, mass, stop, favourite, open and timer, and RipperManager and
 * RTDataModel are polled until they reach the expected state. Recording is refused until the test
 * calls FeaturesValidator.AllowForTest with IF_RADIO_RECORDING, and cAutoRipUnlimitedStations
 * lifts the station limit of 7. The [Fact] tests below the WPF ones build their objects directly
 * from a HostInterfaces config or a HostRipper folder: the limit logic, the bandwidth threshold,
 * the priority manager, jobs and the recording timer logic.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using AutoRip;
using BelsaTra.Utils;
using IxroVex.AutoRipContext;
using IxroVexHost;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    // Radio recording. RipperManager, RTBusinessLogic and the station rows need WPF (RTListServerItem does not
    // load under mono): their jobs are tested through the host's radio tab where WPF is present, the rules they
    // rest on also through the classes that load under mono.
    public class RecordingTests
    {
        // The host started with its radio tab's main view loaded.
        private static HostApp StartHost(TestHost test)
        {
            // The host is handed back only once the main view's list holds rows. If it never
            // fills, the assertion fails the test instead of letting later commands run against an
            // empty view.
            var app = new HostApp(test.Settings);
            app.Start();
            Assert.True(TestHost.WaitFor(() => ((RTDataModel)app.Radio.Radio.DataModel).RipDataContext.TheList.Count > 0, 30));
            return app;
        }

        // Mass recording pressed with a 512 kbps bandwidth limit and the features it needs, until two stations run.
        private static HostApp StartMassRecordingWithin512Kbps(TestHost test)
        {
            // Both bandwidth settings are written before the HostApp is created from them.
            test.Settings["RadioLimitBandwidth"] = "true";
            test.Settings["RadioUserBandwidth"] = "512";
            var app = new HostApp(test.Settings);
            // The features are allowed before Start, so the mass command sent right after the
            // start is not refused.
            app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.cAutoRipUnlimitedStations);
            app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.IF_RADIO_RECORDING);
            app.Start();
            app.Radio.Command("mass");
            // Returns once exactly two recordings have settled, which means they are counted as
            // running but no longer just started.
            Assert.True(TestHost.WaitFor(() => app.Radio.Radio.RipManager.NotJustStartedServersCount == 2, 30));
            return app;
        }

        private static string Timer(int streamId, int startSeconds, int endSeconds)
        {
            // Builds a timer command for a stream that starts and ends the given number of seconds
            // from now. The times use the sortable "s" format, yyyy-MM-ddTHH:mm:ss.
            return string.Format("timer {0} {1:s} {2:s}", streamId, DateTime.Now.AddSeconds(startSeconds), DateTime.Now.AddSeconds(endSeconds));
        }

        [WpfFact]
        public void NoRecordingStartsWhileTheFeaturesValidatorRefuses()
        {
            using (var test = new TestHost())
            {
                HostApp app = StartHost(test);
                HostRadio tab = app.Radio;
                RipperManager ripper = tab.Radio.RipManager;

                // While the validator refuses, all three ways of recording are tried: manual,
                // mass, and a timer that starts in 2 s.
                tab.Command("record 101");
                tab.Command("mass");
                tab.Command(Timer(401, 2, 10));
                // The timer command appends its job, so the last entry of the list is that job.
                RecordingTimerJob job = tab.Radio.RecordingTimerBusinessLogic.RecordingTimerDataModel.RecordingTimerList.Last();
                // When the job's start time comes it must end as failed, not running. Neither
                // manual nor automatic recording may have started.
                Assert.True(TestHost.WaitFor(() => job.RecordingStatus != eRecordingTimerStatus.scheduled, 30));
                Assert.Equal(eRecordingTimerStatus.failed, job.RecordingStatus);
                Assert.Equal(0, ripper.RunningServers);
                Assert.False(ripper.IsAutomaticRunning);

                // listening is no recording; allowed by the test, the manual recording starts
                tab.Command("listen 201");
                app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.IF_RADIO_RECORDING);
                tab.Command("record 101");
                // The count reaches 2 with 201 being listened to and 101 recorded, and the
                // recorded row is downloading.
                Assert.True(TestHost.WaitFor(() => ripper.NotJustStartedServersCount == 2, 30));
                Assert.True(((RTListServerItem)((RTDataModel)tab.Radio.DataModel).RunningItems[101]).IsDownloading);
                app.Stop();
            }
        }

        [WpfFact]
        public void AutomaticRecordingKeepsTheStationLimitYieldsToManualRefillsAndSoftStops()
        {
            using (var test = new TestHost())
            {
                // A station limit of 2 is set. The stop-all dialog is answered with softStop, so
                // the second mass command soft-stops without asking.
                test.Settings["RadioMaxNrOfServers"] = "2";
                test.Settings["RadioStopAllDialogAnswer"] = "softStop";
                HostApp app = StartHost(test);
                HostRadio tab = app.Radio;
                RipperManager ripper = tab.Radio.RipManager;
                var model = (RTDataModel)tab.Radio.DataModel;
                app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.IF_RADIO_RECORDING);

                tab.Command("mass");
                Assert.True(TestHost.WaitFor(() => ripper.NotJustStartedServersCount == 2, 30));
                Assert.Equal(2, ripper.AutomaticRunningServers);
                Assert.Equal(EnumRippingButtonState.oRipping, model.RippingButtonState);
                // The Dumpster tab's LED is not idle while automatic recording runs. It is back to
                // idle once the recording has ended.
                Assert.NotEqual(ELedState.idle, AllActionsActivityStatesHandler.Instance.getTabIconStates(ETabButtonsSelection.Dumpster).LedState);

                // a manual recording takes the place of the lowest automatic one; stopped, the place is refilled
                int manual = new[] { 101, 201, 401, 601 }.First(id => !model.RunningItems.ContainsKey(id));
                tab.Command("record " + manual);
                // The limit of 2 is already full, so the manual start replaces one automatic
                // recording: the total stays 2, of which 1 is automatic.
                Assert.True(TestHost.WaitFor(() => ripper.RunningServers == 2 && ripper.AutomaticRunningServers == 1, 30));
                tab.Command("stop " + manual);
                // Stopping the manual recording frees its place, and automatic recording takes it
                // again. The manual station leaves the running rows.
                Assert.True(TestHost.WaitFor(() => ripper.AutomaticRunningServers == 2, 30));
                Assert.False(model.RunningItems.ContainsKey(manual));

                // soft stop: recordings without a whole track stop at once, then automatic recording ends
                tab.Command("mass");
                Assert.True(TestHost.WaitFor(() => !ripper.IsAutomaticRunning, 30));
                Assert.Equal(0, ripper.RunningServers);
                // Once the soft stop has ended, its own flag is cleared and the ripping button
                // offers mass recording again.
                Assert.False(ripper.IsSoftStopActive);
                Assert.Equal(EnumRippingButtonState.StartMassRecording, model.RippingButtonState);
                Assert.Equal(ELedState.idle, AllActionsActivityStatesHandler.Instance.getTabIconStates(ETabButtonsSelection.Dumpster).LedState);
                app.Stop();
            }
        }

        [WpfFact]
        public void AutomaticRecordingKeepsTheBandwidthLimitTheFeatureAllows()
        {
            using (var test = new TestHost())
            {
                // With the station limit switched off, only the 512 kbps bandwidth limit restricts
                // how many stations run.
                test.Settings["RadioLimitServers"] = "false";
                // by rank 101 (128 kbps), 401 (320), 201 (192), 601 (128), 301 (96): the last three do not fit
                HostApp app = StartMassRecordingWithin512Kbps(test);
                // 101 and 401 take 128 + 320 = 448 kbps. Adding 201 would give 640, 601 would give
                // 576 and 301 would give 544, all above 512.
                Assert.Equal(new[] { 101, 401 }, ((RTDataModel)app.Radio.Radio.DataModel).RunningItems.Keys.OrderBy(id => id));
                app.Stop();
            }
        }

        [WpfFact]
        public void RaisingTheStationLimitWhileAutomaticRecordingRunsKeepsTheBandwidthLimit()
        {
            using (var test = new TestHost())
            {
                // both limits set in the config: 2 stations, 512 kbps
                test.Settings["RadioMaxNrOfServers"] = "2";
                HostApp app = StartMassRecordingWithin512Kbps(test);
                RTBusinessLogic radio = app.Radio.Radio;

                // 5 stations now: 101 and 401 take 448 kbps, none of the others fits into the 512
                var limits = (RippingLimitationDataModel)radio.LimitationBusinessLogic.LimitationDataModel;
                ((RippingLimitation)limits.StationLimitation).CurrentLimit = 5;
                // UpdateLimits hands the changed limits to the running ripper. The running set
                // must stay 101 and 401, so the bandwidth limit still applies next to the new
                // station count.
                radio.LimitationBusinessLogic.UpdateLimits();
                Assert.Equal(new[] { 101, 401 }, ((RTDataModel)radio.DataModel).RunningItems.Keys.OrderBy(id => id));
                app.Stop();
            }
        }

        [WpfFact]
        public void LicenceChangeHandsTheRipperTheStationLimitOfTheNewFeatures()
        {
            using (var test = new TestHost())
            {
                // The config asks for 10 stations, but without unlimited stations the allowed
                // values end at 7.
                test.Settings["RadioMaxNrOfServers"] = "10";
                HostApp app = StartHost(test);
                RTBusinessLogic radio = app.Radio.Radio;
                app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.IF_RADIO_RECORDING);

                // without unlimited stations at most 7
                app.Radio.Command("record 101 102 201 401 501 601 602 701");
                // Eight streams are asked for, and the ripper accepts seven of them.
                Assert.Equal(7, radio.RipManager.RunningServers);
                app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.cAutoRipUnlimitedStations);
                radio.OnLicenseChanged();
                // OnLicenseChanged is followed by RunQueue, which runs the host's queued work
                // before the next command so that the new limit is in place.
                HostApp.RunQueue();
                app.Radio.Command("record 701 801");
                // 701 was refused before and is asked for again together with 801. Both start: 7 +
                // 2 = 9, within the configured 10.
                Assert.Equal(9, radio.RipManager.RunningServers);
                app.Stop();
            }
        }

        [WpfFact]
        public void MassRecordingTakesTheOpenFavouritesOrRecentStations()
        {
            using (var test = new TestHost())
            {
                HostApp app = StartHost(test);
                HostRadio tab = app.Radio;
                RipperManager ripper = tab.Radio.RipManager;
                var model = (RTDataModel)tab.Radio.DataModel;
                app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.IF_RADIO_RECORDING);

                // Adds 201 and 601 to the favourites and opens that view. Mass recording then
                // takes exactly the stations of the open view.
                tab.Command("favourite 201 601");
                tab.Command("open favorites");
                Assert.True(TestHost.WaitFor(() => model.CurrentRadioNavigationType == eRadioViewNavigationType.favorite, 30));
                tab.Command("mass");
                Assert.True(TestHost.WaitFor(() => ripper.AutomaticRunningServers == 2, 30));
                Assert.Equal(new[] { 201, 601 }, model.RunningItems.Keys.OrderBy(id => id));
                // Pressing mass a second time stops every automatic recording and clears the
                // running rows.
                tab.Command("mass");
                Assert.True(TestHost.WaitFor(() => ripper.RunningServers == 0 && model.RunningItems.Count == 0, 30));

                // Listening to 401 and then sending listen without a stream puts 401 among the
                // recent stations. The home view then shows an LRU label that can be opened.
                tab.Command("listen 401");
                tab.Command("listen");
                tab.Command("home");
                Assert.True(TestHost.WaitFor(() => model.RipDataContext.TheList.OfType<RTListLabelItem>().Any(label => label.Target == "LRU"), 30));
                tab.Command("open LRU");
                Assert.True(TestHost.WaitFor(() => model.CurrentRadioNavigationType == eRadioViewNavigationType.lru, 30));
                tab.Command("mass");
                // Mass recording in the recent view includes 401.
                Assert.True(TestHost.WaitFor(() => model.RunningItems.ContainsKey(401) && ripper.AutomaticRunningServers > 0, 30));
                app.Stop();
            }
        }

        [WpfFact]
        public void SelectingAFavouritesListWhenNoListIsLeftMarksNoStation()
        {
            using (var test = new TestHost())
            {
                HostApp app = StartHost(test);
                RTBusinessLogic radio = app.Radio.Radio;
                var favorites = (RadioFavoritesBusinessLogic)radio.RadioFavBsLogic;
                // ToList copies the keys first, because deleting lists changes the dictionary that
                // would otherwise be enumerated.
                foreach (string list in radio.DataModel.AllFavoriteStations.Keys.ToList())
                {
                    favorites.DeleteFavoriteList(list);
                }

                // the list asked for is gone as well: nothing to select, the mini player marks no favourite
                radio.SelectFavoriteList("Jazz");
                Assert.Empty(app.Radio.Engine.MiniPlayerFavorites);
                app.Stop();
            }
        }

        [WpfFact]
        public void WishHuntingRecordsTheStationTheServerFindsForTheObservedStream()
        {
            using (var test = new TestHost())
            {
                HostApp app = StartHost(test);
                RTBusinessLogic radio = app.Radio.Radio;
                app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.IF_RADIO_RECORDING);

                // what the host's track observer hands on when a wished track starts
                radio.StartRTItemRippingFromObserver("http://streams.example/601", -1, "Madonna", "Music", "Madonna - Music");
                Assert.True(TestHost.WaitFor(() => radio.RipManager.WishhuntingRunningServers == 1, 30));
                Assert.True(((RTDataModel)radio.DataModel).RunningItems[601].IsWishHunting);
                // The Wishlist tab's LED shows the wish hunting recording.
                Assert.NotEqual(ELedState.idle, AllActionsActivityStatesHandler.Instance.getTabIconStates(ETabButtonsSelection.Wishlist).LedState);
                app.Stop();
            }
        }

        [WpfFact]
        public void RecordingTimerJobStartsAndStopsOnTime()
        {
            using (var test = new TestHost())
            {
                HostApp app = StartHost(test);
                HostRadio tab = app.Radio;
                app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.IF_RADIO_RECORDING);

                // A timer for 401 that starts in 2 s and ends after 6 s.
                tab.Command(Timer(401, 2, 6));
                RecordingTimerJob job = tab.Radio.RecordingTimerBusinessLogic.RecordingTimerDataModel.RecordingTimerList.Last();
                // Once the job runs, TrackId holds the path of the file being written, so its
                // existence can be checked.
                Assert.True(TestHost.WaitFor(() => job.RecordingStatus == eRecordingTimerStatus.running && job.TrackId != null, 30));
                Assert.True(tab.Radio.RipManager.RunningServers == 1 && File.Exists(job.TrackId));
                Assert.True(TestHost.WaitFor(() => job.RecordingStatus == eRecordingTimerStatus.stopped, 30));
                // Reaching its end time gives the stop code finished. The file then holds more
                // than 16000 bytes and no ripper is left running.
                Assert.Equal(eRecordingTimerStopCode.finished, job.StopCode);
                Assert.Equal(0, tab.Radio.RipManager.RunningServers);
                Assert.True(new FileInfo(job.TrackId).Length > 16000);
                app.Stop();
            }
        }

        [WpfFact]
        public void HostStartsWithWishHuntingOnAndReportsTheMissedTimerJobs()
        {
            using (var test = new TestHost())
            {
                // Wish hunting is switched on in the settings before the host exists.
                test.Settings["RadioWishHunting"] = "true";
                HostAutoRipConfig config = new HostInterfaces(test.Settings).Config.AutoRip;
                // The timer logic is built straight from the AutoRip config with null as its
                // second argument, only to save a job that ended an hour ago while still
                // scheduled. The host loads this list when it starts.
                var saved = new RTRecordingTimerBusinessLogic(config, null);
                saved.RecordingTimerDataModel.RecordingTimerList.Add(new RecordingTimerJob { StreamID = 401, StartDate = DateTime.Now.AddHours(-2), EndDate = DateTime.Now.AddHours(-1), RecordingStatus = eRecordingTimerStatus.scheduled, Comment = "Morning show" });
                saved.SaveListToXML();
                // The MemoryAppender is configured before the host starts, so it keeps the report
                // of the missed jobs that the start writes to the log.
                var log = new log4net.Appender.MemoryAppender();
                log4net.Config.BasicConfigurator.Configure(log);

                HostApp app = StartHost(test);
                Assert.True(app.Radio.Radio.DataModel.IsWishHuntingActive);
                Assert.Contains(log.GetEvents(), line => line.RenderedMessage.Contains("recording jobs failed") && line.RenderedMessage.Contains("Morning show"));
                app.Stop();
            }
        }

        [WpfFact]
        public void StationRowsShowTheRipperStateAndARunningStationKeepsItsJob()
        {
            using (var test = new TestHost())
            {
                HostApp app = StartHost(test);
                HostRadio tab = app.Radio;
                var model = (RTDataModel)tab.Radio.DataModel;
                app.Interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.IF_RADIO_RECORDING);

                tab.Command("record 201");
                // Waits until the row is receiving data, not just listed as running, before it is
                // kept for the checks below.
                Assert.True(TestHost.WaitFor(() => model.RunningItems.ContainsKey(201) && ((RTListServerItem)model.RunningItems[201]).ServerStatus == eServerStatus.SERVER_DATAFEED, 30));
                var row = (RTListServerItem)model.RunningItems[201];
                // out of the current view the recording station is still the row that records: no second job
                tab.Command("open favorites");
                Assert.True(TestHost.WaitFor(() => model.CurrentRadioNavigationType == eRadioViewNavigationType.favorite, 30));
                // Listening to 201 from the favourites view reuses the recording row: it is both
                // listening and downloading, and only one ripper server runs.
                tab.Command("listen 201");
                Assert.True(row.IsListening && row.IsDownloading);
                Assert.Equal(1, tab.Radio.RipManager.RunningServers);
                tab.Command("listen");
                tab.Command("stop 201");
                // After stop the same row object returns to SERVER_IDLE and leaves RunningItems.
                Assert.True(TestHost.WaitFor(() => row.ServerStatus == eServerStatus.SERVER_IDLE && !model.RunningItems.ContainsKey(201), 30));
                app.Stop();
            }
        }

        /// <summary>
        /// Keeps the limits that the limit logic hands to the ripper, so the test can read them.
        /// </summary>
        private class Limits : IRipperManagerLimits
        {
            public int Stations, Kbps;

            public void SetLimits(int maxRippingThreads, int maxBandwidth)
            {
                Stations = maxRippingThreads;
                Kbps = maxBandwidth;
            }
        }

        // A station row as the ripper sees it.
        private class Row : IRTListServerItem
        {
            public int StreamId { get; set; }
            public int Id { get; set; }
            public int CutInfo { get; set; }
            public eStreamType StreamType { get; set; }
            public int getBitrateKbps() { return 128; }
            public bool IsDownloading { get; set; }
            public bool IsListening { get; set; }
            public bool IsActive { get { return IsDownloading || IsListening; } }
            public bool IsContinous { get; set; }
            public bool IsWishHunting { get; set; }
            public bool IsRecordingTimer { get; set; }
            public bool IsFavorite { get; set; }
        }

        [Fact]
        public void StationAndBandwidthLimitsFollowTheUnlimitedStationsFeature()
        {
            using (var test = new TestHost())
            {
                UIDispatcher.Init(Dispatcher.CurrentDispatcher);
                var interfaces = new HostInterfaces(test.Settings);
                HostAutoRipConfig config = interfaces.Config.AutoRip;
                // The configured 10 is more than the 7 that the station values allow without the
                // feature.
                config.setMaxNrOfServers(10);
                var limits = new Limits();
                var logic = new RippingLimitBusinessLogic(interfaces.FeaturesValidator, config, limits);
                var model = (RippingLimitationDataModel)logic.LimitationDataModel;
                var stations = (RippingLimitation)model.StationLimitation;
                var bandwidth = (RippingLimitation)model.BandwidthLimitation;

                // not allowed: at most 7 stations, no bandwidth limitation to choose
                Assert.Equal(new[] { 2, 5, 7 }, stations.LimitValues);
                // Without the feature the ripper gets 7 stations and int.MaxValue kbps, so no
                // bandwidth limit is applied.
                Assert.Equal(new[] { 7, int.MaxValue }, new[] { limits.Stations, limits.Kbps });
                Assert.False(bandwidth.IsAllowed);
                Assert.False(logic.CheckFeatureIsLimitationAllowed(bandwidth));
                // Selecting a limitation that is not allowed is refused, and the station
                // limitation stays selected.
                model.SelectedLimitation = bandwidth;
                Assert.Same(stations, model.SelectedLimitation);

                // allowed by the test: every station count, the bandwidth limitation is chosen and saved
                interfaces.FeaturesValidator.AllowForTest(EnumTormeraFeatures.cAutoRipUnlimitedStations);
                model.Update();
                // After Update the values gain 10, 15 and int.MaxValue, and the configured 10
                // becomes the current value.
                Assert.Equal(new[] { 2, 5, 7, 10, 15, int.MaxValue }, stations.LimitValues);
                Assert.Equal(10, stations.CurrentLimit);
                Assert.True(logic.CheckFeatureIsLimitationAllowed(bandwidth));
                model.SelectedLimitation = bandwidth;
                var changed = new List<string>();
                bandwidth.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                bandwidth.CurrentLimit = 600;
                // Setting CurrentLimit raises PropertyChanged for it.
                Assert.Contains("CurrentLimit", changed);
                logic.UpdateLimits();
                // The 600 that was set is not what gets applied: the ripper receives 1024 kbps,
                // and the station limit is lifted to int.MaxValue.
                Assert.Equal(new[] { int.MaxValue, 1024 }, new[] { limits.Stations, limits.Kbps });
                var saved = new HostSettings(Path.Combine(test.Folder, "host.settings"));
                // The same values reach host.settings: the station limit off, the bandwidth limit
                // on, at 1024.
                Assert.Equal(new[] { "false", "true", "1024" }, new[] { saved["RadioLimitServers"], saved["RadioLimitBandwidth"], saved["RadioUserBandwidth"] });
            }
        }

        [Fact]
        public void BandwidthCheckStopsBelowTheStopThresholdAndStartsWhenTheStreamsKeepUp()
        {
            using (var test = new TestHost())
            {
                // thresholds of host.settings: stop below 80 %, start from 95 % of the nominal bitrate
                var threshold = new BandwidthThreshold(new HostInterfaces(test.Settings).Config.AutoRip.getRippingThresholdConfig());
                // With no bytes, no time and no streams the check answers shouldStart.
                Assert.Equal(BandwidthThreshold.eAction.shouldStart, threshold.CheckAction(0, 0, 0));
                threshold.LastTime = 0;     // the check timer stopped: the next check only sets the time base
                // 256 kbps nominal over 2 streams. Since LastTime is 0, this check only sets the
                // time base and answers shouldKeep.
                Assert.Equal(BandwidthThreshold.eAction.shouldKeep, threshold.CheckAction(256, 320000, 2));
                // Each call sets LastTime 10 s back. 256 kbps for 10 s is 32000 bytes/s × 10 =
                // 320000 bytes: that is 100 % and starts, 288000 is 90 % and keeps, and 160000 is
                // 50 % and stops.
                Func<long, BandwidthThreshold.eAction> tenSeconds = bytes =>
                {
                    threshold.LastTime = DateTime.UtcNow.Ticks - 10 * TimeSpan.TicksPerSecond;
                    return threshold.CheckAction(256, bytes, 2);
                };
                Assert.Equal(BandwidthThreshold.eAction.shouldStart, tenSeconds(320000));
                Assert.Equal(BandwidthThreshold.eAction.shouldKeep, tenSeconds(288000));
                Assert.Equal(BandwidthThreshold.eAction.shouldStop, tenSeconds(160000));
            }
        }

        [Fact]
        public void PriorityKillTakesTheLowestSettledJobOfTheRipper()
        {
            using (var test = new TestHost())
            {
                var ripper = new HostRipper(Path.Combine(test.Folder, "recordings"));
                var stops = new BlockingCollection<int[]>();
                // Stop reports arrive on another thread and are queued as stream id and code.
                ripper.Stopped += (streamId, code) => stops.Add(new[] { streamId, code });
                // Takes the next stop report and fails the test if none comes within 10 s.
                Func<int[]> stopped = () =>
                {
                    int[] stop;
                    Assert.True(stops.TryTake(out stop, 10000));
                    return stop;
                };
                var jobs = new List<IRippingWrapper>();
                // Each job wraps a downloading Row with its own stream address. Jobs are kept in
                // creation order: jobs[0] is 102, then 101, 301, 201 and 401.
                Func<int, eStreamType, bool, HostRippingJob> job = (streamId, type, favorite) =>
                {
                    var row = new Row { StreamId = streamId, StreamType = type, IsFavorite = favorite, IsDownloading = true };
                    var created = new HostRippingJob(ripper, row, "http://streams.example/" + streamId);
                    jobs.Add(created);
                    return created;
                };
                job(102, eStreamType.ICY_AAC, false);   // created, not delivering yet
                job(101, eStreamType.ICY_MP3, true).StartAutomatic();
                job(301, eStreamType.wma, false).StartAutomatic();
                job(201, eStreamType.ICY_MP3, false).StartManual(false);
                job(401, eStreamType.ICY_MP3, false).StartRecordingTimer();
                // Waits up to 100 × 50 ms = 5 s for the four started jobs, all but jobs[0], to
                // leave the just-started phase.
                for (int i = 0; i < 100 && jobs.Skip(1).Any(j => j.JustStarted); i++)
                {
                    Thread.Sleep(50);
                }

                var priorities = new RipPriorityManager();
                // At the top level the worst running job is 301, the automatic non-favourite. The
                // others are 101, automatic but a favourite, 201, manual, and 401, a timer job.
                Assert.Equal(301, priorities.GetWorstRunningItem(jobs, RipPriorityManager.MAXPRIO_LEVEL, false));
                jobs[2].Stop((int)eRecordingTimerStopCode.job_priority);
                // The row is marked as not downloading by the test, so the priority manager no
                // longer counts the stopped job.
                jobs[2].ServerItem.IsDownloading = false;
                Assert.Equal(new[] { 301, 107 }, stopped());
                // With the last argument true, no job qualifies and -1 comes back.
                Assert.Equal(-1, priorities.GetWorstRunningItem(jobs, RipPriorityManager.MAXPRIO_LEVEL, true));
                // For a wish hunting start, the remaining automatic job 101 is the one that would
                // yield.
                Assert.Equal(101, priorities.GetWorstRunningItem(jobs, priorities.GetStartLevelPriority(RipPriorityManager.ePriorityType.wishhunting, false, false), false));
                jobs[1].Stop((int)eRecorderStopCodes.stop_on_user_impulse);
                jobs[1].ServerItem.IsDownloading = false;
                // Once 101 is stopped, no job yields to wish hunting.
                Assert.Equal(-1, priorities.GetWorstRunningItem(jobs, priorities.GetStartLevelPriority(RipPriorityManager.ePriorityType.wishhunting, false, false), false));
                // A manual start with its last flag true can still take the place of the manual
                // job 201.
                Assert.Equal(201, priorities.GetWorstRunningItem(jobs, priorities.GetStartLevelPriority(RipPriorityManager.ePriorityType.manual, false, true), false));

                jobs[3].Stop((int)eRecorderStopCodes.stop_on_user_impulse);
                jobs[4].Stop((int)eRecorderStopCodes.stop_on_user_impulse);
                // Stop reports may arrive in any order, so the ids are sorted before the
                // comparison.
                Assert.Equal(new[] { 101, 201, 401 }, new[] { stopped(), stopped(), stopped() }.Select(s => s[0]).OrderBy(id => id));
            }
        }

        [Fact]
        public void RecordingTimerJobsAreSavedLoadedAndReportedMissedOrStopped()
        {
            using (var test = new TestHost())
            {
                HostAutoRipConfig config = new HostInterfaces(test.Settings).Config.AutoRip;
                var timer = new RTRecordingTimerBusinessLogic(config, null);
                DateTime now = DateTime.Now;
                // Job 11 ended an hour ago while still marked scheduled.
                timer.RecordingTimerDataModel.RecordingTimerList.Add(new RecordingTimerJob { StreamID = 11, StartDate = now.AddHours(-2), EndDate = now.AddHours(-1), RecordingStatus = eRecordingTimerStatus.scheduled, Comment = "Morning show" });
                // Job 12 started five minutes ago, is marked running, has a track and ends in an
                // hour.
                timer.RecordingTimerDataModel.RecordingTimerList.Add(new RecordingTimerJob { StreamID = 12, StartDate = now.AddMinutes(-5), EndDate = now.AddHours(1), RecordingStatus = eRecordingTimerStatus.running, TrackId = "12 a.mp3" });
                timer.SaveListToXML();
                // SaveListToXML writes recordingtimer.xml into the AutoRip local app data folder.
                Assert.True(File.Exists(config.getAutoRipLocalAppDataFolder() + "recordingtimer.xml"));

                var loaded = new RTRecordingTimerBusinessLogic(config, null);
                // Loading settles both jobs. The missed scheduled job becomes failed with
                // time_expired and is named in FailedJobsMessage. The running job becomes stopped
                // with stop code unknown and keeps its end date.
                loaded.LoadListFromXML();
                RecordingTimerJob missed = loaded.FindRecordingJob(11, eRecordingTimerStatus.failed);
                Assert.Equal(eRecordingTimerStopCode.time_expired, missed.StopCode);
                Assert.Contains("Morning show", loaded.RecordingTimerDataModel.FailedJobsMessage());
                RecordingTimerJob job = loaded.FindRecordingJob(12, eRecordingTimerStatus.stopped);
                Assert.Equal(eRecordingTimerStopCode.unknown, job.StopCode);
                Assert.Equal(now.AddHours(1), job.EndDate);

                // the ripper's stop codes reach a running job; a stopping job has finished
                var codes = new Dictionary<int, eRecordingTimerStopCode>
                {
                    { (int)eRecorderStopCodes.bad_connection, eRecordingTimerStopCode.connect_error },
                    { (int)eRecorderStopCodes.stop_on_user_impulse, eRecordingTimerStopCode.cancelled },
                    { (int)eRecordingTimerStopCode.job_priority, eRecordingTimerStopCode.unknown },
                };
                // RipperStopped maps the ripper's code for a running job: bad_connection gives
                // connect_error, stop_on_user_impulse gives cancelled and job_priority gives
                // unknown. The job ends as stopped each time.
                foreach (var code in codes)
                {
                    job.RecordingStatus = eRecordingTimerStatus.running;
                    loaded.RipperStopped(12, code.Key);
                    Assert.Equal(new object[] { eRecordingTimerStatus.stopped, code.Value }, new object[] { job.RecordingStatus, job.StopCode });
                }
                // A job that is already stopping counts as finished, even when the ripper reports
                // a user stop.
                job.RecordingStatus = eRecordingTimerStatus.stopping;
                loaded.RipperStopped(12, (int)eRecorderStopCodes.stop_on_user_impulse);
                Assert.Equal(eRecordingTimerStopCode.finished, job.StopCode);
                // A running job without a TrackId ends as failed instead of stopped.
                job.RecordingStatus = eRecordingTimerStatus.running;
                job.TrackId = null;
                loaded.RipperStopped(12, (int)eRecorderStopCodes.bad_connection);
                Assert.Equal(eRecordingTimerStatus.failed, job.RecordingStatus);
            }
        }
    }
}
