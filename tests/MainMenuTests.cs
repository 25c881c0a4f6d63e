/*
 * Covers the MainMenu online panel: guest and Facebook login, account linking, matchmaking with a
 * coin fee, the panel's views and name editing, and the player's country flag. Scripts are put
 * together from command arrays. First is a new player's first start, Again a later start on the
 * same data, and Menu loads the MainMenu scene; Guest logs in as guest, and State, LogOut and Name
 * read the state or act on the panel. Run blocks on Play.RunAsync and passes extra settings, such
 * as Fb's Facebook id and name. Country sets GAME_COUNTRY around a run, and Id pulls the account
 * id out of a prefs dump.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static Tests.Play;

namespace Tests
{
    // The "MainMenu" online panel, reached from Home through the scene loader there (LevelLoader.LoadMyLevel).
    public class MainMenuTests
    {
        /// <summary>
        /// P is the panel's path, and M the prefix for reading MultiplayerManager fields on it; M
        /// ends in a dot, so the field name is appended directly.
        /// </summary>
        const string P = "MultiplayerPanel", M = "MultiplayerPanel MultiplayerManager.";
        /// <summary>
        /// First accepts the opening screen on new data. Again only waits, for a start on data that
        /// has already accepted.
        /// </summary>
        static readonly string[] First = { "wait 2", "click Canvas/Accept", "wait 6" }, Again = { "wait 8" };
        static readonly string[] Menu = { "call SceneLoader LevelLoader.LoadMyLevel MainMenu", "wait 2" };
        /// <summary>
        /// Online, then Guest; a script that has already clicked Online skips the first entry with
        /// Skip(1).
        /// </summary>
        static readonly string[] Guest = { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Guest", "wait 4" };
        static readonly string[] State = { "get " + M + "currentState", "get " + M + "loadingText.text" };
        static readonly string[] LogOut = { "click " + P + "/LogOut", "wait 1", "get " + M + "currentState" };
        /// <summary>
        /// Reads the top panel's flag sprite, which prints as a flagSprites index.
        /// </summary>
        const string Flag = "get Canvas/TopPannel TopPannelInfo.PlayerFlag.sprite";

        /// <summary>
        /// Unlike the Script in GearTests, entries are not split at newlines.
        /// </summary>
        static string[] Script(params string[][] parts) => parts.SelectMany(p => p).ToArray();
        static string[] Name(string name) => new[] { "click " + P + "/playerPanel/Profile", "type " + P + "/profilePanel/NameInput " + name, "click " + P + "/Back" };
        static string[] Fb(string id, string name) => new[] { "--fb-id", id, "--fb-name", name };
        /// <summary>
        /// Blocks on Result, so the caller waits for the game run to finish; the settings follow
        /// the commands as a params array.
        /// </summary>
        static string Run(string data, string[] commands, params string[] settings) => Play.RunAsync(data, commands, settings).Result;
        /// <summary>
        /// Takes the text after the last escaped "id": key, which is 7 characters long, up to the
        /// next comma, so the last prefs dump in the output decides.
        /// </summary>
        static string Id(string output) => output.Substring(output.LastIndexOf("\\\"id\\\":") + 7).Split(',')[0];

        /// <summary>
        /// GAME_COUNTRY is process-wide; it is set before run and cleared in finally, even when run
        /// throws, so runs that finish inside run see the code.
        /// </summary>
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
            // The state is read once Online is clicked, then the guest login, state and loading
            // text, and the player count. Back and Online again lead straight to mode selection.
            string output = Play.Run(p, Script(First, Menu, new[] { "click " + P + "/mainScreen/Online", "get " + M + "currentState" }, Guest.Skip(1).ToArray(), State,
                new[] { "get " + M + "countText.text", "click " + P + "/Back", "click " + P + "/mainScreen/Online", "get " + M + "currentState", "prefs" }));
            // the first start made the user, the panel's guest login finds it
            InOrder(output, "Welcome! We're creating a new profile just for you...", "NOT_LOGGED", "SELECTING_MODE", "Data successfully loaded, connecting to game servers...", "SELECTING_MODE", "*\"IsUserLogged\": 1");
            // The count text right after the loading text must start with a digit from 1 to 9, so
            // at least one player is counted.
            Assert.Matches("game servers...\\s*\\n[1-9]", output);
            // A restart on the same data logs in as guest again and reaches mode selection.
            output = Play.Run(p, Script(Again, Menu, Guest, State));
            InOrder(output, "SELECTING_MODE", "Data successfully loaded, connecting to game servers...");
        }

        [Fact]
        public void FacebookLinksTheGuestAccountWithItsNameAndAnotherDeviceFindsIt()
        {
            // Logs in as guest, logs out, then logs in with Facebook id 10101 as Lia, which links
            // the guest account; the prefs dump must hold the name Lia.
            string output = Run(Play.NewPlayer(), Script(First, Menu, Guest, LogOut,
                new[] { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Facebook", "wait 5" }, State,
                new[] { "get " + M + "_linkedAccount", "get " + M + "nameInput.text", "prefs" }, LogOut), Fb("10101", "Lia"));
            InOrder(output, "Disconnected from photon", "MAIN_SCREEN", "SELECTING_MODE", "Linking account to Facebook...", "True", "Lia", "*\\\"name\\\":\\\"Lia\\\"", "Disconnected from photon", "MAIN_SCREEN");
            // The id in this run's last prefs dump is the account that was linked.
            string id = Id(output);
            // A fresh data directory with the same Facebook id must load that account. The
            // expected id is followed by a comma, so a longer id with the same start does not
            // pass.
            output = Run(Play.NewPlayer(), Script(First, Menu, new[] { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Facebook", "wait 5" }, State,
                new[] { "get " + M + "nameInput.text", "prefs" }), Fb("10101", "Lia"));
            InOrder(output, "SELECTING_MODE", "Data successfully loaded, connecting to game servers...", "Lia", "*\\\"id\\\":" + id + ",");
        }

        [Fact]
        public void TwoPlayersPickAModeMatchPayTheFeeAndLoadTheMatchWithEachOthersNames()
        {
            // pic reads the opponent picture while searching; names reads the opponent's name in
            // the match scene.
            string pic = "get " + M + "oppPic.sprite", names = "get GameManagerCanvas MultiplayerGUI.name_opponent.text", p = Play.NewPlayer();
            // a new device's first login, Facebook in the panel, gets a user; on the next start Home connects it, and it comes to the panel connected
            string first = Run(p, Script(First, Menu, new[] { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Facebook", "wait 5" }, State), Fb("10301", "Alba"));
            InOrder(first, "SELECTING_MODE", "Linking account to Facebook...");
            // each stays until the other has saved: a player who closes the game loses the match
            var a = Play.RunAsync(p, Script(Again, Menu, new[] { "get " + M + "currentState" }, Name("Alma"), new[] { "wait 3", "click " + P + "/modesScreen/Mode (0)", "wait 1", "get " + M + "currentState", pic, "wait 0.2", pic, "wait 12", "scene", names, "prefs", "wait 5" }), Fb("10301", "Alba"));
            // B is a new guest named Beto that picks the same mode.
            var b = Play.RunAsync(Play.NewPlayer(), Script(First, Menu, Guest, Name("Beto"), new[] { "wait 4", "click " + P + "/modesScreen/Mode (0)", "wait 9", "scene", names, "prefs", "wait 5" }));
            // Each player's saved profile ends at 400 coins after paying to play.
            InOrder(a.Result, "SELECTING_MODE", "MATCHING", "MultiPlayerScene", "Beto", "*\\\"coin\\\":400,");
            // the opponent's picture cycles from the first search on
            var lines = Play.Lines(a.Result);
            // Among the ProfilePics_ lines after MATCHING, the first two must differ: the two
            // reads 0.2 seconds apart show different pictures.
            Assert.Equal(2, lines.Skip(Array.IndexOf(lines, "MATCHING")).Where(l => l.StartsWith("ProfilePics_")).Take(2).Distinct().Count());
            InOrder(b.Result, "MultiPlayerScene", "Alma", "*\\\"coin\\\":400,");
        }

        [Fact]
        public void MatchingWaitsInARoomUntilCancelAndTooFewCoinsAreRefused()
        {
            // Picks Mode (0), waits in the room it created, then cancels and returns to mode
            // selection.
            string output = Play.Run(Play.NewPlayer(), Script(First, Menu, Guest, new[]
            {
                "click " + P + "/modesScreen/Mode (0)", "wait 6", "get " + M + "currentState",
                "click " + P + "/matchingPanel/Cancel", "wait 1", "get " + M + "currentState",
            }));
            InOrder(output, "User created room succesfully", "MATCHING", "User left room", "SELECTING_MODE");
            string poor = Play.NewPlayer();
            // This player's saved profile has 50 coins, under the 100 minimum the error names.
            File.WriteAllText(Path.Combine(poor, "PlayerPrefs.json"), "{\"GDPR\": 1, \"LocalUser\": \"{\\\"coin\\\":50}\"}");
            // Picking the mode leaves the state at SELECTING_MODE and sets the coin error text.
            output = Play.Run(poor, Script(Again, Menu, Guest, new[] { "click " + P + "/modesScreen/Mode (0)", "get " + M + "currentState", "get " + M + "errorText.text" }));
            InOrder(output, "SELECTING_MODE", "YOU DON'T HAVE ENOUGH COINS (100 minimum)");
        }

        [Fact]
        public void ViewsGoBackThroughTheScreensAndTheNameEditKeepsOnlyValidNames()
        {
            // a server of its own: there Ivo is Zoe's only Facebook friend who plays
            using var server = Play.NewServer();
            // Every run in this test is pointed at this server.
            string[] own = { "--server", server.Url };
            // Ivo signs in with Facebook once from Home, so the server knows him as a player; his
            // output is not checked.
            Run(Play.NewPlayer(), new[] { "wait 2", "click Canvas/Accept", "wait 6", "click Canvas/BottomBar/GameModeButton", "wait 1", "click Canvas/TopPannel/FacebookButton", "wait 4" }, Fb("10201", "Ivo").Concat(own).ToArray());
            string p = Play.NewPlayer(), names = "get " + P + "/profilePanel PlayerPanel.playerName.text";
            // p's first run creates a guest user on the same server.
            Run(p, Script(First, Menu, Guest), own);
            // Zoe's run on p: Facebook login from Home, then in the panel; friend list with Ivo's
            // entry, his profile, Back twice, Store, then Profile. Five names are typed, each
            // followed by a prefs dump.
            string output = Run(p, Script(Again, new[] { "click Canvas/BottomBar/GameModeButton", "wait 1", "click Canvas/TopPannel/FacebookButton", "wait 5" }, Menu,
                new[] { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Facebook", "wait 5", "click " + P + "/Friends", "wait 3", "get " + M + "currentState",
                    "tree " + P + "/friendListPanel/Scroll/Content", "click " + P + "/friendListPanel/Scroll/Content/FriendPanel(Clone)", "get " + M + "currentState",
                    "get UIScripts FriendUI.friendName.text", "click " + P + "/Back", "get " + M + "currentState", "click " + P + "/Back", "get " + M + "currentState",
                    "click " + P + "/playerPanel/Store", "get " + M + "currentState", "click " + P + "/Back", "click " + P + "/playerPanel/Profile", "get " + M + "currentState" },
                new[] { "Olga", "Al", "Bad/Name", "It's", "AVeryLongNameIndeed" }.SelectMany(n => new[] { "type " + P + "/profilePanel/NameInput " + n, "prefs" }).ToArray(),
                new[] { "click " + P + "/Back", "get " + M + "currentState" }, LogOut, new[] { "tree " + P + "/friendListPanel/Scroll/Content" }), Fb("10202", "Zoe").Concat(own).ToArray());
            InOrder(output, "FRIENDLISTVIEW", "*FriendPanel(Clone)", "FRIENDPROFILEVIEW", "Ivo", "FRIENDLISTVIEW", "SELECTING_MODE", "STOREVIEW", "PROFILEVIEW");
            // Each prefs dump has one LocalUser line; splitting on the key and cutting at the line
            // end gives one string per dump.
            var prefs = output.Split("\"LocalUser\"").Skip(1).Select(s => s.Substring(0, s.IndexOf('\n'))).ToArray();
            Assert.Equal(5, prefs.Length);
            // Only Olga is accepted; Al, Bad/Name, It's and AVeryLongNameIndeed each leave the
            // saved name as Olga.
            Assert.All(prefs, s => Assert.Contains("\\\"name\\\":\\\"Olga\\\"", s));
            // After the last dump, Back returns to mode selection, LogOut disconnects to the main
            // screen, and the friend list content is printed.
            InOrder(output.Substring(output.LastIndexOf("\"LocalUser\"")), "SELECTING_MODE", "Disconnected from photon", "MAIN_SCREEN", "+ Content [Reordenator]");
            // From the last Content node on there is no FriendPanel clone, so logout emptied the
            // list.
            Assert.DoesNotContain("Clone", output.Substring(output.LastIndexOf("+ Content")));
        }

        [Fact]
        public void AFirstTimeUsersFlagComesFromTheCountryAndStays()
        {
            // the first start gives the flag, also to a player who never opens the panel
            string home = Play.NewPlayer(), menu = Play.NewPlayer();
            // Both runs start inside Country and are awaited there through Result, so GAME_COUNTRY
            // stays AR until both finish. home only starts and reads the flag; menu also logs in
            // from the panel.
            var first = Country("AR", () => new[] { Play.RunAsync(home, First.Append(Flag).ToArray()), Play.RunAsync(menu, Script(First, Menu, Guest)) }.Select(t => t.Result).ToArray());
            InOrder(first[0], "flagSprites (10) (UnityEngine.Sprite)");
            // The later starts run under US, yet both players keep flag 10.
            var again = Country("US", () => new[] { Play.RunAsync(home, Again.Append(Flag).ToArray()), Play.RunAsync(menu, Again.Append(Flag).ToArray()) }.Select(t => t.Result).ToArray());
            InOrder(again[0], "flagSprites (10) (UnityEngine.Sprite)");
            InOrder(again[1], "flagSprites (10) (UnityEngine.Sprite)");
        }

        [Fact]
        public void AProfileSavedAheadOfItsDatabaseRowGoesUpBeforeHome()
        {
            // a save from before this device had a database user: its new row has no games, so the start sends the saved profile
            string p = Play.NewPlayer();
            // Saved profile with flag 5, 900 coins, 3 games and 2 wins, on a player whose server
            // row is new.
            File.WriteAllText(Path.Combine(p, "PlayerPrefs.json"), "{\"GDPR\": 1, \"LocalUser\": \"{\\\"flag\\\":5,\\\"coin\\\":900,\\\"totalgames\\\":3,\\\"wongames\\\":2}\"}");
            InOrder(Play.Run(p, "wait 5", "scene"), "Home");
            var row = Row(Path.GetFileName(p));
            // The row now holds the saved coins and games, so the start sent the profile before
            // Home came up.
            Assert.Equal((900, 3, 2), ((int)row["coin"], (int)row["totalgames"], (int)row["wongames"]));
        }

        [Fact]
        public void NoGeolocationTimesTheLoginOutAndGivesTheFixedFlagAnUnknownCountryLeavesTheDefault()
        {
            // an unknown country leaves the default flag, which the account's Facebook login on another device asks again, and with no answer times out
            string[] fb = { "click " + P + "/mainScreen/Online", "click " + P + "/loginScreen/Facebook", "wait 5" };
            // Under country ZZ the flag reads 0, and the Facebook login as 10401 Noa reaches mode
            // selection.
            InOrder(Country("ZZ", () => Run(Play.NewPlayer(), Script(First, new[] { Flag }, Menu, fb, State), Fb("10401", "Noa"))), "flagSprites (0) (UnityEngine.Sprite)", "SELECTING_MODE");
            // A second device under country none with the same Facebook id: the flag reads 55, and
            // the state goes from LOGGING to NOT_LOGGED with the server error after a 58 second
            // wait.
            string output = Country("none", () => Run(Play.NewPlayer(), Script(First, new[] { Flag }, Menu, fb, new[] { "get " + M + "currentState", "wait 58" }, State, new[] { "get " + M + "errorText.text" }), Fb("10401", "Noa")));
            InOrder(output, "flagSprites (55) (UnityEngine.Sprite)", "LOGGING", "NOT_LOGGED", "*", "COULDN'T REACH SERVERS");
        }
    }
}
