// Stand-in host API: what the start and the tests call to register scenes, run frames and feed input to the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Engine
    {
        public static void RegisterScene(string name, Action build) => Loop.scenes.Add((name, build));
        public static void LoadScene(string name) => SceneManager.LoadScene(name);
        public static void Frame(float deltaTime) => Loop.Frame(deltaTime);
        public static void KeyDown(KeyCode key) => Input.Key(key);
        public static void Swipe(Vector2 from, Vector2 to) => Input.Swipe(from, to);
        public static void Pause(bool paused)
        {
            Loop.Broadcast("OnApplicationPause", paused);
            Loop.Broadcast("OnApplicationFocus", !paused);
        }
        public static bool QuitRequested => Application.quitRequested;
        public static GameObject Find(string path) => Loop.Find(path, true);
        public static IEnumerable<GameObject> Roots => Loop.objects.Where(g => g.transform.parentT == null).ToList();
        public static void Reset() => Loop.Reset();
    }
}
