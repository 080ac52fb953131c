// Jobs G5–G6: the camera rig for each head device type; desktop, phone, cardboard and editor looking.
using System;
using System.Collections.Generic;
using GalvaRio.CustomInput;
using PanoramaVideoDemo;
using PanoramaVideoDemo.UserRig.VRCamera;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests.Rig
{
    public class CameraTests
    {
        /// <summary>
        /// Instantiates the container prefab that the camera definition picks for the head type and
        /// wires the drag listener. It then runs four frames so the rig starts up, and returns the
        /// container's camera behaviour.
        /// </summary>
        private static CustomMainCameraBehaviour Spawn(XRHeadDeviceType head)
        {
            CameraContainer container = Object.Instantiate(Player.Prefabs.cameraDefine.GetCameraContainerPrefab(head));
            // The prefab's inspector listener: a screen drag turns the finger pose.
            RawScreenInputReaction drag = container.GetComponentInChildren<RawScreenInputReaction>();
            // Only containers with a raw screen reaction get the drag wired; the rest skip it.
            if (drag != null)
            {
                drag.onRawDragEvent.AddListener(container.GetComponentInChildren<FingerHeadTracker>().OnRawTouchMove);
            }
            EngineLoop.RunFrames(4);
            return container.GetCustomBehaviour();
        }

        /// <summary>
        /// Presses the mouse at from for one frame and moves it by step each frame, so it ends at
        /// from + step × frames. It then releases and runs one more frame so the release is
        /// processed.
        /// </summary>
        private static void Drag(Vector2 from, Vector2 step, int frames)
        {
            Input.mousePosition = from;
            Input.SimulateMouseButton(0, true);
            EngineLoop.Step();
            for (int i = 1; i <= frames; i++)
            {
                Input.mousePosition = from + step * i;
                EngineLoop.Step();
            }
            Input.SimulateMouseButton(0, false);
            EngineLoop.Step();
        }

        [Fact]
        public void G5_CameraRig_PerHeadDeviceType()
        {
            Rig.Start();
            // Unknown and HTCVive both expect the plain Unity camera behaviour.
            Dictionary<XRHeadDeviceType, Type> expected = new Dictionary<XRHeadDeviceType, Type>
            {
                { XRHeadDeviceType.Unknown, typeof(UnityCameraBehaviour) }, { XRHeadDeviceType.HTCVive, typeof(UnityCameraBehaviour) },
                { XRHeadDeviceType.None, typeof(NoVRMainCameraBehaviour) }, { XRHeadDeviceType.Cardboard, typeof(CardboardMainCameraBehaviour) },
                { XRHeadDeviceType.PicoHead, typeof(PicoCameraBehaviour) }, { XRHeadDeviceType.SimpleGyroCam, typeof(SimpleGyroCameraBehaviour) },
                { XRHeadDeviceType.WaveVR, typeof(WaveCameraBehaviour) }, { XRHeadDeviceType.smartphoneGyro, typeof(SmartphoneMainCameraBehaviour) },
                { XRHeadDeviceType.obmevelCardboardCam, typeof(ObmevelCardboardMainCamBehaviour) },
            };
            // The booted rig starts on the Unity camera behaviour.
            Assert.IsType<UnityCameraBehaviour>(UserRigManager.GetActiveCameraBehaviour());
            foreach (KeyValuePair<XRHeadDeviceType, Type> pair in expected)
            {
                CustomMainCameraBehaviour camera = Spawn(pair.Key);
                Assert.IsType(pair.Value, camera);
                // Every rig carries a ray input device, searched for among inactive children too.
                Assert.True(camera.GetComponentInChildren<RayInputDevice>(true) != null);
                if (pair.Key == XRHeadDeviceType.None)
                {
                    Assert.Equal(AppUtility.CalculateVerticalFOV(100, 1920f / 1080f), camera.GetComponent<Camera>().fieldOfView);
                }
                // The whole container goes, and a frame runs so the destroy completes before the
                // next spawn.
                Object.Destroy(camera.transform.parent.gameObject);
                EngineLoop.Step();
            }

            // Focus gating: a focus loss relayed to the app turns the gaze off, and back on.
            RayInputDevice gaze = UserRigManager.GetActiveCameraBehaviour().GetComponentInChildren<RayInputDevice>();
            // The event drives the gaze's enabled flag directly, with no frame run in between.
            AppManager.instance.FireAppFocusChangeEvent(false);
            Assert.False(gaze.enabled);
            AppManager.instance.FireAppFocusChangeEvent(true);
            Assert.True(gaze.enabled);
            // Any exception logged since Rig.Start fails the test.
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void G6_Cardboard_DevicePosePlusFingerDrag_PitchClamped()
        {
            Rig.Start();
            CardboardMainCameraBehaviour cardboard = (CardboardMainCameraBehaviour)Spawn(XRHeadDeviceType.Cardboard);
            // FingerPose sits under the same container and holds the drag and calibration yaw.
            Transform finger = cardboard.transform.parent.Find("FingerPose");
            // VR view off: the phone turns the camera itself, by device pose and screen drag.
            cardboard.OnVRModeChanged(false);
            Rig.Head(30f);
            // With the VR view off, the head's 30° yaw turns the camera directly.
            Assert.Equal(30f, cardboard.transform.eulerAngles.y, 1);
            // Calibration: the finger pose takes the device's yaw out, the view faces forward again.
            cardboard.LookAtCenterForward();
            EngineLoop.Step();
            // DeltaAngle puts 359.9° and 0.1° alike near 0, so the check survives wrap-around.
            Assert.Equal(0f, Mathf.DeltaAngle(0f, cardboard.transform.eulerAngles.y), 1);

            // A drag of 100 px right pans the view 20° per inch to the left.
            Drag(new Vector2(960f, 540f), new Vector2(10f, 0f), 12);
            // The pan scales with screen density: at 96 dpi, 20 × 100 / 96 ≈ 20.8° to the left.
            Assert.Equal(-20f * 100f / Screen.dpi, Mathf.DeltaAngle(0f, cardboard.transform.eulerAngles.y), 1);
            // The finger pose holds both the −30° calibration and the drag, so its yaw is their
            // sum.
            Assert.Equal(-30f - 20f * 100f / Screen.dpi, Mathf.DeltaAngle(0f, finger.localEulerAngles.y), 1);

            // However far the finger pitches, the view stops 5° short of straight down.
            Drag(new Vector2(960f, 100f), new Vector2(0f, 60f), 14);
            // The drag moves 60 px a frame for 14 frames. Repeating it shows the clamp holds
            // rather than the pitch growing further.
            Assert.Equal(5f, Vector3.Angle(Vector3.down, cardboard.transform.forward), 1);
            Drag(new Vector2(960f, 100f), new Vector2(0f, 60f), 14);
            Assert.Equal(5f, Vector3.Angle(Vector3.down, cardboard.transform.forward), 1);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void G6_NoVR_MouseRayAndScreenEdgeMask()
        {
            Rig.Start();
            CustomMainCameraBehaviour desktop = Spawn(XRHeadDeviceType.None);
            List<string> confirms = new List<string>();
            Rig.Target(new Vector3(0f, 0f, 3f), Vector3.one, confirms);
            RawScreenInputReaction raw = desktop.gameObject.AddComponent<RawScreenInputReaction>();
            // The added component gets a fresh click event for the test to listen on.
            raw.onRawClickEvent = new RawScreenInputReaction.Vector2Event();
            List<Vector2> rawClicks = new List<Vector2>();
            raw.onRawClickEvent.AddListener(rawClicks.Add);
            // Binding routes the desktop device's screen input to this reaction.
            desktop.GetComponent<ScreenInputDevice>().BindReaction(raw);

            foreach (Vector2 click in new[] { new Vector2(960f, 540f), new Vector2(960f, 300f), new Vector2(100f, 540f), new Vector2(960f, 1000f) })
            {
                // A zero step over one frame is a plain click at that point.
                Drag(click, Vector2.zero, 1);
            }
            Assert.Single(confirms);
            // Of the four clicks, only (960, 300) reaches the raw listener. The clicks at (100,
            // 540) and (960, 1000), near the screen's edges, do not.
            Assert.Equal(new[] { new Vector2(960f, 300f) }, rawClicks);
            Assert.Empty(Play.exceptions);
        }

        [Fact]
        public void G6_GyroCameras_AndEditorMouseLookRemovesItself()
        {
            Rig.Start();
            // Attitude that the phone remap turns into a 40° yaw.
            Quaternion g = Quaternion.Euler(-90f, 0f, 0f) * Quaternion.Euler(0f, 40f, 0f);
            // The device reports g with z and w negated. The phone camera's remap turns that back
            // into a 40° yaw with no pitch.
            Input.SimulateGyro(new Quaternion(g.x, g.y, -g.z, -g.w));
            CustomMainCameraBehaviour phone = Spawn(XRHeadDeviceType.smartphoneGyro);
            Assert.Equal(40f, phone.transform.eulerAngles.y, 1);
            Assert.Equal(0f, Mathf.DeltaAngle(0f, phone.transform.eulerAngles.x), 1);
            // SimpleGyro on a device other than the orbit model keeps the camera level.
            CustomMainCameraBehaviour simple = Spawn(XRHeadDeviceType.SimpleGyroCam);
            Assert.Equal(Quaternion.identity, simple.transform.localRotation);

            Transform look = new GameObject("EditorLook").transform;
            SimulateCameraRotation simulate = look.gameObject.AddComponent<SimulateCameraRotation>();
            // Points the component at the object it would rotate.
            Player.Build.Set(simulate, "cameraTransform", look);
            EngineLoop.Step();
            // After one frame the component has removed itself.
            Assert.True(look.GetComponent<SimulateCameraRotation>() == null);
            Input.SimulateKey(KeyCode.LeftAlt, true);
            Input.mousePosition = new Vector3(500f, 500f, 0f);
            EngineLoop.RunFrames(2);
            Input.SimulateKey(KeyCode.LeftAlt, false);
            // Holding Alt and moving the mouse then leaves the rotation untouched, since no look
            // component remains.
            Assert.Equal(Quaternion.identity, look.localRotation);
            Assert.Empty(Play.exceptions);
        }
    }
}
