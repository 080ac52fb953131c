/*
 * Camera behaviour for the Cardboard rig that switches between touch-driven viewing and hardware
 * head tracking whenever VR mode changes. Awake hides the gaze ray, limits screen input to the
 * app's screen edges and registers with VRSystemManager. OnVRModeChanged then puts the
 * CombinedHeadTracker into or out of hardware-only mode and swaps gaze input for screen input.
 * When leaving VR it also recenters the finger view and resets the FOV.
 */
using GalvaRio;
using GalvaRio.CustomInput;
using PanoramaVideoDemo.VRSystem;
using UnityEngine;

namespace PanoramaVideoDemo.UserRig.VRCamera
{
    /// <summary>
    /// Main camera behaviour script for Cardboard.
    /// </summary>
    public class CardboardMainCameraBehaviour : UnityCameraBehaviour, IVRModeChangedListener
    {
        [Header("CardboardMainCameraBehaviour")]
        [SerializeField] private DeviceHeadTracker deviceTracker;
        [SerializeField] private ScreenInputDevice screenInput;

        [Header("Debug CardboardMainCameraBehaviour")]
        [SerializeField] protected LineRenderer finalPoseDebugLine;

        private CombinedHeadTracker combinedTracker;

        protected override void Awake()
        {
            base.Awake();
            // The tracker is looked up on this same GameObject, and LookAtCenterForward uses it
            // without a null check, so the rig must carry a CombinedHeadTracker.
            this.combinedTracker = GetComponent<CombinedHeadTracker>();

            // gazeInput is used here with no null check, so this rig needs it assigned, unlike the
            // base class helpers. The gaze ray stays hidden until VR mode is enabled.
            this.gazeInput.gameObject.SetActive(false);
            this.screenInput.SetScreenEdge(AppConstant.INPUT_SCREEN_LIMIT_HORIZONTAL, AppConstant.INPUT_SCREEN_LIMIT_VERTICAL);

            VRSystemManager.AddVRModeChangeListener(this);

            if (this.finalPoseDebugLine != null)
            {
                this.finalPoseDebugLine.enabled = this.showDebugLine;
            }

            Debug.Log("CardboardMainCameraBehaviour: created");
        }


        public override void SetGazeActive(bool shouldActive)
        {
            // the gaze active handling have been changed to the external input or event-triggering code
        }

        #region handle VR mode change: disable/enable innter head tracking if use Cardboard
        public void OnVRModeChanged(bool enable)
        {
            if (this.combinedTracker != null)
            {
                this.combinedTracker.SetHardwareOnly(enable);
            }

            this.gazeInput.gameObject.SetActive(enable);
            this.gazeInput.SetEnableGazeClick(enable);

            this.screenInput.enabled = !enable;
            if (!enable)
            {
                this.LookAtCenterForward();
                this.SetCameraFOV(AppUtility.CalculateVerticalFOV(AppFeatureOption.DefaultBehaviourOptions.DEFAULT_CAMERA_FOV_HORIZONTAL, this.mainCam.aspect));
            }
            else
            {
                this.transform.localRotation = Quaternion.identity;
            }
        }

        #endregion

        public override void LookAtCenterForward()
        {
            this.combinedTracker.CenterActualView();
        }
    }
}
