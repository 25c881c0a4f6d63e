/*
 * Runs one offline shooting level: Awake reads the level's settings from a persistent "LevelData"
 * object, then shots or seconds count down, finished goals add score, and a three-stage bar fills
 * toward three requirement thresholds. Shoot, GoalDetermine and GoalKeeper events drive each shot:
 * BallShot marks a shot in flight, ShotFinished or BallSaved scores it, and once the Shoot script
 * stops shooting a reset flag is set that Update applies. The level ends when the last threshold
 * is reached or the counter rounds to zero, and GiveReward then records the best score and starts
 * the coin reward animations. The restart buttons spend lives or show a rewarded ad before
 * reloading, and the home button goes through an interstitial before loading Home.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using Firebase.Analytics;
using System;

public partial class LevelManager : MonoBehaviour {
	public enum GameMode { FreeKick, Penalti, TimeGoal, Palo, Diana, BoxTakeDown }

	/// <summary>
	/// When true, a goal scores by area (100, 50 or 25) instead of 1; the static constructor sets
	/// it and Awake never changes it.
	/// </summary>
	public static bool PointsOrGoals;
	/// <summary>
	/// When true, currShoots holds seconds left and drains by frame time; otherwise it drops by one
	/// per shot.
	/// </summary>
	public static bool Timer;

	public Image TimerImage;
	public Sprite TimerSprite;
	public Sprite ShotsSprite;
	public Text[] UIObjects;   /*0 goals, 1 shots or seconds left*/
	public Image BarFiller;
	public Text ReqText;
	public GameObject TutorialMessage;
	public GameObject Tutorial1;
	public GameObject Tutorial2;
	public Text[] AfterUI;
	public GameObject PauseScreen;
	public GameObject[] Stars;
	public SFX sfx;
	public GameObject AfterGameWindnow;
	public Image BackroundColor;
	public Animation StarsAnim;
	public Carrusel carrusel;
	public GameObject _adFeedback;
	public TopPannelInfo AnalyticsObj;
	public CoinStartAnim[] Rewards;
	public Shoot ShootScript;

	bool _adShowing;
	bool activeTimer;
	bool startedLoad;
	bool givingReward;
	int totalSuperShoots;
	int totalGoals;
	LevelData DataContainer;
	bool DianaMobil;
	int LevelInt;
	int GKLevel;
	GameMode LevelGameMode;
	int maxShoots;
	int cost;
	int Req1, Req2, Req3;
	int Rew1, Rew2, Rew3;
	bool _isWallKick;
	bool gameDone;
	/// <summary>
	/// Float so timer mode can count fractional seconds; the UI shows it rounded.
	/// </summary>
	float currShoots;
	/// <summary>
	/// Number of thresholds passed (0 to 3), also used to pick the star to animate and the reward
	/// tier to pay.
	/// </summary>
	int trophyInt;
	/// <summary>
	/// Set by ResetAfterShot and consumed by Update, so the reset runs on the main update after the
	/// ball has stopped.
	/// </summary>
	bool shouldreset;
	bool shooting;

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable stops the static events from calling a
	/// disabled manager.
	/// </summary>
	void OnEnable() {
		Shoot.EventShoot += BallShot;
		GoalDetermine.EventFinishShoot += ShotFinished;
		GoalKeeper.EventBallHitGK += BallSaved;
	}

	void OnDisable() {
		Shoot.EventShoot -= BallShot;
		GoalDetermine.EventFinishShoot -= ShotFinished;
		GoalKeeper.EventBallHitGK -= BallSaved;
	}

	void BallShot() {
		// Ignores repeat shot events while a shot is in flight or after the level ends, so one
		// kick costs one shot.
		if (gameDone || shooting) return;
		shooting = true;
		if (!Timer) currShoots--;
	}

	void ShotFinished(bool isGoal, Area area) {
		// Both the goal result and a keeper save come through here; the shooting flag lets only
		// the first one count for a shot.
		if (!shooting) return;
		shooting = false;
		if (isGoal) {
			// In points mode a CornerLeft goal adds 100, Left/Middle/Right add 50 and any other
			// area adds 25; in goals mode every goal adds 1.
			totalGoals += !PointsOrGoals ? 1 : (area == Area.CornerLeft || area == Area.CornerRight) ? 100 :
				(area == Area.Left || area == Area.Middle || area == Area.Right) ? 50 : 25;
			UpdateBar ();
		}
		StartCoroutine (ResetAfterShot ());
	}

	IEnumerator ResetAfterShot() {
		// Waits for the Shoot script to finish its shot before flagging the reset.
		yield return new WaitUntil (() => !ShootScript._isShooting);
		shouldreset = true;
	}

	void BallSaved() {
		ShotFinished (false, Area.None);
	}

	static LevelManager() {
		PointsOrGoals = true;
		Timer = true;
	}

	void Awake() {

        FirebaseAnalytics.SetCurrentScreen("OfflineLevels", null);
        _adShowing = false;

		activeTimer = true;
		startedLoad = false;

		givingReward = false;
		totalSuperShoots = DataSaveManager.superShots;
		totalGoals = 0;

		// Without a LevelData object the level falls back to free kick with 300 shots, no timer
		// and a gold requirement of 3000000; Req1 and Req2 stay 0.
		if (GameObject.Find ("LevelData") != null) {
            
			DataContainer = GameObject.Find ("LevelData").GetComponent<LevelData> ();
			DianaMobil = DataContainer.DianaMobile;
			LevelInt = DataContainer.LevelInt;
			GKLevel = DataContainer.GKLevel;

			// Indices 0 to 5 map to the enum in order and 6 also maps to BoxTakeDown; any other
			// value leaves the enum default, FreeKick.
			if (DataContainer.SelectedGameMode == 0) {
				LevelGameMode = GameMode.FreeKick;
			}

			if (DataContainer.SelectedGameMode == 1) {
				LevelGameMode = GameMode.Penalti;
			}

			if (DataContainer.SelectedGameMode == 2) {
				LevelGameMode = GameMode.TimeGoal;
			}

			if (DataContainer.SelectedGameMode == 3) {
				LevelGameMode = GameMode.Palo;
			}

			if (DataContainer.SelectedGameMode == 4) {
				LevelGameMode = GameMode.Diana;
			}

			if (DataContainer.SelectedGameMode == 5) {
				LevelGameMode = GameMode.BoxTakeDown;
			}

			if (DataContainer.SelectedGameMode == 6) {
				LevelGameMode = GameMode.BoxTakeDown;
			}

			maxShoots = DataContainer.MaxShots;
			cost = DataContainer.Cost;

			Req1 = DataContainer.BronzeReq;
			Req2 = DataContainer.SilverReq;
			Req3 = DataContainer.GoldReq;

			// Rew1 takes the gold reward and Rew3 the bronze one, so reward numbering runs
			// opposite to requirement numbering; the first star pays Rew3.
			Rew1 = DataContainer.GoldRew;
			Rew2 = DataContainer.SilverRew;
			Rew3 = DataContainer.BronzeRew;

			Timer = DataContainer.IsTimer;
			_isWallKick = DataContainer.isWallKick;

		} else {

			LevelGameMode = GameMode.FreeKick;
			maxShoots = 300;
			Timer = false;
			Req3 = 3000000;
		}

		if (Timer) {
			TimerImage.sprite = TimerSprite;
		} else {
			TimerImage.sprite = ShotsSprite;
		}


		// Level 0, also the fallback level, gets 10 super shots, which GameReset writes back to
		// DataSaveManager after every shot.
		if(LevelInt == 0){

		    totalSuperShoots = 10;

		}

		UpdateBar ();
		LevelScriptMenu.Called = false;
	}

	/// <summary>
	/// The bar has three segments: 0 to 0.275 up to Req1, 0.275 to 0.64 up to Req2, 0.64 to 1 up to
	/// Req3. Example: Req1 100, Req2 300, score 200 gives 0.275 + (100/200)*0.365 = 0.4575.
	/// </summary>
	public void UpdateBar(){

		UIObjects[0].text = totalGoals.ToString ();

		if (totalGoals <= Req1) {
			BarFiller.fillAmount = (((float)totalGoals) / Req1) * 0.275f;


			if(totalGoals < Req1){
				ReqText.text = "" + Req1;
			}else{
				ReqText.text = "" + Req2;
			}


		}

		if (totalGoals > Req1 && totalGoals <= Req2) {
			BarFiller.fillAmount = 0.275f + ((((float)(totalGoals - Req1)) / (Req2 - Req1)) * 0.365f);

			if(totalGoals >= Req2){
				ReqText.text = "" + Req3;
			}

		}

		if (totalGoals > Req2 && totalGoals <= Req3) {
			BarFiller.fillAmount = 0.64f + ((((float)(totalGoals - Req2)) / (Req3 - Req2)) * 0.36f);

			if(totalGoals < Req3){
				ReqText.text = "" + Req3;
			}else{
				ReqText.text = "" + Req3;
			}

		}

		// Reaching the top requirement ends the level at once, whatever shots or time remain.
		if (totalGoals >= Req3) {
			BarFiller.fillAmount = 1.0f;
			StartCoroutine (GiveReward ());
			EndGame ();
			gameDone = true;
		}

	}

	IEnumerator Start(){
		givingReward = false;
		gameDone = false;

		// Set here rather than in Awake so it uses the maxShoots Awake loaded; in timer mode it is
		// a count of seconds.
		currShoots = maxShoots;


		// The short wait comes before the goalkeeper level is set and GameReset places the wall.
		yield return new WaitForSeconds (0.1f);

		GoalKeeperLevel.share.setLevel (GKLevel);
		GameReset ();

		// Tutorial levels 1 and 3 keep touch off until EnableTouch is called.
		if (LevelInt == 1 || LevelInt == 3) {

			TutorialMessage.SetActive (true);
			ShootScript._enableTouch = false;

			if (LevelInt == 1) {
				Tutorial1.SetActive (true);	
			}

			if(LevelInt == 3) {
				Tutorial2.SetActive (true);
			}

		}else {
			
			StartCoroutine (ReEnableTouch ());

		}

		if(trophyInt == 0 && LevelInt != 0){
			ReqText.text = "" + Req1;
		}

		AfterUI [0].text = "" + Rew1;
		AfterUI [1].text = "" + Rew2;
		AfterUI [2].text = "" + Rew3;

		AfterUI [8].text = "-" + cost;
		AfterUI [11].text = "-" + cost;

		AfterUI [3].text = ("Level " + LevelInt);

		PlayBeginMatch();

	}

	/// <summary>
	/// Keeps touch off for the rest of the current frame, then turns it on.
	/// </summary>
	IEnumerator ReEnableTouch(){

		ShootScript._enableTouch = false;
		yield return new WaitForEndOfFrame ();
		ShootScript._enableTouch = true;

	}

	void Update() {

		if (PauseScreen.activeInHierarchy) {
			activeTimer = false;
		} else {
			activeTimer = true;
		}

		if (shouldreset) {
			GameReset ();
		}

		UIObjects [1].text = "" + Mathf.RoundToInt (currShoots);

		if (LevelInt != 0) {

			// The checks run in order, so one frame can pass several thresholds; each pass plays
			// the pop animation on the star at index trophyInt - 1.
			if (trophyInt == 0 && totalGoals >= Req1) {
				trophyInt++;
				Stars [trophyInt - 1].GetComponent<Animation> ().Play ("StarSmallPop");
			}

			if (trophyInt == 1 && totalGoals >= Req2) {
				trophyInt++;
				Stars [trophyInt - 1].GetComponent<Animation> ().Play ("StarSmallPop");
			}

			if (trophyInt == 2 && totalGoals >= Req3) {
				trophyInt++;
				Stars [trophyInt - 1].GetComponent<Animation> ().Play ("StarSmallPop");
			}

			// While givingReward is set, each frame moves 5 coins from the tier matching trophyInt
			// into the coin balance and shows what remains in AfterUI[6]. Example: a bronze reward
			// of 20 with one star pays out over four frames.
			if (givingReward) {

				if (trophyInt == 1) {
					Rew3 -= 5;
					DataSaveManager.coins+=5;
				}

				if (trophyInt == 2) {
					Rew2 -= 5;
					DataSaveManager.coins+=5;
				}

				if (trophyInt == 3) {
					Rew1 -= 5;
					DataSaveManager.coins+=5;
				}

				if (trophyInt == 1) {
					AfterUI [6].text = "" + Rew3;
				}

				if (trophyInt == 2) {
					AfterUI [6].text = "" + Rew2;
				}

				if (trophyInt == 3) {
					AfterUI [6].text = "" + Rew1;
				}

				if (Rew1 <= 0) {
					Rew3 = 0;
					givingReward = false;
					DataSaveManager.SaveData ();
				}

				if (Rew2 <= 0) {
					Rew2 = 0;
					givingReward = false;
					DataSaveManager.SaveData ();
				}

				if (Rew3 <= 0) {
					Rew1 = 0;
					givingReward = false;
					DataSaveManager.SaveData ();
				}

			}



		}

		// Because of rounding, timer mode ends with under 0.5 s left; waiting until no shot is in
		// flight lets a last shot still score.
		if (Mathf.RoundToInt (currShoots) == 0 && !gameDone && !shooting) {
			StartCoroutine (GiveReward ());
			EndGame ();
			gameDone = true;
		}

		// The timer does not drain while the pause screen is showing.
		if (Timer && !gameDone && currShoots > 0.0f && activeTimer) {
			currShoots -= Time.deltaTime;
		}

	}

	public void EndGame() {
		PlayEndMatch();
		gameDone = true;
		sfx.PlaySound(8);
		AfterGameWindnow.SetActive (true);
		BackroundColor.enabled = true;
		AfterUI [4].text = "Score " + totalGoals;
		StarsAnim.Play();

		if (LevelInt == 1) {
			Tutorial1.SetActive (false);	
		}

		if(LevelInt == 3) {
			Tutorial2.SetActive (false);
		}
	}

	public void GameReset(){

		shooting = false;

		if (LevelInt == 0) {
			// The int overload of Random.Range(0, 2) returns 0 or 1, so level 0 puts up a wall on
			// roughly half of its shots.
			if (Mathf.RoundToInt (UnityEngine.Random.Range (0, 2)) == 1) {
				_isWallKick = true;
			} else {
				_isWallKick = false;
			}
		}

		if (_isWallKick) {

			Wall.share.IsWall = _isWallKick;
			Wall.share.setWall (Shoot.share._ball.transform.position, false);
		}

		shouldreset = false;

		DataSaveManager.superShots = totalSuperShoots;

	}

	public void EnableTouch() {
		ShootScript._enableTouch = true;
	}

	/// <summary>
	/// With life true, the level costs `cost` lives, saves and reloads; without enough lives it
	/// restores time scale and opens the carrusel. With life false it shows a rewarded ad, and
	/// _adShowing blocks repeat taps until the ad returns.
	/// </summary>
	public void ReloadLevel(bool life) {

		Dictionary<string,string> AnalyticParams = new Dictionary<string, string> ();

		if (life) {
			
			DataSaveManager.UpdateBestPerLevel (LevelInt, totalGoals);

			if (DataSaveManager.lives >= cost) {
				DataSaveManager.lives -= cost;
				DataSaveManager.energy.UpdateEnergyFromManager ();
				DataSaveManager.SaveData ();

				// "D3" pads the level to three digits, so level 7 is sent as "007".
				AnalyticParams.Add ("Level: ", LevelInt.ToString ("D3"));
				AnalyticParams.Add ("Stars: ", "" + trophyInt);
				AnalyticParams.Add ("Button: ", "Restart (Life)");
				AnalyticsObj.SendEventHit ("AfterLevelBehaviour", AnalyticParams);

                PlayerDataUpdater.UpdateUserEnergy ();
				SceneManager.LoadScene (SceneManager.GetActiveScene ().buildIndex);
			} else {
				Time.timeScale = 1.0f;
				carrusel.Show ();
			}
		} else {

			if (_adShowing) { return; }
			_adShowing = true;
			_adFeedback.SetActive (true);

			ShowVideo ();

			AnalyticParams.Add ("Level: ", LevelInt.ToString ("D3"));
			AnalyticParams.Add ("Stars: ", "" + trophyInt);
			AnalyticParams.Add ("Button: ", "Restart (Video)");
			AnalyticsObj.SendEventHit ("AfterLevelBehaviour", AnalyticParams);

		}



	}

	public void LoadHome(){
		GameObject Loader = GameObject.Find ("LoadingScreen");
		Loader.GetComponent<LevelLoader> ().ShowLoadingScreen ();

		Dictionary<string,string> AnalyticParams = new Dictionary<string, string> ();

		if (!gameDone) {
			// Leaving before the level ends clears the last passed level for the menu.
			LevelScriptMenu.LastLevelPassed = -1;
			LevelScriptMenu.Called = true;

			AnalyticParams.Add ("Level: ", LevelInt.ToString ("D3"));
			AnalyticParams.Add ("Stars: ", "" + trophyInt);
			AnalyticParams.Add ("Button: ", "Pause>Home");
			AnalyticsObj.SendEventHit ("AfterLevelBehaviour", AnalyticParams);

		} else {
			LevelScriptMenu.Called = false;

			AnalyticParams.Add ("Level: ", LevelInt.ToString ("D3"));
			AnalyticParams.Add ("Stars: ", "" + trophyInt);
			AnalyticParams.Add ("Button: ", "Next (Home)");
			AnalyticsObj.SendEventHit ("AfterLevelBehaviour", AnalyticParams);
		}

        PlayerDataUpdater.UpdateUserData ();
		ShowMyAd ();
		DataSaveManager.SaveData ();

		if(GameObject.Find("LevelData") != null){
			Destroy (GameObject.Find ("LevelData"));
		}

		// If no earlier path has loaded Home, this loads it after 0.8 s; startedLoad makes sure
		// ShowMyAd, InterstitialCallback and this method load it only once between them.
		Invoke ("AsegurarLoadHome", 0.8f);
	}

	private void AsegurarLoadHome(){

		if (!startedLoad) {
			GameObject.Find ("LoadingScreen").GetComponent<LevelLoader> ().LoadMyLevel ("Home");
			startedLoad = true;
		}

	}

	void ShowMyAd(){
		if (!startedLoad) {
			if (!DataSaveManager.AdsOff) {
                MacroAdsManager.Instance.ShowInterstitialWithCallback(InterstitialCallback);
				
			} else {
				GameObject Loader = GameObject.Find ("LoadingScreen");
				Loader.GetComponent<LevelLoader> ().LoadMyLevel ("Home");
				startedLoad = true;
			}
		}
	}

    private void InterstitialCallback()
    {
        if (!startedLoad)
        {
            GameObject Loader = GameObject.Find("LoadingScreen");
            Loader.GetComponent<LevelLoader>().LoadMyLevel("Home");
            startedLoad = true;
        }
    }

	void PlayBeginMatch() {
		sfx.PlaySound(15);
	}

	void PlayEndMatch() {
		sfx.PlaySound(16);
	}

	/// <summary>
	/// Records the best score first, then after staggered delays enables one coin animation per
	/// star earned.
	/// </summary>
	IEnumerator GiveReward() {
		
		DataSaveManager.UpdateBestPerLevel (LevelInt, totalGoals);
        PlayerDataUpdater.UpdateUserLevels ();

		yield return new WaitForSeconds (1.5f);

		if(trophyInt > 0){
		
			LevelScriptMenu.LastLevelPassed = LevelInt;

			FirebaseAnalytics.LogEvent(
				"Niveles",
				"Niveles",
				LevelInt.ToString() + " Superado");

		}else{

			FirebaseAnalytics.LogEvent(
				"Niveles",
				"Niveles",
				LevelInt.ToString() + " Derrota");
		}

		yield return new WaitForSeconds (0.6f);

		if (trophyInt >= 1) {
			Rewards [0].enabled = true;
			// The coin animation pays the tier in fifths, so a reward of 50 gives 10 per coin.
			Rewards [0].RewPerCoin = Rew3 / 5;
			AfterUI [2].text = "0";
		}

		yield return new WaitForSeconds (0.2f);

		if (trophyInt >= 2) {
			Rewards [1].enabled = true;
			Rewards [1].RewPerCoin = Rew2 / 5;
			AfterUI [1].text = "0";
		}

		yield return new WaitForSeconds (0.2f);

		if (trophyInt >= 3) {
			Rewards [2].enabled = true;
			Rewards [2].RewPerCoin = Rew1 / 5;
			AfterUI [0].text = "0";	

		}

	}

    public void ShowVideo()
    {
        MacroAdsManager.Instance.noAdAfterOnPause = true;
        MacroAdsManager.Instance.ShowRewarded(OnAdComplete, OnAdIncomplete);

    }
	/// <summary>
	/// A finished ad reloads the level without spending lives.
	/// </summary>
	private void OnAdComplete()
	{
		// The ad viewed by the player.
		_adFeedback.SetActive (false);
		_adShowing = false;
		SceneManager.LoadScene (SceneManager.GetActiveScene ().buildIndex);
    }


    /// <summary>
    /// An unfinished ad only hides the feedback and allows another attempt.
    /// </summary>
    private void OnAdIncomplete()
    {
        _adFeedback.SetActive(false);
        _adShowing = false;
    }

}
