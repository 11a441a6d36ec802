/*
 * Exercises host services end to end against the servers a TestHost provides: how a view server is
 * chosen and when discovery is skipped, the lifecycle of a usage-event session, the dispatcher
 * watchdog, the country lookup, taking a token from a login redirect, and mapping accounts to ids.
 * Each test builds its TestHost in a using block so that its settings and servers go away
 * afterwards. Most tests also start a HostApp on those settings and stop it before leaving. The
 * helpers either poll a condition from the test thread or pump the WPF dispatcher for a fixed
 * time. SignInToFacebook does the browser's part, so the token tests need no UI.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using FbLogin;
using IxroVex.Utils;
using IxroVexHost;
using StandInServers;
using Xunit;

namespace IxroVex.Tests
{
    public class ServicesTests
    {
        /// <summary>
        /// Polls every 20 ms for at most 500 rounds, about 10 s plus the cost of the checks. It
        /// then asserts the condition once more, so a timeout fails the test instead of passing
        /// silently. The test thread is blocked the whole time, so this only suits conditions that
        /// other threads bring about, not work queued on this thread's dispatcher.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 500 && !condition(); i++)
            {
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// Pumps the current thread's dispatcher for the given time. The timer's first tick clears
        /// frame.Continue, which makes PushFrame return. Stopping the timer afterwards keeps it
        /// from firing again inside a later frame.
        /// </summary>
        private static void RunDispatcher(int millis)
        {
            var frame = new DispatcherFrame();
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(millis) };
            timer.Tick += (s, e) => frame.Continue = false;
            timer.Start();
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        // The embedded browser's part: log in on the dialog's form and stop at the redirect.
        private static string SignInToFacebook(string email, string password)
        {
            var request = (HttpWebRequest)WebRequest.Create(new FbConnect().FbLoginUrl);
            request.Method = "POST";
            // With redirects left unfollowed, the 3xx answer itself comes back, and its Location
            // header is the URL that ContainsAccessToken inspects.
            request.AllowAutoRedirect = false;
            byte[] form = Encoding.UTF8.GetBytes("email=" + Uri.EscapeDataString(email) + "&pass=" + password);
            using (Stream body = request.GetRequestStream())
            {
                body.Write(form, 0, form.Length);
            }
            using (WebResponse response = request.GetResponse())
            {
                return response.Headers["Location"];
            }
        }

        /// <summary>
        /// Yields a whole header line rather than just a value, which is the form the FbMapper
        /// calls below take. For example, login "anna" and password "pw" put the Base64 of
        /// "anna:pw" after "Basic ".
        /// </summary>
        private static string Basic(string login, string password)
        {
            return "Authorization: Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(login + ":" + password));
        }

        [Fact]
        public void BestViewServerIsChosenFromTheMeasuredListAndDiscoveryIsSkippedWithin24Hours()
        {
            using (var test = new TestHost())
            {
                // With no discovery time stored, start-up is expected to measure the servers. It
                // should pick view2 and write a list file of three lines.
                test.Settings["ViewServersDiscoveryTime"] = string.Empty;
                var app = new HostApp(test.Settings);
                app.Start();
                WaitFor(() => test.Settings["DefaultViewServer"] != "http://view1.example/");
                Assert.Equal("http://view2.example/", TormeraViewServers.BestServer);
                Assert.Equal(3, File.ReadAllLines(test.Settings.GetPath("ViewServersPath")).Length);
                app.Stop();
            }
            using (var test = new TestHost())
            {
                // A time 23 hours back lies inside the 24-hour window. The "o" format with the
                // invariant culture keeps the stored text independent of the machine's locale. The
                // hand-written list must be used as it stands, so view3 (0.4) wins over view1
                // (1.0), and the file must stay byte for byte unchanged.
                test.Settings["ViewServersDiscoveryTime"] = DateTime.Now.AddHours(-23).ToString("o", CultureInfo.InvariantCulture);
                string list = "http://view1.example/ 1.0\nhttp://view3.example/ 0.4\n";
                File.WriteAllText(test.Settings.GetPath("ViewServersPath"), list);
                var app = new HostApp(test.Settings);
                app.Start();
                WaitFor(() => test.Settings["DefaultViewServer"] != "http://view1.example/");
                Assert.Equal("http://view3.example/", TormeraViewServers.BestServer);
                Assert.Equal(list, File.ReadAllText(test.Settings.GetPath("ViewServersPath")));
                app.Stop();
            }
        }

        [Fact]
        public void TelemetrySessionOpensTakesAnEventWithItsParametersEndsAndOpensAgain()
        {
            using (var test = new TestHost())
            {
                var app = new HostApp(test.Settings);
                app.Start();
                // SessionId stays empty until the usage-event server has opened a session. After
                // that, the server's record of the session shows the parameters it was started
                // with.
                WaitFor(() => UserDataEvents.SessionId != string.Empty);
                UsageSession session = test.StandIns.UsageEvents.GetSession(UserDataEvents.SessionId);
                Assert.Equal("6f1c2d3e4a5b4c6d8e9f0a1b2c3d4e5f", session.StartParameters["machine_id"]);
                Assert.Equal("1.0.0.0", session.StartParameters["tormera_version"]);

                // The event name is built from the episode number, "podcast/12/play". The second
                // argument arrives as the podcastId parameter. The event reaches the server
                // asynchronously, hence the wait.
                UserDataEvents.PodcastEpisodePlay(12, 34, "http://podcasts.example/e12.mp3");
                WaitFor(() => session.Find("podcast/12/play") != null);
                Assert.Equal("34", session.Find("podcast/12/play").Parameters["podcastId"]);
                Assert.Equal("http://podcasts.example/e12.mp3", session.Find("podcast/12/play").Parameters["url"]);

                // The session is asserted as ended right after StopSession, with no wait. The
                // restart must produce an id that differs from the ended one.
                UserDataEvents.StopSession();
                Assert.True(session.Ended);
                UserDataEvents.StartSession(test.Settings["EventsServer"], test.Settings["AppVersion"], test.Settings["UUID"], test.Settings["AnonymousUsername"],
                    int.Parse(test.Settings["RegistrationType"]), int.Parse(test.Settings["ProductType"]));
                WaitFor(() => UserDataEvents.SessionId != string.Empty && UserDataEvents.SessionId != session.Id);
                UsageSession again = test.StandIns.UsageEvents.GetSession(UserDataEvents.SessionId);
                UserDataEvents.PodcastEpisodePlay(13, 34, "http://podcasts.example/e13.mp3");
                WaitFor(() => again.Find("podcast/13/play") != null);

                // Stopping the app on its own is enough to end the reopened session.
                app.Stop();
                Assert.True(again.Ended);
            }
        }

        [Fact]
        public void WatchdogCountsAWarningAndATimeoutOfABlockedDispatcher()
        {
            using (var test = new TestHost())
            {
                var app = new HostApp(test.Settings);
                app.Start();
                // Gives the work queued at start-up 300 ms to run before the counters are
                // attached.
                RunDispatcher(300);
                int warnings = 0, timeouts = 0;
                app.Services.PingMonitor.OnPingWarning += () => warnings++;
                app.Services.PingMonitor.OnPingError += () => timeouts++;

                // Queues a 5.8 s sleep that blocks the dispatcher from within, then pumps for 6.2
                // s. One such block must raise exactly one warning and one timeout, not one per
                // missed ping.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, (Action)(() => Thread.Sleep(5800)));
                RunDispatcher(6200);
                Assert.Equal(1, timeouts);
                Assert.Equal(1, warnings);
                app.Stop();
            }
        }

        [Fact]
        public void GeoLocationAnswersTheCallersCountryInItsLanguage()
        {
            using (new TestHost())
            {
                var location = new GeoLocation();
                // Asking for "DE" must give the country name in German and the coordinates as
                // strings with two decimals.
                location.Initialize("DE");
                Assert.Equal("Deutschland", location.CountryName);
                Assert.Equal("DE", location.CountryCode);
                Assert.Equal("52.52", location.Latitude);
                Assert.Equal("13.40", location.Longitude);
            }
        }

        [Fact]
        public void FbConnectTakesTheTokenFromTheRedirectAndLooksUpItsUser()
        {
            using (new TestHost())
            {
                var connect = new FbConnect();
                string token = null;
                // The login URL itself carries no token, so the first call is false. The redirect
                // after signing in carries one. That call fills the ref, and the same FbConnect
                // then answers the id and name lookups for that user.
                Assert.False(connect.ContainsAccessToken(connect.FbLoginUrl, ref token));
                Assert.True(connect.ContainsAccessToken(SignInToFacebook("anna@example.org", "anna-pw"), ref token));
                Assert.Equal("100001", connect.GetFbId());
                Assert.Equal("Anna Berg", connect.GetFbUserName());
            }
        }

        [Fact]
        public void FbMapperCreatesMakesPermanentRemapsAndDeletesMappings()
        {
            using (new TestHost())
            {
                var mapper = new FbMapper();
                // This becomes the permanent password. The quote and backslash check that it
                // survives escaping on its way to the server and comes back intact through the
                // Basic header.
                string secret = "se\"c\\ret"; // a quote and a backslash
                string annaToken = null, benToken = null;
                new FbConnect().ContainsAccessToken(SignInToFacebook("anna@example.org", "anna-pw"), ref annaToken);
                new FbConnect().ContainsAccessToken(SignInToFacebook("ben@example.org", "ben-pw"), ref benToken);
                ServerAl anna = null, ben = null, found = null;
                // Each temporary account comes back through the ref with a generated login and
                // password, and is marked permanent "0".
                Assert.Equal(FbMapperError.NoError, mapper.CreateTemporaryAccount("100001", annaToken, "uuid-1", ref anna));
                Assert.Equal(FbMapperError.NoError, mapper.CreateTemporaryAccount("100002", benToken, "uuid-2", ref ben));
                Assert.Equal(FbMapperError.NoError, mapper.GetTormeraLogin("100001", ref found));
                Assert.Equal(anna.tormeralogin, found.tormeralogin);
                Assert.Equal("0", found.permanent);

                // Making an account permanent needs the temporary account's own credentials. A
                // wrong password gives AuthenticationFailed. The right one renames the login to
                // "anna" and sets permanent to "1".
                Assert.Equal(FbMapperError.AuthenticationFailed, mapper.MakeTempAccountPermanent(anna.tormeralogin, Basic(anna.tormeralogin, "wrong"), "anna", secret));
                Assert.Equal(FbMapperError.NoError, mapper.MakeTempAccountPermanent(anna.tormeralogin, Basic(anna.tormeralogin, anna.password), "anna", secret));
                mapper.GetTormeraLogin("100001", ref found);
                Assert.Equal("anna", found.tormeralogin);
                Assert.Equal("1", found.permanent);

                // Moves anna's mapping to id 100002 using ben's token. Afterwards the mapping
                // shows ben's name, 100001 is NotFound, and 100002 resolves to anna.
                Assert.Equal(FbMapperError.NoError, mapper.UpdateFbMapp("anna", Basic("anna", secret), "uuid-1", "100002", benToken));
                ClientFb mapping = null;
                Assert.Equal(FbMapperError.NoError, mapper.GetFbLogin("anna", Basic("anna", secret), ref mapping));
                Assert.Equal("Ben Cole", mapping.facebookname);
                Assert.Equal(FbMapperError.NotFound, mapper.GetTormeraLogin("100001", ref found));
                mapper.GetTormeraLogin("100002", ref found);
                Assert.Equal("anna", found.tormeralogin);

                // Once the mapping is deleted, looking up anna's mapping must give NotFound.
                mapper.DeleteMapping("anna", Basic("anna", secret));
                Assert.Equal(FbMapperError.NotFound, mapper.GetFbLogin("anna", Basic("anna", secret), ref mapping));
            }
        }
    }
}
