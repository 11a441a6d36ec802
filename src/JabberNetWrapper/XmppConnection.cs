using jabber;
using jabber.protocol;
using jabber.protocol.client;
using jabber.client;

using System.Net.Security;
using System.Security.Cryptography.X509Certificates;



namespace JabberNetWrapper
{
    public class XmppConnection
    {

        /// <summary>The underlying clients.</summary>
        protected JabberClient jClient;

        /// <summary>
        /// Read only in the constructor, so a change affects only connections created afterwards.
        /// When false, TLS, SSL, SASL and compression are disabled and plaintext authentication is
        /// allowed.
        /// </summary>
        public static bool XmppEncryption = true;


        /// <summary>
        /// Construtor.
        /// </summary>
        /// <param name="serverHost">The XMPP server host.</param>
        /// <param name="serverPort">The XMPP server port; the default port is used if not positive.</param>
        public XmppConnection(string serverHost, int serverPort)
        {
         
            jClient = new JabberClient();
            jClient.Server = serverHost;
            if (serverPort > 0)
            {
                jClient.Port = serverPort;
            }
            jClient.AutoLogin = true;
            // Presence is not sent automatically because Login sends it itself, with the caller's
            // priority, once authenticated.
            jClient.AutoPresence = false;
            jClient.AutoRoster = false;
            jClient.AutoReconnect = -1;

            if (!XmppEncryption)
            {
                jClient.AutoStartCompression = false;
                jClient.AutoStartTLS = false;
                jClient.PlaintextAuth = true;
                jClient.RequiresSASL = false;
                jClient.SSL = false;
            }
            jClient.OnInvalidCertificate += jClient_OnInvalidCertificate;
        }

        ~XmppConnection() 
        {
            // ends the stream without waiting for its end: the finalizer thread must not block
            if (jClient.IsAuthenticated)
            {
                jClient.Close();
            }
        }

        private static bool jClient_OnInvalidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // Any certificate policy error rejects the certificate; only SslPolicyErrors.None is
            // accepted.
            return sslPolicyErrors == SslPolicyErrors.None;
        }

        /// <summary>
        /// Logs into a XMPP service with standard behavior.
        /// </summary>
        /// <returns>True, if logged in successfully.</returns>
        public virtual bool Login(string userName, string password, string resource)
        {
            return Login(userName, password, resource, 0);
        }

        /// <summary>
        /// Logs into a XMPP service.
        /// </summary>
        /// <param name="priority">Basically the higher the chance to be chosen as default receiving node.</param>
        public virtual bool Login(string userName, string password, string resource, int priority)
        {
            jClient.User = userName;
            jClient.Password = password;
            jClient.Resource = resource;
            // Blocks until the sync listener reports that the connect attempt is over. The result
            // comes from IsLoggedIn, not from the wait.
            using (SynchronizationListener jClientSyncListener = new JabberClientSyncListener(jClient))
            {
                jClient.Connect();
                jClientSyncListener.WaitOperation();
            }
            
            if (jClient.IsAuthenticated)
            {
                jClient.Presence(PresenceType.available, "online", null, priority);
            }
            return IsLoggedIn;
        }

        /// <summary>
        /// Performs a login as anonymous.
        /// </summary>
        /// <returns>True if login was successful. </returns>
        public virtual bool AnonymousLogin(string resource, int priority)
        {
            // Null user and password.
            return Login(null, null, resource, priority);
        }

        /// <summary>
        /// Performs a Logout.
        /// </summary>
        public virtual void Logout()
        {
            // Does nothing when not authenticated; otherwise it closes the stream and waits until
            // the close completes.
            if (jClient.IsAuthenticated)
            {
                using (SynchronizationListener jClientSyncListener = new JabberClientSyncListener(jClient))
                {
                    jClient.Close();
                    jClientSyncListener.WaitOperation();
                }
            }
        }

        /// <summary>Whether the user is logged in to the XMPP server.</summary>
        public bool IsLoggedIn
        {
            get
            {
                return jClient.IsAuthenticated;
            }
        }
        
        public string Username
        {
            get
            {
                return jClient.User;
            }
        }
        public string BareJid
        {
            get
            {
                return jClient.User + "@" + jClient.Server;
            }
        }
        public string FullJid
        {
            get
            {
                // Same as BareJid with "/" and the resource appended.
                return jClient.User + "@" + jClient.Server +
                    "/" + jClient.Resource;
            }
        }

    }
}
