/*
 * Plays the game through scripted commands and checks what it prints about ads: rewarded videos,
 * interstitials, the banner, the no-ads purchase, the offer wall and the cross-promotion popup.
 * Most tests start from Play.NewPlayer and pass commands through Run, which puts ToHome ahead of
 * them. Assertions read the output text, its lines from Play.Lines, and the player's row from
 * Play.Row. One test edits PlayerPrefs.json between two runs of the same data folder, and one
 * swaps the static promo link for a single run.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class AdsTests
    {
        /// <summary>
        /// Waits, clicks Canvas/Accept, then waits again so later commands find the home screen;
        /// every Run call starts with these three.
        /// </summary>
        static readonly string[] ToHome = { "wait 3", "click Canvas/Accept", "wait 7" };
        const string Shown = "UDK: interstitial shown and closed";
        const string Banner = "call MacroAdsManager MacroAdsManager.GetBannerDimensions";
        const string Video = "Canvas/RewardedVideoButton";

        static string Run(string data, params string[] commands) { return Play.Run(data, ToHome.Concat(commands).ToArray()); }

        /// <summary>
        /// Counts output lines that start with line, so text after the given prefix does not stop a
        /// match.
        /// </summary>
        static int Count(string output, string line) { return Play.Lines(output).Count(l => l.StartsWith(line)); }

        /// <summary>
        /// Three buttons are each pressed twice in a row: the video button, the lives button and
        /// the carousel's Watch. Each pair must show one video and pay once, so coins go from 500
        /// to 1,000 and lives from 5 to 6 to 7, above the maximum of 5.
        /// </summary>
        [Fact]
        public void VideosPayOncePerPressAndLockTheirButtons()
        {
            string data = Play.NewPlayer();
            string o = Run(data,
                "click " + Video, "click " + Video, "tree " + Video, "wait 0.5",
                "tree " + Video, "tree Canvas/TopPannel/CoinsText",
                "click Canvas/TopPannel/LivesButton", "click Canvas/TopPannel/LivesButton", "wait 0.5", "tree Canvas/TopPannel/LivesText", "prefs",
                "call Canvas/Carrusel Carrusel.Show", "tree Canvas/Carrusel/Offer/Price",
                "click Canvas/Carrusel/Offer/Watch", "click Canvas/Carrusel/Offer/Watch", "wait 0.5",
                "tree Canvas/TopPannel/LivesText", "tree Canvas/Carrusel", "prefs");
            Assert.Equal(3, Count(o, "UDK: rewarded video shown"));
            Assert.Contains("+ rewardedButtonFeedback", o);
            Assert.Contains("- rewardedButtonFeedback", o);
            // The label shows the total with a thousands separator, while the prefs hold the coin
            // inside an escaped JSON string, hence the backslashes in the next check.
            Assert.Contains("+ CoinsText [Text, AudioSource, GainCoinSound] \"1,000\"", o);
            Assert.Contains("\\\"coin\\\":1000", o);
            Assert.Equal(1000, (int)Play.Row(Path.GetFileName(data))["coin"]);
            Assert.Contains("+ LivesText [Text] \"6/5\"", o);
            Assert.Contains("\"Lives\": 6", o);
            Assert.Contains("+ LivesText [Text] \"7/5\"", o);
            Assert.Contains("+ Price [Text] \"0.99 USD\"", o);
            Assert.Contains("- Carrusel [Carrusel]", o);
            Assert.Contains("\"Lives\": 7", o);
            Assert.DoesNotContain("Heyzap Incomplete", o);
        }

        /// <summary>
        /// The lives button opens a video. The video button pressed while it is open brings no
        /// second video and no coins, so 500 stays. Its feedback marker, added on the press, is
        /// removed by the timeout after 1 + 14.5 s of waiting.
        /// </summary>
        [Fact]
        public void ARequestWhileAVideoIsOpenIsDroppedAndTheButtonFreesItselfAfter15s()
        {
            string o = Run(Play.NewPlayer(),
                "click Canvas/TopPannel/LivesButton", "click " + Video, "wait 1",
                "tree " + Video, "tree Canvas/TopPannel", "wait 14.5", "tree " + Video);
            Assert.Equal(1, Count(o, "UDK: rewarded video shown"));
            Assert.Contains("+ LivesText [Text] \"6/5\"", o);
            Assert.Contains("+ CoinsText [Text, AudioSource, GainCoinSound] \"500\"", o);
            Assert.Contains("rewarded time out", o);
            var feedback = Play.Lines(o).Where(l => l.EndsWith("rewardedButtonFeedback")).ToArray();
            Assert.Equal(new[] { "+ rewardedButtonFeedback", "- rewardedButtonFeedback" }, feedback);
        }

        /// <summary>
        /// Five shots at 0 1 lose level 1 with score 0. A double press on RetryVideo plays one
        /// video and reloads Level1, which clears the score label. Going home from the pause screen
        /// then shows an interstitial before the home scene.
        /// </summary>
        [Fact]
        public void RetryAfterVideoReloadsTheLevelAndHomeShowsAnInterstitialFirst()
        {
            string[] level = { "click Canvas/MainWindow/Map/Levels/Level (1)", "wait 1", "click Canvas/DetailsWindow/Play", "wait 3", "click Canvas/TutorialMessage/Close" };
            // Repeats the shoot-and-wait pair five times and flattens it into one command list.
            string[] shots = Enumerable.Repeat(new[] { "shoot 0 1", "wait 2" }, 5).SelectMany(s => s).ToArray();
            string o = Run(Play.NewPlayer(), level.Concat(shots).Concat(new[] {
                "wait 2", "tree Canvas/AfterGame/Text (4)", "click Canvas/AfterGame/RetryVideo", "click Canvas/AfterGame/RetryVideo", "wait 1",
                "scene", "tree Canvas/AfterGame/Text (4)", "click Canvas/PauseButton", "click Canvas/PauseScreen/Home", "wait 4", "scene" }).ToArray());
            Assert.Equal(1, Count(o, "UDK: rewarded video shown"));
            Assert.Equal(2, Count(o, "Tapjoy: scene loaded Level1"));
            Assert.Contains("+ Text (4) [Text] \"Score 0\"", o);
            Assert.Contains("+ Text (4) [Text] \"\"", o);
            // One interstitial at start and one on the way home.
            Assert.Equal(2, Count(o, Shown));
            Assert.Equal("Home", Play.Lines(o).Last(l => l == "Home" || l == "Level1"));
        }

        /// <summary>
        /// Each scene command prints Home, written below as |, and each interstitial as ad. There
        /// is one at start, one after pause and resume, and none on the resume after the game's own
        /// rewarded video. Then one comes on the next resume and one from ShowInterstitial, giving
        /// ad | ad | | ad | ad |.
        /// </summary>
        [Fact]
        public void InterstitialsShowAtStartAndOnResumeButNotAfterTheGamesOwnAd()
        {
            string o = Run(Play.NewPlayer(), "get MacroAdsManager MacroAdsManager.initialized", "wait 2", "scene",
                "pause", "resume", "wait 0.5", "scene", "click " + Video, "wait 0.5", "pause", "resume", "scene", "pause", "resume", "scene",
                "call " + Video + " AdsShower.ShowInterstitial", "scene", Banner, "call MacroAdsManager MacroAdsManager.HideBanner");
            Assert.Contains("True", Play.Lines(o));
            var seen = Play.Lines(o).Where(l => l.StartsWith(Shown) || l == "Home").Select(l => l == "Home" ? "|" : "ad");
            Assert.Equal("ad | ad | | ad | ad |", string.Join(" ", seen));
            // With ads on, GetBannerDimensions prints a 320 by 50 rect at x 540.
            Assert.Contains("(x:540.00, y:0.00, width:320.00, height:50.00)", o);
            Assert.Contains("AdinCube: banner hidden", o);
        }

        /// <summary>
        /// The store declines no_ads, and Deliver cannot be called with one argument, so AdsOff
        /// stays 0. Once the save is edited to AdsOff 1, a second run on the same folder shows no
        /// interstitial, reports an empty banner rect and hides no banner.
        /// </summary>
        [Fact]
        public void PurchasesAreRefusedUntilTheStorePaysThenAdsStayOff()
        {
            string data = Play.NewPlayer();
            string o = Run(data, "click Canvas/BottomBar/ShopButton", "click Canvas/ShopWindow/Pages/NoAds", "wait 0.5",
                "call Store ShopScript.Deliver no_ads", "prefs");
            Assert.Contains("Purchase of no_ads failed: PaymentDeclined", o);
            Assert.Contains("failed: no method Deliver with 1 arguments on ShopScript", o);
            Assert.Contains("\"AdsOff\": 0", o);

            // the save of a player whose store has paid for no_ads (set here, by the test alone)
            string prefs = Path.Combine(data, "PlayerPrefs.json");
            File.WriteAllText(prefs, File.ReadAllText(prefs).Replace("\"AdsOff\": 0", "\"AdsOff\": 1"));
            o = Play.Run(data, "wait 8", "scene", "pause", "resume", "call " + Video + " AdsShower.ShowInterstitial", Banner, "call MacroAdsManager MacroAdsManager.HideBanner");
            Assert.Contains("Home", Play.Lines(o));
            Assert.Equal(0, Count(o, Shown));
            Assert.Contains("(x:0.00, y:0.00, width:0.00, height:0.00)", o);
            Assert.DoesNotContain("AdinCube: banner hidden", o);
        }

        /// <summary>
        /// Two clicks on OfferWall request and show the wall twice, while the cover comes up once
        /// and goes once. Coins reach 500 + 2 × 125 = 750 in the label, the prefs and the stored
        /// row.
        /// </summary>
        [Fact]
        public void OfferWallOpensBehindItsCoverAndCreditsEarnedCoins()
        {
            // each wall shown earns 125 coins, reported by the balance check as the game resumes
            string data = Play.NewPlayer();
            // RunAsync takes --offer-wall 125 after the command list; .Result blocks until the run
            // ends.
            string o = Play.RunAsync(data, ToHome.Concat(new[] { "wait 1", "click Canvas/BottomBar/ShopButton",
                "click Canvas/ShopWindow/Pages/OfferWall", "click Canvas/ShopWindow/Pages/OfferWall", "tree Canvas/OfferWallCover", "wait 0.5", "tree Canvas/OfferWallCover",
                "pause", "resume", "wait 1.5", "tree Canvas/TopPannel/CoinsText", "prefs" }).ToArray(), "--offer-wall", "125").Result;
            Assert.Equal(1, Count(o, "Tapjoy: API binding installed"));
            Assert.Equal(1, Count(o, "Tapjoy: scene loaded Home"));
            Assert.Equal(1, Count(o, "Tapjoy: active scene InitScene -> Home"));
            Assert.Equal(1, Count(o, "Tapjoy: scene unloaded InitScene"));
            Assert.Equal(3, Count(o, "Tapjoy: currency balance"));
            Assert.Equal(2, Count(o, "Tapjoy: requesting content of OfferWall"));
            Assert.Equal(2, Count(o, "Tapjoy: showing OfferWall"));
            Assert.Equal(new[] { "+ OfferWallCover", "- OfferWallCover" }, Play.Lines(o).Where(l => l.EndsWith(" OfferWallCover")));
            Assert.Contains("+ CoinsText [Text, AudioSource, GainCoinSound] \"750\"", o);
            Assert.Contains("\\\"coin\\\":750", o);
            Assert.Equal(750, (int)Play.Row(Path.GetFileName(data))["coin"]);
        }

        /// <summary>
        /// The popup shows on the first home visit, and its Play button opens PromoLink and hides
        /// it. It stays hidden after a level and the return home, which gives two "- Popup" lines.
        /// With PromoLink set to "" a new player never sees it and no URL is opened.
        /// </summary>
        [Fact]
        public void CrossPromoOpensOnceFetchesItsLinkAndClosesOnAnEmptyOne()
        {
            string o = Run(Play.NewPlayer(), "tree Canvas/CrossPromo/Popup", "get Canvas/CrossPromo/Popup/Frame/Image RectTransform.sizeDelta",
                "click Canvas/CrossPromo/Popup/Play", "tree Canvas/CrossPromo",
                "click Canvas/MainWindow/Map/Levels/Level (1)", "wait 1", "click Canvas/DetailsWindow/Play", "wait 3", "click Canvas/PauseButton", "click Canvas/PauseScreen/Home", "wait 4", "tree Canvas/CrossPromo");
            Assert.Contains("+ Popup", o);
            Assert.Contains("(48.8, 100.0)", Play.Lines(o));
            Assert.Contains("Application.OpenURL: " + StandInServer.Web.PromoLink, o);
            Assert.Equal(2, Play.Lines(o).Count(l => l == "- Popup"));

            // PromoLink is static and shared by all tests, so the finally block restores it even
            // if the run throws.
            string link = StandInServer.Web.PromoLink;
            StandInServer.Web.PromoLink = "";
            try { o = Run(Play.NewPlayer(), "tree Canvas/CrossPromo"); }
            finally { StandInServer.Web.PromoLink = link; }
            Assert.Contains("- Popup", Play.Lines(o));
            Assert.DoesNotContain("Application.OpenURL", o);
        }
    }
}
