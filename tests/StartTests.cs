/*
 * Runs the example game through Play with scripted commands and checks the trimmed lines it
 * prints. The first test gives a new data folder a first run through the consent screen to Home,
 * then reuses the folder to reach Home directly. The second test writes a saved profile first,
 * then reads which windows are active as Escape and buttons are used.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashLeadsANewPlayerThroughGdprToHomeAndAReturningOneStraightThere()
        {
            string data = Play.NewPlayer();
            var first = Play.Lines(Play.Run(data, "wait 2", "scene", "click Canvas/Accept", "wait 5", "scene", "tree Canvas/TopPannel"));
            // Whichever of GDPR and Home is printed first must be GDPR, so consent comes before
            // Home.
            Assert.Equal("GDPR", first.First(l => l == "GDPR" || l == "Home"));
            Assert.Contains("Home", first);
            Assert.Contains("+ CoinsText [Text, AudioSource, GainCoinSound] \"500\"", first);
            Assert.Contains("+ LivesText [Text] \"5/5\"", first);

            // The same data folder keeps the acceptance from the first run.
            var again = Play.Lines(Play.Run(data, "wait 6", "scene", "prefs"));
            Assert.Contains("Home", again);
            Assert.DoesNotContain("GDPR", again);
        }

        [Fact]
        public void HomeWindowsCloseWithEscapeAndTheExitQuestionKeepsTheGame()
        {
            // a saved profile: its figures show in the statistics window
            string data = Play.NewPlayer();
            // LocalUser is a JSON string inside the JSON file, so its quotes are escaped twice.
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{\"GDPR\": 1, \"LocalUser\": \"{\\\"name\\\":\\\"Ana\\\",\\\"level\\\":3,\\\"totalgames\\\":4,"
                + "\\\"wongames\\\":2,\\\"losegames\\\":1,\\\"totalshots\\\":10,\\\"goals\\\":6,\\\"cup1\\\":2}\"}");
            var lines = Play.Lines(Play.Run(data, "wait 7",
                "call Canvas AnimatorControler.CloseAllWindows", "key Escape", "wait 0.2", "get Canvas/ExitWindow Transform.gameObject.activeSelf",
                "click Canvas/ExitWindow/No", "get Canvas/ExitWindow Transform.gameObject.activeSelf",
                "click Canvas/MainWindow/Customize", "wait 1", "get Canvas/CustomizationWindow Animation.gameObject.activeSelf", "key Escape", "wait 1",
                "get Canvas/CustomizationWindow Animation.gameObject.activeSelf", "get Canvas/MainWindow Animation.gameObject.activeSelf", "get Canvas/ExitWindow Transform.gameObject.activeSelf",
                "click Canvas/TopPannel/StatisticsButton", "wait 1", "tree Canvas/StatisticsWindow", "get Canvas/StatisticsWindow Animation.gameObject.activeSelf", "key Escape", "wait 1",
                "get Canvas/StatisticsWindow Animation.gameObject.activeSelf", "click Canvas/NoSuchButton", "scene"));
            // Eight reads in script order: exit opens and closes, customization opens and closes
            // while main stays open and exit stays closed, statistics opens and closes.
            Assert.Equal(new[] { "True", "False", "True", "False", "True", "False", "True", "False" }, lines.Where(l => l == "True" || l == "False").ToArray());
            // 2 won of 4 games gives 50%, and the 1 game left after wins and losses gives 25%.
            foreach (string figure in new[] { "playerName [Text] \"Ana\"", "playerLevel [Text] \"3\"", "totalGoals [Text] \"6\"", "totalGames [Text] \"4\"",
                "victoryPercent [Text] \"50%\"", "tiePercent [Text] \"25%\"", "cup1 [Text] \"2\"" })
                Assert.Contains("+ " + figure, lines);
            // A missing object is reported, and the script still runs on to "scene".
            Assert.Contains("failed: no object Canvas/NoSuchButton", lines);
            Assert.Contains("Home", lines);
        }
    }
}
