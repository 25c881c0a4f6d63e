/*
 * Keeps the player's friend list and pages through it for display. The list comes either from a
 * Facebook Graph reply or from a PlayFab friend set, and both fill fbFriends, which every
 * index-based getter reads. GetFriendDBData requests pictures one window at a time, bounded by
 * totalFriendsLoaded and _currentMaxFriends; _friendsLoaded blocks repeat runs until it is
 * cleared. One friend's profile is fetched through PlayFabHandler into friendFullData, and online
 * status comes from Photon's friend list.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Photon;

public class FriendsManager
{
	/// <summary>
	/// ParseFriends leaves playfab_id null; only SetFriendsFromPlayFab fills it.
	/// </summary>
	public struct FriendQueryData{
		public string first_name;
		public string facebook_id;
		public string playfab_id;
		public override string ToString()
		{
			return "first_name = " + first_name + ", id: " + facebook_id;
		}
	};

	[System.Serializable]
	public class BasicInfoQuery
	{
		public int level;
		public int wongames;

		public BasicInfoQuery(int level, int wongames)
		{
			this.level = level;
			this.wongames = wongames;
		}
	}

	private List<FriendQueryData> fbFriends;
	private PlayFabFriends playFabFriends;
	public UserData friendFullData;
	private string friendFullDataId; //the Facebook id of the friend whose profile was last requested

	/// <summary>
	/// totalFriendsLoaded is where the next picture batch starts, and _currentMaxFriends is its
	/// exclusive end; each PrepareToLoadMoreFriends call widens the end by 3.
	/// </summary>
	private bool _friendsLoaded;
	private int totalFriendsLoaded;
	private int _currentMaxFriends;
	private const int defaultMaxFriends = 3;

	public FriendsManager ()
	{
		_currentMaxFriends = defaultMaxFriends;
		totalFriendsLoaded = 0;

		fbFriends = new List<FriendQueryData>();
		_friendsLoaded = false;
		playFabFriends = null;
	}

	/// <summary>
	/// Appends to fbFriends without clearing it, since only ParseFriends and CleanFriends empty the
	/// list. It also keeps pfFriends, which makes the count and paging methods follow the PlayFab
	/// totals.
	/// </summary>
	public void SetFriendsFromPlayFab(PlayFabFriends pfFriends)
	{
		playFabFriends = pfFriends;

		List<PlayFabFacebookFriend> playFabFriendsList;
		playFabFriends.GetFriendList(out playFabFriendsList);
		for(int i = 0; i < playFabFriendsList.Count; i++){
			FriendQueryData playFabFriend;
			playFabFriend.first_name = playFabFriendsList[i].playerName;
			playFabFriend.facebook_id = playFabFriendsList[i].facebookID;
			playFabFriend.playfab_id = playFabFriendsList[i].playFabID;

			fbFriends.Add(playFabFriend);
		}
	}

	public PlayFabFacebookFriend GetFriend(int index)
	{
		return playFabFriends.GetFriend(index);
	}

	public void ParseFriends(string graphResult)
	{
		// Expects a JSON object whose "data" key holds an array; a missing key throws
		// KeyNotFoundException.
		Dictionary<string,object> dict = ANMiniJSON.Json.Deserialize(graphResult) as Dictionary<string,object>;
		List<object> fbFriendsList = new List<object>((List<object>)dict["data"]); //lista com numero de amigos do jogador

		if(fbFriends.Count != 0)
		{
			fbFriends.Clear();
		}

		if( fbFriendsList.Count > 0 )
		{
			for ( int i = 0; i < fbFriendsList.Count; i++ )
			{
				FriendQueryData friend;
				friend = new FriendQueryData();

				friend.facebook_id = GetDataValueForKey( (Dictionary<string,object>)fbFriendsList[i], "id" );
				friend.first_name = GetDataValueForKey( (Dictionary<string,object>)fbFriendsList[i], "first_name" );

				// Entries without an id are skipped, so list indices can differ from positions in
				// the reply.
				if( friend.facebook_id != string.Empty )
				{
					fbFriends.Add( friend );
					FacebookManager.Instance.GetFriendPicture(friend.facebook_id);
				}
			}
		}
	}

	internal bool HasFriends()
	{
		return playFabFriends.HasFriends ();
	}

	internal void PrepareToLoadMoreFriends ()
	{
		_friendsLoaded = false;
		_currentMaxFriends += defaultMaxFriends;
	}

	internal void LoadMoreFriends ()
	{
		_friendsLoaded = false;
	}

	internal bool HasMoreFriends ()
	{
		if (playFabFriends != null) {
			// Compares against the PlayFab total when a PlayFab set was given, and against the
			// parsed list otherwise.
			return totalFriendsLoaded < playFabFriends.GetTotalFriends ();
		}
		return totalFriendsLoaded < fbFriends.Count;
	}

	private string GetDataValueForKey (Dictionary<string,object> dict, string key)
	{
		object ret;
		if (dict.TryGetValue(key, out ret)) {
			return (string)ret;
		}
		return string.Empty;
	}

	internal string GetFriendName (int index)
	{
		return fbFriends [index].first_name;
	}

	public int Count ()
	{
		if (fbFriends != null) {
			return fbFriends.Count;
		}
		return 0;
	}

	public int CurrentLoadedFriends()
	{
		if (playFabFriends != null)
		{
			return playFabFriends.GetTotalFriends();
		}
		return totalFriendsLoaded;
	}

	public string GetFriendId (int index)
	{
		return fbFriends [index].facebook_id;
	}

	/// <summary>
	/// Looks up the entry's facebook_id among Photon's UserIds; returns false when Photon has no
	/// list or no id matches.
	/// </summary>
	internal bool IsFriendOnline (int friendIndex)
	{
		if (PhotonNetwork.Friends == null)
		{
			return false;
		}

		List<FriendInfo> onlineFriends = PhotonNetwork.Friends;
		for(int i = 0; i < onlineFriends.Count; i++){
			if(fbFriends[friendIndex].facebook_id == onlineFriends[i].UserId)
			{
				return onlineFriends[i].IsOnline;
			}
		}
		return false;
	}

	/// <summary>
	/// Example with 8 friends: the first run requests pictures 0 to 2 and sets totalFriendsLoaded
	/// to 3. After PrepareToLoadMoreFriends raises the end to 6, the next run requests 3 to 5, one
	/// request per frame.
	/// </summary>
	public IEnumerator GetFriendDBData ()
	{
		if (!_friendsLoaded)
		{
			int i = totalFriendsLoaded;
			for (; i < fbFriends.Count && i < _currentMaxFriends; i++)
			{
				FacebookManager.Instance.GetFriendPicture(fbFriends[i].facebook_id);
				yield return null;
			}
			_friendsLoaded = true;
			totalFriendsLoaded = i;
		}
	}

	internal void FriendDataNotFound (int friend_index)
	{
		// Removing an entry shifts every later entry down by one, so indices held by callers go
		// stale.
		fbFriends.RemoveAt(friend_index);
	}

	//Picture from playfab to be shown
	public void GetFriendPicture (int index, out Texture2D texture)
	{
		texture = playFabFriends.GetFriendPicture(index);
	}

	/// <summary>
	/// Resets paging and profile data but keeps playFabFriends, so the PlayFab-based counts still
	/// apply afterwards.
	/// </summary>
	internal void CleanFriends ()
	{
		if (fbFriends != null)
		{
			fbFriends.Clear ();
		}

		friendFullData = null;

		_friendsLoaded = false;
		_currentMaxFriends = defaultMaxFriends;
		totalFriendsLoaded = 0;
	}

	/// <summary>
	/// Skips the request when the cached profile is already this friend's, by Facebook id. Otherwise it
	/// subscribes FriendDataReceived before requesting, so the reply is handled.
	/// </summary>
	public void GetFriendData (int index)
	{
		if (friendFullData != null)
		{
			if (!IsFriendLoaded (fbFriends [index].facebook_id))
			{
				friendFullDataId = fbFriends [index].facebook_id;
				PlayFabHandler.onPlayerDataReceived += FriendDataReceived;
				PlayFabHandler.Instance.GetPlayerData (fbFriends [index].playfab_id);
			}
			else
			{
				FacebookManager.Instance.FriendAlreadyLoaded ();
			}
		}
		else
		{	
			friendFullDataId = fbFriends [index].facebook_id;
			PlayFabHandler.onPlayerDataReceived += FriendDataReceived;
			PlayFabHandler.Instance.GetPlayerData (fbFriends [index].playfab_id);
		}
	}

	internal bool IsFriendLoaded (string facebook_id)
	{
		return facebook_id == friendFullDataId;
	}

	internal void SetFriendData (string json)
	{
		if (json != null)
		{
			friendFullData = new UserData(JsonUtility.FromJson<UserData>(json));
		}
		else
		{
			friendFullData = null;
		}
	}

	internal bool IsFriendDataFound ()
	{
		return friendFullData != null;
	}

	/// <summary>
	/// Walks the PlayFab list until the first friend without a picture, leaving totalFriendsLoaded
	/// at the count of those before it. For example, pictures for 0 and 1 but not 2 leave it at 2,
	/// and an empty list returns true.
	/// </summary>
	internal bool AreFriendsLoaded ()
	{
		List<PlayFabFacebookFriend> playFabFriendsList;
		playFabFriends.GetFriendList(out playFabFriendsList);

		bool loaded = true;
		for (int i = 0; i < playFabFriendsList.Count && loaded; i++)
		{
			if (!playFabFriendsList [i].HasPicture())
			{
				loaded = false;
			}
			else
			{
				totalFriendsLoaded = i + 1;
			}
		}
		return loaded;
	}

	internal void FillFriendList ()
	{
		if (fbFriends != null) {
			string[] friendList = new string[fbFriends.Count];
			for (int i = 0; i < fbFriends.Count; i++) {
				friendList [i] = fbFriends [i].facebook_id;
			}
			try {
				PhotonNetwork.FindFriends (friendList);
			} catch (Exception ex) {
				Debug.Log (ex.ToString ());
			}
		}
	}

	internal void RefreshFriendList ()
	{
		string[] friendList = new string[fbFriends.Count];
		for (int i=0; i<fbFriends.Count; i++) {
			friendList [i] = fbFriends [i].facebook_id;
		}
		PhotonNetwork.FindFriends (friendList);
	}

	//receber o user data do playfab
	private void FriendDataReceived(Dictionary<string,string> friendData)
	{
		// Unsubscribes first, so each request handles only one reply.
		PlayFabHandler.onPlayerDataReceived -= FriendDataReceived;

		if (friendData.ContainsKey("Data"))
		{		
			friendFullData = new UserData(JsonUtility.FromJson<PlayFabData>(friendData["Data"]));
		}
		else
		{
			friendFullData = null;
		}
		FacebookManager.Instance.FriendAlreadyLoaded();
	}
}
