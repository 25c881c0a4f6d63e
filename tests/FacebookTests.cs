/*
 * Drives the game through Play with command scripts and checks the printed output lines for
 * Facebook login and logout, the friends list, friend challenges and sharing. Run passes the
 * Facebook identity as --fb-id and --fb-name next to --server with the test's own server URL. A
 * run given a null id passes only --server. Friends runs two players through a first sign-in
 * together, then gives each a second run that starts already logged in, and returns both outputs.
 * Output is split with Play.Lines and checked by position, so the order of commands in each script
 * matters.
 */
using System.Linq;
using System.Threading.Tasks;
using StandInServer;
using Xunit;

namespace Tests
{
    // Each test has a stand-in server of its own, so that its Facebook users are each other's only friends.
    public class FacebookTests
    {
        /// <summary>
        /// Opening for a fresh player: accept the first screen, open the game-mode tab, then press
        /// the Facebook button, with a wait after each step so the next screen is there before the
        /// click.
        /// </summary>
        static readonly string[] SignIn = { "wait 3", "click Canvas/Accept", "wait 7", "click Canvas/BottomBar/GameModeButton", "wait 1", "click Canvas/TopPannel/FacebookButton", "wait 3" };
        /// <summary>
        /// Path of the first friend entry the friends window clones into its scroll content; tests
        /// read its name, marker sprite and button through it.
        /// </summary>
        const string Panel = "Canvas/FriendsWindow/Scroll/Content/FriendPanel(Clone)";

        /// <summary>
        /// Builds the settings for one game run against server s. --server is always added; --fb-id
        /// and --fb-name are added only when fbId is non-null, so null for both leaves the run with
        /// no Facebook identity. fbName is passed as given.
        /// </summary>
        static Task<string> Run(Server s, string data, string fbId, string fbName, params string[] commands)
        {
            var settings = new[] { "--server", s.Url };
            if (fbId != null) settings = settings.Concat(new[] { "--fb-id", fbId, "--fb-name", fbName }).ToArray();
            return Play.RunAsync(data, commands, settings);
        }

        // Both sign in with Facebook as new players; the answers of the second run, where each starts logged in
        static async Task<string[]> Friends(Server s, string[] ana, string[] ben, params string[] anaFirst)
        {
            // Fresh data directories for both players; the second runs reuse them, so the saved
            // login carries over.
            string a = Play.NewPlayer(), b = Play.NewPlayer();
            // The first runs go in parallel, and both must finish before any second run starts.
            // anaFirst is appended only to Ana's sign-in, so a test can give her something Ben
            // lacks.
            await Task.WhenAll(Run(s, a, "1001", "Ana", SignIn.Concat(anaFirst).ToArray()), Run(s, b, "1002", "Ben", SignIn));
            // Ben's second run is started but not awaited yet, so he connects first.
            var benRun = Run(s, b, "1002", "Ben", ben);
            // This delay is what makes Ben connect before Ana; shortening it changes which of them
            // sees the other online.
            await Task.Delay(6000);
            // Ana's run is awaited before Ben's task, though both run at the same time; the array
            // is always Ana's output, then Ben's.
            return new[] { await Run(s, a, "1001", "Ana", ana), await benRun };
        }

