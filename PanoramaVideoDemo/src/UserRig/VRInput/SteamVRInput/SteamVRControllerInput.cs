/*
 * SteamVR form of the controller input combiner. Awake maps the configured hand node to a SteamVR
 * input source and gives the key input a SteamVRInputProcessor for that source before running the
 * base Awake. While enabled, it re-checks the device index on every pose update and on connection
 * changes of the pose action, so the render model follows the tracked device. Each transform
 * update also passes the pose's linear and angular velocity to the grab input when one is present.
 */
using GalvaRio.CustomInput;
using UnityEngine;
using UnityEngine.XR;
using Valve.VR;

namespace PanoramaVideoDemo.UserRig.VRInput.SteamVRInput
{
    public class SteamVRControllerInput : VRControllerInputCombinerBase
    {
        /// <summary>
        /// -1 stands for no index assigned yet, so the first connected reading always differs and
        /// configures the render model.
        /// </summary>
        private int deviceIndex = -1;

        [Header("SteamVRSpecial")]
        [SerializeField] private GameObject renderModelGO;
        private SteamVR_RenderModel renderModel;
        private SteamVR_Input_Sources sourceType;
        [SerializeField] private SteamVR_Action_Pose poseAction = null;

        private SteamVRInputProcessor inputProcessor;

        protected override void Awake()
        {
            renderModel = renderModelGO.GetComponent<SteamVR_RenderModel>();
            // Any node other than the two hands reads from the Any source.
            switch (controllerNode)
            {
                case XRNode.LeftHand: sourceType = SteamVR_Input_Sources.LeftHand; break;
                case XRNode.RightHand: sourceType = SteamVR_Input_Sources.RightHand; break;
                default: sourceType = SteamVR_Input_Sources.Any; break;
            }

            inputProcessor = new SteamVRInputProcessor(sourceType);
            controllerKeyInput.SetInputProcessor(inputProcessor);
            base.Awake();
        }

        protected override void Start()
        {
            base.Start();
            CheckDeviceIndex();
        }

        private void OnEnable()
        {
            SteamVR_Input.onPosesUpdated += SteamVR_Input_OnPosesUpdated;
            // Paired with the removals in OnDisable, so a disabled controller stops reacting to
            // pose and connection events.
            poseAction.AddOnDeviceConnectedChanged(sourceType, OnDeviceConnectedChanged);
        }

        private void OnDisable()
        {
            SteamVR_Input.onPosesUpdated -= SteamVR_Input_OnPosesUpdated;
            poseAction.RemoveOnDeviceConnectedChanged(sourceType, OnDeviceConnectedChanged);
        }

        private void CheckDeviceIndex()
        {
            // Only an active, connected source gives a usable index; otherwise the last known
            // index is kept.
            if (poseAction.GetActive(sourceType) && poseAction.GetDeviceIsConnected(sourceType))
            {
                int newIndex = (int)poseAction.GetDeviceIndex(sourceType);
                // The render model is reconfigured only on an actual change, since this check runs
                // on every pose update.
                if (deviceIndex != newIndex)
                {
                    deviceIndex = newIndex;
                    renderModel.SetInputSource(sourceType);
                    renderModel.SetDeviceIndex(deviceIndex);
                }
            }
        }

        void OnDeviceConnectedChanged(SteamVR_Action_Pose fromAction, SteamVR_Input_Sources fromSource, bool deviceConnected)
        {
            CheckDeviceIndex();
        }

        void SteamVR_Input_OnPosesUpdated(bool obj)
        {
            CheckDeviceIndex();
        }

        protected override void Update_ControllerTransform()
        {
            base.Update_ControllerTransform();

            if (controllerGrabInput != null)
            {
                // The Pose action of the default action set, read for this controller's source,
                // supplies the velocities.
                var inputRotationVelocity = SteamVR_Actions._default.Pose[sourceType];
                controllerGrabInput.SetVelocity(inputRotationVelocity.velocity, inputRotationVelocity.angularVelocity);
            }
        }

        /// <summary>
        /// Overridden with no body and no base call, so the base debug update does not run for this
        /// controller.
        /// </summary>
        protected override void Update_Debug()
        {
        }
    }
}
