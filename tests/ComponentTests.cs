/*
 * Checks single components: the debug console, a toggle label's colours, the matching picture,
 * achievements and the GPGS manager, the online clock, and the singleton and star-pitch helpers.
 * Some tests drive a whole session through Home, while others call StandIn.Engine.Reset and Frame
 * directly to build objects and advance time by hand.
 */
using System;
using System.Linq;
using PlayFab.Internal;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ComponentTests
    {
        /// <summary>
        /// Starts a new player, accepts, waits, runs the commands and returns the output lines.
        /// </summary>
        static string[] Home(params string[] commands)
        {
            return Play.Lines(Play.Run(Play.NewPlayer(), new[] { "wait 3", "click Canvas/Accept", "wait 8" }.Concat(commands).ToArray()));
        }

        /// <summary>
        /// The error appears twice: once in the recorded log with no stack trace after it, and once
        /// in GetLogs with one. The back-quote key expands the console and a tap at 60, 1890
        /// collapses it.
        /// </summary>
        [Fact]
        public void DebugConsoleRecordsEachMessageOnceWithTracesOnlyInTheFullLog()
        {
            // a second Subscribe, then a PlayFab error (an empty display name) logged with its stack trace
            var lines = Home("call DebugConsole DebugConsole.Subscribe", "call Canvas/PlayFabTesting PlayfabTestingUIHandler.UpdateName", "wait 1",
                "get DebugConsole DebugConsole._log", "call DebugConsole DebugConsole.GetLogs",
                "key BackQuote", "wait 0.2", "get DebugConsole DebugConsole._expand", "shoot 60 1890", "wait 0.2", "get DebugConsole DebugConsole._expand");
            int[] at = Enumerable.Range(0, lines.Length).Where(i => lines[i] == "Error code: InvalidParams").ToArray();
            Assert.Equal(2, at.Length);
            Assert.NotEqual("at System.Environment.get_StackTrace()", lines[at[0] + 1]);
            Assert.Equal("at System.Environment.get_StackTrace()", lines[at[1] + 1]);
            // Only the last two booleans are the expand states; earlier commands may print True or
            // False too.
            Assert.Equal(new[] { "True", "False" }, lines.Where(l => l == "True" || l == "False").TakeLast(2));
        }

        [Fact]
        public void ToggleLabelTakesItsColourFromHoverAndState()
        {
            // the sound toggle starts on; hovered it turns off, the pointer leaves, it turns on again
            string label = "Canvas/SettingsWindow/Sound/Label", toggle = "call Canvas/SettingsWindow/Sound Toggle.OnPointerClick", color = "get " + label + " Text.color";
            var lines = Home("click Canvas/TopPannel/SettingsButton", "wait 0.5", "call " + label + " TextToggleIsOnTransition.OnPointerEnter", toggle, color,
                "call " + label + " TextToggleIsOnTransition.OnPointerExit", color, toggle, color);
            var colors = lines.Where(l => l.StartsWith("RGBA")).ToArray();
            // Turning off while hovered gives red, leaving while off gives gray, and turning on
            // again gives white.
            Assert.Equal(new[] { Color.red.ToString(), Color.gray.ToString(), Color.white.ToString() }, colors);
        }

        /// <summary>
        /// Six samples during the animation must hold at least two sprites; the four after
        /// StopAnimation must all be one.
        /// </summary>
        [Fact]
        public void MatchingPictureCyclesAndStopsOnRequest()
        {
            string pic = "Canvas/VSWindow/P2Picture", get = "get " + pic + " Image.sprite";
            var lines = Home(new[] { "click Canvas/BottomBar/GameModeButton", "wait 1", "click Canvas/OnlineWindow/Modes/Mode (0)", "wait 2",
                "call " + pic + " ProfilePicMatchAnimator.AnimateProfilePic" }
                .Concat(Enumerable.Repeat(new[] { "wait 0.05", get }, 6).SelectMany(x => x))
                .Concat(new[] { "call " + pic + " ProfilePicMatchAnimator.StopAnimation" })
                .Concat(Enumerable.Repeat(new[] { "wait 0.05", get }, 4).SelectMany(x => x)).ToArray());
            var seen = lines.Where(l => l.StartsWith("ProfilePics_")).ToArray();
            Assert.Equal(10, seen.Length);
            Assert.True(seen.Take(6).Distinct().Count() > 1);
            Assert.Single(seen.Skip(6).Distinct());
        }

        [Fact]
        public void AchievementsFollowTheProfileAndOneManagerStays()
        {
            // Of two managers added before a frame, the later is destroyed, as the Unity-style ==
            // null check shows, and Instance stays on the first.
            StandIn.Engine.Reset();
            var gpgs = new GameObject("GPGSManager").AddComponent<GPGSManager>();
            var copy = new GameObject("GPGSManager").AddComponent<GPGSManager>();
            StandIn.Engine.Frame(0.1f);
            Assert.True(copy == null);
            Assert.Same(gpgs, GPGSManager.Instance);
            // three rewarded videos bring the coins from 500 to 2000: the third reports the first gold achievement
            var lines = Home(Enumerable.Repeat(new[] { "click Canvas/RewardedVideoButton", "wait 1" }, 3).SelectMany(x => x).ToArray());
            // The achievement report must come on the line right after the last Give moneys.
            Assert.Equal(Array.FindLastIndex(lines, l => l == "Give moneys") + 1, Array.FindIndex(lines, l => l.StartsWith("Social:")));
            Assert.Equal(new[] { "Social: progress 100 on ACHIEVEMENT_ID_GOLD_1" }, lines.Where(l => l.StartsWith("Social:")).Distinct());
        }

        [Fact]
        public void OnlineTimeIsAskedOnceThenCountedFromRealTime()
        {
            StandIn.Engine.Reset();
            int asked = 0;
            // The failure message marks a time-server query; it must appear once across both
            // calls.
            Application.logMessageReceived += (m, s, t) => { if (m == "Could not get NTP time") asked++; };
            DateTime first = GlobalDateTime.GetOnlineDateTime();
            Assert.InRange((first - DateTime.UtcNow).TotalSeconds, -5, 5);
            for (int i = 0; i < 30; i++) StandIn.Engine.Frame(0.1f);
            // 30 frames of 0.1 s advance the online time by 3.0 s, to two decimal places.
            Assert.Equal(3.0, (GlobalDateTime.GetOnlineDateTime() - first).TotalSeconds, 2);
            Assert.Equal(1, asked);
        }

        public class Probe : SingletonMonoBehaviour<Probe>
        {
            public int inits;
            protected override void Initialize() { inits++; }
        }

        [Fact]
        public void HelpersKeepTheirRules()
        {
            // The first Probe becomes instance with one Initialize over two reads, and a second is
            // destroyed at once. After Reset, instance makes its own object named Probe.
            StandIn.Engine.Reset();
            var placed = new GameObject("Placed").AddComponent<Probe>();
            Assert.Same(placed, Probe.instance);
            Assert.Same(placed, Probe.instance);
            Assert.Equal(1, placed.inits);
            Assert.True(new GameObject("Other").AddComponent<Probe>() == null);
            StandIn.Engine.Reset();
            Assert.Equal("Probe", Probe.instance.name);

            var stars = new GameObject("Stars");
            var source = stars.AddComponent<AudioSource>();
            var clip = stars.AddComponent<ChangeAnimMainClip>();
            // Four plays give 0.25, 0.35, 0.4, then 0.4 again: the pitch stops rising at the
            // third.
            var pitches = Enumerable.Range(0, 4).Select(i => { clip.PlaySound(new AudioClip()); return source.pitch; }).ToArray();
            Assert.Equal(new[] { 0.25f, 0.35f, 0.4f, 0.4f }, pitches);
        }
    }
}
