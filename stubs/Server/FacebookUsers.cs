// Stand-in of Facebook's user graph: the users who logged in with Facebook are registered here,
// and every other registered user is their friend.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;

namespace StandInServer
{
    public sealed class FacebookUsers
    {
        /// <summary>Facebook id to first name.</summary>
        public readonly ConcurrentDictionary<string, string> Users = new ConcurrentDictionary<string, string>();

        public IEnumerable<KeyValuePair<string, string>> FriendsOf(string id)
        {
            return Users.Where(u => u.Key != id).OrderBy(u => u.Key);
        }

        /// <summary>POST register (id, first_name); GET graph/{me|id}[/picture|/friends]?access_token=id; GET picture/{id}.</summary>
        public void Handle(HttpListenerContext ctx)
        {
            string[] p = ctx.Request.Url.AbsolutePath.Substring("/facebook/".Length).Split('/');
            if (p[0] == "register")
            {
                var form = System.Web.HttpUtility.ParseQueryString(Server.Body(ctx));
                Users[form["id"]] = form["first_name"] ?? "";
                Server.Reply(ctx, 200, Json(new { id = form["id"], first_name = form["first_name"] }), "application/json");
                return;
            }
            if (p[0] == "picture" && p.Length == 2 && Users.ContainsKey(p[1]))
            {
                Server.Reply(ctx, 200, Web.BlankPng(200, 200), "image/png");
                return;
            }
            string me = ctx.Request.QueryString["access_token"] ?? "";
            string name;
            if (p[0] != "graph" || p.Length < 2 || !Users.ContainsKey(me))
            {
                Server.Reply(ctx, 400, "Invalid OAuth access token.");
                return;
            }
            string id = p[1] == "me" ? me : p[1];
            if (!Users.TryGetValue(id, out name))
                Server.Reply(ctx, 404, "Unknown user " + id);
            else if (p.Length == 2)
                Server.Reply(ctx, 200, Json(new { id, first_name = name }), "application/json");
            else if (p[2] == "picture")
            {
                // The real Graph API answers a picture request with a redirect to the image itself
                // unless redirect=false is passed; this stub always answers with the JSON data
                // form, pointing to a blank 200 by 200 PNG.
                string url = ctx.Request.Url.GetLeftPart(System.UriPartial.Authority) + "/facebook/picture/" + id;
                Server.Reply(ctx, 200, Json(new { data = new { url, width = 200, height = 200, is_silhouette = false } }), "application/json");
            }
            else if (p[2] == "friends" && id == me)
            {
                var friends = FriendsOf(me).Select(f => new { first_name = f.Value, id = f.Key }).ToList();
                Server.Reply(ctx, 200, Json(new { data = friends, summary = new { total_count = friends.Count } }), "application/json");
            }
            else
                Server.Reply(ctx, 404, "Unknown edge " + p[2]);
        }

        static string Json(object o) { return JsonConvert.SerializeObject(o); }
    }
}
