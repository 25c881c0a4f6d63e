using System;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class PlayFabTests
    {
        const string Panel = "Canvas/PlayFabTesting", Message = "tree Canvas/PlayFabTesting/playFabMessage", Acc = "AccountConflictComparer";
        static readonly string[] Home = { "wait 2", "click Canvas/Accept", "wait 7" };
        static readonly Random random = new Random();

        static string[] Script(params object[] parts) => parts.SelectMany(p => p as string[] ?? new[] { (string)p }).ToArray();
        static Task<string> RunAsync(string data, string facebookId, params object[] commands) =>
            Play.RunAsync(data, Script(commands), "--fb-id", facebookId, "--fb-name", "Ana");
        static string Run(string data, string facebookId, params object[] commands) => RunAsync(data, facebookId, commands).Result;

        /// <summary>The PlayFab ids the output shows (answers of "get ... currentUserId" and the panel).</summary>
        static string[] Ids(string output) => Regex.Matches(output, @"\b[0-9A-F]{16}\b").Select(m => m.Value).ToArray();

        /// <summary>The last "prefs" answer, with the saved profile.</summary>
        static (JsonElement prefs, JsonElement user) Prefs(string output)
        {
            var lines = Play.Lines(output);
            int end = Array.LastIndexOf(lines, "}"), start = Array.LastIndexOf(lines, "{", end);
            var prefs = JsonDocument.Parse(string.Join("\n", lines.Skip(start).Take(end - start + 1))).RootElement;
            return (prefs, JsonDocument.Parse(prefs.GetProperty("LocalUser").GetString()).RootElement);
        }

        static string Text(string path) => "get " + Acc + "/" + path + " TextMeshProUGUI.text";

        [Fact]
        public void DeviceSignInCreatesTheAccountAndFindsItWithItsNameOnTheNextRun()
        {
            string data = Play.NewPlayer(), name = "Kim" + random.Next(100000);
            string first = Play.Run(data, Script(Home, "get PlayFabHandler PlayFabHandler.currentUserId",
                "type " + Panel + "/nameInput " + name, "click " + Panel + "/UpdateName", "wait 1", Message));
            string again = Play.Run(data, "wait 8", "get PlayFabHandler PlayFabHandler.currentUserId", "get PlayFabHandler PlayFabHandler.userName");
            Assert.Contains("+ playFabMessage [Text] \"New name: " + name + "\"", first);
            Assert.Single(Ids(first));
            Assert.Equal(Ids(first), Ids(again));
            Assert.Contains(name, Play.Lines(again));
        }

        [Fact]
        public void FailedSignInIsReportedAndThePanelSurvivesBadInput()
        {
            // no device id: the sign-in at the start fails, and so does the device sign-in a Facebook logout falls back to
            string output = Play.RunAsync(Play.NewPlayer(), Script(Home, "scene", "get PlayFabHandler PlayFabHandler.current_state",
                "type " + Panel + "/valueInput 12x", "click " + Panel + "/UpdateStatistic", Message,
                "type " + Panel + "/valueInput 300", "click " + Panel + "/UpdateStatistic", "wait 1", Message,
                "call FacebookManager FacebookManager.FBLogOut", "wait 1"), "--device", "").Result;
            var lines = Play.Lines(output);
            Assert.Contains("Home", lines);
            Assert.Contains("LOGGED_OUT", lines);
            Assert.Equal(2, Regex.Matches(output, "\"There was an error updating value.\"").Count);
            Assert.Contains("Error: Error code: NotAuthenticated", lines);
            // each failed device sign-in is handled as a login (onLoginEvent(message, false)), the one after the logout too
            Assert.Equal(2, lines.Where((l, i) => l == "Error: LOGIN" && lines[i + 1].StartsWith("Error: /Client/LoginWithAndroidDeviceID: 400 InvalidParams")).Count());
        }

        [Fact]
        public void PanelUpdatesAndReadsTheStatisticAndTheLeaderboardOrdersPlayersWithTheirNames()
        {
            string low = "Low" + random.Next(100000), high = "High" + random.Next(100000);
            string[] Player(string name, int value) => Script(Home, "type " + Panel + "/valueInput " + value, "click " + Panel + "/UpdateStatistic", "wait 1", Message,
                "click " + Panel + "/GetValue", "wait 1", Message, "click " + Panel + "/GetVersion", "wait 1", Message,
                "type " + Panel + "/nameInput " + name, "click " + Panel + "/UpdateName", "wait 1", Message);
            string first = Play.Run(Play.NewPlayer(), Player(low, 300));
            string second = Play.Run(Play.NewPlayer(), Script(Player(high, 700), "click " + Panel + "/Leaderboard", "wait 1", Message));
            foreach (var (o, name, value) in new[] { (first, low, 300), (second, high, 700) })
            {
                var lines = Play.Lines(o);
                int at = Array.IndexOf(lines, "+ playFabMessage [Text] \"VALUE UPDATED!\"");
                Assert.True(at > 0, o);
                Assert.Equal(new[] { "Statistic Value: " + value, "VERSION: 0", "New name: " + name },
                    lines.Skip(at + 1).Where(l => l.StartsWith("+ playFabMessage")).Select(l => l.Split('"')[1]).Take(3));
            }
            var board = Regex.Matches(second, @"PlayFabId: (\w+)\s+Name: (\w*)\s+Value: (\d+)\s+Position: (\d+)").Select(m => m.Groups).ToList();
            int h = board.FindIndex(g => g[2].Value == high), l = board.FindIndex(g => g[2].Value == low);
            Assert.True(h >= 0 && l > h, second);
            Assert.Equal(("700", "300"), (board[h][3].Value, board[l][3].Value));
            Assert.Equal(int.Parse(board[h][4].Value) + l - h, int.Parse(board[l][4].Value));
        }

        [Fact]
        public void CloudSaveReachesOtherDevicesThroughTheConflictScreenWithBothChoicesAndLogoutUnlinks()
        {
            string fb = "77" + random.Next(1000000, 9999999), a = Play.NewPlayer();
            string[] signIn = { "call FacebookManager FacebookManager.FacebookLogin", "wait 3" };
            string[] compare = { "tree " + Acc + "/warningPopUp", "click " + Acc + "/warningPopUp/Continue", Text("localCoins"), Text("cloudCoins"), Text("cloudProgress") };

            // A links the Facebook account to its new, empty PlayFab account while B plays and saves; then B signs in with the same
            // Facebook account: A's account is empty, so B's save goes up and takes the link
            var first = RunAsync(a, fb, Home, "get PlayFabHandler PlayFabHandler.currentUserId", signIn);
            string b = Run(Play.NewPlayer(), fb, Home, "click Canvas/DetailsWindow/Play", "wait 3", "click Canvas/TutorialMessage/Close",
                "shoot 3 2", "wait 2.5", "shoot 0 1", "wait 2.5", "shoot -3 2", "wait 6", "click Canvas/AfterGame/Home", "wait 6", signIn, "wait 1", "tree " + Acc, "prefs");
            string a1 = first.Result;
            Assert.Contains("Facebook account successfully linked", a1);
            Assert.Contains("LinkedAccountAlreadyClaimed", b);
            Assert.Contains("Updating player name to Ana", b);
            Assert.Contains("- warningPopUp", b);
            var (bPrefs, bUser) = Prefs(b);
            Assert.NotEqual(500, bUser.GetProperty("coin").GetInt32());

            // C compares its new save with B's and takes the cloud one
            string cData = Play.NewPlayer();
            string c = Run(cData, fb, Home, signIn, compare, "click " + Acc + "/comparePopUp/Cloud", "click " + Acc + "/warningErasePopUp/Yes", "wait 3", "tree " + Acc, "prefs");
            string coins = bUser.GetProperty("coin").ToString(), levels = bPrefs.GetProperty("BestPerLevel").GetString();
            InOrder(c, "+ warningPopUp", "500", coins, levels.Split(',').Length.ToString(), "- comparePopUp");
            var (cPrefs, cUser) = Prefs(c);
            foreach (string key in new[] { "BestPerLevel", "Lives", "MaxLives", "UniformsUnlocked", "BootsUnlocked", "BallsUnlocked", "AdsOff" })
                Assert.Equal(bPrefs.GetProperty(key).ToString(), cPrefs.GetProperty(key).ToString());
            foreach (string key in new[] { "coin", "level", "currentexp" })
                Assert.Equal(bUser.GetProperty(key).ToString(), cUser.GetProperty(key).ToString());
            // C's database row holds the cloud's profile under C's id: C starts again, also as a guest, with the cloud's coins
            var row = Row(System.IO.Path.GetFileName(cData));
            Assert.Equal((coins, cUser.GetProperty("id").ToString()), (row["coin"].ToString(), row["id"].ToString()));
            foreach (string facebookId in new[] { fb, "" })
                Assert.Equal(coins, Prefs(Run(cData, facebookId, "wait 8", "prefs")).user.GetProperty("coin").ToString());

            // D keeps its own save against C's (B's) and uploads it, then logs out of Facebook: the device is relinked and Facebook unlinked
            string d = Run(Play.NewPlayer(), fb, Home, signIn, compare, "click " + Acc + "/comparePopUp/Local", "click " + Acc + "/warningErasePopUp/Yes", "wait 3",
                "tree " + Acc, "call FacebookManager FacebookManager.FBLogOut", "wait 2", "prefs");
            InOrder(d, "+ warningPopUp", "500", coins, levels.Split(',').Length.ToString(), "- comparePopUp", "Account unlinked!");
            Assert.Equal(500, Prefs(d).user.GetProperty("coin").GetInt32());

            // A, restarted with Facebook, finds no PlayFab account for it any more; the panel's Login signs in with the device again
            string a2 = Run(a, fb, "wait 8", "get PlayFabHandler PlayFabHandler.current_state", "click " + Panel + "/Login", "wait 1", Message);
            Assert.Contains("LOGGED_OUT", Play.Lines(a2));
            Assert.Contains("+ playFabMessage [Text] \"" + Ids(a1).Single() + "\"", a2);

            // E never bought gear nor played a level: a video's coins go up with the whole save, so F's conflict screen shows it and F takes it
            string fb2 = "78" + random.Next(1000000, 9999999);
            Run(Play.NewPlayer(), fb2, Home, "click Canvas/RewardedVideoButton", "wait 1", signIn);
            string f = Run(Play.NewPlayer(), fb2, Home, signIn, compare, Text("cloudGear"),
                "click " + Acc + "/comparePopUp/Cloud", "click " + Acc + "/warningErasePopUp/Yes", "wait 3", "tree " + Acc, "prefs");
            InOrder(f, "+ warningPopUp", "500", "1000", "0", "3", "- comparePopUp");
            Assert.Equal((1000, "5"), (Prefs(f).user.GetProperty("coin").GetInt32(), Prefs(f).prefs.GetProperty("Lives").ToString()));
        }
    }
}
