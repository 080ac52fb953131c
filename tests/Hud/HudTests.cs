// Jobs F1-F4: the HUD manager, its controls, the world bar and the overlay group, run from the start.
using System.Collections.Generic;
using System.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive.UserControl;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.Model;
using PanoramaVideoDemo.Playback;
using PanoramaVideoDemo.SceneVideo;
using PanoramaVideoDemo.UserHUD;
using UnityEngine.XR;
using UnityEngine;
using Xunit;

namespace Tests.Hud
{
    public class HudTests
    {
        /// <summary>
        /// Lists each bar control as its command type, or its element type when it has no command,
        /// in child order, so order checks cover command and non-command controls alike.
        /// </summary>
        private static List<string> BarCommands()
        {
            return Hud.Find("BottomArea").GetComponentsInChildren<MIControlElementBase>()
                .Select(e => ((SceneCommandModel)Player.Build.Get(e, "sceneCommand"))?.type.ToString() ?? e.elementType).ToList();
        }

        [Fact]
        public void F1_SceneControlsGoToTheWorldGroupInOrderAndMessagesShowInTurn()
        {
            Hud.Start();
            Play.Opened();
            Assert.NotNull(Hud.Find("WorldHUD"));
            Assert.Null(Hud.Find("OverlayHUD"));
            // The order expected for the first video scene; a missing control or a change in order
            // fails here.
            Assert.Equal(new[] { "back", "home", "fastForward", "playPause", "fastBackward", "forward" }, BarCommands());

            // Two messages queued together must show one after the other, not at once.
            DataContainer.instance.AddUserMessage("first");
            DataContainer.instance.AddUserMessage("second");
            Hud.Run(1f);
            TextMesh toast = Hud.Find("MessageContainer").GetComponentInChildren<TextMesh>();
            Assert.Equal("first", toast.text);
            // After ten seconds the first toast is gone and, for a moment, no text is shown.
            Hud.Run(10f);
            Assert.Null(Hud.Find("MessageContainer").GetComponentInChildren<TextMesh>());
            // Two more seconds let the queue bring up the second message.
            Hud.Run(2f);
            Assert.Equal("second", Hud.Find("MessageContainer").GetComponentInChildren<TextMesh>().text);
            Assert.Empty(Play.exceptions);
        }
    
        /// <summary>
        /// Follows private fields from the control to its trigger icon to the renderer's target
        /// texture, the texture the user sees.
        /// </summary>
        private static Texture IconOf(string label)
        {
            GameObject control = Hud.Find("BottomArea").GetComponentsInChildren<MIControlElementBase>().First(e => e.elementType == label).gameObject;
            object button = Hud.Get(control.GetComponent<MIControlElementBase>(), "triggerIcon");
            return (Texture)Hud.Get(Hud.Get(button, "iconRenderer"), "targetTexture");
        }

        [Fact]
        public void F2_PlayPauseIconFollowsThePlayerAndACommandButtonRunsItsCommand()
        {
            Hud.Start();
            Play.Opened();
            PlaybackControllerBase player = VideoSceneScriptBase.GetCurrentPlayer();
            // The icon is polled because it switches to the pause texture only once the player is
            // really playing.
            Play.Until(() => IconOf("Command_PlayPause") == DefaultMediaAssetContainer.GetTextureByCommand(CommandType.pause));
            Assert.True(player.isPlaying);

            // The bar's colliders are off until the trigger reveals it, so the reveal must come
            // before any click on a control.
            Hud.Click("BottomTrigger");
            Hud.Run(0.5f);
            Hud.Click("Command_PlayPause:playPause");
            Hud.Run(0.2f);
            Assert.False(player.isPlaying);
            Assert.Same(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.play), IconOf("Command_PlayPause"));
            Hud.Click("Command_PlayPause:playPause");
            Hud.Run(0.2f);
            Assert.True(player.isPlaying);
            Assert.Same(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.pause), IconOf("Command_PlayPause"));
            // When the video ends by itself, the icon must also fall back to the play texture, not
            // only after a click.
            Play.Until(() => player.isEnd);
            Hud.Run(0.5f);
            Assert.Same(DefaultMediaAssetContainer.GetTextureByCommand(CommandType.play), IconOf("Command_PlayPause"));

            // The stereo scene's bar is expected to drop fast-forward, fast-backward and forward
            // and to add "previous".
            Hud.Click("Command:forward");
            Play.Opened("31VideoStereoScene");
            Assert.Equal(new[] { "back", "home", "previous", "playPause" }, BarCommands());
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void F3_GazeOnTheTriggerRevealsTheCurvedBarLookingAwayHidesItAndItFollowsTheHead()
        {
            Hud.Start();
            Play.Opened();
            UserHUDWorldGroup world = Hud.Find("WorldHUD").GetComponent<UserHUDWorldGroup>();
            HUDWorldFadeAnimation fade = Hud.Find("BottomArea").GetComponent<HUDWorldFadeAnimation>();
            List<MIControlElementBase> controls = Hud.Find("BottomArea").GetComponentsInChildren<MIControlElementBase>().ToList();
            foreach (MIControlElementBase control in controls)
            {
                // Only the horizontal distance is checked: each control is expected to sit 1.2 m
                // from the group's origin, which places the bar on a curve around the user.
                Vector3 flat = control.transform.position - world.transform.position;
                flat.y = 0f;
                Assert.Equal(1.2f, flat.magnitude, 3);
            }
            Assert.False(fade.isOn);
            // While the bar is hidden every control's collider is off, so a stray gaze cannot run
            // a command.
            Assert.All(controls, c => Assert.False(c.GetComponentInChildren<BoxCollider>().enabled));

            GameObject trigger = Hud.Find("BottomTrigger");
            object background = Hud.Get(trigger.GetComponent<InteractiveMeshButton>(), "backgroundRenderer");
            Assert.Equal(Color.clear, (Color)Hud.Get(background, "textureColor"));
            // The gaze first goes below the trigger so the following look enters the trigger anew
            // instead of already resting on it.
            Hud.LookAt(new Vector3(0f, -1f, 10f));
            Hud.Run(0.2f);
            Hud.LookAt(trigger.transform.position);
            Hud.Run(0.5f);
            // Half a second on the trigger tints its background, the feedback before the bar
            // opens.
            Assert.NotEqual(Color.clear, (Color)Hud.Get(background, "textureColor"));
            // The bar needs a longer dwell, 3 s in total here, before it is on and its colliders
            // work.
            Hud.Run(2.5f);
            Assert.True(fade.isOn);
            Assert.All(controls, c => Assert.True(c.GetComponentInChildren<BoxCollider>().enabled));

            // Looking straight ahead is away from the trigger and the bar, so both are expected to
            // return to their hidden state.
            Hud.LookAt(new Vector3(0f, 0f, 10f));
            Hud.Run(1f);
            Assert.False(fade.isOn);
            Assert.Equal(Color.clear, (Color)Hud.Get(background, "textureColor"));

            // Moving the head 1 m to the right, the follower must come along within 0.16 m after
            // one second.
            InputTracking.SetLocalPose(XRNode.Head, new Vector3(1f, 0f, 0f), Quaternion.identity);
            Hud.Run(1f);
            Assert.InRange(Hud.Find("BottomFollower").transform.position.x, 0.84f, 1.16f);
            Assert.Empty(Play.exceptions);
        }
    }
}
