// Stands in for Unity's assets and scene components: audio, animation, sprites, textures, materials, renderers, physics bodies, cameras, canvases.
// A playing clip raises its events and sets the m_IsActive curves it holds; nothing else of animation is computed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip lasts one second unless the value is set from inside the assembly; a Unity
        /// clip's length comes from its audio data.
        /// </summary>
        public float length { get; internal set; } = 1;
    }

    public class AudioSource : Behaviour
    {
        float started;
        bool playing;
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public List<AudioClip> played = new List<AudioClip>();
        public List<float> pitches = new List<float>();
        /// <summary>
        /// A clip counts as playing for its length in game time whatever the pitch, so a one-second
        /// clip at pitch 2 still counts as playing for one second; in Unity pitch changes how fast
        /// playback runs.
        /// </summary>
        public bool isPlaying => playing && clip != null && Time.time < started + clip.length;
        public void Play() { playing = true; started = Time.time; Record(clip); }
        public void PlayOneShot(AudioClip c) => Record(c);
        // each sound played, with the pitch it was played at
        void Record(AudioClip c) { played.Add(c); pitches.Add(pitch); }
        public void Stop() => playing = false;
    }

    public struct AnimatorStateInfo
    {
        internal string name;
        internal float start, speed;
        public bool IsName(string n) => n == name || n == "Base Layer." + name;
        /// <summary>
        /// Elapsed time multiplied by speed, not divided by the clip length as in Unity, so the two
        /// agree only for one-second clips: 0.5 s into a two-second clip gives 0.5 here and 0.25 in
        /// Unity.
        /// </summary>
        public float normalizedTime => (Time.time - start) * speed;
    }

    public class Animator : Behaviour
    {
        public Dictionary<string, object> parameters = new Dictionary<string, object>();
        public HashSet<string> triggers = new HashSet<string>();
        public List<string> played = new List<string>();
        public float speed = 1;
        AnimatorStateInfo state;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
        public void SetInteger(string name, int value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public void SetTrigger(string name) => triggers.Add(name);
        public void ResetTrigger(string name) => triggers.Remove(name);
        /// <summary>
        /// layer is ignored here, while Unity plays the state on the given layer.
        /// </summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = 0)
        {
            played.Add(stateName);
            state = new AnimatorStateInfo { name = stateName, start = Time.time - normalizedTime / Math.Max(speed, 1e-6f), speed = speed };
            var s = StateMachine?.states.FirstOrDefault(x => x.name == stateName);
            if (s != null) Clips.Play(this, (AnimationClip)s.motion);
        }
        /// <summary>
        /// layerIndex is ignored and the state last passed to Play comes back; Unity reports the
        /// current state of the given layer.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => state;
        RuntimeAnimatorController controller;
        public RuntimeAnimatorController runtimeAnimatorController { get => controller; set { controller = value; Clips.animators.Add(this); } }
        UnityEditor.Animations.AnimatorStateMachine StateMachine => (controller as UnityEditor.Animations.AnimatorController)?.layers[0].stateMachine;

        // the default state first, then the state whose bool or trigger conditions hold; a transition taken uses up its triggers
        internal void Step()
        {
            var sm = StateMachine;
            if (sm == null || !isActiveAndEnabled) return;
            if (state.name == null && sm.defaultState != null) Play(sm.defaultState.name);
            var t = sm.anyStateTransitions.FirstOrDefault(x => x.destinationState.name != state.name && x.conditions.All(c => (GetBool(c.parameter) || triggers.Contains(c.parameter)) == (c.mode == UnityEditor.Animations.AnimatorConditionMode.If)));
            if (t == null) return;
            triggers.ExceptWith(t.conditions.Select(c => c.parameter));
            Play(t.destinationState.name);
        }
    }

    public class RuntimeAnimatorController : Object { }
    public class Motion : Object { }

    public sealed class AnimationEvent
    {
        public string functionName, stringParameter;
        public float time;
        public int intParameter;
        public Object objectReferenceParameter;
    }

    public class AnimationClip : Motion
    {
        public float length = 1;
        internal List<AnimationEvent> eventList = new List<AnimationEvent>();
        internal List<(string path, string property, AnimationCurve curve)> curves = new List<(string, string, AnimationCurve)>();
        public void AddEvent(AnimationEvent evt) => eventList.Add(evt);
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) => curves.Add((relativePath, propertyName, curve));
    }

    // The clips playing now: each frame a clip raises the events it has passed on the animated object's scripts and sets its children's m_IsActive.
    internal static class Clips
    {
        class Run { public Behaviour owner; public AnimationClip clip; public float start, last = -1; }
        static List<Run> runs = new List<Run>();
        internal static HashSet<Animator> animators = new HashSet<Animator>();

        internal static void Play(Behaviour owner, AnimationClip clip)
        {
            runs.RemoveAll(r => r.owner == owner);
            if (clip != null && owner.isActiveAndEnabled) runs.Add(new Run { owner = owner, clip = clip, start = Time.time });
        }

        internal static void Stop(Behaviour owner) => runs.RemoveAll(r => r.owner == owner);

        internal static void Step()
        {
            animators.RemoveWhere(a => a.destroyed);
            foreach (var a in animators.ToArray()) a.Step();
            foreach (var r in runs.ToArray())
            {
                if (!runs.Contains(r)) continue;
                if (r.owner.destroyed) { runs.Remove(r); continue; }
                float t = Math.Min(Time.time - r.start, r.clip.length);
                GameObject g = r.owner.gameObject;
                foreach (var c in r.clip.curves.Where(c => c.property == "m_IsActive"))
                    (c.path == "" ? g.transform : g.transform.Find(c.path))?.gameObject.SetActive(c.curve.Evaluate(t) > 0.5f);
                foreach (var e in r.clip.eventList.Where(e => e.time > r.last && e.time <= t).OrderBy(e => e.time).ToArray())
                {
                    if (!runs.Contains(r)) break;
                    Raise(g, e);
                }
                r.last = t;
                if (t >= r.clip.length) runs.Remove(r);
            }
        }

        static void Raise(GameObject g, AnimationEvent e)
        {
            foreach (var b in g.GetComponents<MonoBehaviour>())
            {
                var m = Loop.Method(b.GetType(), e.functionName);
                if (m == null) continue;
                Type p = m.GetParameters().Select(x => x.ParameterType).FirstOrDefault();
                Loop.Call(b, e.functionName, p == typeof(int) ? e.intParameter : p == typeof(string) ? e.stringParameter : (object)e.objectReferenceParameter);
            }
        }

        internal static void Reset() { runs.Clear(); animators.Clear(); }
    }

    public class AnimationState
    {
        public string name;
        public AnimationClip clip;
        public float speed = 1;
    }

    public class Animation : Behaviour
    {
        public AnimationClip clip;
        public List<string> played = new List<string>();
        Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        string current;
        float started;
        public AnimationState this[string name] => states.TryGetValue(name, out var s) ? s : null;
        /// <summary>
        /// An unknown name makes and stores an empty clip under that name, where Unity's GetClip
        /// returns null; likewise Play(name) always returns true here, while Unity's returns false
        /// for a state that does not exist.
        /// </summary>
        public AnimationClip GetClip(string name)
        {
            if (!states.ContainsKey(name)) states[name] = new AnimationState { name = name, clip = new AnimationClip { name = name } };
            return states[name].clip;
        }
        public void AddClip(AnimationClip clip, string newName) => states[newName] = new AnimationState { name = newName, clip = clip };
        public bool Play()
        {
            if (clip == null) return false;
            if (this[clip.name] == null) AddClip(clip, clip.name);
            return Play(clip.name);
        }
        public bool Play(string name)
        {
            Clips.Play(this, GetClip(name));
            played.Add(name);
            current = name;
            started = Time.time;
            return true;
        }
        public bool isPlaying => current != null && Time.time < started + states[current].clip.length / Math.Max(states[current].speed, 1e-6f);
        public bool IsPlaying(string name) => isPlaying && current == name;
        public void Stop() { current = null; Clips.Stop(this); }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public static AnimationCurve Linear(float t0, float v0, float t1, float v1) => new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1));
        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (t <= keys[i].time) return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, t));
            return keys[keys.Length - 1].value;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        /// <summary>
        /// No pixels are decoded; only the width and height are read from the header bytes, and
        /// data that yields no size leaves the texture 8 by 8 and returns false, whereas Unity
        /// decodes the image itself.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            int w = 0, h = 0;
            if (data != null && data.Length > 24 && data[0] == 0x89 && data[1] == 'P')
            {
                w = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                h = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            else if (data != null && data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
                for (int i = 2; i + 9 < data.Length && data[i] == 0xFF; i += 2 + (data[i + 2] << 8 | data[i + 3]))
                    if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3) { h = data[i + 5] << 8 | data[i + 6]; w = data[i + 7] << 8 | data[i + 8]; break; }
            bool ok = w > 0 && h > 0;
            width = ok ? w : 8; height = ok ? h : 8;
            return ok;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// pivot is ignored; a Unity sprite keeps its pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect, name = texture?.name ?? "" };
    }

    public class Material : Object
    {
        public Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        public Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>(), scales = new Dictionary<string, Vector2>();
        public Texture mainTexture { get => textures.TryGetValue("_MainTex", out var t) ? t : null; set => SetTexture("_MainTex", value); }
        public void SetTexture(string name, Texture value) => textures[name] = value;
        public void SetTextureOffset(string name, Vector2 value) => offsets[name] = value;
        public void SetTextureScale(string name, Vector2 value) => scales[name] = value;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        /// <summary>
        /// The same array is handed out on every access, while Unity's materials getter returns a
        /// new array of instanced copies.
        /// </summary>
        public Material[] materials = { new Material() };
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// No physics runs here: velocity and useGravity are only stored and never move the object.
        /// </summary>
        public Vector3 velocity;
        public bool isKinematic, useGravity = true;
    }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
    }

    public class Camera : Behaviour { }

    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true;
    }
}

