// Stands in for the PlayFab client SDK: each call is posted to the stand-in server's PlayFab back end, and its result or error comes back on the main thread.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using PlayFab.ClientModels;
using PlayFab.Json;
using PlayFab.SharedModels;

namespace PlayFab
{
    public static class PlayFabSettings
    {
        public static string TitleId { get; set; }
    }

    /// <summary>
    /// Only ten codes exist here, without the numeric values the SDK's much longer enum gives them;
    /// Call turns any error name the server sends that is not in this list into UnknownError.
    /// </summary>
    public enum PlayFabErrorCode
    {
        UnknownError, ConnectionError, InvalidParams, AccountNotFound, AccountNotLinked, AccountAlreadyLinked, LinkedAccountAlreadyClaimed,
        NotAuthenticated, StatisticNotFound, UnableToConnectToDatabase
    }

    public class PlayFabError
    {
        public string ApiEndpoint;
        public int HttpCode;
        public PlayFabErrorCode Error;
        public string ErrorMessage;

        public string GenerateErrorReport()
        {
            return ApiEndpoint + ": " + HttpCode + " " + Error + ": " + ErrorMessage;
        }
    }

    public static class PlayFabClientAPI
    {
        static readonly HttpClient http = new HttpClient();
        static readonly JsonSerializer json = JsonSerializer.Create(new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, Converters = { new StringEnumConverter() } });
        static string sessionTicket;

