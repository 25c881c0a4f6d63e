// A player's match state (gear, shot results, turn, score) kept in the Photon player's custom properties, so both sides read the same values.
using System;
using System.Collections.Generic;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public static class ScoreExtensions
{
    /// <summary>
    /// Points per event type, indexed by the value SetGoal stores: type 2 adds 50. A type outside 0
    /// to 3 throws.
    /// </summary>
    static readonly int[] goalPoints = { 0, 25, 50, 100 };

    public static void SetGear(this PhotonPlayer player, List<int> gear)
    {
        // The list is stored as one comma-joined string, so [3,0,7,1] becomes "3,0,7,1".
        player.SetCustomProperties(new Hashtable { { "gear", string.Join(",", gear) } });
    }

    public static void GetGear(this PhotonPlayer player, out List<int> gear)
    {
        // A missing or shorter list is padded with 0 up to four entries; a longer one is returned
        // whole.
        gear = ReadList(player, "gear", 4, 0);
    }

    public static void SetGoal(this PhotonPlayer player, int eventType)
    {
        // Trace: turn 2 and event type 3 set slot 2 to 3, turn to 3 and the score to score + 100.
        // From turn 6 on, no slot is written, but the turn and score still advance.
        List<int> points = ReadList(player, "pts", 6, -1);
        int turn = player.GetTurn();
        if (turn < points.Count)
            points[turn] = eventType;
        player.SetCustomProperties(new Hashtable { { "pts", string.Join(",", points) }, { "turn", turn + 1 }, { "score", player.GetScore() + goalPoints[eventType] } });
    }

    public static void GetAllPoints(this PhotonPlayer player, out List<int> points)
    {
        points = ReadList(player, "pts", 6, -1);
    }

    public static int GetTurnScore(this PhotonPlayer player, int round)
    {
        List<int> points = ReadList(player, "pts", 6, -1);
        // -1 marks a slot not played yet and scores 0, as does a round past the list.
        return round < points.Count && points[round] >= 0 ? goalPoints[points[round]] : 0;
    }

    public static int GetScore(this PhotonPlayer player)
    {
        return ReadInt(player, "score");
    }

    public static int GetTurn(this PhotonPlayer player)
    {
        return ReadInt(player, "turn");
    }

    public static void SetOpponentScore(this PhotonPlayer player, int score)
    {
        player.SetCustomProperties(new Hashtable { { "opp", score } });
    }

    public static void ResetAll(this PhotonPlayer player)
    {
        // Six -1 entries match the padding ReadList uses for unplayed slots.
        player.SetCustomProperties(new Hashtable { { "pts", "-1,-1,-1,-1,-1,-1" }, { "turn", 0 }, { "score", 0 }, { "opp", 0 } });
    }

    static int ReadInt(PhotonPlayer player, string key)
    {
        object value;
        // A missing or null property reads as 0.
        return player.CustomProperties.TryGetValue(key, out value) && value != null ? Convert.ToInt32(value) : 0;
    }

    static List<int> ReadList(PhotonPlayer player, string key, int size, int empty)
    {
        List<int> list = new List<int>();
        object value;
        // An empty string yields only padding. Any piece that is not a number makes int.Parse
        // throw.
        if (player.CustomProperties.TryGetValue(key, out value) && value != null && value.ToString() != string.Empty)
            foreach (string s in value.ToString().Split(','))
                list.Add(int.Parse(s));
        while (list.Count < size)
            list.Add(empty);
        return list;
    }
}
