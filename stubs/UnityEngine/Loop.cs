// Stands in for Unity's player loop: lifecycle messages, coroutines, Invoke, Destroy, Instantiate, scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class YieldInstruction { }
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator first;
        internal string methodName;
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal float until;
        internal int frame;
        internal bool done;
    }
    public sealed class WaitForSeconds : YieldInstruction { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        Func<bool> f;
        public WaitUntil(Func<bool> predicate) { f = predicate; }
        public override bool keepWaiting => !f();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        Func<bool> f;
        public WaitWhile(Func<bool> predicate) { f = predicate; }
        public override bool keepWaiting => f();
    }
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    internal static class Loop
    {
        internal class InvokeCall { public MonoBehaviour owner; public string method; public float at, rate; public int frame; }
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<(Object o, float t)> destroyQueue = new List<(Object, float)>();
        internal static List<Coroutine> routines = new List<Coroutine>();
        internal static List<InvokeCall> invokes = new List<InvokeCall>();
        internal static List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static List<(int index, AsyncOperation op)> pendingLoads = new List<(int, AsyncOperation)>();
        internal static Scene active;
        internal static int lastHandle, defer, mainThread;
        internal static bool makingAsset;
        static List<MonoBehaviour> deferred = new List<MonoBehaviour>();
        static Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo Method(Type t, string name)
        {
            MethodInfo m;
            if (methods.TryGetValue((t, name), out m)) return m;
            for (Type c = t; c != null && c != typeof(MonoBehaviour) && m == null; c = c.BaseType)
                m = c.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == name);
            return methods[(t, name)] = m;
        }

        internal static object Call(MonoBehaviour b, string name, object arg = null)
        {
            MethodInfo m = Method(b.GetType(), name);
            if (m == null) return null;
            var args = new object[m.GetParameters().Length];
            if (args.Length > 0) args[0] = arg;
            try { return m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        internal static void Fire(Delegate d, params object[] args)
        {
            if (d == null) return;
            foreach (Delegate h in d.GetInvocationList())
                try { h.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }

        internal static void Wake(MonoBehaviour b)
        {
            if (b.destroyed) return;
            if (!b.awoken)
            {
                if (defer > 0) { deferred.Add(b); return; }
                b.awoken = true;
                Call(b, "Awake");
            }
            if (b.enabled && !b.onEnabled && !b.destroyed && b.gameObject.activeInHierarchy) { b.onEnabled = true; Call(b, "OnEnable"); }
        }

        internal static void Sleep(MonoBehaviour b)
        {
            if (b.onEnabled) { b.onEnabled = false; Call(b, "OnDisable"); }
        }

        internal static void EndDefer()
        {
            if (--defer > 0) return;
            var list = deferred.ToArray();
            deferred.Clear();
            foreach (var b in list) if (!b.destroyed && b.gameObject.activeInHierarchy) Wake(b);
        }

        internal static void EnabledChanged(Behaviour c)
        {
            if (!(c is MonoBehaviour b)) return;
            if (!b.enabled) Sleep(b);
            else if (b.awoken && b.gameObject.activeInHierarchy) Wake(b);
        }

        internal static List<GameObject> Subtree(GameObject g)
        {
            var list = new List<GameObject> { g };
            for (int i = 0; i < list.Count; i++) list.AddRange(list[i].transform.children.Select(t => t.gameObject));
            return list;
        }

        static MonoBehaviour[] BehavioursOf(List<GameObject> gos) => gos.SelectMany(g => g.comps).OfType<MonoBehaviour>().ToArray();

        internal static void Refresh(GameObject g, bool was)
        {
            bool now = g.activeInHierarchy;
            if (was == now) return;
            foreach (var b in BehavioursOf(Subtree(g)))
            {
                if (b.destroyed) continue;
                if (now) { if (b.gameObject.activeInHierarchy) Wake(b); }
                else { Sleep(b); StopRoutines(r => r.owner == b); }
            }
        }

        internal static IEnumerable<Component> InChildren(GameObject g, Type t, bool all) =>
            Subtree(g).Where(x => all || x.activeInHierarchy).SelectMany(x => x.comps).Where(c => t.IsInstanceOfType(c) && !c.destroyed);

        internal static IEnumerable<Object> FindAll(Type t)
        {
            var gos = objects.Where(g => g.activeInHierarchy);
            return t == typeof(GameObject) ? gos : gos.SelectMany(g => g.comps).Where(c => t.IsInstanceOfType(c) && !c.destroyed);
        }

        internal static GameObject Find(string path, bool all)
        {
            bool rootOnly = path.StartsWith("/");
            path = path.TrimStart('/');
            string[] parts = path.Split('/');
            string rest = parts.Length > 1 ? path.Substring(parts[0].Length + 1) : null;
            foreach (var g in objects.ToArray())
            {
                if (g.name != parts[0] || rootOnly && g.transform.parentT != null) continue;
                Transform t = rest == null ? g.transform : g.transform.Find(rest);
                if (t != null && (all || t.gameObject.activeInHierarchy)) return t.gameObject;
            }
            return null;
        }

        internal static void DestroyNow(Object o)
        {
            if (!o) return;
            if (o is GameObject g)
            {
                var gos = Subtree(g);
                var bs = BehavioursOf(gos);
                foreach (var b in bs) Sleep(b);
                foreach (var b in bs) if (b.awoken && !b.destroyed) Call(b, "OnDestroy");
                g.transform.parentT?.children.Remove(g.transform);
                foreach (var x in gos) { objects.Remove(x); foreach (var c in x.comps) Kill(c); x.destroyed = true; }
            }
            else if (o is Transform) Debug.LogError("Destroying the transform component is not permitted.");
            else if (o is Component c)
            {
                if (c is MonoBehaviour b) { Sleep(b); if (b.awoken) Call(b, "OnDestroy"); }
                c.gameObject.comps.Remove(c);
                Kill(c);
            }
            else o.destroyed = true;
        }

        static void Kill(Component c)
        {
            if (c is MonoBehaviour b)
            {
                behaviours.Remove(b);
                StopRoutines(r => r.owner == b);
                invokes.RemoveAll(i => i.owner == b);
            }
            c.destroyed = true;
        }

        // Instantiate: a deep copy of the hierarchy; references inside it point at the copies.
        static readonly MethodInfo memberwise = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static Object Clone(Object original, Transform parent)
        {
            if (!(original is GameObject) && !(original is Component))
            {
                var o = (Object)memberwise.Invoke(original, null);
                o.id = Object.NewId();
                o.name = original.name + "(Clone)";
                return o;
            }
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            var made = new List<(Component from, Component to)>();
            defer++;
            GameObject copy;
            try
            {
                copy = CopyTree(src, map, made);
                foreach (var (from, to) in made) CopyFields(from, to, map);
                copy.name = src.name + "(Clone)";
                if (parent != null) copy.transform.SetParent(parent, false);
                foreach (var (_, to) in made) if (to is MonoBehaviour m) { behaviours.Add(m); Wake(m); }
            }
            finally { EndDefer(); }
            return original is GameObject ? copy : (Object)map[original];
        }

        static GameObject CopyTree(GameObject s, Dictionary<object, object> map, List<(Component, Component)> made)
        {
            var g = new GameObject(s.name) { tag = s.tag, layer = s.layer };
            g.activeFlag = s.activeFlag;
            map[s] = g;
            Transform st = s.transform, t = g.transform;
            if (st is RectTransform sr)
            {
                var r = RectTransform.Replace(t);
                r.anchorMin = sr.anchorMin; r.anchorMax = sr.anchorMax; r.pivot = sr.pivot; r.sizeDelta = sr.sizeDelta;
                t = r;
            }
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            map[st] = t;
            foreach (var c in s.comps.Skip(1).ToArray())
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = g;
                g.comps.Add(n);
                map[c] = n;
                made.Add((c, n));
                if (c is Behaviour b) ((Behaviour)n).enabled = b.enabled;
            }
            foreach (var child in st.children.ToArray())
            {
                var cg = CopyTree(child.gameObject, map, made);
                cg.transform.parentT = t;
                t.children.Add(cg.transform);
            }
            return g;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            bool engine = from is Component;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (f.IsPublic && !f.IsNotSerialized || f.IsDefined(typeof(SerializeField), false) || t.Assembly == typeof(Object).Assembly || !engine)
                        f.SetValue(to, Copy(f.GetValue(from), map, 0));
        }

        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            object m;
            if (v is Object o) return map.TryGetValue(o, out m) ? m : o;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || t.IsValueType || v is Delegate || depth > 8) return v;
            if (v is UnityEventBase ev) return ev.Clone(map);
            if (v is Array a)
            {
                var n = (Array)a.Clone();
                for (int i = 0; i < n.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) n.Add(Copy(e, map, depth + 1));
                return n;
            }
            // A dictionary field is shallow-copied, and an object of a class without
            // [Serializable] is shared with the original. Unity's Instantiate does not serialize
            // either of them.
            if (v is IDictionary && t.IsGenericType) return Activator.CreateInstance(t, v);
            if (t.Assembly == typeof(object).Assembly || !t.IsDefined(typeof(SerializableAttribute), false)) return v;
            var c = memberwise.Invoke(v, null);
            CopyFields(v, c, map);
            return c;
        }

        // Coroutines
        internal static Coroutine StartRoutine(MonoBehaviour b, IEnumerator e, string name)
        {
            if (e == null) throw new NullReferenceException("routine is null");
            if (!b.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = b, first = e, methodName = name };
            c.stack.Push(e);
            routines.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            try
            {
                while (!c.done)
                {
                    IEnumerator top = c.stack.Peek();
                    if (!top.MoveNext())
                    {
                        c.stack.Pop();
                        if (c.stack.Count == 0) c.done = true;
                        continue;
                    }
                    object y = top.Current;
                    if (y is IEnumerator n && !(y is CustomYieldInstruction)) { c.stack.Push(n); continue; }
                    c.wait = y;
                    c.frame = Time.frameCount;
                    c.until = y is WaitForSeconds w ? Time.time + w.seconds : 0;
                    return;
                }
            }
            catch (Exception e) { c.done = true; Debug.LogException(e); }
            routines.Remove(c);
        }

        static bool Ready(Coroutine c, bool endOfFrame)
        {
            object y = c.wait;
            if (y is WaitForEndOfFrame) return endOfFrame;
            if (endOfFrame || Time.frameCount <= c.frame) return false;
            if (y is WaitForSeconds) return Time.time >= c.until;
            if (y is CustomYieldInstruction cy) return !cy.keepWaiting;
            if (y is AsyncOperation a) return a.isDone;
            if (y is Coroutine o) return o.done;
            return true;
        }

        static void RunRoutines(bool endOfFrame)
        {
            foreach (var c in routines.ToArray())
            {
                bool go;
                try { go = !c.done && Ready(c, endOfFrame); }
                catch (Exception e) { Debug.LogException(e); StopRoutines(r => r == c); continue; }
                if (go) Step(c);
            }
        }

        internal static void StopRoutines(Predicate<Coroutine> which)
        {
            foreach (var c in routines.Where(r => which(r)).ToArray()) c.done = true;
            routines.RemoveAll(r => r.done);
        }

        static void RunInvokes()
        {
            foreach (var i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.at || Time.frameCount <= i.frame) continue;
                if (i.rate > 0) i.at += i.rate; else invokes.Remove(i);
                Call(i.owner, i.method);
            }
        }

        static void Each(string message)
        {
            foreach (var b in behaviours.ToArray()) if (b.started && b.onEnabled && !b.destroyed) Call(b, message);
        }

        internal static void Broadcast(string message, object arg)
        {
            foreach (var b in behaviours.ToArray()) if (b.awoken && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, message, arg);
        }

        // Scenes
        internal static Scene SceneOf(int handle) => handle == active.handle ? active : new Scene(handle, -1);

        internal static void LoadNow(int index)
        {
            Scene old = active;
            foreach (var g in objects.ToArray()) if (g.transform.parentT == null && g.sceneHandle == old.handle) DestroyNow(g);
            if (old.IsValid()) SceneManager.Fire(0, old);
            active = new Scene(++lastHandle, index);
            defer++;
            try { scenes[index].build(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { EndDefer(); }
            SceneManager.Fire(1, old, active);
            SceneManager.Fire(2, active, LoadSceneMode.Single);
            foreach (var b in behaviours.ToArray()) if (b.onEnabled) Call(b, "OnLevelWasLoaded", index);
        }

        internal static void Frame(float dt)
        {
            mainThread = Environment.CurrentManagedThreadId;
            try { StandIn.MainThread.RunPending(); }
            catch (Exception e) { Debug.LogException(e); }
            Time.Advance(dt);
            Input.BeginFrame();
            for (int n = pendingLoads.Count; n > 0 && pendingLoads.Count > 0; n--)
            {
                var (index, op) = pendingLoads[0];
                if (op != null && !op.allowSceneActivation) { op.progress = 0.9f; break; }
                pendingLoads.RemoveAt(0);
                // A queued load completes in a single frame, so an AsyncOperation with
                // allowSceneActivation true is done on the first frame after the request.
                LoadNow(index);
                if (op != null) { op.progress = 1; op.isDone = true; }
            }
            // the clips step before Start: an animator's default state is set when the scene is
            Clips.Step();
            foreach (var b in behaviours.ToArray())
                if (b.onEnabled && !b.started && !b.destroyed)
                {
                    b.started = true;
                    if (Call(b, "Start") is IEnumerator e && b.gameObject.activeInHierarchy) StartRoutine(b, e, null);
                }
            // Resumes routines before Update, whereas Unity resumes a yield of null after all
            // Update calls.
            RunRoutines(false);
            RunInvokes();
            Each("Update");
            Each("LateUpdate");
            // Called exactly once per frame, after LateUpdate, while Unity runs FixedUpdate zero
            // or more times per frame at the fixed step, before Update.
            Each("FixedUpdate");
            // Called once per frame, whereas Unity calls OnGUI once for each GUI event, often
            // several times a frame.
            Each("OnGUI");
            RunRoutines(true);
            var due = destroyQueue.Where(x => x.t <= Time.time).ToList();
            destroyQueue.RemoveAll(x => x.t <= Time.time);
            foreach (var x in due) DestroyNow(x.o);
            Input.EndFrame();
        }

        internal static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.transform.parentT == null) DestroyNow(g);
            objects.Clear(); behaviours.Clear(); routines.Clear(); invokes.Clear(); destroyQueue.Clear();
            deferred.Clear(); pendingLoads.Clear(); scenes.Clear();
            defer = 0; active = default;
            SceneManager.ClearEvents();
            Time.Reset(); Input.Reset(); Application.Reset(); PlayerPrefs.Reset(); Social.reported.Clear(); Clips.Reset();
        }
    }
}
