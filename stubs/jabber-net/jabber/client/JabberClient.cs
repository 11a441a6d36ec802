// Stands in for jabber-net's jabber.client.JabberClient: an XMPP client connection (RFC 6120/6121) over TCP.
// Connect() returns at once; a reader thread opens the stream, does STARTTLS when offered and enabled,
// SASL PLAIN (User set) or ANONYMOUS (User null), resource bind and session, then raises OnAuthenticate.
// Failures raise OnError; the end of an opened connection raises OnDisconnect. All events come from
// the reader thread. IQ replies are matched to their requests by id.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Xml;
using bedrock;
using jabber.protocol;
using jabber.protocol.client;

namespace jabber.client
{
    /// <summary>
    /// Keeps one XMPP session whose socket, stream and login flags are guarded by sendLock, while
    /// the IQ requests still awaiting replies sit in pendingIqs under their own lock. Connect
    /// starts a reader thread, and that thread drives the whole login from the features, proceed,
    /// success and IQ replies it receives. After TLS starts or SASL succeeds, HandleElement returns
    /// false, so the scanner drops the rest of the read buffer and the new stream opens on a reset
    /// scanner and decoder. Close sends the stream end and arms a timer that forcibly closes the
    /// socket after CLOSE_TIMEOUT_MS. Shutdown clears the connection state so that Connect can run
    /// again.
    /// </summary>
    public class JabberClient
    {
        private const int DEFAULT_PORT = 5222;
        private const int CLOSE_TIMEOUT_MS = 5000;

        private string server;
        private int port = DEFAULT_PORT;
        private bool autoLogin = true;
        private bool autoPresence = true;
        private bool autoRoster = true;
        private float autoReconnect = 30;
        private bool autoStartCompression = true;
        private bool autoStartTLS = true;
        private bool plaintextAuth;
        private bool requiresSASL;
        private bool ssl;
        private string user;
        private string password;
        private string resource;
        private readonly XmlDocument document = new StanzaDocument();

        private readonly object sendLock = new object();
        private readonly Dictionary<string, PendingIq> pendingIqs = new Dictionary<string, PendingIq>();
        private readonly StreamScanner scanner = new StreamScanner();
        private Decoder decoder;
        private TcpClient tcp;
        private Stream stream;
        private bool tlsActive;
        private bool saslDone;
        private bool running;
        private volatile bool closing;
        private Timer closeTimer;
        private volatile bool authenticated;
        private string boundJid;
        private int nextIqId;

        public event ExceptionHandler OnError;
        public event ObjectHandler OnAuthenticate;
        public event ObjectHandler OnDisconnect;
        /// <summary>Asked when the server certificate does not validate; true accepts it.</summary>
        public event RemoteCertificateValidationCallback OnInvalidCertificate;

        /// <summary>Every &lt;message/&gt; received (the pubsub manager reads its event notifications).</summary>
        internal event Action<XmlElement> OnMessage;

        /// <summary>Handlers of the reply to one IQ request.</summary>
        internal class PendingIq
        {
            public Action<IQ> Reply;
            public Action<Exception> Fail;
        }

        /// <summary>XMPP domain and TCP host.</summary>
        public string Server
        {
            get { return server; }
            set { server = value; }
        }

        /// <summary>TCP port; 0 means the default 5222.</summary>
        public int Port
        {
            get { return port; }
            set { port = (value > 0) ? value : DEFAULT_PORT; }
        }

        /// <summary>Log in as soon as the stream is open (this replacement always does).</summary>
        public bool AutoLogin
        {
            get { return autoLogin; }
            set { autoLogin = value; }
        }

        /// <summary>Send available presence right after login.</summary>
        public bool AutoPresence
        {
            get { return autoPresence; }
            set { autoPresence = value; }
        }

        /// <summary>Kept for the callers; this replacement does not fetch the roster.</summary>
        public bool AutoRoster
        {
            get { return autoRoster; }
            set { autoRoster = value; }
        }

        /// <summary>Kept for the callers (they switch it off with -1); this replacement does not reconnect.</summary>
        public float AutoReconnect
        {
            get { return autoReconnect; }
            set { autoReconnect = value; }
        }

        /// <summary>Kept for the callers; this replacement does not compress the stream.</summary>
        public bool AutoStartCompression
        {
            get { return autoStartCompression; }
            set { autoStartCompression = value; }
        }

