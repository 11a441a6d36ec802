/*
 * Holds the settings for one XMPP login (server, pub-sub service, credentials and an anonymous
 * flag); ToString prints the server and user, never the password.
 */
using ManagedInterfaces;

namespace IxroVex.TormeraEvents
{
    class LoginData
    {
        public readonly string xmppServer;
        public readonly string pubSubService;
        public readonly string username;
        public readonly string password;
        public readonly bool   isAnonymous;

        public LoginData(string xmppServer, string pubSubService, string username, string password)
        {
            this.xmppServer = xmppServer;
            this.pubSubService = pubSubService;
            this.username = username;
            this.password = password;
            // Anonymous whenever either credential is null or empty, even if the other one is set.
            this.isAnonymous = string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password);
        }

        public LoginData(ITormeraLoginAccount tormeraAccount, string regularXmppServer, string anonXmppServer)
        {
            // The pub-sub service is always derived from the regular server, also for anonymous
            // accounts that connect to the other server.
            pubSubService = "pubsub." + regularXmppServer;

            if (tormeraAccount.IsAnonymous)
            {
                xmppServer = anonXmppServer;
                username = null;
                password = null;
                isAnonymous = true;
            }
            else
            {
                xmppServer = regularXmppServer;
                username = tormeraAccount.Username;
                password = tormeraAccount.Password;
                isAnonymous = false;
            }
        }

        public override string ToString()
        {
            // This local shadows the field so anonymous logins show a placeholder instead of a
            // user name.
            string username = isAnonymous ? "(ANONYMOUS)" : this.username;

            return string.Format("LoginData[srv={0}, user={1}]", xmppServer, username);
        }
    }
}
