// Stand-in for the radio part of the Tormera view servers, handed its requests by the view-server stand-in:
// the station directory (2012/radio_view.php: the main view, context navigation by genre, country, artist and
// "local" near the given latitude/longitude, and search), the stations of a view for mass recording
// (radio_view_for_ripping.php), station details for [streamId, stationId] pairs (radio_view_from_favs.php), the
// station of a stream URL (radio_view_from_tc.php), a stream's mirrors, the station counts and the logos.
// Every answer is computed from data/radio_stations.txt with the request's restriction and order parameters
// (stream format, minimum bitrates, recordability, stream grouping) and the current track of each station's
// playlist, and written with the fastJSON replacement's type markers and the library's jData classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using fastJSON;
using jData;

namespace StandInServers
{
    public class RadioViewServer
    {
        private const double LocalKilometres = 400;

        // One stream of a station: a "station" line of the data file.
        private class Stream
        {
            public string[] Fields;
            public int StationId, StreamId, Bitrate, StreamType, CutQuality, Ranking, TrackSeconds;
            public string Name, Country, Genre;
            public List<string> Urls;
            public string[] Playlist;

            public string Format
            {
                get { return StreamType == 3 || StreamType == 5 ? "wma" : StreamType == 1 || StreamType == 4 ? "mp3" : "aac"; }
            }

            public IEnumerable<string> Artists
            {
                get { return Playlist.Select(track => track.Substring(0, track.IndexOf(" - ", StringComparison.Ordinal))); }
            }

            public Station ToStation()
            {
                var station = new Station
                {
                    Name = Name, StationId = StationId, StreamId = StreamId, Bitrate = Bitrate, StreamUrl = Urls[0], Country = Country,
                    StreamType = StreamType, CutQuality = CutQuality, Ranking = Ranking, Tags = int.Parse(Fields[10]),
                    Color = int.Parse(Fields[11]), Logo = Fields[14], WebSite = Fields[15]
                };
                if (Playlist.Length > 0)
                {
                    long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    string track = Playlist[(int)((now / TrackSeconds + StreamId) % Playlist.Length)];
                    int dash = track.IndexOf(" - ", StringComparison.Ordinal);
                    station.Artist = track.Substring(0, dash);
                    station.Title = track.Substring(dash + 3);
                    station.Age = (int)(now % TrackSeconds);
                }
                return station;
            }
        }

        private readonly List<Stream> streams = new List<Stream>();
        // country code -> name, in the file's order
        private readonly Dictionary<string, string> countries = new Dictionary<string, string>();
        private readonly string imagesFolder;

