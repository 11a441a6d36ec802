using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using IxroVexHost;
using JabberNetWrapper;
using ManagedInterfaces;
using MOP;
using Xunit;

namespace IxroVex.Tests
{
    public class MusicOrganizerTests
    {
        private static HostApp Start(TestHost test)
        {
            var app = new HostApp(test.Settings);
            app.Start();
            return app;
        }

        private static int Live(TestHost test, string collection)
        {
            return test.StandIns.Storage.Items("testuser", collection).Count(w => w.sortindex >= 0);
        }

        [Fact]
        public void PlaylistsMadeThroughTheHostComeBackToASecondClientOfTheSameAccount()
        {
            using (var test = new TestHost())
            {
                HostApp first = Start(test);
                string id = first.MusicOrganizer.PlaylistsSync.AddNew("Road trip", new List<PlaylistEntry> { new PlaylistEntry(), new PlaylistEntry() });
                first.MusicOrganizer.LastPlaylistSync.Add(new List<LastPlaylistEntry> { new LastPlaylistEntry(), new LastPlaylistEntry() });
                // TestHost.WaitFor returns a bool here, so it is asserted: one playlist, its two
                // entries and two last-playlist entries must reach storage before the first client
                // stops.
                Assert.True(TestHost.WaitFor(() => Live(test, "playlists") == 1 && Live(test, "playlistentries") == 2 && Live(test, "lastplaylistentries") == 2));
                first.Stop();
                TestHost.ResetLibrary();

                // A different cache path makes the second client start without the first one's
                // local copy, so what it reads must come from storage.
                test.Settings["SyncCachePath"] = "secondclient";
                HostApp second = Start(test);
                PlaylistDescription playlist = second.MusicOrganizer.PlaylistsSync.Refresh().Single();
                // The playlist keeps its name and the UUID that AddNew returned.
                Assert.Equal(new[] { "Road trip", id }, new[] { playlist.Name, playlist.GetUUID() });
                Assert.Equal(2, second.MusicOrganizer.PlaylistsSync.GetTrackList(id).Count());
                Assert.Equal(2, second.MusicOrganizer.LastPlaylistSync.Refresh().Count());
                second.Stop();
            }
        }

        [Fact]
        public void AccountSwitchReachesTheHostsPlaylistNotifiers()
        {
            using (var test = new TestHost())
            {
                // An empty user name starts the host without an account, so the playlists are made
                // before the switch.
                test.Settings["Username"] = string.Empty;
                HostApp app = Start(test);
                app.MusicOrganizer.PlaylistsSync.AddNew("Mine", new List<PlaylistEntry> { new PlaylistEntry() });
                app.MusicOrganizer.LastPlaylistSync.Add(new List<LastPlaylistEntry> { new LastPlaylistEntry() });

                app.Interfaces.Login.SwitchAccount("testuser", "testpass", true);
                string[] expected = { "playlists of the new account: 1 playlists", "last playlist of the new account: 1 entries",
                    "playlists refreshed: 1 playlists", "last playlist refreshed: 1 entries" };
                // Each expected notice must appear, and on failure the message lists every notice
                // that did arrive.
                Assert.True(TestHost.WaitFor(() => expected.All(app.MusicOrganizer.Notices.Contains)), string.Join("; ", app.MusicOrganizer.Notices));
                app.Stop();
            }
        }

        [Fact]
        public void ChangesPublishedOnTheUsersNodeReachTheHostsNotifiers()
        {
            using (var test = new TestHost())
            {
                HostApp app = Start(test);
                var device = new PubSubXmppConnection("localhost", 0);
                Assert.True(device.Login("orsxg5dvonsxe", "testpass", "mbs-device"));
                Action<string> publish = xml => Assert.True(device.PublishToNode("/user_orsxg5dvonsxe", new EventsTests.XmlPayload(), xml));
                const string anywhere = "Anywhere information changed";

                // until the host's events connection listens
                for (int i = 0; i < 20 && !TestHost.WaitFor(() => app.MusicOrganizer.Notices.Contains(anywhere), 1); i++)
                {
                    publish("<sync><collectionid>anywhere</collectionid></sync>");
                }
                publish("<sync><collectionid>favourites</collectionid></sync>");
                publish("<mbs publisher_resource='pc-1'><dev>DEV42</dev><changes/></mbs>");
                // Only this publication, which has non-empty changes, is expected to produce the
                // music collection notice.
                publish("<mbs publisher_resource='pc-1'><dev>DEV42</dev><changes>added:3</changes></mbs>");
                string changed = "music collection of device DEV42 changed: added:3 (from pc-1)";
                Assert.True(TestHost.WaitFor(() => app.MusicOrganizer.Notices.Contains(changed)));
                // Distinct merges the repeated anywhere notices. The exact result shows that the
                // favourites sync and the empty changes publication add no notice.
                Assert.Equal(new[] { anywhere, changed }, app.MusicOrganizer.Notices.Distinct());
                device.Logout();
                app.Stop();
            }
        }

        // The organizer's rows and the mini player's items are ItemDisplayData (WPF).
        [WpfFact]
        public void OnlyAnItemOfReviewedQualityShowsAsReviewed()
        {
            var rows = new UVItemListViewModel();
            // A default UVItem is not reviewed; only Quality set to Reviewed makes IsReviewed
            // true.
            Assert.False(rows.add(new UVItem()).IsReviewed);
            Assert.True(rows.add(new UVItem { Quality = QualityTypes.Reviewed }).IsReviewed);
            var item = new MiniPlayerItem();
            item.Quality = QualityTypes.Reviewed;
            Assert.True(item.IsReviewed);
        }

        [Fact]
        public void FilterRadioButtonsSetTheirFilter()
        {
            var filters = new MoFiltersViewModel();
            var changed = new List<string>();
            filters.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // The defaults are all audio and video, not hidden only, and media only.
            Assert.True(filters.ShowAudioVideoAllOption && filters.ShowNotHiddenOnlyOption && filters.ShowMediaOnlyOption);

            filters.ShowVideoOnlyOption = true;
            filters.ShowAudioOnlyOption = false;
            filters.ShowHiddenAllOption = true;
            filters.ShowMediaOnlyOption = true;
            // Choosing video only changes the type, and the false set on ShowAudioOnlyOption that
            // follows doesn't undo it.
            Assert.Equal(EShowAudioVideoType.ShowVideoOnly, filters.ShowAudioVideoType);
            Assert.False(filters.ShowAudioVideoAllOption || filters.ShowAudioOnlyOption || filters.ShowNotHiddenOnlyOption);
            Assert.Equal(EShowHiddenType.ShowAll, filters.ShowHidden);
            // The exact list holds eight names; no name of the media group appears, so setting the
            // already true ShowMediaOnlyOption raises nothing.
            Assert.Equal(new[] { "ShowAudioVideoType", "ShowAudioVideoAllOption", "ShowAudioOnlyOption", "ShowVideoOnlyOption",
                "ShowNonAudioVideoOnlyOption", "ShowHidden", "ShowHiddenAllOption", "ShowNotHiddenOnlyOption" }, changed);
        }
    }
}
