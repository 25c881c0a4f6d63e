/*
 * Collects every Unity log message into an on-screen console that the back-quote key or a Console
 * button toggles. _log holds the messages, plus stack traces only when StackTrace is set, and is
 * what OnGUI draws. _fullLog always keeps both and is what GetLogs returns.
 */
using UnityEngine;

namespace Assets.Scripts.Common
{
    public partial class DebugConsole : MonoBehaviour
    {
        public bool StackTrace;
        public bool Show;
        public Rect ButtonRect;
        public Rect PosRect;
        public Rect ViewRect;

        bool _subscribed;
        bool _expand;
        Vector2 _scrollPos;
        System.Text.StringBuilder _log = new System.Text.StringBuilder();
        System.Text.StringBuilder _fullLog = new System.Text.StringBuilder();

         public void Awake()
         {
             Subscribe();
         }

         public void Subscribe()
         {
             // The flag stops HandleLog from being added twice when Subscribe is called again,
             // which would record every message twice.
             if (!_subscribed)
             {
                 Application.logMessageReceived += HandleLog;
                 _subscribed = true;
             }
         }

         public void Update()
         {
             if (Input.GetKeyDown(KeyCode.BackQuote))
             {
                 _expand = !_expand;
             }
         }

         public void HandleLog(string message, string stackTrace, LogType type)
         {
             _log.AppendLine(message);

             if (StackTrace)
             {
                 _log.AppendLine(stackTrace);
             }

			// save full logs
			_fullLog.AppendLine(message);
			_fullLog.AppendLine(stackTrace);
         }

         public void OnGUI()
         {
             if (!Show)
             {
                 return;
             }

             if (GUI.Button(ButtonRect, "Console"))
             {
                 _expand = !_expand;
             }

             if (_expand)
             {
                 _scrollPos = GUI.BeginScrollView(PosRect, _scrollPos, ViewRect);

                 GUI.TextArea(new Rect(0, 0, ViewRect.width - 50, ViewRect.height), _log.ToString());

                 GUI.EndScrollView();
             }
         }

		public string GetLogs() {
			return _fullLog.ToString ();
		}
    }
}
