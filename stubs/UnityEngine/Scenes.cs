// Stands in for Unity's UnityEngine.SceneManagement: scenes built by the builders the host registers.
using System;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal int handle, index;
        internal Scene(int handle, int index) { this.handle = handle; this.index = index; }
        public string name => handle == -1 ? "DontDestroyOnLoad" : index >= 0 && index < Loop.scenes.Count ? Loop.scenes[index].name : null;
        public int buildIndex => handle == -1 ? -1 : index;
        public string path => name == null ? "" : "Assets/Scenes/" + name + ".unity";
        public bool IsValid() => handle != 0;
        public static bool operator ==(Scene a, Scene b) => a.handle == b.handle;
        public static bool operator !=(Scene a, Scene b) => a.handle != b.handle;
        public override bool Equals(object o) => o is Scene s && s.handle == handle;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;
        /// <summary>
        /// Unity counts every loaded scene, additive ones included, but here the count is one or
        /// zero, and GetSceneAt returns the active scene whatever the index.
        /// </summary>
        public static int sceneCount => Loop.active.IsValid() ? 1 : 0;
        public static Scene GetActiveScene() => Loop.active;
        public static Scene GetSceneAt(int index) => Loop.active;
        public static void LoadScene(string sceneName) => LoadScene(IndexOf(sceneName));
        public static void LoadScene(int sceneBuildIndex) => Queue(sceneBuildIndex, null);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(IndexOf(sceneName));
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => Queue(sceneBuildIndex, new AsyncOperation());
        static int IndexOf(string name) => Loop.scenes.FindIndex(s => s.name == name || s.name == System.IO.Path.GetFileNameWithoutExtension(name));
        static AsyncOperation Queue(int index, AsyncOperation op)
        {
            if (index < 0 || index >= Loop.scenes.Count)
            {
                Debug.LogError("Scene with build index " + index + " couldn't be loaded because it has not been added to the build settings");
                return null;
            }
            Loop.pendingLoads.Add((index, op));
            return op;
        }
        internal static void Fire(int which, params object[] args) => Loop.Fire(which == 0 ? (Delegate)sceneUnloaded : which == 1 ? activeSceneChanged : sceneLoaded, args);
        internal static void ClearEvents() { sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null; }
    }
}