// The editor's API for an animator controller, as a scene builder makes one: states holding clips, entered from any state when their bool or trigger conditions hold.
namespace UnityEditor.Animations
{
    public enum AnimatorConditionMode { If = 1 }

    public class AnimatorState
    {
        public string name;
        public UnityEngine.Motion motion;
    }

    public class AnimatorStateTransition
    {
        public AnimatorState destinationState;
        internal List<(AnimatorConditionMode mode, string parameter)> conditions = new List<(AnimatorConditionMode, string)>();
        public void AddCondition(AnimatorConditionMode mode, float threshold, string parameter) => conditions.Add((mode, parameter));
    }

    public class AnimatorStateMachine
    {
        public AnimatorState defaultState;
        internal List<AnimatorState> states = new List<AnimatorState>();
        internal List<AnimatorStateTransition> anyStateTransitions = new List<AnimatorStateTransition>();
        public AnimatorStateTransition AddAnyStateTransition(AnimatorState destinationState)
        {
            var t = new AnimatorStateTransition { destinationState = destinationState };
            anyStateTransitions.Add(t);
            return t;
        }
    }

    public class AnimatorControllerLayer
    {
        public AnimatorStateMachine stateMachine = new AnimatorStateMachine();
    }

    public class AnimatorController : UnityEngine.RuntimeAnimatorController
    {
        public AnimatorControllerLayer[] layers = { new AnimatorControllerLayer() };
        /// <summary>A state named after the motion in the first layer; the first state made is the default one.</summary>
        public AnimatorState AddMotion(UnityEngine.Motion motion)
        {
            var sm = layers[0].stateMachine;
            var s = new AnimatorState { name = motion.name, motion = motion };
            sm.states.Add(s);
            if (sm.defaultState == null) sm.defaultState = s;
            return s;
        }
    }
}
