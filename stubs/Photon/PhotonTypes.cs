// Stand-in of Photon PUN classic's data types: players, rooms, options, lobbies, friends, enums, the RPC attribute and Photon's Hashtable.
using System;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { object v; TryGetValue(key, out v); return v; }
            set { base[key] = value; }
        }
    }
}

[AttributeUsage(AttributeTargets.Method)]
public class PunRPC : Attribute { }

/// <summary>
/// Only three targets exist here; PUN also has buffered and via-server targets such as AllBuffered
/// and AllViaServer.
/// </summary>
public enum PhotonTargets { All, Others, MasterClient }

public enum CloudRegionCode { eu, us, asia, jp, none, au, usw, sa, cae, kr, @in, ru, rue }

public enum DisconnectCause { ExceptionOnConnect, DisconnectByServerTimeout, DisconnectByClientTimeout }

public enum ConnectionState { Disconnected, Connecting, Connected, Disconnecting }

public enum ClientState { PeerCreated, ConnectingToMasterserver, ConnectedToMaster, JoinedLobby, Joining, Joined, Leaving, Disconnected }

public class AuthenticationValues
{
    public string UserId { get; set; }
    public AuthenticationValues() { }
    public AuthenticationValues(string userId) { UserId = userId; }
}

/// <summary>
/// Only a Name here, while PUN's TypedLobby also carries a lobby Type.
/// </summary>
public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
    public string Name = "";
}

/// <summary>
/// Only these options exist here; PUN's RoomOptions also has settings such as PlayerTtl and
/// CleanupCacheOnLeave.
/// </summary>
public class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
    public bool PublishUserId;
}

public class FriendInfo
{
    public string UserId { get; internal set; }
    public bool IsOnline { get; internal set; }
    public string Room { get; internal set; }
    public bool IsInRoom { get { return IsOnline && !string.IsNullOrEmpty(Room); } }
}

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string NickName { get; set; }
    public string UserId { get; internal set; }
    public bool IsLocal { get; private set; }
    public Hashtable CustomProperties { get; internal set; }
    public bool IsMasterClient { get { return PhotonNetwork.masterClient == this; } }

    internal PhotonPlayer(bool isLocal, int id, string nickName)
    {
        IsLocal = isLocal; ID = id; NickName = nickName; CustomProperties = new Hashtable();
    }

    public void SetCustomProperties(Hashtable propertiesToSet) { PhotonNetwork.SetProperties(this, propertiesToSet); }

    public override string ToString() { return "#" + ID + " '" + NickName + "'"; }
}

public class RoomInfo
{
    internal bool open = true, visible = true;
    internal int count;
    public string Name { get; internal set; }
    public int PlayerCount { get { return count; } }
    public byte MaxPlayers { get; internal set; }
    public bool IsOpen { get { return open; } }
    public bool IsVisible { get { return visible; } }
    public Hashtable CustomProperties { get; internal set; }
}

public class Room : RoomInfo
{
    public new int PlayerCount { get { return PhotonNetwork.playerList.Length; } }
    public new bool IsOpen { get { return open; } set { open = value; PhotonNetwork.SetRoomFlags(value, visible); } }
    public new bool IsVisible { get { return visible; } set { visible = value; PhotonNetwork.SetRoomFlags(open, value); } }

    public void SetCustomProperties(Hashtable propertiesToSet) { PhotonNetwork.SetProperties(null, propertiesToSet); }
}
