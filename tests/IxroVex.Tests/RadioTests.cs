/*
 * Checks the radio classes that RTBusinessLogic joins together. QueryBuilder must build the right
 * view-server URL for each navigation type and for mass recording, and the stations-count answer
 * is parsed. TrackInfoRetriever is checked for merging duplicate lookups and caching its answers.
 * The station restrictions model is checked for loading from and saving to the host config.
 * Recent, pinned and favourite stations are synced, and a second client reads them back after the
 * first host is stopped and the library reset.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IxroVex.AutoRipContext;
using IxroVex.TormeraSync;
using IxroVex.Utils;
using IxroVexHost;
using jData;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    // The radio classes that load without WPF, as RTBusinessLogic joins them to the host and the servers.
    public class RadioTests
    {
        /// <summary>
        /// Polls every 50 ms until the condition holds and fails the test after 10 seconds. The
        /// condition is checked before the first sleep, so one that already holds returns at once.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 10000, "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Builds a new, unstarted HostApp from the given settings each time, only to reach the
        /// radio restrictions config it exposes.
        /// </summary>
        private static IRadioStationsRestrictionsCfg Restrictions(HostSettings settings)
        {
            return new HostApp(settings).Interfaces.getTormeraConfig().getAutoRipConfig().getRadioStationsRestrictionsCfg();
        }

        [Fact]
        public void QueryBuilderBuildsTheViewServerUrlOfEachNavigation()
        {
            using (var test = new TestHost())
            {
                // the host's start has RTBusinessLogic give QueryBuilder the country, language, version, location and order
                var app = new HostApp(test.Settings);
                app.Start();
                // The builder keeps this model, so the changes made to it further down show up in
                // the URLs it builds afterwards.
                var restrictions = new RadioStationsRestrictionsDataModel(Restrictions(test.Settings));
                var builder = new QueryBuilder(restrictions);
                // Base of every expected URL: the best view server without its trailing slash,
                // followed by the 2012 path.
                string b = TormeraViewServers.BestServer.TrimEnd('/') + "/2012/";
                // The query part that every request shares. The favourites request below swaps
                // orderby=rank for orderby=none.
                const string common = "country=DE&tormera_kind=PC&tormera_version=1.0.0.0&orderby=rank&lang=en";
                // The query part that the simple view adds to browse requests. The mass recording
                // URL below replaces it with the advanced values.
                const string simple = "stream_grouping=0&stream_format=mp3,wma&stream_minq=128&recordability_min=0";

                Assert.Equal(b + "radio_view.php?context=/&" + common + "&" + simple, builder.BuildUrl(eRadioViewNavigationType.main, "/", null, false));
                Assert.Equal(b + "radio_view.php?context=/genre/Rock&" + common + "&" + simple, builder.BuildUrl(eRadioViewNavigationType.genre, "/genre/Rock", "/genre/Rock", false));
                // For a pinned category the full context is sent, not the relative "genre/Pop"
                // passed as the third argument.
                Assert.Equal(b + "radio_view.php?context=/country/DE/genre/Pop&" + common + "&" + simple, builder.BuildUrl(eRadioViewNavigationType.pinned, "/country/DE/genre/Pop", "genre/Pop", false));
                // Only the local view adds the host's latitude and longitude, placed between the
                // shared part and the restrictions.
                Assert.Equal(b + "radio_view.php?context=/local&" + common + "&latitude=52.52&longitude=13.40&" + simple, builder.BuildUrl(eRadioViewNavigationType.local, "/local", "local", false));
                // Search sends the text as query= instead of a context, with the space encoded as
                // "+".
                Assert.Equal(b + "radio_view.php?query=jazz+berlin&" + common + "&" + simple, builder.BuildUrl(eRadioViewNavigationType.search, "/", "jazz berlin", false));
                // The favourites request carries no context, uses no ordering and ends with the
                // limit passed in, here 3.
                Assert.Equal(b + "radio_view_from_favs.php?" + common.Replace("rank", "none") + "&" + simple + "&limit=3", builder.BuildRequestServersUrl(3, false, false));
                // The mirrors request carries only the stream id and the shared part, without any
                // restrictions.
                Assert.Equal(b + "radio_view_get_all_mirrors.php?streamId=101&" + common, builder.BuildStreamMirrorsUrl(101));
                // wish hunting asks for the station of an observed stream: an address with its own query part stays one value
                Assert.Equal(b + "radio_view_from_tc.php?url=http%3a%2f%2fstreams.example%2flive%3fid%3d7%26fmt%3dmp3&streamId=-1&" + common,
                    builder.BuildWishHuntingServerUrl("http://streams.example/live?id=7&fmt=mp3", -1));

                // advanced restrictions: per-format minimums, browse values or those for mass recording
                restrictions.SwitchToAdvancedView();
                restrictions.EnableAACBrowsing = true;
                restrictions.MinAACBrowsingBitrate = 64;
                restrictions.MultiStreamsFilter = eMultiStreams.all_streams;
                restrictions.MassRippingMinRecordability = 60;
                // With the last argument true the ripping endpoint is used. It sends
                // stream_grouping=1 for all_streams, separate mp3 and wma minimums, and the
                // recordability of 60 set for mass recording. No aac appears, because only aac
                // browsing was enabled.
                Assert.Equal(b + "radio_view_for_ripping.php?context=/genre/Rock&" + common + "&stream_grouping=1&stream_format=mp3,wma&mp3_minq=128&wma_minq=96&recordability_min=60",
                    builder.BuildUrl(eRadioViewNavigationType.genre, "/genre/Rock", "/genre/Rock", true));
                string count = builder.BuildStationsCountUrl(false);
                // The count URL follows the browse values instead. It asks for every format,
                // includes the aac minimum of 64 that browsing enabled, and sends recordability 0
                // rather than the ripping value of 60.
                Assert.Equal(b + "radio_view_stations_count.php?country=DE&stream_grouping=1&stream_format=all&mp3_minq=128&wma_minq=96&aac_minq=64&recordability_min=0", count);

                // what RTBusinessLogic shows as the counts of the settings dialog
                var counts = (StationsCount)new AutoRipServerListParser().ParseStationsCount(new AutoRipRemoteData().GetData(count));
                Assert.Equal(8, counts.TotalStationsCount);
                Assert.Equal(7, counts.FilterStationsCount);
                app.Stop();
            }
        }

        [Fact]
        public void TrackInfoRetrieverFindsTheAlbumOfARunningTrackOnce()
        {
            using (new TestHost())
            {
                // Completions arrive on another thread. The BlockingCollection lets the test wait
                // for them with a timeout, and userData is copied to an array inside the callback.
                var completed = new BlockingCollection<Tuple<TrackInfoRetriever.TrackInfo, object[]>>();
                var retriever = new TrackInfoRetriever((info, userData) => completed.Add(Tuple.Create(info, userData.Cast<object>().ToArray())));
                // RetrieveTrackInfo returns null while no answer is cached. The last argument is
                // user data that is handed back with the completion.
                Assert.Null(retriever.RetrieveTrackInfo("Nobody", "Unknown Song", 201));
                // The same track is asked for twice before any answer arrives. A single completion
                // carries both user data values, 101 and 401, in either order, so they are sorted
                // before the comparison.
                Assert.Null(retriever.RetrieveTrackInfo("Simon & Garfunkel", "The Boxer", 101));
                Assert.Null(retriever.RetrieveTrackInfo("Simon & Garfunkel", "The Boxer", 401));

                Tuple<TrackInfoRetriever.TrackInfo, object[]> found;
                Assert.True(completed.TryTake(out found, 10000));
                Assert.Equal("Bridge over Troubled Water", found.Item1.AlbumName);
                Assert.Equal(3, found.Item1.TrackNumber);
                Assert.Equal("http://ws.trackinfo.example/cover/cover_boxer.png", found.Item1.CoverUri);
                Assert.Equal(new object[] { 101, 401 }, found.Item2.OrderBy(id => id));
                // an unknown track completes nothing; a known one is answered from the cache
                Assert.Equal(0, completed.Count);
                // The cached answer is returned synchronously and is the very same TrackInfo
                // object that the completion delivered.
                Assert.Same(found.Item1, retriever.RetrieveTrackInfo("Simon & Garfunkel", "The Boxer", 601));
            }
        }

        [Fact]
        public void StationRestrictionsAreLoadedFromAndSavedToTheHostConfig()
        {
            using (var test = new TestHost())
            {
                // simple view: the minimum for every format follows the mp3 one (wma and aac: / 1.6, up to a listed bitrate)
                IRadioStationsRestrictionsCfg config = Restrictions(test.Settings);
                config.setMinMP3MassRippingBitrate(192);
                var restrictions = new RadioStationsRestrictionsDataModel(config);
                Assert.Equal(192, restrictions.MinMP3BrowsingBitrate);
                Assert.Equal(128, restrictions.MinWMABrowsingBitrate);
                Assert.Equal(128, restrictions.MinAACMassRippingBitrate);
                Assert.True(restrictions.EnableWMAMassRipping);
                Assert.False(restrictions.EnableAACBrowsing);

                restrictions.SwitchToAdvancedView();
                restrictions.EnableAACBrowsing = true;
                restrictions.MinAACBrowsingBitrate = 64;
                // SaveToConfig writes through the config into host.settings. This is shown by
                // building a fresh HostSettings over the same file.
                restrictions.SaveToConfig(config);

                // The reloaded model keeps the advanced view, aac browsing at 64 and the derived
                // wma 128. Aac mass recording stays off because only browsing was switched on.
                var reloaded = new RadioStationsRestrictionsDataModel(Restrictions(new HostSettings(test.Folder + "/host.settings")));
                Assert.Equal(RadioStationsRestrictionsDataModel.eRestrictType.advanced, reloaded.RestrictType);
                Assert.True(reloaded.EnableAACBrowsing);
                Assert.Equal(64, reloaded.MinAACBrowsingBitrate);
                Assert.Equal(128, reloaded.MinWMABrowsingBitrate);
                Assert.False(reloaded.EnableAACMassRipping);
            }
        }

        [Fact]
        public void RecentStationsComeNewestFirstAndFavoritesAndPinsReachASecondClient()
        {
            using (var test = new TestHost())
            {
                var app = new HostApp(test.Settings);
                app.Start();
                ISyncCollection<LRUStation> recent = TormeraSync.TormeraSync.Instance().LRUStations;
                // Stream 101 is added twice. Before each add the newest modification time on the
                // server is noted, and the loop waits until a newer one appears, so every add gets
                // its own, later timestamp.
                foreach (int stream in new[] { 101, 201, 301, 101 })
                {
                    double newest = test.StandIns.Storage.Items("testuser", "lrustations").Select(w => w.modified).DefaultIfEmpty(0).Max();
                    // StationId uses integer division: 101 gives 1, 201 gives 2 and 301 gives 3.
                    recent.Add(new LRUStation { StreamId = stream, StationId = stream / 100 });
                    WaitFor(() => test.StandIns.Storage.Items("testuser", "lrustations").Any(w => w.modified > newest));
                }
                // Newest first with one entry per stream: the second add of 101 puts it ahead of
                // 301 and 201.
                Assert.Equal(new[] { 101, 301, 201 }, recent.LastModifiedItems(3).Select(s => s.StreamId));
                // A limit of 2 keeps 101 and 301, which gives station ids 1 and 3.
                Assert.Equal(new[] { 1, 3 }, recent.LastModifiedItems(2).Select(s => s.StationId));

                var pinned = new PinnedCategory();
                // The navigation type is stored as an int. After the round trip it is compared as
                // raw numbers.
                pinned.content.Add(new BreadcrumbItem { TypeNumber = (int)eRadioViewNavigationType.country, text = "Germany", context = "/country/DE" });
                pinned.content.Add(new BreadcrumbItem { TypeNumber = (int)eRadioViewNavigationType.genre, text = "Pop", context = "/country/DE/genre/Pop", index = 1 });
                TormeraSync.TormeraSync.Instance().PinnedRadioCategories.Add(pinned);
                // a station added by hand keeps what the radio needs to play it without the directory
                var manual = new SynchronizedStation { StationId = 2000000000, UberId = 2000000000, FavouriteList = "Favourites", Name = "My Stream", Url = "http://streams.example/manual", Bitrate = "128", StreamType = "4", Country = "DE" };
                TormeraSync.TormeraSync.Instance().FavoriteStations.Add(manual);
                // The pinned category and the hand-added favourite must both be on the server
                // before this client stops, so the second client can read them.
                WaitFor(() => test.StandIns.Storage.Items("testuser", "pinnedradio").Count == 1 && test.StandIns.Storage.Items("testuser", "favourites").Any(w => w.payload.Contains("My Stream")));
                app.Stop();
                TestHost.ResetLibrary();

                // A separate sync cache makes the second client read everything from the server.
                test.Settings["SyncCachePath"] = "secondclient";
                app = new HostApp(test.Settings);
                app.Start();
                PinnedCategory seen = TormeraSync.TormeraSync.Instance().PinnedRadioCategories.ItemsFromList(string.Empty).Single();
                // The pinned category is compared as a whole first, and then its stored type
                // numbers are checked on their own.
                Assert.Equal(pinned, seen);
                Assert.Equal(new[] { 4, 3 }, seen.content.Select(c => c.TypeNumber));
                SynchronizedStation favorite = TormeraSync.TormeraSync.Instance().FavoriteStations.ItemsFromList("Favourites").Single();
                // Every field that the hand-added station carried reaches the second client
                // unchanged.
                Assert.Equal(new[] { "My Stream", "http://streams.example/manual", "128", "4", "DE" }, new[] { favorite.Name, favorite.Url, favorite.Bitrate, favorite.StreamType, favorite.Country });
                app.Stop();
            }
        }
    }
}
