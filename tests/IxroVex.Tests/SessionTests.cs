/*
 * Checks the lifecycle of the TormeraSession singleton inside a HostApp. A session is opened at
 * start with the user, version and kind, repeated pings keep it, and stopping clears it locally
 * and on the server. A session is renewed after the server forgets it and after an account switch,
 * but not after a switch with a wrong password. The login data model must report the signed-in
 * account. test.StandIns.Sessions lets each test read the server's side after every step.
 */
using System.Net;
using IxroVex.TormeraSessions;
using IxroVex.Utils;
using IxroVexHost;
using Xunit;

namespace IxroVex.Tests
{
    public class SessionTests
    {
        /// <summary>
        /// Removes a session on the server behind the client's back, so that the client's next ping
        /// names an unknown id. The request is signed for this URL with TormeraViewsSignature, and
        /// its ContentLength is zero because the POST has no body.
        /// </summary>
        private static void DeleteOnServer(string sessionId)
        {
            string url = "https://session-server.example/1.0/" + sessionId + "/session/delete";
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentLength = 0;
            request.Headers = new TormeraViewsSignature(url, null, null).GetAuthentificationHeader();
            request.GetResponse().Close();
        }

        [Fact]
        public void HostStartOpensPingsAndDeletesTheSession()
        {
            using (var test = new TestHost())
            {
                var app = new HostApp(test.Settings);
                app.Start();
                string sessionId = TormeraSession.Instance.SessionId;
                SessionRequestData opened = test.StandIns.Sessions.GetSession(sessionId);
                Assert.Equal("testuser", opened.username);
                Assert.Equal("1.0.0.0", opened.tormera_version);
                Assert.Equal("PC", opened.tormera_kind);

                // more pings than the connections the program opens at once: each one gives its connection back
                for (int i = 0; i <= ServicePointManager.DefaultConnectionLimit; i++)
                {
                    TormeraSession.Instance.PingSession();
                }
                Assert.Equal(sessionId, TormeraSession.Instance.SessionId);

                app.Stop();
                // Stop must clear the local id and also delete the session on the server.
                Assert.Equal(string.Empty, TormeraSession.Instance.SessionId);
                Assert.Null(test.StandIns.Sessions.GetSession(sessionId));
            }
        }

        [Fact]
        public void LoginViewShowsTheSignedInAccountFromTheStartAndAfterASwitch()
        {
            using (var test = new TestHost())
            {
                test.Settings["Username"] = string.Empty;
                var app = new HostApp(test.Settings);
                // With no stored username, no account shows as signed in, and SwitchAccount works
                // even though the app was never started.
                Assert.Equal(string.Empty, TormeraLoginDataModel.Instance.LoginedUsername);

                app.Interfaces.Login.SwitchAccount("testuser2", "testpass", false);
                Assert.Equal("testuser2", TormeraLoginDataModel.Instance.LoginedUsername);
                Assert.False(TormeraLoginDataModel.Instance.IsFbLogined);
            }
        }

        [Fact]
        public void SessionIsRenewedAfterAnUnknownSessionPingAndAnAccountChangeButNotWithAWrongPassword()
        {
            using (var test = new TestHost())
            {
                var app = new HostApp(test.Settings);
                app.Start();
                string first = TormeraSession.Instance.SessionId;

                // After the server has forgotten the session, a single ping must open a new one
                // for the same user.
                DeleteOnServer(first);
                TormeraSession.Instance.PingSession();
                string second = TormeraSession.Instance.SessionId;
                Assert.NotEqual(first, second);
                Assert.Equal("testuser", test.StandIns.Sessions.GetSession(second).username);

                // The switch must delete the old session on the server and open one for the new
                // user.
                app.Interfaces.Login.SwitchAccount("testuser2", "testpass", false);
                string third = TormeraSession.Instance.SessionId;
                Assert.NotEqual(second, third);
                Assert.Null(test.StandIns.Sessions.GetSession(second));
                Assert.Equal("testuser2", test.StandIns.Sessions.GetSession(third).username);

                // A wrong password must leave no session at all, locally or on the server, and
                // stopping afterwards must not create one.
                app.Interfaces.Login.SwitchAccount("testuser", "wrong", false);
                Assert.Equal(string.Empty, TormeraSession.Instance.SessionId);
                Assert.Equal(0, test.StandIns.Sessions.Count);

                app.Stop();
                Assert.Equal(0, test.StandIns.Sessions.Count);
            }
        }
    }
}
