	/// <summary>
	/// Holds one ranked lobby's id, its master id, a rank parsed from text and a running time in
	/// seconds that callers can update through SetTime. ToString reports everything except the
	/// master id in one sentence.
	/// </summary>
	public class RankedGameInfo
	{
		public string lobbyId;
		public string masterId;
		ELO_RANK gameRank;
		uint runningTime;


		public RankedGameInfo(string lobbyId, string masterId, string rank, uint time)
		{
			this.lobbyId = lobbyId;
			this.masterId = masterId;
			this.runningTime = time;

			// Matches the exact, case-sensitive enum name. Any other text, including null or
			// "bronze", falls through to DIAMOND.
			if (rank == ELO_RANK.BRONZE.ToString())
			{
				this.gameRank = ELO_RANK.BRONZE;
			}
			else if (rank == ELO_RANK.SILVER.ToString())
			{
				this.gameRank = ELO_RANK.SILVER;
			}
			else if (rank == ELO_RANK.GOLD.ToString())
			{
				this.gameRank = ELO_RANK.GOLD;
			}
			else if (rank == ELO_RANK.PLATINUM.ToString())
			{
				this.gameRank = ELO_RANK.PLATINUM;
			}else {
				this.gameRank = ELO_RANK.DIAMOND;
			}
		}

		public ELO_RANK GetRank()
		{
			return this.gameRank;
		}

		public uint GetRunningTime()
		{
			return this.runningTime;
		}

		public void SetTime(uint time)
		{
			this.runningTime = time;
		}

		public override string ToString()
		{
			return "Game " + this.lobbyId + " with rank: " + this.gameRank + " has been active " + this.runningTime + " seconds";
		}
	}
