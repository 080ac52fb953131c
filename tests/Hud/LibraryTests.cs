// Jobs F11 and the HUD's library button: the multi-hub start (project library first), run from the start.
using System;
using System.IO;
using System.Linq;
using GalvaRio.CustomInput;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.MediaInteractive.UserControl;
using PanoramaVideoDemo.Model;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Hud
{
    public class LibraryTests
    {
        private static void StartLibrary()
        {
            // Each test writes its own settings file so that runs never share one. Multi-hub is
            // on, so the app starts in the project library.
            string setting = Path.Combine(Path.GetTempPath(), "tests_hud", Guid.NewGuid().ToString("N") + ".json");
            Directory.CreateDirectory(Path.GetDirectoryName(setting));
            File.WriteAllText(setting, "{\"appDevVersion\":\"1.7.0\",\"apiUrl\":\"\",\"enableMultiHub\":true,\"exhibitionMode\":false}");
            Hud.Start(appSetting: setting);
            Play.Scene("05ProjectLibrary");
            // The hub list fills in after the scene has opened.
            Play.Until(() => Hud.Find("HubItem(Clone)") != null);
        }

        [Fact]
        public void F11_RayBindFocusesTheSerialFieldAndPausesTheRigInputUntilSubmitOrDeselect()
        {
            StartLibrary();
            TextInputController input = Hud.Find("SerialInput").GetComponent<TextInputController>();
            TMP_InputField_Modified field = input.GetComponent<TMP_InputField_Modified>();
            RayInputDevice gaze = Hud.Active<RayInputDevice>().First(d => d.name == "GazeInput");
            Assert.Equal("Key", Hud.Find("Placeholder").GetComponent<TextMeshPro>().text);
            field.text = "AB";
            int changed = 0;
            input.textChanged += () => changed++;

            Hud.Click("SerialInput");
            Assert.True(field.isFocused);
            // Focus puts the caret after the text already in the field.
            Assert.Equal(2, field.caretPosition);
            Assert.NotNull(Hud.Find("FocusIndicator"));
            // While the field has focus, the rig's gaze input is paused.
            Assert.True(gaze.isPause);
            Input.SimulateString("-12");
            // One step takes in the whole string, and textChanged fires once for it.
            EngineLoop.Step();
            Assert.Equal(1, changed);
            Assert.Equal("AB-12", input.GetText());
            field.onSubmit.Invoke(field.text);
            Assert.False(field.isFocused);
            Assert.Null(Hud.Find("FocusIndicator"));
            Assert.False(gaze.isPause);

            Hud.Click("SerialInput");
            Assert.True(gaze.isPause);
            // Deselecting without a submit also releases the gaze input.
            field.OnDeselect(null);
            Assert.False(gaze.isPause);
            Assert.False(field.isFocused);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void F11_LeavingTheLibraryWhileTheFieldIsFocusedReleasesTheRigInput()
        {
            StartLibrary();
            Hud.Click("SerialInput");
            Assert.True(Hud.Active<RayInputDevice>().First(d => d.name == "GazeInput").isPause);
            // The scene is left while the field still has focus; the gaze input must not stay
            // paused in the next scene.
            Hud.Click("HubItem(Clone)");
            Play.Opened();
            Assert.False(Hud.Active<RayInputDevice>().First(d => d.name == "GazeInput").isPause);
        }

        [Fact]
        public void F2_LibraryButtonLeadsTheBarAndTakesTheUserBackToTheLibrary()
        {
            StartLibrary();
            Hud.Click("HubItem(Clone)");
            Play.Opened();
            MIControlElementBase first = Hud.Find("BottomArea").GetComponentsInChildren<MIControlElementBase>().First();
            // In multi-hub mode the library button comes first in the bar.
            Assert.Equal(CommandType.backToLibrary, ((SceneCommandModel)Hud.Get(first, "sceneCommand")).type);
            Hud.Click("BottomTrigger");
            Hud.Run(0.5f);
            Hud.Click("Command:backToLibrary");
            Play.Scene("05ProjectLibrary");
            Assert.Empty(Play.exceptions);
        }
    }
}
