// Jobs F4-F6: the overlay group with the VR switch, world dialogs and the user message toast, run from the start.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GalvaRio;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive.UserControl;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.SceneVideo;
using PanoramaVideoDemo.UserHUD.UserMessage;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests.Hud
{
    public class DialogTests
    {
        /// <summary>A headset whose VR view the user can turn off (the OpenVR backend cannot).</summary>
        private static void SetTogglable(bool togglable)
        {
            // Reads the private static VR system and flips the private xrTogglable flag of its
            // runtime info, then calls the non-public setter of vrViewEnabled with true.
            VRSystemBase system = (VRSystemBase)typeof(VRSystemManager).GetField("vrSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            typeof(AppVRRuntimeInfo).GetField("xrTogglable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(system.vrRuntimeInfo, togglable);
            // The view is forced on whatever the argument, so the call in the finally block leaves
            // the view on with toggling turned off for later tests.
            typeof(VRSystemManager).GetProperty("vrViewEnabled").GetSetMethod(true).Invoke(null, new object[] { true });
        }

        /// <summary>
        /// Joins the command types of all control elements under the named anchor with commas,
        /// reading each element's private sceneCommand, so one string assertion checks both
        /// membership and order.
        /// </summary>
        private static string Commands(string anchor)
        {
            return string.Join(",", Hud.Find(anchor).GetComponentsInChildren<MIControlElementBase>()
                .Select(e => ((SceneCommandModel)Hud.Get(e, "sceneCommand")).type));
        }

        [Fact]
        public void F4_WithTheVRViewOffTheOverlayAnchorsTheControlsAndItsSwitchTurnsTheViewBackOn()
        {
            Hud.Start();
            SetTogglable(true);
            try
            {
                Play.Opened();
                Hud.Run(0.1f);
                Assert.False(VRSystemManager.vrViewEnabled);
                Assert.Null(Hud.Find("WorldHUD"));
                Assert.Equal("back", Commands("topLeft"));
                Assert.Equal("home,playPause", Commands("topCenter"));
                Assert.Equal("forward", Commands("topRight"));
                // The play/pause control is reachable straight away on the overlay; no bar needs
                // to be revealed first.
                Hud.Click("Command_PlayPause:playPause");
                Hud.Run(0.2f);
                Assert.False(VideoSceneScriptBase.GetCurrentPlayer().isPlaying);
                RawImage top = Hud.Find("topCenter").GetComponentInChildren<Control_MainMediaPlayPauseUIButton>().transform.Find("Top").GetComponent<RawImage>();
                // After pausing, the button's "Top" image must show the play texture, the command
                // a second click would run.
                Assert.Same(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.play), top.texture);

                Hud.Click("SwitchVRButton");
                Hud.Run(0.1f);
                // Turning the view on swaps the groups: the world HUD appears and the overlay is
                // removed.
                Assert.True(VRSystemManager.vrViewEnabled);
                Assert.NotNull(Hud.Find("WorldHUD"));
                Assert.Null(Hud.Find("OverlayHUD"));
                // Escape is expected to bring the overlay group and its switch back while the view
                // is on.
                Input.SimulateKey(KeyCode.Escape);
                Hud.Run(0.1f);
                Assert.NotNull(Hud.Find("OverlayHUD"));
                Assert.NotNull(Hud.Find("SwitchVRButton"));
                Assert.Empty(Play.exceptions);
            }
            finally
            {
                // Runs even after a failed assertion, so the next test does not start with a
                // togglable headset.
                SetTogglable(false);
            }
        }

        private static GameObject Dialog(string question)
        {
            // Finds the active "Question" text with exactly this wording and returns its parent,
            // the dialog body that holds the OK and Cancel buttons.
            return Hud.Active<TMPro.TextMeshPro>().First(t => t.name == "Question" && t.text == question).transform.parent.gameObject;
        }

        private static bool Shown(GameObject body)
        {
            // A dialog counts as shown only when its scale has grown almost fully and its OK
            // collider takes clicks; a dialog pushed down the stack fails one of these.
            return body.transform.localScale.x > 0.99f && body.transform.Find("OK").GetComponent<BoxCollider>().enabled;
        }

        [Fact]
        public void F5_OneDialogShowsAtATimeTheStackComesBackAnswersReachTheCallerAndASceneChangeClosesThem()
        {
            Hud.Start();
            Play.Opened();
            // Escape in a media scene opens the quit dialog, which becomes the bottom of the
            // stack.
            Input.SimulateKey(KeyCode.Escape);
            Hud.Run(1f);
            GameObject exit = Dialog(LocalizeReader.GetString("App_Quit_Notify"));
            Assert.True(Shown(exit));

            bool? answer = null;
            // The false argument is expected to hide Cancel, and "Yes" replaces the OK label; the
            // callback stores the answer.
            UserHUDManager.instance.ShowSimpleDialog("Second question", false, a => answer = a, "Yes");
            Hud.Run(1f);
            GameObject second = Dialog("Second question");
            Assert.True(Shown(second));
            Assert.False(Shown(exit));
            Assert.False(second.transform.Find("Cancel").gameObject.activeSelf);
            Assert.Equal("Yes", second.transform.Find("OK/Text").GetComponent<TMPro.TextMeshPro>().text);
            Hud.Click("OK");
            Hud.Run(1f);
            // Clicking OK must pass true to the caller, close the second dialog and show the quit
            // dialog again.
            Assert.True(answer);
            Assert.False(second.activeInHierarchy);
            Assert.True(Shown(exit));

            // The world bar must be revealed through its trigger before its forward command can be
            // clicked.
            Hud.Click("BottomTrigger");
            Hud.Run(0.5f);
            Hud.Click("Command:forward");
            Play.Scene("31VideoStereoScene");
            Hud.Run(0.1f);
            Assert.False(exit.activeInHierarchy);
            // Closing the quit dialog by a scene change must not count as agreeing to quit.
            Assert.False(EngineLoop.quitRequested);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void F6_OfflineStartShowsTheOfflineMessageOnAPanelSizedToItsText()
        {
            // A new temporary data folder per run keeps earlier runs' cache out of this one.
            string data = Path.Combine(Path.GetTempPath(), "tests_hud", Guid.NewGuid().ToString("N"));
            Hud.Start(data: data);
            Play.Opened();
            // The first start fills the data folder; the second reuses it with the API at a local
            // port the test expects no service on, so the program must start offline.
            Hud.Start(api: "http://127.0.0.1:9", data: data);
            Play.Opened();
            Hud.Run(1.5f);
            UserMessageController_Mesh toast = Hud.Find("MessageContainer").GetComponentInChildren<UserMessageController_Mesh>();
            TextMesh text = toast.GetComponentInChildren<TextMesh>();
            Assert.Equal(LocalizeReader.GetString("UserMessage_OfflineMode"), text.text);
            Assert.Equal(1f, text.color.a);
            GalvaRio.ProceduralMesh.RoundCornerQuad quad = toast.GetComponentInChildren<GalvaRio.ProceduralMesh.RoundCornerQuad>();
            Vector2 bounds = text.GetComponent<MeshRenderer>().bounds.size;
            // The panel width is traced as text width plus one corner width on each side, e.g.
            // text 0.5 wide and corners 0.05 give 0.6, to four decimals.
            Assert.Equal(bounds.x + 2 * quad.cornerSize.x, quad.quadSize.x, 4);
            Assert.True(bounds.x > 0f);
            // Ten more seconds are expected to be enough for the toast to hide itself.
            Hud.Run(10f);
            Assert.False(toast.gameObject.activeSelf);
            Assert.Empty(Play.exceptions);
        }
    }
}