        /// <summary>
        /// One player signs in as 1001 Ana, then logs out through FacebookManager.FBLogOut;
        /// another, with no Facebook id, signs in alongside on the same server.
        /// </summary>
        [Fact]
        public async Task LoginShowsPictureAndSavesTypeCancelChangesNothingLogoutRestoresDefault()
        {
            using (var s = Play.NewServer())
            {
                var ana = Run(s, Play.NewPlayer(), "1001", "Ana", SignIn.Concat(new[] {
                    "get Canvas/TopPannel/NameText Text.text", "get Canvas/TopPannel/PlayerPic Image.sprite.texture.width",
                    "get UIScripts/profilePic Image.sprite.texture.width", "prefs",
                    "call FacebookManager FacebookManager.FBLogOut", "wait 1",
                    "get Canvas/TopPannel/PlayerPic Image.sprite.name", "get UIScripts/profilePic Image.sprite.name", "prefs" }).ToArray());
                // Null id and name: Run adds no Facebook settings, so the Facebook button finds no
                // login.
                var guest = Run(s, Play.NewPlayer(), null, null, SignIn.Concat(new[] { "get Canvas/TopPannel/PlayerPic Image.sprite.name", "prefs" }).ToArray());
                string[] a = Play.Lines(await ana), g = Play.Lines(await guest);

                // The server's Facebook user table records the name sent with --fb-name.
                Assert.Equal("Ana", s.Facebook.Users["1001"]);
                // The login and logout lines split Ana's output into before and after; both must
                // be found, in that order, for the slices below to mean anything.
                int login = System.Array.IndexOf(a, "Facebook: logged in as 1001 Ana"), logout = System.Array.IndexOf(a, "Facebook: logged out");
                Assert.True(login > 0 && logout > login);
                // After login the name text comes first, then both picture widths read 200.
                Assert.Equal(new[] { "Ana", "200", "200" }, a.Skip(login).Where(l => l == "Ana" || l == "200").Take(3));
                // The prefs dump taken before logout holds LoggedType 2. After logout both picture
                // sprites are DefaultImage and LoggedType reads 1, while the guest's stays 0.
                Assert.Contains("\"LoggedType\": 2,", a.Take(logout));
                Assert.Equal(2, a.Skip(logout).Count(l => l == "DefaultImage"));
                Assert.Contains("\"LoggedType\": 1,", a.Skip(logout));

                // The guest sees the not-logged-in text, the default picture, and no Facebook
                // login line at all.
                Assert.Contains("Not logged in", g);
                Assert.Contains("DefaultImage", g);
                Assert.Contains("\"LoggedType\": 0,", g);
                Assert.DoesNotContain(g, l => l.StartsWith("Facebook: logged in"));
            }
        }

        /// <summary>
        /// Both players open the friends window, read the first entry and its profile; Ana's script
        /// then logs out, prints the scroll view, and presses the friends button again.
        /// </summary>
        [Fact]
        public async Task FriendsWhoPlayShowOnlineMarkerAndProfileAndLogoutClearsThem()
        {
            using (var s = Play.NewServer())
            {
                // Ben connects first: Ana finds him online, he found her offline; only Ana has saved data (a rewarded video)
                string[] open = { "wait 11", "click Canvas/TopPannel/FriendsButton", "wait 2", "tree " + Panel, "get " + Panel + "/Button Image.sprite.name",
                    "click " + Panel, "wait 2", "get UIScripts FriendUI.level.text", "get UIScripts FriendUI.wongames.text", "get UIScripts FriendUI.loadingProfile.text" };
                // The tail after open is Ana's only. The rewarded-video click is her anaFirst.
                var r = await Friends(s, open.Concat(new[] { "call FacebookManager FacebookManager.FBLogOut", "wait 1", "tree Canvas/FriendsWindow/Scroll",
                    "click Canvas/TopPannel/FriendsButton", "get UIScripts FriendUI.loadingText.text" }).ToArray(), open, "click Canvas/RewardedVideoButton", "wait 2");
                string[] a = Play.Lines(r[0]), b = Play.Lines(r[1]);

                Assert.Contains("+ name [Text] \"Ben\"", a);
                Assert.Contains("onlineSprite", a);
                Assert.Contains("+ name [Text] \"Ana\"", b);
                Assert.Contains("offlineSprite", b);
                // Ben has no saved data: the error text; Ana's stats reach Ben
                Assert.Contains("There has been an error loading friend data... Sorry!", a);
                // Skip(2) steps over the sprite line and the line after it, so the two lines taken
                // are Ana's level and won games as Ben reads them: 1 and 0.
                Assert.Equal(new[] { "1", "0" }, b.SkipWhile(l => l != "offlineSprite").Skip(2).Take(2));
                // logout empties the list
                var rest = a.SkipWhile(l => l != "Facebook: logged out").SkipWhile(l => l != "+ Scroll [ScrollRect]").ToArray();
                // The third line after the scroll node is ok, not a child of Content, so no
                // FriendPanel clone remains after logout.
                Assert.Equal(new[] { "+ Scroll [ScrollRect]", "+ Content [Reordenator]", "ok" }, rest.Take(3));
                Assert.Contains("None of your friends play the game yet...", rest);
            }
        }

