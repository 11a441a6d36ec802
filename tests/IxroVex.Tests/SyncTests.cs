/*
 * Tests syncing of favourite stations and last-playlist entries through the TormeraSync singleton
 * against the storage server of a TestHost. The server holds objects per user and collection, and
 * the tests treat a sortindex of -1 as a removed object and 0 or more as a live one. Coverage
 * includes a second client, removal and renaming, retries after 503 refusals, inserting while a
 * removal waits, an account switch, failed authentication, reloading from the cache file and the
 * Anywhere file server. Because the collections are singletons, a test that starts a second
 * HostApp stops the first one and calls ResetLibrary in between. The WaitFor here pumps the
 * dispatcher rather than just sleeping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Threading;
using BelsaTra.Utils;
using IxroVex.TormeraSync.Engine;
using IxroVexHost;
using ManagedInterfaces;
using StandInServers;
using Xunit;

namespace IxroVex.Tests
{
    public class SyncTests
    {
        private static TormeraSync.TormeraSync Sync
        {
            get { return TormeraSync.TormeraSync.Instance(); }
        }

        private static SynchronizedStation Station(int id, string list)
        {
            // UberId is always the station id plus 1000, so Station(1, "Rock") has UberId 1001.
            return new SynchronizedStation { StationId = id, UberId = id + 1000, FavouriteList = list };
        }

        private static WeaveBasicObject Stored(TestHost test, string user, int id, string list)
        {
            // Rebuilds the server id of a station object, for example "1-1001-" followed by the
            // MD5 of "Rock". Because the list name is part of the id, renaming a list yields a new
            // object, while the old one stays on the server marked -1. Returns null if no such
            // object exists.
            string wboId = id + "-" + (id + 1000) + "-" + GenUtils.CalculateMD5Hash(list);
            return test.StandIns.Storage.Items(user, "favourites").FirstOrDefault(w => w.id == wboId);
        }

        private static bool IsLive(TestHost test, string user, int id, string list)
        {
            WeaveBasicObject wbo = Stored(test, user, id, list);
            return wbo != null && wbo.sortindex >= 0;
        }

        // Runs the UI thread's queue until the condition holds (at most 10 s).
        internal static void WaitFor(Func<bool> condition)
        {
            // Runs up to 200 rounds, about 10 s plus the time the rounds take. In each round, a
            // Background-priority callback ends the frame only after the higher-priority items
            // already queued have run, so each round drains pending dispatcher work before
            // sleeping 50 ms.
            for (int i = 0; i < 200 && !condition(); i++)
            {
                var frame = new DispatcherFrame();
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
                Dispatcher.PushFrame(frame);
                Thread.Sleep(50);
            }
            Assert.True(condition());
        }

        private static HostApp Start(TestHost test)
        {
            var app = new HostApp(test.Settings);
            app.Start();
            return app;
        }

        [Fact]
        public void AddedStationIsSeenByASecondClientOfTheSameAccount()
        {
            using (var test = new TestHost())
            {
                HostApp first = Start(test);
                Sync.FavoriteStations.Add(Station(1, "Rock"));
                WaitFor(() => IsLive(test, "testuser", 1, "Rock"));
                first.Stop();
                // Between the two apps the library is reset, and a different cache path keeps the
                // second client from reading the first one's cache, so the station can only come
                // from the server.
                TestHost.ResetLibrary();

                test.Settings["SyncCachePath"] = "secondclient";
                HostApp second = Start(test);
                Assert.Contains(Station(1, "Rock"), Sync.FavoriteStations.ItemsFromList("Rock"));
                second.Stop();
            }
        }

        [Fact]
        public void RemovalAndListRenameReachTheServer()
        {
            using (var test = new TestHost())
            {
                HostApp app = Start(test);
                TormeraSync.ISyncCollection<SynchronizedStation> favourites = Sync.FavoriteStations;
                favourites.Add(new[] { Station(1, "Rock"), Station(2, "Rock") });
                WaitFor(() => IsLive(test, "testuser", 1, "Rock") && IsLive(test, "testuser", 2, "Rock"));

                // A removal must show up on the server as sortindex -1, not as a deleted object.
                favourites.Remove(Station(1, "Rock"));
                WaitFor(() => Stored(test, "testuser", 1, "Rock").sortindex == -1);

                // Renaming must upload station 2 under the id for "Jazz" and mark its "Rock" id as
                // removed.
                favourites.RenameList("Rock", "Jazz");
                WaitFor(() => IsLive(test, "testuser", 2, "Jazz") && Stored(test, "testuser", 2, "Rock").sortindex == -1);

                // unknown list names change nothing
                favourites.RenameList("Pop", "Blues");
                favourites.DeleteList("Pop");
                Assert.Equal(0, favourites.CountItemsInList("Pop"));
                // (where WPF is present, the radio tab has given the new account its active list)
                Assert.Equal(new[] { "Jazz" }, favourites.Items().Keys.Where(list => list != test.Settings["RadioActiveFavoriteList"]));
                Assert.Equal(1, favourites.CountItemsInList("Jazz"));
                app.Stop();
            }
        }

        // The storage server, refusing the program's uploads (POSTs naming its UUID) while it is busy.
        private sealed class BusyStorage
        {
            /// <summary>
            /// Busy is set on the test thread and read on the thread that handles requests. Refused
            /// is raised with Interlocked and read by WaitFor.
            /// </summary>
            public volatile bool Busy;
            public int Refused;

            public BusyStorage(TestHost test)
            {
                test.StandIns.Server.AddHost(StorageServer.Host, request =>
                {
                    // Only POSTs whose event-resource header equals this client's UUID are refused
                    // with 503. Every other request goes on to the normal storage handler.
                    if (Busy && request.Method == "POST" && request.Headers["X-TORMERA-EVENT-RESOURCE"] == test.Settings["UUID"])
                    {
                        Interlocked.Increment(ref Refused);
                        return Response.Text(503, "\"busy\"");
                    }
                    return test.StandIns.Storage.Handle(request);
                });
            }
        }

        [Fact]
        public void StationChangesMadeWhileTheServerRefusesUploadsReachItLater()
        {
            using (var test = new TestHost())
            {
                var storage = new BusyStorage(test);
                HostApp app = Start(test);
                TormeraSync.ISyncCollection<SynchronizedStation> favourites = Sync.FavoriteStations;
                favourites.Add(Station(1, "Rock"));
                WaitFor(() => IsLive(test, "testuser", 1, "Rock"));

                // With Busy set, station 2's upload is refused, and Synchronize provokes a second
                // refusal.
                storage.Busy = true;
                favourites.Add(Station(2, "Rock"));
                WaitFor(() => storage.Refused >= 1);
                favourites.Synchronize();
                WaitFor(() => storage.Refused >= 2);
                Thread.Sleep(500); // the client takes the refusal in
                // uploads now wait for the retry, which takes the station's new name along
                SynchronizedStation renamed = Station(1, "Rock");
                renamed.Name = "Rock FM";
                favourites.Add(new[] { renamed });
                // Once uploads are accepted again, the retry must carry station 2 and the new name
                // of station 1. That station's id does not change, because the name is not part of
                // it.
                storage.Busy = false;
                WaitFor(() => IsLive(test, "testuser", 2, "Rock") && Stored(test, "testuser", 1, "Rock").payload.Contains("Rock FM"));
                app.Stop();
            }
        }

        // Another device of the account stores an entry of the last playlist.
        private static void AddFromAnotherDevice(HostApp app, LastPlaylistEntry entry)
        {
            // Writes the entry straight into the account's lastplaylistentries collection on the
            // server, under a random GUID with sortindex 100. The local collection only learns of
            // it through a sync. Here it runs before Start, so the first load already includes it.
            new TormeraCloudComunicator(app.Interfaces.Login.getCurrentAccount(), TormeraSync.eCollection.lastplaylistentries).UpdateWBO(new List<WeaveBasicObject>
            {
                new WeaveBasicObject(Guid.NewGuid().ToString(), fastJSON.JSON.Instance.ToJSON(entry, false)) { sortindex = 100 }
            });
        }

        [Fact]
        public void EntryInsertedAtTheEndOfTheLastPlaylistWhileARemovalWaitsForTheServer()
        {
            using (var test = new TestHost())
            {
                var storage = new BusyStorage(test);
                var app = new HostApp(test.Settings);
                var played = new LastPlaylistEntry();
                AddFromAnotherDevice(app, played);
                app.Start();
                TormeraSync.ISyncCollection<LastPlaylistEntry> lastPlaylist = Sync.LastPlaylistEntries;
                storage.Busy = true;
                // The removal of the only entry is refused while the server is busy, so it stays
                // pending.
                lastPlaylist.Remove(lastPlaylist.ItemsFromList(string.Empty).Single());
                WaitFor(() => storage.Refused >= 1);

                // an entry played before comes in while the removal waits: the list holds it and the removed one
                AddFromAnotherDevice(app, new LastPlaylistEntry { CreationTime = played.CreationTime.AddHours(-1) });
                // After the sync, exactly one entry is expected: the older one that came in. The
                // removed one must stay out.
                lastPlaylist.Synchronize();
                WaitFor(() => lastPlaylist.ItemsFromList(string.Empty).Count() == 1);

                // Index 1 is the end of the one-item list. Once the server accepts uploads again,
                // it must hold exactly two live entries.
                lastPlaylist.Insert(new[] { new LastPlaylistEntry() }, 1);
                storage.Busy = false;
                lastPlaylist.Synchronize();
                WaitFor(() => test.StandIns.Storage.Items("testuser", "lastplaylistentries").Count(w => w.sortindex >= 0) == 2);
                app.Stop();
            }
        }

        [Fact]
        public void AccountSwitchResyncsAndDropsTheAnonymousServerData()
        {
            using (var test = new TestHost())
            {
                test.Settings["Username"] = string.Empty;
                string anonymous = test.Settings["AnonymousUsername"];
                HostApp app = Start(test);
                Sync.FavoriteStations.Add(Station(1, "Rock"));
                WaitFor(() => IsLive(test, anonymous, 1, "Rock"));

                // The UI service must show at once and later hide. By then the anonymous user's
                // favourites are gone from the server, and the station is live under testuser.
                app.Interfaces.Login.SwitchAccount("testuser", "testpass", true);
                Assert.True(app.Sync.UiService.IsShowing);
                WaitFor(() => !app.Sync.UiService.IsShowing);
                Assert.Empty(test.StandIns.Storage.Items(anonymous, "favourites"));
                WaitFor(() => IsLive(test, "testuser", 1, "Rock"));
                Assert.Contains(Station(1, "Rock"), Sync.FavoriteStations.ItemsFromList("Rock"));
                app.Stop();
            }
        }

        [Fact]
        public void UnauthorizedStorageRequestCallsOnAuthenticationFailed()
        {
            using (var test = new TestHost())
            {
                // With a wrong password the storage requests are rejected, which must raise the
                // login interface's failure count.
                test.Settings["Password"] = "wrong";
                HostApp app = Start(test);
                WaitFor(() => app.Interfaces.Login.AuthenticationFailures > 0);
                app.Stop();
            }
        }

        [Fact]
        public void CacheFileReloadsTheCollectionsWithoutTheServer()
        {
            using (var test = new TestHost())
            {
                HostApp online = Start(test);
                Sync.FavoriteStations.Add(Station(1, "Rock"));
                WaitFor(() => IsLive(test, "testuser", 1, "Rock"));
                online.Stop();
                TestHost.ResetLibrary();

                // This base URL is unreachable, so the station can only come from the cache file
                // written by the first run on the same settings.
                test.Settings["SyncBaseUrl"] = "http://offline.example/1.0/";
                HostApp offline = Start(test);
                Assert.Contains(Station(1, "Rock"), Sync.FavoriteStations.ItemsFromList("Rock"));
                offline.Stop();
            }
        }

        private static string Fetch(string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Proxy = null;
            request.Timeout = 5000;
            using (WebResponse response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        [Fact]
        public void AnywhereServerServesOnlyFilesSharedForTheTransfer()
        {
            using (var test = new TestHost())
            {
                HostApp app = Start(test);
                string track = Path.Combine(test.Folder, "track.mp3");
                File.WriteAllText(track, "track data");
                app.Sync.Shares.Share("share1", "conn1", 7, track);
                // Takes only the port from the address the Anywhere server reports, and sends
                // requests to 127.0.0.1.
                string server = "http://127.0.0.1:" + new Uri(app.Sync.Anywhere.GetLocalHTTPServer()).Port + "/";

                // A file is served only when fileid, shareid and connectionid all match the Share
                // call (7, share1, conn1). A different file id or a plain path gives an empty
                // body.
                Assert.Equal("track data", Fetch(server + "?fileid=7&shareid=share1&connectionid=conn1"));
                Assert.Equal(string.Empty, Fetch(server + "?fileid=8&shareid=share1&connectionid=conn1"));
                Assert.Equal(string.Empty, Fetch(server + "track.mp3"));
                app.Stop();
            }
        }
    }
}
