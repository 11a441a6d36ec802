// Stand-in for the product servers' side of the XMPP pushes: the storage and station-stream stand-ins publish
// their items on the pubsub service "pubsub.<server>" of the Prosody of stubs/xmpp, with the jabber-net
// replacement, logged in under the stand-ins' own account (made by stubs/xmpp/start.sh). The server is a
// setting ("host" or "host:port", a loopback server); the connection is made at the first publish and again
// after it ended.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using jabber.client;
using jabber.connection;

namespace StandInServers
{
    public class XmppPublisher
    {
        public const string User = "standins";
        public const string Password = "standins";

        private readonly string server;
        private readonly int port;
        private readonly HashSet<PubSubNode> nodes = new HashSet<PubSubNode>();
        private JabberClient client;
        private PubSubManager pubsub;
        private bool stopped;

        public XmppPublisher(string server)
        {
            string[] parts = server.Split(':');
            this.server = parts[0];
            port = parts.Length > 1 ? int.Parse(parts[1]) : 0;
        }

        // Publishes the payload (XML text) as a new item of the node; false when stopped or the login fails.
        public bool Publish(string node, string payload)
        {
            lock (nodes)
            {
                if (stopped || (client == null || !client.IsAuthenticated) && !Login())
                {
                    return false;
                }
                var doc = new XmlDocument();
                doc.LoadXml(payload);
                PubSubNode pubSubNode = pubsub.GetNode("pubsub." + server, node, 0);
                if (nodes.Add(pubSubNode))
                {
                    pubSubNode.OnError += (sender, ex) => Console.Error.WriteLine("stand-in XMPP publisher: {0}", ex.Message);
                }
                pubSubNode.PublishItem(null, doc.DocumentElement);
                return true;
            }
        }

        public void Stop()
        {
            lock (nodes)
            {
                stopped = true;
                if (client != null)
                {
                    client.Close();
                }
                client = null;
            }
        }

        private bool Login()
        {
            var done = new ManualResetEvent(false);
            nodes.Clear();
            client = new JabberClient { Server = server, Port = port, User = User, Password = Password, Resource = "stand-ins", PlaintextAuth = true, AutoPresence = false };
            client.OnAuthenticate += sender => done.Set();
            client.OnDisconnect += sender => done.Set();
            client.OnError += (sender, ex) =>
            {
                Console.Error.WriteLine("stand-in XMPP publisher: {0}", ex.Message);
                done.Set();
            };
            pubsub = new PubSubManager { Stream = client };
            client.Connect();
            done.WaitOne(10000);
            return client.IsAuthenticated;
        }
    }
}
