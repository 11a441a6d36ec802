// Stand-in for the Tormera session server (https://session-server.example/1.0/, answered over https only): opens
// server sessions tied to the account that opened them (none, or an account of data/accounts.txt with its
// password), pings and deletes them, and answers the Facebook like/share requests of a session with the
// documented status codes and error numbers.
using System;
using System.Collections.Generic;
using fastJSON;
using IxroVex.TormeraSessions;

namespace StandInServers
{
    public class SessionServer
    {
        public const string Host = "session-server.example";

        // session id -> the request that opened it (account, client uuid, version)
        private readonly Dictionary<string, SessionRequestData> sessions = new Dictionary<string, SessionRequestData>();
        private readonly Dictionary<string, string> accounts;

        public SessionServer(string accountsFile)
        {
            accounts = StorageServer.ReadAccounts(accountsFile);
        }

        public SessionRequestData GetSession(string sessionId)
        {
            lock (sessions)
            {
                SessionRequestData data;
                return sessionId != null && sessions.TryGetValue(sessionId, out data) ? data : null;
            }
        }

        public int Count
        {
            get { lock (sessions) { return sessions.Count; } }
        }

        public Response Handle(Request request)
        {
            if (request.Url.Scheme != "https")
            {
                return null;
            }
            if (!request.IsSigned)
            {
                return Error(401, 2, "request is not signed");
            }
            // /1.0/session/new, /1.0/<sid>/session/ping|delete, /1.0/<sid>/facebook/<radio|podcast>/<id>/<like|share>
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length < 3 || path[0] != "1.0")
            {
                return null;
            }
            if (path.Length == 3 && path[1] == "session" && path[2] == "new" && request.Method == "POST")
            {
                return NewSession(JSON.Instance.ToObject<SessionRequestData>(request.BodyText));
            }
            SessionRequestData session = GetSession(path[1]);
            if (path.Length == 4 && path[2] == "session")
            {
                if (session == null)
                {
                    return Error(401, 1, "session does not exist");
                }
                if (path[3] == "ping" && request.Method == "GET")
                {
                    return Response.Text(200, "{}");
                }
                if (path[3] == "delete" && request.Method == "POST")
                {
                    lock (sessions)
                    {
                        sessions.Remove(path[1]);
                    }
                    return Response.Text(200, "{}");
                }
            }
            if (path.Length == 6 && path[2] == "facebook" && (path[3] == "radio" || path[3] == "podcast"))
            {
                return Facebook(session, path[4], path[5], request);
            }
            return null;
        }

        private Response NewSession(SessionRequestData data)
        {
            if (data == null || data.tormera_kind == null)
            {
                return Error(400, 3, "missing session data");
            }
            string password;
            if (!string.IsNullOrEmpty(data.username) && (!accounts.TryGetValue(data.username, out password) || password != (data.password ?? string.Empty)))
            {
                return Error(401, 1, "user name or password is wrong");
            }
            string sessionId = Guid.NewGuid().ToString("N");
            lock (sessions)
            {
                sessions.Add(sessionId, data);
            }
            var answer = new NewSessionResponseData { session_id = sessionId, timeout = 600 };
            if (!string.IsNullOrEmpty(data.username))
            {
                answer.facebook = new FacebookData { uid = "fb-" + data.username, token = "token-" + data.username };
            }
            return Response.Text(200, JSON.Instance.ToJSON(answer, false));
        }

        // 404/1: no such session; 401/18: the session's account has no Facebook link (anonymous);
        // 400/14: id or message missing; 200 otherwise.
        private static Response Facebook(SessionRequestData session, string id, string action, Request request)
        {
            if (session == null)
            {
                return Error(404, 1, "session does not exist");
            }
            if (string.IsNullOrEmpty(session.username))
            {
                return Error(401, 18, "no facebook token for this session");
            }
            int itemId;
            if (!int.TryParse(id, out itemId))
            {
                return Error(400, 14, "invalid item id");
            }
            if (action == "like" && request.Method == "GET")
            {
                return Response.Text(200, "{}");
            }
            if (action == "share" && request.Method == "POST")
            {
                FacebookMessageData message = JSON.Instance.ToObject<FacebookMessageData>(request.BodyText);
                if (message == null || string.IsNullOrEmpty(message.station_name))
                {
                    return Error(400, 14, "missing station name");
                }
                return Response.Text(200, "{}");
            }
            return null;
        }

        private static Response Error(int status, int errorNumber, string description)
        {
            var error = new FacebookErrorResponseData { errorno = errorNumber, description = description };
            return Response.Text(status, JSON.Instance.ToJSON(error, false));
        }
    }
}
