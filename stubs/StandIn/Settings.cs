// Stand-in plumbing shared by the stand-ins: the settings the start passes on (data folder,
// device id, Facebook user, stand-in server address, offer wall earnings) and the queue that hands callbacks of
// network stand-ins back to the main thread, run by the engine stand-in at the start of a frame.
using System;
using System.Collections.Concurrent;

namespace StandIn
{
    public static class Settings
    {
        static string Env(string name, string fallback)
        {
            string v = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(v) ? fallback : v;
        }

        /// <summary>Folder of the player's saved data (PlayerPrefs file). GAME_DATA.</summary>
        public static string DataFolder = Env("GAME_DATA", "data/player1");
        /// <summary>SystemInfo.deviceUniqueIdentifier. GAME_DEVICE_ID.</summary>
        public static string DeviceId = Env("GAME_DEVICE_ID", "device-1");
        /// <summary>The Facebook user a login signs in as; none means the login is cancelled. GAME_FB_ID, GAME_FB_NAME.</summary>
        public static string FacebookUserId = Env("GAME_FB_ID", "");
        public static string FacebookFirstName = Env("GAME_FB_NAME", "");
        /// <summary>Address of the stand-in server, ending in '/'. GAME_SERVER.</summary>
        public static string ServerUrl = Env("GAME_SERVER", "http://127.0.0.1:5080/");
        /// <summary>The currency the player earns by completing an offer on each offer wall shown. GAME_OFFER_WALL.</summary>
        public static int OfferWallEarns = int.Parse(Env("GAME_OFFER_WALL", "100"));

        /// <summary>A request to a host the code names goes to the stand-in server instead: http://host/path becomes {ServerUrl}web/host/path.</summary>
        public static string Redirect(string url)
        {
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || uri.IsLoopback || url.StartsWith(ServerUrl))
                return url;
            return ServerUrl + "web/" + uri.Host + uri.PathAndQuery;
        }
    }

    public static class MainThread
    {
        static readonly ConcurrentQueue<Action> pending = new ConcurrentQueue<Action>();

        /// <summary>Runs the action on the main thread at the start of a later frame.</summary>
        public static void Post(Action action) { pending.Enqueue(action); }

        /// <summary>Called by the engine's frame loop.</summary>
        public static void RunPending()
        {
            int n = pending.Count;
            Action a;
            while (n-- > 0 && pending.TryDequeue(out a)) a();
        }
    }
}
