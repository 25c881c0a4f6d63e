/*
 * Singleton Photon client that connects to the cloud, finds or creates two-player rooms, and
 * reports progress through a static status callback. Each scene load resets the pending action and
 * keeps only the manager for that scene: MultiplayerManager in MainMenu, GameInitializer in
 * InitScene, MultiplayerManagerV2 in Home. Photon callbacks forward results to whichever of these
 * is set. A requested action is stored before connecting, and OnConnectedToMaster carries it out
 * once the master server is reached, but only while the Home manager is present. When a guest
 * joins, both sides swap id, name and picture URL through the SendJoinedRoom RPC, and the host
 * then closes the room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public partial class PhotonConnection : Photon.PunBehaviour
{
	/// <summary>
	/// Work to run from OnConnectedToMaster. SetOnConnectAction casts a raw int, so the ints follow
	/// this declaration order, with 0 meaning FIND_RANKED_ROOM.
	/// </summary>
	public enum ON_CONNECT_ACTION { FIND_RANKED_ROOM, DISCONNECT, CREATE_FRIEND_ROOM, JOIN_FRIEND_ROOM, FIND_FRIENDS }

	public const string GAMEVER = "1.0";
	private static PhotonConnection instance;
	/// <summary>
	/// Receives a message and a flag; the flag is true only for the "Waiting for opponent..."
	/// message sent after creating a room.
	/// </summary>
	public static Action<string, bool> updatedStatus;
	/// <summary>
	/// onMasterLeftRoom fires whenever this client leaves any room. onHostJoinedRoom fires on the
	/// host when a guest's SendJoinedRoom RPC arrives.
	/// </summary>
	public Action onMasterLeftRoom, onHostJoinedRoom;
	internal int peopleConnected;

	private ON_CONNECT_ACTION action;
	/// <summary>
	/// foundOpp turns true only when SendJoinedRoom runs; it is cleared on reaching master,
	/// disconnecting or failing. _canJoinRoom turns true on reaching master or lobby and false on
	/// connecting, disconnecting, creating or leaving a room.
	/// </summary>
	private bool foundOpp, _canJoinRoom;
	/// <summary>
	/// Room name for a deferred friend create or join; emptied on disconnect.
	/// </summary>
	private string _lobbyToConnect;
	/// <summary>
	/// Written into each auto-created room under the lobby-visible key "m".
	/// </summary>
	private int selectedGameMode;
	private MultiplayerManager _mpManager;
	private GameInitializer _init;
	private MultiplayerManagerV2 _mp;

	public static PhotonConnection Instance
	{
		get
		{
			return PhotonConnection.instance;
		}
	}

	/// <summary>
	/// The first instance becomes the singleton and fixes its PhotonView id to 2, so RPCs sent here
	/// reach the matching view on the other client. It also clears the logged-in flag. Any later
	/// copy destroys itself.
	/// </summary>
	private void Awake()
	{
		if (PhotonConnection.instance == null)
		{
			this.foundOpp = false;
			PhotonConnection.instance = this;
			this.photonView.viewID = 2;
			PlayerPrefs.SetInt("IsUserLogged", 0);
			PlayerPrefs.Save();
		}
		else if (PhotonConnection.instance != this)
		{
			UnityEngine.Object.Destroy(base.gameObject);
			UnityEngine.Object.Destroy(this.photonView);
			return;
		}
	}

	/// <summary>
	/// Reschedules itself every 5 seconds to refresh the player count. The loop ends the first time
	/// the client is not connected and ready.
	/// </summary>
	private void GetConnectedPeople()
	{
		if (PhotonNetwork.connectedAndReady)
		{
			this.peopleConnected = PhotonNetwork.countOfPlayers;
			base.Invoke("GetConnectedPeople", 5f);
		}
	}

	private void OnEnable()
	{
		// Removing a fresh delegate in OnDisable works because delegates compare by target and
		// method.
		SceneManager.sceneLoaded += new UnityAction<Scene, LoadSceneMode>(this.OnLevelFinishedLoading);
	}

	private void OnDisable()
	{
		SceneManager.sceneLoaded -= new UnityAction<Scene, LoadSceneMode>(this.OnLevelFinishedLoading);
	}

	private void OnApplicationQuit()
	{
		this.Disconnect();
		PlayerPrefs.SetInt("IsUserLogged", 0);
		PlayerPrefs.Save();
	}

	/// <summary>
	/// Every scene load resets the pending action to a ranked search, keeps the manager for the new
	/// scene and clears the others.
	/// </summary>
	private void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
	{
		this.action = PhotonConnection.ON_CONNECT_ACTION.FIND_RANKED_ROOM;
		if (scene.name == "MainMenu")
		{
			this._mpManager = GameObject.Find("MultiplayerPanel").GetComponent<MultiplayerManager>();
		}
		else
		{
			this._mpManager = null;
		}
		if (scene.name == "InitScene")
		{
			this._init = GameObject.FindGameObjectWithTag("gameinit").GetComponent<GameInitializer>();
		}
		else
		{
			this._init = null;
		}
		if (scene.name == "Home")
		{
			this._mp = UnityEngine.Object.FindObjectOfType<MultiplayerManagerV2>();
		}
		else
		{
			this._mp = null;
		}
	}

	/// <summary>
	/// Does nothing if already connected. ConnectToBestCloudServer picks the lowest-ping region.
	/// </summary>
	public void Connect()
	{
		if (!PhotonNetwork.connected)
		{
			this._canJoinRoom = false;
			PhotonNetwork.ConnectToBestCloudServer(PhotonConnection.GAMEVER);
		}
	}

	/// <summary>
	/// If not yet ready, for example while connecting, the disconnect is deferred by setting
	/// DISCONNECT. OnConnectedToMaster runs that only when the Home manager is present.
	/// </summary>
	public void Disconnect()
	{
		if (PhotonNetwork.connectedAndReady)
		{
			this.foundOpp = false;
			this._canJoinRoom = false;
			PhotonNetwork.Disconnect();
		}
		else
		{
			this.action = PhotonConnection.ON_CONNECT_ACTION.DISCONNECT;
		}
	}

	public override void OnFailedToConnectToPhoton(DisconnectCause cause)
	{
		this.foundOpp = false;
		if (this._mpManager)
		{
			this._mpManager.PhotonConnectionResponse(false);
		}
		if (this._init)
		{
			this._init.PhotonConnectionResponse(false);
		}
		if (this._mp)
		{
			this._mp.FailConnectingToPhoton(cause);
		}
		UnityEngine.Debug.Log(cause.ToString());
	}

	public override void OnConnectedToMaster()
	{
		this.foundOpp = false;
		this._canJoinRoom = true;
		UnityEngine.Debug.Log("Connected to master");
		UnityEngine.Debug.Log("Action: " + this.action.ToString());
		if (this._mpManager)
		{
			this._mpManager.PhotonConnectionResponse(true);
		}
		// Pending actions run only in the Home scene, where _mp is set.
		if (this._mp != null)
		{
			if (this.action == PhotonConnection.ON_CONNECT_ACTION.CREATE_FRIEND_ROOM)
			{
				this.CreateFriendRoom(this._lobbyToConnect);
			}
			else if (this.action == PhotonConnection.ON_CONNECT_ACTION.JOIN_FRIEND_ROOM)
			{
				this.JoinFriendGame(this._lobbyToConnect);
			}
			else if (this.action == PhotonConnection.ON_CONNECT_ACTION.DISCONNECT)
			{
				this.Disconnect();
			}
			else if (this.action == PhotonConnection.ON_CONNECT_ACTION.FIND_RANKED_ROOM)
			{
				// A stored JustLeftGame of 1 suppresses the automatic search; any other value, or
				// no key at all, starts it.
				if (PlayerPrefs.HasKey("JustLeftGame"))
				{
					if (PlayerPrefs.GetInt("JustLeftGame") != 1)
					{
						UnityEngine.Debug.Log("Finding room...");
						this.JoinFirstRoomAvailable();
					}
				}
				else
				{
					UnityEngine.Debug.Log("Finding room...");
					this.JoinFirstRoomAvailable();
				}
			}
			else if (this.action == PhotonConnection.ON_CONNECT_ACTION.FIND_FRIENDS)
			{
				FacebookManager.Instance.FillFriendList();
			}
		}
		if (PhotonConnection.updatedStatus != null)
		{
			PhotonConnection.updatedStatus.Invoke("Connected To Server", false);
		}
	}

	/// <summary>
	/// Does the master-reached handling when _canJoinRoom was not already set. The flag stops it
	/// repeating until a later reset.
	/// </summary>
	public override void OnJoinedLobby()
	{
		if (!this._canJoinRoom)
		{
			this._canJoinRoom = true;
			UnityEngine.Debug.Log("Connected To Master");
			if (this._mpManager)
			{
				this._mpManager.PhotonConnectionResponse(true);
			}
			UnityEngine.Debug.Log(PhotonNetwork.player.UserId);
		}
	}

	/// <summary>
	/// action is not reset here, so a pending action carries over to the next connect.
	/// </summary>
	public override void OnDisconnectedFromPhoton()
	{
		this._lobbyToConnect = string.Empty;
		this.foundOpp = false;
		UnityEngine.Debug.Log("Disconnected from photon");
		PlayerPrefs.SetInt("IsUserLogged", 0);
		PlayerPrefs.Save();
	}

	public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
	{
		// A failed random join falls back to creating a room, unless this client is already in
		// one.
		if (!PhotonNetwork.inRoom)
		{
			this.CreateRoom();
		}
		if (PhotonConnection.updatedStatus != null)
		{
			PhotonConnection.updatedStatus.Invoke("Creating room...", false);
		}
	}

	public override void OnCreatedRoom()
	{
		this._canJoinRoom = false;
		UnityEngine.Debug.Log("User created room succesfully");
		if (this._mpManager)
		{
			this._mpManager.StartMatchingTime();
		}
		// The host records its current gear on its Photon player as soon as the room exists.
		List<int> currentGear;
		MultiplayerParams.Instance.GetCurrentGear(out currentGear);
		PhotonNetwork.player.SetGear(currentGear);
		if (PhotonConnection.updatedStatus != null)
		{
			PhotonConnection.updatedStatus.Invoke("Waiting for opponent...", true);
		}
	}

	public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
	{
		UnityEngine.Debug.Log("Failed to create room");
		if (this._mpManager)
		{
			this._mpManager.NoRoomCreatedOrFound();
		}
	}

	internal bool IsRoomMaster()
	{
		return PhotonNetwork.inRoom && PhotonNetwork.isMasterClient;
	}

	/// <summary>
	/// The name is stored first so that, if a connection is needed, OnConnectedToMaster can join it
	/// through JOIN_FRIEND_ROOM.
	/// </summary>
	internal void JoinFriendGame(string friendLobby)
	{
		UnityEngine.Debug.Log("Trying to join friend room " + friendLobby);
		this._lobbyToConnect = friendLobby;
		if (!PhotonNetwork.connectedAndReady)
		{
			if (PhotonConnection.updatedStatus != null)
			{
				PhotonConnection.updatedStatus.Invoke("Connecting to Servers...", false);
			}
			this.action = PhotonConnection.ON_CONNECT_ACTION.JOIN_FRIEND_ROOM;
			this.Connect();
		}
		else
		{
			if (PhotonConnection.updatedStatus != null)
			{
				PhotonConnection.updatedStatus.Invoke("Joining friend room...", false);
			}
			PhotonNetwork.JoinRoom(friendLobby);
		}
	}

	/// <summary>
	/// Friend rooms are hidden from lobby listings and capped at 2 players, so only a client that
	/// knows the name can join. If not ready and not in a room, it connects and retries from
	/// OnConnectedToMaster. If in a room but not ready, nothing happens.
	/// </summary>
	internal void CreateFriendRoom(string lobbyId)
	{
		UnityEngine.Debug.Log("Create friend room: " + lobbyId);
		if (lobbyId != null)
		{
			this._lobbyToConnect = lobbyId;
			if (PhotonNetwork.connectedAndReady)
			{
				RoomOptions roomOptions = new RoomOptions();
				roomOptions.IsVisible = false;
				roomOptions.MaxPlayers = 2;
				this.action = PhotonConnection.ON_CONNECT_ACTION.CREATE_FRIEND_ROOM;
				PhotonNetwork.CreateRoom(lobbyId, roomOptions, TypedLobby.Default);
				if (PhotonConnection.updatedStatus != null)
				{
					PhotonConnection.updatedStatus.Invoke("Creating room for friend...", false);
				}
			}
			else if (!PhotonNetwork.inRoom)
			{
				this.action = PhotonConnection.ON_CONNECT_ACTION.CREATE_FRIEND_ROOM;
				this.Connect();
			}
		}
		else
		{
			UnityEngine.Debug.Log("No valid user id");
		}
	}

	/// <summary>
	/// Stores the rank as the lobby-visible property "RANK". When not ready it only starts a
	/// connection through ConnectUsingSettings, so the caller must call again once connected.
	/// </summary>
	public void CreateRoom(string roomName, ELO_RANK rank)
	{
		if (!PhotonNetwork.connectedAndReady)
		{
			PhotonNetwork.ConnectUsingSettings(PhotonConnection.GAMEVER);
		}
		else
		{
			PlayFabHandler.Instance.matchmaker.SetMatchType(MATCHTYPES.RANKED);
			string[] customRoomPropertiesForLobby = new string[]
			{
				"RANK"
			};
			RoomOptions roomOptions = new RoomOptions
			{
				CustomRoomPropertiesForLobby = customRoomPropertiesForLobby,
				CustomRoomProperties = new Hashtable
				{
					{
						"RANK",
						rank.ToString()
					}
				}
			};
			roomOptions.MaxPlayers = 2;
			PhotonNetwork.CreateRoom(roomName, roomOptions, TypedLobby.Default);
		}
	}

	internal void JoinRankedGame(string lobbyId)
	{
		PhotonNetwork.JoinRoom(lobbyId);
	}

	/// <summary>
	/// Maps the Photon cloud region to a Region value, for example kr to Singapore and cae to
	/// USCentral. Unlisted regions fall back to EUWest.
	/// </summary>
	public Region GetRegion()
	{
		switch (PhotonNetwork.CloudRegion)
		{
		case CloudRegionCode.eu:
			return Region.EUWest;
		case CloudRegionCode.us:
			return Region.USEast;
		case CloudRegionCode.asia:
			return Region.Singapore;
		case CloudRegionCode.jp:
			return Region.Japan;
		case CloudRegionCode.au:
			return Region.Australia;
		case CloudRegionCode.usw:
			return Region.USCentral;
		case CloudRegionCode.sa:
			return Region.Brazil;
		case CloudRegionCode.cae:
			return Region.USCentral;
		case CloudRegionCode.kr:
			return Region.Singapore;
		case CloudRegionCode.@in:
			return Region.Japan;
		case CloudRegionCode.ru:
			return Region.EUWest;
		case CloudRegionCode.rue:
			return Region.EUWest;
		default:
			return Region.EUWest;
		}
	}

	public override void OnLeftRoom()
	{
		this._canJoinRoom = false;
		UnityEngine.Debug.Log("User left room");
		if (this.onMasterLeftRoom != null)
		{
			this.onMasterLeftRoom.Invoke();
		}
	}

	public override void OnUpdatedFriendList()
	{
		if (this._mpManager)
		{
			this._mpManager.FriendListUpdated();
		}
		if (this._mp)
		{
			this._mp.FriendListUpdated();
		}
		FacebookManager.Instance.FriendListState(true);
	}

	/// <summary>
	/// Only the guest announces itself. The host waits for that RPC and replies from
	/// SendJoinedRoom.
	/// </summary>
	public override void OnJoinedRoom()
	{
		if (PhotonNetwork.isNonMasterClientInRoom)
		{
			UnityEngine.Debug.Log("Connection state: " + PhotonNetwork.connectionState);
			base.StartCoroutine(this.SendJoinedRoomCR());
			if (PhotonConnection.updatedStatus != null)
			{
				PhotonConnection.updatedStatus.Invoke("Joined room! Get ready...", false);
			}
		}
	}

	internal bool UserFoundOpp()
	{
		return this.foundOpp;
	}

	/// <summary>
	/// Gear is set before the 0.1 s wait and the RPC is sent after it. Without a Facebook login the
	/// URL sent is empty, which the receiver reads as an opponent not on Facebook.
	/// </summary>
	private IEnumerator SendJoinedRoomCR()
	{
		List<int> currentGear;
		MultiplayerParams.Instance.GetCurrentGear(out currentGear);
		PhotonNetwork.player.SetGear(currentGear);
		yield return new WaitForSeconds(0.1f);
		if (FacebookManager.Instance.IsUserLogged())
		{
			this.photonView.RPC("SendJoinedRoom", PhotonTargets.Others, new object[]
			{
				PlayFabHandler.Instance.GetUserId(),
				MultiplayerParams.Instance.GetName(),
				FacebookManager.Instance.GetPictureURL()
			});
		}
		else
		{
			this.photonView.RPC("SendJoinedRoom", PhotonTargets.Others, new object[]
			{
				PlayFabHandler.Instance.GetUserId(),
				MultiplayerParams.Instance.GetName(),
				string.Empty
			});
		}
		yield break;
	}

	internal bool IsConnected()
	{
		return PhotonNetwork.connectedAndReady;
	}

	internal void SetUsername(string userName)
	{
		PhotonNetwork.playerName = userName;
	}

	/// <summary>
	/// mode is ignored; this always searches for the first available room.
	/// </summary>
	internal void TryPlayMode(int mode)
	{
		this.JoinFirstRoomAvailable();
	}

	/// <summary>
	/// With no rooms listed it creates one directly instead of trying a random join.
	/// </summary>
	internal void JoinFirstRoomAvailable()
	{
		if (PhotonNetwork.countOfRooms > 0)
		{
			PhotonNetwork.JoinRandomRoom();
		}
		else
		{
			if (PhotonConnection.updatedStatus != null)
			{
				PhotonConnection.updatedStatus.Invoke("No room found, creating one...", false);
			}
			this.CreateRoom();
		}
	}

	private IEnumerator WaitForRoomListUpdate()
	{
		yield return new WaitForSeconds(5f);
		PhotonNetwork.JoinRandomRoom();
		yield break;
	}

	/// <summary>
	/// An empty name lets the server generate one, and PublishUserId exposes user ids to the other
	/// player. When not ready it only connects, and the caller must retry.
	/// </summary>
	private void CreateRoom()
	{
		if (!PhotonNetwork.connectedAndReady)
		{
			PhotonNetwork.ConnectUsingSettings(PhotonConnection.GAMEVER);
			return;
		}

		PhotonNetwork.CreateRoom(string.Empty, new RoomOptions
		{
			CustomRoomProperties = new Hashtable
			{
				{
					"m",
					this.selectedGameMode
				}
			},
			CustomRoomPropertiesForLobby = new string[]
			{
				"m"
			},
			MaxPlayers = 2,
			PublishUserId = true
		}, null);
	}

	/// <summary>
	/// OnLeftRoom and OnDisconnectedFromPhoton then reset the flags.
	/// </summary>
	internal void CancelMatching()
	{
		if (PhotonNetwork.inRoom)
		{
			PhotonNetwork.LeaveRoom(true);
		}
		PhotonNetwork.Disconnect();
	}

	/// <summary>
	/// Unlike JoinFirstRoomAvailable, this does nothing when no rooms are listed.
	/// </summary>
	internal void TryFindRoom()
	{
		if (!PhotonNetwork.connectedAndReady)
		{
			PhotonNetwork.ConnectUsingSettings(PhotonConnection.GAMEVER);
			return;
		}
		if (PhotonNetwork.countOfRooms > 0)
		{
			PhotonNetwork.JoinRandomRoom();
		}
	}

	/// <summary>
	/// Counts only players on the master server, not those inside rooms.
	/// </summary>
	internal int GetUsers()
	{
		return PhotonNetwork.countOfPlayersOnMaster;
	}

	internal void SendFBPicUrl(string url)
	{
		this.photonView.RPC("OpponentFBPic", PhotonTargets.Others, new object[]
		{
			url
		});
	}

	/// <summary>
	/// Takes effect on the next connection attempt.
	/// </summary>
	internal void SetAuthId(string authId)
	{
		PhotonNetwork.AuthValues = new AuthenticationValues(authId);
	}

	internal void ClearAuth()
	{
		PhotonNetwork.AuthValues = null;
	}

	/// <summary>
	/// Values outside 0–4 give an enum value that matches no branch in OnConnectedToMaster, so
	/// nothing runs.
	/// </summary>
	internal void SetOnConnectAction(int connectAction)
	{
		this.action = (PhotonConnection.ON_CONNECT_ACTION)connectAction;
	}

	public override void OnPhotonJoinRoomFailed(object[] codeAndMsg)
	{
		UnityEngine.Debug.Log("Failed to join room");
		if (this._mp)
		{
			this._mp.CancelSearchOpponent();
		}
	}

	/// <summary>
	/// Runs on both sides of the handshake. The guest's call reaches the host, which closes and
	/// hides the room, fires onHostJoinedRoom and replies with its own details. The reply lands on
	/// the guest, which skips this branch, and both sides then mark the opponent found.
	/// </summary>
	[PunRPC]
	private void SendJoinedRoom(string playFabId, string playerName, string url = "")
	{
		if (PhotonNetwork.isMasterClient)
		{
			PhotonNetwork.room.IsOpen = false;
			PhotonNetwork.room.IsVisible = false;
			if (this.onHostJoinedRoom != null)
			{
				this.onHostJoinedRoom.Invoke();
			}
			this.photonView.RPC("SendJoinedRoom", PhotonTargets.Others, new object[]
			{
				PlayFabHandler.Instance.GetUserId(),
				MultiplayerParams.Instance.GetName(),
				FacebookManager.Instance.GetPictureURL()
			});
		}
		this.foundOpp = true;
		if (this._mpManager)
		{
			// The MainMenu manager expects the other player's NickName to be an integer string;
			// int.Parse throws FormatException otherwise.
			this._mpManager.JoinedBy(int.Parse(PhotonNetwork.otherPlayers[0].NickName));
		}
		if (this._mp)
		{
			this._mp.JoinedBy(playFabId, playerName);
		}
		// A non-empty URL marks the opponent as logged in with Facebook. The picture is fetched
		// only for non-friend matches.
		if (url != string.Empty)
		{
			MultiplayerParams.Instance._opponentIsLoggedWithFB = true;
			if (PlayFabHandler.Instance.matchmaker.GetMatchType() != MATCHTYPES.FRIEND)
			{
				if (this._mpManager)
				{
					this._mpManager.GetFacebookPicture(url);
				}
				if (this._mp)
				{
					this._mp.GetFacebookPicture(url);
				}
			}
		}
		else
		{
			MultiplayerParams.Instance._opponentIsLoggedWithFB = false;
		}
	}
}
