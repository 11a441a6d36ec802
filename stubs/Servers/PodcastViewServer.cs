// Stand-in for the podcast views of the Tormera view servers, handed the requests of the view-server hosts:
// 2012/podcast_view.php (the entries of a directory context, or a search with query=),
// 2012/podcast_view_from_favs.php (the podcasts whose ids are posted, in that order),
// 2012/podcast_episode_view.php (the episodes of a podcast, newest first) and the episode files these link
// (podcast_episodes/<podcast id>/<episode id>.mp3|mp4), the label logos (/<logo>) and the podcast artwork
// (/podcast_logo<encoded / or \><logo>) that data/podcasts.txt names, from data/images. The directory is read
// from data/podcasts.txt; directory and search list only podcasts of the request's podcast_lang. Answers are
// jData.ResultSet objects written by the fastJSON replacement with $type markers; a view request without the
// signature headers is answered 401.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using fastJSON;
using jData;

namespace StandInServers
{
    public class PodcastViewServer
    {
        private readonly string rootTitle;
        // data lines split at the tabs: label, podcast and episode lines as data/podcasts.txt describes them
        private readonly List<string[]> labels = new List<string[]>();
        private readonly List<string[]> podcasts = new List<string[]>();
        private readonly List<string[]> episodes = new List<string[]>();
        private readonly string imagesFolder;

