/*
 * Keeps the list of friends who play and the state around them: games already announced, the
 * friend of the current match, and a timer limiting requests for friends' games. The list arrives
 * through the login and linking events and goes on to FacebookManager. Its entries are then
 * updated from picture downloads, Photon's friend finder and the friend games PlayFab returns.
 * Polling runs only while enabled through SetPoolState, and at most once every poolTime seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

//The Facebook friends who play, from PlayFab: their pictures, online state and the games they opened for this player
public class PlayFabFriends
{
    /// <summary>
    /// Minimum seconds between two requests for friends' games.
    /// </summary>
    const float poolTime = 10f;

    List<PlayFabFacebookFriend> friendList = new List<PlayFabFacebookFriend>();
    /// <summary>
    /// Lobby ids already announced, so each open game raises the challenge notification once until
    /// cleared.
    /// </summary>
    List<string> notifiedGames = new List<string>();
    PlayFabFacebookFriend matchFriend; /*the friend challenged or whose game is joined*/
    bool _poolState;
    /// <summary>
    /// Starting one interval in the past lets the first check pass at once.
    /// </summary>
    float _lastPoolTime = -poolTime;

    public PlayFabFriends()
    {
        // The login event passes a message and a success flag; only the flag is forwarded.
        PlayFabHandler.onLoginEvent += (message, success) => RequestFriends(success);
        PlayFabHandler.onFacebookAccountLinked += RequestFriends;
        PlayFabHandler.onGetFriendGames += OnFriendGamesReceived;
    }

    void RequestFriends(bool valid)
    {
        if (valid && FacebookManager.Instance.IsUserLogged())
        {
            PlayFabHandler.Instance.GetFriends();
        }
        else if (valid)
        {
            SetFriendList(friendList); /*a guest has no friends who play: the friends screen gets the empty list*/
        }
    }

    internal void SetFriendList(List<PlayFabFacebookFriend> list)
    {
        // The list is kept by reference, so later changes made through it by the caller show here
        // too.
        friendList = list;
        FacebookManager.Instance.SetFriendsFromPlayFab(this);
    }

    internal void GetFriendList(out List<PlayFabFacebookFriend> list)
    {
        list = friendList;
    }

    internal PlayFabFacebookFriend GetFriend(int index)
    {
        return friendList[index];
    }

    internal bool HasFriends()
    {
        return friendList.Count > 0;
    }

    internal int GetTotalFriends()
    {
        return friendList.Count;
    }

    internal Texture2D GetFriendPicture(int index)
    {
        return friendList[index].GetPic();
    }

    internal void ClearFriends()
    {
        // A new list rather than Clear, so a list handed out earlier by GetFriendList keeps its
        // entries.
        friendList = new List<PlayFabFacebookFriend>();
        notifiedGames.Clear();
        matchFriend = null;
    }

    //-1 asks for every picture still missing
    internal void GetAllFriendsPhotos(int index)
    {
        for (int i = 0; i < friendList.Count; i++)
        {
            // Friends who already have a picture are skipped; any other index asks only for that
            // friend, and an index out of range asks for none.
            if ((index == -1 || index == i) && !friendList[i].HasPicture())
            {
                FacebookManager.Instance.GetFriendPicture(friendList[i].facebookID);
            }
        }
    }

    internal IEnumerator FriendPicture(string id, string url)
    {
        // An unknown id downloads nothing, but FriendPictureReceived is still called in every
        // case.
        PlayFabFacebookFriend friend = friendList.Find(f => f.facebookID == id);

        if (friend != null)
        {
            friend.SetPictureURL(url);
            yield return friend.DownloadPicture();
        }

        FacebookManager.Instance.FriendPictureReceived();
    }

    //Photon's friend finder is asked with the Facebook ids
    internal void UpdateFriendsFromPhoton()
    {
        if (PhotonNetwork.Friends == null)
        {
            return;
        }

        foreach (FriendInfo info in PhotonNetwork.Friends)
        {
            // Photon entries matching no listed friend are ignored; friends Photon does not return
            // keep their last state.
            PlayFabFacebookFriend friend = friendList.Find(f => f.facebookID == info.UserId);

            if (friend != null)
            {
                friend.SetState(info.IsOnline);
            }
        }
    }

    internal void SetChallenger(PlayFabFacebookFriend friend)
    {
        matchFriend = friend;
    }

    internal void SetPlayFriend(PlayFabFacebookFriend friend)
    {
        matchFriend = friend;
    }

    internal PlayFabFacebookFriend GetMatchFriend()
    {
        return matchFriend;
    }

    internal void SetPoolState(bool state)
    {
        _poolState = state;
    }

    internal bool CanPoolFriendGames()
    {
        // Every condition must hold: polling on, at least one friend, a PlayFab login, no request
        // in progress, and poolTime seconds since the last request; e.g. after a request at 12 s,
        // a check at 20 s fails and one at 22 s passes.
        return _poolState && friendList.Count > 0 && PlayFabHandler.Instance.IsUserLogged() && !PlayFabHandler.Instance.IsBusy() && Time.time - _lastPoolTime >= poolTime;
    }

    internal void PoolFriendGames()
    {
        // Stamped before the request, so the interval counts from the request rather than from its
        // reply.
        _lastPoolTime = Time.time;
        PlayFabHandler.Instance.GetFriendsGames();
    }

    internal void ResetFriendGames()
    {
        // Clearing the announced ids lets the same games notify again after a reset.
        notifiedGames.Clear();

        foreach (PlayFabFacebookFriend friend in friendList)
        {
            friend.SetGame(null);
        }
    }

    //An open game a friend registered for this player shows JOIN on his panel and, once, the challenge notification
    void OnFriendGamesReceived(List<FriendGameInfo> games)
    {
        // Replies arriving while polling is off are dropped.
        if (!_poolState)
        {
            return;
        }

        string me = PlayFabHandler.Instance.GetUserId();

        foreach (PlayFabFacebookFriend friend in friendList)
        {
            // Takes the first game that is open, hosted by this friend and expected for this
            // player; a friend with none gets null, which clears his join state.
            FriendGameInfo game = games.Find(g => g.isOpen && g.masterUserId == friend.playFabID && g.expectedUser == me);

            friend.SetGame(game);

            if (game != null && !notifiedGames.Contains(game.lobbyId))
            {
                notifiedGames.Add(game.lobbyId);
                // Finds the FriendUI through the object named UIScripts on each notification.
                GameObject.Find("UIScripts").GetComponent<FriendUI>().ShowChallengeNotification(friend);
            }
        }
    }
}
