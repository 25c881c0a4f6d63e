// Stands in for the PlayFab client SDK's request and result models (PlayFab.ClientModels), with the fields the game reads or writes.
using System;
using System.Collections.Generic;
using PlayFab.SharedModels;

namespace PlayFab.ClientModels
{
    public enum Region { USCentral, USEast, EUWest, Singapore, Japan, Brazil, Australia }
    public enum GameInstanceState { Open, Closed }
    public enum UserDataPermission { Private, Public }
    /// <summary>
    /// Only four providers here; PlayFab's LoginIdentityProvider also has many others, such as
    /// Steam and GooglePlay.
    /// </summary>
    public enum LoginIdentityProvider { Custom, Facebook, IOSDevice, AndroidDevice }

    /// <summary>
    /// Just two flags here; PlayFab's version also has others, such as GetUserData and
    /// GetPlayerStatistics.
    /// </summary>
    public class GetPlayerCombinedInfoRequestParams { public bool GetPlayerProfile; public bool GetUserAccountInfo; }
    public class LoginWithCustomIDRequest : PlayFabRequestCommon { public string CustomId; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class LoginWithAndroidDeviceIDRequest : PlayFabRequestCommon { public string AndroidDevice, AndroidDeviceId, OS, TitleId; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class LoginWithIOSDeviceIDRequest : PlayFabRequestCommon { public string DeviceId, DeviceModel, OS, TitleId; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class LoginWithFacebookRequest : PlayFabRequestCommon { public string AccessToken, TitleId; public bool? CreateAccount; public GetPlayerCombinedInfoRequestParams InfoRequestParameters; }
    public class UserAccountInfo { public string PlayFabId; }
    public class LinkedPlatformAccountModel { public LoginIdentityProvider? Platform; public string PlatformUserId; }
    public class PlayerProfileModel { public string DisplayName; public DateTime? LastLogin; public List<LinkedPlatformAccountModel> LinkedAccounts; }
    public class GetPlayerCombinedInfoResultPayload { public UserAccountInfo AccountInfo; public PlayerProfileModel PlayerProfile; }
    /// <summary>
    /// LoginResult here lacks PlayFab's PlayFabId and NewlyCreated, so in these models the id comes
    /// only through InfoResultPayload.AccountInfo.
    /// </summary>
    public class LoginResult : PlayFabResultCommon { public string SessionTicket; public GetPlayerCombinedInfoResultPayload InfoResultPayload; }

    public class LinkFacebookAccountRequest : PlayFabRequestCommon { public string AccessToken; public bool? ForceLink; }
    public class LinkFacebookAccountResult : PlayFabResultCommon { }
    public class UnlinkFacebookAccountRequest : PlayFabRequestCommon { }
    public class UnlinkFacebookAccountResult : PlayFabResultCommon { }
    public class LinkCustomIDRequest : PlayFabRequestCommon { public string CustomId; public bool? ForceLink; }
    public class LinkCustomIDResult : PlayFabResultCommon { }
    public class UnlinkCustomIDRequest : PlayFabRequestCommon { public string CustomId; }
    public class UnlinkCustomIDResult : PlayFabResultCommon { }
    public class LinkAndroidDeviceIDRequest : PlayFabRequestCommon { public string AndroidDevice, AndroidDeviceId, OS; public bool? ForceLink; }
    public class LinkAndroidDeviceIDResult : PlayFabResultCommon { }
    public class UnlinkAndroidDeviceIDRequest : PlayFabRequestCommon { public string AndroidDeviceId; }
    public class UnlinkAndroidDeviceIDResult : PlayFabResultCommon { }
    public class LinkIOSDeviceIDRequest : PlayFabRequestCommon { public string DeviceId, DeviceModel, OS; public bool? ForceLink; }
    public class LinkIOSDeviceIDResult : PlayFabResultCommon { }
    public class UnlinkIOSDeviceIDRequest : PlayFabRequestCommon { public string DeviceId; }
    public class UnlinkIOSDeviceIDResult : PlayFabResultCommon { }
    public class GetPlayFabIDsFromFacebookIDsRequest : PlayFabRequestCommon { public List<string> FacebookIDs; }
    public class FacebookPlayFabIdPair { public string PlayFabId; }
    public class GetPlayFabIDsFromFacebookIDsResult : PlayFabResultCommon { public List<FacebookPlayFabIdPair> Data; }

