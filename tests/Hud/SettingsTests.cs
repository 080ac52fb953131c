// Jobs E13 and F7: the settings panel of scene 103's settings hotspot, run from the start.
using System.Collections.Generic;
using System.Linq;
using GalvaRio;
using GalvaRio.UI;
using PanoramaVideoDemo;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Model.UserData;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Hud
{
    public class SettingsTests
    {
        /// <summary>Scene 103 opened, the user gazes at its settings hotspot (an instant trigger).</summary>
        private static void OpenPanel(bool switcher = true)
        {
            Hud.Start(r => r["settings"]["startScene"] = 103);
            if (!switcher)
                Player.Build.Set(Player.Prefabs.miDefine.GetElementPrefab("settings"), "contentSwitcher", null);
            Play.Opened("20ImageScene");
            Hud.LookAt(Hud.Find("TriggerIcon").transform.position);
            Hud.Run(1f);
            Assert.NotNull(Hud.Find("UserSettingPanel(Clone)"));
        }

        private static bool IsOn(string toggle) => Hud.Find(toggle).GetComponent<Toggle>().isOn;

        [Fact]
        public void E13_F7_PanelUnderTheHotspotBindsTheTogglesAndTheQualityListToTheSettingsAndShowsTheLegalTexts()
        {
            OpenPanel();
            var spot = Hud.Find("UserSettingPanel(Clone)").GetComponentInParent<PanoramaVideoDemo.MediaInteractive.Hotspot.Hotspot_SettingBoxUI>();
            UserSettingData settings = DataContainer.instance.userSettingData;
            Assert.True(IsOn("ControllerToggle"));
            Assert.False(IsOn("StreamingToggle"));
            Assert.Null(Hud.Find("StreamQualityGroup"));
            Assert.Null(Hud.Find("AnalyticGroup"));
            Hud.Click("ControllerToggle");
            Assert.False(settings.enableController);
            Hud.Click("StreamingToggle");
            Assert.True(settings.enableStreaming);
            Assert.NotNull(Hud.Find("StreamQualityGroup"));

            List<bool> listShown = new List<bool>();
            Hud.Find("StreamQuality").GetComponent<ModifiedDropdownUI>().OnDropdownShowEvent += listShown.Add;
            Hud.Click("StreamQuality");
            Assert.NotNull(Hud.Find("OptionBlocker"));
            Assert.Equal(new[] { "4K (UHD)", "3K", "1080P (FHD)", "720P (HD)" },
                Hud.Find("Dropdown List").GetComponentsInChildren<Toggle>().Select(t => t.GetComponentInChildren<Text>().text));
            Hud.Click("Item 3: 720P (HD)");
            Hud.Run(0.1f);
            Assert.Equal(MediaQualityType.resHD, settings.streamingQuality);
            Assert.Null(Hud.Find("Dropdown List"));
            Assert.Null(Hud.Find("OptionBlocker"));
            Assert.Equal(new[] { true, false }, listShown);

            Hud.Click("Imprint");
            GameObject overlay = Hud.Find("TextBoxScrollUIView(Clone)");
            Assert.Equal(LocalizeReader.GetString("App_Imprint"), overlay.transform.Find("Title").GetComponent<Text>().text);
            Assert.Contains(overlay.GetComponentsInChildren<Text>(), t => t.text == "Demo imprint.");
            Hud.LookAt(new Vector3(0f, 10f, 0.01f));
            Hud.Run(0.2f);
            Hud.Click("Close");
            Hud.Run(0.5f);
            Assert.False(spot.contentActivated);
            Assert.Empty(Play.exceptions);

            // A settings hotspot without a content switcher still loads and opens its panel.
            OpenPanel(false);
            Assert.Empty(Play.exceptions);
        }
    
        [Fact]
        public void F7_DownloadAllAsksAndRestartsWithTheSettingKeptAndResetRestoresTheDefaults()
        {
            OpenPanel();
            UserSettingData settings = DataContainer.instance.userSettingData;
            Hud.Click("DownloadAllToggle");
            Hud.Run(1f);
            Assert.True(settings.enableDownloadAllMediaAtStart);
            Assert.Contains(Hud.Active<TMPro.TextMeshPro>(), t => t.text == LocalizeReader.GetString("Setting_Download_All_Dialog"));
            Hud.Click("OK");
            Play.Scene("10Prepare");
            Play.Opened("20ImageScene");

            Play.Until(() => Hud.Find("UserSettingPanel(Clone)") != null);
            Hud.Run(0.5f);
            Assert.True(IsOn("DownloadAllToggle"));
            Assert.False(IsOn("ControllerToggle") && IsOn("StreamingToggle"));
            Hud.Click("StreamingToggle");
            Hud.Click("ResetSetting");
            Assert.False(settings.enableDownloadAllMediaAtStart);
            Assert.False(settings.enableStreaming);
            Assert.False(IsOn("DownloadAllToggle"));
            Assert.False(IsOn("StreamingToggle"));
            Assert.Empty(Play.exceptions);
        }
    }
}
