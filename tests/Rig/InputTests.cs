// Jobs G7–G9: gaze cursor with dwell click, controller ray cursor, hand controllers and their keys.
using System.Linq;
using GalvaRio.ExComponent;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.UserHUD;
using PanoramaVideoDemo.UserRig.VRCamera;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;
using Xunit;

namespace Tests.Rig
{
    public class InputTests
    {
        [Fact]
        public void G7_GazeDwell_ConfirmsTheHUDTrigger()
        {
            Rig.StartScene();
            UserHUDWorldGroup world = Player.Program.Active<UserHUDWorldGroup>().First();
            SimpleSwitchAnimationBase bar = (SimpleSwitchAnimationBase)Player.Build.Get(world, "bottomFadeAnim");
            Assert.False(bar.isOn);

            // Look down at the bar's trigger (0, -0.7, 1.2 ahead): the cursor lands on it and the dwell runs.
            Rig.Head(0f, 30f, 10);
            EngineLoop.RunSeconds(1.5f);
            Assert.False(bar.isOn);
            EngineLoop.RunSeconds(1f);
            Assert.True(bar.isOn);
            Rig.NoExceptions();
        }

        [Fact]
        public void Gaze_LookingAwayRestartsTheDwell()
        {
            Rig.StartScene();
            int confirms = 0;
            InteractiveMeshButton trigger = (InteractiveMeshButton)Player.Build.Get(Player.Program.Active<UserHUDWorldGroup>().First(), "bottomTrigger");
            trigger.GetRayInputReaction().onConfirmEvent.AddListener(() => confirms++);
            Rig.Head(0f, 30f, 10);
            EngineLoop.RunSeconds(0.5f);
            Rig.Head(0f, 0f, 10);
            EngineLoop.RunSeconds(0.8f);
            Rig.Head(0f, 30f, 10);
            // The first look's delay ends now; the second look has dwelt 0.6 s of its 2 s.
            EngineLoop.RunSeconds(0.6f);
            Assert.Equal(0, confirms);
            EngineLoop.RunSeconds(1.6f);
            Assert.Equal(1, confirms);
        }
    }
}
