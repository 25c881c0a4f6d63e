/*
 * Runs a two-player online shooting match over Photon. Both clients start play through a
 * LoadedScene handshake. The master client generates the ball positions and sends them to the
 * other client one RPC at a time. Each frame, Update drives the turn timer, the shot timeout,
 * leaver detection and end-of-match detection, while turnSystem decides whose turn it is. Local
 * results are recorded in ShootEvent and TurnEndedBallStopped and then broadcast. Opponent actions
 * arrive through the PunRPC methods and are forwarded to oppTurn. RegisterGame settles coins once
 * per match, and the retry and leave handlers either restart through InitGame or load the Home
 * scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Firebase.Analytics;
using UnityEngine;
using UnityEngine.UI;

public partial class MultiplayerLevelManager : Photon.MonoBehaviour
{
	/// <summary>
	/// START lasts until Init sets PLAYING. FINISHED comes from ShouldEndGame, a leaver,
	/// AcceptLeave or RegisterGame. WANT_RETRY means the local player has paid to ask for a
	/// rematch, RESTARTING means a rematch was agreed, and WAITING_FOR_PLAYERS is set only by
	/// WaitForOtherPlayer.
	/// </summary>
	public enum GameState { START, PLAYING, FINISHED, WANT_RETRY, RESTARTING, WAITING_FOR_PLAYERS }

	public MultiplayerGUI ui;
	public OpponentTurnFaker oppTurn;
	public TurnTimer turnTimer;
	public MultiplayerCoins mpCoins;
	public CharactersLoader charLoader;
	public SFXManager sfx;
	public Text timerText, retryfee;
	public GameObject PauseScreen;

	internal TurnSystem turnSystem;
	ShootAI shoot;
	GameState current_state;
	/// <summary>
	/// gameActive gates the in-match branch of Update and is cleared at match end. _hasShot is set
	/// by BallShoot or a timeout and is consumed by ShootEvent, so each shot is scored once.
	/// </summary>
	bool gameActive, _hasShot;
	/// <summary>
	/// expEarned adds 25, 50 or 100 per goal type and is saved by RegisterGame. currShoots starts
	/// at maxShoots in Start and drops by one per recorded shot.
	/// </summary>
	int expEarned, totalGoals, maxShoots, currShoots;
	/// <summary>
	/// Accumulates frame time during play and after the finish, plus any time spent in the
	/// background. In the FINISHED state, reaching 180 seconds forces the end result on screen.
	/// </summary>
	float elapsedTime;
	Vector3 currentShootPosition;


	/// <summary>
	/// Set in Start so that a LoadedScene RPC from the opponent is acted on only once this scene is
	/// up. It is cleared after the first handshake so that a repeated LoadedScene is ignored.
	/// </summary>
	bool _isReady;
	/// <summary>
	/// _p1Finished is the local side and _p2Finished the opponent; OpponentFinished shows the end
	/// result only when both are true.
	/// </summary>
	bool _p2Finished, _p1Finished;

	System.DateTime pauseTime;

	[HideInInspector]
	public int _gameMode;
	[HideInInspector]
	public int currentShoot;
	[HideInInspector]
	public int localAcum, oppAcum;

	public static bool PointsOrGoals = true;
	public static bool _isWallKick;

	bool _coinsGiven = false;

	[HideInInspector]
	public int LevelInt;
	public int GKLevel;
	public bool givingReward = false;
	public bool _gameRegistered = false;

	public bool gameDone = false;
	public bool shooting = false;

	internal void AddBallHitPole()
	{
		oppTurn.BallHitPole ();
	}

	/// <summary>
	/// Resets scores, registration and the shot index for a new match. On the master client it also
	/// generates every ball position, sends them, places its own ball and starts the countdown. The
	/// other client waits for AllBallPositionsSent instead.
	/// </summary>
	internal void InitGame()
	{
		ui.ResetGame ();
		ResetScores ();
		_gameRegistered = false;
		_p1Finished = _p2Finished = false;
		turnSystem.ResetScores ();
		currentShoot = 0;
		expEarned = 0;
		elapsedTime = 0;
		ui.ShowWaitForPlayer ();
		if (PhotonNetwork.isMasterClient)
		{
			GenerateShootPositions ();
			// currentShoot was just set to 0, so this is the first position.
			currentShootPosition = shootPositions [currentShoot];
			SendAllPositions ();
			shoot.PlaceInRandomPos (currentShootPosition);
			ui.StartCountDown (3.0f);
		}

		QuitWall ();
	}


	/// <summary>
	/// turnSystem.GameStart is told whether this client is master, and that decides who shoots
	/// first. The shooter gets LocalTurn; the other side blocks input and shows the opponent.
	/// </summary>
	public void Init()
	{
		current_state = GameState.PLAYING;

		PlayBeginMatch ();

		gameActive = true;
		gameDone = false;
		ui.HideRetryPanel ();
		turnSystem.GameStart (PhotonNetwork.isMasterClient);

		if (turnSystem.CanLocalShoot ())
		{
			LocalTurn ();
		}
		else
		{
			OpponentTurn ();
			shoot.PlayerRestPosition ();
			oppTurn.ForceActivate ();
		}
	}

	void PlayBeginMatch()
	{
		sfx.PlaySound (SFXManager.SFX_CLIP.WHISTLE_SHORT);
	}

	void PlayEndMatch()
	{
		sfx.PlaySound (SFXManager.SFX_CLIP.WHISTLE_LONG);
	}

	internal void ShowOpponent()
	{

		// The opponent's model and ball are shown only once play has begun and it is not the local
		// turn.
		if ((current_state != GameState.START) && (!IsLocalTurn ()))
		{
			oppTurn.ActivateOpponent ();
			oppTurn.ShowBall ();
		}



		// A wall is placed for every round after the first except at shot index 4. Round 0 or shot
		// 4 removes it.
		if(turnSystem.GetCurrentRound() != 0 && currentShoot != 4)
            SetWall();
		else
            QuitWall();
        
	}



	Vector3[] shootPositions;
	[SerializeField] ShootPositionGenerator _spg;
	void GenerateShootPositions()
	{
		_spg.GenerateRandomPositions (out shootPositions);
	}

	/// <summary>
	/// Each position travels with its index so the receiver can slot it into its own array. Sending
	/// the last one also signals completion and places the local ball at position 0.
	/// </summary>
	void SendRandomPos(int pos, bool last = false)
	{
		photonView.RPC ("ReceiveNewBallPosition", PhotonTargets.Others, shootPositions [pos], pos);
		if (last)
		{
			photonView.RPC ("AllBallPositionsSent", PhotonTargets.Others);
			NewTurn (0, true);
		}
	}

	void SendAllPositions()
	{
		// Starts at currentShoot, which is 0 when called from InitGame. With a 6-element array,
		// indices 0 to 4 are sent plain and index 5 carries last = true.
		for (int i = currentShoot; i < shootPositions.Length; i++)
		{
			if (i != shootPositions.Length - 1)
				SendRandomPos (i);
			else
				SendRandomPos (i, true);
		}
	}


	/// <summary>
	/// turnSystem is created here before any other method can use it, and the ball is found by the
	/// scene object name "Ball_AI".
	/// </summary>
	void Awake()
	{
		FirebaseAnalytics.SetCurrentScreen ("OnlineMatches", null);
		turnSystem = new TurnSystem (2, this);
		_hasShot = false;
		current_state = GameState.START;
		shoot = GameObject.Find ("Ball_AI").GetComponent<ShootAI> ();
		_p1Finished = _p2Finished = false;
		currentShoot = 0;
		shoot.BlockInput ();

		givingReward = false;
		LevelInt = 1;
		GKLevel = 1;

		maxShoots = 5;

		_isWallKick = false;
		localAcum = oppAcum = 0;

		retryfee.text = "-" + MultiplayerParams.Instance.coinsFee;

		_gameMode = (int)MultiplayerParams.Instance.GetSelectedMode ();
		ui.WaitForPlayers ();
		ui.SetPlayerNames (MultiplayerParams.Instance.GetName (), MultiplayerParams.Instance.GetOpponentUsername ());
		charLoader.LoadOppCharacterData ();
		charLoader.LoadOppTextures ();
		_spg = FindObjectOfType<ShootPositionGenerator> ();
		// These are static events, so the matching removals in OnDestroy keep a destroyed manager
		// from being called.
		Shoot.EventShoot += BallShoot;
		GoalKeeper.EventJump += SendGKParams;
		GoalKeeper.EventJumpDistance += JumpDistance;
	}

	void OnDestroy()
	{
		Shoot.EventShoot -= BallShoot;
		GoalKeeper.EventJump -= SendGKParams;
		GoalKeeper.EventJumpDistance -= JumpDistance;
	}

	/// <summary>
	/// Tells the opponent this scene has loaded; LoadedScene then completes the handshake.
	/// </summary>
	void Start()
	{
		givingReward = false;
		gameDone = false;
		currShoots = maxShoots;
		GoalKeeperLevel.share.setLevel (GKLevel);
		elapsedTime = 0;
		_elapsedShotTime = 0;
		photonView.RPC ("LoadedScene", PhotonTargets.Others);
		_isReady = true;
	}

	internal void ShowEndResult()
	{
		ui.UpdateUI ();
		ui.ShowEndResult (true);
		current_state = GameState.FINISHED;
	}

	float _elapsedShotTime = 0;

	/// <summary>
	/// Frame time stops while the app is in the background, so the moment of pausing is stored and
	/// the gap is added back on resume.
	/// </summary>
	void OnApplicationPause(bool isGamePause)
	{
		if (isGamePause && gameActive)
			GoToMinimize ();
	}

	void GoToMinimize()
	{
		if (gameActive)
			pauseTime = System.DateTime.Now;
	}

	void OnApplicationFocus(bool isGameFocus)
	{
		if (isGameFocus && gameActive)
			GoToMaximize ();
		else if(!isGameFocus && gameActive)
		{
			GoToMinimize ();
		}
	}

	void GoToMaximize()
	{
		// For example, resuming 12 seconds after minimizing adds 12 to elapsedTime.
		var pausedSeconds = (System.DateTime.Now - pauseTime).TotalSeconds;

		this.elapsedTime += (float)pausedSeconds;
	}

	void Update()
	{
		if (gameActive)
		{
			if (turnTimer.GetRemainingTime () > 0)
			{
				timerText.text = turnTimer.GetRemainingTime ().ToString ("00.00");
				// Repeats every frame during the last 3 seconds, but only on the local player's
				// turn.
				if (turnTimer.GetRemainingTime () <= 3 && IsLocalTurn ())
					turnTimer.NotificateTimeRunningOut ();
			}
			else
				timerText.text = "00.00";

			if(!gameDone)
			{
				// In mode 0 the match clock stops once the local player's turn count reaches 5.
				if (_gameMode == 0)
				{
					if (PhotonNetwork.player.GetTurn () < 5)
						this.elapsedTime += Time.deltaTime;
				}
				else
					this.elapsedTime += Time.deltaTime;
				
				if (PhotonNetwork.otherPlayers.Length == 0)
					WonByLeaver ();
			}

			// A shot that ShootEvent has not resolved within _allowedShootTime is forced to end as
			// a miss (event 0).
			if (_hasShot)
			{
				_elapsedShotTime += Time.deltaTime;
				if (_elapsedShotTime >= MultiplayerParams.Instance._allowedShootTime)
				{
					GoalDetermine.EventFinishShoot (false, Area.None);
					ShootEvent (0);
				}
			}
			else
			{
				// The turn timeout is checked only when no shot is in flight, so a late kick is
				// judged by the shot timeout instead.
				if (turnTimer.IsTurnTimeOut ())
				{
					sfx.PlaySound (SFXManager.SFX_CLIP.WIND_WHISTLE);	
					TurnEndedTimeOut ();
				}
			}
				
			// The match ends once the round count reaches TurnSystem.ROUNDS. The local score is
			// then written onto the opponent's player properties, but only while both players are
			// in the room.
			if (ShouldEndGame ())
			{
				shoot.BlockInput ();
				gameDone = true;
				gameActive = false;

				FacebookManager.Instance.LogEvent ("Match finished");

				if (PhotonNetwork.room.PlayerCount == 2)
					PhotonNetwork.otherPlayers [0].SetOpponentScore (PhotonNetwork.player.GetScore ());
				current_state = GameState.FINISHED;
			}
		}
		else if (current_state == GameState.FINISHED)
		{
			this.elapsedTime += Time.deltaTime;

			// Until the game is registered, the end screen is forced after 180 seconds, or a
			// leaver win is shown if the opponent is gone.
			if (!_gameRegistered)
			{
				if (this.elapsedTime >= 180)
					ui.UpdateEndResult ();
				else if (PhotonNetwork.playerList.Length < 2)
				{
					ui.WonByLeaver ();
					ui.DeactivateRetry ();
				}
			}
		}

		// The opponent left after the local player paid for a rematch, so the fee is added back to
		// localAcum and retry is disabled.
		if (current_state == GameState.WANT_RETRY && PhotonNetwork.playerList.Length < 2)
		{
			current_state = GameState.FINISHED;
			localAcum += MultiplayerParams.Instance.coinsFee;
			mpCoins.Play (2, localAcum, oppAcum, 0);
			ui.OpponentLeftWhileRetry ();
			ui.DeactivateRetry ();
		}
	}

	internal void SendGKParams(float _height, float _distance, float _direction, Vector3 _ballTarget)
	{
		photonView.RPC("GKParams", PhotonTargets.Others, _height, _distance, _direction, _ballTarget);
	}

	internal void JumpDistance(float distance)
	{
		photonView.RPC ("SendJumpDistance", PhotonTargets.Others, distance);
	}

	bool ShouldEndGame()
	{
		if (turnSystem.GetCurrentRound () >= TurnSystem.ROUNDS)
		{
			return true;
		}
		return false;
	}


	/// <summary>
	/// The wall is random only when LevelInt is 0, which Awake sets to 1. The int overload
	/// Random.Range(0, 2) returns 0 or 1, giving a 50% chance.
	/// </summary>
	public void GameReset()
	{
		shooting = false;

		if (LevelInt == 0)
		{
			if (Mathf.RoundToInt (UnityEngine.Random.Range (0, 2)) == 1)
			{
				_isWallKick = true;
			}
			else
			{
				_isWallKick = false;
			}
		}

		if (_isWallKick) 
		{
			Wall.share.IsWall = _isWallKick;
			Wall.share.setWall (Shoot.share._ball.transform.position, false);
		}
	}

	void SetWall()
	{
		_isWallKick = true;
		Wall.share.IsWall = _isWallKick;
		Wall.share.setWall (Shoot.share._ball.transform.position, true);
	}

	void QuitWall()
	{
		_isWallKick = false;
		Wall.share.IsWall = _isWallKick;
		// Clearing the wall passes the zero vector together with false.
		Wall.share.setWall (new Vector3 (), false);
	}

	/// <summary>
	/// Handles Shoot.EventShoot. Only the first kick of a shot starts the shot timer; repeats are
	/// ignored until ShootEvent clears _hasShot.
	/// </summary>
	public void BallShoot()
	{
		if (!_hasShot)
		{
			_hasShot = true;
			_elapsedShotTime = 0;
		}
	}

	public void ResetScores()
	{
		_coinsGiven = false;
		totalGoals = 0;
		foreach (var player in PhotonNetwork.playerList)
		{
			player.ResetAll ();
		}
	}

	public void LoadHome()
	{
		if (GameObject.Find ("LevelData") != null)
			GameObject.Destroy (GameObject.Find ("LevelData"));
		if (!DataSaveManager.AdsOff)
			MacroAdsManager.Instance.ShowInterstitial ();
		GameObject.Find ("LoadingScreen").GetComponent<LevelLoader> ().LoadMyLevel ("Home");
	}

	IEnumerator GiveReward()
	{
		yield return new WaitForSeconds (1.5f);
		givingReward = true;
	}

	void OnVideoFinished(bool ad_was_shown)
	{
		Debug.Log ("On Video Finished");
	}

	public int GetCurrentKick()
	{
		return currentShoot;
	}

	/// <summary>
	/// event_type 0 is a miss, and 1, 2 and 3 add 25, 50 or 100 to the score and to experience.
	/// Types 2 and 3 also count side and corner goals. Calls without a pending shot are ignored.
	/// </summary>
	public void ShootEvent(int event_type)
	{
		if (_hasShot)
		{
			_hasShot = false;
			_elapsedShotTime = 0;
			PhotonNetwork.player.SetGoal (event_type);
			currShoots--;
			MultiplayerParams.Instance.localUser.totalshots++;
			switch (event_type)
			{
			case 0:
				expEarned += 0;
				MultiplayerParams.Instance.localUser.currentGoalStreak = 0;
				break;
			case 1:
				expEarned += 25;
				turnSystem.AddLocalScore (25);
				break;
			case 2:

				expEarned += 50;
				turnSystem.AddLocalScore (50);
				MultiplayerParams.Instance.localUser.sidegoals++;

				break;
			case 3:
				expEarned += 100;
				turnSystem.AddLocalScore (100);
				MultiplayerParams.Instance.localUser.cornergoals++;
				break;
			}
			if (event_type != 0)
			{
				totalGoals++;
				MultiplayerParams.Instance.localUser.currentGoalStreak++;
				// The best streak follows the current one; for example, a current streak of 3 with
				// a best of 3 becomes 4 and 4 after a goal.
				if (MultiplayerParams.Instance.localUser.goalstreak < MultiplayerParams.Instance.localUser.currentGoalStreak)
					MultiplayerParams.Instance.localUser.goalstreak = MultiplayerParams.Instance.localUser.currentGoalStreak;
			}
			shoot._isShooting = false;
			shoot.BlockInput ();
			ui.UpdateUI ();
		}
	}

	/// <summary>
	/// Records the score, then sends the shot time and score followed by each path point, with the
	/// final point flagged. The non-master client also moves to its next shot index after 0.5
	/// seconds while fewer than 5 shots have been taken.
	/// </summary>
	public void TurnEndedBallStopped(bool gksave, float shootTime, int score)
	{
		List<Vector3> path;
		oppTurn.GetLocalPath (out path);
		turnSystem.MyTurnHasEnded (score);
		shoot.BlockInput ();


		photonView.RPC ("OpponentShootTime", PhotonTargets.Others, shootTime, score);
		for (int i = 0; i < path.Count; i++)
		{
			if (i == path.Count - 1)
			{
				photonView.RPC ("SendBallPathPoint", PhotonTargets.Others, path [i], true, gksave);
			}
			else
				photonView.RPC ("SendBallPathPoint", PhotonTargets.Others, path [i], false, gksave);
		}
		path.Clear ();

		if (!PhotonNetwork.isMasterClient)
		{
			if (currentShoot < 5)
				StartCoroutine (WaitForNextTurn (0.5f));
		}

	}

	/// <summary>
	/// Advances the shot index and shows the ball at that position as the opponent's turn.
	/// </summary>
	IEnumerator WaitForNextTurn(float seconds)
	{
		yield return new WaitForSeconds (seconds);
		currentShoot++;
		NewTurn (currentShoot, false);
	}

	void TurnEndedTimeOut()
	{
		if (IsLocalTurn())
		{
			// Setting _hasShot first lets ShootEvent(0) record the timeout as a miss; without it
			// ShootEvent would do nothing.
			_hasShot = true;
			print ("Turn time out");
			turnSystem.MyTurnHasEnded (0);
			ShootEvent (0);
			shoot.BlockInput ();
			GoalDetermine.EventFinishShoot (false, Area.None);
			turnTimer.FinishTurn ();
			turnTimer.NotificateTimeOut ();
			ui.UpdateUI ();
			photonView.RPC ("OpponentHasTimeOut", PhotonTargets.Others);
			if (!PhotonNetwork.isMasterClient)
			{
				
				StartCoroutine (WaitForNextTurn (0.1f));
			}
		}
	}

	public void SendUpdateUI()
	{
		ui.UpdateUI ();
		photonView.RPC ("UpdateUI", PhotonTargets.Others);
	}

	public void UpdateLocalUI()
	{
		ui.UpdateUI ();
	}

	#region Retry
	/// <summary>
	/// Only the displayed delta is reduced here; real coins are removed by RemoveCoins once the
	/// rematch is accepted. WANT_RETRY lets an incoming SendRetryRequest accept automatically.
	/// </summary>
	public void RetryButtonClick()
	{
		if (PhotonNetwork.otherPlayers.Length > 0)
		{
			if (MultiplayerParams.Instance.GetCoins () >= MultiplayerParams.Instance.coinsFee)
			{
				current_state = GameState.WANT_RETRY;
				localAcum -= MultiplayerParams.Instance.coinsFee;
				mpCoins.Play (3, localAcum, oppAcum, MultiplayerParams.Instance.coinsFee);
				ui.DeactivateRetry ();
				photonView.RPC ("SendRetryRequest", PhotonTargets.Others);
			}
			else
			{
				ui.NotEnoughMoney ();
				photonView.RPC ("CancelRetryRequest", PhotonTargets.Others);
			}
		}
		else
		{
			ui.OpponentLeftWhileRetry ();
		}
	}

	/// <summary>
	/// Tells the requester the rematch is accepted, pays the fee and restarts through PlayerFound.
	/// </summary>
	public void RetryAccepted()
	{
		ui.DeactivateRetry ();
		photonView.RPC ("AcceptRetryRequest", PhotonTargets.Others);
		current_state = GameState.RESTARTING;
		StartCoroutine (PlayerFound ());
		MultiplayerParams.Instance.RemoveCoins ();
		ui.UpdateRetryRequest (true);
	}

	internal bool CanGetGeneratedPosition()
	{
		return IsLocalTurn () && PhotonNetwork.isMasterClient;
	}

	public void RetryCancelled()
	{
		photonView.RPC ("CancelRetryRequest", PhotonTargets.Others);
		PlayerPrefs.SetInt ("JustLeftGame", 1);
		LoadHome ();
	}
	#endregion

	internal Vector3 GetCurrentShootPosition()
	{
		return currentShootPosition;
	}

	#region Leaving
	/// <summary>
	/// Input stays blocked while the leave dialog is open; CancelLeave unlocks it only on an active
	/// local turn.
	/// </summary>
	public void LeaveByButton()
	{
		shoot.BlockInput ();
		ui.Leave (!gameActive);
	}

	/// <summary>
	/// Registers a loss (result 0) before leaving. timeScale is reset to 1 and the pause screen
	/// hidden so the Home scene does not load paused.
	/// </summary>
	public void AcceptLeave()
	{
		current_state = GameState.FINISHED;
		RegisterGame (0);
		photonView.RPC ("OpponentLeft", PhotonTargets.Others);
		Time.timeScale = 1;
		PauseScreen.SetActive(false);
		shoot.BlockInput ();
		PhotonNetwork.LeaveRoom (true);
		PlayerPrefs.SetInt ("JustLeftGame", 1);
		LoadHome ();
	}

	public void CancelLeave()
	{
		
		if (gameActive && IsLocalTurn ())
			shoot.UnlockInput ();
		ui.LeaveAnswer (false);
	}

	/// <summary>
	/// When refund is true, the fee is returned to the user's coins before leaving the room.
	/// </summary>
	public IEnumerator LeaveAfter(float seconds, bool refund)
	{
		photonView.RPC ("OpponentLeft", PhotonTargets.Others);
		if (refund)
			MultiplayerParams.Instance.ModifyUserCoins (MultiplayerParams.Instance.coinsFee);
		PhotonNetwork.LeaveRoom (true);
		PlayerPrefs.SetInt ("JustLeftGame", 1);
		yield return new WaitForSeconds (seconds);
		LoadHome ();
	}
	#endregion

	internal void SendEmoticonToOpponent(int index)
	{
		photonView.RPC ("SendEmoticon", PhotonTargets.Others, index);
	}

	/// <summary>
	/// Waits a second after sending OpponentLeft, giving the RPC time to go out before
	/// disconnecting.
	/// </summary>
	IEnumerator UserQuit()
	{
		yield return new WaitForEndOfFrame ();
		photonView.RPC ("OpponentLeft", PhotonTargets.Others);
		yield return new WaitForSeconds (1);
		PhotonNetwork.Disconnect ();
	}

	public void CancelSearchOpponent()
	{
		PlayerPrefs.SetInt ("JustLeftGame", 1);

		PhotonNetwork.LeaveRoom (true);
		ui.LeaveCancelSearch ();
		LoadHome ();
	}

	

	internal bool IsLocalFinished()
	{
		return _p1Finished;
	}

	IEnumerator WaitForOtherPlayer()
	{
		yield return new WaitForSeconds (1);
		current_state = GameState.WAITING_FOR_PLAYERS;
	}

	/// <summary>
	/// Shows the rematch notice only on the restarting side, then restarts the match after 0.5
	/// seconds.
	/// </summary>
	IEnumerator PlayerFound()
	{
		FacebookManager.Instance.LogEvent ("Rematch");
		if (current_state == GameState.RESTARTING)
			ui.RetryPlayerFound ();
		yield return new WaitForSeconds (0.5f);
		InitGame ();
	}

	internal bool IsLocalTurn()
	{
		return turnSystem.CanLocalShoot ();
	}

	/// <summary>
	/// The gameDone guard makes the leaver win apply once, whether it comes from Update or from the
	/// OpponentLeft RPC.
	/// </summary>
	void WonByLeaver()
	{
		if (!gameDone)
		{
			ui.WonByLeaver ();
			current_state = GameState.FINISHED;
			gameDone = true;
			gameActive = false;
			shoot.BlockInput ();

			FacebookManager.Instance.LogEvent ("Win by leaver");
		}
	}

	/// <summary>
	/// result 0 is a loss, where the opponent gets the prize; 1 is a draw, where both get the fee
	/// back; any other value is a win, where the local player gets the prize. _gameRegistered
	/// limits this to once per match until InitGame clears it.
	/// </summary>
	internal void RegisterGame(int result)
	{
		if (!_gameRegistered)
		{
			PlayEndMatch ();
			int score = PhotonNetwork.player.GetScore ();
			if (result == 0)
			{
				PlayDefeatSound ();
				localAcum += 0;
				oppAcum += MultiplayerParams.Instance.coinsPrize;
			}
			else if (result == 1)
			{
				localAcum += MultiplayerParams.Instance.coinsFee;
				oppAcum += MultiplayerParams.Instance.coinsFee;

			}
			else
			{
				PlayVictorySound ();
				localAcum += MultiplayerParams.Instance.coinsPrize;
				oppAcum += 0;
			}
			_gameRegistered = true;
			current_state = GameState.FINISHED;
			gameDone = true;
			gameActive = false;
			shoot.BlockInput ();
			MultiplayerParams.Instance.SaveUserDataAfterGame (totalGoals, result, expEarned);
			PlayFabHandler.Instance.matchmaker.MatchEnded (result);
			mpCoins.Play (result, localAcum, oppAcum, 0);
		}
	}




    #region MULTIPLAYER
    internal bool CanGenerateRandomPos()
	{
		return PhotonNetwork.isMasterClient && IsLocalTurn ();
	}

	

	/// <summary>
	/// Uses the same codes as RegisterGame; for example, 50 against 25 returns 2, and equal scores
	/// return 1.
	/// </summary>
	internal int HasLocalWonRound(int round)
	{
		int playerscore = PhotonNetwork.player.GetTurnScore (round);
		int opponentscore = PhotonNetwork.otherPlayers [0].GetTurnScore (round);

		if (playerscore > opponentscore)
			return 2;
		else if (playerscore == opponentscore)
			return 1;
		return 0;
	}

	internal void FinishTurnTimer()
	{
		turnTimer.FinishTurn ();
	}

	/// <summary>
	/// The master client also resets the ball, goalkeeper and camera. Both clients unlock input,
	/// show the timer and start the turn clock.
	/// </summary>
	internal void LocalTurn()
	{
		if (PhotonNetwork.isMasterClient) {
			shoot.reset ();
			GoalKeeper.share.reset ();
			CameraManager.share.reset ();
		}

		shoot.UnlockInput ();
		oppTurn.HideOpponent ();
		StartCoroutine (shoot.PlayerPosReset());
		timerText.gameObject.SetActive (true);
		turnTimer.StartTurn ();
		ui.NotificateTurn ();
	}

	internal void OpponentTurn()
	{
		timerText.gameObject.SetActive (false);
		shoot.BlockInput ();
		ui.NotificateOpponentTurn ();
	}

	/// <summary>
	/// Reads the opponent's score for the current round from its player properties. If the local
	/// player may now shoot, the master advances to the next generated position, and the other
	/// client starts its turn directly.
	/// </summary>
	internal void OpponentShootEnded()
	{
		turnSystem.OpponentTurnHasEnded (PhotonNetwork.otherPlayers [0].GetTurnScore (turnSystem.GetCurrentRound ()));
		if (turnSystem.CanLocalShoot ())
		{
			if (PhotonNetwork.isMasterClient)
			{
				currentShoot++;
				currentShootPosition = shootPositions [currentShoot];
				shoot.PlaceInRandomPos (currentShootPosition);
			}
			else
				LocalTurn ();
		}
		ui.UpdateUI ();
	}

	/// <summary>
	/// Indices past the array are ignored. On the opponent's turn the position is also stored and
	/// the opponent's model and ball are shown.
	/// </summary>
	void NewTurn(int turn, bool isMyTurn)
	{
		if (turn < shootPositions.Length)
		{
			if (!isMyTurn)
			{
				currentShootPosition = shootPositions [turn];
				shoot.PlaceInRandomPos (shootPositions [turn]);
				oppTurn.ActivateOpponent ();
				oppTurn.ShowBall ();
			}
			else
			{
				shoot.PlaceInRandomPos (shootPositions [turn]);
			}
		}
	}
	#endregion

	internal void CheckResults()
	{
		// PhotonTargets.All also runs the RPC on this client, so both sides check the final
		// results.
		photonView.RPC ("CheckResultsRPC", PhotonTargets.All);
	}


	#region Audio Implementations (not important for networking)
	public void PlayVictorySound()
	{
		sfx.PlaySound (SFXManager.SFX_CLIP.WIN_SOUND);
	}
	public void PlayDefeatSound()
	{
		sfx.PlaySound (SFXManager.SFX_CLIP.LOSE_SOUND);
	}
	#endregion

	#region Private RPCs
	[PunRPC]
	void CheckResultsRPC()
	{
			turnSystem.CheckFinalResults (0);
	}

	[PunRPC]
	void OpponentShootTime(float time, int score)
	{
		oppTurn.SetShootTime (time);
		turnSystem.AddOpponentScore (score);
	}

	[PunRPC]
	void UpdateUI()
	{
		ui.UpdateUI ();
	}

	[PunRPC]
	void OpponentFinished()
	{
		_p2Finished = true;
		if (_p1Finished)
			ui.UpdateEndResult ();
	}

	[PunRPC]
	void OpponentLeft()
	{
		if (!gameDone)
			WonByLeaver ();
		else
		{
			ui.OpponentLeftWhileRetry ();
			ui.DeactivateRetry ();
		}
	}

	/// <summary>
	/// Handshake example: B loads later and sends LoadedScene, and A, which is ready, replies and
	/// starts. B receives the reply while still ready, replies and starts. A gets that second reply
	/// with _isReady already false and ignores it.
	/// </summary>
	[PunRPC]
	void LoadedScene()
	{
		if (_isReady)
		{
			photonView.RPC ("LoadedScene", PhotonTargets.Others);
			InitGame ();
			_isReady = false;
			FacebookManager.Instance.LogEvent ("Match begin");
		}
	}

	/// <summary>
	/// Cancels if the local player cannot pay. Otherwise it shows the opponent's fee, and if this
	/// side had already asked for a retry, it accepts, so two requests always meet.
	/// </summary>
	[PunRPC]
	void SendRetryRequest()
	{
		if (MultiplayerParams.Instance.GetCoins () < MultiplayerParams.Instance.coinsFee)
		{
			photonView.RPC ("CancelRetryRequest", PhotonTargets.Others);
		}
		else
		{
			oppAcum -= MultiplayerParams.Instance.coinsFee;
			mpCoins.Play (4, localAcum, oppAcum, MultiplayerParams.Instance.coinsFee);
			ui.RetryPlayerFound ();
			if (current_state == GameState.WANT_RETRY)
				RetryAccepted ();
		}
	}

	/// <summary>
	/// Requester side of RetryAccepted: pays the fee and restarts the same way.
	/// </summary>
	[PunRPC]
	void AcceptRetryRequest()
	{
		current_state = GameState.RESTARTING;
		MultiplayerParams.Instance.RemoveCoins ();
		ui.UpdateRetryRequest (true);
		StartCoroutine (PlayerFound ());
	}

	[PunRPC]
	void CancelRetryRequest()
	{
		ui.UpdateRetryRequest (false);
	}

	[PunRPC]
	void SendBallPathPoint(Vector3 point, bool isLast, bool gk)
	{
		oppTurn.AddPathPoint (point, isLast, gk);
	}

	[PunRPC]
	void GKParams(float height, float distance, float direction, Vector3 _ballTarget)
	{
		oppTurn.ReceiveGKParams (height, distance, direction, _ballTarget);
	}

	[PunRPC]
	void SendJumpDistance(float distance)
	{
		oppTurn.AddJumpDistance (distance);
	}

	[PunRPC]
	void OpponentHasTimeOut()
	{
		ui.UpdateUI ();
		turnTimer.FinishTurn ();
		OpponentShootEnded ();
	}

	/// <summary>
	/// The non-master client may receive positions before it has an array, so it allocates 6 slots.
	/// Out-of-range indices are dropped.
	/// </summary>
	[PunRPC]
	void ReceiveNewBallPosition(Vector3 newPos, int turn)
	{
		if (shootPositions == null)
			shootPositions = new Vector3[6];
		if (turn < 0 || turn >= shootPositions.Length)
			return;
		shootPositions [turn] = newPos;
	}

	/// <summary>
	/// The non-master client starts at shot 0 watching the opponent, with the same 3-second
	/// countdown as the master.
	/// </summary>
	[PunRPC]
	void AllBallPositionsSent()
	{
		currentShoot = 0;
		NewTurn (currentShoot, false);
		ui.UpdateUI ();
		ui.StartCountDown (3.0f);
	}

	[PunRPC]
	void SendEmoticon(int emoticonIndex)
	{
		ui.RenderEmoticon (emoticonIndex, false);
	}
	#endregion
}