        /// <summary>Do STARTTLS when the server offers it.</summary>
        public bool AutoStartTLS
        {
            get { return autoStartTLS; }
            set { autoStartTLS = value; }
        }

        /// <summary>Allow SASL PLAIN over a connection without TLS.</summary>
        public bool PlaintextAuth
        {
            get { return plaintextAuth; }
            set { plaintextAuth = value; }
        }

        /// <summary>Kept for the callers; this replacement always authenticates with SASL.</summary>
        public bool RequiresSASL
        {
            get { return requiresSASL; }
            set { requiresSASL = value; }
        }

        /// <summary>TLS from the first byte (direct TLS) instead of STARTTLS.</summary>
        public bool SSL
        {
            get { return ssl; }
            set { ssl = value; }
        }

        /// <summary>Local part of the JID; null logs in anonymously. After login: the bound local part.</summary>
        public string User
        {
            get { return user; }
            set { user = value; }
        }

        public string Password
        {
            get { return password; }
            set { password = value; }
        }

        /// <summary>Requested resource. After login: the bound resource.</summary>
        public string Resource
        {
            get { return resource; }
            set { resource = value; }
        }

        public bool IsAuthenticated
        {
            get { return authenticated; }
        }

        /// <summary>A document for building payloads to send.</summary>
        public XmlDocument Document
        {
            get { return document; }
        }

        /// <summary>The JID bound at login (user@server/resource), or null.</summary>
        internal string FullJid
        {
            get { return boundJid; }
        }

        public void Connect()
        {
            lock (sendLock)
            {
                if (running)
                {
                    return;
                }
                running = true;
                closing = false;
            }
            Thread reader = new Thread(ReaderThread);
            reader.IsBackground = true;
            reader.Name = "XMPP reader " + server;
            reader.Start();
        }

        /// <summary>Ends the stream; OnDisconnect follows when the connection is closed.</summary>
        public void Close()
        {
            lock (sendLock)
            {
                if (stream == null || closing)
                {
                    return;
                }
                closing = true;
                closeTimer = new Timer(delegate { CloseSocket(); }, null, CLOSE_TIMEOUT_MS, Timeout.Infinite);
            }
            Exception ex;
            if (!Write("</stream:stream>", out ex))
            {
                CloseSocket();
            }
        }

        public void Presence(PresenceType type, string status, string show, int priority)
        {
            XmlDocument doc = new StanzaDocument();
            XmlElement presence = doc.CreateElement("presence", StanzaDocument.NS_CLIENT);
            if (type != PresenceType.available)
            {
                presence.SetAttribute("type", type.ToString());
            }
            if (show != null)
            {
                presence.AppendChild(doc.CreateElement("show", StanzaDocument.NS_CLIENT)).InnerText = show;
            }
            if (status != null)
            {
                presence.AppendChild(doc.CreateElement("status", StanzaDocument.NS_CLIENT)).InnerText = status;
            }
            presence.AppendChild(doc.CreateElement("priority", StanzaDocument.NS_CLIENT)).InnerText = priority.ToString();
            Exception ex;
            if (!Write(presence.OuterXml, out ex))
            {
                RaiseError(ex);
            }
        }

        /// <summary>
        /// Sends an &lt;iq/&gt; (its id is set here); reply gets the result or error reply. fail gets the
        /// exception when the request cannot be sent or the connection ends before the reply.
        /// </summary>
        internal void SendIq(XmlElement iq, Action<IQ> reply, Action<Exception> fail)
        {
            string id = "jn_" + Interlocked.Increment(ref nextIqId);
            iq.SetAttribute("id", id);
            PendingIq pending = new PendingIq();
            pending.Reply = reply;
            pending.Fail = fail;
            lock (pendingIqs)
            {
                pendingIqs[id] = pending;
            }
            Exception ex;
            if (!Write(iq.OuterXml, out ex))
            {
                lock (pendingIqs)
                {
                    pendingIqs.Remove(id);
                }
                fail(ex);
            }
        }

        // ---------------------------------------------------------------- reader thread

        private void ReaderThread()
        {
            bool opened = false;
            try
            {
                OpenSocket();
                opened = true;
                if (ssl)
                {
                    StartTls();
                }
                OpenStream();
                ReadLoop();
            }
            catch (Exception ex)
            {
                if (!closing)
                {
                    RaiseError(ex);
                }
            }
            finally
            {
                Shutdown(opened);
            }
        }

