using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using IxroVex.Discography;
using IxroVex.SearchProposal;
using IxroVex.SimilarArtists;
using ManagedInterfaces;
using Xunit;

namespace IxroVex.Tests
{
    public class ArtistsTests
    {
        private const string AcDc = "66c662b6-6e2f-4930-8610-912e24c63ed1";

        /// <summary>
        /// Hands back the next completion the callback added, waiting at most 10000 ms (10 s), so a
        /// request that never finishes fails the test instead of hanging it.
        /// </summary>
        private static RunWorkerCompletedEventArgs Next(BlockingCollection<RunWorkerCompletedEventArgs> done)
        {
            RunWorkerCompletedEventArgs e;
            Assert.True(done.TryTake(out e, 10000));
            return e;
        }

        [Fact]
        public void BothRetrieversGiveSimilarArtistsThatSortBySimilarity()
        {
            using (new TestHost())
            {
                // The same expectations hold for both retriever implementations.
                foreach (SimilarArtistsRetrieverInterface retriever in new SimilarArtistsRetrieverInterface[] { new TormeraSimilarArtist(), new AudioScrobblerSimilarArtists() })
                {
                    List<SimilarArtistInterface> artists = retriever.Retrieve("AC/DC");
                    // The asserted order is the one SortSimilarArtistsBySimilarity gives, not the
                    // order Retrieve returns.
                    artists.Sort(new SortSimilarArtistsBySimilarity());
                    Assert.Equal(new[] { "Airbourne", "Rose Tattoo", "Motörhead", "Emerson, Lake & Palmer" }, artists.Select(a => a.Name));
                    Assert.Empty(retriever.Retrieve("Nobody"));
                }
            }
        }

        [Fact]
        public void DiscographyRequestParsesTheReleaseGroups()
        {
            using (var test = new TestHost())
            {
                var done = new BlockingCollection<RunWorkerCompletedEventArgs>();
                // A null completion callback is refused when the request is built.
                Assert.Throws<ArgumentNullException>(() => new AlbumsOfArtistRequest(test.Settings["ReleaseGroupsBaseUrl"], null));
                var request = new AlbumsOfArtistRequest(test.Settings["ReleaseGroupsBaseUrl"], (sender, e) => done.Add(e));

                request.GetAlbumsAsync(AcDc);
                var albums = (List<MusicReleaseGroup>)Next(done).Result;
                Assert.Equal(new[] { "High Voltage", "Back in Black", "Backtracks" }, albums.Select(a => a.Name));
                // Backtracks has no year in the reply, so its ReleaseYear is 0.
                Assert.Equal(new[] { 1976, 1980, 0 }, albums.Select(a => a.ReleaseYear));
                Assert.Equal("2ab9bba3-b6a7-3a1c-9f1e-6c4a1f2e7b3d", albums[1].MusicBrainzId);
                Assert.Equal("B00008BXJ4", albums[1].ASIN);
                Assert.Equal("http://artistcache.example/images/back-in-black.png", albums[1].UrlToCoverPicture);

                new AlbumsOfArtistRequest("http://unknown.example/", (sender, e) => done.Add(e)).GetAlbumsAsync(AcDc);
                // Reading Result of a RunWorkerCompletedEventArgs throws when Error is set, so
                // this also checks that an unreachable base URL ends without an error and with an
                // empty list.
                Assert.Empty((List<MusicReleaseGroup>)Next(done).Result);
            }
        }

        [Fact]
        public void CancelledDiscographyRequestLeavesItsSuccessorCancellable()
        {
            using (var test = new TestHost())
            {
                // a proxy that holds each request until the test closes its connection
                var proxy = new TcpListener(IPAddress.Loopback, 0);
                proxy.Start();
                // The listener only accepts connections and never replies, so each request waits
                // until its TcpClient is closed.
                WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)proxy.LocalEndpoint).Port + "/");
                var done = new BlockingCollection<RunWorkerCompletedEventArgs>();
                var request = new AlbumsOfArtistRequest(test.Settings["ReleaseGroupsBaseUrl"], (sender, e) => done.Add(e));

                request.GetAlbumsAsync(AcDc);
                TcpClient first = proxy.AcceptTcpClient();
                // A second GetAlbumsAsync is started while the first is still held by the proxy.
                request.GetAlbumsAsync(AcDc);
                TcpClient second = proxy.AcceptTcpClient();
                first.Close();
                // The first request completes as Cancelled once its connection drops, because the
                // second call replaced it.
                Assert.True(Next(done).Cancelled);
                // Cancel must still reach the second request after the first was cancelled, so its
                // completion is Cancelled too.
                request.Cancel();
                second.Close();
                Assert.True(Next(done).Cancelled);
                proxy.Stop();
            }
        }

        [Fact]
        public void YouTubeSuggestionsForTermsWithQuotesAccentsAndPlus()
        {
            using (var test = new TestHost())
            {
                var proposal = new YouTubeSearchProposal();
                Assert.Equal(new[] { "\"Weird Al\" Yankovic" }, proposal.GetResults("\"weird al\""));
                Assert.Equal(new[] { "Sigur Rós", "Sigur Rós Takk..." }, proposal.GetResults("sigur rós"));
                Assert.Equal(new[] { "Florence + the Machine" }, proposal.GetResults("Florence + the"));

                test.StandIns.Server.Stop();
                // Once the server is stopped, GetResults gives null, not an empty list.
                Assert.Null(proposal.GetResults("sigur"));
            }
        }
    }
}
