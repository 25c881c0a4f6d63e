// Stand-in host API: what the start and the tests call to register scenes, run frames and feed input to the engine stand-in.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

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
        /// <summary>A pointer event ("enter", "exit", "down", "up") sent to an object's handlers; down presses mouse button 0 and selects the object, up releases it.</summary>
        public static void Pointer(string kind, GameObject target)
        {
            var e = new PointerEventData(EventSystem.current);
            if (kind == "down") { Input.Press(true); EventSystem.current?.SetSelectedGameObject(target.GetComponent<Selectable>() ? target : null); }
            if (kind == "up") Input.Press(false);
            foreach (var h in target.GetComponents<IEventSystemHandler>().Where(h => ((Behaviour)h).isActiveAndEnabled).ToArray())
                if (kind == "enter" && h is IPointerEnterHandler en) en.OnPointerEnter(e);
                else if (kind == "exit" && h is IPointerExitHandler ex) ex.OnPointerExit(e);
                else if (kind == "down" && h is IPointerDownHandler d) d.OnPointerDown(e);
                else if (kind == "up" && h is IPointerUpHandler u) u.OnPointerUp(e);
        }
        public static bool QuitRequested => Application.quitRequested;
        public static GameObject Find(string path) => Loop.Find(path, true);
        public static IEnumerable<GameObject> Roots => Loop.objects.Where(g => g.transform.parentT == null).ToList();
        public static void Reset() => Loop.Reset();
    }
}
