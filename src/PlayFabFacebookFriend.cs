/*
 * Holds one friend's ids and name together with his online state, picture and open game. It pushes
 * changes of these to his FriendPanel once one is attached. While a game is set, the panel shows
 * the join state instead of the online state, which returns when the game is cleared.
 */
using System;
using System.Collections;
using UnityEngine;

//A Facebook friend who plays: his picture, online state, the game he opened for this player and his row in the friend list
public class PlayFabFacebookFriend
{
    public string playFabID;
    public string facebookID;
    public string playerName;

    bool online;
    DateTime lastLogin;
    string pictureURL;
    Texture2D picture;
    FriendGameInfo game;
    FriendPanel ui;

    public PlayFabFacebookFriend(string playFabId, string facebookId, string displayName)
    {
        playFabID = playFabId;
        facebookID = facebookId;
        playerName = displayName;
    }

    internal void SetState(bool isOnline)
    {
        online = isOnline;

        if (ui != null && game == null)
        {
            ui.UpdateOnlineStatus(online);
        }
    }

    internal void SetLogin(DateTime login)
    {
        lastLogin = login;
    }

    internal void SetPictureURL(string url)
    {
        pictureURL = url;
    }

    internal IEnumerator DownloadPicture()
    {
        WWW www = new WWW(pictureURL);
        yield return www;

        picture = www.texture;

        if (ui != null)
        {
            ui.SetPic(picture);
        }
    }

    internal Texture2D GetPic()
    {
        return picture;
    }

    internal bool HasPicture()
    {
        return picture != null;
    }

    internal void SetUI(FriendPanel panel)
    {
        ui = panel;
        // Replays the current game onto a newly attached panel so it shows the right join or
        // online state at once.
        SetGame(game);
    }

    internal void SetGame(FriendGameInfo friendGame)
    {
        game = friendGame;

        if (ui != null)
        {
            ui.UpdateJoin(game != null);

            if (game == null)
            {
                ui.UpdateOnlineStatus(online);
            }
        }
    }

    //Mode of the game he opened: 1 to 3
    internal int GetMode()
    {
        // Falls back to 1 when he has no open game.
        return game != null ? game.mode : 1;
    }

    internal void TryJoinGame()
    {
        // Does nothing when no game is open.
        if (game != null)
        {
            PlayFabHandler.Instance.JoinFriendGame(playerName, game.lobbyId);
        }
    }
}