        public PodcastViewServer(string dataFile, string imagesFolder)
        {
            this.imagesFolder = imagesFolder;
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] fields = line.Split('\t');
                if (fields[0] == "title")
                {
                    rootTitle = fields[1];
                }
                else if (fields[0] == "label")
                {
                    labels.Add(fields);
                }
                else if (fields[0] == "podcast")
                {
                    podcasts.Add(fields);
                }
                else if (fields[0] == "episode")
                {
                    episodes.Add(fields);
                }
            }
        }

        public Response Handle(Request request)
        {
            string path = request.Url.AbsolutePath;
            if (path.StartsWith("/podcast_episodes/"))
            {
                return EpisodeFile(path);
            }
            // the client escapes the label logo's path and URL-encodes the artwork's name with the platform's folder separator
            string logo = Uri.UnescapeDataString(path.Substring(1));
            if (logo.StartsWith("podcast_logo/") || logo.StartsWith("podcast_logo\\"))
            {
                logo = logo.Substring("podcast_logo/".Length);
                return podcasts.Any(podcast => podcast[5] == logo) ? RadioViewServer.Image(imagesFolder, logo) : null;
            }
            if (labels.Any(label => label[4] == logo))
            {
                return RadioViewServer.Image(imagesFolder, logo);
            }
            if (!path.StartsWith("/2012/podcast_"))
            {
                return null;
            }
            if (!request.IsSigned)
            {
                return Response.Text(401, "{\"description\":\"request is not signed\"}");
            }
            NameValueCollection query = HttpUtility.ParseQueryString(request.Url.Query);
            string[] languages = (query["podcast_lang"] ?? string.Empty).Split(',');
            string server = request.Url.GetLeftPart(UriPartial.Authority) + "/";
            var result = new ResultSet();
            if (path == "/2012/podcast_view.php" && query["query"] != null)
            {
                string keyword = query["query"].ToLowerInvariant();
                result.Title = query["query"];
                result.Data.AddRange(labels.Where(label => label[3] == "0" && label[5].ToLowerInvariant().Contains(keyword))
                    .Select(label => (object)ToLabel(label, ChildContext(label[1], label[2]))));
                result.Data.AddRange(podcasts.Where(podcast => languages.Contains(podcast[3])
                    && (podcast[6] + " " + podcast[7]).ToLowerInvariant().Contains(keyword)).Select(podcast => (object)ToPodcast(podcast, server)));
                result.Data.AddRange(episodes.Select(episode => new { episode, podcast = podcasts.First(podcast => podcast[1] == episode[1]) })
                    .Where(found => languages.Contains(found.podcast[3]) && found.episode[6].ToLowerInvariant().Contains(keyword))
                    .Select(found => (object)SearchResult(found.episode, found.podcast, server)));
            }
            else if (path == "/2012/podcast_view.php")
            {
                string context = query["context"];
                string[] leading = labels.FirstOrDefault(label => ChildContext(label[1], label[2]) == context);
                if (context != "/" && leading == null)
                {
                    return null;
                }
                result.Title = context == "/" ? rootTitle : leading[5];
                result.Data.AddRange(labels.Where(label => label[1] == context).Select(label => (object)ToLabel(label, label[2])));
                result.Data.AddRange(podcasts.Where(podcast => podcast[2] == context && languages.Contains(podcast[3])).Select(podcast => (object)ToPodcast(podcast, server)));
            }
            else if (path == "/2012/podcast_view_from_favs.php")
            {
                result.Data.AddRange(JSON.Instance.ToObject<List<int>>(request.BodyText)
                    .Select(id => podcasts.FirstOrDefault(podcast => podcast[1] == id.ToString())).Where(podcast => podcast != null)
                    .Select(podcast => (object)ToPodcast(podcast, server)));
            }
            else if (path == "/2012/podcast_episode_view.php")
            {
                result.Data.AddRange(Episodes(query["podcastId"], server).Select(episode => (object)episode));
            }
            else
            {
                return null;
            }
            result.TotalCount = result.Data.Count;
            return Response.Text(200, JSON.Instance.ToJSON(result, true));
        }

        // The context the client builds from a view's context and an entry's target (src/Podcast/PodcastView.cs).
        private static string ChildContext(string context, string target)
        {
            return target.StartsWith("/") ? target : context.TrimEnd('/') + "/" + target;
        }

        private static Label ToLabel(string[] label, string target)
        {
            return new Label { Target = target, Placeholder = int.Parse(label[3]), Logo = label[4], Text = label[5] };
        }

        private IEnumerable<PodcastEpisode> Episodes(string podcastId, string server)
        {
            return episodes.Where(episode => episode[1] == podcastId).OrderByDescending(episode => episode[3])
                .Select(episode => FillEpisode(new PodcastEpisode(), episode, server));
        }

        private static T FillEpisode<T>(T result, string[] episode, string server) where T : PodcastEpisode
        {
            result.podcastId = int.Parse(episode[1]);
            result.episodeId = int.Parse(episode[2]);
            result.PubDate = episode[3];
            result.Mediatype = episode[4];
            result.Title = episode[6];
            result.Url = server + "podcast_episodes/" + episode[1] + "/" + episode[2] + (episode[4] == "video" ? ".mp4" : ".mp3");
            return result;
        }

        private jData.Podcast ToPodcast(string[] podcast, string server)
        {
            List<PodcastEpisode> podcastEpisodes = Episodes(podcast[1], server).ToList();
            return new jData.Podcast
            {
                podcastId = int.Parse(podcast[1]),
                language = new CultureInfo(podcast[3]).LCID,
                podcastMediatype = podcast[4],
                Logo = podcast[5],
                name = podcast[6],
                podcastAuthor = podcast[7],
                server = server,
                episodeCount = podcastEpisodes.Count,
                latestEpisode = podcastEpisodes.First()
            };
        }

        private PodcastEpisodeSearchResult SearchResult(string[] episode, string[] podcast, string server)
        {
            PodcastEpisodeSearchResult result = FillEpisode(new PodcastEpisodeSearchResult(), episode, server);
            jData.Podcast found = ToPodcast(podcast, server);
            result.Author = found.podcastAuthor;
            result.name = found.name;
            result.podcastAuthor = found.podcastAuthor;
            result.language = found.language;
            result.podcastMediatype = found.podcastMediatype;
            result.Logo = found.Logo;
            result.server = server;
            result.episodeCount = found.episodeCount;
            return result;
        }

        // The episode's media file: as many bytes as the data file gives its size.
        private Response EpisodeFile(string path)
        {
            string[] parts = path.Split('/');
            string[] episode = parts.Length == 4 ? episodes.FirstOrDefault(e => e[1] == parts[2] && e[2] == Path.GetFileNameWithoutExtension(parts[3])) : null;
            if (episode == null)
            {
                return null;
            }
            // The body is a computed byte pattern of the size given in episode[5], not encoded
            // audio or video as a podcast host would serve. For example, size 3 gives the bytes 3,
            // 34, 65.
            var body = new byte[int.Parse(episode[5])];
            for (int i = 0; i < body.Length; i++)
            {
                body[i] = (byte)(i * 31 + body.Length);
            }
            return new Response { ContentType = episode[4] == "video" ? "video/mp4" : "audio/mpeg", Body = body };
        }
    }
}