        private void OpenSocket()
        {
            if (string.IsNullOrEmpty(server))
            {
                throw new InvalidOperationException("JabberClient.Server is not set");
            }
            IPAddress[] addresses = IsLocalhostName(server)
                ? new IPAddress[] { IPAddress.Loopback }
                : Dns.GetHostAddresses(server);
            Exception last = null;
            foreach (IPAddress address in addresses)
            {
                TcpClient client = new TcpClient(address.AddressFamily);
                try
                {
                    client.Connect(address, port);
                    lock (sendLock)
                    {
                        tcp = client;
                        stream = client.GetStream();
                    }
                    return;
                }
                catch (SocketException ex)
                {
                    client.Close();
                    last = ex;
                }
            }
            throw last ?? new IOException("No address for " + server);
        }

        /// <summary>"localhost" and names under it are loopback names (RFC 6761 6.3), without DNS.</summary>
        private static bool IsLocalhostName(string host)
        {
            string name = host.TrimEnd('.').ToLowerInvariant();
            return name == "localhost" || name.EndsWith(".localhost");
        }

        private void StartTls()
        {
            lock (sendLock)
            {
                SslStream sslStream = new SslStream(stream, false, ValidateCertificate);
                sslStream.AuthenticateAsClient(server);
                stream = sslStream;
                tlsActive = true;
            }
        }

