// Logic variables (AppLogicCenter, job C8) as the hotspots use them: show-if conditions under both show
// policies, on-activate actions, the value rules and saving.
using System;
using System.Collections.Generic;
using System.IO;
using GalvaRio.Network;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive;
using PanoramaVideoDemo.Model;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Hotspots.Spots;
using H = Tests.Hud.Hud;

namespace Tests.Hotspots
{
    public class LogicTests
    {
        /// <summary>
        /// Builds a one-token condition from the variable name, operator text and target value and
        /// returns what AppLogicCenter.IsConditionTrue decides, so each assertion below reads as a
        /// single show-if check.
        /// </summary>
        private static bool Is(string var, string operation, string value)
        {
            return AppLogicCenter.IsConditionTrue(new LogicConditionTokenModel { valName = var, operString = operation, targetValue = value });
        }

        /// <summary>
        /// Runs from the image scene: a click changes a variable, the next scene's hotspot reacts
        /// to it, and the value reaches the save file.
        /// </summary>
        [Fact]
        public void OnActivateSetsAPersistentVariableThatShowsAHotspotInTheNextScene()
        {
            // Scene 103 maps to "20ImageScene" through Spots.SceneNames, so the test starts in the
            // image scene and not the default video scene.
            Start(103);
            Assert.Equal("0", Var("visitedImage"));
            // The on-activate action of the "mediaLink" hotspot is expected to set visitedImage
            // from "0" to "1" within the half second Click lets pass.
            Click("mediaLink");
            Assert.Equal("1", Var("visitedImage"));
            Play.Opened("30VideoScene");
            // The "Welcome back" text box depends on visitedImage, so it may show only after the
            // new scene's hotspots have been evaluated; the loop waits instead of checking one
            // frame.
            Play.Until(() => Spot("textBox", "Welcome back").showed);
            string save = Path.Combine(CacheManager.GetDataRootPath(), "LogicSaveData.json");
            // The file is polled because it may be missing or still hold the old value when the
            // scene opens; the match expects the key and value as quoted JSON strings with one
            // space after the colon.
            Play.Until(() => File.Exists(save) && File.ReadAllText(save).Contains("\"visitedImage\": \"1\""));
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void UnknownVariableInShowIfHidesUntilItIsSetUnderBothPolicies()
        {
            // Only hotspot 1 of scene 103 gets the condition "unlocked >= 2"; the "menu" hotspot
            // has none and serves as the control that stays visible.
            Start(103, root => Hotspot(root, 103, 1)["logic"] = JObject.Parse("{\"conditions\":{\"showIf\":[{\"var\":\"unlocked\",\"operation\":\">=\",\"value\":\"2\"}]}}"));
            // The image scene is expected to run the static processor, so this half tests the
            // first show policy.
            Assert.IsType<MIProcessorStatic>(Get<object>(MIManager.instance, "managerProcessor"));
            Assert.False(Spot("settings").showed);
            Assert.True(Spot("menu").showed);
            // With unlocked = 1 the condition is 1 >= 2, still false, so the hotspot must stay
            // hidden after the key exists.
            AppLogicCenter.AddKey("unlocked", "1");
            H.Run(0.1f);
            Assert.False(Spot("settings").showed);
            // Adding 1 gives 2, and 2 >= 2 is true, so the next evaluation shows the hotspot.
            AppLogicCenter.SetValue("unlocked", "+", "1");
            H.Run(0.1f);
            Assert.True(Spot("settings").showed);

            // A fresh start in scene 101 brings the video scene, whose processor follows playback
            // time, so this half tests the second policy.
            Start();
            Assert.IsType<MIProcessorSimpleTimeRef>(Get<object>(MIManager.instance, "managerProcessor"));
            Assert.False(Spot("textBox", "Welcome back").showed);
            AppLogicCenter.SetValue("visitedImage", "=", "1");
            // Half a second is allowed here, longer than in the static case.
            H.Run(0.5f);
            Assert.True(Spot("textBox", "Welcome back").showed);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void SetValueCalculatesNumbersAndKeepsTheValueOtherwise()
        {
            // AppLogicCenter is static, so values left by other tests are cleared first; the
            // finally block clears again for the tests that follow.
            AppLogicCenter.ClearAllValues();
            List<string> changed = new List<string>();
            Action<string> listener = changed.Add;
            AppLogicCenter.ValueChangedEvent += listener;
            try
            {
                AppLogicCenter.AddKey("n", "4");
                // Numeric rules traced: 4 + 2.5 = 6.5, then 6.5 * 2 = 13, 13 - 3 = 10, 10 / 5 = 2.
                AppLogicCenter.SetValue("n", "+", "2.5");
                Assert.True(Is("n", "==", "6.5"));
                AppLogicCenter.SetValue("n", "*", "2");
                AppLogicCenter.SetValue("n", "-", "3");
                AppLogicCenter.SetValue("n", "/", "5");
                Assert.True(Is("n", "=", "2"));
                // A non-number operand and an unknown operator "%" are both expected to leave n at
                // 2.
                AppLogicCenter.SetValue("n", "+", "x");
                AppLogicCenter.SetValue("n", "%", "3");
                AppLogicCenter.SetValue("name", "=", "Ann");
                Assert.True(Is("n", "==", "2") && Is("name", "==", "Ann"));
                // The listener records keys in order: five "n" entries from the calls on n, then
                // "name"; the test fixes the count, not which call raised each.
                Assert.Equal(new[] { "n", "n", "n", "n", "n", "name" }, changed);

                // While locked, the set is expected to raise no change event, so the count stays
                // at 6.
                AppLogicCenter.SetLock(true);
                AppLogicCenter.SetValue("n", "=", "3");
                AppLogicCenter.SetLock(false);
                Assert.Equal(6, changed.Count);
                AppLogicCenter.RemoveKey("n");
                Assert.False(AppLogicCenter.IsKeyExist("n"));
            }
            finally
            {
                // Unsubscribing in finally keeps the list from collecting events of later tests
                // even when an assertion fails.
                AppLogicCenter.ValueChangedEvent -= listener;
                AppLogicCenter.ClearAllValues();
            }
        }

        [Fact]
        public void ConditionsCompareTextOrNumbersAndAreFalseForMissingOrUnknown()
        {
            AppLogicCenter.ClearAllValues();
            AppLogicCenter.AddKey("n", "10");
            AppLogicCenter.AddKey("word", "abc");
            // Ordering operators compare numerically: 10 > 9, 10 >= 10, 10 < 10.5 and 10 <= 10 all
            // hold.
            Assert.True(Is("n", ">", "9") && Is("n", ">=", "10") && Is("n", "<", "10.5") && Is("n", "<=", "10"));
            // "10" against "10.0" is expected to be unequal, so == is not judged by numeric value
            // here.
            Assert.False(Is("n", "==", "10.0"));
            Assert.True(Is("word", "!=", "abd"));
            // An ordering test on a non-number ("abc" > "1") is expected to be false, not an
            // error.
            Assert.False(Is("word", ">", "1"));
            Assert.False(Is("n", "~", "10"));
            // A missing variable makes even != false, which is what hides a hotspot until its
            // variable is set.
            Assert.False(Is("missing", "!=", "1"));
            AppLogicCenter.ClearAllValues();
        }
    }
}
