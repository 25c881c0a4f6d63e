/*
 * Connects the game to a Tapjoy offer wall placement and credits the coins the player earns from
 * it. Start waits until Tapjoy is connected, creates the placement once, preloads its content,
 * then asks for the currency balance, which is asked for again each time the app resumes.
 * Earned-currency events are handled only while the component is enabled, and each one adds its
 * amount to the local user's coins and saves. ShowOfferWall shows tapadera while it waits for
 * content, then opens the wall.
 */
using System.Collections;
using UnityEngine;
using TapjoyUnity;

public partial class MyOfferWallManager : MonoBehaviour {
    public string placementName;
    public GameObject tapadera;

    TJPlacement OfferwallPlacement;
    bool initialCheck;

    IEnumerator Start() {
        if (!Tapjoy.IsConnected)
            yield return new WaitUntil(() => Tapjoy.IsConnected);
        // Create Placement
        if (OfferwallPlacement == null)
            OfferwallPlacement = TJPlacement.CreatePlacement(placementName);

        // Use Request to Preload Content
        if (!OfferwallPlacement.IsContentReady()) {
            OfferwallPlacement.RequestContent();
        }
        if (!initialCheck)
            CheckForEarnedCurrency();
    }

	void CheckForEarnedCurrency() {
		if (!Tapjoy.IsConnected)
			return;

        initialCheck = true;
		Tapjoy.GetCurrencyBalance();
	}

	// Unity's method named automatically called every time app become foreground (resumed) or background (paused).
	void OnApplicationPause(bool pause) {
		// App resumed
		if (!pause) {
			CheckForEarnedCurrency();
		}
	}

    void OnEnable() {
        Tapjoy.OnEarnedCurrency += HandleEarnedCurrency;
    }

    void OnDisable() {
        Tapjoy.OnEarnedCurrency -= HandleEarnedCurrency;
    }

    public void HandleEarnedCurrency(string currencyName, int amount) {
        /* Because there may have been multiple awards since the last time
        * this method was called, you should use the amount to increment your
        * game's currency. */

        Debug.Log("C#: HandleEarnedCurrency: currencyName: " + currencyName + ", amount: " + amount);

        // The amount is added before saving and refreshing, so the saved data and the coin display
        // both include the award.
        MultiplayerParams.Instance.ModifyUserCoins(amount);
        DataSaveManager.SaveData();
        PlayerDataUpdater.UpdateUserData();
        TopPannelInfo.UpdateCoins();
    }

    public void OnOfferWallButton() {
        StartCoroutine(ShowOfferWall());
    }

    bool loadingOfferWall;
    IEnumerator ShowOfferWall() {
        // A second call made while one is still waiting returns at once, so the wall is requested
        // and shown only once per wait.
        if (loadingOfferWall)
            yield break;
        else {
            tapadera.SetActive(true);
            loadingOfferWall = true;
        }

        if (!Tapjoy.IsConnected)
            yield return new WaitUntil(() => Tapjoy.IsConnected);
        // Create Placement
        if (OfferwallPlacement == null)
            OfferwallPlacement = TJPlacement.CreatePlacement(placementName);

        // Use Request to Preload Content
        if (!OfferwallPlacement.IsContentReady()) {
            OfferwallPlacement.RequestContent();
        }
        if (!OfferwallPlacement.IsContentReady()) {
            yield return new WaitUntil(OfferwallPlacement.IsContentReady);
        }


        // Use Show to Immediately Show Content
        MacroAdsManager.Instance.noAdAfterOnPause = true;
        OfferwallPlacement.ShowContent();
        loadingOfferWall = false;
        tapadera.SetActive(false);
    }

}
