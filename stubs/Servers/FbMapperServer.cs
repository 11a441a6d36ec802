// Stand-in for the Facebook-to-account mapping service (https://fbm.mapping.example/fbm/1.0): keeps accounts
// and the Facebook user each is mapped to. It creates temporary accounts for a Facebook user, makes them
// permanent under a login of their own, remaps, looks up (a temporary account's password is handed out with
// it, the client signs in with it) and deletes mappings. Access tokens are checked
// against the Facebook stand-in, requests on /user/<base32 login> need "Authorization: Basic" of that
// account, and failures carry the service's error numbers: 1 Facebook user not mapped, 3 token invalid,
// 4 no such account, 6 Facebook user mapped to another account, 7 authentication failed, 11 login exists.
using System;
using System.Collections.Generic;
using System.Text;
using fastJSON;
using FbLogin;
using IxroVex.Utils;

namespace StandInServers
{
    public class FbMapperServer
    {
        public const string Host = "fbm.mapping.example";
        private const string BasePath = "/fbm/1.0/";

        private class Account
        {
            public string Login;
            public string Password;
            public string UserId;
            public bool Permanent;
            public string DeviceId;
            public string FacebookUid;
            public string AccessToken;
            public string FacebookName;
        }

        private readonly FacebookServer facebook;
        private readonly List<Account> accounts = new List<Account>();

        public FbMapperServer(FacebookServer facebook)
        {
            this.facebook = facebook;
        }

        public Response Handle(Request request)
        {
            string[] path = request.Url.AbsolutePath.StartsWith(BasePath) ? request.Url.AbsolutePath.Substring(BasePath.Length).Split('/') : new string[0];
            lock (accounts)
            {
                if (path.Length == 2 && path[0] == "facebook" && request.Method == "GET")
                {
                    Account mapped = accounts.Find(a => a.FacebookUid == path[1]);
                    return mapped == null ? Error(404, 1, "facebook user is not mapped") :
                        Json(new ServerAl(mapped.Login, mapped.Permanent ? "1" : "0", mapped.UserId, mapped.Permanent ? string.Empty : mapped.Password));
                }
                if (path.Length == 1 && path[0] == "user" && request.Method == "PUT")
                {
                    return CreateTemporaryAccount(JSON.Instance.ToObject<ServerFb>(request.BodyText));
                }
                if (path.Length < 2 || path[0] != "user" || path.Length > 3 || (path.Length == 3 && path[2] != "facebook"))
                {
                    return null;
                }
                Account account = accounts.Find(a => Base32.Encode(a.Login) == path[1]);
                if (account == null)
                {
                    return Error(404, 4, "no such account");
                }
                string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(account.Login + ":" + account.Password));
                if (request.Headers["Authorization"] != "Basic " + credentials)
                {
                    return Error(401, 7, "authentication failed");
                }
                if (path.Length == 3 && request.Method == "GET")
                {
                    return Json(new ClientFb { deviceid = account.DeviceId ?? string.Empty, facebookuid = account.FacebookUid ?? "0", access_token = account.AccessToken ?? string.Empty, facebookname = account.FacebookName ?? string.Empty });
                }
                if (path.Length == 3 && request.Method == "POST")
                {
                    return Map(account, JSON.Instance.ToObject<ServerFb>(request.BodyText), request.Headers["X-Force-Tormera-Remap"] == "True");
                }
                if (request.Method == "POST")
                {
                    var body = (Dictionary<string, object>)JSON.Instance.Parse(request.BodyText);
                    string login = (string)body["tormeralogin"];
                    if (accounts.Exists(a => a != account && a.Login == login))
                    {
                        return Error(409, 11, "login already exists");
                    }
                    account.Login = login;
                    account.Password = (string)body["password"];
                    account.Permanent = true;
                    return Response.Text(200, "{}");
                }
                if (request.Method == "DELETE")
                {
                    account.FacebookUid = account.AccessToken = account.FacebookName = account.DeviceId = null;
                    return Response.Text(200, "{}");
                }
            }
            return null;
        }

        private Response CreateTemporaryAccount(ServerFb request)
        {
            FacebookUser user = facebook.UserOfToken(request.access_token);
            if (user == null || user.Id != request.facebookuid)
            {
                return Error(400, 3, "facebook token is invalid");
            }
            if (accounts.Exists(a => a.FacebookUid == user.Id))
            {
                return Error(409, 6, "facebook user is mapped to another account");
            }
            var account = new Account { Login = "fb" + user.Id, Password = Guid.NewGuid().ToString("N").Substring(0, 12), UserId = (accounts.Count + 1).ToString() };
            accounts.Add(account);
            Map(account, request, false);
            return Json(new ServerAl(account.Login, "0", account.UserId, account.Password));
        }

        private Response Map(Account account, ServerFb request, bool force)
        {
            FacebookUser user = facebook.UserOfToken(request.access_token);
            if (user == null || user.Id != request.facebookuid)
            {
                return Error(400, 3, "facebook token is invalid");
            }
            Account other = accounts.Find(a => a != account && a.FacebookUid == user.Id);
            if (other != null && !force)
            {
                return Error(409, 6, "facebook user is mapped to another account");
            }
            if (other != null)
            {
                other.FacebookUid = other.AccessToken = other.FacebookName = other.DeviceId = null;
            }
            account.FacebookUid = user.Id;
            account.FacebookName = user.Name;
            account.AccessToken = request.access_token;
            account.DeviceId = request.device;
            return Response.Text(200, "{}");
        }

        private static Response Json(object value)
        {
            return Response.Text(200, JSON.Instance.ToJSON(value, false));
        }

        // The service's error body: the client reads the number after `errorno": `.
        private static Response Error(int status, int errorNumber, string description)
        {
            return Response.Text(status, string.Format("{{\"description\": \"{1}\", \"errorno\": {0}}}", errorNumber, description));
        }
    }
}
