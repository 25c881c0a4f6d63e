// Stand-in of the Photon relay: rooms, players and their properties, RPCs, friends' online state.
// POST /photon/op {op, c, ...} runs an operation; GET /photon/poll?c= takes the client's events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandInServer
{
    public sealed class PhotonRelay
    {
        sealed class Peer
        {
            public string Id, User, Nick;
            public JObject Props = new JObject();
            public Room Room;
            public int Actor;
            public bool Lobby;
            public DateTime Seen = DateTime.UtcNow;
            public JArray Events = new JArray();
        }

        sealed class Room
        {
            public string Name;
            public bool Open, Visible, Publish;
            public int Max, Master, NextActor = 1;
            public JObject Props;
            public string[] Lobby;
            public readonly List<Peer> Players = new List<Peer>();
            public bool Full { get { return Max > 0 && Players.Count >= Max; } }
        }

        static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        readonly object gate = new object();
        readonly Dictionary<string, Peer> peers = new Dictionary<string, Peer>();
        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();

        public PhotonRelay(Server server)
        {
            server.Route("/photon/", Handle);
        }

        void Handle(HttpListenerContext ctx)
        {
            bool poll = ctx.Request.Url.AbsolutePath.EndsWith("/poll");
            JObject q = poll ? new JObject { ["c"] = ctx.Request.QueryString["c"] } : JObject.Parse(Server.Body(ctx));
            JObject reply;
            lock (gate)
            {
                foreach (Peer gone in peers.Values.Where(p => DateTime.UtcNow - p.Seen > Timeout).ToList()) Drop(gone);
                if ((string)q["op"] == "connect")
                {
                    var p = new Peer { Id = (string)q["c"], User = (string)q["user"] ?? (string)q["c"], Nick = (string)q["nick"] };
                    peers[p.Id] = p;
                    // The region is always "eu" here, whereas a real Photon connection reports the
                    // region it was actually made to.
                    reply = new JObject { ["e"] = "connected", ["region"] = "eu", ["user"] = p.User, ["st"] = Stats() };
                }
                else
                {
                    Peer me;
                    peers.TryGetValue((string)q["c"] ?? "", out me);
                    reply = me == null ? null : poll ? Poll(me) : Op(me, q);
                }
            }
            if (reply == null) Server.Reply(ctx, 404, "unknown client");
            else Server.Reply(ctx, 200, reply.ToString(Formatting.None), "application/json");
        }

        public bool HasRoom(string name)
        {
            lock (gate) return rooms.ContainsKey(name);
        }

        JObject Poll(Peer me)
        {
            me.Seen = DateTime.UtcNow;
            var reply = new JObject { ["ev"] = me.Events, ["st"] = Stats() };
            me.Events = new JArray();
            if (me.Lobby)
                reply["rooms"] = new JArray(rooms.Values.Where(r => r.Visible).Select(r => new JObject
                {
                    ["n"] = r.Name, ["c"] = r.Players.Count, ["m"] = r.Max, ["o"] = r.Open,
                    ["p"] = new JObject(r.Props.Properties().Where(x => r.Lobby.Contains(x.Name)))
                }));
            return reply;
        }

        JArray Stats()
        {
            int inRooms = peers.Values.Count(p => p.Room != null);
            return new JArray(peers.Count, rooms.Count, peers.Count - inRooms, inRooms);
        }

        JObject Op(Peer me, JObject q)
        {
            me.Seen = DateTime.UtcNow;
            string op = (string)q["op"];
            Room r = me.Room;
            switch (op)
            {
                case "create":
                    string name = string.IsNullOrEmpty((string)q["name"]) ? Guid.NewGuid().ToString("N") : (string)q["name"];
                    if (rooms.TryGetValue(name, out r))
                    {
                        if ((bool)q["join"]) Join(me, r, q, false);
                        else Fail(me, op, 32766, "A game with the specified id already exist.");
                        break;
                    }
                    r = rooms[name] = new Room
                    {
                        Name = name, Open = (bool)q["o"], Visible = (bool)q["v"], Max = (int)q["m"], Publish = (bool)q["pub"],
                        Props = (JObject)q["p"], Lobby = q["l"].ToObject<string[]>()
                    };
                    Join(me, r, q, true);
                    break;
                case "join":
                    if (!rooms.TryGetValue((string)q["name"], out r)) Fail(me, op, 32758, "Game does not exist");
                    else if (!r.Open) Fail(me, op, 32764, "Game closed");
                    else if (r.Full) Fail(me, op, 32765, "Game full");
                    else Join(me, r, q, false);
                    break;
                case "random":
                    int max = (int)q["m"];
                    var exp = ((JObject)q["exp"]).Properties();
                    r = rooms.Values.FirstOrDefault(x => x.Open && x.Visible && !x.Full && (max == 0 || x.Max == max)
                        && exp.All(e => x.Lobby.Contains(e.Name) && JToken.DeepEquals(x.Props[e.Name], e.Value)));
                    if (r == null) Fail(me, op, 32760, "No match found");
                    else Join(me, r, q, false);
                    break;
                case "leave":
                    Leave(me);
                    me.Events.Add(new JObject { ["e"] = "leftroom" });
                    break;
                case "lobby":
                    me.Lobby = true;
                    me.Events.Add(new JObject { ["e"] = "lobby" });
                    break;
                case "props":
                    if (r == null) break;
                    int actor = (int)q["a"];
                    Peer owner = r.Players.FirstOrDefault(p => p.Actor == actor);
                    if (actor != 0 && owner == null) break;
                    JObject into = actor == 0 ? r.Props : owner.Props;
                    foreach (JProperty x in ((JObject)q["p"]).Properties())
                        if (x.Value.Type == JTokenType.Null) into.Remove(x.Name);
                        else into[x.Name] = x.Value;
                    Tell(r, me, new JObject { ["e"] = "props", ["a"] = actor, ["p"] = q["p"] });
                    break;
                case "room":
                    if (r == null) break;
                    r.Open = (bool)q["o"];
                    r.Visible = (bool)q["v"];
                    Tell(r, me, new JObject { ["e"] = "room", ["o"] = r.Open, ["v"] = r.Visible });
                    break;
                case "rpc":
                    if (r == null) break;
                    var rpc = new JObject { ["e"] = "rpc", ["v"] = q["v"], ["m"] = q["m"], ["a"] = q["a"] };
                    foreach (Peer p in r.Players)
                        if ((string)q["t"] == "m" ? p.Actor == r.Master : p != me) p.Events.Add(rpc.DeepClone());
                    break;
                case "friends":
                    me.Events.Add(new JObject
                    {
                        ["e"] = "friends",
                        ["f"] = new JArray(q["ids"].Select(id =>
                        {
                            Peer f = peers.Values.FirstOrDefault(p => p.User == (string)id);
                            return new JObject { ["u"] = id, ["on"] = f != null, ["r"] = f != null && f.Room != null ? f.Room.Name : "" };
                        }))
                    });
                    break;
                case "disconnect":
                    Drop(me);
                    break;
            }
            return new JObject();
        }

        void Join(Peer me, Room r, JObject q, bool created)
        {
            me.Room = r;
            me.Actor = r.NextActor++;
            me.Props = (JObject)q["pp"];
            me.Nick = (string)q["nick"];
            me.Lobby = false;
            if (r.Players.Count == 0) r.Master = me.Actor;
            r.Players.Add(me);
            me.Events.Add(new JObject
            {
                ["e"] = "joined", ["me"] = me.Actor, ["created"] = created,
                ["room"] = new JObject
                {
                    ["n"] = r.Name, ["o"] = r.Open, ["v"] = r.Visible, ["m"] = r.Max, ["p"] = r.Props.DeepClone(),
                    ["ma"] = r.Master, ["pl"] = new JArray(r.Players.Select(p => Player(p, me)))
                }
            });
            foreach (Peer p in r.Players)
                if (p != me) p.Events.Add(new JObject { ["e"] = "enter", ["p"] = Player(me, p) });
        }

        static JObject Player(Peer p, Peer viewer)
        {
            return new JObject { ["a"] = p.Actor, ["n"] = p.Nick, ["u"] = p.Room.Publish || p == viewer ? p.User : null, ["p"] = p.Props.DeepClone() };
        }

        static void Fail(Peer me, string op, int code, string msg)
        {
            me.Events.Add(new JObject { ["e"] = "fail", ["op"] = op, ["code"] = code, ["msg"] = msg });
        }

        static void Tell(Room r, Peer from, JObject e)
        {
            foreach (Peer p in r.Players)
                if (p != from) p.Events.Add(e.DeepClone());
        }

        void Leave(Peer me)
        {
            Room r = me.Room;
            if (r == null) return;
            r.Players.Remove(me);
            me.Room = null;
            if (r.Players.Count == 0) { rooms.Remove(r.Name); return; }
            if (r.Master == me.Actor) r.Master = r.Players.Min(p => p.Actor);
            Tell(r, me, new JObject { ["e"] = "left", ["a"] = me.Actor, ["m"] = r.Master });
        }

        void Drop(Peer me)
        {
            Leave(me);
            peers.Remove(me.Id);
        }
    }
}
