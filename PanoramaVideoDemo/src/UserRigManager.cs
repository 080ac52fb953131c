using System.Collections.Generic;
using GalvaRio.CustomInput;
using PanoramaVideoDemo.UserRig.VRCamera;
using PanoramaVideoDemo.UserRig.VRInput;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;
using UnityEngine.XR;

namespace PanoramaVideoDemo
{
    /// <summary>
    /// Builds the user's rig in the first scene and keeps it across scene loads: the camera for
    /// the head device under this transform (the rig root) and a controller per available hand.
    /// Static methods act on the surviving instance and do nothing without one.
    /// </summary>
    public class UserRigManager : MonoBehaviour
    {
        #region Inspector
        [SerializeField] private CameraDefineAsset cameraDefineAsset;
        [SerializeField] private NodeControllerDefineAsset nodeControllerDefineAsset;
        #endregion Inspector

        private static readonly XRNode[] HAND_NODES = { XRNode.LeftHand, XRNode.RightHand };

        private static UserRigManager instance;

        private CameraContainer cameraContainer;
        private Dictionary<XRNode, VRControllerInputCombinerBase> controllerDict = new Dictionary<XRNode, VRControllerInputCombinerBase>();
        private bool visualVisible = true;
        private bool inputPaused = false;
        private bool stereoContent = false;

        #region Unity Event
        private void Awake()
        {
            // The first rig survives scene loads. A copy brought in by loading its scene again
            // destroys itself and returns before making a camera or subscribing. Its OnDestroy
            // then removes handlers it never added, which changes nothing.
            if (instance == null)
            {
                DontDestroyOnLoad(gameObject);
                instance = this;
            }
            else if (instance != this)
            {
                Destroy(gameObject);
                return;
            }

            // The camera exists before any Start asks for the head node.
            cameraContainer = Instantiate(cameraDefineAsset.GetCameraContainerPrefab(VRSystemManager.xrHeadDevice), transform, false);
            Debug.LogFormat("UserRigManager.Awake(): camera created, head={0} camera={1}", VRSystemManager.xrHeadDevice, cameraContainer.name);

            // Controllers are built once now, then rebuilt whenever the XR nodes or the user
            // settings change.
            RefreshControllers();
            VRSystemManager.onNodeChangedEvent += RefreshControllers;
            DataContainer.instance.OnSettingChangedEvent += RefreshControllers;
        }

        private void OnDestroy()
        {
            VRSystemManager.onNodeChangedEvent -= RefreshControllers;
            DataContainer.instance.OnSettingChangedEvent -= RefreshControllers;
        }
        #endregion Unity Event

        #region Controllers
        /// <summary>
        /// A hand gets a controller while it is available and the user enables controllers; it is
        /// destroyed once either stops.
        /// </summary>
        private void RefreshControllers()
        {
            foreach (XRNode node in HAND_NODES)
            {
                // Without a controller define asset, no hand ever gets a controller.
                bool shouldExist = nodeControllerDefineAsset != null
                    && DataContainer.instance.userSettingData.enableController
                    && VRSystemManager.IsControllerAvailable(node);

                VRControllerInputCombinerBase controller;
                // For a hand never seen, controller stays null.
                controllerDict.TryGetValue(node, out controller);

                // Unity's == also reports a controller destroyed elsewhere as null, so it is made
                // again and its entry overwritten.
                if (shouldExist && controller == null)
                {
                    GameObject prefab = nodeControllerDefineAsset.GetControllerPrefab(node, VRSystemManager.xrControllerDevice, VRSystemManager.xrSystem);
                    if (prefab == null)
                    {
                        // With no prefab for this device, the hand stays empty and is tried again
                        // on the next refresh.
                        continue;
                    }

                    controller = Instantiate(prefab, transform, false).GetComponent<VRControllerInputCombinerBase>();
                    controller.SetControllerNode(node);
                    // A new controller picks up the state the static setters stored, so it matches
                    // controllers made earlier.
                    controller.SetShowController(visualVisible);
                    controller.SetInputPause(inputPaused);
                    if (AppFeatureOption.DefaultBehaviourOptions.AUTOHIDE_CAMERA_POINTER_IN_STEREO_CONTENT)
                    {
                        controller.SetAutoHideCursor(stereoContent);
                    }
                    controllerDict[node] = controller;
                    Debug.LogFormat("UserRigManager.RefreshControllers(): controller created, node={0}", node);
                }
                else if (!shouldExist && controller != null)
                {
                    // Destroy only takes effect at the end of the frame. The entry goes now so the
                    // setters stop reaching it.
                    Destroy(controller.gameObject);
                    controllerDict.Remove(node);
                    Debug.LogFormat("UserRigManager.RefreshControllers(): controller removed, node={0}", node);
                }
            }
        }
        #endregion Controllers

