// Stand-in for the Tapjoy SDK for Unity (TapjoyUnity): connects by itself at start-up, placements whose content loads in a later frame, the earned-currency event; the stand-in never credits anything.
using System;
using StandIn;
using UnityEngine;

namespace TapjoyUnity
{
    public static class Tapjoy
    {
        /// <summary>Raised with the currency name and amount earned from offers; the stand-in earns nothing, so only a test raises it.</summary>
        public static Action<string, int> OnEarnedCurrency;

        public static bool IsConnected { get; private set; }

        static Tapjoy()
        {
            MainThread.Post(() => { IsConnected = true; Debug.Log("Tapjoy: connected"); });
        }

        public static void GetCurrencyBalance()
        {
            Debug.Log("Tapjoy: currency balance 0, nothing earned");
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