    public class UpdateUserTitleDisplayNameRequest : PlayFabRequestCommon { public string DisplayName; }
    public class UpdateUserTitleDisplayNameResult : PlayFabResultCommon { public string DisplayName; }
    public class UpdateUserDataRequest : PlayFabRequestCommon { public Dictionary<string, string> Data; public UserDataPermission? Permission; }
    public class UpdateUserDataResult : PlayFabResultCommon { }
    public class GetUserDataRequest : PlayFabRequestCommon { public List<string> Keys; public string PlayFabId; }
    public class UserDataRecord { public string Value; public UserDataPermission? Permission; }
    public class GetUserDataResult : PlayFabResultCommon { public Dictionary<string, UserDataRecord> Data; }
    public class GetTitleDataRequest : PlayFabRequestCommon { public List<string> Keys; }
    public class GetTitleDataResult : PlayFabResultCommon { public Dictionary<string, string> Data; }

    public class StatisticUpdate { public string StatisticName; public int Value; }
    public class UpdatePlayerStatisticsRequest : PlayFabRequestCommon { public List<StatisticUpdate> Statistics; }
    public class UpdatePlayerStatisticsResult : PlayFabResultCommon { }
    public class GetPlayerStatisticsRequest : PlayFabRequestCommon { public List<string> StatisticNames; }
    /// <summary>
    /// StatisticValue here keeps only Value, while PlayFab's also gives StatisticName and Version.
    /// </summary>
    public class StatisticValue { public int Value; }
    public class GetPlayerStatisticsResult : PlayFabResultCommon { public List<StatisticValue> Statistics; }
    public class GetPlayerStatisticVersionsRequest : PlayFabRequestCommon { public string StatisticName; }
    public class PlayerStatisticVersion { public uint Version; }
    public class GetPlayerStatisticVersionsResult : PlayFabResultCommon { public List<PlayerStatisticVersion> StatisticVersions; }
    public class GetLeaderboardRequest : PlayFabRequestCommon { public string StatisticName; public int StartPosition; public int? MaxResultsCount; }
    public class GetLeaderboardAroundPlayerRequest : PlayFabRequestCommon { public string StatisticName; public int? MaxResultsCount; }
    public class PlayerLeaderboardEntry { public string PlayFabId, DisplayName; public int StatValue, Position; }
    public class GetLeaderboardResult : PlayFabResultCommon { public List<PlayerLeaderboardEntry> Leaderboard; }
    public class GetLeaderboardAroundPlayerResult : PlayFabResultCommon { public List<PlayerLeaderboardEntry> Leaderboard; }

    public class GetPhotonAuthenticationTokenRequest : PlayFabRequestCommon { public string PhotonApplicationId; }
    public class GetPhotonAuthenticationTokenResult : PlayFabResultCommon { public string PhotonCustomAuthenticationToken; }
    public class PlayerProfileViewConstraints { public bool ShowLinkedAccounts, ShowDisplayName, ShowLastLogin; }
    public class GetFriendsListRequest : PlayFabRequestCommon { public bool? IncludeFacebookFriends; public PlayerProfileViewConstraints ProfileConstraints; }
    public class FriendInfo { public string FriendPlayFabId; public PlayerProfileModel Profile; }
    public class GetFriendsListResult : PlayFabResultCommon { public List<FriendInfo> Friends; }

    public class CurrentGamesRequest : PlayFabRequestCommon { public string GameMode; public Region? Region; }
    public class GameInfo { public string LobbyID; public Dictionary<string, string> Tags; public GameInstanceState? GameServerStateEnum; public uint RunTime; public List<string> PlayerUserIds; }
    public class CurrentGamesResult : PlayFabResultCommon { public int GameCount; public List<GameInfo> Games; }
    public class MatchmakeRequest : PlayFabRequestCommon { public string LobbyId; public bool? StartNewIfNoneFound; }
    public class MatchmakeResult : PlayFabResultCommon { public string Ticket, LobbyID; }
    public class ExecuteCloudScriptRequest : PlayFabRequestCommon { public string FunctionName; public object FunctionParameter; public bool? GeneratePlayStreamEvent; }
    public class ScriptExecutionError { public string Message; }
    /// <summary>
    /// PlayFab's result also carries Logs and execution-time figures, which this one lacks.
    /// </summary>
    public class ExecuteCloudScriptResult : PlayFabResultCommon { public ScriptExecutionError Error; public object FunctionResult; }
}
