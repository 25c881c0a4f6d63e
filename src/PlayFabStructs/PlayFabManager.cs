/*
 * Wraps PlayFab client calls behind static methods. Each method builds a request object, stores it
 * in lastRequest, and passes it to PlayFabClientAPI with a private wrapper as the success callback
 * and OnPlayFabError as the failure callback. When the call completes, the wrapper forwards the
 * result to the matching public Action if one is assigned, so callers subscribe to these fields
 * instead of passing their own callbacks. Init must set the title id before the device and
 * Facebook logins, because they copy it into their requests. All state is static and shared, so
 * every caller sees the same listeners and the same lastRequest.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using PlayFabStructs;
using UnityEngine;

/// <summary>
/// Being static, the class holds no per-instance state, and handlers added to its Action fields
/// stay referenced until their subscribers remove them.
/// </summary>
public static   class PlayFabManager
{
	
	#region Callbacks

	/// <summary>
	/// Fired with no arguments for calls whose results are not passed on: Facebook unlink, user
	/// data update, and every custom id and device link or unlink.
	/// </summary>
	public static Action onResponseReceived;
	public static Action<LoginResult> onLoginSuccess;
	public static Action<PlayFabError> onPlayFabError;
	public static Action<UpdatePlayerStatisticsResult> onPlayerStatisticUpdated;
	public static Action<GetPlayerStatisticVersionsResult> onGetStatisticVersion;
	public static Action<GetPlayerStatisticsResult> onGetPlayerStatistics;
	public static Action<GetLeaderboardResult> onGetLeaderboard;
	public static Action<GetLeaderboardAroundPlayerResult> onGetLeaderboardAroundPlayer;
	public static Action<UpdateUserTitleDisplayNameResult> onNameUpdated;
	public static Action<GetTitleDataResult> onGetTitleData;
	public static Action<LinkFacebookAccountResult> onFacebookAccountLinked;
    public static Action<GetPhotonAuthenticationTokenResult> onPhotonAuth;
    public static Action<CurrentGamesResult> onGetCurrentGames;
    public static Action<GetUserDataResult> onGetPlayerData;
	public static Action<GetPlayFabIDsFromFacebookIDsResult> onGetPlayFabIdFromFacebook;
    /// <summary>
    /// Receives the raw result of the custom id, Android and iOS link calls, after
    /// onResponseReceived has already fired for the same response.
    /// </summary>
    public static Action<PlayFab.SharedModels.PlayFabResultCommon> onResultInfo;
    
	#endregion

    /// <summary>
    /// Holds the request most recently sent by any method here. Each call overwrites it whether or
    /// not the previous call has completed, so it cannot tell which request a pending callback
    /// belongs to.
    /// </summary>
    public static PlayFab.SharedModels.PlayFabRequestCommon lastRequest = null;

    #region Login Methods

    /// <summary>
    /// Must run before LoginWithAndroidDeviceID, LoginWithIOSDeviceID and LoginWithFacebook, which
    /// copy PlayFabSettings.TitleId into the request when they build it.
    /// </summary>
    public static void Init(string titleId)
    {
        PlayFabSettings.TitleId = titleId;
    }

    /// <summary>
    /// CreateAccount is true, so an unknown custom id produces a new account rather than an error.
    /// The combined info parameters ask for the player profile and account info inside the
    /// LoginResult handed to onLoginSuccess.
    /// </summary>
    public static void LoginWithCustomIDRequest(string customId)
    {
        var request = new LoginWithCustomIDRequest
        {
            CustomId = customId,
            CreateAccount = true,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
            {
                GetPlayerProfile = true,
                GetUserAccountInfo = true
            }
        };

        lastRequest = request;

        PlayFabClientAPI.LoginWithCustomID(request, OnLoginSuccess, OnPlayFabError);
		

    }

    /// <summary>
    /// Signs in with the device's unique identifier and creates the account on first use. The
    /// device model and OS string are sent alongside.
    /// </summary>
    public static void LoginWithAndroidDeviceID()
    {
        var request = new LoginWithAndroidDeviceIDRequest
        {
            AndroidDevice = SystemInfo.deviceModel,
            AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
            CreateAccount = true,
            OS = SystemInfo.operatingSystem,
            TitleId = PlayFabSettings.TitleId,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
            {
                GetPlayerProfile = true,
                GetUserAccountInfo = true
            }
        };

        lastRequest = request;

        PlayFabClientAPI.LoginWithAndroidDeviceID(request, OnLoginSuccess, OnPlayFabError);
    }

    /// <summary>
    /// Follows the same flow as the Android login, using the iOS request's field names, and reports
    /// through the same wrappers.
    /// </summary>
    public static void LoginWithIOSDeviceID()
    {
		var request = new LoginWithIOSDeviceIDRequest()
		{
			CreateAccount = true,
			DeviceId = SystemInfo.deviceUniqueIdentifier,
			DeviceModel = SystemInfo.deviceModel,
			OS = SystemInfo.operatingSystem,
			TitleId = PlayFabSettings.TitleId,
			InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
			{
				GetPlayerProfile = true,
				GetUserAccountInfo = true
			}
		};

        lastRequest = request;

		PlayFabClientAPI.LoginWithIOSDeviceID(request, OnLoginSuccess, OnPlayFabError);
    }

    /// <summary>
    /// createAccount defaults to false, so a token for a Facebook user not yet tied to any account
    /// ends in onPlayFabError unless the caller passes true.
    /// </summary>
    public static void LoginWithFacebook(string accessToken, bool createAccount = false)
    {
        var request = new LoginWithFacebookRequest()
        {
            AccessToken = accessToken,
            CreateAccount = createAccount,
            TitleId = PlayFabSettings.TitleId,
            InfoRequestParameters = new GetPlayerCombinedInfoRequestParams()
            {
                GetPlayerProfile = true,
                GetUserAccountInfo = true
            }
        };

        lastRequest = request;

        PlayFabClientAPI.LoginWithFacebook(request, OnLoginSuccess, OnPlayFabError);
    }

    #endregion

    #region Player Data Methods

    /// <summary>
    /// Sends one statistic in a one-element list. For example, UpdatePlayerStatistic("score", 150)
    /// submits score = 150 for the signed-in player.
    /// </summary>
    public static void UpdatePlayerStatistic(string statisticsName, int value)
    {
        var request = new UpdatePlayerStatisticsRequest();
        request.Statistics = new List<StatisticUpdate>()
        {
            new StatisticUpdate()
            {
                StatisticName = statisticsName,
                Value = value,
            }
        };

        lastRequest = request;

        PlayFabClientAPI.UpdatePlayerStatistics(request, OnPlayerStatisticUpdated, OnPlayFabError);
    }

    /// <summary>
    /// Copies the names into a list. Calling with no arguments sends an empty list, and passing a
    /// null array makes the List constructor throw ArgumentNullException before any request is
    /// sent.
    /// </summary>
    public static void GetPlayerStatistics(params string[] statisticsNames)
    {
        var request = new GetPlayerStatisticsRequest()
        {
            StatisticNames = new List<string>(statisticsNames)
        };

        lastRequest = request;

        PlayFabClientAPI.GetPlayerStatistics(request, OnGetPlayerStatistics, OnPlayFabError);
    }

    public static void GetStatisticVersion(string statisticName)
    {
        var request = new GetPlayerStatisticVersionsRequest()
        {
            StatisticName = statisticName
        };

        lastRequest = request;

        PlayFabClientAPI.GetPlayerStatisticVersions(request, OnGetStatisticVersion, OnPlayFabError);
    }

    /// <summary>
    /// With aroundPlayer false, GetLeaderboard("score", 20, 5) asks for up to 5 entries starting at
    /// position 20. With aroundPlayer true, startPosition is ignored and only the name and count
    /// are sent.
    /// </summary>
    public static void GetLeaderboard(string statisticName, int startPosition = 0, int maxCount = 10, bool aroundPlayer = false)
    {
        if (!aroundPlayer)
        {
            var request = new GetLeaderboardRequest()
            {
                StatisticName = statisticName,
                StartPosition = startPosition,
                MaxResultsCount = maxCount
            };

            lastRequest = request;

            PlayFabClientAPI.GetLeaderboard(request, OnGetLeaderboard, OnPlayFabError);
        }
        else
        {
            var request = new GetLeaderboardAroundPlayerRequest()
            {
                StatisticName = statisticName,
                MaxResultsCount = maxCount
            };

            lastRequest = request;

            PlayFabClientAPI.GetLeaderboardAroundPlayer(request, OnGetLeaderboardAroundPlayer, OnPlayFabError);
        }
    }

    public static void UpdatePlayerName(string newName)
    {
        var request = new UpdateUserTitleDisplayNameRequest()
        {
            DisplayName = newName
        };

        lastRequest = request;

        PlayFabClientAPI.UpdateUserTitleDisplayName(request, OnNameUpdated, OnPlayFabError);
    }

    /// <summary>
    /// Wraps the single key in a list, so the result delivered to onGetTitleData holds at most that
    /// key.
    /// </summary>
    public static void GetTitleData(string key)
    {
		var request = new GetTitleDataRequest() { Keys = new List<string>() { key } };
		lastRequest = request;

		PlayFabClientAPI.GetTitleData(request, OnGetTitleData, OnPlayFabError);
    }

    /// <summary>
    /// forceLink is passed through unchanged, so the caller decides whether to take over a Facebook
    /// account already linked to another player.
    /// </summary>
    public static void LinkFacebookAccount(string accessToken, bool forceLink)
    {
        LinkFacebookAccountRequest request = new LinkFacebookAccountRequest() {AccessToken = accessToken, ForceLink = forceLink};

        lastRequest = request;

		PlayFabClientAPI.LinkFacebookAccount(request, OnFacebookAccountLinked, OnPlayFabError);
    }

    /// <summary>
    /// lastRequest is assigned first and then cast back, so the cast always sees the request just
    /// created on the line above.
    /// </summary>
    internal static void UnlinkFacebookAccount()
    {
		lastRequest = new UnlinkFacebookAccountRequest();
        PlayFabClientAPI.UnlinkFacebookAccount((UnlinkFacebookAccountRequest)lastRequest, OnUnlinkFacebookAccount, OnPlayFabError);
    }

    public static void GetPhotonAuthToken(string photonAppId)
    {
        lastRequest = new GetPhotonAuthenticationTokenRequest() {PhotonApplicationId = photonAppId };
        PlayFabClientAPI.GetPhotonAuthenticationToken( (GetPhotonAuthenticationTokenRequest)lastRequest, OnPhotonAuth, OnPlayFabError);
    }

    /// <summary>
    /// The region is read from PhotonConnection at call time, so the game list follows whatever
    /// region that object reports at that moment.
    /// </summary>
    public static void GetCurrentGames(string gameMode)
    {
        var request = new CurrentGamesRequest {GameMode = gameMode, Region = PhotonConnection.Instance.GetRegion() };
        lastRequest = request;
        PlayFabClientAPI.GetCurrentGames(request, OnGetCurrentGames, OnPlayFabError);
    }

    /// <summary>
    /// Public permission makes the written keys readable by other players, which
    /// GetPublicPlayerData depends on when it is given another player's id.
    /// </summary>
    public static void UpdatePublicPlayerData(Dictionary<string,string> data)
    {
        var request = new UpdateUserDataRequest {Data = data, Permission =  UserDataPermission.Public};
        lastRequest = request;
        PlayFabClientAPI.UpdateUserData(request, OnUpdateUserData, OnPlayFabError);
    }

    /// <summary>
    /// userID selects whose data is read, and keys limits which entries come back to
    /// onGetPlayerData.
    /// </summary>
    public static void GetPublicPlayerData(List<string> keys, string userID)
    {
		var request = new GetUserDataRequest() { Keys = keys, PlayFabId = userID };
        lastRequest = request;
		
		PlayFabClientAPI.GetUserData(request, OnGetPlayerData, OnPlayFabError);
    }

    /// <summary>
    /// Links the device's unique identifier as a custom id, so a later LoginWithCustomIDRequest
    /// with SystemInfo.deviceUniqueIdentifier reaches this same account. ForceLink is true so the
    /// link goes ahead even if that id is already linked to another account.
    /// </summary>
    internal static void LinkCustomID()
    {
        var request = new LinkCustomIDRequest { CustomId = SystemInfo.deviceUniqueIdentifier, ForceLink = true };
        lastRequest = request;
        PlayFabClientAPI.LinkCustomID(request, OnCustomIDLinked, OnPlayFabError);
    }

    /// <summary>
    /// Removes this device identifier's link. On success, only the data-free onResponseReceived
    /// signal fires.
    /// </summary>
    public static void UnlinkAndroidDevice()
    {
        var request = new UnlinkAndroidDeviceIDRequest { AndroidDeviceId = SystemInfo.deviceUniqueIdentifier };
        lastRequest = request;
        PlayFabClientAPI.UnlinkAndroidDeviceID(request, OnAndroidDeviceUnlinked, OnPlayFabError);
    }

    public static void UnlinkIosDevice()
    {
        var request = new UnlinkIOSDeviceIDRequest { DeviceId = SystemInfo.deviceUniqueIdentifier };
        lastRequest = request;
        PlayFabClientAPI.UnlinkIOSDeviceID(request, OnIOSDeviceUnlinked, OnPlayFabError);
    }

    /// <summary>
    /// Like the other link methods, sets ForceLink true so the device id is attached to the
    /// signed-in account even if another account holds it.
    /// </summary>
    public static void LinkAndroidDevice()
    {
        var request = new LinkAndroidDeviceIDRequest { AndroidDevice = SystemInfo.deviceModel, AndroidDeviceId = SystemInfo.deviceUniqueIdentifier, OS = SystemInfo.operatingSystem, ForceLink = true};
        lastRequest = request;
        PlayFabClientAPI.LinkAndroidDeviceID(request, OnAndroidDeviceLinked, OnPlayFabError);
    }

    public static void LinkIosDevice()
    {
		var request = new LinkIOSDeviceIDRequest { DeviceId = SystemInfo.deviceUniqueIdentifier, DeviceModel = SystemInfo.deviceModel, OS = SystemInfo.operatingSystem, ForceLink = true };
        lastRequest = request;
        PlayFabClientAPI.LinkIOSDeviceID(request, OnIosDeviceLinked, OnPlayFabError);
    }

	/// <summary>
	/// Wraps one Facebook id in a list, so the result maps only this one id.
	/// </summary>
	public static void GetPlayFabIdFromFacebook(string facebookId)
	{
		var facebookids = new List<string>();
		facebookids.Add (facebookId);
		var request = new GetPlayFabIDsFromFacebookIDsRequest (){
			FacebookIDs = facebookids
		};
        lastRequest = request;

        PlayFabClientAPI.GetPlayFabIDsFromFacebookIDs(request, OnGetPlayFabIdFromFacebook, OnPlayFabError);
	}

    /// <summary>
    /// Takes the id explicitly, unlike LinkCustomID, which always uses the device identifier.
    /// </summary>
    public static void UnlinkCustomID(string id )
    {
        var request = new UnlinkCustomIDRequest {CustomId = id};
        lastRequest = request;
        PlayFabClientAPI.UnlinkCustomID(request, OnCustomIDUnlinked, OnPlayFabError);
    }
    #endregion

    #region Callback Wrappers
    /// <summary>
    /// Each wrapper checks its Action for null before invoking it, so a result with no subscriber
    /// is dropped without error.
    /// </summary>
    private static void OnLoginSuccess(LoginResult loginResult)
    {
        if (onLoginSuccess != null)
            onLoginSuccess(loginResult);
    }

    /// <summary>
    /// Logs every failure before forwarding it, so errors reach the console even when nothing
    /// subscribes to onPlayFabError.
    /// </summary>
    private static void OnPlayFabError(PlayFabError playFabError)
    {
        LogPlayFabError(playFabError);

        if (onPlayFabError != null)
            onPlayFabError(playFabError);
    }

    private static void OnPlayerStatisticUpdated(UpdatePlayerStatisticsResult updateStatsResult)
    {
        if (onPlayerStatisticUpdated != null)
            onPlayerStatisticUpdated(updateStatsResult);
    }

    private static void OnGetPlayerStatistics(GetPlayerStatisticsResult getStatsResult)
    {
        if (onGetPlayerStatistics != null)
            onGetPlayerStatistics(getStatsResult);
    }

    private static void OnGetStatisticVersion(GetPlayerStatisticVersionsResult getVersionResult)
    {
        if (onGetStatisticVersion != null)
            onGetStatisticVersion(getVersionResult);
    }

    private static void OnGetLeaderboard(GetLeaderboardResult result)
    {
        if (onGetLeaderboard != null)
            onGetLeaderboard(result);
    }

    private static void OnGetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerResult result)
    {
        if (onGetLeaderboardAroundPlayer != null)
            onGetLeaderboardAroundPlayer(result);
    }

    private static void OnNameUpdated(UpdateUserTitleDisplayNameResult result)
    {
        if (onNameUpdated != null)
            onNameUpdated(result);
    }

    private static void OnGetTitleData(GetTitleDataResult result)
    {
        if (onGetTitleData != null)
            onGetTitleData(result);
    }

	private static void OnFacebookAccountLinked(LinkFacebookAccountResult result)
    {
        if (onFacebookAccountLinked != null)
            onFacebookAccountLinked(result);
    }

    private static void OnPhotonAuth(GetPhotonAuthenticationTokenResult result)
    {
        if (onPhotonAuth != null)
            onPhotonAuth(result);
    }

    private static void OnGetCurrentGames(CurrentGamesResult result)
    {
        if (onGetCurrentGames != null)
            onGetCurrentGames(result);
    }

    private static void OnGetPlayerData(GetUserDataResult result)
    {
        if (onGetPlayerData != null)
            onGetPlayerData(result);
    }

	private static void OnGetPlayFabIdFromFacebook(GetPlayFabIDsFromFacebookIDsResult result)
	{
        if (onGetPlayFabIdFromFacebook != null)
            onGetPlayFabIdFromFacebook(result);
	}

    /// <summary>
    /// Reduces the unlink result to a data-free signal; the result object is not passed on.
    /// </summary>
    private static void OnUnlinkFacebookAccount(UnlinkFacebookAccountResult result)
    {
        if (onResponseReceived != null)
            onResponseReceived();
    }

    private static void OnUpdateUserData(UpdateUserDataResult result)
    {
        if (onResponseReceived != null)
            onResponseReceived();
    }

    /// <summary>
    /// Fires onResponseReceived before onResultInfo, so listeners on the generic signal run before
    /// those that receive the result object.
    /// </summary>
    private static void OnCustomIDLinked(LinkCustomIDResult result)
    {
        if (onResponseReceived != null)
            onResponseReceived();

        if (onResultInfo != null)
            onResultInfo(result);
    }

    private static void OnAndroidDeviceUnlinked(UnlinkAndroidDeviceIDResult result)
    {
        if (onResponseReceived != null)
            onResponseReceived();
    }

    private static void OnIOSDeviceUnlinked(UnlinkIOSDeviceIDResult result)
    {
        if (onResponseReceived != null)
            onResponseReceived();
    }

    private static void OnCustomIDUnlinked(UnlinkCustomIDResult result)
    {
        if (onResponseReceived != null)
            onResponseReceived();
    }

    private static void OnAndroidDeviceLinked(LinkAndroidDeviceIDResult result)
    {
        if (onResponseReceived != null)
            onResponseReceived();

        if (onResultInfo != null)
            onResultInfo(result);
    }

    private static void OnIosDeviceLinked(LinkIOSDeviceIDResult result)
    {
        if (onResponseReceived != null)
            onResponseReceived();

        if (onResultInfo != null)
            onResultInfo(result);
    }

    #endregion

    private static void LogNotImplementedException()
    {
        Debug.LogException(new Exception("NOT YET IMPLEMENTED"));
    }

	/// <summary>
	/// GenerateErrorReport turns the error into readable text, and Debug.LogError writes it to the
	/// Unity console as an error.
	/// </summary>
	private static void LogPlayFabError(PlayFabError error)
	{
		Debug.LogError(error.GenerateErrorReport());
	}
}

namespace PlayFabStructs
{
	/// <summary>
	/// The [Serializable] attribute and public fields let Unity's serializer store these values.
	/// Version is unsigned, so it cannot hold a negative number.
	/// </summary>
	[Serializable]
	public class PlayerStatistics
	{
		public string StatisticName;
		public uint Version;
		public int Value;
	}
}
