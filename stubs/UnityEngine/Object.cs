// Stands in for Unity's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = NewId();
        internal static int NewId() => ++nextId;
        internal bool destroyed;
        string objName = "";
        public virtual string name { get => objName; set => objName = value; }
        static bool Dead(Object o) => (object)o == null || o.destroyed;
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : !Dead(b) && ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);
        public override bool Equals(object o) => o is Object u ? this == u : o == null && destroyed;
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object o) => Destroy(o, 0);
        public static void Destroy(Object o, float t) { if (o) Loop.destroyQueue.Add((o, Time.time + t)); }
        public static void DestroyImmediate(Object o) => Loop.DestroyNow(o);
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject g = o as GameObject ?? (o as Component)?.gameObject;
            // Unity keeps only root objects and warns for a child, but this stub marks the whole
            // root of a child's hierarchy as kept by setting its scene handle to -1.
            if (g) g.transform.root.gameObject.sceneHandle = -1;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Loop.Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Loop.Clone(original, parent);
        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type t) => Loop.FindAll(t).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => Loop.FindAll(typeof(T)).Cast<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal List<Component> comps = new List<Component>();
        internal bool activeFlag = true, asset;
        internal int sceneHandle;
        /// <summary>
        /// This stub accepts any string as a tag, whereas Unity throws when assigned a tag not
        /// defined in the project.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public GameObject() : this("New Game Object") { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            comps.Add(new Transform { gameObject = this });
            sceneHandle = Loop.active.handle;
            if (Loop.makingAsset) asset = true; else Loop.objects.Add(this);
            foreach (Type t in components) AddComponent(t);
        }
        public Transform transform => (Transform)comps[0];
        public GameObject gameObject => this;
        public bool activeSelf => activeFlag;
        public bool activeInHierarchy => activeFlag && (transform.parentT == null || transform.parentT.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (activeFlag == value) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            Loop.Refresh(this, was);
        }
        public bool CompareTag(string t) => tag == t;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type t)
        {
            foreach (RequireComponent r in t.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
            // Asking for a Transform returns the existing one here, whereas Unity refuses to add a
            // second Transform and gives null.
            if (t == typeof(Transform)) return transform;
            if (t == typeof(RectTransform)) return transform as RectTransform ?? RectTransform.Replace(transform);
            var c = (Component)Activator.CreateInstance(t, true);
            c.gameObject = this;
            comps.Add(c);
            if (c is MonoBehaviour m && !asset) { Loop.behaviours.Add(m); if (activeInHierarchy) Loop.Wake(m); }
            return c;
        }
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type t) => comps.FirstOrDefault(c => t.IsInstanceOfType(c) && !c.destroyed);
        public T[] GetComponents<T>() => comps.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Loop.InChildren(this, typeof(T), includeInactive).Cast<T>().ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInParent<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            for (Transform t = transform; t != null; t = t.parentT)
                if (includeInactive || t.gameObject.activeInHierarchy) list.AddRange(t.gameObject.GetComponents<T>());
            return list.ToArray();
        }
        public static GameObject Find(string path) => Loop.Find(path, false);
        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);
        public static GameObject FindGameObjectWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        /// <summary>
        /// This stub returns an empty array for a tag that is not defined, whereas Unity throws.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) => Loop.objects.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string t) => gameObject.tag == t;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>(bool includeInactive = false) => gameObject.GetComponentsInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        bool en = true;
        public bool enabled { get => en; set { if (en == value) return; en = value; Loop.EnabledChanged(this); } }
        public bool isActiveAndEnabled => en && gameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started, onEnabled;
        public Coroutine StartCoroutine(IEnumerator routine) => Loop.StartRoutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName, object value = null)
        {
            var r = Loop.Call(this, methodName, value) as IEnumerator;
            return r == null ? null : Loop.StartRoutine(this, r, methodName);
        }
        public void StopCoroutine(IEnumerator routine) => Loop.StopRoutines(c => c.owner == this && c.first == routine);
        public void StopCoroutine(Coroutine routine) => Loop.StopRoutines(c => c == routine);
        public void StopCoroutine(string methodName) => Loop.StopRoutines(c => c.owner == this && c.methodName == methodName);
        public void StopAllCoroutines() => Loop.StopRoutines(c => c.owner == this);
        public void Invoke(string methodName, float time) => Loop.invokes.Add(new Loop.InvokeCall { owner = this, method = methodName, at = Time.time + time, frame = Time.frameCount });
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Loop.invokes.Add(new Loop.InvokeCall { owner = this, method = methodName, at = Time.time + time, rate = repeatRate, frame = Time.frameCount });
        public void CancelInvoke() => Loop.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => Loop.invokes.RemoveAll(i => i.owner == this && i.method == methodName);
        public bool IsInvoking() => Loop.invokes.Any(i => i.owner == this);
        public bool IsInvoking(string methodName) => Loop.invokes.Any(i => i.owner == this && i.method == methodName);
        public static void print(object message) => Debug.Log(message);
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform parentT;
        internal List<Transform> children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => parentT; set => SetParent(value); }
        public Transform root => parentT == null ? this : parentT.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentT)) return;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            bool was = gameObject.activeInHierarchy;
            parentT?.children.Remove(this);
            parentT = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = wp; rotation = wr;
                localScale = p == null ? ws : Div(ws, p.lossyScale);
            }
            Loop.Refresh(gameObject, was);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        static Vector3 Div(Vector3 a, Vector3 b) => new Vector3(Div(a.x, b.x), Div(a.y, b.y), Div(a.z, b.z));
        public Vector3 position
        {
            get => parentT == null ? localPosition : parentT.rotation * Vector3.Scale(parentT.lossyScale, localPosition) + parentT.position;
            set => localPosition = parentT == null ? value : Div(Quaternion.Inverse(parentT.rotation) * (value - parentT.position), parentT.lossyScale);
        }
        public Quaternion rotation
        {
            get => parentT == null ? localRotation : parentT.rotation * localRotation;
            set => localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value;
        }
        public Vector3 lossyScale => parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale);
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public void Rotate(Vector3 axis, float angle) => localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        public void Translate(float x, float y, float z) => position += rotation * new Vector3(x, y, z);
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }
        public int GetSiblingIndex() => parentT == null ? Loop.objects.Where(g => g.transform.parentT == null).ToList().IndexOf(gameObject) : parentT.children.IndexOf(this);
        /// <summary>
        /// Root objects keep their place here, whereas Unity moves a root object to the top of its
        /// scene's root list.
        /// </summary>
        public void SetAsFirstSibling() { if (parentT == null) return; parentT.children.Remove(this); parentT.children.Insert(0, this); }
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);
        /// <summary>
        /// Unity measures anchoredPosition from the anchor reference point, but this stub makes it
        /// the same as localPosition and ignores the anchors and the parent's rect.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { Vector2 d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public Rect rect
        {
            get
            {
                Vector2 s = sizeDelta;
                if (parentT is RectTransform p) s += Vector2.Scale(p.rect.size, anchorMax - anchorMin);
                return new Rect(-pivot.x * s.x, -pivot.y * s.y, s.x, s.y);
            }
        }
        internal static RectTransform Replace(Transform old)
        {
            var rt = new RectTransform { gameObject = old.gameObject, parentT = old.parentT, children = old.children, localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
            foreach (var c in rt.children) c.parentT = rt;
            if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = rt;
            old.gameObject.comps[0] = rt;
            old.destroyed = true;
            return rt;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// This stub holds only one required type, whereas Unity's attribute also has constructors
        /// that take two or three types.
        /// </summary>
        public RequireComponent(Type type) { m_Type0 = type; }
    }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}
