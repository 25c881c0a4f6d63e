/*
 * Connects Unity's scene manager to the Tapjoy internal layer on the first Awake. It installs the
 * Android API binding, forwards scene change, load and unload events, and supplies delegates for
 * the scene count, the active scene, scene lookup by index and JSON serialization. Scenes are
 * always passed on as SceneCompat snapshots made by Wrap.
 */
using UnityEngine;

namespace TapjoyUnity.Internal
{
    using UnityEngine.SceneManagement;
	using TapjoyUnity.Internal.UnityCompat;

    public sealed partial class TapjoyUnityInit : MonoBehaviour
    {
        static bool initialized;

        void Awake() {
            // Later Awake calls return early, so the scene event handlers are added only once and
            // no event is forwarded twice.
            if (initialized)
                return;
            initialized = true;

            Internal.ApiBindingAndroid.Install();

            // Inject dependency for OnActiveSceneChanged
            SceneManager.activeSceneChanged += (oldScene, newScene) =>
                    global::TapjoyUnity.Internal.UnityDependency.OnActiveSceneChanged(Wrap(oldScene), Wrap(newScene));

            // Inject dependency for OnSceneLoaded
            SceneManager.sceneLoaded += (scene, mode) =>
                    global::TapjoyUnity.Internal.UnityDependency.OnSceneLoaded(Wrap(scene), (int)mode);

            // Inject dependency for OnSceneUnloaded
            SceneManager.sceneUnloaded += (scene) =>
                    global::TapjoyUnity.Internal.UnityDependency.OnSceneUnloaded(Wrap(scene));

            // Inject dependency for "sceneCount"
            global::TapjoyUnity.Internal.UnityDependency.sceneCount = () =>
                    SceneManager.sceneCount;

            // Inject dependency for "GetActiveScene"
            global::TapjoyUnity.Internal.UnityDependency.GetActiveScene = () =>
                    Wrap(SceneManager.GetActiveScene());

            // Inject dependency for "GetSceneAt"
            global::TapjoyUnity.Internal.UnityDependency.GetSceneAt = (index) =>
                    Wrap(SceneManager.GetSceneAt(index));

            // Inject dependency for "ToJson"
            global::TapjoyUnity.Internal.UnityDependency.ToJson = UnityEngine.JsonUtility.ToJson;
        }

        static SceneCompat Wrap(Scene scene) {
            // The snapshot copies the scene's validity, build index, name and path at the moment
            // of wrapping.
            return new SceneCompat(scene, scene.IsValid(), scene.buildIndex, scene.name, scene.path);
        }
    }
}
