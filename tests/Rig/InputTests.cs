// Jobs G7–G9: gaze cursor with dwell click, controller ray cursor, hand controllers and their keys.
using System.Collections.Generic;
using System.Linq;
using GalvaRio.CustomInput;
using PanoramaVideoDemo;
using PanoramaVideoDemo.MediaInteractive.BasicElement;
using PanoramaVideoDemo.UserHUD;
using PanoramaVideoDemo.UserRig.VRCamera;
using PanoramaVideoDemo.UserRig.VRInput;
using UnityEngine;
using UnityEngine.XR;
using Valve.VR;
using Xunit;

namespace Tests.Rig
{
    public class InputTests
    {
        [Fact]
        public void G7_GazeDwell_ConfirmsTheSceneLinkHotspot()
        {
            Rig.StartScene();
            EyeGazeRayCursor cursor = UserRigManager.GetActiveCameraBehaviour().GetComponentInChildren<EyeGazeRayCursor>();
            Assert.Equal(4.95f, cursor.transform.localPosition.z, 2);

            // Look away and back at the link 6 m ahead: the cursor sits on it, fades in, and the dwell runs.
            Rig.Head(25f, 0f, 10);
            Rig.Head(0f, 0f, 10);
            EngineLoop.RunSeconds(1.5f);
            Assert.InRange(cursor.transform.localPosition.z, 5.5f, 6f);
            Assert.Equal(0.04f * cursor.transform.localPosition.z, cursor.transform.localScale.x, 4);
            Assert.Equal(1f, cursor.GetComponent<SpriteRenderer>().color.a);
            Assert.DoesNotContain(Play.logs, l => l.Contains("Ready to jump scene"));
            EngineLoop.RunSeconds(0.7f);
            Assert.Contains(Play.logs, l => l.Contains("Ready to jump scene. targetSceneId=102"));
            Play.Scene("31VideoStereoScene");
            Assert.Empty(Play.exceptions);
        }

        /// <summary>The right hand tracked at a pose; returns its controller.</summary>
        private static Transform RightHand(Vector3 position)
        {
            InputTracking.AddNode(XRNode.RightHand);
            InputTracking.SetLocalPose(XRNode.RightHand, position, Quaternion.identity);
            EngineLoop.RunFrames(2);
            return UserRigManager.GetNodeTransform(XRNode.RightHand);
        }

        private static void Press(SteamVR_Action_Boolean action)
        {
            action.SetState(SteamVR_Input_Sources.RightHand, true);
            EngineLoop.RunFrames(2);
            action.SetState(SteamVR_Input_Sources.RightHand, false);
            EngineLoop.RunFrames(2);
        }

