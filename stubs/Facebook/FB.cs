// Stand-in for the Facebook SDK for Unity (Facebook.Unity): login as the user the settings name, registered at the stand-in server,
// whose Graph answers come from that server; app events and dialogs are logged. Callbacks run on the main thread in a later frame;
// a dialog (login, share, request) takes the app to the background until it answers.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using StandIn;
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();
    public delegate void HideUnityDelegate(bool isUnityShown);
    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod { GET }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
        bool Cancelled { get; }
    }

    public interface ILoginResult : IResult { }
    public interface IGraphResult : IResult { }
    public interface IShareResult : IResult { }
    public interface IAppRequestResult : IResult { }

    class Result : ILoginResult, IGraphResult, IShareResult, IAppRequestResult
    {
        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public bool Cancelled { get; private set; }

        public Result(string raw, string error = null)
        {
            RawResult = raw;
            Error = error;
            ResultDictionary = error == null ? ANMiniJSON.Json.Deserialize(raw) as IDictionary<string, object> : null;
            Cancelled = ResultDictionary != null && ResultDictionary.ContainsKey("cancelled");
        }
    }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; internal set; }
        public string UserId { get; private set; }
        public string TokenString { get; private set; }

        internal AccessToken(string userId)
        {
            UserId = userId;
            // The SDK's token is an opaque string issued by Facebook; here it equals the user id.
            TokenString = userId;
        }
    }

    public static class FB
    {
        static readonly HttpClient http = new HttpClient();
        static int posts;

        public static bool IsInitialized { get; private set; }
        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            // onHideUnity is never called here, unlike the SDK, which calls it when a dialog hides
            // or shows the game.
            MainThread.Post(() =>
            {
                IsInitialized = true;
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void ActivateApp() { Debug.Log("Facebook: app activated"); }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null, FacebookDelegate<ILoginResult> callback = null)
        {
            // Permissions are ignored and no login dialog opens, as the SDK's would; the user
            // comes from Settings.
            string id = Settings.FacebookUserId, name = Settings.FacebookFirstName;
            if (string.IsNullOrEmpty(id))
            {
                Debug.Log("Facebook: login cancelled");
                Answer(callback, new Result("{\"cancelled\":true}"));
                return;
            }
            var form = new FormUrlEncodedContent(new Dictionary<string, string> { { "id", id }, { "first_name", name } });
            Engine.Pause(true);
            Send(http.PostAsync(Settings.ServerUrl + "facebook/register", form), (raw, error) =>
            {
                Engine.Pause(false);
                if (error == null)
                {
                    AccessToken.CurrentAccessToken = new AccessToken(id);
                    Debug.Log("Facebook: logged in as " + id + " " + name);
                }
                if (callback != null) callback(new Result(raw, error));
            });
        }

        public static void LogOut()
        {
            AccessToken.CurrentAccessToken = null;
            Debug.Log("Facebook: logged out");
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            string token = IsLoggedIn ? AccessToken.CurrentAccessToken.TokenString : "";
            // Queries go to the configured server instead of the Graph API, and the method
            // argument is unused.
            string url = Settings.ServerUrl + "facebook/graph" + query + (query.Contains("?") ? "&" : "?") + "access_token=" + Uri.EscapeDataString(token);
            Send(http.GetAsync(url), (raw, error) => { if (callback != null) callback(new Result(raw, error)); });
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string text = "Facebook app event: " + logEvent;
            if (parameters != null)
                foreach (var p in parameters) text += " " + p.Key + "=" + p.Value;
            Debug.Log(text);
        }

        public static void FeedShare(string toId = "", Uri link = null, string linkName = "", string linkCaption = "", string linkDescription = "", Uri picture = null, string mediaSource = "", FacebookDelegate<IShareResult> callback = null)
        {
            Debug.Log("Facebook: feed share " + link + " \"" + linkName + "\" " + picture);
            string user = IsLoggedIn ? AccessToken.CurrentAccessToken.UserId : "";
            // Nothing is posted and no share dialog opens, unlike the SDK; the answer is an id
            // built from the user and a counter.
            Answer(callback, new Result("{\"id\":\"" + user + "_" + (++posts) + "\"}"));
        }

        /// <summary>The request dialog lists the friends the filters allow; every registered friend already plays, so no one is picked and the dialog is cancelled.</summary>
        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null, IEnumerable<string> excludeIds = null, int? maxRecipients = null, string data = "", string title = "", FacebookDelegate<IAppRequestResult> callback = null)
        {
            Debug.Log("Facebook: app request \"" + title + "\": " + message);
            Answer(callback, new Result("{\"cancelled\":true}"));
        }

        static void Answer<T>(FacebookDelegate<T> callback, T result) where T : IResult
        {
            Engine.Pause(true);
            MainThread.Post(() =>
            {
                Engine.Pause(false);
                if (callback != null) callback(result);
            });
        }

        static void Send(Task<HttpResponseMessage> request, Action<string, string> done)
        {
            request.ContinueWith(t =>
            {
                string raw = null, error = null;
                try
                {
                    raw = t.Result.Content.ReadAsStringAsync().Result;
                    if (!t.Result.IsSuccessStatusCode) error = raw;
                }
                catch (Exception e) { error = e.GetBaseException().Message; }
                MainThread.Post(() => done(raw, error));
            });
        }
    }
}
