// Stands in for Unity's runtime services: Debug, Time, Application, PlayerPrefs, SystemInfo, Screen, Input, JsonUtility, Resources, Social, GUI.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }
    public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum SystemLanguage { English = 10, Spanish = 34 }

    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message, "");
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, string.Format(format, args), "");
        public static void LogWarning(object message) => Write(LogType.Warning, message, "");
        public static void LogError(object message) => Write(LogType.Error, message, Environment.StackTrace);
        public static void LogException(Exception e) => Write(LogType.Exception, e, e.StackTrace ?? "");
        static void Write(LogType type, object message, string trace)
        {
            string text = message is Exception e ? e.GetType().Name + ": " + e.Message : message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : type + ": " + (message is Exception ? message.ToString() : text));
            Application.Raise(text, trace, type);
        }
    }

    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        /// <summary>
        /// Time moves only by the step the host passes to Engine.Frame, so realtimeSinceStartup
        /// counts simulated seconds, not wall-clock time as in Unity.
        /// </summary>
        internal static void Advance(float dt)
        {
            unscaledDeltaTime = dt; deltaTime = dt * timeScale;
            time += deltaTime; realtimeSinceStartup += dt; frameCount++;
        }
        internal static void Reset() { time = deltaTime = unscaledDeltaTime = realtimeSinceStartup = 0; frameCount = 0; timeScale = 1; }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        [ThreadStatic] static bool inLog;
        internal static bool quitRequested;
        /// <summary>
        /// Fixed at Android in this stub, unlike Unity, which reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.Android;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Always reports a local network in this stub, whereas Unity reports the device's current
        /// reachability.
        /// </summary>
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static string version => "1.0";
        public static string persistentDataPath { get { string p = Path.GetFullPath(StandIn.Settings.DataFolder); Directory.CreateDirectory(p); return p; } }
        /// <summary>
        /// Only logs the address in this stub; Unity opens it in the system browser or the handling
        /// app.
        /// </summary>
        public static void OpenURL(string url) => Debug.Log("Application.OpenURL: " + url);
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            // Does not end the process in this stub as Unity's Quit does: it raises a flag that
            // the host reads through Engine.QuitRequested.
            quitRequested = true;
            Loop.Broadcast("OnApplicationQuit", null);
        }
        public static void LoadLevel(int index) => SceneManager.LoadScene(index);
        public static AsyncOperation LoadLevelAsync(string name) => SceneManager.LoadSceneAsync(name);
        public static int loadedLevel => SceneManager.GetActiveScene().buildIndex;
        internal static void Raise(string condition, string trace, LogType type)
        {
            if (Loop.mainThread != 0 && Loop.mainThread != Environment.CurrentManagedThreadId) { StandIn.MainThread.Post(() => Raise(condition, trace, type)); return; }
            if (inLog) return;
            inLog = true;
            try
            {
                if (logMessageReceived != null)
                    foreach (LogCallback h in logMessageReceived.GetInvocationList()) try { h(condition, trace, type); } catch (Exception) { }
            }
            finally { inLog = false; }
        }
        internal static void Reset() { quitRequested = false; logMessageReceived = null; }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, object> prefs;
        static string loadedFrom;
        static string FilePath => Path.Combine(StandIn.Settings.DataFolder, "PlayerPrefs.json");
        static Dictionary<string, object> P
        {
            get
            {
                string path = FilePath;
                if (prefs == null || loadedFrom != path)
                {
                    loadedFrom = path;
                    prefs = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None }) : new Dictionary<string, object>();
                }
                return prefs;
            }
        }
        public static int GetInt(string key, int defaultValue = 0) => P.TryGetValue(key, out object v) && v is long l ? (int)l : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => P.TryGetValue(key, out object v) && v is double d ? (float)d : defaultValue;
        public static string GetString(string key, string defaultValue = "") => P.TryGetValue(key, out object v) && v is string s ? s : defaultValue;
        /// <summary>
        /// Every setter and delete writes the whole JSON file at once, whereas Unity keeps changes
        /// in memory until Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) { P[key] = (long)value; Save(); }
        public static void SetFloat(string key, float value) { P[key] = (double)value; Save(); }
        public static void SetString(string key, string value) { P[key] = value ?? ""; Save(); }
        public static bool HasKey(string key) => P.ContainsKey(key);
        public static void DeleteKey(string key) { P.Remove(key); Save(); }
        public static void DeleteAll() { P.Clear(); Save(); }
        public static void Save()
        {
            var p = P;
            Directory.CreateDirectory(StandIn.Settings.DataFolder);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(p, Formatting.Indented));
        }
        internal static void Reset() { prefs = null; }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => StandIn.Settings.DeviceId;
        public static string deviceModel => "StandIn Device";
        public static string operatingSystem => "Android OS (stand-in on " + System.Runtime.InteropServices.RuntimeInformation.OSDescription + ")";
    }

    public static class Screen
    {
        /// <summary>
        /// Settable here with fixed defaults, while Unity's Screen.width and height are read-only
        /// and report the real display.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    /// <summary>
    /// No device is read: keys and swipes are queued by the host as steps, one step applied per
    /// frame. A key is down on one frame and released on the next, and a swipe presses on one frame
    /// and releases on the next.
    /// </summary>
    public static class Input
    {
        static HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static bool[] mHeld = new bool[3], mDown = new bool[3], mUp = new bool[3];
        static List<Touch> touchList = new List<Touch>();
        static List<Action> steps = new List<Action>();
        public static Vector3 mousePosition { get; private set; }
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => mDown[button];
        public static bool GetMouseButton(int button) => mHeld[button];
        public static bool GetMouseButtonUp(int button) => mUp[button];
        public static int touchCount => touchList.Count;
        public static Touch GetTouch(int index) => touchList[index];
        public static Touch[] touches => touchList.ToArray();

        static void Step(int i, Action a) { while (steps.Count <= i) steps.Add(null); steps[i] += a; }
        internal static void Key(KeyCode k)
        {
            Step(0, () => { down.Add(k); held.Add(k); });
            Step(1, () => { held.Remove(k); up.Add(k); });
        }
        internal static void Swipe(Vector2 from, Vector2 to)
        {
            int n = steps.Count;
            Step(n, () => { mousePosition = from; mDown[0] = mHeld[0] = true; touchList.Add(new Touch { position = from, phase = TouchPhase.Began }); });
            Step(n + 1, () => { mousePosition = to; mHeld[0] = false; mUp[0] = true; touchList.Add(new Touch { position = to, deltaPosition = to - from, phase = TouchPhase.Ended }); });
        }
        internal static void Press(bool on) { mHeld[0] = on; if (on) mDown[0] = true; else mUp[0] = true; }
        internal static void BeginFrame() { if (steps.Count > 0) { steps[0]?.Invoke(); steps.RemoveAt(0); } }
        internal static void EndFrame() { down.Clear(); up.Clear(); mDown = new bool[3]; mUp = new bool[3]; touchList.Clear(); }
        internal static void Reset() { EndFrame(); held.Clear(); mHeld = new bool[3]; steps.Clear(); mousePosition = Vector3.zero; }
    }

    public static class JsonUtility
    {
        class Fields : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type t)
            {
                var list = new List<MemberInfo>();
                for (Type c = t; c != null && c != typeof(object); c = c.BaseType)
                    list.InsertRange(0, c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized));
                return list;
            }
            protected override JsonProperty CreateProperty(MemberInfo m, MemberSerialization ms)
            {
                var p = base.CreateProperty(m, ms);
                p.Readable = p.Writable = true;
                return p;
            }
        }
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Fields(), DateParseHandling = DateParseHandling.None, ReferenceLoopHandling = ReferenceLoopHandling.Ignore, ObjectCreationHandling = ObjectCreationHandling.Replace };
        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        /// <summary>
        /// Parsing goes through Newtonsoft.Json, so input Unity's JsonUtility rejects, such as a
        /// top-level array, can succeed here.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static object FromJson(string json, Type type) => JsonConvert.DeserializeObject(json, type, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        /// <summary>
        /// Never null in this stub: any path yields a blank object named after its last segment,
        /// unlike Unity, which returns null when no asset exists there.
        /// </summary>
        public static Object Load(string path, Type type) => Blank(type, path.Substring(path.LastIndexOf('/') + 1));
        /// <summary>
        /// Always three blank objects, whatever the folder holds.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object => Enumerable.Range(0, 3).Select(i => (T)Blank(typeof(T), path.Trim('/').Replace('/', '_') + "_" + i)).ToArray();
        internal static Object Blank(Type t, string name)
        {
            if (t == typeof(Object) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
            {
                Loop.makingAsset = true;
                GameObject g;
                try { g = new GameObject(name); }
                finally { Loop.makingAsset = false; }
                return typeof(Component).IsAssignableFrom(t) ? g.AddComponent(t) : g;
            }
            Object o = t == typeof(Sprite) ? Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), new Vector2(0.5f, 0.5f))
                : typeof(Texture).IsAssignableFrom(t) ? new Texture2D(2, 2)
                : t == typeof(AudioClip) ? new AudioClip()
                : (Object)Activator.CreateInstance(t, true);
            o.name = name;
            return o;
        }
    }

    public static class Social
    {
        public static List<(string id, double progress)> reported = new List<(string, double)>();
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            reported.Add((achievementID, progress));
            Debug.Log("Social: progress " + progress + " on " + achievementID);
            callback?.Invoke(true);
        }
    }

    public static class GUI
    {
        /// <summary>
        /// Draws nothing, unlike Unity; it only checks whether mouse button 0 was released inside
        /// the rectangle, turning the bottom-up mouse y into GUI's top-down y.
        /// </summary>
        public static bool Button(Rect position, string text) => Input.GetMouseButtonUp(0) && Input.mousePosition.x >= position.x && Input.mousePosition.x < position.x + position.width
            && Screen.height - Input.mousePosition.y >= position.y && Screen.height - Input.mousePosition.y < position.y + position.height;
        /// <summary>
        /// Scrolling is ignored: the position comes back unchanged, and TextArea likewise returns
        /// the text unedited, unlike Unity.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) => scrollPosition;
        public static void EndScrollView() { }
        public static string TextArea(Rect position, string text) => text;
    }
}
