// Stand-in for the radio stations' stream servers: every stream URL of data/radio_stations.txt (the stream and
// its mirrors) is an endless byte stream sent at the station's nominal bitrate. A client asking for ICY
// metadata (Icy-MetaData: 1) gets "icy-metaint" and, after every MetaInt bytes, the title now playing: the
// station's playlist on the same clock as the view server stand-in (RadioViewServer), each track as long as the
// stand-ins' track length setting (180 s unless set). When a station's track changes it publishes
// <stream>ID</stream> on the node "/stream_<id>" (XmppPublisher).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace StandInServers
{
    public class StationStreamServer
    {
        public const int MetaInt = 8192;

        private class StationStream
        {
            public int StreamId, Kbps;
            public string Name;
            public string[] Playlist;
        }

        // stream URL -> stream
        private readonly Dictionary<string, StationStream> streams = new Dictionary<string, StationStream>(StringComparer.OrdinalIgnoreCase);
        private readonly int trackSeconds;
        private readonly XmppPublisher xmpp;
        private readonly Timer trackChanges;

        public StationStreamServer(string dataFile, int trackSeconds, XmppPublisher xmpp)
        {
            this.trackSeconds = trackSeconds;
            this.xmpp = xmpp;
            trackChanges = new Timer(PublishTrackChanges);
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] f = line.Split('\t');
                if (f[0] == "station")
                {
                    var stream = new StationStream { StreamId = int.Parse(f[2]), Name = f[3], Kbps = int.Parse(f[6]), Playlist = f[17].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries) };
                    foreach (string url in f[16].Split(','))
                    {
                        streams[new Uri(url).AbsoluteUri] = stream;
                    }
                }
            }
        }

        public void Register(StandInServer server)
        {
            foreach (string url in streams.Keys)
            {
                server.AddHost(new Uri(url).Host, Handle);
            }
            trackChanges.Change(MillisToNextTrack(), Timeout.Infinite);
        }

        public void Stop()
        {
            trackChanges.Dispose();
        }

        // At the start of each track: every station whose playlist has more than one track has a new one.
        private void PublishTrackChanges(object state)
        {
            foreach (StationStream stream in new HashSet<StationStream>(streams.Values))
            {
                if (stream.Playlist.Length > 1)
                {
                    xmpp.Publish("/stream_" + stream.StreamId, "<stream>" + stream.StreamId + "</stream>");
                }
            }
            try
            {
                trackChanges.Change(MillisToNextTrack(), Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
                // stopped meanwhile
            }
        }

        private int MillisToNextTrack()
        {
            return (int)(trackSeconds * 1000 - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() % (trackSeconds * 1000));
        }

        public Response Handle(Request request)
        {
            StationStream stream;
            if (!streams.TryGetValue(request.Url.AbsoluteUri, out stream))
            {
                return null;
            }
            bool metadata = request.Headers["Icy-MetaData"] == "1";
            var response = new Response { ContentType = "audio/mpeg", Writer = output => Send(stream, metadata, output) };
            response.Headers["icy-name"] = stream.Name;
            response.Headers["icy-br"] = stream.Kbps.ToString();
            if (metadata)
            {
                response.Headers["icy-metaint"] = MetaInt.ToString();
            }
            return response;
        }

        // Blocks of MetaInt bytes, each followed by the metadata when asked for, paced to the bitrate.
        private void Send(StationStream stream, bool metadata, Stream output)
        {
            byte[] audio = new byte[MetaInt];
            var clock = Stopwatch.StartNew();
            for (long sent = MetaInt; ; sent += MetaInt)
            {
                output.Write(audio, 0, audio.Length);
                if (metadata)
                {
                    byte[] text = Encoding.UTF8.GetBytes(stream.Playlist.Length > 0 ? "StreamTitle='" + NowPlaying(stream) + "';" : string.Empty);
                    byte[] block = new byte[1 + (text.Length + 15) / 16 * 16];
                    block[0] = (byte)((text.Length + 15) / 16);
                    text.CopyTo(block, 1);
                    output.Write(block, 0, block.Length);
                }
                long due = sent * 8 / stream.Kbps - clock.ElapsedMilliseconds;
                if (due > 0)
                {
                    Thread.Sleep((int)due);
                }
            }
        }

        private string NowPlaying(StationStream stream)
        {
            long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            return stream.Playlist[(int)((now / trackSeconds + stream.StreamId) % stream.Playlist.Length)];
        }
    }
}
