using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void SplashOpensGdprForANewPlayer()
        {
            string output = Play.Run(Play.NewPlayer(), "wait 3", "scene");
            Assert.Contains("GDPR", Play.Lines(output));
        }
    }
}
