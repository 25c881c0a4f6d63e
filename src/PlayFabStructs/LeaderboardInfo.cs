/*
 * Copies one PlayFab leaderboard entry into a serializable struct with four plain fields and
 * renders those fields as readable text.
 */
using PlayFab.ClientModels;

namespace PlayFabStructs
{
    [System.Serializable]
    public struct LeaderboardInfo
    {
        public string PlayFabId;
        public string DisplayName;
        public int StatValue;
        public int Position;
        
        public LeaderboardInfo(PlayerLeaderboardEntry entry)
        {
            PlayFabId = entry.PlayFabId;
            DisplayName = entry.DisplayName;
            StatValue = entry.StatValue;
            Position = entry.Position;
        }

        /// <summary>
        /// Builds four newline-separated label/value lines. For example, a value of 120 at position
        /// 3 ends with "Value: 120" and then "Position: 3".
        /// </summary>
        public override string ToString()
        {
            string str = string.Empty;
            str = str + "PlayFabId: " + PlayFabId;
            str += "\nName: " + DisplayName;
            str += "\nValue: " + StatValue.ToString();
            str += "\nPosition: " + Position.ToString();
            return str;
        }
    }
}
