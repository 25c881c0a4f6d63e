// The "Home" scene: the menu with its top panel, the level map, the windows the bottom bar opens and the online side.
using System.Linq;
using Assets.Scripts.Common;
using ExitGames.UtilityScripts;
using UnityEditor.Animations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>
        /// With 30 levels and 10 per checkpoint there are 3 checkpoints, at levels 1, 11 and 21.
        /// </summary>
        public const int Levels = 30, LevelsPerCheckPoint = 10;
        /// <summary>
        /// The index order is what windows[i] means below: 2 customization, 3 roulette, 4 shop, 5
        /// statistics, 6 details, 7 checkpoint, 8 friends, 9 friend profile. Only index 0 starts
        /// shown.
        /// </summary>
        static readonly string[] windowNames = { "MainWindow", "OnlineWindow", "CustomizationWindow", "RouletteWindow", "ShopWindow", "StatisticsWindow", "DetailsWindow", "CheckpointWindow", "FriendsWindow", "FriendProfileWindow" };

        static void BuildHome()
        {
            Add<EventSystem>("EventSystem");
            // The music source is kept, since the VS window's set reads it.
            var music = Add<AudioSource>("Music");
            Add<SFX>("SFX");
            Add<ShopScript>("Store");
            Add<DebugConsole>("DebugConsole", d => { d.Show = true; d.ButtonRect = new Rect(10, 10, 120, 40); d.PosRect = new Rect(10, 60, 1060, 900); d.ViewRect = new Rect(0, 0, 1040, 4000); });
            Add<LevelLoader>("SceneLoader", l => l.LoadingScreen = Obj("SceneLoader/LoadingScreen", false));
            Add<Image>("SceneLoader/LoadingScreen/Spinner");
            Add<ImageAnimator>("SceneLoader/LoadingScreen/Spinner", a => a.AnimSpeed = 0.1f);
            Add<Canvas>("Canvas");
            // The canvas is sized to the screen as it is when the scene is built.
            Add<RectTransform>("Canvas").sizeDelta = new Vector2(Screen.width, Screen.height);
            // the Canvas animator's window states: each raises ChangeStateEvent with its window's index, the campaign and online ones then ChangeOnlineButton
            var menu = new AnimatorController();
            foreach (var (state, on, index) in new[] { ("CampaingWindow", "Campaign", 0), ("OnlineWindow", "Online", 1), ("CustomizationWindow", "Customization", 2) })
            {
                // The clip is named after its state and raises ChangeStateEvent with the window
                // index at its start.
                var clip = Clip(state, 0.5f, null, ("ChangeStateEvent", index, 0f));
                if (index < 2) clip.AddEvent(new AnimationEvent { functionName = "ChangeOnlineButton", time = 0.4f });
                // Each clip becomes a state entered from any state when its condition parameter
                // holds. For example, "Online" enters the OnlineWindow state, raising
                // ChangeStateEvent(1), then ChangeOnlineButton at 0.4 s.
                menu.layers[0].stateMachine.AddAnyStateTransition(menu.AddMotion(clip)).AddCondition(AnimatorConditionMode.If, 0, on);
            }
            Add<Animator>("Canvas").runtimeAnimatorController = menu;
            Add<ButtonScaler>("Canvas", b => b.DesiredScale = new Vector3(1.2f, 1.2f, 1));

            var windows = windowNames.Select((n, i) =>
            {
                // Only index 0 starts active.
                var g = Obj("Canvas/" + n, i == 0);
                // Added directly rather than through Add, so no game-component wiring runs for
                // these window objects.
                g.AddComponent<RectTransform>();
                // Every window carries the same 0.4 s close clip, registered under the name
                // "LevelWindowClose".
                g.AddComponent<Animation>().AddClip(Clip("LevelWindowClose", 0.4f, null), "LevelWindowClose");
                g.AddComponent<CanvasGroup>();
                return g;
            }).ToArray();

            var top = Add<TopPannelInfo>("Canvas/TopPannel");
            Add<AudioSource>("Canvas/TopPannel/CoinsText").clip = Asset<AudioClip>("GainCoin");
            Add<GainCoinSound>("Canvas/TopPannel/CoinsText");
            var settings = Obj("Canvas/SettingsWindow", false);

            // the bottom bar: each button's first child is its highlight, ButtonIcons are the icons
            string bar = "Canvas/BottomBar";
            // Icon order is Shop, Roulette, GameMode, Home; those positions are the indices passed
            // to ChangeIconSize below.
            var icons = new[] { "ShopButton", "RouletteButton", "GameModeButton", "HomeButton" }.Select(n =>
            {
                Add<Image>(bar + "/" + n + "/Highlight").enabled = false;
                return Add<Image>(bar + "/" + n + "/Icon").rectTransform;
            }).ToArray();
            // Null until Add returns. The GameMode lambda only reads it on a click.
            AnimatorControler ac = null;
            // The game mode button switches state instead of calling ChangeIconSize with its index
            // 2.
            var gameMode = Btn(bar + "/GameModeButton", () => ac.ChangeState("Online"));
            Obj(bar + "/GameModeButton").AddComponent<Animation>();
            ac = Add<AnimatorControler>("Canvas", a =>
            {
                a.AllWindows = windows;
                a.customization = windows[2];
                a.ruletaWindow = windows[3];
                a.shop = windows[4];
                a.settingsWindow = settings;
                a.panelRemoveAds = Obj("Canvas/NoAdsWindow", false);
                a.RateWwindow = Obj("Canvas/RateWindow", false);
                a.exitWindow = Obj("Canvas/ExitWindow", false);
                a.restorePurchase = Obj("Canvas/ShopWindow/RestorePurchase", false);
                a.LivsButton = Btn("Canvas/TopPannel/LivesButton", () => a.RewardedVideo()).gameObject;
                a.FacebookButton = Btn("Canvas/TopPannel/FacebookButton", () => FacebookManager.Instance.FacebookLogin(), false).gameObject;
                a.GameModeButton = gameMode;
                a.ButtonIcons = icons;
            });
            // Indices 0, 1 and 3 match the icons array order.
            Btn(bar + "/ShopButton", () => ac.ChangeIconSize(0));
            Btn(bar + "/RouletteButton", () => ac.ChangeIconSize(1));
            Btn(bar + "/HomeButton", () => ac.ChangeIconSize(3));
            // Every direct child of the bottom bar, which here means the four buttons, gets the
            // UIZoomable tag.
            foreach (Transform b in Obj(bar).transform) b.gameObject.tag = "UIZoomable";
            // The window is shown before OpenSettings runs.
            Btn("Canvas/TopPannel/SettingsButton", () => { settings.SetActive(true); ac.OpenSettings(); });
            Btn("Canvas/TopPannel/StatisticsButton", () => { windows[5].SetActive(true); ac.OpenStatistics(); });
            Btn("Canvas/ExitWindow/Yes", () => ac.ExitAnswer(true));
            Btn("Canvas/ExitWindow/No", () => ac.ExitAnswer(false));
            Btn("Canvas/RateWindow/Rate", () => ac.RateWindow());
            // The ShopScript is looked up at click time, not at build time.
            Btn("Canvas/NoAdsWindow/Buy", () => Object.FindObjectOfType<ShopScript>().BuyNoAds());
            // The toggle starts on.
            var sound = Add<Toggle>("Canvas/SettingsWindow/Sound", t => t.isOn = true);
            Add<TextToggleIsOnTransition>("Canvas/SettingsWindow/Sound/Label", t =>
            {
                t.toggle = sound;
                t.NormalOnColor = Color.white; t.NormalOffColor = Color.gray; t.HoverOnColor = Color.yellow; t.HoverOffColor = Color.red;
            });
            Add<Text>("Canvas/SettingsWindow/Sound/Label").text = "Sound";
            // The two items start hidden, and the More button's click goes through
            // MainButtonScript.Click.
            var more = Add<MainButtonScript>("Canvas/SettingsWindow/More", m => m.Items = new[] { Obj("Canvas/SettingsWindow/More/Credits", false), Obj("Canvas/SettingsWindow/More/Privacy", false) });
            Btn("Canvas/SettingsWindow/More", () => more.Click());
            Btn("Canvas/SettingsWindow/Close", () => settings.SetActive(false));
            Add<TextButtonTransition>("Canvas/SettingsWindow/Close/Text", t => { t.NormalColor = Color.white; t.HoverColor = Color.yellow; });

            // the level map
            var details = Add<LevelDetails>("Canvas/DetailsWindow", d =>
                d.LifeAnimationObject = Add<LifeMoveToTarget>("Canvas/DetailsWindow/LifeAnimation", l => l.target = top.heartImage.transform, false).gameObject);
            // Play and Close call the details window's LevelDetails. Its life animation starts
            // hidden, aimed at the top panel's heart image.
            Btn("Canvas/DetailsWindow/Play", () => details.PrepareLevelToLoad());
            Btn("Canvas/DetailsWindow/Close", () => details.CloseWindow());
            string map = "Canvas/MainWindow/Map";
            Add<ScrollMapPosition>(map, s => s.startMarker = Obj("Canvas/MainWindow/StartMarker").transform);
            var unlocker = Add<LevelsUnlocker>(map + "/Levels");
            // Built from level 30 down to 1. Positions come from k, so building order does not
            // move them.
            for (int k = Levels; k >= 1; k--) LevelButton(map + "/Levels/Level (" + k + ")", k, details.gameObject);
            // c runs 0, 1 and 2, giving "CheckPoint (1)", "(11)" and "(21)", with numbers 1 to 3.
            for (int c = 0; c * LevelsPerCheckPoint < Levels; c++)
            {
                string p = map + "/CheckPoints/CheckPoint (" + (c * LevelsPerCheckPoint + 1) + ")";
                Add<Image>(p + "/UpPart");
                // The flag animation starts disabled.
                Add<FlagAnim>(p + "/UpPart", f => f.speed = 0.2f).enabled = false;
                // A copy per iteration for the set lambda.
                int number = c + 1;
                var cp = Add<CheckPointScript>(p, s =>
                {
                    s.FollowingLevels = LevelsPerCheckPoint;
                    s.LevelsParent = unlocker.transform;
                    s.CheckPointNumber = number;
                    s.UpPart = Obj(p + "/UpPart");
                    s.DownPart = Add<Image>(p + "/DownPart");
                });
                // The checkpoint window is shown before it is opened, and then the reset data is
                // sent.
                Btn(p + "/Reset", () => { windows[7].SetActive(true); ac.OpenCheckPoint(); cp.SendReseetData(); });
            }
            var reset = Add<LivesReset>("Canvas/CheckpointWindow");
            Btn("Canvas/CheckpointWindow/Confirm", () => reset.Confirmed());
            Btn("Canvas/CheckpointWindow/Close", () => ac.CloseWindow(windows[7]));

            // online: modes, the VS window, friends
            var mp = Add<MultiplayerManagerV2>("Canvas");
            // The fees are 100, 500 and 1000, and each prize is twice its fee: 200, 1000 and 2000.
            var modes = Many<Mode>("Canvas/OnlineWindow/Modes/Mode", 3, (m, i) => { m.fee = new[] { 100, 500, 1000 }[i]; m.prize = 2 * m.fee; });
            for (int i = 0; i < modes.Length; i++)
            {
                int mode = i;
                // The Mode objects already exist, so the Button and its Image are added to them.
                // Each click passes its own copied index.
                Add<Button>("Canvas/OnlineWindow/Modes/Mode (" + i + ")").onClick.AddListener(() => mp.ModeSelected(mode));
            }
            Add<ModeManager>("Canvas/OnlineWindow/Modes", m => m.modes = modes);
            string vs = "Canvas/VSWindow";
            // The VS window starts hidden, with an Animation.
            Obj(vs, false).AddComponent<Animation>();
            Add<VSWindow>(vs, v =>
            {
                v.mainAudioSource = music;
                // Two pools of three hidden coins each fly toward the top panel's coin text.
                v.P1Pool = CoinPool(vs + "/P1Pool", 3, top.CoinsText.transform).Select(c => c.gameObject).ToArray();
                v.P2Pool = CoinPool(vs + "/P2Pool", 3, top.CoinsText.transform).Select(c => c.gameObject).ToArray();
                v.CancelButton = Btn(vs + "/Cancel", () => mp.CancelSearchOpponent());
                // Sprites CoinsState0 to CoinsState3 are loaded from Resources.
                v.CoinsStates = Enumerable.Range(0, 4).Select(i => Asset<Sprite>("CoinsState" + i)).ToArray();
            });
            // Set after the VS window is built, and shared with the animator added next.
            mp.oppPic = Add<Image>(vs + "/P2Picture");
            Add<ProfilePicMatchAnimator>(vs + "/P2Picture", p => p.oppPic = mp.oppPic);

            // The 3D preview starts hidden.
            var custom3D = Obj("Custom3DObjects", false);
            // icon 4 is no bottom-bar icon: it marks the customization open for the back key; the back button also hides the 3D preview
            Btn("Canvas/MainWindow/Customize", () => { ac.ChangeState("Customization"); ac.ChangeIconSize(4); });
            var customBack = Btn("Canvas/CustomizationWindow/Back", () => { ac.ChangeState("Campaign"); ac.ChangeIconSize(3); custom3D.SetActive(false); });
            // The same friend UI as the main menu's, with this scene's friends window and
            // overrides.
            Friends("Canvas/FriendsWindow", f =>
            {
                f.friendProfile = windows[9];
                f.statsObject = Obj("Canvas/FriendProfileWindow/Stats", false);
                f.botBar = Obj(bar);
                f.rewardAdd = Obj("Canvas/RewardedVideoButton");
                f.settingsButton = Obj("Canvas/TopPannel/SettingsButton");
                // The back button starts hidden.
                f.backButton = Btn("Canvas/BackButton", () => mp.CancelChallenge(), false).gameObject;
                f._3DCamera = Obj("Custom3DObjects");
                // The friends window is shown before the list is filled.
                f.friendsButton = Btn("Canvas/TopPannel/FriendsButton", () => { windows[8].SetActive(true); f.ShowFriendList(); });
                f.challengePanel = Obj("Canvas/ChallengePanel", false);
                f.friendNameText = Add<Text>("Canvas/ChallengePanel/FriendName");
                f.mode1 = Obj("Canvas/ChallengePanel/Mode1", false);
                f.mode2 = Obj("Canvas/ChallengePanel/Mode2", false);
                f.mode3 = Obj("Canvas/ChallengePanel/Mode3", false);
                Btn("Canvas/ChallengePanel/Accept", f.AcceptFriendGame);
                Btn("Canvas/ChallengePanel/Decline", f.CancelFriendChallenge);
                f.backCustomButton = customBack;
            });
            Btn("Canvas/FriendsWindow/Share", () => FacebookManager.Instance.AppShare());
            Btn("Canvas/FriendsWindow/Invite", () => FacebookManager.Instance.AppInvite());

            // customization
            Add<TextureHolder>("TextureHolder", t => t.maxSize = 6);
            // Each of the three gear lists holds six entries, the same as TextureHolder's maxSize.
            Add<GearManager>("GearManager", g =>
            {
                g.uniforms = Gears(Gear.TYPE.UNIFORM);
                g.boots = Gears(Gear.TYPE.BOOTS);
                g.balls = Gears(Gear.TYPE.BALL);
            });
            Add<PlayerEquipment>("GearManager");
            Add<CustomizationCamera>("Custom3DObjects/CustomizationCamera", c =>
            {
                c.camera = Add<Camera>("Custom3DObjects/CustomizationCamera");
                c.equipViewPosition = new Vector3(0, 1.2f, -3); c.skinViewPosition = new Vector3(0, 1.6f, -1.2f);
                c.ballViewPosition = new Vector3(0.5f, 0.3f, -1); c.bootViewPosition = new Vector3(0, 0.3f, -1.2f);
                c.backViewPosition = new Vector3(0, 1.2f, 3); c.backViewRotation = new Vector3(0, 180, 0);
            });
            // Material 0 is the skin and material 1 the shirt.
            var model = PlayerModel("Custom3DObjects/Player").materials;
            PlayerCustomization pc = null;
            string[] tabNames = { "Skin", "Uniform", "Boots", "Ball", "Name" };
            // Each tab's lambda captures its own Select index. pc is null until Add returns and is
            // only read on a click.
            var tabs = Enumerable.Range(0, 5).Select(i =>
            {
                string p = "Canvas/CustomizationWindow/Tabs/" + tabNames[i];
                Add<Image>(p + "/Icon");
                return Btn(p, () => pc.ClickedButton(i));
            }).ToArray();
            pc = Add<PlayerCustomization>("Canvas/CustomizationWindow", p =>
            {
                p.Buttonez = tabs;
                p.Custom3DObjects = Obj("Custom3DObjects");
                p.customAnimator = Obj("Custom3DObjects/Player").GetComponent<Animator>();
                p.piel = model[0];
                p.camiseta = model[1];
            });
            Btn("Canvas/CustomizationWindow/Buy", () => pc.BuySelected());
            Btn("Canvas/CustomizationWindow/Previous", () => pc.ChangeElementTexture(false));
            Btn("Canvas/CustomizationWindow/Next", () => pc.ChangeElementTexture(true));
            Btn("Canvas/CustomizationWindow/ClearUniform", () => pc.ClearEquip());
            Btn("Canvas/CustomizationWindow/ClearBoots", () => pc.ClearBoots());
            Btn("Canvas/CustomizationWindow/ClearBall", () => pc.ClearBall());
            // NoCoinsPopUp is read when clicked, after the set lambda or Wire has filled it.
            Btn("Canvas/CustomizationWindow/NoCoinsPopUp/Close", () => pc.NoCoinsPopUp.SetActive(false));

            // roulette, shop, offers, ads, statistics, promo
            // the level window's heart sound; the roulette window's RuletaSwitch swaps the free wheel (child 0) for the premium one (child 1)
            windows[6].GetComponent<Animation>().AddClip(Clip("LevelWindowAnim", 0.5f, null, ("PlayHeartSound", 0, 0.3f)), "LevelWindowAnim");
            // The details window's clip plays PlayHeartSound at 0.3 s. RuletaSwitch hides Roulette
            // and shows PremiumRoulette for 1 s, and becomes the default clip.
            var ruleta = windows[3].GetComponent<Animation>();
            ruleta.AddClip(Clip("RuletaSwitch", 1, new[] { ("Roulette", false), ("PremiumRoulette", true) }), "RuletaSwitch");
            ruleta.clip = ruleta.GetClip("RuletaSwitch");
            // The free wheel starts hidden and the premium one shown, following the active flag
            // passed to Obj.
            RouletteWheel("Canvas/RouletteWindow/Roulette", false, top);
            RouletteWheel("Canvas/RouletteWindow/PremiumRoulette", true, top);
            // Anchors from 0 to 1 with zero size make the shop fill its parent.
            Add<RectTransform>("Canvas/ShopWindow", r => { r.anchorMin = Vector2.zero; r.anchorMax = Vector2.one; r.sizeDelta = Vector2.zero; });
            Add<AutoScaler>("Canvas/ShopWindow/Pages", a => a.ParentCanvas = Obj("Canvas"));
            Add<HorizontalLayoutGroup>("Canvas/ShopWindow/Pages");
            Btn("Canvas/ShopWindow/Pages/NoAds", () => Object.FindObjectOfType<ShopScript>().BuyNoAds());
            Btn("Canvas/ShopWindow/Pages/Offer");
            Btn("Canvas/ShopWindow/Pages/OfferWall", () => Object.FindObjectOfType<MyOfferWallManager>().OnOfferWallButton());
            // The offer wall's cover starts hidden.
            Add<MyOfferWallManager>("OfferWall", o => { o.placementName = "OfferWall"; o.tapadera = Obj("Canvas/OfferWallCover", false); });
            Carrusel();
            var ads = Add<AdsShower>("Canvas/RewardedVideoButton");
            Btn("Canvas/RewardedVideoButton", () => ads.ShowVideo());
            Add<PlayerPanel>("Canvas/StatisticsWindow", p => { p.topPanelPic = top.PlayerPic; p.topPanelFlag = top.PlayerFlag; });
            Add<Notification>("Canvas/Notification", n => { n.notification = Obj("Canvas/Notification/Popup", false); n.notificationText = Add<Text>("Canvas/Notification/Popup/Message"); });
            Obj("Canvas/CrossPromo/Popup", false);
            // The popup was made hidden just before. The image sits under a Frame with a
            // RectTransform.
            Add<CrossPromoScript>("Canvas/CrossPromo", c =>
            {
                c.url = "http://promo.example.com/crosspromo/link.txt";
                c.url1 = "http://promo.example.com/crosspromo/image.png";
                Add<RectTransform>("Canvas/CrossPromo/Popup/Frame");
                c.img = Add<RawImage>("Canvas/CrossPromo/Popup/Frame/Image");
            });
            // Fetched back from the object so the Play and Quit lambdas can use it.
            var promo = Obj("Canvas/CrossPromo").GetComponent<CrossPromoScript>();
            Btn("Canvas/CrossPromo/Popup/Play", () => promo.OnClickPlay());
            Btn("Canvas/CrossPromo/Popup/Quit", () => promo.OnClickQuit());
            // the account conflict popups (the loading text inside its loading panel) and the PlayFab test panel
            string acc = "AccountConflictComparer";
            // The loading panel starts hidden, with its TextMeshPro text inside it.
            var conflict = Add<AccountConflictComparer>(acc, a =>
            {
                a.loadingCompareAccounts = Obj(acc + "/loadingCompareAccounts", false);
                a.loadingCompareText = Add<TMPro.TextMeshProUGUI>(acc + "/loadingCompareAccounts/Text");
            });
            Btn(acc + "/warningPopUp/Continue", conflict.ContinueCompare);
            Btn(acc + "/comparePopUp/Local", conflict.SelectLocal);
            Btn(acc + "/comparePopUp/Cloud", conflict.SelectCloud);
            Btn(acc + "/warningErasePopUp/Yes", () => conflict.ApplyChanges());
            Btn(acc + "/warningErasePopUp/No", conflict.CancelSelection);
            // Each testing button calls one method of the PlayFab test handler.
            var pf = Add<PlayfabTestingUIHandler>("Canvas/PlayFabTesting");
            Btn("Canvas/PlayFabTesting/Login", pf.ButtonLogin);
            Btn("Canvas/PlayFabTesting/GetVersion", pf.GetVersionButton);
            Btn("Canvas/PlayFabTesting/GetValue", pf.GetValueButton);
            Btn("Canvas/PlayFabTesting/UpdateStatistic", pf.UpdatePlayerStatistic);
            Btn("Canvas/PlayFabTesting/Leaderboard", pf.GetLeaderboardButton);
            Btn("Canvas/PlayFabTesting/UpdateName", pf.UpdateName);
        }

        /// <summary>The offer pop-up shown when lives run out: its first page is the offer, with the rewarded video beside it.</summary>
        static void Carrusel()
        {
            string p = "Canvas/Carrusel";
            // The pop-up starts hidden.
            Obj(p, false);
            var c = Add<Carrusel>(p, x =>
            {
                // The offer's price text and the ad feedback, which starts hidden.
                x.precioOferta = Add<Text>(p + "/Offer/Price");
                x._adFeedback = Obj(p + "/Offer/AdFeedback", false);
            });
            Btn(p + "/Offer/Watch", () => c.RewardedVideo());
            Btn(p + "/Offer/Close", () => c.Hide());
        }

        static void LevelButton(string p, int k, GameObject window)
        {
            // The level's parts: lock, stars, text and current marker all start hidden, with three
            // stars under StarsParent.
            var items = new LevelScriptMenu.Items
            {
                DownPart = Add<Image>(p + "/DownPart"),
                Lock = Obj(p + "/Lock", false),
                StarsParent = Obj(p + "/StarsParent", false),
                LevelText = Add<Text>(p + "/LevelText", null, false),
                Stars = Many<Image>(p + "/StarsParent/Star", 3),
                CurrentLevel = Obj(p + "/CurrentLevel", false),
            };
            // Empty clips that carry only names.
            items.Lock.AddComponent<Animation>().clip = new AnimationClip { name = "Unlock" };
            items.CurrentLevel.AddComponent<Animation>().clip = new AnimationClip { name = "CurrentLevel" };
            Add<Animation>(p + "/CurrentLevel/Marker").clip = new AnimationClip { name = "Marker" };
            Obj(p).AddComponent<Animation>().clip = new AnimationClip { name = "LevelStars" };
            // Levels are stacked 200 units apart, so level 30 sits at y 6000.
            Obj(p).transform.localPosition = new Vector3(0, 200 * k, 0);
            var s = Add<LevelScriptMenu>(p, l =>
            {
                l.LevelItems = items;
                l.Window = window;
                // Multiples of 5 get mode 2, other multiples of 3 get mode 1, and the rest mode 0.
                // For example, k = 15 gives 2, 9 gives 1 and 7 gives 0.
                l.SelectedGameMode = k % 5 == 0 ? 2 : k % 3 == 0 ? 1 : 0;
                l.IsTimer = l.SelectedGameMode == 2;
                // Timer levels get 40 shots; others get 5 + k / 6 in integer division, so k = 7
                // gives 6 and k = 29 gives 9.
                l.MaxShots = l.IsTimer ? 40 : 5 + k / 6;
                // Levels 9, 19 and 29 are hard.
                l.IsHard = k % 10 == 9;
                // Mode 0 levels after the first have a wall.
                l.Wall = l.SelectedGameMode == 0 && k > 1;
                // Integer division: k = 7 gives bronze 25 × (2 + 2) = 100, with silver 200 and
                // gold 300.
                l.BronzeReq = 25 * (2 + k / 3);
                l.SilverReq = 2 * l.BronzeReq;
                l.GoldReq = 3 * l.BronzeReq;
                // For k = 7, bronze is 10 + 5 × 2 = 20, silver 40 and gold 60.
                l.BronzeRew = 10 + 5 * (k / 3);
                l.SilverRew = 2 * l.BronzeRew;
                l.GoldRew = 3 * l.BronzeRew;
                // Level 1 costs 0, hard levels 2, the rest 1.
                l.Cost = k == 1 ? 0 : l.IsHard ? 2 : 1;
                // k = 9 gives 1, k = 10 to 19 give 2, 20 to 29 give 3, and k = 30 gives 4.
                l.GKLevel = 1 + k / LevelsPerCheckPoint;
            });
            // Clicking the level sends its data.
            Add<Button>(p).onClick.AddListener(() => s.SendData());
        }

        static Gear[] Gears(Gear.TYPE type)
        {
            return Enumerable.Range(0, 6).Select(i =>
            {
                // Six entries for each type; the arguments grow with i, and the second also with
                // the type's value.
                var g = new Gear(10 + 4 * i, 8 + 4 * i + (int)type, 12 + 3 * i);
                // The private price is set through reflection: 0, 250, 1000, 2250, 4000 and 6250
                // for i = 0 to 5.
                typeof(Gear).GetField("price", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(g, i == 0 ? 0 : 250 * i * i);
                typeof(Gear).GetField("gearType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(g, type);
                return g;
            }).ToArray();
        }

        /// <summary>A player model: the body whose "futbolista" renderer carries the skin and the shirt (with its number) materials.</summary>
        static Renderer PlayerModel(string p)
        {
            // PlayerCustomization's customAnimator is read from this Animator.
            Add<Animator>(p);
            var r = Add<Renderer>(p + "/Body/futbolista");
            // The material order matters: index 0 becomes the skin and index 1 the shirt.
            r.materials = new[] { new Material { name = "Skin" }, new Material { name = "Shirt" } };
            Add<ScriptDorsalElmero>(p, s => s.cuerpo = Obj(p + "/Body"));
            return r;
        }

        static CoinMovingScript[] CoinPool(string p, int n, Transform target)
        {
            // Coins start 400 units below the pool.
            var start = Obj(p + "/Start").transform;
            start.localPosition = new Vector3(0, -400, 0);
            // Coins are hidden, each with an Image, and live for at most 2 s at speed 20.
            return Many<CoinMovingScript>(p + "/Coin", n, (c, i) =>
            {
                Add<Image>(p + "/Coin (" + i + ")");
                c.StartObject = start;
                c.Target = target;
                c.maxTimeActive = 2f;
                c.speed = 20f;
            }, false);
        }

        static void RouletteWheel(string root, bool premium, TopPannelInfo top)
        {
            // the scene shows the premium wheel; AnimatorControler.Start shows the free one on a new day
            string w = root + "/Panel/Wheel", p = w + "/RewardPanel";
            // Shown only for the premium wheel.
            Obj(root, premium);
            // Ten hidden coins fly to the top panel's coin text.
            for (int i = 0; i < 10; i++)
            {
                Add<Image>(w + "/SmallDiamond/Coin (" + i + ")", null, false);
                Add<CoinRewIngame>(w + "/SmallDiamond/Coin (" + i + ")", c => { c.FinalPos = top.CoinsText.transform; c.ExplosionDistance = 80; c.TimeAfterExplosion = 0.5f; c.ExplosionSpeed = 6; c.FinalPosSpeed = 10; });
            }
            // the reward panel's clip, played when the wheel stops, shows the reward box and Collect and hides Spin
            Obj(p).AddComponent<Animation>().clip = Clip("RewardPanel", 0.5f, new[] { ("Box", true), ("Collect", true), ("Spin", false) });
            // The box starts hidden; the reward clip shows it.
            Obj(p + "/Box", false).AddComponent<RectTransform>();
            // Null until Add returns; the Spin and Collect lambdas read it on a click.
            RouletteScript r = null;
            r = Add<RouletteScript>(w, x =>
            {
                x.premium = premium;
                // Rewards pair with RewardsTypes by position. Type 0 is at positions 0, 2, 4 and
                // 6, and type 1 at 1, 3 and 5; for example, the premium wheel's first slot is 500
                // of type 0.
                x.Rewards = premium ? new[] { 500, 2, 1000, 3, 1500, 5, 2500 } : new[] { 50, 1, 100, 2, 150, 1, 250 };
                x.RewardsTypes = new[] { 0, 1, 0, 1, 0, 1, 0 };
                x.RewardText = Add<Text>(p + "/Box/RewardText");
                x.Girador = Obj(w + "/Girador").transform;
                x.SmallDiamond = Obj(w + "/SmallDiamond").transform;
                x.CoinTrans = top.CoinsText.transform;
                x.HeartTrans = top.heartImage.transform;
                // Collect starts hidden and passes the wheel's premium flag.
                x.SpinButton = Btn(p + "/Spin", () => r.StartGirar()).gameObject;
                x.CollectButton = Btn(p + "/Collect", () => r.GiveReward(premium), false).gameObject;
            });
        }
    }
}
