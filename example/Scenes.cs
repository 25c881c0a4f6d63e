// The scene builders: what the Unity editor's scenes hold, made in code. Each builder creates the objects with the names,
// paths and tags the scripts look up, adds the game's components and sets their inspector references; Wire makes a blank
// child (or asset) for each engine-type reference left unset, and Link points each game-component reference at the
// scene's component of that type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using ExitGames.UtilityScripts;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// The scene Host.Boot loads first; Register gives it BuildSplash.
        /// </summary>
        public const string Splash = "Splash";

        /// <summary>
        /// Each name gets a builder run by Scene when the engine loads that scene.
        /// </summary>
        public static void Register()
        {
            Scene(Splash, BuildSplash);
            Scene("GDPR", BuildGdpr);
            Scene("InitScene", BuildInit);
            Scene("Home", BuildHome);
            Scene("Level1", BuildLevel);
            Scene("MultiPlayerScene", BuildMatch);
            Scene("MainMenu", BuildMainMenu);
        }

        static void BuildSplash()
        {
            // The splash loader is given a 1 s wait and the scene name "InitScene", which Register
            // also gives a builder.
            Add<MidevanSpalshSceneLoader>("SplashLoader", s => { s.TimeToWait = 1f; s.MainScene = "InitScene"; });
            Add<Text>("Canvas/Logo");
        }

        static void BuildGdpr()
        {
            Add<Text>("Canvas/Message").text = "We use your data to run the game, its ads and its online play. Accept to go on.";
            var screen = Add<GDPRScreen>("Canvas");
            Btn("Canvas/Accept", screen.Accept);
        }

        static void BuildInit()
        {
            var loading = Add<Text>("Canvas/LoadingText");
            // The tag goes on the same object the GameInitializer is added to next, since Obj
            // returns one object per path.
            Obj("Initializer").tag = "gameinit";
            Add<GameInitializer>("Initializer", g => g.loadingText = loading);
            // ServerUrl ends with a slash (Program adds one), so this gives the server URL
            // followed by "db/".
            Add<DataBaseManager>("DataBaseManager", d => { d.server_url = StandIn.Settings.ServerUrl + "db/"; d.folder = ""; });
            // The view id is set explicitly here; the main menu's PhotonView uses 3.
            Add<PhotonView>("DataBaseManager", v => v.viewID = 2);
            Add<PhotonConnection>("DataBaseManager");
            Add<FacebookManager>("FacebookManager");
            Add<PlayFabHandler>("PlayFabHandler", p => p.titleId = "STANDIN");
            Add<MacroAdsManager>("MacroAdsManager", m => m.interstitialOnStart = true);
            Add<TapjoyUnity.Internal.TapjoyUnityInit>("MacroAdsManager");
            Add<GPGSManager>("GPGSManager");
        }

        static void BuildMainMenu()
        {
            string mp = "MultiplayerPanel";
            Add<EventSystem>("EventSystem");
            Add<Canvas>("Canvas");
            Add<TopPannelInfo>("Canvas/TopPannel");
            Add<SFX>("SFX");
            // The popup starts hidden, with its message text as a child.
            Add<Notification>("Notification", n => { n.notification = Obj("Notification/Popup", false); n.notificationText = Add<Text>("Notification/Popup/Message"); });
            Add<PhotonView>(mp, v => v.viewID = 3);
            // These panels are made inactive first. Obj only applies its active flag when it
            // creates an object, so later calls on these paths get them inactive.
            foreach (var n in new[] { "loginScreen", "modesScreen", "playerPanel", "matchingPanel", "profilePanel", "friendListPanel", "friendProfilePanel", "errorPanel" }) Obj(mp + "/" + n, false);
            var fr = Friends(mp + "/friendListPanel", f => { f.friendProfile = Obj(mp + "/friendProfilePanel"); f.statsObject = Obj(mp + "/friendProfilePanel/Stats", false); });
            // Declared before Add so the click lambdas can capture it. They only run on a click,
            // after Add has assigned it.
            MultiplayerManager m = null;
            m = Add<MultiplayerManager>(mp, x =>
            {
                Btn(mp + "/mainScreen/Online", () => m.MultiplayerButton());
                Btn(mp + "/loginScreen/Guest", () => m.GuestButton());
                Btn(mp + "/loginScreen/Facebook", () => m.FacebookButton());
                for (int i = 0; i < 3; i++)
                {
                    // Copied per iteration because a captured loop variable is shared, and every
                    // button would then get 3.
                    int mode = i;
                    Btn(mp + "/modesScreen/Mode (" + i + ")", () => m.ModeSelected(mode));
                }
                // Back and LogOut start hidden.
                x.backButton = Btn(mp + "/Back", () => m.BackButton(), false).gameObject;
                x.logOutButton = Btn(mp + "/LogOut", () => m.LogOutButton(), false).gameObject;
                x.cancelMatchingButton = Btn(mp + "/matchingPanel/Cancel", () => m.CancelButton()).gameObject;
                Btn(mp + "/errorPanel/Ok", () => m.OkButton());
                x.friendViewButton = Btn(mp + "/Friends", () => m.ShowFriends()).gameObject;
                Btn(mp + "/playerPanel/Profile", () => m.ProfileViewButton());
                Btn(mp + "/playerPanel/Store", () => m.StoreViewButton());
                x.appInvite = Btn(mp + "/friendListPanel/Invite", () => m.AppInvite()).gameObject;
                x.nameInput = Add<InputField>(mp + "/profilePanel/NameInput");
                // This listener runs when Host's type command raises onEndEdit on the name input.
                x.nameInput.onEndEdit.AddListener(_ => m.CheckInputText());
                Btn(mp + "/profilePanel/EditName", () => m.EditNameButton());
                x.frUI = fr;
            });
            // Read after Add returns, so it holds whatever the set lambda or Wire left in
            // MultiplayerManager's oppPic.
            Add<ProfilePicMatchAnimator>(mp, p => p.oppPic = m.oppPic);
            Add<PlayerPanel>(mp + "/profilePanel");
        }

        /// <summary>FriendUI on "UIScripts" with the friend list in the given window, its panel prefabs and the challenge notification.</summary>
        static FriendUI Friends(string list, Action<FriendUI> set = null)
        {
            // An inactive root named "Prefabs". InPrefab keys on that root name, so Link neither
            // fills components under it nor points other components at them.
            Obj("Prefabs", false);
            var panel = Add<FriendPanel>("Prefabs/FriendPanel", p => p.buttonImage = Add<Image>("Prefabs/FriendPanel/Button"));
            // The Image Add made for buttonImage is reused, because Add only adds an Image to a
            // Selectable's object when none is there.
            Add<Button>("Prefabs/FriendPanel/Button");
            Add<ButtonInsideScrollList>("Prefabs/FriendPanel/Button");
            // Clicking anywhere on the panel calls the panel's own ShowFriend.
            Add<Button>("Prefabs/FriendPanel").onClick.AddListener(panel.ShowFriend);
            Btn("Prefabs/ViewMore");
            Add<ScrollRect>(list + "/Scroll");
            Add<Reordenator>(list + "/Scroll/Content");
            Obj(list + "/Loading", false);
            Add<Image>(list + "/Loading/Spinner");
            Obj("Canvas/FriendNotification", false);
            Add<Text>("Canvas/FriendNotification/Message");
            Btn("Canvas/FriendNotification/Open");
            return Add<FriendUI>("UIScripts", f =>
            {
                f.scrollParent = Add<RectTransform>(list + "/Scroll/Content");
                f.friendPanelPrefab = Obj("Prefabs/FriendPanel");
                f.viewMorePrefab = Obj("Prefabs/ViewMore");
                f.loading = Obj(list + "/Loading");
                f.friendNotif = Obj("Canvas/FriendNotification");
                f.friendListWindow = Obj(list);
                // The caller's set runs last, so it can override any of the references above.
                set?.Invoke(f);
            });
        }

        // ---- helpers ----

        static Dictionary<string, GameObject> made;
        /// <summary>
        /// The current scene's game components, in the order they were added. Link walks this list,
        /// so the first one added wins a lookup.
        /// </summary>
        static List<Component> comps;

        static void Scene(string name, Action build)
        {
            // made and comps are rebuilt each time the scene loads, so paths never resolve to
            // objects from an earlier load. Link runs only after the whole build, once every
            // component exists.
            StandIn.Engine.RegisterScene(name, () =>
            {
                made = new Dictionary<string, GameObject>();
                comps = new List<Component>();
                build();
                Link();
            });
        }

        /// <summary>The object at a path of this scene, made (with its parents) when missing.</summary>
        static GameObject Obj(string path, bool active = true)
        {
            GameObject g;
            // A cached path is returned as it is, so the first call for a path decides its active
            // state.
            if (made.TryGetValue(path, out g)) return g;
            int i = path.LastIndexOf('/');
            string name = path.Substring(i + 1);
            // The parent path is made first, recursively and always active. For example,
            // "Canvas/TopPannel/CoinsText" makes Canvas, then Canvas/TopPannel. A child that
            // already has this name, such as one Make created, is reused.
            Transform parent = i < 0 ? null : Obj(path.Substring(0, i)).transform, old = parent == null ? null : parent.Find(name);
            if (old != null) return made[path] = old.gameObject;
            g = new GameObject(name);
            // worldPositionStays false keeps the new object's local values under its parent.
            if (parent != null) g.transform.SetParent(parent, false);
            if (!active) g.SetActive(false);
            return made[path] = g;
        }

        /// <summary>Adds a component at a path; set runs first (what the inspector holds), then Wire fills what is left.</summary>
        static T Add<T>(string path, Action<T> set = null, bool active = true) where T : Component
        {
            var g = Obj(path, active);
            // A Selectable gets an Image first when its object has none. That Image is the graphic
            // Make and Btn give their buttons and toggles.
            if (typeof(Selectable).IsAssignableFrom(typeof(T)) && g.GetComponent<Image>() == null) g.AddComponent<Image>();
            // The Transform is returned as it is, and an engine component already present is
            // reused: two Add<Image> calls on one path give the same Image. A game component is
            // always added anew.
            var c = typeof(T) == typeof(Transform) ? (T)(Component)g.transform : IsEngine(typeof(T)) && g.GetComponent<T>() != null ? g.GetComponent<T>() : g.AddComponent<T>();
            // set runs before Wire, and Wire only fills fields that are still null or empty, so
            // values set here are kept.
            set?.Invoke(c);
            // Only game components are wired and listed for Link; engine components are left as
            // the caller set them.
            if (IsGame(typeof(T)))
            {
                Wire(c, g);
                comps.Add(c);
            }
            return c;
        }

        static T[] Many<T>(string path, int n, Action<T, int> set = null, bool active = true) where T : Component
        {
            // Makes n components at "path (0)" to "path (n-1)", and set receives each index. For
            // example, Star with 3 gives Star (0), Star (1) and Star (2).
            return Enumerable.Range(0, n).Select(i => Add<T>(path + " (" + i + ")", c => set?.Invoke(c, i), active)).ToArray();
        }

        /// <summary>A button the editor wired to the given call.</summary>
        static Button Btn(string path, UnityAction click = null, bool active = true)
        {
            var b = Add<Button>(path, null, active);
            // The label is the last path segment, so "Canvas/ExitWindow/Yes" shows "Yes".
            Add<Text>(path + "/Text").text = path.Substring(path.LastIndexOf('/') + 1);
            if (click != null) b.onClick.AddListener(click);
            return b;
        }

        /// <summary>A clip as the editor makes one: children shown or hidden for its length (m_IsActive) and events (function, int parameter, time).</summary>
        static AnimationClip Clip(string name, float length, (string path, bool on)[] shows, params (string function, int arg, float time)[] events)
        {
            var c = new AnimationClip { name = name, length = length };
            // Each show is a constant curve over the clip's length on the child's m_IsActive: 1
            // keeps it shown, 0 hidden. A null shows array adds no curves.
            foreach (var (path, on) in shows ?? new (string, bool)[0]) c.SetCurve(path, typeof(GameObject), "m_IsActive", AnimationCurve.Constant(0, length, on ? 1 : 0));
            // Each event calls its function at its time with its int parameter.
            foreach (var (function, arg, time) in events) c.AddEvent(new AnimationEvent { functionName = function, intParameter = arg, time = time });
            return c;
        }

        /// <summary>
        /// Loads from Resources by the given name. When nothing is found, Make's null result leaves
        /// the field unset.
        /// </summary>
        static T Asset<T>(string name) where T : Object => Resources.Load<T>(name);

        /// <summary>
        /// Engine components are those in a UnityEngine namespace or TMPro. For example,
        /// UnityEngine.UI.Button counts as engine, while components in other namespaces are game
        /// components.
        /// </summary>
        static bool IsEngine(Type t) => typeof(Component).IsAssignableFrom(t) && ((t.Namespace ?? "").StartsWith("UnityEngine") || t.Namespace == "TMPro");
        /// <summary>
        /// Game components are all other components; these get wired and linked.
        /// </summary>
        static bool IsGame(Type t) => typeof(Component).IsAssignableFrom(t) && !IsEngine(t);

        static IEnumerable<FieldInfo> Serialized(Type t)
        {
            // Walks up from the type through its base types, stopping at object, at any
            // UnityEngine type and at the Photon namespace. DeclaredOnly yields each field once,
            // at the level that declares it. A field qualifies if it is public and not
            // NonSerialized, or marked SerializeField, and also is not readonly and not
            // HideInInspector.
            for (; t != null && t != typeof(object) && !(t.Namespace ?? "").StartsWith("UnityEngine") && t.Namespace != "Photon"; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if ((f.IsPublic && !f.IsNotSerialized || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsDefined(typeof(HideInInspector), false))
                        yield return f;
        }

        /// <summary>
        /// Array lengths looked up by field name; fields not named here get Wire's default counts.
        /// </summary>
        static readonly Dictionary<string, int> sizes = new Dictionary<string, int>
        {
            { "flagSprites", 200 }, { "AllWindows", 10 }, { "Buttonez", 5 }, { "AfterUI", 12 }, { "points_local", 6 }, { "points_opponent", 6 },
            { "RewardsTexts", 7 }, { "RewardsImages", 7 }, { "ItemsSprites", 7 }, { "audios", 20 }, { "SettingsSounds", 20 },
            { "skins", 6 }, { "uniforms", 6 }, { "pants", 6 }, { "socks", 6 }, { "boots", 6 }, { "balls", 6 },
        };

        /// <summary>Fills each unset engine-type reference of a component (or of a serializable part of it) with a blank child or asset.</summary>
        static void Wire(object o, GameObject owner)
        {
            foreach (var f in Serialized(o.GetType()))
            {
                Type ft = f.FieldType;
                object v = f.GetValue(o);
                if (ft.IsArray)
                {
                    // An array that already has elements, from set or an earlier step, is kept.
                    if (v != null && ((Array)v).Length > 0) continue;
                    Type et = ft.GetElementType();
                    // Arrays of unmakeable elements get length 0, an empty array rather than null.
                    // A name in sizes gives that length. Other Unity asset types such as Sprite or
                    // AudioClip get 8, and GameObjects, components and serializable classes get 3.
                    // For example, "skins" gives 6 and a Text[] named "labels" gives 3.
                    int n = !Makeable(et) ? 0 : sizes.TryGetValue(f.Name, out n) ? n : typeof(Object).IsAssignableFrom(et) && !typeof(Component).IsAssignableFrom(et) && et != typeof(GameObject) ? 8 : 3;
                    var a = Array.CreateInstance(et, n);
                    // Elements are named after the field, "labels (0)" and so on. Make reuses an
                    // existing child of that name.
                    for (int i = 0; i < n; i++) a.SetValue(Make(et, f.Name + " (" + i + ")", owner), i);
                    f.SetValue(o, a);
                }
                else if (v == null || v is Object u && u == null)
                {
                    // Strings get "" and Lists a new empty list. A null result, for a type Make
                    // cannot create or an asset not found, leaves the field as it was.
                    object m = Make(ft, f.Name, owner);
                    if (m != null) f.SetValue(o, m);
                }
            }
        }

        /// <summary>
        /// Makeable types are GameObject, engine components, Material, Sprite, textures and
        /// AudioClip, plus classes marked Serializable in the game's assembly (LevelData's) that
        /// have a parameterless constructor.
        /// </summary>
        static bool Makeable(Type t) => t == typeof(GameObject) || IsEngine(t) || t == typeof(Material) || t == typeof(Sprite) || typeof(Texture).IsAssignableFrom(t)
            || t == typeof(AudioClip) || t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t) && t.Assembly == typeof(LevelData).Assembly && t.GetConstructor(Type.EmptyTypes) != null;

        static object Make(Type t, string name, GameObject owner)
        {
            // Strings and Lists are handled before the Makeable test, since neither passes it.
            if (t == typeof(string)) return "";
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
            // Anything else that is not makeable stays unset.
            if (!Makeable(t)) return null;
            if (t == typeof(Material)) return new Material { name = name };
            if (t == typeof(Sprite)) return Asset<Sprite>(name);
            if (t == typeof(AudioClip)) return Asset<AudioClip>(name);
            if (typeof(Texture).IsAssignableFrom(t)) return Asset<Texture2D>(name);
            // A serializable part is constructed and wired recursively with the same owner, so its
            // blank objects become children of the component's object.
            if (!typeof(Object).IsAssignableFrom(t))
            {
                object part = Activator.CreateInstance(t);
                Wire(part, owner);
                return part;
            }
            // A child of that name already under the owner is reused instead of making a second
            // one.
            var old = owner.transform.Find(name);
            // An abstract engine type cannot be added, so an Image stands in. For example, a
            // Graphic field gets an Image.
            if (t.IsAbstract) t = typeof(Image);
            // The reused child is returned as a GameObject, as its Transform, or through the
            // wanted component, which is added when missing.
            if (old != null) return t == typeof(GameObject) ? old.gameObject : t == typeof(Transform) ? old : old.gameObject.GetComponent(t) ?? old.gameObject.AddComponent(t);
            var g = new GameObject(name);
            g.transform.SetParent(owner.transform, false);
            if (t == typeof(GameObject))
            {
                // A blank GameObject is made inactive.
                g.SetActive(false);
                return g;
            }
            if (t == typeof(Transform)) return g.transform;
            // The Image comes before the Selectable, as in Add.
            if (typeof(Selectable).IsAssignableFrom(t)) g.AddComponent<Image>();
            // A blank Button gets an Icon image and a Text child labelled with the field's name.
            if (t == typeof(Button))
            {
                var icon = new GameObject("Icon", typeof(Image));
                icon.transform.SetParent(g.transform, false);
                var text = new GameObject("Text", typeof(Text));
                text.transform.SetParent(g.transform, false);
                text.GetComponent<Text>().text = name;
            }
            return g.AddComponent(t);
        }

        /// <summary>
        /// Keys on the root's name, so any depth below the "Prefabs" root counts.
        /// </summary>
        static bool InPrefab(GameObject g) => g.transform.root.name == "Prefabs";

        /// <summary>Points each unset game-component reference at the component of that type on the same object, else in the scene.</summary>
        static void Link()
        {
            foreach (var c in comps)
            {
                // Components under Prefabs are skipped, since their references are filled when
                // they are copied.
                if (InPrefab(c.gameObject)) continue;
                foreach (var f in Serialized(c.GetType()))
                {
                    Type t = f.FieldType;
                    // Only fields of a game component type that are still null, or hold destroyed
                    // objects, are filled.
                    if (!IsGame(t) || f.GetValue(c) as Object != null) continue;
                    // A component on the same object is tried first. Otherwise the first one in
                    // comps of an assignable type, outside Prefabs, is used.
                    var found = c.gameObject.GetComponent(t) ?? comps.FirstOrDefault(x => t.IsInstanceOfType(x) && !InPrefab(x.gameObject));
                    if (found != null) f.SetValue(c, found);
                }
            }
        }
    }
}
