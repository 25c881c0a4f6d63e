/*
 * Test screen that sends button presses to the PlayFabHandler singleton and shows each result in
 * the playFabMessage label. The button methods only send requests. Results arrive later through
 * the handler's static events and go to the private On… methods, each of which overwrites the
 * label. The methods are subscribed only while the component is enabled, so any result that
 * arrives while it is disabled is never shown.
 */
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine.UI;
using PlayFabStructs;

public partial class PlayfabTestingUIHandler : MonoBehaviour
{
    public InputField valueInput;
    public InputField nameInput;
    public Text playFabMessage;

    void Start()
    {
        
    }

    /// <summary>
    /// The events are static, so every handler added here must be removed in OnDisable; otherwise a
    /// disabled or destroyed component would still be invoked.
    /// </summary>
    private void OnEnable()
    {
        PlayFabHandler.onLoginEvent += OnLoginEvent;
        PlayFabHandler.onGetVersions += OnGetVersionEvent;
        PlayFabHandler.onGetStatisticValue += OnGetStatisticValue;
        PlayFabHandler.onPlayerStatisticUpdated += OnUpdatedStatistic;
        PlayFabHandler.onGetLeaderboard += OnGetLeaderboard;
        PlayFabHandler.onNameUpdated += OnNameUpdated;
    }

    private void OnDisable()
    {
        PlayFabHandler.onLoginEvent -= OnLoginEvent;
        PlayFabHandler.onGetVersions -= OnGetVersionEvent;
        PlayFabHandler.onGetStatisticValue -= OnGetStatisticValue;
        PlayFabHandler.onPlayerStatisticUpdated -= OnUpdatedStatistic;
        PlayFabHandler.onGetLeaderboard -= OnGetLeaderboard;
        PlayFabHandler.onNameUpdated -= OnNameUpdated;
    }

    public void ButtonLogin()
    {
        PlayFabHandler.Instance.PlayFabLogin("");
    }

    public void GetVersionButton()
    {
        // GetValueButton, UpdatePlayerStatistic and GetLeaderboardButton all use this same
        // statistic name.
        PlayFabHandler.Instance.GetStatisticVersion("Ganancias semanales");
    }

    public void GetValueButton()
    {
        PlayFabHandler.Instance.GetPlayerStatisticValue("Ganancias semanales");
    }

    public void UpdatePlayerStatistic()
    {
        int value;
        // Text that is not an integer, such as "12a" or an empty field, sends no request. The
        // error is shown at once through the same callback the handler would use.
        if (int.TryParse(valueInput.text, out value))
        {
            PlayFabHandler.Instance.UpdatePlayerStatistic("Ganancias semanales", value);
        }
        else
        {
            OnUpdatedStatistic(false);
        }
    }

    public void GetLeaderboardButton()
    {
        PlayFabHandler.Instance.GetLeaderboard("Ganancias semanales");
    }

    public void UpdateName()
    {
        string newName = nameInput.text;

        PlayFabHandler.Instance.UpdatePlayerName(newName);
    }

    void OnUpdatedStatistic(bool success)
    {
        if (success)
        {
            playFabMessage.text = "VALUE UPDATED!";
        }
        else
        {
            playFabMessage.text = "There was an error updating value.";
        }
    }

    void OnLoginEvent(string message, bool success)
    {
        // A failed login leaves the label unchanged.
        if (success)
        {
            playFabMessage.text = message;
        }
    }

    void OnGetVersionEvent(uint version)
    {
        playFabMessage.text = "VERSION: " + version.ToString();
    }

    void OnGetStatisticValue(int value)
    {
        playFabMessage.text = "Statistic Value: " + value.ToString();
    }

    void OnGetLeaderboard(List<LeaderboardInfo> leaderboard)
    {
        // The header is written first, then each entry's ToString on its own line; an empty list
        // shows only the header.
        playFabMessage.text = "LEADERBOARD: \n";
        for (int i = 0; i < leaderboard.Count; i++)
        {
            playFabMessage.text += leaderboard[i].ToString() + "\n";
        }
    }

    void OnNameUpdated(string newName)
    {
        playFabMessage.text = "New name: " + newName;
    }
}
