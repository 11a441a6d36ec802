// Stand-in for the usage-events server (ude/1.0; the host hands the library its address): opens a session
// on new_session/session/start, records every command with its parameters for known sessions so a test can
// read them back, ends a session on session/end and refuses commands for unknown or ended sessions.
using System;
using System.Collections.Generic;
using fastJSON;

namespace StandInServers
{
    public class UsageEvent
    {
        public string Command;
        public Dictionary<string, object> Parameters;
    }

    public class UsageSession
    {
        public string Id;
        public Dictionary<string, object> StartParameters;
        public List<UsageEvent> Events = new List<UsageEvent>();
        public bool Ended;

        public UsageEvent Find(string command)
        {
            lock (Events)
            {
                return Events.Find(e => e.Command == command);
            }
        }
    }

    public class UsageEventsServer
    {
        public const string Host = "dataevents.example";
        private const string BasePath = "/ude/1.0/";

        private readonly Dictionary<string, UsageSession> sessions = new Dictionary<string, UsageSession>();

        public UsageSession GetSession(string sessionId)
        {
            lock (sessions)
            {
                UsageSession session;
                return sessions.TryGetValue(sessionId, out session) ? session : null;
            }
        }

        public Response Handle(Request request)
        {
            if (!request.IsSigned)
            {
                return Error(401, "request is not signed");
            }
            // /ude/1.0/<session id or new_session>/<command>
            string path = request.Url.AbsolutePath;
            string[] parts = path.StartsWith(BasePath) ? path.Substring(BasePath.Length).Split(new[] { '/' }, 2) : new string[0];
            if (request.Method != "POST" || parts.Length != 2)
            {
                return null;
            }
            var parameters = request.Body.Length > 0 ? (Dictionary<string, object>)JSON.Instance.Parse(request.BodyText) : new Dictionary<string, object>();
            if (parts[0] == "new_session" && parts[1] == "session/start")
            {
                if (!parameters.ContainsKey("machine_id") || !parameters.ContainsKey("tormera_kind"))
                {
                    return Error(400, "machine_id or tormera_kind missing");
                }
                var session = new UsageSession { Id = Guid.NewGuid().ToString("N"), StartParameters = parameters };
                lock (sessions)
                {
                    sessions.Add(session.Id, session);
                }
                return Response.Text(200, JSON.Instance.ToJSON(new Dictionary<string, object> { { "status", "ok" }, { "session_id", session.Id } }, false));
            }
            UsageSession known = GetSession(parts[0]);
            if (known == null)
            {
                return Error(404, "unknown session");
            }
            lock (known.Events)
            {
                if (known.Ended)
                {
                    return Error(404, "session ended");
                }
                known.Events.Add(new UsageEvent { Command = parts[1], Parameters = parameters });
                known.Ended = parts[1] == "session/end";
            }
            return Response.Text(200, "{\"status\":\"ok\"}");
        }

        private static Response Error(int status, string text)
        {
            return Response.Text(status, JSON.Instance.ToJSON(new Dictionary<string, object> { { "status", "error" }, { "description", text } }, false));
        }
    }
}
