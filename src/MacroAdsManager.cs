/*
 * Runs one persistent ad component. Full-screen ads show at start-up once they are ready and again
 * when the app resumes. Rewarded videos are requested through UDK, which answers through two
 * stored actions. Banners can be hidden or measured. The ad-removal flag (NoAds) gates every
 * full-screen and banner call. Calls that open an ad set noAdAfterOnPause, so the resume that
 * follows that ad does not show another interstitial, and loadingRewarded blocks overlapping
 * rewarded requests until the video closes or a scene loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AdinCube;
using UnityEngine;
using Facebook.Unity;

public partial class MacroAdsManager: MonoBehaviour {
	public static MacroAdsManager Instance;

	public bool interstitialOnStart = true;
	public bool noAdAfterOnPause;

	bool loadingRewarded;
	bool initialized;
	bool AdHidden;
	bool AdCompleted;
	bool InterstitialCallbackReceived;
	bool BannerCallbackReceived;

	void Update() {
		if (!initialized && Interstitial.IsReady())
			initialized = true;
	}

	/// <summary>
	/// Stored by ShowRewarded; invoked when the video closes unrewarded. The close also clears loadingRewarded.
	/// </summary>
	private Action videoClosedCb;
	private Action videoRewardedCb;

	private bool NoAds {
		get {
			return DataSaveManager.AdsOff;
		}
	}

	/// <summary>
	/// Keeps the first instance across scene loads; a later copy is destroyed and disabled so its
	/// Start never registers a second video callback.
	/// </summary>
	void Awake() {
		if (Instance == null) {
            Instance = this;
            DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
			enabled = false;
		}
	}

	void OnVideoRewarded(string page) {
		Debug.Log("test video rewarded:" + page);
		AdCompleted = true;
		videoRewardedCb();
	}

	void OnVideoClosed(string page) {
		Debug.Log("test video rewarded closed:" + page);
		if (!AdCompleted)
			videoClosedCb();
		loadingRewarded = false;
	}
	
	// Use this for initialization
	void Start () {
		// UDK calls these two handlers, which forward to whichever actions the latest ShowRewarded
		// stored.
		UDK.SetVideoCallback(OnVideoRewarded, OnVideoClosed);	
	}

	#region Interstitial
	public void ShowInterstitialOnStart()
	{
		// Clearing the flag under ad removal means the start-up coroutine is never launched.
		if (NoAds)
		{
			interstitialOnStart = false;
		}

		if (interstitialOnStart){
			StartCoroutine(ShowInterstitialWhenReady());
		}
	}

	void OnLevelWasLoaded(int level){
		loadingRewarded = false;

		// While a start-up interstitial is still pending, its wait coroutine must survive scene
		// changes; otherwise every coroutine of this component is stopped.
		if (!interstitialOnStart){
			StopAllCoroutines();
		}
	}

	private void OnApplicationPause(bool isPaused)
	{
		//Don't show interstitial when pausing first time
		if (!isPaused)
		{
			// The flag swallows exactly one resume, the one caused by returning from an ad opened
			// here; otherwise an interstitial shows only after initialization and more than ten
			// seconds of real time since launch.
			if (noAdAfterOnPause)
				noAdAfterOnPause = false;
			else if (initialized && Time.realtimeSinceStartup > 10){
				ShowInterstitial();
			}
		}
	}

	IEnumerator ShowInterstitialWhenReady()
	{
		if (!NoAds)
		{
			yield return new WaitUntil(() => initialized);
			yield return new WaitUntil(Interstitial.IsReady);
			ShowInterstitial();
			// Cleared only after the ad is shown, so OnLevelWasLoaded keeps this coroutine alive
			// until then.
			interstitialOnStart = false;
		}
	}

	public void ShowInterstitial(){
		if (!NoAds)
		{
			noAdAfterOnPause = true;
			UDK.showInterstitial("");
		}
	}

	/// <summary>
	/// Shows an interstitial and runs a callback
	/// </summary>
	/// <param name="OnCallback"></param>
	public void ShowInterstitialWithCallback(Action OnCallback)
	{
	    if (!NoAds)
	    {
            //Don't show ad upon game resumed
            noAdAfterOnPause = true;
            UDK.showInterstitial("");
        }

        {
        //We still need to call the callback even when there are no ads
            OnCallback();
        }
	}
	#endregion Interstitial

	#region Banner
	public void ShowBanner(){	}

	/// <summary>
	/// Shows the banner and callback when loaded
	/// </summary>
	/// <param name="OnCallback"></param>
	public void ShowBannerWithCallback(Action OnCallback)
	{
	    OnCallback();
	}

	public void HideBanner(){
		if (!NoAds)
		{
			Banner.Hide();
		}
	}

	public Rect GetBannerDimensions(){
		Rect BannerRect = new Rect(0, 0, 0, 0);
		if (!NoAds)
		{
			// x is the horizontal screen centre and y is 0, with width and height taken from
			// Banner; under ad removal the rect stays all zeros.
			BannerRect = new Rect(Screen.width / 2, 0, Banner.GetWidth(), Banner.GetHeight());
		}
		return BannerRect;
	}

	#endregion Banner

	#region Rewarded

	public void ShowRewarded(Action OnAdComplete, Action OnAdIncomplete)
	{
		// A request made while one is already open is dropped without calling either action.
		if (loadingRewarded) {
			return;
		}

		this.noAdAfterOnPause = true;
		loadingRewarded = true;
		AdCompleted = false;
		videoRewardedCb = OnAdComplete;
		videoClosedCb = OnAdIncomplete;
		UDK.showVideo("");
	}

	IEnumerator ShowRewardedAdinCubeCoroutine(Action OnAdComplete, Action OnAdIncomplete){
		if (!Rewarded.IsReady())
		{
			Rewarded.Fetch();
			yield return new WaitUntil(Rewarded.IsReady);
		}

		AdHidden = false;
		AdCompleted = false;			
		Rewarded.Show();

		// AdHidden and AdCompleted are set by the callback methods below.
		yield return new WaitUntil(() => AdHidden);

		//wait 3 frames before returning callback
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		
		if (AdCompleted)
			OnAdComplete();
		else
			OnAdIncomplete();

		Rewarded.Fetch();
		loadingRewarded = false;

	}
	#endregion Rewarded

	#region Callbacks
	void OnAdCompletedCallback()
	{
		AdCompleted = true;
	}

	void OnAdHiddenCallback()
	{
		AdHidden = true;
	}
	#endregion Callbacks

	IEnumerator ShowInterstitialWithCallbackCoroutine(Action OnCallback)
	{
		// Reset before showing so that an earlier callback cannot release the wait.
		InterstitialCallbackReceived = false;
		Interstitial.Show();

		yield return new WaitUntil(() => InterstitialCallbackReceived);
		OnCallback();
	}
	void InterstitialCallBack()
	{
		InterstitialCallBack(string.Empty);
	}


	void InterstitialCallBack(string error)
	{
		InterstitialCallbackReceived = true;
	}

	IEnumerator ShowBannerWithCallbackCoroutine(Action OnCallback)
	{
		BannerCallbackReceived = false;
		Banner.Show(Banner.Size.AdaptiveBanner, Banner.Position.Bottom);
		yield return new WaitUntil(() => BannerCallbackReceived);
		OnCallback();
	}

	void BannerCallBack()
	{
		BannerCallbackReceived = true;
	}

	void BannerClicked()
	{
        noAdAfterOnPause = true;
	}  
}