        /// <summary>
        /// Ana presses Ben's challenge button, backs out, and presses it again. The first read of
        /// the match type is RANKED and the second is FRIEND; she then picks Mode (1). Ben, whose
        /// script starts 36 seconds in, opens the notification, declines, reopens and accepts.
        /// </summary>
        [Fact]
        public async Task ChallengedFriendDeclinesThenAcceptsAndBothLandInTheMatch()
        {
            using (var s = Play.NewServer())
            {
                string[] ana = { "wait 10", "click Canvas/BottomBar/GameModeButton", "wait 1", "click Canvas/TopPannel/FriendsButton", "wait 2", "click " + Panel + "/Button",
                    "click Canvas/BackButton", "get PlayFabHandler PlayFabHandler.matchmaker.matchType",
                    "click " + Panel + "/Button", "get PlayFabHandler PlayFabHandler.matchmaker.matchType", "click Canvas/OnlineWindow/Modes/Mode (1)", "wait 30", "scene" };
                string[] ben = { "wait 36", "tree Canvas/FriendNotification", "click Canvas/FriendNotification/Open", "tree Canvas/ChallengePanel",
                    "click Canvas/ChallengePanel/Decline", "tree Canvas/ChallengePanel", "click Canvas/FriendNotification/Open", "click Canvas/ChallengePanel/Accept", "wait 8", "scene" };
                // No anaFirst commands here: the challenge needs no saved data.
                var r = await Friends(s, ana, ben);
                string[] a = Play.Lines(r[0]), b = Play.Lines(r[1]);

                Assert.Equal(new[] { "RANKED", "FRIEND" }, a.Where(l => l == "RANKED" || l == "FRIEND"));
                Assert.Contains("Message [Text] \"Ana has challenged you!\"", b.Select(l => l.TrimStart('+', ' ')));
                // Of the three mode children only Mode2, the second, is active (+ rather than -);
                // Ana clicked Mode (1), the second mode button.
                Assert.Equal(new[] { "+ ChallengePanel", "+ FriendName [Text] \"Ana\"", "- Mode1", "+ Mode2", "- Mode3" }, b.SkipWhile(l => l != "+ ChallengePanel").Take(5));
                // After Decline the same tree prints the panel as inactive.
                Assert.Contains("- ChallengePanel", b);
                Assert.Contains("MultiPlayerScene", a);
                Assert.Contains("MultiPlayerScene", b);
            }
        }

        /// <summary>
        /// A player with no Facebook id presses Share and Invite; pause and resume then leave the
        /// app and come back.
        /// </summary>
        [Fact]
        public async Task ShareAndInviteAreLoggedWithoutAnInterstitialOnReturn()
        {
            using (var s = Play.NewServer())
            {
                string[] o = Play.Lines(await Run(s, Play.NewPlayer(), null, null, "wait 3", "click Canvas/Accept", "wait 9", "click Canvas/TopPannel/FriendsButton", "wait 1",
                    "click Canvas/FriendsWindow/Share", "wait 1", "click Canvas/FriendsWindow/Invite", "wait 1", "scene", "pause", "resume", "wait 1"));
                // Only lines from the share app event on are checked, so earlier output cannot
                // satisfy the asserts.
                var after = o.SkipWhile(l => l != "Facebook app event: App Share").ToArray();

                Assert.Contains(after, l => l.StartsWith("Facebook: feed share https://play.google.com/store/apps/details?id=") && l.Contains(" \"Play now!\" "));
                Assert.Contains("Facebook: app request \"Invite friends\": Come play this great game!", after);
                // no interstitial until the player leaves and comes back by himself
                var home = System.Array.IndexOf(after, "Home");
                // The Home line printed by scene comes before pause, so no interstitial may appear
                // up to it, and one must appear after pause and resume.
                Assert.DoesNotContain(after.Take(home), l => l.StartsWith("UDK: interstitial"));
                Assert.Contains(after.Skip(home), l => l.StartsWith("UDK: interstitial"));
            }
        }
    }
}