        [Fact]
        public void G8_ControllerRayCursor_PlacedScaledAndFaded()
        {
            Rig.Start();
            Transform hand = RightHand(new Vector3(0.2f, -0.3f, 0f));
            Rig.Target(new Vector3(0.2f, -0.3f, 2f), Vector3.one * 0.5f, new List<string>());
            EngineLoop.RunFrames(40);
            Transform end = hand.GetComponentInChildren<ControllerRayCursor>().transform.Find("RayEnd");
            // On the target: 5 cm before the hit (1.75 m ahead), sized by its distance to the head; faded in near it.
            Assert.Equal(1.7f, end.localPosition.z, 2);
            Assert.Equal(Vector3.Distance(end.position, Vector3.zero) * 0.04f, end.localScale.x, 3);
            Assert.Equal(1f, end.GetComponent<SpriteRenderer>().color.a, 2);

            // Stereo content hides the pointer while it points at nothing: back at 5 m and faded out.
            UserRigManager.SetEnableStereoCamera(true);
            InputTracking.SetLocalPose(XRNode.RightHand, new Vector3(0.2f, -0.3f, 0f), Quaternion.Euler(0f, 90f, 0f));
            EngineLoop.RunFrames(40);
            Assert.Equal(4.95f, end.localPosition.z, 2);
            Assert.Equal(0f, end.GetComponent<SpriteRenderer>().color.a, 2);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void G9_SteamVRController_PoseKeysGrabAndModel()
        {
            Rig.Start();
            Transform hand = RightHand(new Vector3(0.2f, -0.3f, 0f));
            Assert.Equal(new Vector3(0.2f, -0.3f, 0f), hand.localPosition);
            try
            {
                // The device connects: the render model takes its index.
                SteamVR_Actions.default_Pose.SetConnected(SteamVR_Input_Sources.RightHand, true, 3);
                Assert.Equal(3, hand.GetComponentInChildren<SteamVR_RenderModel>().index);

                // InteractUI confirms what the hand points at.
                List<string> confirms = new List<string>();
                Rig.Target(new Vector3(0.2f, -0.3f, 2f), Vector3.one * 0.5f, confirms);
                EngineLoop.RunFrames(2);
                Press(SteamVR_Actions.default_InteractUI);
                Assert.Single(confirms);

                // GrabGrip holds what is in the hand; letting go throws it with the hand's velocity.
                GameObject ball = Rig.Spawn("Ball", new Vector3(0.2f, -0.3f, 0.05f), typeof(BoxCollider), typeof(Rigidbody), typeof(GrabInputReaction));
                ball.GetComponent<BoxCollider>().size = Vector3.one * 0.1f;
                ball.GetComponent<Rigidbody>().useGravity = false;
                EngineLoop.RunFrames(3);
                SteamVR_Actions.default_Pose[SteamVR_Input_Sources.RightHand].velocity = new Vector3(0f, 0f, 2f);
                SteamVR_Actions.default_GrabGrip.SetState(SteamVR_Input_Sources.RightHand, true);
                EngineLoop.RunFrames(2);
                InputTracking.SetLocalPose(XRNode.RightHand, new Vector3(0f, 0f, 0.5f), Quaternion.identity);
                EngineLoop.RunFrames(2);
                Assert.Equal(hand.position, ball.transform.position);
                SteamVR_Actions.default_GrabGrip.SetState(SteamVR_Input_Sources.RightHand, false);
                EngineLoop.RunFrames(2);
                Assert.Equal(new Vector3(0f, 0f, 2f), ball.GetComponent<Rigidbody>().velocity);

                // Hiding the visuals fades the controller model out.
                MeshRenderer model = new GameObject("LoadedModel", typeof(MeshRenderer)).GetComponent<MeshRenderer>();
                model.transform.SetParent(hand.GetComponentInChildren<SteamVR_RenderModel>().transform, false);
                UserRigManager.ShowVisualObjects(false);
                EngineLoop.RunFrames(30);
                Assert.False(model.enabled);
                Assert.Empty(Play.exceptions);
            }
            finally
            {
                // Settled released states: no press carries over to the next (reset) engine.
                SteamVR_Actions.default_InteractUI.SetState(SteamVR_Input_Sources.RightHand, false);
                SteamVR_Actions.default_GrabGrip.SetState(SteamVR_Input_Sources.RightHand, false);
                SteamVR_Actions.default_Pose.SetConnected(SteamVR_Input_Sources.RightHand, false);
                SteamVR_Actions.default_Pose[SteamVR_Input_Sources.RightHand].velocity = Vector3.zero;
            }
        }

        [Fact]
        public void GazeDwell_RestartsOnLookingAway_ShortTimesTakeTheDefault()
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

            // A hub gaze time under 500 ms (none sent) dwells the default 2 s.
            DataContainer.instance.hubSetting.gazeClickDelayMS = 0;
            Rig.Head(20f, 0f, 10);
            Rig.Head(0f, 30f, 10);
            EngineLoop.RunSeconds(0.5f);
            Assert.Equal(1, confirms);
            EngineLoop.RunSeconds(1.8f);
            Assert.Equal(2, confirms);
        }
    }
}
