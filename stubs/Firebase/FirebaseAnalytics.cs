// Stand-in for Firebase Analytics (Firebase.Analytics): screens and events are logged.
using UnityEngine;

namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        /// <summary>
        /// screenClass is ignored here, though Firebase records it.
        /// </summary>
        public static void SetCurrentScreen(string screenName, string screenClass)
        {
            Debug.Log("Firebase screen: " + screenName);
        }

        public static void LogEvent(string name, string parameterName, string parameterValue)
        {
            Debug.Log("Firebase event: " + name + " " + parameterName + "=" + parameterValue);
        }
    }
}