        /// <summary>Posts the request on a background thread; the callback runs on the main thread in a later frame. A login keeps the session ticket that later calls send.</summary>
        static void Call<TResult>(string api, PlayFabRequestCommon request, Action<TResult> resultCallback, Action<PlayFabError> errorCallback) where TResult : PlayFabResultCommon
        {
            string path = "/Client/" + api, ticket = sessionTicket;
            string body = JObject.FromObject(request, json).ToString(Formatting.None);
            Task.Run(async () =>
            {
                TResult result = null;
                var error = new PlayFabError { ApiEndpoint = path, HttpCode = 503, Error = PlayFabErrorCode.ConnectionError };
                try
                {
                    var message = new HttpRequestMessage(HttpMethod.Post, StandIn.Settings.ServerUrl + "playfab" + path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                    if (ticket != null) message.Headers.Add("X-Authorization", ticket);
                    var response = await http.SendAsync(message);
                    var reply = JObject.Parse(await response.Content.ReadAsStringAsync());
                    error.HttpCode = (int)response.StatusCode;
                    if (response.IsSuccessStatusCode)
                    {
                        result = reply["data"].ToObject<TResult>(json);
                        var script = result as ExecuteCloudScriptResult;
                        if (script != null) script.FunctionResult = Plain(reply["data"]["FunctionResult"]);
                        var login = result as LoginResult;
                        if (login != null) sessionTicket = login.SessionTicket;
                    }
                    else
                    {
                        PlayFabErrorCode code;
                        error.Error = Enum.TryParse((string)reply["error"], out code) ? code : PlayFabErrorCode.UnknownError;
                        error.ErrorMessage = (string)reply["errorMessage"];
                    }
                }
                catch (Exception e) { error.ErrorMessage = e.Message; }
                StandIn.MainThread.Post(() =>
                {
                    if (result != null) { if (resultCallback != null) resultCallback(result); }
                    else if (errorCallback != null) errorCallback(error);
                });
            });
        }

        /// <summary>A cloud-script result as the SDK's JSON reader gives it: objects as JsonObject, arrays as lists.</summary>
        static object Plain(JToken token)
        {
            var obj = token as JObject;
            if (obj != null)
            {
                var result = new JsonObject();
                foreach (var p in obj.Properties()) result[p.Name] = Plain(p.Value);
                return result;
            }
            var array = token as JArray;
            if (array != null) return array.Select(Plain).ToList();
            return token == null ? null : ((JValue)token).Value;
        }

        public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) { Call("LoginWithCustomID", request, resultCallback, errorCallback); }
        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) { Call("LoginWithAndroidDeviceID", request, resultCallback, errorCallback); }
        public static void LoginWithIOSDeviceID(LoginWithIOSDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) { Call("LoginWithIOSDeviceID", request, resultCallback, errorCallback); }
        public static void LoginWithFacebook(LoginWithFacebookRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback) { Call("LoginWithFacebook", request, resultCallback, errorCallback); }
        public static void LinkFacebookAccount(LinkFacebookAccountRequest request, Action<LinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback) { Call("LinkFacebookAccount", request, resultCallback, errorCallback); }
        public static void UnlinkFacebookAccount(UnlinkFacebookAccountRequest request, Action<UnlinkFacebookAccountResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UnlinkFacebookAccount", request, resultCallback, errorCallback); }
        public static void LinkCustomID(LinkCustomIDRequest request, Action<LinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback) { Call("LinkCustomID", request, resultCallback, errorCallback); }
        public static void UnlinkCustomID(UnlinkCustomIDRequest request, Action<UnlinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UnlinkCustomID", request, resultCallback, errorCallback); }
        public static void LinkAndroidDeviceID(LinkAndroidDeviceIDRequest request, Action<LinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback) { Call("LinkAndroidDeviceID", request, resultCallback, errorCallback); }
        public static void UnlinkAndroidDeviceID(UnlinkAndroidDeviceIDRequest request, Action<UnlinkAndroidDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UnlinkAndroidDeviceID", request, resultCallback, errorCallback); }
        public static void LinkIOSDeviceID(LinkIOSDeviceIDRequest request, Action<LinkIOSDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback) { Call("LinkIOSDeviceID", request, resultCallback, errorCallback); }
        public static void UnlinkIOSDeviceID(UnlinkIOSDeviceIDRequest request, Action<UnlinkIOSDeviceIDResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UnlinkIOSDeviceID", request, resultCallback, errorCallback); }
        public static void GetPlayFabIDsFromFacebookIDs(GetPlayFabIDsFromFacebookIDsRequest request, Action<GetPlayFabIDsFromFacebookIDsResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetPlayFabIDsFromFacebookIDs", request, resultCallback, errorCallback); }
        public static void UpdateUserTitleDisplayName(UpdateUserTitleDisplayNameRequest request, Action<UpdateUserTitleDisplayNameResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UpdateUserTitleDisplayName", request, resultCallback, errorCallback); }
        public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UpdateUserData", request, resultCallback, errorCallback); }
        public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetUserData", request, resultCallback, errorCallback); }
        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback) { Call("UpdatePlayerStatistics", request, resultCallback, errorCallback); }
        public static void GetPlayerStatistics(GetPlayerStatisticsRequest request, Action<GetPlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetPlayerStatistics", request, resultCallback, errorCallback); }
        public static void GetPlayerStatisticVersions(GetPlayerStatisticVersionsRequest request, Action<GetPlayerStatisticVersionsResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetPlayerStatisticVersions", request, resultCallback, errorCallback); }
        public static void GetLeaderboard(GetLeaderboardRequest request, Action<GetLeaderboardResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetLeaderboard", request, resultCallback, errorCallback); }
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetLeaderboardAroundPlayer", request, resultCallback, errorCallback); }
        public static void GetTitleData(GetTitleDataRequest request, Action<GetTitleDataResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetTitleData", request, resultCallback, errorCallback); }
        public static void GetPhotonAuthenticationToken(GetPhotonAuthenticationTokenRequest request, Action<GetPhotonAuthenticationTokenResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetPhotonAuthenticationToken", request, resultCallback, errorCallback); }
        public static void GetFriendsList(GetFriendsListRequest request, Action<GetFriendsListResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetFriendsList", request, resultCallback, errorCallback); }
        public static void GetCurrentGames(CurrentGamesRequest request, Action<CurrentGamesResult> resultCallback, Action<PlayFabError> errorCallback) { Call("GetCurrentGames", request, resultCallback, errorCallback); }
        public static void Matchmake(MatchmakeRequest request, Action<MatchmakeResult> resultCallback, Action<PlayFabError> errorCallback) { Call("Matchmake", request, resultCallback, errorCallback); }
        public static void ExecuteCloudScript(ExecuteCloudScriptRequest request, Action<ExecuteCloudScriptResult> resultCallback, Action<PlayFabError> errorCallback) { Call("ExecuteCloudScript", request, resultCallback, errorCallback); }
    }
}

namespace PlayFab.SharedModels
{
    public class PlayFabRequestCommon { }
    public class PlayFabResultCommon { }
}

namespace PlayFab.Json
{
    public class JsonObject : Dictionary<string, object> { }
}
