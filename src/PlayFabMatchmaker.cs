/*
 * Finds or hosts an online game through PlayFab's game registry and opens the matching Photon
 * room. The constructor hooks PlayFabHandler's callbacks, so replies to the requests made here
 * arrive in the On methods. A ranked search lists the open games, picks one of the same rank and
 * asks for it to be validated. Each dead end (no match, an invalid game, a failed matchmake) falls
 * back to registering a game of its own. The registered lobby id is the shared state: it names the
 * Photon room, keeps the player's own game out of searches and drives the heartbeat, which the
 * caller polls through MustRefreshHeartBeat and RefreshHeartbeat.
 */
using System.Collections.Generic;
using UnityEngine;

//Online games over PlayFab's game registry: a ranked player joins an open game of his rank or registers
//one, a challenger registers a game for his friend; the Photon room is named after the game's lobby.
public class PlayFabMatchmaker
{
    const float heartbeatTime = 30f;

    MATCHTYPES matchType = MATCHTYPES.RANKED;
    int elo = 1000;
    string lobby = "";
    string targetLobby;
    float lastHeartbeat;

    public PlayFabMatchmaker()
    {
        PlayFabHandler.onGetCurrentGames += OnGetCurrentGames;
        PlayFabHandler.onGameValidated += OnGameValidated;
        PlayFabHandler.onRegisterGame += OnRegisterGame;
        PlayFabHandler.onPlayerEloReceived += OnPlayerEloReceived;
    }

    internal void SetMatchType(MATCHTYPES type)
    {
        matchType = type;
    }

    internal MATCHTYPES GetMatchType()
    {
        return matchType;
    }

    internal int GetElo()
    {
        return elo;
    }

    //100 points a rank from 1000 up
    internal ELO_RANK GetRank()
    {
        // Elo 1250 gives 250 / 100 = rank 2. Any elo under 1100 gives rank 0, because integer
        // division truncates toward zero and the clamp lifts negatives. Values past the last rank
        // stay at DIAMOND.
        return (ELO_RANK)Mathf.Clamp((elo - 1000) / 100, 0, (int)ELO_RANK.DIAMOND);
    }

    //Called with Photon connected, once the mode is chosen
    internal void StartMatchmaking()
    {
        if (matchType == MATCHTYPES.FRIEND)
        {
            RegisterGame();
        }
        else
        {
            PlayFabHandler.Instance.GetCurrentGames(MultiplayerParams.Instance.GetOnlineMode() > 2 ? "Ranked3Goals" : "Ranked2Goals");
        }
    }

    void OnGetCurrentGames(List<RankedGameInfo> games)
    {
        // Takes the first listed game of the same rank and skips the lobby this player registered,
        // so a search made after registering never picks the player's own game.
        RankedGameInfo game = games.Find(g => g.GetRank() == GetRank() && g.lobbyId != lobby);

        if (game != null)
        {
            // OnGameValidated receives only a bool, so the chosen lobby is kept here for the join.
            targetLobby = game.lobbyId;
            PlayFabHandler.Instance.Matchmake(game.lobbyId);
        }
        else
        {
            RegisterGame();
        }
    }

    void OnGameValidated(bool valid)
    {
        if (valid)
        {
            PhotonConnection.Instance.JoinRankedGame(targetLobby);
        }
        else
        {
            RegisterGame();
        }
    }

    internal void MatchmakeFailed()
    {
        RegisterGame();
    }

    void RegisterGame()
    {
        if (matchType == MATCHTYPES.FRIEND)
        {
            PlayFabHandler.Instance.RegisterGameFromServer(PhotonNetwork.ServerAddress, PhotonConnection.Instance.GetRegion(), true, PlayFabHandler.Instance.friends.GetMatchFriend().playFabID);
        }
        else
        {
            PlayFabHandler.Instance.RegisterGameFromServer(PhotonNetwork.ServerAddress, PhotonConnection.Instance.GetRegion());
        }
    }

    void OnRegisterGame(string lobbyId)
    {
        // An empty id or "ERROR" means no lobby was given; nothing is stored and no room is
        // created.
        if (lobbyId == "" || lobbyId == "ERROR")
        {
            return;
        }

        lobby = lobbyId;
        // The heartbeat clock starts at registration, so the first refresh falls 30 s later.
        lastHeartbeat = Time.time;

        if (matchType == MATCHTYPES.FRIEND)
        {
            PhotonConnection.Instance.CreateFriendRoom(lobbyId);
        }
        else
        {
            PhotonConnection.Instance.CreateRoom(lobbyId, GetRank());
        }
    }

    internal void JoinFriendGame(string friendName, string lobbyID)
    {
        Debug.Log("Joining the game of " + friendName);

        // Switching to FRIEND means MatchEnded leaves the elo alone for this game, until
        // LookForReferences sets RANKED again.
        matchType = MATCHTYPES.FRIEND;
        PhotonConnection.Instance.JoinFriendGame(lobbyID);
    }

    //A registered game is kept alive while it waits and taken off once the opponent came or the room was left
    internal bool MustRefreshHeartBeat()
    {
        // For example, last refresh at 10 s and now 40 s gives true; finding an opponent gives
        // true at once. With no registered lobby the answer is false.
        return lobby != "" && (Time.time - lastHeartbeat >= heartbeatTime || PhotonConnection.Instance.UserFoundOpp());
    }

    internal void RefreshHeartbeat()
    {
        lastHeartbeat = Time.time;

        // The heartbeat is renewed only while still waiting in the room. Otherwise the game is
        // deregistered and the lobby is cleared, so MustRefreshHeartBeat turns false.
        if (PhotonNetwork.inRoom && !PhotonConnection.Instance.UserFoundOpp())
        {
            PlayFabHandler.Instance.RefreshGameHeartbeat(lobby);
        }
        else
        {
            PlayFabHandler.Instance.DeregisterGameFromServer(lobby);
            lobby = "";
        }
    }

    internal void RefreshFail()
    {
        lobby = "";
    }

    internal void LookForReferences()
    {
        matchType = MATCHTYPES.RANKED;

        if (PlayFabHandler.Instance.IsUserLogged())
        {
            // When not logged in, the last elo is kept (1000 at start).
            PlayFabHandler.Instance.GetPlayerElo();
        }
    }

    void OnPlayerEloReceived(int value)
    {
        elo = value;
    }

    //result: 0 lost, 1 tie, other won
    internal void MatchEnded(int result)
    {
        if (matchType == MATCHTYPES.RANKED && result != 1)
        {
            // A win adds 16 and a loss takes 16, floored at 0; for example, 10 after a loss
            // becomes 0. Ties and friend games change nothing.
            elo = Mathf.Max(0, elo + (result == 0 ? -16 : 16));
            PlayFabHandler.Instance.UpdatePlayerElo();
        }
    }
}
