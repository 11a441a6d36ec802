/*
 * Runs the host's real-time events end to end. A second login of the same account, the probe,
 * lists the server's subscriptions so the tests can see which stream nodes the events facade
 * holds. Event payloads arrive through the facade's events into BlockingCollections, and Take
 * reads them back. WaitFor polls conditions that settle asynchronously. The facade is reached
 * through its Instance in every test, so each test removes its handlers and unsubscribes its radio
 * nodes before it ends.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using IxroVex.TormeraEvents;
using IxroVex.Utils;
using IxroVexHost;
using JabberNetWrapper;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    // Real-time events against the Prosody of stubs/xmpp (test.sh starts it).
    public class EventsTests
    {
        /// <summary>
        /// Lets a test publish any XML text: args[0] is parsed in a separate document and imported
        /// deeply into doc, because XmlDocument refuses to append a node that belongs to another
        /// document. MusicOrganizerTests uses it too.
        /// </summary>
        internal class XmlPayload : PayloadBuilder
        {
            public override XmlElement BuildPayload(XmlDocument doc, params object[] args)
            {
                var parsed = new XmlDocument();
                parsed.LoadXml((string)args[0]);
                return (XmlElement)doc.ImportNode(parsed.DocumentElement, true);
            }
        }

        /// <summary>
        /// The facade's full JID is this bare JID plus "/" and the UUID setting.
        /// </summary>
        private static readonly string UserJid = Base32.Encode("testuser") + "@localhost";

        // A second device of the account: the same bare JID sees the facade's subscriptions.
        private static PubSubXmppConnection Probe()
        {
            // The login must succeed, or every later check on subscriptions would be meaningless.
            var probe = new PubSubXmppConnection("localhost", 0, null);
            Assert.True(probe.Login(Base32.Encode("testuser"), "testpass", "probe"));
            return probe;
        }

        private static string StreamNodes(PubSubXmppConnection probe, string fullJid)
        {
            // Joins the sorted stream node names of one full JID with spaces, so a whole set is
            // checked with one string. For example, subscriptions to /stream_102 and /stream_101
            // give "/stream_101 /stream_102", and none give "".
            return string.Join(" ", probe.GetAllSubscriptions().Where(s => s.Jid == fullJid && s.NodeName.StartsWith("/stream_")).Select(s => s.NodeName).OrderBy(n => n));
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            // Checks the condition every 100 ms and fails after 20 s; the condition may itself
            // block, as when it calls Take.
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 20000, "timed out");
                Thread.Sleep(100);
            }
        }

        private static XmlElement Take(BlockingCollection<XmlElement> events)
        {
            XmlElement payload;
            // Fails if no event comes within 10 s.
            Assert.True(events.TryTake(out payload, 10000));
            return payload;
        }

        [Fact]
        public void HostLogsInTheAccountAndRaisesStreamAndMusicCollectionEvents()
        {
            using (var test = new TestHost(2))     // the stations' tracks change every 2 s
            {
                var tracks = new BlockingCollection<XmlElement>();
                var music = new BlockingCollection<XmlElement>();
                // The delegates are kept in locals so the same instances can be removed from the
                // facade at the end.
                TormeraEventDelegate onTrack = tracks.Add, onMusic = music.Add;
                TormeraEventsFacade.Instance.RadioTrackChangedEvent += onTrack;
                TormeraEventsFacade.Instance.MusicCollectionChangedEvent += onMusic;
                var app = new HostApp(test.Settings);
                app.Start();
                PubSubXmppConnection probe = Probe();
                string facadeJid = UserJid + "/" + test.Settings["UUID"];

                TormeraEventsFacade.Instance.SubscribeStreams(new List<int> { 101, 102 });
                WaitFor(() => StreamNodes(probe, facadeJid) == "/stream_101 /stream_102");
                var changed = new HashSet<string>();     // the station stand-in's track changes
                // Each pass takes one track event. A repeated station makes Add false and the pass
                // ends without checking further, so events 101, 101, 102 stop the loop on the
                // third event.
                WaitFor(() => changed.Add(Take(tracks).InnerText) && changed.SetEquals(new[] { "101", "102" }));

                // The probe publishes on the account's user node; the facade must pass the payload
                // on unchanged, with its dev child and publisher_resource attribute.
                Assert.True(probe.PublishToNode("/user_" + Base32.Encode("testuser"), new XmlPayload(), "<mbs publisher_resource='probe'><dev>d1</dev><changes>tracks</changes></mbs>"));
                XmlElement change = Take(music);
                Assert.Equal("d1", change["dev"].InnerText);
                Assert.Equal("probe", change.GetAttribute("publisher_resource"));

                TormeraEventsFacade.Instance.UnsubscribeAllRadioNodes();
                // Unsubscribing must remove every stream node of the facade's JID from the server.
                WaitFor(() => StreamNodes(probe, facadeJid) == "");

                probe.Logout();
                app.Stop();
                TormeraEventsFacade.Instance.RadioTrackChangedEvent -= onTrack;
                TormeraEventsFacade.Instance.MusicCollectionChangedEvent -= onMusic;
            }
        }

        [Fact]
        public void AccountChangeLogsInAnonymouslyAndSubscribesTheStreamsAgain()
        {
            using (var test = new TestHost(2))     // the stations' tracks change every 2 s
            {
                var tracks = new BlockingCollection<XmlElement>();
                TormeraEventDelegate onTrack = tracks.Add;
                TormeraEventsFacade.Instance.RadioTrackChangedEvent += onTrack;
                var app = new HostApp(test.Settings);
                app.Start();
                PubSubXmppConnection probe = Probe();
                string facadeJid = UserJid + "/" + test.Settings["UUID"];
                TormeraEventsFacade.Instance.SubscribeStreams(new List<int> { 201 });
                WaitFor(() => StreamNodes(probe, facadeJid) == "/stream_201");

                app.Interfaces.Login.SwitchAccount(null, null, false);
                // After the account switch, the old account no longer lists any stream
                // subscription for the facade's JID.
                WaitFor(() => StreamNodes(probe, facadeJid) == "");
                // Drops the track events queued before the switch; TryTake without a timeout
                // returns at once when the collection is empty.
                while (tracks.TryTake(out XmlElement before))
                {
                }
                // A fresh change of station 201 still arrives, so the stream was subscribed again
                // under the new login.
                Assert.Equal("201", Take(tracks).InnerText);    // the station stand-in's next track change

                TormeraEventsFacade.Instance.UnsubscribeAllRadioNodes();
                probe.Logout();
                app.Stop();
                TormeraEventsFacade.Instance.RadioTrackChangedEvent -= onTrack;
            }
        }

        [Fact]
        public void AnotherClientsChangeReachesTheRunningClient()
        {
            using (var test = new TestHost())
            {
                var app = new HostApp(test.Settings);
                app.Start();
                TormeraSync.ISyncCollection<SynchronizedStation> favourites = TormeraSync.TormeraSync.Instance().FavoriteStations;
                PubSubXmppConnection probe = Probe();
                TormeraEventsFacade.Instance.SubscribeStreams(new List<int> { 104 });     // the facade is logged in once this shows
                WaitFor(() => StreamNodes(probe, UserJid + "/" + test.Settings["UUID"]) == "/stream_104");
                // Only the facade's login was needed here; the radio nodes are dropped before the
                // sync check.
                TormeraEventsFacade.Instance.UnsubscribeAllRadioNodes();

                // another device of the account adds a favourite
                var other = new TormeraSync.TormeraSync();
                // The second client gets its own cache folder under the test folder, ending with a
                // separator, so it doesn't share the running client's cache.
                string otherCache = Directory.CreateDirectory(Path.Combine(test.Folder, "other")).FullName + Path.DirectorySeparatorChar;
                other.Init(otherCache, new HostLogin(test.Settings), "other-device", null, null);
                other.FavoriteStations.Add(new SynchronizedStation { StationId = 5, UberId = 1005, FavouriteList = "Rock" });
                // the storage stand-in tells the account's running clients
                WaitFor(() => favourites.CountItemsInList("Rock") == 1);

                other.Cleanup();
                probe.Logout();
                app.Stop();
            }
        }
    }
}
