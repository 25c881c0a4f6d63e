/*
 * Shows a level-details window filled from the scene's LevelData object and starts the level when
 * the player can pay its life cost. ReciveUpdateData plays the opening clip, copies the level
 * values and writes the title, best score, rewards, cost and level number. PrepareLevelToLoad
 * compares the cost with DataSaveManager.lives and, if the player can pay, deducts the cost,
 * refreshes the energy displays and runs LoadMyLevel, which loads "Level1" after 0.8 seconds. If
 * the player cannot pay, the carrusel is shown instead.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Firebase.Analytics;

public partial class LevelDetails : MonoBehaviour {
	public AnimatorControler animCon;
	public GameObject HardMarker;
	public Text ModeTitle;
	public Text BestScore;
	public Text RewText;
	public Text CostRewText;
	public Text LevelNumberText;
	public Carrusel carrusel;
	public GameObject LifeAnimationObject;
	public SFX sfx;

	int checkpointnumber;
	int LevelInt;
	bool IsTimer;
	int MaxShots;
	int GoldRew, SilverRew, BronzeRew;
	int GoldReq, SilverReq, BronzeReq;
	int Best;
	int Cost;
	int SelectedGameMode;
	bool IsHard;
	/// <summary>
	/// Set once a paid load starts and never cleared in this class, so any later PrepareLevelToLoad
	/// call returns at once.
	/// </summary>
	bool preparing;

	void OnEnable()
	{
		animCon.DetailsOpen ();
	}

	public void ReciveUpdateData(){

		GetComponent<Animation>().clip = GetComponent<Animation>().GetClip("LevelWindowAnim");
		GetComponent<Animation>().Play ();

		// GameObject.Find returns null if no object has this name, and the GetComponent call on it
		// then throws.
		LevelData dataSource = GameObject.Find ("LevelData").GetComponent<LevelData> ();

		checkpointnumber = dataSource.checkpointnumber;
		LevelInt = dataSource.LevelInt;
		IsTimer = dataSource.IsTimer;
		MaxShots = dataSource.MaxShots;
		GoldRew = dataSource.GoldRew;
		SilverRew = dataSource.SilverRew;
		BronzeRew = dataSource.BronzeRew;
		GoldReq = dataSource.GoldReq;
		SilverReq = dataSource.SilverReq;
		BronzeReq = dataSource.BronzeReq;
		Best = dataSource.Best;
		Cost = dataSource.Cost;
		SelectedGameMode = dataSource.SelectedGameMode;
		IsHard = dataSource.IsHard;

		if(IsHard){
			HardMarker.SetActive (true);
		}else{
			HardMarker.SetActive (false);
		}
	
		// Only ids 0 to 6 have a title, so any other value keeps the previous title text.
		if (SelectedGameMode == 0) {
			ModeTitle.text = "Free Kick";
		} else if (SelectedGameMode == 1) {
			ModeTitle.text = "Penalti";
		} else if (SelectedGameMode == 2) {
			ModeTitle.text = "Time Challange";
		} else if(SelectedGameMode == 3) {
			ModeTitle.text = "Hit the Pole";
		}else if(SelectedGameMode == 4) {
			ModeTitle.text = "Bull's-eye";
		}else if(SelectedGameMode == 5) {
			ModeTitle.text = "Box TakeDown";
		}else if(SelectedGameMode == 6) {
			ModeTitle.text = "Multiplayer";
		}
	
		// Mode 6 skips the best, reward, cost and level texts, so they keep what they showed last.
		if (SelectedGameMode != 6) {
	
			// A best of 0 counts as no score yet and shows as "?".
			if (Best != 0) {
				BestScore.text = "Best : " + Best;
			} else {
				BestScore.text = "Best : ?";
			}
	
			// "n0" adds group separators and drops decimals, so 12500 shows as "12,500" in an
			// English culture.
			RewText.text = GoldRew.ToString ("n0") + "\n\n" + SilverRew.ToString ("n0") + "\n\n" + BronzeRew.ToString ("n0");
	
			CostRewText.text = Cost.ToString ();
			LevelNumberText.text = "Level " + LevelInt;
		}
	}

	public void PrepareLevelToLoad(){

		if (preparing) {
			return;
		}

		// The heart sound plays only when a nonzero cost can be paid, so free levels load
		// silently.
		if (Cost != 0 && (ProtectedInt)Cost <= DataSaveManager.lives) {

			PlayHeartSound ();
			Debug.Log ("Animacion Vida Perdida");
		}

		// Having exactly the cost is enough, so a cost of 1 with 1 life leaves 0.
		if ((ProtectedInt)Cost <= DataSaveManager.lives) {

			preparing = true;

			StartCoroutine (LoadMyLevel ());

			DataSaveManager.lives -= (ProtectedInt)Cost;
			DataSaveManager.energy.UpdateEnergyFromManager ();
			TopPannelInfo.UpdateLife ();

			PlayerDataUpdater.UpdateUserEnergy ();







		} else {

			// Nothing is deducted here and preparing stays false, so the player can try again.
			carrusel.Show ();
		
		}

	}



	IEnumerator LoadMultiLevel(){



		// Waits 0.8 seconds, then loads "MultiPlayerScene" through the LevelLoader on the
		// "LoadingScreen" object.
		yield return new WaitForSeconds (0.8f);

		GameObject.Find ("LoadingScreen").GetComponent<LevelLoader> ().LoadMyLevel ("MultiPlayerScene");


	}

	IEnumerator LoadMyLevel(){

		// The life animation runs only for paid levels and is reparented to this window.
		if (Cost != 0) {
			LifeAnimationObject.SetActive (true);
			LifeAnimationObject.GetComponent<LifeMoveToTarget> ().moving = true;
			LifeAnimationObject.transform.SetParent (gameObject.transform);
		}



		yield return new WaitForSeconds (0.8f);

		GameObject.Find ("SceneLoader").GetComponent<LevelLoader> ().LoadMyLevel ("Level1");
	}

	public void CloseWindow()
	{
		StartCoroutine (WindowClosing ());
	}

	IEnumerator WindowClosing()
	{
		GetComponent<Animation>().clip = GetComponent<Animation>().GetClip("LevelWindowClose");
		GetComponent<Animation>().Play ();

		// Gives the closing clip 0.4 seconds before deactivating; the next activation calls
		// DetailsOpen again through OnEnable.
		yield return new WaitForSeconds (0.4f);

		gameObject.SetActive (false);

	}

	public void PlayHeartSound()
	{
		sfx.PlaySound(3);
	}












}
