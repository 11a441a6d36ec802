// Stand-in for the track-info service (http://ws.trackinfo.example/trackinfo.php?artist=..&title=..) that the
// radio asks for the album and cover of a running track. It looks the track up in data/radio_tracks.txt and
// answers "track number, title, album, cover URL, first release date" tab-separated, 404 for an unknown track;
// /cover/<file> serves the covers from data/images.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace StandInServers
{
    public class TrackInfoServer
    {
        public const string Host = "ws.trackinfo.example";

        // "artist\ttitle" (lower case) -> the fields of data/radio_tracks.txt
        private readonly Dictionary<string, string[]> tracks = new Dictionary<string, string[]>();
        private readonly string imagesFolder;

        public TrackInfoServer(string dataFile, string imagesFolder)
        {
            this.imagesFolder = imagesFolder;
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 6 && !line.StartsWith("#"))
                {
                    tracks[(fields[0] + "\t" + fields[1]).ToLowerInvariant()] = fields;
                }
            }
        }

        public Response Handle(Request request)
        {
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/cover/"))
            {
                return RadioViewServer.Image(imagesFolder, path.Substring("/cover/".Length));
            }
            if (path != "/trackinfo.php")
            {
                return null;
            }
            Dictionary<string, string> query = RadioViewServer.Query(request.Url.Query);
            string[] track;
            if (!tracks.TryGetValue((RadioViewServer.Value(query, "artist") + "\t" + RadioViewServer.Value(query, "title")).ToLowerInvariant(), out track))
            {
                return Response.Text(404, string.Empty);
            }
            string cover = track[4].Length > 0 ? "http://" + Host + "/cover/" + track[4] : string.Empty;
            return new Response { ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(string.Join("\t", track[2], track[1], track[3], cover, track[5])) };
        }
    }
}
