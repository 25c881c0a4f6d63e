// The pitch scenes: "Level1" (a campaign level) and "MultiPlayerScene" (an online match), with the soccer kit's ball, keeper,
// wall, goal and camera.
using System.Linq;
using UnityEditor.Animations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    public static partial class Scenes
    {
        /// <summary>The kit's pitch: goal line at the origin, the keeper on it, the ball 20 m out, the wall 9.15 m from the ball.</summary>
        static void Pitch(string ball)
        {
            Add<EventSystem>("EventSystem");
            // The "MainCamera" tag is what lets Unity's Camera.main find this camera. It sits 2 m
            // up at z = -26, which is 6 m behind the ball spot set below.
            Obj("Main Camera").tag = "MainCamera";
            Obj("Main Camera").transform.position = new Vector3(0, 2, -26);
            Add<Camera>("Main Camera");
            Add<CameraManager>("Main Camera");
            Add<GoalDetermine>("Goal");
            Obj("GoalKeeper").transform.position = new Vector3(0, 0, 0.5f);
            Add<Animator>("GoalKeeper");
            Add<GoalKeeper>("GoalKeeper");
            Add<GoalKeeperLevel>("GoalKeeper");
            Add<GoalKeeperHorizontalFly>("GoalKeeper");
            Obj("Wall").transform.position = new Vector3(0, 0, -10.85f);
            Add<Wall>("Wall");
            // The ball gets the "Ball" tag whichever name it has. In the match, OpponentBall
            // carries the same tag.
            Obj(ball).tag = "Ball";
            Obj(ball).transform.position = new Vector3(0, 0.11f, -20);
            Add<Rigidbody>(ball);
            Add<Collider>(ball);
            Add<SFX>("SFX");
            Add<Canvas>("Canvas");
        }

        static void BuildLevel()
        {
            Pitch("Ball");
            // The Shoot component is kept so the LevelManager can be given it below as
            // ShootScript.
            var shoot = Add<Shoot>("Ball");
            Add<BallPositionScript>("Ball");
            Add<DebugAnimationEvent>("GoalKeeper");
            // The six upgrade multipliers rise from 1 to 1.5 in steps of 0.1, and the ball is the
            // receiver they apply to.
            Add<InGameUpgradeManager>("UpgradeManager", u => { u.Reciver = Obj("Ball"); u.Upgrades = new[] { 1f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f }; });
            Add<LevelLoader>("LoadingScreen", l => l.LoadingScreen = Obj("LoadingScreen/Screen", false));
            // The top panel is kept for two uses: its coins text is where the reward coins fly to,
            // and it is also handed over as AnalyticsObj.
            var top = Add<TopPannelInfo>("Canvas/TopPannel");
            Carrusel();

            string end = "Canvas/AfterGame";
            Obj(end, false);
            // Builds three stars, Star (0) to Star (2). Each gets an Image and an Animation, and
            // their GameObjects are collected for LevelManager.Stars.
            var stars = Enumerable.Range(0, 3).Select(i =>
            {
                Add<Image>(end + "/Stars/Star (" + i + ")");
                return Add<Animation>(end + "/Stars/Star (" + i + ")").gameObject;
            }).ToArray();
            Add<AudioSource>(end + "/Stars");
            Add<ChangeAnimMainClip>(end + "/Stars");
            // Builds three rewards, each with five coins. Every coin targets the top panel's coins
            // text with distance 80, delay 0.5 and speeds 6 and 10.
            var rewards = Many<CoinStartAnim>(end + "/Rewards/Reward", 3, (c, i) =>
            {
                string p = end + "/Rewards/Reward (" + i + ")";
                Add<Image>(p);
                for (int j = 0; j < 5; j++)
                {
                    Add<Image>(p + "/Coin (" + j + ")", null, false);
                    Add<CoinRewIngame>(p + "/Coin (" + j + ")", r => { r.FinalPos = top.CoinsText.transform; r.ExplosionDistance = 80; r.TimeAfterExplosion = 0.5f; r.ExplosionSpeed = 6; r.FinalPosSpeed = 10; });
                }
            });
            // All three CoinStartAnim components are left disabled once the rewards are built.
            foreach (var r in rewards) r.enabled = false;
            LevelManager lm = null;
            lm = Add<LevelManager>("Canvas", m =>
            {
                m.ShootScript = shoot;
                m.AfterGameWindnow = Obj(end);
                m.AfterUI = Many<Text>(end + "/Text", 12);
                m.Stars = stars;
                m.StarsAnim = Obj(end + "/Stars").AddComponent<Animation>();
                // the StarsAppear clip raises a star sound for each star (ChangeAnimMainClip.PlaySound, its pitch rising)
                m.StarsAnim.clip = Clip("StarsAppear", 1, null);
                // The event times are 0.25 × (i + 1), which gives 0.25, 0.5 and 0.75 s for the
                // three stars.
                for (int i = 0; i < stars.Length; i++)
                    m.StarsAnim.clip.AddEvent(new AnimationEvent { functionName = "PlaySound", objectReferenceParameter = Asset<AudioClip>("StarSound"), time = 0.25f * (i + 1) });
                m.Rewards = rewards;
                m.AnalyticsObj = top;
                m.PauseScreen = Obj("Canvas/PauseScreen", false);
                m.TutorialMessage = Obj("Canvas/TutorialMessage", false);
                m.Tutorial1 = Obj("Canvas/TutorialMessage/Tutorial1", false);
                m.Tutorial2 = Obj("Canvas/TutorialMessage/Tutorial2", false);
                Btn("Canvas/TutorialMessage/Close", () => { m.TutorialMessage.SetActive(false); lm.EnableTouch(); });
            });
            // Both retry buttons call ReloadLevel. Retry passes true and RetryVideo passes false.
            Btn(end + "/Retry", () => lm.ReloadLevel(true));
            Btn(end + "/RetryVideo", () => lm.ReloadLevel(false));
            Btn(end + "/Home", () => lm.LoadHome());
            // Pause shows the pause screen and Resume hides it. Both buttons act only on
            // lm.PauseScreen.
            Btn("Canvas/PauseButton", () => lm.PauseScreen.SetActive(true));
            Btn("Canvas/PauseScreen/Resume", () => lm.PauseScreen.SetActive(false));
            Btn("Canvas/PauseScreen/Home", () => lm.LoadHome());
        }

        static void BuildMatch()
        {
            // The match builds the same pitch around Ball_AI, which is the local player's ball.
            Pitch("Ball_AI");
            Add<ShootAI>("Ball_AI", s => s._ball = Obj("Ball_AI"));
            Add<GoalKeeperFlyFaker>("GoalKeeper");
            Add<GoalKeeperClone>("GoalKeeperClone");
            // As a trigger, the goal line raises trigger events for LineOfGoalTrigger instead of
            // physically stopping the ball.
            Add<Collider>("Goal/GoalLine", b => b.isTrigger = true);
            Add<LineOfGoalTrigger>("Goal/GoalLine");
            Add<LevelLoader>("LoadingScreen", l => l.LoadingScreen = Obj("LoadingScreen/Screen", false));
            Add<Curver>("Curver");

            // the opponent: the model that runs the replay and the ball that follows the received path
            Add<Animator>("Opponent");
            Add<OpponentShotMovement>("Opponent", o => o.model = Obj("Opponent/Body"));
            Add<OpponentTurnFaker>("Opponent");
            Obj("OpponentBall").tag = "Ball";
            // The opponent's ball starts on the same spot Pitch gives the local ball, (0, 0.11,
            // -20).
            Obj("OpponentBall").transform.position = new Vector3(0, 0.11f, -20);
            Add<AudioSource>("OpponentBall");
            Add<Rigidbody>("OpponentBall");
            // FollowPath is given the local ball, that ball's mesh renderer and the keeper's hand
            // bone.
            Add<FollowPath>("OpponentBall", f =>
            {
                f.ball = Obj("Ball_AI");
                f.trueBallMesh = Add<Renderer>("Ball_AI/Mesh");
                f.handBone = Obj("GoalKeeper/Hand").transform;
            });
            // Center is the ball spot at z = -20. Left and right sit 8 m to each side and 2 m
            // nearer the goal, at z = -18.
            Add<ShootPositionGenerator>("ShootPositions", s =>
            {
                s.center = Pos("ShootPositions/Center", 0, -20);
                s.left = Pos("ShootPositions/Left", -8, -18);
                s.right = Pos("ShootPositions/Right", 8, -18);
                s.maxSide = 3;
                s.maxDepth = 4;
            });
            Add<TextureHolder>("TextureHolder", t => t.maxSize = 6);
            // Material 0 of each player model is the skin and material 1 is the uniform, as the
            // CharactersLoader assignment below maps them.
            var local = PlayerModel("LocalPlayer").materials;
            var opp = PlayerModel("Opponent/Body").materials;
            Add<CharactersLoader>("Characters", c => { c.localSkinMat = local[0]; c.localUniformMat = local[1]; c.oppSkinMat = opp[0]; c.oppUniformMat = opp[1]; });

            string gm = "GameManagerCanvas";
            Add<Image>(gm + "/Notifications/OutOfTime");
            Add<Image>(gm + "/Notifications/TimeRunningOut");
            // A fixed PhotonView id of 1 gives the manager canvas the same view on both clients.
            Add<PhotonView>(gm, v => v.viewID = 1);
            Add<AudioSource>(gm);
            Add<SFXManager>(gm);
            Add<TurnTimer>(gm);
            MultiplayerLevelManager mlm = null;
            var tr = gm + "/Emoticons";
            var gui = Add<MultiplayerGUI>(gm, g =>
            {
                g.waitPlayerPanel = Obj(gm + "/WaitPlayerPanel");
                g.waitPlayerPanel.AddComponent<Animation>();
                g.waitPlayerPanel.AddComponent<CanvasGroup>();
                g.status = Add<Text>(gm + "/WaitPlayerPanel/Status");
                g.notificationText = Add<Text>(gm + "/NotificationPanel/Text");
                g.yourTurn = Obj(gm + "/YourTurn", false);
                g.yourTurn.AddComponent<Animation>();
                g.oppTurn = Obj(gm + "/OppTurn", false);
                g.afterGamePanel = Obj(gm + "/AfterGame", false);
                g.retryButton = Btn(gm + "/AfterGame/Retry", () => mlm.RetryButtonClick());
                g.leavePanel = Obj(gm + "/LeavePanel", false);
                g.chatP1Animator = Add<Animator>(tr + "/P1");
                g.chatP2Animator = Add<Animator>(tr + "/P2");
                g.emoticonP1 = Add<Image>(tr + "/P1/Emoticon");
                g.emoticonP2 = Add<Image>(tr + "/P2/Emoticon");
            });
            // the emoticons button opens the picker (chatP1Animator's Open trigger, whose clip shows it) and closes it; a picked emoticon goes to the opponent
            Btn(tr + "/Button", gui.ShowEmoticons);
            Obj(tr + "/P1/Picker", false);
            // e copies i because all iterations share one loop variable in C#. Without the copy,
            // every button would send the final index.
            for (int i = 0; i < gui.emoticons.Length; i++)
            {
                int e = i;
                Btn(tr + "/P1/Picker/Emoticon (" + i + ")", () => gui.SendEmoticonToOpponent(e));
            }
            // The controller has two states, Close then Open. Each is entered from Any State when
            // its same-named trigger is set, and its 0.3 s clip sets Picker to false or true.
            var chat = new AnimatorController();
            foreach (var (trigger, on) in new[] { ("Close", false), ("Open", true) })
                chat.layers[0].stateMachine.AddAnyStateTransition(chat.AddMotion(Clip(trigger, 0.3f, new[] { ("Picker", on) }))).AddCondition(AnimatorConditionMode.If, 0, trigger);
            // Only the P1 animator gets this picker controller.
            gui.chatP1Animator.runtimeAnimatorController = chat;
            Add<MultiplayerCoins>(gm, c =>
            {
                // The two three-coin pools both receive the Pot's transform.
                c.P1Pool = CoinPool(gm + "/Coins/P1Pool", 3, Obj(gm + "/Coins/Pot").transform);
                c.P2Pool = CoinPool(gm + "/Coins/P2Pool", 3, Obj(gm + "/Coins/Pot").transform);
            });
            Add<RetryPanel>(gm + "/AfterGame/RetryPanel");
            var profile = Add<OpponentProfileManager>(gm + "/OpponentProfile", o => o.opponentProfile = Obj(gm + "/OpponentProfile/Panel"));
            // Open loads the opponent profile before showing the panel.
            Btn(gm + "/OpponentProfile/Open", () => { profile.LoadProfile(); profile.ShowPanel(); });
            Btn(gm + "/OpponentProfile/Panel/Close", () => profile.HidePanel());
            mlm = Add<MultiplayerLevelManager>(gm, m => m.PauseScreen = Obj(gm + "/PauseScreen", false));
            Btn(gm + "/AfterGame/Home", () => mlm.LoadHome());
            Btn(gm + "/LeaveButton", () => mlm.LeaveByButton());
            Btn(gm + "/LeavePanel/Yes", () => mlm.AcceptLeave());
            Btn(gm + "/LeavePanel/No", () => mlm.CancelLeave());
        }

        /// <summary>
        /// Places a shoot-position marker at the given x and z, at the 0.11 m height Pitch gives
        /// the ball, and returns its transform for ShootPositionGenerator.
        /// </summary>
        static Transform Pos(string path, float x, float z)
        {
            var t = Obj(path).transform;
            t.position = new Vector3(x, 0.11f, z);
            return t;
        }
    }
}
