/*
 * Tests the customization window: browsing tabs and arrows previews items and prices, buying
 * spends coins and saves the choice locally, in the cloud and in the database row, unowned saved
 * ids fall back to item zero, and match scenes load both players' gear. Small helpers build the
 * commands: Tex reads a material's main texture, Tab clicks a tab and waits, and Script flattens
 * arrays and splits multi-line entries into separate commands. Prefs writes PlayerPrefs.json into
 * a player's data directory before the game starts, so a run can begin from chosen saved values.
 * Checks use InOrder on the whole output, so expected lines must come in command order.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Play;

namespace Tests
{
    public class GearTests
    {
        /// <summary>
        /// Blue is the power-fill color read while previewing unowned boots; Red is the one read on
        /// an owned uniform.
        /// </summary>
        const string C = "Canvas/CustomizationWindow", Blue = "RGBA(0.000, 0.700, 1.000, 1.000)", Red = "RGBA(1.000, 0.000, 0.000, 1.000)";
        /// <summary>
        /// A new player's path from the first start to the customization window.
        /// </summary>
        static readonly string[] Home = { "wait 3", "click Canvas/Accept", "wait 8", "click Canvas/MainWindow/Customize", "wait 1.2" };

        static string Tex(string material) => "get " + C + " PlayerCustomization." + material + ".mainTexture";
        /// <summary>
        /// Returns two commands joined by a newline. Only Script splits them, so Tab must go
        /// through Script and not straight into Play.Run.
        /// </summary>
        static string Tab(string name) => "click " + C + "/Tabs/" + name + "\nwait 1.2";
        /// <summary>
        /// Flattens the arrays in order, then splits each entry at newlines, so Tab("Boots")
        /// becomes a click followed by wait 1.2.
        /// </summary>
        static string[] Script(params string[][] parts) => parts.SelectMany(p => p).SelectMany(c => c.Split('\n')).ToArray();

        /// <summary>
        /// Overwrites PlayerPrefs.json in data and returns data, so the call can sit inline as
        /// Play.Run's first argument.
        /// </summary>
        static string Prefs(string data, string json)
        {
            File.WriteAllText(Path.Combine(data, "PlayerPrefs.json"), json);
            return data;
        }

        [Fact]
        public void BrowsingPreviewsItemsPricesAndStatsAndLeavingPutsThemBack()
        {
            // Walks the Skin, Boots, Ball and Name tabs, reading the view, camera position,
            // textures and prices, then presses Back and checks that the previews are undone.
            string output = Play.Run(Play.NewPlayer(), Script(Home, new[]
            {
                "get " + C + " PlayerCustomization.currentView", Tex("piel"), "get Custom3DObjects/CustomizationCamera Transform.position",
                "click " + C + "/Next", Tex("piel"),
                Tab("Boots"), "get " + C + " PlayerCustomization.currentView", "get Custom3DObjects/CustomizationCamera Transform.position",
                "get " + C + "/Tabs/Boots Button.interactable",
                "click " + C + "/Next", "wait 0.6", Tex("botas"), "get " + C + "/bootsPriceText Text.text", "get " + C + "/currentPowerFill Image.color",
                Tab("Ball"), "click " + C + "/Next", "get " + C + "/totalPriceText Text.text",
                "click " + C + "/ClearBoots", Tex("botas"), "get " + C + "/totalPriceText Text.text",
                Tab("Name"), "tree " + C + "/NameAndNumber",
                "click " + C + "/Back", "wait 0.5", "tree Custom3DObjects", "tree " + C, Tex("piel"), Tex("pelota"), "get " + C + "/totalPriceText Text.text",
            }));
            // Trace: skin 0, then 1 after Next. The Boots tab moves the camera to y 0.3 and
            // disables its own tab button. Boots 1 costs 250, with the blue fill. Adding ball 1
            // makes the total 500, and clearing the boots drops it to 250. After Back both objects
            // are hidden, skin and ball are 0 again, and the total is 0.
            InOrder(output, "SKIN", "skins (0) (UnityEngine.Texture2D)", "(0.0, 1.6, -1.2)", "skins (1) (UnityEngine.Texture2D)",
                "BOOTS", "(0.0, 0.3, -1.2)", "False", "boots (1) (UnityEngine.Texture2D)", "250", Blue,
                "500", "boots (0) (UnityEngine.Texture2D)", "250", "+ NameAndNumber",
                "- Custom3DObjects", "- CustomizationWindow [Animation, CanvasGroup, PlayerCustomization]", "skins (0) (UnityEngine.Texture2D)", "balls (0) (UnityEngine.Texture2D)", "0");
        }

        [Fact]
        public void BuyingTakesCoinsEquipsAndSavesAndARestartKeepsIt()
        {
            string data = Play.NewPlayer();
            // Buys uniform 1, presses Buy on boots 2 and gets the no-coins popup, clears the
            // boots, then presses Buy on skin 1 and dumps prefs.
            string output = Play.Run(data, Script(Home, new[]
            {
                Tab("Uniform"), "click " + C + "/Next", "click " + C + "/Buy", "wait 0.5",
                "get Canvas/TopPannel/CoinsText Text.text", "get " + C + "/totalPriceText Text.text", "get Custom3DObjects/Player Animator.triggers",
                Tab("Boots"), "click " + C + "/Next", "click " + C + "/Next", "click " + C + "/Buy", "tree " + C + "/NoCoinsPopUp",
                "get Canvas/TopPannel/CoinsText Text.text", "click " + C + "/NoCoinsPopUp/Close", "click " + C + "/ClearBoots",
                Tab("Skin"), "click " + C + "/Next", "click " + C + "/Buy", "wait 1", "prefs",
            }));
            // After the uniform the coins read 250 and the total 0, then the [Compra] trigger
            // fires; the popup shows with coins still 250.
            InOrder(output, "250", "0", "[Compra]", "+ NoCoinsPopUp", "250");
            // The prefs JSON is cut from the first "{" that ends a line to the last "}" in the
            // output, so prefs must be the last command that prints a closing brace.
            var prefs = JObject.Parse(output.Substring(output.IndexOf("{\n"), output.LastIndexOf("}") - output.IndexOf("{\n") + 1));
            Assert.Equal(1, (int)prefs["CurrentUniform"]);
            Assert.Equal(1, (int)prefs["CurrentSkin"]);
            // Owned uniforms are a comma list. Boots stay at 0 only, and CurrentBoots has no key,
            // because the boots purchase failed and was cleared.
            Assert.Equal("0,1", (string)prefs["UniformsUnlocked"]);
            Assert.Equal("0", (string)prefs["BootsUnlocked"]);
            Assert.Null(prefs["CurrentBoots"]);
            // LocalUser holds the profile as a JSON string, so it is parsed a second time.
            Assert.Equal(250, (int)JObject.Parse((string)prefs["LocalUser"])["coin"]);

            // the cloud copy, as the stand-in PlayFab back end keeps it for this device
            var cloud = Cloud(Path.GetFileName(data));
            // The Gear value is itself a JSON string; its first unlockedGear entry is [0,1],
            // matching UniformsUnlocked, and Data carries the same 250 coins.
            Assert.Equal("[0,1]", JObject.Parse((string)cloud["Gear"]["Value"])["unlockedGear"][0]["unlockedGear"].ToString(Newtonsoft.Json.Formatting.None));
            Assert.Equal(250, (int)JObject.Parse((string)cloud["Data"]["Value"])["coin"]);

            // The database row, keyed by the data directory's name, also holds 250 coins.
            Assert.Equal(250, (int)Row(Path.GetFileName(data))["coin"]);
            // A restart on the same data loads back the coins, uniform and skin. Previous then
            // shows uniform 0 as owned, with equip price 0 and the red fill.
            output = Play.Run(data, "wait 8", "get Canvas/TopPannel/CoinsText Text.text", "click Canvas/MainWindow/Customize", "wait 1.2", Tex("camiseta"), Tex("piel"),
                "click " + C + "/Tabs/Uniform", "wait 1.2", "click " + C + "/Previous", "wait 0.6", Tex("camiseta"), "get " + C + "/equipPriceText Text.text", "get " + C + "/currentPowerFill Image.color");
            InOrder(output, "250", "uniforms (1) (UnityEngine.Texture2D)", "skins (1) (UnityEngine.Texture2D)", "uniforms (0) (UnityEngine.Texture2D)", "0", Red);
        }

        [Fact]
        public void ArrowsWrapOwnedItemsCostNothingAndUnownedIdsFallBackToItemZero()
        {
            // The saved data owns uniforms 0 and 2 but names uniform 5 and ball 99 as current.
            string data = Prefs(Play.NewPlayer(), "{\"GDPR\": 1, \"UniformsUnlocked\": \"0,2\", \"CurrentUniform\": 5, \"CurrentBall\": 99}");
            string output = Play.Run(data, "wait 8", "click Canvas/MainWindow/Customize", "wait 1.2", "prefs", Tex("camiseta"), Tex("pelota"),
                "click " + C + "/Tabs/Uniform", "wait 1.2", "click " + C + "/Previous", Tex("camiseta"), "click " + C + "/Next", Tex("camiseta"),
                "click " + C + "/Next", "get " + C + "/equipPriceText Text.text", "click " + C + "/Next", Tex("camiseta"), "get " + C + "/equipPriceText Text.text");
            // On load both invalid current ids are rewritten to 0. Previous from 0 wraps to the
            // last uniform, 5, and Next wraps back to 0. Uniform 1 costs 250, and uniform 2,
            // owned, costs 0.
            InOrder(output, "*\"CurrentUniform\": 0", "*\"CurrentBall\": 0", "uniforms (0) (UnityEngine.Texture2D)", "balls (0) (UnityEngine.Texture2D)",
                "uniforms (5) (UnityEngine.Texture2D)", "uniforms (0) (UnityEngine.Texture2D)", "250", "uniforms (2) (UnityEngine.Texture2D)", "0");
        }

        [Fact]
        public void MatchPlayersWearTheirOwnAndTheOpponentsGear()
        {
            // Read in the match scene: the scene name, then the texture lists of the local and
            // opponent uniform and skin materials.
            string[] get = { "scene", "get Characters CharactersLoader.localUniformMat.textures", "get Characters CharactersLoader.localSkinMat.textures",
                "get Characters CharactersLoader.oppUniformMat.textures", "get Characters CharactersLoader.oppSkinMat.textures" };
            // Player A buys uniform 1 and skin 1, goes back, and searches in Mode (0).
            var a = Play.RunAsync(Play.NewPlayer(), Script(Home, new[] { Tab("Uniform"), "click " + C + "/Next", "click " + C + "/Buy", Tab("Skin"), "click " + C + "/Next", "click " + C + "/Buy",
                "click " + C + "/Back", "wait 1", "click Canvas/BottomBar/GameModeButton", "wait 1", "click Canvas/OnlineWindow/Modes/Mode (0)", "wait 20" }, get));
            // B publishes a skin id one past this build's textures, as a newer build with more skins would
            var b = Play.RunAsync(Prefs(Play.NewPlayer(), "{\"CurrentSkin\": 6}"), Script(new[] { "wait 3", "click Canvas/Accept", "wait 13", "click Canvas/BottomBar/GameModeButton", "wait 1", "click Canvas/OnlineWindow/Modes/Mode (0)", "wait 20" }, get));
            // the shirt material carries the uniform and the two shirt-number textures
            InOrder(a.Result, "MultiPlayerScene", "*[_MainTex, uniforms (1) (UnityEngine.Texture2D)]", "[[_MainTex, skins (1) (UnityEngine.Texture2D)]]",
                "*[_MainTex, uniforms (0) (UnityEngine.Texture2D)]", "[]");
            // A's own reads show uniform 1 and skin 1. Its opponent reads show uniform 0, and []
            // for B's skin 6. A's shirt also carries Detail textures named 0 and 1.
            Assert.Contains("[_Detail, 0 (UnityEngine.Texture2D)], [_Detail2, 1 (UnityEngine.Texture2D)]", a.Result);
            // For B the matched lines are its opponent reads, so A's uniform 1 and skin 1 reach
            // the other device.
            InOrder(b.Result, "MultiPlayerScene", "*[_MainTex, uniforms (1) (UnityEngine.Texture2D)]", "[[_MainTex, skins (1) (UnityEngine.Texture2D)]]");
        }

    }
}
