// Stand-in for the Tormera view servers (every host of data/view_servers.txt). It serves the server list kept
// in that file (/2012/tormera_view_servers.txt: each server with its weighting factor) and answers the
// client's response-time probe (/2012/radio_view.php without a query) after the delay the file gives that
// server, so the client's choice of the best server (weighting factor x response time) has something to measure.
// Requests of the areas' views go first to the parts registered for them (RadioViewServer, ...).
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

        // The views of the areas (radio, podcasts, ...): each answers its own requests and null to the others.
        public readonly List<RequestHandler> Parts = new List<RequestHandler>();

        public Response Handle(Request request)
        {
            foreach (RequestHandler part in Parts)
            {
                Response response = part(request);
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
