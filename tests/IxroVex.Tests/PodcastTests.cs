/*
 * Drives the podcasts component's view requests synchronously against a started HostApp and checks
 * the typed ResultSets they return. It then checks that the recorded-episodes store writes back
 * exactly the text it loaded. Last, favourite, recent and pinned podcasts written through
 * TormeraSync by one client must be read back by a second client. In that sync test the first host
 * is stopped and TestHost.ResetLibrary is called before the second host starts with its own
 * SyncCachePath, so the second client's view comes from the server's storage.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using IxroVexHost;
using jData;
using Podcast;
using TormeraSync = IxroVex.TormeraSync;
using Xunit;

namespace IxroVex.Tests
{
    // What of the podcasts component loads without WPF: its view requests and their answers, the
    // recorded-episodes store and its sync collections (the component itself stops at a WPF type under mono).
    public class PodcastTests
    {
        /// <summary>
        /// Calls DoWork directly on the calling thread with a throwaway BackgroundWorker instead of
        /// running the request asynchronously, so ResponseData is filled when it returns. Any Error
        /// the request recorded fails the test here, before the caller looks at the data.
        /// </summary>
        private static ResultSet Request(PodcastsRequest.UriParams uriParams)
        {
            var request = new PodcastsRequest(uriParams);
            request.DoWork(new BackgroundWorker(), new DoWorkEventArgs(null));
            Assert.Null(request.Error);
            return request.ResponseData;
        }

        [Fact]
        public void ViewRequestsOfTheComponentGetTypedResultSets()
        {
            using (var test = new TestHost())
            {
                // The host is started before any request is made and stopped at the end of the
                // test.
                var app = new HostApp(test.Settings);
                app.Start();

                ResultSet music = Request(new PodcastView("/", "music").RequestUriParams);
                Assert.Equal("Music", music.Title);
                Assert.Equal(new[] { "rock", "jazz" }, music.Data.Cast<Label>().Select(label => label.Target));

                // Assert.IsType both checks and casts: the rock category must answer with exactly
                // one item, a jData.Podcast, whose latest episode is 1012.
                jData.Podcast rock = Assert.IsType<jData.Podcast>(Request(new PodcastView("/music", "rock").RequestUriParams).Data.Single());
                Assert.Equal(1012, rock.latestEpisode.episodeId);

                var found = Request(new PodcastSearchView("GUITAR").RequestUriParams).Data.Cast<PodcastEpisodeSearchResult>();
                Assert.Equal(new[] { 1011, 1042 }, found.Select(episode => episode.episodeId));

                // Favourites are asked for by posting an array of podcast ids. The podcasts come
                // back in the posted order, 105 then 101, not sorted by id.
                var favorites = new PodcastsRequest.UriParams("2012/podcast_view_from_favs.php", "") { Post = "[105,101]" };
                Assert.Equal(new[] { 105, 101 }, Request(favorites).Data.Cast<jData.Podcast>().Select(podcast => podcast.podcastId));

                // The episodes of podcast 101 come back with 1012 ahead of 1011.
                var episodes = Request(new PodcastsRequest.UriParams("2012/podcast_episode_view.php", "podcastId=101")).Data.Cast<PodcastEpisode>();
                Assert.Equal(new[] { 1012, 1011 }, episodes.Select(episode => episode.episodeId));

                // the language filter (UpdateLanguageFilter) adds the secondary language to every request
                test.Settings["PodcastSecondaryLanguageActive"] = "true";
                // The changed setting is only read when the podcast config is passed again to the
                // static UpdatePodcastLanguageSettings. After that the same rock view answers with
                // two items instead of one.
                PodcastsRequest.UpdatePodcastLanguageSettings(app.Interfaces.Config.getPodcastConfig());
                Assert.Equal(2, Request(new PodcastView("/music", "rock").RequestUriParams).Data.Count);
                app.Stop();
            }
        }

        [Fact]
        public void RecordedEpisodesStoreReloadsWhatItSaved()
        {
            using (var test = new TestHost())
            {
                // Each entry of the saved text pairs a one-element array with a list of ids. The
                // same text is expected back unchanged after the save.
                string path = Path.Combine(test.Folder, "RecordedEpisodes.txt");
                File.WriteAllText(path, "[[[101],[1011,1012]],[[104],[1041]]]");
                // Initialize may run only once: the second call with the same path throws
                // InvalidOperationException.
                PodcastRecordedEpisodes.Initialize(path);
                Assert.Throws<InvalidOperationException>(() => PodcastRecordedEpisodes.Initialize(path));

                PodcastRecordedEpisodes.Instance.Load();
                // The file is deleted before Save, so the assertion can only pass if Save writes
                // the file again from the state that Load read.
                File.Delete(path);
                PodcastRecordedEpisodes.Instance.Save();
                Assert.Equal("[[[101],[1011,1012]],[[104],[1041]]]", File.ReadAllText(path));
            }
        }

        [Fact]
        public void FavouriteRecentAndPinnedPodcastsReachASecondClient()
        {
            using (var test = new TestHost())
            {
                var first = new HostApp(test.Settings);
                first.Start();
                // TormeraSync.Instance() is fetched after Start. Its collections reach the server
                // storage in the background, which is why the test polls with SyncTests.WaitFor
                // instead of asserting at once.
                TormeraSync.TormeraSync sync = TormeraSync.TormeraSync.Instance();
                var favorites = new[] { new TormeraSync.FavoritePodcast { podcastId = 101 }, new TormeraSync.FavoritePodcast { podcastId = 104 } };
                sync.FavoritePodcasts.Add(favorites);
                sync.LRUPodcasts.Add(new TormeraSync.LRUPodcast { podcastId = 103 });
                var music = new TormeraSync.BreadcrumbItem { TypeNumber = 3, text = "Music", context = "/music", index = 1 };
                // The pinned category holds an empty BreadcrumbItem followed by the music item.
                // Only the last entry is compared after the round trip.
                sync.PinnedPodcastCategories.Add(new TormeraSync.PinnedCategory { content = { new TormeraSync.BreadcrumbItem(), music } });
                // the stored favourites in their order on the server, "+" for auto-subscribed
                Func<string> stored = () => string.Join(",", test.StandIns.Storage.Items("testuser", "podcasts")
                    .OrderBy(wbo => wbo.sortindex).Select(wbo => wbo.id + (wbo.payload.Contains("true") ? "+" : "")));
                // The server storage is read per user and per collection name. The favourites and
                // the single recent and pinned entries must all be on the server before the first
                // client changes anything.
                SyncTests.WaitFor(() => stored() == "101,104" && test.StandIns.Storage.Items("testuser", "lrupodcasts").Count == 1
                    && test.StandIns.Storage.Items("testuser", "pinnedpodcasts").Count == 1);
                favorites[1].IsAutoSubscribed = true;
                // Modified is called after the flag is set so that the collection syncs the
                // changed item. The stored order then reads "101,104+".
                sync.FavoritePodcasts.Modified(favorites[1]);
                SyncTests.WaitFor(() => stored() == "101,104+");
                // Moves the item at index 1 to index 0 in the list named by the empty string. The
                // server's sortindex order then becomes 104 before 101.
                sync.FavoritePodcasts.MoveItem(1, 0, string.Empty);
                SyncTests.WaitFor(() => stored() == "104+,101");
                first.Stop();
                TestHost.ResetLibrary();

                // With a different SyncCachePath the second client has no local cache from the
                // first, so all it reads must come from the server storage.
                test.Settings["SyncCachePath"] = "secondclient";
                var second = new HostApp(test.Settings);
                second.Start();
                sync = TormeraSync.TormeraSync.Instance();
                // The order set by MoveItem and the auto-subscribed flag both survive the round
                // trip.
                Assert.Equal(new[] { 104, 101 }, sync.FavoritePodcasts.ItemsFromList(string.Empty).Select(favorite => favorite.podcastId));
                Assert.True(sync.FavoritePodcasts.ItemsFromList(string.Empty).First().IsAutoSubscribed);
                Assert.Equal(103, sync.LRUPodcasts.ItemsFromList(string.Empty).Single().podcastId);
                Assert.Equal(music, sync.PinnedPodcastCategories.ItemsFromList(string.Empty).Single().content.Last());
                second.Stop();
            }
        }
    }
}