        public RadioViewServer(string dataFile, string imagesFolder, int trackSeconds)
        {
            this.imagesFolder = imagesFolder;
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] f = line.Split('\t');
                if (f[0] == "country")
                {
                    countries[f[1]] = f[2];
                }
                else if (f[0] == "station")
                {
                    streams.Add(new Stream
                    {
                        Fields = f, StationId = int.Parse(f[1]), StreamId = int.Parse(f[2]), Name = f[3], Country = f[4], Genre = f[5],
                        Bitrate = int.Parse(f[6]), StreamType = int.Parse(f[7]), CutQuality = int.Parse(f[8]), Ranking = int.Parse(f[9]),
                        Urls = f[16].Split(',').ToList(), Playlist = f[17].Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries), TrackSeconds = trackSeconds
                    });
                }
            }
        }

        public Response Handle(Request request)
        {
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/radio_logo/"))
            {
                return Image(imagesFolder, path.Substring("/radio_logo/".Length));
            }
            if (!path.StartsWith("/2012/radio_view"))
            {
                // genre and label logos, requested at the root
                return Image(imagesFolder, Uri.UnescapeDataString(path.Substring(1)));
            }
            if (!request.IsSigned)
            {
                return Response.Text(401, "{\"description\":\"request is not signed\"}");
            }
            Dictionary<string, string> query = Query(request.Url.Query);
            switch (path)
            {
                case "/2012/radio_view.php":
                    return query.Count == 0 ? null : Json(View(query, false));
                case "/2012/radio_view_for_ripping.php":
                    return Json(View(query, true));
                case "/2012/radio_view_from_favs.php":
                    return request.Method == "POST" ? Json(FromFavorites(query, request.BodyText)) : null;
                case "/2012/radio_view_from_tc.php":
                    Stream owner = streams.FirstOrDefault(s => s.Urls.Contains(Value(query, "url"))) ?? streams.FirstOrDefault(s => s.StreamId == Int(query, "streamId", 0));
                    return Json(new ResultSet { Title = "Stream", Data = owner == null ? new List<object>() : new List<object> { owner.ToStation() } });
                case "/2012/radio_view_get_all_mirrors.php":
                    Stream stream = streams.FirstOrDefault(s => s.StreamId == Int(query, "streamId", 0));
                    return Json(new StreamMirrors { Mirrors = stream == null ? new List<string>() : stream.Urls });
                case "/2012/radio_view_stations_count.php":
                    return Json(new StationsCount { TotalStationsCount = StationCount, FilterStationsCount = Restrict(streams, query, true).Count() });
            }
            return null;
        }

        private int StationCount
        {
            get { return streams.Select(s => s.StationId).Distinct().Count(); }
        }

        // A view: the rows of the context (or of a search) with its stations; for mass recording its stations only.
        private ResultSet View(Dictionary<string, string> query, bool ripping)
        {
            List<Stream> allowed = Restrict(streams, query, true).ToList();
            var result = new ResultSet { Context = "/", TotalStationsCount = StationCount, FilterStationsCount = allowed.Count };
            var rows = new List<object>();
            IEnumerable<Stream> stations;
            string text = Value(query, "query");
            string context = Value(query, "context") ?? string.Empty;
            if (text != null)
            {
                result.Title = text;
                Func<string, bool> matches = name => text.Length > 0 && name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
                rows.AddRange(Genres(allowed.Where(s => matches(s.Genre)), "/genre/"));
                rows.AddRange(Countries(allowed.Where(s => matches(countries[s.Country])), "/country/"));
                rows.AddRange(Artists(allowed.Where(s => s.Artists.Any(matches)), matches));
                stations = allowed.Where(s => matches(s.Name) || matches(s.Genre) || matches(countries[s.Country]) || s.Artists.Any(matches));
                rows.AddRange(Order(stations, Value(query, "orderby")).Select(s => s.ToStation()));
            }
            else if (context == "/")
            {
                result.Title = "Radio";
                result.MassRecordingTitle = "Top stations";
                result.MassRecordingContext = string.Empty;
                stations = allowed;
                rows.Add(new Label { Text = "Favourites", Target = "favorites" });
                rows.Add(new Label { Text = "Recently played", Target = "LRU" });
                rows.AddRange(Order(allowed, Value(query, "orderby")).Take(3).Select(s => s.ToStation()));
                rows.Add(new Label { Text = "Stations near you", Target = "local" });
                rows.Add(new Static { Text = "Genres" });
                rows.AddRange(Genres(allowed, "/genre/"));
                rows.Add(new Static { Text = "Countries" });
                rows.AddRange(Countries(allowed, "/country/"));
                rows.Add(new Static { Text = "Artists" });
                rows.AddRange(Artists(allowed, name => true));
            }
            else
            {
                // "/key/value/key/value...": genre, country and artist narrow the stations down; "/local" keeps those near the listener
                string[] parts = context.Trim('/').Split('/');
                var titles = new List<string>();
                stations = allowed;
                for (int i = 0; i < parts.Length; i += 2)
                {
                    string value = i + 1 < parts.Length ? parts[i + 1] : null;
                    switch (parts[i])
                    {
                        case "genre":
                            stations = stations.Where(s => s.Genre == value).ToList();
                            titles.Add(value);
                            break;
                        case "country":
                            stations = stations.Where(s => s.Country == value).ToList();
                            titles.Add(countries.ContainsKey(value ?? string.Empty) ? countries[value] : value);
                            break;
                        case "artist":
                            stations = stations.Where(s => s.Artists.Contains(value)).ToList();
                            titles.Add(value);
                            break;
                        case "local":
                            double latitude = double.Parse(Value(query, "latitude"), CultureInfo.InvariantCulture);
                            double longitude = double.Parse(Value(query, "longitude"), CultureInfo.InvariantCulture);
                            stations = stations.Where(s => Kilometres(s, latitude, longitude) <= LocalKilometres).ToList();
                            titles.Add("Stations near you");
                            i--;
                            break;
                        default:
                            return new ResultSet { Title = context, Context = context };
                    }
                }
                result.Context = context;
                result.Title = result.MassRecordingTitle = string.Join(" / ", titles);
                result.MassRecordingContext = string.Empty;
                if (parts.Length == 2 && parts[0] == "genre")
                {
                    rows.AddRange(Countries(stations, "country/"));
                }
                if (parts.Length == 2 && parts[0] == "country")
                {
                    rows.AddRange(Genres(stations, "genre/"));
                }
                rows.Add(new Static { Text = "Stations" });
                rows.AddRange(Order(stations, Value(query, "orderby")).Select(s => s.ToStation()));
            }
            result.Data = ripping ? Order(stations, Value(query, "orderby")).Select(s => (object)s.ToStation()).ToList() : rows;
            return result;
        }

        private IEnumerable<object> Genres(IEnumerable<Stream> stations, string target)
        {
            return stations.GroupBy(s => s.Genre).OrderBy(g => g.Key).Select(g => new Genre
            {
                Name = g.Key, Target = target + g.Key, Count = g.Count(), Logo = "genre_" + g.Key.ToLowerInvariant() + ".png", W = 16, H = 16,
                CountryCode = g.Select(s => s.Country).Distinct().Count() == 1 ? g.First().Country : null,
                CountryName = g.Select(s => s.Country).Distinct().Count() == 1 ? countries[g.First().Country] : null
            });
        }

        private IEnumerable<object> Countries(IEnumerable<Stream> stations, string target)
        {
            return stations.GroupBy(s => s.Country).OrderBy(g => countries[g.Key]).Select(g => new Country
            {
                Name = countries[g.Key], CountryCode = g.Key, Target = target + g.Key, Count = g.Count(),
                GenreName = g.Select(s => s.Genre).Distinct().Count() == 1 ? g.First().Genre : null,
                GenreLogo = g.Select(s => s.Genre).Distinct().Count() == 1 ? "genre_" + g.First().Genre.ToLowerInvariant() + ".png" : null,
                GenreWidth = 16, GenreHeight = 16
            });
        }

        private static IEnumerable<object> Artists(IEnumerable<Stream> stations, Func<string, bool> matches)
        {
            return stations.SelectMany(s => s.Artists.Distinct().Where(matches)).GroupBy(a => a).OrderBy(g => g.Key)
                .Select(g => new Artist { Name = g.Key, Target = "/artist/" + g.Key, Count = g.Count() });
        }

        // Details of the requested streams in the request's order ([streamId, stationId], stationId -1 if unknown);
        // a mass-recording request keeps only the streams its restrictions allow.
        private ResultSet FromFavorites(Dictionary<string, string> query, string body)
        {
            IEnumerable<Stream> found = JSON.Instance.ToObject<List<int[]>>(body)
                .Select(pair => streams.FirstOrDefault(s => s.StreamId == pair[0] && (pair[1] == -1 || s.StationId == pair[1])))
                .Where(s => s != null);
            if (Value(query, "massRecording") == "1")
            {
                found = Restrict(found, query, false);
            }
            found = Order(found, Value(query, "orderby"));
            int limit = Int(query, "limit", -1);
            return new ResultSet { Title = "Stations", Data = (limit < 0 ? found : found.Take(limit)).Select(s => (object)s.ToStation()).ToList() };
        }

        // The restriction parameters: stream formats, minimum bitrates (the simple view's stream_minq counts for mp3;
        // wma and aac reach the same quality at 1/1.6 of it), minimum recordability, one stream per station (grouping 0).
        private static IEnumerable<Stream> Restrict(IEnumerable<Stream> list, Dictionary<string, string> query, bool group)
        {
            string[] formats = (Value(query, "stream_format") ?? "all").Split(',');
            int minQuality = Int(query, "stream_minq", -1);
            list = list.Where(s => (formats[0] == "all" || formats.Contains(s.Format))
                && s.CutQuality >= Int(query, "recordability_min", 0)
                && s.Bitrate >= (s.Format == "mp3" ? minQuality : minQuality / 1.6)
                && s.Bitrate >= Int(query, s.Format + "_minq", -1));
            if (group && Int(query, "stream_grouping", 0) == 0)
            {
                list = list.GroupBy(s => s.StationId).Select(g => g.OrderByDescending(s => s.Bitrate).First());
            }
            return list;
        }

        private static IEnumerable<Stream> Order(IEnumerable<Stream> list, string orderby)
        {
            switch (orderby)
            {
                case "alpha":
                    return list.OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase);
                case "cut_qlt":
                    return list.OrderByDescending(s => s.CutQuality);
                case "bit_scr":
                    return list.OrderByDescending(s => s.Bitrate);
                case "none":
                    return list;
                default:
                    return list.OrderByDescending(s => s.Ranking);
            }
        }

        private static double Kilometres(Stream s, double latitude, double longitude)
        {
            double toRadians = Math.PI / 180;
            double lat1 = latitude * toRadians, lat2 = double.Parse(s.Fields[12], CultureInfo.InvariantCulture) * toRadians;
            double dLon = (double.Parse(s.Fields[13], CultureInfo.InvariantCulture) - longitude) * toRadians;
            double a = Math.Pow(Math.Sin((lat2 - lat1) / 2), 2) + Math.Cos(lat1) * Math.Cos(lat2) * Math.Pow(Math.Sin(dLon / 2), 2);
            return 6371 * 2 * Math.Asin(Math.Sqrt(a));
        }

        private static Response Json(object answer)
        {
            return Response.Text(200, JSON.Instance.ToJSON(answer, true));
        }

        public static Dictionary<string, string> Query(string query)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                values[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return values;
        }

        public static string Value(Dictionary<string, string> query, string name)
        {
            string value;
            return query.TryGetValue(name, out value) ? value : null;
        }

        private static int Int(Dictionary<string, string> query, string name, int missing)
        {
            string value = Value(query, name);
            return string.IsNullOrEmpty(value) ? missing : int.Parse(value, CultureInfo.InvariantCulture);
        }

        // An image of data/images by its flat file name; null (404) for any other name.
        public static Response Image(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            if (name.Length == 0 || name != Path.GetFileName(name) || !File.Exists(path))
            {
                return null;
            }
            return new Response { ContentType = "image/png", Body = File.ReadAllBytes(path) };
        }
    }
}
