// Stand-ins for the artist services, answering from data/artists.txt and the images of data/images:
// Last.fm (ws.audioscrobbler.com: artist.getsimilar XML and the AudioScrobbler similar.txt), the artist
// popularity lookup at the fixed address ArtistsDataProvider names (reached through the proxy), the artist
// image lookup and the images (artistcache.example), the product's similar_artists.php (similar.example),
// the release-groups lookup (musicdata.example, the host's ReleaseGroupsBaseUrl) and the YouTube suggest
// endpoint (suggestqueries.google.com, JSONP).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace StandInServers
{
    public class ArtistServers
    {
        public const string LastFmHost = "ws.audioscrobbler.com";
        public const string ArtistInfoHost = "203.0.113.10";
        public const string ArtistCacheHost = "artistcache.example";
        public const string SimilarHost = "similar.example";
        public const string ReleaseGroupsHost = "musicdata.example";
        public const string SuggestHost = "suggestqueries.google.com";

        private class Artist
        {
            public string Name;
            public string HitCount;
            public string MusicBrainzId;
            public string Image;
            public List<KeyValuePair<string, double>> Similar = new List<KeyValuePair<string, double>>();
        }

        private readonly string imageFolder;
        private readonly Dictionary<string, Artist> artists = new Dictionary<string, Artist>(StringComparer.OrdinalIgnoreCase);
        // artist, release-group row: artist's id, name, release date, ASIN, type, release-group id, cover file
        private readonly List<KeyValuePair<Artist, string[]>> albums = new List<KeyValuePair<Artist, string[]>>();

        public ArtistServers(string dataFolder)
        {
            imageFolder = Path.Combine(dataFolder, "images");
            foreach (string line in File.ReadAllLines(Path.Combine(dataFolder, "artists.txt"), Encoding.UTF8))
            {
                string[] f = line.Split('\t');
                if (f[0] == "artist")
                {
                    artists[f[1]] = new Artist { Name = f[1], HitCount = f[2], MusicBrainzId = f[3], Image = f[4] };
                }
                else if (f[0] == "similar")
                {
                    artists[f[1]].Similar.Add(new KeyValuePair<string, double>(f[2], double.Parse(f[3], CultureInfo.InvariantCulture)));
                }
                else if (f[0] == "album")
                {
                    albums.Add(new KeyValuePair<Artist, string[]>(artists.Values.First(a => a.MusicBrainzId == f[1]), f.Skip(1).ToArray()));
                }
            }
        }

        public void Register(StandInServer server)
        {
            server.AddHost(LastFmHost, LastFm);
            server.AddHost(ArtistInfoHost, ArtistInfo);
            server.AddHost(ArtistCacheHost, ArtistCache);
            server.AddHost(SimilarHost, SimilarArtists);
            server.AddHost(ReleaseGroupsHost, ReleaseGroups);
            server.AddHost(SuggestHost, Suggest);
        }

        private Artist Find(string name)
        {
            Artist artist;
            return name != null && artists.TryGetValue(name, out artist) ? artist : null;
        }

        // /2.0/?method=artist.getsimilar&artist=<name> (XML, best match first) and /2.0/artist/<name>/similar.txt
        // (lines "match 0..100,MusicBrainz id,name" in the order of the data file).
        private Response LastFm(Request request)
        {
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            // This stub reads only the method and artist parameters. The real Last.fm API also
            // requires api_key and accepts mbid, limit and autocorrect; the stub ignores all of
            // these, so it answers without a key and always returns the full similar list.
            if (path.Length == 1 && path[0] == "2.0" && Query(request, "method") == "artist.getsimilar")
            {
                Artist artist = Find(Query(request, "artist"));
                XElement answer = artist == null
                    ? new XElement("lfm", new XAttribute("status", "failed"), new XElement("error", new XAttribute("code", 6), "The artist you supplied could not be found"))
                    : new XElement("lfm", new XAttribute("status", "ok"), new XElement("similarartists", new XAttribute("artist", artist.Name),
                        artist.Similar.OrderByDescending(s => s.Value).Select(s => new XElement("artist",
                            new XElement("name", s.Key), new XElement("match", s.Value.ToString(CultureInfo.InvariantCulture))))));
                return Answer(artist == null ? 400 : 200, "text/xml; charset=utf-8", answer.ToString());
            }
            if (path.Length == 4 && path[0] == "2.0" && path[1] == "artist" && path[3] == "similar.txt")
            {
                Artist artist = Find(Uri.UnescapeDataString(path[2]));
                if (artist == null)
                {
                    return Answer(404, "text/plain", "No artist exists with this name");
                }
                var text = new StringBuilder();
                foreach (KeyValuePair<string, double> similar in artist.Similar)
                {
                    Artist known = Find(similar.Key);
                    text.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},{2}\n", similar.Value * 100, known == null ? "" : known.MusicBrainzId, similar.Key);
                }
                return Answer(200, "text/plain; charset=utf-8", text.ToString());
            }
            return null;
        }

        // /2012/get_artist_info.php?query=<name>: the artist's popularity, a JSON array of one object (empty if unknown).
        private Response ArtistInfo(Request request)
        {
            if (request.Url.AbsolutePath != "/2012/get_artist_info.php")
            {
                return null;
            }
            Artist artist = Find(Query(request, "query"));
            return Answer(200, "application/json; charset=utf-8", artist == null ? "[]" : string.Format("[{{\"ArtistId\":{0},\"Artist\":{1},\"NormalizedArtist\":{2},\"HitCount\":{3}}}]",
                Json(artist.MusicBrainzId), Json(artist.Name), Json(artist.Name.ToLowerInvariant()), Json(artist.HitCount)));
        }

        // /private/fetchArtist.php?artist=<name>: the URL of the artist's image (empty if none); /images/<file>: the image.
        private Response ArtistCache(Request request)
        {
            if (request.Url.AbsolutePath == "/private/fetchArtist.php")
            {
                Artist artist = Find(Query(request, "artist"));
                return Answer(200, "text/plain", artist == null || artist.Image == "" ? "" : ImageUrl(artist.Image));
            }
            string file = Path.Combine(imageFolder, Path.GetFileName(Uri.UnescapeDataString(request.Url.AbsolutePath)));
            if (request.Url.AbsolutePath.StartsWith("/images/") && File.Exists(file))
            {
                return new Response { ContentType = "image/png", Body = File.ReadAllBytes(file) };
            }
            return null;
        }

        private static string ImageUrl(string file)
        {
            return "http://" + ArtistCacheHost + "/images/" + Uri.EscapeDataString(file);
        }

        // /similar_artists.php?artist=<name>: lines "name<TAB>similarity" in the order of the data file.
        private Response SimilarArtists(Request request)
        {
            if (request.Url.AbsolutePath != "/similar_artists.php")
            {
                return null;
            }
            Artist artist = Find(Query(request, "artist"));
            var text = new StringBuilder();
            foreach (KeyValuePair<string, double> similar in artist == null ? Enumerable.Empty<KeyValuePair<string, double>>() : artist.Similar)
            {
                text.AppendFormat(CultureInfo.InvariantCulture, "{0}\t{1}\n", similar.Key, similar.Value);
            }
            return Answer(200, "text/plain; charset=utf-8", text.ToString());
        }

        // /release_groups_gid/?gid=<artist's MusicBrainz id>: lines "artist id, name, cover URL, release date, ASIN,
        // type, release-group id", tab-separated.
        private Response ReleaseGroups(Request request)
        {
            if (request.Url.AbsolutePath != "/release_groups_gid/")
            {
                return null;
            }
            string gid = Query(request, "gid");
            var text = new StringBuilder();
            foreach (KeyValuePair<Artist, string[]> album in albums.Where(a => a.Key.MusicBrainzId == gid))
            {
                string[] f = album.Value;
                text.Append(string.Join("\t", f[0], f[1], f[6] == "" ? "" : ImageUrl(f[6]), f[2], f[3], f[4], f[5])).Append('\n');
            }
            return Answer(200, "text/plain; charset=utf-8", text.ToString());
        }

        // /complete/search?q=<text>&jsonp=<callback>: artist names and "artist album" titles starting with the text.
        private Response Suggest(Request request)
        {
            string q = Query(request, "q");
            if (request.Url.AbsolutePath != "/complete/search" || q == null)
            {
                return null;
            }
            IEnumerable<string> titles = artists.Values.Select(a => a.Name).Concat(albums.Select(a => a.Key.Name + " " + a.Value[1]));
            List<string> suggestions = titles.Where(t => t.StartsWith(q, StringComparison.OrdinalIgnoreCase)).Take(10).ToList();
            string list = string.Join(",", suggestions.Select((s, i) => "[" + Json(s) + ",\"0\",\"" + i + "\"]"));
            return Answer(200, "text/javascript; charset=utf-8", string.Format("{0}([{1},[{2}],{{\"k\":\"1\"}}])", Query(request, "jsonp"), Json(q), list));
        }

        private static string Query(Request request, string name)
        {
            foreach (string pair in request.Url.Query.TrimStart('?').Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && pair.Substring(0, eq) == name)
                {
                    return Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
                }
            }
            return null;
        }

        // A JSON string; non-ASCII characters as \u escapes, as the real services write them.
        private static string Json(string value)
        {
            var text = new StringBuilder("\"");
            foreach (char c in value)
            {
                if (c == '"' || c == '\\')
                {
                    text.Append('\\').Append(c);
                }
                else if (c < 0x20 || c > 0x7e)
                {
                    text.AppendFormat("\\u{0:x4}", (int)c);
                }
                else
                {
                    text.Append(c);
                }
            }
            return text.Append('"').ToString();
        }

        private static Response Answer(int status, string contentType, string text)
        {
            return new Response { Status = status, ContentType = contentType, Body = Encoding.UTF8.GetBytes(text) };
        }
    }
}
