// Stand-in for the Tormera view servers (every host of data/view_servers.txt). It serves the server list kept
// in that file (/2012/tormera_view_servers.txt: each server with its weighting factor) and answers the
// client's response-time probe (/2012/radio_view.php without a query) after the delay the file gives that
// server, so the client's choice of the best server (weighting factor x response time) has something to measure.
// Each request goes first to the stand-ins of the views registered in Views (e.g. PodcastViewServer).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace StandInServers
{
    public class ViewServers
    {
        // host -> response delay in ms
        private readonly Dictionary<string, int> delays = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly StringBuilder list = new StringBuilder();
        // The stand-ins of the views (podcasts, ...): each answers its own paths and hands on the others (null).
        public readonly List<RequestHandler> Views = new List<RequestHandler>();

        // Lines: server URL, weighting factor, the stand-in's response delay in ms.
        public ViewServers(string dataFile)
        {
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] fields = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length == 3 && !line.StartsWith("#"))
                {
                    delays[new Uri(fields[0]).Host] = int.Parse(fields[2]);
                    list.Append(fields[0]).Append(' ').Append(fields[1]).Append('\n');
                }
            }
        }

        public IEnumerable<string> Hosts
        {
            get { return delays.Keys; }
        }

        public Response Handle(Request request)
        {
            foreach (RequestHandler view in Views)
            {
                Response response = view(request);
                if (response != null)
                {
                    return response;
                }
            }
            if (!request.IsSigned)
            {
                return Response.Text(401, "{\"description\":\"request is not signed\"}");
            }
            if (request.Url.AbsolutePath == "/2012/tormera_view_servers.txt")
            {
                return new Response { ContentType = "text/plain; charset=utf-8", Body = Encoding.UTF8.GetBytes(list.ToString()) };
            }
            if (request.Url.AbsolutePath == "/2012/radio_view.php" && request.Url.Query.Length == 0)
            {
                Thread.Sleep(delays[request.Url.Host]);
                return Response.Text(200, "[]");
            }
            return null;
        }
    }
}