        private bool ValidateCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None)
            {
                return true;
            }
            RemoteCertificateValidationCallback handler = OnInvalidCertificate;
            return handler != null && handler(this, certificate, chain, errors);
        }

        private void OpenStream()
        {
            scanner.Reset();
            decoder = new UTF8Encoding(false).GetDecoder();
            string header = "<?xml version='1.0'?><stream:stream to='" + SecurityEscape(server) +
                "' version='1.0' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams'>";
            Exception ex;
            if (!Write(header, out ex))
            {
                throw ex;
            }
        }

        private void ReadLoop()
        {
            byte[] bytes = new byte[8192];
            char[] chars = new char[8192 + 4];
            while (true)
            {
                Stream input;
                lock (sendLock)
                {
                    input = stream;
                }
                if (input == null)
                {
                    return;
                }
                int count = input.Read(bytes, 0, bytes.Length);
                if (count <= 0)
                {
                    return;
                }
                int charCount = decoder.GetChars(bytes, 0, count, chars, 0);
                bool ended = false;
                scanner.Feed(chars, charCount, delegate(StreamScanner.Token token, string text)
                {
                    if (token == StreamScanner.Token.StreamEnd)
                    {
                        ended = true;
                        return false;
                    }
                    if (token == StreamScanner.Token.Element)
                    {
                        return HandleElement(new StanzaDocument().ParseElement(text));
                    }
                    return true;
                });
                if (ended)
                {
                    if (!closing)
                    {
                        closing = true;
                        Exception ex;
                        Write("</stream:stream>", out ex);
                    }
                    return;
                }
            }
        }

        /// <summary>Handles one top-level element; false when the stream restarts (rest of the input dropped).</summary>
        private bool HandleElement(XmlElement element)
        {
            string ns = element.NamespaceURI;
            string name = element.LocalName;
            if (ns == StanzaDocument.NS_STREAM && name == "features")
            {
                return HandleFeatures(element);
            }
            if (ns == StanzaDocument.NS_STREAM && name == "error")
            {
                RaiseError(new IOException("XMPP stream error: " + FirstChildName(element)));
                return true;
            }
            if (ns == StanzaDocument.NS_TLS && name == "proceed")
            {
                StartTls();
                OpenStream();
                return false;
            }
            if (ns == StanzaDocument.NS_TLS && name == "failure")
            {
                Fail(new AuthenticationException("STARTTLS failed"));
                return true;
            }
            if (ns == StanzaDocument.NS_SASL && name == "success")
            {
                saslDone = true;
                OpenStream();
                return false;
            }
            if (ns == StanzaDocument.NS_SASL && name == "failure")
            {
                Fail(new AuthenticationException("SASL authentication failed: " + FirstChildName(element)));
                return true;
            }
            if (element is IQ)
            {
                HandleIq((IQ)element);
                return true;
            }
            if (ns == StanzaDocument.NS_CLIENT && name == "message")
            {
                try
                {
                    Action<XmlElement> handler = OnMessage;
                    if (handler != null)
                    {
                        handler(element);
                    }
                }
                catch (Exception ex)
                {
                    RaiseError(ex);
                }
            }
            return true;
        }

        private bool HandleFeatures(XmlElement features)
        {
            XmlElement starttls = features["starttls", StanzaDocument.NS_TLS];
            if (!tlsActive && starttls != null)
            {
                if (autoStartTLS)
                {
                    Send("<starttls xmlns='" + StanzaDocument.NS_TLS + "'/>");
                    return true;
                }
                if (starttls["required", StanzaDocument.NS_TLS] != null)
                {
                    Fail(new AuthenticationException("The server requires TLS and AutoStartTLS is off"));
                    return true;
                }
            }

            if (!saslDone)
            {
                StartSasl(features["mechanisms", StanzaDocument.NS_SASL]);
                return true;
            }

            if (features["bind", StanzaDocument.NS_BIND] == null)
            {
                Fail(new IOException("The server offers no resource binding"));
                return true;
            }
            bool session = features["session", StanzaDocument.NS_SESSION] != null;
            StanzaDocument doc = new StanzaDocument();
            XmlElement iq = doc.CreateIq("set", null);
            XmlElement bind = (XmlElement)iq.AppendChild(doc.CreateElement("bind", StanzaDocument.NS_BIND));
            if (!string.IsNullOrEmpty(resource))
            {
                bind.AppendChild(doc.CreateElement("resource", StanzaDocument.NS_BIND)).InnerText = resource;
            }
            SendIq(iq, delegate(IQ reply) { OnBound(reply, session); }, Fail);
            return true;
        }

        /// <summary>
        /// Only the PLAIN and ANONYMOUS mechanisms are negotiated here, whereas jabber-net also
        /// offers other SASL mechanisms such as DIGEST-MD5.
        /// </summary>
        private void StartSasl(XmlElement mechanisms)
        {
            List<string> offered = new List<string>();
            if (mechanisms != null)
            {
                foreach (XmlNode node in mechanisms.ChildNodes)
                {
                    if (node is XmlElement && node.LocalName == "mechanism")
                    {
                        offered.Add(node.InnerText.Trim());
                    }
                }
            }
            string auth = "<auth xmlns='" + StanzaDocument.NS_SASL + "' mechanism='";
            if (user == null)
            {
                if (!offered.Contains("ANONYMOUS"))
                {
                    Fail(new AuthenticationException("The server does not offer SASL ANONYMOUS"));
                    return;
                }
                Send(auth + "ANONYMOUS'/>");
                return;
            }
            if (!offered.Contains("PLAIN"))
            {
                Fail(new AuthenticationException("The server does not offer SASL PLAIN"));
                return;
            }
            if (!tlsActive && !plaintextAuth)
            {
                Fail(new AuthenticationException("SASL PLAIN without TLS is not allowed (PlaintextAuth is off)"));
                return;
            }
            byte[] credentials = Encoding.UTF8.GetBytes("\0" + user + "\0" + (password ?? ""));
            Send(auth + "PLAIN'>" + Convert.ToBase64String(credentials) + "</auth>");
        }

        private void OnBound(IQ reply, bool session)
        {
            XmlElement bind = reply["bind", StanzaDocument.NS_BIND];
            XmlElement jid = (bind == null) ? null : bind["jid", StanzaDocument.NS_BIND];
            if (reply.Type != IQType.result || jid == null)
            {
                Fail(new IOException("Resource binding failed: " + StanzaDocument.ErrorCondition(reply)));
                return;
            }
            boundJid = jid.InnerText.Trim();
            int at = boundJid.IndexOf('@');
            int slash = boundJid.IndexOf('/');
            if (at > 0 && (slash < 0 || at < slash))
            {
                user = boundJid.Substring(0, at);
            }
            if (slash >= 0)
            {
                resource = boundJid.Substring(slash + 1);
            }

            if (!session)
            {
                LoggedIn();
                return;
            }
            StanzaDocument doc = new StanzaDocument();
            XmlElement iq = doc.CreateIq("set", null);
            iq.AppendChild(doc.CreateElement("session", StanzaDocument.NS_SESSION));
            SendIq(iq, delegate(IQ sessionReply)
            {
                if (sessionReply.Type == IQType.result)
                {
                    LoggedIn();
                }
                else
                {
                    Fail(new IOException("Session establishment failed: " + StanzaDocument.ErrorCondition(sessionReply)));
                }
            }, Fail);
        }

        private void LoggedIn()
        {
            authenticated = true;
            if (autoPresence)
            {
                Presence(PresenceType.available, null, null, 0);
            }
            ObjectHandler handler = OnAuthenticate;
            if (handler != null)
            {
                handler(this);
            }
        }

        private void HandleIq(IQ iq)
        {
            IQType type = iq.Type;
            if (type == IQType.get || type == IQType.set)
            {
                // RFC 6120 8.2.3: every request gets a reply; this client serves none.
                StanzaDocument doc = new StanzaDocument();
                XmlElement reply = doc.CreateIq("error", iq.GetAttribute("from"));
                reply.SetAttribute("id", iq.GetAttribute("id"));
                XmlElement error = (XmlElement)reply.AppendChild(doc.CreateElement("error", StanzaDocument.NS_CLIENT));
                error.SetAttribute("type", "cancel");
                error.AppendChild(doc.CreateElement("service-unavailable", StanzaDocument.NS_STANZAS));
                Send(reply.OuterXml);
                return;
            }
            PendingIq pending;
            lock (pendingIqs)
            {
                string id = iq.GetAttribute("id");
                if (!pendingIqs.TryGetValue(id, out pending))
                {
                    return;
                }
                pendingIqs.Remove(id);
            }
            try
            {
                pending.Reply(iq);
            }
            catch (Exception ex)
            {
                RaiseError(ex);
            }
        }

        // ---------------------------------------------------------------- helpers

        /// <summary>A login step failed: report it and end the stream.</summary>
        private void Fail(Exception ex)
        {
            RaiseError(ex);
            Close();
        }

        /// <summary>
        /// The handler runs on whichever thread calls this, which is usually the reader thread;
        /// jabber-net can instead marshal its events to an InvokeControl when one is set.
        /// </summary>
        private void RaiseError(Exception ex)
        {
            ExceptionHandler handler = OnError;
            if (handler != null)
            {
                handler(this, ex);
            }
        }

        private void Send(string xml)
        {
            Exception ex;
            if (!Write(xml, out ex))
            {
                throw ex;
            }
        }

        private bool Write(string xml, out Exception error)
        {
            error = null;
            byte[] bytes = Encoding.UTF8.GetBytes(xml);
            lock (sendLock)
            {
                if (stream == null)
                {
                    error = new InvalidOperationException("XMPP connection is not open");
                    return false;
                }
                try
                {
                    stream.Write(bytes, 0, bytes.Length);
                    stream.Flush();
                    return true;
                }
                catch (Exception ex)
                {
                    error = ex;
                    return false;
                }
            }
        }

        private void CloseSocket()
        {
            lock (sendLock)
            {
                if (tcp != null)
                {
                    tcp.Close();
                }
            }
        }

        /// <summary>End of the reader thread: release the connection, fail the open requests, tell the listeners.</summary>
        private void Shutdown(bool opened)
        {
            List<PendingIq> pending;
            lock (sendLock)
            {
                if (closeTimer != null)
                {
                    closeTimer.Dispose();
                    closeTimer = null;
                }
                if (stream != null)
                {
                    stream.Close();
                }
                if (tcp != null)
                {
                    tcp.Close();
                }
                stream = null;
                tcp = null;
                tlsActive = false;
                saslDone = false;
                authenticated = false;
                running = false;
            }
            lock (pendingIqs)
            {
                pending = new List<PendingIq>(pendingIqs.Values);
                pendingIqs.Clear();
            }
            try
            {
                foreach (PendingIq p in pending)
                {
                    p.Fail(new IOException("XMPP connection closed"));
                }
                if (opened)
                {
                    ObjectHandler handler = OnDisconnect;
                    if (handler != null)
                    {
                        handler(this);
                    }
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("JabberClient: listener failed at disconnect: " + ex);
            }
        }

        private static string FirstChildName(XmlElement element)
        {
            foreach (XmlNode child in element.ChildNodes)
            {
                if (child is XmlElement)
                {
                    return child.LocalName;
                }
            }
            return "unknown";
        }

        private static string SecurityEscape(string text)
        {
            return System.Security.SecurityElement.Escape(text);
        }
    }
}
