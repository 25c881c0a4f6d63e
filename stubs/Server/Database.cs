// Stand-in of the game's legacy PHP database endpoints that DataBaseManager posts to: an in-memory user table
// (a user id per device id, a profile row per user id, Facebook id links). POST /db/{folder}{name}.php, form fields as sent.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public sealed class Database
    {
        static readonly string[] Numbers = { "level", "currentexp", "normalizedlevel", "coin", "flag", "totalgames", "wongames", "losegames", "winstreak", "currentWinStreak",
            "totalshots", "goals", "sidegoals", "cornergoals", "goalstreak", "currentGoalStreak", "cup0", "cup1", "cup2", "profilepic" };

        readonly object gate = new object();
        readonly Dictionary<string, int> devices = new Dictionary<string, int>();
        readonly Dictionary<string, int> facebook = new Dictionary<string, int>();
        readonly Dictionary<int, JObject> users = new Dictionary<int, JObject>(); // null until the profile row is inserted
        int lastId;

        public Database(Server server)
        {
            server.Route("/db/", Handle);
        }

        void Handle(HttpListenerContext ctx)
        {
            var form = System.Web.HttpUtility.ParseQueryString(Server.Body(ctx));
            string reply;
            lock (gate) reply = Answer(Path.GetFileNameWithoutExtension(ctx.Request.Url.AbsolutePath), form);
            if (reply == null) Server.Reply(ctx, 404, "not found");
            else Server.Reply(ctx, 200, reply);
        }

        string Answer(string php, NameValueCollection f)
        {
            int id;
            int.TryParse(f["id"], out id);
            JObject row;
            users.TryGetValue(id, out row);
            string device = f["device_id"] ?? "", fb = f["fb_id"] ?? "";
            switch (php)
            {
                case "getUser":
                    return devices.TryGetValue(device, out id) ? id.ToString() : "FAIL";
                case "insertUser":
                    if (devices.ContainsKey(device)) return "EXIST";
                    users[++lastId] = null;
                    devices[device] = lastId;
                    return lastId.ToString();
                case "getFBUser":
                    return facebook.TryGetValue(fb, out id) ? id.ToString() : "FAIL";
                case "checkUser":
                    return facebook.FirstOrDefault(l => l.Value == id).Key ?? "FAIL";
                case "insertFBUser":
                    if (!users.ContainsKey(id) || fb == "") return "FAIL";
                    foreach (var old in facebook.Where(l => l.Value == id).ToList()) facebook.Remove(old.Key);
                    facebook[fb] = id;
                    return "SUCCESS";
                case "getUserData":
                    return row == null ? "FAIL" : row.ToString(Formatting.None);
                case "getLevelGames":
                    return row == null ? "FAIL" : new JObject { ["id"] = id, ["name"] = row["name"], ["level"] = row["level"], ["totalgames"] = row["totalgames"], ["wongames"] = row["wongames"] }.ToString(Formatting.None);
                case "insertUserData":
                    if (!users.ContainsKey(id)) return "FAIL";
                    row = users[id] = new JObject { ["id"] = id, ["name"] = "" };
                    foreach (string n in Numbers) row[n] = n == "level" || n == "normalizedlevel" ? 1 : 0;
                    break;
                case "normalizeLevel":
                    if (row == null) return "FAIL";
                    row["normalizedlevel"] = int.TryParse(f["level"], out int level) ? level : 1;
                    break;
                case "updateCoin":
                case "updateUserData":
                case "updateProfilePic":
                case "updateFlag":
                case "updateName":
                    if (row == null) return "FAIL";
                    break;
                default:
                    return null;
            }
            foreach (string k in f.AllKeys)
            {
                int v;
                if (k == "name") row[k] = f[k];
                else if (Numbers.Contains(k) && int.TryParse(f[k], out v)) row[k] = v;
            }
            return "SUCCESS";
        }
    }
}
