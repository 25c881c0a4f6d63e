// The host's commands: what a person or a script does to the running game between frames.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The state the driving loops read. Stopped is the one shared flag: the engine's quit request
    /// and the quit command set it, and both Run and Program's loop stop on it.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// A fixed step of one thirtieth of a second, about 0.0333 s. It is used for Boot's first
        /// frame, for each of Run's frames and as Program's frame length when it sleeps.
        /// </summary>
        public const float FrameTime = 1f / 30f;
        /// <summary>
        /// Only Boot clears this flag. Frame sets it when the engine asks to quit, and the quit
        /// command sets it directly.
        /// </summary>
        public static bool Stopped;

        /// <summary>Registers a builder for every scene and loads the splash scene.</summary>
        public static void Boot()
        {
            // Cleared before anything loads, so a flag left set by an earlier run in the same
            // process does not stop the new one at once.
            Stopped = false;
            // The builders are registered before LoadScene asks for the splash scene by name.
            Scenes.Register();
            StandIn.Engine.LoadScene(Scenes.Splash);
            // One fixed step runs straight away, so the loaded scene has had a frame before the
            // first command is handled.
            Frame(FrameTime);
        }

        public static void Frame(float deltaTime)
        {
            StandIn.Engine.Frame(deltaTime);
            // The engine's quit request is copied into Stopped, because the loops check only this
            // flag. Frame never clears it.
            if (StandIn.Engine.QuitRequested) Stopped = true;
        }

        /// <summary>Runs frames for the given game time as fast as they go, giving the network a moment between them (tests).</summary>
        public static void Run(float seconds)
        {
            // Steps of FrameTime until the game time is reached or the game stops. For example, 1
            // second gives about 30 frames, and float rounding of t can add one more.
            for (float t = 0; t < seconds && !Stopped; t += FrameTime)
            {
                Frame(FrameTime);
                // A millisecond's sleep between frames lets other threads, such as the network's,
                // run during a fast test loop.
                System.Threading.Thread.Sleep(1);
            }
        }

        /// <summary>Runs a command and answers it; a wait command answers how long to go on before the next one.</summary>
        public static string Execute(string line, out float wait)
        {
            // Set before any return, so every path except a parsed wait, including blank lines and
            // failures, leaves wait at 0.
            wait = 0;
            // Runs of spaces collapse into single tokens. Rest rejoins path tokens with one space,
            // so "a  b" is looked up as "a b".
            string[] t = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            // A blank line answers "", which Program does not print.
            if (t.Length == 0) return "";
            // Every exception ends in the catch below as a "failed:" answer rather than stopping
            // the host. That includes an index error from a missing argument, such as "wait" alone
            // reading t[1], and a parse error.
            try
            {
                switch (t[0])
                {
                    case "scene": return SceneManager.GetActiveScene().name;
                    // Without a path, every root is printed; otherwise all remaining tokens form
                    // the path.
                    case "tree": return Tree(t.Length > 1 ? Find(Rest(t, 1)) : null);
                    case "click":
                        {
                            // Shown refuses objects hidden in the hierarchy, so only a button a
                            // player could see is pressed.
                            var button = Shown(Rest(t, 1)).GetComponent<Button>();
                            if (button == null) return "no Button on " + Rest(t, 1);
                            // A non-interactable button is refused rather than invoked.
                            // onClick.Invoke then runs its listeners directly, in this frame.
                            if (!button.interactable) return "the button is not interactable";
                            button.onClick.Invoke();
                            return "ok";
                        }
                    case "call": return Call(t);
                    case "get": return Get(t);
                    case "type":
                        {
                            // The last token is the text and the tokens between are the path, so
                            // the text cannot hold spaces. For example, "type Canvas/Name Input
                            // Bob" types "Bob" into "Canvas/Name Input".
                            var input = Shown(Rest(t, 1, t.Length - 1)).GetComponent<InputField>();
                            if (input == null) return "no InputField on " + Rest(t, 1, t.Length - 1);
                            input.text = t[t.Length - 1];
                            // Listeners on onEndEdit, such as the name input's in Scenes, run
                            // through this explicit call.
                            input.onEndEdit.Invoke(input.text);
                            return "ok";
                        }
                    // t[1] is passed through as the pointer action, and the path starts at token
                    // 2.
                    case "pointer": StandIn.Engine.Pointer(t[1], Shown(Rest(t, 2))); return "ok";
                    // The key name is parsed ignoring case, so "escape" and "Escape" give the same
                    // KeyCode. An unknown name throws into the catch.
                    case "key": StandIn.Engine.KeyDown((KeyCode)Enum.Parse(typeof(KeyCode), t[1], true)); return "ok";
                    case "pause": case "resume": StandIn.Engine.Pause(t[0] == "pause"); return "ok";
                    case "shoot":
                        // A swipe from the origin to (x, y). Both numbers are parsed with the
                        // invariant culture, so "0.5" reads the same under any locale.
                        StandIn.Engine.Swipe(Vector2.zero, new Vector2(float.Parse(t[1], CultureInfo.InvariantCulture), float.Parse(t[2], CultureInfo.InvariantCulture)));
                        return "ok";
                    case "prefs":
                        // PlayerPrefs.json is read from the data folder set by --data. When there
                        // is no such file, the answer is an empty JSON object.
                        string file = Path.Combine(StandIn.Settings.DataFolder, "PlayerPrefs.json");
                        return File.Exists(file) ? File.ReadAllText(file) : "{}";
                    // Only the out value is set. The one-argument Execute honours it by running
                    // frames, and Program holds back the next command until that much real time
                    // has passed.
                    case "wait": wait = float.Parse(t[1], CultureInfo.InvariantCulture); return "";
                    // Stopped is set here as well, so the host loop ends after this command
                    // whatever Application.Quit does.
                    case "quit": Application.Quit(); Stopped = true; return "bye";
                    default: return "unknown command " + t[0] + " (scene, tree, click, call, get, pointer, type, key, pause, resume, shoot, prefs, wait, quit)";
                }
            }
            catch (Exception e)
            {
                // Methods invoked by reflection for the call command throw a
                // TargetInvocationException wrapping the real one. Unwrapping it reports the
                // game's own message.
                if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                return "failed: " + e.Message;
            }
        }

        /// <summary>
        /// The synchronous form for tests. A wait runs that much game time in frames before
        /// returning, so the next call sees the game after it.
        /// </summary>
        public static string Execute(string line)
        {
            float wait;
            string answer = Execute(line, out wait);
            if (wait > 0) Run(wait);
            return answer;
        }

        /// <summary>
        /// Joins tokens from index from up to, but not including, index to, with single spaces. A
        /// to below 0 means the end. For example, {"type","A","B","x"} with from 1 and to 3 gives
        /// "A B".
        /// </summary>
        static string Rest(string[] t, int from, int to = -1)
        {
            return string.Join(" ", t.Skip(from).Take((to < 0 ? t.Length : to) - from));
        }

        static GameObject Find(string path)
        {
            // A null from the engine becomes an ArgumentException, which Execute answers as
            // "failed: no object <path>".
            var go = StandIn.Engine.Find(path);
            if (go == null) throw new ArgumentException("no object " + path);
            return go;
        }

        /// <summary>An object a player can press: one shown (active in the hierarchy).</summary>
        static GameObject Shown(string path)
        {
            var go = Find(path);
            // activeInHierarchy is false when the object or any parent is inactive, so a button
            // inside a hidden window is refused.
            if (!go.activeInHierarchy) throw new ArgumentException(path + " is not active");
            return go;
        }

        // "call <path> <Component>.<Method> [args]" and "get <path> <Component>.<member>": the path may hold spaces.
        static int MemberToken(string[] t)
        {
            // The search starts at token 2, because token 0 is the command and the path needs at
            // least token 1. The first token shaped like Name.Name ends the path, for example
            // "MultiplayerManager.GuestButton".
            for (int i = 2; i < t.Length; i++)
                if (System.Text.RegularExpressions.Regex.IsMatch(t[i], @"^[A-Za-z_]\w*(\.[A-Za-z_]\w*)+$")) return i;
            // When no token matches, the expected form is answered through the catch.
            throw new ArgumentException("expected <path> <Component>.<member>");
        }

        static Component ComponentOf(GameObject go, string name)
        {
            // Matching uses the short type name without namespace. When an object has several
            // components of that type, the first in component order is used.
            var c = go.GetComponents<Component>().FirstOrDefault(x => x.GetType().Name == name);
            if (c == null) throw new ArgumentException("no component " + name + " on " + go.name);
            return c;
        }

        /// <summary>
        /// Get reads through these flags, so private and static fields and properties can be read
        /// as well.
        /// </summary>
        const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
        // an editor wires public methods only
        const BindingFlags Wired = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;

        static string Call(string[] t)
        {
            int i = MemberToken(t);
            // cm[0] names the component and cm[1] the method, and any further dotted parts are not
            // used. For example, "call Canvas/Menu X.Load 2" calls X.Load with "2".
            string[] cm = t[i].Split('.');
            var c = ComponentOf(Find(Rest(t, 1, i)), cm[0]);
            // Every token after the member token is a string argument, converted later to the
            // parameter's type.
            string[] args = t.Skip(i + 1).ToArray();
            // a pointer event handler gets the event from the host, as the event system hands it on
            var m = c.GetType().GetMethods(Wired).FirstOrDefault(x => x.Name == cm[1] && x.GetParameters().Count(q => q.ParameterType != typeof(UnityEngine.EventSystems.PointerEventData)) == args.Length);
            // The first public method with that name whose count of parameters other than
            // PointerEventData equals the argument count. The failure message gives the count, so
            // a wrong argument count shows in the answer.
            if (m == null) throw new ArgumentException("no method " + cm[1] + " with " + args.Length + " arguments on " + cm[0]);
            // The string arguments are consumed in parameter order. Each PointerEventData position
            // gets a new PointerEventData(null) instead. For example, (PointerEventData e, int
            // mode) with args {"2"} is invoked with a fresh event and the int 2.
            var given = args.AsEnumerable().GetEnumerator();
            object r = m.Invoke(c, m.GetParameters().Select(q => q.ParameterType == typeof(UnityEngine.EventSystems.PointerEventData)
                ? new UnityEngine.EventSystems.PointerEventData(null) : given.MoveNext() ? Convert.ChangeType(given.Current, q.ParameterType, CultureInfo.InvariantCulture) : null).ToArray());
            // A returned IEnumerator is started as a coroutine on the component, so its body runs
            // over the following frames while the answer is "ok" at once.
            if (r is IEnumerator) ((MonoBehaviour)c).StartCoroutine((IEnumerator)r);
            // Void methods return null and answer "ok"; any other result is formatted by Show.
            return r == null || r is IEnumerator ? "ok" : Show(r);
        }

        static string Get(string[] t)
        {
            int i = MemberToken(t);
            string[] cm = t[i].Split('.');
            // Typed as object because the walk below moves from the component into plain member
            // values.
            object c = ComponentOf(Find(Rest(t, 1, i)), cm[0]);
            // a dotted path reads on through the members' members
            foreach (string name in cm.Skip(1))
            {
                // A field is looked up first, and a property only when there is no field by that
                // name. Each step reads the member on the previous value, so "get P X.a.b" reads b
                // on the value of X's a.
                var f = c.GetType().GetField(name, All);
                var p = f == null ? c.GetType().GetProperty(name, All) : null;
                if (f == null && p == null) throw new ArgumentException("no member " + name + " on " + c.GetType().Name);
                c = f != null ? f.GetValue(c) : p.GetValue(c);
            }
            return Show(c);
        }

        static string Show(object v)
        {
            // Destroyed Unity objects compare equal to null only through UnityEngine.Object's
            // operator. The cast selects that operator, so such objects show as "null" too.
            if (v == null || (v is UnityEngine.Object && (UnityEngine.Object)v == null)) return "null";
            // Strings are tested before IEnumerable, since a string is a sequence of chars and
            // would otherwise show as [a, b, c].
            if (v is string) return (string)v;
            // Elements are shown recursively, so nested lists print as [[1, 2], [3]].
            if (v is IEnumerable) return "[" + string.Join(", ", ((IEnumerable)v).Cast<object>().Select(Show)) + "]";
            // The invariant culture formats 1.5f as "1.5" whatever the machine's locale.
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        static string Tree(GameObject root)
        {
            var sb = new StringBuilder();
            // Without a root, each root the engine lists is printed in turn.
            if (root != null) Tree(root, 0, sb);
            else foreach (var go in StandIn.Engine.Roots) Tree(go, 0, sb);
            // TrimEnd drops the final line break.
            return sb.ToString().TrimEnd();
        }

        static void Tree(GameObject go, int depth, StringBuilder sb)
        {
            // Two spaces of indent per depth. "+ " or "- " shows the object's own active flag, not
            // its state in the hierarchy. For example, "  - Popup [Notification]".
            sb.Append(' ', depth * 2).Append(go.activeSelf ? "+ " : "- ").Append(go.name);
            // Transform is left out because every object carries one.
            var names = go.GetComponents<Component>().Where(c => !(c is Transform)).Select(c => c.GetType().Name).ToArray();
            if (names.Length > 0) sb.Append(" [").Append(string.Join(", ", names)).Append(']');
            var text = go.GetComponent<Text>();
            if (text != null) sb.Append(" \"").Append(text.text).Append('"');
            sb.AppendLine();
            // Children are printed depth-first, in transform order.
            foreach (Transform child in go.transform) Tree(child.gameObject, depth + 1, sb);
        }
    }
}
