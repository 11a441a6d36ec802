// Stand-in for Facebook's sign-in (https://www.facebook.com/dialog/oauth, the OAuth dialog of the implicit
// flow) and graph (https://graph.facebook.com/me). The dialog shows a login form; a POST of the e-mail and
// password of a user of data/facebook_users.txt issues an access token and redirects to redirect_uri with
// #access_token=...; /me answers the id and name of the user a token was issued for.
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using fastJSON;

namespace StandInServers
{
    public class FacebookUser
    {
        public string Id;
        public string Name;
        public string Email;
        public string Password;
    }

    public class FacebookServer
    {
        public const string DialogHost = "www.facebook.com";
        public const string GraphHost = "graph.facebook.com";

        private readonly List<FacebookUser> users = new List<FacebookUser>();
        private readonly Dictionary<string, FacebookUser> tokens = new Dictionary<string, FacebookUser>();

        // Tab-separated lines: user id, name, e-mail, password.
        public FacebookServer(string dataFile)
        {
            foreach (string line in File.ReadAllLines(dataFile))
            {
                string[] fields = line.Split('\t');
                if (fields.Length == 4 && !line.StartsWith("#"))
                {
                    users.Add(new FacebookUser { Id = fields[0], Name = fields[1], Email = fields[2], Password = fields[3] });
                }
            }
        }

        // The user an access token was issued for, or null.
        public FacebookUser UserOfToken(string token)
        {
            lock (tokens)
            {
                FacebookUser user;
                return token != null && tokens.TryGetValue(token, out user) ? user : null;
            }
        }

        public Response HandleDialog(Request request)
        {
            string redirectUri = HttpUtility.ParseQueryString(request.Url.Query)["redirect_uri"];
            if (request.Url.AbsolutePath != "/dialog/oauth" || string.IsNullOrEmpty(redirectUri))
            {
                return null;
            }
            var form = HttpUtility.ParseQueryString(request.BodyText);
            FacebookUser user = users.Find(u => u.Email == form["email"] && u.Password == form["pass"]);
            if (request.Method != "POST" || user == null)
            {
                return new Response
                {
                    ContentType = "text/html; charset=utf-8",
                    Body = System.Text.Encoding.UTF8.GetBytes("<html><body><form method=\"post\" action=\"" + HttpUtility.HtmlAttributeEncode(request.Url.PathAndQuery) +
                        "\">E-mail <input name=\"email\"/> Password <input name=\"pass\" type=\"password\"/> <input type=\"submit\" value=\"Log in\"/></form></body></html>")
                };
            }
            string token = Guid.NewGuid().ToString("N");
            lock (tokens)
            {
                tokens.Add(token, user);
            }
            var redirect = new Response { Status = 302 };
            redirect.Headers["Location"] = redirectUri + "#access_token=" + token + "&expires_in=3600";
            return redirect;
        }

        public Response HandleGraph(Request request)
        {
            if (request.Url.AbsolutePath != "/me")
            {
                return null;
            }
            FacebookUser user = UserOfToken(HttpUtility.ParseQueryString(request.Url.Query)["access_token"]);
            if (user == null)
            {
                return Response.Text(400, "{\"error\":{\"message\":\"Invalid OAuth access token.\",\"type\":\"OAuthException\",\"code\":190}}");
            }
            return Response.Text(200, JSON.Instance.ToJSON(new Dictionary<string, object> { { "id", user.Id }, { "name", user.Name } }, false));
        }
    }
}
