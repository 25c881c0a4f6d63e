/*
 * Plays online matches between game runs that go on at the same time, and checks room joining,
 * coin fees and refunds, scoring, Elo, rematches and leaving. Find builds the path from the
 * opening screen to a mode search, with the second player starting two seconds after the first.
 * Shots adds timed shots, one per turn. User picks the first or last saved LocalUser line and
 * swaps the escaped quotes for single quotes, so asserts can look for fragments such as
 * 'coin':400. Runs start with RunAsync and are read through Result, so a test blocks until all its
 * players exit.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class MatchTests
    {
        /// <summary>
        /// Message reads the online tab's message text, where a refused search says why.
        /// </summary>
        const string G = "GameManagerCanvas", Message = "get Canvas MultiplayerManagerV2.messageText.text";
        /// <summary>
        /// Elo reads the rating the matchmaker holds for the player.
        /// </summary>
        const string Elo = "get PlayFabHandler PlayFabHandler.matchmaker.elo";

        // the second player starts looking two seconds after the first, who makes the room
        static string[] Find(bool first, params string[] then) { return Find(first, 0, then); }

        /// <summary>
        /// The players differ only in the first wait, 2 or 4 seconds; mode selects the Mode (n)
        /// button.
        /// </summary>
        static string[] Find(bool first, int mode, params string[] then)
        {
            return new[] { first ? "wait 2" : "wait 4", "click Canvas/Accept", "wait 6", "click Canvas/BottomBar/GameModeButton", "wait 1",
                "click Canvas/OnlineWindow/Modes/Mode (" + mode + ")" }.Concat(then).ToArray();
        }

        // three shots of the first player (the master shoots first) or the second, one a turn
        static string[] Shots(bool first, string[] aims)
        {
            // The first player starts shooting at 10 seconds and the second at 15.5. Each aim
            // becomes a shoot followed by a 12 second wait, so the players alternate turns.
            return new[] { first ? "wait 10" : "wait 15.5" }.Concat(aims.SelectMany(a => new[] { "shoot " + a, "wait 12" })).ToArray();
        }

        /// <summary>
        /// first picks the earliest save, otherwise the latest; First and Last throw when the
        /// output has no LocalUser line.
        /// </summary>
        static string User(string output, bool first = false)
        {
            var saved = Play.Lines(output).Where(l => l.StartsWith("\"LocalUser\""));
            return (first ? saved.First() : saved.Last()).Replace("\\\"", "'");
        }

        [Fact]
        public void TwoPlayersMeetInARoomAndLoadTheMatchAndTooFewCoinsDoNotSearch()
        {
            // each stays until the other has saved: a player who closes the game loses the match
            var a = Play.RunAsync(Play.NewPlayer(), Find(true, "wait 1.5", "tree Canvas/VSWindow", "wait 3", "tree Canvas/VSWindow", "wait 6", "scene", "prefs", "wait 5"));
            // the second has a name but no cloud profile: the VS window shows the name the handshake brings
            string named = Play.NewPlayer();
            // Ben has 500 coins saved locally.
            File.WriteAllText(Path.Combine(named, "PlayerPrefs.json"), "{\"GDPR\": 1, \"LocalUser\": \"{\\\"name\\\":\\\"Ben\\\",\\\"coin\\\":500}\"}");
            var b = Play.RunAsync(named, Find(false, "wait 6", "scene", "prefs", "wait 5"));
            // The first player's VS window shows the waiting text and Cancel, then Ben's name and
            // level 1 once he joins.
            var one = Play.Lines(a.Result);
            Assert.Contains("+ StatusText [Text] \"Waiting for opponent...\"", one);
            Assert.Contains("+ Cancel [Image, Button]", one);
            Assert.Contains("+ P2Name [Text] \"Ben\"", one);
            Assert.Contains("+ P2Level [Text] \"1\"", one);
            Assert.Contains("MultiPlayerScene", one);
            Assert.Contains("MultiPlayerScene", Play.Lines(b.Result));
            // Both saved profiles end at 400 coins after paying to play.
            Assert.Contains("'coin':400", User(a.Result));
            Assert.Contains("'coin':400", User(b.Result));

            // the game-mode button opens the online tab with the Facebook button; the back key goes back to the campaign
            string fb = "get Canvas/TopPannel/FacebookButton Image.gameObject.activeSelf";
            // A third run on its own. The Facebook button is hidden on Home and shown on the
            // online tab. Mode (2) is refused without opening the VS window, and Escape returns to
            // the main window with the button hidden again.
            var c = Play.Lines(Play.Run(Play.NewPlayer(), "wait 2", "click Canvas/Accept", "wait 6", fb, "click Canvas/BottomBar/GameModeButton", "wait 1",
                "get Canvas/OnlineWindow Animation.gameObject.activeSelf", fb, "click Canvas/OnlineWindow/Modes/Mode (2)", Message, "get Canvas/VSWindow VSWindow.gameObject.activeSelf",
                "key Escape", "wait 1", "get Canvas/MainWindow Animation.gameObject.activeSelf", fb));
            Assert.Contains("YOU DON'T HAVE ENOUGH COINS (1000 needed)", c);
            Assert.Equal(new[] { "False", "True", "True", "False", "True", "False" }, c.Where(l => l == "True" || l == "False"));
        }

        [Fact]
        public void AnOpponentWhoNeverArrivesSendsThePlayerBackToTheOnlineTabWithTheFeeAndASearchCanBeCancelled()
        {
            // The first player waits 10 seconds for the second to join, then stays 30 seconds
            // more, and afterwards starts and cancels a new search.
            var a = Play.RunAsync(Play.NewPlayer(), Find(true, "wait 10", "scene", "prefs", "wait 30", "scene",
                "get Canvas/OnlineWindow Animation.gameObject.activeSelf", "prefs", "click Canvas/OnlineWindow/Modes/Mode (0)", "wait 4",
                "click Canvas/VSWindow/Cancel", "wait 1", "get Canvas/VSWindow VSWindow.gameObject.activeSelf"));
            // the second player joins and closes the game before the match scene
            Play.Run(Play.NewPlayer(), Find(false, "wait 2"));
            var one = Play.Lines(a.Result);
            int home = Array.LastIndexOf(one, "Home");
            // The match scene must come before the last Home.
            Assert.InRange(Array.IndexOf(one, "MultiPlayerScene"), 0, home - 1);
            // The first save shows 400 after the fee, the last 500 after it is paid back.
            Assert.Contains("'coin':400", User(a.Result, true));
            Assert.Contains("'coin':500", User(a.Result));
            // After Home the online window is open (True), and the cancelled search hides the VS
            // window (False).
            Assert.Equal(new[] { "True", "False" }, one.Skip(home).Where(l => l == "True" || l == "False"));
            // One room is left for the abandoned match and one for the cancel.
            Assert.Equal(2, one.Count(l => l == "User left room"));
        }

        [Fact]
        public void ARankedMatchIsScoredShotByShotAndTheWinnerTakesThePotAndEloAndTheLoserCannotPayARematch()
        {
            string end = "tree " + G, winner = Play.NewPlayer();
            // The winner shoots 3.3 2.2, 3 1 and 6 1 in Mode (1). After the match it reads Elo,
            // the opponent ball path and the keeper target, sends emoticon 2, asks for a rematch,
            // and reads the notification.
            var a = Play.RunAsync(winner, Find(true, 1, Shots(true, new[] { "3.3 2.2", "3 1", "6 1" }).Concat(new[] { "wait 4", end, Elo, "get OpponentBall FollowPath.positions", "get GoalKeeper GoalKeeperFlyFaker._ballTarget",
                "click " + G + "/Emoticons/Button", "wait 0.5", "click " + G + "/Emoticons/P1/Picker/Emoticon (2)", "click " + G + "/AfterGame/Retry", "wait 10", "get " + G + "/NotificationPanel/Text Text.text", "prefs" }).ToArray()));
            // the loser cancels leaving after the match (the ball stays locked), asks for a rematch it can't pay, then goes Home while the winner's request waits
            var b = Play.RunAsync(Play.NewPlayer(), Find(false, 1, Shots(false, new[] { "3 1", "6 1", "6 1" }).Concat(new[] { end, Elo,
                "click " + G + "/LeaveButton", "click " + G + "/LeavePanel/No", "get Ball_AI ShootAI._enableTouch", "wait 3",
                "click " + G + "/AfterGame/Retry", "get " + G + "/NotificationPanel/Text Text.text", "get " + G + "/Emoticons/P2/Emoticon Image.sprite.name", "prefs", "click " + G + "/AfterGame/Home", "wait 10" }).ToArray()));
            var one = Play.Lines(a.Result);
            var two = Play.Lines(b.Result);
            Assert.Contains("Goal! CornerRight", one);
            Assert.Contains("+ winnerText [Text] \"VICTORY\"", one);
            Assert.Contains("+ winnerText [Text] \"DEFEAT\"", two);
            // The winner's Elo read prints 1016 and the loser's 984.
            Assert.Contains("1016", one);
            Assert.Contains("984", two);
            // The first boolean after the loser's Elo is _enableTouch, read after cancelling the
            // leave: touch stays off.
            Assert.Equal("False", two.SkipWhile(l => l != "984").First(l => l == "True" || l == "False"));
            // The loser's coins fall to 0, so its rematch request is refused for gold.
            Assert.Contains("Sorry! Not enough gold to play!", two);
            Assert.Contains("'coin':1000", User(a.Result));
            Assert.Contains("'totalgames':1,'wongames':1,'losegames':0", User(a.Result));
            Assert.Contains("'coin':0", User(b.Result));
            Assert.Contains("'totalgames':1,'wongames':0,'losegames':1", User(b.Result));
            // The winner's tally: 3 shots, 2 goals, one to the side and one to a corner.
            Assert.Contains("'totalshots':3,'goals':2,'sidegoals':1,'cornergoals':1", User(a.Result));
            Assert.Contains("emoticons (2)", two);
            Assert.Contains("Sorry! Opponent left the game", one);
            // the winner watched the loser's shots: the ball followed the last one, the keeper dived to the last it reached
            Assert.Contains(one, l => l.EndsWith("(6.0, 1.0, 0.0)]"));
            Assert.Contains("(3.0, 1.0, 0.0)", one);
            // The winner's database row holds the same coins and games.
            var row = Play.Row(Path.GetFileName(winner));
            Assert.Equal((1000, 1, 1), ((int)row["coin"], (int)row["totalgames"], (int)row["wongames"]));
            // A restart on the winner's data loads them back.
            var again = User(Play.Run(winner, "wait 8", "prefs"));
            Assert.Contains("'coin':1000", again);
            Assert.Contains("'totalgames':1,'wongames':1,'losegames':0", again);
        }

        [Fact]
        public void ATurnRunOutAndMissesTieARematchIsAcceptedAndTheLeaverLoses()
        {
            // Every aim is the same; the second player gets only two, so its third turn runs out.
            var misses = new[] { "6 1", "6 1", "6 1" };
            // After the tie, the first player asks for a rematch, then leaves it with Yes and
            // reads the scene and the previous window.
            var a = Play.RunAsync(Play.NewPlayer(), Find(true, Shots(true, misses).Concat(new[] { "wait 11", "get " + G + "/winnerText Text.text", "wait 2",
                "click " + G + "/AfterGame/Retry", "wait 13", "click " + G + "/LeaveButton", "click " + G + "/LeavePanel/Yes", "wait 4", "scene",
                "get Canvas AnimatorControler.previousWindow", "prefs" }).ToArray()));
            // the second player's last turn runs out
            var b = Play.RunAsync(Play.NewPlayer(), Find(false, Shots(false, misses.Take(2).ToArray()).Concat(new[] { "wait 18", "get " + G + "/winnerText Text.text", "wait 2",
                "get " + G + "/NotificationPanel/Text Text.text", "click " + G + "/AfterGame/Retry", "wait 14",
                "get " + G + "/winnerText Text.text", "prefs", "click " + G + "/AfterGame/Home", "wait 8", "click Canvas/BottomBar/GameModeButton", "wait 1",
                "click Canvas/OnlineWindow/Modes/Mode (0)", "wait 10" }).ToArray()));
            // after Home the second player's new search meets a third
            var c = Play.RunAsync(Play.NewPlayer(), new[] { "wait 80" }.Concat(Find(true, "wait 16", "scene")).ToArray());
            var one = Play.Lines(a.Result);
            var two = Play.Lines(b.Result);
            Assert.Contains("TIE", one);
            Assert.Contains("TIE", two);
            // The second player's last turn runs out, then it accepts the rematch with Retry.
            Assert.Contains("Turn time out", two);
            Assert.Contains("Opponent wants to play again!", two);
            // The first player's leaving shows OPPONENT LEFT to the second.
            Assert.Contains("OPPONENT LEFT", two);
            Assert.Contains("Home", one);
            Assert.Contains("Online", one);
            // The leaver ends at 400 coins with one loss counted, and the other player at 600.
            Assert.Contains("'coin':400", User(a.Result));
            Assert.Contains("'totalgames':2,'wongames':0,'losegames':1", User(a.Result));
            Assert.Contains("'coin':600", User(b.Result));
            // The third player starts 80 seconds late, so it meets the second player's new search
            // after Home.
            Assert.Contains("MultiPlayerScene", Play.Lines(c.Result));
        }
    }
}
