// Stand-in for the Tormera storage server (http://sync.example/1.0/<user>/storage/<collection>/), the
// Weave-style store behind the cloud sync (TormeraCloudComunicator). Per account and collection it keeps the
// WBOs posted to it: GET answers them (full, sort=index|newest, newer, limit), POST stores an array of WBOs
// with a new server timestamp and answers it with the accepted ids, DELETE drops the collection. A request
// whose "Authorization: Basic" header names no account of data/accounts.txt, or another user than the
// path's, is answered 401. After a POST or DELETE that changed a collection it publishes
// <collectionid>NAME</collectionid> on the user's node "/user_<base32 user>", so the account's running clients resync.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using fastJSON;
using IxroVex.TormeraSync.Engine;
using IxroVex.Utils;

namespace StandInServers
{
    public class StorageServer
    {
        public const string Host = "sync.example";

        private readonly Dictionary<string, string> accounts;
        // "<user>/<collection>" -> id -> the WBO as stored
        private readonly Dictionary<string, Dictionary<string, WeaveBasicObject>> collections = new Dictionary<string, Dictionary<string, WeaveBasicObject>>();
        private readonly XmppPublisher xmpp;
        private double lastModified;

        public StorageServer(string accountsFile, XmppPublisher xmpp)
        {
            this.xmpp = xmpp;
            accounts = ReadAccounts(accountsFile);
        }

        // data/accounts.txt: "<user>:<password>" a line, "#" starts a comment
        public static Dictionary<string, string> ReadAccounts(string accountsFile)
        {
            var accounts = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(accountsFile))
            {
                int colon = line.IndexOf(':');
                if (colon > 0 && !line.StartsWith("#"))
                {
                    accounts[line.Substring(0, colon)] = line.Substring(colon + 1);
                }
            }
            return accounts;
        }

        // The WBOs stored for the user's collection (deleted ones carry sortindex -1).
        public List<WeaveBasicObject> Items(string user, string collection)
        {
            lock (collections)
            {
                Dictionary<string, WeaveBasicObject> stored;
                return collections.TryGetValue(user + "/" + collection, out stored) ? stored.Values.ToList() : new List<WeaveBasicObject>();
            }
        }

        public Response Handle(Request request)
        {
            // /1.0/<user>/storage/<collection>/
            string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
            if (path.Length != 4 || path[0] != "1.0" || path[2] != "storage")
            {
                return null;
            }
            if (!IsAuthenticated(request, path[1]))
            {
                return Response.Text(401, "\"unauthorized\"");
            }
            string key = path[1] + "/" + path[3];
            lock (collections)
            {
                switch (request.Method)
                {
                    case "GET":
                        return Get(key, Query(request.Url.Query));
                    case "POST":
                        return Post(key, request.BodyText);
                    case "DELETE":
                        if (collections.Remove(key))
                        {
                            Changed(key);
                        }
                        return Response.Text(200, "true");
                }
            }
            return null;
        }

        // "<user>/<collection>" changed: the user's node gets the collection's name
        private void Changed(string key)
        {
            string[] names = key.Split('/');
            xmpp.Publish("/user_" + Base32.Encode(names[0]), "<sync><collectionid>" + names[1] + "</collectionid></sync>");
        }

        private bool IsAuthenticated(Request request, string user)
        {
            string header = request.Headers["Authorization"] ?? string.Empty;
            if (!header.StartsWith("Basic "))
            {
                return false;
            }
            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6)));
            }
            catch (FormatException)
            {
                return false;
            }
            string password;
            return accounts.TryGetValue(user, out password) && credentials == user + ":" + password;
        }

        private static Dictionary<string, string> Query(string query)
        {
            var values = new Dictionary<string, string>();
            foreach (string pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                values[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return values;
        }

        private Response Get(string key, Dictionary<string, string> query)
        {
            Dictionary<string, WeaveBasicObject> stored;
            IEnumerable<WeaveBasicObject> wbos = collections.TryGetValue(key, out stored) ? stored.Values : Enumerable.Empty<WeaveBasicObject>();
            string value;
            if (query.TryGetValue("newer", out value))
            {
                double newer = double.Parse(value, CultureInfo.InvariantCulture);
                wbos = wbos.Where(w => w.modified > newer);
            }
            if (query.TryGetValue("sort", out value))
            {
                wbos = value == "newest" ? wbos.OrderByDescending(w => w.modified) : value == "index" ? wbos.OrderByDescending(w => w.sortindex) : wbos;
            }
            if (query.TryGetValue("limit", out value))
            {
                wbos = wbos.Take(int.Parse(value, CultureInfo.InvariantCulture));
            }
            if (query.TryGetValue("full", out value) && value == "true")
            {
                return Response.Text(200, new WBOToJSONConverter(true).Convert(wbos.ToList()));
            }
            return Response.Text(200, JSON.Instance.ToJSON(wbos.Select(w => w.id).ToList(), false));
        }

        private Response Post(string key, string body)
        {
            if (!body.TrimStart().StartsWith("["))
            {
                return Response.Text(400, "\"a JSON array of WBOs is expected\"");
            }
            double modified = Math.Max(Math.Round(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds, 2), Math.Round(lastModified + 0.01, 2));
            lastModified = modified;
            Dictionary<string, WeaveBasicObject> stored;
            if (!collections.TryGetValue(key, out stored))
            {
                collections[key] = stored = new Dictionary<string, WeaveBasicObject>();
            }
            var success = new List<string>();
            var failed = new Dictionary<string, string>();
            foreach (WeaveBasicObject wbo in new WBOToJSONConverter(true).ConvertBack(body))
            {
                if (string.IsNullOrEmpty(wbo.id) || wbo.payload == null)
                {
                    failed[wbo.id ?? string.Empty] = "id and payload are required";
                    continue;
                }
                stored[wbo.id] = new WeaveBasicObject(wbo.id, wbo.payload) { modified = modified, sortindex = wbo.sortindex };
                success.Add(wbo.id);
            }
            if (success.Count > 0)
            {
                Changed(key);
            }
            var answer = new Dictionary<string, object> { { "modified", modified }, { "success", success }, { "failed", failed } };
            return Response.Text(200, JSON.Instance.ToJSON(answer, false));
        }
    }
}
