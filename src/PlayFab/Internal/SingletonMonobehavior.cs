/*
 * Gives each subclass T one shared component, reached through the static instance property. The
 * first read finds an existing T in the scene, or creates a GameObject named after T and adds one
 * to it. It then runs Initialize once. Awake keeps the object across scene loads and destroys the
 * extra object when another instance is already stored.
 */
using UnityEngine;

namespace PlayFab.Internal
{
    /// <summary>
    /// Inherit from this base class to create a singleton.
    /// e.g. public class MyClassName : SingletonMonoBehaviour&lt;MyClassName&gt; {}
    /// </summary>
    public partial class SingletonMonoBehaviour<T> : MonoBehaviour where T : SingletonMonoBehaviour<T>
    {
        private static T _instance;
        private bool initialized;

        public static T instance
        {
            get
            {
                // Every read goes through CreateInstance, which does nothing once _instance is
                // set, so the search happens only on the first read.
                SingletonMonoBehaviour<T>.CreateInstance();

                return SingletonMonoBehaviour<T>._instance;
            }
        }

        public static void CreateInstance()
        {
            if (SingletonMonoBehaviour<T>._instance == null)
            {
                SingletonMonoBehaviour<T>._instance = FindObjectOfType<T>();
                if (SingletonMonoBehaviour<T>._instance == null)
                {
                    GameObject singletonObject = new GameObject(typeof(T).Name);
                    SingletonMonoBehaviour<T>._instance = singletonObject.AddComponent<T>();
                }

                // The initialized flag keeps Initialize from running twice on the same component.
                if (!SingletonMonoBehaviour<T>._instance.initialized)
                {
                    SingletonMonoBehaviour<T>._instance.Initialize();
                    SingletonMonoBehaviour<T>._instance.initialized = true;
                }
            }
        }

        //If you want to override Awake, use the following syntax:
        // override public void Awake() {base.Awake();}
        public virtual void Awake()
        {
            if (Application.isPlaying)
            {
                DontDestroyOnLoad(this);
            }

            // If another instance is already set, we should delete the newly created instance
            if (SingletonMonoBehaviour<T>._instance != null && SingletonMonoBehaviour<T>._instance != this)
            {
                DestroyImmediate(this.gameObject);
            }
        }

        /// <summary>
        /// If you want to override Initialize, use the following syntax:
        /// override protected void Initialize() {}
        /// </summary>
        virtual protected void Initialize() {}
    }
}
