// Stand-in of PUN classic's PhotonNetwork: a client of the stand-in server's Photon relay ({ServerUrl}photon/op posts, a thread polling {ServerUrl}photon/poll), its callbacks run on the main thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class PhotonNetwork
{
    /// <summary>One client's state; a test may make two and switch Current between them (callbacks switch it to their own).</summary>
    public sealed class Peer
    {
        internal string conn;
        internal ClientState state = ClientState.PeerCreated;
        internal bool lobby, paused;
        internal int loads, master;
        internal string scene, listJson;
        internal AuthenticationValues auth;
        internal CloudRegionCode region = CloudRegionCode.none;
        internal PhotonPlayer player = new PhotonPlayer(true, -1, "");
        internal Room room;
        internal readonly Dictionary<int, PhotonPlayer> players = new Dictionary<int, PhotonPlayer>();
        internal List<FriendInfo> friends;
        internal RoomInfo[] list = new RoomInfo[0];
        internal int[] stats = new int[4];
        internal readonly ConcurrentQueue<JObject> inbox = new ConcurrentQueue<JObject>();
    }

    /// <summary>
    /// PUN keeps one static client; here every static member reads the Peer held in Current, and
    /// queued callbacks set Current to their own Peer before they run.
    /// </summary>
    public static Peer Current = new Peer();
    static Peer P { get { return Current; } }
    static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false });
    const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    static bool syncScene;
    /// <summary>When set, the others in a room load the scene the master loads with LoadLevel.</summary>
    public static bool automaticallySyncScene
    {
        get { return syncScene; }
        set { syncScene = value; if (value && P.room != null) FollowScene(P); }
    }
    public static AuthenticationValues AuthValues { get { return P.auth; } set { P.auth = value; } }
    public static string playerName { get { return P.player.NickName; } set { P.player.NickName = value; } }
    public static PhotonPlayer player { get { return P.player; } }
    public static Room room { get { return P.room; } }
    public static PhotonPlayer masterClient { get { PhotonPlayer m; return P.players.TryGetValue(P.master, out m) ? m : null; } }
    public static bool isMasterClient { get { return P.room != null && P.master == P.player.ID; } }
    public static bool isNonMasterClientInRoom { get { return inRoom && !isMasterClient; } }
    public static PhotonPlayer[] playerList { get { return P.players.Values.OrderBy(p => p.ID).ToArray(); } }
    public static PhotonPlayer[] otherPlayers { get { return P.players.Values.Where(p => !p.IsLocal).OrderBy(p => p.ID).ToArray(); } }
    public static ClientState connectionStateDetailed { get { return P.state; } }
    public static ConnectionState connectionState
    {
        get
        {
            switch (P.state)
            {
                case ClientState.PeerCreated: case ClientState.Disconnected: return ConnectionState.Disconnected;
                case ClientState.ConnectingToMasterserver: return ConnectionState.Connecting;
                default: return ConnectionState.Connected;
            }
        }
    }
    public static bool connected { get { return connectionState == ConnectionState.Connected; } }
    public static bool connectedAndReady { get { return P.state == ClientState.ConnectedToMaster || P.state == ClientState.JoinedLobby || P.state == ClientState.Joined; } }
    public static bool insideLobby { get { return P.state == ClientState.JoinedLobby; } }
    public static bool inRoom { get { return P.state == ClientState.Joined; } }
    public static string ServerAddress { get { return P.conn != null ? Settings.ServerUrl + "photon/" : "<not connected>"; } }
    public static CloudRegionCode CloudRegion { get { return P.region; } }
    public static List<FriendInfo> Friends { get { return P.friends; } }
    public static int countOfPlayers { get { return P.stats[0]; } }
    public static int countOfRooms { get { return P.stats[1]; } }
    public static int countOfPlayersOnMaster { get { return P.stats[2]; } }
    public static int countOfPlayersInRooms { get { return P.stats[3]; } }
    public static RoomInfo[] GetRoomList() { return P.list; }

    /// <summary>
    /// gameVersion is ignored here, so clients of any version meet on the relay, while PUN keeps
    /// players of different game versions apart.
    /// </summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        Peer p = P;
        if (p.state != ClientState.PeerCreated && p.state != ClientState.Disconnected) return false;
        p.state = ClientState.ConnectingToMasterserver;
        string c = Guid.NewGuid().ToString("N");
        p.conn = c;
        JObject q = new JObject { ["op"] = "connect", ["c"] = c, ["user"] = p.auth != null ? p.auth.UserId : null, ["nick"] = p.player.NickName };
        new Thread(() => Run(p, c, q)) { IsBackground = true, Name = "photon " + c }.Start();
        return true;
    }

    /// <summary>
    /// Connects to the one relay just as ConnectUsingSettings does, with none of PUN's region
    /// pinging; CloudRegion is whatever region the server's connected event names.
    /// </summary>
    public static bool ConnectToBestCloudServer(string gameVersion) { return ConnectUsingSettings(gameVersion); }

    public static void Disconnect()
    {
        Peer p = P;
        if (p.conn == null) return;
        Op("disconnect", new JObject());
        bool wasInRoom = p.room != null;
        p.conn = null;
        p.state = ClientState.Disconnected;
        p.lobby = false;
        ClearRoom(p);
        MainThread.Post(() =>
        {
            Current = p;
            if (wasInRoom) Send("OnLeftRoom");
            Send("OnDisconnectedFromPhoton");
        });
    }

    public static bool JoinLobby()
    {
        if (P.state != ClientState.ConnectedToMaster) return false;
        return Op("lobby", new JObject());
    }

    /// <summary>
    /// typedLobby is ignored here in both create calls, unlike PUN, which lists the room in that
    /// lobby.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return Create(roomName, roomOptions ?? new RoomOptions(), false);
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        return Create(roomName, roomOptions ?? new RoomOptions(), true);
    }

    static bool Create(string name, RoomOptions o, bool orJoin)
    {
        return Join("create", new JObject
        {
            ["name"] = name, ["join"] = orJoin, ["o"] = o.IsOpen, ["v"] = o.IsVisible, ["m"] = o.MaxPlayers, ["pub"] = o.PublishUserId,
            ["p"] = EncodeProps(o.CustomRoomProperties ?? new Hashtable()), ["l"] = new JArray(o.CustomRoomPropertiesForLobby ?? new string[0])
        });
    }

    public static bool JoinRoom(string roomName) { return Join("join", new JObject { ["name"] = roomName }); }

    public static bool JoinRandomRoom() { return JoinRandomRoom(null, 0); }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        return Join("random", new JObject { ["exp"] = EncodeProps(expectedCustomRoomProperties ?? new Hashtable()), ["m"] = expectedMaxPlayers });
    }

    static bool Join(string op, JObject q)
    {
        if (!connectedAndReady || inRoom)
        {
            Debug.LogError(op + " room failed: the client is not ready on the master server (" + P.state + ")");
            return false;
        }
        P.state = ClientState.Joining;
        q["pp"] = EncodeProps(P.player.CustomProperties);
        q["nick"] = P.player.NickName;
        return Op(op, q);
    }

    /// <summary>
    /// becomeInactive is ignored and the same leave op is sent either way, unlike PUN, where true
    /// can keep an inactive slot in a room that has a player time-to-live.
    /// </summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (!inRoom) return false;
        P.state = ClientState.Leaving;
        return Op("leave", new JObject());
    }

    public static bool FindFriends(string[] friendsToFind)
    {
        if (!connectedAndReady) return false;
        return Op("friends", new JObject { ["ids"] = new JArray(friendsToFind) });
    }

    /// <summary>Loads the scene here; the master of a room with automaticallySyncScene makes the others load it too.</summary>
    public static void LoadLevel(string levelName)
    {
        if (automaticallySyncScene && isMasterClient)
            SetProperties(null, new Hashtable { { "curScn", levelName } });
        Load(P, levelName);
    }

    static void Load(Peer p, string levelName)
    {
        p.scene = levelName;
        p.paused = true;
        p.loads++;
        UnityAction<Scene, LoadSceneMode> loaded = null;
        loaded = (s, m) =>
        {
            SceneManager.sceneLoaded -= loaded;
            p.paused = false;
            MainThread.Post(() => Drain(p));
        };
        SceneManager.sceneLoaded += loaded;
        SceneManager.LoadScene(levelName);
    }

    static void FollowScene(Peer p)
    {
        string s = p.room.CustomProperties["curScn"] as string;
        if (syncScene && s != null && s != p.scene && !isMasterClient) Load(p, s);
    }

    internal static void SetProperties(PhotonPlayer target, Hashtable props)
    {
        Hashtable into = target == null ? P.room.CustomProperties : target.CustomProperties;
        Merge(into, props);
        if (!inRoom) return;
        Op("props", new JObject { ["a"] = target == null ? 0 : target.ID, ["p"] = EncodeProps(props) });
        if (target == null) Send("OnPhotonCustomRoomPropertiesChanged", props);
        else Send("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { target, props } });
    }

    internal static void SetRoomFlags(bool open, bool visible)
    {
        if (inRoom) Op("room", new JObject { ["o"] = open, ["v"] = visible });
    }

    internal static void RPC(PhotonView view, string name, PhotonTargets target, object[] args)
    {
        if (!inRoom)
        {
            Debug.LogError("RPC " + name + " can only be sent in a room");
            return;
        }
        if (target == PhotonTargets.All || (target == PhotonTargets.MasterClient && isMasterClient))
            ExecuteRpc(view.viewID, name, args);
        if (target != PhotonTargets.MasterClient || !isMasterClient)
            Op("rpc", new JObject { ["t"] = target == PhotonTargets.MasterClient ? "m" : "o", ["v"] = view.viewID, ["m"] = name, ["a"] = Encode(args) });
    }

    static bool Op(string op, JObject q)
    {
        q["op"] = op;
        q["c"] = P.conn;
        try
        {
            var content = new StringContent(q.ToString(Formatting.None), Encoding.UTF8, "application/json");
            return http.PostAsync(Settings.ServerUrl + "photon/op", content).Result.IsSuccessStatusCode;
        }
        catch (Exception) { return false; }
    }

    static void Run(Peer p, string c, JObject connect)
    {
        try
        {
            var content = new StringContent(connect.ToString(Formatting.None), Encoding.UTF8, "application/json");
            Queue(p, c, JObject.Parse(http.PostAsync(Settings.ServerUrl + "photon/op", content).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result));
        }
        catch (Exception)
        {
            Queue(p, c, new JObject { ["e"] = "connectfail" });
            return;
        }
        while (p.conn == c)
        {
            JObject r;
            try { r = JObject.Parse(http.GetStringAsync(Settings.ServerUrl + "photon/poll?c=" + c).Result); }
            catch (Exception)
            {
                Queue(p, c, new JObject { ["e"] = "lost" });
                return;
            }
            foreach (JObject e in r["ev"]) Queue(p, c, e);
            bool idle = ((JArray)r["ev"]).Count == 0;
            r["e"] = "stats";
            Queue(p, c, r);
            if (idle) Thread.Sleep(20);
        }
    }

    static void Queue(Peer p, string c, JObject e)
    {
        if (p.conn != c) return;
        e["c"] = c;
        p.inbox.Enqueue(e);
        MainThread.Post(() => Drain(p));
    }

    static void Drain(Peer p)
    {
        int loads = p.loads;
        JObject e;
        while (!p.paused && p.loads == loads && p.inbox.TryDequeue(out e))
        {
            if ((string)e["c"] != p.conn) continue;
            Current = p;
            Handle(p, e);
        }
    }

    static void Handle(Peer p, JObject e)
    {
        PhotonPlayer pl;
        switch ((string)e["e"])
        {
            case "connected":
                p.state = ClientState.ConnectedToMaster;
                p.region = (CloudRegionCode)Enum.Parse(typeof(CloudRegionCode), (string)e["region"]);
                p.player.UserId = (string)e["user"];
                p.stats = e["st"].ToObject<int[]>();
                if (p.auth != null) p.auth.UserId = p.player.UserId;
                Send("OnConnectedToMaster");
                break;
            case "connectfail":
                p.conn = null;
                p.state = ClientState.Disconnected;
                Send("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                Send("OnDisconnectedFromPhoton");
                break;
            case "lost":
                bool wasInRoom = p.room != null;
                p.conn = null;
                p.state = ClientState.Disconnected;
                p.lobby = false;
                ClearRoom(p);
                Send("OnConnectionFail", DisconnectCause.DisconnectByServerTimeout);
                if (wasInRoom) Send("OnLeftRoom");
                Send("OnDisconnectedFromPhoton");
                break;
            case "stats":
                p.stats = e["st"].ToObject<int[]>();
                string json = e["rooms"] == null ? null : e["rooms"].ToString(Formatting.None);
                if (json == null || json == p.listJson) break;
                p.listJson = json;
                p.list = e["rooms"].Select(r => new RoomInfo
                {
                    Name = (string)r["n"], count = (int)r["c"], MaxPlayers = (byte)r["m"], open = (bool)r["o"], CustomProperties = DecodeProps(r["p"])
                }).ToArray();
                Send("OnReceivedRoomListUpdate");
                break;
            case "lobby":
                p.lobby = true;
                p.state = ClientState.JoinedLobby;
                Send("OnJoinedLobby");
                break;
            case "fail":
                p.state = p.lobby ? ClientState.JoinedLobby : ClientState.ConnectedToMaster;
                string op = (string)e["op"];
                Send(op == "create" ? "OnPhotonCreateRoomFailed" : op == "join" ? "OnPhotonJoinRoomFailed" : "OnPhotonRandomJoinFailed",
                    new object[] { new object[] { (short)e["code"], (string)e["msg"] } });
                break;
            case "joined":
                JToken r0 = e["room"];
                p.lobby = false;
                p.room = new Room
                {
                    Name = (string)r0["n"], MaxPlayers = (byte)r0["m"], open = (bool)r0["o"], visible = (bool)r0["v"],
                    CustomProperties = DecodeProps(r0["p"])
                };
                p.player.ID = (int)e["me"];
                foreach (JToken j in r0["pl"])
                    p.players[(int)j["a"]] = (int)j["a"] == p.player.ID ? p.player : NewPlayer(j);
                p.master = (int)r0["ma"];
                p.state = ClientState.Joined;
                if ((bool)e["created"]) Send("OnCreatedRoom");
                Send("OnJoinedRoom");
                FollowScene(p);
                break;
            case "enter":
                pl = NewPlayer(e["p"]);
                p.players[pl.ID] = pl;
                Send("OnPhotonPlayerConnected", pl);
                break;
            case "left":
                if (!p.players.TryGetValue((int)e["a"], out pl)) break;
                p.players.Remove(pl.ID);
                int master = p.master;
                p.master = (int)e["m"];
                Send("OnPhotonPlayerDisconnected", pl);
                if (master != p.master) Send("OnMasterClientSwitched", masterClient);
                break;
            case "leftroom":
                ClearRoom(p);
                p.state = ClientState.ConnectedToMaster;
                Send("OnLeftRoom");
                Send("OnConnectedToMaster");
                break;
            case "props":
                Hashtable props = DecodeProps(e["p"]);
                if ((int)e["a"] == 0)
                {
                    Merge(p.room.CustomProperties, props);
                    Send("OnPhotonCustomRoomPropertiesChanged", props);
                    FollowScene(p);
                }
                else if (p.players.TryGetValue((int)e["a"], out pl))
                {
                    Merge(pl.CustomProperties, props);
                    Send("OnPhotonPlayerPropertiesChanged", new object[] { new object[] { pl, props } });
                }
                break;
            case "room":
                p.room.open = (bool)e["o"];
                p.room.visible = (bool)e["v"];
                break;
            case "rpc":
                ExecuteRpc((int)e["v"], (string)e["m"], (object[])Decode(e["a"]));
                break;
            case "friends":
                p.friends = e["f"].Select(f => new FriendInfo { UserId = (string)f["u"], IsOnline = (bool)f["on"], Room = (string)f["r"] }).ToList();
                Send("OnUpdatedFriendList");
                break;
        }
    }

    static PhotonPlayer NewPlayer(JToken j)
    {
        return new PhotonPlayer(false, (int)j["a"], (string)j["n"]) { UserId = (string)j["u"], CustomProperties = DecodeProps(j["p"]) };
    }

    static void ClearRoom(Peer p)
    {
        p.room = null;
        p.players.Clear();
        p.player.ID = -1;
        p.master = 0;
        p.scene = null;
    }

    static void Merge(Hashtable into, Hashtable props)
    {
        foreach (var kv in props)
            if (kv.Value == null) into.Remove(kv.Key);
            else into[kv.Key] = kv.Value;
    }

    /// <summary>Calls the method on every MonoBehaviour that has it, as PUN's SendMonoMessage does.</summary>
    static void Send(string name, params object[] args)
    {
        foreach (UnityEngine.MonoBehaviour mb in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
        {
            MethodInfo m = mb.GetType().GetMethods(Members).FirstOrDefault(x => x.Name == name && (x.GetParameters().Length == args.Length || x.GetParameters().Length == 0));
            if (m != null) Invoke(mb, m, m.GetParameters().Length == 0 ? null : args);
        }
    }

    static void ExecuteRpc(int viewId, string name, object[] args)
    {
        bool found = false;
        foreach (PhotonView view in UnityEngine.Object.FindObjectsOfType<PhotonView>())
        {
            if (view.viewID != viewId) continue;
            foreach (UnityEngine.MonoBehaviour mb in view.GetComponents<UnityEngine.MonoBehaviour>())
                foreach (MethodInfo m in mb.GetType().GetMethods(Members))
                {
                    ParameterInfo[] ps = m.GetParameters();
                    // No PhotonMessageInfo is passed here, so a method ending with one is skipped
                    // unless that parameter has a default, while PUN appends the sender's info to
                    // such a method.
                    if (m.Name != name || !m.IsDefined(typeof(PunRPC), true) || ps.Length < args.Length || ps.Skip(args.Length).Any(x => !x.HasDefaultValue)) continue;
                    found = true;
                    Invoke(mb, m, args.Concat(ps.Skip(args.Length).Select(x => x.DefaultValue)).ToArray());
                }
        }
        if (!found) Debug.LogError("RPC " + name + ": no PhotonView " + viewId + " with a [PunRPC] method of that name");
    }

    static void Invoke(object target, MethodInfo m, object[] args)
    {
        try { m.Invoke(target, args); }
        catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
    }

    // Values travel as [type tag, value]: the types Photon serializes that the game sends.
    static readonly string[] tags = { "i", "f", "b", "s", "y", "sh", "l", "d", "o", "v", "n" };
    static readonly Type[] types = { typeof(int), typeof(float), typeof(bool), typeof(string), typeof(byte), typeof(short), typeof(long), typeof(double), typeof(object), typeof(Vector3), typeof(Hashtable) };

    /// <summary>
    /// Only the listed types and arrays of them pass; any other type throws ArgumentException,
    /// though PUN also serializes types such as Vector2, Quaternion and PhotonPlayer.
    /// </summary>
    static string Tag(Type t)
    {
        int i = Array.IndexOf(types, t);
        if (i < 0) throw new ArgumentException("Photon cannot serialize " + t);
        return tags[i];
    }

    static JObject EncodeProps(Hashtable h)
    {
        return new JObject(h.Select(kv => new JProperty(kv.Key.ToString(), Encode(kv.Value))));
    }

    static Hashtable DecodeProps(JToken o)
    {
        var h = new Hashtable();
        foreach (JProperty p in ((JObject)o).Properties()) h[p.Name] = Decode(p.Value);
        return h;
    }

    static JToken Encode(object o)
    {
        if (o == null) return JValue.CreateNull();
        Array a = o as Array;
        if (a != null) return new JArray("a", Tag(o.GetType().GetElementType()), new JArray(a.Cast<object>().Select(Encode)));
        Hashtable h = o as Hashtable;
        if (h != null) return new JArray("n", EncodeProps(h));
        if (o is Vector3) { Vector3 v = (Vector3)o; return new JArray("v", v.x, v.y, v.z); }
        return new JArray(Tag(o.GetType()), new JValue(o));
    }

    static object Decode(JToken t)
    {
        if (t.Type == JTokenType.Null) return null;
        string tag = (string)t[0];
        switch (tag)
        {
            case "a":
                JArray items = (JArray)t[2];
                Array a = Array.CreateInstance(types[Array.IndexOf(tags, (string)t[1])], items.Count);
                for (int i = 0; i < items.Count; i++) a.SetValue(Decode(items[i]), i);
                return a;
            case "n": return DecodeProps(t[1]);
            case "v": return new Vector3((float)t[1], (float)t[2], (float)t[3]);
            default: return t[1].ToObject(types[Array.IndexOf(tags, tag)]);
        }
    }
}