        #region Static Access
        public static Vector3 GetUserCenterPosition()
        {
            if (instance == null)
            {
                return Vector3.zero;
            }
            return instance.cameraContainer.GetHeadTrackerTransform().position;
        }

        /// <summary>
        /// Head gives the camera's head tracker; a hand gives its controller, or null without one.
        /// </summary>
        public static Transform GetNodeTransform(XRNode node)
        {
            if (instance == null)
            {
                return null;
            }

            if (node == XRNode.Head)
            {
                return instance.cameraContainer.GetHeadTrackerTransform();
            }

            VRControllerInputCombinerBase controller;
            // The null check also skips a controller that was destroyed but is still listed.
            if (instance.controllerDict.TryGetValue(node, out controller) && controller != null)
            {
                return controller.transform;
            }
            return null;
        }

        public static CustomMainCameraBehaviour GetActiveCameraBehaviour()
        {
            if (instance == null)
            {
                return null;
            }
            return instance.cameraContainer.GetCustomBehaviour();
        }

        public static Quaternion GetActiveCameraQuaternion()
        {
            if (instance == null)
            {
                return Quaternion.identity;
            }
            return instance.cameraContainer.GetCustomBehaviour().transform.rotation;
        }

        public static void RotateUserHorizontal(float degree)
        {
            if (instance == null)
            {
                return;
            }
            Debug.LogFormat("UserRigManager.RotateUserHorizontal(): degree={0}", degree);
            // Turns about the rig's own up axis; positive degrees turn clockwise seen from above.
            instance.transform.Rotate(0f, degree, 0f);
        }

        /// <summary>
        /// resetRigRotation turns the rig root back to its start; recenter makes the camera take
        /// the current head facing as forward.
        /// </summary>
        public static void ResetUserRotation(bool resetRigRotation, bool recenter)
        {
            if (instance == null)
            {
                return;
            }
            if (resetRigRotation)
            {
                // Undoes every RotateUserHorizontal so far.
                instance.transform.localRotation = Quaternion.identity;
            }
            if (recenter)
            {
                instance.cameraContainer.GetCustomBehaviour().Reorientation();
            }
        }

        public static void SetEnableStereoCamera(bool isStereo)
        {
            if (instance == null)
            {
                return;
            }
            instance.cameraContainer.GetCustomBehaviour().SwitchStereoContentMode(isStereo);

            // stereoContent is tracked only under this option, the same one RefreshControllers
            // checks before passing it on.
            if (AppFeatureOption.DefaultBehaviourOptions.AUTOHIDE_CAMERA_POINTER_IN_STEREO_CONTENT)
            {
                instance.stereoContent = isStereo;
                foreach (var controller in instance.controllerDict.Values)
                {
                    controller.SetAutoHideCursor(isStereo);
                }
            }
        }

        public static void ShowVisualObjects(bool shouldShow)
        {
            if (instance == null)
            {
                return;
            }
            // Stored before the loop so controllers made later start with the same visibility.
            instance.visualVisible = shouldShow;
            instance.cameraContainer.GetCustomBehaviour().SetVisualElementVisible(shouldShow);
            foreach (var controller in instance.controllerDict.Values)
            {
                controller.SetShowController(shouldShow);
            }
        }

        public static void SetInputPause(bool shouldPause)
        {
            if (instance == null)
            {
                return;
            }
            // Stored for controllers made later, like visualVisible.
            instance.inputPaused = shouldPause;
            instance.cameraContainer.GetCustomBehaviour().SetInputPause(shouldPause);
            foreach (var controller in instance.controllerDict.Values)
            {
                controller.SetInputPause(shouldPause);
            }
        }
        #endregion Static Access
    }
}
