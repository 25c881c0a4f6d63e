// Stand-in of the PlayFab back end: accounts, user data, statistics, leaderboards, title data, matchmaking, cloud script.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public sealed class PlayFabBackend
    {
        sealed class Account
        {
            public string Id, Name;
            public DateTime Created, LastLogin;
            /// <summary>Login identity (Custom, AndroidDevice, IOSDevice, Facebook) to the id linked for it.</summary>
            public Dictionary<string, string> Links = new Dictionary<string, string>();
            public Dictionary<string, Record> Data = new Dictionary<string, Record>();
            public Dictionary<string, Statistic> Statistics = new Dictionary<string, Statistic>();
        }

        sealed class Record { public string Value, Permission; public DateTime LastUpdated; }
        sealed class Statistic { public int Value; public uint Version; }

        /// <summary>What is saved to the GAME_SERVER_DATA file.</summary>
        sealed class Store
        {
            public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();
            public Dictionary<string, string> TitleData = new Dictionary<string, string>();
            public Dictionary<string, uint> StatisticVersions = new Dictionary<string, uint>();
        }

        sealed class Game
        {
            public string LobbyID, GameMode, Region, State = "Open";
            public DateTime Start = DateTime.UtcNow, Heartbeat = DateTime.UtcNow;
            public Dictionary<string, string> Tags = new Dictionary<string, string>();
            public List<string> Players = new List<string>();
            /// <summary>Matchmaker ticket to the player it was given to, until redeemed.</summary>
            public Dictionary<string, string> Tickets = new Dictionary<string, string>();
        }

        sealed class Failure : Exception
        {
            public readonly string Code;
            public Failure(string code, string message) : base(message) { Code = code; }
        }

        readonly Server server;
        readonly string file = Environment.GetEnvironmentVariable("GAME_SERVER_DATA");
        readonly Store store = new Store();
        readonly Dictionary<string, string> sessions = new Dictionary<string, string>();
        readonly Dictionary<string, Game> games = new Dictionary<string, Game>();

        public PlayFabBackend(Server server)
        {
            this.server = server;
            if (!string.IsNullOrEmpty(file) && File.Exists(file))
                store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(file));
            server.Route("/playfab/", Handle);
        }

        void Handle(HttpListenerContext ctx)
        {
            // Only the Client API is served here: the part of the path after /playfab/Client/
            // names the call. Real PlayFab also offers Server and Admin APIs.
            string api = ctx.Request.Url.AbsolutePath.Substring("/playfab/Client/".Length);
            var request = JObject.Parse(Server.Body(ctx));
            string reply;
            int status = 200;
            lock (store)
            {
                try
                {
                    string ticket = ctx.Request.Headers["X-Authorization"], id;
                    Account me = null;
                    if (ticket != null && sessions.TryGetValue(ticket, out id)) store.Accounts.TryGetValue(id, out me);
                    // Session tickets live only in memory and never expire here, so a restart logs
                    // everyone out. PlayFab tickets instead expire after 24 hours.
                    if (me == null && !api.StartsWith("Login")) { status = 401; throw new Failure("NotAuthenticated", "This API method requires a logged-in player"); }
                    reply = JsonConvert.SerializeObject(new { code = 200, status = "OK", data = Call(api, request, me) });
                    if (!string.IsNullOrEmpty(file)) File.WriteAllText(file, JsonConvert.SerializeObject(store, Formatting.Indented));
                }
                catch (Failure e)
                {
                    status = status == 200 ? 400 : status;
                    // The error body carries no numeric errorCode field, unlike the error
                    // responses of PlayFab.
                    reply = JsonConvert.SerializeObject(new { code = status, status = "BadRequest", error = e.Code, errorMessage = e.Message });
                }
            }
            Server.Reply(ctx, status, reply, "application/json");
        }

        object Call(string api, JObject r, Account me)
        {
            switch (api)
            {
                case "LoginWithCustomID": return Login(r, "Custom", (string)r["CustomId"]);
                case "LoginWithAndroidDeviceID": return Login(r, "AndroidDevice", (string)r["AndroidDeviceId"]);
                case "LoginWithIOSDeviceID": return Login(r, "IOSDevice", (string)r["DeviceId"]);
                // The access token itself becomes the linked Facebook id and is never checked with
                // Facebook, whereas PlayFab validates the token.
                case "LoginWithFacebook": return Login(r, "Facebook", (string)r["AccessToken"]);
                case "LinkCustomID": return Link(me, r, "Custom", (string)r["CustomId"]);
                case "LinkAndroidDeviceID": return Link(me, r, "AndroidDevice", (string)r["AndroidDeviceId"]);
                case "LinkIOSDeviceID": return Link(me, r, "IOSDevice", (string)r["DeviceId"]);
                case "LinkFacebookAccount": return Link(me, r, "Facebook", (string)r["AccessToken"]);
                case "UnlinkCustomID": return Unlink(me, "Custom");
                case "UnlinkAndroidDeviceID": return Unlink(me, "AndroidDevice");
                case "UnlinkIOSDeviceID": return Unlink(me, "IOSDevice");
                case "UnlinkFacebookAccount": return Unlink(me, "Facebook");
                case "GetPlayFabIDsFromFacebookIDs":
                    return new { Data = r["FacebookIDs"].Select(f => Find("Facebook", (string)f)).Where(a => a != null).Select(a => new { FacebookId = a.Links["Facebook"], PlayFabId = a.Id }) };
                case "UpdateUserTitleDisplayName":
                    string name = (string)r["DisplayName"];
                    // Only the length is checked. PlayFab also rejects a display name another
                    // player already uses (NameNotAvailable), which this stub never does.
                    if (name == null || name.Length < 3 || name.Length > 25) throw new Failure("InvalidParams", "DisplayName must be 3 to 25 characters long");
                    me.Name = name;
                    return new { DisplayName = name };
                case "UpdateUserData":
                    foreach (var p in (JObject)r["Data"] ?? new JObject())
                    {
                        if (p.Value.Type == JTokenType.Null) me.Data.Remove(p.Key);
                        else me.Data[p.Key] = new Record { Value = (string)p.Value, Permission = (string)r["Permission"] ?? "Private", LastUpdated = DateTime.UtcNow };
                    }
                    return new { };
                case "GetUserData":
                    Account who = me;
                    string other = (string)r["PlayFabId"];
                    if (!string.IsNullOrEmpty(other) && !store.Accounts.TryGetValue(other, out who)) throw new Failure("AccountNotFound", "User not found");
                    var keys = Keys(r);
                    return new { PlayFabId = who.Id, Data = who.Data.Where(d => (keys == null || keys.Contains(d.Key)) && (who == me || d.Value.Permission == "Public")).ToDictionary(d => d.Key, d => d.Value) };
                case "GetTitleData":
                    var titleKeys = Keys(r);
                    return new { Data = store.TitleData.Where(d => titleKeys == null || titleKeys.Contains(d.Key)).ToDictionary(d => d.Key, d => d.Value) };
                case "UpdatePlayerStatistics":
                    foreach (var s in r["Statistics"] ?? new JArray())
                    {
                        string stat = (string)s["StatisticName"];
                        if (!store.StatisticVersions.ContainsKey(stat)) store.StatisticVersions[stat] = 0;
                        // Each value simply replaces the last one. There is no aggregation method
                        // such as Max or Sum, and no check that the title lets clients post
                        // statistics, as PlayFab has.
                        me.Statistics[stat] = new Statistic { Value = (int)s["Value"], Version = store.StatisticVersions[stat] };
                    }
                    return new { };
                case "GetPlayerStatistics":
                    var names = r["StatisticNames"] == null ? new List<string>() : r["StatisticNames"].ToObject<List<string>>();
                    return new { Statistics = Current(me).Where(s => names.Count == 0 || names.Contains(s.Key)).Select(s => new { StatisticName = s.Key, s.Value.Value, s.Value.Version }) };
                case "GetPlayerStatisticVersions":
                    uint version;
                    if (!store.StatisticVersions.TryGetValue((string)r["StatisticName"] ?? "", out version)) throw new Failure("StatisticNotFound", "Statistic not found");
                    return new { StatisticVersions = new[] { new { StatisticName = (string)r["StatisticName"], Version = version } } };
                case "GetLeaderboard": return Leaderboard(r, null);
                case "GetLeaderboardAroundPlayer": return Leaderboard(r, me);
                case "GetPhotonAuthenticationToken":
                    return new { PhotonCustomAuthenticationToken = me.Id + "-" + (string)r["PhotonApplicationId"] + "-" + Guid.NewGuid().ToString("N") };
                // Only Facebook friends can be returned. Friends added through PlayFab's own
                // friend calls are neither stored nor listed here.
                case "GetFriendsList": return Friends(r, me);
                case "GetCurrentGames":
                    string mode = (string)r["GameMode"], region = (string)r["Region"];
                    var found = Games().Where(g => (mode == null || g.GameMode == mode) && (region == null || g.Region == region)).Select(g => new
                    {
                        g.LobbyID, g.GameMode, g.Region, g.Tags, GameServerStateEnum = g.State, RunTime = (uint)(DateTime.UtcNow - g.Start).TotalSeconds, PlayerUserIds = g.Players
                    }).ToList();
                    return new { GameCount = found.Count, Games = found };
                case "Matchmake":
                    var game = Games().FirstOrDefault(g => g.LobbyID == (string)r["LobbyId"]);
                    if (game == null || game.State != "Open") return new { Status = game == null ? "GameNotFound" : "SessionClosed" };
                    string matchTicket = Guid.NewGuid().ToString("N");
                    game.Tickets[matchTicket] = me.Id;
                    return new { game.LobbyID, Ticket = matchTicket, Status = "Complete" };
                case "ExecuteCloudScript":
                    string function = (string)r["FunctionName"];
                    // Cloud script is a fixed set of C# cases rather than uploaded JavaScript. Its
                    // error carries no StackTrace, unlike PlayFab's script errors.
                    try { return new { FunctionName = function, FunctionResult = CloudScript(function, r["FunctionParameter"] as JObject ?? new JObject(), me) }; }
                    catch (Failure e) { return new { FunctionName = function, Error = new { Error = e.Code, e.Message } }; }
            }
            throw new Failure("APINotFound", "No API method " + api);
        }

        object Login(JObject r, string identity, string key)
        {
            if (string.IsNullOrEmpty(key)) throw new Failure("InvalidParams", identity + " id is required");
            var account = Find(identity, key);
            if (account == null)
            {
                if ((bool?)r["CreateAccount"] != true) throw new Failure("AccountNotFound", "User not found");
                account = new Account { Id = Guid.NewGuid().ToString("N").Substring(0, 16).ToUpperInvariant(), Created = DateTime.UtcNow };
                account.Links[identity] = key;
                store.Accounts[account.Id] = account;
            }
            account.LastLogin = DateTime.UtcNow;
            string ticket = account.Id + "-" + Guid.NewGuid().ToString("N");
            sessions[ticket] = account.Id;
            var info = r["InfoRequestParameters"];
            return new
            {
                SessionTicket = ticket, PlayFabId = account.Id,
                InfoResultPayload = info == null ? null : new
                {
                    AccountInfo = (bool?)info["GetUserAccountInfo"] == true ? new { PlayFabId = account.Id } : null,
                    PlayerProfile = (bool?)info["GetPlayerProfile"] == true ? new { DisplayName = account.Name, account.LastLogin } : null
                }
            };
        }

        /// <summary>A link claimed by another account fails unless forced, which moves it here; so does a second link of the same kind.</summary>
        object Link(Account me, JObject r, string identity, string key)
        {
            if (string.IsNullOrEmpty(key)) throw new Failure("InvalidParams", identity + " id is required");
            bool force = (bool?)r["ForceLink"] == true;
            var owner = Find(identity, key);
            if (owner != null && owner != me)
            {
                if (!force) throw new Failure("LinkedAccountAlreadyClaimed", "Another account is already linked to this " + identity + " id");
                owner.Links.Remove(identity);
            }
            else if (me.Links.ContainsKey(identity) && !force)
                throw new Failure("AccountAlreadyLinked", "This account is already linked to a " + identity + " id");
            me.Links[identity] = key;
            return new { };
        }

        object Unlink(Account me, string identity)
        {
            if (!me.Links.Remove(identity)) throw new Failure("AccountNotLinked", "No " + identity + " id is linked to this account");
            return new { };
        }

        Account Find(string identity, string key)
        {
            string linked;
            return store.Accounts.Values.FirstOrDefault(a => a.Links.TryGetValue(identity, out linked) && linked == key);
        }

        static List<string> Keys(JObject r)
        {
            return r["Keys"] == null ? null : r["Keys"].ToObject<List<string>>();
        }

        /// <summary>The player's statistics of the current versions.</summary>
        IEnumerable<KeyValuePair<string, Statistic>> Current(Account a)
        {
            return a.Statistics.Where(s => s.Value.Version == store.StatisticVersions[s.Key]);
        }

        object Leaderboard(JObject r, Account around)
        {
            string stat = (string)r["StatisticName"];
            var ranked = store.Accounts.Values.Select(a => new { a, s = Current(a).FirstOrDefault(s => s.Key == stat).Value }).Where(x => x.s != null)
                .OrderByDescending(x => x.s.Value).ThenBy(x => x.a.Created).ToList();
            int count = Math.Min((int?)r["MaxResultsCount"] ?? 10, 100), start = (int?)r["StartPosition"] ?? 0;
            if (around != null)
            {
                int at = ranked.FindIndex(x => x.a == around);
                start = Math.Max(0, Math.Min((at < 0 ? ranked.Count : at) - count / 2, ranked.Count - count));
            }
            return new { Leaderboard = ranked.Select((x, i) => new { PlayFabId = x.a.Id, DisplayName = x.a.Name, StatValue = x.s.Value, Position = i }).Skip(start).Take(count) };
        }

        /// <summary>The Facebook friends of the player's linked Facebook user who have a PlayFab account linked to theirs.</summary>
        object Friends(JObject r, Account me)
        {
            string facebookId;
            var friends = (bool?)r["IncludeFacebookFriends"] == true && me.Links.TryGetValue("Facebook", out facebookId)
                ? server.Facebook.FriendsOf(facebookId).Select(u => Find("Facebook", u.Key)).Where(a => a != null) : Enumerable.Empty<Account>();
            var show = r["ProfileConstraints"];
            Func<string, bool> shown = flag => show != null && (bool?)show[flag] == true;
            return new
            {
                Friends = friends.Select(a => new
                {
                    FriendPlayFabId = a.Id,
                    Profile = show == null ? null : new
                    {
                        DisplayName = shown("ShowDisplayName") ? a.Name : null,
                        LastLogin = shown("ShowLastLogin") ? a.LastLogin : (DateTime?)null,
                        LinkedAccounts = shown("ShowLinkedAccounts") ? a.Links.Select(l => new { Platform = l.Key, PlatformUserId = l.Value }) : null
                    }
                })
            };
        }

        /// <summary>The registered games whose Photon room (named after the lobby) is alive; a game whose heartbeat stopped five minutes ago is dropped.</summary>
        IEnumerable<Game> Games()
        {
            foreach (var g in games.Values.Where(g => DateTime.UtcNow - g.Heartbeat > TimeSpan.FromMinutes(5)).ToList()) games.Remove(g.LobbyID);
            return games.Values.Where(g => server.Photon.HasRoom(g.LobbyID));
        }

        Game GameOf(JObject p)
        {
            Game g;
            if (!games.TryGetValue((string)p["LobbyID"] ?? "", out g)) throw new Failure("GameNotFound", "No game with lobby " + p["LobbyID"]);
            return g;
        }

        /// <summary>The cloud-script functions the game calls, over the game registry and the accounts.</summary>
        object CloudScript(string function, JObject p, Account me)
        {
            Game g;
            switch (function)
            {
                case "registerGame":
                    // A friend game (it names the friend's tag) is listed under "FriendGame" in its region, a ranked game under its lobby name.
                    bool friendGame = p["FriendTagName"] != null;
                    g = new Game { LobbyID = Guid.NewGuid().ToString("N").Substring(0, 12), GameMode = friendGame ? "FriendGame" : (string)p["LobbyID"], Region = (string)(p["Region"] ?? p["LobbyID"]) };
                    g.Players.Add(me.Id);
                    foreach (var tag in new[] { "RankName:Rank", "FriendTagName:ExpectedFriend", "ModeTagName:Mode" }.Select(t => t.Split(':')))
                        if (p[tag[0]] != null) g.Tags[(string)p[tag[0]]] = (string)p[tag[1]];
                    games[g.LobbyID] = g;
                    return new { Message = new { LobbyId = g.LobbyID } };
                case "deregisterGame":
                    games.Remove(GameOf(p).LobbyID);
                    return new { Message = "Game deregistered" };
                case "setGameServerInstanceState":
                    GameOf(p).State = (string)p["State"];
                    return new { Message = "State set" };
                case "refreshGameServerInstanceHeartbeat":
                    GameOf(p).Heartbeat = DateTime.UtcNow;
                    return new { Message = "Heartbeat refreshed" };
                case "redeemMatchmakerTicket":
                    string player = null;
                    bool valid = games.TryGetValue((string)p["Lobby"] ?? "", out g) && g.Tickets.TryGetValue((string)p["Ticket"] ?? "", out player);
                    if (valid)
                    {
                        g.Tickets.Remove((string)p["Ticket"]);
                        g.Players.Add(player);
                    }
                    return new { TicketIsValid = valid };
                case "deleteUser":
                    if (!store.Accounts.Remove((string)p["PlayfabID"] ?? "")) throw new Failure("AccountNotFound", "User not found");
                    return new { Message = "User deleted" };
            }
            throw new Failure("CloudScriptNotFound", "No cloud-script function " + function);
        }
    }
}
