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
            Assert.Equal("GDPR", first.First(l => l == "GDPR" || l == "Home"));
            Assert.Contains("Home", first);
            Assert.Contains("+ CoinsText [Text, AudioSource, GainCoinSound] \"500\"", first);
            Assert.Contains("+ LivesText [Text] \"5/5\"", first);

            var again = Play.Lines(Play.Run(data, "wait 6", "scene", "prefs"));
            Assert.Contains("Home", again);
            Assert.DoesNotContain("GDPR", again);
        }

        [Fact]
        public void HomeWindowsCloseWithEscapeAndTheExitQuestionKeepsTheGame()
        {
            var lines = Play.Lines(Play.Run(Play.NewPlayer(), "wait 2", "click Canvas/Accept", "wait 5",
                "call Canvas AnimatorControler.CloseAllWindows", "key Escape", "wait 0.2", "get Canvas/ExitWindow Transform.gameObject.activeSelf",
                "click Canvas/ExitWindow/No", "get Canvas/ExitWindow Transform.gameObject.activeSelf",
                "click Canvas/MainWindow/Customize", "wait 1", "get Canvas/CustomizationWindow Animation.gameObject.activeSelf", "key Escape", "wait 1",
                "get Canvas/CustomizationWindow Animation.gameObject.activeSelf", "get Canvas/MainWindow Animation.gameObject.activeSelf", "get Canvas/ExitWindow Transform.gameObject.activeSelf",
                "call Canvas AnimatorControler.ChangeStateEvent 5", "call Canvas AnimatorControler.OpenStatistics", "key Escape", "wait 1",
                "get Canvas/StatisticsWindow Animation.gameObject.activeSelf", "click Canvas/NoSuchButton", "scene"));
            Assert.Equal(new[] { "True", "False", "True", "False", "True", "False", "False" }, lines.Where(l => l == "True" || l == "False").ToArray());
            Assert.Contains("failed: no object Canvas/NoSuchButton", lines);
            Assert.Contains("Home", lines);
        }
    }
}
