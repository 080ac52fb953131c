// This program plays the Unity player's part: the camera rig of each head device type in the camera asset
// (XR headset, desktop, phones, cardboard, Pico, Wave) and the hand controller's ray cursor, grab area and
// model switch, built in code as the project's prefabs are.
using GalvaRio.CustomInput;
using PanoramaVideoDemo.UserRig.VRCamera;
using PanoramaVideoDemo.UserRig.VRInput;
using PanoramaVideoDemo.UserRig.VRInput.SteamVRInput;
using UnityEngine;

namespace Player
{
    public static class RigPrefabs
    {
        /// <summary>
        /// The camera asset's slot for each head type; XR headsets (the OpenVR path) get the Unity camera.
        /// </summary>
        public static void Cameras(CameraDefineAsset asset)
        {
            Build.Set(asset,
                "unityCameraPrefab", Container<UnityCameraBehaviour>("UnityCameraContainer", false, false),
                "noVRCameraPrefab", Container<NoVRMainCameraBehaviour>("NoVRCameraContainer", true, false),
                "simpleGyroCameraPrefab", Container<SimpleGyroCameraBehaviour>("SimpleGyroCameraContainer", false, false),
                "cardboardCameraPrefab", Container<CardboardMainCameraBehaviour>("CardboardCameraContainer", true, true),
                "picoVRCameraPrefab", Container<PicoCameraBehaviour>("PicoCameraContainer", false, false),
                "waveVRCameraPrefab", Container<WaveCameraBehaviour>("WaveCameraContainer", false, false),
                "smartphoneGyroCameraPrefab", Container<SmartphoneMainCameraBehaviour>("SmartphoneGyroCameraContainer", true, true),
                "obmevelCardboardCameraPrefab", Container<ObmevelCardboardMainCamBehaviour>("ObmevelCardboardCameraContainer", true, true));
        }

        /// <summary>
        /// A camera with its behaviour and gaze. A phone or desktop camera (screen) is no XR eye camera and
        /// takes the mouse/touch; one with trackers turns by device pose plus finger drag.
        /// </summary>
        private static CameraContainer Container<T>(string name, bool screen, bool trackers) where T : CustomMainCameraBehaviour
        {
            GameObject root = Build.Go(name, null, typeof(CameraContainer));
            Camera camera = Build.Child<Camera>(root.transform, "MainCamera");
            camera.gameObject.tag = "MainCamera";
            T behaviour = Build.Add<T>(camera.gameObject);
            RayInputDevice gaze = Build.Child<RayInputDevice>(camera.transform, "GazeInput");
            EyeGazeRayCursor cursor = Build.Child<EyeGazeRayCursor>(gaze.transform, "GazeCursor");
            Build.Set(cursor, "cursorIcon", Build.Add<SpriteRenderer>(cursor.gameObject));
            Build.Set(gaze, "rayLength", 100f, "includedLayers", (LayerMask)(~0), "cursor", cursor, "enableGazeDelayClick", true, "enableGazeClickProtection", true, "detectRayNear", true);
            Build.Set(behaviour, "gazeInput", gaze);
            Build.Set(root.GetComponent<CameraContainer>(), "mainCamera", camera, "customBehaviour", behaviour, "headTrackerTransform", camera.transform);

            if (behaviour is SimpleGyroCameraBehaviour)
            {
                Build.Set(behaviour, "referenceTransform", Build.Go("GyroReference", root.transform).transform);
            }
            if (!screen)
            {
                return root.GetComponent<CameraContainer>();
            }
            camera.stereoTargetEye = StereoTargetEyeMask.None;
            ScreenInputDevice screenInput = Build.Add<ScreenInputDevice>(camera.gameObject);
            Build.Set(screenInput, "attachedCamera", camera, "enableMouse", true, "enableTouch", true, "includedLayers", (LayerMask)(~0));
            Build.Set(behaviour, "screenInput", screenInput);
            if (!trackers)
            {
                return root.GetComponent<CameraContainer>();
            }

            // Device pose (headset or gyro), its heading adjust, the finger drag and the fused pose.
            Transform device = Build.Go("DevicePose", root.transform).transform;
            DeviceHeadAdjust adjust = Build.Child<DeviceHeadAdjust>(root.transform, "DevicePoseAdjust");
            FingerHeadTracker finger = Build.Child<FingerHeadTracker>(root.transform, "FingerPose");
            Transform final = Build.Go("FinalPose", root.transform).transform;
            CombinedHeadTracker combined = Build.Add<CombinedHeadTracker>(camera.gameObject);
            Build.Set(combined, "devicePose", device, "fingerPose", finger.transform, "devicePoseAdjust", adjust, "finalPose", final,
                "enableFingerControl", true, "enableHardwareHeadTrack", true);
            if (behaviour is SmartphoneMainCameraBehaviour)
            {
                Build.Set(behaviour, "gyroTracker", Build.Add<GyroHeadTracker>(device.gameObject));
                Build.Set(device.GetComponent<GyroHeadTracker>(), "targetTransform", device);
            }
            else
            {
                Build.Set(combined, "headTracker", Build.Add<DeviceHeadTracker>(device.gameObject));
            }
            if (behaviour is CardboardMainCameraBehaviour)
            {
                Build.Set(behaviour, "deviceTracker", device.GetComponent<DeviceHeadTracker>());
            }

            // Screen drags for the finger pose (its listener, FingerHeadTracker.OnRawTouchMove, is an inspector
            // listener that Instantiate does not carry in the stand-in: the one instantiating adds it).
            RawScreenInputReaction drag = Build.Add<RawScreenInputReaction>(camera.gameObject);
            drag.onRawClickEvent = new RawScreenInputReaction.Vector2Event();
            drag.onRawDragEvent = new RawScreenInputReaction.Vector2Event();
            Build.Set(drag, "autoBindSource", camera.gameObject);
            return root.GetComponent<CameraContainer>();
        }

        /// <summary>
        /// The hand controller's parts beyond keys and pointer: the ray cursor, a grab area and the model fade.
        /// </summary>
        public static void ControllerParts(GameObject root, GameObject model)
        {
            ControllerRayCursor cursor = Build.Go("ControllerRayCursor", null, typeof(ControllerRayCursor)).GetComponent<ControllerRayCursor>();
            Transform cone = Build.Go("RayCone", cursor.transform).transform;
            Transform end = Build.Child<SpriteRenderer>(cursor.transform, "RayEnd").transform;
            Build.Set(cursor, "rayCone", cone, "rayEndCursor", end);

            GameObject grabArea = Build.Go("GrabArea", root.transform, typeof(BoxCollider), typeof(Rigidbody), typeof(GrabInputDevice));
            grabArea.GetComponent<BoxCollider>().isTrigger = true;
            grabArea.GetComponent<BoxCollider>().size = Vector3.one * 0.1f;
            grabArea.GetComponent<Rigidbody>().isKinematic = true;

            Build.Set(root.GetComponentInChildren<RayInputDevice>(), "detectRayNear", true);
            SteamVRControllerOnOffAnim onOff = Build.Add<SteamVRControllerOnOffAnim>(root);
            Build.Set(onOff, "renderModelGO", model);
            Build.Set(root.GetComponent<SteamVRControllerInput>(), "cursorPrefab", cursor, "controllerGrabInput", grabArea.GetComponent<GrabInputDevice>(), "onOffAnim", onOff);
        }
    }
}
