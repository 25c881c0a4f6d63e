/*
 * Plays the campaign through scripted commands: winning and losing levels, the map's stars and
 * locks, checkpoints, the lives clock and the daily roulette. Tests either start a new player or
 * first write a PlayerPrefs.json with Saved, building its fields from Today, Energy and Clock.
 * They then check printed lines in order with InOrder, along with the saved prefs, cloud values
 * and player row. BestPerLevel is a comma list starting with 0 in every save here, whose entry k
 * is level k's best, as in "0,200" after level 1 is won with 200.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class CampaignTests
    {
        const string Map = "Canvas/MainWindow/Map/", Wheel = "Canvas/RouletteWindow/Roulette/Panel/Wheel", Reward = Wheel + "/RewardPanel";
        static string Lv(int k) => Map + "Levels/Level (" + k + ")";
        /// <summary>
        /// LastDay set to today as yyyyMMdd; the roulette test leaves it out and expects the
        /// roulette window to open.
        /// </summary>
        static string Today => "\"LastDay\": " + DateTime.Now.ToString("yyyyMMdd");

        /// <summary>A player whose save already holds these PlayerPrefs (GDPR accepted).</summary>
        static string Saved(string prefs)
        {
            string data = Play.NewPlayer();
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), "{ \"GDPR\": 1, " + prefs + " }");
            return data;
        }

        /// <summary>The saved lives clock: lives, and the next life due at the given time.</summary>
        static string Energy(int lives, DateTime next)
        {
            // Serialize turns the clock into a quoted, escaped JSON string inside the prefs
            // object; the recharge test reads it back with (string)prefs["Energy"].
            return "\"Lives\": " + lives + ", \"Energy\": " + JsonSerializer.Serialize(Clock(lives, next));
        }

        /// <summary>
        /// maxEnergy is fixed at 5, the cap every lives label here shows as /5.
        /// </summary>
        static string Clock(int lives, DateTime next)
        {
            return "{\"date\":{\"year\":" + next.Year + ",\"month\":" + next.Month + ",\"day\":" + next.Day + ",\"hour\":" + next.Hour +
                ",\"minute\":" + next.Minute + ",\"second\":" + next.Second + "},\"energy\":" + lives + ",\"maxEnergy\":5}";
        }

        /// <summary>
        /// Two goals and one save make 200 points on level 1, raising coins to 560 and playing
        /// three star pitches. Back home, level 2 unlocks while level 3 stays locked, and the best
        /// of 200 reaches the prefs and the cloud.
        /// </summary>
        [Fact]
        public void NewPlayerWinsTheFirstLevelAndTheMapShowsIt()
        {
            string data = Play.NewPlayer();
            string o = Play.Run(data, "wait 2", "click Canvas/Accept", "wait 7", "tree Canvas/DetailsWindow",
                "click Canvas/DetailsWindow/Play", "wait 3", "scene",
                "shoot 3 2", "wait 2.5", "tree Canvas/UIObjects (1)",
                "click Canvas/TutorialMessage/Close", "shoot 3 2", "wait 2.5", "tree Canvas/UIObjects (0)",
                "shoot 0 1", "wait 2.5", "shoot -3 2", "wait 6", "tree Canvas/AfterGame/Text (4)", "tree Canvas/TopPannel/CoinsText",
                "get Canvas/AfterGame/Stars AudioSource.clip.name", "get Canvas/AfterGame/Stars AudioSource.pitches",
                "click Canvas/AfterGame/Home", "wait 6", "scene",
                "get " + Lv(1) + " Animation.played", "get " + Lv(2) + "/CurrentLevel Animation.played",
                "get " + Lv(2) + " LevelScriptMenu.locked", "get " + Lv(3) + " LevelScriptMenu.locked", "prefs");
            InOrder(o, "+ ModeTitle [Text] \"Free Kick\"", "+ BestScore [Text] \"Best : ?\"", "+ LevelNumberText [Text] \"Level 1\"", "Level1",
                "+ UIObjects (1) [Text] \"5\"", "Goal! CornerRight", "+ UIObjects (0) [Text] \"100\"", "Saved by the keeper", "Goal! CornerLeft",
                "+ Text (4) [Text] \"Score 200\"", "+ CoinsText [Text] \"560\"", "StarSound", "[0.25, 0.35, 0.4]", "Home", "[LevelStars]", "[CurrentLevel]", "False", "True");
            Assert.Equal(3, Regex.Matches(o, "Shoot at").Count);
            Assert.Contains("\"BestPerLevel\": \"0,200\"", o);
            Assert.Contains("200", (string)Cloud(Path.GetFileName(data))["Levels"]["Value"]);
        }

        /// <summary>
        /// With one life, starting level 2 spends it and leaves 0/5. After the loss, both Retry and
        /// Play from the map open the Carrusel offer. The defeat is logged and saved as best 0 for
        /// level 2.
        /// </summary>
        [Fact]
        public void LostLevelRetryAndStartWithoutLivesOpenTheOffer()
        {
            string data = Saved(Today + ", \"BestPerLevel\": \"0,200\", " + Energy(1, DateTime.Now.AddMinutes(10)));
            // The first shot is blocked by the wall and the other four miss, so the level ends at
            // 0.
            var shots = Enumerable.Range(0, 5).SelectMany(i => new[] { i == 0 ? "shoot 1.4 0.3" : "shoot 5 1", "wait 2.2" });
            string o = Play.Run(data, new[] { "wait 6", "click " + Lv(2), "wait 0.5", "tree Canvas/DetailsWindow/CostRewText",
                "click Canvas/DetailsWindow/Play", "wait 0.3", "tree Canvas/TopPannel/LivesText", "wait 3", "scene" }
                .Concat(shots).Concat(new[] { "wait 2", "tree Canvas/AfterGame/Text (4)", "click Canvas/AfterGame/Retry", "wait 1", "scene", "tree Canvas/Carrusel",
                "click Canvas/AfterGame/Home", "wait 6", "click " + Lv(2), "wait 0.5", "click Canvas/DetailsWindow/Play", "wait 1.5", "scene",
                "tree Canvas/Carrusel", "tree Canvas/TopPannel/LivesText", "prefs" }).ToArray());
            InOrder(o, "+ CostRewText [Text] \"1\"", "+ LivesText [Text] \"0/5\"", "Level1", "Blocked by the wall", "Missed", "Missed", "Missed", "Missed",
                "+ Text (4) [Text] \"Score 0\"", "Level1", "+ Carrusel [Carrusel]", "Home", "+ Carrusel [Carrusel]", "+ LivesText [Text] \"0/5\"");
            Assert.Contains("Niveles Niveles=2 Derrota", o);
            Assert.Contains("\"BestPerLevel\": \"0,200,0\"", o);
            Assert.Contains("\"energy\":0", (string)Cloud(Path.GetFileName(data))["Energy"]["Value"]);
        }

        /// <summary>
        /// Bests of 150, 100 and 75 give 3, 2 and 1 stars, 6 in total. Level 4 is open and level 5
        /// locked, and level 5 stays locked after a replay. Clicking it leaves the details on Level
        /// 4, and only the first checkpoint's flag is up.
        /// </summary>
        [Fact]
        public void MapCountsStarsAndLocksTheSameOnEveryVisit()
        {
            string data = Saved(Today + ", \"BestPerLevel\": \"0,150,100,75\"");
            string o = Play.Run(data, "wait 6", "get " + Lv(1) + " LevelScriptMenu.Grade", "get " + Lv(2) + " LevelScriptMenu.Grade", "get " + Lv(3) + " LevelScriptMenu.Grade",
                "get " + Lv(3) + "/StarsParent/Star (0) Image.sprite", "get " + Lv(3) + "/StarsParent/Star (1) Image.sprite",
                "get " + Lv(4) + " LevelScriptMenu.locked", "get " + Lv(5) + " LevelScriptMenu.locked",
                "get " + Map + "CheckPoints/CheckPoint (1)/UpPart FlagAnim.enabled", "get " + Map + "CheckPoints/CheckPoint (11)/UpPart FlagAnim.enabled",
                "tree Canvas/DetailsWindow/LevelNumberText", "click " + Lv(5), "wait 0.5", "tree Canvas/DetailsWindow/LevelNumberText",
                "click " + Lv(2), "wait 0.5", "click Canvas/DetailsWindow/Play", "wait 3", "scene", "click Canvas/PauseButton", "click Canvas/PauseScreen/Home", "wait 6", "scene",
                "get " + Lv(5) + " LevelScriptMenu.locked", "click " + Lv(2), "wait 0.5", "tree Canvas/DetailsWindow/CostRewText", "prefs");
            InOrder(o, "3", "2", "1", "StarGold (UnityEngine.Sprite)", "null", "False", "True", "True", "False",
                "+ LevelNumberText [Text] \"Level 4\"", "+ LevelNumberText [Text] \"Level 4\"", "Level1", "Home", "True", "+ CostRewText [Text] \"1\"");
            Assert.Contains("\"TotalStars\": 6", o);
            Assert.Contains("\"CompletedLevels\": 3", o);
            Assert.Contains("\"ActiveCheckpoints\": 1", o);
        }

        /// <summary>
        /// Levels 1 to 10 have 500 and level 11 has 10. The passed checkpoint adds a life, 3 to 4,
        /// and replaying level 5 costs nothing. Confirming the reset refills lives to 5 and sets
        /// level 11's best back to 0.
        /// </summary>
        [Fact]
        public void CheckpointGivesALifeAndItsResetRewindsToIt()
        {
            string bests = "0," + string.Join(",", Enumerable.Repeat(500, 10)) + ",10";
            string data = Saved(Today + ", \"BestPerLevel\": \"" + bests + "\", " + Energy(3, DateTime.Now.AddMinutes(10)));
            string o = Play.Run(data, "wait 6", "tree Canvas/TopPannel/LivesText", "get " + Map + "CheckPoints/CheckPoint (11)/UpPart FlagAnim.enabled",
                "get " + Lv(11) + " LevelScriptMenu.locked", "get " + Lv(12) + " LevelScriptMenu.locked",
                "click " + Lv(5), "wait 0.5", "tree Canvas/DetailsWindow/CostRewText", "click Canvas/DetailsWindow/Play", "wait 3",
                "click Canvas/PauseButton", "click Canvas/PauseScreen/Home", "wait 6", "tree Canvas/TopPannel/LivesText",
                "click " + Map + "CheckPoints/CheckPoint (11)/Reset", "wait 0.5", "click Canvas/CheckpointWindow/Confirm", "wait 0.3", "prefs", "scene");
            InOrder(o, "+ LivesText [Text] \"4/5\"", "True", "False", "True", "+ CostRewText [Text] \"0\"", "+ LivesText [Text] \"4/5\"", "ok", "Home");
            Assert.DoesNotContain(Play.Lines(o), l => l.StartsWith("failed"));
            // Worked: the last two characters "10" are dropped and "0" appended, so only level
            // 11's entry changes.
            Assert.Contains("\"BestPerLevel\": \"" + bests.Substring(0, bests.Length - 2) + "0\"", o);
            Assert.Contains("\"CompletedLevels\": 10", o);
            Assert.Contains("\"Lives\": 5", o);
            Assert.Contains("\\\"energy\\\":5", o);
        }

        /// <summary>
        /// Playing from full lives starts a countdown of about 15 minutes for the fourth life.
        /// After the save is edited, the second run shows 4/5 at 6 s and, 8 s later, 5/5 with the
        /// full-lives message.
        /// </summary>
        [Fact]
        public void LivesRechargeWhileTheGameIsClosed()
        {
            string data = Saved(Today + ", \"BestPerLevel\": \"0,200\"");
            string o = Play.Run(data, "wait 6", "tree Canvas/TopPannel/rechargeTimeText", "click " + Lv(2), "wait 0.5", "click Canvas/DetailsWindow/Play",
                "wait 0.3", "tree Canvas/TopPannel/LivesText", "tree Canvas/TopPannel/rechargeTimeText", "wait 3", "click Canvas/PauseButton", "click Canvas/PauseScreen/Home", "wait 5");
            InOrder(o, "+ rechargeTimeText [Text] \"You have full lives! Play some levels!\"", "+ LivesText [Text] \"4/5\"");
            // Either exactly 15:00 or a few seconds less, depending on when the label is read.
            Assert.Matches("Time left for next life: (15:00|14:5\\d)", o);
            // the game stays closed until the next life is 12 s away
            string file = Path.Combine(data, "PlayerPrefs.json");
            var prefs = JsonNode.Parse(File.ReadAllText(file));
            Assert.Contains("\"energy\":4", (string)prefs["Energy"]);
            // Assigning a string keeps the clock as a JSON string, the form the game wrote.
            prefs["Energy"] = Clock(4, DateTime.Now.AddSeconds(12));
            File.WriteAllText(file, prefs.ToJsonString());
            o = Play.Run(data, "wait 6", "tree Canvas/TopPannel/LivesText", "tree Canvas/TopPannel/rechargeTimeText", "wait 8", "tree Canvas/TopPannel/LivesText", "tree Canvas/TopPannel/rechargeTimeText");
            InOrder(o, "+ LivesText [Text] \"4/5\"", "+ LivesText [Text] \"5/5\"", "+ rechargeTimeText [Text] \"You have full lives! Play some levels!\"");
            Assert.Matches("Time left for next life: 0:0\\d", o);
        }

        /// <summary>
        /// The wheel's prize is random, so the expected totals follow it: above 10 it pays coins,
        /// otherwise lives. For example, 50 gives 550 coins and 5/5, while 2 gives 500 coins and
        /// 7/5.
        /// </summary>
        [Fact]
        public void DailyRouletteGivesItsSegmentThenShowsThePremiumOneWhichIsNotPaid()
        {
            string data = Saved("\"BestPerLevel\": \"\"");
            const string Premium = "Canvas/RouletteWindow/PremiumRoulette/Panel/Wheel/RewardPanel";
            // Collect shows only when the wheel stops; after it the RuletaSwitch clip shows the premium wheel, whose Collect asks the purchase
            string o = Play.Run(data, "wait 6", "tree Canvas/RouletteWindow", "click " + Reward + "/Collect", "click " + Reward + "/Spin", "wait 12", "get " + Wheel + " RouletteScript.parado",
                "tree " + Reward + "/Box/RewardText", "click " + Reward + "/Collect", "wait 4",
                "tree Canvas/TopPannel/CoinsText", "tree Canvas/TopPannel/LivesText", "get Canvas/RouletteWindow/Roulette Transform.gameObject.activeSelf",
                "click " + Premium + "/Spin", "wait 12", "click " + Premium + "/Collect", "wait 1", "tree Canvas/TopPannel/CoinsText", "prefs");
            Assert.StartsWith("+ RouletteWindow", Play.Lines(o).First(l => l.Contains("RouletteWindow [")));
            // Takes the last reward number printed, the one shown after the wheel stops.
            int won = int.Parse(Regex.Matches(o, "RewardText \\[Text\\] \"(\\d+)\"").Last().Groups[1].Value);
            int coins = won > 10 ? 500 + won : 500;
            InOrder(o, "failed: " + Reward + "/Collect is not active", "True", "+ CoinsText [Text, AudioSource, GainCoinSound] \"" + coins + "\"",
                "+ LivesText [Text] \"" + (won > 10 ? 5 : 5 + won) + "/5\"", "False", "Purchase of premium_roulette failed: PaymentDeclined",
                "+ CoinsText [Text, AudioSource, GainCoinSound] \"" + coins + "\"");
            // The only failure is the Collect pressed before the spin; the declined premium
            // purchase prints no failed line.
            Assert.Single(Play.Lines(o), l => l.StartsWith("failed"));
            Assert.Contains(won > 10 ? "\\\"coin\\\":" + coins : "\"Lives\": " + (5 + won), o);
            Assert.Equal(coins, (int)Row(Path.GetFileName(data))["coin"]);
        }
    }
}
