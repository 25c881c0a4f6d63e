// Stand-in for the AdinCube ads SDK (namespace AdinCube): ads are always ready, show at once and pay nothing.
using UnityEngine;

namespace AdinCube
{
    public static class Interstitial
    {
        /// <summary>
        /// Always true in this stub, whereas the SDK reports true only once an ad has been loaded.
        /// </summary>
        public static bool IsReady() { return true; }
        public static void Show() { Debug.Log("AdinCube: interstitial shown and closed"); }
    }

    public static class Rewarded
    {
        public static bool IsReady() { return true; }
        public static void Fetch() { Debug.Log("AdinCube: rewarded video fetched"); }
        public static void Show() { Debug.Log("AdinCube: rewarded video shown"); }
    }

    public static class Banner
    {
        public enum Size { AdaptiveBanner }
        public enum Position { Bottom }

        public static void Show(Size size, Position position) { Debug.Log("AdinCube: banner " + size + " at " + position); }
        public static void Hide() { Debug.Log("AdinCube: banner hidden"); }
        public static int GetWidth() { return 320; }
        public static int GetHeight() { return 50; }
    }
}
