// Stand-in for the Tapjoy SDK for Unity (TapjoyUnity): connects by itself at start-up, placements whose content loads in a later frame, the earned-currency event.
// The player completes an offer on each wall shown, earning the currency the start's setting says (kept for this run only); the next balance check reports it through OnEarnedCurrency.
using System;
using StandIn;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        /// <summary>Raised with the currency name and amount earned from offers since the last balance check.</summary>
        public static Action<string, int> OnEarnedCurrency;

        public static bool IsConnected { get; private set; }

        static int balance, reported;

        static Tapjoy()
        {
            MainThread.Post(() => { IsConnected = true; Debug.Log("Tapjoy: connected"); });
        }

        public static void GetCurrencyBalance()
        {
            int earned = balance - reported;
            reported = balance;
            Debug.Log("Tapjoy: currency balance " + balance + (earned > 0 ? ", earned " + earned : ", nothing earned"));
            if (earned > 0)
                MainThread.Post(() => { if (OnEarnedCurrency != null) OnEarnedCurrency("Coins", earned); });
        }

        /// <summary>The player completes an offer on the shown wall.</summary>
        internal static void CompleteOffer()
        {
            balance += Settings.OfferWallEarns;
            Debug.Log("Tapjoy: offer completed, " + Settings.OfferWallEarns + " earned");
        }
    }

    public class TJPlacement
    {
        readonly string name;
        bool ready;

        TJPlacement(string name) { this.name = name; }

        public static TJPlacement CreatePlacement(string name) { return new TJPlacement(name); }

        public bool IsContentReady() { return ready; }

        public void RequestContent()
        {
            Debug.Log("Tapjoy: requesting content of " + name);
            MainThread.Post(() => ready = true);
        }

        public void ShowContent()
        {
            Debug.Log("Tapjoy: showing " + name);
            ready = false;
            Tapjoy.CompleteOffer();
        }
    }
}

namespace TapjoyUnity.Internal
{
    using TapjoyUnity.Internal.UnityCompat;

    public static class ApiBindingAndroid
    {
        public static void Install() { Debug.Log("Tapjoy: API binding installed"); }
    }

    public static class UnityDependency
    {
        public static Func<int> sceneCount;
        public static Func<SceneCompat> GetActiveScene;
        public static Func<int, SceneCompat> GetSceneAt;
        public static Func<object, string> ToJson;

        public static void OnActiveSceneChanged(SceneCompat oldScene, SceneCompat newScene) { Debug.Log("Tapjoy: active scene " + oldScene.name + " -> " + newScene.name); }
        public static void OnSceneLoaded(SceneCompat scene, int mode) { Debug.Log("Tapjoy: scene loaded " + scene.name + " mode " + mode); }
        public static void OnSceneUnloaded(SceneCompat scene) { Debug.Log("Tapjoy: scene unloaded " + scene.name); }
    }
}

namespace TapjoyUnity.Internal.UnityCompat
{
    public class SceneCompat
    {
        public readonly UnityEngine.SceneManagement.Scene scene;
        public readonly bool isValid;
        public readonly int buildIndex;
        public readonly string name, path;

        public SceneCompat(UnityEngine.SceneManagement.Scene scene, bool isValid, int buildIndex, string name, string path)
        {
            this.scene = scene;
            this.isValid = isValid;
            this.buildIndex = buildIndex;
            this.name = name;
            this.path = path;
        }
    }
}
