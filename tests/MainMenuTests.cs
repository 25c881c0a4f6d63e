using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
    // The "MainMenu" online panel, reached from Home through the scene loader there (LevelLoader.LoadMyLevel).
    public class MainMenuTests
    {
        const string P = "MultiplayerPanel", M = "MultiplayerPanel MultiplayerManager.";
        static readonly string[] First = { "wait 2", "click Canvas/Accept", "wait 6" }, Again = { "wait 8" };
        static readonly string[] Menu = { "call SceneLoader LevelLoader.LoadMyLevel MainMenu", "wait 2" };
        static readonly string[] Guest = { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Guest", "wait 4" };
        static readonly string[] State = { "get " + M + "currentState", "get " + M + "loadingText.text" };
        static readonly string[] LogOut = { "click " + P + "/LogOut", "wait 1", "get " + M + "currentState", "call DataBaseManager PhotonConnection.IsConnected" };
        const string Flag = "get Canvas/TopPannel TopPannelInfo.PlayerFlag.sprite";

        static string[] Script(params string[][] parts) => parts.SelectMany(p => p).ToArray();
        static string[] Name(string name) => new[] { "click " + P + "/playerPanel/Profile", "type " + P + "/profilePanel/NameInput " + name, "click " + P + "/Back" };
        static string[] Fb(string id, string name) => new[] { "--fb-id", id, "--fb-name", name };
        static string Run(string data, string[] commands, params string[] settings) => Play.RunAsync(data, commands, settings).Result;
        static string Id(string output) => output.Substring(output.LastIndexOf("\\\"id\\\":") + 7).Split(',')[0];

        /// <summary>Each expected answer appears in the output after the one before it ("*..." : a line holding it).</summary>
        static void InOrder(string output, params string[] expected)
        {
            var lines = Play.Lines(output);
            int at = -1;
            foreach (string e in expected)
            {
                int i = Array.FindIndex(lines, at + 1, l => l == e || e[0] == '*' && l.Contains(e.Substring(1)));
                Assert.True(i > at, "missing \"" + e + "\" after line " + at + " in:\n" + output);
                at = i;
            }
        }

        static T Country<T>(string code, Func<T> run)
        {
            Environment.SetEnvironmentVariable("GAME_COUNTRY", code);
            try { return run(); }
            finally { Environment.SetEnvironmentVariable("GAME_COUNTRY", null); }
        }

        [Fact]
        public void GuestLoginMakesANewUserAndARestartFindsIt()
        {
            string p = Play.NewPlayer();
            string output = Play.Run(p, Script(First, Menu, new[] { "click " + P + "/mainScreen/Online", "get " + M + "currentState" }, Guest.Skip(1).ToArray(), State,
                new[] { "get " + M + "countText.text", "click " + P + "/Back", "click " + P + "/mainScreen/Online", "get " + M + "currentState", "prefs" }));
            InOrder(output, "NOT_LOGGED", "SELECTING_MODE", "Welcome! We're creating a new profile just for you...", "SELECTING_MODE", "*\"IsUserLogged\": 1");
            Assert.Matches("just for you...\\s*\\n[1-9]", output);
            output = Play.Run(p, Script(Again, Menu, Guest, State));
            InOrder(output, "SELECTING_MODE", "Data successfully loaded, connecting to game servers...");
        }

        [Fact]
        public void FacebookLinksTheGuestAccountWithItsNameAndAnotherDeviceFindsIt()
        {
            string output = Run(Play.NewPlayer(), Script(First, Menu, Guest, LogOut,
                new[] { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Facebook", "wait 5" }, State,
                new[] { "get " + M + "_linkedAccount", "get " + M + "nameInput.text", "prefs" }, LogOut), Fb("10101", "Lia"));
            InOrder(output, "MAIN_SCREEN", "False", "SELECTING_MODE", "Linking account to Facebook...", "True", "Lia", "*\\\"name\\\":\\\"Lia\\\"", "MAIN_SCREEN", "False");
            string id = Id(output);
            output = Run(Play.NewPlayer(), Script(First, Menu, new[] { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Facebook", "wait 5" }, State,
                new[] { "get " + M + "nameInput.text", "prefs" }), Fb("10101", "Lia"));
            InOrder(output, "SELECTING_MODE", "Data successfully loaded, connecting to game servers...", "Lia", "*\\\"id\\\":" + id + ",");
        }

        [Fact]
        public void TwoPlayersPickAModeMatchPayTheFeeAndLoadTheMatchWithEachOthersNames()
        {
            string matching = "get " + P + "/matchingPanel ProfilePicMatchAnimator._animating", names = "get GameManagerCanvas MultiplayerGUI.name_opponent.text";
            // each stays until the other has saved: a player who closes the game loses the match
            var a = Play.RunAsync(Play.NewPlayer(), Script(First, Menu, Guest, Name("Alba"), new[] { "click " + P + "/modesScreen/Mode (0)", "wait 1", "get " + M + "currentState", matching, "wait 12", "scene", names, "prefs", "wait 5" }));
            var b = Play.RunAsync(Play.NewPlayer(), Script(First, Menu, Guest, Name("Beto"), new[] { "wait 4", "click " + P + "/modesScreen/Mode (0)", "wait 9", "scene", names, "prefs", "wait 5" }));
            InOrder(a.Result, "MATCHING", "True", "MultiPlayerScene", "Beto", "*\\\"coin\\\":400,");
            InOrder(b.Result, "MultiPlayerScene", "Alba", "*\\\"coin\\\":400,");
        }

        [Fact]
        public void MatchingWaitsInARoomUntilCancelAndTooFewCoinsAreRefused()
        {
            string output = Play.Run(Play.NewPlayer(), Script(First, Menu, Guest, new[]
            {
                "click " + P + "/modesScreen/Mode (0)", "wait 6", "get " + M + "currentState", "call DataBaseManager PhotonConnection.IsRoomMaster",
                "click " + P + "/matchingPanel/Cancel", "wait 1", "get " + M + "currentState", "call DataBaseManager PhotonConnection.IsRoomMaster",
            }));
            InOrder(output, "MATCHING", "True", "SELECTING_MODE", "False");
            string poor = Play.NewPlayer();
            File.WriteAllText(Path.Combine(poor, "PlayerPrefs.json"), "{\"GDPR\": 1, \"LocalUser\": \"{\\\"coin\\\":50}\"}");
            output = Play.Run(poor, Script(Again, Menu, Guest, new[] { "click " + P + "/modesScreen/Mode (0)", "get " + M + "currentState", "get " + M + "errorText.text" }));
            InOrder(output, "SELECTING_MODE", "YOU DON'T HAVE ENOUGH COINS (100 minimum)");
        }

        [Fact]
        public void ViewsGoBackThroughTheScreensAndTheNameEditKeepsOnlyValidNames()
        {
            Run(Play.NewPlayer(), new[] { "wait 2", "click Canvas/Accept", "wait 6", "click Canvas/BottomBar/GameModeButton", "wait 1", "click Canvas/TopPannel/FacebookButton", "wait 4" }, Fb("10201", "Ivo"));
            string p = Play.NewPlayer(), names = "get " + P + "/profilePanel PlayerPanel.playerName.text";
            Play.Run(p, Script(First, Menu, Guest));
            string output = Run(p, Script(Again, new[] { "click Canvas/BottomBar/GameModeButton", "wait 1", "click Canvas/TopPannel/FacebookButton", "wait 5" }, Menu,
                new[] { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Facebook", "wait 5", "click " + P + "/Friends", "wait 3", "get " + M + "currentState",
                    "tree " + P + "/friendListPanel/Scroll/Content", "call " + M + "ShowFullFriendProfile 0", "get " + M + "currentState",
                    "click " + P + "/Back", "get " + M + "currentState", "click " + P + "/Back", "get " + M + "currentState",
                    "click " + P + "/playerPanel/Store", "get " + M + "currentState", "click " + P + "/Back", "click " + P + "/playerPanel/Profile", "get " + M + "currentState" },
                new[] { "Olga", "Al", "Bad/Name", "It's", "AVeryLongNameIndeed" }.SelectMany(n => new[] { "type " + P + "/profilePanel/NameInput " + n, "prefs" }).ToArray(),
                new[] { "click " + P + "/Back", "get " + M + "currentState" }, LogOut, new[] { "tree " + P + "/friendListPanel/Scroll/Content" }), Fb("10202", "Zoe"));
            InOrder(output, "FRIENDLISTVIEW", "*FriendPanel(Clone)", "FRIENDPROFILEVIEW", "FRIENDLISTVIEW", "SELECTING_MODE", "STOREVIEW", "PROFILEVIEW");
            var prefs = output.Split("\"LocalUser\"").Skip(1).Select(s => s.Substring(0, s.IndexOf('\n'))).ToArray();
            Assert.Equal(5, prefs.Length);
            Assert.All(prefs, s => Assert.Contains("\\\"name\\\":\\\"Olga\\\"", s));
            InOrder(output.Substring(output.LastIndexOf("\"LocalUser\"")), "SELECTING_MODE", "MAIN_SCREEN", "False", "+ Content [Reordenator]");
            Assert.DoesNotContain("Clone", output.Substring(output.LastIndexOf("+ Content")));
        }

        [Fact]
        public void AFirstTimeUsersFlagComesFromTheCountryAndStays()
        {
            string us = Play.NewPlayer(), ar = Play.NewPlayer();
            Task.WaitAll(Play.RunAsync(us, Script(First, Menu, Guest)), Play.RunAsync(ar, Script(First, Menu, Guest)));
            InOrder(Country("US", () => Play.Run(us, Again.Append(Flag).ToArray())), "flagSprites (25) (UnityEngine.Sprite)");
            var again = Country("AR", () => new[] { Play.RunAsync(ar, Again.Append(Flag).ToArray()), Play.RunAsync(us, Again.Append(Flag).ToArray()) }.Select(t => t.Result).ToArray());
            InOrder(again[0], "flagSprites (10) (UnityEngine.Sprite)");
            InOrder(again[1], "flagSprites (25) (UnityEngine.Sprite)");
        }

        [Fact]
        public void NoGeolocationTimesTheLoginOutAndGivesTheFixedFlagAnUnknownCountryLeavesTheDefault()
        {
            string p = Play.NewPlayer();
            string output = Country("none", () => Play.Run(p, Script(First, Menu, Guest, LogOut, Guest, new[] { "get " + M + "currentState", "wait 58" }, State, new[] { "get " + M + "errorText.text" })));
            InOrder(output, "LOGGING", "NOT_LOGGED", "*", "COULDN'T REACH SERVERS");
            InOrder(Country("ZZ", () => Play.Run(p, Again.Append(Flag).ToArray())), "flagSprites (0) (UnityEngine.Sprite)");
            InOrder(Country("none", () => Play.Run(p, Again.Append(Flag).ToArray())), "flagSprites (55) (UnityEngine.Sprite)");
        }
    }
}
