// Jobs G1–G4: the VR backend the app picks, its view mode, XR nodes and the user rig built from them.
using System.Collections.Generic;
using System.Linq;
using PanoramaVideoDemo;
using PanoramaVideoDemo.UserRig.VRCamera;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;
using UnityEngine.XR;
using Xunit;

namespace Tests.Rig
{
    /// <summary>
    /// Each test calls Rig.Start() first and then checks the static state of VRSystemManager and
    /// UserRigManager; all tests but the last also end by asserting that Play.exceptions stayed
    /// empty.
    /// </summary>
    public class SystemTests
    {
        [Fact]
        public void G1_OpenVRBackend_QualityFocusAndRecentre()
        {
            Rig.Start();
            Assert.Equal(XRSystemType.OpenVR, VRSystemManager.xrSystem);
            Assert.Equal(XRHeadDeviceType.Unknown, VRSystemManager.xrHeadDevice);
            Assert.Equal(XRControllerDeviceType.SteamVRGenericController, VRSystemManager.xrControllerDevice);
            Assert.Equal(4, QualitySettings.GetQualityLevel());
            Assert.True(VRSystemManager.vrViewEnabled);

            // Window focus: OpenVR reports focus outside the editor, so nothing is relayed and gaze stays on.
            bool? relayed = null;
            // The handler only records a value, so relayed stays null unless AppManager raises
            // onAppFocusEvent.
            AppManager.onAppFocusEvent += f => relayed = f;
            EngineLoop.SendApplicationFocus(false);
            // Two frames run before the check, so a relay held back by a frame would still show up
            // as a non-null value.
            EngineLoop.RunFrames(2);
            Assert.Null(relayed);
            // The log line shows that the focus message reached the app even though nothing was
            // relayed.
            Assert.Contains("Log OnApplicationFocus called focused=False", Play.logs);

            // The engine's XR camera follows the head; a recentre makes the head's facing forward.
            Transform head = UserRigManager.GetNodeTransform(XRNode.Head);
            // Assert.Equal with precision 1 compares the yaw rounded to one decimal place, which
            // allows small float drift.
            Rig.Head(90f);
            Assert.Equal(90f, head.eulerAngles.y, 1);
            // Only the second flag is set here, and a frame passes before the check; the rig test
            // sets only the first flag, and that resets the rig's own yaw with no frame in
            // between.
            UserRigManager.ResetUserRotation(false, true);
            EngineLoop.RunFrames(1);
            Assert.True(Vector3.Angle(Vector3.forward, head.forward) < 0.1f);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void G3_XRNodes_DecideControllerAvailability()
        {
            Rig.Start();
            // The head node is added tracked, yet xrNodeList stays empty, so the head does not
            // count there.
            InputTracking.AddNode(XRNode.Head);
            Assert.Empty(VRSystemManager.xrNodeList);
            // The left hand is added untracked, so it is not available until SetNodeTracked turns
            // it on.
            InputTracking.AddNode(XRNode.LeftHand, false);
            Assert.False(VRSystemManager.IsControllerAvailable(XRNode.LeftHand));
            InputTracking.SetNodeTracked(XRNode.LeftHand, true);
            Assert.True(VRSystemManager.IsControllerAvailable(XRNode.LeftHand));
            Assert.False(VRSystemManager.IsControllerAvailable(XRNode.RightHand));
            // Losing tracking removes the node until it is tracked again.
            InputTracking.SetNodeTracked(XRNode.LeftHand, false);
            Assert.Empty(VRSystemManager.xrNodeList);
            // The hand is tracked again before removal, so the final false comes from RemoveNode
            // alone.
            InputTracking.SetNodeTracked(XRNode.LeftHand, true);
            InputTracking.RemoveNode(XRNode.LeftHand);
            Assert.False(VRSystemManager.IsControllerAvailable(XRNode.LeftHand));
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void G4_UserRig_HandsFollowNodesAndSetting_YawAndVisibility()
        {
            Rig.Start();
            // Before its XR node exists, the right hand has no transform.
            Assert.Null(UserRigManager.GetNodeTransform(XRNode.RightHand));
            InputTracking.AddNode(XRNode.RightHand);
            Transform hand = UserRigManager.GetNodeTransform(XRNode.RightHand);
            // The clone name shows that adding the node creates a SteamVR controller object, and
            // the next lines expect it under the UserRig object.
            Assert.Equal("SteamVRController_RightHand(Clone)", hand.name);
            Transform rig = hand.parent;
            Assert.Equal("UserRig", rig.name);

            // Turning enableController off removes the hand after one frame.
            DataContainer.instance.userSettingData.enableController = false;
            EngineLoop.RunFrames(1);
            Assert.Null(UserRigManager.GetNodeTransform(XRNode.RightHand));
            // Turning it back on restores the hand with no frame run in between.
            DataContainer.instance.userSettingData.enableController = true;
            Assert.NotNull(UserRigManager.GetNodeTransform(XRNode.RightHand));
            // Removing the node drops the hand again after a frame, even though the setting is
            // still on.
            InputTracking.RemoveNode(XRNode.RightHand);
            EngineLoop.RunFrames(1);
            Assert.Null(UserRigManager.GetNodeTransform(XRNode.RightHand));

            // A 30 degree turn moves the rig yaw and the active camera yaw together.
            UserRigManager.RotateUserHorizontal(30f);
            Assert.Equal(30f, rig.eulerAngles.y, 1);
            Assert.Equal(30f, UserRigManager.GetActiveCameraQuaternion().eulerAngles.y, 1);
            UserRigManager.ResetUserRotation(true, false);
            Assert.Equal(0f, rig.eulerAngles.y, 1);

            // Passing true lets inactive children match, so the cursor is found whatever its
            // current state.
            EyeGazeRayCursor cursor = rig.GetComponentInChildren<EyeGazeRayCursor>(true);
            UserRigManager.ShowVisualObjects(false);
            Assert.False(cursor.gameObject.activeSelf);
            UserRigManager.ShowVisualObjects(true);
            Assert.True(cursor.gameObject.activeSelf);
            UserRigManager.SetInputPause(true);
            // The pause flag is read from the RayInputDevice found on the cursor or one of its
            // parents.
            Assert.True(cursor.GetComponentInParent<GalvaRio.CustomInput.RayInputDevice>().isPause);
            Assert.Empty(Play.exceptions);
        }

        /// <summary>
        /// Records every value it is told, and throws after recording when fail is set, so a test
        /// can see that a call reached it even when the call fails.
        /// </summary>
        private class ModeProbe : IVRModeChangedListener
        {
            public readonly List<bool> told = new List<bool>();
            public bool fail;

            public void OnVRModeChanged(bool enable)
            {
                told.Add(enable);
                if (fail)
                {
                    throw new System.InvalidOperationException("listener fails");
                }
            }
        }

        /// <summary>
        /// Reads ten named values from vrRuntimeInfo through Player.Build.Get and joins their
        /// strings with commas in this fixed order, so one expected row describes one backend.
        /// </summary>
        private static string Profile(VRSystemBase system)
        {
            object info = system.vrRuntimeInfo;
            return string.Join(",", new[] { "xrSystem", "xrHeadDevice", "xrController", "xrTogglable", "xrDefaultEnable", "xrHighQuality", "graphicQualityLevel",
                "extraScreen", "unityVRSystem", "nativeTextInput" }.Select(f => Player.Build.Get(info, f).ToString()));
        }

        [Fact]
        public void G1_EachBackend_FillsItsCapabilityProfile()
        {
            Rig.Start();
            // The eight backends are built directly rather than through the manager, and their
            // order matches every expected array below.
            VRSystemBase[] systems = { new VRSystemNone(), new VRSystemOpenVR(), new VRSystemOculus(), new VRSystemGoogleVR(), new VRSystemPicoVR(),
                new VRSystemWave(), new VRSystemSimpleGyro(), new VRSystemObmevelCardbord() };
            List<bool> focus = new List<bool>();
            foreach (VRSystemBase system in systems)
            {
                system.Initialize();
                // Every backend adds to one shared list, so the focus check counts events across
                // all of them.
                system.vrFocusChangedEvent += focus.Add;
            }
            Assert.Equal(new[]
            {
                "NoneVR,None,None,False,False,False,1,False,True,True",
                "OpenVR,Unknown,SteamVRGenericController,False,True,True,4,True,True,False",
                "Oculus,None,None,False,True,True,4,True,True,False",
                "GoogleVR,Cardboard,None,True,False,False,2,False,True,True",
                "PicoVR,PicoHead,PicoController,False,True,True,3,False,False,True",
                "WaveVR,WaveVR,WaveVRGenericController,False,True,True,3,False,False,False",
                "SimpleGyroMono,None,None,False,False,False,2,False,True,False",
                "obmevelCardboardVR,obmevelCardboardCam,None,True,False,False,2,False,True,True",
            }, systems.Select(Profile));
            // Only the OpenVR entry, at index 1, reports the right hand as connected.
            Assert.Equal(new[] { false, true, false, false, false, false, false, false }, systems.Select(x => x.IsControllerConnected(XRNode.RightHand)));
            // Most backends watch four nodes for changes, OpenVR watches two and the simple gyro
            // backend watches none.
            Assert.Equal(new[] { 4, 2, 4, 4, 4, 4, 0, 4 }, systems.Select(x => x.detectNodeChange.Count));

            // The phone systems take app pause as focus loss; the others follow window focus (always on here).
            EngineLoop.SendApplicationPause(true);
            foreach (VRSystemBase system in systems)
            {
                system.Update();
            }
            // After one Update each, exactly three false events arrive and no true event arrives.
            Assert.Equal(new[] { false, false, false }, focus);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void G2_VRView_FixedOnOpenVR_ListenersToldNextFrame()
        {
            Rig.Start();
            ModeProbe probe = new ModeProbe();
            VRSystemManager.AddVRModeChangeListener(probe);
            // Adding a listener tells it the current mode at once, so it starts with one true.
            Assert.Equal(new[] { true }, probe.told);

            // OpenVR is not togglable: a switch keeps VR on; listeners hear it one frame later.
            VRSystemManager.SwitchVRView();
            Assert.True(VRSystemManager.vrViewEnabled);
            Assert.Contains("Log VRSystemManager isVRTogglable is false, so SwitchVRView is True", Play.logs);
            // The switch itself tells no listener synchronously.
            Assert.Single(probe.told);
            EngineLoop.RunFrames(2);
            Assert.Equal(new[] { true, true }, probe.told);

            // GoogleVR's stereo switch loads its device, recentres and reports the node change a few frames on.
            VRSystemGoogleVR cardboard = new VRSystemGoogleVR();
            cardboard.Initialize();
            int nodeChanges = 0;
            cardboard.nodeChangedEvent += () => nodeChanges++;
            // The head is turned 30 degrees first, so the recentre can be seen as the head's local
            // rotation returning to near identity.
            Rig.Head(30f);
            cardboard.SwitchStereoView(true);
            EngineLoop.RunFrames(6);
            Assert.Equal(1, nodeChanges);
            // The warning shows the device load was attempted, and the test does not need an SDK
            // to be present.
            Assert.Contains("Warning XR: device 'cardboard' is not available; no XR SDK is loaded.", Play.logs);
            Assert.True(Quaternion.Angle(Quaternion.identity, InputTracking.GetLocalRotation(XRNode.Head)) < 0.1f);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void VRView_AFailingListenerIsDropped()
        {
            Rig.Start();
            ModeProbe probe = new ModeProbe();
            VRSystemManager.AddVRModeChangeListener(probe);
            // fail is set after registration, so the first call made while adding the listener
            // succeeds.
            probe.fail = true;
            VRSystemManager.RefreshVRView();
            EngineLoop.RunFrames(2);
            VRSystemManager.RefreshVRView();
            EngineLoop.RunFrames(2);
            // A count of two means the listener was told once on adding and once on the first
            // refresh, where it threw; the second refresh no longer reached it.
            Assert.Equal(2, probe.told.Count);
        }
    }
}
