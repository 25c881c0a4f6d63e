// Turns and rounds of an online match: in each of the three rounds the master shoots first, then the other player; the higher score wins the round.
public class TurnSystem
{
    internal const int ROUNDS = 3;

    /// <summary>
    /// These sums build up within a round from AddLocalScore and AddOpponentScore and are zeroed
    /// when the round ends.
    /// </summary>
    public int currentRoundLocalScore, currentRoundOppScore;
    /// <summary>
    /// An entry is true only when that side strictly won the round, so a tie leaves both false.
    /// </summary>
    public bool[] localRounds = new bool[ROUNDS], opponentRounds = new bool[ROUNDS];

    readonly int players;
    readonly MultiplayerLevelManager mp;
    readonly int[] localScores = new int[ROUNDS], oppScores = new int[ROUNDS];
    /// <summary>
    /// turn runs from 0 to players - 1 within a round; localIndex is 0 for the master and 1
    /// otherwise, so the master shoots first.
    /// </summary>
    int round, turn, localIndex;

    public TurnSystem(int players, MultiplayerLevelManager mp)
    {
        this.players = players;
        this.mp = mp;
    }

    public void ResetScores()
    {
        round = turn = 0;
        currentRoundLocalScore = currentRoundOppScore = 0;
        for (int i = 0; i < ROUNDS; i++)
        {
            localScores[i] = oppScores[i] = 0;
            localRounds[i] = opponentRounds[i] = false;
        }
    }

    public void GameStart(bool isMasterClient)
    {
        localIndex = isMasterClient ? 0 : 1;
        turn = 0;
    }

    public bool CanLocalShoot()
    {
        return round < ROUNDS && turn == localIndex;
    }

    public int GetCurrentRound()
    {
        return round;
    }

    public void AddLocalScore(int score)
    {
        currentRoundLocalScore += score;
    }

    public void AddOpponentScore(int score)
    {
        currentRoundOppScore += score;
    }

    public void MyTurnHasEnded(int score)
    {
        if (round < ROUNDS)
            localScores[round] = score;
        NextTurn();
    }

    public void OpponentTurnHasEnded(int score)
    {
        if (round < ROUNDS)
            oppScores[round] = System.Math.Max(score, currentRoundOppScore);
        NextTurn();
    }

    void NextTurn()
    {
        // With two players, the second end of turn in a round decides it, moves to the next round
        // and resets the turn. For example, round 0 turn 1 becomes round 1 turn 0.
        if (++turn == players)
        {
            Decide(round);
            round++;
            turn = 0;
            currentRoundLocalScore = currentRoundOppScore = 0;
        }
        if (round >= ROUNDS)
        {
            // After the last round only the master calls CheckResults; neither side gets further
            // turn calls.
            if (localIndex == 0)
                mp.CheckResults();
            return;
        }
        // LocalTurn is sent only at turn 0, the master's turn. A non-master reaching turn 1 gets
        // only ShowOpponent here.
        if (!CanLocalShoot())
            mp.OpponentTurn();
        else if (turn == 0)
            mp.LocalTurn();
        mp.ShowOpponent();
    }

    void Decide(int roundIndex)
    {
        localRounds[roundIndex] = localScores[roundIndex] > oppScores[roundIndex];
        opponentRounds[roundIndex] = oppScores[roundIndex] > localScores[roundIndex];
    }

    public void CheckFinalResults(int fromRound)
    {
        // Decides again every played round from fromRound on, capped at ROUNDS.
        for (int r = fromRound; r < round && r < ROUNDS; r++)
            Decide(r);
        mp.ShowEndResult();
    }

    public int GetLocalRoundResult(int roundIndex)
    {
        // Returns 0 for a round not played yet, 2 for a round won, and 1 for one lost or tied.
        return roundIndex < round ? (localRounds[roundIndex] ? 2 : 1) : 0;
    }

    public int GetOpponentRoundResult(int roundIndex)
    {
        return roundIndex < round ? (opponentRounds[roundIndex] ? 2 : 1) : 0;
    }

    public int GetLocalRoundsWon()
    {
        return Count(localRounds);
    }

    public int GetOpponentRoundsWon()
    {
        return Count(opponentRounds);
    }

    static int Count(bool[] won)
    {
        int wins = 0;
        for (int i = 0; i < won.Length; i++)
            if (won[i])
                wins++;
        return wins;
    }
}
